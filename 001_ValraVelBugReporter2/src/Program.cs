/*
 * Console entry point of the reporter started by BugReporterLauncher. It checks for seven
 * arguments and reads the log, ini and pro files as text, with line breaks turned into "<br />".
 * It encodes an optional screenshot as Base64, asks the user for a note, and posts seven form
 * fields over HTTP. A missing text file is replaced by placeholder text rather than stopping the
 * report. Any exception in the flow is caught, its first stack frame is printed, and the console
 * then waits for a key.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace ValraVel.BugReporter2
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // Arguments
                if (args.Length != 7)
                {
                    Console.WriteLine("Invalid number of arguments: " + args.Length);
                    foreach (string arg in args)
                    {
                        Console.WriteLine("  " + arg);
                    }

                    WriteError("Exiting.");
                    return;
                }

                // The mode flag comes from BugReporterLauncher: "0" is a crash, where the caller
                // did not wait. "2" is a non-crashing error, and any other value is a plain bug
                // report.
                bool isCrash = (args[6] == "0");

                if (isCrash)
                {
                    Console.WriteLine("Application crashed.");
                    Console.WriteLine("We'd love to receive a crash report.");
                }
                else
                {
                    bool isReport = (args[6] == "2");

                    if (isReport)
                        Console.WriteLine("A non-crashing error occurred. We'd love to receive a bug report:");
                    else
                        Console.WriteLine("Sending bug report.");
                }

                string program = args[0];
                string description = args[1];

                // Extract log data
                string logPath = args[2];
                string logData;
                // A missing file is reported and paused on, but its field is still sent, holding a
                // placeholder message instead of the content.
                if (!File.Exists(logPath))
                {
                    WriteError("File doesn't exist in supplied log path : " + logPath);
                    logData = "LOG FILE DOESN'T EXIST!";
                }
                else
                {
                    logData = htmlFormat(logPath);
                }

                // Extract profile ini data
                string iniPath = args[3];
                string profileIniData;
                if (!File.Exists(iniPath))
                {
                    WriteError("File doesn't exist in supplied .ini path : " + iniPath);
                    profileIniData = "PROFILE .INI FILE DOESN'T EXIST!";
                }
                else
                {
                    profileIniData = htmlFormat(iniPath);
                }

                // Extract profile pro data
                string proPath = args[4];
                string profileProData;
                if (!File.Exists(proPath))
                {
                    WriteError("File doesn't exist in supplied .pro path : " + proPath);
                    profileProData = "PROFILE .PRO FILE DOESN'T EXIST!";
                }
                else
                {
                    profileProData = htmlFormat(proPath);
                }

                // Extract image data
                string imgPath = args[5];
                string imgData;
                // A missing screenshot is silent, because the launcher passes an empty path when
                // there is none; the "img" field is then sent empty.
                if (!File.Exists(imgPath))
                {
                    imgData = "";
                }
                else
                {
                    imgData = Convert.ToBase64String(File.ReadAllBytes(imgPath));
                }

                // The message depends on whether image bytes were read. Path.GetDirectoryName
                // gives the folder of the log path only.
                if (imgData != "")
                    Console.WriteLine("The report contains a screenshot and the log and profile data located at '" + Path.GetDirectoryName(logPath) + "'.");
                else
                    Console.WriteLine("The report contains the log and profile data located at '" + Path.GetDirectoryName(logPath) + "'.");

                WebClient client = new WebClient();
                // The capacity of 5 is only an initial size; the collection grows to hold the
                // seven fields added below.
                NameValueCollection formData = new NameValueCollection(5);

                #region Get notes
                // Notes the user wants bundled with the report

                Console.WriteLine();
                Console.WriteLine("##################################################################");
                Console.WriteLine();
                Console.WriteLine("Please write here any notes that might come useful.\nPress ENTER to finish and send the report.\n");
                // ReadLine returns null when input has ended, so both null and an empty line
                // become "-".
                string notes = Console.ReadLine();
                if (String.IsNullOrEmpty(notes))
                    notes = "-";
                #endregion

                // Build the form string
                formData.Add("program", program);
                formData.Add("description", description);
                formData.Add("notes", notes);
                formData.Add("log", logData);
                formData.Add("ini", profileIniData);
                formData.Add("pro", profileProData);
                formData.Add("img", imgData);

                Console.WriteLine();
                Console.WriteLine("##################################################################");
                Console.WriteLine();
                Console.WriteLine("Sending report. Please wait.");

                // Post the data
                client.UploadValues(new Uri("http://bugreports.example/bugreporter/bugs2.php"), formData);

                // This is reached only if UploadValues returned. A network or server error throws
                // instead and is handled by the catch below.
                if (isCrash)
                    Console.WriteLine("\n\nThanks! Sending complete.\nPress any key to continue...");
                else
                    Console.WriteLine("\n\nThanks! Sending complete.\nRETURN TO THE GAME BY RESTORING IT FROM THE TASKBAR.\nPress any key to continue..");

                // Keeps the console window open until the user acknowledges.
                Console.ReadKey();
            }
            catch (Exception e)
            {
                Console.WriteLine("  An exception occured in " + e.Source);
                Console.WriteLine("  StackTrace:\n "           + e.StackTrace);
                Console.WriteLine();
                // Frame 0 is the innermost frame, where the exception was thrown. The line and
                // column read as 0 when no debug symbols are available.
                StackTrace st = new StackTrace(e, true);
                Console.WriteLine("  On method: "              + st.GetFrame(0).GetMethod().Name);
                Console.WriteLine("  On line: "                + st.GetFrame(0).GetFileLineNumber());
                Console.WriteLine("  On column: "              + st.GetFrame(0).GetFileColumnNumber());
                Console.WriteLine("  Exception message: "      + e.Message);

                Console.WriteLine("Press any key to continue..");
                Console.ReadKey();
            }
        }


        /// <summary>
        /// An error happened in the Bug Reporter.
        /// </summary>
        static private void WriteError(string errorMessage)
        {
            // Every error waits for a keypress, so Main's flow pauses here before continuing.
            Console.WriteLine("Error: " + errorMessage);
            Console.WriteLine("Press any key to continue..");
            Console.ReadKey();
        }


        /// <summary>
        /// Read a file and format it in a way that's good for html.
        /// This is replacing carriage returns with <br />
        /// </summary>
        static private string htmlFormat(string filePath)
        {
            // GetTempFileName creates an empty file, so the copy below must allow overwriting it.
            string tempLogRemove = Path.GetTempFileName();

            // Copy file, so we can read it while the other application still keeps it open.
            // The log/ini/pro file may be kept locked by the other process.
            File.Copy(filePath, tempLogRemove, true);

            // If the copy or read throws, the temporary file is not deleted and the exception
            // reaches Main's catch.
            string notHtmlData = File.ReadAllText(tempLogRemove);
            File.Delete(tempLogRemove);

            // Only Environment.NewLine is replaced: on Windows "a\r\nb" becomes "a<br />b", while
            // a lone "\n" is left as it is.
            return notHtmlData.Replace(Environment.NewLine, "<br />");
        }
    }
}
