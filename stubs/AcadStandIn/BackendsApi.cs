// Stand-in (not AutoCAD): the AutoCAD API members that the command back-ends (ConvertTools,
// QuickDrawTool, ExcelExport, MergeTool, PageNumberTool, LayoutAssistantForm) call beyond the core stand-in:
// an entity's own colour and linetype (kept in the drawing file too), polyline bulges and area,
// the drawing's file name (set by ReadDwgFile), and saving a side database over its file.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class Entity
    {
        /// <summary>Set directly only by the drawing file reader, as LayerName.</summary>
        internal int ColorIndexValue = 256;
        internal string LinetypeName = "ByLayer";

        /// <summary>AutoCAD colour index: 0 ByBlock, 1-255 a colour, 256 ByLayer.</summary>
        public int ColorIndex
        {
            get => ColorIndexValue;
            set
            {
                if (value < 0 || value > 256) throw new ArgumentOutOfRangeException(nameof(value), "eInvalidInput");
                ColorIndexValue = value;
            }
        }

        /// <summary>ByLayer, ByBlock or a linetype of the entity's database (the working one while it has none).</summary>
        public string Linetype
        {
            get => LinetypeName;
            set
            {
                Database db = Database ?? Database.Working;
                bool byName = string.Equals(value, "ByLayer", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "ByBlock", StringComparison.OrdinalIgnoreCase);
                if (!byName && db != null && !db.Linetypes.Has(value)) throw new ArgumentException("eKeyNotFound: linetype " + value);
                LinetypeName = value;
            }
        }
    }

    public partial class Polyline
    {
        public double GetBulgeAt(int index) => Bulges[index];
    }

    public partial class Curve
    {
        /// <summary>
        /// Area enclosed by the curve, closed back to its start when it is open: the shoelace sum
        /// over the chords plus, for each arc, the circular segment between arc and chord, on the
        /// side its bulge gives.
        /// </summary>
        public double Area
        {
            get
            {
                List<Segment> segments = Segments();
                if (segments.Count == 0) return 0;
                segments.Add(new Segment(segments[segments.Count - 1].B, segments[0].A, 0));
                double area = 0;
                foreach (Segment s in segments)
                {
                    area += (s.A.X * s.B.Y - s.B.X * s.A.Y) / 2.0;
                    double sweep = 4.0 * Math.Atan(Math.Abs(s.Bulge)), chord = Segment.Distance(s.A, s.B);
                    if (sweep < 1e-12 || chord < 1e-12) continue;
                    double radius = chord / (2.0 * Math.Sin(sweep / 2.0));
                    area += Math.Sign(s.Bulge) * radius * radius * (sweep - Math.Sin(sweep)) / 2.0;
                }
                return Math.Abs(area);
            }
        }
    }

    public enum DwgVersion
    {
        Current = 33,
    }

    public partial class Database
    {
        /// <summary>The file the drawing was read from; empty for a new drawing.</summary>
        public string Filename { get; internal set; } = "";

        public void SaveAs(string fileName, DwgVersion version) => SaveAs(fileName);

        /// <summary>ReadDwgFile reads the whole file at once, so the file is already released.</summary>
        public void CloseInput(bool closeFile) { }
    }
}
