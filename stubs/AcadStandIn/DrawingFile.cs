// Stand-in's own drawing file format (AutoCAD's DWG is not read): plain text, one record per line.
//   LTYPE name=DASHED
//   LAYER name=PIPE color=3 ltype=DASHED
//   DIMSTYLE name=Standard
//   BLOCK name=VALVE base=0,0 dyn="Length:d:100;Flip:s:0" | LINE from=-5,0 to=5,0 | ATTDEF tag=SIZE text=DN50 at=0,3 height=2.5
//   LWPOLYLINE handle=20 layer=0 pts=0,0;100,0;100,50 bulges=0;0.5;0 closed=0
//   INSERT handle=30 layer=0 block=VALVE at=10,10 rot=90 | ATTRIB handle=31 tag=SIZE text=DN50 at=10,13
// Also LINE (from, to), POLYLINE (pts, bulges, closed), LEADER (pts), TEXT (text, at, height, rot, h, v, align).
// Any entity may carry its own color= (colour index, 256 = ByLayer) and ltype= (linetype name).
// Angles are in degrees; dyn types are d/s/i/f/t (double, short, int, float, text), upper case
// for read-only; values with spaces are quoted. Lines starting with # are comments.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    internal static class DrawingFile
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static IEnumerable<string> Write(Database db)
        {
            foreach (SymbolTableRecord r in db.Linetypes.Records.Where(r => !r.IsErased)) yield return "LTYPE name=" + Quote(r.Name);
            foreach (LayerTableRecord r in db.Layers.Records.Where(r => !r.IsErased))
                yield return $"LAYER name={Quote(r.Name)} color={r.Color.ColorIndex} ltype={Quote(((r.LinetypeObjectId.Object as SymbolTableRecord)?.Name) ?? "Continuous")}";
            foreach (SymbolTableRecord r in db.DimStyles.Records.Where(r => !r.IsErased)) yield return "DIMSTYLE name=" + Quote(r.Name);
            foreach (BlockTableRecord b in db.Blocks.Records.Where(r => !r.IsErased && !((BlockTableRecord)r).IsLayout))
            {
                var line = new StringBuilder($"BLOCK name={Quote(b.Name)} base={Pt(b.Origin)}");
                if (b.DynamicProperties.Count > 0) line.Append(" dyn=" + Quote(Dyn(b.DynamicProperties)));
                foreach (Entity e in b.Entities.Where(e => !e.IsErased)) line.Append(" | " + Describe(e));
                yield return line.ToString();
            }
            foreach (Entity e in db.ModelSpace.Entities.Where(e => !e.IsErased)) yield return Describe(e);
        }

        public static string Describe(Entity e)
        {
            var f = new List<string> { e.DxfName };
            if (e.Handle != null) f.Add("handle=" + e.Handle);
            f.Add("layer=" + Quote(e.LayerName));
            if (e.LinetypeScale != 1.0) f.Add("ltscale=" + Num(e.LinetypeScale));
            if (e.ColorIndexValue != 256) f.Add("color=" + e.ColorIndexValue);
            if (e.LinetypeName != "ByLayer") f.Add("ltype=" + Quote(e.LinetypeName));
            switch (e)
            {
                case Line l:
                    f.Add("from=" + Pt(l.StartPoint));
                    f.Add("to=" + Pt(l.EndPoint));
                    break;
                case Polyline p:
                    f.Add("pts=" + string.Join(";", p.Points.Select(v => Num(v.X) + "," + Num(v.Y))));
                    if (p.Bulges.Any(b => b != 0)) f.Add("bulges=" + string.Join(";", p.Bulges.Select(Num)));
                    f.Add("closed=" + (p.Closed ? 1 : 0));
                    if (p.ConstantWidth != 0) f.Add("width=" + Num(p.ConstantWidth));
                    break;
                case Polyline2d p:
                    List<Vertex2d> live = p.Vertices.Where(v => !v.IsErased).ToList();
                    f.Add("pts=" + string.Join(";", live.Select(v => Pt(v.Position))));
                    if (live.Any(v => v.Bulge != 0)) f.Add("bulges=" + string.Join(";", live.Select(v => Num(v.Bulge))));
                    f.Add("closed=" + (p.Closed ? 1 : 0));
                    break;
                case Leader l:
                    f.Add("pts=" + string.Join(";", l.Vertices.Select(Pt)));
                    break;
                case DBText t:
                    if (t is AttributeDefinition d) { f.Add("tag=" + Quote(d.Tag)); if (d.Constant) f.Add("const=1"); }
                    if (t is AttributeReference a) f.Add("tag=" + Quote(a.Tag));
                    f.Add("text=" + Quote(t.TextString));
                    f.Add("at=" + Pt(t.Position));
                    f.Add("height=" + Num(t.Height));
                    if (t.Rotation != 0) f.Add("rot=" + Num(t.Rotation * 180 / Math.PI));
                    if (t.HorizontalMode != 0 || t.VerticalMode != 0) f.Add($"h={(int)t.HorizontalMode} v={(int)t.VerticalMode} align={Pt(t.AlignmentPoint)}");
                    break;
                case BlockReference r:
                    f.Add("block=" + Quote(r.Name));
                    f.Add("at=" + Pt(r.Position));
                    if (r.Rotation != 0) f.Add("rot=" + Num(r.Rotation * 180 / Math.PI));
                    if (r.IsDynamicBlock) f.Add("dyn=" + Quote(Dyn(r.DynamicBlockReferencePropertyCollection.Items)));
                    foreach (AttributeReference attribute in r.AttributeCollection.Items.Where(x => !x.IsErased)) f.Add("| " + Describe(attribute));
                    break;
            }
            return string.Join(" ", f);
        }

        public static void Read(Database db, IEnumerable<string> lines)
        {
            List<string> records = lines.Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")).ToList();
            // Records take handles above every handle the file names, so entities keep theirs.
            long top = records.SelectMany(l => Regex.Matches(l, @"\bhandle=([0-9A-Fa-f]+)").Cast<Match>())
                .Select(m => long.Parse(m.Groups[1].Value, NumberStyles.HexNumber, Inv)).DefaultIfEmpty(0).Max();
            db.ReserveHandles(top);
            if (!db.Linetypes.Has("Continuous")) db.Linetypes.AddRecord(new LinetypeTableRecord { Name = "Continuous" }, null);
            if (!db.Layers.Has("0")) db.Layers.AddRecord(new LayerTableRecord { Name = "0" }, null);
            if (!db.DimStyles.Has("Standard")) db.DimStyles.AddRecord(new DimStyleTableRecord { Name = "Standard" }, null);
            for (int n = 0; n < records.Count; n++)
            {
                try { ReadRecord(db, Parse(records[n])); }
                catch (Exception ex) when (!(ex is FormatException)) { throw new FormatException($"line {n + 1}: {ex.Message}", ex); }
            }
        }

        private static void ReadRecord(Database db, List<Dictionary<string, string>> parts)
        {
            Dictionary<string, string> f = parts[0];
            switch (f[""])
            {
                case "LTYPE":
                    if (!db.Linetypes.Has(f["name"])) db.Linetypes.AddRecord(new LinetypeTableRecord { Name = f["name"] }, null);
                    break;
                case "DIMSTYLE":
                    if (!db.DimStyles.Has(f["name"])) db.DimStyles.AddRecord(new DimStyleTableRecord { Name = f["name"] }, null);
                    break;
                case "LAYER":
                    var layer = db.Layers.Find(f["name"]) as LayerTableRecord;
                    if (layer == null) db.Layers.AddRecord(layer = new LayerTableRecord { Name = f["name"] }, null);
                    if (f.ContainsKey("color")) layer.Color = Colors.Color.FromColorIndex(Colors.ColorMethod.ByAci, short.Parse(f["color"], Inv));
                    if (f.ContainsKey("ltype")) layer.LinetypeObjectId = db.Linetypes[f["ltype"]];
                    break;
                case "BLOCK":
                    var block = new BlockTableRecord { Name = f["name"], Origin = Get(f, "base", P, default) };
                    db.Blocks.AddRecord(block, null);
                    block.DynamicProperties.AddRange(ParseDyn(Get(f, "dyn", s => s, "")));
                    AppendEntities(db, block, parts.Skip(1));
                    break;
                default:
                    AppendEntities(db, db.ModelSpace, parts);
                    break;
            }
        }

        /// <summary>Appends the entities in order; an ATTRIB belongs to the INSERT before it, as Describe writes them.</summary>
        private static void AppendEntities(Database db, BlockTableRecord owner, IEnumerable<Dictionary<string, string>> parts)
        {
            BlockReference reference = null;
            foreach (var part in parts)
            {
                Entity e = MakeEntity(db, part);
                string handle = Get(part, "handle", s => s, null);
                if (e is AttributeReference attribute && reference != null)
                {
                    reference.AttributeCollection.Append(attribute, handle);
                    continue;
                }
                owner.AppendEntity(e, handle);
                reference = e as BlockReference;
            }
        }

        private static Entity MakeEntity(Database db, Dictionary<string, string> f)
        {
            Entity e;
            switch (f[""])
            {
                case "LINE": e = new Line(P(f["from"]), P(f["to"])); break;
                case "LWPOLYLINE":
                    var pl = new Polyline { Closed = Get(f, "closed", s => s == "1", false), ConstantWidth = Get(f, "width", D, 0) };
                    List<Point3d> pts = Points(f, out List<double> bulges);
                    for (int i = 0; i < pts.Count; i++) pl.AddVertexAt(i, new Point2d(pts[i].X, pts[i].Y), bulges[i], 0, 0);
                    e = pl;
                    break;
                case "POLYLINE":
                    var p2 = new Polyline2d { Closed = Get(f, "closed", s => s == "1", false) };
                    List<Point3d> vs = Points(f, out List<double> vb);
                    for (int i = 0; i < vs.Count; i++) p2.AppendVertex(new Vertex2d { Position = vs[i], Bulge = vb[i] });
                    e = p2;
                    break;
                case "LEADER": e = new Leader(Points(f, out _)); break;
                case "TEXT": e = new DBText(); break;
                case "ATTDEF": e = new AttributeDefinition { Tag = f["tag"], Constant = Get(f, "const", s => s == "1", false) }; break;
                case "ATTRIB": e = new AttributeReference { Tag = f["tag"] }; break;
                case "INSERT":
                    var r = new BlockReference(P(f["at"]), db.Blocks[f["block"]]) { Rotation = Get(f, "rot", D, 0) * Math.PI / 180 };
                    if (f.ContainsKey("dyn"))
                    {
                        r.DynamicBlockReferencePropertyCollection.Items.Clear();
                        r.DynamicBlockReferencePropertyCollection.Items.AddRange(ParseDyn(f["dyn"]));
                    }
                    e = r;
                    break;
                default: throw new FormatException("unknown record " + f[""]);
            }
            if (e is DBText t)
            {
                t.TextString = Get(f, "text", s => s, "");
                t.Position = P(f["at"]);
                t.Height = Get(f, "height", D, 2.5);
                t.Rotation = Get(f, "rot", D, 0) * Math.PI / 180;
                t.HorizontalMode = (TextHorizontalMode)Get(f, "h", s => int.Parse(s, Inv), 0);
                t.VerticalMode = (TextVerticalMode)Get(f, "v", s => int.Parse(s, Inv), 0);
                t.AlignmentPoint = Get(f, "align", P, t.Position);
            }
            e.LayerName = Get(f, "layer", s => s, "0");
            e.LinetypeScale = Get(f, "ltscale", D, 1.0);
            e.ColorIndexValue = Get(f, "color", s => int.Parse(s, Inv), 256);
            e.LinetypeName = Get(f, "ltype", s => s, "ByLayer");
            return e;
        }

        private static List<Point3d> Points(Dictionary<string, string> f, out List<double> bulges)
        {
            List<Point3d> pts = f["pts"].Split(';').Select(P).ToList();
            bulges = f.ContainsKey("bulges") ? f["bulges"].Split(';').Select(D).ToList() : pts.Select(p => 0.0).ToList();
            if (bulges.Count != pts.Count) throw new FormatException("bulges and pts differ in count");
            return pts;
        }

        private static string Dyn(IEnumerable<DynamicBlockReferenceProperty> props) => string.Join(";", props.Select(p =>
        {
            string type = p.Value is short ? "s" : p.Value is int ? "i" : p.Value is float ? "f" : p.Value is string ? "t" : "d";
            return p.PropertyName + ":" + (p.ReadOnly ? type.ToUpperInvariant() : type) + ":" + Convert.ToString(p.Value, Inv);
        }));

        private static IEnumerable<DynamicBlockReferenceProperty> ParseDyn(string text) =>
            text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(item =>
            {
                string[] p = item.Split(new[] { ':' }, 3);
                object value;
                switch (p[1].ToLowerInvariant())
                {
                    case "s": value = short.Parse(p[2], Inv); break;
                    case "i": value = int.Parse(p[2], Inv); break;
                    case "f": value = float.Parse(p[2], Inv); break;
                    case "t": value = p[2]; break;
                    default: value = D(p[2]); break;
                }
                return new DynamicBlockReferenceProperty(p[0], value, char.IsUpper(p[1][0]));
            }).ToList();

        private static T Get<T>(Dictionary<string, string> f, string key, Func<string, T> parse, T fallback) =>
            f.TryGetValue(key, out string s) ? parse(s) : fallback;

        private static double D(string s) => double.Parse(s, NumberStyles.Float, Inv);

        private static Point3d P(string s)
        {
            double[] c = s.Split(',').Select(D).ToArray();
            if (c.Length < 2 || c.Length > 3) throw new FormatException("bad point " + s);
            return new Point3d(c[0], c[1], c.Length > 2 ? c[2] : 0);
        }

        private static string Num(double v) => (Math.Round(v, 6) + 0.0).ToString("0.######", Inv);
        private static string Pt(Point3d p) => Num(p.X) + "," + Num(p.Y) + (p.Z != 0 ? "," + Num(p.Z) : "");

        private static string Quote(string s) =>
            s.Length > 0 && s.All(c => c > ' ' && c != '"' && c != '|' && c != '\\')
                ? s : "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";

        /// <summary>Splits a line into its parts at bare "|" tokens; each part maps keys to values, "" to its kind.</summary>
        private static List<Dictionary<string, string>> Parse(string line)
        {
            var parts = new List<Dictionary<string, string>>();
            Dictionary<string, string> part = null;
            int i = 0;
            while (i < line.Length)
            {
                if (line[i] == ' ') { i++; continue; }
                var token = new StringBuilder();
                bool quoted = false;
                for (; i < line.Length && (quoted || line[i] != ' '); i++)
                {
                    if (line[i] == '"') quoted = !quoted;
                    else if (line[i] == '\\' && quoted && i + 1 < line.Length) token.Append(line[++i] == 'n' ? '\n' : line[i]);
                    else token.Append(line[i]);
                }
                string text = token.ToString();
                int eq = text.IndexOf('=');
                if (text == "|") part = null;
                else if (part == null) parts.Add(part = new Dictionary<string, string> { [""] = text.ToUpperInvariant() });
                else if (eq > 0) part[text.Substring(0, eq).ToLowerInvariant()] = text.Substring(eq + 1);
                else throw new FormatException("expected key=value, got " + text);
            }
            if (parts.Count == 0) throw new FormatException("empty record");
            return parts;
        }
    }
}
