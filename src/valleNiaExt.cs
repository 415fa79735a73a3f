/*
 * Provides static helpers for a drawing application built on VectorDraw. It loads drawings of many
 * formats into a vdDocument, choosing a reader by file extension, and reports failures through the
 * shared fOpeningDWGerror text that the reader callbacks fill in. It also builds the filters for
 * the open and save dialogs, prints a list of sheet documents as one print job, sorts file paths
 * into kinds by extension, and manages per-run and per-project folders under the user's
 * application data. Smaller extension classes compare and de-duplicate points, list an action's
 * accepted keys, split an arc against a rectangle and spread heights over arc nodes.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Printing;
using System.Collections.Generic;
using System.Windows.Forms;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.ErrorHandler;
using VectorDraw.Professional.Utilities;
using VectorDraw.Professional.Components;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.ObjectDbTables;
using VectorDraw.Professional.Generics;
using VectorDraw.Geometry;
using ILStandardLIB;
using ILVSLib;
using HostServices;
using vdHatch = VectorDraw.Professional.vdFigures.vdHatch;
using Activatar;
using System.Security;
using vdDXF;
using vdIFC;
using dbHostServices;

namespace valleNia {
	/// <summary>
	/// Holds only static members. fOpeningDWGerror is the one piece of load state, and
	/// LoadDocument, OpenPDF and aDoc_GenericError all share it.
	/// </summary>
	public static class valleNiaExt {
		public const string EmptyLayerName = "EMPTY_LAYER_240B15FB_A247_4E68_840B_9D51EC735CBE";
		public static string RsrcMainFrmName { get { return "ExnMainFrm"; } }
		public static string CountBlocksPath {
			get {
				string countFolder = ilStandardLIB.ExecutingAssemblyFolder + @"\Images\Count\";
				string path = countFolder + ilLIB.LanguageTwoLetters;
				// The language subfolder is used only when it exists and holds at least one file.
				// Otherwise the en subfolder is returned without being checked, so an empty de
				// folder resolves to ...\Images\Count\en.
				return ((System.IO.Directory.Exists(path)) && (System.IO.Directory.GetFiles(path).Length > 0)) ? path : countFolder + "en";
			}
		}
		/// <summary>
		/// A setting of 1 selects bilinear interpolation; any other value, including 0, selects
		/// nearest-neighbour.
		/// </summary>
		public static VectorDraw.Render.ImageBind.ImageInterpolationMode InterpolationMode { get { return (ilAppSettings.AppSettings.ImageInterpolationMode == 1) ? VectorDraw.Render.ImageBind.ImageInterpolationMode.Bilinear : VectorDraw.Render.ImageBind.ImageInterpolationMode.NearestNeighbor; } }
		
		public static object XPropVal(vdPrimary aObj, string XPropName) {
			// Returns null when no extended property has that name. aObj is not checked here,
			// unlike in XPropValStr.
			vdXProperty prp = aObj.XProperties.FindName(XPropName);
			return (prp == null) ? null : prp.PropValue;
		}
		public static string XPropValStr(vdPrimary aObj, string XPropName) {
			// A null object and a missing property both become "", so callers compare against ""
			// rather than null.
			if(aObj == null) return "";
			object XProp = XPropVal(aObj, XPropName);
			return (XProp == null) ? "" : XProp.ToString();
		}

		/// <summary>
		/// Returns the segment direction after ecs transforms both vertices, folded to point
		/// rightward: an angle strictly between 90° and 270° gets half a turn added, so 180°
		/// becomes 360°. No wrap follows, so the result can go past 2π. When useclock is set, the
		/// fold also flips the side flag. The out point is the chord midpoint, or the point halfway
		/// along the arc when the bulge makes the segment an arc.
		/// </summary>
		public static double GetMidPosition(Vertex pt1, Vertex pt2, out gPoint pt, bool clockwise, bool useclock, Matrix ecs) {
			// Angle comes from the untransformed vertices and Angle2 from the transformed ones;
			// only Angle2 is returned.
			double Angle = Globals.GetAngle(pt1, pt2);
			gPoint E1 = ecs.Transform(pt1);
			gPoint E2 = ecs.Transform(pt2);
			bool clockw = clockwise;
			double Angle2 = Globals.GetAngle(E1, E2);
			if (Angle2 > Math.PI / 2 && Angle2 < 3 * Math.PI / 2) {
				Angle2 += Math.PI;
				if (useclock) clockw = !clockw;
			}
			gPoint XYcenter;
			double radius, startangle, endangle;
			// Bulge2Arc reports whether pt1's bulge turns this segment into an arc. FixAngle
			// normalises the sweep before it is halved.
			bool isbulge = Globals.Bulge2Arc(pt1, pt2, out XYcenter, out radius, out startangle, out endangle);
			if (!isbulge) pt = gPoint.MidPoint(pt1, pt2);
			else {
				pt = gPoint.Polar(XYcenter, startangle + Globals.FixAngle(endangle - startangle) / 2, radius);
			}

			if (clockw) pt = pt.Polar(Angle + Math.PI / 2, 0);
			else pt = pt.Polar(Angle - Math.PI / 2, 0);
			return Angle2;
		}
		public static string DBXRefsPath { get { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Alconsoft\ExtrAXION\DBXRefs"; } }
		/// <summary>
		/// Appends the current run id, so each run gets its own folder below DBXRefsPath.
		/// </summary>
		public static string DBXRefsRunPath { get { return DBXRefsPath + @"\" + ilLIB.RunId; } }

		/// <summary>
		/// Holds the text of the last load error. LoadDocument clears it, OpenPDF and
		/// aDoc_GenericError fill it, and LoadDocument appends it to the exception it throws when a
		/// load fails.
		/// </summary>
		internal static string fOpeningDWGerror = "";

		#region Document Functions

		/// <summary>
		/// Renders the PDF's pages at the given dpi, then loads page PageNo using the value
		/// PreparePdfPages returned. Only an exception from loading the page is caught: its message
		/// goes to fOpeningDWGerror and false is returned.
		/// </summary>
		static bool OpenPDF(vdDocument doc, string pdfName, int PageNo, int dpiPDF2JPG) {
			int res = PdfLoad.PreparePdfPages(pdfName, dpiPDF2JPG);
			try {
				PdfLoad.PdfLoadPage(doc, pdfName, res, PageNo);
			}
			catch (Exception ex) {
				fOpeningDWGerror = ex.Message;
				return false;
			}
			return true;
		}

		public static bool OpenDwg(vdDocument doc, string docPath) {
			bool Success = vdxFcnv.ConversionUtilities.OpenDwg(doc, docPath);
			// DoublePrecision is raised to 17 only after a successful open.
			if(Success) doc.FileProperties.DoublePrecision = 17;
			return Success;
		}
		/// <summary>
		/// Loads docPath into doc, or into a new document when doc is null, and returns that
		/// document. The reader depends on the extension. The first branch uses vdDXFopen for .dxf
		/// when its condition holds. DWG, DXF, DGN and DWF go through OpenDwg, VDCL through Open,
		/// EMF and WMF as metafiles, PDF as one rendered page, and anything else through Open. When
		/// a reader reports failure, an exception is thrown that ends with fOpeningDWGerror.
		/// </summary>
		public static vdDocument LoadDocument(vdDocument doc, string docPath, int PageNo, int dpiPDF2JPG = 200) {
			fOpeningDWGerror = "";
			vdDocument rlt = (doc != null) ? doc : new vdDocumentComponent().Document;
			try {
				// The handler stays attached for the whole load so library errors land in
				// fOpeningDWGerror. The outer finally detaches it even when the load throws.
				rlt.GenericError += new vdDocument.GenericErrorEventHandler(aDoc_GenericError);
				bool isOK = false;
				string ext = Path.GetExtension(docPath).ToUpper();
				VectorDraw.Professional.vdObjects.vdDocument.OpenFlagsEnum OldOpenFlags = rlt.Openflags;
				rlt.Openflags |= VectorDraw.Professional.vdObjects.vdDocument.OpenFlagsEnum.NoHistory;
				rlt.Openflags |= VectorDraw.Professional.vdObjects.vdDocument.OpenFlagsEnum.NoDatabase;
				bool isLicensed = false;
				if ((!isLicensed || Licensing.LicenseController.LicCtrl.IsTrial) && docPath.EndsWith(".dxf", StringComparison.OrdinalIgnoreCase)) {
					vdDXFopen dxfo = new vdDXFopen();
					// The document is emptied before the DXF import. FreezeActions is held on
					// during the import and until EnsureDefaults has filled in the default tables.
					rlt.ClearAll();
					rlt.FreezeActions = true;
					isOK = dxfo.LoadDXF(rlt, docPath);
					rlt.EnsureDefaults();
					rlt.FreezeActions = false;
				}
				else if(docPath.EndsWith(".dwg", StringComparison.OrdinalIgnoreCase) || 
						docPath.EndsWith(".dxf", StringComparison.OrdinalIgnoreCase) || 
						docPath.EndsWith(".dgn", StringComparison.OrdinalIgnoreCase) || 
						docPath.EndsWith(".dwf", StringComparison.OrdinalIgnoreCase)) {
					// PushEnable(false) stops undo recording for the import, and the matching
					// PopEnable after it restores the previous state.
					rlt.UndoHistory.PushEnable(false);
					rlt.FreezeActions = true;
					string supportPath = rlt.SupportPath;
					try {
						// The drawing's own folder is added to the support path so that files
						// placed next to it can be resolved. The finally block restores the old
						// path even when OpenDwg throws.
						rlt.SupportPath += ";" + System.IO.Path.GetDirectoryName(docPath);
						FileInfo info = new FileInfo(docPath);
						// Both size classes, split at 8 × 1024 × 1024 = 8,388,608 bytes, import
						// with NoCreateGroups.
						if (info.Length > (8 * 1024 * 1024)) rlt.FileProperties.ImportDWGFlags = VectorDraw.Professional.vdObjects.vdFileProperties.DWGImportFlags.NoCreateGroups;
						else rlt.FileProperties.ImportDWGFlags = VectorDraw.Professional.vdObjects.vdFileProperties.DWGImportFlags.NoCreateGroups;
						isOK = OpenDwg(rlt, docPath);
						rlt.FileProperties.DoublePrecision = 17;
					}
					finally {
						rlt.SupportPath = supportPath;
					}
					rlt.EnsureDefaults();
					rlt.FreezeActions = false;
					rlt.UndoHistory.PopEnable();
				}
				else if (docPath.EndsWith(".vdcl", StringComparison.OrdinalIgnoreCase)) isOK = rlt.Open(docPath);
				else if (docPath.EndsWith(".emf", StringComparison.OrdinalIgnoreCase) || docPath.EndsWith(".wmf", StringComparison.OrdinalIgnoreCase)) isOK = OpenVDF.ConversionUtilities.OpenMetafile(docPath, rlt);
				else if (docPath.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)) isOK = OpenPDF(rlt, docPath, PageNo, dpiPDF2JPG);
				else isOK = rlt.Open(docPath);
				// The previous open flags are restored once the reader returns, before the success
				// check.
				rlt.Openflags = OldOpenFlags;
				if(!isOK) ilLIB.ThrowException(ilStandardLIB.RsrcMngr.GetStrRsrc("ErrorOpeningDrawing") + " " + docPath + "\r\n" + fOpeningDWGerror);
				// Drawing properties are adjusted only after a successful load, because a failed
				// load has already thrown.
				vdDocumentExt.AdjustDrawingProps(rlt);
				// PDF documents skip image embedding and the layer-0 handling. For other formats,
				// a wait cursor is shown during EmbedImage and the old cursor comes back in
				// finally.
				if(!docPath.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)) {
					Cursor oldCursor = System.Windows.Forms.Cursor.Current;
					try {
						System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
						vdDocumentExt.EmbedImage(rlt);
					}
					finally {
						System.Windows.Forms.Cursor.Current = oldCursor;
					}
					// Layer 0 is thawed and made active, so the loaded document starts with an
					// unfrozen active layer.
					rlt.Layers[0].SetFrozen(false, false, false);
					rlt.ActiveLayer = rlt.Layers[0];
				}
			}
			finally {
				if(rlt != null) {
					rlt.GenericError -= new vdDocument.GenericErrorEventHandler(aDoc_GenericError);
				}
			}
			return rlt;
		}
		/// <summary>
		/// Stores the member name and the message on two lines and replaces any earlier text.
		/// </summary>
		public static void aDoc_GenericError(object sender, string Membername, string errormessage) {
			fOpeningDWGerror = Membername + "\r\n" + errormessage;
		}
		/// <summary>
		/// Opens an IFC file into a new document. The three handlers are attached only around Open.
		/// They accept IFC extensions, put the IFC dialog filter first, and build the IFC model for
		/// a file the document cannot read itself. Open's result is not checked, so the document is
		/// returned either way.
		/// </summary>
		public static vdDocument LoadDocumentIfc(string fileName) {
			vdDocument rlt = new vdDocumentComponent().Document;
			try {
				rlt.OnLoadUnknownFileName += new vdDocument.LoadUnknownFileName(Doc_OnLoadUnknownFileNameIfc);
				rlt.OnGetOpenFileFilterFormat += new vdDocument.GetOpenFileFilterFormatEventHandler(Doc_OnGetOpenFileFilterFormatIfc);
				rlt.OnIsValidOpenFormat += new vdDocument.IsValidOpenFormatEventHandler(Doc_OnIsValidOpenFormatIfc);
				rlt.Open(fileName);
			}
			finally {
				rlt.OnLoadUnknownFileName -= new vdDocument.LoadUnknownFileName(Doc_OnLoadUnknownFileNameIfc);
				rlt.OnGetOpenFileFilterFormat -= new vdDocument.GetOpenFileFilterFormatEventHandler(Doc_OnGetOpenFileFilterFormatIfc);
				rlt.OnIsValidOpenFormat -= new vdDocument.IsValidOpenFormatEventHandler(Doc_OnIsValidOpenFormatIfc);
			}
			return rlt;
		}


		[SecuritySafeCritical]
		private static void Doc_OnLoadUnknownFileNameIfc(object sender, string fileName, out bool success) {
			// success stays false unless the name has an IFC extension and the IFC component
			// returns a document. That document is added to the model entities as a single entity,
			// after EnsureDefaults.
			success = false;
			vdDocument doc = sender as vdDocument;
			if (vdIFCComponent.IsIFCExtension(fileName)) {
				vdIFCComponent ifcComp = new vdIFCComponent();
				vdIFCDocument ifcDoc = ifcComp.Open(fileName);
				if (ifcDoc != null) {
					doc.EnsureDefaults();
					doc.Model.Entities.AddItem(ifcDoc);
					success = true;
				}
			}
		}
		[SecuritySafeCritical]
		private static void Doc_OnIsValidOpenFormatIfc(object sender, string extension, ref bool success) {
			success = vdIFCComponent.IsIFCExtension(extension);
		}
		private static void Doc_OnGetOpenFileFilterFormatIfc(ref string openFilter) {
			openFilter = vdIFCComponent.DefaultOpenDialogFilter + openFilter;
		}
		/// <summary>
		/// Prints all sheets as one job with the first sheet's printer: OnStartPrint runs once,
		/// each document prints in list order, and OnEndPrint runs last. An empty list, or a first
		/// sheet with no printer, prints nothing. A page setup without colour switches the palette
		/// to monochrome before any sheet prints.
		/// </summary>
		public static void DoPrint(List<vdDocument> sheets) {
			if(sheets.Count == 0) return;
			vdPrint printer = sheets[0].GetPrinter();
			if(printer == null) return;
			PrintDocument pD = printer.UpdatePrinterFromProperties();
			PrintEventArgs ev = new PrintEventArgs();
			pD.DocumentName = "Measurements";
			if(!pD.DefaultPageSettings.Color) {
				printer.ColorPalette = VectorDraw.Render.vdRender.ColorDisplay.Monochrome;
				printer.Update();
			}
			pD.PrintController = new StandardPrintController();
			pD.PrintController.OnStartPrint(pD, ev);
			foreach(vdDocument doc in sheets) {
				// Each sheet's Regions layer is frozen only while it prints. Its previous frozen
				// state is restored in finally even if printing fails. GetLayer creates the layer
				// when absent; false keeps its frozen state as found.
				bool isFrozen = doc.GetLayer(SpecialLayers.Regions, false).IsFrozen();
				try {
					doc.GetLayer(SpecialLayers.Regions, true).SetFrozen(true, true, false);
					doc.Print(printer);
				}
				finally {
					doc.GetLayer(SpecialLayers.Regions, true).SetFrozen(isFrozen, false, false);	
				}
			}
			pD.PrintController.OnEndPrint(pD, ev);
		}
		#endregion

		#region Functions and extentions for files
		/// <summary>
		/// True only for a layer that is not null, not deleted and has a non-empty measurement GID.
		/// </summary>
		public static bool IsMeasurementLayer(this vdLayer lr) { return (lr != null) && !lr.Deleted && (lr.MeasurementGID() != ""); }
		#endregion

		#region Extentions for projectees

		/// <summary>
		/// Tests image, then PDF, then vector, and the first match wins. An empty path, a path
		/// without an extension and any unknown extension all give None.
		/// </summary>
		public static DrawingFilesTypes GetFileType(string path) {
			if((path == "") || (Path.GetExtension(path) == "")) return DrawingFilesTypes.None;
			if(FileIsImage(path)) return DrawingFilesTypes.Image;
			if(FileIsPDF(path)) return DrawingFilesTypes.PDF;
			if(FileIsVector(path)) return DrawingFilesTypes.Vector;
			return DrawingFilesTypes.None;
		}
		public static bool FileIsImage(string fname) {
			if(fname == "") return false;
			string formats = "*.bmp;*.gif;*.jpg;*.tif;*.ico;*.png";
			// Searches the extension, dot included, in the pattern list without regard to case, so
			// "Plan.PNG" matches *.png.
			return (formats.IndexOf(Path.GetExtension(fname), StringComparison.OrdinalIgnoreCase) >= 0);
		}
		public static bool FileIsPDF(string fname) {
			if(fname == "") return false;
			string formats = "*.pdf";
			return (formats.IndexOf(Path.GetExtension(fname), StringComparison.OrdinalIgnoreCase) >= 0);
		}
		public static bool FileIsDWF(string fname) {
			if(fname == "") return false;
			string formats = "*.dwf";
			return (formats.IndexOf(Path.GetExtension(fname), StringComparison.OrdinalIgnoreCase) >= 0);
		}
		public static bool FileIsVector(string fname) {
			if(fname == "") return false;

			// *.dwf appears here too, so a file for which FileIsDWF is true also counts as vector.
			string formats = "*.dwg;*.dxf;*.vdcl;*.vdml;*.dgn;*.wmf;*.emf;*.dwf";
			return (formats.IndexOf(Path.GetExtension(fname), StringComparison.OrdinalIgnoreCase) >= 0);
		}
		/// <summary>
		/// obj may be a document, whose active layout is searched, or a block. Any other object
		/// returns null. Figures with an empty AlcId are skipped, and the first whose AlcId parses
		/// to id is returned. new Guid throws on a non-empty value that is not a GUID.
		/// </summary>
		public static vdFigure GetFigureByAlcId(this object obj, Guid id) {
			vdEntities ents = (obj is vdDocument) ? (obj as vdDocument).ActiveLayOut.Entities : (obj is vdBlock) ? (obj as vdBlock).Entities : null;
			if(ents == null) return null;
			foreach(vdFigure fig in ents)
				if((fig.GetXPropStr(xpropAlcId) != "") && (id == new Guid(fig.GetXPropStr(xpropAlcId)))) return fig;
			return null;
		}
		#endregion

		public static int PagesInPDF(string fname) { return PdfLoad.PagesNo(fname); }

		public static string DBProjXRefsPath(string projGID) {
			string rlt = DBXRefsRunPath;
			// An empty GID returns the run folder itself. Otherwise dashes become underscores, so
			// "12-34" gives the run folder plus \Proj_12_34.
			return (projGID == "") ? rlt : rlt + String.Format(@"\Proj_{0}", projGID.Replace('-', '_'));
		}
		public static void ClearDBXRefs(string projGID) {
			// The project folder is deleted with all its contents; an empty GID deletes the whole
			// run folder. DeleteEmptyDirs then runs over DBXRefsPath.
			if(Directory.Exists(DBProjXRefsPath(projGID))) Directory.Delete(DBProjXRefsPath(projGID), true);
			ilLIB.DeleteEmptyDirs(DBXRefsPath);
		}
		public static exnExtensionSingleton singleton = new exnExtensionSingleton();
#region DocPropsFunctions
		public const string xpropDrngInDB = "DrngInDB";
		public const string xpropXRefIsMain = "XRefIsMain";
		public const string xpropSheetDrawingGID = "SheetDrawingGID";
		public const string xpropSheetOperationMode = "xpropSheetOperationMode";
		public const string xpropMeasuredRegionTextHandle = "MeasuredRegionTextHandle";
		public const string xpropMeasuredRegionPolylineHandle = "MeasuredRegionPolylineHandle";
		public const string xpropExnLabel = "EXN_LABEL";
		/// <summary>
		/// Read by GetFigureByAlcId. A figure matches only when this property holds a GUID string.
		/// </summary>
		public const string xpropAlcId = "AlcId";
		public const string FacesLayer = "FacesLayer";

		#endregion

		#region CountObjects' props
		public const string IsBlock4Mark = "Block4Mark";
		public const string Block4CountName = "MSRMNTBlock4Count";
		public const string Block4CountSize = "MSRMNTBlock4CountSize";
		public const string xpropDocIsModified = "DocIsModified";
		public const string xpropPlSegmentsNo = "PlSegmentsNo";
		#endregion

		#region Drawing cursor props
		public const string DrawingCursorParams = "DrawingCursorParams";
		public const string PickSize = "PickSize";
		public const string AxisSize = "AxisSize";
		public const string PickColor = "PickColor";
		public const string AxisColor = "AxisColor";
		public const string KeepColorFlag = "KeepColor";
		#endregion

		public delegate void LayerVisibilitySet(vdLayer lr, bool hideLayer);

		/// <summary>
		/// Replaces the open filter. Each entry has the form "label|patterns|". The text up to the
		/// first bar is dropped, and the rest is split on ';' and '|', so "PDF Files
		/// (*.pdf)|*.pdf|" gives *.pdf. All patterns are joined with ';' into a leading "All
		/// drawing files" entry, which is followed by the four entries. The empty DevMode entry
		/// adds nothing, because IndexOf gives -1 and Remove(0, 0) leaves it empty.
		/// </summary>
		private static void Doc_OnGetOpenFileFilterFormat(ref string openFilter) {
			string[] exts = new string[] {
				Licensing.LicenseController.FeatureSupported(Licensing.LicenseController.dwg) ? "Drawing Files (*.dwg;*.dxf;*.dgn;*.dwf;*.emf;*.wmf)|*.dwg;*.dxf;*.dgn;*.dwf;*.emf;*.wmf|"
				: "Drawing Files (*.dxf;*.emf;*.wmf)|*.dxf;*.emf;*.wmf|",
				"Image Files (*.bmp;*.gif;*.jpg;*.tif;*.ico;*.png)|*.bmp;*.gif;*.jpg;*.tif;*.ico;*.png|",
				"PDF Files (*.pdf)|*.pdf|",
				ilLIB.DevMode ? "Vdraw files (*.vdcl;*.vdml)|*.vdcl;*.vdml|" : "" };
			openFilter = "";
			foreach (string ext in exts)
			{
				string filter = ext.Remove(0, ext.IndexOf("|") + 1);
				string[] filterArray = filter.Split(new[] { ';', '|' }, StringSplitOptions.RemoveEmptyEntries);
				foreach (string f in filterArray)
					openFilter = (openFilter == "") ? f : openFilter + ";" + f;
			}
			openFilter = String.Format("All drawing files ({0})|{0}|", openFilter) + exts[0] + exts[1] + exts[2] + exts[3];
		}
		/// <summary>
		/// Builds the save filter. After an extra '|' it appends one '?'-prefixed format code for
		/// each entry, in the same order, so the first entry, DXF 2013, pairs with ?DXF2013. DWG,
		/// DGN and DWF appear only with the dwg feature, and VDCL and VDML only in DevMode.
		/// </summary>
		private static void Doc_OnGetSaveFileFilterFormat(ref string saveFilter) {
			string ext = "";
			saveFilter = "";
			saveFilter += "DXF 2013 (*.dxf)|*.dxf|"; ext += "?DXF2013";
			saveFilter += "DXF 2010 (*.dxf)|*.dxf|"; ext += "?DXF2010";
			saveFilter += "DXF 2004 (*.dxf)|*.dxf|"; ext += "?DXF2004";
			saveFilter += "DXF 2000 (*.dxf)|*.dxf|"; ext += "?DXF2000";
			saveFilter += "DXF 12 (*.dxf)|*.dxf|"; ext += "?DXF12";
			if (Licensing.LicenseController.FeatureSupported(Licensing.LicenseController.dwg))
			{
				saveFilter += "DWG 2018 (*.dwg)|*.dwg|"; ext += "?DWG2018";
				saveFilter += "DWG 2013 (*.dwg)|*.dwg|"; ext += "?DWG2013";
				saveFilter += "DWG 2010 (*.dwg)|*.dwg|"; ext += "?DWG2010";
				saveFilter += "DWG 2007 (*.dwg)|*.dwg|"; ext += "?DWG2007";
				saveFilter += "DWG 2004 (*.dwg)|*.dwg|"; ext += "?DWG2004";
				saveFilter += "DWG 2000 (*.dwg)|*.dwg|"; ext += "?DWG2000";
				saveFilter += "DWG 12 (*.dwg)|*.dwg|"; ext += "?DWGF12";
				saveFilter += "DGN 8 (*.dgn)|*.dgn|"; ext += "?DGN8";
				saveFilter += "DWF (*.dwf)|*.dwf|"; ext += "?DWF";
			}
			saveFilter += "WMF (*.wmf)|*.wmf|"; ext += "?WMF";
			saveFilter += "EMF (*.emf)|*.emf|"; ext += "?EMF";
			saveFilter += "BMP (*.bmp)|*.bmp|"; ext += "?BMP";
			saveFilter += "GIF (*.gif)|*.gif|"; ext += "?GIF";
			saveFilter += "JPG (*.jpg)|*.jpg|"; ext += "?JPG";
			saveFilter += "TIF (*.tif)|*.tif|"; ext += "?TIF";
			saveFilter += "PNG (*.png)|*.png|"; ext += "?PNG";
			saveFilter += "ICO (*.ico)|*.ico|"; ext += "?ICO";
			saveFilter += "SVG (*.svg)|*.svg|"; ext += "?SVG";
			saveFilter += "PDF (*.pdf)|*.pdf|"; ext += "?PDF";
			if (ilLIB.DevMode) {
				saveFilter += "VDCL (*.vdcl)|*.vdcl|"; ext += "?VDCL";
				saveFilter += "VDML (*.vdml)|*.vdml|"; ext += "?VDML";
			}
			saveFilter += "|";
			saveFilter += ext;
		}
		private static void Doc_OnGetFileImagePreview(object sender, string Filename, out Image img) {
			// PDF files get no preview; any other file gets the preview that OpenVdf_FilePreview
			// returns.
			if (!Filename.EndsWith(".PDF", StringComparison.InvariantCultureIgnoreCase)) img = OpenVDF.ConversionUtilities.OpenVdf_FilePreview(Filename);
			else img = null;
		}
		/// <summary>
		/// Shows an open or save dialog through a temporary document. This class's filter handlers
		/// are attached only while the dialog runs and are detached in finally. If the dialog
		/// throws with the default name, it is retried with an empty one. Cancel returns "".
		/// Multiple picks are joined with ';', and the first pick is saved as the next initial
		/// path.
		/// </summary>
		public static string GetDocName( string defaultFname, bool Select4Open, Control parent, bool multiselect = false ) {
			object fname = null;
			VectorDraw.Professional.Components.vdDocumentComponent comp = new VectorDraw.Professional.Components.vdDocumentComponent();
			vdDocument aDoc = comp.Document;
			try {
			  if (Select4Open) {
				((VectorDraw.Professional.vdObjects.vdBaseObject)aDoc).Document.OnGetFileImagePreview += new vdDocument.GetFileImagePreviewEventHandler(Doc_OnGetFileImagePreview);
				aDoc.OnGetOpenFileFilterFormat += new vdDocument.GetOpenFileFilterFormatEventHandler(Doc_OnGetOpenFileFilterFormat);
				aDoc.OnIsValidOpenFormat += new vdDocument.IsValidOpenFormatEventHandler(vdDocumentExt.doc_OnIsValidOpenFormat);
				try {
				  string defVal = "";
				  if (!String.IsNullOrEmpty(defaultFname)) defVal = defaultFname;
				  else if (System.IO.File.Exists(ilAppSettings.AppSettings.LoadDrawingInitialDirectory)) defVal = ilAppSettings.AppSettings.LoadDrawingInitialDirectory;
				  fname = aDoc.GetOpenFileNameDlg(0, defVal, (short)(multiselect ? 1 : 0), parent);
				} catch {
				  fname = aDoc.GetOpenFileNameDlg(0, "", (short)(multiselect ? 1 : 0), parent);
				}
			  } else {
				aDoc.OnGetSaveFileFilterFormat += new vdDocument.GetSaveFileFilterFormatEventHandler(Doc_OnGetSaveFileFilterFormat);
				string filterIndex = "";

				try {
				  fname = aDoc.GetSaveFileNameDlg(defaultFname, out filterIndex);
				} catch {
				  fname = aDoc.GetSaveFileNameDlg("", out filterIndex);
				}
			  }
			}
			finally {
				if (Select4Open) {
					aDoc.OnGetOpenFileFilterFormat -= new vdDocument.GetOpenFileFilterFormatEventHandler(Doc_OnGetOpenFileFilterFormat);
					((VectorDraw.Professional.vdObjects.vdBaseObject)aDoc).Document.OnGetFileImagePreview -= new vdDocument.GetFileImagePreviewEventHandler(Doc_OnGetFileImagePreview);
					aDoc.OnIsValidOpenFormat -= new vdDocument.IsValidOpenFormatEventHandler(vdDocumentExt.doc_OnIsValidOpenFormat);
				}
				else
					aDoc.OnGetSaveFileFilterFormat -= new vdDocument.GetSaveFileFilterFormatEventHandler(Doc_OnGetSaveFileFilterFormat);
			}

			if (fname == null) return "";
			string fileNames = "", fileName = "";
			if (fname is string[]) {
				foreach (string s in (string[])fname) {
					fileNames += (fileNames == "") ? s : ";" + s;
					if (string.IsNullOrEmpty(fileName)) fileName = s;
				}
			}
			else {
			  fileNames = (string)fname;
			  fileName = fileNames;
			}
			// With several picks this reads the extension of the joined string, which is the last
			// file's extension, so "a.pdf;b.dwg" gives .dwg.
			string drawingExt = System.IO.Path.GetExtension(fileNames);
			bool isdrawing = ".dwg;.dgn;.dwf".IndexOf(drawingExt, StringComparison.OrdinalIgnoreCase) >= 0;
			// Choosing a DWG, DGN or DWF file without the dwg feature calls MessageExceptionRsrc
			// before the settings are saved.
			if (!(Licensing.LicenseController.FeatureSupported(Licensing.LicenseController.dwg)) & isdrawing) ilLIB.MessageExceptionRsrc("DocNotAvailableInVersion");
			ilAppSettings.AppSettings.LoadDrawingInitialDirectory = fileName;
			ilAppSettings.AppSettings.Save();
			return fileNames;
		}
		public static void FreeTable(this System.Data.DataSet ds, DataItem di) {
			// The table is looked up by di's ToString. When it exists it is removed from the set
			// and disposed; otherwise nothing happens.
			System.Data.DataTable dt = ds.Tables[di.ToString()];
			if (dt != null) {
				ds.Tables.Remove(dt);
				dt.Dispose();
			}
		}
	}

	public static class gPointExt {
		public static bool IsEqual(this gPoint pt, gPoint pt2, double epsilon = 0.000000001d) {
			// Compares x, y and z separately, each within epsilon (default 1e-9).
			return pt.x.IsEqual(pt2.x, epsilon) && pt.y.IsEqual(pt2.y, epsilon) && pt.z.IsEqual(pt2.z, epsilon);
		}
		/// <summary>
		/// Removes, in place, each point that equals its predecessor within 1e-9, and returns the
		/// same collection. Every removal restarts the scan, so A, A, A, B ends as A, B.
		/// </summary>
		public static gPoints RemoveConsecutiveDuplicates(this gPoints pts) {
			bool isZeroFound = true;
			while(isZeroFound) {
				isZeroFound = false;
				for(int i = 1; i < pts.Count; i++) {
					if(pts[i].IsEqual(pts[i - 1], 0.000000001)) {
						pts.RemoveAt(i);
						isZeroFound = true;
						break;
					}
				}
			}
			return pts;
		}
	}

	public static class vdActionExt {
		/// <summary>
		/// Collects the second ';'-separated field of each accepted value, with every key wrapped
		/// in semicolons: "Yes;Y" gives ";Y;". When no key is found, the result is "".
		/// </summary>
		public static string GetAcceptedActions(this VectorDraw.Actions.BaseAction action) {
			if(action == null) return "";
			string rlt = ";";
			string[] aStrRes = action.GetAcceptedStringValues();
			if(aStrRes != null) {
				foreach(string line in aStrRes) {
					string[] strdata = line.Split(new char[] { ';' });
					if(strdata.Length == 0) {
						continue;
					}
					else {
						rlt += strdata[1] + ";";
					}
				}
			}
			if(rlt == ";") rlt = "";
			return rlt;
		}
	}
	public static class vdArcExt {
		public static void Trim2(this vdArc arc, vdRect rect, bool DeleteIfOutside) {
			// CanTrimCurve returns the points where the arc crosses the rectangle. When there are
			// none, the arc is left as it is.
			gPoints pts = vdCurveExt.CanTrimCurve(arc, rect, DeleteIfOutside);
			if(pts.Count == 0) return;
			List<double> lst = new List<double>();
			// Arc ends that lie inside the box become split angles, along with the crossing
			// angles.
			if(((vdFigure)rect).BoundingBox.PointInBox(new gPoint(arc.Center.Polar(arc.StartAngle, arc.Radius)))) lst.Add(arc.StartAngle);
			if(((vdFigure)rect).BoundingBox.PointInBox(new gPoint(arc.Center.Polar(arc.EndAngle, arc.Radius)))) lst.Add(arc.EndAngle);
			for(int i = 0; i < pts.Count; i++) lst.Add(new Vector(arc.Center, pts[i]).Angle2DDirection());
			// Angles are sorted by how far they lie along the arc from StartAngle. With a start of
			// 350°, 355° (5° along) comes before 10° (20° along).
			lst.Sort((a, b) => Globals.FixAngle(a - arc.StartAngle).CompareTo(Globals.FixAngle(b - arc.StartAngle)));
			// Each non-empty span between neighbouring angles along the arc is tested at its midpoint. Only spans
			// whose midpoint lies inside the rectangle's box are kept as new arcs, and the
			// original arc is then marked deleted.
			for(int i = 0; i < lst.Count - 1; i++) {
				double sweep = Globals.FixAngle(lst[i + 1] - lst[i]);
				if(sweep.IsZero()) continue;
				gPoint tst = arc.Center.Polar(lst[i] + sweep / 2, arc.Radius);
				if(((vdFigure)rect).BoundingBox.PointInBox(tst)) 
					arc.AddArc(lst[i], lst[i + 1]);
			}
			arc.Deleted = true;
		}

		/// <summary>
		/// Spreads heights linearly from the start height to the end height over nodesNo nodes,
		/// both ends included, so 3 nodes from 0 to 10 give 0, 5 and 10.
		/// </summary>
		public static double[] GetArcHeights(int nodesNo, double startNodeHeight, double endNodeHeight) {
			double[] rlt = new double[nodesNo];
			double step = (endNodeHeight - startNodeHeight) / (nodesNo - 1);
			for (int i = 0; i < nodesNo; i++) rlt[i] = startNodeHeight + i * step;
			return rlt;
		}
	}
}
