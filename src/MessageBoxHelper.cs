/*
 * Builds and shows custom Windows Forms message dialogs, and renders a text summary of a drawing
 * run. Every Show overload funnels into ShowCore. ShowCore uses the caller's icon, or one inferred
 * from keywords in the caption and text. It then builds the dialog with BuildForm and shows it
 * modally over a live owner, the active form or the screen centre. BuildForm picks a colour set,
 * badge and glyph from the severity, sizes the body to the wrapped message, and wires buttons that
 * set DialogResult and close. ReportBuilder stands apart: callers fill its public fields, then
 * Render joins resource format strings into one report, capping each list.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Text;
using System.Collections.Generic;

namespace App
{
    /// <summary>
    /// Holds no state. Every public entry point ends in ShowCore, so a behaviour change for all
    /// overloads belongs there or in BuildForm.
    /// </summary>
    public static class MessageBoxHelper
    {
        #region Our own stylized MessageBox
        // Win10/11 style: colored header strip + accent border + white body card + flat buttons.
        // All methods accept an optional owner (IWin32Window) so dialogs pop CENTERED over AutoCAD
        // instead of the default top-left corner.

        // The header background is kept consistent across all dialogs (not varying by severity);
        // icon + accent border + tint + header badge still differentiate error/warning/info.
        public static DialogResult Show(string text) => ShowCore(null, text, Resources.Strings.kf(), MessageBoxButtons.OK, MessageBoxIcon.Information);

        /// <summary>
        /// Overloads that take no icon infer one from the wording. The text-only variants instead
        /// use a fixed resource caption and always Information, with no inference.
        /// </summary>
        public static DialogResult Show(string text, string caption)
        {
            MessageBoxIcon icon = InferIcon(text, caption);
            return ShowCore(null, text, caption, MessageBoxButtons.OK, icon);
        }

        /// <summary>
        /// The button choice also affects styling. YesNo or YesNoCancel with an inferred
        /// Information icon gets the question look in BuildForm.
        /// </summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons)
        {
            MessageBoxIcon icon = InferIcon(text, caption);
            return ShowCore(null, text, caption, buttons, icon);
        }

        /// <summary>
        /// An explicit icon skips keyword inference entirely, so a message with error wording can
        /// still show as information.
        /// </summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return ShowCore(null, text, caption, buttons, icon);
        }

        /// <summary>
        /// The owner affects only placement and modality, never styling.
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string text) => ShowCore(owner, text, Resources.Strings.kf(), MessageBoxButtons.OK, MessageBoxIcon.Information);

        public static DialogResult Show(IWin32Window owner, string text, string caption)
        {
            MessageBoxIcon icon = InferIcon(text, caption);
            return ShowCore(owner, text, caption, MessageBoxButtons.OK, icon);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons)
        {
            MessageBoxIcon icon = InferIcon(text, caption);
            return ShowCore(owner, text, caption, buttons, icon);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return ShowCore(owner, text, caption, buttons, icon);
        }

        // Infer severity from caption/message text when the caller didn't pass an explicit icon.
        private static MessageBoxIcon InferIcon(string text, string caption)
        {
            // A null caption or text is replaced by a resource string before concatenation, and a
            // resource separator sits between the two parts. Lower-casing with the invariant
            // culture makes the keyword checks below case-insensitive.
            string combined = ((caption ?? Resources.Strings.E()) + Resources.Strings.fo() + (text ?? Resources.Strings.E())).ToLowerInvariant();
            // Error keywords are tested before warning keywords, so text matching both lists is
            // treated as an error. Matches are plain substrings, so a keyword inside a longer word
            // also counts.
            if (combined.Contains(Resources.Strings.kG()) || combined.Contains(Resources.Strings.kg()) || combined.Contains(Resources.Strings.kH()) || combined.Contains(Resources.Strings.kh()))
                return MessageBoxIcon.Error;
            if (combined.Contains(Resources.Strings.kI()) || combined.Contains(Resources.Strings.ki()) || combined.Contains(Resources.Strings.kJ()) || combined.Contains(Resources.Strings.kj()))
                return MessageBoxIcon.Warning;
            // With no keyword hit the icon is Information. The success look is decided later in
            // BuildForm from the same text.
            return MessageBoxIcon.Information;
        }

        private static DialogResult ShowCore(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            try
            {
                // The using disposes the form and its controls after ShowDialog returns, which
                // WinForms does not do for modal forms on its own.
                using (Form dialog = BuildForm(text, caption, buttons, icon))
                {
                    if (owner != null)
                    {
                        // Only Form owners can be checked for staleness. Any other IWin32Window is
                        // passed straight to ShowDialog.
                        Form ownerForm = owner as Form;
                        if (ownerForm != null && (ownerForm.IsDisposed || !ownerForm.Visible))
                        {
                            // Stale owner handle: CenterParent would push the dialog off the
                            // current drawing. Center on the working screen instead.
                            dialog.StartPosition = FormStartPosition.CenterScreen;
                            return dialog.ShowDialog();
                        }
                        // The form was built with CenterParent, so it centres over this owner.
                        return dialog.ShowDialog(owner);
                    }
                    // With no owner, the active form of this process becomes the owner if it is
                    // still visible and not disposed. Otherwise the dialog centres on the screen.
                    if (Form.ActiveForm != null && Form.ActiveForm.Visible && !Form.ActiveForm.IsDisposed)
                        return dialog.ShowDialog(Form.ActiveForm);
                    dialog.StartPosition = FormStartPosition.CenterScreen;
                    return dialog.ShowDialog();
                }
            }
            catch
            {
                // Any exception from building or showing the custom dialog falls back to the
                // standard MessageBox with the same arguments, so callers still get a
                // DialogResult.
                return MessageBox.Show(text, caption, buttons, icon);
            }
        }

        // Built as a richer WinForms Form (top color stripe, side accent, body card and actual buttons)
        public static Form BuildForm(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // The caller owns the returned Form and must dispose it, as ShowCore does.
            string message = text ?? Resources.Strings.E();
            // A blank or whitespace caption gets a resource default. Any other caption is trimmed
            // before use in both the window text and the header.
            string title = string.IsNullOrWhiteSpace(caption) ? Resources.Strings.kK() : caption.Trim();

            // These defaults are the information look. Each branch below overwrites all six values
            // together, so a new styling value must be set in every branch.
            Color accentColor = FormTheme.PrimaryColor;
            Color badgeColor = Color.FromArgb(12, 74, 110);
            Color borderColor = Color.FromArgb(186, 230, 253);
            Color fillColor = Color.FromArgb(224, 242, 254);
            string badgeText = Resources.Strings.kk();
            string iconText = Resources.Strings.kL();

            // Used only by the success branch, which runs when none of the icon or button cases
            // matched.
            string haystack = (title + Resources.Strings.fo() + message).ToLowerInvariant();
            if (icon == MessageBoxIcon.Hand || icon == MessageBoxIcon.Stop || icon == MessageBoxIcon.Error)
            {
                accentColor = FormTheme.DangerColor;
                badgeColor = Color.FromArgb(136, 19, 55);
                borderColor = Color.FromArgb(254, 205, 211);
                fillColor = Color.FromArgb(255, 228, 230);
                badgeText = Resources.Strings.kl(); iconText = Resources.Strings.kM();
            }
            else if (icon == MessageBoxIcon.Exclamation || icon == MessageBoxIcon.Warning)
            {
                accentColor = FormTheme.WarningColor;
                badgeColor = Color.FromArgb(120, 53, 15);
                borderColor = Color.FromArgb(253, 230, 138);
                fillColor = Color.FromArgb(254, 243, 199);
                badgeText = Resources.Strings.km(); iconText = Resources.Strings.kN();
            }
            else if (icon == MessageBoxIcon.Question || buttons == MessageBoxButtons.YesNo || buttons == MessageBoxButtons.YesNoCancel)
            {
                accentColor = FormTheme.PrimaryColor;
                badgeColor = Color.FromArgb(12, 74, 110);
                borderColor = Color.FromArgb(186, 230, 253);
                fillColor = Color.FromArgb(224, 242, 254);
                badgeText = Resources.Strings.kn(); iconText = Resources.Strings.kO();
            }
            else if (haystack.Contains(Resources.Strings.ko()) || haystack.Contains(Resources.Strings.kP()) || haystack.Contains(Resources.Strings.kp()) || haystack.Contains(Resources.Strings.kQ()) || haystack.Contains(Resources.Strings.kq()))
            {
                accentColor = FormTheme.SuccessColor;
                badgeColor = Color.FromArgb(6, 78, 59);
                borderColor = Color.FromArgb(167, 243, 208);
                fillColor = Color.FromArgb(209, 250, 229);
                badgeText = Resources.Strings.kR(); iconText = Resources.Strings.kr();
            }

            int width = 530;
            // Width of the text column: 530 minus the 16 body margin, the 72 label offset and 30
            // of right slack gives 412 px, the same width given to messageLabel.
            int textWidth = width - 16 - 72 - 30;
            Font messageFont = new Font(Resources.Strings.G(), 9.8f, FontStyle.Regular);
            // Measures the wrapped message at that width with the font the label uses, so the
            // label gets enough height.
            Size textSize = TextRenderer.MeasureText(message, messageFont, new Size(textWidth, 1200), TextFormatFlags.TextBoxControl | TextFormatFlags.WordBreak);
            // The body is at least 68 px tall, with 28 px of padding. A message 40 px tall stays
            // at 68, while one 100 px tall gives 128.
            int bodyHeight = Math.Max(68, textSize.Height + 28);
            int headerHeight = 68;
            int footerHeight = 62;
            // The header, two gaps and footer add 162, so the client area is 162 plus bodyHeight,
            // for example 230 for a short message.
            int totalHeight = headerHeight + 16 + bodyHeight + 16 + footerHeight;

            Form dialog = new Form();
            dialog.Text = Resources.Strings.kS() + title;
            dialog.ClientSize = new Size(width, totalHeight);
            dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
            dialog.StartPosition = FormStartPosition.CenterParent;
            dialog.MaximizeBox = false;
            dialog.MinimizeBox = false;
            dialog.ShowInTaskbar = false;
            // TopMost keeps the dialog above the host window even if focus moves elsewhere.
            dialog.TopMost = true;
            dialog.BackColor = Color.FromArgb(248, 250, 252);
            dialog.Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Regular);

            Panel header = new Panel();
            header.Dock = DockStyle.Top;
            header.Height = headerHeight;
            header.BackColor = FormTheme.PanelBackColor;
            // Paint handlers read accentColor and the other locals when painting. That happens
            // after every assignment in this method, so they see the final severity values.
            header.Paint += (sender, e) =>
            {
                using (SolidBrush stripeBrush = new SolidBrush(accentColor))
                    e.Graphics.FillRectangle(stripeBrush, 0, 0, header.Width, 4);
            };

            Label badge = new Label();
            badge.Text = badgeText;
            badge.Font = new Font(Resources.Strings.G(), 7.5f, FontStyle.Bold);
            badge.ForeColor = Color.White;
            badge.BackColor = badgeColor;
            badge.Padding = new Padding(6, 2, 6, 2);
            badge.Location = new Point(18, 10);
            badge.AutoSize = true;
            // UseMnemonic is off so an ampersand in the text shows literally instead of becoming
            // an underlined access key.
            badge.UseMnemonic = false;
            header.Controls.Add(badge);

            Label titleLabel = new Label();
            titleLabel.Text = title.ToUpperInvariant();
            titleLabel.Font = new Font(Resources.Strings.G(), 11f, FontStyle.Bold);
            titleLabel.ForeColor = Color.White;
            titleLabel.Location = new Point(18, 34);
            titleLabel.Size = new Size(width - 36, 26);
            // Titles wider than width minus 36 (494 px) are cut with an ellipsis rather than
            // wrapped.
            titleLabel.AutoEllipsis = true;
            titleLabel.UseMnemonic = false;
            header.Controls.Add(titleLabel);
            dialog.Controls.Add(header);

            Panel body = new Panel();
            // The body is placed absolutely between the docked header and footer. Its y of 82
            // leaves a 14 px gap below the 68 px header.
            body.Location = new Point(16, headerHeight + 14);
            body.Size = new Size(width - 32, bodyHeight);
            body.BackColor = Color.White;
            body.Paint += (sender, e) =>
            {
                Graphics graphics = e.Graphics;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                using (Pen borderPen = new Pen(borderColor, 1f))
                    graphics.DrawRectangle(borderPen, 0, 0, body.Width - 1, body.Height - 1);
                using (SolidBrush accentBrush = new SolidBrush(accentColor))
                    graphics.FillRectangle(accentBrush, 0, 0, 5, body.Height);
                // The icon circle spans x 18 to 58, left of the message text, which starts at x
                // 72.
                Rectangle iconBounds = new Rectangle(18, 16, 40, 40);
                using (SolidBrush fillBrush = new SolidBrush(fillColor))
                    graphics.FillEllipse(fillBrush, iconBounds);
                using (Pen circlePen = new Pen(accentColor, 1.8f))
                    graphics.DrawEllipse(circlePen, iconBounds);
                using (Font iconFont = new Font(Resources.Strings.G(), 14f, FontStyle.Bold))
                using (SolidBrush iconBrush = new SolidBrush(accentColor))
                {
                    // Centring both ways puts the glyph in the middle of the circle.
                    StringFormat format = new StringFormat();
                    format.Alignment = StringAlignment.Center;
                    format.LineAlignment = StringAlignment.Center;
                    graphics.DrawString(iconText, iconFont, iconBrush, iconBounds, format);
                }
            };

            Label messageLabel = new Label();
            messageLabel.Text = message;
            messageLabel.Font = messageFont;
            messageLabel.ForeColor = Color.FromArgb(15, 23, 42);
            messageLabel.Location = new Point(72, 14);
            // The label is bodyHeight minus 24 tall and starts at y 14, so it ends 10 px above the
            // body's bottom edge.
            messageLabel.Size = new Size(textWidth, bodyHeight - 24);
            messageLabel.UseMnemonic = false;
            body.Controls.Add(messageLabel);
            dialog.Controls.Add(body);

            Panel footer = new Panel();
            footer.Dock = DockStyle.Bottom;
            footer.Height = footerHeight;
            footer.BackColor = Color.FromArgb(241, 245, 249);
            footer.Paint += (sender, e) =>
            {
                using (Pen linePen = new Pen(Color.FromArgb(226, 232, 240), 1f))
                    e.Graphics.DrawLine(linePen, 0, 0, footer.Width, 0);
            };

            Label hint = new Label();
            hint.Text = Resources.Strings.ks();
            hint.Font = new Font(Resources.Strings.G(), 8.5f, FontStyle.Italic);
            hint.ForeColor = Color.FromArgb(100, 116, 139);
            hint.Location = new Point(16, 22);
            hint.AutoSize = true;
            footer.Controls.Add(hint);

            // YesNo gets this two-button layout; YesNoCancel has a Cancel button and is laid out
            // with the other three-result sets further down.
            if (buttons == MessageBoxButtons.YesNo)
            {
                Button yesButton = CreateButton(Resources.Strings.kT(), accentColor, Color.White, 130, 36);
                Button noButton = CreateButton(Resources.Strings.kt(), Color.FromArgb(71, 85, 105), Color.White, 115, 36);
                // The buttons are right-aligned. No starts at 399 and ends at width minus 16
                // (514). Yes sits 10 px to its left, at x 259 for a 130 px button.
                yesButton.Location = new Point(width - 16 - 115 - 10 - 130, 13);
                noButton.Location = new Point(width - 16 - 115, 13);
                yesButton.Click += (sender, e) => { dialog.DialogResult = DialogResult.Yes; dialog.Close(); };
                noButton.Click += (sender, e) => { dialog.DialogResult = DialogResult.No; dialog.Close(); };
                footer.Controls.Add(yesButton);
                footer.Controls.Add(noButton);
                // Enter activates the accent button, and Esc activates the secondary one, which
                // returns No here.
                dialog.AcceptButton = yesButton;
                dialog.CancelButton = noButton;
            }
            else if (buttons == MessageBoxButtons.OKCancel)
            {
                Button okButton = CreateButton(Resources.Strings.kU(), accentColor, Color.White, 125, 36);
                Button cancelButton = CreateButton(Resources.Strings.ku(), Color.FromArgb(71, 85, 105), Color.White, 110, 36);
                // The same right-aligned arithmetic places OK at 269 and Cancel at 404.
                okButton.Location = new Point(width - 16 - 110 - 10 - 125, 13);
                cancelButton.Location = new Point(width - 16 - 110, 13);
                okButton.Click += (sender, e) => { dialog.DialogResult = DialogResult.OK; dialog.Close(); };
                cancelButton.Click += (sender, e) => { dialog.DialogResult = DialogResult.Cancel; dialog.Close(); };
                footer.Controls.Add(okButton);
                footer.Controls.Add(cancelButton);
                dialog.AcceptButton = okButton;
                dialog.CancelButton = cancelButton;
            }
            else if (buttons == MessageBoxButtons.YesNoCancel || buttons == MessageBoxButtons.RetryCancel || buttons == MessageBoxButtons.AbortRetryIgnore)
            {
                // One 110 px button for each result, laid right to left from width minus 16; the
                // first is the accent button. The Cancel button, where there is one, answers Esc.
                (DialogResult Result, string Text)[] choices =
                    buttons == MessageBoxButtons.YesNoCancel ? new[] { (DialogResult.Yes, Resources.Strings.kT()), (DialogResult.No, Resources.Strings.kt()), (DialogResult.Cancel, Resources.Strings.ku()) }
                    : buttons == MessageBoxButtons.RetryCancel ? new[] { (DialogResult.Retry, Resources.Strings.RetryButtonText), (DialogResult.Cancel, Resources.Strings.ku()) }
                    : new[] { (DialogResult.Abort, Resources.Strings.AbortButtonText), (DialogResult.Retry, Resources.Strings.RetryButtonText), (DialogResult.Ignore, Resources.Strings.IgnoreButtonText) };
                for (int i = 0; i < choices.Length; i++)
                {
                    DialogResult result = choices[i].Result;
                    Button button = CreateButton(choices[i].Text, i == 0 ? accentColor : Color.FromArgb(71, 85, 105), Color.White, 110, 36);
                    button.Location = new Point(width - 16 - (choices.Length - i) * 120 + 10, 13);
                    button.Click += (sender, e) => { dialog.DialogResult = result; dialog.Close(); };
                    footer.Controls.Add(button);
                    if (i == 0) dialog.AcceptButton = button;
                    if (result == DialogResult.Cancel) dialog.CancelButton = button;
                }
            }
            else
            {
                // Every remaining MessageBoxButtons value gets this single button, which returns
                // OK.
                Button closeButton = CreateButton(Resources.Strings.kV(), accentColor, Color.White, 148, 36);
                closeButton.Location = new Point(width - 16 - 148, 13);
                closeButton.Click += (sender, e) => { dialog.DialogResult = DialogResult.OK; dialog.Close(); };
                footer.Controls.Add(closeButton);
                dialog.AcceptButton = closeButton;
                // Enter and Esc both activate the single button. Closing from the title bar
                // bypasses the click handlers, and ShowDialog then reports Cancel.
                dialog.CancelButton = closeButton;
            }

            dialog.Controls.Add(footer);
            return dialog;
        }

        /// <summary>
        /// Builds a flat, borderless, bold button. The caller sets its position and click handler.
        /// </summary>
        private static Button CreateButton(string text, Color backColor, Color foreColor, int width, int height)
        {
            Button button = new Button();
            button.Text = text;
            button.Size = new Size(width, height);
            button.Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold);
            button.BackColor = backColor;
            button.ForeColor = foreColor;
            button.FlatStyle = FlatStyle.Flat;
            button.Cursor = Cursors.Hand;
            button.UseMnemonic = false;
            button.FlatAppearance.BorderSize = 0;
            return button;
        }
        #endregion
    }

    /// <summary>
    /// Holds data only: fill the public fields, then call Render. Render reads the fields and never
    /// changes them, so it can be called repeatedly.
    /// </summary>
    public class ReportBuilder
    {
        public string Title = Resources.Strings.E();

        public double ElapsedSeconds;

        public double MeanSeconds;

        public int Count;

        /// <summary>
        /// Min, max and both budgets start at 10000 and are printed as they are unless the caller
        /// overwrites them.
        /// </summary>
        public double MinValue = 10000;

        public double MaxValue = 10000;

        public double LowBudgetMs = 10000;

        public double HighBudgetMs = 10000;

        /// <summary>
        /// Rendered as key and count pairs in the dictionary's enumeration order.
        /// </summary>
        public Dictionary<string, int> Counts = new Dictionary<string, int>();

        public List<string> Errors = new List<string>();

        public List<string> Warnings = new List<string>();

        public List<string> Notes = new List<string>();

        /// <summary>
        /// Every literal piece of the report comes from resource format strings, so layout changes
        /// belong there rather than here.
        /// </summary>
        public string Render()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(Resources.Strings.kv());
            // Title must be non-null, because Replace is called on it before formatting.
            builder.Append(string.Format(Resources.Strings.kW(), this.Title.Replace(Resources.Strings.cq(), Resources.Strings.KP())));
            // Budgets are stored in milliseconds and divided by 1000, so 10000 prints as 10.
            // Elapsed, mean, min and max are printed unchanged.
            builder.Append(string.Format(Resources.Strings.kw(), this.ElapsedSeconds, this.MeanSeconds, this.MinValue, this.MaxValue, this.LowBudgetMs / 1000.0, this.HighBudgetMs / 1000.0));
            builder.Append(string.Format(Resources.Strings.kX(), this.Count));
            builder.Append(Resources.Strings.kx());
            // index only decides whether a separator goes before an entry. So n entries get n
            // minus 1 separators, and an empty dictionary leaves the section empty.
            int index = 0;
            foreach (KeyValuePair<string, int> entry in this.Counts)
            {
                if (index > 0)
                {
                    builder.Append(Resources.Strings.Gy());
                }
                builder.Append(string.Format(Resources.Strings.kY(), entry.Key, entry.Value));
                index++;
            }
            builder.Append(Resources.Strings.ky());
            builder.Append(Resources.Strings.kZ());
            // At most 15 errors are printed; any later ones are dropped without notice.
            for (int errorIndex = 0; errorIndex < this.Errors.Count && errorIndex < 15; errorIndex++)
            {
                if (errorIndex > 0)
                {
                    builder.Append(Resources.Strings.Gy());
                }
                builder.Append(string.Format(Resources.Strings.kz(), this.Errors[errorIndex]));
            }
            builder.Append(Resources.Strings.LA());
            builder.Append(Resources.Strings.La());
            // Up to 20 warnings are printed. Replace is called on each one, so entries must be
            // non-null.
            for (int warningIndex = 0; warningIndex < this.Warnings.Count && warningIndex < 20; warningIndex++)
            {
                if (warningIndex > 0)
                {
                    builder.Append(Resources.Strings.Gy());
                }
                builder.Append(string.Format(Resources.Strings.kz(), this.Warnings[warningIndex].Replace(Resources.Strings.cP(), Resources.Strings.LB())));
            }
            builder.Append(Resources.Strings.LA());
            builder.Append(Resources.Strings.Lb());
            for (int noteIndex = 0; noteIndex < this.Notes.Count && noteIndex < 15; noteIndex++)
            {
                if (noteIndex > 0)
                {
                    builder.Append(Resources.Strings.Gy());
                }
                // Notes get three replacements in a row before formatting. Their order matters if
                // the output of one replacement could match a later search string.
                builder.Append(string.Format(Resources.Strings.kz(), this.Notes[noteIndex].Replace(Resources.Strings.cP(), Resources.Strings.LB()).Replace(Resources.Strings.cp(), Resources.Strings.fo()).Replace(Resources.Strings.jI(), Resources.Strings.E())));
            }
            // Closing resource strings end the report after the notes section.
            builder.Append(Resources.Strings.LC());
            builder.Append(Resources.Strings.im());
            return builder.ToString();
        }
    }
}
