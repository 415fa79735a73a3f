/*
 * Holds drawing template settings and applies them to VectorDraw objects: text and arrow sizes,
 * colors for dimensions, measurements and thumbnails, table column widths, and which totals to
 * show. Define* methods tag a figure with extended properties naming a template color id or a text
 * height scale, then call SetColor or SetTextHeight. Those methods read the tags back and set the
 * real colors and sizes, so calling them again refreshes tagged figures from the current settings.
 * Blocks and inserts are walked recursively so that their entities get the tags. The settings are
 * loaded and saved as a serialized stream through the host services, and a serializing flag keeps
 * the width strings in stored form while saving.
 */
using System;
using System.Linq;
using ILVSLib;
using System.Reflection;
using VectorDraw.Professional.vdObjects;
using System.ComponentModel;
using Extensions;
using System.IO;
using System.Drawing;
using ILStandardLIB;

namespace valleNia
{
    /// <summary>
    /// SaveParams serializes the whole instance and GetParams reads it back.
    /// </summary>
    [Serializable]
    public class TemplateParams : ITemplateParams
    {
        /// <summary>
        /// Names of extended properties stored on drawing objects; they hold template ids, not
        /// colors or heights, so the real values come from the current settings each time they are
        /// applied.
        /// </summary>
        public const string XPROP_PEN_COLOR_ID = "PenColorColorId";
        /// <summary>
        /// When this property reads "1", SetColor leaves the object's colors as they are.
        /// </summary>
        public const string XPROP_COLOR_IS_SET = "PenColorIsSet";

        private const string XPROP_FILL_COLOR_ID = "FillColorColorId";

        public const string XPROP_TEXT_HEIGHT_ID = "TextHeightId";
        private const string XPROP_TEXT_HEIGHT_SCALE = "TextHeightScale";

        /// <summary>
        /// Resource category that every LocalizedDescription below uses to find its text.
        /// </summary>
        private const string Categ = "MeasurementDrngParamsFrm";
        // P U B L I C  methods //////////////////////////////////////////////
        public static TemplateParams GetParams(HostServices.Services services)
        {
            TemplateParams pars = null;
            MemoryStream ms;
            // When there is no saved stream, a fresh instance with the defaults is returned.
            if ((ms = services.ProjectsHostServices.LoadTemplateParams()) != null)
            {
                // The deserializer is created with the executing assembly's name, so types are
                // resolved against this assembly.
                ObjectSerialization.ObjectDeserializer odzer = new ObjectSerialization.ObjectDeserializer(Assembly.GetExecutingAssembly().GetName().Name);
                // The as-cast gives null when the stream holds some other type, and that null is
                // returned.
                pars = odzer.Deserialize(ms) as TemplateParams;
            }
            else
                pars = new TemplateParams();
            return pars;
        }

        public TemplateParams()
        {
            SetDefaults();
        }
        ////////////////////////////////////////////////////////////////////////////////
        private Color GetColor(TemplateColors clrId)
        {
            // White is the fallback for any id without a case, such as clrNone or clrByLayer, so
            // callers handle those two ids before asking for a color.
            Color clr = Color.White;
            switch (clrId)
            {
                case TemplateColors.clrAreaSegmentsColor:
                    clr = AreaSegmentsColor;
                    break;
                case TemplateColors.clrDimensionsColor:
                    clr = DimensionsColor;
                    break;
                case TemplateColors.clrMeasurements:
                    clr = MeasurementsColor;
                    break;
                case TemplateColors.clrThumbnailFigures:
                    clr = ThumbnailFiguresColor;
                    break;
                case TemplateColors.clrThumbnailBackgroundFigures:
                    clr = ThumbnailBackgroundFiguresColor;
                    break;
                case TemplateColors.clrThumbnailBackgroundFill:
                    clr = ThumbnailBackgroundFillColor;
                    break;
            }
            return clr;
        }
        /**************************************************************************************/
        /*  D E F I N E  methods   ************************************************************/
        /**************************************************************************************/
        public void DefineTextHeight(VectorDraw.Professional.vdObjects.vdPrimary prm, double scale)
        {
            // Names are obscure here. We handle:
            // value -> duValue -> real value: duValue = value / 10 and real value = duValue / drngScale ...
            // To speed up process we extract and work on duValue
            if (prm is VectorDraw.Professional.vdFigures.vdInsert || prm is VectorDraw.Professional.vdPrimaries.vdBlock)
            {
                // The tags go on the entities, not on the insert or block itself; an insert is
                // resolved to the block it references.
                VectorDraw.Professional.vdPrimaries.vdBlock block = prm is VectorDraw.Professional.vdPrimaries.vdBlock ? prm as VectorDraw.Professional.vdPrimaries.vdBlock : (prm as VectorDraw.Professional.vdFigures.vdInsert).Block;
                foreach (VectorDraw.Professional.vdPrimaries.vdFigure fig in block.Entities)
                    DefineTextHeight(fig, scale);
            }
            else if (prm is vdALCObject)
            {
                (prm as vdALCObject).HeightScale = scale;
                // The scale is also stored on the vdALCObject itself through HeightScale before
                // its child entities are handled.
                foreach (VectorDraw.Professional.vdPrimaries.vdFigure fig in (prm as vdALCObject).coEntities)
                    DefineTextHeight(fig, scale);
            }
            else if (prm is VectorDraw.Professional.vdFigures.vdMText || prm is VectorDraw.Professional.vdFigures.vdText || prm is VectorDraw.Professional.vdFigures.vdDimension)
            {
                VectorDraw.Professional.vdPrimaries.vdFigure txtFig = prm is VectorDraw.Professional.vdFigures.vdLeader ? (prm as VectorDraw.Professional.vdFigures.vdLeader).LeaderMText : prm as VectorDraw.Professional.vdPrimaries.vdFigure;
                // The id value 1 only marks the figure as template-sized, and SetTextHeight checks
                // only that it is non-empty. The scale is kept as text because it is read back
                // with GetXPropStr.
                vdPrimaryExt.SetXProp(txtFig, XPROP_TEXT_HEIGHT_ID, 1);
                vdPrimaryExt.SetXProp(txtFig, XPROP_TEXT_HEIGHT_SCALE, scale.ToStr());
                // Applies the height at once; later SetTextHeight calls reapply it from the
                // current TextHeight.
                SetTextHeight(prm);
            }
        }
        public void SetTextHeight(VectorDraw.Professional.vdObjects.vdPrimary prm)
        {
            if (!(prm is VectorDraw.Professional.vdFigures.vdMText || prm is VectorDraw.Professional.vdFigures.vdText || prm is VectorDraw.Professional.vdFigures.vdDimension))
                return;
            VectorDraw.Professional.vdPrimaries.vdFigure txtFig = prm is VectorDraw.Professional.vdFigures.vdLeader ? (prm as VectorDraw.Professional.vdFigures.vdLeader).LeaderMText : prm as VectorDraw.Professional.vdPrimaries.vdFigure;
            // Figures never tagged by DefineTextHeight keep their own height.
            string id = vdPrimaryExt.GetXPropStr(txtFig, XPROP_TEXT_HEIGHT_ID);
            if (id == string.Empty)
                return;
            // get new height
            double scale = vdPrimaryExt.GetXPropStr(txtFig, XPROP_TEXT_HEIGHT_SCALE).ToDoubleV2();
            // A missing or zero scale becomes 1, so the division below is never by zero.
            if (numericExt.IsZero(scale))
                scale = 1.0;
            // Example: TextHeight 1.5 gives duTextHeight 0.15, and with a stored scale of 2 the
            // height is 0.075, rounded to four decimals.
            double hgt = Math.Round(duTextHeight / scale, 4);
            // set new height
            if (prm is VectorDraw.Professional.vdFigures.vdMText)
                (prm as VectorDraw.Professional.vdFigures.vdMText).Height = hgt;
            else if (prm is VectorDraw.Professional.vdFigures.vdText)
                (prm as VectorDraw.Professional.vdFigures.vdText).Height = hgt;
            else if (prm is VectorDraw.Professional.vdFigures.vdDimension)
            {
                (prm as VectorDraw.Professional.vdFigures.vdDimension).TextHeight = hgt;
                (prm as VectorDraw.Professional.vdFigures.vdDimension).ArrowSize = Math.Round(duArrowSize / scale, 4); 
            }
            else if (prm is VectorDraw.Professional.vdFigures.vdLeader)
                (prm as VectorDraw.Professional.vdFigures.vdLeader).LeaderMText.Height = hgt;
            prm.Update();
        }
        public void DefineColor(VectorDraw.Professional.vdObjects.vdPrimary prm, TemplateColors penClrId, TemplateColors fillClrId)
        {
            // A layer cannot take its color from a layer, so a layer given clrByLayer is neither
            // tagged nor recolored.
            if (penClrId == TemplateColors.clrByLayer && prm is VectorDraw.Professional.vdPrimaries.vdLayer)
                return;
            if (prm is VectorDraw.Professional.vdFigures.vdInsert || prm is VectorDraw.Professional.vdPrimaries.vdBlock)
            {
                VectorDraw.Professional.vdPrimaries.vdBlock block = prm is VectorDraw.Professional.vdPrimaries.vdBlock ? prm as VectorDraw.Professional.vdPrimaries.vdBlock : (prm as VectorDraw.Professional.vdFigures.vdInsert).Block;
                foreach (VectorDraw.Professional.vdPrimaries.vdFigure fig in block.Entities)
                    DefineColor(fig, penClrId, fillClrId);
                // The block or insert is updated after all its entities have been recolored.
                prm.Update();
            }
            else
            {
                // The ids are stored as integers, and SetColor converts them back with
                // Convert.ToInt32.
                vdPrimaryExt.SetXProp(prm, XPROP_PEN_COLOR_ID, (int)penClrId);
                vdPrimaryExt.SetXProp(prm, XPROP_FILL_COLOR_ID, (int)fillClrId);
                SetColor(prm);
            }
        }
        public void DefineColor(VectorDraw.Professional.vdObjects.vdPrimary prm, VectorDraw.Professional.vdObjects.vdPrimary prmSource)
        {
            // Copies the color tags of prmSource, not its actual colors, so prm follows the same
            // template ids.
            string id = vdPrimaryExt.GetXPropStr(prmSource, XPROP_PEN_COLOR_ID);
            if (id == string.Empty)
                return;
            TemplateColors penId = (TemplateColors)Convert.ToInt32(id);
            // A source without a fill tag gives clrNone, and SetColor then removes the hatch from
            // prm if prm has HatchProperties.
            TemplateColors fillId = TemplateColors.clrNone;
            id = vdPrimaryExt.GetXPropStr(prmSource, XPROP_FILL_COLOR_ID);
            if (id != string.Empty) fillId = (TemplateColors)Convert.ToInt32(id);
            DefineColor(prm, penId, fillId);
        }
        public void SetColor(VectorDraw.Professional.vdObjects.vdPrimary prm)
        {
            if (prm == null)
                return;
            string clrIsSet = vdPrimaryExt.GetXPropStr(prm, XPROP_COLOR_IS_SET);
            // Objects marked as colored by hand keep their colors even when they carry tags.
            if (clrIsSet == "1")
                return;
            // set pen color
            string id = vdPrimaryExt.GetXPropStr(prm, XPROP_PEN_COLOR_ID);
            // Without a pen tag no color is set at all, not even the fill.
            if (id == string.Empty)
                return;
            TemplateColors penId = (TemplateColors)Convert.ToInt32(id);
            // Layers take only a pen color; DefineColor never tags a layer with clrByLayer.
            if (prm is VectorDraw.Professional.vdPrimaries.vdLayer)
                (prm as VectorDraw.Professional.vdPrimaries.vdLayer).PenColor = new vdColor(GetColor(penId));
            else if (prm is VectorDraw.Professional.vdPrimaries.vdFigure)
            {
                VectorDraw.Professional.vdPrimaries.vdFigure fig = prm as VectorDraw.Professional.vdPrimaries.vdFigure;
                if (penId == TemplateColors.clrByLayer) fig.PenColor.ByLayer = true;
                else fig.PenColor = new vdColor(GetColor(penId));
                // Dimensions have separate line, extension line and text colors, so all three
                // follow the pen id and the dimension is updated.
                if (prm is VectorDraw.Professional.vdFigures.vdDimension)
                {
                    if (penId == TemplateColors.clrByLayer)
                    {
                        (prm as VectorDraw.Professional.vdFigures.vdDimension).DimLineColor.ByLayer = true;
                        (prm as VectorDraw.Professional.vdFigures.vdDimension).ExtLineColor.ByLayer = true;
                        (prm as VectorDraw.Professional.vdFigures.vdDimension).TextColor.ByLayer = true;
                    }
                    else
                    {
                        (prm as VectorDraw.Professional.vdFigures.vdDimension).DimLineColor = new vdColor(GetColor(penId));
                        (prm as VectorDraw.Professional.vdFigures.vdDimension).ExtLineColor = new vdColor(GetColor(penId));
                        (prm as VectorDraw.Professional.vdFigures.vdDimension).TextColor = new vdColor(GetColor(penId));
                    }
                    prm.Update();
                }
                // set fill color
                id = vdPrimaryExt.GetXPropStr(prm, XPROP_FILL_COLOR_ID);
                if (id != string.Empty)
                {
                    // Looked up by reflection, so any figure type with a HatchProperties property
                    // gets a fill and other types are skipped.
                    PropertyInfo hatchProp = fig.GetType().GetProperty("HatchProperties");
                    if (hatchProp != null)
                    {
                        TemplateColors clrId = (TemplateColors)Convert.ToInt32(id);
                        // clrNone clears the hatch by setting HatchProperties to null; other ids
                        // change the fill color only when hatch properties already exist.
                        if (clrId != TemplateColors.clrNone)
                        {
                            object hatchProps = hatchProp.GetValue(fig, null);
                            if (hatchProps != null)
                                if (clrId == TemplateColors.clrByLayer)
                                    (hatchProps as vdHatchProperties).FillColor.ByLayer = true;
                                else
                                    (hatchProps as vdHatchProperties).FillColor = new vdColor(GetColor(clrId));
                        }
                        else
                            hatchProp.SetValue(fig, null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Called by the constructor, and resets every setting when called later.
        /// </summary>
        public void SetDefaults()
        {
            TextHeight = 1.5;               // The height of all text mesages
            ArrowSize = 3;                  // The size of all arrows in dimensions
            AreaSegmentsColor = Color.Blue; // The color of the composing segments within a drawing area which can be deleted
            DimensionsColor = Color.Red;    // Color used in all dimensions created in DrawingEngine
            MeasurementsColor = Color.Blue; // Color used in the geometry being measured
            ThumbnailFiguresColor = Color.Red;
            ThumbnailBackgroundFiguresColor = Color.Gray;
            ThumbnailBackgroundFillColor = Color.LightGray;
            XLSImageHeight = 250;           // Adjust the size of image inserted in XLS
            MeasuremntsTableColumnWidths = "0.5;10.5;1";    // The width of the MeasurementsTable columns
            WPsTableColumnWidths = "9;1";
            ScaleLineWidth = 2;
            ShowCount = false;              // Using together with Length, Area and volume we define which will by default appear in Measurements Table
            ShowLength = true;
            ShowArea = true;
            ShowVolume = true;
        }
        /// <summary>
        /// Each value goes through this object's setters, so widths are checked again and a zero
        /// ScaleLineWidth is ignored.
        /// </summary>
        public void CopyFrom(ITemplateParams source)
        {
            TextHeight = source.TextHeight;
            ArrowSize = source.ArrowSize;
            AreaSegmentsColor = source.AreaSegmentsColor;
            DimensionsColor = source.DimensionsColor;
            MeasurementsColor = source.MeasurementsColor;
            ThumbnailBackgroundFiguresColor = source.ThumbnailBackgroundFiguresColor;
            ThumbnailBackgroundFillColor = source.ThumbnailBackgroundFillColor;
            ThumbnailFiguresColor = source.ThumbnailFiguresColor;
            XLSImageHeight = source.XLSImageHeight;
            // The source getter returns the display form unless the source is serializing, and the
            // setter here converts it back through CheckWidths.
            MeasuremntsTableColumnWidths = source.MeasuremntsTableColumnWidths;
            WPsTableColumnWidths = source.WPsTableColumnWidths;
            ScaleLineWidth = source.ScaleLineWidth;
            ShowCount = source.ShowCount;
            ShowLength = source.ShowLength;
            ShowArea = source.ShowArea;
            ShowVolume = source.ShowVolume;
        }
        public void SaveParams(HostServices.Services services)
        {
            // The finally resets the flag even when serialization or saving throws, so later reads
            // use the display form again.
            try
            {
                // While this is set, the width getters return the stored strings instead of their
                // display form, so the stream holds the calculation form.
                fSerializing = true;
                MemoryStream ms = ilLIB.SerializeObject(this);
                services.ProjectsHostServices.SaveTemplateParams(ms);
            }
            finally { fSerializing = false; }
        }

        // P R O P E R T I E S  ///////////////////////////////////////////
        #region PROPERTIES
        [Browsable(false)]
        public double duTextHeight { get { return TextHeight / 10; } }
        [LocalizedDescription(Categ, "TextHeight")]       // Description is taken from resorces under "Categ"_"TextHeight"
        public double TextHeight { get; set; }
        /// <summary>
        /// Browsable(false) keeps these derived tenth-values out of the property grid; duArrowSize
        /// is ArrowSize / 10, so 3 gives 0.3, and duTextHeight works the same way from TextHeight.
        /// </summary>
        [Browsable(false)]
        public double duArrowSize { get { return ArrowSize / 10; } }
        [LocalizedDescription(Categ, "ArrowSize")]
        public double ArrowSize { get; set; }
        [LocalizedDescription(Categ, "AreaSegmentsColor")]
        public Color AreaSegmentsColor { get; set; }
        [LocalizedDescription(Categ, "DimensionsColor")]
        public Color DimensionsColor { get; set; }
        [LocalizedDescription(Categ, "ThumbnailFiguresColor")]
        public Color ThumbnailFiguresColor { get; set; }
        [LocalizedDescription(Categ, "ThumbnailBackgroundFiguresColor")]
        public Color ThumbnailBackgroundFiguresColor { get; set; }
        [LocalizedDescription(Categ, "ThumbnailBackgroundFillColor")]
        public Color ThumbnailBackgroundFillColor { get; set; }
        [LocalizedDescription(Categ, "MeasurementsColor")]
        public Color MeasurementsColor { get; set; }
        [LocalizedDescription(Categ, "XLSImageHeight")]
        public int XLSImageHeight { get; set; }

        #region WidthStrings

        /// <summary>
        /// Empty means unset, and the getter then falls back to the same default that SetDefaults
        /// uses.
        /// </summary>
        private string fMeasuremntsTableColumnWidths = "";
        [LocalizedDescription(Categ, "MeasuremntsTableColumnWidths")]
        // xxx;xxxx;xxxx
        public string MeasuremntsTableColumnWidths
        {
            get
            {
                // An unset field gets the default "0.5;10.5;1" on first read.
                if (fMeasuremntsTableColumnWidths == string.Empty)
                    fMeasuremntsTableColumnWidths = "0.5;10.5;1";
                // Kept in calculation form and returned through ilLIB.Num2View, except while
                // SaveParams is serializing.
                return fSerializing ? fMeasuremntsTableColumnWidths : ilLIB.Num2View(fMeasuremntsTableColumnWidths);
            }
            set
            {
                // Exactly three numeric parts are required.
                string widths = CheckWidths(value, 3);
                // If MessageExceptionRsrc returns, the empty string is stored and the getter then
                // falls back to the default.
                if (widths == string.Empty)
                    ilLIB.MessageExceptionRsrc("WrongFormat_3");
                fMeasuremntsTableColumnWidths = widths;
            }
        }

        private string fWPsTableColumnWidths = "";
        [LocalizedDescription(Categ, "WPsTableColumnWidths")]
        // xxxx;xxxx
        public string WPsTableColumnWidths
        {
            get
            {
                if (fWPsTableColumnWidths == string.Empty)
                    fWPsTableColumnWidths = "9;1";
                return fSerializing ? fWPsTableColumnWidths : ilLIB.Num2View(fWPsTableColumnWidths);
            }
            set
            {
                // Same rules as the measurements table, but with exactly two parts and a default
                // of "9;1".
                string widths = CheckWidths(value, 2);
                if (widths == string.Empty)
                    ilLIB.MessageExceptionRsrc("WrongFormat_2");
                fWPsTableColumnWidths = widths;
            }
        }
        #endregion
        private double fScaleLineWidth = 0.0;
        [LocalizedDescription(Categ, "ScaleLineWidth")]
        public double ScaleLineWidth
        {
            get
            {
                // Zero means unset and is replaced by 2.0 on read.
                if (numericExt.IsZero(fScaleLineWidth))
                    fScaleLineWidth = 2.0;
                return fScaleLineWidth;
            }
            // Zero is ignored, so the width can never be set back to zero.
            set { if (!numericExt.IsZero(value)) fScaleLineWidth = value; }
        }
        [LocalizedDescription(Categ, "ShowCount")]
        public bool ShowCount { get; set; }
        [LocalizedDescription(Categ, "ShowLength")]
        public bool ShowLength { get; set; }
        [LocalizedDescription(Categ, "ShowArea")]
        public bool ShowArea { get; set; }
        [LocalizedDescription(Categ, "ShowVolume")]
        public bool ShowVolume { get; set; }
        #endregion
        ///////////////////////////////////////////////////////////////////////
        private bool fSerializing = false;
        /// <summary>
        /// Returns the parts joined again with ";" in ilLIB.Num2Calc form, or empty when a part is
        /// not a number or the count differs from partsNo.
        /// </summary>
        private string CheckWidths(string inputStr, int partsNo)
        {
            int parts = 0;
            string widths = "";
            string str;
            double dbl = 0;
            // StrUpToToken takes inputStr by ref, and the loop runs until what remains of it is
            // blank.
            while (inputStr.Trim() != string.Empty)
            {
                str = ILStandardLIB.ilStandardLIB.StrUpToToken(ref inputStr, ";").Trim();
                // Blank pieces, such as the middle one in "9; ;1", are skipped and not counted, so
                // that input gives the two parts 9 and 1.
                if (str != string.Empty)
                {
                    if (!ilLIB.ToDoubleEx(str, ref dbl))
                        return string.Empty;
                    ++parts;
                    widths = widths == string.Empty ? str : widths + ";" + str;
                }
            }
            // Example: "9;1;2" with partsNo 2 counts three parts and is rejected.
            if (parts != partsNo)
                widths = string.Empty;
            return ilLIB.Num2Calc(widths);
        }
    }
}
