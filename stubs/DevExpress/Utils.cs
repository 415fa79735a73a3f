// Stand-in for the DevExpress utilities (DevExpress.Utils: image collection, tool-tip controller): plain working replacement, written from src/'s callers.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace DevExpress.Utils
{
    /// <summary>Images kept in order with their keys; ImageSize is the size the images are made for.</summary>
    public class ImageCollection : Component
    {
        public Size ImageSize { get; set; } = new Size(16, 16);
        public ImageCollectionImages Images { get; } = new ImageCollectionImages();

        public void AddImage(Image image, string key)
        {
            Images.Add(image, key);
        }
    }

    public class ImageCollectionImages : IEnumerable<Image>
    {
        readonly List<Image> m_Images = new List<Image>();
        readonly List<string> m_Keys = new List<string>();

        public int Count { get { return m_Images.Count; } }
        public Image this[int index] { get { return m_Images[index]; } }
        /// <summary>The image added with this key, or null.</summary>
        public Image this[string key]
        {
            get
            {
                int i = m_Keys.IndexOf(key);
                return i < 0 ? null : m_Images[i];
            }
        }

        internal void Add(Image image, string key)
        {
            m_Images.Add(image);
            m_Keys.Add(key);
        }

        public IEnumerator<Image> GetEnumerator() { return m_Images.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Tool-tip settings shared by a form's controls; Appearance.Font is the tips' font.</summary>
    public class ToolTipController : Component
    {
        public ToolTipController() { }
        public ToolTipController(IContainer container) { container?.Add(this); }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
    }

    public class AppearanceObject
    {
        public Font Font { get; set; }
        public AppearanceOptions Options { get; } = new AppearanceOptions();
    }

    public class AppearanceOptions
    {
        public bool UseFont { get; set; }
    }
}
