/*
 * Shows a small dark-themed dialog for a mode, a text value and an enabled flag, stored as strings
 * under a current-user registry key named by Resources.Strings.GS(). The constructor builds the
 * controls and then loads the stored values into them, falling back to defaults when the key is
 * missing or cannot be read. Run saves the values, closes the dialog and queues a fixed command
 * string on the active drawing; Cancel only closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using Autodesk.AutoCAD.ApplicationServices;

namespace App
{
    public class SettingsForm4 : Form
    {
        private const string RegistryPath = "Software\\VB and VBA Program Settings\\MyMacro\\Settings";
        private ComboBox modeComboBox; private TextBox valueTextBox; private CheckBox enabledCheckBox; private Button runButton; private Button cancelButton;
        /// <summary>
        /// Creates a new dialog on every call rather than reusing one. If AutoCAD's modeless host
        /// throws, the form is shown as a plain window instead, and any other failure is swallowed.
        /// </summary>
        public static void ShowSettings()
        {
            try
            {
                SettingsForm4 form = new SettingsForm4();
                form.StartPosition = FormStartPosition.CenterScreen;
                form.TopMost = true;
                try { Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(form); } catch { form.Show(); form.BringToFront(); }
            }
            catch { }
        }
        /// <summary>
        /// Layout must come first because LoadSettings writes into the controls it creates.
        /// </summary>
        public SettingsForm4() { BuildLayout(); LoadSettings(); }
        private void BuildLayout()
        {
            Text = Resources.Strings.TI(); FormBorderStyle = FormBorderStyle.FixedDialog; StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false; MinimizeBox = false; ShowInTaskbar = false; TopMost = true; ClientSize = new Size(415, 265);
            FormTheme.CreateHeaderPanel(this, Resources.Strings.Ti(), Resources.Strings.TJ(), Resources.Strings.JS(), 64); int top = 80;
            Label modeLabel = new Label { Text = Resources.Strings.Tj(), Bounds = new Rectangle(20, top + 3, 130, 24) }; Controls.Add(modeLabel);
            // DropDownList limits the mode to the two listed items, which lets LoadSettings spot a
            // stored value that is not one of them.
            modeComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Bounds = new Rectangle(155, top, 235, 26) }; modeComboBox.Items.AddRange(new object[] { Resources.Strings.TK(), Resources.Strings.Tk() }); Controls.Add(modeComboBox); top = 116;
            Label valueLabel = new Label { Text = Resources.Strings.rt(), Bounds = new Rectangle(20, top + 3, 130, 24) }; Controls.Add(valueLabel);
            valueTextBox = new TextBox { Bounds = new Rectangle(155, top, 235, 26) }; Controls.Add(valueTextBox); top = 152;
            enabledCheckBox = new CheckBox { Text = Resources.Strings.TL(), Bounds = new Rectangle(20, top, 370, 24) }; Controls.Add(enabledCheckBox); top = 192; 
            runButton = new Button { Text = Resources.Strings.Tl(), UseMnemonic = false, Bounds = new Rectangle(130, top, 150, 36) }; runButton.Click += OnRunClick; Controls.Add(runButton);
            cancelButton = new Button { Text = Resources.Strings.Jw(), Bounds = new Rectangle(290, top, 100, 36) }; cancelButton.Click += OnCancelClick; Controls.Add(cancelButton); FormTheme.ApplyDarkTheme(this); }
        private void LoadSettings()
        {
            try { using var key = Registry.CurrentUser.OpenSubKey(Resources.Strings.GS());
            if (key != null) {
                // Setting SelectedItem to stored text that is not among the items leaves
                // SelectedIndex at -1, so the next line falls back to the first item.
                modeComboBox.SelectedItem = Convert.ToString(key.GetValue(Resources.Strings.TM(), Resources.Strings.TK()));
                if (modeComboBox.SelectedIndex < 0) modeComboBox.SelectedIndex = 0; valueTextBox.Text = Convert.ToString(key.GetValue(Resources.Strings.Tm(), Resources.Strings.ml()));
                // Only stored text that lower-cases to Resources.Strings.gb() checks the box, and
                // a missing value reads as Resources.Strings.gB(). The return skips the defaults
                // below.
                enabledCheckBox.Checked = Convert.ToString(key.GetValue(Resources.Strings.TN(), Resources.Strings.gB())).ToLower() == Resources.Strings.gb(); return; } } catch { }
            // Reached when the key does not exist or reading throws. A throw partway through can
            // leave some fields loaded before these defaults overwrite them.
            modeComboBox.SelectedIndex = 0; valueTextBox.Text = Resources.Strings.ml(); enabledCheckBox.Checked = false; }
        private void SaveSettings()
        {
            // Every value is written as a string: a null selection saves the first mode, and the
            // text value is trimmed first.
            try { using var key = Registry.CurrentUser.CreateSubKey(Resources.Strings.GS()); key.SetValue(Resources.Strings.TM(), modeComboBox.SelectedItem != null ? modeComboBox.SelectedItem.ToString() : Resources.Strings.TK(), RegistryValueKind.String); key.SetValue(Resources.Strings.Tm(), valueTextBox.Text.Trim(), RegistryValueKind.String);
            key.SetValue(Resources.Strings.TN(), enabledCheckBox.Checked ? Resources.Strings.gX() : Resources.Strings.gB(), RegistryValueKind.String); } catch { } }
        private void OnRunClick(object sender, EventArgs e)
        {
            // The settings are saved and the dialog closed before the command is queued. When no
            // drawing is active, nothing is sent, but the settings are still saved.
            SaveSettings(); Close(); Autodesk.AutoCAD.ApplicationServices.Document document = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (document != null) document.SendStringToExecute(Resources.Strings.Tn(), true, false, false);
        }
        private void OnCancelClick(object sender, EventArgs e) { Close(); }
    }
}
