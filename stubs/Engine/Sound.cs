// Engine stand-in (not the real engine): Sound. Plain; it holds only what the game calls.
using System;
using System.Collections.Generic;
using AdvanceMath;

namespace TE
{
    public class SoundManager { }
    public interface ISoundPlayer { }
    public interface ISound { }
    public enum SoundPlayerGroup { }
    public enum SoundStreamChannel { }
    public interface IAffectsAudio { }
    public delegate void SoundPlayerFinishedPlayingDelegate(ISoundPlayer player);
    public class EnvironmentPreset { }
    public class MusicManager { }
}
