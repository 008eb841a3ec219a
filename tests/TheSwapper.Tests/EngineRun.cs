using System;
using System.IO;
using TE;

namespace TheSwapper.Tests
{
    /// <summary>
    /// The game started in the tests' own process through Program.Main, as the program starts, with its
    /// frames stepped by the tests (no waiting between frames). The profile folder is a folder of the
    /// tests'; levels go to the Data/Levels folder beside the tests.
    /// </summary>
    public static class EngineRun
    {
        public static readonly StringWriter Output = new StringWriter();
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "swapper-engine-" + Guid.NewGuid().ToString("N"));
        static bool started;

        public static string LevelsFolder { get { return FileHandling.PathSpLevels; } }

        /// <summary>Starts the game once (to its first menu) for every test of the collection.</summary>
        public static void Start()
        {
            if (started) return;
            started = true;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
            Console.SetOut(Output);
            StdinReader.source = new StringReader("");
            Program.Main(new string[0]);
            Frames(30);
        }

        public static void Frame(string line = "")
        {
            Globals.window.Frame(line);
        }

        public static void Frames(int count, string line = "")
        {
            for (int i = 0; i < count; i++)
                Frame(line);
        }

        /// <summary>Writes a level file that a door or a new game can lead to.</summary>
        public static void WriteLevel(string name, string text)
        {
            Directory.CreateDirectory(LevelsFolder);
            File.WriteAllText(LevelsFolder + name + FileHandling.FileExtensionLevel, text);
        }
    }

    [Xunit.CollectionDefinition("Engine", DisableParallelization = true)]
    public class EngineCollection { }
}
