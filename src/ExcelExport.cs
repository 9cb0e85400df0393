/*
 * EE: lists the selected objects in a CSV file that Excel opens (UTF-8 with a byte order mark, so
 * Vietnamese text survives), one row per object: type, layer, block name or text, and length for
 * curves. The file goes beside the drawing, named after it; a drawing never saved writes
 * DrawAuto.csv in the user's Documents folder. The command line says where the file went.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace App
{
    public static class ExcelExport
    {
        /// <summary>EE (Excel export): writes the selected objects as rows of a CSV file beside the drawing.</summary>
        public static void Run()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            List<string> rows = new List<string> { "Loại,Layer,Tên block / nội dung,Chiều dài" };
            if (!ConvertTools.ForSelected("\nChọn các đối tượng cần xuất ra Excel: ", null, (tr, space, ent) =>
            {
                Curve curve = ent as Curve;
                string[] cells = { ent.GetType().Name, ent.Layer, (ent as BlockReference)?.Name ?? (ent as DBText)?.TextString ?? "", curve == null ? "" : curve.GetDistanceAtParameter(curve.EndParam).ToString("0.###", CultureInfo.InvariantCulture) };
                rows.Add(string.Join(",", cells.Select(Cell)));
            })) return;
            string drawing = doc.Database.Filename;
            // A drawing never saved has no file name, or in AutoCAD that of its template.
            string path = string.IsNullOrEmpty(drawing) || drawing.EndsWith(".dwt", StringComparison.OrdinalIgnoreCase)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "DrawAuto.csv")
                : Path.ChangeExtension(drawing, ".csv");
            try
            {
                File.WriteAllLines(path, rows, new UTF8Encoding(true));
                doc.Editor.WriteMessage(string.Format("\nĐã xuất {0} đối tượng ra tệp: {1}", rows.Count - 1, path));
            }
            catch (Exception ex)
            {
                doc.Editor.WriteMessage("\nKhông ghi được tệp " + path + ": " + ex.Message);
            }
        }

        /// <summary>Quotes a cell holding a comma, quote or line break, doubling its quotes.</summary>
        private static string Cell(string value)
        {
            value = value ?? "";
            return value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
