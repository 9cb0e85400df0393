using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using AcadStandIn;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;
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
            HostSession.Queued.Clear();
            while (HostSession.NextLine() != null) { }
            HostSession.Close();
            File.Delete(path);
        }

        private static AcadDocument Doc => ((AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication).ActiveDocument;

        [Fact]
        public void QdDrawsALeaderAndLabelForEachPickedBlock()
        {
            var before = HostSession.Snapshot();
            HostSession.Answer("30 31 32", "0,1000");
            App.ConnectorTools.AddNumberedLeaders();

            var changes = HostSession.Changes(before, HostSession.Snapshot());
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
            string handle = line.Split(' ')[2].Substring("handle=".Length);
            Assert.Equal(new[] { "_.OSNAP _OFF ", "_.layer _Make READABLE -Entity:\n" + handle + "\n\n" }, HostSession.Queued);
        }

        [Fact]
        public void SelectionFollowsTheFilterAndCancelThrows()
        {
            AcadDocument doc = Doc;
            Assert.ThrowsAny<COMException>(() => doc.SelectionSets.Item("SS1"));
            AcadSelectionSet set = doc.SelectionSets.Add("SS1");
            Assert.Same(set, doc.SelectionSets.Item("ss1"));

            HostSession.Answer("30 32 31", "*cancel*", "", "*cancel*", "3,4", "*cancel*");
            set.SelectOnScreen(new short[] { 0 }, new object[] { "INSERT" });
            Assert.Equal(2, set.Count);
            Assert.Equal("31", ((AcadBlockReference)set.Item(1)).Handle);
            Assert.ThrowsAny<COMException>(() => set.SelectOnScreen(new short[] { 0 }, new object[] { "INSERT" }));

            Assert.ThrowsAny<COMException>(() => doc.Utility.GetPoint(Type.Missing, "Point"));
            Assert.ThrowsAny<COMException>(() => doc.Utility.GetPoint(new double[] { 0, 0, 0 }, "Point"));
            Assert.Equal(new double[] { 3, 4, 0 }, (double[])doc.Utility.GetPoint(Type.Missing, "Point"));
            Assert.ThrowsAny<COMException>(() => doc.Utility.GetEntity(out _, out _, "Entity"));
        }

        [Fact]
        public void LoadDvbIsFoundByTheNameTheAddInInvokes()
        {
            object acad = Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
            acad.GetType().InvokeMember(Resources.Strings.LoadDvbsAsyncMethodName, BindingFlags.InvokeMethod, null, acad, new object[] { path });
            Assert.Contains("[LoadDVB] " + path, output.ToString());
        }
    }
}
