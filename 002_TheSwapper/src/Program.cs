/*
 * Entry point that calls RunTests before constructing a Runner with the command-line arguments.
 */
using System;

namespace TheSwapper
{
    public static class Program
    {
        public static GameGlobals Assets;

        [STAThread]
        public static void Main(string[] args)
        {
            RunTests();

            new Runner(args);
        }

        private static void RunTests()
        {
            
        }
    }
}
