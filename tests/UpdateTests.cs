/*
 * Tests the update check, its licence gate and its windows against a local licence server that
 * answers from a temporary JSON file this class writes. The constructor points the add-in at a
 * unique HKCU key and an unused port, clears the held update record and opens a new drawing whose
 * output goes into a StringWriter; Dispose undoes each of these. Until pumps messages until an
 * asynchronous callback has run. Drive shows a modal window while a WinForms timer on the same
 * thread works through a list of steps, and then closes whatever is left open.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using AcadStandIn;
using App;
using Microsoft.Win32;
using Xunit;

namespace DrawAutoNet.Tests
{
    /// <summary>
    /// Each test keeps the server address under its own HKCU key, starts with no update record
    /// held and has a new drawing whose command line it reads.
    /// </summary>
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// Four directory levels above the test binaries' folder; the download test compares the
        /// saved file against the built add-in DLL under it.
        /// </summary>
        static readonly string Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        static readonly string Installed = typeof(UpdateChecker).Assembly.GetName().Version.ToString(3);
        /// <summary>
        /// Kept so Dispose can put the shared static path back for later tests.
        /// </summary>
        readonly string oldPath = LicenseManager.RegistryPath;
        /// <summary>
        /// GetTempFileName creates an empty file; Write overwrites it on each call and Dispose
        /// deletes it.
        /// </summary>
        readonly string data = Path.GetTempFileName();
        readonly StringWriter output = new StringWriter();
        readonly Autodesk.AutoCAD.EditorInput.Editor editor;

        public UpdateTests()
        {
            HostSession.Output = output;
            editor = HostSession.New().Editor;
            // The GUID in "N" form is 32 hex digits without dashes, so no two tests share stored
            // values; Dispose removes the whole subtree.
            LicenseManager.RegistryPath = "Software\\DrawAutoCAD\\UpdateTest" + Guid.NewGuid().ToString("N");
            LicenseManager.SetEncryptedServer("http://127.0.0.1:" + LicenceServer.FreePort()); // stopped until a test serves
            // Clears the held record through reflection, so a test never sees one left by an
            // earlier test; the reuse and report assertions depend on this.
            typeof(UpdateChecker).GetProperty(nameof(UpdateChecker.Current)).SetValue(null, null);
        }

        public void Dispose()
        {
            // Runs while RegistryPath still names this test's key, before the old path is restored
            // two lines down.
            LicenseManager.SetEncryptedServer(null);
            // With false, no exception is thrown if the key was never created.
            Registry.CurrentUser.DeleteSubKeyTree(LicenseManager.RegistryPath, false);
            LicenseManager.RegistryPath = oldPath;
            File.Delete(data);
            HostSession.Output = Console.Out;
            HostSession.Close();
            o.A(null); // Drive and DrawAutoApp.Initialize set the UI context
        }

        /// <summary>The licence server stand-in answering from this test's update data; the add-in is pointed at it.</summary>
        LicenceServer Serve(DateTime expiry, bool exempt = false)
        {
            // The latest version is always 9.9.9 here; only the expiry of the installed version
            // and whether it is exempt vary.
            Write("9.9.9", expiry, exempt);
            var server = new LicenceServer(data);
            LicenseManager.SetEncryptedServer(server.Address);
            return server;
        }

        /// <summary>
        /// Builds the JSON by hand: the expiry map has one entry keyed by Installed as yyyy-MM-dd,
        /// and exempt is an empty array or holds Installed alone. The doubled braces in the second
        /// URL emit a literal "{server}". The first URL is on port 9 of the loopback address, ahead
        /// of the server's own download path. file is a repo-relative path.
        /// </summary>
        void Write(string latest, DateTime expiry, bool exempt, string file = "src/bin/Debug/net48/DrawAutoNet.dll") => File.WriteAllText(data,
            $"{{\"latest\": \"{latest}\", \"expiry\": {{\"{Installed}\": \"{expiry:yyyy-MM-dd}\"}}, \"exempt\": [{(exempt ? "\"" + Installed + "\"" : "")}]," +
            $" \"file\": \"{file}\", \"urls\": [\"http://127.0.0.1:9/new.dll\", \"{{server}}/download/new.dll\"]}}");

        /// <summary>
        /// Polls every 20 ms for up to 20 s and fails with "timed out" after that; DoEvents lets
        /// work posted to this thread, such as the check's callback, run meanwhile. done() is
        /// tested before any sleep, so a finished result returns at once.
        /// </summary>
        static void Until(Func<bool> done)
        {
            for (DateTime end = DateTime.Now.AddSeconds(20); !done(); Thread.Sleep(20))
            {
                Application.DoEvents();
                Assert.True(DateTime.Now < end, "timed out");
            }
        }

        /// <summary>
        /// Turns the callback into a blocking call; got stays null when the callback is given null,
        /// which the server-down case asserts.
        /// </summary>
        static UpdateInfo Check(bool forceRefresh)
        {
            UpdateInfo got = null; bool done = false;
            UpdateChecker.CheckAsync(info => { got = info; done = true; }, forceRefresh, false);
            Until(() => done);
            return got;
        }

        /// <summary>
        /// Depth-first search that tests the control itself before its children and returns the
        /// first control whose Text matches, or null.
        /// </summary>
        static Control Find(Control parent, string text) =>
            parent.Text == text ? parent : parent.Controls.Cast<Control>().Select(c => Find(c, text)).FirstOrDefault(c => c != null);

        /// <summary>
        /// The first open form holding a control with this text anywhere inside it, or null.
        /// </summary>
        static Form Showing(string text) => Application.OpenForms.Cast<Form>().FirstOrDefault(f => Find(f, text) != null);

        // Clicks later from the message loop, so a modal window the click opens does not run
        // inside the timer tick that drives the steps.
        static bool Click(string buttonText)
        {
            Form form = Showing(buttonText);
            Control button = form == null ? null : Find(form, buttonText);
            // Returning false makes Drive retry this step on the next tick, so a button that is
            // still missing or disabled only delays the test.
            if (button == null || !button.Enabled) return false;
            form.BeginInvoke(new Action(((Button)button).PerformClick));
            return true;
        }

        // Opens a modal window through show() while a timer on the same thread runs the steps in
        // turn (each returns true once done), then closes every window left open.
        static void Drive(Action show, params Func<bool>[] steps)
        {
            o.A(new WindowsFormsSynchronizationContext());
            // Index of the step in progress; it advances only when that step returns true.
            int next = 0;
            // After 30 s the tick stops and closes the windows even if steps remain, and the final
            // assertion then fails because next is short of steps.Length.
            DateTime end = DateTime.Now.AddSeconds(30);
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // At most one step runs per 100 ms tick, so a window opened by one step has a
                    // tick to appear before the next step looks for it.
                    if (next < steps.Length && DateTime.Now < end) { if (steps[next]()) next++; return; }
                    timer.Stop();
                    // Closes the most recently opened form first; ToList copies the collection
                    // because closing forms changes it. Closing the modal window ends show(),
                    // which lets Drive return.
                    foreach (Form f in Application.OpenForms.Cast<Form>().Reverse().ToList()) f.Close();
                };
                timer.Start();
                // show() blocks in its modal loop, and the timer's ticks are handled inside that
                // loop on this same thread.
                show();
            }
            Assert.Equal(steps.Length, next);
        }

        [Fact]
        public void LoadRunsTheCheckAndReportsOnlyALicensedRecordThatIsNotExempt()
        {
            // Expiry 30 days ahead, so the record is not blocked.
            using (Serve(DateTime.Today.AddDays(30)))
            {
                var app = new DrawAutoApp();
                app.Initialize();
                // Initialize starts the check on its own; the test waits until a record is held,
                // and that record outlives the server disposed below.
                Until(() => UpdateChecker.Current != null);
                app.Terminate();
            }
            Assert.Equal("9.9.9", UpdateChecker.Current.LatestVersion);
            // Emptied so the comparison below sees only what the four report calls print.
            output.GetStringBuilder().Clear();
            MethodInfo report = typeof(DrawAutoApp).GetMethod("ReportUpdateStatus", BindingFlags.NonPublic | BindingFlags.Static);
            // The server's record is unlicensed (see the reuse test); the other three are
            // licensed, licensed and blocked, and licensed and exempt.
            foreach (var info in new[] { UpdateChecker.Current, new UpdateInfo { IsLicensed = true }, new UpdateInfo { IsLicensed = true, IsBlocked = true }, new UpdateInfo { IsLicensed = true, IsExempt = true } })
                report.Invoke(null, new object[] { info });
            // The whole output is compared, so any text beyond these two resource strings makes
            // the test fail.
            Assert.Equal(Resources.Strings.Kf() + Resources.Strings.KF(), output.ToString());
        }

        [Fact]
        public void HostOpensTheUpdateWindowForEachOfItsThreeCommandNames()
        {
            string printed = HostHarness.Run(HostHarness.ExampleDrawing, "UPDATE", "CAPNHAT", "DRAWAUTO_UPDATE");
            // Each of the three command names must open the window once, giving exactly three
            // window lines.
            Assert.Equal(3, Regex.Matches(printed, Regex.Escape("[window] " + Resources.Strings.TO())).Count);
        }

        [Fact]
        public void ExpiryPassedBlocksOnlyALicensedVersionThatIsNotExempt()
        {
            UpdateInfo Rule(bool licensed, bool exempt, int days)
            {
                // days sets the expiry relative to now: -1 is a day past, 1 a day ahead.
                var info = new UpdateInfo { CurrentVersion = "1.0.0", LatestVersion = "1.1.0", IsLicensed = licensed, IsExempt = exempt, ExpiryDate = DateTime.Now.AddDays(days) };
                UpdateChecker.UpdateStatusMessage(info);
                return info;
            }
            // Licensed, not exempt and past expiry: blocked, with a message naming the latest
            // version.
            UpdateInfo expired = Rule(true, false, -1);
            Assert.True(expired.IsBlocked);
            Assert.Contains("1.1.0", expired.Message);
            Assert.False(Rule(true, false, 1).IsBlocked);
            Assert.False(Rule(true, true, -1).IsBlocked);
            Assert.False(Rule(false, false, -1).IsBlocked);
        }

        [Fact]
        public void HeldRecordIsReusedUnlessForcedAndKeptWhenTheServerIsDown()
        {
            using (var server = Serve(DateTime.Today.AddDays(30)))
            {
                UpdateInfo first = Check(true);
                Assert.Equal(Installed, first.CurrentVersion);
                Assert.Equal("9.9.9", first.LatestVersion);
                // A date-only expiry is held as the last second of that day, 23:59:59.
                Assert.Equal(DateTime.Today.AddDays(30).AddHours(23).AddMinutes(59).AddSeconds(59), first.ExpiryDate);
                Assert.False(first.IsLicensed);
                // Both URLs are kept, the unreachable one included.
                Assert.Equal(2, first.CandidateUrls.Count);
                server.Dispose();
                // A non-forced check hands back the very same held instance even with the server
                // gone.
                Assert.Same(first, Check(false));
                // A forced check against the stopped server yields null, yet the next line shows
                // the held record is kept.
                Assert.Null(Check(true));
                Assert.Same(first, UpdateChecker.Current);
            }
        }

        [Fact]
        public void BlockedVersionMakesTheGateRefuseAndOpensTheEnforcingForm()
        {
            // Expiry yesterday, not exempt.
            using (Serve(DateTime.Today.AddDays(-1)))
            {
                bool passed = true;
                // passed starts true so the assertion below proves the gate itself returned false.
                // The steps wait for the enforcing form, click its button, then wait for the
                // window that click opens.
                Drive(() => passed = UpdateChecker.CheckLicense(editor, false),
                    () => Showing(Resources.Strings.tA()) != null,
                    () => Click(Resources.Strings.Jw()),
                    () => Showing(Resources.Strings.kS() + Resources.Strings.tl()) != null);
                Assert.False(passed);
                // The editor output carries the blocked message formatted with the installed and
                // latest versions.
                Assert.Contains(string.Format(Resources.Strings.UpdateBlockedMessageTemplate, Installed, "9.9.9"), output.ToString());
            }
        }

        [Fact]
        public void ExemptVersionPassesTheGateThoughItsDateHasPassedAndTheFormSaysSo()
        {
            using (Serve(DateTime.Today.AddDays(-1), exempt: true))
            {
                // Passes with a null editor although yesterday's expiry has passed, since the
                // version is exempt.
                Assert.True(UpdateChecker.CheckLicense(null, false));
                Drive(new DrawAutoCommands().Command_Update, () => Showing(Resources.Strings.TX()) != null);
            }
        }

        [Fact]
        public void UpdateCommandShowsTheRecordRefreshesAndDownloadsPastADeadMirror()
        {
            // Where the download is saved; deleted first so a file left by an earlier run cannot
            // satisfy the size check.
            string saved = Path.Combine(Path.GetTempPath(), Resources.Strings.th());
            File.Delete(saved);
            using (var server = Serve(DateTime.Today.AddDays(30)))
            {
                // The window must show the installed version, the latest version and a further
                // text; the data file is then rewritten to 9.9.10 before clicking refresh, so a
                // button naming 9.9.10 proves the refresh reached the server, and clicking it
                // starts the download.
                Drive(new DrawAutoCommands().Command_Update,
                    () => Showing(Resources.Strings.Tv() + Installed) != null && Showing(Resources.Strings.TW() + "9.9.9") != null && Showing(Resources.Strings.td()) != null,
                    () => { Write("9.9.10", DateTime.Today.AddDays(30), false); return Click(Resources.Strings.Tu()); },
                    () => Click(Resources.Strings.tc() + "9.9.10"),
                    () => Showing(Resources.Strings.vN()) != null);
            }
            // The saved file has the built DLL's length, so it came from the server's download
            // path after the port 9 address failed.
            Assert.Equal(new FileInfo(Path.Combine(Repo, "src/bin/Debug/net48/DrawAutoNet.dll")).Length, new FileInfo(saved).Length);
        }

        [Fact]
        public void ADownloadTooSmallToBeTheAddInIsReportedAsFailed()
        {
            using (Serve(DateTime.Today.AddDays(30)))
            {
                // The file served is the server's small JSON data file rather than the add-in DLL.
                Write("9.9.9", DateTime.Today.AddDays(30), false, "stubs/LicenseServer/updates.json");
                Drive(new DrawAutoCommands().Command_Update,
                    () => Click(Resources.Strings.tc() + "9.9.9"),
                    () => Showing(Resources.Strings.vl()) != null && Showing(Resources.Strings.tG()) != null);
            }
        }

        [Fact]
        public void WithTheServerStoppedTheFormSaysTheCheckFailed()
        {
            // No Serve call here, so the address set in the constructor points at a port nothing
            // listens on.
            Drive(new DrawAutoCommands().Command_Update,
                () => Click(Resources.Strings.Tu()),
                () => Showing(Resources.Strings.UpdateCheckFailedText) != null);
        }
    }
}
