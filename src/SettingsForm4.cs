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
                SettingsForm4 acAutoBan = new SettingsForm4();
                acAutoBan.StartPosition = FormStartPosition.CenterScreen;
                acAutoBan.TopMost = true;
                try { Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(acAutoBan); } catch { acAutoBan.Show(); acAutoBan.BringToFront(); }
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
            FormTheme.CreateHeaderPanel(this, Resources.Strings.Ti(), Resources.Strings.TJ(), Resources.Strings.JS(), 64); int num = 80;
            Label label = new Label { Text = Resources.Strings.Tj(), Bounds = new Rectangle(20, num + 3, 130, 24) }; Controls.Add(label);
            // DropDownList limits the mode to the two listed items, which lets LoadSettings spot a
            // stored value that is not one of them.
            modeComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Bounds = new Rectangle(155, num, 235, 26) }; modeComboBox.Items.AddRange(new object[] { Resources.Strings.TK(), Resources.Strings.Tk() }); Controls.Add(modeComboBox); num = 116;
            Label label2 = new Label { Text = Resources.Strings.rt(), Bounds = new Rectangle(20, num + 3, 130, 24) }; Controls.Add(label2);
            valueTextBox = new TextBox { Bounds = new Rectangle(155, num, 235, 26) }; Controls.Add(valueTextBox); num = 152;
            enabledCheckBox = new CheckBox { Text = Resources.Strings.TL(), Bounds = new Rectangle(20, num, 370, 24) }; Controls.Add(enabledCheckBox); num = 192; 
            runButton = new Button { Text = Resources.Strings.Tl(), UseMnemonic = false, Bounds = new Rectangle(130, num, 150, 36) }; runButton.Click += OnRunClick; Controls.Add(runButton);
            cancelButton = new Button { Text = Resources.Strings.Jw(), Bounds = new Rectangle(290, num, 100, 36) }; cancelButton.Click += OnCancelClick; Controls.Add(cancelButton); FormTheme.ApplyDarkTheme(this); }
        private void LoadSettings()
        {
            try { using var k = Registry.CurrentUser.OpenSubKey(Resources.Strings.GS());
            if (k != null) {
                // Setting SelectedItem to stored text that is not among the items leaves
                // SelectedIndex at -1, so the next line falls back to the first item.
                string b = Convert.ToString(k.GetValue(Resources.Strings.TM(), Resources.Strings.TK())); modeComboBox.SelectedItem = b;
                if (modeComboBox.SelectedIndex < 0) modeComboBox.SelectedIndex = 0; valueTextBox.Text = Convert.ToString(k.GetValue(Resources.Strings.Tm(), Resources.Strings.ml()));
                // Only stored text that lower-cases to Resources.Strings.gb() checks the box, and
                // a missing value reads as Resources.Strings.gB(). The return skips the defaults
                // below.
                enabledCheckBox.Checked = Convert.ToString(k.GetValue(Resources.Strings.TN(), Resources.Strings.gB())).ToLower() == Resources.Strings.gb(); return; } } catch { }
            // Reached when the key does not exist or reading throws. A throw partway through can
            // leave some fields loaded before these defaults overwrite them.
            modeComboBox.SelectedIndex = 0; valueTextBox.Text = Resources.Strings.ml(); enabledCheckBox.Checked = false; }
        private void SaveSettings()
        {
            // Every value is written as a string: a null selection saves the first mode, and the
            // text value is trimmed first.
            try { using var k = Registry.CurrentUser.CreateSubKey(Resources.Strings.GS()); k.SetValue(Resources.Strings.TM(), modeComboBox.SelectedItem != null ? modeComboBox.SelectedItem.ToString() : Resources.Strings.TK(), RegistryValueKind.String); k.SetValue(Resources.Strings.Tm(), valueTextBox.Text.Trim(), RegistryValueKind.String);
            k.SetValue(Resources.Strings.TN(), enabledCheckBox.Checked ? Resources.Strings.gX() : Resources.Strings.gB(), RegistryValueKind.String); } catch { } }
        private void OnRunClick(object sender, EventArgs e)
        {
            // The settings are saved and the dialog closed before the command is queued. When no
            // drawing is active, nothing is sent, but the settings are still saved.
            SaveSettings(); Close(); Autodesk.AutoCAD.ApplicationServices.Document d = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (d != null) d.SendStringToExecute(Resources.Strings.Tn(), true, false, false);
        }
        private void OnCancelClick(object sender, EventArgs e) { Close(); }
    }
}
