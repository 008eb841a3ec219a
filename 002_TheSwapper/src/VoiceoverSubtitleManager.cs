using System.Collections.Generic;
using System.Globalization;
using System.IO;
using AdvanceMath;
using TE;

namespace TheSwapper
{
    /// <summary>
    /// Holds the subtitles of every voiceover clip, read on first use from the data file
    /// subtitles.txt. A clip starts with a "[key]" line, optionally followed by the words
    /// "announcement" and "endfx"; each following "time|text" line is one subtitle, and further
    /// "|" fields may add "shake", "announcementend" or "spatial x y z". A clip ends when its last
    /// subtitle is reached, so that one is normally empty and timed at the end of the audio.
    /// Lines starting with '#' are comments.
    /// </summary>
    public static class VoiceoverSubtitleManager
    {
        private static Dictionary<string, Subtitles> subtitlesByKey;

        /// <summary>
        /// A key with no subtitles gets an empty Subtitles, whose GetFirst returns null.
        /// </summary>
        public static Subtitles Get(string key)
        {
            if (subtitlesByKey == null)
            {
                subtitlesByKey = Load(FileHandling.PathData + "subtitles.txt");
            }

            Subtitles subtitles;
            return subtitlesByKey.TryGetValue(key, out subtitles) ? subtitles : new Subtitles();
        }

        private static Dictionary<string, Subtitles> Load(string path)
        {
            var result = new Dictionary<string, Subtitles>();
            if (!File.Exists(path))
            {
                Log.Write("No subtitles file: " + path);
                return result;
            }

            Subtitles current = null;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }

                if (line.StartsWith("["))
                {
                    int end = line.IndexOf(']');
                    string flags = line.Substring(end + 1);
                    current = new Subtitles
                    {
                        IsAnnouncement = flags.Contains("announcement"),
                        IsAnnouncementPlayEndWalkieTalkieFx = flags.Contains("endfx")
                    };
                    result[line.Substring(1, end - 1)] = current;
                }
                else if (current != null)
                {
                    string[] fields = line.Split('|');
                    var subtitle = new Subtitle
                    {
                        Time = float.Parse(fields[0], CultureInfo.InvariantCulture),
                        Text = fields.Length > 1 ? fields[1] : ""
                    };
                    for (int i = 2; i < fields.Length; i++)
                    {
                        string[] words = fields[i].Trim().Split(' ');
                        if (words[0] == "shake")
                        {
                            subtitle.IsScreenShaked = true;
                        }
                        else if (words[0] == "announcementend")
                        {
                            subtitle.IsAnnouncementEnd = true;
                        }
                        else if (words[0] == "spatial" && words.Length == 4)
                        {
                            subtitle.IsSpatial = true;
                            subtitle.SpatialLocation = new Vector3D(
                                float.Parse(words[1], CultureInfo.InvariantCulture),
                                float.Parse(words[2], CultureInfo.InvariantCulture),
                                float.Parse(words[3], CultureInfo.InvariantCulture));
                        }
                    }
                    current.Add(subtitle);
                }
            }
            return result;
        }
    }
}
