/*
 * Wraps one measurement's row of alcPMMeasurements and its instance rows, read from
 * alcPMMeasurementInstances at construction, behind IMsrmnt2d. The field properties go through
 * small helpers that name the column after the MsrmntFields member and turn DBNull into defaults,
 * so edits only change the in-memory rows. Calculate sums the figures of MSRMNTLayer into the
 * value fields, stamps the time and the layer, and may save the document and the rows.
 * UpdateDBdata writes both tables through the datastore reached from Proj. Interface members
 * outside that work either hold values only in memory or throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using HostServices;
using ILVSLib.Datastores;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using F = HostServices.MsrmntFields;
using MI = HostServices.MsrmntInstncFields;

namespace valleNia
{
    /// <summary>
    /// Values of a data row by column name; DBNull reads as the default given.
    /// </summary>
    internal static class RowValues
    {
        /// <summary>
        /// Converts with InvariantCulture, so a string value "2.5" reads as 2.5 whatever the user's
        /// locale; a value that can't convert throws.
        /// </summary>
        public static double Dbl(this DataRow r, string c, double def = 0) { return r[c] == DBNull.Value ? def : Convert.ToDouble(r[c], CultureInfo.InvariantCulture); }
        public static int Int(this DataRow r, string c, int def = 0) { return r[c] == DBNull.Value ? def : Convert.ToInt32(r[c], CultureInfo.InvariantCulture); }
        public static string Str(this DataRow r, string c) { return r[c] == DBNull.Value ? "" : Convert.ToString(r[c], CultureInfo.InvariantCulture); }
        /// <summary>
        /// An empty or DBNull column gives Guid.Empty; any other text must be a GUID, or the Guid
        /// constructor throws FormatException. This matches Set, which stores a Guid as its string.
        /// </summary>
        public static Guid Gid(this DataRow r, string c) { string s = r.Str(c); return s == "" ? Guid.Empty : new Guid(s); }
    }

    /// <summary>
    /// A 2D measurement: its alcPMMeasurements row and its alcPMMeasurementInstances rows, and the
    /// layer (keyed by MSRMNTGID) that holds its figures. Properties read and write the row; the
    /// changes reach the database when the rows are saved (UpdateDBdata, or Calculate asked to save).
    /// </summary>
    public class Msrmnt2d : IMsrmnt2d
    {
        /// <summary>
        /// The table owning m_Row; UpdateDBdata writes every changed row of it, not only this
        /// measurement's.
        /// </summary>
        private DataTable m_Tbl;
        private DataRow m_Row;
        /// <summary>
        /// The instance rows loaded for this measurement; new instances are added here and saved
        /// with UpdateDBdata.
        /// </summary>
        private DataTable m_Inst;

        /// <summary>
        /// The measurement whose row is given (a row of alcPMMeasurements); its instances are loaded.
        /// </summary>
        public Msrmnt2d(IProjectDomainExt proj, DataRow row)
        {
            Proj = proj;
            m_Row = row;
            m_Tbl = row.Table;
            // The instances are selected by the raw MSRMNTGID value of the row, so the row must
            // carry its GID before construction.
            m_Inst = Datastore.CreateAndLoadDatatable("alcPMMeasurementInstances", "Select * From alcPMMeasurementInstances Where MIMsrmntGID = @p0", m_Row[F.MSRMNTGID.ToString()]);
            // An instance number taken twice is refused when the row is added.
            m_Inst.PrimaryKey = new DataColumn[] { m_Inst.Columns[MI.MIMsrmntGID.ToString()], m_Inst.Columns[MI.MINo.ToString()] };
        }

        /// <summary>
        /// Resolved through Proj on each use, so Proj must stay set for Calculate and UpdateDBdata.
        /// </summary>
        private Datastore Datastore { get { return Proj.Services.ProjectsHostServices.Datastore; } }

        private double D(F f) { return m_Row.Dbl(f.ToString()); }
        private int I(F f) { return m_Row.Int(f.ToString()); }
        private string S(F f) { return m_Row.Str(f.ToString()); }
        private Guid G(F f) { return m_Row.Gid(f.ToString()); }
        /// <summary>
        /// A Guid is stored as its string so G can read it back, and null becomes DBNull, which the
        /// getters read as "" or 0; setting MSRMNTComments to null, for example, reads back as "".
        /// </summary>
        private void Set(F f, object value) { m_Row[f.ToString()] = value is Guid ? value.ToString() : value ?? DBNull.Value; }
        private static NotSupportedException NoJob() { return new NotSupportedException("Not a job of this program"); }

        #region IMeasurement
        /// <summary>
        /// Has no setter; it is whatever GID the loaded row holds.
        /// </summary>
        public Guid MSRMNTGID { get { return G(F.MSRMNTGID); } }
        public int MSRMNTType { get { return I(F.MSRMNTType); } }
        public string MSRMNTDescr { get { return S(F.MSRMNTDescr); } }

        /// <summary>
        /// Recalculates and saves the rows, without notification, labelling or saving the document.
        /// </summary>
        public object Calculate()
        {
            // Passes no notification, no document save, skipped labelling and save true, so the
            // rows are written but the drawing is not.
            return Calculate(false, false, true, true, null);
        }
        #endregion

        #region The row's fields
        public Guid MSRMNTProjGID { get { return G(F.MSRMNTProjGID); } set { Set(F.MSRMNTProjGID, value); } }
        public Guid MSRMNTDRNGGID { get { return G(F.MSRMNTDRNGGID); } set { Set(F.MSRMNTDRNGGID, value); } }
        public Guid MSRMNTOwnerGID { get { return G(F.MSRMNTOwnerGID); } set { Set(F.MSRMNTOwnerGID, value); } }
        public Guid MSRMNTMCGID { get { return G(F.MSRMNTMCGID); } set { Set(F.MSRMNTMCGID, value); } }
        public int MSRMNTColor { get { return I(F.MSRMNTColor); } set { Set(F.MSRMNTColor, value); } }
        /// <summary>
        /// Color.FromArgb takes the int as 32-bit ARGB, so a stored 0xFF0000 with no alpha byte
        /// gives a fully transparent red.
        /// </summary>
        public Color MSRMNTColorClr { get { return Color.FromArgb(MSRMNTColor); } }
        public double MSRMNTLineWidth { get { return D(F.MSRMNTLineWidth); } set { Set(F.MSRMNTLineWidth, value); } }
        public int MSRMNTLineMode { get { return I(F.MSRMNTLineMode); } set { Set(F.MSRMNTLineMode, value); } }
        public int MSRMNTLineColorTransparency { get { return I(F.MSRMNTLineColorTransparency); } set { Set(F.MSRMNTLineColorTransparency, value); } }
        /// <summary>
        /// Together with MSRMNTLineWidth, this is copied onto the layer's XProperties by
        /// AlcMultilineAction.DoExpand before it redraws a figure.
        /// </summary>
        public int MSRMNTLinePosition { get { return I(F.MSRMNTLinePosition); } set { Set(F.MSRMNTLinePosition, value); } }
        public string MSRMNTComments { get { return S(F.MSRMNTComments); } set { Set(F.MSRMNTComments, value); } }
        public string MSRMNTLabel { get { return S(F.MSRMNTLabel); } set { Set(F.MSRMNTLabel, value); } }
        public double MSRMNTLengthL { get { return D(F.MSRMNTLengthL); } set { Set(F.MSRMNTLengthL, value); } }
        public double MSRMNTAreaL { get { return D(F.MSRMNTAreaL); } set { Set(F.MSRMNTAreaL, value); } }
        public double MSRMNTValueL { get { return D(F.MSRMNTValueL); } set { Set(F.MSRMNTValueL, value); } }
        public double MSRMNTLengthR { get { return D(F.MSRMNTLengthR); } set { Set(F.MSRMNTLengthR, value); } }
        public double MSRMNTAreaR { get { return D(F.MSRMNTAreaR); } set { Set(F.MSRMNTAreaR, value); } }
        public double MSRMNTValueR { get { return D(F.MSRMNTValueR); } set { Set(F.MSRMNTValueR, value); } }
        public DateTime MSRMNTUpdateDateTime
        {
            // Kept as a round-trip "o" string; with RoundtripKind a UTC stamp, which ends in "Z",
            // reads back with DateTimeKind.Utc, and an empty column reads as DateTime.MinValue.
            get { string s = S(F.MSRMNTUpdateDateTime); return s == "" ? DateTime.MinValue : DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind); }
            set { Set(F.MSRMNTUpdateDateTime, value.ToString("o", CultureInfo.InvariantCulture)); }
        }
        /// <summary>
        /// An unset coefficient reads as 1, so Calculate keeps the measured values instead of
        /// zeroing them.
        /// </summary>
        public double MSRMNTCoef { get { return m_Row.Dbl(F.MSRMNTCoef.ToString(), 1); } set { Set(F.MSRMNTCoef, value); } }
        public double MSRMNTNonDrngValue { get { return D(F.MSRMNTNonDrngValue); } set { Set(F.MSRMNTNonDrngValue, value); } }
        public string MSRMNTParamsDef { get { return S(F.MSRMNTParamsDef); } set { Set(F.MSRMNTParamsDef, value); } }
        public string MSRMNTCustomMeasurementGID { get { return S(F.MSRMNTCustomMeasurementGID); } set { Set(F.MSRMNTCustomMeasurementGID, value); } }
        public int MSRMNTAnalysisInTriangles { get { return I(F.MSRMNTAnalysisInTriangles); } set { Set(F.MSRMNTAnalysisInTriangles, value); } }
        public string MSRMNTExpr { get { return S(F.MSRMNTExpr); } set { Set(F.MSRMNTExpr, value); } }

        /// <summary>
        /// Returns the raw column value, which may be DBNull, unlike the typed readers beside it.
        /// </summary>
        public object gv(MsrmntFields msrmntField) { return m_Row[msrmntField.ToString()]; }
        public int gvInt(MsrmntFields msrmntField) { return I(msrmntField); }
        public string gvStr(MsrmntFields msrmntField) { return S(msrmntField); }
        public Guid gvGuid(MsrmntFields msrmntField) { return G(msrmntField); }
        #endregion

        /// <summary>
        /// The layer of the measurement's figures in the document it was asked for from.
        /// </summary>
        public vdLayer MSRMNTLayer { get; set; }
        public IProjectDomainExt Proj { get; set; }
        public DataTable TblMsrmnt { get { return m_Tbl; } }
        public DataRow MsrmntRow { get { return m_Row; } }
        public DataRowState MsrmntRowState { get { return m_Row.RowState; } }
        public DataTable TblMeasurementInstances { get { return m_Inst; } }
        /// <summary>
        /// Null until MSRMNTLayer is set; Calculate then skips the document save.
        /// </summary>
        public vdDocument MsrmntDoc { get { return MSRMNTLayer != null ? MSRMNTLayer.Document : null; } }
        public vdDocument Document { get { return MsrmntDoc; } }
        /// <summary>
        /// DataTable.GetChanges returns null when no row is added, changed or deleted, so a pending
        /// change in either table makes this true.
        /// </summary>
        public bool HasChanges { get { return m_Tbl.GetChanges() != null || m_Inst.GetChanges() != null; } }

        /// <summary>
        /// Adds the row of instance id (saved with the measurement's rows).
        /// </summary>
        public DataRow NewMeasurementInstance(int id, int jobType, int sign, string data, string prms, string descr)
        {
            DataRow r = m_Inst.NewRow();
            // The instance takes the measurement's GID, so together with id it forms the primary
            // key set in the constructor.
            r[MI.MIMsrmntGID.ToString()] = m_Row[F.MSRMNTGID.ToString()];
            r[MI.MINo.ToString()] = id;
            r[MI.MIJobType.ToString()] = jobType;
            r[MI.MISign.ToString()] = sign;
            r[MI.MIData.ToString()] = data;
            r[MI.MIParams.ToString()] = prms;
            r[MI.MIDescr.ToString()] = descr;
            // Adding a second row with the same id throws ConstraintException; nothing reaches the
            // datastore until UpdateDBdata.
            m_Inst.Rows.Add(r);
            return r;
        }

        /// <summary>
        /// Count, length and area of the layer's figures (curves, closed ones also adding their area;
        /// marks and points count; the multiline's bands and arrows are left out), each times
        /// MSRMNTCoef, go to the row's value fields. The value is the area when there is one, else the
        /// length, else the count; the layer keeps it as MSRMNTValue. Returns the value.
        /// </summary>
        public object Calculate(bool notifyAfterSave, bool saveDoc, bool skipLabelling, bool doSave = true, IAction action = null)
        {
            double cnt = 0, len = 0, area = 0;
            // Without a layer all sums stay 0, so the fields are zeroed and the value is 0, though
            // the timestamp is still written and the row saved when doSave is set.
            if (MSRMNTLayer != null)
                foreach (vdFigure fig in MSRMNTLayer.GetReferenceObjects())
                {
                    if (AlcMultiline.FigIsAux(fig)) continue;
                    vdCurve c = fig as vdCurve;
                    // Curves count and add their Length and Area; figures other than curves,
                    // vdInsert and vdPoint add nothing.
                    if (c != null) { cnt++; len += c.Length(); area += c.Area(); }
                    else if (fig is vdInsert || fig is vdPoint) cnt++;
                }
            double coef = MSRMNTCoef;
            // The choice is made on the raw sums before the coefficient: with coef 2, one curve of
            // length 10 and area 6 plus one insert give cnt 2, len 10, area 6, so value 12, Count
            // 4, Length 20, Area 12.
            double value = (area > 0 ? area : len > 0 ? len : cnt) * coef;
            Set(F.MSRMNTCount, cnt * coef);
            Set(F.MSRMNTLength, len * coef);
            Set(F.MSRMNTArea, area * coef);
            Set(F.MSRMNTValue, value);
            MSRMNTUpdateDateTime = DateTime.UtcNow;
            // The layer takes the value before the document is saved, so a saved drawing carries
            // it.
            if (MSRMNTLayer != null) MsrmntXProps.SetMsrmntXProp(MSRMNTLayer, MsrmntXPropsEnum.MSRMNTValue, value);
            // The document is written to the drawing whose GID is in the row's MSRMNTDRNGGID.
            if (saveDoc && MsrmntDoc != null) Proj.ProjectDrawingsManagement.DocToDB(MSRMNTDRNGGID, MsrmntDoc);
            // Runs after all fields are set, so the saved row holds the new values and time.
            if (doSave) UpdateDBdata();
            return value;
        }

        /// <summary>
        /// Writes the changed measurement and instance rows to the datastore.
        /// </summary>
        public void UpdateDBdata()
        {
            Datastore ds = Datastore;
            // The key column names given match the tables' keys: MSRMNTGID for measurements, and
            // MIMsrmntGID with MINo as in the instances' primary key.
            ds.UpdateDB(m_Tbl, "alcPMMeasurements", ds.GetCommands(m_Tbl, "alcPMMeasurements", F.MSRMNTGID.ToString(), "", ""));
            ds.UpdateDB(m_Inst, "alcPMMeasurementInstances", ds.GetCommands(m_Inst, "alcPMMeasurementInstances", "MIMsrmntGID,MINo", "", ""));
        }

        #region Not jobs of this program
        /// <summary>
        /// These auto-properties keep values only in this object and are never written to a row;
        /// the get-only ones are never assigned here, so they always read null, false, 0 or the
        /// enum's default.
        /// </summary>
        public Guid MsrmntSheetIdOriginal { get; set; }
        public DataRowState MsrmntRowStateOriginal { get; set; }
        public int MsrmntTypeOriginal { get; set; }
        public Guid OperationId { get; set; }
        public bool IsModified { get; set; }
        public IOperationModeBase MsrmntDrngOperations { get; set; }
        public IDocMsrmnts2dCtrl MsrmntDocCtrl { get; }
        public MeasurementOpMode OperationMode { get; set; }
        public bool IsEmpty { get; }
        public DataTable TblMsrmntParams { get; }
        public DataTable TblMsrmntFormulae { get; }
        public Guid ObjParentGID { get; set; }
        public int ObjPos { get; set; }
        public int CurInstanceNo { get; set; }
        public Guid MsrmntGID4Save { get; set; }
        public bool IsValid { get; }
        public DataTable TblMeasurementWPs { get; }
        public int MsrmntMaxInstncNo { get; }
        public DataTable TblMeasurementInstancesWPs { get; }
        public DataTable TblMeasurementFigureAnalysis { get; }
        /// <summary>
        /// Each of these methods throws NotSupportedException via NoJob.
        /// </summary>
        public void AssignDataset(DataSet ds) { throw NoJob(); }
        public void InitNewMsrmnt(vdDocument doc, int msrmntType) { throw NoJob(); }
        public IMsrmntBase Duplicate(IMsrmntDuplicateInfo msrmntDuplicateInfo) { throw NoJob(); }
        public void Save(IMsrmntSaveParams msrmntSaveParams) { throw NoJob(); }
        public void DoSave(IMsrmntSaveParams msrmntSaveParams) { throw NoJob(); }
        public void DeleteLayer() { throw NoJob(); }
        public void PrepareDelete() { throw NoJob(); }
        public void Delete(bool doSave, IAction action = null) { throw NoJob(); }
        public void BeforeUndo(IAction action, IMsrmntActionState actionState) { throw NoJob(); }
        public void Prepare3dObjects(vdLayer lr, List<vdPolyline> tempPolylines) { throw NoJob(); }
        public void UpdateAux(Guid focusToNodeId, object undoInfo) { throw NoJob(); }
        public DataRow MeasurementInstanceRow(int MINo, bool returnNull = false) { throw NoJob(); }
        public string MIDescr(int MINo) { throw NoJob(); }
        public int MIJobType(int MINo) { throw NoJob(); }
        public int MISign(int MINo) { throw NoJob(); }
        public string MIData(int MINo) { throw NoJob(); }
        public string MIParams(int MINo) { throw NoJob(); }
        public string MIExpr(int MINo) { throw NoJob(); }
        public double MIValue(int MINo) { throw NoJob(); }
        public double MIValueL(int MINo) { throw NoJob(); }
        public double MIValueR(int MINo) { throw NoJob(); }
        public DataTable LoadMeasurementParams(int instId, string prms) { throw NoJob(); }
        public string PrepareMeasurementParams(DataTable dt) { throw NoJob(); }
        public double GetInstanceParamValue(vdLayer lr, string pname, int miNo) { throw NoJob(); }
        public void UpdateParameterValue(string name, double value, int miNo) { throw NoJob(); }
        public void SetInstanceValue(MsrmntInstncFields fld, decimal value, string expr, int miNo) { throw NoJob(); }
        public void ReplaceTable(DataTable sourceTable) { throw NoJob(); }
        public void DeleteInstance(int inst2DelId) { throw NoJob(); }
        public string GetMeasurementWPs() { throw NoJob(); }
        public void AddWP(string WPGID, bool useCoef, bool fromView, string func = "") { throw NoJob(); }
        public int FigType(vdFigure fig) { throw NoJob(); }
        #endregion
    }
}
