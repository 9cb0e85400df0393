/*
 * A modal Windows Forms dialog running inside AutoCAD collects plot settings, a set of frame
 * objects and an output folder, then passes them to PlotLoop.Run. The constructor first builds the
 * controls and fills the printer and plot-style lists. It then restores the saved registry values
 * while mLoading is true, so the change handlers stay idle, and only afterwards refreshes the
 * paper list, the size text and the selection count. After that, a printer change reloads the
 * papers through the ActiveX model-space layout, and the page option decides which pair the second
 * option list offers. Execute saves the settings, checks the folder and the selection, builds a
 * DrawingDefaults, closes the form and starts the plot run with a copy of the selected ids.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Interop;
using Microsoft.Win32;
using Resources;

namespace App
{
    /// <summary>
    /// The dialog's state lives in its control fields plus the selected id list, and that list
    /// survives repeated Select clicks until a successful new selection replaces it.
    /// </summary>
    public class BatchPlotForm : Form
    {
        private const string REG_PATH = @"Software\VB and VBA Program Settings\MyMacro\Settings";

        // Ui Controls
        private ComboBox cmbPrinter, cmbPaperName, cmbPlotStyle;
        private ComboBox cmbLayoutChoice, cmbPaperPref, cmbPageNoDecision;
        private ComboBox cmbSecondOption;
        private Label lblFinalSizeResult;
        private TextBox txtSaveFolder;
        private Button btnBrowse, btnSelect, btnCreate, btnCreateAndOpen, btnCancel;
        private Label lblSelectCount;
        /// <summary>
        /// True only inside the constructor. The printer, page-option and second-option handlers
        /// check it, so filling and restoring the combo boxes does not reload papers or recompute
        /// the size text halfway through setup.
        /// </summary>
        private bool mLoading;

        /// <summary>
        /// Entry point. It shows the dialog through AutoCAD's ShowModalDialog, so it is modal to
        /// the AutoCAD window. Any exception thrown while building or showing the form is reported
        /// in an error box and not passed on.
        /// </summary>
        public static void ShowForm()
        {
            try
            {
                using (BatchPlotForm dlg = new BatchPlotForm())
                {
                    dlg.StartPosition = FormStartPosition.CenterScreen;
                    Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(dlg);
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Show(Strings.Err1() + ex.Message, Strings.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Starts empty. Only a selection prompt that returns OK with at least one object replaces
        /// it, so a cancelled or failed prompt keeps the previous frames.
        /// </summary>
        private List<ObjectId> mSelectedObjectIds = new List<ObjectId>();

        /// <summary>
        /// The order of calls matters: LoadCfg needs the populated lists and the created controls,
        /// and the refresh calls run after mLoading is cleared so they see the restored values.
        /// </summary>
        public BatchPlotForm()
        {
            mLoading = true;
            InitializeCustomUI();
            PopulatePrinters();
            PopulateStyles();
            LoadCfg();
            mLoading = false;
            // Runs after LoadCfg so the restored printer decides which papers are listed. It reads
            // the paper box text before clearing and reselects it when it is still in the new
            // list.
            UpdateMediaList();
            // Derived purely from the current page option and second option texts, so it reflects
            // whatever LoadCfg restored.
            UpdateFinalSize();
            UpdateCountLabel();
        }

        /// <summary>
        /// Builds every control in code. y is the top of the next group box on the form and iy is
        /// the row position inside the current group. Each section advances y by its height plus a
        /// 10 or 13 pixel gap, for example 76 + 165 = 241 for section two, 241 + 185 = 426 for the
        /// folder box and 426 + 78 = 504 for the button row, which ends at 544 inside the 625-pixel
        /// client height.
        /// </summary>
        private void InitializeCustomUI()
        {
            this.Text = Strings.Title();
            this.ClientSize = new Size(535, 625);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.BackColor = Color.FromArgb(32, 32, 36);
            this.ForeColor = Color.White;
            this.Font = new Font(Strings.DefaultFontName(), 9.5f, FontStyle.Regular);

            // Header panel
            FormTheme.CreateHeaderPanel(this, Strings.HeaderTitle(), Strings.HeaderSubtitle(), Strings.HeaderIcon(), 64);

            // The first group box starts at 76, below the header panel added just above.
            int y = 76;

            // Section 1: Printer & Page Setup Box
            GroupBox gbPrint = new GroupBox();
            gbPrint.Text = Strings.SetupGroup();
            gbPrint.ForeColor = Color.FromArgb(0, 195, 255);
            gbPrint.Bounds = new Rectangle(15, y, 495, 155);
            this.Controls.Add(gbPrint);

            // Row positions are relative to the group box. Rows step by 31 pixels, and inputs sit
            // 3 pixels higher than their label row.
            int iy = 24;
            Label lblPrinter = new Label();
            lblPrinter.Text = Strings.PrinterLabel();
            lblPrinter.ForeColor = Color.White;
            lblPrinter.Bounds = new Rectangle(15, iy, 140, 22);
            gbPrint.Controls.Add(lblPrinter);

            cmbPrinter = new ComboBox();
            cmbPrinter.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbPrinter.Bounds = new Rectangle(160, iy - 3, 315, 25);
            // Selecting another printer reloads the paper list for that device once loading is
            // over.
            cmbPrinter.SelectedIndexChanged += CmbPrinter_SelectedIndexChanged;
            gbPrint.Controls.Add(cmbPrinter);

            iy += 31;
            Label lblPaper = new Label();
            lblPaper.Text = Strings.PaperNameLabel();
            lblPaper.ForeColor = Color.White;
            lblPaper.Bounds = new Rectangle(15, iy, 140, 22);
            gbPrint.Controls.Add(lblPaper);

            cmbPaperName = new ComboBox();
            cmbPaperName.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbPaperName.Bounds = new Rectangle(160, iy - 3, 315, 25);
            gbPrint.Controls.Add(cmbPaperName);

            iy += 31;
            Label lblPlotStyle = new Label();
            lblPlotStyle.Text = Strings.PlotStyleLabel();
            lblPlotStyle.ForeColor = Color.White;
            lblPlotStyle.Bounds = new Rectangle(15, iy, 140, 22);
            gbPrint.Controls.Add(lblPlotStyle);

            cmbPlotStyle = new ComboBox();
            // This is the only editable combo box, so the user can type a style name that is not
            // listed, and that typed text is what gets saved and passed on.
            cmbPlotStyle.DropDownStyle = ComboBoxStyle.DropDown;
            cmbPlotStyle.Bounds = new Rectangle(160, iy - 3, 155, 25);
            gbPrint.Controls.Add(cmbPlotStyle);

            Label lblPaperPref = new Label();
            lblPaperPref.Text = Strings.PaperPrefLabel();
            lblPaperPref.ForeColor = Color.White;
            lblPaperPref.Bounds = new Rectangle(325, iy, 55, 22);
            gbPrint.Controls.Add(lblPaperPref);

            cmbPaperPref = new ComboBox();
            cmbPaperPref.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbPaperPref.Items.AddRange(new object[] { Strings.HorizontalLabel(), Strings.VerticalLabel() });
            // Index 0 is the default until LoadCfg restores a saved orientation.
            cmbPaperPref.SelectedIndex = 0;
            cmbPaperPref.Bounds = new Rectangle(380, iy - 3, 95, 25);
            gbPrint.Controls.Add(cmbPaperPref);

            y += 165;

            // Section 2: Layout & Tool Option Box
            GroupBox gbMode = new GroupBox();
            gbMode.Text = Strings.ModeGroup();
            gbMode.ForeColor = Color.FromArgb(0, 195, 255);
            gbMode.Bounds = new Rectangle(15, y, 495, 175);
            this.Controls.Add(gbMode);

            iy = 24;
            Label lblLayout = new Label();
            lblLayout.Text = Strings.LayoutChoiceLabel();
            lblLayout.ForeColor = Color.White;
            lblLayout.Bounds = new Rectangle(15, iy, 140, 22);
            gbMode.Controls.Add(lblLayout);

            cmbLayoutChoice = new ComboBox();
            cmbLayoutChoice.DropDownStyle = ComboBoxStyle.DropDownList;
            // The chosen text decides both the prompt wording and the entity-type filter used by
            // BtnSelect_Click.
            cmbLayoutChoice.Items.AddRange(new object[] { Strings.BlockMode(), Strings.PolylineMode() });
            cmbLayoutChoice.SelectedIndex = 0;
            cmbLayoutChoice.Bounds = new Rectangle(160, iy - 3, 140, 25);
            gbMode.Controls.Add(cmbLayoutChoice);

            btnSelect = new Button();
            btnSelect.Text = Strings.SelectCadButton();
            btnSelect.Font = new Font(Strings.DefaultFontName(), 9f, FontStyle.Bold);
            btnSelect.BackColor = Color.FromArgb(0, 122, 204);
            btnSelect.ForeColor = Color.White;
            btnSelect.FlatStyle = FlatStyle.Flat;
            btnSelect.Bounds = new Rectangle(310, iy - 4, 165, 27);
            btnSelect.Click += BtnSelect_Click;
            gbMode.Controls.Add(btnSelect);

            iy += 31;
            Label lblPageNo = new Label();
            lblPageNo.Text = Strings.PageNoDecisionLabel();
            lblPageNo.ForeColor = Color.White;
            lblPageNo.Bounds = new Rectangle(15, iy, 140, 22);
            gbMode.Controls.Add(lblPageNo);

            cmbPageNoDecision = new ComboBox();
            cmbPageNoDecision.DropDownStyle = ComboBoxStyle.DropDownList;
            // The page option picks which pair of texts cmbSecondOption offers; see
            // UpdateSecondOptions.
            cmbPageNoDecision.Items.AddRange(new object[] { Strings.ContinuousNumberAssignment(), Strings.TextTagGroupingAssignment(), Strings.FloorGroupingAssignment(), Strings.FieldGroupingAssignment() });
            cmbPageNoDecision.SelectedIndex = 0;
            cmbPageNoDecision.Bounds = new Rectangle(160, iy - 3, 140, 25);
            // Changing the page option rebuilds the second option list and then the size text.
            cmbPageNoDecision.SelectedIndexChanged += CmbPageNoDecision_SelectedIndexChanged;
            gbMode.Controls.Add(cmbPageNoDecision);

            cmbSecondOption = new ComboBox();
            cmbSecondOption.DropDownStyle = ComboBoxStyle.DropDownList;
            // The starting pair matches what UpdateSecondOptions offers for the default first page
            // option, so the two boxes agree before any change.
            cmbSecondOption.Items.AddRange(new object[] { Strings.FloorGroupingAssignment(), Strings.FieldGroupingAssignment() });
            cmbSecondOption.SelectedIndex = 0;
            cmbSecondOption.Bounds = new Rectangle(310, iy - 3, 165, 25);
            cmbSecondOption.SelectedIndexChanged += CmbSecondOption_SelectedIndexChanged;
            gbMode.Controls.Add(cmbSecondOption);

            iy += 33;
            Label lblFinalSize = new Label();
            lblFinalSize.Text = Strings.FinalSizeCalcLabel();
            lblFinalSize.ForeColor = Color.FromArgb(180, 180, 180);
            lblFinalSize.Bounds = new Rectangle(15, iy, 140, 20);
            gbMode.Controls.Add(lblFinalSize);

            lblFinalSizeResult = new Label();
            lblFinalSizeResult.Font = new Font(Strings.ResultFontName(), 10.5f, FontStyle.Bold);
            lblFinalSizeResult.ForeColor = Color.FromArgb(255, 215, 0);
            lblFinalSizeResult.BackColor = Color.FromArgb(22, 22, 24);
            lblFinalSizeResult.BorderStyle = BorderStyle.FixedSingle;
            lblFinalSizeResult.TextAlign = ContentAlignment.MiddleCenter;
            // Shows one of the FinalSize texts picked by UpdateFinalSize; the user cannot edit it.
            lblFinalSizeResult.Bounds = new Rectangle(160, iy - 2, 140, 52);
            gbMode.Controls.Add(lblFinalSizeResult);

            lblSelectCount = new Label();
            lblSelectCount.Text = Strings.NoSelection();
            lblSelectCount.Font = new Font(Strings.DefaultFontName(), 9f, FontStyle.Italic);
            lblSelectCount.ForeColor = Color.FromArgb(200, 200, 200);
            // The constructor's UpdateCountLabel call replaces this starting text right away.
            lblSelectCount.Bounds = new Rectangle(310, iy + 12, 175, 36);
            gbMode.Controls.Add(lblSelectCount);

            y += 185;

            // Section 3: Disk directory Box
            GroupBox gbFolder = new GroupBox();
            gbFolder.Text = Strings.SavePathGroup();
            gbFolder.ForeColor = Color.FromArgb(0, 195, 255);
            gbFolder.Bounds = new Rectangle(15, y, 495, 65);
            this.Controls.Add(gbFolder);

            txtSaveFolder = new TextBox();
            txtSaveFolder.Bounds = new Rectangle(15, 25, 380, 25);
            gbFolder.Controls.Add(txtSaveFolder);

            btnBrowse = new Button();
            btnBrowse.Text = Strings.BrowseButton();
            btnBrowse.BackColor = Color.FromArgb(60, 60, 65);
            btnBrowse.ForeColor = Color.White;
            btnBrowse.FlatStyle = FlatStyle.Flat;
            btnBrowse.Bounds = new Rectangle(405, 24, 75, 27);
            btnBrowse.Click += BtnBrowse_Click;
            gbFolder.Controls.Add(btnBrowse);

            y += 78;

            // Action buttons
            btnCreate = new Button();
            btnCreate.Text = Strings.CreateAndSaveOnlyButton();
            btnCreate.Font = new Font(Strings.DefaultFontName(), 9.5f, FontStyle.Bold);
            btnCreate.BackColor = Color.FromArgb(0, 122, 204);
            btnCreate.ForeColor = Color.White;
            btnCreate.FlatStyle = FlatStyle.Flat;
            btnCreate.Bounds = new Rectangle(15, y, 175, 40);
            btnCreate.Click += BtnCreate_Click;
            this.Controls.Add(btnCreate);

            btnCreateAndOpen = new Button();
            btnCreateAndOpen.Text = Strings.CreateAndOpenButton();
            btnCreateAndOpen.Font = new Font(Strings.DefaultFontName(), 9.5f, FontStyle.Bold);
            btnCreateAndOpen.BackColor = Color.FromArgb(40, 167, 69);
            btnCreateAndOpen.ForeColor = Color.White;
            btnCreateAndOpen.FlatStyle = FlatStyle.Flat;
            btnCreateAndOpen.Bounds = new Rectangle(200, y, 175, 40);
            btnCreateAndOpen.Click += BtnCreateAndOpen_Click;
            this.Controls.Add(btnCreateAndOpen);

            btnCancel = new Button();
            btnCancel.Text = Strings.CancelButton();
            btnCancel.BackColor = Color.FromArgb(65, 65, 70);
            btnCancel.ForeColor = Color.White;
            btnCancel.FlatStyle = FlatStyle.Flat;
            btnCancel.Bounds = new Rectangle(385, y, 125, 40);
            btnCancel.Click += BtnCancel_Click;
            this.Controls.Add(btnCancel);

            // Called after every control has been added, so the theme reaches the whole control
            // tree.
            FormTheme.ApplyDarkTheme(this);
        }

        /// <summary>
        /// Fills the printer list from three sources in order: the layout's plot devices, four
        /// fallback names, and the installed Windows printers. Items.Contains uses exact string
        /// matches to skip duplicates. An ActiveX failure only drops the first source, so the list
        /// is never left without the fallbacks.
        /// </summary>
        private void PopulatePrinters()
        {
            cmbPrinter.Items.Clear();
            // Load actual layout configured printers first
            try
            {
                var acadApp = (AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
                AcadDocument doc = acadApp.ActiveDocument;
                // The model-space layout of the active drawing is the source of device names.
                // RefreshPlotDeviceInfo runs first so the list reflects the current device
                // configuration.
                Autodesk.AutoCAD.Interop.Common.AcadLayout layout = doc.ModelSpace.Layout;
                layout.RefreshPlotDeviceInfo();
                object names = layout.GetPlotDeviceNames();
                // GetPlotDeviceNames returns a plain object, so the pattern check accepts only an
                // array and ignores anything else.
                if (names is Array arr)
                {
                    foreach (object o in arr)
                    {
                        if (o != null)
                        {
                            string str = o.ToString();
                            if (!cmbPrinter.Items.Contains(str))
                                cmbPrinter.Items.Add(str);
                        }
                    }
                }
            }
            catch { }

            // Supplement with common printers and the installed system printers
            string[] commonPrinters = { Strings.FallbackPrinter1(), Strings.FallbackPrinter2(), Strings.FallbackPrinter3(), Strings.FallbackPrinter4() };
            foreach (string c in commonPrinters)
            {
                if (!cmbPrinter.Items.Contains(c)) cmbPrinter.Items.Add(c);
            }
            foreach (string pr in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
            {
                if (!cmbPrinter.Items.Contains(pr)) cmbPrinter.Items.Add(pr);
            }

            // Selecting index 0 raises SelectedIndexChanged, but during construction mLoading
            // blocks the paper reload.
            if (cmbPrinter.Items.Count > 0) cmbPrinter.SelectedIndex = 0;
        }

        /// <summary>
        /// Same approach as PopulatePrinters: layout style-table names first, then the four
        /// fallback names not already listed, and the first item selected. Failures in the ActiveX
        /// part are swallowed.
        /// </summary>
        private void PopulateStyles()
        {
            cmbPlotStyle.Items.Clear();
            // Load layout standard styles
            try
            {
                var acadApp = (AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
                AcadDocument doc = acadApp.ActiveDocument;
                Autodesk.AutoCAD.Interop.Common.AcadLayout layout = doc.ModelSpace.Layout;
                object names = layout.GetPlotStyleTableNames();
                if (names is Array arr)
                {
                    foreach (object o in arr)
                    {
                        if (o != null)
                        {
                            string str = o.ToString();
                            if (!cmbPlotStyle.Items.Contains(str))
                                cmbPlotStyle.Items.Add(str);
                        }
                    }
                }
            }
            catch { }

            string[] fallback = { Strings.FallbackPlotStyle1(), Strings.FallbackPlotStyle2(), Strings.FallbackPlotStyle3(), Strings.FallbackPlotStyle4() };
            foreach (string f in fallback)
            {
                if (!cmbPlotStyle.Items.Contains(f)) cmbPlotStyle.Items.Add(f);
            }
            if (cmbPlotStyle.Items.Count > 0) cmbPlotStyle.SelectedIndex = 0;
        }

        /// <summary>
        /// Rebuilds the paper list for the printer currently shown. The old text is remembered
        /// first because Items.Clear loses the selection.
        /// </summary>
        private void UpdateMediaList()
        {
            string curSel = cmbPaperName.Text;
            cmbPaperName.Items.Clear();

            try
            {
                string pName = cmbPrinter.Text;
                if (!string.IsNullOrEmpty(pName))
                {
                    var acadApp = (AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
                    AcadDocument doc = acadApp.ActiveDocument;
                    Autodesk.AutoCAD.Interop.Common.AcadLayout layout = doc.ModelSpace.Layout;
                    // Assigning ConfigName changes the active drawing's model-space layout device
                    // so that GetCanonicalMediaNames reports that printer's papers. The setting
                    // stays on the layout.
                    layout.ConfigName = pName;
                    layout.RefreshPlotDeviceInfo();

                    object medias = layout.GetCanonicalMediaNames();
                    if (medias is Array arr)
                    {
                        foreach (object o in arr)
                        {
                            if (o != null)
                            {
                                string str = o.ToString();
                                if (!cmbPaperName.Items.Contains(str))
                                    cmbPaperName.Items.Add(str);
                            }
                        }
                    }
                }
            }
            catch { }

            // The nine fallback papers are used only when nothing was listed, for example with an
            // empty printer name, a thrown exception or a device reporting no media.
            if (cmbPaperName.Items.Count == 0)
            {
                cmbPaperName.Items.AddRange(new object[] { Strings.FallbackPaper1(), Strings.FallbackPaper2(), Strings.FallbackPaper3(), Strings.FallbackPaper4(), Strings.DefaultPaperName(), Strings.FallbackPaper5(), Strings.FallbackPaper6(), Strings.FallbackPaper7(), Strings.FallbackPaper8() });
            }

            // The selection has three levels of priority: an exact match of the previous text,
            // then the first item containing DefaultPaperName ignoring case, then item 0. For
            // example, if the previous paper is missing for the new printer, index stays -1, the
            // substring loop finds the first matching item at i, and that item is selected.
            int index = -1;
            if (!string.IsNullOrEmpty(curSel))
            {
                index = cmbPaperName.FindStringExact(curSel);
            }
            if (index < 0)
            {
                for (int i = 0; i < cmbPaperName.Items.Count; i++)
                {
                    string it = cmbPaperName.Items[i].ToString();
                    if (it.IndexOf(Strings.DefaultPaperName(), StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        index = i;
                        break;
                    }
                }
            }

            if (index >= 0) cmbPaperName.SelectedIndex = index;
            else if (cmbPaperName.Items.Count > 0) cmbPaperName.SelectedIndex = 0;
        }

        /// <summary>
        /// The second list always holds a pair of texts that depends on the page option. The first
        /// two page options get the floor and field pair, and the other two get the continuous and
        /// text-tag pair. The old choice is kept only when it equals the second item of the new
        /// pair. Otherwise the first item is selected. For example, switching the page option to
        /// the floor option while field was chosen gives the continuous and text-tag pair, and
        /// since field is not text-tag, index 0 is selected.
        /// </summary>
        private void UpdateSecondOptions()
        {
            string pageNo = cmbPageNoDecision.Text;
            string secondOption = cmbSecondOption.Text;
            cmbSecondOption.Items.Clear();

            if (pageNo == Strings.ContinuousNumberAssignment() || pageNo == Strings.TextTagGroupingAssignment())
            {
                cmbSecondOption.Items.Add(Strings.FloorGroupingAssignment());
                cmbSecondOption.Items.Add(Strings.FieldGroupingAssignment());
                cmbSecondOption.SelectedIndex = secondOption == Strings.FieldGroupingAssignment() ? 1 : 0;
            }
            else
            {
                cmbSecondOption.Items.Add(Strings.ContinuousNumberAssignment());
                cmbSecondOption.Items.Add(Strings.TextTagGroupingAssignment());
                cmbSecondOption.SelectedIndex = secondOption == Strings.TextTagGroupingAssignment() ? 1 : 0;
            }

            // Recomputes the size text for the rebuilt pair.
            UpdateFinalSize();
        }

        /// <summary>
        /// Maps the eight valid combinations of page option and second option to the eight
        /// FinalSize texts. For example, the floor option with text-tag gives FinalSize6. Any other
        /// combination, including empty text, falls back to FinalSize1.
        /// </summary>
        private void UpdateFinalSize()
        {
            string pageNo = cmbPageNoDecision.Text;
            string secondOption = cmbSecondOption.Text;

            if (pageNo == Strings.ContinuousNumberAssignment() && secondOption == Strings.FloorGroupingAssignment())
                lblFinalSizeResult.Text = Strings.FinalSize1();
            else if (pageNo == Strings.TextTagGroupingAssignment() && secondOption == Strings.FloorGroupingAssignment())
                lblFinalSizeResult.Text = Strings.FinalSize2();
            else if (pageNo == Strings.ContinuousNumberAssignment() && secondOption == Strings.FieldGroupingAssignment())
                lblFinalSizeResult.Text = Strings.FinalSize3();
            else if (pageNo == Strings.TextTagGroupingAssignment() && secondOption == Strings.FieldGroupingAssignment())
                lblFinalSizeResult.Text = Strings.FinalSize4();
            else if (pageNo == Strings.FloorGroupingAssignment() && secondOption == Strings.ContinuousNumberAssignment())
                lblFinalSizeResult.Text = Strings.FinalSize5();
            else if (pageNo == Strings.FloorGroupingAssignment() && secondOption == Strings.TextTagGroupingAssignment())
                lblFinalSizeResult.Text = Strings.FinalSize6();
            else if (pageNo == Strings.FieldGroupingAssignment() && secondOption == Strings.ContinuousNumberAssignment())
                lblFinalSizeResult.Text = Strings.FinalSize7();
            else if (pageNo == Strings.FieldGroupingAssignment() && secondOption == Strings.TextTagGroupingAssignment())
                lblFinalSizeResult.Text = Strings.FinalSize8();
            else
                lblFinalSizeResult.Text = Strings.FinalSize1();
        }

        private void CmbPageNoDecision_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!mLoading) UpdateSecondOptions();
        }

        /// <summary>
        /// A non-empty selection shows the formatted count in green. A null or empty list shows the
        /// nothing-selected text in gray.
        /// </summary>
        private void UpdateCountLabel()
        {
            if (mSelectedObjectIds != null && mSelectedObjectIds.Count > 0)
            {
                lblSelectCount.Text = string.Format(Strings.SelectedCountFormat(), mSelectedObjectIds.Count);
                lblSelectCount.ForeColor = Color.FromArgb(40, 220, 100);
            }
            else
            {
                lblSelectCount.Text = Strings.NothingSelected();
                lblSelectCount.ForeColor = Color.FromArgb(190, 190, 190);
            }
        }

        /// <summary>
        /// Also called by Execute with null arguments when no frames are selected yet. With no
        /// active document it returns before touching the selection or the label.
        /// </summary>
        private void BtnSelect_Click(object sender, EventArgs e)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;

            Editor ed = doc.Editor;
            try
            {
                // StartUserInteraction hides the modal dialog while the user picks objects in the
                // drawing, and disposing it brings the dialog back.
                using (ed.StartUserInteraction(this.Handle))
                {
                    PromptSelectionOptions pso = new PromptSelectionOptions();
                    pso.MessageForAdding = string.Format(Strings.SelectPromptFormat(), cmbLayoutChoice.Text == Strings.BlockMode() ? Strings.BlockPromptName() : Strings.PolylinePromptName());

                    TypedValue[] filterList;
                    // The filter uses the DXF start code with the entity name matching the chosen
                    // frame type, so the prompt accepts only that kind of object.
                    if (cmbLayoutChoice.Text == Strings.BlockMode())
                    {
                        filterList = new TypedValue[] { new TypedValue((int)DxfCode.Start, Strings.BlockDxfName()) };
                    }
                    else
                    {
                        filterList = new TypedValue[] { new TypedValue((int)DxfCode.Start, Strings.PolylineDxfName()) };
                    }

                    SelectionFilter filter = new SelectionFilter(filterList);
                    PromptSelectionResult psr = ed.GetSelection(pso, filter);
                    // Only an OK result with at least one object replaces the stored ids. A cancel
                    // or an empty pick leaves the earlier selection in place.
                    if (psr.Status == PromptStatus.OK && psr.Value != null && psr.Value.Count > 0)
                    {
                        mSelectedObjectIds = new List<ObjectId>(psr.Value.GetObjectIds());
                        ed.WriteMessage(string.Format(Strings.SelectedMessageFormat(), mSelectedObjectIds.Count));
                    }
                }
            }
            catch (Exception ex)
            {
                // Selection errors go to the command line, not to a message box, and the label is
                // still refreshed below.
                ed.WriteMessage(Strings.SelectErrorPrefix() + ex.Message + Strings.SelectErrorSuffix());
            }
            UpdateCountLabel();
        }

        /// <summary>
        /// Also called directly by Execute when the folder is missing. The text box changes only
        /// when the user confirms the dialog with OK.
        /// </summary>
        private void BtnBrowse_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                fbd.Description = Strings.FolderDialogDescription();
                // An existing folder is used as the starting path; any other text is ignored.
                if (!string.IsNullOrEmpty(txtSaveFolder.Text) && Directory.Exists(txtSaveFolder.Text))
                    fbd.SelectedPath = txtSaveFolder.Text;

                if (fbd.ShowDialog() == DialogResult.OK)
                {
                    txtSaveFolder.Text = fbd.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Restores the eight settings from the current-user registry key at
        /// Strings.RegistryPath(). A missing key leaves the form defaults. The GetValue defaults
        /// apply only when a value name is absent. A value that is not a string becomes null
        /// through "as" and is skipped, like an empty one. Any registry exception is swallowed.
        /// </summary>
        private void LoadCfg()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Strings.RegistryPath()))
                {
                    if (key == null) return;

                    string printer = key.GetValue(Strings.RegPrinter(), Strings.EmptyValue()) as string;
                    if (!string.IsNullOrEmpty(printer)) cmbPrinter.Text = printer;

                    string paperName = key.GetValue(Strings.RegPaperName(), Strings.EmptyValue()) as string;
                    // The paper list is filled for the restored printer first, so the saved paper
                    // can be selected in it.
                    if (!string.IsNullOrEmpty(paperName)) { UpdateMediaList(); cmbPaperName.Text = paperName; }

                    string plotStyle = key.GetValue(Strings.RegPlotStyle(), Strings.FallbackPlotStyle1()) as string;
                    if (!string.IsNullOrEmpty(plotStyle)) cmbPlotStyle.Text = plotStyle;

                    string paperPref = key.GetValue(Strings.RegPaperPref(), Strings.DefaultPaperPref()) as string;
                    if (!string.IsNullOrEmpty(paperPref)) cmbPaperPref.Text = paperPref;

                    string layoutChoice = key.GetValue(Strings.RegLayoutChoice(), Strings.BlockMode()) as string;
                    if (!string.IsNullOrEmpty(layoutChoice)) cmbLayoutChoice.Text = layoutChoice;

                    string pageNoDecision = key.GetValue(Strings.RegPageNoDecision(), Strings.ContinuousNumberAssignment()) as string;
                    // Runs with mLoading still true, so the second option list is rebuilt here
                    // for the restored page option before the saved second option is selected.
                    if (!string.IsNullOrEmpty(pageNoDecision)) { cmbPageNoDecision.Text = pageNoDecision; UpdateSecondOptions(); }

                    string secondOption = key.GetValue(Strings.RegScaleLines(), Strings.FloorGroupingAssignment()) as string;
                    if (!string.IsNullOrEmpty(secondOption)) cmbSecondOption.Text = secondOption;

                    string saveFolder = key.GetValue(Strings.RegSaveFolder(), Strings.EmptyValue()) as string;
                    if (!string.IsNullOrEmpty(saveFolder)) txtSaveFolder.Text = saveFolder;
                }
            }
            catch { }
        }

        /// <summary>
        /// CreateSubKey opens the key or creates it, then all eight control texts are written as
        /// strings. Only Execute and the Cancel button call this method, and any error is
        /// swallowed.
        /// </summary>
        private void SaveCfg()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Strings.RegistryPath()))
                {
                    if (key == null) return;
                    key.SetValue(Strings.RegPrinter(), cmbPrinter.Text);
                    key.SetValue(Strings.RegPaperName(), cmbPaperName.Text);
                    key.SetValue(Strings.RegPlotStyle(), cmbPlotStyle.Text);
                    key.SetValue(Strings.RegPaperPref(), cmbPaperPref.Text);
                    key.SetValue(Strings.RegLayoutChoice(), cmbLayoutChoice.Text);
                    key.SetValue(Strings.RegPageNoDecision(), cmbPageNoDecision.Text);
                    key.SetValue(Strings.RegScaleLines(), cmbSecondOption.Text);
                    key.SetValue(Strings.RegSaveFolder(), txtSaveFolder.Text);
                }
            }
            catch { }
        }

        /// <summary>
        /// Each control's text goes to its own slot: printer, paper, plot style table, orientation,
        /// frame type, page-number option, second page-number option and output folder. Changing
        /// a pairing here changes what the plot run receives.
        /// </summary>
        private DrawingDefaults BuildModel()
        {
            DrawingDefaults cfg = new DrawingDefaults();
            cfg.PlotDevice(cmbPrinter.Text);
            cfg.PaperName(cmbPaperName.Text);
            cfg.PlotStyleTable(cmbPlotStyle.Text);
            cfg.Orientation(cmbPaperPref.Text);
            cfg.FrameType(cmbLayoutChoice.Text);
            cfg.PageNumberOption(cmbPageNoDecision.Text);
            cfg.SecondPageNumberOption(cmbSecondOption.Text);
            cfg.OutputFolder(txtSaveFolder.Text);
            return cfg;
        }

        /// <summary>
        /// Settings are saved first, so they persist even when the folder or selection check below
        /// aborts the run.
        /// </summary>
        private void Execute(bool saveOnly)
        {
            SaveCfg();

            // Require a valid save folder for file output
            bool needsFolder = cmbPrinter.Text.IndexOf(Strings.PdfLower(), StringComparison.OrdinalIgnoreCase) >= 0 || cmbPrinter.Text.IndexOf(Strings.PdfUpper(), StringComparison.OrdinalIgnoreCase) >= 0 || cmbPrinter.Text.EndsWith(Strings.JpgLower(), StringComparison.OrdinalIgnoreCase) || !string.IsNullOrEmpty(txtSaveFolder.Text);
            // The check applies when the printer name contains either PDF marker, ends with the
            // JPG marker, or a folder has been typed. For example, a printer name with no marker
            // and an empty folder skips the check entirely.
            if (needsFolder)
            {
                if (string.IsNullOrEmpty(txtSaveFolder.Text) || !Directory.Exists(txtSaveFolder.Text))
                {
                    MessageBoxHelper.Show(Strings.PromptSaveFolder(), Strings.PromptTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // The folder browser opens once. If the folder is still empty or missing
                    // afterwards, the run stops silently.
                    BtnBrowse_Click(null, null);
                    if (string.IsNullOrEmpty(txtSaveFolder.Text) || !Directory.Exists(txtSaveFolder.Text)) return;
                }
            }

            if (mSelectedObjectIds == null || mSelectedObjectIds.Count == 0)
            {
                // With no frames stored, the selection prompt opens once. If it still yields
                // nothing, a warning is shown and the run stops.
                BtnSelect_Click(null, null);
                if (mSelectedObjectIds == null || mSelectedObjectIds.Count == 0)
                {
                    MessageBoxHelper.Show(Strings.NoFrameSelected(), Strings.PromptTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }

            DrawingDefaults settings = BuildModel();
            // Save-only mode is carried in the settings object as well as passed to Run.
            settings.SaveOnly(saveOnly);

            // The ids are copied into a new list before Close. PlotLoop.Run is then called from
            // inside this button handler after the close is requested.
            List<ObjectId> selectedIds = new List<ObjectId>(mSelectedObjectIds);
            this.Close();

            // Run the batch plot
            PlotLoop.Run(settings, selectedIds, saveOnly);
        }

        private void CmbPrinter_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Reloads papers only after construction. During setup the constructor performs the
            // single reload itself.
            if (!mLoading) UpdateMediaList();
        }

        private void CmbSecondOption_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!mLoading) UpdateFinalSize();
        }


        /// <summary>
        /// The create button runs with saveOnly true and the create-and-open button with false.
        /// Cancel also saves the settings before closing, but it never plots.
        /// </summary>
        private void BtnCreate_Click(object sender, EventArgs ev) { Execute(true); }
        private void BtnCreateAndOpen_Click(object sender, EventArgs ev) { Execute(false); }
        private void BtnCancel_Click(object sender, EventArgs ev) { SaveCfg(); this.Close(); }
    }
}
