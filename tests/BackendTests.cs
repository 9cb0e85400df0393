/*
 * Exercises the add-in's command back-ends against small drawings written to a temp file. Each
 * test writes records, opens them in the shared HostSession, queues prompt answers and calls a
 * tool, then compares the records gained and lost against the snapshot taken at Open. Tool
 * messages are captured in a StringWriter so they can be checked, and the three registry settings
 * the tools read and write are saved in the constructor and put back in Dispose. The reset test
 * instead runs RS and RV in a separate host process through HostHarness.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using AcadStandIn;
using App;
using Microsoft.Win32;
using Xunit;

namespace DrawAutoNet.Tests
{
    /// <summary>
    /// The command back-ends, called directly (the gated ones) on drawings the tests write, except
    /// RS and RV, which run through the host. Settings the tools keep are restored afterwards.
    /// </summary>
    public class BackendTests : IDisposable
    {
        /// <summary>
        /// Per-user registry key the tools keep their settings under; tests read it back to check
        /// what a tool stored.
        /// </summary>
        private const string SettingsKey = "Software\\VB and VBA Program Settings\\MyMacro\\Settings";
        /// <summary>
        /// The values saved in the constructor and restored in Dispose; a setting a test changes
        /// must be listed here to be put back.
        /// </summary>
        private static readonly string[] SettingNames = { "DoDayTuong", "LopDuongVe", "KhoangCachBoTri" };
        private readonly Dictionary<string, object> savedSettings;
        private readonly StringWriter output = new StringWriter();
        /// <summary>
        /// GetTempFileName creates an empty file, so every test has a path to delete; the CSV
        /// export writes beside it with the .csv extension.
        /// </summary>
        private readonly string drawing = Path.GetTempFileName();
        /// <summary>
        /// Snapshot taken at Open that Changes diffs against; it stays null until Open runs.
        /// </summary>
        private IList<string> before;

        public BackendTests()
        {
            // Tool messages go to this writer instead of the console so assertions can search
            // them.
            HostSession.Output = output;
            // CreateSubKey opens or creates the key; GetValue gives null for a value that is not
            // set, which Dispose reads as "delete it".
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
                savedSettings = SettingNames.ToDictionary(n => n, n => key.GetValue(n));
        }

        public void Dispose()
        {
            // Values absent before the test are deleted (false: no error if already gone); the
            // others are written back with their saved values.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
                foreach (var s in savedSettings)
                    if (s.Value == null) key.DeleteValue(s.Key, false); else key.SetValue(s.Key, s.Value);
            HostSession.Output = Console.Out;
            // Drains answers a test queued but a tool did not read, so the next test's prompts do
            // not receive them.
            while (HostSession.NextLine() != null) { }
            HostSession.Close();
            // File.Delete raises no error for a file that does not exist, so the CSV is removed
            // whether or not a test exported one.
            foreach (string file in new[] { drawing, Path.ChangeExtension(drawing, ".csv") }) File.Delete(file);
        }

        /// <summary>Writes the drawing file, opens it and remembers it for Changes.</summary>
        private void Open(params string[] records)
        {
            // With no records the file is empty and the drawing opens with nothing in it.
            File.WriteAllLines(drawing, records);
            HostSession.Open(drawing);
            before = HostSession.Snapshot();
        }

        private static void Run(Action tool, params string[] answers)
        {
            // Answers are queued before the call because the tool reads them at its prompts while
            // it runs.
            HostSession.Answer(answers);
            tool();
        }

        /// <summary>What the drawing lost and gained since Open, with the handles of new records left out.</summary>
        private IList<string> Changes() =>
            HostSession.Changes(before, HostSession.Snapshot()).Select(c => c.StartsWith("+") ? Regex.Replace(c, @" handle=\w+", "") : c).ToList();

        /// <summary>
        /// Registry.GetValue takes the full hive path and returns null when the value is absent.
        /// </summary>
        private static object Setting(string name) => Registry.GetValue("HKEY_CURRENT_USER\\" + SettingsKey, name, null);

        private static void SetSetting(string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey)) key.SetValue(name, value);
        }

        [Fact]
        public void QuickDrawDrawsBothFacesOfAWallRunWithMitredCorners()
        {
            Open();
            Run(QuickDrawTool.Run, "100", "0,0", "1000,0", "1000,500", "");
            Assert.Equal(new[] { "+ LWPOLYLINE layer=0 pts=0,50;950,50;950,500 closed=0", "+ LWPOLYLINE layer=0 pts=0,-50;1050,-50;1050,500 closed=0" }, Changes());
            // The typed thickness is kept as the string "100" for the next run.
            Assert.Equal("100", Setting("DoDayTuong"));
        }

        [Fact]
        public void SingleWallTakesTwoPointsAndTheKeptThickness()
        {
            // The kept value that the empty first answer below falls back to: 80 gives faces 40
            // either side of the vertical run at x=0.
            SetSetting("DoDayTuong", "80");
            Open();
            Run(QuickDrawTool.RunSingleWall, "", "0,0", "0,300");
            Assert.Equal(new[] { "+ LWPOLYLINE layer=0 pts=-40,0;-40,300 closed=0", "+ LWPOLYLINE layer=0 pts=40,0;40,300 closed=0" }, Changes());
        }

        [Fact]
        public void MultiFileDrawsTheWallIntoEachReadableFile()
        {
            string other = Path.GetTempFileName();
            try
            {
                File.WriteAllLines(other, new[] { "LINE handle=20 layer=0 from=0,0 to=1,0" });
                Open();
                // The file list is separated by " ; ", and the second name does not exist. The
                // wall 0,0 to 500,0 at thickness 100 goes into the other file as faces at y=50 and
                // y=-50, while the open drawing stays unchanged.
                Run(QuickDrawTool.RunMultiFile, other + " ; missing.txt", "100", "0,0", "500,0", "");
                Assert.Empty(Changes());
                string[] lines = File.ReadAllLines(other);
                Assert.Contains(lines, l => l.StartsWith("LWPOLYLINE ") && l.Contains(" pts=0,50;500,50 "));
                Assert.Contains(lines, l => l.StartsWith("LWPOLYLINE ") && l.Contains(" pts=0,-50;500,-50 "));
                // The unreadable file is reported by name, and only the readable one is counted.
                Assert.Contains("Không vẽ được vào tệp: missing.txt", output.ToString());
                Assert.Contains("Đã vẽ tường vào 1 tệp.", output.ToString());
            }
            finally { File.Delete(other); }
        }

        [Fact]
        public void ExplodeTurnsStraightPolylinesIntoLinesAndLeavesArcs()
        {
            Open("LWPOLYLINE handle=20 layer=0 pts=0,0;10,0;10,10 closed=1", "LWPOLYLINE handle=21 layer=0 pts=0,0;5,0 bulges=1;0 closed=0");
            // Polyline 20 is closed, so its three vertices give three lines, including the closing
            // segment 10,10 to 0,0. Polyline 21 has a bulge of 1 on its first segment and is left
            // as it is.
            Run(ConvertTools.RunXd, "20 21");
            Assert.Equal(new[] { "- LWPOLYLINE handle=20 layer=0 pts=0,0;10,0;10,10 closed=1", "+ LINE layer=0 from=0,0 to=10,0", "+ LINE layer=0 from=10,0 to=10,10", "+ LINE layer=0 from=10,10 to=0,0" }, Changes());
        }

        [Fact]
        public void AreaAddsClosedPolylinesWithTheirArcsInSquareMetres()
        {
            // 1 x 2 m, plus a half disc of radius 1 m (closed by its diameter); the open one is skipped.
            Open("LWPOLYLINE handle=20 layer=0 pts=0,0;1000,0;1000,2000;0,2000 closed=1", "LWPOLYLINE handle=21 layer=0 pts=0,0;2000,0 bulges=1;0 closed=1",
                 "LWPOLYLINE handle=22 layer=0 pts=0,0;5000,0;5000,5000 closed=0");
            // The rectangle is 1000 x 2000 units, 2 m² at 1000 units to the metre as the expected
            // value implies. A bulge of 1 on the 2000-unit chord is a half circle of radius 1000,
            // π/2 ≈ 1.571 m², giving 3.571. Polyline 22 is open and not counted, hence 2.
            Run(ConvertTools.RunMp, "20 21 22");
            Assert.Contains("Diện tích 2 polyline kín: 3.571 m2", output.ToString());
        }

        [Fact]
        public void TextSumAddsTheNumericTextsOnly()
        {
            Open("TEXT handle=20 layer=0 text=12.5 at=0,0", "TEXT handle=21 layer=0 text=abc at=0,5", "TEXT handle=22 layer=0 text=-2.5 at=0,9");
            // 12.5 + (-2.5) = 10 from two numeric texts; "abc" is neither added nor counted.
            Run(ConvertTools.RunCt, "20 21 22");
            Assert.Contains("Tổng 2 text số: 10", output.ToString());
        }

        [Fact]
        public void BlockCountGivesEachBlockNameItsCount()
        {
            Open("BLOCK name=A base=0,0 | LINE layer=0 from=0,0 to=1,0", "BLOCK name=B base=0,0 | LINE layer=0 from=0,0 to=1,0",
                 "INSERT handle=30 layer=0 block=A at=0,0", "INSERT handle=31 layer=0 block=B at=5,0", "INSERT handle=32 layer=0 block=A at=9,0", "LINE handle=33 layer=0 from=0,0 to=1,1");
            Run(ConvertTools.RunDb, "30 31 32 33");
            Assert.Contains("\nA: 2\nB: 1", output.ToString());
        }

        [Fact]
        public void LineDialogKeepsTheChosenLayer()
        {
            Open("LAYER name=\"Ống\" color=5");
            // ShowLIDialog below is modal and blocks this thread. A Windows Forms timer ticks on
            // the message loop the modal dialog runs, so every 50 ms it looks for the dialog by
            // its title, picks the layer and clicks the accept button.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Text == Resources.Strings.LineLayerDialogTitle());
                if (dialog == null) return;
                // Stopping first keeps a later tick from acting on the dialog again while it
                // closes.
                timer.Stop();
                dialog.Controls.OfType<ComboBox>().Single().SelectedItem = "Ống";
                ((Button)dialog.AcceptButton).PerformClick();
            };
            timer.Start();
            ConvertTools.ShowLIDialog();
            timer.Dispose();
            Assert.Equal("Ống", Setting("LopDuongVe"));
        }

        [Fact]
        public void AutomaticLinesJoinEachBlockToTheNearestNotYetJoined()
        {
            SetSetting("LopDuongVe", "KHÔNG CÓ");
            Open("BLOCK name=A base=0,0 | LINE layer=0 from=0,0 to=1,0", "INSERT handle=30 layer=0 block=A at=0,0", "INSERT handle=31 layer=0 block=A at=100,0", "INSERT handle=32 layer=0 block=A at=10,0");
            // From block 30 at 0,0 the nearest unjoined block is 32, 10 away, then 31 at 100,0. So
            // the lines run 0,0 to 10,0 and 10,0 to 100,0 rather than straight to the farther
            // block; with the setting at this value they land on layer 0.
            Run(ConvertTools.DrawLines, "30 31 32");
            Assert.Equal(new[] { "+ LINE layer=0 from=0,0 to=10,0", "+ LINE layer=0 from=10,0 to=100,0" }, Changes());
        }

        [Fact]
        public void ManualLinesGoThroughThePickedPointsOnTheChosenLayer()
        {
            SetSetting("LopDuongVe", "Ống");
            Open("LAYER name=\"Ống\" color=5");
            Run(ConvertTools.DrawLinesManual, "0,0", "10,0", "10,10", "");
            // Three picked points give two lines on the stored layer. Only added LINE records are
            // compared, so other records the tool may add do not matter.
            Assert.Equal(new[] { "+ LINE layer=Ống from=0,0 to=10,0", "+ LINE layer=Ống from=10,0 to=10,10" }, Changes().Where(c => c.StartsWith("+ LINE")));
        }

        [Fact]
        public void DraftAssistedLinesAreSquaredToThePreviousPoint()
        {
            SetSetting("LopDuongVe", "0");
            Open();
            // Each pick is squared to the previous point along its larger offset. 100,10 from 0,0
            // moves 100 across and 10 up, so it becomes 100,0; 90,80 from 100,0 moves 10 across
            // and 80 up, so it becomes 100,80.
            Run(ConvertTools.DrawLinesDraftAssisted, "0,0", "100,10", "90,80", "");
            Assert.Equal(new[] { "+ LINE layer=0 from=0,0 to=100,0", "+ LINE layer=0 from=100,0 to=100,80" }, Changes());
        }

        [Fact]
        public void ResetCommandsRunThroughTheHostWithoutTheGate()
        {
            // The drawing is written directly without Open because the host process opens the file
            // itself.
            File.WriteAllLines(drawing, new[] { "LTYPE name=DASHED", "LAYER name=A color=1 ltype=DASHED", "LINE handle=20 layer=A color=3 ltype=DASHED from=0,0 to=1,0" });
            string printed = HostHarness.Run(drawing, "RS", "RV");
            string rs = Regex.Match(printed, "Command: RS(.*)Command: RV", RegexOptions.Singleline).Groups[1].Value;
            Assert.Contains("- LAYER name=A color=1 ltype=DASHED", rs);
            Assert.Contains("+ LAYER name=A color=7 ltype=Continuous", rs);
            Assert.Contains("+ LINE handle=20 layer=A from=0,0 to=1,0", printed.Substring(printed.IndexOf("Command: RV")));
        }

        [Fact]
        public void ExcelExportWritesTheSelectedObjectsBesideTheDrawing()
        {
            Open("BLOCK name=A base=0,0 | LINE layer=0 from=0,0 to=1,0", "LINE handle=20 layer=0 from=0,0 to=3,4", "TEXT handle=21 layer=0 text=\"a,\\\"b\" at=0,0", "INSERT handle=22 layer=0 block=A at=0,0");
            Run(ExcelExport.Run, "20 21 22");
            string csv = Path.ChangeExtension(drawing, ".csv");
            Assert.Equal(new[] { "Loại,Layer,Tên block / nội dung,Chiều dài", "Line,0,,5", "DBText,0,\"a,\"\"b\",", "BlockReference,0,A," }, File.ReadAllLines(csv));
            Assert.Contains(csv, output.ToString());
        }

        [Fact]
        public void MergeMovesEveryObjectOfTheSelectedLayersOntoTheTargetLayer()
        {
            Open("LAYER name=A", "LAYER name=B", "LAYER name=C", "LINE handle=20 layer=A from=0,0 to=1,0", "LINE handle=21 layer=A from=0,1 to=1,1",
                 "LINE handle=22 layer=B from=0,2 to=1,2", "LINE handle=23 layer=C from=0,3 to=1,3");
            Run(MergeTool.Run, "20", "23");
            Assert.Equal(new[] { "- LINE handle=20 layer=A from=0,0 to=1,0", "- LINE handle=21 layer=A from=0,1 to=1,1", "+ LINE layer=C from=0,0 to=1,0", "+ LINE layer=C from=0,1 to=1,1" }, Changes());
        }

        [Fact]
        public void LayoutPaletteFillsThePickedAreaWithCopiesOfTheBlock()
        {
            Open("LAYER name=DEN", "BLOCK name=P base=0,0 | LINE layer=0 from=0,0 to=1,0", "INSERT handle=30 layer=DEN block=P at=-50,-50");
            // The palette is found through Application.OpenForms and closed in finally, so a
            // failing step does not leave it open for later tests.
            LayoutAssistantForm.OpenPalette();
            LayoutAssistantForm palette = Application.OpenForms.OfType<LayoutAssistantForm>().Single();
            try
            {
                palette.Controls.OfType<TextBox>().Single().Text = "1000";
                // Answers are queued before the click: block 30, then the two corners of the area
                // to fill.
                HostSession.Answer("30", "0,0", "3000,2000");
                palette.Controls.OfType<Button>().Single().PerformClick();
            }
            finally { palette.Close(); }
            IList<string> added = Changes();
            // Spacing 1000 over 3000 x 2000 gives 3 columns by 2 rows, six copies on the picked
            // block's layer; 2500,1500 lies in the last column of the top row.
            Assert.Equal(6, added.Count(c => c.StartsWith("+ INSERT layer=DEN block=P")));
            Assert.Contains("+ INSERT layer=DEN block=P at=2500,1500", added);
            Assert.Equal("1000", Setting("KhoangCachBoTri"));
        }

        [Fact]
        public void FramesAreNumberedInPageOrderAtTheirLowerRightCorner()
        {
            // B sits a little higher than A but left of it, so both make the first row; C is below.
            Open("LWPOLYLINE handle=20 layer=0 pts=1000,0;2000,0;2000,600;1000,600 closed=1", "LWPOLYLINE handle=21 layer=0 pts=0,50;900,50;900,650;0,650 closed=1",
                 "LWPOLYLINE handle=22 layer=0 pts=0,-1000;900,-1000;900,-400;0,-400 closed=1", "LINE handle=23 layer=0 from=0,0 to=1,1");
            Run(PageNumberTool.Run, "20 21 22 23");
            Assert.Equal(new[] { "+ TEXT layer=0 text=1 at=860,70 height=20", "+ TEXT layer=0 text=2 at=1960,20 height=20", "+ TEXT layer=0 text=3 at=860,-980 height=20" }, Changes());
        }

        [Fact]
        public void CancelledPromptsEndQuietlyWithoutChange()
        {
            // "*cancel*" cancels a prompt. Each tool gets it at a different prompt, some after
            // earlier answers were accepted.
            var cases = new (Action Tool, string[] Answers)[]
            {
                (QuickDrawTool.Run, new[] { "100", "0,0", "*cancel*" }), (QuickDrawTool.RunSingleWall, new[] { "*cancel*" }),
                (QuickDrawTool.RunMultiFile, new[] { "x.txt", "100", "*cancel*" }), (ConvertTools.RunXd, new[] { "*cancel*" }),
                (ConvertTools.RunMp, new[] { "*cancel*" }), (ConvertTools.RunCt, new[] { "*cancel*" }), (ConvertTools.RunDb, new[] { "*cancel*" }),
                (ConvertTools.DrawLines, new[] { "*cancel*" }), (ConvertTools.DrawLinesManual, new[] { "0,0", "*cancel*" }),
                (ConvertTools.DrawLinesDraftAssisted, new[] { "*cancel*" }), (ExcelExport.Run, new[] { "*cancel*" }),
                (MergeTool.Run, new[] { "20", "*cancel*" }), (PageNumberTool.Run, new[] { "*cancel*" }),
            };
            // One line is present so picks by handle 20 have something to select before the
            // cancel.
            Open("LINE handle=20 layer=0 from=0,0 to=1,0");
            foreach (var c in cases) Run(c.Tool, c.Answers);
            Assert.Empty(Changes());
            // No tool may print its completion message, which in the tools shown begins with "Đã".
            Assert.DoesNotContain("Đã", output.ToString());
            // ExcelExport must not create the CSV when cancelled.
            Assert.False(File.Exists(Path.ChangeExtension(drawing, ".csv")));
        }
    }
}
