/*
 * Tests the licence manager against two kinds of server address: one on a port nothing listens on,
 * and one served by a Python script that LicenceServer runs for the length of a using block. Each
 * test points LicenseManager.RegistryPath at a fresh per-user key and deletes it afterwards, so
 * records, attempt counts and server addresses do not carry between tests. Tests that start the
 * host process save and restore the add-in's own key through SavedKey, because the host keeps its
 * state there.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using AcadStandIn;
using App;
using DrawAutoNet;
using Microsoft.Win32;
using Resources;
using Xunit;

namespace DrawAutoNet.Tests
{
    /// <summary>Runs stubs/LicenseServer/server.py on a free port of 127.0.0.1 until disposed.</summary>
    public sealed class LicenceServer : IDisposable
    {
        /// <summary>
        /// The Python server process, killed in Dispose.
        /// </summary>
        private readonly Process process;
        /// <summary>
        /// Full base address including the /drawauto path, as passed to SetEncryptedServer.
        /// </summary>
        public readonly string Address;

        public LicenceServer(string updates = null)
        {
            // A base path keeps MainForm's poll URL (address + hidden parts) a valid one.
            Address = "http://127.0.0.1:" + FreePort() + "/drawauto";
            // Walks up from the test output folder until a folder holding
            // stubs/LicenseServer/server.py is found.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "LicenseServer", "server.py"))) dir = Path.GetDirectoryName(dir.TrimEnd('/', '\\'));
            // The port is parsed back from Address so the server listens on the port the address
            // names.
            ProcessStartInfo start = new ProcessStartInfo("python3", "\"" + Path.Combine(dir, "stubs", "LicenseServer", "server.py") + "\" " + new Uri(Address).Port)
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            if (updates != null) start.EnvironmentVariables["DRAWAUTO_UPDATES"] = updates; // the update data file (updates.py)
            process = Process.Start(start);
            // An empty handler with BeginErrorReadLine keeps the error pipe drained, so a full
            // buffer cannot stall the server.
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            process.StandardOutput.ReadLine(); // printed once the server listens
        }

        /// <summary>A port nothing listens on: an address there is a stopped server.</summary>
        public static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port; stopping the listener at once
            // frees it again before it is returned.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Kill throws when the process has already ended; that is ignored so Dispose still
            // reaches process.Dispose.
            try { process.Kill(); process.WaitForExit(); } catch { }
            process.Dispose();
        }
    }

    /// <summary>Each test keeps the licence record under its own HKCU key, removed afterwards.</summary>
    public class LicenceTests : IDisposable
    {
        /// <summary>
        /// The path in use before the test, put back in Dispose.
        /// </summary>
        private readonly string oldPath = LicenseManager.RegistryPath;
        /// <summary>
        /// An address on a free port, so requests to it are refused and the manager sees an
        /// unreachable server.
        /// </summary>
        private readonly string stopped = "http://127.0.0.1:" + LicenceServer.FreePort() + "/drawauto";

        public LicenceTests()
        {
            // The Guid in "N" form, 32 hex digits, makes the key unique to each test instance.
            LicenseManager.RegistryPath = "Software\\DrawAutoCAD\\LicenceTest" + Guid.NewGuid().ToString("N");
            // Starts the use counter at zero so the counts asserted below come from this test
            // only.
            LicenseManager.PendingUses = 0;
        }

        public void Dispose()
        {
            LicenseManager.SetEncryptedServer(null); // also forgets this test's server answer
            // false means no error is raised when the test never created the key.
            Registry.CurrentUser.DeleteSubKeyTree(LicenseManager.RegistryPath, false);
            LicenseManager.RegistryPath = oldPath;
        }

        [Fact]
        public void StatusComesFromTheServerAndIsRefusedWithTheMachineId()
        {
            // The machine id is eight upper-case hex digits and equals the Version of one of the
            // drives the manager lists.
            string id = LicenseManager.GetMachineId();
            Assert.Matches("^[0-9A-F]{8}$", id);
            Assert.Contains(LicenseManager.GetMachineDrives(), d => d.Version == id);

            LicenseManager.SetEncryptedServer(stopped);
            // With no server answering, the record is NotActivated and both Subject and Remarks
            // are the bare machine id.
            TaskRecord offline = LicenseManager.GetLicenseStatus();
            Assert.False(offline.IsEnabled);
            Assert.Equal(LicenseState.NotActivated, offline.State);
            Assert.Equal(id, offline.Subject);
            Assert.Equal(id, offline.Remarks);

            using (LicenceServer server = new LicenceServer())
            {
                LicenseManager.SetEncryptedServer(server.Address);
                TaskRecord status = LicenseManager.GetLicenseStatus();
                Assert.False(status.IsEnabled);
                Assert.Equal(id, status.Subject);
                // A live answer adds " - " and the server's message after the id;
                // UpdateFile(false) is expected to give the same remarks.
                Assert.StartsWith(id + " - ", status.Remarks);
                Assert.Equal(status.Remarks, LicenseManager.UpdateFile(false).Remarks);
            }
            Assert.False(LicenseManager.IsCopyLocked);
        }

        [Fact]
        public void ActivationsAreRefusedByTheServerAndTheAttemptLimitHolds()
        {
            string error, success;
            int remaining, wait;
            LicenseManager.SetEncryptedServer(stopped);
            // An unreachable server gives the unreachable text and keeps all five attempts.
            Assert.False(LicenseManager.ActivateWithKey("KEY-1", null, out error, out success));
            Assert.Equal(Strings.LicenseServerUnreachableText, error);
            LicenseManager.GetRemainingAttempts(out remaining);
            Assert.Equal(5, remaining); // an unreachable server uses up no attempt

            using (LicenceServer server = new LicenceServer())
            {
                LicenseManager.SetEncryptedServer(server.Address);
                // The refused transaction counts as an attempt, so 5 drops to 4. The first refused
                // key below then leaves 3, and the loop checks 3, 2, 1, 0.
                Assert.False(LicenseManager.ActivateWithTransaction("FT123", null, "An", "an@example.vn", "DH1", out error, out success));
                Assert.Equal("Không tìm thấy giao dịch cho đơn hàng này.", error);
                for (int i = 3; i >= 0; i--)
                {
                    Assert.True(LicenseManager.CanAttemptActivation(out wait, out error));
                    Assert.False(LicenseManager.ActivateWithKey("KEY-" + i, LicenseManager.GetMachineId(), out error, out success));
                    Assert.Equal("Mã kích hoạt không hợp lệ.", error);
                    Assert.Null(success);
                    LicenseManager.GetRemainingAttempts(out remaining);
                    Assert.Equal(i, remaining);
                }
                // With no attempts left, a wait of 1 to 900 seconds is reported, and a further key
                // is refused with the 15-minute wait text.
                Assert.False(LicenseManager.CanAttemptActivation(out wait, out error));
                Assert.InRange(wait, 1, 15 * 60);
                Assert.False(LicenseManager.ActivateWithKey("KEY-6", null, out error, out success));
                Assert.Equal(string.Format(Strings.ActivationWaitTemplate, 15), error);
                // Refused activations leave the licence disabled.
                Assert.False(LicenseManager.GetLicenseStatus().IsEnabled);
            }
        }

        [Fact]
        public void RecordFromAnotherMachineLocksUntilTheServerAnswersForThisOne()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(LicenseManager.RegistryPath))
                key.SetValue("Record", "machine=0BADF00D\nstate=Activated\n");
            LicenseManager.SetEncryptedServer(stopped);
            Assert.True(LicenseManager.IsCopyLocked);
            TaskRecord status = LicenseManager.UpdateFile(false);
            Assert.Equal(LicenseState.NotActivated, status.State);
            Assert.False(status.IsEnabled);

            // A check that reaches no server keeps the lock; the same check against the live
            // server lifts it, though the licence stays disabled.
            LicenseManager.CheckWindowsServerNow(LicenseManager.GetEncryptedServer(), true, 1500);
            Assert.True(LicenseManager.IsCopyLocked);
            using (LicenceServer server = new LicenceServer())
            {
                LicenseManager.SetEncryptedServer(server.Address);
                LicenseManager.CheckWindowsServerNow(LicenseManager.GetEncryptedServer(), true, 1500);
                Assert.False(LicenseManager.IsCopyLocked);
                Assert.False(LicenseManager.GetLicenseStatus().IsEnabled);
            }
            // Where no drive is found, the record for the id derived from the machine is not a copy.
            FieldInfo drives = typeof(LicenseManager).GetField("drives", BindingFlags.NonPublic | BindingFlags.Static);
            // The private static drives list is swapped by reflection for an empty one and
            // restored in finally, so later tests see the real drives.
            object found = drives.GetValue(null);
            drives.SetValue(null, new List<StorageItem>());
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(LicenseManager.RegistryPath))
                    key.SetValue("Record", "machine=" + LicenseManager.GetMachineId() + "\n");
                Assert.False(LicenseManager.IsCopyLocked);
            }
            finally { drives.SetValue(null, found); }
        }

        [Fact]
        public void AnswersMapToStatesAndOnlyALiveAnswerForThisMachineEnables()
        {
            string id = LicenseManager.GetMachineId();
            // Turns "k=v;k=v" text into the dictionary shape ToRecord takes.
            Func<string, Dictionary<string, string>> answer = text =>
            {
                Dictionary<string, string> values = new Dictionary<string, string>();
                foreach (string pair in text.Split(';')) values[pair.Split('=')[0]] = pair.Split('=')[1];
                return values;
            };
            // Expired keeps the deadline and builds Remarks from the id, " - " and the message.
            TaskRecord expired = LicenseManager.ToRecord(answer("state=Expired;machine=" + id + ";deadline=2020-01-31;message=Hết hạn"), true, id);
            Assert.Equal(LicenseState.Expired, expired.State);
            Assert.Equal(new DateTime(2020, 1, 31), expired.Deadline);
            Assert.Equal(id + " - Hết hạn", expired.Remarks);
            Assert.False(expired.IsEnabled);
            // An ActivatedUntil deadline in 2020 is past, so it does not enable.
            Assert.False(LicenseManager.ToRecord(answer("state=ActivatedUntil;machine=" + id + ";deadline=2020-01-31"), true, id).IsEnabled);
            // An Activated answer for another machine id does not enable this one.
            Assert.False(LicenseManager.ToRecord(answer("state=Activated;machine=0BADF00D"), true, id).IsEnabled);
            // A Trial answer passed with false as the second argument does not enable.
            Assert.False(LicenseManager.ToRecord(answer("state=Trial;machine=" + id + ";limit=12"), false, id).IsEnabled);
            // A numeric state is expected to map to NotActivated.
            Assert.Equal(LicenseState.NotActivated, LicenseManager.ToRecord(answer("state=4;machine=" + id), true, id).State);
        }

        [Fact]
        public void ServerAddressIsKeptEncryptedPerUserAndAnEmptyOneToo()
        {
            Assert.Equal(Strings.NY(), LicenseManager.GetServerAddress());
            // The address comes back as set, while the registry value Server holds it in a form
            // that does not contain the host text.
            LicenseManager.SetEncryptedServer("http://127.0.0.1:8765");
            Assert.Equal("http://127.0.0.1:8765", LicenseManager.GetServerAddress());
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(LicenseManager.RegistryPath))
                Assert.DoesNotContain("127.0.0.1", (string)key.GetValue("Server"));
            // An empty address is kept as empty rather than removed, and its encrypted form is
            // still non-null.
            LicenseManager.SetEncryptedServer("");
            Assert.Equal("", LicenseManager.GetServerAddress());
            Assert.NotNull(LicenseManager.GetEncryptedServer());
        }

        [Fact]
        public void ToolUsesAreReportedWithTheNextStatusAndKeptAcrossSessions()
        {
            LicenseManager.RecordToolUse();
            LicenseManager.RecordToolUse();
            // The two recorded uses stay pending while the server cannot be reached.
            LicenseManager.SetEncryptedServer(stopped);
            LicenseManager.RefreshServerStatus(1500);
            Assert.Equal(2, LicenseManager.PendingUses);
            App.l.c();
            Assert.Equal(0, LicenseManager.PendingUses);
            App.l.C();
            Assert.Equal(2, LicenseManager.PendingUses);
            using (LicenceServer server = new LicenceServer())
            {
                LicenseManager.SetEncryptedServer(server.Address);
                // A refresh that reaches the live server reports the pending uses and clears them.
                LicenseManager.RefreshServerStatus(1500);
                Assert.Equal(0, LicenseManager.PendingUses);
                LicenseManager.RecordToolUse();
                System.Threading.Tasks.Parallel.Invoke(() => LicenseManager.RefreshServerStatus(1500), () => LicenseManager.RefreshServerStatus(1500));
                Assert.Equal(0, LicenseManager.PendingUses); // checks at once report a use once
            }
        }

        [Fact]
        public void ToolbarActivationButtonShowsTheRefusedState()
        {
            LicenseManager.SetEncryptedServer(stopped);
            using (Form form = new Form())
            {
                // The activation button is a private field, so it is read by reflection.
                CommandPanel panel = new CommandPanel();
                form.Controls.Add(panel);
                Button button = (Button)typeof(CommandPanel).GetField("activationButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(panel);
                // Against the stopped server the button shows the refused text in red, 220,53,69.
                Assert.Equal(Strings.su(), button.Text);
                Assert.Equal(Color.FromArgb(220, 53, 69).ToArgb(), button.BackColor.ToArgb());
                form.Show();
                // Turning the button green first shows that the red after the next call was set
                // again, not left over from construction.
                button.BackColor = Color.Green;
                CommandRegistry.A(true);
                Assert.Equal(Color.FromArgb(220, 53, 69).ToArgb(), button.BackColor.ToArgb());
            }
        }

        [Fact]
        public void GatedCommandsTypedIntoTheHostAreRefusedWithTheMachineId()
        {
            // Every command name the host's licence gate is expected to refuse.
            string[] gated = { "DA", "DQ", "CB", "DX", "XD", "MP", "CT", "DB", "CC", "MR", "CV", "ZZ", "AD", "RF", "WS", "SW", "WW", "WF", "CA", "BP", "EE", "TT", "QD", "VC", "VV", "CD", "FD", "FF", "LOADTOOLBAR", "DA_FLOAT", "CF", "AI", "TOOLBAR" };
            string refused = string.Format(Strings.CopyNoticeTextTemplate, LicenseManager.GetMachineId());
            using (new SavedKey(oldPath)) // the host keeps the address under the add-in's own key
            using (LicenceServer server = new LicenceServer())
                foreach (string address in new[] { stopped, server.Address })
                {
                    // The first typed line runs DRAWAUTO_SERVER and the next answers its prompt
                    // with the address; then each gated command is typed in turn.
                    string printed = HostHarness.Run(HostHarness.ExampleDrawing, new[] { "DRAWAUTO_SERVER", address }.Concat(gated).ToArray());
                    foreach (string command in gated)
                    {
                        // Each command's section must show the refusal with the machine id, the
                        // FormatException from the activation window, and no added or removed
                        // record.
                        string section = HostTests.Section(printed, command);
                        Assert.Contains(refused, section);
                        Assert.Contains("; error: System.FormatException", section); // the activation window stops at MainForm's Guid format
                        Assert.DoesNotMatch("(?m)^[+-] ", section);
                    }
                    // Only the live server supplies the message after " - ", so the combined text
                    // appears for that address alone.
                    Assert.Equal(address == server.Address, printed.Contains(refused + " - Máy này chưa được kích hoạt bản quyền."));
                }
        }

        [Fact]
        public void CommandsOutsideTheGateShowTheMachineIdAndKeepTheServer()
        {
            string id = LicenseManager.GetMachineId();
            StringWriter output = new StringWriter();
            HostSession.Output = output;
            HostSession.New();
            // Set as the host's --close-dialogs flag does, and reset in finally so later tests run
            // without it.
            HostSession.CloseDialogs = true;
            try
            {
                DrawAutoCommands commands = new DrawAutoCommands();
                using (LicenceServer server = new LicenceServer())
                {
                    // The answer becomes the server address; the output shows the previous address
                    // first, then the new one.
                    HostSession.Answer(server.Address);
                    commands.Command_ConfigureServer();
                    Assert.Contains(string.Format(Strings.ServerTextTemplate, Strings.NY()), output.ToString());
                    Assert.Contains(string.Format(Strings.ServerSetTextTemplate, server.Address), output.ToString());
                    Func<object> record = () => { using (RegistryKey key = Registry.CurrentUser.OpenSubKey(LicenseManager.RegistryPath)) return key.GetValue("Record"); };
                    // The Record value is written by a background check, so it is polled up to 100
                    // times at 50 ms, 5 seconds at most.
                    for (int i = 0; i < 100 && record() == null; i++) System.Threading.Thread.Sleep(50);
                    Assert.NotNull(record()); // the background check got the server's answer

                    commands.Command_BanQuyen();
                    string hl = output.ToString();
                    Assert.Contains("[window] ", hl);
                    // The licence window text carries the id followed by the live server's
                    // message.
                    Assert.Contains(id + " - Máy này chưa được kích hoạt bản quyền.", hl.Substring(hl.IndexOf("[window] ")));
                    DrawAutoCommands.CmdUnlockLib();
                    Assert.EndsWith(Strings.UnlockRequiresActiveText, output.ToString().TrimEnd('\r', '\n'));

                    // An empty answer clears the address; the output shows the old address, then
                    // the empty new one with the restart hint.
                    HostSession.Answer("");
                    commands.Command_ConfigureServer();
                    Assert.Contains(string.Format(Strings.ServerTextTemplate, server.Address), output.ToString());
                    Assert.EndsWith(string.Format(Strings.ServerSetTextTemplate, "") + Strings.ServerRestartHint, output.ToString().TrimEnd('\r', '\n'));
                    Assert.Equal("", LicenseManager.GetServerAddress());
                    Assert.Throws<FormatException>(() => commands.Command_Active()); // ACTIVE stops at MainForm's Guid format
                }
            }
            finally
            {
                HostSession.CloseDialogs = false;
                HostSession.Output = Console.Out;
                HostSession.Close();
            }
        }

        /// <summary>Keeps the values of a per-user key and puts them back on Dispose.</summary>
        private sealed class SavedKey : IDisposable
        {
            private readonly string path;
            private readonly Dictionary<string, object> values = new Dictionary<string, object>();

            /// <summary>
            /// Copies each value of the key if it exists, then deletes the key and its subkeys so
            /// the test starts with nothing kept.
            /// </summary>
            public SavedKey(string path)
            {
                this.path = path;
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
                    if (key != null) foreach (string name in key.GetValueNames()) values[name] = key.GetValue(name);
                Registry.CurrentUser.DeleteSubKeyTree(path, false); // the test starts with nothing kept
            }

            public void Dispose()
            {
                // CreateSubKey recreates the key if the test left none; values added during the
                // test are deleted and the saved ones written back.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
                {
                    foreach (string name in key.GetValueNames()) if (!values.ContainsKey(name)) key.DeleteValue(name);
                    foreach (KeyValuePair<string, object> value in values) key.SetValue(value.Key, value.Value);
                }
            }
        }
    }
}
