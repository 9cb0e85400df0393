// Stand-in (not AutoCAD): the palette set of Autodesk.AutoCAD.Windows that the add-in's
// PalettePanel uses. AutoCAD docks palette sets into its own frame; here a palette set is a tool
// window shown through the host's modeless path, placed along the screen edge it is docked to.

using System;
using System.Drawing;
using System.Windows.Forms;

namespace Autodesk.AutoCAD.Windows
{
    [Flags]
    public enum DockSides { None = 0, Left = 0x1000, Right = 0x2000, Top = 0x4000, Bottom = 0x8000 }

    public partial class Palette
    {
        internal Palette(string name) { Name = name; }
        public string Name { get; }
    }

    public partial class PaletteSet
    {
        readonly Form window;
        DockSides dock;

        public PaletteSet(string name, Guid toolId)
        {
            Name = name;
            window = new Form { Text = name, FormBorderStyle = FormBorderStyle.SizableToolWindow, ShowInTaskbar = false, StartPosition = FormStartPosition.Manual, Size = new Size(250, 600) };
            // A palette set's close button hides it; the set lives as long as the session.
            window.FormClosing += (sender, e) => { if (e.CloseReason == CloseReason.UserClosing) { e.Cancel = true; window.Hide(); } };
        }

        public string Name { get; }
        public DockSides DockEnabled { get; set; } = DockSides.Left | DockSides.Right | DockSides.Top | DockSides.Bottom;
        public Size MinimumSize { get => window.MinimumSize; set => window.MinimumSize = value; }
        public Size Size { get => window.Size; set => window.Size = value; }

        /// <summary>Adds a palette; its control fills the set's window.</summary>
        public Palette Add(string name, Control control)
        {
            control.Dock = DockStyle.Fill;
            window.Controls.Add(control);
            return new Palette(name);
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
                if (value == DockSides.Left || value == DockSides.Right)
                    window.Bounds = new Rectangle(value == DockSides.Left ? area.Left : area.Right - window.Width, area.Top, window.Width, area.Height);
                else if (value == DockSides.Top || value == DockSides.Bottom)
                    window.Bounds = new Rectangle(area.Left, value == DockSides.Top ? area.Top : area.Bottom - window.Height, area.Width, window.Height);
            }
        }
    }
}
