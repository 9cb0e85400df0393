/*
 * Small conversion and line tools on the active drawing, reached from commands XD, MP, CT, DB,
 * CC, MR, CV, ZZ, RS and RV. Each entry point prompts through the Editor, works inside one
 * transaction under a document lock, writes its result to the command line and ends without a
 * word when a prompt is cancelled. The line tools draw on the layer that CC stores under the
 * per-user settings key; the helpers at the end are shared with QuickDrawTool, ExcelExport,
 * MergeTool, PageNumberTool and LayoutAssistantForm.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Microsoft.Win32;

namespace App
{
    public static class ConvertTools
    {
        private const string SettingsKeyPath = "Software\\VB and VBA Program Settings\\MyMacro\\Settings";
        /// <summary>Registry value holding the layer CC chose for the MR, CV and ZZ lines.</summary>
        internal const string LineLayerValue = "LopDuongVe";

        /// <summary>XD (explode): turns each selected polyline of straight segments into separate lines.</summary>
        public static void RunXd()
        {
            int count = 0;
            if (!ForSelected("\nChọn polyline cần phá thành line: ", "LWPOLYLINE", (tr, space, ent) =>
            {
                Polyline pl = (Polyline)ent;
                int n = pl.NumberOfVertices, segments = pl.Closed ? n : n - 1;
                for (int i = 0; i < segments; i++) if (pl.GetBulgeAt(i) != 0) return;
                for (int i = 0; i < segments; i++)
                    AddEntity(tr, space, new Line(Point(pl.GetPoint2dAt(i)), Point(pl.GetPoint2dAt((i + 1) % n))), pl.Layer);
                pl.UpgradeOpen();
                pl.Erase(true);
                count++;
            })) return;
            Message(string.Format("\nĐã phá {0} polyline thành line.", count));
        }

        /// <summary>MP (Command_M2): reports the area of the selected closed polylines in square metres, the drawing being in millimetres.</summary>
        public static void RunMp()
        {
            double area = 0; int count = 0;
            if (!ForSelected("\nChọn polyline kín để tính diện tích: ", "LWPOLYLINE", (tr, space, ent) =>
            {
                Polyline pl = (Polyline)ent;
                if (!pl.Closed) return;
                area += pl.Area; count++;
            })) return;
            Message(string.Format(CultureInfo.InvariantCulture, "\nDiện tích {0} polyline kín: {1:0.###} m2", count, area / 1e6));
        }

        /// <summary>CT (cộng text): adds up the numbers written in the selected texts and reports the total.</summary>
        public static void RunCt()
        {
            double sum = 0; int count = 0;
            if (!ForSelected("\nChọn các text số cần cộng: ", "TEXT", (tr, space, ent) =>
            {
                if (double.TryParse(((DBText)ent).TextString.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double v)) { sum += v; count++; }
            })) return;
            Message(string.Format(CultureInfo.InvariantCulture, "\nTổng {0} text số: {1}", count, sum));
        }

        /// <summary>DB (đếm block): counts the selected block references by block name and reports each count.</summary>
        public static void RunDb()
        {
            SortedDictionary<string, int> counts = new SortedDictionary<string, int>();
            if (!ForSelected("\nChọn các block cần đếm: ", "INSERT", (tr, space, ent) =>
            {
                string name = ((BlockReference)ent).Name;
                counts[name] = counts.TryGetValue(name, out int n) ? n + 1 : 1;
            })) return;
            Message(string.Concat(counts.Select(c => string.Format("\n{0}: {1}", c.Key, c.Value))));
        }

        /// <summary>CC: the line settings dialog (LI = line) that picks, from the drawing's layers, the layer MR, CV and ZZ draw on.</summary>
        public static void ShowLIDialog()
        {
            try
            {
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                if (doc == null) return;
                using (Form form = new Form())
                {
                    BlockInsertForm.SetUpDialog(form, Resources.Strings.LineLayerDialogTitle(), Resources.Strings.LineLayerDialogSubtitle(), 170);
                    ComboBox layers = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Bounds = new Rectangle(20, 80, 370, 26) };
                    layers.Items.AddRange(LayerNames(doc.Database).ToArray());
                    layers.SelectedItem = Setting(LineLayerValue, "0");
                    if (layers.SelectedIndex < 0 && layers.Items.Count > 0) layers.SelectedIndex = 0;
                    Button ok = new Button { Text = Resources.Strings.SaveButtonText, DialogResult = DialogResult.OK, Bounds = new Rectangle(180, 120, 100, 34) };
                    Button cancel = new Button { Text = Resources.Strings.CancelButton(), DialogResult = DialogResult.Cancel, Bounds = new Rectangle(290, 120, 100, 34) };
                    form.Controls.AddRange(new Control[] { layers, ok, cancel });
                    form.AcceptButton = ok; form.CancelButton = cancel;
                    FormTheme.ApplyDarkTheme(form);
                    if (Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(form) == DialogResult.OK && layers.SelectedItem != null)
                        Remember(LineLayerValue, layers.SelectedItem.ToString());
                }
            }
            catch { }
        }

        /// <summary>MR (automatic): joins the selected block references with lines, each to the nearest one not yet joined.</summary>
        public static void DrawLines()
        {
            List<Point3d> points = new List<Point3d>();
            if (!ForSelected("\nChọn các block cần nối: ", "INSERT", (tr, space, ent) => points.Add(((BlockReference)ent).Position))) return;
            List<Point3d> chain = new List<Point3d>();
            while (points.Count > 0)
            {
                int k = chain.Count == 0 ? 0 : Enumerable.Range(0, points.Count).OrderBy(i => Distance(points[i], chain[chain.Count - 1])).First();
                chain.Add(points[k]);
                points.RemoveAt(k);
            }
            DrawChain(chain);
        }

        /// <summary>CV (manual): draws lines through the points the user picks, until Enter.</summary>
        public static void DrawLinesManual()
        {
            DrawChain(PickPoints("\nĐiểm đầu: ", "\nĐiểm tiếp theo <Enter để kết thúc>: ", int.MaxValue, false));
        }

        /// <summary>ZZ (draft-assisted): like CV, with each picked point pulled square to the previous one, as Ortho does.</summary>
        public static void DrawLinesDraftAssisted()
        {
            DrawChain(PickPoints("\nĐiểm đầu: ", "\nĐiểm tiếp theo <Enter để kết thúc>: ", int.MaxValue, true));
        }

        /// <summary>RS: resets the style of every layer, as left by merging, to the plain one: colour 7 (white) and linetype Continuous.</summary>
        public static void ResetMergeLayerStyles()
        {
            int count = 0;
            if (!Modify((tr, db) =>
            {
                ObjectId continuous = ((LinetypeTable)tr.GetObject(db.LinetypeTableId, OpenMode.ForRead))["Continuous"];
                foreach (ObjectId id in (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead))
                {
                    LayerTableRecord layer = (LayerTableRecord)tr.GetObject(id, OpenMode.ForWrite);
                    layer.Color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, 7);
                    layer.LinetypeObjectId = continuous;
                    count++;
                }
            })) return;
            Message(string.Format("\nĐã đặt lại kiểu của {0} layer.", count));
        }

        /// <summary>RV: sets the colour and linetype of every entity in model space back to ByLayer, so the view shows each line as its layer says.</summary>
        public static void ResetLineByLayerView()
        {
            int count = 0;
            if (!Modify((tr, db) =>
            {
                foreach (ObjectId id in ModelSpace(tr, db))
                {
                    Entity ent = (Entity)tr.GetObject(id, OpenMode.ForWrite);
                    ent.ColorIndex = 256;
                    ent.Linetype = "ByLayer";
                    count++;
                }
            })) return;
            Message(string.Format("\nĐã đặt {0} đối tượng về ByLayer.", count));
        }

        /// <summary>Draws a line between each pair of neighbouring points on the layer CC chose; fewer than two points draw nothing.</summary>
        private static void DrawChain(List<Point3d> points)
        {
            if (points == null || points.Count < 2) return;
            string layer = Setting(LineLayerValue, "0");
            if (Modify((tr, db) =>
            {
                if (!((LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead)).Has(layer)) layer = "0";
                BlockTableRecord space = ModelSpace(tr, db);
                for (int i = 1; i < points.Count; i++) AddEntity(tr, space, new Line(points[i - 1], points[i]), layer);
            }))
                Message(string.Format("\nĐã vẽ {0} line.", points.Count - 1));
        }

        // ---- Helpers shared by the back-ends ----

        private static Document ActiveDocument => Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

        internal static void Message(string text)
        {
            Document doc = ActiveDocument;
            if (doc != null) doc.Editor.WriteMessage(text);
        }

        /// <summary>
        /// Runs change inside one committed transaction under a document lock. Returns false when
        /// there is no drawing or the change threw; the transaction is then discarded.
        /// </summary>
        internal static bool Modify(Action<Transaction, Database> change)
        {
            Document doc = ActiveDocument;
            if (doc == null) return false;
            try
            {
                LicenseManager.RecordToolUse();
                using (doc.LockDocument())
                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    change(tr, doc.Database);
                    tr.Commit();
                }
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Asks for a selection filtered to one DXF name (null: any entity) and hands each selected
        /// entity, opened for read (as objects on locked layers allow), to action. False when the
        /// prompt was cancelled or empty.
        /// </summary>
        internal static bool ForSelected(string prompt, string dxfName, Action<Transaction, BlockTableRecord, Entity> action)
        {
            ObjectId[] ids = Select(prompt, dxfName);
            return ids != null && Modify((tr, db) =>
            {
                BlockTableRecord space = ModelSpace(tr, db);
                foreach (ObjectId id in ids) action(tr, space, (Entity)tr.GetObject(id, OpenMode.ForRead));
            });
        }

        internal static ObjectId[] Select(string prompt, string dxfName)
        {
            Document doc = ActiveDocument;
            if (doc == null) return null;
            SelectionFilter filter = dxfName == null ? null : new SelectionFilter(new[] { new TypedValue((int)DxfCode.Start, dxfName) });
            PromptSelectionResult res = doc.Editor.GetSelection(new PromptSelectionOptions { MessageForAdding = prompt }, filter);
            return res.Status == PromptStatus.OK && res.Value.Count > 0 ? res.Value.GetObjectIds() : null;
        }

        /// <summary>
        /// Picks up to max points, each after the first rubber-banded from the one before; Enter
        /// ends the list. With ortho the point keeps only its larger offset from the previous one.
        /// Null when a prompt is cancelled.
        /// </summary>
        internal static List<Point3d> PickPoints(string first, string next, int max, bool ortho)
        {
            Document doc = ActiveDocument;
            if (doc == null) return null;
            List<Point3d> points = new List<Point3d>();
            while (points.Count < max)
            {
                PromptPointOptions opts = new PromptPointOptions(points.Count == 0 ? first : next) { AllowNone = points.Count > 0 };
                if (points.Count > 0) { opts.UseBasePoint = true; opts.BasePoint = points[points.Count - 1]; }
                PromptPointResult res = doc.Editor.GetPoint(opts);
                if (res.Status == PromptStatus.None) break;
                if (res.Status != PromptStatus.OK) return null;
                Point3d p = res.Value;
                if (ortho && points.Count > 0)
                {
                    Point3d last = points[points.Count - 1];
                    p = Math.Abs(p.X - last.X) >= Math.Abs(p.Y - last.Y) ? new Point3d(p.X, last.Y, last.Z) : new Point3d(last.X, p.Y, last.Z);
                }
                points.Add(p);
            }
            return points;
        }

        internal static BlockTableRecord ModelSpace(Transaction tr, Database db)
        {
            BlockTable blockTable = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
            return (BlockTableRecord)tr.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
        }

        internal static Point3d Point(Point2d p) => new Point3d(p.X, p.Y, 0);

        internal static double Distance(Point3d a, Point3d b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

        /// <summary>Appends a new entity to space; a null layer leaves the drawing's current one.</summary>
        internal static void AddEntity(Transaction tr, BlockTableRecord space, Entity entity, string layer)
        {
            if (layer != null) entity.Layer = layer;
            space.AppendEntity(entity);
            tr.AddNewlyCreatedDBObject(entity, true);
        }

        internal static List<string> LayerNames(Database db)
        {
            List<string> names = new List<string>();
            using (Transaction tr = db.TransactionManager.StartTransaction())
                foreach (ObjectId id in (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead))
                    names.Add(((LayerTableRecord)tr.GetObject(id, OpenMode.ForRead)).Name);
            return names;
        }

        /// <summary>A string value under the settings key, or fallback when it is missing or unreadable.</summary>
        internal static string Setting(string name, string fallback)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsKeyPath))
                    return key == null ? fallback : Convert.ToString(key.GetValue(name, fallback));
            }
            catch { return fallback; }
        }

        internal static void Remember(string name, string value)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKeyPath))
                    key.SetValue(name, value);
            }
            catch { }
        }
    }
}
