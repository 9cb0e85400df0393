/*
 * Quick wall drawing behind DQ, CB and DX. The user gives the wall thickness (the last one used,
 * kept under the per-user settings key, is the default) and picks the wall's points; each wall
 * run is drawn as its two faces, two polylines half the thickness either side of the picked line,
 * meeting at mitred corners, in the active drawing or, for CB, in each listed drawing file, which
 * is saved. A cancelled prompt ends the command without drawing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace App
{
    public static class QuickDrawTool
    {
        /// <summary>Registry value holding the last wall thickness.</summary>
        private const string ThicknessValue = "DoDayTuong";

        /// <summary>DQ (quick draw): draws a run of walls through the picked points as the two faces of each wall.</summary>
        public static void Run()
        {
            DrawWalls(int.MaxValue);
        }

        /// <summary>DX (single wall): the same for one wall between two picked points.</summary>
        public static void RunSingleWall()
        {
            DrawWalls(2);
        }

        /// <summary>CB (multi-file): draws the picked wall run into each listed drawing file and saves it there.</summary>
        public static void RunMultiFile()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            PromptResult files = doc.Editor.GetString(new PromptStringOptions("\nCác tệp bản vẽ cần vẽ tường (ngăn cách bởi dấu ;): ") { AllowSpaces = true });
            if (files.Status != PromptStatus.OK) return;
            List<Point3d> points = PromptWall(int.MaxValue, out double thickness);
            if (points == null) return;
            int done = 0;
            foreach (string path in files.StringResult.Split(';').Select(f => f.Trim()).Where(f => f.Length > 0))
            {
                try
                {
                    using (Database db = new Database(false, true))
                    {
                        db.ReadDwgFile(path, FileShare.ReadWrite, false, null);
                        // Releases the file, so the drawing can be saved over it.
                        db.CloseInput(true);
                        using (Transaction tr = db.TransactionManager.StartTransaction())
                        {
                            AddFaces(tr, ConvertTools.ModelSpace(tr, db), points, thickness);
                            tr.Commit();
                        }
                        db.SaveAs(path, DwgVersion.Current);
                    }
                    done++;
                }
                catch
                {
                    doc.Editor.WriteMessage("\nKhông vẽ được vào tệp: " + path);
                }
            }
            doc.Editor.WriteMessage(string.Format("\nĐã vẽ tường vào {0} tệp.", done));
        }

        private static void DrawWalls(int maxPoints)
        {
            List<Point3d> points = PromptWall(maxPoints, out double thickness);
            if (points != null && ConvertTools.Modify((tr, db) => AddFaces(tr, ConvertTools.ModelSpace(tr, db), points, thickness)))
                ConvertTools.Message(string.Format("\nĐã vẽ {0} đoạn tường.", points.Count - 1));
        }

        /// <summary>
        /// Asks for the thickness, then up to maxPoints wall points; null when a prompt is
        /// cancelled or fewer than two points were picked. The thickness is kept once both prompts
        /// succeed.
        /// </summary>
        private static List<Point3d> PromptWall(int maxPoints, out double thickness)
        {
            thickness = 0;
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return null;
            double last = double.TryParse(ConvertTools.Setting(ThicknessValue, "200"), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) && v > 0 ? v : 200.0;
            PromptDoubleResult res = doc.Editor.GetDouble(new PromptDoubleOptions("\nĐộ dày tường: ") { AllowNegative = false, AllowZero = false, DefaultValue = last, UseDefaultValue = true });
            if (res.Status != PromptStatus.OK) return null;
            List<Point3d> points = ConvertTools.PickPoints("\nĐiểm đầu tường: ", "\nĐiểm tiếp theo <Enter để kết thúc>: ", maxPoints, false);
            if (points == null || points.Count < 2) return null;
            thickness = res.Value;
            ConvertTools.Remember(ThicknessValue, thickness.ToString(CultureInfo.InvariantCulture));
            return points;
        }

        /// <summary>
        /// Appends the two faces. At each point the face corner is the mitre of the unit normals of
        /// the segments before and after it (the one segment's normal at the ends), which is where
        /// the two offset segments meet.
        /// </summary>
        private static void AddFaces(Transaction tr, BlockTableRecord space, List<Point3d> points, double thickness)
        {
            foreach (int side in new[] { 1, -1 })
            {
                Polyline face = new Polyline();
                for (int i = 0; i < points.Count; i++)
                {
                    double[] a = Normal(points, Math.Max(i - 1, 0)), b = Normal(points, Math.Min(i, points.Count - 2));
                    double k = side * thickness / 2.0 / Math.Max(1.0 + a[0] * b[0] + a[1] * b[1], 1e-9);
                    face.AddVertexAt(i, new Point2d(points[i].X + k * (a[0] + b[0]), points[i].Y + k * (a[1] + b[1])), 0.0, 0.0, 0.0);
                }
                ConvertTools.AddEntity(tr, space, face, null);
            }
        }

        /// <summary>Unit left normal of segment i; zero for a segment of no length.</summary>
        private static double[] Normal(List<Point3d> points, int i)
        {
            double dx = points[i + 1].X - points[i].X, dy = points[i + 1].Y - points[i].Y, length = Math.Sqrt(dx * dx + dy * dy);
            return length == 0 ? new[] { 0.0, 0.0 } : new[] { -dy / length, dx / length };
        }
    }
}
