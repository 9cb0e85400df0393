/*
 * The tool beside the batch plot (command browser row MP(), toolbar button under batch plot):
 * numbers the selected plot frames, block references or polylines, in the batch plot's page
 * order: rows of frames from the top, each row left to right, a frame whose middle lies below the
 * lowest bottom of the row so far starting the next row. Each frame gets its number as a text
 * just inside its lower-right corner, where the batch plot reads a frame's page tag, a thirtieth
 * of the frame's height tall.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace App
{
    public static class PageNumberTool
    {
        /// <summary>Numbers the selected plot frames 1, 2, ... in page order.</summary>
        public static void Run()
        {
            ObjectId[] ids = ConvertTools.Select("\nChọn các khung in cần đánh số trang: ", null);
            if (ids == null) return;
            int count = 0;
            if (!ConvertTools.Modify((tr, db) =>
            {
                List<Extents3d> frames = ids.Select(id => tr.GetObject(id, OpenMode.ForRead)).Where(o => o is BlockReference || o is Polyline)
                    .Select(o => ((Entity)o).GeometricExtents).OrderByDescending(e => e.MinPoint.Y + e.MaxPoint.Y).ToList();
                BlockTableRecord space = ConvertTools.ModelSpace(tr, db);
                for (int first = 0; first < frames.Count;)
                {
                    int next = first + 1;
                    for (double bottom = frames[first].MinPoint.Y; next < frames.Count && (frames[next].MinPoint.Y + frames[next].MaxPoint.Y) / 2.0 >= bottom; next++)
                        bottom = Math.Min(bottom, frames[next].MinPoint.Y);
                    foreach (Extents3d frame in frames.GetRange(first, next - first).OrderBy(f => f.MinPoint.X))
                    {
                        string number = (++count).ToString();
                        double height = (frame.MaxPoint.Y - frame.MinPoint.Y) / 30.0;
                        DBText text = new DBText { TextString = number, Height = height, Position = new Point3d(frame.MaxPoint.X - height * (number.Length + 1), frame.MinPoint.Y + height, 0) };
                        ConvertTools.AddEntity(tr, space, text, null);
                    }
                    first = next;
                }
            })) return;
            ConvertTools.Message(string.Format("\nĐã đánh số {0} khung in.", count));
        }
    }
}
