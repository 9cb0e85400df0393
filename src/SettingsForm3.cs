/*
 * Shows a small topmost settings dialog with one text value and one option, stored as strings
 * under the per-user key named by Resources.Strings.GS(), like its siblings SettingsForm2 and
 * SettingsForm4. The constructor builds the controls and loads the stored values, or defaults when
 * the key is missing or unreadable. Run saves, closes and queues the command of the panel row this
 * dialog belongs to; Close only closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace App
{
    public class SettingsForm3 : Form
    {
        TextBox valueBox;
        CheckBox optionCheck;
        Button runButton;
        Button closeButton;

        /// <summary>
        /// Builds a new form on every call and shows it modeless through the host, with a plain
        /// Show and BringToFront as the fallback if that call throws. Other failures are
        /// swallowed.
        /// </summary>
        public static void ShowSettingsDialog()
        {
            try
            {
                SettingsForm3 form = new SettingsForm3();
                form.StartPosition = FormStartPosition.CenterScreen;
                form.TopMost = true;
                try { Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(form); } catch { form.Show(); form.BringToFront(); }
            }
            catch
            {
            }
        }

        public SettingsForm3()
        {
            // LoadSettings writes into the controls, so they must exist first.
            InitializeLayout();
            LoadSettings();
        }

        void InitializeLayout()
        {
            BlockInsertForm.SetUpDialog(this, Resources.Strings.SettingsForm3Title, Resources.Strings.SettingsForm3Subtitle, 205);

            // Rows start at 80, below the 64-pixel header: the value at 80, the option at 118 and
            // the buttons at 156, ending at 192.
            int top = 80;
            Label valueLabel = new Label { Text = Resources.Strings.SettingsForm3ValueLabel, Bounds = new Rectangle(20, top + 3, 140, 24) }; Controls.Add(valueLabel);
            valueBox = new TextBox { Bounds = new Rectangle(165, top, 220, 26) }; Controls.Add(valueBox);
            top += 38;
            optionCheck = new CheckBox { Text = Resources.Strings.SettingsForm3OptionLabel, Bounds = new Rectangle(20, top, 365, 24) }; Controls.Add(optionCheck);
            top += 38;
            runButton = new Button { Text = Resources.Strings.SettingsForm3RunButton, UseMnemonic = false, Bounds = new Rectangle(125, top, 150, 36) }; runButton.Click += OnRunClick; Controls.Add(runButton);
            closeButton = new Button { Text = Resources.Strings.Jw(), Bounds = new Rectangle(285, top, 100, 36) }; closeButton.Click += (sender, e) => Close(); Controls.Add(closeButton);

            FormTheme.ApplyDarkTheme(this);
        }

        /// <summary>
        /// Reads both values from the per-user key; the option is checked only when its stored
        /// text, lower-cased, equals Resources.Strings.gb(), as in the sibling dialogs. A missing
        /// key or a read error leaves an empty value and an unchecked option.
        /// </summary>
        void LoadSettings()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Resources.Strings.GS()))
                {
                    if (key == null) return;
                    valueBox.Text = Convert.ToString(key.GetValue(Resources.Strings.SettingsForm3ValueName, string.Empty));
                    optionCheck.Checked = Convert.ToString(key.GetValue(Resources.Strings.SettingsForm3OptionName, Resources.Strings.gB())).ToLower() == Resources.Strings.gb();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes the trimmed value and the option as strings, the option as gX() or gB() like
        /// every other dialog. Failures are swallowed.
        /// </summary>
        void SaveSettings()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Resources.Strings.GS()))
                {
                    key.SetValue(Resources.Strings.SettingsForm3ValueName, valueBox.Text.Trim(), RegistryValueKind.String);
                    key.SetValue(Resources.Strings.SettingsForm3OptionName, optionCheck.Checked ? Resources.Strings.gX() : Resources.Strings.gB(), RegistryValueKind.String);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Saves, closes, then queues the same command line that CommandPanel sends for this
        /// dialog's row code Mk(), so the command reads the values just written. With no active
        /// drawing nothing is sent.
        /// </summary>
        void OnRunClick(object sender, EventArgs e)
        {
            SaveSettings();
            Close();
            Autodesk.AutoCAD.ApplicationServices.Document document = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (document != null)
                document.SendStringToExecute(Resources.Strings.ak() + Resources.Strings.Mk().ToUpper() + Resources.Strings.cp(), true, false, false);
        }
    }
}
