/*
 * The test takes the game through profile creation into a level, presses the report key and waits
 * for the reporter's prompt. It then checks that the typed note, the log, the .ini, the .pro and
 * the screenshot arrive at a local listener, and that the game reaches its pause menu. The
 * listener runs on its own thread and stores each received field as a file in a temporary folder,
 * which Field reads back. Shown polls the output instead of sending lines.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace TheSwapper.Tests
{
    public class ReportTests
    {
        // Waits for the text without sending lines: while the reporter runs, a line sent would be its input.
        static int Shown(GameRun game, string text, int from)
        {
            // Polls every 20 ms for up to 60 seconds, searching only from index from onward so
            // that earlier output cannot match.
            var clock = Stopwatch.StartNew();
            for (int at; clock.Elapsed.TotalSeconds < 60; Thread.Sleep(20))
                if ((at = game.Output.IndexOf(text, from, StringComparison.Ordinal)) >= 0)
                    return at;
            // On timeout the failure message carries the whole output for diagnosis.
            throw new Xunit.Sdk.XunitException("Not shown: " + text + "\n" + game.Output);
        }

        // G14/B3: in a level, the report key pauses the game and starts BugReporter.exe with the game's log,
        // the current profile's .ini and .pro and the screenshot; the typed note and the files reach the
        // server stand-in; the game goes on to its pause menu.
        [Fact]
        public void G14_B3_ReportKeyPausesTheLevelAndSendsLogProfileAndScreenshot()
        {
            string received = Path.Combine(Path.GetTempPath(), "swapper-report-" + Guid.NewGuid().ToString("N"));
            // Port 0 lets the system choose a free port, and the chosen port is read back from
            // LocalEndpoint.
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            // A background thread does not keep the test process alive if the listener never
            // returns.
            new Thread(() => BugReportServer.Server.Run(server, received)) { IsBackground = true }.Start();
            try
            {
                using (var game = new GameRun())
                {
                    game.WriteLevel("intro", "DoorInvisible Position=0,0,0 DoorId=0");
                    game.Start("", info =>
                    {
                        // Routes the game's HTTP requests through the listener, and removing both
                        // spellings of no_proxy keeps any host from bypassing it.
                        info.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port;
                        info.EnvironmentVariables.Remove("no_proxy");
                        info.EnvironmentVariables.Remove("NO_PROXY");
                    });
                    game.WaitFor("\"typeyourname: [] (focused)\"");
                    game.Send("text Alice");
                    game.WaitFor("\"ok\" @");
                    game.Click("ok");
                    game.WaitFor("\"continue_notcaps\" @");
                    game.Click("continue_notcaps");
                    game.WaitFor("\"newgame\" @");
                    // Output length before the click, so the level screen is matched only after
                    // New Game.
                    int menu = game.Output.Length;
                    game.Click("newgame");
                    game.WaitFor("[screen] (no text)", menu);

                    game.Send("F12");
                    // The prompt's index bounds the later searches, so only text printed after it
                    // can match.
                    int prompt = Shown(game, "Press ENTER to finish and send the report.", 0);
                    Assert.DoesNotContain("doesn't exist", game.Output);
                    // The game waits for the reporter, so its files stay as they were sent.
                    string log = Read(Path.Combine(game.Profiles, "log.txt")), ini = Read(Path.Combine(game.Profiles, "Alice.ini")),
                        pro = Read(Path.Combine(game.Profiles, "Alice.pro"));
                    byte[] shot = File.ReadAllBytes(Path.Combine(game.Profiles, "report_screenshot.png"));
                    game.Send("The door stuck");
                    Shown(game, "Thanks! Sending complete.", prompt);
                    // An empty line is the ENTER the prompt asks for.
                    game.Send();

                    // Field files are read only after the pause menu shows, once the reporter has
                    // returned.
                    game.WaitFor("\"restart\"", prompt);
                    Assert.Equal("TheSwapper", Field(received, "program"));
                    Assert.Equal("Report", Field(received, "description"));
                    Assert.Equal("The door stuck", Field(received, "notes"));
                    Assert.Contains("Launching bug reporter.", log);
                    Assert.Equal(log, Field(received, "log"));
                    Assert.Contains("SubtitlesEnabled=true", ini);
                    Assert.Equal(ini, Field(received, "ini"));
                    Assert.Contains("Progress.level_intro=", pro);
                    Assert.Equal(pro, Field(received, "pro"));
                    Assert.NotEmpty(shot);
                    Assert.Equal(Convert.ToBase64String(shot), Field(received, "img"));
                    Assert.Equal(0, game.Close());
                }
            }
            finally
            {
                server.Stop();
                if (Directory.Exists(received)) Directory.Delete(received, true);
            }
        }

        /// <summary>
        /// Line breaks become &lt;br /&gt;, so a file compares equal to its received field.
        /// </summary>
        static string Read(string path) { return File.ReadAllText(path).Replace(Environment.NewLine, "<br />"); }

        static string Field(string folder, string name) { return File.ReadAllText(Path.Combine(folder, name)); }
    }
}
