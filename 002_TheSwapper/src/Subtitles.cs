using System.Collections.Generic;

namespace TheSwapper
{
    /// <summary>
    /// The subtitles of one voiceover clip, in time order.
    /// </summary>
    public class Subtitles
    {
        private readonly List<Subtitle> subtitles = new List<Subtitle>();

        /// <summary>
        /// An announcement is heard over the speakers rather than the walkie-talkie, except for
        /// its end part.
        /// </summary>
        public bool IsAnnouncement { get; set; }

        public bool IsAnnouncementPlayEndWalkieTalkieFx { get; set; }

        /// <summary>
        /// Adds a subtitle after the last one and links it as that one's Next.
        /// </summary>
        public void Add(Subtitle subtitle)
        {
            if (subtitles.Count > 0)
            {
                subtitles[subtitles.Count - 1].Next = subtitle;
            }
            subtitles.Add(subtitle);
        }

        /// <summary>
        /// Returns null when the clip has no subtitles.
        /// </summary>
        public Subtitle GetFirst()
        {
            return subtitles.Count > 0 ? subtitles[0] : null;
        }

        /// <summary>
        /// Returns the subtitle shown at the given time into the clip: the last one starting at or
        /// before it, or the first one for earlier times.
        /// </summary>
        public Subtitle GetAt(float time)
        {
            Subtitle result = GetFirst();
            foreach (Subtitle subtitle in subtitles)
            {
                if (subtitle.Time <= time)
                {
                    result = subtitle;
                }
            }
            return result;
        }
    }
}
