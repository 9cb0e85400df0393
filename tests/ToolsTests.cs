/*
 * Exercises the pipe, connector and block-library tools against the example drawing through
 * HostSession, checking what each tool adds to the drawing, prints or queues. The constructor
 * opens the drawing and makes sure the pipe settings key exists. Each test writes library files
 * and registry values, queues prompt answers with HostSession.Answer, and runs a tool directly or
 * by reflection. Added diffs the drawing before and after the run, and OnForm uses polling timers
 * to act on modal forms while they are open. Dispose restores the registry, deletes the temporary
 * drawing and the library folder, drains leftover input and closes the session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using AcadStandIn;
using App;
using Autodesk.AutoCAD.DatabaseServices;
using Microsoft.Win32;
using Xunit;
using S = Resources.Strings;

namespace DrawAutoNet.Tests
{
    /// <summary>
    /// Pipe, connector and block-library tools on the example drawing, with a block library the
    /// test makes beside the add-in and removes afterwards. The tools behind the licence gate are
    /// called directly.
    /// </summary>
    public class ToolsTests : IDisposable
    {
        /// <summary>
        /// Collects everything the host prints. Tests search it for "[window] title" lines and
        /// messages, and Dispose points the host back at Console.Out.
        /// </summary>
        private readonly StringWriter output = new StringWriter();
        /// <summary>
        /// Kept so Dispose can dispose timers that never fired because their form never appeared.
        /// </summary>
        private readonly List<System.Windows.Forms.Timer> timers = new List<System.Windows.Forms.Timer>();

        // The pipe settings key GS() exists during the tests, as after a settings window's OK;
        // Ht() (EW size) is removed afterwards, and the key when the test made it.
        private readonly bool settingsKeyExisted;

        public ToolsTests()
        {
            // Assigned before the drawing opens, so anything printed from then on lands in output.
            HostSession.Output = output;
            HostSession.Open(HostHarness.ExampleDrawing);
            // Records whether the key existed before the next line creates it, so Dispose deletes
            // only a key this test made.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(S.GS())) settingsKeyExisted = key != null;
            // CreateSubKey creates the key or opens it, and the handle is released at once because
            // only the key's existence matters.
            Registry.CurrentUser.CreateSubKey(S.GS()).Dispose();
        }

        public void Dispose()
        {
            // CreateSubKey rather than OpenSubKey, so cleanup gets a key even if it had
            // disappeared.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(S.GS()))
            {
                // The false argument keeps DeleteValue from throwing when no test wrote the size
                // value.
                key.DeleteValue(S.Ht(), false);
                // An empty key created by the test is removed; a key that already existed, or now
                // holds other values or subkeys, is kept.
                if (!settingsKeyExisted && key.ValueCount == 0 && key.SubKeyCount == 0) Registry.CurrentUser.DeleteSubKey(S.GS(), false);
            }
            // A null saved entry means the value was absent before the test, so it is deleted; any
            // other entry is written back as it was read.
            if (savedLeaderSettings != null)
                using (RegistryKey key = LeaderKey())
                    for (int i = 0; i < LeaderNames.Length; i++)
                        if (savedLeaderSettings[i] == null) key.DeleteValue(LeaderNames[i], false); else key.SetValue(LeaderNames[i], savedLeaderSettings[i]);
            if (drawing != null) File.Delete(drawing);
            // Disposing the timers also stops any still polling for a form.
            timers.ForEach(t => t.Dispose());
            HostSession.CloseDialogs = false;
            HostSession.Output = Console.Out;
            // Queued host commands and unconsumed answers are discarded here, so they cannot reach
            // the next test's session. NextLine is called until it returns null.
            HostSession.Queued.Clear();
            while (HostSession.NextLine() != null) { }
            HostSession.Close();
            // The existence check covers a test that has already deleted the folder itself.
            if (Directory.Exists(BlockImporter.LibraryFolder)) Directory.Delete(BlockImporter.LibraryFolder, true);
        }

        /// <summary>
        /// The registry location the leader settings form writes and the connect commands read.
        /// </summary>
        private const string LeaderKeyPath = "Software\\VB and VBA Program Settings\\MyMacro\\Settings";
        /// <summary>
        /// Index order matches the values passed to LeaderSettings. The connect tests vary the
        /// third value for dynamic length and the fourth for sorting.
        /// </summary>
        private static readonly string[] LeaderNames = { "YönlendirmeTipi", "YönlendirmeUzunluğu", "DinamikUzunluk", "Sıralama" };
        /// <summary>
        /// Holds the values as they were before the test, one per LeaderNames entry, with null for
        /// an absent value. It stays null until LeaderSettings runs.
        /// </summary>
        private object[] savedLeaderSettings;
        private string drawing;

        /// <summary>
        /// Creates the key when it is missing. Callers must dispose the returned key.
        /// </summary>
        private static RegistryKey LeaderKey() => Registry.CurrentUser.CreateSubKey(LeaderKeyPath);

        /// <summary>Stores the four AutoLeaders values; Dispose puts back what was there before.</summary>
        private void LeaderSettings(params string[] values)
        {
            using (RegistryKey key = LeaderKey())
            {
                // Only the first call in a test saves the originals, so later calls do not save
                // the test's own values as the ones to restore.
                if (savedLeaderSettings == null) savedLeaderSettings = LeaderNames.Select(n => key.GetValue(n)).ToArray();
                // Passing fewer than four values leaves the rest untouched; passing more than four
                // would index past LeaderNames.
                for (int i = 0; i < values.Length; i++) key.SetValue(LeaderNames[i], values[i]);
            }
        }

        /// <summary>Writes a drawing file that Dispose removes.</summary>
        private string Drawing(params string[] lines)
        {
            // GetTempFileName creates an empty file; the lines written next make it a drawing in
            // the host's text format.
            drawing = Path.GetTempFileName();
            File.WriteAllLines(drawing, lines);
            return drawing;
        }

        /// <summary>Opens a drawing of block references 30 (0,0), 31 (200,0), 32 (100,0) and 33 (300,150), each 10 wide, and polyline 34 at y 50.</summary>
        private void OpenBlocks() => HostSession.Open(Drawing(
            "BLOCK name=B base=0,0 | LINE from=-5,-2 to=5,2",
            "INSERT handle=30 block=B at=0,0", "INSERT handle=31 block=B at=200,0", "INSERT handle=32 block=B at=100,0", "INSERT handle=33 block=B at=300,150",
            "TEXT handle=34 text=KT at=20,50 height=10"));

        /// <summary>
        /// Evaluated on each access rather than cached.
        /// </summary>
        private static Database Db => Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;

        /// <summary>Writes one block file per name (a single line) into the set's library folder.</summary>
        private static void Library(string blockSet, params string[] blocks)
        {
            // Each block set is a subfolder of the library folder, named by the set key.
            string folder = Path.Combine(BlockImporter.LibraryFolder, blockSet);
            Directory.CreateDirectory(folder);
            // Each ".dwg" file holds one line in the drawing text format, a line from -10,0 to
            // 10,0, which becomes the block's geometry when imported.
            foreach (string name in blocks) File.WriteAllText(Path.Combine(folder, name + ".dwg"), "LINE from=-10,0 to=10,0\n");
        }

        /// <summary>Runs the tool and returns the drawing lines it added, as "KIND rest" without handles.</summary>
        private static List<string> Added(Action tool)
        {
            // The before and after snapshots are diffed; only lines prefixed "+ " count. For
            // example "+ INSERT handle=3A layer=0 block=B2 at=50,60" becomes "INSERT layer=0
            // block=B2 at=50,60", so assertions do not depend on generated handles.
            var before = HostSession.Snapshot();
            tool();
            return HostSession.Changes(before, HostSession.Snapshot()).Where(c => c.StartsWith("+ "))
                .Select(c => System.Text.RegularExpressions.Regex.Replace(c.Substring(2), @" handle=\w+", "")).ToList();
        }

        /// <summary>Once a form that matches shows, runs act on it (inside its modal loop).</summary>
        private void OnForm(Func<Form, bool> which, Action<Form> act)
        {
            // A WinForms timer ticks on the UI thread's message loop, so it still fires while a
            // modal ShowDialog loop runs on that thread. It polls every 50 ms.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timers.Add(timer);
            timer.Tick += (s, e) =>
            {
                // Forms that exist but are not visible are skipped, and the first visible match
                // wins.
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && which(f));
                if (form == null) return;
                // The timer stops before act runs, so a modal loop that act itself starts, such as
                // a message box from Save, cannot re-enter this tick for the same form.
                timer.Stop();
                act(form);
            };
            timer.Start();
        }

        /// <summary>
        /// Searches only the form's direct child controls, optionally by exact Text, and throws
        /// InvalidOperationException if nothing matches.
        /// </summary>
        private static T Find<T>(Control parent, string text = null) where T : Control =>
            parent.Controls.OfType<T>().First(c => text == null || c.Text == text);

        /// <summary>
        /// Each row names a static, parameterless PipeSymbolTool method, the block expected at the
        /// bend (null for none), and how far the first run's outline lines stop short of x 2000. A
        /// null trim expects no outline lines. For example 300 ends them at 1700, 23.1287 at
        /// 1976.8713 and 0.0 at 2000 itself.
        /// </summary>
        [Theory]
        [InlineData(nameof(PipeSymbolTool.DrawElbowsStandard), "DZ0", 300.0)]
        [InlineData(nameof(PipeSymbolTool.DrawElbowsMetric), null, null)]
        [InlineData(nameof(PipeSymbolTool.DrawTeesStandard), "ID3", 200.0)]
        [InlineData(nameof(PipeSymbolTool.DrawTeesMetric), "DZ0", 23.1287)]
        [InlineData(nameof(PipeSymbolTool.DrawReducersStandard), null, 0.0)]
        [InlineData(nameof(PipeSymbolTool.DrawReducersMetric), "DZ0", 57.0)]
        public void PipeCommandDrawsPickedRunWithTheFittingsTheLibraryHolds(string command, string fitting, double? trim)
        {
            // The library holds dz and ID only, so the reducers' own fittings are missing.
            Library(S.EU(), S.dz());
            Library(S.ET(), S.ID());
            // The answers pick three points and then press Enter to finish. The turn at 2000,0 is
            // a right angle, which gives rot=90 on the fitting.
            HostSession.Answer("0,0", "2000,0", "2000,2000", "");
            // GetMethod finds the public method by name, and Invoke passes a null target because
            // the tool methods are static.
            var added = Added(() => typeof(PipeSymbolTool).GetMethod(command).Invoke(null, null));

            // Only the start and the end of the line are matched; the points show the run is
            // stored open.
            Assert.Contains(added, a => a.StartsWith("LWPOLYLINE ") && a.EndsWith(" pts=0,0;2000,0;2000,2000 closed=0"));
            Assert.Equal(2, added.Count(a => a.StartsWith("TEXT ")));
            var inserts = added.Where(a => a.StartsWith("INSERT ")).ToList();
            if (fitting == null) Assert.Empty(inserts);
            else Assert.Equal($"INSERT layer=0 block={fitting} at=2000,0 rot=90", Assert.Single(inserts));
            // The outline's lines along the first run stop short of the bend by the fitting's trim.
            var lines = added.Where(a => a.StartsWith("LINE ")).ToList();
            // The outline is either absent or four lines.
            Assert.Equal(trim == null ? 0 : 4, lines.Count);
            // Split(',')[1].Split(' ')[0] takes the from-y: "LINE layer=0 from=0,31.5
            // to=1700,31.5" gives "31.5". So a line must end at the trimmed x at its own starting
            // height, which makes it horizontal.
            if (trim != null) Assert.Contains(lines, l => l.EndsWith($" to={Math.Round(2000 - trim.Value, 4)},{l.Split(',')[1].Split(' ')[0]}"));

            // New geometry goes under the drawing's own polylines; the labels stay on top.
            var order = DrawOrder();
            // Handles 20 and 21 are the example drawing's polylines. Among the last four entries
            // they must follow the new polyline and lines, with the two labels last. Non-TEXT
            // entries are cut to kind and handle.
            Assert.Equal(new[] { "LWPOLYLINE handle=20", "LWPOLYLINE handle=21", "TEXT", "TEXT" }, order.Skip(order.Count - 4).Select(o => o.StartsWith("TEXT") ? "TEXT" : string.Join(" ", o.Split(' ').Take(2))));
        }

        [Fact]
        public void SelectingPolylinesStopsAtTheHiddenFilterAndOpensTheBlockForm()
        {
            // Enter switches to selection; the filter's scrambled operators make it invalid, so
            // nothing is selected and the block insert form opens instead of drawing.
            HostSession.CloseDialogs = true;
            // The empty answer is Enter at the first point prompt, and "20 21" is the selection
            // that follows.
            HostSession.Answer("", "20 21");
            // Added is handed the method group directly because DrawTeesMetric is public, static
            // and parameterless.
            Assert.Empty(Added(PipeSymbolTool.DrawTeesMetric));
            Assert.Contains("[window] " + S.BlockInsertTitle, output.ToString());
        }

        [Fact]
        public void BendGetsTheFirstAvailableFittingForItsAngle()
        {
            // Straight at 2000,0, right angle at 4000,0, a 45-degree turn at 4000,2000, a right
            // angle between diagonal arms at 3000,3000 and a hairpin, which gets none, at 4000,4000.
            Library(S.Ev(), S.IE() + 20, S.dz(), S.Fm());
            // Block dz is defined in the drawing up front. Right angles still get the IE()+20
            // block, so a block already being defined does not make it the one chosen.
            BlockImporter.EnsureBlockLoaded(Db, S.dz());
            HostSession.Answer("0,0", "2000,0", "4000,0", "4000,2000", "3000,3000", "4000,4000", "4000,3000", "");
            var inserts = Added(PipeSymbolTool.DrawTeesMetric).Where(a => a.StartsWith("INSERT ")).ToList();
            // Three fittings are inserted. The straight point at 2000,0 and the hairpin at
            // 4000,4000 get none.
            Assert.Equal(new[] { $"INSERT layer=0 block={S.IE()}20 at=4000,0 rot=90", $"INSERT layer=0 block={S.Fm()} at=4000,2000 rot=135", $"INSERT layer=0 block={S.IE()}20 at=3000,3000 rot=315" }, inserts);
        }

        [Fact]
        public void PipeSizeComesFromAPositiveRegistryValueOrTheSourceLayer()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(S.GS()))
            {
                foreach (var (stored, half) in new[] { ("63", "31.5"), ("0", "10"), ("abc", "10") })
                {
                    // The run's lines sit at half the size: "63" gives y 31.5, while "0" and "abc"
                    // both fall back to a size of 20, so y is 10.
                    key.SetValue(S.Ht(), stored);
                    HostSession.Answer("0,0", "1000,0", "");
                    Assert.Contains($"LINE layer=0 from=0,{half} to=1000,{half}", Added(PipeSymbolTool.DrawTeesMetric));
                }
            }

            // A source layer named by a size takes that row of the type's table; another name
            // leaves the run's values alone.
            MethodInfo fromLayer = typeof(PipeSymbolTool).GetMethod("ApplySpecFromLayer", BindingFlags.NonPublic | BindingFlags.Static);
            // The method is invoked through an argument array, so by-ref parameters come back in
            // args. Elements from index 2 are the values after the call.
            object[] Spec(string layer, string type)
            {
                // The initial values act as markers: any that come back unchanged were left alone
                // by the method.
                var args = new object[] { layer, type, 1.0, 2.0, 3.0, 4.0, "label", "layer", 0 };
                fromLayer.Invoke(null, args);
                return args.Skip(2).ToArray();
            }
            // A lower-cased layer name still matches. The second value, 2.0, stays as passed, and
            // the final integer stays 0 here but becomes 5 for the other type.
            Assert.Equal(new object[] { 63.0, 2.0, 65.5312, 36.9448, S.eX() + 63, (S.IV() + 63).ToLower(), 0 }, Spec((S.IV() + 63).ToLower(), S.EW()));
            Assert.Equal(new object[] { 60.0, 2.0, 57.0, 29.1894, S.Ix() + 50, S.IX() + 50, 5 }, Spec(S.IX() + 50, S.EY()));
            // Size 64 has no row in the table, so all seven values come back as passed.
            Assert.Equal(new object[] { 1.0, 2.0, 3.0, 4.0, "label", "layer", 0 }, Spec(S.IV() + 64, S.EW()));
        }

        [Fact]
        public void LibraryBlockIsFoundLoadedOrRefusedWithoutError()
        {
            Library(S.Ev(), "VAN 1");
            // A file the importer cannot read as a drawing record.
            File.WriteAllText(Path.Combine(BlockImporter.LibraryFolder, S.Ev(), "Hong.dwg"), "NOT A RECORD\n");
            // Surrounding spaces, the folder and a ".DWG" extension in any case are removed: "
            // C:\lib\VAN 1.DWG " gives "VAN 1".
            Assert.Equal("VAN 1", BlockImporter.NormalizeBlockName(@" C:\lib\VAN 1.DWG "));
            // The loads below happen inside this transaction, which is never committed.
            using (Transaction tr = Db.TransactionManager.StartTransaction())
            {
                var blocks = (BlockTable)tr.GetObject(Db.BlockTableId, OpenMode.ForRead);
                // A lower-case path with a folder and extension still finds the library file "VAN
                // 1".
                Assert.True(BlockImporter.EnsureBlockLoaded(Db, "lib/van 1.dwg"));
                Assert.True(blocks.Has("VAN 1"));
                // Unreadable, missing and null names return false rather than throwing.
                Assert.False(BlockImporter.EnsureBlockLoaded(Db, "Hong"));
                Assert.False(BlockImporter.EnsureBlockLoaded(Db, "IE20"));
                Assert.False(BlockImporter.EnsureBlockLoaded(Db, null));
            }
            // Not committed: the load went with the transaction.
            Assert.DoesNotContain(HostSession.Snapshot(), l => l.StartsWith("BLOCK "));

            // A pipe type loads its block set; a defined block needs the library no more.
            BlockImporter.ImportBlockFromLibrary(Db, S.EW());
            // The library is deleted after the import, so the later success can only come from the
            // drawing's own block table.
            Directory.Delete(BlockImporter.LibraryFolder, true);
            // The name contains a space, so the snapshot quotes it, and the block's geometry is
            // the single line Library wrote.
            Assert.Contains(HostSession.Snapshot(), l => l.StartsWith("BLOCK name=\"VAN 1\" base=0,0 | LINE "));
            Assert.True(BlockImporter.EnsureBlockLoaded(Db, "VAN 1"));
        }

        [Fact]
        public void BlockInsertFormListsTheSetAndInsertsTheChosenBlockAtThePickedPoint()
        {
            // The files are written in the order B2, A1, but the form lists them sorted as A1, B2.
            Library(S.ClashFreeBlockSet, "B2", "A1");
            Library(S.Ev(), "C3");
            List<string> listed = null;
            // The form action is scheduled before ShowForm blocks. It records the listed items,
            // selects a block and clicks the named button.
            void Choose(string block, string button) => OnForm(f => f is BlockInsertForm, f =>
            {
                ListBox list = Find<ListBox>(f);
                listed = list.Items.Cast<object>().Select(o => o.ToString()).ToList();
                list.SelectedItem = block;
                Find<Button>(f, button).PerformClick();
            });

            // A pipe-type key lists its block set; closing inserts nothing.
            Choose("C3", S.Jw());
            Assert.Empty(Added(() => BlockInsertForm.ShowForm(S.EW())));
            Assert.Equal(new[] { "C3" }, listed);

            Choose("B2", S.BlockInsertButtonText);
            // The point answers the insertion prompt that follows once the form closes.
            HostSession.Answer("50,60");
            var added = Added(() => BlockInsertForm.ShowForm(S.ClashFreeBlockSet));
            Assert.Equal(new[] { "A1", "B2" }, listed);
            Assert.Contains("INSERT layer=0 block=B2 at=50,60", added);
        }

        [Fact]
        public void LeaderSettingsFormEditsTheValuesTheConnectCommandsRead()
        {
            string[] stored = { "Dış", "350", "True", "False" };
            LeaderSettings(stored);
            string[] shown = null;
            string warning = null;
            OnForm(f => f is SettingsForm5, f =>
            {
                var checks = f.Controls.OfType<CheckBox>().ToList();
                shown = new[] { Find<ComboBox>(f).Text, Find<TextBox>(f).Text, checks[0].Checked.ToString(), checks[1].Checked.ToString() };
                // Saving "abc" shows another modal form. The nested OnForm records that form's
                // title and closes it before the valid values are saved.
                Find<TextBox>(f).Text = "abc";
                OnForm(m => !(m is SettingsForm5), m => { warning = m.Text; m.Close(); });
                Find<Button>(f, S.SaveButtonText).PerformClick();
                Find<TextBox>(f).Text = "120";
                checks[1].Checked = true;
                Find<Button>(f, S.SaveButtonText).PerformClick();
            });
            // ShowDialog blocks while the timer actions above run inside its modal loop.
            SettingsForm5.ShowDialog();

            Assert.Equal(stored, shown);
            Assert.EndsWith(S.LeaderSettingsTitle, warning);
            // The registry ends with the second save: length 120 and the fourth flag True.
            using (RegistryKey key = LeaderKey()) Assert.Equal(new[] { "Dış", "120", "True", "True" }, LeaderNames.Select(n => key.GetValue(n)));
        }

        [Fact]
        public void ConnectCommandsJoinPickedBlocksAndMoveTheLinesToTheirLayer()
        {
            OpenBlocks();
            // VV: blocks off each other's axes get an elbow, joined, and both legs go to the layer.
            LeaderSettings("Sağ", "200", "False", "False");
            // Block 30 at 0,0 and block 33 at 300,150 share neither x nor y, so the elbow is at
            // 0,150. One leg rises from 0,0, and the other runs back from 300,150.
            HostSession.Answer("30 33");
            Assert.Equal(new[] { "LINE layer=0 from=0,0 to=0,150", "LINE layer=0 from=300,150 to=0,150" }, Added(ConnectorTools.ConnectBlocksOrthogonal));
            AssertJoinedAndMoved();

            // VC with dynamic length: stubs half a block wide toward the point, and a line between.
            LeaderSettings("Sağ", "200", "True", "False");
            // The blocks are 10 wide, so each stub is 5 long toward the point at y 100, and the
            // joining line runs at y 5 from x 0 to 100.
            HostSession.Answer("30 32", "100,100");
            Assert.Equal(new[] { "LINE layer=0 from=0,0 to=0,5", "LINE layer=0 from=100,0 to=100,5", "LINE layer=0 from=0,5 to=100,5" }, Added(ConnectorTools.ConnectBlocksToPoint));
            AssertJoinedAndMoved();
        }

        /// <summary>One queued JOIN picks the new lines by handle, and the layer change picks them all.</summary>
        private static void AssertJoinedAndMoved()
        {
            // The queue is cleared after copying, so the second connect run in the same test is
            // checked alone.
            var queued = HostSession.Queued.ToList();
            HostSession.Queued.Clear();
            Assert.Equal(3, queued.Count);
            Assert.Equal("_.OSNAP _OFF ", queued[0]);
            Assert.Matches("^_\\.JOIN( \\(handent \"[0-9A-F]+\"\\))+ \n$", queued[1]);
            Assert.Matches("^_\\.-LAYER _Make READABLE \n_\\.CHPROP( \\(handent \"[0-9A-F]+\"\\))+ \n_LA READABLE \n$", queued[2]);
            // Handles are compared sorted, so the order within each command does not matter.
            Assert.Equal(Handles(queued[1]), Handles(queued[2]));
        }

        /// <summary>
        /// Pulls the handle strings out of every (handent "...") call.
        /// </summary>
        private static IEnumerable<string> Handles(string command) => Regex.Matches(command, "handent \"(\\w+)\"").Cast<Match>().Select(m => m.Groups[1].Value).OrderBy(h => h);

        [Fact]
        public void SortingJoinsNeighboursInsteadOfThePickOrder()
        {
            OpenBlocks();
            // Blocks 30, 31 and 32 sit at x 0, 200 and 100. Sorted, they join 0–100 and 100–200,
            // giving 100 and 100. In pick order they join 0–200 and 200–100, giving 200 and 100.
            foreach (var (sort, lengths) in new[] { ("True", new[] { 100.0, 100.0 }), ("False", new[] { 200.0, 100.0 }) })
            {
                LeaderSettings("Sağ", "200", "False", sort);
                HostSession.Answer("30 31 32");
                // Splitting "LINE layer=0 from=0,0 to=200,0" on space, comma and equals puts the
                // from-x at index 4 and the to-x at index 7.
                var lines = Added(ConnectorTools.ConnectBlocksOrthogonal).Select(l => l.Split(' ', ',', '=')).ToList();
                Assert.Equal(lengths, lines.Select(p => Math.Abs(double.Parse(p[4]) - double.Parse(p[7]))));
            }
        }

        [Fact]
        public void ConnectCommandsOpenTheirSettingsOnCancelOrNoPickAndWarnOnOneBlock()
        {
            OpenBlocks();
            HostSession.CloseDialogs = true;
            // The three runs get a cancel, an empty pick and a single block. The first two open
            // the leader settings window, and the third prints the one-block message.
            HostSession.Answer("*cancel*", "", "30");
            Assert.Empty(Added(() => { ConnectorTools.ConnectBlocksOrthogonal(); ConnectorTools.ConnectBlocksToPoint(); ConnectorTools.ConnectBlocksOrthogonal(); }));
            string printed = output.ToString();
            Assert.Equal(2, printed.Split('\n').Count(l => l == "[window] " + S.LeaderSettingsTitle));
            Assert.Contains("En az 2 blok seçilmeli!", printed);
            // No JOIN or layer command is queued on any of these paths.
            Assert.Empty(HostSession.Queued);
        }

        [Fact]
        public void CdRunsALineFromEachPickedBlockAlongTheGuideToThePoint()
        {
            OpenBlocks();
            // Blocks 30 and 32 are picked, then the end point 400,80, then text 34 at y 50 as the
            // guide. Each polyline rises from its block to y 50, runs to x 400 and then rises to
            // 80.
            HostSession.Answer("30 32", "400,80", "34");
            Assert.Equal(new[] { "LWPOLYLINE layer=0 pts=0,0;0,50;400,50;400,80 closed=0", "LWPOLYLINE layer=0 pts=100,0;100,50;400,50;400,80 closed=0" }, Added(ConnectorTools.AddPolylinesToBlocks));
            Assert.Contains("2 adet yönlendirme çizgisi oluşturuldu.", output.ToString());
        }

        [Fact]
        public void LibraryLockCommandsPrintTheirCountsThroughTheHost()
        {
            Library(S.EU(), S.dz(), "E1");
            Library(S.ClashFreeBlockSet, "K1");
            // The three library blocks are dz, E1 and K1 across two sets. The drawing defines dz
            // and OWN, and OWN is not in the library.
            string printed = HostHarness.Run(Drawing($"BLOCK name={S.dz()} base=0,0 | LINE from=0,0 to=1,0", "BLOCK name=OWN base=0,0 | LINE from=0,0 to=1,0"),
                "LOCKLIB", "UNLOCKLIB", "LOCKBLOCK", "DA_LOCKBLOCK");
            // Without a licence all three library blocks are locked, and the drawing holds one.
            Assert.Contains(string.Format(S.LockedBlocksCountTextTemplate, 3).Trim(), printed);
            Assert.Contains(S.UnlockRequiresActiveText.Trim(), printed);
            // Two printed lines carry the count of one, matching the two block-lock commands in
            // the list. Templates are trimmed so surrounding whitespace does not affect the match.
            Assert.Equal(2, printed.Split('\n').Count(l => l.Contains(string.Format(S.GlobalLockBlockCountTextTemplate, 1).Trim())));
        }

        /// <summary>Model space's entities in draw order, bottom first, as the drawing file describes them.</summary>
        private static List<string> DrawOrder()
        {
            // A read-only transaction, disposed without committing.
            using (Transaction tr = Db.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(((BlockTable)tr.GetObject(Db.BlockTableId, OpenMode.ForRead))[BlockTableRecord.ModelSpace], OpenMode.ForRead);
                var table = (DrawOrderTable)tr.GetObject(space.DrawOrderTableId, OpenMode.ForRead);
                // GetFullDrawOrder(0) returns every model-space entity in draw order, and Describe
                // renders each one as a drawing-file line.
                return table.GetFullDrawOrder(0).Select(id => HostSession.Describe((Entity)tr.GetObject(id, OpenMode.ForRead))).ToList();
            }
        }
    }
}
