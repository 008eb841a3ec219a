/*
 * Plays voiceover clips as audio with timed subtitles, and queues clips that arrive while one is
 * playing. It keeps enough state in the current profile's progress keys to resume after a load. A
 * request goes through PlaySubtitles, which either starts the clip now or enqueues it. Update then
 * advances subtitles against the audio position, ends the clip, and after a one-second gap starts
 * the next queued one. Each clip's sound plays twice at once, through a positioned wet player and
 * a non-3D dry player mixed by SetSoundPlayerWetDryLevels. SaveState and LoadAndApplyState write
 * and read the time, queue and delay, while the current clip key is written when a clip starts and
 * cleared when it ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdvanceMath;
using TE;

namespace TheSwapper
{
    public class VoiceoverSubtitleHud : Entity
    {
        /// <summary>
        /// Progress key names in the profile. Queue entries reuse the key and end-key names with an
        /// index appended, for example subtitle_key0 and subtitle_added_when_ends0.
        /// </summary>
        private const string PROGRESS_KEY_CURRENT_SUB_TIME = "subtitle_time";
        private const string PROGRESS_KEY_CURRENT_SUB_KEY = "subtitle_key";
        private const string PROGRESS_KEY_KEY_ADDED_WHEN_ENDS = "subtitle_added_when_ends";
        private const string PROGRESS_KEY_DELAY = "subtitle_delay";
        private const string PROGRESS_KEY_QUEUE_LENGTH = "subtitle_queue_length";

        /// <summary>
        /// A clip request: the subtitle and sound key, plus an optional general progress key
        /// granted when the clip ends.
        /// </summary>
        private class SubtitleQueueItem
        {
            public readonly string Key;
            public readonly string ProgressKeyAddedWhenEnds;

            public SubtitleQueueItem(string key, string progressKeyAddedWhenEnds)
            {
                this.Key = key;
                this.ProgressKeyAddedWhenEnds = progressKeyAddedWhenEnds;
            }
        }

        private readonly GameControllerBaseImpl gameController;
        private readonly ITextStyle font;
        private readonly Queue<SubtitleQueueItem> incomingSubtitleQueue = new Queue<SubtitleQueueItem>();
        /// <summary>
        /// Clip now playing. It is set together with currentSubtitles and cleared with it, which
        /// EndCurrentClip depends on when it reads the end key.
        /// </summary>
        private SubtitleQueueItem currentSubtitleItem;

        private Subtitles currentSubtitles;
        private Subtitle currentSubtitle;
        /// <summary>
        /// Current subtitle wrapped to width; a null subtitle leaves the previous text in place.
        /// </summary>
        private string currentSubtitleDisplayedText;
        /// <summary>
        /// Time into the whole clip, synced to the audio position whenever that is above zero.
        /// currentSubtitleTime counts only from when the shown subtitle began, and it gates Draw.
        /// </summary>
        private float currentSubtitlesTime;
        private float currentSubtitleTime;

        /// <summary>
        /// Two players for one sound: the wet one is positioned in 3D and the dry one is not, and
        /// together they give the reverb mix.
        /// </summary>
        private ISoundPlayer soundPlayerWet;
        private ISoundPlayer soundPlayerDry;
        /// <summary>
        /// Whether the disconnect sound plays when the wet player finishes; set in PlayAudio.
        /// </summary>
        private bool playEndWalkieTalkieFx;

        /// <summary>
        /// Seconds of real time before the next queued clip starts. Update counts it down only
        /// while it is above zero.
        /// </summary>
        private float nextSubDelay;

        private const int SPECTRUM_DATA_LENGTH = 64;
        /// <summary>
        /// Scratch buffers passed to GetCurrentVolume. They are static, so each new instance
        /// replaces them.
        /// </summary>
        private static float[] SPECTRUM_DATA_LEFT;
        private static float[] SPECTRUM_DATA_RIGHT;
        
        public VoiceoverSubtitleHud(ITextStyle font, GameControllerBaseImpl gameController)
        {
            SPECTRUM_DATA_LEFT = new float[SPECTRUM_DATA_LENGTH];
            SPECTRUM_DATA_RIGHT = new float[SPECTRUM_DATA_LENGTH];

            this.gameController = gameController;
            this.font = font;
            this.ZPosition = -9999993f;
            this.isRenderedAlways = true;
            this.isUpdatedAlways = true;
            this.RenderMoment = RenderMoment.Gui;

            this.Alpha = 1;
        }

        public bool IsPlayingVoiceover
        {
            get;
            private set;
        }

        public bool IsSaving
        {
            get;
            private set;
        }

        public bool IsScreenShakeOn
        {
            get
            {
                return this.currentSubtitle != null && this.currentSubtitle.IsScreenShaked;
            }
        }

        /// <summary>
        /// Loudness of the wet player, clamped to 0..1, and reset to 0 when playback finishes.
        /// </summary>
        public float CurrentVolume
        {
            get;
            private set;
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            if (this.soundPlayerWet != null)
            {
                // A spatial subtitle moves the wet player to its location. Otherwise the player
                // sits 2000 units along +Z from the listener, since subtracting (0, 0, -2000) adds
                // 2000.
                this.soundPlayerWet.Position = (this.currentSubtitle != null && this.currentSubtitle.IsSpatial) ? this.currentSubtitle.SpatialLocation : SoundManager.Core.ListenerPosition - new Vector3D(0, 0, -2000);

                this.SetSoundPlayerWetDryLevels();
                // The measured volume is scaled by 150 in levels whose name contains "ending" and
                // by 450 elsewhere, then clamped. For example, 0.001 gives 0.45 normally, while
                // 0.003 gives 1.35, which clamps to 1.
                this.CurrentVolume = Matf.ClampToZeroOneRange(this.soundPlayerWet.GetCurrentVolume(SPECTRUM_DATA_LEFT, SPECTRUM_DATA_RIGHT, SPECTRUM_DATA_LENGTH) * (this.gameController.CurrentLevelName.Contains("ending") ? 150 : 450));
            }

            // Only one queued clip starts per expiry. A delay of exactly 0 starts nothing here, so
            // queued clips then wait for EndCurrentClip to set a new delay.
            if (this.nextSubDelay > 0)
            {
                this.nextSubDelay -= realDeltaTime;
                if (this.nextSubDelay <= 0)
                {
                    if (this.incomingSubtitleQueue.Count > 0)
                    {
                        SubtitleQueueItem item = this.incomingSubtitleQueue.Dequeue();

                        this.PlaySubtitlesNow(item.Key, item.ProgressKeyAddedWhenEnds, true);
                    }
                }
            }

            if (this.currentSubtitles != null)
            {
                this.currentSubtitlesTime += realDeltaTime;

                if (this.currentSubtitle != null)
                {
                    // Advances at most one subtitle per frame. Once the current subtitle has no
                    // successor the clip ends, which also clears the text.
                    Subtitle nextSub = this.currentSubtitle.Next;
                    if (nextSub != null)
                    {
                        // Following the audio position keeps subtitles in step with the sound;
                        // before playback reports a position, real time is used.
                        if (this.soundPlayerWet != null && this.soundPlayerWet.PlaybackPositionInSeconds > 0)
                        {
                            this.currentSubtitlesTime = this.soundPlayerWet.PlaybackPositionInSeconds;
                        }

                        if (this.currentSubtitlesTime > nextSub.Time)
                        {
                            this.PlaySubtitle(nextSub);

                            // Because of this reset and the increment that follows in the same
                            // frame, a new subtitle's timer starts at one frame's length.
                            this.currentSubtitleTime = 0;
                        }

                        this.currentSubtitleTime += realDeltaTime;
                    }
                    else
                    {
                        this.EndCurrentClip();
                    }
                }
                else
                {
                    this.IsPlayingVoiceover = false;

                    // A clip without subtitles ends when its audio has finished or is gone; paused
                    // audio keeps it.
                    if (this.soundPlayerWet == null || this.soundPlayerWet.IsRemoved)
                    {
                        this.EndCurrentClip();
                    }
                }
            }
            else
            {
                this.IsPlayingVoiceover = false;
            }

            base.Update(deltaTime, realDeltaTime);
        }

        /// <summary>
        /// Ends the current clip: the saved current key is cleared so that loading does not resume
        /// a finished clip, and the completion progress key is granted only at this point.
        /// </summary>
        private void EndCurrentClip()
        {
            ProfileManager.CurrentProfile.AddOrSetValueProgressKey(PROGRESS_KEY_CURRENT_SUB_KEY, "");
            this.currentSubtitle = null;
            this.currentSubtitleDisplayedText = null;
            this.currentSubtitles = null;

            // The end key may be null or empty, in which case no progress key is granted.
            if (!string.IsNullOrEmpty(this.currentSubtitleItem.ProgressKeyAddedWhenEnds))
            {
                ProfileManager.CurrentProfile.AddGeneralProgressKey(this.currentSubtitleItem.ProgressKeyAddedWhenEnds);
            }
            this.currentSubtitleItem = null;

            // The next queued clip waits one second of real time before Update starts it. The
            // ended clip's audio is not stopped here.
            if (this.incomingSubtitleQueue.Count > 0)
            {
                this.nextSubDelay = 1;
            }
        }

        public override void Draw()
        {
            // The text is hidden when subtitles are off or recording mode is on, and during the
            // first 0.1 s of each subtitle.
            if (ProfileManager.CurrentProfile.SubtitlesEnabled && !ProfileManager.CurrentProfile.RecordingModeEnabled)
            {
                if (this.currentSubtitleDisplayedText != null && this.currentSubtitleTime > 0.1f)
                {
                    ColorF color = ColorF.White;
                    float scale = 0.6f;
                    // The text is centred horizontally, 140 units above the bottom of the
                    // projection, at 0.6 scale.
                    Vector2D pos = new Vector2D(Globals.RenderWindow.ProjectionSize.X * 0.5f, Globals.RenderWindow.ProjectionSize.Y - 140);
                    this.font.SetCorrection(true);
                    this.font.DrawString(this.currentSubtitleDisplayedText, pos.X, pos.Y, 0, color, scale, scale, 0, TextAlignment.Centering);
                }
            }
        }

        /// <summary>
        /// Accepts a request only for a non-empty key when the queue holds no item with a different
        /// key, that is, when it is empty or holds only this key. With a clip playing or a positive
        /// delay, the request is queued, unless it repeats the current clip. Otherwise it starts at
        /// once. Either way the queue and timings are saved.
        /// </summary>
        public void PlaySubtitles(string key, string keyAddedWhenEnds, bool resetTime, float delay)
        {
            if (!string.IsNullOrEmpty(key) && this.incomingSubtitleQueue.Count(queueItem => queueItem.Key != key) == 0)
            {
                if (this.currentSubtitleItem != null || delay > 0)
                {
                    // While a clip plays, the queued request waits for EndCurrentClip's one-second
                    // delay rather than the given delay. This branch only records test data when
                    // that is enabled.
                    if (this.currentSubtitleItem != null)
                    {
                        if (PrivateConfig.TestDataCollectionEnabled)
                        {
                            Vector2D pos = new Vector2D();

                            if (ScriptFunctions.GameController != null)
                            {
                                Entity player = ScriptFunctions.GameController.GetPlayerEntity();
                                if (player != null)
                                {
                                    pos = player.Position.ToVector2D();
                                }

                                new TestDataPosition(pos, ScriptFunctions.GameController.CurrentLevelName, "OLD= " + (this.currentSubtitleItem == null ? "-" : this.currentSubtitleItem.Key) + "  NEW= " + key, TestDataPositionType.VoiceoverQueued);
                            }
                        }
                    }
                    else
                    {
                        // With nothing playing, the given delay becomes the countdown; for
                        // example, a delay of 2 starts the clip two seconds of real time later.
                        this.nextSubDelay = delay;
                    }

                    if (this.currentSubtitleItem == null || this.currentSubtitleItem.Key != key)
                    {
                        this.incomingSubtitleQueue.Enqueue(new SubtitleQueueItem(key, keyAddedWhenEnds));
                    }
                }
                else
                {
                    // Clearing the delay stops a pending countdown from also starting a queued
                    // clip.
                    this.nextSubDelay = 0;
                    this.PlaySubtitlesNow(key, keyAddedWhenEnds, resetTime);
                }
                this.SaveState();
            }
        }

        private void PlaySubtitlesNow(string key, string keyAddedWhenEnds, bool resetTime)
        {
            // The key and end key are saved first, so a save taken during the clip lets
            // LoadAndApplyState resume it. EndCurrentClip clears the key again.
            ProfileManager.CurrentProfile.AddOrSetValueProgressKey(PROGRESS_KEY_CURRENT_SUB_KEY, key);
            ProfileManager.CurrentProfile.AddOrSetValueProgressKey(PROGRESS_KEY_KEY_ADDED_WHEN_ENDS, keyAddedWhenEnds);
            this.currentSubtitleItem = new SubtitleQueueItem(key, keyAddedWhenEnds);
            this.currentSubtitles = VoiceoverSubtitleManager.Get(key);
            Subtitle sub = this.currentSubtitles.GetFirst();
            // Times are reset only when the clip has a first subtitle and resetTime is set.
            // Otherwise the old currentSubtitlesTime stays, and PlayAudio seeks to it when it is
            // above zero.
            if (sub != null)
            {
                if (resetTime)
                {
                    this.currentSubtitlesTime = 0;
                    this.currentSubtitleTime = 0;
                }
                this.PlaySubtitle(sub);
            }
            this.PlayAudio(key);

            // Play the walkie-talkie connect sound for subtitles that are not announcements
            if (!this.gameController.PlayerHasRescueSpacesuit && !this.currentSubtitles.IsAnnouncement)
            {
                ISoundPlayer soundPlayer = SoundManager.PlaySound(Program.Assets.sndWalkieTalkieConnect, SoundManager.Core.ListenerPosition - new Vector3D(0, 0, 0), 0.05f, 0.05f);
                soundPlayer.PositionOnListener = true;
            }
        }

        /// <summary>
        /// Does nothing when the controller disables voiceovers. Otherwise it resumes the saved
        /// clip at the saved time, picking the subtitle for that time and seeking the audio to it.
        /// When no clip can be resumed, it calls OnPlayerDie to stop everything. It then rebuilds
        /// the queue from the indexed keys.
        /// </summary>
        public void LoadAndApplyState()
        {
            if (this.gameController.DontPlayVoiceovers)
            {
                return;
            }

            string key = ProfileManager.CurrentProfile.GetValueProgressKey(PROGRESS_KEY_CURRENT_SUB_KEY);

            if (!string.IsNullOrEmpty(key) && this.currentSubtitles == null && this.incomingSubtitleQueue.Count(queueItem => queueItem.Key != key) == 0)
            {
                this.currentSubtitlesTime = ProfileManager.CurrentProfile.GetValueProgressKeyFloat(PROGRESS_KEY_CURRENT_SUB_TIME);

                string keyAddedWhenEnds = ProfileManager.CurrentProfile.GetValueProgressKey(PROGRESS_KEY_KEY_ADDED_WHEN_ENDS);

                this.currentSubtitleItem = new SubtitleQueueItem(key, keyAddedWhenEnds);
                this.currentSubtitles = VoiceoverSubtitleManager.Get(key);
                Subtitle sub = this.currentSubtitles.GetAt(this.currentSubtitlesTime);

                this.PlaySubtitle(sub);

                this.PlayAudio(key);
            }
            else
            {
                this.OnPlayerDie();
            }

            //Load queue
            this.incomingSubtitleQueue.Clear();
            // The queue is rebuilt from the saved count; a length of 2 reads subtitle_key0 and
            // subtitle_key1. An entry is skipped when it is empty, when no clip resumed, when it
            // equals the current clip, or when the queue already holds a different key.
            this.nextSubDelay = ProfileManager.CurrentProfile.GetValueProgressKeyFloat(PROGRESS_KEY_DELAY);

            int incomingSubtitleQueueCount = ProfileManager.CurrentProfile.GetValueProgressKeyInt(PROGRESS_KEY_QUEUE_LENGTH);

            for (int i = 0; i < incomingSubtitleQueueCount; i++)
            {
                string newKey = ProfileManager.CurrentProfile.GetValueProgressKey(PROGRESS_KEY_CURRENT_SUB_KEY + ValueTypeStringConverter.ToStringInvariant(i));
                if (!string.IsNullOrEmpty(newKey) && this.currentSubtitles != null && !string.Equals(newKey, this.currentSubtitleItem.Key))
                {
                    if (this.incomingSubtitleQueue.Count(queueItem => queueItem.Key != newKey) == 0)
                    {
                        string keyAddedWhenEnds = ProfileManager.CurrentProfile.GetValueProgressKey(PROGRESS_KEY_KEY_ADDED_WHEN_ENDS + ValueTypeStringConverter.ToStringInvariant(i));

                        this.incomingSubtitleQueue.Enqueue(new SubtitleQueueItem(newKey, keyAddedWhenEnds));
                    }
                }
            }
            // A non-empty queue sets the delay to 0. Queued clips then start after the resumed
            // clip ends rather than from the saved countdown.
            if (this.incomingSubtitleQueue.Count > 0)
            {
                this.nextSubDelay = 0;
            }
        }

        /// <summary>
        /// The IsSaving flag makes a nested call return at once. The current key is not written
        /// here, because PlaySubtitlesNow and EndCurrentClip manage it.
        /// </summary>
        public void SaveState()
        {
            if (this.IsSaving)
            {
                return;
            }
            this.IsSaving = true;

            ProfileManager.CurrentProfile.AddOrSetValueProgressKey(PROGRESS_KEY_CURRENT_SUB_TIME, this.currentSubtitlesTime);
            
            int i = 0;
            // Entries are indexed from 0 in queue order. Entries above the new count stay in the
            // profile, but LoadAndApplyState reads only up to the saved length.
            foreach (SubtitleQueueItem queueItem in this.incomingSubtitleQueue)
            {
                ProfileManager.CurrentProfile.AddOrSetValueProgressKey(PROGRESS_KEY_CURRENT_SUB_KEY + ValueTypeStringConverter.ToStringInvariant(i), queueItem.Key);
                ProfileManager.CurrentProfile.AddOrSetValueProgressKey(PROGRESS_KEY_KEY_ADDED_WHEN_ENDS + ValueTypeStringConverter.ToStringInvariant(i), queueItem.ProgressKeyAddedWhenEnds);
                i++;
            }

            ProfileManager.CurrentProfile.AddOrSetValueProgressKey(PROGRESS_KEY_DELAY, this.nextSubDelay);
            ProfileManager.CurrentProfile.AddOrSetValueProgressKey(PROGRESS_KEY_QUEUE_LENGTH, this.incomingSubtitleQueue.Count);

            this.IsSaving = false;
        }

        public void MakeNotAddedToScene()
        {
            this.IsAdded = false;
        }

        /// <summary>
        /// Resets all playback state and the queue, and fades both players out over 0.2 s. The wet
        /// player's finished handler is removed, so the disconnect sound and player reset do not
        /// run.
        /// </summary>
        public void OnPlayerDie()
        {
            this.incomingSubtitleQueue.Clear();
            this.currentSubtitleItem = null;
            this.currentSubtitle = null;
            this.currentSubtitleDisplayedText = null;

            this.currentSubtitles = null;
            this.currentSubtitlesTime = 0;
            this.currentSubtitleTime = 0;

            if (this.soundPlayerWet != null)
            {
                this.soundPlayerWet.FadeOutAndRemove(0.2f);
                this.soundPlayerWet.ClearOnFinishedEvent();
            }
            if (this.soundPlayerDry != null)
            {
                this.soundPlayerDry.FadeOutAndRemove(0.2f);
            }
        }

        private void PlaySubtitle(Subtitle sub)
        {
            // Plays the connect sound when an announcement moves from a non-end subtitle to an end
            // subtitle, unless the player has the rescue spacesuit.
            if (!this.gameController.PlayerHasRescueSpacesuit && this.currentSubtitles.IsAnnouncement && this.currentSubtitle != null && !this.currentSubtitle.IsAnnouncementEnd && sub.IsAnnouncementEnd)
            {
                ISoundPlayer soundPlayer = SoundManager.PlaySound(Program.Assets.sndWalkieTalkieConnect, SoundManager.Core.ListenerPosition - new Vector3D(0, 0, 0), 0.05f, 0.05f);
                soundPlayer.PositionOnListener = true;
            }

            // Non-announcement clips count as voiceover from the start; announcements count only
            // once an end subtitle is shown.
            this.IsPlayingVoiceover = !this.currentSubtitles.IsAnnouncement || (sub != null && sub.IsAnnouncementEnd);

            this.currentSubtitle = sub;

            if (sub != null)
            {
                this.currentSubtitleDisplayedText = this.GetAutoNewLinedSubtitleText(sub);
            }

            // The clip time is saved at each subtitle change, so a load resumes near the last
            // change.
            ProfileManager.CurrentProfile.AddOrSetValueProgressKey(PROGRESS_KEY_CURRENT_SUB_TIME, this.currentSubtitlesTime);
        }

        private void PlayAudio(string key)
        {
            // Still-playing players from an earlier clip fade over 0.2 s. The wet one loses its
            // finished handler so it cannot null the new players when it stops.
            if (this.soundPlayerWet != null && !this.soundPlayerWet.IsRemoved && this.soundPlayerWet.IsPlaying)
            {
                this.soundPlayerWet.FadeOutAndRemove(0.2f);
                this.soundPlayerWet.ClearOnFinishedEvent();
            }
            if (this.soundPlayerDry != null && !this.soundPlayerDry.IsRemoved && this.soundPlayerDry.IsPlaying)
            {
                this.soundPlayerDry.FadeOutAndRemove(0.2f);
            }

            // Audio is looked up by the same key as the subtitles. With no sound, no player is
            // created and the disconnect flag keeps its earlier value.
            ISound sound = SoundManager.Get(key);
            if (sound != null)
            {
                // Non-announcements always end with the disconnect sound; announcements do only
                // when they ask for it.
                this.playEndWalkieTalkieFx = this.currentSubtitles != null && (!this.currentSubtitles.IsAnnouncement || this.currentSubtitles.IsAnnouncementPlayEndWalkieTalkieFx);
                this.soundPlayerWet = SoundManager.PlaySound(sound);
                // Only the wet player's finish is handled, and the handler also resets the dry
                // player.
                this.soundPlayerWet.OnFinishedPlaying += this.soundPlayerDry_OnFinishedPlaying;
                this.soundPlayerDry = SoundManager.PlaySound(sound);
                this.soundPlayerDry.Is3D = false;
                this.SetSoundPlayerWetDryLevels();

                this.soundPlayerWet.Position = SoundManager.Core.ListenerPosition - new Vector3D(0, 0, -2000);
                // A positive time, from a load or a start without reset, seeks both players so
                // they stay aligned with the subtitles.
                if (this.currentSubtitlesTime > 0)
                {
                    this.soundPlayerWet.PlaybackPositionInSeconds = this.currentSubtitlesTime;
                    this.soundPlayerDry.PlaybackPositionInSeconds = this.currentSubtitlesTime;
                }
            }
        }

        /// <summary>
        /// Base volume comes from the sound's default play config. An announcement before its end
        /// subtitle plays wet only, at full volume, with dry at 0. Otherwise the controller's
        /// reverb levels scale it, so volume 0.8 with wet 0.5 and dry 0.25 gives 0.4 and 0.2.
        /// </summary>
        private void SetSoundPlayerWetDryLevels()
        {
            if (this.currentSubtitles != null)
            {
                float volume = this.soundPlayerWet.Sound.DefaultSoundPlayConfig.Volume;
                this.soundPlayerWet.Volume = volume * ((this.currentSubtitles.IsAnnouncement && (this.currentSubtitle == null || !this.currentSubtitle.IsAnnouncementEnd)) ? 1 : this.gameController.VoiceReverbWet);
                this.soundPlayerDry.Volume = volume * ((this.currentSubtitles.IsAnnouncement && (this.currentSubtitle == null || !this.currentSubtitle.IsAnnouncementEnd)) ? 0 : this.gameController.VoiceReverbDry);
            }
        }

        /// <summary>
        /// Runs when the wet player finishes. It plays the disconnect sound if flagged and the
        /// rescue spacesuit is absent. It then drops both players, so Update stops measuring volume
        /// and a clip without subtitles ends on the next frame.
        /// </summary>
        private void soundPlayerDry_OnFinishedPlaying()
        {
            if (!this.gameController.PlayerHasRescueSpacesuit && this.playEndWalkieTalkieFx)
            {
                ISoundPlayer soundPlayer = SoundManager.PlaySound(Program.Assets.sndWalkieTalkieDisconnect, SoundManager.Core.ListenerPosition - new Vector3D(0, 0, 0), 0.05f, 0.05f);
                soundPlayer.PositionOnListener = true;
            }
            this.IsPlayingVoiceover = false;
            this.soundPlayerDry.ClearOnFinishedEvent();
            this.soundPlayerWet = null;
            this.soundPlayerDry = null;
            this.CurrentVolume = 0;
        }

        /// <summary>
        /// Wraps the subtitle text with this font to a maximum width of 1600.
        /// </summary>
        private string GetAutoNewLinedSubtitleText(Subtitle sub)
        {
            float maxWidth = 1600;

            string text = StringHelper.GetAutoNewLinedText(this.font, sub.Text, maxWidth);

            return text;
        }
    }
}
