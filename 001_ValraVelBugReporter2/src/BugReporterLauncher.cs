/*
 * Starts a separate reporter executable and hands it seven command-line arguments: the program
 * name, the description, the log, ini and pro paths, the screenshot path and a mode flag, each of
 * the first six wrapped in double quotes. The shorter overload forwards to the full one with
 * showErrorNonCrashedText set to false. The mode flag is "0" when the caller does not wait, "1"
 * when it waits, and "2" when it waits and showErrorNonCrashedText is true. The receiving Main
 * treats "0" as a crash.
 */
using System.Diagnostics;

namespace ValraVel.BugReporter2
{
    public static class BugReporterLauncher
    {
        /// <summary>
        /// Same as the full overload, always using mode "1" when waiting, never "2".
        /// </summary>
        public static void Launch(
                                    string exePath,
                                    string program,
                                    string description,
                                    string logPath,
                                    string iniPath,
                                    string proPath,
                                    string imagePath,
                                    bool waitForExit
                                    )
        {
            Launch(exePath, program, description, logPath, iniPath, proPath, imagePath, waitForExit, false);
        }



        /// <summary>
        /// Lets start the bug reporter.
        /// </summary>
        public static void Launch(  string exePath,
                                    string program,
                                    string description,
                                    string logPath,
                                    string iniPath,
                                    string proPath,
                                    string imagePath,
                                    bool waitForExit,
                                    bool showErrorNonCrashedText)
        {
            // A null screenshot path becomes an empty quoted argument, so the receiver still gets
            // exactly seven arguments. File.Exists returns false for an empty path, so no
            // screenshot is attached.
            if (imagePath == null)
                imagePath = "";

            // Add quotation char to all parameters so we can send them with quotations to the other side cleanly.
            program     = "\"" + program + "\"";
            description = "\"" + description + "\"";
            logPath     = "\"" + logPath + "\"";
            iniPath     = "\"" + iniPath + "\"";
            proPath     = "\"" + proPath + "\"";
            imagePath   = "\"" + imagePath + "\"";

            // Start the reporter process and pass the data as arguments.
            Process bug = new Process();
            // Example of the last argument: waitForExit true with showErrorNonCrashedText false
            // gives "1"; waitForExit false gives "0" whatever the second flag is.
            bug.StartInfo = new ProcessStartInfo(exePath, program + " " +
                                                          description + " " +
                                                          logPath + " " +
                                                          iniPath + " " +
                                                          proPath + " " +
                                                          imagePath + " " +
                                                          (waitForExit ? (showErrorNonCrashedText ? "2" : "1") : "0")
                                                          );
            // Without the shell, exePath is started directly as an executable, with the joined
            // string as its command line.
            bug.StartInfo.UseShellExecute = false;
            bug.Start();

            // Wait while the report is being sent and then return...
            if (waitForExit)
                bug.WaitForExit();
        }
    }
}
