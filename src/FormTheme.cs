/*
 * The add-in's shared dark look: the accent colours MessageBoxHelper picks by severity, the header
 * band the settings dialogs put above their rows, and a pass that darkens a finished form. The
 * colours belong to the slate family the other windows use (MainForm, UpdateForm, CommandPanel).
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace App
{
    public static class FormTheme
    {
        public static readonly Color PrimaryColor = Color.FromArgb(2, 132, 199);
        public static readonly Color DangerColor = Color.FromArgb(225, 29, 72);
        public static readonly Color WarningColor = Color.FromArgb(217, 119, 6);
        public static readonly Color SuccessColor = Color.FromArgb(16, 185, 129);
        /// <summary>Header bands, here and in MessageBoxHelper.</summary>
        public static readonly Color PanelBackColor = Color.FromArgb(15, 23, 42);
        /// <summary>Inputs, buttons and bordered panels on the form body.</summary>
        public static readonly Color ControlBackColor = Color.FromArgb(30, 41, 59);
        static readonly Color BodyBackColor = Color.FromArgb(22, 30, 46);
        static readonly Color BorderColor = Color.FromArgb(71, 85, 105);
        static readonly Color SubtitleColor = Color.FromArgb(148, 163, 184);

        /// <summary>
        /// Docks a band of the given height to the top of the form: the icon glyph on the left,
        /// the title and a smaller subtitle beside it, and a 4-pixel accent stripe along the top
        /// edge as in MessageBoxHelper. The forms call it before adding their rows, which start
        /// just below the band.
        /// </summary>
        public static Panel CreateHeaderPanel(Form form, string title, string subtitle, string icon, int height)
        {
            Panel header = new Panel { Dock = DockStyle.Top, Height = height, BackColor = PanelBackColor, ForeColor = Color.White };
            header.Paint += (sender, e) =>
            {
                using (SolidBrush stripe = new SolidBrush(PrimaryColor))
                    e.Graphics.FillRectangle(stripe, 0, 0, header.Width, 4);
            };
            int textTop = (height - 42) / 2 + 2;
            header.Controls.Add(new Label { Text = icon, UseMnemonic = false, Font = new Font(Resources.Strings.G(), 16f, FontStyle.Bold), ForeColor = PrimaryColor, BackColor = PanelBackColor, TextAlign = ContentAlignment.MiddleCenter, Bounds = new Rectangle(12, textTop, 40, 40) });
            header.Controls.Add(new Label { Text = title, UseMnemonic = false, AutoEllipsis = true, Font = new Font(Resources.Strings.G(), 11f, FontStyle.Bold), ForeColor = Color.White, BackColor = PanelBackColor, Bounds = new Rectangle(60, textTop, form.ClientSize.Width - 72, 22) });
            header.Controls.Add(new Label { Text = subtitle, UseMnemonic = false, AutoEllipsis = true, Font = new Font(Resources.Strings.G(), 8.5f), ForeColor = SubtitleColor, BackColor = PanelBackColor, Bounds = new Rectangle(60, textTop + 22, form.ClientSize.Width - 72, 18) });
            form.Controls.Add(header);
            return header;
        }

        /// <summary>
        /// Darkens every control of the form that still has the system colours it was created
        /// with. A colour the form set itself is not a system colour and stays, as does a colour
        /// inherited from such a parent. The decisions are taken for the whole tree before
        /// anything is painted, because a child that inherits from a freshly painted parent would
        /// no longer look untouched.
        /// </summary>
        public static void ApplyDarkTheme(Form form)
        {
            List<Control> all = new List<Control>();
            Collect(form, all);
            List<bool> backs = all.ConvertAll(c => c.BackColor.IsSystemColor);
            List<bool> fores = all.ConvertAll(c => c.ForeColor.IsSystemColor);
            for (int i = 0; i < all.Count; i++)
            {
                Control c = all[i];
                // Labels, check boxes, group boxes and panels are left to show their parent's
                // colour; only surfaces of their own get one.
                bool input = c is TextBoxBase || c is ComboBox || c is ListBox || c is UpDownBase || c is ButtonBase && !(c is CheckBox || c is RadioButton);
                if (backs[i] && (c is Form || input))
                    c.BackColor = c is Form ? BodyBackColor : ControlBackColor;
                if (fores[i])
                    c.ForeColor = Color.White;
                if (backs[i] && c is Button button)
                {
                    button.FlatStyle = FlatStyle.Flat;
                    button.FlatAppearance.BorderColor = BorderColor;
                }
            }
        }

        static void Collect(Control parent, List<Control> all)
        {
            all.Add(parent);
            foreach (Control child in parent.Controls)
                Collect(child, all);
        }
    }
}
