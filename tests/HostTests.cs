using System;
using System.IO;
using System.Text.RegularExpressions;
using AcadStandIn;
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
    }
}
