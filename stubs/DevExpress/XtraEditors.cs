// Stand-in for the DevExpress editors (DevExpress.XtraEditors and its Repository/Controls parts): plain working replacement on WinForms, written from src/'s callers.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors
{
    /// <summary>
    /// Shows a WinForms MessageBox. A test sets RecordOnly: Show then only records the text and
    /// caption (Recorded, LastText, LastCaption) and returns RecordedAnswer, without a dialog.
    /// </summary>
    public static class XtraMessageBox
    {
        public static bool RecordOnly { get; set; }
        public static DialogResult RecordedAnswer { get; set; } = DialogResult.OK;
        public static List<string> Recorded { get; } = new List<string>();
        public static string LastText { get; private set; }
        public static string LastCaption { get; private set; }

        public static DialogResult Show(string text)
        {
            return Show(text, "", MessageBoxButtons.OK, MessageBoxIcon.None);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            LastText = text;
            LastCaption = caption;
            if (!RecordOnly)
                return MessageBox.Show(text, caption, buttons, icon);
            lock (Recorded)
                Recorded.Add(text);
            return RecordedAnswer;
        }
    }

    /// <summary>Picture box editor; its picture is Image.</summary>
    public class PictureEdit : PictureBox
    {
    }

    /// <summary>Two panels with a splitter; Panel1 and Panel2 hold the controls.</summary>
    public class SplitContainerControl : SplitContainer
    {
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>Settings of an image combo: its items, the images they point at and the rows shown.</summary>
    public class RepositoryItemImageComboBox
    {
        public ImageComboBoxItemCollection Items { get; } = new ImageComboBoxItemCollection();
        public object SmallImages { get; set; }
        public int DropDownRows { get; set; } = 7;
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public class ImageComboBoxItem
    {
        public ImageComboBoxItem(string description, object value, int imageIndex)
        {
            Description = description;
            Value = value;
            ImageIndex = imageIndex;
        }
        public string Description { get; set; }
        public object Value { get; set; }
        public int ImageIndex { get; set; }
    }

    public class ImageComboBoxItemCollection : Collection<ImageComboBoxItem>
    {
    }
}
