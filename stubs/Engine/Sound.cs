// Engine stand-in (not the real engine): Sound. Plain; it holds only what the game calls.
// No audio output. Sounds are blank placeholders made on request by name (each lasts PlaceholderLength seconds);
// players are real objects that keep their state, advance their playback position and fades when the sound
// system is updated, and raise OnFinishedPlaying when a non-looping sound reaches its end.
using System;
using System.Collections.Generic;
using AdvanceMath;

namespace TE
{
    // Mixer groups. The Group_N names (menu code) and the named groups are the same groups.
    public enum SoundPlayerGroup
    {
        Group_0 = 0, Music = Group_0,
        MusicMenu = 1,
        Group_2 = 2, Effect = Group_2, Effects = Group_2, Fx = Group_2, SfxIngame = Group_2,
        Group_4 = 4, Battle = Group_4,
        Group_8 = 8, Dialog = Group_8, Voiceover = Group_8,
        Group_16 = 16, SfxPlayer = Group_16,
        Group_32 = 32, SfxPlayerPerception = Group_32,
        Group_64 = 64, Atmosphere = Group_64, Ambient = Group_64,
        Group_128 = 128, SfxMenu = Group_128,
        Group_256 = 256, NormalGroup = Group_256,
    }

    // Stream channels: one current stream each.
    public enum SoundStreamChannel
    {
        Master = 0, MainLoop = Master,
        Music0Ambience = 1, Music = Music0Ambience, AmbientMusic = Music0Ambience,
        Music1 = 2, BackgroundMusic = Music1,
        Music2 = 3,
        Music3 = 4,
        GuiSound0 = 5,
    }

    public delegate void SoundPlayerFinishedPlayingDelegate();

    // Marker for entities that play or shape audio.
    public interface IAffectsAudio { }

    public class EnvironmentPreset
    {
        public string Name;
        public float VoiceDry = 1f, VoiceWet = 0f;
    }

    public class SoundLoadConfig
    {
        public bool IsStreamed, LoadOnDemand;
    }

    public class SoundPlayConfig
    {
        public float Volume = 1f;
    }

    public interface ISound
    {
        string AudioAssetName { get; }
        float LengthInSeconds { get; }
        SoundLoadConfig LoadConfig { get; }
        SoundPlayConfig DefaultSoundPlayConfig { get; }
        void LoadActually();
    }

    internal sealed class PlaceholderSound : ISound
    {
        internal const float PlaceholderLength = 5f;
        public PlaceholderSound(string name) { AudioAssetName = name; LoadConfig = new SoundLoadConfig(); DefaultSoundPlayConfig = new SoundPlayConfig(); }
        public string AudioAssetName { get; private set; }
        public float LengthInSeconds { get { return PlaceholderLength; } }
        public SoundLoadConfig LoadConfig { get; private set; }
        public SoundPlayConfig DefaultSoundPlayConfig { get; private set; }
        public bool IsLoaded { get; private set; }
        public void LoadActually() { IsLoaded = true; }
        public override string ToString() { return AudioAssetName; }
    }

    public interface ISoundPlayer
    {
        ISound Sound { get; }
        Vector3D Position { get; set; }
        bool PositionOnListener { get; set; }
        bool Is3D { get; set; }
        float Volume { get; set; }
        float Fade { get; }
        float PlaybackSpeed { get; set; }
        float MaxDistance { get; set; }
        float MinDistance { get; set; }
        bool IsPlaying { get; set; }
        bool IsRemoved { get; }
        float PlaybackPositionInSeconds { get; set; }
        bool NotFadedByOtherStreamPlayers { get; set; }
        event SoundPlayerFinishedPlayingDelegate OnFinishedPlaying;
        void ClearOnFinishedEvent();
        void FadeIn(float time);
        void FadeOutAndRemove(float time);
        void Remove();
        float GetCurrentVolume(float[] spectrumLeft, float[] spectrumRight, int length);
    }

    internal sealed class SoundPlayer : ISoundPlayer
    {
        internal SoundPlayerGroup Group;
        internal bool IsStream, Loop, PausedByGameAudio;
        internal SoundStreamChannel Channel;
        float fadeSpeed;          // fade units per second; negative = fading out
        bool removeAfterFade;

        internal SoundPlayer(ISound sound, Vector3D position, float volume, bool loop, SoundPlayerGroup group)
        {
            Sound = sound; Position = position; Volume = volume; Loop = loop; Group = group;
            Fade = 1f; PlaybackSpeed = 1f; Is3D = true; MaxDistance = 1000f; MinDistance = 100f; IsPlaying = true;
            SoundManager.Core.Players.Add(this);
        }

        public ISound Sound { get; private set; }
        public Vector3D Position { get; set; }
        public bool PositionOnListener { get; set; }
        public bool Is3D { get; set; }
        public float Volume { get; set; }
        public float Fade { get; private set; }
        public float PlaybackSpeed { get; set; }
        public float MaxDistance { get; set; }
        public float MinDistance { get; set; }
        // Setting IsPlaying on a player that finished by itself starts it again from the beginning.
        public bool IsPlaying
        {
            get { return isPlaying; }
            set
            {
                if (value && finished) { finished = false; IsRemoved = false; PlaybackPositionInSeconds = 0; SoundManager.Core.Players.Add(this); }
                isPlaying = value;
            }
        }
        bool isPlaying, finished;
        public bool IsRemoved { get; private set; }
        public float PlaybackPositionInSeconds { get; set; }
        public bool NotFadedByOtherStreamPlayers { get; set; }
        public event SoundPlayerFinishedPlayingDelegate OnFinishedPlaying;

        public void ClearOnFinishedEvent() { OnFinishedPlaying = null; }
        // Fades in from silence, or from the current level when the player is partly faded.
        public void FadeIn(float time)
        {
            removeAfterFade = false;
            IsPlaying = true;
            if (time <= 0) { Fade = 1f; fadeSpeed = 0; return; }
            if (Fade >= 1f) Fade = 0f;
            fadeSpeed = 1f / time;
        }
        internal bool IsFadingOut { get { return fadeSpeed < 0; } }
        public void FadeOutAndRemove(float time)
        {
            removeAfterFade = true;
            if (time <= 0) { Remove(); return; }
            fadeSpeed = -Math.Max(Fade, 0.0001f) / time;
        }
        internal void FadeOutAndPause(float time)
        {
            removeAfterFade = false;
            if (time <= 0) { Fade = 0; IsPlaying = false; return; }
            fadeSpeed = -Math.Max(Fade, 0.0001f) / time;
        }
        public void Remove()
        {
            if (IsRemoved) return;
            IsRemoved = true; IsPlaying = false;
            SoundManager.Core.Players.Remove(this);
        }

        public float GetCurrentVolume(float[] spectrumLeft, float[] spectrumRight, int length)
        {
            return IsPlaying && !IsRemoved ? Volume * Fade * SoundManager.Core.GetGroupVolume(Group) : 0f;
        }

        internal void Update(float dt)
        {
            if (IsRemoved) return;
            if (fadeSpeed != 0)
            {
                Fade += fadeSpeed * dt;
                if (Fade >= 1f) { Fade = 1f; fadeSpeed = 0; }
                else if (Fade <= 0f && fadeSpeed < 0) // a fade-in starting from silence is not an ended fade-out
                {
                    Fade = 0f; fadeSpeed = 0;
                    if (removeAfterFade) { Remove(); return; }
                    IsPlaying = false;
                }
            }
            if (!IsPlaying) return;
            PlaybackPositionInSeconds += dt * PlaybackSpeed * SoundManager.Core.GetGroupPlaybackSpeed(Group);
            float length = Sound.LengthInSeconds;
            if (PlaybackPositionInSeconds < length) return;
            if (Loop) { PlaybackPositionInSeconds = length > 0 ? PlaybackPositionInSeconds % length : 0; return; }
            Remove();
            finished = true;
            var handler = OnFinishedPlaying;
            if (handler != null) handler();
        }
    }

    public class SoundMasteringSettings
    {
        public float FMOD_DSP_LOWPASS_CUTOFF = 22000f, FMOD_DSP_LOWPASS_RESONANCE = 1f, FMOD_DSP_WATCHER_INTENSITY;
    }

    public static class SoundManager
    {
        static readonly Dictionary<string, ISound> sounds = new Dictionary<string, ISound>();
        static readonly Dictionary<string, EnvironmentPreset> presets = new Dictionary<string, EnvironmentPreset>();
        static readonly System.Random random = new System.Random();

        public static readonly SoundCore Core = new SoundCore();
        public static event Action OnEnviromentPresetChanged;   // raised when presets are reloaded; the stand-in never reloads them

        public static ISound Get(string name) { return Get(name, false); }
        public static ISound Get(string name, bool returnNullIfMissing)
        {
            if (name == null) return null;
            ISound s;
            if (!sounds.TryGetValue(name, out s)) sounds[name] = s = new PlaceholderSound(name);
            return s;
        }

        public static EnvironmentPreset GetReverb(string name) { return GetReverb(name, false); }
        public static EnvironmentPreset GetReverb(string name, bool returnNullIfMissing)
        {
            if (name == null) return null;
            EnvironmentPreset p;
            if (!presets.TryGetValue(name, out p)) presets[name] = p = new EnvironmentPreset { Name = name };
            return p;
        }

        public static ISoundPlayer PlaySound(ISound sound) { return PlaySound(sound, Core.ListenerPosition, 0, 0, false); }
        public static ISoundPlayer PlaySound(ISound sound, Vector3D position) { return PlaySound(sound, position, 0, 0, false); }
        public static ISoundPlayer PlaySound(ISound sound, Vector3D position, float speedVariation, float volumeVariation)
        {
            return PlaySound(sound, position, speedVariation, volumeVariation, false);
        }
        public static ISoundPlayer PlaySound(ISound sound, Vector3D position, float speedVariation, float volumeVariation, bool loop)
        {
            if (sound == null) return null;
            var p = new SoundPlayer(sound, position, sound.DefaultSoundPlayConfig.Volume * Vary(volumeVariation), loop, SoundPlayerGroup.Effect);
            p.PlaybackSpeed = Vary(speedVariation);
            return p;
        }
        public static ISoundPlayer PlaySound(ISound[] sounds, Vector3D position, float speedVariation, float volumeVariation)
        {
            return PlaySound(sounds, null, position, speedVariation, volumeVariation);
        }
        // Plays one of the sounds at random, avoiding the one played last time where there is a choice.
        public static ISoundPlayer PlaySound(ISound[] sounds, ISound last, Vector3D position, float speedVariation, float volumeVariation)
        {
            if (sounds == null || sounds.Length == 0) return null;
            var choices = new List<ISound>();
            foreach (var s in sounds) if (s != null && (s != last || sounds.Length == 1)) choices.Add(s);
            if (choices.Count == 0) return null;
            return PlaySound(choices[random.Next(choices.Count)], position, speedVariation, volumeVariation, false);
        }

        static float Vary(float variation) { return 1f + (float)(random.NextDouble() * 2 - 1) * variation; }

        // Starts the sound as the channel's stream (fading out the channel's other stream); an already current
        // stream of the same sound is kept. isNew tells whether a new player was started.
        public static ISoundPlayer PlayStream(ISound sound, SoundStreamChannel channel, float volume, float fadeInTime, bool loop, out bool isNew)
        {
            isNew = false;
            if (sound == null) return null;
            var current = Core.GetCurrentMainStream(channel) as SoundPlayer;
            if (current != null && current.Sound == sound)
            {
                if (current.IsFadingOut) current.FadeIn(fadeInTime);
                return current;
            }
            Core.FadeOutStreams(null, channel, fadeInTime);
            var p = new SoundPlayer(sound, Vector3D.Zero, volume < 0 ? sound.DefaultSoundPlayConfig.Volume : volume, loop, SoundPlayerGroup.Music);
            p.IsStream = true; p.Channel = channel; p.Is3D = false;
            p.FadeIn(fadeInTime);
            Core.StartedStream(channel, p);
            isNew = true;
            return p;
        }

        public static void FadeoutAndPauseGameAudio(float time)
        {
            foreach (var p in Core.Players.ToArray())
                if (p.IsPlaying) { p.PausedByGameAudio = true; p.FadeOutAndPause(time); }
        }
        public static void UnPauseAndFadeinGameAudio(float time)
        {
            foreach (var p in Core.Players.ToArray())
                if (p.PausedByGameAudio) { p.PausedByGameAudio = false; p.IsPlaying = true; p.FadeIn(time); }
        }

        // Moves the group volumes towards the profile's music, effect and atmosphere volumes.
        public static void InterpolateAudioGroupVolumesTowardsValuesInProfile(Profile profile, float speed, float deltaTime)
        {
            if (profile == null) return;
            float k = Math.Min(1f, speed * deltaTime);
            foreach (SoundPlayerGroup g in Enum.GetValues(typeof(SoundPlayerGroup)))
            {
                float target = g == SoundPlayerGroup.Music || g == SoundPlayerGroup.MusicMenu ? profile.AudioMusicVolume
                    : g == SoundPlayerGroup.Ambient ? profile.AudioAtmosphereVolume : profile.AudioEffectVolume;
                float v = Core.GetGroupVolume(g);
                Core.SetGroupVolume(g, v + (target - v) * k);
            }
        }

        // The flags choose finer details in the engine; here every non-streamed player is removed.
        public static void RemoveNonStreamedSoundPlayers(bool immediately, bool keepGuiSounds)
        {
            RemoveNonStreamedSoundPlayers(immediately, keepGuiSounds, false, false);
        }
        public static void RemoveNonStreamedSoundPlayers(bool immediately, bool keepGuiSounds, bool removeLooping, bool removePaused)
        {
            foreach (var p in Core.Players.ToArray())
                if (!p.IsStream) p.Remove();
        }

        public class SoundCore
        {
            internal readonly List<SoundPlayer> Players = new List<SoundPlayer>();
            readonly Dictionary<SoundPlayerGroup, float> groupVolume = new Dictionary<SoundPlayerGroup, float>();
            readonly Dictionary<SoundPlayerGroup, float> groupSpeed = new Dictionary<SoundPlayerGroup, float>();
            readonly Dictionary<SoundPlayerGroup, bool> groupPlaying = new Dictionary<SoundPlayerGroup, bool>();
            readonly Dictionary<SoundStreamChannel, ISoundPlayer> currentStreams = new Dictionary<SoundStreamChannel, ISoundPlayer>();
            readonly Dictionary<SoundStreamChannel, List<ISound>> lastStreams = new Dictionary<SoundStreamChannel, List<ISound>>();
            internal readonly List<KeyValuePair<EnvironmentPreset, Vector3D>> EnvironmentAreas = new List<KeyValuePair<EnvironmentPreset, Vector3D>>();

            public SoundCore() { SoundMasteringSettings = new SoundMasteringSettings(); }

            // The live players.
            public IEnumerable<ISoundPlayer> SoundPlayers { get { return Players; } }

            public Vector3D ListenerPosition { get; set; }
            public Vector3D ListenerVelocity { get; set; }
            public Vector3D ListenerOrientation { get; set; }
            public SoundMasteringSettings SoundMasteringSettings { get; set; }

            public void SetGroupVolume(SoundPlayerGroup group, float volume) { groupVolume[group] = volume; }
            public float GetGroupVolume(SoundPlayerGroup group) { float v; return groupVolume.TryGetValue(group, out v) ? v : 1f; }
            public void SetGroupPlaybackSpeed(SoundPlayerGroup group, float speed) { groupSpeed[group] = speed; }
            public float GetGroupPlaybackSpeed(SoundPlayerGroup group) { float v; return groupSpeed.TryGetValue(group, out v) ? v : 1f; }
            public void SetGroupIsPlaying(SoundPlayerGroup group, bool playing) { groupPlaying[group] = playing; }
            internal bool GetGroupIsPlaying(SoundPlayerGroup group) { bool v; return !groupPlaying.TryGetValue(group, out v) || v; }

            public ISoundPlayer Play(ISound sound, Vector3D position, float volume) { return Play(sound, position, volume, false); }
            public ISoundPlayer Play(ISound sound, Vector3D position, float volume, bool loop)
            {
                return sound == null ? null : new SoundPlayer(sound, position, volume, loop, SoundPlayerGroup.Effect);
            }

            public ISoundPlayer GetCurrentMainStream(SoundStreamChannel channel)
            {
                ISoundPlayer p;
                return currentStreams.TryGetValue(channel, out p) && !p.IsRemoved ? p : null;
            }
            public List<ISound> LastPlayedStreams(SoundStreamChannel channel)
            {
                List<ISound> l;
                if (!lastStreams.TryGetValue(channel, out l)) lastStreams[channel] = l = new List<ISound>();
                return l;
            }
            internal void StartedStream(SoundStreamChannel channel, SoundPlayer p)
            {
                currentStreams[channel] = p;
                LastPlayedStreams(channel).Add(p.Sound);
            }

            // Fades out the channel's streams except those playing keepSound (null = all of them).
            public void FadeOutStreams(ISound keepSound, SoundStreamChannel channel, float time)
            {
                foreach (var p in Players.ToArray())
                    if (p.IsStream && p.Channel == channel && (keepSound == null || p.Sound != keepSound) && !p.NotFadedByOtherStreamPlayers)
                        p.FadeOutAndRemove(time);
            }
            // Fades out the channel's streams that play the given sound.
            public void FadeOutStreamWithGivenSound(ISound sound, SoundStreamChannel channel, float time)
            {
                foreach (var p in Players.ToArray())
                    if (p.IsStream && p.Channel == channel && p.Sound == sound) p.FadeOutAndRemove(time);
            }
            public void RemoveStreamedSoundPlayers(bool immediately)
            {
                foreach (var p in Players.ToArray())
                    if (p.IsStream) p.Remove();
            }

            public float GetCurrentMaxVolumeDb(float[] spectrumLeft, float[] spectrumRight, int length) { return -80f; }
            public float GetEnvironmentMasterFade() { return 1f; }
            public void CreateEnvironmentArea(EnvironmentPreset preset, Vector3D position, float minRadius, float maxRadius)
            {
                EnvironmentAreas.Add(new KeyValuePair<EnvironmentPreset, Vector3D>(preset, position));
            }
            public void ClearEnvironmentAreas() { EnvironmentAreas.Clear(); }

            // Advances every live player's fade and playback position (by real time; slow motion goes through the
            // group playback speeds).
            public void Update(float deltaTime, float realDeltaTime)
            {
                foreach (var p in Players.ToArray())
                    if (GetGroupIsPlaying(p.Group)) p.Update(realDeltaTime);
            }
        }
    }

    public static class MusicManager
    {
        public static void Reset()
        {
            SoundManager.Core.RemoveStreamedSoundPlayers(true);
        }
    }
}
