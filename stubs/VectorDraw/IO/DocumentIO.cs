// Stand-in for the VectorDraw CAD engine (document files and blobs, open/save dialogs, file events): plain working replacement, written from src/'s callers.
// .vdml is the engine's XML (root "Begin"), .vdcl the same gzip-compressed; .dxf goes through vdDXF; raster images
// open as one vdImage; other formats go to the OnLoadUnknownFileName / OnSaveUnknownFileName handlers.
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using VectorDraw.Geometry;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Serialize;

namespace VectorDraw.Professional.vdObjects
{
    public partial class vdFileProperties
    {
        public enum FilePermissionsEnum { ReadWrite = 0, ReadOnly = 1 }
        public enum Compression { None = 0, gZip = 1 }
        [Flags]
        public enum DWGImportFlags { None = 0, DWGImport_NOUPDATEGRAPHICS = 1, DWGImport_NOGRIPS = 2, NoCreateGroups = 4 }

        public FilePermissionsEnum FilePermissions { get; set; }
        public Compression CompressionMethod { get; set; }
        public DWGImportFlags ImportDWGFlags { get; set; }
        public int DoublePrecision { get; set; }
        public vdFileProperties() { DoublePrecision = 15; CompressionMethod = Compression.gZip; }
    }

    public partial class vdDocument
    {
        [Flags]
        public enum OpenFlagsEnum { None = 0, NoHistory = 1, NoDatabase = 2 }

        public delegate void GenericErrorEventHandler(object sender, string Membername, string errormessage);
        public delegate void LoadUnknownFileName(object sender, string fileName, out bool success);
        public delegate void SaveUnknownFileNameEventHandler(object sender, string fileName, out bool success);
        public delegate void GetOpenFileFilterFormatEventHandler(ref string openFilter);
        public delegate void GetSaveFileFilterFormatEventHandler(ref string saveFilter);
        public delegate void IsValidOpenFormatEventHandler(object sender, string extension, ref bool success);
        public delegate void GetFileImagePreviewEventHandler(object sender, string fileName, out Image img);

        public event GenericErrorEventHandler GenericError;
        public event LoadUnknownFileName OnLoadUnknownFileName;
        public event SaveUnknownFileNameEventHandler OnSaveUnknownFileName;
        public event GetOpenFileFilterFormatEventHandler OnGetOpenFileFilterFormat;
        public event GetSaveFileFilterFormatEventHandler OnGetSaveFileFilterFormat;
        public event IsValidOpenFormatEventHandler OnIsValidOpenFormat;
        public event GetFileImagePreviewEventHandler OnGetFileImagePreview;

        vdFileProperties mFileProperties;
        int mImageSaveSize = 1000;

        public string FileName { get; set; }
        public string SupportPath { get; set; }
        public OpenFlagsEnum Openflags { get; set; }
        public vdFileProperties FileProperties { get { return mFileProperties ?? (mFileProperties = new vdFileProperties()); } }
        public int ImageSaveSize { get { return mImageSaveSize; } set { mImageSaveSize = Math.Max(1, value); } }

        internal static readonly string[] ImageExtensions = { ".bmp", ".gif", ".jpg", ".jpeg", ".tif", ".tiff", ".png", ".ico" };

        internal void RaiseGenericError(string member, string message)
        {
            if (GenericError != null) GenericError(this, member, message);
        }

        public bool Open(string fileName) { return OpenFile(fileName, this); }

        // Opens a file; formats the engine does not know go to the handlers of eventSource.
        internal bool OpenFile(string fileName, vdDocument eventSource)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                RaiseGenericError("Open", "File not found: " + fileName);
                return false;
            }
            string ext = Path.GetExtension(fileName).ToLowerInvariant();
            bool ok = false;
            try
            {
                if (ext == ".vdml" || ext == ".vdcl")
                {
                    using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(fileName))) ok = LoadFromMemory(ms, true);
                }
                else if (ext == ".dxf")
                {
                    ClearAll();
                    ok = new vdDXF.vdDXFopen().LoadDXF(this, fileName);
                }
                else if (Array.IndexOf(ImageExtensions, ext) >= 0) ok = OpenImage(fileName);
                else
                {
                    bool valid = false;
                    if (eventSource.OnIsValidOpenFormat != null) eventSource.OnIsValidOpenFormat(this, ext, ref valid);
                    if (eventSource.OnLoadUnknownFileName != null) eventSource.OnLoadUnknownFileName(this, fileName, out ok);
                    if (!ok) RaiseGenericError("Open", "Unknown or unsupported file format: " + fileName);
                }
            }
            catch (Exception ex)
            {
                RaiseGenericError("Open", ex.Message);
                ok = false;
            }
            if (ok)
            {
                FileName = fileName;
                ZoomExtents();
            }
            return ok;
        }

        bool OpenImage(string fileName)
        {
            ClearAll();
            AddImage(File.ReadAllBytes(fileName), fileName);
            return true;
        }

        // Image bytes become one embedded vdImage in the model, one drawing unit per pixel.
        internal void AddImage(byte[] bytes, string fileName)
        {
            vdImageDef def = new vdImageDef();
            def.SetUnRegisterDocument(this);
            def.setDocumentDefaults();
            def.Name = Path.GetFileName(fileName);
            def.FileName = fileName;
            def.InternalSetBytes(new ByteArray(bytes));
            if (def.Image.Image == null) throw new InvalidDataException("Not a readable image: " + fileName);
            Images.AddItem(def);
            Model.Entities.AddItem(new vdImage(this, def, new gPoint(0, 0, 0), def.Width, 0));
        }

        public bool LoadFromMemory(MemoryStream memorystream, bool clearAll)
        {
            try
            {
                memorystream.Position = 0;
                int b1 = memorystream.ReadByte(), b2 = memorystream.ReadByte();
                memorystream.Position = 0;
                Stream src = (b1 == 0x1f && b2 == 0x8b) ? new GZipStream(memorystream, CompressionMode.Decompress, true) : memorystream;
                vdUndoHistory undo = UndoHistory;
                undo.PushEnable(false);
                try
                {
                    ClearAll();
                    DeSerializer des = new DeSerializer(this);
                    des.ReadDocument(src);
                    foreach (vdPrimary p in des.Primaries)
                    {
                        if (p.Handle != null && p.Handle.Value != 0) RegisterObjectHandle(p, p.Handle);
                        else RegisterNewHandle(p);
                        vdImageDef def = p as vdImageDef;
                        if (def != null && def.Image.Image == null && def.Bytes != null && def.Bytes.Length > 0) def.InternalSetBytes(def.Bytes);
                    }
                    foreach (vdPrimary p in des.Primaries) p.Update();
                    EnsureDefaults();
                }
                finally
                {
                    undo.PopEnable();
                    if (src != memorystream) src.Dispose();
                }
                return true;
            }
            catch (Exception ex)
            {
                RaiseGenericError("LoadFromMemory", ex.Message);
                ClearAll();
                return false;
            }
        }

        public MemoryStream ToStream(bool saveAll)
        {
            return WriteStream(FileProperties.CompressionMethod == vdFileProperties.Compression.gZip);
        }

        MemoryStream WriteStream(bool compress)
        {
            byte[] xml = new Serializer(this).WriteDocument();
            MemoryStream ms = new MemoryStream();
            if (compress)
            {
                using (GZipStream gz = new GZipStream(ms, CompressionMode.Compress, true)) gz.Write(xml, 0, xml.Length);
            }
            else ms.Write(xml, 0, xml.Length);
            ms.Position = 0;
            return ms;
        }

        // Saves in the format of the file's extension; other formats go to OnSaveUnknownFileName.
        public bool SaveAs(string fileName)
        {
            string ext = Path.GetExtension(fileName ?? "").ToLowerInvariant();
            bool ok = false;
            try
            {
                if (ext == ".vdml" || ext == ".vdcl")
                {
                    using (MemoryStream ms = WriteStream(ext == ".vdcl")) File.WriteAllBytes(fileName, ms.ToArray());
                    ok = true;
                }
                else if (Array.IndexOf(ImageExtensions, ext) >= 0) ok = SaveImage(fileName, ext);
                else if (OnSaveUnknownFileName != null) OnSaveUnknownFileName(this, fileName, out ok);
                else if (ext == ".dxf") ok = new vdDXF.vdDXFSAVE().SaveDXF(this, fileName);
                else RaiseGenericError("SaveAs", "Unknown or unsupported file format: " + fileName);
            }
            catch (Exception ex)
            {
                RaiseGenericError("SaveAs", ex.Message);
                ok = false;
            }
            if (ok) FileName = fileName;
            return ok;
        }

        bool SaveImage(string fileName, string ext)
        {
            Box bx = ActiveLayOut.Entities.GetBoundingBox(true, true);
            if (bx.IsEmpty) bx = new Box(new gPoint(0, 0), new gPoint(1, 1));
            int h = ImageSaveSize;
            int w = Math.Max(1, (int)Math.Round(h * (bx.Height > 0 ? bx.Width / bx.Height : 1)));
            using (Bitmap bmp = new Bitmap(w, h))
            {
                using (Graphics g = Graphics.FromImage(bmp)) ActiveLayOut.RenderToGraphics(g, bx, w, h);
                System.Drawing.Imaging.ImageFormat f = System.Drawing.Imaging.ImageFormat.Png;
                if (ext == ".bmp") f = System.Drawing.Imaging.ImageFormat.Bmp;
                else if (ext == ".gif") f = System.Drawing.Imaging.ImageFormat.Gif;
                else if (ext == ".jpg" || ext == ".jpeg") f = System.Drawing.Imaging.ImageFormat.Jpeg;
                else if (ext == ".tif" || ext == ".tiff") f = System.Drawing.Imaging.ImageFormat.Tiff;
                else if (ext == ".ico") f = System.Drawing.Imaging.ImageFormat.Icon;
                bmp.Save(fileName, f);
            }
            return true;
        }

        // Open file dialog; a string (or string[] when multiselect is 1), null when cancelled.
        public object GetOpenFileNameDlg(int flags, string defaultFileName, short multiselect, Control parent)
        {
            string filter = "Drawing files (*.vdml;*.vdcl;*.dxf)|*.vdml;*.vdcl;*.dxf|";
            if (OnGetOpenFileFilterFormat != null) OnGetOpenFileFilterFormat(ref filter);
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = filter.Split(new string[] { "||" }, StringSplitOptions.None)[0].TrimEnd('|');
                dlg.Multiselect = multiselect != 0;
                if (!string.IsNullOrEmpty(defaultFileName))
                {
                    dlg.InitialDirectory = Path.GetDirectoryName(defaultFileName);
                    dlg.FileName = Path.GetFileName(defaultFileName);
                }
                if (dlg.ShowDialog(parent) != DialogResult.OK) return null;
                if (dlg.Multiselect) return dlg.FileNames;
                return dlg.FileName;
            }
        }

        // Save file dialog; the chosen name or null; filterIndex is the chosen format's tag (text after "||").
        public object GetSaveFileNameDlg(string defaultFileName, out string filterIndex)
        {
            filterIndex = "";
            string filter = "VDML (*.vdml)|*.vdml|VDCL (*.vdcl)|*.vdcl||?VDML?VDCL";
            if (OnGetSaveFileFilterFormat != null) OnGetSaveFileFilterFormat(ref filter);
            string[] parts = filter.Split(new string[] { "||" }, 2, StringSplitOptions.None);
            string[] tags = parts.Length > 1 ? parts[1].Split(new char[] { '?' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = parts[0].TrimEnd('|');
                if (!string.IsNullOrEmpty(defaultFileName))
                {
                    dlg.InitialDirectory = Path.GetDirectoryName(defaultFileName);
                    dlg.FileName = Path.GetFileName(defaultFileName);
                }
                if (dlg.ShowDialog() != DialogResult.OK) return null;
                if (dlg.FilterIndex >= 1 && dlg.FilterIndex <= tags.Length) filterIndex = tags[dlg.FilterIndex - 1];
                return dlg.FileName;
            }
        }
    }
}

namespace VectorDraw.Professional.vdCollections
{
    using VectorDraw.Professional.vdObjects;

    public partial class vdBlocks
    {
        // A block (named after the file) holding the model entities of a drawing file; null when the file cannot be opened.
        public vdBlock AddFromFile(string fileName, bool replaceExisting)
        {
            vdDocument src = new vdDocument();
            if (Document != null) src.SupportPath = Document.SupportPath;
            if (!src.Open(fileName)) return null;
            return AddFromDocument(Path.GetFileNameWithoutExtension(fileName), src, replaceExisting);
        }
    }
}

namespace VectorDraw.Professional.vdPrimaries
{
    using VectorDraw.Professional.vdObjects;

    public partial class vdBlock
    {
        // Loads the referenced file (found as given or along the document's SupportPath) as the xref document.
        partial void OnExternalReferencePathChanged()
        {
            ExternalReference = null;
            vdDocument host = Document;
            if (string.IsNullOrEmpty(mXrefPath) || host == null) return;
            string path = mXrefPath;
            if (!File.Exists(path))
            {
                path = null;
                foreach (string dir in (host.SupportPath ?? "").Split(';'))
                {
                    if (dir.Trim() == "") continue;
                    string p = Path.Combine(dir.Trim(), Path.GetFileName(mXrefPath));
                    if (File.Exists(p)) { path = p; break; }
                }
                if (path == null) { host.RaiseGenericError("ExternalReferencePath", "External reference not found: " + mXrefPath); return; }
            }
            vdDocument x = new vdDocument();
            x.SupportPath = host.SupportPath;
            if (x.OpenFile(path, host)) ExternalReference = x;
        }

        // An xref's figures stay in its own drawing, not in the host's file.
        public override void Serialize(Serializer serializer)
        {
            base.Serialize(serializer);
            if (ExternalReference != null) serializer.Serialize(null, "Entities");
        }
    }
}
