/*
 * The layout assistant palette (AI, the toolbar's mB() button): a small tool window that lays
 * out equipment on the active drawing by itself, calling no outside service. The user sets the
 * spacing, presses the button, picks a block reference and two corners of an area, and copies of
 * that block fill the area in a grid, spacing apart, the first one half a spacing in from the
 * lower-left corner. The spacing is kept under the per-user settings key.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace App
{
    public class LayoutAssistantForm : Form
    {
        private const string SpacingValue = "KhoangCachBoTri";
        /// <summary>The one palette; replaced when the user has closed it.</summary>
        private static LayoutAssistantForm palette;
        private TextBox spacingTextBox;

        /// <summary>Shows the palette modeless, or raises it when it is already open.</summary>
        public static void OpenPalette()
        {
            try
            {
                if (palette == null || palette.IsDisposed) palette = new LayoutAssistantForm();
                if (palette.Visible) palette.BringToFront();
                else Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(palette);
            }
            catch { }
        }

        public LayoutAssistantForm()
        {
            BlockInsertForm.SetUpDialog(this, Resources.Strings.LayoutAssistantTitle(), Resources.Strings.LayoutAssistantSubtitle(), 160);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Controls.Add(new Label { Text = Resources.Strings.LayoutSpacingLabel(), Bounds = new Rectangle(20, 83, 120, 24) });
            spacingTextBox = new TextBox { Text = ConvertTools.Setting(SpacingValue, "3000"), Bounds = new Rectangle(145, 80, 245, 26) };
            Controls.Add(spacingTextBox);
            Button layOutButton = new Button { Text = Resources.Strings.LayoutRunButton(), Bounds = new Rectangle(240, 115, 150, 34) };
            layOutButton.Click += OnLayOutClick;
            Controls.Add(layOutButton);
            FormTheme.ApplyDarkTheme(this);
        }

        private void OnLayOutClick(object sender, EventArgs e)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            if (!double.TryParse(spacingTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double spacing) || spacing <= 0)
            {
                MessageBoxHelper.Show(Resources.Strings.LayoutSpacingInvalid(), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            PromptEntityOptions options = new PromptEntityOptions("\nChọn block cần bố trí: ");
            options.SetRejectMessage("\nHãy chọn một block.");
            options.AddAllowedClass(typeof(BlockReference), true);
            PromptEntityResult block = doc.Editor.GetEntity(options);
            if (block.Status != PromptStatus.OK) return;
            var corners = ConvertTools.PickPoints("\nGóc thứ nhất của vùng bố trí: ", "\nGóc đối diện: ", 2, false);
            if (corners == null || corners.Count < 2) return;
            ConvertTools.Remember(SpacingValue, spacingTextBox.Text);
            int count = 0;
            if (!ConvertTools.Modify((tr, db) =>
            {
                BlockReference source = (BlockReference)tr.GetObject(block.ObjectId, OpenMode.ForRead);
                BlockTableRecord space = ConvertTools.ModelSpace(tr, db);
                double left = Math.Min(corners[0].X, corners[1].X), right = Math.Max(corners[0].X, corners[1].X);
                double bottom = Math.Min(corners[0].Y, corners[1].Y), top = Math.Max(corners[0].Y, corners[1].Y);
                for (double x = left + spacing / 2.0; x <= right; x += spacing)
                    for (double y = bottom + spacing / 2.0; y <= top; y += spacing, count++)
                        ConvertTools.AddEntity(tr, space, new BlockReference(new Point3d(x, y, 0), source.BlockTableRecord) { Rotation = source.Rotation }, source.Layer);
            })) return;
            ConvertTools.Message(string.Format("\nĐã bố trí {0} block.", count));
        }
    }
}
