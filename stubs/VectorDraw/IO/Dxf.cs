// Stand-in for the VectorDraw CAD engine (vdDXF: ASCII DXF reader and writer): plain working replacement, written from src/'s callers.
// Reads layers, blocks and the common entities (LINE, LWPOLYLINE, POLYLINE/VERTEX with bulges, CIRCLE, ARC, TEXT,
// MTEXT, POINT, INSERT) of model space; writes an R12 ASCII DXF of the same entities.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using VectorDraw.Geometry;
using VectorDraw.Professional.Constants;
using VectorDraw.Professional.vdCollections;
using VectorDraw.Professional.vdFigures;
using VectorDraw.Professional.vdObjects;
using VectorDraw.Professional.vdPrimaries;
using Pair = System.Collections.Generic.KeyValuePair<int, string>;
using Pairs = System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>;

namespace vdDXF
{
    internal static class Aci
    {
        static readonly Color[] sBasic = { Color.Black, Color.Red, Color.Yellow, Color.Lime, Color.Cyan, Color.Blue, Color.Magenta, Color.White, Color.FromArgb(128, 128, 128), Color.FromArgb(192, 192, 192) };

        public static Color ToColor(int i)
        {
            i = Math.Abs(i);
            if (i < 10) return sBasic[i];
            if (i >= 250) { int g = 51 + (i - 250) * 41; return Color.FromArgb(Math.Min(255, g), Math.Min(255, g), Math.Min(255, g)); }
            double hue = ((i / 10) - 1) * 15.0;
            int j = i % 10;
            double[] vals = { 1.0, 0.8, 0.6, 0.5, 0.3 };
            double v = vals[j / 2], s = (j % 2 == 0) ? 1.0 : 0.5;
            return FromHsv(hue, s, v);
        }

        static Color FromHsv(double h, double s, double v)
        {
            double c = v * s, x = c * (1 - Math.Abs((h / 60.0) % 2 - 1)), m = v - c;
            double r = 0, g = 0, b = 0;
            if (h < 60) { r = c; g = x; } else if (h < 120) { r = x; g = c; } else if (h < 180) { g = c; b = x; }
            else if (h < 240) { g = x; b = c; } else if (h < 300) { r = x; b = c; } else { r = c; b = x; }
            return Color.FromArgb((int)Math.Round((r + m) * 255), (int)Math.Round((g + m) * 255), (int)Math.Round((b + m) * 255));
        }

        public static int FromColor(Color c)
        {
            int best = 7, bestD = int.MaxValue;
            for (int i = 1; i < 256; i++)
            {
                Color a = ToColor(i);
                int d = (a.R - c.R) * (a.R - c.R) + (a.G - c.G) * (a.G - c.G) + (a.B - c.B) * (a.B - c.B);
                if (d < bestD) { bestD = d; best = i; }
            }
            return best;
        }
    }

    // Reads an ASCII DXF file into a document (model space entities, layers, blocks).
    public partial class vdDXFopen
    {
        Pairs mPairs;
        int mPos;
        vdDocument mDoc;

        // A file that cannot be read reports the reason through the document's GenericError and gives false.
        public bool LoadDXF(vdDocument doc, string fileName)
        {
            try { return ReadDXF(doc, fileName); }
            catch (Exception ex) when (ex is IOException || ex is InvalidDataException || ex is UnauthorizedAccessException)
            {
                doc.RaiseGenericError("LoadDXF", ex.Message);
                return false;
            }
        }

        bool ReadDXF(vdDocument doc, string fileName)
        {
            mDoc = doc;
            mPairs = ReadPairs(fileName);
            mPos = 0;
            bool any = false;
            while (mPos < mPairs.Count)
            {
                Pair p = mPairs[mPos++];
                if (p.Key != 0 || p.Value != "SECTION" || mPos >= mPairs.Count) continue;
                string name = mPairs[mPos++].Value;
                any = true;
                if (name == "TABLES" || name == "BLOCKS") ReadSection();
                else if (name == "ENTITIES") ReadEntities(doc.Model.Entities, "ENDSEC");
            }
            if (!any) throw new InvalidDataException("Not an ASCII DXF file: " + fileName);
            doc.FileName = fileName;
            return true;
        }

        static Pairs ReadPairs(string fileName)
        {
            string[] lines = File.ReadAllLines(fileName, Encoding.Default);
            Pairs r = new Pairs(lines.Length / 2);
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                int code;
                if (!int.TryParse(lines[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out code))
                    throw new InvalidDataException(string.Format("Bad DXF group code at line {0}: '{1}'", i + 1, lines[i]));
                r.Add(new Pair(code, lines[i + 1].Trim()));
            }
            return r;
        }

        Pairs ReadObject()
        {
            Pairs r = new Pairs();
            while (mPos < mPairs.Count && mPairs[mPos].Key != 0) r.Add(mPairs[mPos++]);
            return r;
        }

        static string S(Pairs o, int code, string def)
        {
            foreach (Pair p in o) if (p.Key == code) return p.Value;
            return def;
        }
        static double D(Pairs o, int code, double def)
        {
            string s = S(o, code, null);
            return s == null ? def : N(s);
        }
        // A number as DXF writes it ("1.5", culture-invariant); any other text makes the file unreadable.
        static double N(string s)
        {
            double d;
            if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) throw new InvalidDataException("Bad DXF number: '" + s + "'");
            return d;
        }
        static int I(Pairs o, int code, int def) { return (int)D(o, code, def); }
        static gPoint P(Pairs o, int code) { return new gPoint(D(o, code, 0), D(o, code + 10, 0), D(o, code + 20, 0)); }

        void ReadSection()
        {
            while (mPos < mPairs.Count)
            {
                Pair p = mPairs[mPos++];
                if (p.Key != 0) continue;
                if (p.Value == "ENDSEC") return;
                if (p.Value != "LAYER" && p.Value != "BLOCK") continue;
                Pairs o = ReadObject();
                string name = S(o, 2, "");
                if (p.Value == "LAYER")
                {
                    vdLayer lr = mDoc.Layers.FindName(name) ?? mDoc.Layers.Add(name);
                    int color = I(o, 62, 7), flags = I(o, 70, 0);
                    lr.PenColor = new vdColor(S(o, 420, null) != null ? Color.FromArgb(255, Color.FromArgb(I(o, 420, 0))) : Aci.ToColor(color));
                    lr.On = color >= 0;
                    lr.Frozen = (flags & 1) != 0;
                    lr.Lock = (flags & 4) != 0;
                }
                else if (name.StartsWith("*Model_Space", StringComparison.OrdinalIgnoreCase) || name.StartsWith("*Paper_Space", StringComparison.OrdinalIgnoreCase))
                    ReadEntities(new vdEntities(), "ENDBLK");
                else
                {
                    vdBlock blk = GetBlock(name);
                    blk.Origin = P(o, 10);
                    ReadEntities(blk.Entities, "ENDBLK");
                }
            }
        }

        vdBlock GetBlock(string name)
        {
            vdBlock blk = mDoc.Blocks.FindName(name);
            if (blk == null)
            {
                blk = new vdBlock(mDoc, name);
                mDoc.Blocks.AddItem(blk);
            }
            return blk;
        }

        void ReadEntities(vdEntities target, string endName)
        {
            while (mPos < mPairs.Count)
            {
                Pair p = mPairs[mPos++];
                if (p.Key != 0) continue;
                if (p.Value == endName || p.Value == "ENDSEC") { if (p.Value == "ENDBLK") ReadObject(); return; }
                string type = p.Value;
                Pairs o = ReadObject();
                vdFigure fig = MakeFigure(type, o);
                if (fig == null || I(o, 67, 0) == 1) continue;
                SetCommon(fig, o);
                target.AddItem(fig);
            }
        }

        vdFigure MakeFigure(string type, Pairs o)
        {
            switch (type)
            {
                case "LINE":
                    return new vdLine(mDoc, P(o, 10), P(o, 11));
                case "POINT":
                    return new vdPoint(mDoc, P(o, 10));
                case "CIRCLE":
                    return new vdCircle(mDoc, P(o, 10), D(o, 40, 0));
                case "ARC":
                    return new vdArc(mDoc, P(o, 10), D(o, 40, 0), Globals.DegreesToRadians(D(o, 50, 0)), Globals.DegreesToRadians(D(o, 51, 360)));
                case "TEXT":
                case "MTEXT":
                    {
                        vdText t = new vdText(mDoc);
                        t.InsertionPoint = P(o, 10);
                        t.Height = D(o, 40, 1);
                        t.Rotation = Globals.DegreesToRadians(D(o, 50, 0));
                        StringBuilder sb = new StringBuilder();
                        foreach (Pair kv in o) if (kv.Key == 3) sb.Append(kv.Value);
                        sb.Append(S(o, 1, ""));
                        t.TextString = type == "MTEXT" ? sb.ToString().Replace("\\P", " ") : sb.ToString();
                        vdTextstyle st = mDoc.TextStyles.FindName(S(o, 7, ""));
                        if (st != null) t.Style = st;
                        return t;
                    }
                case "LWPOLYLINE":
                    {
                        vdPolyline pl = new vdPolyline(mDoc);
                        double z = D(o, 38, 0);
                        Vertexes vl = pl.VertexList;
                        foreach (Pair kv in o)
                        {
                            if (kv.Key != 10 && kv.Key != 20 && kv.Key != 42) continue;
                            double v = N(kv.Value);
                            if (kv.Key == 10) vl.Add(new Vertex(v, 0, z));
                            else if (kv.Key == 20 && vl.Count > 0) vl[vl.Count - 1].y = v;
                            else if (kv.Key == 42 && vl.Count > 0) vl[vl.Count - 1].Bulge = v;
                        }
                        pl.Flag = (I(o, 70, 0) & 1) != 0 ? VdConstPlineFlag.PlFlagCLOSE : VdConstPlineFlag.PlFlagOPEN;
                        return pl;
                    }
                case "POLYLINE":
                    {
                        vdPolyline pl = new vdPolyline(mDoc);
                        pl.Flag = (I(o, 70, 0) & 1) != 0 ? VdConstPlineFlag.PlFlagCLOSE : VdConstPlineFlag.PlFlagOPEN;
                        while (mPos < mPairs.Count && mPairs[mPos].Key == 0 && mPairs[mPos].Value == "VERTEX")
                        {
                            mPos++;
                            Pairs v = ReadObject();
                            pl.VertexList.Add(new Vertex(D(v, 10, 0), D(v, 20, 0), D(v, 30, 0), D(v, 42, 0)));
                        }
                        if (mPos < mPairs.Count && mPairs[mPos].Key == 0 && mPairs[mPos].Value == "SEQEND") { mPos++; ReadObject(); }
                        return pl;
                    }
                case "INSERT":
                    {
                        vdInsert ins = new vdInsert(mDoc);
                        ins.Block = GetBlock(S(o, 2, ""));
                        ins.InsertionPoint = P(o, 10);
                        ins.Xscale = D(o, 41, 1);
                        ins.Yscale = D(o, 42, 1);
                        ins.Zscale = D(o, 43, 1);
                        ins.Rotation = Globals.DegreesToRadians(D(o, 50, 0));
                        // Attributes that follow the insert are skipped.
                        if (I(o, 66, 0) == 1)
                            while (mPos < mPairs.Count && !(mPairs[mPos].Key == 0 && mPairs[mPos].Value == "SEQEND")) mPos++;
                        if (mPos < mPairs.Count && mPairs[mPos].Value == "SEQEND" && I(o, 66, 0) == 1) { mPos++; ReadObject(); }
                        return ins;
                    }
            }
            return null;
        }

        void SetCommon(vdFigure fig, Pairs o)
        {
            string lname = S(o, 8, "0");
            vdLayer lr = mDoc.Layers.FindName(lname) ?? mDoc.Layers.Add(lname);
            fig.Layer = lr;
            int color = I(o, 62, 256);
            if (S(o, 420, null) != null) fig.PenColor = new vdColor(Color.FromArgb(255, Color.FromArgb(I(o, 420, 0))));
            else if (color == 256) fig.PenColor = new vdColor(vdColor.ColorType.ctByLayer);
            else if (color == 0) fig.PenColor = new vdColor(vdColor.ColorType.ctByBlock);
            else fig.PenColor = new vdColor(Aci.ToColor(color));
        }
    }

    // Writes a document's model space, layers and blocks as an R12 ASCII DXF file.
    public partial class vdDXFSAVE
    {
        StringBuilder mOut;

        public bool SaveDXF(vdDocument doc, string fileName)
        {
            mOut = new StringBuilder();
            W(0, "SECTION"); W(2, "HEADER"); W(9, "$ACADVER"); W(1, "AC1009"); W(0, "ENDSEC");
            W(0, "SECTION"); W(2, "TABLES"); W(0, "TABLE"); W(2, "LAYER"); W(70, doc.Layers.Count.ToString(CultureInfo.InvariantCulture));
            foreach (vdLayer lr in doc.Layers)
            {
                if (lr.Deleted) continue;
                int aci = lr.PenColor == null ? 7 : Aci.FromColor(lr.PenColor.SystemColor);
                W(0, "LAYER"); W(2, lr.Name); W(70, ((lr.Frozen ? 1 : 0) | (lr.Lock ? 4 : 0)).ToString(CultureInfo.InvariantCulture));
                W(62, (lr.On ? aci : -aci).ToString(CultureInfo.InvariantCulture)); W(6, "CONTINUOUS");
            }
            W(0, "ENDTAB"); W(0, "ENDSEC");
            W(0, "SECTION"); W(2, "BLOCKS");
            foreach (vdBlock blk in doc.Blocks)
            {
                if (blk.Deleted) continue;
                W(0, "BLOCK"); W(8, "0"); W(2, blk.Name); W(70, "0"); Pt(10, blk.Origin ?? new gPoint()); W(3, blk.Name);
                foreach (vdFigure f in blk.GetEntitiesToDraw()) WriteFigure(f);
                W(0, "ENDBLK"); W(8, "0");
            }
            W(0, "ENDSEC");
            W(0, "SECTION"); W(2, "ENTITIES");
            foreach (vdFigure f in doc.Model.Entities) WriteFigure(f);
            W(0, "ENDSEC"); W(0, "EOF");
            File.WriteAllText(fileName, mOut.ToString(), Encoding.ASCII);
            return true;
        }

        void W(int code, string value) { mOut.Append(code.ToString(CultureInfo.InvariantCulture)).Append("\r\n").Append(value).Append("\r\n"); }
        void W(int code, double value) { W(code, value.ToString("R", CultureInfo.InvariantCulture)); }
        void Pt(int code, gPoint p) { W(code, p.x); W(code + 10, p.y); W(code + 20, p.z); }

        void Head(string type, vdFigure f)
        {
            W(0, type);
            W(8, f.Layer == null ? "0" : f.Layer.Name);
            vdColor c = f.PenColor;
            if (c == null || c.ByLayer) W(62, "256");
            else if (c.ByBlock) W(62, "0");
            else W(62, Aci.FromColor(c.SystemColor).ToString(CultureInfo.InvariantCulture));
        }

        void WriteFigure(vdFigure f)
        {
            if (f == null || f.Deleted) return;
            if (f is vdLine) { vdLine l = (vdLine)f; Head("LINE", f); Pt(10, l.StartPoint); Pt(11, l.EndPoint); }
            else if (f is vdPoint) { Head("POINT", f); Pt(10, ((vdPoint)f).InsertionPoint); }
            else if (f is vdCircle) { vdCircle c = (vdCircle)f; Head("CIRCLE", f); Pt(10, c.Center); W(40, c.Radius); }
            else if (f is vdArc)
            {
                vdArc a = (vdArc)f;
                Head("ARC", f); Pt(10, a.Center); W(40, a.Radius); W(50, Globals.RadiansToDegrees(a.StartAngle)); W(51, Globals.RadiansToDegrees(a.EndAngle));
            }
            else if (f is vdText) WriteText(f, ((vdText)f).InsertionPoint, ((vdText)f).Height, ((vdText)f).TextString, ((vdText)f).Rotation);
            else if (f is vdMText) WriteText(f, ((vdMText)f).InsertionPoint, ((vdMText)f).Height, ((vdMText)f).TextString, ((vdMText)f).Rotation);
            else if (f is vdInsert)
            {
                vdInsert i = (vdInsert)f;
                if (i.Block == null) return;
                Head("INSERT", f); W(2, i.Block.Name); Pt(10, i.InsertionPoint); W(41, i.Xscale); W(42, i.Yscale); W(43, i.Zscale); W(50, Globals.RadiansToDegrees(i.Rotation));
            }
            else if (f is vdPolyline) WritePolyline(f, ((vdPolyline)f).VertexList, ((vdPolyline)f).IsClosed);
            else if (f is vdCurve)
            {
                vdPolyline pl = ((vdCurve)f).AsPolyline();
                if (pl != null) WritePolyline(f, pl.VertexList, pl.IsClosed);
            }
            else
            {
                // Other figures are written as the figures they explode into.
                vdEntities ents = f.Explode();
                if (ents != null) foreach (vdFigure e in ents) WriteFigure(e);
            }
        }

        void WriteText(vdFigure f, gPoint ins, double h, string text, double rot)
        {
            Head("TEXT", f); Pt(10, ins); W(40, h); W(1, text ?? ""); W(50, Globals.RadiansToDegrees(rot));
        }

        void WritePolyline(vdFigure f, Vertexes verts, bool closed)
        {
            Head("POLYLINE", f); W(66, "1"); Pt(10, new gPoint()); W(70, closed ? "1" : "0");
            foreach (Vertex v in verts)
            {
                W(0, "VERTEX"); W(8, f.Layer == null ? "0" : f.Layer.Name); Pt(10, v);
                if (v.Bulge != 0) W(42, v.Bulge);
            }
            W(0, "SEQEND"); W(8, f.Layer == null ? "0" : f.Layer.Name);
        }
    }
}
