/*
 * Shows one reusable window that lists the add-in's commands in a grid backed by a DataTable, and
 * starts the matching tool when a row is double-clicked. The static ShowWindow creates the form
 * once and afterwards reshows or raises that same instance. When the user closes the window it is
 * only hidden, so the loaded table and the current filter survive until the next F1. Rows can be
 * narrowed in two ways, and both write the table's DefaultView.RowFilter: free text typed into the
 * filter box, and category buttons that clear that text first. A double-click reads the clicked
 * row's code cell, and RunCommand maps that code to the form or dialog to open.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;

namespace App
{
    /// <summary>
    /// The constructor builds the controls before loading rows, because LoadCommands binds the grid
    /// created in InitializeLayout and then styles its columns.
    /// </summary>
    public class CommandBrowserForm : Form
    {
        /// <summary>
        /// Serialises the check-and-create of the static instance inside ShowWindow.
        /// </summary>
        static readonly object syncRoot = new object();

        /// <summary>
        /// Binds one category button to its label text and to the owning form, so each button's
        /// Click passes its own label.
        /// </summary>
        sealed class CategoryButtonHandler
        {
            public string Category;
            public CommandBrowserForm Owner;

            /// <summary>
            /// Passes the stored label straight to FilterByCategory. Owner must be set before the
            /// button can be clicked, as InitializeLayout does.
            /// </summary>
            public void OnClick(object sender, EventArgs e)
            {
                Owner.FilterByCategory(Category);
            }
        }
        DataGridView grid;
        TextBox filterBox;
        DataTable table;
        /// <summary>
        /// The single shared form. It can hold a disposed form after a close for a reason other
        /// than UserClosing, and ShowWindow detects that and replaces it.
        /// </summary>
        static CommandBrowserForm instance;

        /*
        <summary>
        Opens the table viewer or brings it to the front (single instance).
        </summary>
        */
        public static void ShowWindow()
        {
            try
            {
                lock (syncRoot)
                {
                    // Recreates the form when it was never built or has been disposed; otherwise
                    // the existing table and filter are reused.
                    if (instance == null || instance.IsDisposed)
                    {
                        instance = new CommandBrowserForm();
                        instance.StartPosition = FormStartPosition.CenterScreen;
                    }
                    if (!instance.Visible)
                    {
                        try
                        {
                            // A hidden form is shown through the host's modeless dialog call. If
                            // that throws, a plain Show is used instead. Either way the method
                            // returns here, because only an already visible window needs raising.
                            Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(instance);
                            return;
                        }
                        catch
                        {
                            instance.Show();
                            return;
                        }
                    }
                    // An already visible but minimized window is restored first, so that the
                    // following BringToFront and Focus act on a window the user can see.
                    if (instance.WindowState == FormWindowState.Minimized)
                    {
                        instance.WindowState = FormWindowState.Normal;
                    }
                    instance.BringToFront();
                    instance.Focus();
                }
            }
            catch
            {
                // Any failure above ends in one last attempt to show whatever instance exists, and
                // a failure of that attempt is ignored too.
                if (instance != null)
                {
                    try
                    {
                        instance.Show();
                    }
                    catch
                    {
                    }
                }
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // User closes, from the title bar or from the footer button through OnCloseClick, are
            // cancelled and turned into Hide, so the instance stays alive. Other close reasons,
            // such as host shutdown, go to the base handler and close the form normally.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
                return;
            }
            base.OnFormClosing(e);
        }

        public CommandBrowserForm()
        {
            InitializeLayout();
            LoadCommands();
        }

        /// <summary>
        /// Adds the header and filter panels docked at the top, the footer docked at the bottom,
        /// and the grid docked to fill. The final grid.BringToFront makes the grid dock last, so
        /// Fill takes only the space the other panels leave.
        /// </summary>
        void InitializeLayout()
        {
            Text = Resources.Strings.la();
            Size = new Size(950, 700);
            MinimumSize = new Size(750, 500);
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.FromArgb(17, 24, 39);
            ForeColor = Color.White;
            Font = new Font(Resources.Strings.G(), 9.5f);

            // Header panel
            Panel header = new Panel();
            header.Dock = DockStyle.Top;
            header.Height = 88;
            header.BackColor = Color.FromArgb(15, 23, 42);
            header.Padding = new Padding(16, 10, 16, 10);

            Label titleLabel = new Label();
            titleLabel.Text = Resources.Strings.lB();
            titleLabel.Font = new Font(Resources.Strings.G(), 12f, FontStyle.Bold);
            titleLabel.ForeColor = Color.FromArgb(56, 189, 248);
            titleLabel.AutoSize = true;
            titleLabel.Location = new Point(14, 10);
            header.Controls.Add(titleLabel);

            Label subtitleLabel = new Label();
            subtitleLabel.Text = Resources.Strings.lb();
            subtitleLabel.Font = new Font(Resources.Strings.G(), 9.25f);
            subtitleLabel.ForeColor = Color.FromArgb(203, 213, 225);
            subtitleLabel.AutoSize = true;
            subtitleLabel.Location = new Point(14, 38);
            header.Controls.Add(subtitleLabel);
            Controls.Add(header);

            // Filter panel
            Panel filterPanel = new Panel();
            filterPanel.Dock = DockStyle.Top;
            filterPanel.Height = 48;
            filterPanel.BackColor = Color.FromArgb(30, 41, 59);
            filterPanel.Padding = new Padding(14, 8, 14, 8);

            Label filterLabel = new Label();
            filterLabel.Text = Resources.Strings.lC();
            filterLabel.Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold);
            filterLabel.ForeColor = Color.FromArgb(241, 245, 249);
            filterLabel.AutoSize = true;
            filterLabel.Location = new Point(14, 14);
            filterPanel.Controls.Add(filterLabel);

            filterBox = new TextBox();
            filterBox.Font = new Font(Resources.Strings.G(), 10f);
            filterBox.BackColor = Color.FromArgb(15, 23, 42);
            filterBox.ForeColor = Color.White;
            filterBox.BorderStyle = BorderStyle.FixedSingle;
            filterBox.Location = new Point(105, 11);
            filterBox.Width = 260;
            filterBox.TextChanged += OnFilterTextChanged;
            filterPanel.Controls.Add(filterBox);

            // Category buttons start at x = 380, to the right of the 260-pixel filter box placed
            // at x = 105. Each step is 106 pixels, a 100-pixel width plus a 6-pixel gap, so the
            // fifth button spans 804 to 904.
            int buttonX = 380;
            // FilterByCategory treats the first entry as showing all rows. The other four are the
            // same strings LoadCommands puts in the category column, so a click matches those
            // rows.
            string[] categories = {
                Resources.Strings.lc(),
                Resources.Strings.lD(),
                Resources.Strings.ld(),
                Resources.Strings.lE(),
                Resources.Strings.le()
            };
            foreach (string category in categories)
            {
                Button button = new Button();
                button.Text = category;
                button.Font = new Font(Resources.Strings.G(), 8.5f, FontStyle.Bold);
                button.BackColor = Color.FromArgb(51, 65, 85);
                button.ForeColor = Color.White;
                button.FlatStyle = FlatStyle.Flat;
                button.FlatAppearance.BorderColor = Color.FromArgb(71, 85, 105);
                button.Location = new Point(buttonX, 10);
                button.Size = new Size(100, 28);
                button.Cursor = Cursors.Hand;
                // Each button gets its own handler object holding its label, and that label is the
                // value FilterByCategory later compares and filters on.
                CategoryButtonHandler handler = new CategoryButtonHandler();
                handler.Owner = this;
                handler.Category = category;
                button.Click += handler.OnClick;
                filterPanel.Controls.Add(button);
                buttonX += 106;
            }
            Controls.Add(filterPanel);

            // Footer panel
            Panel footer = new Panel();
            footer.Dock = DockStyle.Bottom;
            footer.Height = 52;
            footer.BackColor = Color.FromArgb(15, 23, 42);

            Label hintLabel = new Label();
            hintLabel.Text = Resources.Strings.lF();
            hintLabel.Font = new Font(Resources.Strings.G(), 9f, FontStyle.Italic);
            hintLabel.ForeColor = Color.FromArgb(250, 204, 21);
            hintLabel.AutoSize = true;
            hintLabel.Location = new Point(14, 16);
            footer.Controls.Add(hintLabel);

            Button closeButton = new Button();
            closeButton.Text = Resources.Strings.Jw();
            closeButton.Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold);
            closeButton.BackColor = Color.FromArgb(37, 99, 235);
            closeButton.ForeColor = Color.White;
            closeButton.FlatStyle = FlatStyle.Flat;
            closeButton.Size = new Size(110, 32);
            closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            // Placed at x = 815 and anchored to the bottom right, so it keeps its distance from
            // the footer's right edge as the form is resized.
            closeButton.Location = new Point(815, 10);
            closeButton.Cursor = Cursors.Hand;
            closeButton.Click += OnCloseClick;
            footer.Controls.Add(closeButton);
            Controls.Add(footer);

            // Grid control
            grid = new DataGridView();
            grid.Dock = DockStyle.Fill;
            grid.BackgroundColor = Color.FromArgb(15, 23, 42);
            grid.BorderStyle = BorderStyle.None;
            grid.CellBorderStyle = DataGridViewCellBorderStyle.Single;
            grid.GridColor = Color.FromArgb(51, 65, 85);
            // The grid is view-only: no adding, deleting, resizing rows or editing. A single full
            // row is selected at a time, so a double-click always refers to one command.
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.AllowUserToResizeRows = false;
            grid.ReadOnly = true;
            grid.RowHeadersVisible = false;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            grid.MultiSelect = false;
            grid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            grid.EnableHeadersVisualStyles = false;
            grid.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(15, 23, 42);
            grid.ColumnHeadersDefaultCellStyle.ForeColor = Color.FromArgb(56, 189, 248);
            grid.ColumnHeadersDefaultCellStyle.Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold);
            grid.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            grid.ColumnHeadersHeight = 36;
            grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            grid.DefaultCellStyle.BackColor = Color.FromArgb(30, 41, 59);
            grid.DefaultCellStyle.ForeColor = Color.FromArgb(248, 250, 252);
            grid.DefaultCellStyle.SelectionBackColor = Color.FromArgb(37, 99, 235);
            grid.DefaultCellStyle.SelectionForeColor = Color.White;
            grid.DefaultCellStyle.Font = new Font(Resources.Strings.G(), 9.25f);
            grid.DefaultCellStyle.Padding = new Padding(6, 6, 6, 6);
            grid.AlternatingRowsDefaultCellStyle.BackColor = Color.FromArgb(23, 32, 48);
            // Double-click is the only path from the grid to RunCommand.
            grid.CellDoubleClick += OnGridCellDoubleClick;
            Controls.Add(grid);
            grid.BringToFront();
        }

        /// <summary>
        /// Creates four string columns, all named by resource text, adds one row per command, then
        /// binds the table to the grid. Column styling comes after binding because the grid
        /// generates its columns from the table only once DataSource is set.
        /// </summary>
        void LoadCommands()
        {
            table = new DataTable();
            table.Columns.Add(Resources.Strings.lf(), typeof(string));
            table.Columns.Add(Resources.Strings.lG(), typeof(string));
            table.Columns.Add(Resources.Strings.lg(), typeof(string));
            table.Columns.Add(Resources.Strings.lH(), typeof(string));
            
            // Each row holds code, category, display name and description. The category values
            // reuse the filter-button strings. The codes are the keys RunCommand compares after
            // trimming and uppercasing, and a code with no matching case there does nothing on
            // double-click.
            AddRow(Resources.Strings.EU(), Resources.Strings.lD(), Resources.Strings.lh(), Resources.Strings.lI());
            AddRow(Resources.Strings.li(), Resources.Strings.lD(), Resources.Strings.lJ(), Resources.Strings.lj());
            AddRow(Resources.Strings.Ev(), Resources.Strings.lD(), Resources.Strings.lK(), Resources.Strings.lk());
            AddRow(Resources.Strings.lL(), Resources.Strings.lD(), Resources.Strings.ll(), Resources.Strings.lM());
            AddRow(Resources.Strings.Ew(), Resources.Strings.lD(), Resources.Strings.lm(), Resources.Strings.lN());
            AddRow(Resources.Strings.Ex(), Resources.Strings.lD(), Resources.Strings.ln(), Resources.Strings.lO());
            AddRow(Resources.Strings.ET(), Resources.Strings.lD(), Resources.Strings.lo(), Resources.Strings.lP());
            AddRow(Resources.Strings.lp(), Resources.Strings.lD(), Resources.Strings.lQ(), Resources.Strings.lq());
            AddRow(Resources.Strings.lR(), Resources.Strings.lD(), Resources.Strings.lr(), Resources.Strings.lS());
            AddRow(Resources.Strings.ls(), Resources.Strings.lD(), Resources.Strings.lT(), Resources.Strings.lt());
            AddRow(Resources.Strings.lU(), Resources.Strings.lD(), Resources.Strings.lu(), Resources.Strings.lV());
            AddRow(Resources.Strings.lv(), Resources.Strings.lD(), Resources.Strings.lW(), Resources.Strings.lw());
            AddRow(Resources.Strings.lX(), Resources.Strings.lD(), Resources.Strings.lx(), Resources.Strings.lY());
            AddRow(Resources.Strings.ly(), Resources.Strings.ld(), Resources.Strings.lZ(), Resources.Strings.lz());
            AddRow(Resources.Strings.MA(), Resources.Strings.ld(), Resources.Strings.Ma(), Resources.Strings.MB());
            AddRow(Resources.Strings.Mb(), Resources.Strings.ld(), Resources.Strings.MC(), Resources.Strings.Mc());
            AddRow(Resources.Strings.MD(), Resources.Strings.ld(), Resources.Strings.Md(), Resources.Strings.ME());
            AddRow(Resources.Strings.Me(), Resources.Strings.ld(), Resources.Strings.MF(), Resources.Strings.Mf());
            AddRow(Resources.Strings.MG(), Resources.Strings.ld(), Resources.Strings.Mg(), Resources.Strings.MH());
            AddRow(Resources.Strings.Mh(), Resources.Strings.ld(), Resources.Strings.MI(), Resources.Strings.Mi());
            AddRow(Resources.Strings.MJ(), Resources.Strings.lE(), Resources.Strings.Mj(), Resources.Strings.MK());
            AddRow(Resources.Strings.Mk(), Resources.Strings.lE(), Resources.Strings.ML(), Resources.Strings.Ml());
            AddRow(Resources.Strings.MM(), Resources.Strings.lE(), Resources.Strings.Mm(), Resources.Strings.MN());
            AddRow(Resources.Strings.Mn(), Resources.Strings.lE(), Resources.Strings.MO(), Resources.Strings.Mo());
            AddRow(Resources.Strings.MP(), Resources.Strings.lE(), Resources.Strings.Mp(), Resources.Strings.MQ());
            AddRow(Resources.Strings.Mq(), Resources.Strings.le(), Resources.Strings.MR(), Resources.Strings.Mr());
            AddRow(Resources.Strings.MS(), Resources.Strings.le(), Resources.Strings.Ms(), Resources.Strings.MT());
            AddRow(Resources.Strings.Mt(), Resources.Strings.le(), Resources.Strings.MU(), Resources.Strings.Mu());
            AddRow(Resources.Strings.MV(), Resources.Strings.le(), Resources.Strings.Mv(), Resources.Strings.MW());
            AddRow(Resources.Strings.Mw(), Resources.Strings.le(), Resources.Strings.MX(), Resources.Strings.Mx());
            AddRow(Resources.Strings.MY(), Resources.Strings.le(), Resources.Strings.My(), Resources.Strings.MZ());
            AddRow(Resources.Strings.Mz(), Resources.Strings.le(), Resources.Strings.mA(), Resources.Strings.ma());
            AddRow(Resources.Strings.mB(), Resources.Strings.le(), Resources.Strings.mb(), Resources.Strings.mC());
            grid.DataSource = table;

            // Each column is found by the same resource name used when it was created. The
            // Contains check skips the styling block if binding produced no column of that name.
            if (grid.Columns.Contains(Resources.Strings.lf()))
            {
                DataGridViewColumn codeColumn = grid.Columns[Resources.Strings.lf()];
                codeColumn.Width = 85;
                codeColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                codeColumn.DefaultCellStyle.Font = new Font(Resources.Strings.G(), 10.5f, FontStyle.Bold);
                codeColumn.DefaultCellStyle.ForeColor = Color.FromArgb(251, 191, 36);
            }
            if (grid.Columns.Contains(Resources.Strings.lG()))
            {
                DataGridViewColumn categoryColumn = grid.Columns[Resources.Strings.lG()];
                categoryColumn.Width = 115;
                categoryColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                categoryColumn.DefaultCellStyle.Font = new Font(Resources.Strings.G(), 8.5f, FontStyle.Bold);
                categoryColumn.DefaultCellStyle.ForeColor = Color.FromArgb(52, 211, 153);
            }
            if (grid.Columns.Contains(Resources.Strings.lg()))
            {
                DataGridViewColumn nameColumn = grid.Columns[Resources.Strings.lg()];
                nameColumn.Width = 200;
                nameColumn.DefaultCellStyle.Font = new Font(Resources.Strings.G(), 9.5f, FontStyle.Bold);
                nameColumn.DefaultCellStyle.ForeColor = Color.White;
            }
            if (grid.Columns.Contains(Resources.Strings.lH()))
            {
                DataGridViewColumn descriptionColumn = grid.Columns[Resources.Strings.lH()];
                // The description column takes the remaining width and wraps its text. Together
                // with AutoSizeRowsMode.AllCells, a long description makes its row taller instead
                // of being cut off.
                descriptionColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                descriptionColumn.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                descriptionColumn.DefaultCellStyle.ForeColor = Color.FromArgb(226, 232, 240);
            }
        }

        /// <summary>
        /// Values must be passed in the table's column order: code, category, name, description.
        /// </summary>
        void AddRow(string code, string category, string name, string description)
        {
            table.Rows.Add(code, category, name, description);
        }

        /// <summary>
        /// Runs on every text change. The text is trimmed and one resource string in it is replaced
        /// by another before the text goes into the filter expression. Text that is empty after
        /// trimming clears the filter, so all rows show.
        /// </summary>
        void ApplyFilter()
        {
            string text = (filterBox.Text ?? Resources.Strings.E()).Trim().Replace(Resources.Strings.LB(), Resources.Strings.mc());
            if (string.IsNullOrEmpty(text))
            {
                table.DefaultView.RowFilter = Resources.Strings.E();
                return;
            }
            // string.Format puts the cleaned text into the {0} placeholder of the resource format,
            // and the result becomes the view's row filter expression.
            table.DefaultView.RowFilter = string.Format(Resources.Strings.mD(), text);
        }

        /// <summary>
        /// If the box held text, clearing it raises TextChanged, and ApplyFilter briefly clears the
        /// filter. The assignment below then sets the category filter, so typed text and category
        /// never combine.
        /// </summary>
        void FilterByCategory(string category)
        {
            filterBox.Text = Resources.Strings.E();
            // The first category string is the show-all choice: instead of filtering on its label,
            // it clears the filter.
            if (category == Resources.Strings.lc())
            {
                table.DefaultView.RowFilter = Resources.Strings.E();
                return;
            }
            table.DefaultView.RowFilter = string.Format(Resources.Strings.md(), category);
        }

        /// <summary>
        /// Normalises the code by trimming and uppercasing it, with null replaced by a resource
        /// value first, then opens the window the code maps to. Several codes can share one target.
        /// The switch has no default, so an unmatched code does nothing. Exceptions from any opened
        /// form are swallowed, so the browser stays open and usable.
        /// </summary>
        void RunCommand(string code)
        {
            string key = (code ?? Resources.Strings.E()).Trim().ToUpper();
            try
            {
                // Resource method results are not compile-time constants, so each case is a var
                // pattern with a when guard. Guards are tested in order and the first true one
                // wins.
                switch (key)
                {
                    // Three different codes open the block insert form with the same argument.
                    case var _ when key == Resources.Strings.EU() || key == Resources.Strings.lp() || key == Resources.Strings.lR(): BlockInsertForm.ShowForm(Resources.Strings.EU()); break;
                    case var _ when key == Resources.Strings.li(): BlockInsertForm.ShowForm(Resources.Strings.li()); break;
                    case var _ when key == Resources.Strings.Ev() || key == Resources.Strings.lL(): BlockInsertForm.ShowForm(Resources.Strings.Ev()); break;
                    case var _ when key == Resources.Strings.Ew(): BlockInsertForm.ShowForm(Resources.Strings.Ew()); break;
                    case var _ when key == Resources.Strings.Ex(): BlockInsertForm.ShowForm(Resources.Strings.Ex()); break;
                    case var _ when key == Resources.Strings.ET(): BlockInsertForm.ShowForm(Resources.Strings.ET()); break;
                    case var _ when key == Resources.Strings.MM(): SettingsForm.Launch(); break;
                    case var _ when key == Resources.Strings.Mn(): BatchPlotForm.ShowForm(); break;
                    case var _ when key == Resources.Strings.MP(): PageNumberTool.Run(); break;
                    case var _ when key == Resources.Strings.lX(): MacroSettingsForm.ShowModeless(); break;
                    case var _ when key == Resources.Strings.Mh(): LayerPickerForm.ShowModeless(); break;
                    case var _ when key == Resources.Strings.lv(): SettingsForm2.Open(); break;
                    case var _ when key == Resources.Strings.Mk(): SettingsForm3.ShowSettingsDialog(); break;
                    case var _ when key == Resources.Strings.ls() || key == Resources.Strings.lU(): SettingsForm5.ShowDialog(); break;
                    case var _ when key == Resources.Strings.MG(): SettingsForm4.ShowSettings(); break;
                    case var _ when key == Resources.Strings.Mb() || key == Resources.Strings.MD() || key == Resources.Strings.Me(): StartupOptionsForm.ShowModeless(); break;
                    case var _ when key == Resources.Strings.MY():
                        // This target is shown as a modal dialog, so RunCommand, and with it the
                        // double-click handler, waits until that form closes.
                        using (MainForm form = new MainForm())
                            Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(form);
                        break;
                    // Calls ShowWindow again. Since the browser is already visible when a row is
                    // double-clicked, this only restores it and brings it forward.
                    case var _ when key == Resources.Strings.MS(): ShowWindow(); break;
                    case var _ when key == Resources.Strings.Mt(): ToolbarForm.ShowOrActivate(); break;
                }
            }
            catch
            {
            }
        }

        void OnFilterTextChanged(object sender, EventArgs e)
        {
            ApplyFilter();
        }

        void OnCloseClick(object sender, EventArgs e)
        {
            Close();
        }

        void OnGridCellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // A double-click on the column header reports RowIndex -1 and is ignored. The upper
            // bound is checked against the rows currently shown.
            if (e.RowIndex >= 0 && e.RowIndex < grid.Rows.Count)
            {
                // The code cell is read by column name and cast with as, so a DBNull or non-string
                // value becomes null and the empty check skips it.
                string code = grid.Rows[e.RowIndex].Cells[Resources.Strings.lf()].Value as string;
                if (!string.IsNullOrEmpty(code))
                {
                    RunCommand(code);
                }
            }
        }
    }
}
