/*
 * Wraps one drawing's DataRow so each mapped property reads and writes a DRNG column directly,
 * with the RowValues helpers turning DBNull into a default. Nothing is saved here; whoever owns
 * the row's table writes it to the datastore. Members of IDrawingProperties outside that column
 * set are either plain in-memory auto-properties or methods that throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using VectorDraw.Professional.vdObjects;

namespace valleNia
{
    /// <summary>
    /// The properties of one drawing over its alcPMDrawings row: scale spec, units, decimals, what
    /// the sheet shows and the origin. A drawing without a row reads the defaults.
    /// </summary>
    public class DrawingProperties : IDrawingProperties
    {
        /// <summary>
        /// Every mapped getter and setter goes through this row, so a change lands in its table at
        /// once and shows in the row's RowState.
        /// </summary>
        private DataRow m_Row;

        public DrawingProperties(DataRow row)
        {
            m_Row = row;
        }

        /// <summary>
        /// Built on each call, so each unsupported member throws a fresh exception with the same
        /// message.
        /// </summary>
        private static NotSupportedException NoJob() { return new NotSupportedException("Not a job of this program"); }

        public string DrawingGID { get { return m_Row.Str("DRNGGID"); } set { m_Row["DRNGGID"] = value; } }
        public string Title { get { return m_Row.Str("DRNGTitle"); } set { m_Row["DRNGTitle"] = value; } }
        public string OriginalPath { get { return m_Row.Str("DRNGOriginalPath"); } set { m_Row["DRNGOriginalPath"] = value; } }
        /// <summary>
        /// ";"-separated "ScaleSpecItems=value" tokens.
        /// </summary>
        public string ScaleSpec { get { return m_Row.Str("DRNGScaleSpec"); } set { m_Row["DRNGScaleSpec"] = value; } }
        /// <summary>
        /// The spec is kept in the sheet's coordinates, so it is the same for any document.
        /// </summary>
        public string GetScaleSpec(vdDocument doc) { return ScaleSpec; }
        /// <summary>
        /// An LUnits.LUnitType; decimal by default.
        /// </summary>
        public int UnitsType { get { return m_Row.Int("DRNGUnitsType", (int)LUnits.LUnitType.luDecimal); } set { m_Row["DRNGUnitsType"] = value; } }
        public string Unit { get { return m_Row.Str("DRNGUnit"); } set { m_Row["DRNGUnit"] = value; } }
        /// <summary>
        /// A DBNull column reads as 2 decimals; the stored integer is cast to short.
        /// </summary>
        public short DecimalsNo { get { return (short)m_Row.Int("DRNGDecimalsNo", 2); } set { m_Row["DRNGDecimalsNo"] = value; } }
        /// <summary>
        /// A DBNull column reads as 0, so false; the setter stores 1 or 0 rather than a boolean.
        /// </summary>
        public bool ShowScale { get { return m_Row.Int("DRNGShowScale") != 0; } set { m_Row["DRNGShowScale"] = value ? 1 : 0; } }
        public bool ShowOrigin { get { return m_Row.Int("DRNGShowOrigin") != 0; } set { m_Row["DRNGShowOrigin"] = value ? 1 : 0; } }
        /// <summary>
        /// DBNull reads as 0, so an unset origin sits at 0,0.
        /// </summary>
        public double OriginX { get { return m_Row.Dbl("DRNGOriginX"); } set { m_Row["DRNGOriginX"] = value; } }
        public double OriginY { get { return m_Row.Dbl("DRNGOriginY"); } set { m_Row["DRNGOriginY"] = value; } }

        #region Not jobs of this program
        /// <summary>
        /// These auto-properties keep their values only in this object and never reach the row; the
        /// get-only ones always read their default (null, false or 0).
        /// </summary>
        public bool DrngInDB { get; set; }
        public string XRefsPath { get; set; }
        public double OriginZ { get; set; }
        public string Scales { get; }
        public string UnitView { get; set; }
        public short ScaleDecimalsNo { get; set; }
        public double RotationAngle { get; set; }
        public System.Drawing.Color BackgroundColor { get; set; }
        public string SheetTitle { get; set; }
        public vdDocument DrawingDoc { get; set; }
        public int PropsAreSet { get; set; }
        /// <summary>
        /// Each method here throws NotSupportedException from NoJob.
        /// </summary>
        public bool ScaleSpecItemExists(ScaleSpecItems item) { throw NoJob(); }
        public double ScaleX(vdDocument doc) { throw NoJob(); }
        public double ScaleY(vdDocument doc) { throw NoJob(); }
        public bool GetGlobalScale(vdDocument doc, ref double scale) { throw NoJob(); }
        public DrawingNotificationCode GetPropsChanges(IDrawingProperties source) { throw NoJob(); }
        public void Save(IProjectDomainExt proj) { throw NoJob(); }
        public void CopyFrom(IDrawingProperties source) { throw NoJob(); }
        public Dictionary<string, double> GetDrawingScale(vdDocument doc) { throw NoJob(); }
        public string GlobalScale(string code) { throw NoJob(); }
        #endregion
    }
}
