// Stand-in (not AutoCAD): the palette set of Autodesk.AutoCAD.Windows that the add-in's
// PalettePanel uses. AutoCAD docks palette sets into its own frame; here a palette set is a tool
// window shown through the host's modeless path, placed along the screen edge it is docked to.

using System;
using System.Drawing;
using System.Windows.Forms;

namespace Autodesk.AutoCAD.Windows
{
    [Flags]
    public enum DockSides { None = 0, Left = 0x1000, Right = 0x2000 }

    public partial class Palette
    {
        internal Palette() { }
    }

    public partial class PaletteSet
    {
        readonly Form window;
        DockSides dock;

        public PaletteSet(string name, Guid toolId)
        {
            window = new Form { Text = name, FormBorderStyle = FormBorderStyle.SizableToolWindow, ShowInTaskbar = false, StartPosition = FormStartPosition.Manual, Size = new Size(250, 600) };
            // A palette set's close button hides it; the set lives as long as the session.
            window.FormClosing += (sender, e) => { if (e.CloseReason == CloseReason.UserClosing) { e.Cancel = true; window.Hide(); } };
        }

        public DockSides DockEnabled { get; set; } = DockSides.Left | DockSides.Right;
        public Size MinimumSize { get => window.MinimumSize; set => window.MinimumSize = value; }

        /// <summary>Adds a palette; its control fills the set's window.</summary>
        public Palette Add(string name, Control control)
        {
            control.Dock = DockStyle.Fill;
            window.Controls.Add(control);
            return new Palette();
        }

        public bool Visible
        {
            get => window.Visible;
            set
            {
                if (!value) window.Hide();
                else if (!window.Visible) Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(window);
            }
        }

        /// <summary>Docking to a side the set does not allow is refused, as in AutoCAD.</summary>
        public DockSides Dock
        {
            get => dock;
            set
            {
                if (value != DockSides.None && (DockEnabled & value) == 0)
                    throw new ArgumentException("Docking to " + value + " is not enabled.");
                dock = value;
                Rectangle area = Screen.PrimaryScreen.WorkingArea;
                if (value != DockSides.None)
                    window.Bounds = new Rectangle(value == DockSides.Left ? area.Left : area.Right - window.Width, area.Top, window.Width, area.Height);
            }
        }
    }
}
