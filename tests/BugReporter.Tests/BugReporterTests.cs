/*
 * Runs the built BugReporter.exe as a child mono process and checks both what it prints and what
 * reaches the server. Each test makes a fresh temp folder and starts BugReportServer.Server on a
 * loopback port on a background thread. It then points the child's http_proxy at that port, so the
 * report is received locally and written as one file per field into the folder. RunReporter feeds
 * the notes on standard input and the report parts as arguments, and returns the whole standard
 * output. Each test stops its listener and deletes its folder in finally, pass or fail.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace BugReporter.Tests
{
    // Runs the built BugReporter.exe under mono, posting through http_proxy to the server stand-in.
    public class BugReporterTests
    {
        // The test output folder (the assembly itself may run from a shadow copy).
        static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// The GUID in "N" format is 32 hex digits with no hyphens, so every call gets a distinct
        /// folder and runs cannot mix each other's received fields.
        /// </summary>
        static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "bugreporter-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        // Starts the server stand-in on a free port; it writes one file per received field into folder.
        static TcpListener StartServer(string folder)
        {
            // Port 0 makes the operating system choose a free port; Port reads the chosen number
            // back from LocalEndpoint once Start has bound it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // A background thread does not keep the test process alive, so a server still waiting
            // for a connection cannot stop the run from ending.
            new Thread(() => BugReportServer.Server.Run(listener, folder)) { IsBackground = true }.Start();
            return listener;
        }

        /// <summary>
        /// Only meaningful after Start, when the endpoint holds the port the operating system
        /// assigned.
        /// </summary>
        static int Port(TcpListener listener) => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>
        /// Each argument is wrapped in double quotes so values with spaces, such as "The Game",
        /// stay one argument; notes go in as one line on standard input.
        /// </summary>
        static string RunReporter(int port, string notes, params string[] args)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(Dir, "BugReporter.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            foreach (string arg in args)
                info.Arguments += " \"" + arg + "\"";
            // Any client that honours http_proxy sends its request to the local server whatever
            // host it names, so no real network is used.
            info.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + port;
            // Both spellings are removed so no inherited exception list lets a host bypass the
            // proxy.
            info.EnvironmentVariables.Remove("no_proxy");
            info.EnvironmentVariables.Remove("NO_PROXY");
            using (Process p = Process.Start(info))
            {
                p.StandardInput.WriteLine(notes);
                // Closing standard input gives the reporter end of input after the notes line, so
                // a read of further lines cannot block.
                p.StandardInput.Close();
                // Standard output is read to the end before waiting, because a child blocked on a
                // full output pipe would never exit; the wait then allows 60 seconds and fails the
                // test if exceeded.
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000), "BugReporter.exe did not exit");
                return output;
            }
        }

        /// <summary>
        /// Reads the file the server wrote for one field; a field that never arrived throws
        /// FileNotFoundException and fails the test.
        /// </summary>
        static string Field(string folder, string name) => File.ReadAllText(Path.Combine(folder, name));

        [Fact]
        public void B1_SendsAllFieldsOfAReport()
        {
            string files = NewFolder(), received = Path.Combine(files, "received");
            string log = Path.Combine(files, "log.txt"), ini = Path.Combine(files, "p.ini"),
                   pro = Path.Combine(files, "p.pro"), img = Path.Combine(files, "shot.png");
            // The expected texts below show each line break arriving as "<br />": the two lines
            // become "line1<br />line2", and the trailing break of the ini file becomes a trailing
            // "<br />".
            File.WriteAllText(log, "line1" + Environment.NewLine + "line2");
            File.WriteAllText(ini, "volume=5" + Environment.NewLine);
            File.WriteAllText(pro, "level=3");
            // The bytes include 0 and 255 so the check covers raw binary; the img field is
            // expected to be exactly the Base64 of these bytes.
            byte[] image = { 0x89, 0x50, 0x4E, 0x47, 0, 255 };
            File.WriteAllBytes(img, image);
            TcpListener server = StartServer(received);
            try
            {
                // The arguments are program, description, log, ini, pro and image paths and a
                // final value, matching the fields asserted below; the notes "it froze" come in on
                // standard input.
                string output = RunReporter(Port(server), "it froze", "The Game", "a description", log, ini, pro, img, "1");

                Assert.Contains("Sending bug report.", output);
                Assert.Contains("Thanks! Sending complete.", output);
                Assert.Equal("The Game", Field(received, "program"));
                Assert.Equal("a description", Field(received, "description"));
                Assert.Equal("it froze", Field(received, "notes"));
                Assert.Equal("line1<br />line2", Field(received, "log"));
                Assert.Equal("volume=5<br />", Field(received, "ini"));
                Assert.Equal("level=3", Field(received, "pro"));
                Assert.Equal(Convert.ToBase64String(image), Field(received, "img"));
            }
            finally { server.Stop(); Directory.Delete(files, true); }
        }

        [Fact]
        public void B2_FaultsAreReportedOrReplaced()
        {
            // The "missing" path is never created, so every file argument that uses it points at
            // nothing.
            string received = NewFolder(), missing = Path.Combine(received, "missing");
            TcpListener server = StartServer(received);
            int port = Port(server);
            try
            {
                // Wrong argument count: the arguments are printed and nothing is sent.
                string output = RunReporter(port, "x", "only", "two");
                // Two arguments are given, and the count is printed back with each argument
                // indented by two spaces.
                Assert.Contains("Invalid number of arguments: 2", output);
                Assert.Contains("  only", output);
                Assert.Contains("  two", output);
                // The received folder is still empty, which shows the server got no fields.
                Assert.Empty(Directory.GetFiles(received));

                // Missing files send marker texts, a missing image sends img empty, no notes send "-".
                output = RunReporter(port, "", "p", "d", missing, missing, missing, missing, "2");
                // An empty notes line is sent as "-", and the four missing files give marker texts
                // or an empty image instead of stopping the report.
                Assert.Contains("A non-crashing error occurred.", output);
                Assert.Equal("LOG FILE DOESN'T EXIST!", Field(received, "log"));
                Assert.Equal("PROFILE .INI FILE DOESN'T EXIST!", Field(received, "ini"));
                Assert.Equal("PROFILE .PRO FILE DOESN'T EXIST!", Field(received, "pro"));
                Assert.Equal("", Field(received, "img"));
                Assert.Equal("-", Field(received, "notes"));

                // No server listening: the upload fails and the exception details are printed.
                server.Stop();
                // The listener is stopped, so the port now refuses connections and the upload
                // fails.
                output = RunReporter(port, "x", "p", "d", missing, missing, missing, missing, "0");
                Assert.Contains("Application crashed.", output);
                Assert.Contains("Exception message:", output);
            }
            finally { server.Stop(); Directory.Delete(received, true); }
        }
    }
}
