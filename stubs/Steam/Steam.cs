// Steam stand-in (not the platform service): Init reports that Steam is not running; SetAchievement records and logs the name.
using System;
using System.Collections.Generic;

namespace SteamManagedWrapper
{
    public static class Steam
    {
        static Action<string> logger = Console.WriteLine;
        static Action<string, Exception> exceptionLogger = (s, e) => Console.WriteLine(s + e);
        static readonly List<string> achievements = new List<string>();

        public static void SetLoggerFunction(Action<string> log) { if (log != null) logger = log; }
        public static void SetExceptionLoggerFunction(Action<string, Exception> log) { if (log != null) exceptionLogger = log; }

        public static bool Init(uint appId)
        {
            logger("Steam: not running (stand-in), app id " + appId + "; continuing without Steam.");
            return false;
        }

        public static void SetAchievement(string name)
        {
            if (achievements.Contains(name)) return;
            achievements.Add(name);
            logger("Steam: achievement " + name + " set.");
        }
    }
}
