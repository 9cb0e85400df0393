/*
 * A modeless dialog fills a dropdown with the active drawing's layer names and maps four buttons
 * to command strings queued into that drawing. Each button passes a token to RunAction, which
 * closes the form and compares the token to choose a command. Two tokens lead to the same command.
 * The layer token builds its command from the selected name after stripping several substrings.
 * Layers are read once, in the constructor, so layers created later appear only after the dialog
 * is reopened.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Acad = Autodesk.AutoCAD.ApplicationServices.Application;
using AcDb = Autodesk.AutoCAD.DatabaseServices;

namespace App
{
    /// <summary>
    /// Layer picker window.
    /// The buttons call existing AutoCAD commands; no separate drawing routine is added.
    /// </summary>
    public class LayerPickerForm : Form
    {
        /// <summary>Layer dropdown: the layers already in the current drawing.</summary>
        private ComboBox layerComboBox;

        /// <summary>First command button.</summary>
        private Button firstCommandButton;

        /// <summary>Second command button.</summary>
        private Button secondCommandButton;

        /// <summary>Third command button.</summary>
        private Button thirdCommandButton;

        /// <summary>Button that runs the command for the selected layer.</summary>
        private Button layerCommandButton;

        /// <summary>Button that closes the window.</summary>
        private Button closeButton;

        /// <summary>
        /// Shows the layer picker window without blocking.
        /// </summary>
        public static void ShowModeless()
        {
            // Errors while building or showing the form are reported with the exception message
            // appended to JZ()'s text.
            try
            {
                var form = new LayerPickerForm();
                form.StartPosition = FormStartPosition.CenterScreen;
                form.TopMost = true;

                try
                {
                    // If ShowModelessDialog throws, a plain Show plus BringToFront still puts the
                    // form in front.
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
                MessageBoxHelper.Show(Resources.Strings.JZ() + ex.Message, Resources.Strings.Jz(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Initializes the window: creates the controls, then loads the current DWG's layers.
        /// </summary>
        public LayerPickerForm()
        {
            // LoadLayers fills layerComboBox, so InitializeComponent has to run first.
            InitializeComponent();
            LoadLayers();
        }

        /// <summary>
        /// Sets up the window and buttons in native AutoCAD style.
        /// </summary>
        private void InitializeComponent()
        {
            Text = Resources.Strings.jA();
            ClientSize = new Size(460, 295);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            FormTheme.CreateHeaderPanel(this, Resources.Strings.ja(), Resources.Strings.jB(), Resources.Strings.JS(), 64);

            int top = 80;
            var lblLayer = new Label
            {
                Text = Resources.Strings.jb(),
                Bounds = new Rectangle(20, top + 3, 150, 24)
            };
            Controls.Add(lblLayer);

            layerComboBox = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Bounds = new Rectangle(175, top, 265, 26)
            };
            Controls.Add(layerComboBox);

            top += 44;
            firstCommandButton = new Button
            {
                Text = Resources.Strings.jC(),
                Bounds = new Rectangle(20, top, 205, 36)
            };
            firstCommandButton.Click += delegate { RunAction(Resources.Strings.jE()); };
            Controls.Add(firstCommandButton);

            secondCommandButton = new Button
            {
                Text = Resources.Strings.jc(),
                Bounds = new Rectangle(235, top, 205, 36)
            };
            secondCommandButton.Click += delegate { RunAction(Resources.Strings.je()); };
            Controls.Add(secondCommandButton);

            top += 46;
            thirdCommandButton = new Button
            {
                Text = Resources.Strings.jD(),
                Bounds = new Rectangle(20, top, 205, 36)
            };
            thirdCommandButton.Click += delegate { RunAction(Resources.Strings.jF()); };
            Controls.Add(thirdCommandButton);

            layerCommandButton = new Button
            {
                Text = Resources.Strings.jd(),
                Bounds = new Rectangle(235, top, 205, 36)
            };
            layerCommandButton.Click += delegate { RunAction(Resources.Strings.jf()); };
            Controls.Add(layerCommandButton);

            top += 50;
            closeButton = new Button
            {
                Text = Resources.Strings.Jw(),
                Bounds = new Rectangle(320, top, 120, 36)
            };
            closeButton.Click += delegate { Close(); };
            Controls.Add(closeButton);

            FormTheme.ApplyDarkTheme(this);
        }

        /// <summary>
        /// Reads the layer table of the current AutoCAD document and fills the layer dropdown.
        /// </summary>
        private void LoadLayers()
        {
            try
            {
                // With no drawing open there is no active document, so the dropdown stays empty
                // and the layer button sends nothing.
                var doc = Acad.DocumentManager.MdiActiveDocument;
                if (doc == null)
                {
                    return;
                }

                AcDb.Database db = doc.Database;
                // The layer table and its records are opened read-only in one transaction. It is
                // committed at the end rather than left to abort on dispose, which is the usual
                // pattern even when nothing changes.
                using (AcDb.Transaction tr = db.TransactionManager.StartTransaction())
                {
                    AcDb.LayerTable layerTable = tr.GetObject(db.LayerTableId, AcDb.OpenMode.ForRead) as AcDb.LayerTable;
                    if (layerTable != null)
                    {
                        foreach (AcDb.ObjectId id in layerTable)
                        {
                            // Only records that cast to LayerTableRecord contribute a name; each
                            // name is added in table order.
                            AcDb.LayerTableRecord ltr = tr.GetObject(id, AcDb.OpenMode.ForRead) as AcDb.LayerTableRecord;
                            if (ltr != null)
                            {
                                layerComboBox.Items.Add(ltr.Name);
                            }
                        }
                    }

                    tr.Commit();
                }

                // Selecting the first entry gives the layer button a value straight away. With no
                // layers, Text stays empty and the layer action does nothing.
                if (layerComboBox.Items.Count > 0)
                {
                    layerComboBox.SelectedIndex = 0;
                }
            }
            catch
            {
                // The window still opens when reading the layers fails.
            }
        }

        /// <summary>
        /// Maps a button click to an AutoCAD command and runs it.
        /// </summary>
        /// <param name="action">The token passed by the button.</param>
        private void RunAction(string action)
        {
            // The layer name is read before the form closes, since closing disposes the combo
            // box. The form closes first on every path, even when the checks below stop the action.
            string layer = layerComboBox.Text;
            Close();

            var doc = Acad.DocumentManager.MdiActiveDocument;
            if (doc == null || action == null)
            {
                return;
            }

            // The first and second buttons both send jG(), so they run the same command.
            if (action == Resources.Strings.jE() || action == Resources.Strings.je())
            {
                doc.SendStringToExecute(Resources.Strings.jG(), true, false, false);
            }
            else if (action == Resources.Strings.jF())
            {
                doc.SendStringToExecute(Resources.Strings.jg(), true, false, false);
            }
            else if (action == Resources.Strings.jf())
            {
                // For a DropDownList combo, Text is the selected layer's name.
                if (!string.IsNullOrEmpty(layer))
                {
                    // Seven substrings are each replaced by E(), in this order, and the ends are
                    // trimmed. The cleaned name sits between ji() and jJ() in the command string,
                    // so a name reduced to nothing sends no command.
                    string safeLayer = layer
                        .Replace(Resources.Strings.cP(), Resources.Strings.E())
                        .Replace(Resources.Strings.cq(), Resources.Strings.E())
                        .Replace(Resources.Strings.jH(), Resources.Strings.E())
                        .Replace(Resources.Strings.aP(), Resources.Strings.E())
                        .Replace(Resources.Strings.jh(), Resources.Strings.E())
                        .Replace(Resources.Strings.jI(), Resources.Strings.E())
                        .Replace(Resources.Strings.cp(), Resources.Strings.E())
                        .Trim();
                    if (!string.IsNullOrEmpty(safeLayer))
                    {
                        doc.SendStringToExecute(Resources.Strings.ji() + safeLayer + Resources.Strings.jJ(), true, false, false);
                    }
                }
            }
        }
    }
}
