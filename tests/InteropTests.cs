/*
 * Runs the connector tools on a drawing with two VALVE block references, at 0,0 and 100,0, and a
 * plain line at height 50. The drawing is opened in the shared HostSession with output captured,
 * and the file is deleted afterwards.
 */
using System;
using System.IO;
using AcadStandIn;
using Xunit;

namespace DrawAutoNet.Tests
{
    /// <summary>The COM objects ConnectorTools and BatchPlotForm work through, on a drawing with two blocks and a line.</summary>
    public class InteropTests : IDisposable
    {
        private readonly StringWriter output = new StringWriter();
        private readonly string path = Path.GetTempFileName();

        public InteropTests()
        {
            File.WriteAllLines(path, new[]
            {
                "BLOCK name=VALVE base=0,0 | LINE layer=0 from=-5,-2 to=5,2",
                "INSERT handle=30 layer=0 block=VALVE at=0,0",
                "INSERT handle=31 layer=0 block=VALVE at=100,0",
                "LINE handle=32 layer=0 from=0,50 to=10,50",
            });
            HostSession.Output = output;
            HostSession.Open(path);
        }

        public void Dispose()
        {
            HostSession.Output = Console.Out;
            // Clears command text a test queued and drains unread answers, so the next test starts
            // with neither.
            HostSession.Queued.Clear();
            while (HostSession.NextLine() != null) { }
            HostSession.Close();
            File.Delete(path);
        }

        [Fact]
        public void QdDrawsALeaderAndLabelForEachPickedBlock()
        {
            var before = HostSession.Snapshot();
            HostSession.Answer("30 31 32", "0,1000");
            App.ConnectorTools.AddNumberedLeaders();

            var changes = HostSession.Changes(before, HostSession.Snapshot());
            // Exactly four records are added. Among them are a leader ending at 0,0, a single
            // leader ending at 100,0, and the text "LIST 2" at 150,50.
            Assert.Equal(4, changes.Count);
            Assert.Contains(changes, c => c.StartsWith("+ LEADER ") && c.EndsWith(" pts=0,500;0,0"));
            Assert.Single(changes, c => c.StartsWith("+ LEADER ") && c.EndsWith(";100,0"));
            Assert.Contains(changes, c => c.StartsWith("+ TEXT ") && c.Contains(" text=\"LIST 2\" at=150,50 height=150"));
        }

        [Fact]
        public void ConnectorLayerCommandNamesTheNewestModelSpaceItems()
        {
            var before = HostSession.Snapshot();
            HostSession.Answer("30 31");
            App.ConnectorTools.ConnectBlocksOrthogonal();

            // Whatever the user's route settings, the two blocks side by side get one straight
            // line, and the layer command lists exactly that line's handle.
            string line = Assert.Single(HostSession.Changes(before, HostSession.Snapshot()));
            Assert.StartsWith("+ LINE handle=", line);
            // The added record reads "+ LINE handle=...", so the third space-separated field
            // carries the handle that the queued command text must name.
            string handle = line.Split(' ')[2].Substring("handle=".Length);
            // Queued holds the command text in order; when the host runs it, each space or line
            // break is an Enter.
            Assert.Equal(new[] { "_.OSNAP _OFF ", "_.-LAYER _Make READABLE \n_.CHPROP (handent \"" + handle + "\") \n_LA READABLE \n" }, HostSession.Queued);
        }
    }
}
