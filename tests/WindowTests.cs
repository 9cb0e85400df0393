/*
 * Tests the add-in's windows and its plot loop in-process against a new drawing. The constructor
 * records every value under two per-user keys (null for a missing key) and makes a unique temp
 * folder for plot output; Dispose disposes open forms, puts each key back value by value, removes
 * the folder and clears the queued commands. Helpers find the last visible form of a type and
 * controls by type and predicate, raise protected event methods through reflection, and add
 * rectangle frames to model space. Plot tests read the text written into each output file instead
 * of a real PDF.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AcadStandIn;
using App;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Microsoft.Win32;
using Resources;
using Xunit;

namespace DrawAutoNet.Tests
{
    /// <summary>
    /// The add-in's windows, opened in-process on a new drawing and driven from code: controls are
    /// found by their text, buttons clicked with PerformClick. The two per-user keys the windows
    /// write are put back as they were after each test.
    /// </summary>
    public class WindowTests : IDisposable
    {
        private readonly StringWriter output = new StringWriter();
        /// <summary>
        /// A GUID name keeps each test's output folder separate; Dispose deletes it with its
        /// contents.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "plot-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Maps each key path to its value names and values, or to null when the key did not exist.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, object>> savedKeys = new Dictionary<string, Dictionary<string, object>>();

        public WindowTests()
        {
            HostSession.Output = output;
            HostSession.New();
            Directory.CreateDirectory(folder);
            // OpenSubKey returns null for a missing key, and the null-conditional then stores null
            // for that path.
            foreach (string path in new[] { Strings.GS(), Strings.RegistryPath() })
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
                    savedKeys[path] = key?.GetValueNames().ToDictionary(n => n, n => key.GetValue(n));
        }

        public void Dispose()
        {
            // ToList copies the collection because disposing forms removes them from OpenForms.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Dispose();
            foreach (var saved in savedKeys)
            {
                // The key did not exist before, so all of it goes.
                if (saved.Value == null) { Registry.CurrentUser.DeleteSubKeyTree(saved.Key, false); continue; }
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(saved.Key))
                {
                    // Values the test added are deleted; the next line rewrites only values that
                    // changed, leaving equal ones untouched.
                    foreach (string name in key.GetValueNames().Where(n => !saved.Value.ContainsKey(n))) key.DeleteValue(name);
                    foreach (var value in saved.Value.Where(v => !Equals(key.GetValue(v.Key), v.Value))) key.SetValue(value.Key, value.Value);
                }
            }
            Directory.Delete(folder, true);
            // Cleared so the next test's assertions on Queued start from an empty list.
            HostSession.Queued.Clear();
            HostSession.Output = Console.Out;
            HostSession.Close();
        }

        /// <summary>
        /// Last throws when no visible form of the type exists, which fails the test on a window
        /// that never opened.
        /// </summary>
        private static T Shown<T>() where T : Form => Application.OpenForms.OfType<T>().Last(f => f.Visible);

        /// <summary>
        /// Pre-order search: each child is tested before its own subtree and before later siblings;
        /// with no match predicate the first control of type T is returned.
        /// </summary>
        private static T Find<T>(Control root, Func<T, bool> match = null) where T : Control =>
            root.Controls.Cast<Control>().SelectMany(c => new[] { c as T }.Concat(new[] { Find(c, match) })).FirstOrDefault(c => c != null && (match == null || match(c)));

        /// <summary>Raises a control's protected event method, as a click or double-click on it would.</summary>
        private static void Raise(Control control, string method, EventArgs e) =>
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });

        private static Database Db => Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;

        /// <summary>Adds 100 x 70 polyline frames at the given lower-left corners, and a sheet number near the lower-right corner of the first.</summary>
        private static Entity[] AddFrames(params (double X, double Y)[] corners)
        {
            using (Transaction tr = Db.TransactionManager.StartTransaction())
            {
                // Model space is opened for write so the new entities can be appended.
                var space = (BlockTableRecord)tr.GetObject(((BlockTable)tr.GetObject(Db.BlockTableId, OpenMode.ForRead))[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                var entities = corners.Select(c =>
                {
                    var frame = new Polyline { Closed = true };
                    // Vertices go counter-clockwise from the corner; a corner at (0, 100) gives a
                    // frame spanning 0,100 to 100,170.
                    foreach (var (dx, dy) in new[] { (0, 0), (100, 0), (100, 70), (0, 70) })
                        frame.AddVertexAt(frame.NumberOfVertices, new Point2d(c.X + dx, c.Y + dy), 0, 0, 0);
                    return (Entity)frame;
                }).Append(new DBText { TextString = "KT 05", Position = new Point3d(corners[0].X + 90, corners[0].Y + 5, 0) }).ToArray();
                foreach (Entity entity in entities)
                {
                    space.AppendEntity(entity);
                    tr.AddNewlyCreatedDBObject(entity, true);
                }
                tr.Commit();
                // The text is appended last, so taking corners.Length returns only the frames.
                return entities.Take(corners.Length).ToArray();
            }
        }

        [Fact]
        public void CommandBrowserOpensFromF1AndTheHelpCommandsAndRunsADoubleClickedRow()
        {
            // WM_KEYDOWN (0x0100) with virtual key F1 (0x70).
            Message f1 = Message.Create(IntPtr.Zero, 0x0100, (IntPtr)0x70, IntPtr.Zero);
            // The filter takes the key and opens the browser.
            Assert.True(new HelpKeyFilter().PreFilterMessage(ref f1));
            CommandBrowserForm browser = Shown<CommandBrowserForm>();
            foreach (Action command in new Action[] { new DrawAutoCommands().Command_HuongDan, new DrawAutoCommands().Command_HelpDrawAuto })
            {
                browser.Close();   // a user's close only hides it
                Assert.False(browser.Visible);
                // Each help command must show the same hidden instance again rather than create a
                // new one.
                command();
                Assert.Same(browser, Shown<CommandBrowserForm>());
            }

            // Every category button first empties the filter box with Strings.E(), whose hidden
            // text is not empty, so the typed-text filter built from Strings.mD() is not a valid
            // row filter: the buttons stop there.
            Assert.ThrowsAny<Exception>(() => Find<Button>(browser, b => b.Text == Strings.lc()).PerformClick());

            // Four columns; a row whose code has lower-case letters (set li()) opens its window.
            DataGridView grid = Find<DataGridView>(browser);
            Assert.Equal(4, grid.Columns.Count);
            // The row found by the value in column lf(); its index is the row argument of the
            // double-click below.
            int row = grid.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[Strings.lf()].Value == Strings.li()).Index;
            // Set only around the double-click; the test then relies on the window line written to
            // output.
            HostSession.CloseDialogs = true;
            Raise(grid, "OnCellDoubleClick", new DataGridViewCellEventArgs(0, row));
            HostSession.CloseDialogs = false;
            Assert.Contains("[window] " + Strings.BlockInsertTitle, output.ToString());
        }

        [Fact]
        public void ToolbarDocksOrFloatsTheCommandPanelWhoseLabelsOpenTheirWindows()
        {
            ToolbarForm.OpenPanel();   // DA and TOOLBAR, after the licence gate
            // Single fails unless exactly one visible form with this title exists besides the
            // floating toolbar.
            Form palette = Application.OpenForms.Cast<Form>().Single(f => f.Visible && f.Text == Strings.TH() && !(f is ToolbarForm));
            Assert.Equal(FormBorderStyle.SizableToolWindow, palette.FormBorderStyle);
            // Docked at the left edge of the primary screen's working area.
            Assert.Equal(Screen.PrimaryScreen.WorkingArea.Left, palette.Left);
            palette.Close();
            ToolbarForm.OpenPanel();
            // Reopening shows the same palette instance the reference still holds.
            Assert.True(palette.Visible);

            // The description label of row MG opens SettingsForm4.
            Raise(Find<Label>(Find<CommandPanel>(palette), l => l.Text == Strings.sn()), "OnClick", EventArgs.Empty);
            Assert.NotNull(Shown<SettingsForm4>());
            // A code with lower-case letters matches too: mB() opens the layout assistant.
            Find<CommandPanel>(palette).RunCommand(Strings.mB());
            Assert.NotNull(Shown<LayoutAssistantForm>());

            ToolbarForm.ShowOrActivate();   // DA_FLOAT
            // The floating toolbar hosts its own command panel.
            Assert.NotNull(Find<CommandPanel>(Shown<ToolbarForm>()));
        }

        [Fact]
        public void BatchPlotFormKeepsItsOwnColoursSelectsFramesAndPlotsThem()
        {
            // Two frames side by side; the second spans 120,0 to 220,70.
            Entity[] frames = AddFrames((0, 0), (120, 0));
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Strings.RegistryPath()))
                foreach (string name in new[] { Strings.RegPrinter(), Strings.RegPaperName(), Strings.RegPlotStyle(), Strings.RegPaperPref(), Strings.RegLayoutChoice(), Strings.RegPageNoDecision(), Strings.RegScaleLines(), Strings.RegSaveFolder() })
                    key.DeleteValue(name, false);   // no saved choices
            var form = new BatchPlotForm();
            form.Show();

            // The header band sits on top, and the dark theme left the colours the form set itself.
            Panel header = (Panel)form.Controls[0];
            // The tuple compares dock, height and colour in one assertion.
            Assert.Equal((DockStyle.Top, 64, FormTheme.PanelBackColor), (header.Dock, header.Height, header.BackColor));
            Assert.NotNull(Find<Label>(header, l => l.Text == Strings.HeaderTitle()));
            Assert.Equal(Color.FromArgb(32, 32, 36).ToArgb(), form.BackColor.ToArgb());
            Assert.Equal(Color.FromArgb(0, 122, 204).ToArgb(), Find<Button>(form, b => b.Text == Strings.SelectCadButton()).BackColor.ToArgb());
            TextBox folderBox = Find<TextBox>(form);
            Assert.Equal((FormTheme.ControlBackColor, Color.White), (folderBox.BackColor, folderBox.ForeColor));

            // The lists come from the drawing's layout first (PNG is offered only there), then the fallbacks.
            ComboBox printers = Find<ComboBox>(form, c => c.Items.Contains(Strings.FallbackPrinter1()));
            Assert.Contains("PublishToWeb PNG.pc3", printers.Items.Cast<string>());
            printers.Text = Strings.FallbackPrinter1();
            // Picking that printer sets the paper box to the default paper name.
            Assert.Equal(Strings.DefaultPaperName(), Find<ComboBox>(form, c => c.Items.Contains(Strings.FallbackPaper1())).Text);
            Find<ComboBox>(form, c => c.Items.Contains(Strings.PolylineMode())).Text = Strings.PolylineMode();
            folderBox.Text = folder;
            // The selection answer lists both frames' handles, separated by spaces.
            HostSession.Answer(string.Join(" ", frames.Select(f => f.Handle)));
            Find<Button>(form, b => b.Text == Strings.SelectCadButton()).PerformClick();
            // The count label must read two selected frames.
            Assert.NotNull(Find<Label>(form, l => l.Text == string.Format(Strings.SelectedCountFormat(), 2)));

            Find<Button>(form, b => b.Text == Strings.CreateAndSaveOnlyButton()).PerformClick();
            Assert.False(form.Visible);
            // With no saved page option, the files are numbered 1 and 2.
            Assert.Equal(new[] { "1.pdf", "2.pdf" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
            string record = File.ReadAllText(Path.Combine(folder, "2.pdf"));
            Assert.Contains("device: " + Strings.FallbackPrinter1(), record);
            Assert.Contains("paper: " + Strings.DefaultPaperName(), record);
            Assert.Contains("style: " + Strings.FallbackPlotStyle1(), record);
            // The second file's plot window is exactly the second frame.
            Assert.Contains("area: Window 120,0 220,70", record);
            // The record lists the frame's polyline by its handle.
            Assert.Contains(record.Split('\n'), l => l.StartsWith("LWPOLYLINE handle=" + frames[1].Handle + " "));
        }

        [Fact]
        public void BatchPlotFormRestoresTheSavedPaperAndPageOptions()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Strings.RegistryPath()))
            {
                key.SetValue(Strings.RegPrinter(), Strings.FallbackPrinter1());
                key.SetValue(Strings.RegPaperName(), Strings.FallbackPaper3());
                key.SetValue(Strings.RegPageNoDecision(), Strings.FloorGroupingAssignment());
                key.SetValue(Strings.RegScaleLines(), Strings.TextTagGroupingAssignment());
            }
            var form = new BatchPlotForm();
            Assert.Equal(Strings.FallbackPaper3(), Find<ComboBox>(form, c => c.Items.Contains(Strings.FallbackPaper1())).Text);
            // The page-option box is the one with exactly two items including the text-tag choice.
            Assert.Equal(Strings.TextTagGroupingAssignment(), Find<ComboBox>(form, c => c.Items.Contains(Strings.TextTagGroupingAssignment()) && c.Items.Count == 2).Text);
            Assert.NotNull(Find<Label>(form, l => l.Text == Strings.FinalSize6()));
            form.Dispose();
        }

        /// <summary>Plots the frames with the page options; returns each file's name and window.</summary>
        private Dictionary<string, string> Plot(Entity[] frames, string pageOption, string secondOption)
        {
            // Emptied so each call returns only the files of its own run.
            foreach (string file in Directory.GetFiles(folder)) File.Delete(file);
            var settings = new DrawingDefaults();
            settings.PlotDevice(Strings.FallbackPrinter1());
            settings.PaperName(Strings.DefaultPaperName());
            settings.PageNumberOption(pageOption);
            settings.SecondPageNumberOption(secondOption);
            settings.OutputFolder(folder);
            PlotLoop.Run(settings, frames.Select(f => f.ObjectId).ToList(), true);
            // Keys by file name without the extension; Substring(13) skips "area: Window " (6 + 7
            // characters), leaving, for example, "120,0 220,70".
            return Directory.GetFiles(folder).ToDictionary(Path.GetFileNameWithoutExtension, f => File.ReadAllLines(f).First(l => l.StartsWith("area: ")).Substring(13));
        }

        [Fact]
        public void PlotPagesFollowFloorsOrFieldsAndTakeTheTextTagOrARunningNumber()
        {
            // Two floors of two frames; the text "KT 05" sits in the upper-left one.
            Entity[] frames = AddFrames((0, 100), (0, 0), (120, 100), (120, 0));
            // The expected plot windows of the four frames.
            string upperLeft = "0,100 100,170", upperRight = "120,100 220,170", lowerLeft = "0,0 100,70", lowerRight = "120,0 220,70";

            // Continuous numbering with floor grouping runs row by row, top floor first, left to
            // right.
            Assert.Equal(new Dictionary<string, string> { ["1"] = upperLeft, ["2"] = upperRight, ["3"] = lowerLeft, ["4"] = lowerRight },
                Plot(frames, Strings.ContinuousNumberAssignment(), Strings.FloorGroupingAssignment()));
            // The upper-left frame takes its text tag as its name; the others are numbered by
            // order, column by column.
            Assert.Equal(new Dictionary<string, string> { ["KT 05"] = upperLeft, ["2"] = lowerLeft, ["3"] = upperRight, ["4"] = lowerRight },
                Plot(frames, Strings.TextTagGroupingAssignment(), Strings.FieldGroupingAssignment()));
            // Field grouping names each page column-page, so 2-1 is the upper frame of the second
            // column.
            Assert.Equal(new Dictionary<string, string> { ["1-1"] = upperLeft, ["1-2"] = lowerLeft, ["2-1"] = upperRight, ["2-2"] = lowerRight },
                Plot(frames, Strings.FieldGroupingAssignment(), Strings.ContinuousNumberAssignment()));
        }

        [Fact]
        public void PlotWithoutFolderGoesToTheDeviceAndARefusedPaperStopsTheRun()
        {
            Entity[] frames = AddFrames((0, 0));
            var settings = new DrawingDefaults();
            settings.PlotDevice(Strings.FallbackPrinter3());
            // For this vertical setting on a 100 x 70 frame, the record shows Degrees000.
            settings.Orientation(Strings.VerticalLabel());
            List<ObjectId> ids = frames.Select(f => f.ObjectId).ToList();
            // With no output folder the run goes to the device, and the output reports one page
            // done on that printer.
            PlotLoop.Run(settings, ids, false);
            Assert.Contains("[plot] device: " + Strings.FallbackPrinter3(), output.ToString());
            Assert.Contains("[plot] rotation: Degrees000", output.ToString());
            Assert.Contains(string.Format(Strings.PlotDoneFormat, 1, Strings.FallbackPrinter3()), output.ToString());

            // Adding the default paper and a folder makes this printer refuse the run: an error is
            // printed and no file is written.
            settings.PaperName(Strings.DefaultPaperName());
            settings.OutputFolder(folder);
            PlotLoop.Run(settings, ids, false);
            Assert.Contains(Strings.PlotErrorPrefix, output.ToString());
            Assert.Empty(Directory.GetFiles(folder));
        }

        /// <summary>
        /// Each row: the action opening the dialog, its registry value name, its run button text
        /// and the command it must queue.
        /// </summary>
        public static IEnumerable<object[]> SettingsDialogs => new[]
        {
            new object[] { (Action)SettingsForm.Launch, Strings.jy(), Strings.jW(), Strings.KB() },
            new object[] { (Action)SettingsForm2.Open, Strings.mi(), Strings.mI(), Strings.mm() },
            new object[] { (Action)SettingsForm3.ShowSettingsDialog, Strings.SettingsForm3ValueName, Strings.SettingsForm3RunButton, Strings.ak() + Strings.Mk().ToUpper() + Strings.cp() },
            new object[] { (Action)SettingsForm4.ShowSettings, Strings.Tm(), Strings.Tl(), Strings.Tn() },
            new object[] { (Action)MacroSettingsForm.ShowModeless, Strings.Je(), Strings.JW(), Strings.Jy() },
        };

        [Theory]
        [MemberData(nameof(SettingsDialogs))]
        public void SettingsDialogLoadsItsSavedValueSavesTheChangeAndQueuesItsCommand(Action open, string valueName, string runText, string command)
        {
            // Seeds the saved value; the dialog must show it for the text box to be found two
            // lines down.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Strings.GS())) key.SetValue(valueName, "12.5");
            open();
            // The most recently opened visible form.
            Form dialog = Application.OpenForms.Cast<Form>().Last(f => f.Visible);
            Find<TextBox>(dialog, b => b.Text == "12.5").Text = "40";
            Find<Button>(dialog, b => b.Text == runText).PerformClick();

            Assert.False(dialog.Visible);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Strings.GS())) Assert.Equal("40", key.GetValue(valueName));
            // Exactly one command is queued, and it is the expected one.
            Assert.Equal(new[] { command }, HostSession.Queued);
        }

        [Fact]
        public void StartupOptionsSavesItsOption()
        {
            StartupOptionsForm.ShowModeless();
            StartupOptionsForm dialog = Shown<StartupOptionsForm>();
            Find<CheckBox>(dialog).Checked = true;
            Find<Button>(dialog, b => b.Text == Strings.jl()).PerformClick();
            // Checking the box saves the value gX() under jM().
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Strings.GS())) Assert.Equal(Strings.gX(), key.GetValue(Strings.jM()));
        }

        [Fact]
        public void LayerPickerListsTheDrawingsLayersAndQueuesTheLayerCommand()
        {
            using (Transaction tr = Db.TransactionManager.StartTransaction())
            {
                ((LayerTable)tr.GetObject(Db.LayerTableId, OpenMode.ForWrite)).Add(new LayerTableRecord { Name = "PIPE" });
                tr.Commit();
            }
            LayerPickerForm.ShowModeless();
            LayerPickerForm dialog = Shown<LayerPickerForm>();
            ComboBox layers = Find<ComboBox>(dialog);
            // Both layers are listed, "0" first.
            Assert.Equal(new[] { "0", "PIPE" }, layers.Items.Cast<string>());
            layers.SelectedItem = "PIPE";
            Find<Button>(dialog, b => b.Text == Strings.jd()).PerformClick();
            // The queued command wraps the chosen layer name between two resource strings.
            Assert.Equal(new[] { Strings.ji() + "PIPE" + Strings.jJ() }, HostSession.Queued);
        }

        [Theory]
        [InlineData(MessageBoxButtons.YesNo, "KT0", DialogResult.No)]
        [InlineData(MessageBoxButtons.YesNoCancel, "KU0", DialogResult.Cancel)]
        [InlineData(MessageBoxButtons.AbortRetryIgnore, "Bỏ qua", DialogResult.Ignore)]
        public void MessageBoxReturnsTheButtonPressed(MessageBoxButtons buttons, string pressed, DialogResult expected)
        {
            // A WinForms timer, because the box is modal on this thread and its ticks run inside
            // the box's loop.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // The box's title is kS() followed by the caption passed in; while no such box is
                // visible the tick returns and tries again.
                Form box = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Text == Strings.kS() + "Hỏi");
                if (box == null) return;
                timer.Stop();
                Button button = Find<Button>(box, b => b.Text == pressed);
                if (button != null) button.PerformClick();
                else box.DialogResult = DialogResult.OK;   // no such button: dismissed with OK
            };
            timer.Start();
            // Blocks until the tick presses the button or dismisses the box, then yields the
            // result it set.
            Assert.Equal(expected, MessageBoxHelper.Show("Xóa?", "Hỏi", buttons, MessageBoxIcon.Question));
            timer.Dispose();
        }
    }
}
