/*
 * Runs the built host as a separate Mono process on a drawing, types the given lines into its
 * standard input, and returns all it printed on standard output and error, merged in arrival
 * order.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace DrawAutoNet.Tests
{
    /// <summary>Runs the built host example (AcadHost.exe beside the tests) as a user would.</summary>
    internal static class HostHarness
    {
        /// <summary>
        /// Goes four levels up from the test output folder, then to the example drawing under
        /// stubs/Host/example.
        /// </summary>
        public static string ExampleDrawing =>
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "Host", "example", "drawing.txt");

        /// <summary>Starts `mono AcadHost.exe drawing --close-dialogs`, types the lines, returns what it printed.</summary>
        public static string Run(string drawing, params string[] input)
        {
            // Both paths are quoted so spaces in them stay inside one argument.
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AcadHost.exe")}\" \"{drawing}\" --close-dialogs")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process host = Process.Start(start))
            {
                var output = new StringBuilder();
                // Both streams append to one builder from their reader threads, so each append
                // takes the lock.
                host.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                host.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                host.BeginOutputReadLine();
                host.BeginErrorReadLine();
                foreach (string line in input) host.StandardInput.WriteLine(line);
                // Closing standard input ends the host's input, after which it runs Terminate and
                // exits.
                host.StandardInput.Close();
                if (!host.WaitForExit(120000))
                {
                    host.Kill();
                    throw new TimeoutException("host did not finish: " + output);
                }
                // After the timed wait succeeds, the wait without a timeout also lets the
                // asynchronous output handlers finish, so no trailing lines are lost.
                host.WaitForExit();
                lock (output) return output.ToString();
            }
        }
    }
}
