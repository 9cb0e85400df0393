/*
 * A modeless dialog shows one checkbox, restores it from a subkey under HKEY_CURRENT_USER, and
 * writes it back as a string when Save is clicked, then closes. Every failure, whether in showing,
 * reading or writing, is swallowed without a message. Reading falls back to a checked box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace App
{
    /// <summary>
    /// Startup options window: the single option is kept in the current user's registry.
    /// </summary>
    public class StartupOptionsForm : Form
    {
        /// <summary>Registry path of the user's settings.</summary>
        private const string SettingsKeyPath = "Software\\VB and VBA Program Settings\\MyMacro\\Settings";

        /// <summary>Startup option check box.</summary>
        private CheckBox optionCheckBox;

        /// <summary>Save and close button.</summary>
        private Button saveButton;

        /// <summary>Close window button.</summary>
        private Button closeButton;

        /// <summary>
        /// Shows the startup options window without blocking.
        /// </summary>
        public static void ShowModeless()
        {
            // Unlike the other dialogs, a failure here shows no message; the form simply does not
            // appear.
            try
            {
                var form = new StartupOptionsForm();
                form.StartPosition = FormStartPosition.CenterScreen;
                form.TopMost = true;

                try
                {
                    // Falls back to a plain Show plus BringToFront when AutoCAD's modeless display
                    // throws.
                    Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(form);
                }
                catch
                {
                    form.Show();
                    form.BringToFront();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets up the window and reads the saved option.
        /// </summary>
        public StartupOptionsForm()
        {
            // LoadSettings sets optionCheckBox, so the controls must exist first.
            InitializeComponent();
            LoadSettings();
        }

        /// <summary>
        /// Sets up the window and its controls in the AutoCAD native style.
        /// </summary>
        private void InitializeComponent()
        {
            Text = Resources.Strings.jj();
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            TopMost = true;
            ClientSize = new Size(410, 195);

            FormTheme.CreateHeaderPanel(this, Resources.Strings.jK(), Resources.Strings.jk(), Resources.Strings.JS(), 64);

            var panel = new Panel
            {
                Location = new Point(16, 78),
                Size = new Size(378, 52),
                BackColor = FormTheme.ControlBackColor,
                BorderStyle = BorderStyle.FixedSingle
            };

            optionCheckBox = new CheckBox
            {
                Text = Resources.Strings.jL(),
                Checked = true,
                Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Regular),
                ForeColor = Color.White,
                Bounds = new Rectangle(14, 14, 350, 24)
            };
            panel.Controls.Add(optionCheckBox);
            Controls.Add(panel);

            int top = 144;
            saveButton = new Button
            {
                Text = Resources.Strings.jl(),
                Bounds = new Rectangle(148, top, 130, 36)
            };
            saveButton.Click += delegate { SaveSettings(); Close(); };
            Controls.Add(saveButton);

            closeButton = new Button
            {
                Text = Resources.Strings.Jw(),
                Bounds = new Rectangle(288, top, 106, 36)
            };
            closeButton.Click += delegate { Close(); };
            Controls.Add(closeButton);

            FormTheme.ApplyDarkTheme(this);
        }

        /// <summary>
        /// Reads the option from the current user's registry; checked when reading fails or nothing is saved.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Resources.Strings.GS()))
                {
                    if (key != null)
                    {
                        // Convert.ToString turns a null value into an empty string before ToLower,
                        // and a missing value falls back to gX(). The return skips the reset
                        // below, so the stored choice stands.
                        optionCheckBox.Checked = Convert.ToString(key.GetValue(Resources.Strings.jM(), Resources.Strings.gX())).ToLower() == Resources.Strings.gb();
                        return;
                    }
                }
            }
            catch
            {
            }

            // Reached when the key is absent or reading throws; the box ends up checked.
            optionCheckBox.Checked = true;
        }

        /// <summary>
        /// Saves the option to the current user's registry.
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                // Any exception from opening or writing lands in the empty catch, so the choice is
                // simply not kept.
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Resources.Strings.GS()))
                {
                    // Stored explicitly as a string using the same gX()/gB() pair as the other
                    // dialog; LoadSettings reads it back by comparing with gb().
                    key.SetValue(Resources.Strings.jM(), optionCheckBox.Checked ? Resources.Strings.gX() : Resources.Strings.gB(), Microsoft.Win32.RegistryValueKind.String);
                }
            }
            catch
            {
            }
        }
    }
}
