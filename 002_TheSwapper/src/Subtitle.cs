using AdvanceMath;

namespace TheSwapper
{
    /// <summary>
    /// One subtitle of a voiceover clip, shown from Time (seconds into the clip) until the Next
    /// one starts.
    /// </summary>
    public class Subtitle
    {
        public string Text { get; set; }

        public float Time { get; set; }

        /// <summary>
        /// The following subtitle of the same clip, or null for the last one.
        /// </summary>
        public Subtitle Next { get; set; }

        /// <summary>
        /// A spatial subtitle's voice plays from SpatialLocation instead of near the listener.
        /// </summary>
        public bool IsSpatial { get; set; }

        public Vector3D SpatialLocation { get; set; }

        public bool IsScreenShaked { get; set; }

        /// <summary>
        /// Marks the end part of an announcement, spoken over the walkie-talkie.
        /// </summary>
        public bool IsAnnouncementEnd { get; set; }
    }
}
