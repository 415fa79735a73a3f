// Stand-in for the VectorDraw CAD engine (VectorDraw.Professional.vdPrimaries: figures, layers, blocks, layouts, styles): plain working replacement, written from src/'s callers.
using System;
using System.Collections.Generic;
using System.Drawing;
using VectorDraw.Generics;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;

namespace VectorDraw.Professional.vdPrimaries
{
    /// <summary>A named document table item (layer, block, style, layout, image definition).</summary>
    public partial class vdTableObject : vdPrimary
    {
        public string Name { get; set; }
        public override string ToString() { return Name; }
    }

    /// <summary>
    /// Base of every drawable entity. Display members (Draw, DrawGrips, Invalidate, ListStart/PrepareBeforeDraw/
    /// AfterDraw/ListEnd) and Serialize/DeSerialize live in the IO/Display part.
    /// </summary>
    public partial class vdFigure : vdPrimary
    {
        public enum VisibilityEnum { Visible = 0, Invisible = 1 }

        protected Box mBoundBox = new Box();

        public vdLayer Layer { get; set; }
        public vdColor PenColor { get; set; }
        public vdLineType LineType { get; set; }
        public VdConstLineWeight LineWeight { get; set; }
        public VisibilityEnum visibility { get; set; }
        public bool HighLight { get; set; }
        public bool ShowGrips { get; set; }
        public Vector ExtrusionVector { get; set; }
        /// <summary>Object (entity) coordinate system to world; identity for figures in the XY plane.</summary>
        public virtual Matrix ECSMatrix { get { return Matrix.ECSFromNormal(ExtrusionVector); } }

        public vdFigure()
        {
            PenColor = new vdColor(vdColor.ColorType.ctByLayer);
            LineWeight = VdConstLineWeight.LW_BYLAYER;
            ExtrusionVector = new Vector(0, 0, 1);
        }

        public override void setDocumentDefaults()
        {
            vdDocument doc = Document;
            if (doc == null) return;
            Layer = doc.ActiveLayer;
            PenColor = new vdColor(doc.ActivePenColor);
            LineType = doc.ActiveLineType;
            LineWeight = doc.ActiveLineWeight;
        }

        /// <summary>
        /// Copies the figure properties (layer, colour, line type and weight…) and, for each engine class the source
        /// also is, that class's own read/write properties (geometry included); values are copied, not shared.
        /// </summary>
        public override void MatchProperties(vdPrimary from, vdDocument thisdocument)
        {
            base.MatchProperties(from, thisdocument);
            vdFigure f = from as vdFigure;
            if (f == null || f == this) return;
            for (Type t = GetType(); t != null && t != typeof(vdPrimary); t = t.BaseType)
            {
                if (t.Assembly != typeof(vdFigure).Assembly || !t.IsInstanceOfType(from)) continue;
                foreach (System.Reflection.PropertyInfo pi in t.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    if (!pi.CanRead || !pi.CanWrite || pi.GetIndexParameters().Length > 0 || pi.GetSetMethod() == null) continue;
                    if (pi.Name == "HighLight" || pi.Name == "ShowGrips") continue;
                    object v = pi.GetValue(from, null);
                    if (v is vdPrimary && !(v is vdTableObject)) v = ((vdPrimary)v).Clone(thisdocument);
                    else if (!(v is vdTableObject)) v = ObjectCopier.Copy(v);
                    pi.SetValue(this, v, null);
                }
            }
            Layer = MapTable(f.Layer, thisdocument);
            IvdHatchFigure hs = from as IvdHatchFigure, hd = this as IvdHatchFigure;
            if (hs != null && hd != null && hs.HatchProperties != null)
            {
                hd.HatchProperties = new vdHatchProperties();
                hd.HatchProperties.CopyFrom(hs.HatchProperties);
            }
        }

        /// <summary>The layer of the same name in the target document (made there when missing).</summary>
        protected static vdLayer MapTable(vdLayer lr, vdDocument doc)
        {
            if (lr == null || doc == null || lr.Document == doc || lr.Document == null) return lr;
            vdLayer l = doc.Layers.FindName(lr.Name);
            if (l == null)
            {
                l = (vdLayer)lr.Clone(doc);
                doc.Layers.AddItem(l);
            }
            return l;
        }

        /// <summary>A copy made for another document refers to that document's tables (copied there when missing).</summary>
        protected override void AfterClone(vdPrimary source, vdDocument doc)
        {
            mBoundBox = new Box();
            if (doc != null && source.Document != null && source.Document != doc) ImportTables((vdFigure)source, doc);
        }

        public override void Update() { mBoundBox.Empty(); }

        /// <summary>True when the figure refers to the table object (its layer or line type; blocks and styles in the figures that have them).</summary>
        public override bool IsTableObjectDependOn(vdPrimary table)
        {
            if (table == null || Deleted) return false;
            if (table == Layer || table == LineType) return true;
            vdInsert ins = this as vdInsert;
            vdText tx = this as vdText;
            vdDimension dm = this as vdDimension;
            return (ins != null && ins.Block == table) || (tx != null && tx.Style == table) || (dm != null && dm.Style == table)
                || (this is vdImage && ((vdImage)this).ImageDefinition == table);
        }

        /// <summary>Points that outline the figure in world coordinates (used for boxes, picks, intersections).</summary>
        public virtual gPoints GetOutlinePoints() { return new gPoints(); }
        /// <summary>Straight and circular pieces of the figure in world coordinates (intersections, offsets, trims).</summary>
        public virtual List<Seg> GetSegments() { return CurveMath.ToSegs(GetOutlinePoints(), false); }
        /// <summary>After a copy from another document: refer to this document's layer, line type and other tables.</summary>
        public virtual void ImportTables(vdFigure source, vdDocument doc)
        {
            if (doc == null) return;
            Layer = MapTable(source.Layer, doc);
            LineType = doc.ImportLineType(source.LineType);
        }

        public virtual Box BoundingBox
        {
            get
            {
                Box b = new Box();
                b.AddPoints(GetOutlinePoints());
                return b;
            }
        }

        /// <summary>Moves/rotates/scales the figure's geometry; each figure transforms its own points.</summary>
        public virtual void Transformby(Matrix mat) { Update(); }

        public virtual vdEntities Explode() { return null; }
        public virtual gPoints GetGripPoints() { return new gPoints(); }
        public virtual void MoveGripPointsAt(Int32Array indexes, double dx, double dy, double dz)
        {
            if (indexes == null || indexes.Count == 0) return;
            gPoints g = GetGripPoints();
            if (indexes.Count >= g.Count)
            {
                Matrix m = new Matrix();
                m.TranslateMatrix(dx, dy, dz);
                Transformby(m);
            }
            else MoveGrips(indexes, dx, dy, dz);
            Update();
        }
        protected virtual void MoveGrips(Int32Array indexes, double dx, double dy, double dz) { }

        public virtual bool getOsnapPoints(Matrix object2viewcs, OsnapMode mode, gPoint pickPoi, gPoint LastPoi, int SegCount, OsnapPoints osnaps)
        {
            if (osnaps == null) return false;
            int n = osnaps.Count;
            if ((mode & OsnapMode.END) != 0) foreach (gPoint p in GetGripPoints()) osnaps.Add(p, OsnapMode.END);
            return osnaps.Count > n;
        }

        /// <summary>Intersection points with another figure (segments, arcs and circles of both outlines).</summary>
        public virtual bool IntersectWith(vdFigure other, VdConstInters mode, gPoints points)
        {
            if (other == null || points == null) return false;
            int n = points.Count;
            CurveMath.Intersect(this, other, mode, points);
            return points.Count > n;
        }
    }

    public interface IvdHatchFigure
    {
        vdHatchProperties HatchProperties { get; set; }
    }

    public partial class vdLayer : vdTableObject
    {
        public vdColor PenColor { get; set; }
        public vdLineType LineType { get; set; }
        public VdConstLineWeight LineWeight { get; set; }
        public bool Frozen { get; set; }
        public bool Lock { get; set; }
        public bool On { get; set; }

        public vdLayer() { PenColor = new vdColor(Color.White); LineWeight = VdConstLineWeight.LW_DEFAULT; On = true; }
        public vdLayer(vdDocument doc, string name) : this() { Name = name; SetUnRegisterDocument(doc); setDocumentDefaults(); }

        public override void setDocumentDefaults()
        {
            if (Document != null && LineType == null) LineType = Document.LineTypes.FindName("CONTINUOUS");
        }

        /// <summary>Live figures on this layer in the document's layouts and blocks (top level of each).</summary>
        public vdEntities GetReferenceObjects()
        {
            vdEntities r = new vdEntities();
            if (Document == null) return r;
            foreach (vdEntities ents in Document.AllEntityLists()) Collect(ents, r);
            return r;
        }
        public vdEntities GetReferenceObjects(vdLayout layout)
        {
            vdEntities r = new vdEntities();
            if (layout != null) Collect(layout.Entities, r);
            return r;
        }
        void Collect(vdEntities ents, vdEntities r)
        {
            foreach (vdFigure f in ents) if (!f.Deleted && f.Layer == this) r.Add(f);
            r.Document = Document;
        }

        public override object Clone(vdDocument doc)
        {
            vdLayer l = (vdLayer)base.Clone(doc);
            l.LineType = doc == null ? LineType : doc.ImportLineType(LineType);
            return l;
        }
    }

    public partial class vdBlock : vdTableObject
    {
        vdEntities mEntities;
        string mXrefPath;

        public gPoint Origin { get; set; }
        /// <summary>The block's figures; an external reference shows its drawing's model figures.</summary>
        public vdEntities Entities
        {
            get { if (ExternalReference != null) return ExternalReference.Model.Entities; if (mEntities == null) mEntities = new vdEntities(); if (mEntities.Document == null) mEntities.Document = Document; return mEntities; }
            set { mEntities = value; }
        }
        /// <summary>The referenced document of an external reference block.</summary>
        public vdDocument ExternalReference { get; set; }
        public string ExternalReferencePath
        {
            get { return mXrefPath; }
            set { mXrefPath = value; OnExternalReferencePathChanged(); }
        }
        /// <summary>Loading the referenced file is done by the IO part when it implements this.</summary>
        partial void OnExternalReferencePathChanged();
        public bool IsXref { get { return ExternalReference != null || !string.IsNullOrEmpty(mXrefPath); } }

        public vdBlock() { Origin = new gPoint(); }
        public vdBlock(vdDocument doc) : this() { SetUnRegisterDocument(doc); setDocumentDefaults(); }
        public vdBlock(vdDocument doc, string name) : this(doc) { Name = name; }

        public override vdDocument Document
        {
            get { return base.Document; }
            set { base.Document = value; if (mEntities != null) mEntities.Document = value; }
        }

        /// <summary>The entities to draw: the xref's model when it is an external reference.</summary>
        public vdEntities GetEntitiesToDraw()
        {
            if (ExternalReference != null) return ExternalReference.Model.Entities;
            return Entities;
        }

        /// <summary>Box of the block's live entities in block coordinates.</summary>
        public Box BoundingBox()
        {
            Box b = new Box();
            foreach (vdFigure f in GetEntitiesToDraw()) if (!f.Deleted) b.AddBox(f.BoundingBox);
            return b;
        }

        /// <summary>Live inserts of this block in the document's layouts and blocks.</summary>
        public vdPrimary[] GetReferenceObjects()
        {
            List<vdPrimary> r = new List<vdPrimary>();
            if (Document != null)
                foreach (vdEntities ents in Document.AllEntityLists())
                    foreach (vdFigure f in ents)
                        if (!f.Deleted && f is vdInsert && ((vdInsert)f).Block == this) r.Add(f);
            return r.ToArray();
        }

        public override void Update()
        {
            foreach (vdFigure f in Entities) f.Update();
        }
    }

    public partial class vdLayout : vdTableObject
    {
        vdEntities mEntities;
        public vdEntities Entities
        {
            get { if (mEntities == null) mEntities = new vdEntities(); if (mEntities.Document == null) mEntities.Document = Document; return mEntities; }
            set { mEntities = value; }
        }
        /// <summary>Viewing direction of the layout (0,0,1: plan view).</summary>
        public Vector ViewDir { get; set; }
        public vdLayout() { ViewDir = new Vector(0, 0, 1); }
        public override vdDocument Document
        {
            get { return base.Document; }
            set { base.Document = value; if (mEntities != null) mEntities.Document = value; }
        }
    }

    public partial class vdTextstyle : vdTableObject
    {
        public double Height { get; set; }
        public string FontFile { get; set; }
        public double WidthFactor { get; set; }
        public vdTextExtra Extra { get; set; }
        public vdTextstyle() { FontFile = "Arial"; WidthFactor = 1; Extra = new vdTextExtra(); }
    }

    public partial class vdTextExtra
    {
        public bool Bold { get; set; }
    }

    public partial class vdDimstyle : vdTableObject
    {
        public vdColor TextColor { get; set; }
        public vdColor DimLineColor { get; set; }
        public vdColor ExtLineColor { get; set; }
        public int DecimalPrecision { get; set; }
        public double ExtLineDist1 { get; set; }
        public double ExtLineDist2 { get; set; }
        public double TextHeight { get; set; }
        public double ArrowSize { get; set; }
        public double TextDist { get; set; }
        public vdTextstyle TextStyle { get; set; }
        public vdBlock ArrowBlock { get; set; }
        public vdDimstyle()
        {
            TextColor = new vdColor(vdColor.ColorType.ctByLayer); DimLineColor = new vdColor(vdColor.ColorType.ctByLayer);
            ExtLineColor = new vdColor(vdColor.ColorType.ctByLayer); DecimalPrecision = 2; TextHeight = 0.18; ArrowSize = 0.18;
            TextDist = 0.09; ExtLineDist1 = 0.0625; ExtLineDist2 = 0.18;
        }
    }

    public partial class vdLineType : vdTableObject
    {
        /// <summary>Dash pattern: positive dash, negative gap.</summary>
        public DoubleArray Segments { get; set; }
        public vdLineType() { Segments = new DoubleArray(); }
    }

    public partial class vdImageDef : vdTableObject
    {
        public ImageHolder Image { get; set; }
        public string FileName { get; set; }
        public VectorDraw.Render.ImageBind.ImageInterpolationMode InterpolationMode { get; set; }
        public bool IsEmbedded { get; set; }
        public ByteArray Bytes { get; set; }
        public vdImageDef() { Image = new ImageHolder(); }
        public double Width { get { return Image.Image == null ? 0 : Image.Image.Width; } }
        public double Height { get { return Image.Image == null ? 0 : Image.Image.Height; } }

        /// <summary>Keeps the image's bytes in the document (PNG when it has none).</summary>
        public void EmbedImage()
        {
            if (Bytes == null || Bytes.Length == 0)
            {
                if (Image.Image != null)
                {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                    {
                        Image.Image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                        Bytes = new ByteArray(ms.ToArray());
                    }
                }
                else if (!string.IsNullOrEmpty(FileName) && System.IO.File.Exists(FileName)) InternalSetBytes(new ByteArray(System.IO.File.ReadAllBytes(FileName)));
            }
            IsEmbedded = true;
        }
        public void InternalSetBytes(ByteArray bytes)
        {
            Bytes = bytes;
            Image.Image = null;
            if (bytes != null && bytes.Length > 0)
            {
                try { Image.Image = new Bitmap(new System.IO.MemoryStream(bytes.Bytes)); }
                catch (ArgumentException) { Image.Image = null; }
            }
        }
    }

    public partial class ImageHolder
    {
        public Image Image { get; set; }
    }
}
