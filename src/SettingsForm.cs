/*
 * Shows a modeless dialog that collects drawing options, keeps them under a per-user registry key
 * and then queues the drawing command in the active document. Construction fills the controls in
 * three steps: the layout with its defaults, then the layer and dimension-style names read from
 * the drawing, then the saved values from the registry. OK writes every control back to the same
 * key before closing and sending the command, while Cancel only closes. All registry values are
 * strings, including the two check-box states.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Microsoft.Win32;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace App
{
    public class SettingsForm : Form
    {
        private const string SettingsRegistryPath = "Software\\VB and VBA Program Settings\\MyMacro\\Settings";
        private ComboBox modeComboBox;
        private ComboBox directionComboBox;
        private ComboBox dimStyleComboBox;
        private ComboBox layerComboBox;
        private TextBox spacingTextBox;
        private CheckBox showBlockCheckBox;
        private CheckBox autoNumberCheckBox;
        private TextBox headerFileTextBox;
        private Button browseButton;
        private Button okButton;
        private Button cancelButton;

        /// <summary>
        /// Tries AutoCAD's modeless dialog host first; if that throws, a plain Show and
        /// BringToFront still make the form appear. TopMost is set before either path. Any failure
        /// while building the form is reported in a message box with the exception text appended.
        /// </summary>
        public static void Launch()
        {
            try
            {
                SettingsForm form = new SettingsForm();
                form.StartPosition = FormStartPosition.CenterScreen;
                form.TopMost = true;
                
                try
                {
                    Application.ShowModelessDialog(form);
                }
                catch
                {
                    form.Show();
                    form.BringToFront();
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Show(Resources.Strings.jm() + ex.Message, Resources.Strings.jN(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Order matters: LoadDrawingData fills and selects the lists first, and LoadSettings then
        /// writes the saved layer and style text over those selections.
        /// </summary>
        public SettingsForm()
        {
            InitializeLayout();
            LoadDrawingData();
            LoadSettings();
        }

        /// <summary>
        /// Places rows top to bottom with a running y that starts below the 64-pixel header panel.
        /// Each row adds 34, the spacing row adds 38 and the group box adds 126, which is its 112
        /// height plus a 14 gap. Traced: mode at 78, direction 112, style 146, layer 180, spacing
        /// 214, group box 252, buttons 378, ending at 416 inside the 445 client height.
        /// ApplyDarkTheme is called after every control exists.
        /// </summary>
        private void InitializeLayout()
        {
            Text = Resources.Strings.jn();
            ClientSize = new Size(490, 445);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            FormTheme.CreateHeaderPanel(this, Resources.Strings.jO(), Resources.Strings.jo(), Resources.Strings.JS(), 64);

            int y = 78;

            var modeLabel = new Label { Text = Resources.Strings.jP(), Bounds = new Rectangle(18, y + 3, 145, 24) };
            Controls.Add(modeLabel);
            // DropDownList restricts the mode to the four listed items.
            modeComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Bounds = new Rectangle(168, y, 302, 26) };
            modeComboBox.Items.AddRange(new object[] { Resources.Strings.jp(), Resources.Strings.CU(), Resources.Strings.jQ(), Resources.Strings.jq() });
            // The index is set before the handler is attached, so UpdateDirectionEnabled does not
            // run here. The direction box keeps its default enabled state, which matches item 0.
            modeComboBox.SelectedIndex = 0;
            modeComboBox.SelectedIndexChanged += new EventHandler(ModeComboBox_SelectedIndexChanged);
            Controls.Add(modeComboBox);
            y += 34;

            var directionLabel = new Label { Text = Resources.Strings.jR(), Bounds = new Rectangle(18, y + 3, 145, 24) };
            Controls.Add(directionLabel);
            directionComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Bounds = new Rectangle(168, y, 302, 26) };
            directionComboBox.Items.AddRange(new object[] { Resources.Strings.JT(), Resources.Strings.Jt() });
            directionComboBox.SelectedIndex = 0;
            Controls.Add(directionComboBox);
            y += 34;

            var dimStyleLabel = new Label { Text = Resources.Strings.jr(), Bounds = new Rectangle(18, y + 3, 145, 24) };
            Controls.Add(dimStyleLabel);
            // DropDown, unlike the two lists above, lets the user type a style or layer name that
            // is not in the drawing, and that typed text is what gets saved.
            dimStyleComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDown, Bounds = new Rectangle(168, y, 302, 26) };
            Controls.Add(dimStyleComboBox);
            y += 34;

            var layerLabel = new Label { Text = Resources.Strings.jS(), Bounds = new Rectangle(18, y + 3, 145, 24) };
            Controls.Add(layerLabel);
            layerComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDown, Bounds = new Rectangle(168, y, 302, 26) };
            Controls.Add(layerComboBox);
            y += 34;

            var spacingLabel = new Label { Text = Resources.Strings.js(), Bounds = new Rectangle(18, y + 3, 150, 24) };
            Controls.Add(spacingLabel);
            spacingTextBox = new TextBox { Text = Resources.Strings.jT(), Bounds = new Rectangle(168, y, 140, 26) };
            Controls.Add(spacingTextBox);
            y += 38;

            var groupBox = new GroupBox { Text = Resources.Strings.jt(), Bounds = new Rectangle(18, y, 454, 112) };
            Controls.Add(groupBox);

            showBlockCheckBox = new CheckBox { Text = Resources.Strings.jU(), Bounds = new Rectangle(16, 24, 380, 24) };
            groupBox.Controls.Add(showBlockCheckBox);

            autoNumberCheckBox = new CheckBox { Text = Resources.Strings.ju(), Bounds = new Rectangle(16, 50, 350, 24) };
            groupBox.Controls.Add(autoNumberCheckBox);

            var headerFileLabel = new Label { Text = Resources.Strings.jV(), Bounds = new Rectangle(16, 79, 75, 24) };
            groupBox.Controls.Add(headerFileLabel);
            headerFileTextBox = new TextBox { Bounds = new Rectangle(94, 76, 268, 25) };
            groupBox.Controls.Add(headerFileTextBox);
            browseButton = new Button { Text = Resources.Strings.jv(), Bounds = new Rectangle(368, 74, 72, 28) };
            browseButton.Click += new EventHandler(BrowseButton_Click);
            groupBox.Controls.Add(browseButton);

            y += 126;

            okButton = new Button { Text = Resources.Strings.jW(), Bounds = new Rectangle(18, y, 310, 38) };
            okButton.Click += new EventHandler(OkButton_Click);
            Controls.Add(okButton);

            cancelButton = new Button { Text = Resources.Strings.Jw(), Bounds = new Rectangle(338, y, 134, 38) };
            cancelButton.Click += new EventHandler(CancelButton_Click);
            Controls.Add(cancelButton);

            FormTheme.ApplyDarkTheme(this);
        }

        /// <summary>
        /// Direction applies only to the first mode item. Any other mode disables the direction box
        /// but keeps its text, which is still saved.
        /// </summary>
        private void UpdateDirectionEnabled()
        {
            bool isDrawMode = (modeComboBox.Text == Resources.Strings.jp());
            directionComboBox.Enabled = isDrawMode;
        }

        /// <summary>
        /// Reads layer and dimension-style names inside a read-only transaction, and Commit just
        /// ends it. Styles with an empty name are skipped, but layers are not. With no open drawing
        /// both lists stay empty. An exception is swallowed, keeping any names added before it.
        /// </summary>
        private void LoadDrawingData()
        {
            try
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                if (doc == null)
                {
                    return;
                }

                Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;
                using (var trans = db.TransactionManager.StartTransaction())
                {
                    var layerTable = trans.GetObject(db.LayerTableId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.LayerTable;
                    if (layerTable != null)
                    {
                        foreach (var layerId in layerTable)
                        {
                            var layer = trans.GetObject(layerId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.LayerTableRecord;
                            if (layer != null)
                            {
                                layerComboBox.Items.Add(layer.Name);
                            }
                        }
                    }

                    var dimStyleTable = trans.GetObject(db.DimStyleTableId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.DimStyleTable;
                    if (dimStyleTable != null)
                    {
                        foreach (var dimStyleId in dimStyleTable)
                        {
                            var dimStyle = trans.GetObject(dimStyleId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.DimStyleTableRecord;
                            if (dimStyle != null && !string.IsNullOrEmpty(dimStyle.Name))
                            {
                                dimStyleComboBox.Items.Add(dimStyle.Name);
                            }
                        }
                    }
                    trans.Commit();
                }

                // Selects the first name so each box shows a value even when no saved setting
                // replaces it.
                if (layerComboBox.Items.Count > 0)
                {
                    layerComboBox.SelectedIndex = 0;
                }
                if (dimStyleComboBox.Items.Count > 0)
                {
                    dimStyleComboBox.SelectedIndex = 0;
                }
            }
            catch { }
        }

        /// <summary>
        /// Reads the key named by GS(); if it is absent, nothing changes and the layout defaults
        /// remain. Each GetValue supplies a default for a missing value. Mode, direction, style and
        /// layer are applied only when non-empty, while spacing and header file are assigned
        /// directly.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(Resources.Strings.GS()))
                {
                    if (key == null)
                    {
                        return;
                    }

                    string mode = key.GetValue(Resources.Strings.jw(), Resources.Strings.jp()) as string;
                    if (!string.IsNullOrEmpty(mode))
                    {
                        modeComboBox.Text = mode;
                    }

                    string direction = key.GetValue(Resources.Strings.jX(), Resources.Strings.JT()) as string;
                    if (!string.IsNullOrEmpty(direction))
                    {
                        directionComboBox.Text = direction;
                    }

                    string style = key.GetValue(Resources.Strings.jx(), Resources.Strings.E()) as string;
                    if (!string.IsNullOrEmpty(style))
                    {
                        dimStyleComboBox.Text = style;
                    }

                    string layer = key.GetValue(Resources.Strings.jY(), Resources.Strings.E()) as string;
                    if (!string.IsNullOrEmpty(layer))
                    {
                        layerComboBox.Text = layer;
                    }

                    string space = key.GetValue(Resources.Strings.jy(), Resources.Strings.jT()) as string;
                    spacingTextBox.Text = space;

                    string showBlock = key.GetValue(Resources.Strings.jZ(), Resources.Strings.gB()) as string;
                    // A box is ticked only when the lower-cased stored text equals gb(). If a
                    // stored value is not a string, the cast yields null and ToLower throws. The
                    // outer catch then ends loading, so this control and the later ones keep their
                    // earlier values.
                    showBlockCheckBox.Checked = (showBlock.ToLower() == Resources.Strings.gb());

                    string autoNum = key.GetValue(Resources.Strings.jz(), Resources.Strings.gB()) as string;
                    autoNumberCheckBox.Checked = (autoNum.ToLower() == Resources.Strings.gb());

                    string headerFile = key.GetValue(Resources.Strings.KA(), Resources.Strings.E()) as string;
                    headerFileTextBox.Text = headerFile;
                }
            }
            catch { }
        }

        /// <summary>
        /// CreateSubKey opens the key or creates it, so the first save also creates the key
        /// LoadSettings reads. Every value is stored as text, with the check boxes written as gX()
        /// or gB(). Failures are swallowed, so CloseAndExecute still runs after a failed save.
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(Resources.Strings.GS()))
                {
                    if (key == null)
                    {
                        return;
                    }

                    key.SetValue(Resources.Strings.jw(), modeComboBox.Text);
                    key.SetValue(Resources.Strings.jX(), directionComboBox.Text);
                    key.SetValue(Resources.Strings.jx(), dimStyleComboBox.Text);
                    key.SetValue(Resources.Strings.jY(), layerComboBox.Text);
                    key.SetValue(Resources.Strings.jy(), spacingTextBox.Text);
                    key.SetValue(Resources.Strings.jZ(), showBlockCheckBox.Checked ? Resources.Strings.gX() : Resources.Strings.gB());
                    key.SetValue(Resources.Strings.jz(), autoNumberCheckBox.Checked ? Resources.Strings.gX() : Resources.Strings.gB());
                    key.SetValue(Resources.Strings.KA(), headerFileTextBox.Text);
                }
            }
            catch { }
        }

        /// <summary>
        /// Only a confirmed selection replaces the path; cancelling leaves the text box as it was.
        /// </summary>
        private void BrowseHeaderFile()
        {
            using (System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog())
            {
                openFileDialog.Filter = Resources.Strings.Ka();
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    headerFileTextBox.Text = openFileDialog.FileName;
                }
            }
        }

        /// <summary>
        /// Closes the form first, then queues the command string on the active document with
        /// activation and no echo. Queuing means the command does not run inside this click
        /// handler, so it starts after the dialog is gone.
        /// </summary>
        private void CloseAndExecute()
        {
            Close();

            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc != null)
            {
                doc.SendStringToExecute(Resources.Strings.KB(), true, false, false);
            }
        }

        private void ModeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateDirectionEnabled();
        }

        private void BrowseButton_Click(object sender, EventArgs e)
        {
            BrowseHeaderFile();
        }

        /// <summary>
        /// Saves while the controls still hold the values shown on screen, then closes and sends
        /// the command.
        /// </summary>
        private void OkButton_Click(object sender, EventArgs e)
        {
            SaveSettings();
            CloseAndExecute();
        }

        /// <summary>
        /// Discards edits: nothing is written to the registry and no command is sent.
        /// </summary>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
