/*
 * A modeless dialog collects four options (a dropdown choice, a text value and two checkboxes) and
 * restores them from a subkey under HKEY_CURRENT_USER when it is built. On execute it writes them
 * back, closes, and queues a fixed command string into the active drawing. The constructor must
 * create the controls before loading, because loading writes straight into them. Registry errors
 * are swallowed, so the controls then keep the defaults set when they were created.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Acad = Autodesk.AutoCAD.ApplicationServices.Application;

namespace App
{
    /// <summary>
    /// Macro settings window.
    /// Notes:
    ///   1. Uses the native AutoCAD window style: FixedDialog with the system title bar;
    ///   2. User settings are kept in the current-user registry, and running sends a command to AutoCAD.
    /// </summary>
    public class MacroSettingsForm : Form
    {
        /// <summary>Registry path holding the user settings.</summary>
        private const string SettingsKeyPath = "Software\\VB and VBA Program Settings\\MyMacro\\Settings";

        /// <summary>Option dropdown.</summary>
        private ComboBox modeComboBox;

        /// <summary>Value input box.</summary>
        private TextBox valueTextBox;

        /// <summary>First option checkbox.</summary>
        private CheckBox primaryCheckBox;

        /// <summary>Second option checkbox.</summary>
        private CheckBox secondaryCheckBox;

        /// <summary>Saves the settings and runs the command.</summary>
        private Button executeButton;

        /// <summary>Button that closes the window.</summary>
        private Button closeButton;

        /// <summary>
        /// Shows the settings window without blocking.
        /// </summary>
        public static void ShowModeless()
        {
            // Any failure while building or showing the form is reported with the exception
            // message appended to the text from Jp().
            try
            {
                var form = new MacroSettingsForm();
                form.StartPosition = FormStartPosition.CenterScreen;
                form.TopMost = true;

                try
                {
                    // If AutoCAD's ShowModelessDialog throws, the form falls back to a plain Show
                    // plus BringToFront, so it still appears above other windows (TopMost is
                    // already set).
                    Acad.ShowModelessDialog(form);
                }
                catch
                {
                    form.Show();
                    form.BringToFront();
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Show(Resources.Strings.Jp() + ex.Message, Resources.Strings.JQ(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Creates the controls first, then restores the last saved user settings from the registry.
        /// </summary>
        public MacroSettingsForm()
        {
            // The order matters: LoadSettings assigns to the controls, which exist only after
            // InitializeComponent.
            InitializeComponent();
            LoadSettings();
        }

        /// <summary>
        /// Sets up the window and controls in native AutoCAD style.
        /// </summary>
        private void InitializeComponent()
        {
            Text = Resources.Strings.Jq();
            ClientSize = new Size(450, 290);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            FormTheme.CreateHeaderPanel(this, Resources.Strings.JR(), Resources.Strings.Jr(), Resources.Strings.JS(), 64);

            int top = 80;
            var modeLabel = new Label
            {
                Text = Resources.Strings.Js(),
                Bounds = new Rectangle(20, top + 3, 145, 24)
            };
            Controls.Add(modeLabel);

            modeComboBox = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Bounds = new Rectangle(170, top, 255, 26)
            };
            modeComboBox.Items.AddRange(new object[] { Resources.Strings.JT(), Resources.Strings.Jt() });
            modeComboBox.SelectedIndex = 0;
            Controls.Add(modeComboBox);

            top += 36;
            var valueLabel = new Label
            {
                Text = Resources.Strings.JU(),
                Bounds = new Rectangle(20, top + 3, 145, 24)
            };
            Controls.Add(valueLabel);

            valueTextBox = new TextBox
            {
                Text = Resources.Strings.Ju(),
                Bounds = new Rectangle(170, top, 140, 26)
            };
            Controls.Add(valueTextBox);

            top += 36;
            primaryCheckBox = new CheckBox
            {
                Text = Resources.Strings.JV(),
                Checked = true,
                Bounds = new Rectangle(20, top, 405, 24)
            };
            Controls.Add(primaryCheckBox);

            top += 30;
            secondaryCheckBox = new CheckBox
            {
                Text = Resources.Strings.Jv(),
                Checked = false,
                Bounds = new Rectangle(20, top, 405, 24)
            };
            Controls.Add(secondaryCheckBox);

            top += 40;
            executeButton = new Button
            {
                Text = Resources.Strings.JW(),
                Bounds = new Rectangle(20, top, 275, 38)
            };
            executeButton.Click += delegate { SaveSettings(); RunCommand(); };
            Controls.Add(executeButton);

            closeButton = new Button
            {
                Text = Resources.Strings.Jw(),
                Bounds = new Rectangle(305, top, 120, 38)
            };
            closeButton.Click += delegate { Close(); };
            Controls.Add(closeButton);

            FormTheme.ApplyDarkTheme(this);
        }

        /// <summary>
        /// Reads the settings from the current-user registry.
        /// Only HKEY_CURRENT_USER is accessed; nothing is written to HKEY_LOCAL_MACHINE.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                // OpenSubKey opens the key read-only and returns null when it has never been
                // written, as on a first run; the early return then leaves every control at its
                // default.
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Resources.Strings.GS()))
                {
                    if (key == null)
                    {
                        return;
                    }

                    // The fallback JT() is the same string added as the combo's first item.
                    // Setting Text selects the list item whose text matches.
                    string display = key.GetValue(Resources.Strings.JX(), Resources.Strings.JT()) as string;
                    if (!string.IsNullOrEmpty(display))
                    {
                        modeComboBox.Text = display;
                    }

                    // When the value is missing it falls back to Ju(), the text box's initial
                    // text, so the box shows the same thing either way.
                    string offset = key.GetValue(Resources.Strings.Je(), Resources.Strings.Ju()) as string;
                    valueTextBox.Text = offset;

                    string redefin = key.GetValue(Resources.Strings.Jx(), Resources.Strings.gX()) as string;
                    // Checkbox states are stored as strings and lowercased before they are
                    // compared with gb(). A missing value falls back to gX(), which SaveSettings
                    // writes for a checked box, matching this box's initial Checked = true.
                    primaryCheckBox.Checked = redefin.ToLower() == Resources.Strings.gb();

                    string recal = key.GetValue(Resources.Strings.JY(), Resources.Strings.gB()) as string;
                    // A missing value falls back to gB(), the string written for an unchecked box,
                    // matching the initial Checked = false.
                    secondaryCheckBox.Checked = recal.ToLower() == Resources.Strings.gb();
                }
            }
            catch
            {
                // A registry read error does not stop the window from working.
            }
        }

        /// <summary>
        /// Saves the user's current settings to the current-user registry.
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                // CreateSubKey opens the key for writing and creates the path if it is missing, so
                // a first save succeeds without any setup.
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Resources.Strings.GS()))
                {
                    if (key == null)
                    {
                        return;
                    }

                    // The value names match the ones LoadSettings reads, so the next open restores
                    // this state. Booleans are written as the gX()/gB() strings rather than
                    // numbers, and LoadSettings turns them back into booleans.
                    key.SetValue(Resources.Strings.JX(), modeComboBox.Text);
                    key.SetValue(Resources.Strings.Je(), valueTextBox.Text);
                    key.SetValue(Resources.Strings.Jx(), primaryCheckBox.Checked ? Resources.Strings.gX() : Resources.Strings.gB());
                    key.SetValue(Resources.Strings.JY(), secondaryCheckBox.Checked ? Resources.Strings.gX() : Resources.Strings.gB());
                }
            }
            catch
            {
                // A registry write error does not stop the window from working.
            }
        }

        /// <summary>
        /// Closes the settings window and runs the AutoCAD command.
        /// </summary>
        private void RunCommand()
        {
            // The dialog closes before the command is queued. SendStringToExecute runs the string
            // once AutoCAD is idle, with the document activated, no wrap-up of inactive documents
            // and no echo.
            Close();

            var doc = Acad.DocumentManager.MdiActiveDocument;
            if (doc != null)
            {
                // The command text is fixed and not built from the controls.
                doc.SendStringToExecute(Resources.Strings.Jy(), true, false, false);
            }
        }
    }
}
