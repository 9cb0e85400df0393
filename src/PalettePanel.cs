/*
 * The docked variant of the toolbar (commands DA and TOOLBAR, through ToolbarForm.OpenPanel): one
 * CommandPanel in an AutoCAD palette set, docked to the left edge of the drawing area. DA_FLOAT
 * shows the same panel in the floating ToolbarForm instead.
 */
using System;
using System.Drawing;
using Autodesk.AutoCAD.Windows;

namespace App
{
    public static class PalettePanel
    {
        /// <summary>
        /// AutoCAD keeps a palette set's size and docking between sessions under this id, so it
        /// must stay the same from one version to the next.
        /// </summary>
        static readonly Guid PaletteId = new Guid("0e48c4ce-20d2-40d6-b6cc-fb42b58a16ab");
        /// <summary>
        /// Built once. Closing a palette set only hides it, so later calls show the same one.
        /// </summary>
        static PaletteSet palette;

        /// <summary>
        /// Shows the palette, creating it on first use; failures are swallowed like those of
        /// ToolbarForm.ShowOrActivate.
        /// </summary>
        public static void Show()
        {
            try
            {
                if (palette == null)
                {
                    palette = new PaletteSet(Resources.Strings.TH(), PaletteId);
                    palette.MinimumSize = new Size(250, 400);
                    palette.Add(Resources.Strings.TH(), new CommandPanel());
                    palette.DockEnabled = DockSides.Left | DockSides.Right;
                    palette.Dock = DockSides.Left;
                }
                palette.Visible = true;
            }
            catch
            {
            }
        }
    }
}
