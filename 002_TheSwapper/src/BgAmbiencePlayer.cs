/*
 * Plays a looping 2D sound chosen by name. Playback starts either right after initialization or on
 * the first trigger. Play starts the sound through one of two SoundManager paths. It then either
 * applies the editor-set volume, speed and distances directly, or eases volume and speed towards
 * them with a scene interpolator. While the player field holds a player, further calls to Play do
 * nothing. This means PostInit followed by a trigger, or repeated triggers, start the sound only
 * once.
 */
using TE;
using TE.MathsHelpers;
using TE.Graphics;
using TE.Serialization;
using AdvanceMath;

using Color = TE.ColorF;

using TE;
using TE.Graphics;
using TE.MathsHelpers;
using TE.Serialization;
using AdvanceMath;
using TE.Physics;
using System.ComponentModel;




namespace TheSwapper
{
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    [Editable("BgAmbiencePlayer", EditorImageName = "audio_editoricon",
        Info = "Plays 2D looping sounds.", Group = "Audio:AudioPlayers")]
    [EditorIcon("audio_editoricon")]
    public class BgAmbiencePlayer : ScaleModifiesRadiusInEditorEntity,
        IPostInitializable, ITriggable, IAffectsAudio
    {
        public BgAmbiencePlayer()
            : base()
        {
            isUpdatedAlways = true;
            FadeInTime = 4f;
            // A Volume of 0 means "keep the player's own volume": Play and the interpolation only
            // use Volume when it is above zero.
            Volume = 0;
            if (TE.Globals.inEditor)
            {
                EditorCustomBehaviour = new EditorCustomBehaviour();
                EditorCustomBehaviour.MultiselectOnlyWhenCenterInRectangle = true;
                EditorCustomBehaviour.ScalingToolScalingSpeedMultiplier = 30;
                // This 0.2 second interpolation time is only set in the editor branch; outside the
                // editor the constructor leaves it at 0.
                VolumeAndPitchInterpolationTime = 0.2f;
            }
        }

        /// <summary>
        /// song is the ISound resolved from Song. player is the active playback, and while it is
        /// non-null Play will not start another one.
        /// </summary>
        private ISound song;
        private ISoundPlayer player;
        private string songName = "";

        [Editable("Song")]
        public string Song
        {
            get { return songName; }
            // Null names and names that SoundManager.Get cannot resolve are ignored. In that case
            // song and songName keep their previous values, so Song never names a sound that
            // failed to load.
            set
            {
                if (value != null)
                {
                    ISound sound = SoundManager.Get(value);
                    if (sound != null)
                    {
                        song = sound;
                        songName = value;
                    }
                }
            }
        }
        [Editable("FadeInTime", DefaultValue = 4)]
        public float FadeInTime { get; set; }
        [Editable("Volume", DefaultValue = 0)]
        public float Volume { get; set; }
        [Editable("PlaybackSpeed", DefaultValue = 0)]
        public float PlaybackSpeed { get; set; }

        /// <summary>
        /// MaxDistance is the same value as Radius. The editor's radius and scaling tools and this
        /// field therefore change the same number.
        /// </summary>
        [Editable("MaxDistance", DefaultValue = 0)]
        public float MaxDistance
        {
            get { return Radius; }
            set { this.Radius = value; }
        }
        [Editable("MinDistance", DefaultValue = 0)]
        public float MinDistance
        {
            // Backed by the inherited innerRadius field, so both distance properties live in
            // base-class radius state.
            get { return innerRadius; }
            set { this.innerRadius = Matf.ClampAboveOrToZero(value); }
        }
        [Editable("InterpolationTime")]
        public float VolumeAndPitchInterpolationTime { get; set; }
        [Editable("PlayOnlyWhenTriggered")]
        public bool PlayOnlyWhenTriggered { get; set; }

        [Editable("DontFadeOtherMusic")]
        public bool DontFadeOtherMusicWhenThisIsPlayer { get; set; }

        /// <summary>
        /// Re-declared as hidden and not serialized, so the radius is edited and saved through
        /// MaxDistance instead.
        /// </summary>
        [Editable("Radius", IsNotSerialized = true)]
        [Browsable(false)]
        public virtual float Radius
        {
            get { return radius; }
            set { base.Radius = value; }
        }

        private void Play()
        {
            if (song != null && player == null)
            {
                // A Volume at or below zero is passed as -1 instead of the raw value.
                float startingVolume = -1;
                if (Volume > 0)
                {
                    startingVolume = Volume;
                }
                bool shouldBothInterpolate;
                // With DontFade set, the sound plays directly through SoundManager.Core at the
                // origin and never interpolates. Otherwise it goes to the BackgroundMusic stream
                // channel with FadeInTime, and PlayStream reports through the out value whether to
                // interpolate.
                if (DontFadeOtherMusicWhenThisIsPlayer)
                {
                    shouldBothInterpolate = false;
                    player = SoundManager.Core.Play(song, Vector3D.Zero, startingVolume);
                }
                else
                {
                    player = SoundManager.PlayStream(song, SoundStreamChannel.BackgroundMusic,
                        -1, FadeInTime, false, out shouldBothInterpolate);
                }
                // If playback could not start, player stays null and a later trigger can try
                // again.
                if (player != null)
                {
                    if (shouldBothInterpolate)
                    {
                        float startingVol = player.Volume;
                        // Targets fall back to the player's current values when Volume or
                        // PlaybackSpeed is not positive. For example, Volume 0 with a player
                        // volume of 0.8 interpolates 0.8 to 0.8, leaving the volume unchanged.
                        float targetVol = this.Volume > 0 ? this.Volume : startingVol;
                        float startingSpdMul = player.PlaybackSpeed;
                        float targetSpdMul = (this.PlaybackSpeed > 0 ?
                            this.PlaybackSpeed : startingSpdMul);
                        this.InterpolateAudioProperties(startingVol, targetVol, startingSpdMul, targetSpdMul,
                            this.VolumeAndPitchInterpolationTime);
                    }
                    else
                    {
                        // On the direct path, PlaybackSpeed is applied whenever it is nonzero,
                        // Volume only when it is above zero, and each distance only when it is
                        // nonzero.
                        if (PlaybackSpeed != 0) { player.PlaybackSpeed = PlaybackSpeed; }
                        if (Volume > 0) { player.Volume = Volume; }
                        if (MaxDistance != 0) { player.MaxDistance = MaxDistance; }
                        if (MinDistance != 0) { player.MinDistance = MinDistance; }
                    }
                }
            }
        }

        /// <summary>
        /// Runs a scene interpolator from 0 to 1 over interpolationTime. Each step lerps volume and
        /// speed, and the completion delegate writes the exact targets. For example, at value 0.5 a
        /// volume going from 0.4 to 1.0 is 0.7. The distances are set at once, not interpolated.
        /// </summary>
        private void InterpolateAudioProperties(float startVol, float targetVol,
            float startSpd, float targetSpd, float interpolationTime)
        {
            SceneManager.CurrentScene.InterpolatorManager.Create(0f, 1f, interpolationTime, false,
                delegate(Interpolator i)
                {
                    float value = i.Value;
                    player.Volume = Matf.LinearInterpolate(
                        startVol, targetVol, value);
                    player.PlaybackSpeed = Matf.LinearInterpolate(
                        startSpd, targetSpd, value);
                }, delegate(Interpolator i)
                {
                    player.Volume = targetVol;
                    player.PlaybackSpeed = targetSpd;
                });
            if (MaxDistance != 0) { player.MaxDistance = MaxDistance; }
            if (MinDistance != 0) { player.MinDistance = MinDistance; }
        }

        public void PostInit(GameControllerBase gameController)
        {
            // With PlayOnlyWhenTriggered set, nothing plays until OnTriggerTrue.
            if (!PlayOnlyWhenTriggered)
            {
                Play();
            }
        }

        #region ITriggable Members
        [Editable("TriggerGroupName")]
        public string TriggableGroupName { get; set; }

        /// <summary>
        /// Only this overload starts playback. The false and message overloads do nothing, so a
        /// started sound is not stopped through triggers.
        /// </summary>
        public void OnTriggerTrue()
        {
            this.Play();
        }

        public void OnTriggerFalse()
        {
        }

        public void OnTriggerTrue(TriggerMessage msg)
        {
        }

        public void OnTriggerFalse(TriggerMessage msg) { }
        #endregion
    }
}
