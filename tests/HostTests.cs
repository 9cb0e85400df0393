using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AcadStandIn;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace DrawAutoNet.Tests
{
    public class HostTests : IDisposable
    {
        private readonly StringWriter output = new StringWriter();

        public HostTests()
        {
            HostSession.Output = output;
            HostSession.Open(HostHarness.ExampleDrawing);
        }

        public void Dispose()
        {
            HostSession.Output = Console.Out;
            HostSession.Queued.Clear();
            while (HostSession.NextLine() != null) { }
            HostSession.Close();
        }

        /// <summary>The text the host printed from the "Command: NAME" line up to the next command.</summary>
        internal static string Section(string printed, string command) =>
            Regex.Match(printed, "Command: " + command + "\\r?\\n(.*?)(?=Command: |$)", RegexOptions.Singleline).Groups[1].Value;

        [Fact]
        public void HostRunsTypedCommandsOnADrawing()
        {
            string printed = HostHarness.Run(HostHarness.ExampleDrawing, "HL", "RS", "XYZ", "HD", "HELP_DRAWAUTO", "AD");

            Assert.Contains("[drawing] ", printed);
            Assert.Contains("[window] ", Section(printed, "HL"));
            Assert.DoesNotContain("; error:", Section(printed, "RS"));
            Assert.Contains("Unknown command \"XYZ\".", Section(printed, "XYZ"));
            // The command browser opens, and opens again after it was closed (hidden).
            Assert.Contains("[window] ", Section(printed, "HD"));
            Assert.Contains("[window] ", Section(printed, "HELP_DRAWAUTO"));
            // The licence gate refuses AD: it reports the state and its window (or the window's
            // failure), and the drawing gains and loses nothing.
            string ad = Section(printed, "AD");
            Assert.True(ad.Contains("[window] ") || ad.Contains("; error:"), ad);
            Assert.DoesNotMatch("(?m)^[+-] ", ad);
        }

        [Fact]
        public void OffsetBandIsDrawnFromThePickedEndOfACurve()
        {
            var before = HostSession.Snapshot();
            // Width 50, then polyline 21 (an arc and a line) picked near its far end.
            HostSession.Answer("50", "21 590,200");
            App.PipeSymbolTool.PromptAndDrawOffset(true);

            var changes = HostSession.Changes(before, HostSession.Snapshot());
            Assert.Contains(changes, c => c.StartsWith("+ LAYER ") && c.Contains(" color=3 "));
            string band = Assert.Single(changes, c => c.StartsWith("+ LWPOLYLINE "));
            double firstX = double.Parse(Regex.Match(band, @"pts=([-\d.]+),").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
            Assert.InRange(firstX, 500, 700);

            HostSession.Answer("50", "*cancel*");
            App.PipeSymbolTool.PromptAndDrawOffset(true);
            Assert.Equal(before.Count + changes.Count, HostSession.Snapshot().Count);
        }

        [Fact]
        public void TransactionKeepsChangesOnlyWhenCommitted()
        {
            Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            var before = HostSession.Snapshot();
            void Change(Transaction tr)
            {
                var space = (BlockTableRecord)tr.GetObject(((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead))[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                var line = new Line(new Point3d(0, 0, 0), new Point3d(5, 5, 0));
                space.AppendEntity(line);
                tr.AddNewlyCreatedDBObject(line, true);
                foreach (ObjectId id in space) if (id != line.ObjectId) { tr.GetObject(id, OpenMode.ForWrite).Erase(true); break; }
                var layers = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                Assert.Throws<InvalidOperationException>(() => layers.Add(new LayerTableRecord { Name = "NEW" }));
                layers.UpgradeOpen();
                layers.Add(new LayerTableRecord { Name = "NEW" });
            }

            using (Transaction tr = db.TransactionManager.StartTransaction()) Change(tr);
            Assert.Equal(before, HostSession.Snapshot());

            using (Transaction outer = db.TransactionManager.StartTransaction())
            {
                using (Transaction inner = db.TransactionManager.StartTransaction()) { Change(inner); inner.Commit(); }
                Assert.NotEqual(before, HostSession.Snapshot());
            }
            Assert.Equal(before, HostSession.Snapshot());

            using (Transaction tr = db.TransactionManager.StartTransaction()) { Change(tr); tr.Commit(); }
            var changes = HostSession.Changes(before, HostSession.Snapshot());
            Assert.Equal(new[] { "- LWPOLYLINE", "+ LAYER", "+ LINE" }, changes.Select(c => string.Join(" ", c.Split(' ').Take(2))));
        }

        [Fact]
        public void CurveDistancesFollowArcsAndLines()
        {
            // A half circle from (0,0) to (10,0) bulging down through (5,-5), then up to (10,10).
            var pl = new Polyline();
            pl.AddVertexAt(0, new Point2d(0, 0), 1.0, 0, 0);
            pl.AddVertexAt(1, new Point2d(10, 0), 0, 0, 0);
            pl.AddVertexAt(2, new Point2d(10, 10), 0, 0, 0);
            double arc = 5 * Math.PI;

            Assert.Equal(2, pl.EndParam);
            Assert.Equal(arc + 10, pl.GetDistanceAtParameter(pl.EndParam), 9);
            Assert.Equal(arc + 5, pl.GetDistanceAtParameter(1.5), 9);
            AssertPoint(5, -5, pl.GetPointAtDist(arc / 2));
            AssertPoint(5, -5, pl.GetClosestPointTo(new Point3d(5, -8, 0), false));
            AssertPoint(10, 10, pl.GetClosestPointTo(new Point3d(10, 30, 0), false));
            Assert.Equal(arc + 5, pl.GetDistAtPoint(new Point3d(10, 5, 0)), 9);
            Assert.Equal(arc / 4, pl.GetDistAtPoint(pl.GetPointAtDist(arc / 4)), 9);
            Assert.ThrowsAny<ArgumentException>(() => pl.GetPointAtDist(arc + 11));
            Assert.ThrowsAny<ArgumentException>(() => pl.GetDistAtPoint(new Point3d(5, 5, 0)));

            var line = new Line(new Point3d(0, 0, 0), new Point3d(3, 4, 0));
            Assert.Equal(5, line.EndParam, 9);
            AssertPoint(1.5, 2, line.GetPointAtDist(2.5));
        }

        private static void AssertPoint(double x, double y, Point3d p)
        {
            Assert.Equal(x, p.X, 9);
            Assert.Equal(y, p.Y, 9);
        }

        [Fact]
        public void DrawingFileRoundTripsBlocksAttributesAndText()
        {
            string path = Path.GetTempFileName(), copy = path + ".out";
            try
            {
                File.WriteAllLines(path, new[]
                {
                    "LAYER name=\"Ống nước\" color=5",
                    "BLOCK name=VALVE base=1,1 dyn=\"Length:d:100;Flip:S:0\" | LINE handle=40 layer=0 from=-5,0 to=5,0 | ATTDEF handle=41 layer=0 tag=SIZE text=DN50 at=0,3 height=2.5",
                    "INSERT handle=30 layer=\"Ống nước\" block=VALVE at=10,10 rot=90 dyn=\"Length:d:250;Flip:S:0\" | ATTRIB handle=31 layer=0 tag=SIZE text=DN80 at=7,11 height=2.5 rot=90",
                    "TEXT handle=32 layer=0 text=\"say \\\"hi\\\" | bye\" at=1,2 height=3.5 h=1 v=2 align=1,2",
                    "POLYLINE handle=33 layer=0 pts=0,0,1;5,0,1;5,5,1 bulges=0;0.5;0 closed=1",
                });
                HostSession.Open(path);
                var first = HostSession.Snapshot();
                HostSession.Save(copy);
                HostSession.Open(copy);
                Assert.Equal(first, HostSession.Snapshot());
                Assert.Contains(first, l => l.StartsWith("TEXT handle=32 ") && l.Contains("text=\"say \\\"hi\\\" | bye\""));
                Assert.Contains(first, l => l.StartsWith("INSERT handle=30 ") && l.EndsWith("| ATTRIB handle=31 layer=0 tag=SIZE text=DN80 at=7,11 height=2.5 rot=90"));
            }
            finally
            {
                File.Delete(path);
                File.Delete(copy);
            }
        }

        [Fact]
        public void PromptsTakeTypedAnswers()
        {
            var ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            var options = new PromptPointOptions("Point") { AllowNone = true };
            options.Keywords.Add("Select", "Select", "Select");
            HostSession.Answer("sElEcT", "", "oops", "3,4", "", "-1", "7");
            var keyword = ed.GetPoint(options);
            Assert.Equal((PromptStatus.Keyword, "Select"), (keyword.Status, keyword.StringResult));
            Assert.Equal(PromptStatus.None, ed.GetPoint(options).Status);
            Assert.Equal(3, ed.GetPoint(options).Value.X);
            var size = new PromptDoubleOptions("Size") { DefaultValue = 9, UseDefaultValue = true, AllowNegative = false };
            Assert.Equal(9, ed.GetDouble(size).Value);
            Assert.Equal(7, ed.GetDouble(size).Value);
            Assert.Contains("Value must be positive.", output.ToString());
            Assert.Equal(PromptStatus.Cancel, ed.GetDouble(size).Status);

            var polylines = new SelectionFilter(new[] { new TypedValue(-4, "<OR"), new TypedValue(0, "LINE"), new TypedValue(0, "LWPOLYLINE"), new TypedValue(-4, "OR>") });
            HostSession.Answer("20 21 99", "20");
            Assert.Equal(2, ed.GetSelection(new PromptSelectionOptions(), polylines).Value.Count);
            Assert.Equal(PromptStatus.Error, ed.GetSelection(new PromptSelectionOptions(), new SelectionFilter(new[] { new TypedValue(-4, "hW"), new TypedValue(0, "LWPOLYLINE") })).Status);
        }
    }
}
