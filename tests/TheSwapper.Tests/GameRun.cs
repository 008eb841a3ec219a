using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace TheSwapper.Tests
{
    /// <summary>
    /// The game run as a person runs it: TheSwapper.exe under mono, in a folder of its own (with its
    /// Data/ folder), a home folder of its own for the profiles and log, one line of standard input a frame.
    /// </summary>
    public sealed class GameRun : IDisposable
    {
        static readonly string Built = AppDomain.CurrentDomain.BaseDirectory;

        public readonly string Folder;
        public readonly string Home;
        Process process;
        readonly StringBuilder output = new StringBuilder();

        public GameRun(string home = null)
        {
            Folder = Path.Combine(Path.GetTempPath(), "swapper-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Folder, "Data", "Levels"));
            foreach (string file in new[] { "TheSwapper.exe", "BugReporter.exe" })
                File.Copy(Path.Combine(Built, file), Path.Combine(Folder, file));
            Home = home ?? Path.Combine(Folder, "home");
        }

        /// <summary>The profile folder: the per-user folder that the game keeps its profiles and log in.</summary>
        public string Profiles { get { return Path.Combine(Home, ".config", "TheSwapper"); } }

        public string Output { get { lock (output) return output.ToString(); } }

        public void WriteLevel(string name, string text)
        {
            File.WriteAllText(Path.Combine(Folder, "Data", "Levels", name + ".lvl"), text);
        }

        public GameRun Start(string args = "", Action<ProcessStartInfo> setup = null)
        {
            var info = new ProcessStartInfo("mono", "TheSwapper.exe " + args)
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            info.EnvironmentVariables["HOME"] = Home;
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Home, ".config");
            if (setup != null) setup(info);
            process = Process.Start(info);
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.Append(e.Data).Append('\n'); };
            process.BeginOutputReadLine();
            return this;
        }

        public void Send(string line = "")
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        /// <summary>Runs frames with nothing held until the output, from <paramref name="from"/> on, holds the text.</summary>
        public int WaitFor(string text, int from = 0, int seconds = 60)
        {
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < seconds)
            {
                int at = Output.IndexOf(text, from, StringComparison.Ordinal);
                if (at >= 0) return at;
                Assert.False(process.HasExited, "The game ended before showing: " + text + "\n" + Output);
                Send();
                Thread.Sleep(16);
            }
            throw new Xunit.Sdk.XunitException("Not shown in " + seconds + " s: " + text + "\n" + Output);
        }

        /// <summary>
        /// Runs frames until no text has changed for 40 frames (a menu's camera eases in for about a second),
        /// so that the printed positions are where the widgets stay, however far the game runs behind the
        /// lines sent. The output's length then.
        /// </summary>
        public int Settle()
        {
            int length = Output.Length;
            for (int quiet = 0, i = 0; quiet < 40 && i < 900; i++)
            {
                Send();
                Thread.Sleep(17);
                int now = Output.Length;
                if (now == length) quiet++;
                else { quiet = 0; length = now; }
            }
            return length;
        }

        /// <summary>Once the screen has settled, moves the mouse onto the widget whose label was printed last and presses the left button.</summary>
        public void Click(string label)
        {
            Settle();
            MatchCollection found = Regex.Matches(Output, "\"" + Regex.Escape(label) + "\" @ \\((-?\\d+), (-?\\d+)\\)");
            Assert.True(found.Count > 0, "No widget shown: " + label + "\n" + Output);
            Match last = found[found.Count - 1];
            Send("mouse " + last.Groups[1].Value + " " + last.Groups[2].Value);
            Send("mouse " + last.Groups[1].Value + " " + last.Groups[2].Value + " MouseLeft");
            Send();
        }

        /// <summary>Ends standard input (the window is closed) and waits for the game to end.</summary>
        public int Close(int seconds = 30)
        {
            process.StandardInput.Close();
            Assert.True(process.WaitForExit(seconds * 1000), "The game did not end.\n" + Output);
            process.WaitForExit();
            return process.ExitCode;
        }

        public bool HasExited(int seconds)
        {
            return process.WaitForExit(seconds * 1000);
        }

        public void Dispose()
        {
            if (process != null && !process.HasExited)
                process.Kill();
            try { Directory.Delete(Folder, true); }
            catch (IOException) { }
        }
    }
}
