/*
 * Extends VectorDraw's vdDocument with static helpers for a sheet that holds one "main drawing".
 * The main drawing is a block tagged with the XProperty XRefIsMain = "1" plus its insert, and it
 * counts as raster when its block holds exactly one vdImage. Most helpers find that drawing
 * through MainDrawing and then walk its block document and any external references. Other helpers
 * store documents in DataRow byte fields and reload them, change layer visibility and colours,
 * print, pick figures under the mouse, keep osnap and scale settings in model XProperties, build
 * region images, and hook save and load events for formats the library does not handle. Static
 * state shared by every document is kept to DefaultOsnapMode and the last captured load error.
 * Event handlers are attached before a library call and detached in a finally block.
 */
using ILVSLib;
using ILVSLib.Notifications;
using VectorDraw.Actions;
using VectorDraw.Geometry;
using VectorDraw.Professional.ActionUtilities;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.Components;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Render;
using ILImagingLIB;
using HostServices;
using System.Drawing;
using valleNia;
using VectorDraw.Render.GDIDraw;
using vdxFcnv;
using Extensions;
using DevExpress.XtraEditors;
using DevExpress.XtraBars;
using VectorDraw.WinMessages;
using Licensing;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ILStandardLIB;

namespace valleNia
{
    /// <summary>
    /// Every member is static. Event handlers and the load-error text are shared by all documents,
    /// so two loads running at once would write the same m_OpeningDwgError.
    /// </summary>
    public static class vdDocumentExt
    {
        /// <summary>
        /// Public and writable. GetOsnapMode, StoreOsnapMode and SetOsnap fall back to this value
        /// for vector drawings and whenever a stored mode is NONE or DISABLE.
        /// </summary>
        public static OsnapMode DefaultOsnapMode = OsnapMode.END | OsnapMode.CEN | OsnapMode.INS;
        /// <summary>
        /// Name of the model XProperty that holds the osnap mode as an integer.
        /// </summary>
        public const string OsnapModeStr = "OsnapMode";
        /// <summary>
        /// Zooms to the box after enlarging it by factor times its own width and height, half on
        /// each side. Example: a box 100 wide and 50 high with factor 0.2 grows by 10 left and
        /// right and by 5 top and bottom. A factor of 0 zooms to the box exactly.
        /// </summary>
        public static void ZoomOnBox(this vdDocument doc, Box bx, double factor)
        {
            double inc_X = factor * bx.Width;
            double inc_Y = factor * bx.Height;
            double offset_X = inc_X / 2;
            double offset_Y = inc_Y / 2;
            gPoint newMinP = new gPoint(bx.Left - offset_X, bx.Top + offset_Y);
            gPoint newMaxP = new gPoint(bx.Right + offset_X, bx.Bottom - offset_Y);
            doc.ZoomWindow(newMinP, newMaxP);
            doc.Redraw(true);
        }

        /// <summary>
        /// Appends one layer description to layers unless it is filtered out or already present.
        /// Colours and visibility come from sheetFlags when it has an entry for the description,
        /// and from the layer itself when it has none.
        /// </summary>
        private static void AddLayer(vdLayer lr, List<alcLayer> layers, SheetFlags sheetFlags, string XREFName)
        {
            // Deleted layers, measurement layers, the XRefs and temp special layers, layer "0" and
            // the shared empty layer never appear in the list.
            if (lr.Deleted || lr.IsMeasurementLayer() || lr.LayerIs(SpecialLayers.XRefs) || lr.Name == "0" || lr.Name == valleNiaExt.EmptyLayerName || lr.LayerIs(SpecialLayers.Temp_CB0D4185_AD5E_45AE_95BE_701C36E7D56B)) return;
            // The description is the layer name, plus " (XREF file)" when the layer comes from an
            // external reference. Example: layer Walls in plan.dwg becomes "Walls (XREF
            // plan.dwg)".
            string descr = lr.Name + (XREFName != "" ? string.Format(" (XREF {0})", XREFName) : "");
            // Each single quote is doubled here, before the duplicate check and the sheet-flag
            // lookup, so both of those use this escaped form.
            descr = descr.Replace("'", "''");
            // The first entry with a given description wins. A later layer with the same name and
            // the same XREF suffix is ignored.
            alcLayer alcLr = layers.Find(p => p.Descr == descr);
            if (alcLr != null) return;
            // A null sheetFlags, or no properties stored for this description, makes every
            // property below fall back to the layer's own state.
            DrngLayerProps s = (sheetFlags == null) ? null : sheetFlags.GetLayerProps(descr);
            alcLr = new alcLayer()
            {
                Handle = lr.Handle.Value,
                Descr = descr,
                Color = (s == null) ? lr.PenColor.SystemColor : Color.FromArgb(s.Color),
                ColorBW = (s == null) ? DrngLayerProps.BWLayerColor : Color.FromArgb(s.ColorBW),
                Visible = (s == null) ? (lr.IsFrozen() ? 0 : 1) : s.Visible,
                VisibleBW = (s == null) ? 1 : s.VisibleBW,
                DocName = System.IO.Path.GetFileName(lr.Document.FileName)
            };
            layers.Add(alcLr);
        }
        /// <summary>
        /// Adds the layers of aDoc, then the layers of each of its external references with the
        /// reference's file name as suffix, and then recurses into that reference.
        /// </summary>
        private static void AddXRefLayers(vdDocument aDoc, List<alcLayer> layers, SheetFlags sheetFlags)
        {
            if (aDoc == null) return;
            foreach (vdLayer lr in aDoc.Layers) AddLayer(lr, layers, sheetFlags, string.Empty);
            foreach (vdDocument xdoc in aDoc.ExternalReferences)
            {
                // The XREF suffix uses the file name of xdoc. When xdoc is aDoc itself, the suffix
                // is empty.
                foreach (vdLayer lr in xdoc.Layers) AddLayer(lr, layers, sheetFlags, aDoc == xdoc ? "" : System.IO.Path.GetFileName(xdoc.FileName));
                // The recursion reaches references nested at any depth. Because AddLayer drops
                // descriptions already present, a document reached twice adds no duplicates.
                AddXRefLayers(xdoc, layers, sheetFlags);
            }
        }
        /// <summary>
        /// Builds the layer list shown for a sheet. It starts with the sheet's own layers and then
        /// takes the layers of the main drawing's document and its references.
        /// </summary>
        public static List<alcLayer> GetAlcLayers(this vdDocument doc, SheetFlags sheetFlags)
        {
            List<alcLayer> layers = new List<alcLayer>();
            foreach (vdLayer lr in doc.Layers) AddLayer(lr, layers, sheetFlags, string.Empty);
            vdInsert drawing = doc.MainDrawing();
            // When there is no main drawing, the sheet document itself is walked again. Its own
            // layers are already present, so only its external references add new entries.
            AddXRefLayers(((drawing != null) ? drawing.Block.ToDocument() : doc), layers, sheetFlags);
            return layers;
        }
        /// <summary>
        /// Loads aDoc from the byte array in column docFieldName. On failure it throws a message
        /// made of the resource text "DocCannotBeLoaded" and the last library error reported during
        /// the load. A successful load leaves the document read-only and with its block-mark
        /// colours and images prepared.
        /// </summary>
        public static void DocFromDataRow(DataRow dr, vdDocument aDoc, string aDocGID, string docFieldName, string originalPathField = "DRNGOriginalPath")
        {
            // A DBNull field is reported through ThrowExceptionSNH before any cast is tried.
            if (dr[docFieldName] == DBNull.Value) ilLIB.ThrowExceptionSNH("Doc from data row is null-1");
            byte[] bytes = (byte[])dr[docFieldName];
            System.IO.MemoryStream docStream = new System.IO.MemoryStream(bytes);
            // Only the local reference to the array is dropped here; the stream still refers to
            // it.
            bytes = null;
            docStream.Position = 0;

            try
            {
                vdUtils.UpdateCustomObjectsNamespaces(aDoc);
                // The error text is reset and the handler attached before loading, so any message
                // captured belongs to this load only.
                m_OpeningDwgError = "";
                aDoc.GenericError += aDoc_GenericError;
                bool done = false;

                // The current support path is saved so the finally block can restore it, whether
                // the load succeeds or throws.
                string aPath = aDoc.SupportPath;
                try
                {
                    string drngOriginalPath = string.IsNullOrEmpty(originalPathField) ? "" : dr[originalPathField].ToString();
                    // When the row records the file's original path, that folder is appended to
                    // the search path for the load. Files the drawing refers to can then be found
                    // next to where it first lived. An empty originalPathField skips this and does
                    // not read any column.
                    if (drngOriginalPath != "") aDoc.SupportPath = aDoc.SupportPath + ";" + System.IO.Path.GetDirectoryName(drngOriginalPath);

                    // LoadFromMemory returns false instead of throwing on a failed load, and that
                    // result drives the error below.
                    done = aDoc.LoadFromMemory(docStream, true);
                    if (done)
                    {
                        // These steps run only after a successful load: block-mark colours are
                        // reapplied, the document is marked read-only, and image interpolation is
                        // set.
                        SetBlock4MarkEntitiesColor(aDoc);
                        aDoc.FileProperties.FilePermissions = vdFileProperties.FilePermissionsEnum.ReadOnly;
                        PrepareImages(aDoc);
                    }
                }
                finally
                {
                    // Restoring the path here stops the extra folder from staying on the document
                    // after this call.
                    aDoc.SupportPath = aPath;
                }

                // The captured library message is added on a new line after the resource text,
                // when one was reported.
                if (!done)
                {
                    string errMsg = ILStandardLIB.ilStandardLIB.RsrcMngr.GetStrRsrc("DocCannotBeLoaded");
                    if (m_OpeningDwgError != "") errMsg += "\r\n" + m_OpeningDwgError;
                    ilLIB.ThrowException(errMsg);
                }
            }
            finally
            {
                // Detached in an outer finally, so the shared handler never stays attached to this
                // document, even when ThrowException runs.
                aDoc.GenericError -= aDoc_GenericError;
            }

            // This runs only on the success path, after the handler has been removed.
            docStream.Dispose();
            docStream = null;
            ilLIB.ClearMem();
        }
        /// <summary>
        /// Holds the most recent GenericError text while DocFromDataRow is loading. Only the last
        /// error is kept.
        /// </summary>
        static string m_OpeningDwgError = "";
        /// <summary>
        /// Overwrites, rather than appends, so an earlier message from the same load is lost.
        /// </summary>
        static void aDoc_GenericError(object sender, string Membername, string errormessage)
        {
            m_OpeningDwgError = Membername + "\r\n" + errormessage;
        }
        /// <summary>
        /// Creates a new document from the row. It uses column DRNGDoc when docFieldName is empty,
        /// and it reads column DRNGGID, which must exist in the row.
        /// </summary>
        public static vdDocument DocFromDataRow(DataRow dr, string docFieldName = "")
        {
            string docField = string.IsNullOrEmpty(docFieldName) ? "DRNGDoc" : docFieldName;
            if (dr[docField] == DBNull.Value) ilLIB.ThrowExceptionSNH("Doc from data row is null-2");

            vdDocumentComponent aDocCmp = new vdDocumentComponent();
            // Undo recording is pushed off and actions are frozen for the load. Both are restored
            // only after EnsureDefaults has run on the loaded content.
            aDocCmp.Document.UndoHistory.PushEnable(false);
            aDocCmp.Document.ClearAll();
            aDocCmp.Document.FreezeActions = true;
            DocFromDataRow(dr, aDocCmp.Document, dr["DRNGGID"].ToString(), docField);
            aDocCmp.Document.EnsureDefaults();
            aDocCmp.Document.FreezeActions = false;
            aDocCmp.Document.UndoHistory.PopEnable();
            return aDocCmp.Document;
        }

        /// <summary>
        /// Returns true when the gzip-decompressed content of aStream ends with testbytes. It reads
        /// the whole stream in 4096-byte chunks and keeps only the last testbytes.Length
        /// decompressed bytes in bytes. An empty or null stream gives false.
        /// </summary>
        static bool TestCompressStreamBytes(System.IO.MemoryStream aStream, byte[] testbytes)
        {
            if (aStream == null || aStream.Length == 0) return false;
            aStream.Seek(0, System.IO.SeekOrigin.Begin);
            const int bufferSize = 4096;
            byte[] buffer = new byte[bufferSize];
            byte[] bytes = new byte[testbytes.Length];

            int count;
            bool isOk = true;
            // leaveOpen is true, so closing the gzip reader below leaves aStream usable by the
            // caller.
            System.IO.Stream csStream = new System.IO.Compression.GZipStream(aStream, System.IO.Compression.CompressionMode.Decompress, true);
            while ((count = csStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                // A chunk shorter than the window shifts the bytes already held to the left by
                // count, so that the older tail survives. Example: with an 8-byte window and a
                // final chunk of 3 bytes, the last 5 bytes of the earlier data move to the front.
                if (count < bytes.Length)
                {
                    Array.Copy(bytes, count, bytes, 0, bytes.Length - count);
                }

                // Copies the last min(window, count) bytes of the chunk into the end of the
                // window, walking backwards from both ends. A chunk of 4096 bytes fills the window
                // entirely.
                int i = 0;
                do
                {
                    bytes[bytes.Length - 1 - i] = buffer[(count - 1) - i];
                    i++;
                }
                while (i < testbytes.Length && i < count);
            }
            csStream.Close();

            // Byte-by-byte comparison of the retained tail with testbytes. Fewer decompressed
            // bytes than the window leaves zeros at the front, which do not match a non-zero
            // expected byte.
            for (int i = 0; i < bytes.Length; i++)
            {
                if (bytes[i] != testbytes[i])
                {
                    isOk = false;
                    break;
                }
            }

            return isOk;
        }

        /// <summary>
        /// Serializes aDoc with gzip compression into the row field, DRNGDoc by default. It throws
        /// through ThrowExceptionSNH when the stream is null, when the XML does not end with
        /// "&lt;/Begin&gt;", or when the stored array length differs from the stream length. A null
        /// document is ignored.
        /// </summary>
        public static void DocToDataRow(vdDocument aDoc, DataRow dr, string docFieldName = "")
        {
            if (aDoc == null) return;
            try
            {
                // The compression and permission changes below are made while modify events are
                // frozen. The matching Pop is in finally.
                aDoc.FreezeModifyEvents.Push(true);
                // gzip is required here because TestCompressStreamBytes decompresses the stream
                // with GZipStream to check its tail.
                aDoc.FileProperties.CompressionMethod = vdFileProperties.Compression.gZip;
                aDoc.FileProperties.FilePermissions = vdFileProperties.FilePermissionsEnum.ReadOnly;
                System.IO.MemoryStream ms = aDoc.ToStream(true);
                if (ms == null) ilLIB.ThrowExceptionSNH("Doc is empty");

                // The last eight decompressed bytes must be the closing "</Begin>" tag; otherwise
                // the serialized XML counts as incomplete and nothing is stored.
                bool isDocXmlClosed = TestCompressStreamBytes(ms, System.Text.Encoding.ASCII.GetBytes("</Begin>"));
                if (!isDocXmlClosed) ilLIB.ThrowExceptionSNH("Doc XML not closing properly");
                ilLIB.ClearMem();

                // ToArray copies the whole buffer regardless of the position the check left, and
                // the length is taken before the stream is disposed.
                byte[] docBytes = ms.ToArray();
                long docLenght = ms.Length;
                ms.Dispose();
                string docField = string.IsNullOrEmpty(docFieldName) ? "DRNGDoc" : docFieldName;
                dr[docField] = docBytes;
                docBytes = null;
                // Reads the stored value back and compares its length with the stream length. A
                // mismatch throws with both lengths in the message.
                if (dr.Field<byte[]>(docField).Length != docLenght) ilLIB.ThrowExceptionSNH(string.Format("Problem storing doc to datarow ({0}) ({1})", dr.Field<byte[]>(docField).Length, docLenght));
                ilLIB.ClearMem();
            }
            finally
            {
                aDoc.FreezeModifyEvents.Pop();
            }
        }
        /// <summary>
        /// Removes unused blocks, then erases items already marked deleted, such as those the purge
        /// leaves.
        /// </summary>
        public static void ClearRowBlocks(this vdDocument doc)
        {
            doc.Blocks.Purge();
            doc.ClearEraseItems();
        }
        public static vdXProperty DocXProp(this vdDocument aDoc, string XPropName)
        {
            return aDoc.Model.UpdateXProp(XPropName, null);
        }
        /// <summary>
        /// Layer named "0", or null if the document has none.
        /// </summary>
        public static vdLayer Layer0(this vdDocument doc)
        {
            return doc.Layers.FindName("0");
        }

        /// <summary>
        /// Returns the raster image of the main drawing. That is the case only when the main
        /// drawing's block holds exactly one entity and that entity is a vdImage; otherwise the
        /// result is null.
        /// </summary>
        public static vdImage GetImageDrawing(this vdDocument doc)
        {
            vdInsert drawing = MainDrawing(doc);
            if (drawing == null) return null;
            if (drawing.Block.Entities.Count == 1 && drawing.Block.Entities[0] is vdImage) return drawing.Block.Entities[0] as vdImage;
            return null;
        }
        /// <summary>
        /// Finds the main drawing's insert in two steps: first the non-deleted block whose
        /// XProperty XRefIsMain reads "1", then an insert of that block. Either step failing gives
        /// null.
        /// </summary>
        public static vdInsert MainDrawing(this vdDocument doc)
        {
            if (doc == null) return null;
            vdBlock mainDrawingblk = doc.GetBlockOnXProp("XRefIsMain", "1");
            if (mainDrawingblk == null) return null;
            return doc.GetInsertByBlockName(mainDrawingblk.Name);
        }

        /// <summary>
        /// Returns the first non-deleted block whose named XProperty matches XPropValue by IsEqual,
        /// or null.
        /// </summary>
        public static vdBlock GetBlockOnXProp(this vdDocument doc, string XPropName, string XPropValue)
        {
            if (doc == null) return null;
            foreach (vdBlock blk in doc.Blocks) if (!blk.Deleted && XPropValue.IsEqual(valleNiaExt.XPropValStr(blk, XPropName))) return blk;
            return null;
        }
        /// <summary>
        /// Looks up the block by name, then scans the document's primaries for the first vdInsert
        /// that references that block object.
        /// </summary>
        public static vdInsert GetInsertByBlockName(this vdDocument doc, string BlockName)
        {
            vdBlock blk = doc.Blocks.FindName(BlockName);
            if (blk == null) return null;
            vdPrimariesList primsList = doc.GetPrimaries(true);
            foreach (vdPrimary p in primsList)
            {
                vdInsert ins = p as vdInsert;
                if (ins == null) continue;
                if (ins.Block == blk) return ins;
            }
            return null;
        }
        /// <summary>
        /// Creates the model-level XProperty on first use and then overwrites its value. These
        /// model XProperties are what GetXPropStr, DeleteXProp, IsModified and the osnap helpers
        /// read and write.
        /// </summary>
        public static void SetXProp(this vdDocument doc, string XPropName, object XPropValue)
        {
            var xp = doc.Model.XProperties.FindName(XPropName);
            if (xp == null)
            {
                xp = new vdXProperty();
                xp.Name = XPropName;
                doc.Model.XProperties.AddItem(xp);
            }
            xp.PropValue = XPropValue;
        }
        /// <summary>
        /// Returns the model XProperty value as text, or an empty string when the property is
        /// missing, has a null value or is deleted. Callers use "" to mean "not stored".
        /// </summary>
        public static string GetXPropStr(this vdDocument doc, string XPropName)
        {
            var xp = doc.Model.XProperties.FindName(XPropName);
            if (xp == null || xp.PropValue == null || xp.Deleted) return string.Empty;
            return xp.PropValue.ToString();
        }
        /// <summary>
        /// Removes the model XProperty when present; a missing name does nothing.
        /// </summary>
        public static void DeleteXProp(this vdDocument doc, string XPropName)
        {
            var xp = doc.Model.XProperties.FindName(XPropName);
            if (xp != null) doc.Model.XProperties.RemoveItem(xp);
        }

        /// <summary>
        /// Applies a one-time adjustment from AdjustOperations.txt in the application folder, then
        /// deletes that file. Errors during the delete are ignored, so the adjustment may run again
        /// on a later call if the delete fails.
        /// </summary>
        public static void AdjustDrawingProps(this vdDocument doc)
        {
            string pathFile = ilStandardLIB.ApplicationFolder + "\\AdjustOperations.txt";
            if (System.IO.File.Exists(pathFile))
            {
                // Only the first line of the file is examined.
                string[] operations = System.IO.File.ReadAllLines(pathFile);
                if (operations.Length != 0)
                {
                    string operation = "TextStyles.RomanSTA.Height";
                    // The line must start with "TextStyles.RomanSTA.Height", and a text style
                    // named RomanSTA must exist in this document.
                    if (0 == operations[0].IndexOf(operation) && doc.TextStyles.FindName("RomanSTA") != null)
                    {
                        operation = operations[0];
                        // StrUpToToken changes operation in place up to "="; what remains is
                        // converted through Num2View into the new height of RomanSTA.
                        ilStandardLIB.StrUpToToken(ref operation, "=");
                        doc.TextStyles.FindName("RomanSTA").Height = Convert.ToDouble(ilLIB.Num2View(operation));
                    }
                }
                try { System.IO.File.Delete(pathFile); }
                catch { }
            }
        }
        /// <summary>
        /// Sets every image definition to the configured interpolation mode. It then recurses into
        /// each block's external-reference document, so images in nested references get the same
        /// mode.
        /// </summary>
        public static void PrepareImages(this vdDocument doc)
        {
            foreach (vdImageDef imgDef in doc.Images) imgDef.InterpolationMode = valleNiaExt.InterpolationMode;
            foreach (vdBlock aBlk in doc.Blocks) if (aBlk.ExternalReference != null) PrepareImages(aBlk.ExternalReference);
        }
        /// <summary>
        /// Embeds each image definition's data in the document, then reapplies the interpolation
        /// mode through PrepareImages.
        /// </summary>
        public static void EmbedImage(this vdDocument aDoc)
        {
            foreach (vdImageDef imgDef in aDoc.Images)
            {
                imgDef.EmbedImage();
            }
            aDoc.PrepareImages();
        }

        /// <summary>
        /// Returns the special layer named after the enum value, creating it if needed. Each call
        /// then reapplies the configured default colour, line type and line weight, so changes made
        /// to those properties by hand are replaced.
        /// </summary>
        public static vdLayer GetLayer(this vdDocument doc, SpecialLayers lrType, bool set2Visible = true)
        {
            vdLayer aLr = GetLayer(doc, lrType.ToString(), set2Visible);
            // The enum's integer value indexes the singleton's per-layer default arrays, so those
            // arrays must be at least as long as the largest SpecialLayers value plus one.
            int IdxOfLrProps = (int)lrType;
            // Color.Empty in the table means the layer's pen colour is set to ByLayer instead of a
            // fixed colour.
            if (valleNiaExt.singleton.SpecialLayerDefaultColor[IdxOfLrProps] != Color.Empty) aLr.PenColor = new vdColor(valleNiaExt.singleton.SpecialLayerDefaultColor[IdxOfLrProps]);
            else aLr.PenColor = new vdColor(vdColor.ColorType.ByLayer);
            // An empty line-type name leaves the current line type. A name that does not exist
            // makes FindName return null, and that result is assigned.
            if (valleNiaExt.singleton.SpecialLayerDefaultLineType[IdxOfLrProps] != "") aLr.LineType = aLr.Document.LineTypes.FindName(valleNiaExt.singleton.SpecialLayerDefaultLineType[IdxOfLrProps]);
            // IgnoreWeight in the table leaves the layer's line weight unchanged.
            if (valleNiaExt.singleton.SpecialLayerDefaultLineWeight[IdxOfLrProps] != VdConstLineWeight.IgnoreWeight) aLr.LineWeight = valleNiaExt.singleton.SpecialLayerDefaultLineWeight[IdxOfLrProps];
            return aLr;
        }
        /// <summary>
        /// Finds or creates a layer by name. A newly created layer is not touched further, while an
        /// existing one is unfrozen when set2Visible is true.
        /// </summary>
        public static vdLayer GetLayer(this vdDocument doc, string LayerName, bool set2Visible = true)
        {
            vdLayer aLr = doc.Layers.FindName(LayerName);
            if (aLr == null)
            {
                aLr = new vdLayer();
                aLr.Name = LayerName;
                // The layer is tied to the document and given document defaults before it is added
                // to the Layers collection.
                aLr.SetUnRegisterDocument(doc);
                aLr.setDocumentDefaults();
                doc.Layers.AddItem(aLr);
            }
            else if (set2Visible) aLr.SetFrozen(false, false, false);
            return aLr;
        }
        /// <summary>
        /// Moves every figure to a gray layer with ByLayer colour, except excluded figures and
        /// those for which KeepColor returns true. Hatch fills become light gray. Afterwards layer
        /// 0 becomes active and other layers left without references are deleted; the gray layer is
        /// returned.
        /// </summary>
        public static vdLayer AllEntitiesToGray(this vdDocument doc, string Layername, vdEntities entsToExclude)
        {
            vdLayer grayLr = doc.GetLayer(Layername);
            grayLr.PenColor = new vdColor(Color.Gray);
            foreach (vdLayer lr in doc.Layers)
            {
                // Deleted layers are skipped. The gray layer is skipped only when it is also the
                // active layer.
                if (lr.Deleted || (lr == grayLr && lr == doc.ActiveLayer)) continue;
                foreach (vdFigure fig in lr.GetReferenceObjects())
                {
                    if (entsToExclude != null && entsToExclude.FindItem(fig)) continue;
                    if (fig.KeepColor()) continue;
                    // Setting the figure to ByLayer makes it draw in the gray layer's pen colour.
                    fig.Layer = grayLr;
                    fig.PenColor.ByLayer = true;
                    // Reflection finds a HatchProperties property on any figure type that has one,
                    // so the fill colour is changed without checking each hatch-capable type.
                    var hatchProp = fig.GetType().GetProperty("HatchProperties");
                    if (hatchProp != null)
                    {
                        var hv = hatchProp.GetValue(fig, null);
                        if (hv != null) (hv as vdHatchProperties).FillColor = new vdColor(Color.LightGray);
                    }
                    // Dimension and extension lines have their own colours, so they are also
                    // switched to ByLayer.
                    if (fig is vdDimension)
                    {
                        (fig as vdDimension).DimLineColor.ByLayer = true;
                        (fig as vdDimension).ExtLineColor.ByLayer = true;
                    }
                }
            }
            // Layer 0 becomes active before the clean-up, which keeps the active layer out of the
            // deletion loop.
            doc.ActiveLayer = doc.Layers[0];
            // Empties are removed only after all figures have moved, so a layer is deleted only
            // when nothing references it any more.
            foreach (vdLayer lr in doc.Layers) if (lr != grayLr && lr != doc.ActiveLayer && lr.GetReferenceObjects().Count == 0) lr.Deleted = true;
            doc.ClearEraseItems();
            return grayLr;
        }
        /// <summary>
        /// Gives every layer not in skipLayers the pen colour penColor and makes its figures
        /// ByLayer. Hatches get fillColor. The same is applied recursively to each external
        /// reference without redrawing them and without a skip list.
        /// </summary>
        public static void AllEntitiesToGray(this vdDocument doc, Color penColor, Color fillColor, bool redraw, List<vdLayer> skipLayers = null)
        {
            vdFileProperties.FilePermissionsEnum aPerm = doc.FileProperties.FilePermissions;
            try
            {
                // The permission is set to ReadOnly during the changes and restored to the saved
                // value in finally.
                doc.FileProperties.FilePermissions = vdFileProperties.FilePermissionsEnum.ReadOnly;
                foreach (vdLayer lr in doc.Layers)
                {
                    if (skipLayers != null && skipLayers.Contains(lr)) continue;
                    // Only the layer's colour is set to penColor; the figures then follow it
                    // through ByLayer.
                    lr.PenColor = new vdColor(penColor);
                    foreach (vdFigure fig in lr.GetReferenceObjects())
                    {
                        if (fig.KeepColor()) continue;
                        fig.PenColor.ByLayer = true;
                        var hatchProp = fig.GetType().GetProperty("HatchProperties");
                        if (hatchProp != null)
                        {
                            var hv = hatchProp.GetValue(fig, null);
                            if (hv != null) (hv as vdHatchProperties).FillColor = new vdColor(fillColor);
                        }
                        if (fig is vdDimension)
                        {
                            (fig as vdDimension).DimLineColor.ByLayer = true;
                            (fig as vdDimension).ExtLineColor.ByLayer = true;
                        }
                    }
                }
                // Nested references are handled inside the recursive call, through their own
                // ExternalReferences.
                foreach (vdDocument xDoc in doc.ExternalReferences) xDoc.AllEntitiesToGray(penColor, fillColor, false);
                if (redraw) doc.Redraw(true);
            }
            finally
            {
                doc.FileProperties.FilePermissions = aPerm;
            }
        }
        /// <summary>
        /// Prints one page for each vdRect on the Regions special layer, each scaled to fit and
        /// centred, with 20-unit margins. When no rectangle exists, one page of the drawing extents
        /// is printed instead.
        /// </summary>
        public static void Print(this vdDocument doc, vdPrint printer)
        {
            int[] margins = new int[] { 20, 20, 20, 20 };
            printer.SetLayout(doc.Model);
            bool doPrintPageFormatRect = false;
            // set2Visible is false, so a frozen Regions layer stays frozen. GetLayer creates the
            // layer if it is missing, which means it returns a layer object in either case.
            vdLayer layer = doc.GetLayer(SpecialLayers.Regions, false);
            if (layer != null)
            {
                vdEntities ents = layer.GetReferenceObjects();
                foreach (var fig in ents)
                {
                    if (fig is vdRect)
                    {
                        doPrintPageFormatRect = true;
                        printer.margins = new MARGINS(margins[0], margins[1], margins[2], margins[3]);
                        gPoints pts = new gPoints();
                        // The rectangle's sample points are taken in its own coordinate system and
                        // moved to world space with its ECS matrix. Points 0 and 2 are then used
                        // as opposite corners of the print window in view space.
                        pts.AddRange((fig as vdRect).GetSamplePoints(0, 0d));
                        (fig as vdRect).ECSMatrix.Transform(pts);
                        gPoint ptLB = printer.Layout.World2ViewMatrix.Transform(new gPoint(pts[0]));
                        gPoint ptRT = printer.Layout.World2ViewMatrix.Transform(new gPoint(pts[2]));
                        printer.PrintWindow = new Box(ptLB, ptRT);
                        // Each rectangle changes the window, scale and centring, and then prints a
                        // separate page.
                        printer.PrintScaleToFit();
                        printer.CenterDrawingToPaper();
                        printer.Update();
                        printer.PrintOutPage();
                    }
                }
            }
            // Extents printing keeps the printer's current top margin when it is larger than 20.
            if (!doPrintPageFormatRect)
            {
                printer.margins = new MARGINS(margins[0], Math.Max(margins[1], printer.margins.Top), margins[2], margins[3]);
                printer.PrintExtents();
                printer.PrintScaleToFit();
                printer.CenterDrawingToPaper();
                printer.Update();
                printer.PrintOutPage();
            }
        }
        /// <summary>
        /// Ties a new printer to the document and shows the printer setup dialog. Anything other
        /// than OK returns null.
        /// </summary>
        public static vdPrint GetPrinter(this vdDocument doc)
        {
            vdPrint printer = new vdPrint();
            printer.SetUnRegisterDocument(doc);
            if (printer.PrinterSetup() != System.Windows.Forms.DialogResult.OK) return null;
            return printer;
        }

        /// <summary>
        /// Returns true only for a left-button press while the active action is not a
        /// rectangle-pick, point-pick or grip-move action. In those three cases it returns false.
        /// </summary>
        public static bool HandleMouseDown(this vdDocument doc, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Left) return false;
            BaseAction activeAction = doc.ActiveLayOut.ActiveAction;
            if (activeAction is ActionGetRectFromPointSelectDCS) return false;
            if (activeAction is ActionGetPoint) return false;
            if (activeAction is VectorDraw.Professional.ActionUtilities.CmdMoveGripPoints) return false;
            return true;
        }
        /// <summary>
        /// Lets the user drag a rectangle that starts at the current mouse location, converted to
        /// view coordinates, and returns the figures inside it. No rectangle gives null.
        /// </summary>
        public static SelectedObjectArray DoWindowSelectionEx(this vdDocument doc)
        {
            Box bx = null;
            bool AllBoxFlag = false;
            gPoint pntViewCS = doc.World2ViewMatrix.Transform(doc.ActiveLayOut.OverAllActiveAction.MouseLocation);
            doc.ActionUtility.getUserRectViewCS(pntViewCS, true, ref bx, ref AllBoxFlag);
            if (bx != null)
            {
                try
                {
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                    // The wait cursor is shown only while the selection is computed and is reset
                    // in finally, including on return.
                    return doc.ActiveLayOut.GetTransformedSelectedObjects(bx.TogPoints(), true);
                }
                finally
                {
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                }
            }
            return null;
        }
        /// <summary>
        /// Replaces the document's active hatch settings with a new solid or pattern fill, then
        /// sets transparency 100 and copies aColor into the fill colour.
        /// </summary>
        public static void SetAreaHatch(this vdDocument doc, vdColor aColor, bool isSolid)
        {
            if (isSolid) doc.ActiveHatchProperties = new vdHatchProperties(VdConstFill.VdFillModeSolid);
            else doc.ActiveHatchProperties = new vdHatchProperties(VdConstFill.VdFillModePattern);
            doc.ActiveHatchProperties.Solid2dTransparency = 100;
            doc.ActiveHatchProperties.FillColor.CopyFrom(aColor);
        }
        /// <summary>
        /// Creates a new no-fill hatch only when the current one is not already no-fill.
        /// </summary>
        public static void ResetAreaHatch(this vdDocument doc)
        {
            if (doc.ActiveHatchProperties.FillMode != VdConstFill.VdFillModeNone)
                doc.ActiveHatchProperties = new vdHatchProperties(VdConstFill.VdFillModeNone);
        }
        /// <summary>
        /// Picks the zoom command by a case-insensitive substring of the bar item's name, tested in
        /// the order ZoomIn, ZoomOut, ZoomWindow, ZoomExtents. A name matching none of these does
        /// nothing.
        /// </summary>
        public static void ZoomAction(this vdDocument doc, BarItem bi)
        {
            if (bi.Name.IndexOf("ZoomIn", StringComparison.InvariantCultureIgnoreCase) >= 0) vdCommandAction.ZoomIn_Ex(doc);
            else if (bi.Name.IndexOf("ZoomOut", StringComparison.InvariantCultureIgnoreCase) >= 0) vdCommandAction.ZoomOut_Ex(doc);
            else if (bi.Name.IndexOf("ZoomWindow", StringComparison.InvariantCultureIgnoreCase) >= 0) doc.ZoomW();
            else if (bi.Name.IndexOf("ZoomExtents", StringComparison.InvariantCultureIgnoreCase) >= 0) vdCommandAction.ZoomE_Ex(doc);
        }
        /// <summary>
        /// Runs the zoom-window command with the document's permission set to ReadOnly, and
        /// restores the previous permission in finally.
        /// </summary>
        public static void ZoomW(this vdDocument doc)
        {
            vdFileProperties.FilePermissionsEnum aPerm = doc.FileProperties.FilePermissions;
            try
            {
                doc.FileProperties.FilePermissions = vdFileProperties.FilePermissionsEnum.ReadOnly;
                vdCommandAction.ZoomW_Ex(doc);
            }
            finally
            {
                doc.FileProperties.FilePermissions = aPerm;
            }
        }
        /// <summary>
        /// Returns the shared empty layer named by valleNiaExt.EmptyLayerName, creating it with
        /// document defaults on first use. Unlike GetLayer, it never unfreezes an existing layer.
        /// </summary>
        public static vdLayer EmptyLayer(this vdDocument doc)
        {
            vdLayer lr = doc.Layers.FindName(valleNiaExt.EmptyLayerName);
            if (lr == null)
            {
                lr = new vdLayer();
                lr.Name = valleNiaExt.EmptyLayerName;
                lr.SetUnRegisterDocument(doc);
                lr.setDocumentDefaults();
                doc.Layers.AddItem(lr);
            }
            return lr;
        }
        /// <summary>
        /// Turns on selection preview for a figure under the mouse and for inserted entities, using
        /// a preview colour whose alpha is 0.
        /// </summary>
        public static void PrepareOnFigureMouseOverEvent(this vdDocument doc)
        {
            doc.GlobalRenderProperties.SelectionPreview = VectorDraw.Render.vdRenderGlobalProperties.SelectionPreviewFlags.OnMouseOverFigure | VectorDraw.Render.vdRenderGlobalProperties.SelectionPreviewFlags.OnInsertEntity | VectorDraw.Render.vdRenderGlobalProperties.SelectionPreviewFlags.UseColor;
            doc.GlobalRenderProperties.SelectionPreviewColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
        }
        /// <summary>
        /// Returns the figure under the mouse that lies directly inside the main drawing's insert.
        /// It must have exactly one owner, and that owner must be the main drawing. With
        /// returnFirst the first hit is returned whatever its owners.
        /// </summary>
        public static TransformedFigure GetFigureOnMouse(this vdDocument doc, bool returnFirst = false)
        {
            SelectedObjectArray objs = doc.GetObjectsArray();
            if (objs == null) return null;
            vdInsert drawing = doc.MainDrawing();
            foreach (SelectedObject obj in objs)
            {
                if (returnFirst) return obj.SelectedEntity;
                // Top-level figures, which have no owners, and figures nested more than one insert
                // deep are passed over.
                if (obj.Owners == null || obj.Owners.Count == 0 || obj.Owners.Count > 1) continue;
                var owner = obj.Owners[0].Entity as vdInsert;
                if (owner == null || owner != drawing) continue;
                return obj.SelectedEntity;
            }
            return null;
        }
        /// <summary>
        /// Returns what the user points at inside the main drawing, taking the hit's outermost
        /// owner as the main drawing's insert. A hit nested deeper returns the owner one level
        /// inside the main drawing, such as an inner block insert, instead of the leaf figure.
        /// </summary>
        public static TransformedFigure GetMainDrawingFigureOnMouse(this vdDocument doc)
        {
            SelectedObjectArray objs = doc.GetObjectsArray();
            if (objs == null) return null;
            vdInsert drawing = doc.MainDrawing();
            foreach (SelectedObject obj in objs)
            {
                if (obj.Owners == null || obj.Owners.Count == 0) continue;
                // The last owner in the list is treated as the outermost one and must be the main
                // drawing's insert.
                var owner = obj.Owners[obj.Owners.Count - 1].Entity as vdInsert;
                if (owner == null || owner != drawing) continue;
                // Example: owners [innerInsert, mainDrawing] return innerInsert's transformed
                // figure; owners [mainDrawing] alone return the selected entity itself.
                if (obj.Owners.Count > 1) return obj.Owners[obj.Owners.Count - 2];
                return obj.SelectedEntity;
            }
            return null;
        }
        /// <summary>
        /// Picks the figures inside a square of PickSize pixels centred on the current mouse
        /// location. Null is returned when there is no active layout, no overall action or no mouse
        /// location.
        /// </summary>
        static SelectedObjectArray GetObjectsArray(this vdDocument doc)
        {
            if (doc.ActiveLayOut == null) return null;
            if (doc.ActiveLayOut.OverAllActiveAction == null) return null;
            gPoint mouseWorld = doc.ActiveLayOut.OverAllActiveAction.MouseLocation;
            if (mouseWorld != null)
            {
                gPoint mousePixel = doc.World2PixelMatrix.Transform(mouseWorld);
                int P = doc.ActiveLayOut.Render.GlobalProperties.PickSize;
                // Integer halving sets the square's size. Example: PickSize 10 at pixel (200,150)
                // gives corners (195,145) and (205,155); an odd PickSize 7 gives a square 6 pixels
                // wide.
                System.Drawing.Point p1Pix = new System.Drawing.Point((int)mousePixel.x - P / 2, (int)mousePixel.y - P / 2);
                System.Drawing.Point p2Pix = new System.Drawing.Point((int)mousePixel.x + P / 2, (int)mousePixel.y + P / 2);
                gPoints pts = new gPoints();
                pts.Add(doc.ActiveLayOut.Render.Pixel2View(p1Pix));
                pts.Add(doc.ActiveLayOut.Render.Pixel2View(p2Pix));
                return doc.ActiveLayOut.GetTransformedSelectedObjects(pts, true);
            }
            else return null;
        }
        /// <summary>
        /// Returns the stored osnap mode. Without a stored value it returns DefaultOsnapMode for
        /// vector drawings and 0 for raster ones. A stored string that is not an integer makes
        /// Convert.ToInt32 throw.
        /// </summary>
        public static int GetOsnapMode(this vdDocument doc)
        {
            var xp = doc.GetXPropStr(OsnapModeStr);
            return xp != "" ? Convert.ToInt32(xp) : doc.DrngOfSheetIsVector() ? (int)DefaultOsnapMode : 0;
        }
        /// <summary>
        /// Stores the current osnap mode once a mode has been stored before or the current mode is
        /// not NONE. Otherwise it stores the default for the drawing's kind, so a raster drawing
        /// gets 0.
        /// </summary>
        public static void StoreOsnapMode(this vdDocument doc)
        {
            var mode = doc.osnapMode;
            if (doc.Model.XProperties.FindName(OsnapModeStr) != null || doc.osnapMode != OsnapMode.NONE) doc.SetXProp(OsnapModeStr, (int)mode);
            else doc.SetXProp(OsnapModeStr, doc.DrngOfSheetIsVector() ? (int)DefaultOsnapMode : 0);
        }
        /// <summary>
        /// Switches osnap on or off while keeping the mode in storedOsnapMode across calls. A
        /// stored NONE or DISABLE is first replaced with DefaultOsnapMode and applied, whatever
        /// disableOsnaps says.
        /// </summary>
        public static void SetOsnap(this vdDocument doc, bool disableOsnaps, ref OsnapMode storedOsnapMode)
        {
            if (storedOsnapMode == OsnapMode.DISABLE || storedOsnapMode == OsnapMode.NONE)
            {
                storedOsnapMode = DefaultOsnapMode;
                doc.osnapMode = storedOsnapMode;
            }
            else
            {
                // Enabling restores the stored mode. Disabling first copies the live mode into
                // storedOsnapMode, so that a later enable brings it back.
                if (!disableOsnaps) doc.osnapMode = storedOsnapMode;
                else
                {
                    storedOsnapMode = doc.osnapMode;
                    doc.osnapMode = OsnapMode.DISABLE;
                    BaseAction activeAction = doc.ActiveLayOut.OverAllActiveAction;
                    if (activeAction != null)
                    {
                        // The running action's snap markers are cleared and hidden, so no stale
                        // snap point stays on screen after disabling.
                        activeAction.SetOsnapPoints(null, null);
                        activeAction.Hide();
                    }
                }
            }
        }

        /// <summary>
        /// True whenever GetImageDrawing finds no single-image main drawing, which includes a sheet
        /// with no main drawing at all.
        /// </summary>
        public static bool DrngOfSheetIsVector(this vdDocument doc)
        {
            if (doc.GetImageDrawing() == null) return true;
            return false;
        }
        /// <summary>
        /// Checks the active layout directly instead of the main drawing: a layout holding exactly
        /// one vdImage is raster, and anything else, including a null document, counts as vector.
        /// </summary>
        public static bool DrngIsVector(vdDocument doc)
        {
            if (doc == null) return true;
            if (doc.ActiveLayOut.Entities.Count == 1 && doc.ActiveLayOut.Entities[0] is vdImage) return false;
            return true;
        }
        /// <summary>
        /// True as soon as any layer of this document, not of its references, is a measurement
        /// layer.
        /// </summary>
        public static bool HasMeasurements(this vdDocument doc)
        {
            foreach (vdLayer lr in doc.Layers) if (lr.IsMeasurementLayer()) return true;
            return false;
        }
        /// <summary>
        /// Returns the alcDimStyle dimension style. It is created with blue text and lines, 2
        /// decimals, text height 0.15 and a bold text style the first time it is needed. An
        /// existing style is returned as it is, so later changes to these settings do not reach it.
        /// </summary>
        public static vdDimstyle alcDimStyle(this vdDocument dc)
        {
            string DimStyleName = "alcDimStyle";
            vdDimstyle dimSty = dc.DimStyles.FindName(DimStyleName);
            if (dimSty == null)
            {
                dimSty = dc.DimStyles.Add(DimStyleName);
                dimSty.TextColor = new VectorDraw.Professional.vdObjects.vdColor(Color.Blue);
                dimSty.DecimalPrecision = 2;
                dimSty.ExtLineDist2 = dimSty.ExtLineDist1;
                dimSty.TextHeight = 0.15;
                dimSty.DimLineColor = new VectorDraw.Professional.vdObjects.vdColor(Color.Blue);
                dimSty.ExtLineColor = new VectorDraw.Professional.vdObjects.vdColor(Color.Blue);
                dimSty.TextStyle = dc.alcTextDimStyle();
            }
            return dimSty;
        }
        /// <summary>
        /// Bold text style used by alcDimStyle, created on first use; an existing one is returned
        /// unchanged.
        /// </summary>
        public static vdTextstyle alcTextDimStyle(this vdDocument dc)
        {
            string TextStyleName = "alcTextDimStyle";
            vdTextstyle textDimSty = dc.TextStyles.FindName(TextStyleName);
            if (textDimSty == null)
            {
                textDimSty = dc.TextStyles.Add(TextStyleName);
                textDimSty.Extra.Bold = true;
            }
            return textDimSty;
        }
        /// <summary>
        /// Bold text style of height 0.15 for measured-area labels, created once and then reused.
        /// </summary>
        public static vdTextstyle alcMeasuredAreaTextStyle(this vdDocument dc)
        {
            string TextStyleName = "alcMeasuredAreaTextStyle";
            vdTextstyle textMeasuredAreaSty = dc.TextStyles.FindName(TextStyleName);
            if (textMeasuredAreaSty == null)
            {
                textMeasuredAreaSty = dc.TextStyles.Add(TextStyleName);
                textMeasuredAreaSty.Height = 0.15;
                textMeasuredAreaSty.Extra.Bold = true;
            }
            return textMeasuredAreaSty;
        }

        /// <summary>
        /// Renders the world box bxSource into a 24-bit bitmap FixedHeight pixels high, with the
        /// width taken from the box's aspect ratio after the margin is added. Any exception is
        /// swallowed, so a failure before the bitmap exists returns null.
        /// </summary>
        public static Bitmap GetBMPOfRect(this vdDocument dc, Box bxSource, int FixedHeight, Color BackgroundColor, double marginInPixels)
        {
            Bitmap aBmp = null;
            Color docBkColor = dc.Palette.Background;
            try
            {
                // The palette background is swapped only when it differs, and the finally block
                // restores it under the same condition.
                if (docBkColor != BackgroundColor) dc.Palette.Background = BackgroundColor;
                Box bxView = new Box(new gPoint(bxSource.Left, bxSource.Bottom), new gPoint(bxSource.Right, bxSource.Top));
                // World units per output pixel. Example: a box 100 units high at FixedHeight 500
                // gives 0.2 units per pixel, and a 10-pixel margin adds 2 units through AddWidth.
                double unitsPerPixel = bxView.Height / FixedHeight;
                bxView.AddWidth(unitsPerPixel * marginInPixels);
                // Example: with no margin, a box 200 by 100 at height 500 becomes 1000 pixels
                // wide. A zero width is raised to 1 so the Bitmap constructor accepts it.
                int imgWidth = (int)Math.Round(FixedHeight * bxView.Width / bxView.Height);
                imgWidth = imgWidth == 0 ? 1 : imgWidth;
                aBmp = new Bitmap(imgWidth, FixedHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                Graphics gr = Graphics.FromImage(aBmp);
                // RenderToGraphics takes the area in view coordinates, so the world box is
                // transformed by the current world-to-view matrix first.
                bxView.TransformBy(dc.World2ViewMatrix);
                dc.Model.RenderToGraphics(gr, bxView, aBmp.Width, aBmp.Height);
                gr.Dispose();
            }
            catch { }
            finally
            {
                if (docBkColor != BackgroundColor) dc.Palette.Background = docBkColor;
            }
            return aBmp;
        }
        /// <summary>
        /// Turns off highlight and grips on each figure in the set. When the set is not empty and a
        /// document is given, it empties the set and refreshes the active layout's control.
        /// </summary>
        public static void ClearAllGrips(this vdDocument doc, vdSelection GripSelection)
        {
            if (GripSelection == null) return;
            foreach (var ent in GripSelection)
            {
                ent.SetHighlight(false, false);
                ent.ShowGrips = false;
            }
            if (GripSelection.Count > 0 && doc != null)
            {
                GripSelection.RemoveAllElements();
                doc.ActiveLayOut.RefreshGraphicsControl(doc.ActiveLayOut.ActiveActionRender.control);
            }
        }
        /// <summary>
        /// Clears the grip set of the current layout and viewport, as returned by
        /// GetGripsCollection.
        /// </summary>
        public static void ClearSelection(this vdDocument doc)
        {
            doc.ClearAllGrips(doc.GetGripsCollection());
        }
        /// <summary>
        /// Measures text by building an unregistered vdText with the given style and height and
        /// reading its bounding box after Update. An empty string returns 0 without building
        /// anything.
        /// </summary>
        public static double GetTextMeasurement(this vdDocument doc, string str, string stylename, double height, bool GetWidth)
        {
            if (str == string.Empty) return 0;
            vdText aText = new vdText();
            aText.SetUnRegisterDocument(doc);
            aText.setDocumentDefaults();
            // A style name that is not found leaves the document's default style on the text.
            if (doc.TextStyles.FindName(stylename) != null) aText.Style = doc.TextStyles.FindName(stylename);
            aText.TextString = str;
            aText.Height = height;
            aText.Update(); // υπολογίζει το BoundingBox
            return GetWidth ? aText.BoundingBox.Width : aText.BoundingBox.Height;
        }
        /// <summary>
        /// First non-deleted layer whose named XProperty matches XPropValue by IsEqual, or null.
        /// </summary>
        public static vdLayer GetLayerOnXProp(this vdDocument doc, string XPropName, string XPropValue)
        {
            if (doc == null) return null;
            foreach (vdLayer lr in doc.Layers) if (!lr.Deleted && XPropValue.IsEqual(lr.XPropValStr(XPropName))) return lr;
            return null;
        }

        /// <summary>
        /// Same search over all primaries from GetPrimaries(true), returning the first non-deleted
        /// match.
        /// </summary>
        public static vdPrimary GetOnXProp(this vdDocument doc, string XPropName, string XPropValue)
        {
            vdPrimariesList arr = doc.GetPrimaries(true);
            foreach (vdPrimary aPrim in arr) if (!aPrim.Deleted && XPropValue.IsEqual(aPrim.GetXPropStr(XPropName))) return aPrim;
            return null;
        }

        /// <summary>
        /// Runs the polyline command, limiting it through an ActionStart handler that reads the
        /// PlSegmentsNo model XProperty. It returns the last entity of the active layout when the
        /// command succeeds and that entity is a polyline.
        /// </summary>
        public static vdPolyline GetPolylineSegmentsNo(this vdDocument doc, int segementsNo)
        {
            try
            {
                // The limit is passed to the static handler through the document's XProperty,
                // because the handler has only the sender to read from.
                doc.SetXProp("PlSegmentsNo", segementsNo);
                doc.ActionStart += doc_GetPolylineSegmentsNo_ActionStart;
                if (doc.CommandAction.CmdPolyLine(null)) return doc.ActiveLayOut.Entities.Last as vdPolyline;
            }
            finally
            {
                // The handler, the temporary XProperty and the tooltip are removed in finally, so
                // the limit applies to this command only.
                doc.ToolTipText = "";
                doc.DeleteXProp("PlSegmentsNo");
                doc.ActionStart -= doc_GetPolylineSegmentsNo_ActionStart;
            }
            return null;
        }
        /// <summary>
        /// Cancels the starting polyline action once the last polyline already has more vertices
        /// than the stored limit. Example: with limit 3, a polyline holding 4 vertices cancels the
        /// next step. A missing property reads as 0, which cancels as soon as any vertex exists.
        /// </summary>
        static void doc_GetPolylineSegmentsNo_ActionStart(object sender, string actionName, ref bool cancel)
        {
            if (string.Compare(actionName, "BaseAction_ActionPolyLine", true) == 0)
            {
                vdPolyline pl = (sender as vdDocument).ActiveLayOut.Entities.Last as vdPolyline;
                if (pl != null && pl.VertexList != null)
                {
                    if (pl.VertexList.Count > GetXPropStr(sender as vdDocument, "PlSegmentsNo").ToInt(0)) cancel = true;
                }
            }
        }

        /// <summary>
        /// Returns the block used as a mark, loading it from disk when the document lacks it or it
        /// is empty. The block's bounding-box width is scaled to blkSize, and the same factor is
        /// written to ScaleX and ScaleY. An empty name returns null without changing the scales.
        /// </summary>
        public static vdBlock GetBlock4Mark(this vdDocument doc, IProjectDomainExt proj, string blkName, double blkSize, ref double ScaleX, ref double ScaleY, string blocksPath = "")
        {
            if (string.IsNullOrEmpty(blkName)) return null;
            // Unused blocks and erased items are purged before the lookup, so only blocks still in
            // use survive to be found.
            doc.ClearRowBlocks();
            vdBlock blk = doc.Blocks.FindName(blkName);
            if (blk == null || blk.Entities.Count == 0)
            {
                // File extensions are tried in this order, and the first file that loads wins.
                string[] xts = new string[] { @"vdml", "vdcl", "dwg" };
                string path = blocksPath == "" ? valleNiaExt.CountBlocksPath : blocksPath;
                // A missing trailing backslash is added so the folder and file name join
                // correctly.
                if (!path.EndsWith(@"\")) path += @"\";
                foreach (string xt in xts)
                {
                    blk = doc.Blocks.AddFromFile(path + blkName + "." + xt, true);
                    if (blk != null) break;
                }
                if (blk != null)
                {
                    blk.Name = blkName;
                    // Tagging the block with Block4Mark = 1 lets SetBlock4MarkEntitiesColor find
                    // it again after the document is reloaded.
                    blk.SetXProp("Block4Mark", 1);
                    blk.SetBlock4MarkEntitiesColor();
                }
                else ilLIB.ThrowExceptionSNH("Block for mark not found");
            }
            if (blk != null)
            {
                // Only the layer of the block's first entity is unfrozen, so a block with no
                // entities would fail here.
                if (blk.Entities[0].Layer.IsFrozen()) blk.Entities[0].Layer.SetFrozen(false, false, false);
                Box bx = blk.BoundingBox();
                double ws = blkSize;
                // A zero blkSize is replaced by the default mark size for the sheet's drawing
                // unit.
                if (ws.IsZero()) ws = UnitsLIB.GetDefaultBlockMarkSize(doc.DrngUnit(proj));
                // Example: target size 0.5 and a block 2 units wide give a factor of 0.25 on both
                // axes, which keeps the aspect ratio.
                ScaleX = ws / bx.Width;
                ScaleY = ScaleX;
            }
            return blk;
        }
        /// <summary>
        /// Reapplies mark colours to every block tagged Block4Mark = "1"; DocFromDataRow calls this
        /// after each load.
        /// </summary>
        public static void SetBlock4MarkEntitiesColor(this vdDocument doc)
        {
            if (doc == null) return;
            foreach (vdBlock aBlk in doc.Blocks) if (valleNiaExt.XPropValStr(aBlk, "Block4Mark") == "1") aBlk.SetBlock4MarkEntitiesColor();
        }

        /// <summary>
        /// Builds a temporary selection of every figure whose HighLight flag is set, through a
        /// filter callback.
        /// </summary>
        static vdSelection GetHighLighted(this vdDocument doc)
        {
            if (doc == null) return null;
            vdSelection hlSelection = new vdSelection("highlight");
            hlSelection.SetUnRegisterDocument(doc);
            vdFilterObject filter = new vdFilterObject();
            filter.FilterProperty += new vdFilterObject.FilterPropertyEventHandler(Filter_HighLighted);
            hlSelection.FilterSelect(filter);
            return hlSelection;
        }
        static void Filter_HighLighted(vdFilterObject sender, vdFigure fig, ref bool AddTo)
        {
            AddTo = fig.HighLight;
        }
        /// <summary>
        /// Clears the highlight flag on each highlighted figure and updates each figure so the
        /// change shows.
        /// </summary>
        public static void ClearHighlighted(this vdDocument doc)
        {
            if (doc == null) return;
            vdSelection hlSelection = doc.GetHighLighted();
            foreach (vdFigure fig in hlSelection)
            {
                fig.HighLight = false;
                fig.UpdateEx();
            }
        }
        /// <summary>
        /// Stores the flag as model XProperty DocIsModified, 1 or 0, separate from any modified
        /// state the library keeps.
        /// </summary>
        public static void IsModified(this vdDocument doc, bool isModified)
        {
            doc.SetXProp("DocIsModified", isModified ? 1 : 0);
        }
        /// <summary>
        /// True only when DocIsModified reads exactly "1"; a missing property means false.
        /// </summary>
        public static bool IsModified(this vdDocument doc)
        {
            return doc.GetXPropStr("DocIsModified") == "1";
        }

        /// <summary>
        /// Reads the sheet's operation mode from its XProperty and defaults to Extraction when it
        /// is empty.
        /// </summary>
        public static DrawingOperationMode OperationMode(this vdDocument doc)
        {
            string str = doc.GetXPropStr("xpropSheetOperationMode");
            if (string.IsNullOrEmpty(str)) return DrawingOperationMode.Extraction;
            return str.ObjectToEnum<DrawingOperationMode>();
        }
        /// <summary>
        /// Clears the current grip selection, then adds fig to the selection when it is not null.
        /// </summary>
        public static void SelectFigure(this vdDocument doc, vdFigure fig)
        {
            doc.ClearSelection();
            if (fig != null) fig.AddToSelection(null);
        }
        /// <summary>
        /// Returns every unfrozen layer name, each wrapped as ";name;", across the document and its
        /// external-reference blocks. blocksDone collects upper-cased block names as ";NAME;" so no
        /// reference is walked twice, which also stops cycles. Example: layers A and B give
        /// ";A;;B;".
        /// </summary>
        public static string GetVisibleLayers(this vdDocument doc, ref string blocksDone)
        {
            if (doc == null) return "";
            string visibleLayers = "";
            foreach (vdLayer lr in doc.Layers) if (!lr.IsFrozen()) visibleLayers += ";" + lr.Name + ";";
            foreach (vdBlock blk in doc.Blocks)
            {
                // A block is walked only when it is an xref, is not yet in blocksDone and has a
                // loaded document.
                if (blk.IsXref && blocksDone.IndexOf(";" + blk.Name.ToUpper() + ";") < 0 && blk.ToDocument() != null)
                {
                    blocksDone += ";" + blk.Name.ToUpper() + ";";
                    visibleLayers += blk.ToDocument().GetVisibleLayers(ref blocksDone);
                }
            }
            return visibleLayers;
        }
        /// <summary>
        /// Switches the sheet to black and white. A vector drawing is grayed and gets a white
        /// background; a raster drawing has its image replaced by a thresholded copy.
        /// </summary>
        public static void SetToBW(this vdDocument doc)
        {
            if (doc.DrngOfSheetIsVector())
            {
                // A sheet without a main drawing has no drawing to gray.
                vdInsert drawing = doc.MainDrawing();
                // A sheet without a main drawing only gets its background set to white.
                vdDocument vectDoc = drawing != null ? drawing.Block.ToDocument() : null;
                if (vectDoc != null) vectDoc.AllEntitiesToGray(Color.Gray, Color.LightGray, false);
                doc.Palette.Background = Color.White;
            }
            else
            {
                // The threshold value 210 is passed to ThresholdFilter. The result replaces the
                // image through ReplaceImage, which only acts when the main drawing's document
                // holds exactly one image and one entity.
                Bitmap bm = ImagingFuncs.ThresholdFilter((Bitmap)doc.GetImageDrawing().ImageDefinition.Image.Image, 210, true);
                doc.MainDrawing().Block.ToDocument().ReplaceImage(bm, System.Drawing.Imaging.ImageFormat.Bmp);
            }
        }
        /// <summary>
        /// Any view direction other than exactly (0,0,1) counts as 3D.
        /// </summary>
        public static bool ViewIs3D(this vdDocument doc)
        {
            return (gPoint)doc.ActiveLayOut.ViewDir != new Vector(0, 0, 1);
        }
        /// <summary>
        /// Cancels the running command and switches to the top view, but only when the view is
        /// currently 3D.
        /// </summary>
        public static void ViewTo2D(this vdDocument doc)
        {
            if (!doc.ViewIs3D()) return;
            doc.CommandAction.Cancel();
            doc.CommandAction.View3D("VTop");
        }
        /// <summary>
        /// Cancels the document's running command when the application's cancel message arrives.
        /// With an empty param the call does nothing, and a sender that is not a vdDocument is
        /// reported through ThrowExceptionSNH.
        /// </summary>
        public static void HandleDocOnActionJobLoopExEvent(object sender, object action, VectorDraw.WinMessages.MessageManager.MSG msg, ref bool cancel, string param = "")
        {
            if (param == "") return;
            if (!(sender is vdDocument)) ilLIB.ThrowExceptionSNH("Sender in 'OnActionJobLoopEx' is NOT vdDocument");
            if (msg.message == AppSpec.Flags.MessageToCancelDocActions) (sender as vdDocument).CommandAction.Cancel();
        }
        /// <summary>
        /// Draws a scale bar at the lower left of the layout's extents: a black line on the Notes
        /// layer plus a label with the scale and unit. The label is shrunk until it fits in a third
        /// of the bar's length.
        /// </summary>
        public static void DrawScale(this vdDocument doc, IProjectDomainExt proj)
        {
            Box bx = doc.ActiveLayOut.Entities.GetBoundingBox(false, true);
            // Example: extents 1000 by 500 give a bar 100 long starting 10 from the left and 5
            // above the bottom, with a starting text height of 5.
            double dim_Len = bx.Width / 10;
            double dim_Height = bx.Height;
            double start_X = bx.Left + dim_Len / 10;
            double start_Y = bx.Bottom + dim_Height / 100;
            gPoint startPt = new gPoint(start_X, start_Y);
            gPoint endPt = new gPoint(start_X + dim_Len, start_Y);
            vdLine aLine = new vdLine(doc, startPt, endPt);
            aLine.setDocumentDefaults();
            aLine.PenColor = new VectorDraw.Professional.vdObjects.vdColor(Color.Black);
            aLine.Layer = doc.GetLayer(SpecialLayers.Notes);
            doc.ActiveLayOut.Entities.AddItem(aLine);

            //Text String = Scale (GlobalScale of the scale spec; if empty the scale spec) + Unit
            vdText aText = new vdText();
            aText.SetUnRegisterDocument(doc);
            aText.setDocumentDefaults();
            aText.Layer = doc.GetLayer(SpecialLayers.Notes);
            string msg = doc.DrawingPropsOfSheet(proj).ScaleSpec;
            string scale = msg.ReadToken(ScaleSpecItems.GlobalScale.ToString(), ";");
            // The label shows the GlobalScale token of the scale specification when present,
            // otherwise the whole specification, otherwise "1:1", followed by the unit in
            // brackets.
            aText.TextString = "Scale " + (scale != "" ? scale : (msg != "" ? msg : "1:1")) + "  (" + doc.DrawingPropsOfSheet(proj).Unit + ")";
            aText.Height = dim_Height / 100;
            // Each pass cuts the height by 10 percent until the text width is at most a third of
            // the bar. Example: height 5 becomes 4.5, then 4.05, and so on.
            while (true)
            {
                aText.Update();// υπολογίζει το BoundingBox
                if (aText.BoundingBox.Width <= dim_Len / 3) break;
                aText.Height = aText.Height - aText.Height / 10;
            }
            // The text starts a third of the way along the bar, slightly below it, with a baseline
            // vertical justification.
            aText.InsertionPoint = new gPoint(start_X + dim_Len / 3, start_Y - 2 * (dim_Height / 1000));
            aText.PenColor = new VectorDraw.Professional.vdObjects.vdColor(Color.Black);
            aText.VerJustify = VdConstVerJust.VdTextVerBaseLine;
            doc.ActiveLayOut.Entities.AddItem(aText);
            doc.Redraw(true);
        }
        /// <summary>
        /// Adds the layers of the document into a name-keyed dictionary, creating one when null,
        /// and keeps the first layer seen for each name. It then follows the main drawing's
        /// document, or, when there is none, each external reference.
        /// </summary>
        public static Dictionary<string, vdLayer> GetLayers(this vdDocument doc, Dictionary<string, vdLayer> layers)
        {
            if (layers == null) layers = new Dictionary<string, vdLayer>();
            foreach (vdLayer lr in doc.Layers) if (!layers.ContainsKey(lr.Name)) layers.Add(lr.Name, lr);
            var drawing = doc.MainDrawing();
            if (drawing != null && drawing.Block.ToDocument() != null) drawing.Block.ToDocument().GetLayers(layers);
            else
            {
                foreach (vdDocument aDoc in doc.ExternalReferences)
                {
                    if (aDoc != null)
                    {
                        foreach (vdLayer lr in aDoc.Layers) GetLayers(aDoc, layers);
                        if (aDoc.ExternalReferences != null) GetLayers(aDoc, layers);
                    }
                }
            }
            return layers;
        }
        /// <summary>
        /// Measurement layers of this document accepted by BelongsToOwner2dOrRebars; with
        /// onlyVisible, frozen ones are left out.
        /// </summary>
        public static List<vdLayer> GetMsrmntLayers(this vdDocument doc, IProjectDrawingsManagement projectDrawingsManagement, bool onlyVisible)
        {
            List<vdLayer> msrmntLayers = new List<vdLayer>();
            foreach (vdLayer lr in doc.Layers)
                if ((lr.IsMeasurementLayer()
                    && (!onlyVisible || !lr.IsFrozen()))
                    && projectDrawingsManagement.BelongsToOwner2dOrRebars(lr)) msrmntLayers.Add(lr);
            return msrmntLayers;
        }
        /// <summary>
        /// Unfreezes layer 0, then freezes each measurement layer whose name is not in
        /// visibleLayers. A null list leaves every measurement layer visible. The view is zoomed to
        /// extents and redrawn afterwards.
        /// </summary>
        public static void SetMsrmntLayers(this vdDocument doc, List<string> visibleLayers)
        {
            doc.Layer0().SetFrozen(false, false, false);
            foreach (vdLayer lr in doc.Layers) if (lr.IsMeasurementLayer())
                    lr.SetFrozen(visibleLayers != null && visibleLayers.IndexOf(lr.Name) < 0, false, false);
            doc.ZoomExtents();
            doc.Redraw(true);
        }
        /// <summary>
        /// All measurement layers of this document, without any visibility or ownership filter.
        /// </summary>
        public static List<vdLayer> GetMsrmntLayers(this vdDocument doc)
        {
            List<vdLayer> msrmntLayers = new List<vdLayer>();
            foreach (vdLayer lr in doc.Layers)
                if (lr.IsMeasurementLayer()) msrmntLayers.Add(lr);
            return msrmntLayers;
        }
        /// <summary>
        /// Appends all layers, duplicates included, from the document and then from the main
        /// drawing's document. Without a main drawing it takes them from each external reference,
        /// recursively.
        /// </summary>
        public static void GetLayersList(this vdDocument doc, List<vdLayer> layers)
        {
            foreach (vdLayer lr in doc.Layers) layers.Add(lr);
            vdInsert drawing = doc.MainDrawing();
            if (drawing != null)
            {
                if (drawing.Block.ToDocument() != null) drawing.Block.ToDocument().GetLayersList(layers);
            }
            else
            {
                foreach (vdDocument aDoc in doc.ExternalReferences)
                {
                    if (aDoc != null)
                    {
                        aDoc.GetLayersList(layers);
                    }
                }
            }
        }
        /// <summary>
        /// Reports whether a command is running, meaning more than one action is stacked. When
        /// exactly two are stacked and the first is a rectangle-pick action, that action is
        /// cancelled and false is returned, so this check can change the document state.
        /// </summary>
        public static bool InAction(this vdDocument doc)
        {
            bool retVal = false;
            if (doc.ActionLayout.Actions != null && doc.ActionLayout.Actions.Count > 1)
            {
                retVal = true;
                if (doc.ActionLayout.Actions.Count == 2)
                    if (doc.ActionLayout.Actions.ToArray()[0] is ActionGetRectFromPointSelectDCS)
                    {
                        doc.CommandAction.Cancel();
                        retVal = false;
                    }
            }
            return retVal;
        }
        /// <summary>
        /// Freezes every layer not named in layersToShow, a semicolon-separated list or "ALL", and
        /// unfreezes the named ones. It then repeats this for the main drawing's document or the
        /// external references. setLrVisFunc, when given, receives each layer and its visible flag
        /// instead of SetFrozen being called.
        /// </summary>
        public static void SetLayersVisibility(this vdDocument doc, string layersToShow, bool isMainDoc = true, valleNiaExt.LayerVisibilitySet setLrVisFunc = null,
            bool skipMsrmntLayers = false)
        {
            if (doc == null) return;
            doc.EmptyLayer();
            vdLayer initialLayer = null;
            try
            {
                initialLayer = doc.ActiveLayer;
                // The empty layer is unfrozen and made active before the loop, and the loop never
                // freezes it.
                doc.EmptyLayer().SetFrozen(false, false, false);
                doc.ActiveLayer = doc.EmptyLayer();
                foreach (vdLayer lr in doc.Layers)
                {
                    if (skipMsrmntLayers && lr.IsMeasurementLayer()) continue;
                    // Names match exactly inside ";" delimiters. Example: layersToShow "A;B"
                    // becomes ";A;B;", which contains ";B;" but not ";AB;".
                    var frozen = (layersToShow == "ALL" || lr == doc.EmptyLayer() || (";" + layersToShow + ";").IndexOf(";" + lr.Name + ";") >= 0) ? false : true;
                    if (setLrVisFunc != null) setLrVisFunc(lr, !frozen);
                    else lr.SetFrozen(frozen, false, false);
                }
                // The main document hands on to its main drawing's document, whose call does not
                // pass skipMsrmntLayers and so uses false. Without a main drawing it calls itself
                // with isMainDoc false, which then goes on to the external references.
                if (isMainDoc)
                {
                    vdInsert drawing = doc.MainDrawing();
                    if (drawing != null) drawing.Block.ToDocument().SetLayersVisibility(layersToShow, false, setLrVisFunc);
                    else doc.SetLayersVisibility(layersToShow, false, setLrVisFunc, skipMsrmntLayers);
                }
                else
                {
                    foreach (vdDocument xDoc in doc.ExternalReferences)
                    {
                        xDoc.SetLayersVisibility(layersToShow, false, setLrVisFunc, skipMsrmntLayers);
                    }
                }
            }
            finally
            {
                // The original active layer comes back only when it is still unfrozen afterwards;
                // otherwise the empty layer stays active.
                if (initialLayer != null && !initialLayer.IsFrozen()) doc.ActiveLayer = initialLayer;
            }
        }
        /// <summary>
        /// Cancels the current command, then cancels the active action repeatedly until no open
        /// action loops remain.
        /// </summary>
        public static void CancelAllActions(this vdDocument doc)
        {
            doc.CommandAction.Cancel();
            while (doc.CommandAction.OpenLoops > 0)
            {
                doc.ActiveLayOut.ActiveAction.CancelAction(doc.ActiveLayOut.ActiveAction);
            }
        }
        /// <summary>
        /// Applies scale and rotation to the main drawing's insert. When both points are given it
        /// moves the insert by their difference, and redraw zooms to extents before redrawing.
        /// </summary>
        public static void AdjustDrawing(this vdDocument doc, double scaleX, double scaleY, double rotation, gPoint fromPoint, gPoint toPoint, bool redraw)
        {
            vdInsert drawing = doc.MainDrawing();
            drawing.Setup(scaleX, scaleY, rotation);
            if (fromPoint != null && toPoint != null)
            {
                vdSelection sel = new vdSelection("temp");
                sel.Add(drawing);
                doc.CommandAction.CmdMove(sel, fromPoint, toPoint);
            }
            if (redraw)
            {
                doc.ZoomExtents();
                doc.Redraw(true);
            }
        }
        /// <summary>
        /// Moves every entity of the active layout by the vector from fromPoint to toPoint with the
        /// move command.
        /// </summary>
        public static void MoveDrawing(this vdDocument doc, gPoint fromPoint, gPoint toPoint)
        {
            vdSelection sel = new vdSelection("temp");
            sel.AddRange(doc.ActiveLayOut.Entities);
            doc.CommandAction.CmdMove(sel, fromPoint, toPoint);
        }
        /// <summary>
        /// Returns the absolute value rounded to the sheet's decimal count, or to 2 decimals when
        /// the document is null. Example: -2.5 becomes 2.5 before rounding.
        /// </summary>
        public static decimal AdjustMeasurement(this vdDocument aDoc, decimal Val, IProjectDomainExt proj)
        {
            decimal ValAbs = Math.Abs(Val);
            int decs = aDoc != null ? aDoc.DrawingPropsOfSheet(proj).DecimalsNo : 2;
            return ValAbs.Rnd(decs);
        }
        public static double AdjustMeasurement(this vdDocument aDoc, double Val, IProjectDomainExt proj)
        {
            double ValAbs = Math.Abs(Val);
            int decs = aDoc != null ? aDoc.DrawingPropsOfSheet(proj).DecimalsNo : 2;
            return ValAbs.Rnd(decs);
        }
        /// <summary>
        /// Returns the SheetDrawingGID XProperty of the main drawing's block, or the empty Guid as
        /// text when there is no main drawing or no value.
        /// </summary>
        public static string DrawingGID(this vdDocument SheetDoc)
        {
            vdInsert drawing = SheetDoc.MainDrawing();
            if (drawing == null) return Guid.Empty.ToString();
            string str = drawing.Block.GetXPropStr("SheetDrawingGID");
            if (str == "") return Guid.Empty.ToString();
            return str;
        }
        /// <summary>
        /// Asks the project for the drawing properties keyed by this sheet's drawing id.
        /// </summary>
        public static IDrawingProperties DrawingPropsOfSheet(this vdDocument SheetDoc, IProjectDomainExt proj)
        {
            return proj.GetDrawingProperties(SheetDoc.DrawingGID(), false);
        }

        /// <summary>
        /// Builds an unregistered aligned dimension between the two points with z set to 0. Its
        /// arrow and text size follow the current extents through ArrowSize, and it has no
        /// extension-line gaps.
        /// </summary>
        public static vdDimension LineDim4Scale(this vdDocument Doc, gPoint StartPoint, gPoint EndPoint)
        {
            vdDimension Dimension = new vdDimension();
            Dimension.SetUnRegisterDocument(Doc);
            Dimension.setDocumentDefaults();
            Dimension.Style = Doc.alcDimStyle();
            Dimension.dimType = VdConstDimType.dimAligned;

            gPoint st = new gPoint(StartPoint.x, StartPoint.y, 0);
            gPoint end = new gPoint(EndPoint.x, EndPoint.y, 0);
            Dimension.DefPoint1 = new gPoint(st);
            Dimension.DefPoint2 = new gPoint(end);
            // Polar with distance 0 returns the start point itself, so the dimension line lies on
            // the measured points; the angle here is π/4.
            Dimension.LinePosition = gPoint.Polar(new gPoint(st), 0.7853981633974, 0);
            Dimension.Rotation = 1.5707963267948;
            // Text height equals the arrow size, and the text gap is a tenth of it.
            Dimension.ArrowSize = Doc.ArrowSize();
            Dimension.TextHeight = Dimension.ArrowSize;
            Dimension.TextDist = Dimension.ArrowSize / 10;
            Dimension.ExtLineDist1 = 0;
            Dimension.ExtLineDist2 = 0;
            return Dimension;
        }
        /// <summary>
        /// Which scale-specification coordinates DrawScaleDimension reads: horizontal, vertical or
        /// a free two-point dimension.
        /// </summary>
        enum ScaleDir { XDir, YDir, XYDir }
        /// <summary>
        /// Draws one scale dimension from coordinates stored in the scale specification, placed on
        /// the Scale layer. The X and Y cases return early when their length token is missing. The
        /// text shows the specified length, formatted, not the measured distance.
        /// </summary>
        static void DrawScaleDimension(this vdDocument Doc, ScaleDir dir, IProjectDomainExt proj)
        {
            gPoint start, end;
            if (dir == ScaleDir.XDir)
            {
                if (!Doc.ScaleSpecItemExists(ScaleSpecItems.XDimLen, proj)) return;
                start = new gPoint(Doc.ScaleSpecItem(ScaleSpecItems.XDimStartXCoord, proj), Doc.ScaleSpecItem(ScaleSpecItems.XDimYCoord, proj), 0);
                end = new gPoint(Doc.ScaleSpecItem(ScaleSpecItems.XDimEndXCoord, proj), Doc.ScaleSpecItem(ScaleSpecItems.XDimYCoord, proj), 0);
            }
            else if (dir == ScaleDir.YDir)
            {
                if (!Doc.ScaleSpecItemExists(ScaleSpecItems.YDimLen, proj)) return;
                start = new gPoint(Doc.ScaleSpecItem(ScaleSpecItems.YDimXCoord, proj), Doc.ScaleSpecItem(ScaleSpecItems.YDimStartYCoord, proj), 0);
                end = new gPoint(Doc.ScaleSpecItem(ScaleSpecItems.YDimXCoord, proj), Doc.ScaleSpecItem(ScaleSpecItems.YDimEndYCoord, proj), 0);
            }
            else
            {
                start = new gPoint(Doc.ScaleSpecItem(ScaleSpecItems.dimStartX, proj), Doc.ScaleSpecItem(ScaleSpecItems.dimStartY, proj), 0);
                end = new gPoint(Doc.ScaleSpecItem(ScaleSpecItems.dimEndX, proj), Doc.ScaleSpecItem(ScaleSpecItems.dimEndY, proj), 0);
            }
            // The spec coordinates are mapped into the current placement of the main drawing:
            // offsets from the insertion point are scaled by the insert's X and Y scale and then
            // added back. Example: origin (10,10), point (20,10) and Xscale 2 give (30,10). Only
            // the scales are applied, not the insert's rotation.
            gPoints ptsZero = new gPoints();
            vdInsert drawing = Doc.MainDrawing();
            gPoint orig = drawing.InsertionPoint;
            ptsZero.Add(new gPoint(start.x - orig.x, start.y - orig.y, 0));
            ptsZero.Add(new gPoint(end.x - orig.x, end.y - orig.y, 0));
            ptsZero.Scale(drawing.Xscale, drawing.Yscale, 0.0);
            start = new gPoint(orig.x + ptsZero[0].x, orig.y + ptsZero[0].y, 0);
            end =new gPoint(orig.x + ptsZero[1].x, orig.y + ptsZero[1].y, 0);
            vdDimension dim = Doc.LineDim4Scale(start, end);
            dim.Layer = Doc.GetLayer(SpecialLayers.Scale);
            Doc.ActiveLayOut.Entities.AddItem(dim);
            // The label uses the length token for the chosen direction, formatted for the sheet's
            // units and precision.
            dim.dimText = Doc.FormatDim(dir == ScaleDir.XDir ? Doc.ScaleSpecItem(ScaleSpecItems.XDimLen, proj) : dir == ScaleDir.YDir ? Doc.ScaleSpecItem(ScaleSpecItems.YDimLen, proj) : Doc.ScaleSpecItem(ScaleSpecItems.dimLen, proj), proj);
        }
        /// <summary>
        /// Redraws the scale dimensions on a cleared Scale layer when the sheet's ShowScale is set.
        /// A free XY dimension takes priority over separate X and Y ones. The view is then either
        /// zoomed to extents or put back as it was.
        /// </summary>
        public static void DrawScaleDimensions(this vdDocument Doc, IProjectDomainExt proj, bool restoreView)
        {
            gPoint aCenter = new gPoint(Doc.ViewCenter);
            double aSize = Doc.ViewSize;
            try
            {
                vdLayer lr = Doc.GetLayer(SpecialLayers.Scale);
                // The layer is cleared before the ShowScale check, so turning the option off also
                // removes existing dimensions.
                lr.Clear();
                if (!Doc.DrawingPropsOfSheet(proj).ShowScale) return;
                lr.SetFrozen(false, false, false);
                if (!restoreView) Doc.ZoomExtents();
                if (!Doc.ScaleSpecItemExists(ScaleSpecItems.dimStartX, proj))
                {
                    if (Doc.ScaleSpecItemExists(ScaleSpecItems.XDimLen, proj)) Doc.DrawScaleDimension(ScaleDir.XDir, proj);
                    if (Doc.ScaleSpecItemExists(ScaleSpecItems.YDimLen, proj)) Doc.DrawScaleDimension(ScaleDir.YDir, proj);
                }
                else Doc.DrawScaleDimension(ScaleDir.XYDir, proj);
            }
            finally
            {
                // The finally block runs even after the early return, so a sheet with ShowScale
                // off is still regenerated and zoomed when restoreView is false.
                if (!restoreView)
                {
                    Doc.CommandAction.RegenAll();
                    Doc.ZoomExtents();
                }
                else
                {
                    Doc.ViewCenter = new gPoint(aCenter);
                    Doc.ViewSize = aSize;
                }
            }
        }
        /// <summary>
        /// Replaces the origin marker: any earlier Origin block and its inserts on the Auxiliary
        /// layer are deleted. When ShowOrigin is set, a block with red X and Y arrows at the
        /// sheet's origin is built and inserted.
        /// </summary>
        public static void DrawOriginAxes(this vdDocument doc, IProjectDomainExt proj)
        {
            IDrawingProperties drPrp = doc.DrawingPropsOfSheet(proj);
            vdLayer undoLayer = doc.ActiveLayer;
            try
            {
                string originBlkName = "Origin";
                vdLayer aLayer = doc.GetLayer(SpecialLayers.Auxiliary);
                vdBlock blk = doc.Blocks.FindName(originBlkName);
                if (blk != null)
                {
                    // Inserts carrying the XProperty Origin = "1" are removed before the block
                    // itself, and a regen follows.
                    aLayer.DeleteObjectsInLayer(originBlkName, "1");
                    blk.DeleteBlock(true);
                    doc.CommandAction.RegenAll();
                }
                // This return comes after the clean-up, so turning ShowOrigin off removes the
                // marker.
                if (!doc.DrawingPropsOfSheet(proj).ShowOrigin) return;
                aLayer.SetFrozen(false, false, false);
                doc.ActiveLayer = aLayer;
                gPoint orig = new gPoint(drPrp.OriginX, drPrp.OriginY, 0);
                Box bx = doc.ActiveLayOut.Entities.GetBoundingBox(true);
                // Each arrow is a fifth of the smaller side of the current extents. Example:
                // extents 500 by 200 give arrows 40 long.
                double ln = Math.Min(bx.Width, bx.Height) / 5;
                vdcoArrowLine xAx = new vdcoArrowLine(doc);
                xAx.SetUnRegisterDocument(doc);
                xAx.setDocumentDefaults();
                xAx.StartPoint = new gPoint(orig);
                xAx.EndPoint = new gPoint(orig.x + ln, orig.y, orig.z);
                xAx.PenColor = new VectorDraw.Professional.vdObjects.vdColor(Color.Red);
                vdcoArrowLine yAx = new vdcoArrowLine(doc);
                yAx.SetUnRegisterDocument(doc);
                yAx.setDocumentDefaults();
                yAx.StartPoint = new gPoint(orig);
                yAx.EndPoint = new gPoint(orig.x, orig.y + ln, orig.z);
                yAx.PenColor = new VectorDraw.Professional.vdObjects.vdColor(Color.Red);
                blk = doc.Blocks.Add(originBlkName);
                blk.Entities.AddItem(xAx);
                blk.Entities.AddItem(yAx);
                // The block origin and the insertion point are both the sheet origin, so the
                // arrows start exactly at that point.
                blk.Origin = new gPoint(orig);
                blk.Update();
                vdInsert ins = new vdInsert();
                ins.SetUnRegisterDocument(doc);
                ins.setDocumentDefaults();
                ins.Block = blk;
                ins.InsertionPoint = orig;
                ins.Xscale = 1;
                ins.Yscale = 1;
                ins.Zscale = 1;
                ins.Rotation = 0;
                // AlignToViewSize is set to 20 on the insert.
                ins.AlignToViewSize = 20;
                // This tag is what the clean-up at the top of the method uses to find the insert
                // on the next call.
                ins.UpdateXProp(originBlkName, "1");
                doc.Model.Entities.AddItem(ins);
            }
            finally
            {
                // The active layer saved at entry is restored even when the method returns early.
                doc.ActiveLayer = undoLayer;
            }
        }
        /// <summary>
        /// Sixtieth of the diagonal of the active layout's extents. Example: extents 300 by 400
        /// give a diagonal of 500 and an arrow size of about 8.33.
        /// </summary>
        public static double ArrowSize(this vdDocument doc)
        {
            Box bx = doc.ActiveLayOut.Entities.GetBoundingBox(true);
            double diagonal = Math.Sqrt(bx.Width * bx.Width + bx.Height * bx.Height);
            return diagonal / 60.0;
        }
        /// <summary>
        /// True when the sheet's scale specification holds a non-empty token for the item's name,
        /// using ";" as separator.
        /// </summary>
        public static bool ScaleSpecItemExists(this vdDocument doc, ScaleSpecItems item, IProjectDomainExt proj)
        {
            string msg = doc.DrawingPropsOfSheet(proj).GetScaleSpec(doc);
            return msg.ReadToken(item.ToString(), ";") != "";
        }

        /// <summary>
        /// Reads the item's token from the scale specification and converts it with s2d.
        /// </summary>
        private static double ScaleSpecItem(this vdDocument doc, ScaleSpecItems item, IProjectDomainExt proj)
        {
            string msg = doc.DrawingPropsOfSheet(proj).GetScaleSpec(doc);
            string str = msg.ReadToken(item.ToString(), ";");
            return ilLIB.s2d(str);
        }
        /// <summary>
        /// Like GetImageDrawing, but when there is no main drawing it also accepts a layout whose
        /// only entity is a vdImage.
        /// </summary>
        public static vdImage GetImageDrawingEx(this vdDocument doc)
        {
            if (doc == null) return null;
            vdImage img = doc.GetImageDrawing();
            if (img == null && doc.MainDrawing() == null && doc.ActiveLayOut.Entities.Count == 1)
                img = doc.ActiveLayOut.Entities[0] as vdImage;
            return img;
        }
        public static LUnits.LUnitType UnitType(this vdDocument dc, IProjectDomainExt proj)
        {
            return (LUnits.LUnitType)dc.DrawingPropsOfSheet(proj).UnitsType;
        }
        /// <summary>
        /// Returns the sheet's linear unit. When it is empty or not among the standard units of its
        /// system (2 for decimal, 3 otherwise), the system's default unit is written back into the
        /// drawing properties first, so this getter can change the stored unit.
        /// </summary>
        public static string DrngUnit(this vdDocument dc, IProjectDomainExt proj)
        {
            string dwgUnit = dc.DrawingPropsOfSheet(proj).Unit;
            int sysUnit = -1;
            Dictionary<string, string> units = (NotificationsManager.GetData(new LibraryNotificationMessage(LibraryNotificationCode.TypeResourceManager, null)) as LibData).BaseToDisplayUnit;
            if (dc.UnitType(proj) == LUnits.LUnitType.luDecimal)
            {
                if (dwgUnit == "" || UnitsLIB.StandardUnits(units, 2).IndexOf(dwgUnit, StringComparison.OrdinalIgnoreCase) < 0) sysUnit = 2;
            }
            else
            {
                if (dwgUnit == "" || UnitsLIB.StandardUnits(units, 3).IndexOf(dwgUnit, StringComparison.OrdinalIgnoreCase) < 0) sysUnit = 3;
            }
            if (sysUnit != -1)  dc.DrawingPropsOfSheet(proj).Unit = UnitsLIB.DefaultLinearUnit(units, sysUnit);
            return dc.DrawingPropsOfSheet(proj).Unit;
        }
        /// <summary>
        /// Formats a length with the sheet's unit type and decimal count. For every non-decimal
        /// unit type the value is multiplied by 12 before formatting; for example 2.5 becomes 30.
        /// </summary>
        public static string FormatDim(this vdDocument dc, double len, IProjectDomainExt proj)
        {
            LUnits lu = new LUnits();
            lu.UType = dc.UnitType(proj);
            lu.Precision = dc.DrawingPropsOfSheet(proj).DecimalsNo;
            if (lu.UType != LUnits.LUnitType.luDecimal) len *= 12d;
            return lu.FormatLength(len);
        }
        /// <summary>
        /// Copies the source sheet's raster main-drawing image into doc and trims it to
        /// ClipRenderingArea. Null is returned for vector sheets, sheets without a main drawing,
        /// and main drawings that are not a single image.
        /// </summary>
        public static vdImage GetRegionImageFromImage(this vdDocument doc, vdDocument SourceDoc, string imgName, Box ClipRenderingArea)
        {
            if (SourceDoc.DrngOfSheetIsVector()) return null;
            vdInsert sourceDrawing = SourceDoc.MainDrawing();
            if (sourceDrawing == null) return null;
            if (sourceDrawing.Block.Entities.Count != 1) return null;
            vdImage aImage = sourceDrawing.Block.Entities[0] as vdImage;
            if (aImage == null) return null;
            // The clone is placed on layer 0 of the target document.
            vdImage newVdImage = aImage.Clone(doc) as vdImage;
            newVdImage.setDocumentDefaults();
            newVdImage.Layer = doc.Layers[0];
            doc.ActiveLayOut.Entities.AddItem(newVdImage); //Clip doesnt work without it
            vdRect clipRect = new vdRect();
            clipRect.SetUnRegisterDocument(doc);
            clipRect.setDocumentDefaults();
            clipRect.InsertionPoint = new gPoint(ClipRenderingArea.Left, ClipRenderingArea.Bottom);
            clipRect.Width = ClipRenderingArea.Width;
            clipRect.Height = ClipRenderingArea.Height;
            // The clipping rectangle only defines the trim and is marked deleted right after.
            newVdImage.Trim2(clipRect, true);
            clipRect.Deleted = true;
            return newVdImage;
        }
        /// <summary>
        /// Renders the vector region to an image definition and wraps it in a new block named
        /// blkName. The image is sized to fit inside bx and placed at bx's lower left, and the
        /// block origin is the lower left of its extents.
        /// </summary>
        public static vdBlock GetRegionImageFromVector(this vdDocument doc, vdEntities ents, string blkName, Box bx)
        {
            vdImageDef ImgDef = doc.GetRegionImageDefinitionFromVector(ents, blkName, bx);
            if (ImgDef == null) return null;
            double w = 1;
            // The smaller of the two units-per-pixel ratios keeps the whole image inside the box.
            // Example: a box 100 by 50 with a 1024 by 512 image gives width 100.
            double dr = bx.Width / ImgDef.Width;
            double dl = bx.Height / ImgDef.Height;
            double d = Math.Min(dr, dl);
            w = ImgDef.Width * d;
            vdBlock blk = doc.Blocks.Add(blkName);
            vdImage img = new vdImage(doc, ImgDef, new gPoint(bx.Left, bx.Bottom, 0), w, 0);
            img.Display = VdConstImg.IMG_SHOW | VdConstImg.IMG_INVERTDATA;
            blk.Entities.AddItem(img);
            blk.Origin = new gPoint(blk.BoundingBox().Left, blk.BoundingBox().Bottom, 0);
            return blk;
        }
        /// <summary>
        /// Renders bx to a JPEG image definition named imgName in doc. It hides entsToHide during
        /// the render and draws from their document when they are given. Any exception returns
        /// null, and the hidden figures are made visible again in finally.
        /// </summary>
        public static vdImageDef GetRegionImageDefinitionFromVector(this vdDocument doc, vdEntities entsToHide, string imgName, Box bx, int imgWidth = 1024, int imgHeight = -1)
        {
            vdImageDef imgDef = null;
            try
            {
                if (entsToHide != null)
                {
                    // Hidden figures are left out of the rendered picture.
                    foreach (vdFigure ent in entsToHide) ent.visibility = vdFigure.VisibilityEnum.Invisible;
                }
                // With entities given, the rendering and the palette changes use their owning
                // document, while the image definition is still added to doc.
                vdDocument aDoc = entsToHide != null ? entsToHide.Document : doc;
                Color prevBackground = aDoc.Palette.Background;
                aDoc.Palette.Background = System.Drawing.Color.White;
                Box qbx = new Box(bx);
                qbx.TransformBy(aDoc.World2ViewMatrix);
                // The pixel size follows the view-space aspect ratio. Example: a view box 200 by
                // 100 with the defaults gives 1024 by 512; passing imgHeight 300 gives 600 by 300.
                double DocWdToHtRatio = qbx.Width / qbx.Height;
                int returnedHeightOfimage = 0;
                int returnedWidthOfimage = 0;
                if (imgHeight > 0)
                {
                    returnedHeightOfimage = imgHeight;
                    returnedWidthOfimage = (int)(returnedHeightOfimage * DocWdToHtRatio);
                }
                else
                {
                    returnedWidthOfimage = imgWidth;
                    returnedHeightOfimage = (int)(returnedWidthOfimage / DocWdToHtRatio);
                }
                // Truncation can give 0 for a very thin box, and then no image is made.
                if (returnedHeightOfimage == 0 || returnedWidthOfimage == 0) return null;

                returnedHeightOfimage = Math.Max(2, returnedHeightOfimage); //VectorDraw.Render.GDIDraw.DIB.CreateDIB(): Width, Height must be greater than 0
                returnedWidthOfimage = Math.Max(2, returnedWidthOfimage);
                Bitmap aBmp = new Bitmap(returnedWidthOfimage, returnedHeightOfimage, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(aBmp);
                var prevColorPalette = aDoc.ActiveLayOut.Render.ColorPalette;
                // The ByLayer colour mode applies only for this render; the previous palette and
                // background are restored right after it.
                aDoc.ActiveLayOut.Render.ColorPalette = vdRender.ColorDisplay.ByLayer;
                aDoc.ActiveLayOut.RenderToGraphics(gr, qbx, aBmp.Width, aBmp.Height);
                aDoc.ActiveLayOut.Render.ColorPalette = prevColorPalette;
                aDoc.Palette.Background = prevBackground;
                gr.Dispose();
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                // The bitmap is stored as JPEG bytes and the bitmap is then released, so the
                // definition depends only on those bytes.
                aBmp.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                byte[] b = ms.ToArray();
                ms.Dispose();
                aBmp.Dispose();
                // The definition is added under imgName with the shared interpolation mode.
                imgDef = doc.Images.Add(imgName);
                imgDef.InternalSetBytes(new VectorDraw.Geometry.ByteArray(b));
                imgDef.InterpolationMode = valleNiaExt.InterpolationMode;
            }
            catch { return null; }
            finally
            {
                if (entsToHide != null)
                {
                    foreach (vdFigure ent in entsToHide) ent.visibility = vdFigure.VisibilityEnum.Visible;
                }
            }
            return imgDef;
        }
        /// <summary>
        /// Returns a copy of SourceDoc cut down to bx. Figures crossing the box are trimmed,
        /// figures outside it are removed, and images and inserts fully inside are kept.
        /// </summary>
        public static vdDocument GetRegion(this vdDocument SourceDoc, Box bx)
        {
            vdDocument doc = SourceDoc.DuplicateDocument();

            vdRect clipRect = new vdRect();
            clipRect.SetUnRegisterDocument(doc);
            clipRect.setDocumentDefaults();
            clipRect.InsertionPoint = new gPoint(bx.Left, bx.Bottom);
            clipRect.Width = bx.Width;
            clipRect.Height = bx.Height;
            // SelectEntitiesToTrim first erases everything in the copy and restores the figures it
            // keeps; only that kept selection is trimmed against the rectangle.
            doc.SelectEntitiesToTrim(bx).TrimEntities(clipRect);
            clipRect.Deleted = true;
            doc.ClearEraseItems();
            return doc;
        }
        /// <summary>
        /// Saves through the library with handlers for the extra formats and the save-filter text
        /// attached. The handlers and cursor are reset in finally, whatever SaveAs does.
        /// </summary>
        public static void SaveAsEx(this vdDocument doc, string filename)
        {
            var cr = System.Windows.Forms.Cursor.Current;
            try
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                doc.GenericError += valleNiaExt.aDoc_GenericError;
                doc.OnSaveUnknownFileName += doc_OnSaveUnknownFileName;
                doc.OnGetSaveFileFilterFormat += doc_OnGetSaveFileFilterFormat;
                doc.SaveAs(filename);
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = cr;
                doc.GenericError -= valleNiaExt.aDoc_GenericError;
                doc.OnSaveUnknownFileName -= doc_OnSaveUnknownFileName;
                doc.OnGetSaveFileFilterFormat -= doc_OnGetSaveFileFilterFormat;
            }
        }
        /// <summary>
        /// Rebuilds the save-dialog filter. The text before "||" is kept and extra formats are
        /// appended; the text after it, where extensions are joined with "?", is extended. DWG and
        /// DWF are offered only with the dwg licence feature, and VDCL and VDML only in development
        /// mode.
        /// </summary>
        static void doc_OnGetSaveFileFilterFormat(ref string saveFilter)
        {
            // Example: "VDF|*.vdf||X" splits into "VDF|*.vdf" and "X"; with no "||", the second
            // part starts empty.
            string[] sts = saveFilter.Split(new string[] { "||" }, 2, StringSplitOptions.None);
            string st = sts[0] + "|";
            string matchLocalStr = "";
            if (sts.Length > 1) matchLocalStr = sts[1];
            if (LicenseController.FeatureSupported(LicenseController.dwg))
                st += "DWG (*.dwg)|*.dwg|";
            st += "DXF (*.dxf)|*.dxf|";
            st += "WMF (*.wmf)|*.wmf|";
            // "?DWF" is added to the second part whether or not the DWF entry was offered.
            matchLocalStr += "?WMF";
            st += "EMF (*.emf)|*.emf|";
            matchLocalStr += "?EMF";
            if (LicenseController.FeatureSupported(LicenseController.dwg))
                st += "DWF (*.dwf)|*.dwf|";
            matchLocalStr += "?DWF";
            if (ilLIB.DevMode)
            {
                st += "VDCL (*.vdcl)|*.vdcl|";
                st += "VDML (*.vdml)|*.vdml|";
            }
            // The two parts are joined back with the "||" separator the split expects.
            saveFilter = st + "|" + matchLocalStr;
        }
        /// <summary>
        /// Saves the formats the library leaves to the application, picked by file extension. A DWG
        /// failure shows a message box. An extension matching no branch, or missing its licence,
        /// leaves success false.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        static void doc_OnSaveUnknownFileName(object sender, string fileName, out bool success)
        {
            vdDocument doc = sender as vdDocument;
            success = false;

            if (fileName.EndsWith(".dwg", StringComparison.OrdinalIgnoreCase) && LicenseController.FeatureSupported(LicenseController.dwg))
            {
                success = ConversionUtilities.SaveDwg(doc, fileName);
                if (!success) XtraMessageBox.Show(string.Format("Problem saving in dwg ({0})", valleNiaExt.fOpeningDWGerror));
            }
            else if (fileName.EndsWith(".dxf", StringComparison.OrdinalIgnoreCase))
            {
                vdDXF.vdDXFSAVE sv = new vdDXF.vdDXFSAVE();
                success = sv.SaveDXF(doc, fileName);
            }
            else if (fileName.EndsWith(".dwf", StringComparison.CurrentCultureIgnoreCase) && LicenseController.FeatureSupported(LicenseController.dwg))
            {
                doc.MeterProgress.start("Converting Drawing File...", 100);
                success = ConversionUtilities.ExportSVG_DWF(fileName, doc, null);
                doc.MeterProgress.stop();
            }
            else if (fileName.EndsWith(".emf", StringComparison.CurrentCultureIgnoreCase) || fileName.EndsWith(".wmf", StringComparison.CurrentCultureIgnoreCase))
            {
                // Collects the entities that pass the on-layer check, with the lock method pushed
                // to LockOTHER for the collection and popped right after.
                vdEntities aEnts = doc.ActionLayout.Entities;
                vdSelection sel = new vdSelection();
                sel.SetUnRegisterDocument(doc);
                doc.LockLayerMethodStack.Push(vdDocument.LockLayerMethodEnum.LockOTHER);
                sel.AddRange(aEnts, vdSelection.AddItemCheck.CheckObjectOnLayer);
                doc.LockLayerMethodStack.Pop();

                int imageSaveSize = doc.ImageSaveSize;
                Box aBox = sel.GetBoundingBox();
                aBox.TransformBy(doc.ActiveRender.CurrentMatrix);
                if (doc.ActiveLayOut.Render.PerspectiveMod == vdRender.VdConstPerspectiveMod.Free && !doc.ActiveLayOut.Render.IsWire2d)
                    aBox = new Box(new gPoint(doc.ActiveLayOut.Render.PerspectiveViewWidth * 0.5, doc.ActiveLayOut.Render.PerspectiveViewHeight * 0.5, 0) * -1, new gPoint(doc.ActiveLayOut.Render.PerspectiveViewWidth * 0.5, doc.ActiveLayOut.Render.PerspectiveViewHeight * 0.5, 0));
                int imageSaveWidth = doc.ImageSaveSize;
                // The metafile height is ImageSaveSize and the width keeps the box's aspect ratio.
                // Example: size 1000 and a box 300 by 200 give 1500 by 1000. A zero-height box
                // keeps the width at ImageSaveSize.
                if (aBox.Height > 0) { imageSaveWidth = (int)(imageSaveSize * (aBox.Width / aBox.Height)); }
                Rectangle rec = new Rectangle(0, 0, imageSaveWidth, imageSaveSize);
                System.Drawing.Imaging.MetafileFrameUnit metafileFrameUnit = System.Drawing.Imaging.MetafileFrameUnit.Pixel;

                // A display device context is created as the metafile's reference and released
                // with DeleteDC after the metafile is disposed.
                IntPtr hDC = GDI.IntCreateDC("DISPLAY", "", "", IntPtr.Zero);
                System.Drawing.Imaging.Metafile aMetafile = new System.Drawing.Imaging.Metafile(fileName, hDC, rec, metafileFrameUnit, System.Drawing.Imaging.EmfType.EmfPlusDual, "FromVectorDraw6");
                Color paperColor = doc.ActiveRender.BkColor;
                Size paperSize = new Size(imageSaveWidth, imageSaveSize);
                Graphics gr = Graphics.FromImage(aMetafile);
                gr.PageUnit = GraphicsUnit.Pixel;
                sel.RenderToGraphics(gr, (Bitmap)null, paperColor, doc.ActiveRender, paperSize, aBox);
                gr.Dispose();
                sel.RemoveAllElements();
                aMetafile.Dispose();
                GDI.DeleteDC(hDC);
                // Success is reported once rendering returns; this branch has no check of its own
                // for a failed write.
                success = true;
            }
        }
        /// <summary>
        /// Adds a block whose external reference path is XrefFilename. Handlers for DWG and
        /// metafile loading are attached while the block is set up and added, so a load the library
        /// starts then can use them. A missing file returns null.
        /// </summary>
        public static vdBlock AddExternalReference(this vdDocument doc, string XrefName, string XrefFilename)
        {
            if (!System.IO.File.Exists(XrefFilename)) return null;
            var cr = System.Windows.Forms.Cursor.Current;
            try
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                doc.GenericError += valleNiaExt.aDoc_GenericError;
                doc.OnIsValidOpenFormat += doc_OnIsValidOpenFormat;
                doc.OnLoadUnknownFileName += doc_OnLoadUnknownFileName;
                vdBlock xRefBlk = new vdBlock();
                xRefBlk.SetUnRegisterDocument(doc);
                xRefBlk.setDocumentDefaults();
                xRefBlk.Name = XrefName;
                xRefBlk.ExternalReferencePath = XrefFilename;
                doc.Blocks.AddItem(xRefBlk);
                doc.PrepareImages();
                return xRefBlk;
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = cr;
                doc.GenericError -= valleNiaExt.aDoc_GenericError;
                doc.OnIsValidOpenFormat -= doc_OnIsValidOpenFormat;
                doc.OnLoadUnknownFileName -= doc_OnLoadUnknownFileName;
            }
        }
        /// <summary>
        /// Opens DWG files, when licensed, and EMF or WMF files for the library. DWG loading runs
        /// with undo recording off and actions frozen, both restored right after.
        /// </summary>
        static void doc_OnLoadUnknownFileName(object sender, string fileName, out bool success)
        {
            vdDocument d = sender as vdDocument;
            success = false;
            if (fileName.EndsWith(".dwg", StringComparison.OrdinalIgnoreCase) && LicenseController.FeatureSupported(LicenseController.dwg))
            {
                d.UndoHistory.PushEnable(false);
                d.FreezeActionsStack.Push(true);
                success = valleNiaExt.OpenDwg(d, fileName);
                d.FreezeActionsStack.Pop();
                d.UndoHistory.PopEnable();
            }
            else if (fileName.EndsWith(".emf", StringComparison.OrdinalIgnoreCase) || fileName.EndsWith(".wmf", StringComparison.OrdinalIgnoreCase))
            {
                success = OpenVDF.ConversionUtilities.OpenMetafile(fileName, d);
            }
        }
        /// <summary>
        /// Accepts EMF and WMF extensions always, and DWG only when the dwg licence feature is
        /// present.
        /// </summary>
        public static void doc_OnIsValidOpenFormat(object sender, string extension, ref bool success)
        {
            success = extension.EndsWith(".emf", StringComparison.OrdinalIgnoreCase) || extension.EndsWith(".wmf", StringComparison.OrdinalIgnoreCase);
            if (!success && LicenseController.FeatureSupported(LicenseController.dwg)) success = extension.EndsWith(".dwg", StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Merges all entities of SourceDoc's active layout into DestinationDoc and copies the
        /// background colour. With keepView it also copies the view centre and size.
        /// </summary>
        public static void CopyDocument(this vdDocument DestinationDoc, vdDocument SourceDoc, bool keepView = false)
        {
            // Source layer 0 is unfrozen and made active before the selection is built.
            if (SourceDoc.Layers[0].IsFrozen()) SourceDoc.Layers[0].SetFrozen(false, false, false);
            SourceDoc.ActiveLayer = SourceDoc.Layers[0];
            vdSelection sel = new vdSelection();
            // The selection is registered to the destination while holding source entities;
            // MergeSelection copies them across.
            sel.SetUnRegisterDocument(DestinationDoc);
            sel.Name = "CopyDoc";
            sel.AddRange(SourceDoc.ActiveLayOut.Entities);
            DestinationDoc.MergeSelection(sel);
            DestinationDoc.PrepareImages();
            DestinationDoc.Palette.Background = SourceDoc.Palette.Background;
            if (keepView)
            {
                DestinationDoc.ViewCenter = new gPoint(SourceDoc.ViewCenter);
                DestinationDoc.ViewSize = SourceDoc.ViewSize;
            }
        }
        /// <summary>
        /// Unlocks and unfreezes every layer, then explodes non-empty inserts repeatedly until none
        /// remain that were not already tried.
        /// </summary>
        public static void Explode(this vdDocument doc)
        {
            foreach (vdLayer lr in doc.Layers)
            {
                if (lr.Lock) lr.Lock = false;
                if (lr.Frozen) lr.Frozen = false;
            }
            bool goon = true;
            vdEntities cEnts = new vdEntities();
            cEnts.SetUnRegisterDocument(doc);
            cEnts.RemoveAll();
            List<vdFigure> tried = new List<vdFigure>();
            // Explodes repeatedly because exploding an insert can expose nested inserts. The loop
            // ends when no non-empty insert remains that was not tried already. Errors on single
            // figures are ignored.
            while (goon)
            {
                if (cEnts.Count > 0)
                {
                    doc.UndoHistory.PushEnable(false);
                    foreach (vdFigure fig in cEnts)
                    {
                        // Each figure is recorded before exploding, so one that cannot be exploded
                        // is not tried again and the loop still ends.
                        tried.Add(fig);
                        try
                        {
                            doc.CommandAction.CmdExplode(fig);
                        }
                        catch { }
                    }
                    cEnts.RemoveAll();
                    doc.UndoHistory.PopEnable();
                }
                goon = false;
                foreach (var ent in doc.ActiveLayOut.Entities)
                {
                    if (ent.Deleted) continue;
                    // Only non-deleted inserts whose block has entities are queued for the next
                    // pass.
                    if (ent is vdInsert && (ent as vdInsert).Block.Entities.Count > 0 && !tried.Contains(ent))
                    {
                        cEnts.AddItem(ent);
                        goon = true;
                    }
                }
            }
        }
        /// <summary>
        /// True when any block, deleted ones included, is an external reference.
        /// </summary>
        public static bool DocHasXref(this vdDocument doc)
        {
            foreach (vdBlock blk in doc.Blocks) if (blk.IsXref) return true;
            return false;
        }
        /// <summary>
        /// Replaces the pixel data of the only image with newImage encoded in frmt. It does nothing
        /// unless the document has exactly one image definition and one entity, and that entity is
        /// a vdImage.
        /// </summary>
        public static void ReplaceImage(this vdDocument aDoc, Image newImage, System.Drawing.Imaging.ImageFormat frmt)
        {
            if (aDoc.Images.Count != 1) return;
            if (aDoc.ActiveLayOut.Entities.Count != 1) return;
            vdFigure ent;
            if (!((ent = aDoc.ActiveLayOut.Entities[0]) is vdImage)) return;
            vdImageDef aImageDef = new vdImageDef();
            aImageDef.InterpolationMode = valleNiaExt.InterpolationMode;
            aImageDef.SetUnRegisterDocument(aDoc);
            aImageDef.setDocumentDefaults();
            // The new definition is added under a temporary name while the old one still exists.
            aImageDef.Name = "TEMP";
            System.IO.MemoryStream imageMemoryStream = new System.IO.MemoryStream();
            newImage.Save(imageMemoryStream, frmt);
            aImageDef.InternalSetBytes(new VectorDraw.Geometry.ByteArray(imageMemoryStream.ToArray()));
            aDoc.Images.AddItem(aImageDef);
            (ent as vdImage).ImageDefinition = aImageDef;
            // With exactly one definition before the add, index 0 is the old one. It is erased,
            // and its name passes to the new definition, so references by name still resolve.
            string name = aDoc.Images[0].Name; aDoc.Images[0].Deleted = true; aDoc.ClearEraseItems();
            aImageDef.Name = name;
            ent.Update();
        }
        /// <summary>
        /// Creates a fresh document and copies SourceDoc's entities, images and background into it,
        /// without the view.
        /// </summary>
        public static vdDocument DuplicateDocument(this vdDocument SourceDoc)
        {
            vdDocumentComponent aDocCmp = new vdDocumentComponent();
            vdDocument doc = aDocCmp.Document;
            doc.CopyDocument(SourceDoc, false);
            return doc;
        }

        /// <summary>
        /// Prepares a trim inside bx. It unlocks all layers, fence-selects along the box outline,
        /// then erases everything and restores only what it keeps. The figures it restores form the
        /// returned selection; everything else stays marked deleted.
        /// </summary>
        public static vdSelection SelectEntitiesToTrim(this vdDocument vdDoc, Box bx)
        {
            foreach (vdLayer lr in vdDoc.Layers) if (lr.Lock) lr.Lock = false;
            vdSelection aSel = new vdSelection();
            aSel.SetUnRegisterDocument(vdDoc);
            aSel.Name = "ents";
            gPoints arrpts = new gPoints();
            arrpts.AddRange(bx);
            aSel.Select(VectorDraw.Render.RenderSelect.SelectingMode.Fence, arrpts);
            // Everything is marked deleted, so the caller's ClearEraseItems later removes whatever
            // is not restored below.
            vdDoc.CommandAction.CmdErase("ALL");
            // Fence hits are restored only when visible and on an unfrozen layer.
            foreach (vdFigure fig in aSel)
                if (fig.visibility == vdFigure.VisibilityEnum.Visible && !fig.Layer.IsFrozen())
                    fig.Deleted = false;
            // Images and inserts fully inside the box are not crossed by the fence, so they are
            // added here when visible, on an unfrozen layer and not yet selected.
            foreach (vdFigure fig in vdDoc.ActiveLayOut.Entities)
            {
                vdImage img = fig as vdImage;
                if (img != null && fig.visibility == vdFigure.VisibilityEnum.Visible && !fig.Layer.IsFrozen() && !aSel.FindItem(fig)
                    && bx.BoxInBox(img.BoundingBox))
                {
                    fig.Deleted = false;
                    aSel.AddItem(fig, true, vdSelection.AddItemCheck.CheckVectorLayer | vdSelection.AddItemCheck.CheckObjectOnLayer);
                }
                else
                {
                    vdInsert insrt = fig as vdInsert;
                    if (insrt != null && fig.visibility == vdFigure.VisibilityEnum.Visible && !fig.Layer.IsFrozen() && !aSel.FindItem(fig)
                        && bx.BoxInBox(insrt.BoundingBox))
                    {
                        fig.Deleted = false;
                        aSel.AddItem(fig, true, vdSelection.AddItemCheck.CheckVectorLayer | vdSelection.AddItemCheck.CheckObjectOnLayer);
                    }
                }
            }
            return aSel;
        }
        /// <summary>
        /// Opens a DWG file into a new document with undo off and actions frozen, and returns null
        /// when OpenDwg fails.
        /// </summary>
        public static vdDocument dwgLoad(string path)
        {
            vdDocumentComponent aDocCmp = new vdDocumentComponent();
            vdDocument doc = aDocCmp.Document;
            doc.UndoHistory.PushEnable(false);
            doc.FreezeActions = true;
            System.IO.FileInfo aFinfo = new System.IO.FileInfo(path);
            // Files larger than 8 MiB, 8,388,608 bytes, are imported without grips as well as
            // without graphics updates.
            if (aFinfo.Length > 1024*1024 * 8) doc.FileProperties.ImportDWGFlags = vdFileProperties.DWGImportFlags.DWGImport_NOUPDATEGRAPHICS | vdFileProperties.DWGImportFlags.DWGImport_NOGRIPS;
            else doc.FileProperties.ImportDWGFlags = vdFileProperties.DWGImportFlags.DWGImport_NOUPDATEGRAPHICS;
            if (!valleNiaExt.OpenDwg(doc, path)) return null;
            doc.EnsureDefaults();
            doc.FreezeActions = false;
            doc.UndoHistory.PopEnable();
            return doc;
        }
        /// <summary>
        /// Adds a block from a file, names it BlockName and puts its origin at the lower left of
        /// its extents. A missing file, or a load that fails both ways, returns null.
        /// </summary>
        public static vdBlock LoadBlock(this vdDocument doc, string BlockName, string path)
        {
            if (!System.IO.File.Exists(path)) return null;
            vdBlock blk = doc.Blocks.AddFromFile(path, true);
            // When the direct load fails and the path contains ".dwg", the file is opened with
            // dwgLoad and added as a block from that document.
            if (blk == null && path.IndexOf(".dwg", StringComparison.OrdinalIgnoreCase) > 0) blk = doc.Blocks.AddFromDocument(BlockName, dwgLoad(path), true);
            if (blk == null) return null;
            blk.Name = BlockName;
            blk.Origin = new gPoint(blk.BoundingBox().Left, blk.BoundingBox().Bottom);
            return blk;
        }
        /// <summary>
        /// Copies the entities of SourceLr, in its document's active layout, onto a layer of dc and
        /// returns that layer. A source layer with no entities returns null. The source's frozen
        /// state is restored in finally.
        /// </summary>
        public static vdLayer CopyLayer(this vdDocument dc, vdLayer SourceLr, string lrName, bool noChecking)
        {
            vdEntities lrEnts = SourceLr.GetReferenceObjects(SourceLr.Document.ActiveLayOut);
            if (lrEnts.Count == 0) return null;
            vdLayer dLr = null;
            bool isFrozen = SourceLr.Frozen;
            try
            {
                // The source is unfrozen during the copy, and source layer 0 below as well.
                SourceLr.Frozen = false;
                if (SourceLr.Document != dc)
                {
                    vdSelection sel = new vdSelection();
                    sel.SetUnRegisterDocument(dc);
                    sel.Name = "LayerToDoc";
                    sel.AddRange(lrEnts, noChecking ? vdSelection.AddItemCheck.Nothing : vdSelection.AddItemCheck.CheckVectorLayer | vdSelection.AddItemCheck.CheckObjectOnLayer);
                    // For another document, the merge brings the layer across under its source
                    // name; it is then renamed when lrName is given.
                    SourceLr.Document.Layers.FindName("0").Frozen = false;
                    dc.MergeSelection(sel);
                    dLr = dc.Layers.FindName(SourceLr.Name);
                    if (lrName != string.Empty) dLr.Name = lrName;
                }
                else
                {
                    dLr = dc.Layers.FindName(lrName);
                    // In the same document, an existing layer named lrName is cleared and reused.
                    // Otherwise the source layer is cloned, and an empty lrName gives a name of
                    // "__" followed by a GUID with underscores.
                    if (dLr == null)
                    {
                        dLr = SourceLr.Clone(dc) as vdLayer;
                        if (lrName != string.Empty) dLr.Name = lrName;
                        else dLr.Name = lrName + "__" + Guid.NewGuid().ToString().Replace('-', '_');
                        dc.Layers.AddItem(dLr);
                    }
                    else dLr.Clear();
                    foreach (vdFigure fig in lrEnts)
                    {
                        vdFigure aFig2 = fig.Clone(dc) as vdFigure;
                        aFig2.Layer = dLr;
                        dc.ActiveLayOut.Entities.AddItem(aFig2);
                    }
                }
            }
            finally
            {
                SourceLr.Frozen = isFrozen;
            }
            return dLr;
        }
        /// <summary>
        /// Returns the destination's copy of SourceLr, found by measurement GID when lrName is
        /// empty or by name otherwise. A copy is made when none exists. An empty name and a source
        /// without a GID return null.
        /// </summary>
        public static vdLayer CopyLayerAction(this vdDocument destDoc, vdLayer SourceLr, string lrName = null)
        {
            vdLayer lr = null;
            if (string.IsNullOrEmpty(lrName))
            {
                string gid = vdLayerExt.MeasurementGID(SourceLr);
                if (string.IsNullOrEmpty(gid)) return null;
                lr = destDoc.GetLayerOnXProp(MsrmntFields.MSRMNTGID.ToString(), gid);
            }
            else lr = destDoc.Layers.FindName(lrName);
            if (lr == null)
            {
                vdPoint pt = null;
                // CopyLayer returns null for a layer with no entities, so an empty source gets a
                // temporary point on it for the copy.
                if (SourceLr.GetReferenceObjects(SourceLr.Document.ActiveLayOut).Count == 0)
                {
                    pt = new vdPoint(SourceLr.Document);
                    pt.setDocumentDefaults();
                    pt.Layer = SourceLr;
                    SourceLr.Document.ActiveLayOut.Entities.Add(pt);
                }
                lr = destDoc.CopyLayer(SourceLr, lrName == null ? SourceLr.Name : lrName, true);
                if (pt != null)
                {
                    // The point is then cleared from the copy and deleted from the source, leaving
                    // both layers empty again.
                    lr.Clear();
                    pt.Delete();
                    SourceLr.Document.ClearEraseItems();
                }
            }
            return lr;
        }
        /// <summary>
        /// Looks for the block in this document first, then searches external references depth
        /// first and returns the first match.
        /// </summary>
        public static vdBlock GetBlockByName(this vdDocument doc, string blockName)
        {
            vdBlock blk = doc.Blocks.FindName(blockName);
            if (blk == null)
            {
                foreach (vdDocument xDoc in doc.ExternalReferences)
                {
                    blk = xDoc.GetBlockByName(blockName);
                    if (blk != null) break;
                }
            }
            return blk;
        }
        /// <summary>
        /// Marks every insert of the named block deleted and erases them. With DelBlock, a block no
        /// longer used is removed as well, and its external reference is detached first when it has
        /// one.
        /// </summary>
        public static void DeleteInserts(this vdDocument doc, string blockname, bool DelBlock)
        {
            vdBlock blk = doc.Blocks.FindName(blockname);
            if (blk == null) return;
            foreach (vdLayer lr in doc.Layers)
            {
                vdEntities ents = lr.GetReferenceObjects();
                foreach (vdFigure fig in ents)
                {
                    var ins = fig as vdInsert;
                    if (ins != null && ins.Block == blk) ins.Deleted = true;
                }
            }
            doc.ClearEraseItems();
            if (DelBlock && !blk.BlockIsUsed())
            {
                if (blk.ExternalReference != null) doc.CommandAction.CmdXref("D", blk.ExternalReference.FileName, null, null, null, 0);
                blk.Deleted = true;
                doc.ClearEraseItems();
            }
        }
        /// <summary>
        /// True when any entity of any block is a dimension whose style name matches by IsEqual.
        /// </summary>
        public static bool DimIsused(this vdDocument doc, string DimStyleName)
        {
            foreach (vdBlock blk in doc.Blocks)
                foreach (vdFigure ent in blk.Entities)
                    if (ent is vdDimension && (ent as vdDimension).Style != null && DimStyleName.IsEqual((ent as vdDimension).Style.Name)) return true;
            return false;
        }
        /// <summary>
        /// Deletes every dimension using the named style. With DelDim it also deletes the style
        /// once DimIsused finds no remaining dimension using it. A missing style returns at once.
        /// </summary>
        public static void DeleteDimensions(this vdDocument doc, string DimStyleName, bool DelDim)
        {
            vdDimstyle dimsty = doc.DimStyles.FindName(DimStyleName);
            if (dimsty == null) return;
            foreach (vdPrimary obj in doc.GetPrimaries(true))
                if (obj is vdDimension) if (DimStyleName.IsEqual((obj as vdDimension).Style.Name)) (obj as vdDimension).Deleted = true;
            doc.ClearEraseItems();
            if (DelDim && !doc.DimIsused(DimStyleName))
            {
                dimsty.Deleted = true;
                doc.ClearEraseItems();
            }
        }
        /// <summary>
        /// Moves the model entities into a new block. Each clone is registered under its original's
        /// handle, so later lookups by handle find the block's copy. The block is then added and
        /// images prepared.
        /// </summary>
        public static vdBlock BlockFromDoc(this vdDocument doc, string blockName)
        {
            vdBlock aBlock = new vdBlock(doc, blockName);
            foreach (vdFigure fig in doc.Model.Entities)
            {
                vdHandle hndl = fig.Handle;
                vdFigure clonedFig = fig.Clone(doc) as vdFigure;
                // The original handle is carried on the clone in a temporary "objhandle" XProperty
                // while the originals are deleted and the model is cleared.
                vdXProperty objHndl = new vdXProperty();
                objHndl.Name = "objhandle";
                objHndl.PropValue = hndl.ToStringValue();
                clonedFig.XProperties.AddItem(objHndl);
                fig.Deleted = true;
                aBlock.Entities.AddItem(clonedFig);
            }
            // The model is cleared before handles are registered again, so each handle is free
            // when the clone claims it.
            doc.ClearLayoutEntities(doc.Model);
            foreach (vdFigure fig in aBlock.Entities)
            {
                vdXProperty xp = fig.XProperties.FindName("objhandle");
                string hstrg = (string)xp.PropValue;
                vdHandle hndl = new vdHandle();
                hndl.SetValueFromString(hstrg);
                fig.XProperties.RemoveItem(xp);
                doc.RegisterObjectHandle(fig, hndl);
            }
            doc.Blocks.AddItem(aBlock);
            doc.PrepareImages();
            return aBlock;
        }
        /// <summary>
        /// Builds a block from clones of ents with the given origin. When moveToPoint is given,
        /// ents are first moved from moveToPoint to origin. With removeFigs the originals are
        /// deleted afterwards.
        /// </summary>
        public static vdBlock AddBlock(this vdDocument doc, string blkName, gPoint origin, vdEntities ents, gPoint moveToPoint, bool removeFigs)
        {
            if (moveToPoint != null)
            {
                vdSelection aSel = new vdSelection();
                aSel.SetUnRegisterDocument(doc);
                aSel.Name = "temp4move";
                aSel.AddRange(ents);
                // The move happens before cloning, so the block holds the moved positions and the
                // originals stay moved.
                doc.CommandAction.CmdMove(aSel, moveToPoint, new gPoint(origin));
            }
            vdBlock newBlk = doc.Blocks.Add(blkName);
            newBlk.Origin = new gPoint(origin);
            newBlk.Update();
            foreach (vdFigure fig in ents)
            {
                newBlk.Entities.Add(fig.Clone(doc));
                if (removeFigs) fig.Deleted = true;
            }
            if (removeFigs) doc.ClearEraseItems();
            return newBlk;
        }
        /// <summary>
        /// Inserts the named block into the model at insPoint, or at the block origin when it is
        /// null, with scale 1, rotation 0 and default attributes. A missing block returns null.
        /// </summary>
        public static vdInsert AddInsert(this vdDocument doc, string blkName, gPoint insPoint)
        {
            vdBlock blk = doc.Blocks.FindName(blkName);
            if (blk == null) return null;
            vdInsert ins = new vdInsert();
            ins.SetUnRegisterDocument(doc);
            ins.setDocumentDefaults();
            ins.Block = blk;
            ins.InsertionPoint = insPoint != null ? insPoint : new gPoint(blk.Origin);
            ins.Xscale = 1;
            ins.Yscale = 1;
            ins.Zscale = 1;
            ins.Rotation = 0;
            ins.CreateDefaultAttributes();
            doc.Model.Entities.AddItem(ins);
            return ins;
        }
        /// <summary>
        /// Turns the whole model into a block named blockName and inserts it at its origin, leaving
        /// one insert in the model.
        /// </summary>
        public static vdInsert DocToInsert(this vdDocument doc, string blockName)
        {
            doc.BlockFromDoc(blockName);
            return doc.AddInsert(blockName, null);
        }

        /// <summary>
        /// Picks the figure at a world point by converting it to pixels and using the pick size.
        /// The result is mapped to its main figure through AlcMultiline.GetMainFig. A null document
        /// or point returns null.
        /// </summary>
        public static vdFigure GetFigureAtPoint(this vdDocument doc, gPoint pt)
        {
            if (doc == null || pt == null) return null;
            gPoint p = doc.ActiveLayOut.ActiveActionRender.World2Pixelmatrix.Transform(pt);
            System.Drawing.Point pntP = new System.Drawing.Point((int)p.x, (int)p.y);
            vdDocument.LockLayerMethodEnum lockMethodToRestore = doc.LockLayerMethod;
            try
            {
                // LockDXF is used only for this pick; the previous lock method is restored in
                // finally.
                doc.LockLayerMethod = vdDocument.LockLayerMethodEnum.LockDXF;
                vdFigure fig = doc.ActiveLayOut.GetEntityFromPoint(pntP, doc.ActiveLayOut.ActiveActionRender.GlobalProperties.PickSize, false, doc.LockLayerMethod);
                return AlcMultiline.GetMainFig(fig);
            }
            finally
            {
                doc.LockLayerMethod = lockMethodToRestore;
            }
        }
        /// <summary>
        /// Copies SourceDoc by a gzip stream round trip into DestinationDoc, or into a new document
        /// when it is null. The source's compression method is set to gZip and is left that way.
        /// </summary>
        public static vdDocument DuplicateDocument(this vdDocument SourceDoc, vdDocument DestinationDoc)
        {
            vdDocument doc = DestinationDoc;
            System.Windows.Forms.Cursor cr = System.Windows.Forms.Cursor.Current;
            try
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                if (doc == null)
                {
                    vdDocumentComponent aDocCmp = new vdDocumentComponent();
                    doc = aDocCmp.Document;
                    doc.UndoHistory.PushEnable(false);
                    doc.ClearAll();
                    doc.FreezeActionsStack.Push(true);
                }
                // For a new document, undo and actions are suppressed from creation until the load
                // finishes.
                SourceDoc.FileProperties.CompressionMethod = vdFileProperties.Compression.gZip;
                System.IO.MemoryStream sourceDocStream = SourceDoc.ToStream(true);
                doc.LoadFromMemory(sourceDocStream, true);
                // A document made here gets its actions and undo back once loaded.
                if (DestinationDoc == null)
                {
                    doc.FreezeActionsStack.Pop();
                    doc.UndoHistory.PopEnable();
                }
            }
            finally { System.Windows.Forms.Cursor.Current = cr; }
            return doc;
        }
        /// <summary>
        /// Returns the first layer name not yet used. Example: base "Wall" tries "Wall", "Wall1",
        /// "Wall2". Without a base, the MeasurementNo resource format is filled with 1, 2, 3 and so
        /// on.
        /// </summary>
        public static string GetLayerName(this vdDocument doc, string baseDescr)
        {
            string LayerName = "";
            for (int I = 0; ; I++)
            {
                if (!string.IsNullOrEmpty(baseDescr)) LayerName = baseDescr + (I == 0 ? "" : I.ToString());
                else LayerName = string.Format(ilStandardLIB.RsrcMngr.GetStrRsrc("MeasurementNo"), I + 1);
                if (doc.Layers.FindName(LayerName) == null) break;
            }
            return LayerName;
        }

        /// <summary>
        /// Returns the grip selection of the current layout and viewport, creating it on first use.
        /// A null document gets a new unnamed-set placeholder. With visibleOnly, deleted, invisible
        /// and frozen-layer figures are removed from it first.
        /// </summary>
        public static vdSelection GetGripsCollection(this vdDocument dc, bool visibleOnly = false)
        {
            if (dc == null) return new vdSelection("VDGRIPSET_NO_DOC");
            // The set name joins the layout handle with the active viewport's handle, when there
            // is one, so each viewport keeps its own grips.
            string gripSetName = "VDGRIPSET_" + dc.ActiveLayOut.Handle.ToStringValue() + (dc.ActiveLayOut.ActiveViewPort != null ? dc.ActiveLayOut.ActiveViewPort.Handle.ToStringValue() : "");
            vdSelection hlSet = dc.ActiveLayOut.Document.Selections.FindName(gripSetName);
            if (hlSet == null) hlSet = dc.ActiveLayOut.Document.Selections.Add(gripSetName);
            if (visibleOnly)
            {
                bool breakLoop = false;
                // Each removal breaks out of the foreach and starts it again, so the set is never
                // changed while it is being enumerated.
                while (!breakLoop)
                {
                    breakLoop = true;
                    foreach (var aEntt in hlSet)
                        if (aEntt.Deleted || aEntt.visibility == vdFigure.VisibilityEnum.Invisible || aEntt.Layer.IsFrozen())
                        {
                            aEntt.SetHighlight(false, false);
                            aEntt.ShowGrips = false;
                            hlSet.RemoveItem(aEntt);
                            breakLoop = false;
                            break;
                        }
                }
            }
            return hlSet;
        }

        /// <summary>
        /// Finds the measurement layer whose MSRMNTGID XProperty equals a GUID taken from flag.
        /// flag may hold a MeasurementGid token or be a bare GUID, and no valid GUID returns null.
        /// </summary>
        public static vdLayer GetMeasurementLayer(this vdDocument doc, string flag)
        {
            Guid gid = ilLIB.ReadToken("MeasurementGid", flag, ";").GetGuid();
            if (gid == Guid.Empty) gid = flag.GetGuid();
            if (gid == Guid.Empty) return null;
            vdLayer lr = doc.GetLayerOnXProp(MsrmntFields.MSRMNTGID.ToString(), gid.ToString());
            return lr;
        }
    }
}
