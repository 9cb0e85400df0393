/*
 * Builds a scrollable, dark-themed column of command buttons grouped under section headers, and
 * sends clicks either to the add-in's dialogs and tools or to the active drawing's command line.
 * The layout code passes a running vertical offset, top, through the row helpers; each helper
 * places its controls at that offset and then advances it. Button clicks go through
 * ExecuteCommand. It first needs the TaskRecord from LicenseManager.GetLicenseStatus() to be enabled, offering the
 * MainForm dialog if it is not, and then needs UpdateChecker.CheckLicense to pass; only then does
 * it map the command name to a form or tool. RefreshButtonState recolours the activation button
 * after anything that may change that record.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace App
{
    /// <summary>
    /// Hosted with Dock set to Fill, so it takes the size of whatever window contains it;
    /// ToolbarForm places one inside a fixed tool window.
    /// </summary>
    public class CommandPanel : UserControl
    {
        /// <summary>
        /// Parent of every generated control; AutoScroll lets rows below the visible height be
        /// reached by scrolling.
        /// </summary>
        private Panel contentPanel;
        /// <summary>
        /// Kept as a field so RefreshButtonState can change its text and colour after it is
        /// created.
        /// </summary>
        private Button activationButton;

        public CommandPanel()
        {
            InitializeLayout();
        }

        /// <summary>
        /// Controls are positioned absolutely rather than by a layout panel, so every Y value comes
        /// from the running offset top. Worked trace: the title sits at 10 and top becomes 38; the
        /// first header adds 4, sits at 42 and top becomes 62; the first row then sits at 62 and
        /// the next one at 90.
        /// </summary>
        private void InitializeLayout()
        {
            BackColor = Color.FromArgb(15, 23, 42);
            ForeColor = Color.White;
            // Dock Fill on the next line means this size only matters until the control is placed
            // in a parent.
            Size = new Size(245, 750);
            Dock = DockStyle.Fill;

            contentPanel = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = Color.FromArgb(15, 23, 42) };
            Controls.Add(contentPanel);

            // Each helper takes top by ref, so the order of the calls below is the top-to-bottom
            // order on screen.
            int top = 10;
            Label titleLabel = new Label
            {
                Text = Resources.Strings.St(),
                Font = new Font(Resources.Strings.G(), 11f, FontStyle.Bold),
                ForeColor = Color.FromArgb(0, 195, 255),
                TextAlign = ContentAlignment.MiddleCenter,
                Bounds = new Rectangle(5, top, 215, 24)
            };
            contentPanel.Controls.Add(titleLabel);
            top += 28;

            AddSectionHeader(Resources.Strings.SU(), ref top);
            // A double row puts two command buttons side by side with one shared description, and
            // still advances top by 28 like a single row.
            AddDoubleCommandRow(Resources.Strings.ls(), Resources.Strings.Su(), Resources.Strings.lU(), Resources.Strings.SV(), Resources.Strings.Sv(), ref top);
            AddCommandRow(Resources.Strings.SW(), Resources.Strings.Sw(), Resources.Strings.SX(), ref top);
            AddCommandRow(Resources.Strings.lv(), Resources.Strings.Sx(), Resources.Strings.SY(), ref top);
            AddCommandRow(Resources.Strings.lX(), Resources.Strings.Sy(), Resources.Strings.SZ(), ref top);
            AddCommandRow(Resources.Strings.ET(), Resources.Strings.Sz(), Resources.Strings.sA(), ref top);
            AddDoubleCommandRow(Resources.Strings.EU(), Resources.Strings.sa(), Resources.Strings.li(), Resources.Strings.sB(), Resources.Strings.sb(), ref top);
            AddCommandRow(Resources.Strings.Ev(), Resources.Strings.sC(), Resources.Strings.sc(), ref top);
            AddCommandRow(Resources.Strings.Ew(), Resources.Strings.sD(), Resources.Strings.sd(), ref top);
            AddCommandRow(Resources.Strings.Ex(), Resources.Strings.sE(), Resources.Strings.se(), ref top);
            AddDoubleCommandRow(Resources.Strings.lp(), Resources.Strings.sF(), Resources.Strings.lR(), Resources.Strings.sf(), Resources.Strings.sG(), ref top);
            AddCommandRow(Resources.Strings.MM(), Resources.Strings.sg(), Resources.Strings.sH(), ref top);
            AddSectionHeader(Resources.Strings.sh(), ref top);
            AddCommandRow(Resources.Strings.ly(), Resources.Strings.sI(), Resources.Strings.si(), ref top);
            AddCommandRow(Resources.Strings.MA(), Resources.Strings.sJ(), Resources.Strings.sj(), ref top);
            AddCommandRow(Resources.Strings.Mb(), Resources.Strings.sK(), Resources.Strings.sk(), ref top);
            AddCommandRow(Resources.Strings.MD(), Resources.Strings.sL(), Resources.Strings.sl(), ref top);
            AddCommandRow(Resources.Strings.Me(), Resources.Strings.sM(), Resources.Strings.sm(), ref top);
            AddCommandRow(Resources.Strings.MG(), Resources.Strings.sN(), Resources.Strings.sn(), ref top);
            AddCommandRow(Resources.Strings.Mh(), Resources.Strings.sO(), Resources.Strings.so(), ref top);
            AddSectionHeader(Resources.Strings.sP(), ref top);
            AddDoubleCommandRow(Resources.Strings.MJ(), Resources.Strings.sp(), Resources.Strings.Mq(), Resources.Strings.sQ(), Resources.Strings.sq(), ref top);
            AddCommandRow(Resources.Strings.Mk(), Resources.Strings.sR(), Resources.Strings.sr(), ref top);
            AddSectionHeader(Resources.Strings.sS(), ref top);
            AddCommandRow(Resources.Strings.Mn(), Resources.Strings.ss(), Resources.Strings.sT(), ref top);
            AddCommandRow(Resources.Strings.MP(), Resources.Strings.st(), Resources.Strings.sU(), ref top);
            // Extra gap before the activation and browse buttons, which share one Y and sit side
            // by side at X 18 and X 114.
            top += 8;

            // The text and green colour set here are replaced by RefreshButtonState at the end of
            // this method.
            activationButton = new Button
            {
                Text = Resources.Strings.su(),
                Font = new Font(Resources.Strings.G(), 9f, FontStyle.Bold),
                BackColor = Color.FromArgb(16, 185, 129),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Bounds = new Rectangle(18, top, 88, 28),
                Cursor = Cursors.Hand
            };
            activationButton.FlatAppearance.BorderColor = Color.FromArgb(50, 200, 90);
            activationButton.Click += OnActivateClick;
            contentPanel.Controls.Add(activationButton);

            Button browseButton = new Button
            {
                Text = Resources.Strings.sV(),
                Font = new Font(Resources.Strings.G(), 9f, FontStyle.Bold),
                BackColor = Color.FromArgb(70, 75, 85),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Bounds = new Rectangle(114, top, 88, 28),
                Cursor = Cursors.Hand
            };
            browseButton.FlatAppearance.BorderColor = Color.FromArgb(100, 105, 115);
            browseButton.Click += OnBrowseClick;
            contentPanel.Controls.Add(browseButton);
            // Both buttons are 28 high, so advancing by 34 leaves a 6-pixel gap above the footer.
            top += 34;

            Label footerLabel = new Label
            {
                Text = Resources.Strings.sv(),
                Font = new Font(Resources.Strings.G(), 8.5f, FontStyle.Italic),
                ForeColor = Color.FromArgb(170, 170, 170),
                TextAlign = ContentAlignment.MiddleCenter,
                Bounds = new Rectangle(5, top, 215, 20)
            };
            contentPanel.Controls.Add(footerLabel);
            top += 30;

            // Must run after activationButton exists; it sets the button's real text and colour
            // from the current record.
            RefreshButtonState();
        }

        /// <summary>
        /// Adds 4 pixels before the header and 20 after it, so each header takes 24 pixels of
        /// height. UseMnemonic false keeps an ampersand in the text visible instead of turning it
        /// into an access-key underline.
        /// </summary>
        private void AddSectionHeader(string text, ref int top)
        {
            top += 4;
            Label header = new Label
            {
                Text = text,
                UseMnemonic = false,
                Font = new Font(Resources.Strings.G(), 8.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(240, 200, 80),
                TextAlign = ContentAlignment.MiddleCenter,
                Bounds = new Rectangle(5, top, 225, 18)
            };
            contentPanel.Controls.Add(header);
            top += 20;
        }

        /// <summary>
        /// Places a 38-wide button at X 18 and a 165-wide description at X 60, then advances top by
        /// 28: 25 for the controls plus a 3-pixel gap. The button goes through ExecuteCommand with
        /// its checks, while clicking the description calls RunCommand directly with the command
        /// name. Each lambda captures this call's own parameters, so every row keeps its own
        /// command.
        /// </summary>
        private void AddCommandRow(string command, string argument, string description, ref int top)
        {
            Button button = CreateCommandButton(command, 18, top, 38, 25);
            button.Click += (sender, e) => ExecuteCommand(command, argument);
            contentPanel.Controls.Add(button);
            Label label = CreateDescriptionLabel(description, 60, top, 165, 25);
            label.Click += (sender, e) => RunCommand(command);
            contentPanel.Controls.Add(label);
            top += 28;
        }

        /// <summary>
        /// Uses the same row height as AddCommandRow, with the second button at X 60 and a narrower
        /// 125-wide description at X 102. Clicking the description opens only the first command.
        /// </summary>
        private void AddDoubleCommandRow(string firstCommand, string firstArgument, string secondCommand, string secondArgument, string description, ref int top)
        {
            Button firstButton = CreateCommandButton(firstCommand, 18, top, 38, 25);
            firstButton.Click += (sender, e) => ExecuteCommand(firstCommand, firstArgument);
            contentPanel.Controls.Add(firstButton);
            Button secondButton = CreateCommandButton(secondCommand, 60, top, 38, 25);
            secondButton.Click += (sender, e) => ExecuteCommand(secondCommand, secondArgument);
            contentPanel.Controls.Add(secondButton);
            Label label = CreateDescriptionLabel(description, 102, top, 125, 25);
            label.Click += (sender, e) => RunCommand(firstCommand);
            contentPanel.Controls.Add(label);
            top += 28;
        }

        /// <summary>
        /// Shared styling for all command buttons. The hover colour set through FlatAppearance
        /// takes effect because FlatStyle is Flat.
        /// </summary>
        private Button CreateCommandButton(string text, int x, int y, int width, int height)
        {
            Button button = new Button
            {
                Text = text,
                Font = new Font(Resources.Strings.G(), 8.5f, FontStyle.Bold),
                BackColor = Color.FromArgb(30, 41, 59),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Bounds = new Rectangle(x, y, width, height),
                Cursor = Cursors.Hand
            };
            button.FlatAppearance.BorderColor = Color.FromArgb(120, 120, 130);
            button.FlatAppearance.MouseOverBackColor = Color.FromArgb(0, 122, 204);
            return button;
        }

        /// <summary>
        /// The hand cursor marks the label as clickable. UseMnemonic false keeps ampersands
        /// literal.
        /// </summary>
        private Label CreateDescriptionLabel(string text, int x, int y, int width, int height)
        {
            return new Label
            {
                Text = text,
                UseMnemonic = false,
                Font = new Font(Resources.Strings.G(), 8.8f, FontStyle.Regular),
                ForeColor = Color.FromArgb(215, 215, 220),
                TextAlign = ContentAlignment.MiddleLeft,
                Bounds = new Rectangle(x, y, width, height),
                Cursor = Cursors.Hand
            };
        }

        /// <summary>
        /// An enabled record gives a green button with one caption; otherwise the button turns red
        /// with the activation caption. Any exception from LicenseManager.GetLicenseStatus() or from the record is
        /// swallowed, and the button keeps whatever state it already had.
        /// </summary>
        public void RefreshButtonState()
        {
            try
            {
                TaskRecord record = LicenseManager.GetLicenseStatus();
                if (record.IsEnabled)
                {
                    activationButton.Text = Resources.Strings.sW();
                    activationButton.BackColor = Color.FromArgb(16, 185, 129);
                }
                else
                {
                    activationButton.Text = Resources.Strings.su();
                    activationButton.BackColor = Color.FromArgb(220, 53, 69);
                }
            }
            catch { }
        }

        /// <summary>
        /// Opens the dialog or tool that matches a command name; ExecuteCommand also calls it after
        /// its checks. Several aliases lead to one target, and the block insertion cases always
        /// pass one fixed name to BlockInsertForm.ShowForm, whichever alias matched. A name that
        /// matches no case does nothing, and any exception raised while opening a form is
        /// swallowed.
        /// </summary>
        public void RunCommand(string command)
        {
            // Null becomes Resources.Strings.E(). The input is then trimmed and compared in upper
            // case, so " abc " is matched as "ABC".
            string key = (command ?? Resources.Strings.E()).Trim().ToUpper();
            try
            {
                // Each case is a pattern guard, and the guards are tested in order, so if two
                // resource strings were equal the earlier case would win.
                switch (key)
                {
                    case var _ when key == Resources.Strings.mB():
                        LayoutAssistantForm.OpenPalette(); break;
                    case var _ when key == Resources.Strings.MS(): case var _ when key == Resources.Strings.EU(): case var _ when key == Resources.Strings.EV():
                        BlockInsertForm.ShowForm(Resources.Strings.EU()); break;
                    case var _ when key == Resources.Strings.li(): case var _ when key == Resources.Strings.gl(): case var _ when key == Resources.Strings.gL():
                        BlockInsertForm.ShowForm(Resources.Strings.li()); break;
                    case var _ when key == Resources.Strings.sw(): case var _ when key == Resources.Strings.Ev(): case var _ when key == Resources.Strings.EW():
                        BlockInsertForm.ShowForm(Resources.Strings.Ev()); break;
                    case var _ when key == Resources.Strings.sX(): case var _ when key == Resources.Strings.Ew(): case var _ when key == Resources.Strings.EX():
                        BlockInsertForm.ShowForm(Resources.Strings.Ew()); break;
                    case var _ when key == Resources.Strings.sx(): case var _ when key == Resources.Strings.Ex(): case var _ when key == Resources.Strings.EY():
                        BlockInsertForm.ShowForm(Resources.Strings.Ex()); break;
                    case var _ when key == Resources.Strings.sY(): case var _ when key == Resources.Strings.ET(): case var _ when key == Resources.Strings.Et():
                        BlockInsertForm.ShowForm(Resources.Strings.ET()); break;
                    case var _ when key == Resources.Strings.sy(): case var _ when key == Resources.Strings.sZ(): case var _ when key == Resources.Strings.ls(): case var _ when key == Resources.Strings.lU():
                        SettingsForm5.ShowDialog(); break;
                    case var _ when key == Resources.Strings.sz(): case var _ when key == Resources.Strings.lv():
                        SettingsForm2.Open(); break;
                    case var _ when key == Resources.Strings.TA(): case var _ when key == Resources.Strings.lX():
                        MacroSettingsForm.ShowModeless(); break;
                    case var _ when key == Resources.Strings.Ta(): case var _ when key == Resources.Strings.MM():
                        SettingsForm.Launch(); break;
                    case var _ when key == Resources.Strings.Mk(): case var _ when key == Resources.Strings.TB(): case var _ when key == Resources.Strings.Tb():
                        SettingsForm3.ShowSettingsDialog(); break;
                    case var _ when key == Resources.Strings.TC(): case var _ when key == Resources.Strings.MG():
                        SettingsForm4.ShowSettings(); break;
                    case var _ when key == Resources.Strings.Tc(): case var _ when key == Resources.Strings.Mh():
                        LayerPickerForm.ShowModeless(); break;
                    case var _ when key == Resources.Strings.TD(): case var _ when key == Resources.Strings.MD(): case var _ when key == Resources.Strings.Mb(): case var _ when key == Resources.Strings.Td():
                        StartupOptionsForm.ShowModeless(); break;
                    case var _ when key == Resources.Strings.Mn(): case var _ when key == Resources.Strings.TE():
                        BatchPlotForm.ShowForm(); break;
                    case var _ when key == Resources.Strings.MP(): case var _ when key == Resources.Strings.Te(): case var _ when key == Resources.Strings.TF():
                        PageNumberTool.Run(); break;
                    // These two cases share PipeSymbolTool.PromptAndDrawOffset and differ only in
                    // the flag they pass.
                    case var _ when key == Resources.Strings.lp(): case var _ when key == Resources.Strings.Tf():
                        PipeSymbolTool.PromptAndDrawOffset(false); break;
                    case var _ when key == Resources.Strings.lR(): case var _ when key == Resources.Strings.TG(): case var _ when key == Resources.Strings.Tg():
                        PipeSymbolTool.PromptAndDrawOffset(true); break;
                }
            }
            catch { }
        }

        /// <summary>
        /// Entry point for every command button, with checks that run in order. If the TaskRecord
        /// is not enabled, MainForm is shown modally, and the command stops unless IsCompleted
        /// returns true. Next, UpdateChecker.CheckLicense(null, false) must return true. Only after
        /// both checks is the name dispatched. Unlike RunCommand, this method catches no
        /// exceptions.
        /// </summary>
        private void ExecuteCommand(string command, string argument)
        {
            TaskRecord o0 = LicenseManager.GetLicenseStatus();
            MainForm a0;
            if (!o0.IsEnabled)
            {
                a0 = new MainForm();
                Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(a0);
                // Refreshes straight after the dialog, so the activation button shows the outcome
                // even when the command then stops.
                RefreshButtonState();
                if (!a0.IsCompleted) return;
            }

            if (!UpdateChecker.CheckLicense(null, false)) return;

            // Same normalisation as in RunCommand, so the name passed on is already trimmed and
            // upper-case.
            string key = (command ?? Resources.Strings.E()).Trim().ToUpper();
            // Names in the first group are handed to RunCommand. Any name that no case here
            // matches, even an alias that only RunCommand lists, falls through to the command-line
            // path after the switch.
            switch (key)
            {
                case var _ when key == Resources.Strings.mB(): LayoutAssistantForm.OpenPalette(); break;
                case var _ when key == Resources.Strings.MS(): case var _ when key == Resources.Strings.li(): case var _ when key == Resources.Strings.sw():
                case var _ when key == Resources.Strings.sX(): case var _ when key == Resources.Strings.sx(): case var _ when key == Resources.Strings.sY():
                case var _ when key == Resources.Strings.sy(): case var _ when key == Resources.Strings.sZ(): case var _ when key == Resources.Strings.sz():
                case var _ when key == Resources.Strings.TA(): case var _ when key == Resources.Strings.Ta(): case var _ when key == Resources.Strings.TC():
                case var _ when key == Resources.Strings.TD(): case var _ when key == Resources.Strings.MD(): case var _ when key == Resources.Strings.TB():
                case var _ when key == Resources.Strings.Tc(): case var _ when key == Resources.Strings.ls(): case var _ when key == Resources.Strings.lU():
                case var _ when key == Resources.Strings.EU(): case var _ when key == Resources.Strings.gl(): case var _ when key == Resources.Strings.ET():
                case var _ when key == Resources.Strings.Ev(): case var _ when key == Resources.Strings.Ew(): case var _ when key == Resources.Strings.Ex():
                case var _ when key == Resources.Strings.lv(): case var _ when key == Resources.Strings.lX(): case var _ when key == Resources.Strings.MM():
                case var _ when key == Resources.Strings.MG(): case var _ when key == Resources.Strings.Mb(): case var _ when key == Resources.Strings.Td():
                case var _ when key == Resources.Strings.Tb(): case var _ when key == Resources.Strings.Mh(): case var _ when key == Resources.Strings.Mk():
                    // RunCommand normalises the name again, which leaves key unchanged.
                    RunCommand(key);
                    return;
                // These targets are called directly rather than through RunCommand, so exceptions
                // they raise are not swallowed.
                case var _ when key == Resources.Strings.Mn(): case var _ when key == Resources.Strings.TE():
                    BatchPlotForm.ShowForm();
                    return;
                case var _ when key == Resources.Strings.MP(): case var _ when key == Resources.Strings.Te(): case var _ when key == Resources.Strings.TF():
                    PageNumberTool.Run();
                    return;
                case var _ when key == Resources.Strings.lp(): case var _ when key == Resources.Strings.Tf():
                    PipeSymbolTool.PromptAndDrawOffset(false);
                    return;
                case var _ when key == Resources.Strings.lR(): case var _ when key == Resources.Strings.TG(): case var _ when key == Resources.Strings.Tg():
                    PipeSymbolTool.PromptAndDrawOffset(true);
                    return;
            }

            // With no active drawing, an unmatched command is dropped without any message.
            Autodesk.AutoCAD.ApplicationServices.Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null) return;
            // The name is wrapped between Resources.Strings.ak() and Resources.Strings.cp() and
            // queued on the command line. The flags activate the document, do not wrap up an
            // inactive document and do not echo the command.
            acDoc.SendStringToExecute(Resources.Strings.ak() + key + Resources.Strings.cp(), true, false, false);
        }

        /// <summary>
        /// Opens the activation dialog on demand; the button is refreshed whatever result the
        /// dialog returns.
        /// </summary>
        private void OnActivateClick(object sender, EventArgs e)
        {
            using (MainForm a = new MainForm())
                Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(a);
            RefreshButtonState();
        }

        /// <summary>
        /// Static because it uses no panel state.
        /// </summary>
        private static void OnBrowseClick(object sender, EventArgs e)
        {
            CommandBrowserForm.ShowWindow();
        }
    }
}
