/*
 * Keeps a sheet's layer colors and visibility for both a normal and a black-and-white view, stored
 * per user id through the project host services. Load deserializes the stored flags or starts
 * fresh. SetProps then adds default entries for layers not yet listed, including those of external
 * references. SetDocBackgroundColor switches the mode, saves, recolors layers to their gray values
 * in black-and-white mode and applies that mode's visibility. Entries are matched to layers by
 * name.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Serialize;
using VectorDraw.Professional.UXUtilities;
using VectorDraw.Professional.Utilities;
using VectorDraw.Professional.ModelessTools;
using VectorDraw.Professional.Info;
using VectorDraw.Professional.Dialogs;
using VectorDraw.Professional.Tools;

using ILVSLib;

namespace valleNia {
  /// <summary>
  /// Row for one layer, holding both views' colors and visibility flags; a flag of 0 means hidden
  /// and 1 means shown.
  /// </summary>
  public class alcLayer: System.ComponentModel.INotifyPropertyChanged{
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    public string Descr     { get; set; }
    public ulong  Handle    { get; set; }
    public Color Color      { get; set; }
    public Color ColorBW    { get; set; }
    public int   Visible    { get; set; }
    public int   VisibleBW  { get; set; }
    public string DocName   { get; set; }
    
    void NotifyPropertyChanged(string propertyName= "") {
      if (PropertyChanged != null) {
        PropertyChanged.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
      }
    }
  }

  /// <summary>
  /// Stored form of a layer entry: colors as ARGB ints and visibility as 0 (frozen) or 1.
  /// </summary>
  public class DrngLayerProps {
    public string Name    { get; set; }
    public int    Color   { get; set; }
    public int    ColorBW { get; set; }
    public int    Visible { get; set; }
    public int    VisibleBW { get; set; }
    /// <summary>
    /// Gray is the default ColorBW for entries created by PrepareProps.
    /// </summary>
    public static Color BWLayerColor = System.Drawing.Color.Gray;
  }
  
  [Serializable()]
  public class DrngLayersProps {
    [XmlArrayItem(typeof(DrngLayerProps))]
    public List<DrngLayerProps> LayersProps { get; set; }
  }
  
  [XmlRoot("SheetFlags")]
  public class SheetFlags {
    /// <summary>
    /// These are set only by SetProps. An instance made with the parameterless constructor lacks
    /// them, so Save and SetDocBackgroundColor need one built by Load or by the three-argument
    /// constructor.
    /// </summary>
    IProjectDomainExt m_Proj;
    Guid m_SheetId;
    vdDocument m_Doc;
    /// <summary>
    /// Stored flags with any other Version lose their layer entries on Load, which then rebuilds
    /// the defaults.
    /// </summary>
    static string CurVersion = "1";
    public string Version { get; set; }
    public bool      IsBW { get; set; }
    public DrngLayersProps DrngLayersProps { get; set; }
    
    public static SheetFlags Load(IProjectDomainExt proj, Guid sheetId, vdDocument doc) {
      SheetFlags rslt = null;
      var dt = proj.Services.ProjectsHostServices.LoadRTInfo(ilLIB.AppFlags.UserId, proj.ProjGID, sheetId, typeof(SheetFlags).Name);
      // Only a single row that holds data is used; any failure while reading it falls back to
      // fresh defaults below.
      if (dt.Rows.Count == 1 && dt.Rows[0]["RTData"] != DBNull.Value) {
        try {
          byte[] rtData = (byte[])dt.Rows[0]["RTData"];
          MemoryStream strm = new MemoryStream(rtData);
          rslt = ilLIB.MscDeSerializeObject<SheetFlags>(strm, typeof(DrngLayersProps), typeof(DrngLayerProps));
          if (rslt.Version != CurVersion) rslt.ClearLayerProps();
          rslt.SetProps(proj, sheetId, doc);
        }
        catch {
          rslt = null;
        }
      }
      if (rslt == null) rslt = new SheetFlags(proj, sheetId, doc);
      return rslt;
    }
    public SheetFlags() { }
    public SheetFlags(IProjectDomainExt proj, Guid sheetId, vdDocument doc) {
      SetProps(proj, sheetId, doc);
    }
    
    public void SetProps(IProjectDomainExt proj, Guid sheetId, vdDocument doc) {
      m_Proj = proj;
      m_SheetId = sheetId;
      m_Doc = doc;
      if (this.DrngLayersProps == null) {
        this.DrngLayersProps = new DrngLayersProps();
        this.DrngLayersProps.LayersProps = new List<DrngLayerProps>();
      }
      PrepareProps(doc, false);
      Version = CurVersion;
    }

    void PrepareProps(vdDocument doc, bool useLayerVisibility) {
      if (doc == null) return;
      foreach (vdLayer LR in doc.Layers)  
        if (!LR.IsMeasurementLayer() && (GetLayerProps(LR.Name) == null)) {
          // Existing entries win over defaults. Layers of the main document start visible, while
          // external references, reached recursively with useLayerVisibility true, get 0 when
          // frozen.
          int visibility = useLayerVisibility ? (LR.Frozen ? 0 : 1) : 1;
          this.DrngLayersProps.LayersProps.Add(new DrngLayerProps(){Name = LR.Name, Color = LR.PenColor.SystemColor.ToArgb(), ColorBW = DrngLayerProps.BWLayerColor.ToArgb(), Visible = visibility, VisibleBW = visibility});
        }
      foreach (vdDocument externRef in doc.ExternalReferences) {
        PrepareProps(externRef, true);
      }
    }
    
    public void Save(List<alcLayer> layers= null) {
      Cursor current = Cursor.Current;
      try {
        Cursor.Current = Cursors.WaitCursor;
        // In black-and-white mode, or when a list is passed in, the entries are rebuilt from the
        // layer rows; otherwise the current entries are stored unchanged.
        if (IsBW || (layers != null)) {
          List<alcLayer> lstLayers = layers != null ? layers : m_Doc.GetAlcLayers(this);
          ClearLayerProps();
          foreach (var alcLR in lstLayers) 
            this.DrngLayersProps.LayersProps.Add(new DrngLayerProps(){Name = alcLR.Descr, Color = alcLR.Color.ToArgb(), ColorBW = alcLR.ColorBW.ToArgb(), Visible = alcLR.Visible, VisibleBW = alcLR.VisibleBW});
        }
        MemoryStream ms = ilLIB.MscSerializeObject(this, typeof(DrngLayersProps), typeof(DrngLayerProps));
        // The data is keyed by user, project, sheet and the class name, the same key Load reads.
        m_Proj.Services.ProjectsHostServices.UpdateRTInfo(ilLIB.AppFlags.UserId, m_Proj.ProjGID, m_SheetId, typeof(SheetFlags).Name, null, ms);
      }
      finally {
        Cursor.Current = current;
      }
    }
    
    public delegate void PrepareDoc(bool isBW);
    public void SetDocBackgroundColor(bool value, PrepareDoc prepareDoc) {
      Cursor current = Cursor.Current;
      try {
        Cursor.Current = Cursors.WaitCursor;
        IsBW = value;
        // Saves before recoloring, so the new mode is stored first; prepareDoc runs after coloring
        // but before visibility is applied and the document is redrawn.
        Save();
        if (IsBW) {
          m_Doc.SetToBW();
          SetLayersColor(m_Doc);
        }
        prepareDoc(IsBW);
        SetLayersVisibility(m_Doc);
      }
      finally {
        Cursor.Current = current;
      }
    } 
    
    public DrngLayerProps GetLayerProps(string layerName) {
      // The name match is exact and case-sensitive; returns null when no entry exists.
      return this.DrngLayersProps.LayersProps.Find(p => p.Name == layerName);
    }
    
    public void SetLayersColor(vdDocument doc) {
      if (doc == null) return;
      // Does nothing outside black-and-white mode; measurement layers, special layers and layers
      // without an entry keep their colors.
      foreach (vdLayer LR in doc.Layers)  
        if (IsBW && !LR.IsMeasurementLayer() && !LR.LayerIsSpecial()) {
          var lrProp = GetLayerProps(LR.Name);
          if (lrProp != null) {
            Color clrBGRey = Color.FromArgb(lrProp.ColorBW);
            LR.PenColor = new vdColor(clrBGRey);
            LR.AllEntitiesToGray(clrBGRey, clrBGRey, true);
          }
        }
      foreach (vdDocument subDoc in doc.ExternalReferences) {
        SetLayersColor(subDoc);
      }
    }
    public void UpdateLayerVisibility(vdLayer lr) {
      var lrProps = GetLayerProps(lr.Name);
      // The else belongs to the inner if: a frozen layer writes 0 into the flag of the current
      // mode, for example into VisibleBW in black-and-white mode.
      if (lrProps != null) if (IsBW) lrProps.VisibleBW = lr.Frozen ? 0 : 1; else lrProps.Visible = lr.Frozen ? 0 : 1;
    }
    public void SetLayersVisibility(vdDocument doc, bool redraw= true) {
      if (doc == null) return;
      foreach (vdLayer LR in doc.Layers)  {
        if (LR.IsMeasurementLayer()) continue;
        var lrProps = GetLayerProps(LR.Name);
        // Freezes a layer whose flag is 0 and unfreezes one whose flag is 1; external references
        // below are processed without redraw, so only the top call redraws, once.
        if (lrProps != null) LR.SetFrozen(IsBW ? lrProps.VisibleBW == 0 : lrProps.Visible == 0, false, false);
      }
      foreach (vdDocument subDoc in doc.ExternalReferences) {
        SetLayersVisibility(subDoc, false);
      }
      if (redraw) doc.Redraw(true);
    }
    public void ClearLayerProps() {
      // Empties the entries but keeps the list itself, so PrepareProps can refill it.
      if (this.DrngLayersProps != null) this.DrngLayersProps.LayersProps.Clear();
    }
  }
  
}
