/*
 * Runs a singleplayer level from construction until it hands off to the next one. The constructor
 * finds the room's map index and name, builds the HUDs, cursor and camera, and either creates a
 * subtitle HUD or reuses the one carried in the spawn info. OnLevelStart initialises scene
 * entities, links triggers to triggable groups by name, spawns the player at a door or a saved
 * position, and starts the fade-in. Each Update drives the fade, post-processing, game and sound
 * speed, the 3D audio listener, low-pass mastering and rumble. Once a fade-out completes, Update
 * calls OnLevelEnd, which passes the spawn info and subtitle HUD to a new GameLevelStarter. The
 * blurFadeValue and fadeState fields are shared by Update, FadeOut and OnReturnFromPause.
 */
using System;
using System.Collections.Generic;
using AdvanceMath;
using TrueEngine = TE;

namespace TheSwapper
{
    /// <summary>
    /// This class controls level flow in singleplayer. It is responsible for correctly adding entities to the correct
    /// scene and other things.
    /// </summary>
    [TrueEngine.Editable("LevelHeaderSp", UserAddable = false)]
    public class GameControllerSingleplayer : GameControllerBaseImpl, TrueEngine.IProgressChangeProvider
    {
        #region Fields

        /// <summary>
        /// Progress key added by OnCloneCreate. OnLevelStart reads whether the profile already has
        /// it, and the key is only added when it was not there at level start.
        /// </summary>
        public const string PROGRESS_KEY_FIRST_CLONE_CREATED = "first_clone_created";
        /// <summary>
        /// Progress key added by OnCharacterTeleport on a swap. It follows the same rule: it is
        /// only added when the profile lacked it at level start.
        /// </summary>
        public const string PROGRESS_KEY_FIRST_SWAP_PERFORMED = "first_swap";
        /// <summary>
        /// Shared fade phase. FadingIn lowers blurFadeValue until it reaches 0 and then becomes
        /// FadedIn. FadeOut sets FadedOut at once, and Update ends the level once blurFadeValue is
        /// back at exactly 1 in that state.
        /// </summary>
        private TrueEngine.FadeState fadeState;
        /// <summary>
        /// Black vignette built in the constructor. OnLevelStart sets its FadeAlphaAddition2 to 1,
        /// and Update lowers it to 0 at levelStartAlphaFadeInTimeStep per real second.
        /// </summary>
        public VignetteHud vignetteFader;
        private readonly TrueEngine.ColorF fadeColor = TrueEngine.ColorF.Black;
        private readonly float fadeOutTimeDeath = 2.5f;
        /// <summary>
        /// Per-second rate for the vignette's extra alpha. OnLevelStart copies it from
        /// blurFadeInTimeStep, so a FadeInTime of 2 gives 0.5 per second and the addition falls
        /// from 1 to 0 in about 2 real seconds.
        /// </summary>
        private float levelStartAlphaFadeInTimeStep;
        /// <summary>
        /// Reciprocal of the fade-in duration. Update subtracts it per real second from
        /// blurFadeValue while fading in.
        /// </summary>
        private float blurFadeInTimeStep;
        /// <summary>
        /// Reciprocal of the most recent fade-out time, set by FadeOut, OnLevelStart and
        /// OnReturnFromPause.
        /// </summary>
        private float blurFadeOutTimeStep;
        /// <summary>
        /// 1 means fully faded and blurred, 0 means clear. It starts at 1 so a level opens faded,
        /// and FadeValue reports 1 minus this value.
        /// </summary>
        private float blurFadeValue = 1f;
        /// <summary>
        /// Eases toward 1 while a respawn delay exists. It drives desaturation, the bloom
        /// threshold, blur and the fall of GameplayHudAlpha after death.
        /// </summary>
        private float grayscaleAmount;
        /// <summary>
        /// Set by the interpolator in IncreaseCloneCounterVisiblityTemporarily to the sine of a
        /// value running up to π. Update then eases cloneCountHudAlpha toward the sine of this
        /// target.
        /// </summary>
        private float cloneCountHudAlphaTarget;
        /// <summary>
        /// Extra alpha for the clone counter. Draw adds it to the character HUD alpha, so the
        /// counter shows briefly even when the HUD is hidden.
        /// </summary>
        private float cloneCountHudAlpha;
        /// <summary>
        /// Running flash interpolator, or null. It is replaced on each new flash and cleared in its
        /// completion callback.
        /// </summary>
        private TrueEngine.Interpolator cloneCountHudAlphaInterpolator;
        /// <summary>
        /// Clone indicator icon. Draw draws it once per available clone.
        /// </summary>
        private readonly TrueEngine.ITexture texCharacterIndicator = TrueEngine.GraphicsManager.GetTexture("clone_visualizer");
        public WorldSpaceHud worldSpaceHud;
        public PdaHud pdaHud;
        /// <summary>
        /// Copied each Update into the mastering settings' watcher intensity.
        /// </summary>
        public float audioWatcherFXIntensity;
        /// <summary>
        /// Vacuum breathing stream. It is only created in OnLevelStart when StartVacuum is set.
        /// Update keeps it at the player's head, and it is faded out on death and at level end.
        /// </summary>
        protected TrueEngine.ISoundPlayer sndplayerVacuum;
        /// <summary>
        /// 0 keeps the audio listener at the player's head, 1 moves it to the camera's XY position.
        /// It eases at rate 1 toward IsCutsceneAudioListenerEnabled.
        /// </summary>
        private float cutsceneAudioListenerPositionInterpolation;
        /// <summary>
        /// Blend from oldSelfCharacterPosition to the player's head for the audio listener.
        /// OnCharacterTeleport resets it to 0, and Update eases it back to 1 at rate 10.
        /// </summary>
        private float oldNewAudioPositionInterpolation = 1f;
        private float time = 0.25f;
        /// <summary>
        /// Characters tracked by this controller: the player, clones and NPCs. Aim assist measures
        /// cursor distance to them, and CharacterEntities returns this same list instance.
        /// </summary>
        private readonly List<ICharacterControllable> characterEntities = new List<ICharacterControllable>();
        private bool isFirstCloneCreated;
        private bool isFirstSwapPerformed;
        /// <summary>
        /// True from Pause until the delayed switch to the pause scene runs. While it is set,
        /// Update neither blacks out nor ends the level.
        /// </summary>
        private bool goingToPauseMenu;
        /// <summary>
        /// Counts Update calls after a completed fade-out. The level ends on the call that finds it
        /// at 1, which is the second such frame.
        /// </summary>
        private int framesLevelEnded;
        private TrueEngine.Interpolator fadeInterpolator;
        /// <summary>
        /// Non-null once a death with restart has been registered. It switches Update to grayscale
        /// and fixed-speed handling, and it blocks Pause.
        /// </summary>
        protected TrueEngine.Delay delayRespawn;
        /// <summary>
        /// Movement state handed in by the previous level. SpawnPlayerAt applies it to the new
        /// player when it is not null.
        /// </summary>
        private readonly CharacterMovementState movementState;
        /// <summary>
        /// Listener position captured at teleport, with Z set to 0. The audio listener glides from
        /// here to the new head position.
        /// </summary>
        private Vector3D oldSelfCharacterPosition;
        /// <summary>
        /// Raised by OnLevelStart so the next Update applies the skybox texture once.
        /// </summary>
        private bool setSky;
        /// <summary>
        /// True only when the constructor created a fresh subtitle HUD. OnLevelStart then loads its
        /// saved state, while a reused HUD keeps its live state.
        /// </summary>
        private readonly bool subtitleHudIsNew;

        #endregion


        #region Constructors

        /// <summary>
        /// A retrying spawn info is consumed here. Its door and position spawn are cleared so
        /// OnLevelStart uses the door with DoorId 0, and retryingPuzzle is remembered so Restart
        /// can mark the next spawn as retrying again.
        /// </summary>
        public GameControllerSingleplayer(TrueEngine.PlayerSpawnInfo spawnInfo,
            CharacterMovementState movementState)
        {
            if (TrueEngine.PrivateConfig.DebugModeEnabled)
            {
                new DebugHud();
            }

            if (spawnInfo != null && spawnInfo.Retrying)
            {
                spawnInfo.Retrying = false;
                spawnInfo.UseSpawnPosition = false;
                spawnInfo.SpawnDoorId = 0;
                retryingPuzzle = true;
            }

            this.movementState = movementState;
            this.spawnInfo = spawnInfo;
            // -1 stays when no map draw entry matches the level name, or when the matching room is
            // marked as unavailable in the map.
            CurrentRoomId = -1;
            if (spawnInfo != null)
            {
                CurrentLevelName = spawnInfo.CurrentLevelName;

                // Scans the map draw list for the first entry whose RoomKey equals the level name.
                // Its index becomes CurrentRoomId, and the room name is translated only when that
                // entry has a name key.
                var drawList = TrueEngine.WorldManager.GetMapDrawList();
                int count = drawList.Count;
                for (int i = 0; i < count; i++)
                {
                    TrueEngine.MapRoomRenderData data = drawList[i];
                    if (string.Equals(data.RoomKey, CurrentLevelName))
                    {
                        if (data.RoomIsNotAvailableInMap)
                        {
                            break;
                        }
                        CurrentRoomId = i;
                        if (data.RoomNameKey == null)
                        {
                            break;
                        }
                        CurrentRoomName = TrueEngine.TranslationManager.Get(data.RoomNameKey);
                        break;
                    }
                }
            }

            staticMeshHandler = new TrueEngine.LevelStaticMeshHandler();

            vignetteFader = new VignetteHud(1.05f, fadeColor);

            TrueEngine.GraphicsManager.Camera.Angle = new Vector3D();

            RenderMoment = TrueEngine.RenderMoment.Foreground;

            worldSpaceHud = new WorldSpaceHud(this);
            pdaHud = new PdaHud(this);

            // Without spawn info no subtitle HUD is set. A carried HUD is reset to not-added and
            // then added to the current scene, so subtitle playback continues across levels.
            if (spawnInfo != null)
            {
                if (spawnInfo.SubtitleHudIntance == null)
                {
                    TrueEngine.ITextStyle subtitleStyle = Program.Assets.fontDefaultSubtitles;
                    subtitleHud = new VoiceoverSubtitleHud(subtitleStyle, this);
                    subtitleHudIsNew = true;
                }
                else
                {
                    subtitleHud = (VoiceoverSubtitleHud)spawnInfo.SubtitleHudIntance;
                    subtitleHud.MakeNotAddedToScene();
                    TrueEngine.SceneManager.CurrentScene.AddEntity(subtitleHud);
                }
            }

            // Voiceover volume starts at 0. FadeOut later reads this group's volume as the base
            // for its own ramp.
            TrueEngine.SoundManager.Core.SetGroupVolume(TrueEngine.SoundPlayerGroup.Voiceover, 0f);
            SetMusicBasedOnCloneNumber();

            oxygenNeededHud = new OxygenNeededHud(this);
            radiationHud = new RadiationHud(this);
            new SuicideHud(this);

            // The camera controller is also published as the global morphable camera.
            cursor = new GameCursor(this);
            camera = new CameraController(this);
            TrueEngine.Globals.morphableCamera = camera;
        }

        #endregion


        /// <summary>
        /// 0 while fully faded or blurred, 1 when clear.
        /// </summary>
        public override float FadeValue
        {
            get { return (1f - blurFadeValue); }
        }


        #region Public Methods

        /// <summary>
        /// Each call first checks for level end, then reapplies visual settings from the level's
        /// Start values, updates aim assist, death polling, game and sound speed, listener, filters
        /// and rumble, and calls base.Update last.
        /// </summary>
        public override void Update(float deltaTime, float realDeltaTime)
        {
            // Level end needs both FadedOut and blurFadeValue at exactly 1, which only the FadeOut
            // completion callback sets. On death, unsaved progress keys, physics subscriptions,
            // sounds and music are cleared first. This frame returns before base.Update.
            if (blurFadeValue == 1f && fadeState == TrueEngine.FadeState.FadedOut)
            {
                if (!goingToPauseMenu)
                {
                    TrueEngine.GraphicsManager.Renderer.BlackOutEnabled = true;
                    if (framesLevelEnded == 1)
                    {
                        if (spawnInfo.IsDead)
                        {
                            TrueEngine.ProfileManager.CurrentProfile.TrashNonSavedProgressKeys();
                            TrueEngine.PhysicsManager.Core.ClearAllEventSubscriptions();
                            TrueEngine.SoundManager.Core.RemoveStreamedSoundPlayers(true);
                            TrueEngine.SoundManager.RemoveNonStreamedSoundPlayers(true, false, true, true);
                            TrueEngine.MusicManager.Reset();
                        }
                        OnLevelEnd();
                        return;
                    }
                }
                framesLevelEnded++;
            }

            // The skybox is applied in the first Update rather than at start. An empty key selects
            // the "empty" texture.
            if (setSky)
            {
                if (SkyImageKey != "")
                {
                    TrueEngine.GraphicsManager.Renderer.SkyBoxTexture = TrueEngine.GraphicsManager.GetTexture(SkyImageKey);
                }
                else
                {
                    TrueEngine.GraphicsManager.Renderer.SkyBoxTexture = TrueEngine.GraphicsManager.GetTexture("empty");
                }
                setSky = false;
            }

            // Keeps the vignette's extra alpha from going below 0 after the last step overshoots.
            if (vignetteFader.FadeAlphaAddition2 > 0f)
            {
                vignetteFader.FadeAlphaAddition2 -= levelStartAlphaFadeInTimeStep * realDeltaTime;
            }
            else
            {
                vignetteFader.FadeAlphaAddition2 = 0f;
            }

            // Example: with a step of 0.5 and realDeltaTime 0.016, the value drops 0.008 per frame
            // and reaches 0 in about 125 frames. It is then clamped and marked FadedIn.
            if (fadeState == TrueEngine.FadeState.FadingIn && blurFadeValue > 0f)
            {
                blurFadeValue -= blurFadeInTimeStep * realDeltaTime;
                if (blurFadeValue < 0f)
                {
                    blurFadeValue = 0f;
                    fadeState = TrueEngine.FadeState.FadedIn;
                }
            }

            // After death, grayscale eases toward 1 at rate 0.333. Bloom threshold moves toward
            // 0.3 over half of that range, and saturation moves toward 0.
            if (delayRespawn == null)
            {
                TrueEngine.GraphicsManager.Renderer.PostFxBloomThreshold = StartPostFxBloomThreshold;
                TrueEngine.GraphicsManager.Renderer.PostFxSaturation = StartPostFxSaturation *
                    PostFxSaturationFinalMultiplier;
            }
            else
            {
                grayscaleAmount = TrueEngine.Matf.InterpolateTowardsValue(grayscaleAmount, 1f, realDeltaTime, 0.333f);
                TrueEngine.GraphicsManager.Renderer.PostFxBloomThreshold =
                    TrueEngine.Matf.CosineInterpolate(StartPostFxBloomThreshold, 0.3f, grayscaleAmount * 0.5f);
                TrueEngine.GraphicsManager.Renderer.PostFxSaturation =
                    TrueEngine.Matf.CosineInterpolate(StartPostFxSaturation *
                        PostFxSaturationFinalMultiplier, 0, Math.Min(1f, grayscaleAmount));
            }

            // The gameplay HUD is gone once grayscale reaches 0.25. For example, grayscale 0.1
            // gives an alpha of 0.6.
            GameplayHudAlpha = Math.Max(0f, 1f - (grayscaleAmount * 4f));

            float extraBlurFade = TrueEngine.Matf.ClampToZeroOneRange(ExtraBlurriness.Value);

            // These renderer values are rewritten from the Start fields every frame, so any other
            // write to them lasts at most until the next Update.
            TrueEngine.GraphicsManager.Renderer.SunColor = StartSunColor;
            TrueEngine.GraphicsManager.Renderer.SunPosition = StartSunPosition;
            TrueEngine.GraphicsManager.Renderer.SunRadius = StartSunRadius;
            TrueEngine.GraphicsManager.Renderer.PostFxInBlackRed = StartPostFxRedIB;
            TrueEngine.GraphicsManager.Renderer.PostFxInWhiteRed = StartPostFxRedIW;
            TrueEngine.GraphicsManager.Renderer.PostFxInBlackGreen = StartPostFxGreenIB;
            TrueEngine.GraphicsManager.Renderer.PostFxInWhiteGreen = StartPostFxGreenIW;
            TrueEngine.GraphicsManager.Renderer.PostFxInBlackBlue = StartPostFxBlueIB;
            TrueEngine.GraphicsManager.Renderer.PostFxInWhiteBlue = StartPostFxBlueIW;
            TrueEngine.GraphicsManager.Renderer.PostFxBlurDepthOfField = StartPostFxBlurDOF + postFxBlurDOFModifier;
            TrueEngine.GraphicsManager.Renderer.PostFxBlurFocalPlaneZ = StartPostFxBlurFocalPoint;
            // Fade, extra blur and grayscale are summed and clamped to 0..1, and the result picks
            // a spread between the configured one and 1. A full fade-out therefore gives spread 1.
            TrueEngine.GraphicsManager.Renderer.PostFxBlurSpread = TrueEngine.Matf.CosineInterpolate(
                StartPostFxBlurSpread + postFxBlurSpreadModifier, 1, TrueEngine.Matf.ClampToZeroOneRange(
                    (blurFadeValue + extraBlurFade + grayscaleAmount)));
            TrueEngine.GraphicsManager.Renderer.PostFxBlurInfinity = StartPostFxBlurInfinity;
            TrueEngine.GraphicsManager.Renderer.PostFxBlurExtraBlurriness = Math.Max(grayscaleAmount, blurFadeValue) + extraBlurFade;
            TrueEngine.GraphicsManager.Renderer.PostFxLightshaftType = StartPostFXLightshaftType;
            TrueEngine.GraphicsManager.Renderer.PostFxLightshaftsEnabled = StartPostFxLightshaftsEnabled;
            TrueEngine.GraphicsManager.Renderer.PostFxLightshaftDecay = StartPostFxLightshaftDecay;
            TrueEngine.GraphicsManager.Renderer.PostFxLightshaftDensity = StartPostFxLightshaftDensity;
            TrueEngine.GraphicsManager.Renderer.PostFxLightshaftExposure = StartPostFxLightshaftExposure;

            const float blueIWconst = 0f;

            // The sum works out to the larger of the base glitch and the PDA term, with the PDA
            // term capped at base plus 1. For example, GlitchFxAmount 1000 gives 0.4; with a base
            // of 0.1 the clamped term is 0.3 and the sum 0.4, while a base above 0.4 is kept as it
            // is.
            TrueEngine.GraphicsManager.Renderer.PostFxGlitchAmount =
                (PostFxGlitchAmount.Value + TrueEngine.Matf.ClampToZeroOneRange(blueIWconst *
                0.001f + pdaHud.GlitchFxAmount * 0.0004f - PostFxGlitchAmount.Value))
                * PostFxGlitchAmountFinalMultiplier;
            TrueEngine.GraphicsManager.Renderer.PostFxNoiseAmount = PostFxNoiseFinalBlendAmount;

            TrueEngine.GraphicsManager.Camera.NearPlaneZ = ZNear;
            TrueEngine.GraphicsManager.Camera.FarPlaneZ = ZFar;

            const float hudAlphaFadeSpeed = 5f;

            // Character HUD alphas are capped by how clear the screen is, so they stay hidden
            // during fades.
            finalHudCharacterAlpha = Math.Min(hudCharacterAlpha, 1f - blurFadeValue);
            finalHudCharacterLineAlpha = Math.Min(hudCharacterLineAlpha, 1f - blurFadeValue);

            // Calculate character counter alpha
            cloneCountHudAlpha = TrueEngine.Matf.InterpolateTowardsValue(
                cloneCountHudAlpha, (float)Math.Sin(cloneCountHudAlphaTarget), realDeltaTime, hudAlphaFadeSpeed);

            // Update mouse speed for gamepad controllers (slows the speed down when near other characters)
            if (TrueEngine.GamepadInputManager.IsAnyGamepadConnected &&
                TrueEngine.ProfileManager.CurrentProfile.Pad_AimAssist && oneMinusPdaAlpha > 0.9f)
            {
                // Aim assist finds the closest tracked character to the cursor, other than the
                // player. Within 600 units, the cursor speed eases toward a cosine blend running
                // from 0.75 at 100 units up to 1 at 600. Otherwise it eases back to 1.
                float smallestDist = float.MaxValue;
                const float afterDist = 100f;
                const float startDist = 600f;
                float mouseDist;
                foreach (var entity in characterEntities)
                {
                    if (!ReferenceEquals(entity, playerCharacter))
                    {
                        mouseDist = (mouse.WorldPosition - entity.Position).Magnitude;
                        if (mouseDist < smallestDist)
                        {
                            smallestDist = mouseDist;
                        }
                    }
                }
                if (smallestDist < startDist)
                {
                    input.GamepadSettings.CursorSpeedMultiplier = TrueEngine.Matf.InterpolateTowardsValue(
                        input.GamepadSettings.CursorSpeedMultiplier,
                        TrueEngine.Matf.CosineInterpolate(0.75f, 1f,
                            TrueEngine.Matf.MinMaxNormalize(smallestDist, afterDist, startDist)), realDeltaTime, 12f);
                }
                else
                {
                    input.GamepadSettings.CursorSpeedMultiplier = TrueEngine.Matf.InterpolateTowardsValue(
                        input.GamepadSettings.CursorSpeedMultiplier, 1f, realDeltaTime, 12f);
                }
            }
            else if (input.GamepadSettings != null)
            {
                input.GamepadSettings.CursorSpeedMultiplier = 1f;
            }

            // Death is found by polling IsAlive each frame. Once spawnInfo.IsDead is set,
            // OnPlayerDie returns at once.
            if (playerCharacter != null && !playerCharacter.IsAlive && !TrueEngine.Globals.inEditor)
            {
                OnPlayerDie();
            }

            {
                #region Set Game & Sound Speed

                // Target speed is 0.05 while the spawn trigger is held and slow motion is usable,
                // or in recording mode with F10 held, and 1 after death. It is then scaled by the
                // vacuum factor, capped by forced slow motion and scaled by the speed multipliers.
                // For example, holding the trigger in vacuum gives 0.05 × 0.65 = 0.0325.
                const float slowmotionSpeed = 0.05f;

                float speed;

                if (delayRespawn == null)
                {
                    speed = (spawnTriggerIsDown && IsSlowmotionUsable ||
                        TrueEngine.ProfileManager.CurrentProfile.RecordingModeEnabled
                        && keyboard.IsDown(TrueEngine.Key.F10) ? slowmotionSpeed : 1f);
                }
                else
                {
                    speed = 1f;
                }

                speed *= (StartVacuum ? GAME_SPEED_IN_VACUUM : 1f);

                if (ForceSlowmotion)
                {
                    // A zero ForcedSlowmotionSpeed falls back to 0.0005.
                    float gSpeed = ForcedSlowmotionSpeed != 0 ? ForcedSlowmotionSpeed : GetForcedSlowmotionSpd();
                    speed = Math.Min(gSpeed, speed);
                }

                speed *= GameSpeedMultiplier * GameSpeed.Value;
                speed = Math.Max(0f, speed);
                float gameSpeedDiffToGameSpeed = (speed - TrueEngine.GameStateController.GameSpeed);

                // Speed moves toward the target in proportion to the gap. The rate is 8 after
                // death, 12 when slowing down and 3 when speeding up, so slow motion starts faster
                // than it ends. For example, a gap of -0.95 at dt 0.016 moves the speed by about
                // -0.18 per frame.
                if (delayRespawn != null)
                {
                    TrueEngine.GameStateController.GameSpeed += 8f * realDeltaTime * gameSpeedDiffToGameSpeed;
                }
                else if (ForceSlowmotion)
                {
                    TrueEngine.GameStateController.GameSpeed = TrueEngine.Matf.InterpolateTowardsValue(
                        TrueEngine.GameStateController.GameSpeed, speed, 
                        ForcedSlowmotionInterpolationSpeed != 0 ? ForcedSlowmotionInterpolationSpeed : 24f,
                        realDeltaTime);
                }
                else if (gameSpeedDiffToGameSpeed < 0)
                {
                    TrueEngine.GameStateController.GameSpeed += 12f * realDeltaTime * gameSpeedDiffToGameSpeed;
                }
                else
                {
                    TrueEngine.GameStateController.GameSpeed += 3f * realDeltaTime * gameSpeedDiffToGameSpeed;
                }

                // A proportional step can overshoot below zero when 12 × dt is above 1, so the
                // speed is clamped.
                TrueEngine.GameStateController.GameSpeed = Math.Max(0f, TrueEngine.GameStateController.GameSpeed);

                // Gravity is restored from StartGravity every frame.
                TrueEngine.PhysicsManager.Core.Gravity = StartGravity;
                currentGravityVec = StartGravity;
                float mgs = TrueEngine.GameStateController.GameSpeed;

                // Each clone in use lowers the effect playback speed by 0.095. For example, 3
                // clones with 1 available gives 1 - 2 × 0.095 = 0.81. The playback speed eases
                // toward that value at one unit of gap per real second.
                float countedVolumeFactor = 1f - (maxNumberOfClones - numberOfClonesAvailable) * 0.095f;
                float currentSfxSlowmo =
                    TrueEngine.SoundManager.Core.GetGroupPlaybackSpeed(TrueEngine.SoundPlayerGroup.Music);
                gameSpeedDiffToGameSpeed = (countedVolumeFactor - currentSfxSlowmo);
                float sfxSlowmo = currentSfxSlowmo + gameSpeedDiffToGameSpeed * realDeltaTime;
                // Voiceover playback follows the current game speed directly.
                TrueEngine.SoundManager.Core.SetGroupPlaybackSpeed(TrueEngine.SoundPlayerGroup.Voiceover, mgs);
                TrueEngine.SoundManager.Core.SetGroupPlaybackSpeed(TrueEngine.SoundPlayerGroup.Effect, sfxSlowmo);

                #endregion

                #region Camera Sound Listening Position For 3D Sounds

                if (playerCharacter != null)
                {
                    // Listener depth keeps only the negative part of camera Z + 1480, times 0.3,
                    // clamped to -600..0. A camera Z of -2000 gives -156, while -1000 gives 0.
                    float z = TrueEngine.GraphicsManager.Camera.Position.Z + 1480f;
                    z = Math.Min(0f, z) * 0.3f;
                    z = TrueEngine.Matf.ClampToRange(z, -600f, 0f);

                    // The listener position starts from the teleport-origin-to-head blend and is
                    // then blended toward the camera XY for cutscenes.
                    Vector3D pos =
                        TrueEngine.Matf.CosineInterpolate(oldSelfCharacterPosition, playerCharacter.HeadPosition,
                        oldNewAudioPositionInterpolation);
                    pos.Z += z;
                    cutsceneAudioListenerPositionInterpolation = TrueEngine.Matf.InterpolateTowardsValue(
                        cutsceneAudioListenerPositionInterpolation, IsCutsceneAudioListenerEnabled ? 1 : 0,
                        realDeltaTime, 1f);
                    TrueEngine.SoundManager.Core.ListenerPosition =
                        TrueEngine.Matf.CosineInterpolate(pos,
                        new Vector3D(TrueEngine.GraphicsManager.Camera.Position.X,
                        TrueEngine.GraphicsManager.Camera.Position.Y, z),
                        cutsceneAudioListenerPositionInterpolation);

                    oldNewAudioPositionInterpolation = TrueEngine.Matf.InterpolateTowardsValue(
                        oldNewAudioPositionInterpolation, 1, realDeltaTime, 10f);

                    // Listener velocity is the head's movement per frame divided by deltaTime,
                    // scaled by 1.5.
                    Vector3D vel = playerCharacter.HeadPosition - playerCharacter.HeadPositionPrev;
                    vel.X = vel.X / deltaTime;
                    vel.Y = vel.Y / deltaTime;
                    vel.Z = vel.Z / deltaTime;

                    TrueEngine.SoundManager.Core.ListenerVelocity = vel * 1.5f;
                }
                else
                {
                    // Without a player the listener sits at the camera.
                    TrueEngine.SoundManager.Core.ListenerPosition = TrueEngine.GraphicsManager.Camera.Position;
                }

                if (playerCharacter != null && sndplayerVacuum != null)
                {
                    sndplayerVacuum.Position = playerCharacter.HeadPosition;
                }
                // Only the camera's Z angle orients the listener.
                TrueEngine.SoundManager.Core.ListenerOrientation = 
                    new Vector3D(0, 0, TrueEngine.GraphicsManager.Camera.Angle.Z);

                #endregion

                #region Sound Effects

                // Low-pass targets: tractor beam gives resonance 1.5 and cutoff 850, vacuum gives
                // 1.3 and 150, and semi-vacuum, checked last, overrides both with 1 and 300.
                // Otherwise they are 1 and 22000. Wind speeds the easing rate to 20 from 0.2, and
                // semi-vacuum uses rate 2 for the cutoff.
                bool isTractorBeaming = playerCharacter != null && playerCharacter.IsInTractorBeam;

                bool wind = isTractorBeaming || StartVacuum;

                float resonance = TrueEngine.SoundManager.Core.SoundMasteringSettings.FMOD_DSP_LOWPASS_RESONANCE;
                float target = (isTractorBeaming ? 1.5f : 1f);

                if (StartVacuum)
                {
                    target = 1.3f;
                }
                if (StartSemiVacuum)
                {
                    target = 1f;
                }

                TrueEngine.SoundManager.Core.SoundMasteringSettings.FMOD_DSP_LOWPASS_RESONANCE =
                    TrueEngine.Matf.InterpolateTowardsValue(resonance, target, realDeltaTime, wind ? 20f : 0.2f);
                float cutoff = TrueEngine.SoundManager.Core.SoundMasteringSettings.FMOD_DSP_LOWPASS_CUTOFF;
                target = (isTractorBeaming ? 850 : 22000);

                if (StartVacuum)
                {
                    target = 150f;
                }
                if (StartSemiVacuum)
                {
                    target = 300f;
                }

                TrueEngine.SoundManager.Core.SoundMasteringSettings.FMOD_DSP_LOWPASS_CUTOFF =
                    TrueEngine.Matf.InterpolateTowardsValue(cutoff, target, realDeltaTime, StartSemiVacuum ? 2f : wind ? 20f : 0.2f);
                TrueEngine.SoundManager.Core.SoundMasteringSettings.FMOD_DSP_WATCHER_INTENSITY = audioWatcherFXIntensity;
                // The settings are assigned back to the property so that its setter runs with the
                // modified fields.
                TrueEngine.SoundManager.Core.SoundMasteringSettings =
                    TrueEngine.SoundManager.Core.SoundMasteringSettings;

                #endregion

                time += realDeltaTime;

                #region Update Gamepad Rumble

                // Camera shake drives rumble at a third of its strength. A shake sum of 0.9 gives
                // 0.297, which is dropped when a positive threshold such as 0.4 exceeds it.
                float baseRumble = 0f;
                float pReticleMovement =
                    camera.CamShakePositionAmount +
                    camera.CamShakeRotationAmount;
                const float pReticleMovementTheshold = 0.33f;
                pReticleMovement *= pReticleMovementTheshold;

                if (GamepadScreenshakeRumbleThreshold > 0 && GamepadScreenshakeRumbleThreshold > pReticleMovement)
                {
                    pReticleMovement = 0f;
                }

                input.GamepadRumbler.BaseRumble = baseRumble + (isTractorBeaming ?
                    (0f
                    * (1 - blurFadeValue) * (1 - blurFadeValue) * 1f) : 0) + pReticleMovement;

                input.GamepadRumbler.Update(realDeltaTime);

                #endregion

                // Clears the global menu flag each gameplay frame.
                TrueEngine.Globals.inMenu = false;

                if (keyboard.IsJustPressed(Program.Assets.KeyPause))
                {
                    Pause();
                }

                // Play time is counted in real seconds, so it is not slowed by slow motion.
                TrueEngine.ProfileManager.CurrentProfile.TimeInGame += realDeltaTime;

                base.Update(deltaTime, realDeltaTime);
            }
        }

        /// <summary>
        /// Recording mode skips all HUD drawing, including the base draw. Clone icons are only
        /// drawn while the player holds an item.
        /// </summary>
        public override void Draw()
        {
            if (TrueEngine.ProfileManager.CurrentProfile.RecordingModeEnabled)
            {
                return;
            }

            if (playerCharacter != null && playerCharacter.Item != null)
            {
                const int charIndicatorOffsetFromScreenBorder = 30;
                TrueEngine.ColorF characterCounterFadeColor;
                // Counter alpha is the character HUD alpha plus the flash alpha, clamped to 0..1,
                // then scaled by the gameplay HUD alpha.
                float finalCharCounterAlpha = TrueEngine.Matf.ClampToZeroOneRange(finalHudCharacterAlpha +
                    cloneCountHudAlpha) * GameplayHudAlpha;
                if (finalCharCounterAlpha > 0f)
                {
                    characterCounterFadeColor = new TrueEngine.ColorF(1f, 1, 1, finalCharCounterAlpha);
                    const int offsetPerIndicator = 40;

                    // Icons run leftward from a point 30 units inside the bottom-right corner, 40
                    // units apart. With a width of 1280 and 3 clones, they sit at x 1250, 1210 and
                    // 1170.
                    var screenIndicatorOffset = new Vector2D(
                        TrueEngine.Globals.RenderWindow.ProjectionSize.X - charIndicatorOffsetFromScreenBorder,
                        TrueEngine.Globals.RenderWindow.ProjectionSize.Y - charIndicatorOffsetFromScreenBorder);
                    for (int i = 0; i < numberOfClonesAvailable; i++)
                    {
                        texCharacterIndicator.Draw(
                            screenIndicatorOffset.X - i * offsetPerIndicator, screenIndicatorOffset.Y,
                            0, 0, 0.4f, 0.4f, characterCounterFadeColor, TrueEngine.BlendingMode.Alpha);
                    }
                }
            }

            base.Draw();
        }

        /// <summary>
        /// Providers are cleared first so this controller stops receiving progress events. The
        /// spawn info is rebuilt from the profile, keeps the retry flag, and is started without a
        /// carried movement state.
        /// </summary>
        public override void Restart()
        {
            TrueEngine.ProfileManager.CurrentProfile.ClearProgressChangeProviders();

            staticMeshHandler.DeleteMesh();

            spawnInfo = TrueEngine.PlayerSpawnInfo.GenerateFromCurrentProfile();
            if (retryingPuzzle)
            {
                spawnInfo.Retrying = true;
            }
            spawnInfo.Restarting = true;
            spawnInfo.VirtualSpawnTarget = null;

            new GameLevelStarter(spawnInfo, null);
        }

        /// <summary>
        /// After pause, the skybox is restored (null when the key is empty) and game speed snaps to
        /// 1.
        /// </summary>
        public override void OnReturnFromPause()
        {
            TrueEngine.SoundManager.UnPauseAndFadeinGameAudio(0.25f);

            if (SkyImageKey != "")
            {
                TrueEngine.GraphicsManager.Renderer.SkyBoxTexture =
                    TrueEngine.GraphicsManager.GetTexture(SkyImageKey);
            }
            else
            {
                TrueEngine.GraphicsManager.Renderer.SkyBoxTexture = null;
            }

            // Unless a fade is already underway, a 0.3 fade-in starts: the vignette fades from
            // full, and blur clears at 1 / 0.3 ≈ 3.33 per second.
            if (fadeState != TrueEngine.FadeState.FadedOut && fadeState != TrueEngine.FadeState.FadingIn)
            {
                const float fadeInSpeed = 0.3f;
                vignetteFader.FadeAlpha = 1f;
                vignetteFader.FadeIn(fadeInSpeed, fadeColor);
                blurFadeInTimeStep = (1f / fadeInSpeed);
                blurFadeOutTimeStep = (1f / fadeInSpeed);
                blurFadeValue = 1f;
                fadeState = TrueEngine.FadeState.FadingIn;
                vignetteFader.Update(0f, 0f);
            }

            TrueEngine.GameStateController.GameSpeed = 1f;

            if (TrueEngine.PrivateConfig.TestDataCollectionEnabled)
            {
                // Records the pause position, using the origin when there is no player.
                new TrueEngine.TestDataPosition(playerCharacter == null ? new Vector2D() :
                    playerCharacter.Position.ToVector2D(), TrueEngine.ScriptFunctions.GameController.CurrentLevelName,
                    TrueEngine.TestDataPositionType.PauseWhilePlaying);
            }
        }

        /// <summary>
        /// Registers this controller as the script controller and as a progress provider, so
        /// OnProgressChanged and OnProgressSaved receive profile events.
        /// </summary>
        public override void OnLevelStart()
        {
            TrueEngine.ScriptFunctions.GameController = this;

            TrueEngine.ProfileManager.CurrentProfile.RegisterProgressChangeProvider(this);

            isFirstCloneCreated =
                TrueEngine.ProfileManager.CurrentProfile.IsTriggerProgressKeyAvailable(
                PROGRESS_KEY_FIRST_CLONE_CREATED);
            isFirstSwapPerformed =
                TrueEngine.ProfileManager.CurrentProfile.IsTriggerProgressKeyAvailable(
                PROGRESS_KEY_FIRST_SWAP_PERFORMED);

            isLiftConsoleUsedBefore = LiftCallingConsole.IsAnyLiftCallingConsoleUsedBefore;
            isLiftUsedBefore = LiftOld.IsAnyLiftUsedBefore;
            isTeleportUsedBefore = TeleportMachine.IsAnyTeleportUsedBefore;

            TrueEngine.WorldManager.OnLevelStart();

            // Fade-in setup: the vignette starts clear with a full extra alpha, and blur clears
            // over FadeInTime.
            setSky = true;
            vignetteFader.FadeAlpha = 0f;
            vignetteFader.FadeAlphaAddition2 = 1f;
            blurFadeInTimeStep = 1f / FadeInTime;
            // The command room after "landing_start" starts clear: no blur or extra vignette, a
            // 0.1 step rate and a brighter lightshaft exposure.
            if (CurrentLevelName == "command_room" &&
                TrueEngine.ProfileManager.CurrentProfile.IsGeneralProgressKeyAvailable("landing_start"))
            {
                blurFadeInTimeStep = 10f;
                StartPostFxLightshaftExposure = 1.3f;
                vignetteFader.FadeAlphaAddition2 = 0f;
                blurFadeValue = 0f;
            }
            blurFadeOutTimeStep = 1f / FadeOutTime;
            levelStartAlphaFadeInTimeStep = blurFadeInTimeStep;

            fadeState = TrueEngine.FadeState.FadingIn;

            TrueEngine.GraphicsManager.Renderer.SetLightShaftTextureWrappingMode(StartPostFxLightshaftTextureWrappingMode);

            OnLevelStartInitAudio();

            if (subtitleHudIsNew)
            {
                subtitleHud.LoadAndApplyState();
            }

            input.GamepadRumbler.Reset();

            currentGravityVec = StartGravity;

            // First pass: every live entity gets a zero-time EditorUpdate and Init, and triggables
            // with a group name are collected.
            var triggableEntities = new List<TrueEngine.ITriggable>();
            bool doorSpawn = false;
            List<TrueEngine.Entity> scene = TrueEngine.SceneManager.GetEntityList();
            int l = scene.Count;
            for (int k = 0; k < l; k++)
            {
                TrueEngine.Entity entity = scene[k];
                if (entity.IsRemoved)
                {
                    continue;
                }

                entity.EditorUpdate(0f, 0f);

                TrueEngine.IInitializable init = entity as TrueEngine.IInitializable;
                if (init != null)
                {
                    init.Init(this);
                }

                TrueEngine.ITriggable triggable = entity as TrueEngine.ITriggable;
                if (triggable != null && !string.IsNullOrEmpty(triggable.TriggableGroupName))
                {
                    triggableEntities.Add(triggable);
                }
            }

            bool hasAndIsGroup;
            bool hasAndIsInvertedGroup;
            int triggableCount = triggableEntities.Count;
            // Each trigger is linked to triggables in its group, or else to those in its inverted
            // group. A triggable matching both is only linked normally. This pass covers the count
            // taken before Init.
            for (int i = 0; i < l; i++)
            {
                TrueEngine.ITrigger trigger = scene[i] as TrueEngine.ITrigger;
                if (trigger != null)
                {
                    hasAndIsGroup = !string.IsNullOrEmpty(trigger.TriggerGroupName);
                    hasAndIsInvertedGroup = !string.IsNullOrEmpty(trigger.InvertedTriggerGroupName);
                    string group = trigger.TriggerGroupName;
                    string invertedGroup = trigger.InvertedTriggerGroupName;
                    for (int j = 0; j < triggableCount; j++)
                    {
                        var triggable = triggableEntities[j];
                        if (hasAndIsGroup && triggable.TriggableGroupName == group)
                        {
                            trigger.AddEntityToTrigger(triggable);
                        }
                        else if (hasAndIsInvertedGroup && triggable.TriggableGroupName == invertedGroup)
                        {
                            trigger.AddEntityToInvertedTrigger(triggable);
                        }
                    }
                }
            }

            // The entity list is read again before PostInit. Entities not part of the level get an
            // EditorUpdate just before PostInit.
            scene = TrueEngine.SceneManager.GetEntityList();
            l = scene.Count;
            for (int k = 0; k < l; k++)
            {
                TrueEngine.Entity entity = scene[k];
                if (entity.IsRemoved)
                {
                    continue;
                }

                if (entity.IsPartOfLevel)
                {
                    TrueEngine.IPostInitializable postInit = entity as TrueEngine.IPostInitializable;
                    if (postInit != null)
                    {
                        postInit.PostInit(this);
                    }
                }
                else
                {
                    TrueEngine.IPostInitializable postInit = entity as TrueEngine.IPostInitializable;
                    if (postInit != null)
                    {
                        entity.EditorUpdate(0f, 0f);
                        postInit.PostInit(this);
                    }
                }

                // Every door gets this controller. Without a saved position, the player spawns at
                // the first door whose DoorId matches and whose word key is null; later matches
                // are only logged.
                DoorImpl door = entity as DoorImpl;
                if (door != null)
                {
                    door.gameController = this;
                    if (!spawnInfo.UseSpawnPosition && door.DoorId == spawnInfo.SpawnDoorId && door.DoorWordKey == null)
                    {
                        if (doorSpawn)
                        {
                            TrueEngine.Log.Write("Level " + spawnInfo.CurrentLevelName + " has multiple doors with DoorId " + spawnInfo.SpawnDoorId + ".", TrueEngine.DebugLevel.Uninformative);
                        }
                        else
                        {
                            doorSpawn = true;
                            SpawnPlayerAt(door);
                        }
                    }
                }
            }

            // A saved position spawns the player facing right with no door angle.
            if (spawnInfo.UseSpawnPosition)
            {
                SpawnPlayerAt(false,
                    new Vector2D(spawnInfo.SpawnPositionX, spawnInfo.SpawnPositionY),
                    TrueEngine.FacingDirection.Right,
                    0f, HasNoSwapper);
            }

            // Vacuum levels start the breathing loop, while other levels fade out any such stream
            // over 2 seconds.
            if (StartVacuum)
            {
                bool randomOne;
                sndplayerVacuum = TrueEngine.SoundManager.PlayStream(Program.Assets.sndBreathVacuum,
                    TrueEngine.SoundStreamChannel.MainLoop, -1f, 0.2f, false, out randomOne);
                sndplayerVacuum.IsPlaying = true;
            }
            else
            {
                TrueEngine.SoundManager.Core.FadeOutStreamWithGivenSound(
                    Program.Assets.sndBreathVacuum, TrueEngine.SoundStreamChannel.MainLoop, 2f);
            }

            TrueEngine.WorldManager.OnProgressChanged(new TrueEngine.ProgressKeyEvent(true, "VOICEOVER_TRIGGING_HACK_DUMMY_KEY"));

            // Saves the player's state on arrival unless the spawn info forbids saving progress.
            if (!spawnInfo.DontSaveProgress && playerCharacter != null)
            {
                playerCharacter.OnSave();
            }
            pdaHud.GenerateMap();
            TrueEngine.SoundManager.Core.Update(0f, 0f);

            // Needed textures are loaded first. Levels with LevelVersion below 2 build the static
            // mesh; newer ones preload the textures of levels linked by doors. Unused textures are
            // then freed and a garbage collection is forced before play.
            if (NeededTextureKeys != null)
            {
                TrueEngine.TextureStreamManager.Instance.LoadTextures(NeededTextureKeys.Items, true);
            }
            if (LevelVersion < 2)
            {
                staticMeshHandler.GenerateMesh();
            }
            else
            {
                var linkages = TrueEngine.WorldManager.GetDoorLinkageData(CurrentLevelName);
                var links = linkages == null ? null : linkages.doorLinks;
                if (links != null)
                {
                    foreach (var link in links)
                    {
                        string otherLevelName = link.Value.otherLevelName;
                        var textureKeys = TrueEngine.WorldManager.GetTextureKeys(otherLevelName);
                        if (textureKeys != null)
                        {
                            TrueEngine.TextureStreamManager.Instance.LoadTextures(textureKeys, false);
                        }
                    }
                }
            }
            TrueEngine.TextureStreamManager.Instance.FreeUnUsedStreamedTextures();
            GC.Collect();

            TrueEngine.GameStateController.OnNewLevelStart();
        }

        private void OnLevelStartInitAudio()
        {
            // Game audio fades in over the same FadeInTime as the visuals.
            TrueEngine.SoundManager.UnPauseAndFadeinGameAudio(FadeInTime);
            SetMusicBasedOnCloneNumber();
        }

        /// <summary>
        /// Teardown: providers, skybox, vacuum sound, respawn delay, physics subscriptions and mesh
        /// are all released. The player's movement state is kept for the next level. Subtitles are
        /// saved on a normal exit, or reset and reloaded on death, and the subtitle HUD travels in
        /// the spawn info to the next controller.
        /// </summary>
        public override void OnLevelEnd()
        {
            TrueEngine.ProfileManager.CurrentProfile.ClearProgressChangeProviders();

            TrueEngine.GraphicsManager.Renderer.SkyBoxTexture = null;
            if (sndplayerVacuum != null)
            {
                sndplayerVacuum.FadeOutAndRemove(1f);
            }
            if (delayRespawn != null)
            {
                delayRespawn.Stop();
            }

            TrueEngine.PhysicsManager.Core.ClearAllEventSubscriptions();

            staticMeshHandler.DeleteMesh();

            CharacterMovementState cms = null;

            if (playerCharacter != null)
            {
                cms = playerCharacter.MovementState;
            }

            if (!spawnInfo.IsDead)
            {
                subtitleHud.SaveState();
            }
            else
            {
                subtitleHud.OnPlayerDie();
                subtitleHud.LoadAndApplyState();
            }

            TrueEngine.TextureStreamManager.Instance.LoadTexturesToGPUOnRoomEnd();

            TrueEngine.TextureStreamManager.Instance.ResetTextureRefCounts();

            spawnInfo.SubtitleHudIntance = subtitleHud;
            new GameLevelStarter(spawnInfo, cms);
        }

        public override TrueEngine.Entity GetPlayerEntity()
        {
            return playerCharacter;
        }

        /// <summary>
        /// NPCs are tracked for aim assist, but being marked as NPCs keeps OnCloneDie from
        /// returning a clone for them.
        /// </summary>
        public override TrueEngine.IScriptableCharacter SpawnNPC(float x, float y, bool hasItem, bool hasFaceLight,
            string customTextureNamePrefix)
        {
            var npc = new CharacterControllableSpacesuitNew(x, y, TrueEngine.FacingDirection.Right, true, false,
                false, !hasItem, hasItem, this, customTextureNamePrefix, hasFaceLight);
            npc.IsNpc = true;
            characterEntities.Add(npc);
            return npc;
        }

        public override void SetCharacterIsTracked(TrueEngine.IScriptableCharacter character, bool isTracked)
        {
            // The cast throws for a non-null character that is not ICharacterControllable. Null
            // passes through and is ignored. Tracking avoids duplicates.
            ICharacterControllable cc = (ICharacterControllable)character;
            if (cc != null)
            {
                if (isTracked)
                {
                    if (!characterEntities.Contains(cc))
                    {
                        characterEntities.Add(cc);
                    }
                }
                else
                {
                    characterEntities.Remove(cc);
                }
            }
        }

        public override void OnPlayerCreate(ICharacterControllable createdPlayer)
        {
            // Adds the player without checking for duplicates.
            characterEntities.Add(createdPlayer);
        }

        public override void OnCloneCreate(ICharacterControllable createdClone)
        {
            // Uses up one clone, records stats and the first-clone key, and updates the music.
            numberOfClonesAvailable--;
            characterEntities.Add(createdClone);

            TrueEngine.ProfileManager.CurrentProfile.ClonesCreated++;

            if (!isFirstCloneCreated)
            {
                TrueEngine.ProfileManager.CurrentProfile.AddTriggerProgressKey(PROGRESS_KEY_FIRST_CLONE_CREATED);
            }

            SetMusicBasedOnCloneNumber();
        }

        public override void OnCloneDie(ICharacterControllable deadClone)
        {
            // A clone only counts when it was still tracked and is not an NPC, so a repeated call
            // for the same clone does nothing. The count is capped at maxNumberOfClones and the
            // counter flashes.
            bool removedClone = characterEntities.Remove(deadClone);

            if (removedClone && !deadClone.IsNpc)
            {
                numberOfClonesAvailable++;
                if (numberOfClonesAvailable > maxNumberOfClones)
                {
                    numberOfClonesAvailable = maxNumberOfClones;
                }
                SetMusicBasedOnCloneNumber();
                IncreaseCloneCounterVisiblityTemporarily();

                TrueEngine.ProfileManager.CurrentProfile.CloneMurders++;
            }
        }

        /// <summary>
        /// Returns if the death is already registered. When restart on death is allowed, the death
        /// is counted, IsDead is set, and the death HUD appears 0.5 seconds later through
        /// delayRespawn.
        /// </summary>
        public override void OnPlayerDie()
        {
            if (spawnInfo.IsDead)
            {
                return;
            }

            if (sndplayerVacuum != null)
            {
                sndplayerVacuum.FadeOutAndRemove(0.3f);
            }

            if (subtitleHud != null)
            {
                subtitleHud.OnPlayerDie();
            }

            new TrueEngine.GamepadRumble(1f, 0.2f, false, false).Register();

            if (CanRestartOnDeath)
            {
                TrueEngine.ProfileManager.CurrentProfile.OwnDeaths++;

                spawnInfo.IsDead = true;
                delayRespawn = TrueEngine.SceneManager.CurrentScene.DelayManager.Create(0.5f, false, false, _ =>
                {
                    new DeathHud(this);
                });
            }
        }

        /// <summary>
        /// Audio fades over 0.3 seconds while the screen fades out over 0.35; Update then ends the
        /// level down its death path.
        /// </summary>
        public override void OnDeathRespawnRequested()
        {
            TrueEngine.SoundManager.FadeoutAndPauseGameAudio(0.3f);

            SetChangeLevelDataForFadeOut(spawnInfo);
            FadeOut(0.35f);
        }

        public override void ResetNumberOfAvailableClones()
        {
            // Only flashes the counter when the count actually changes.
            if (numberOfClonesAvailable != maxNumberOfClones)
            {
                IncreaseCloneCounterVisiblityTemporarily();
                numberOfClonesAvailable = maxNumberOfClones;
            }
        }

        /// <summary>
        /// Captures the listener position so audio glides from there to the new head position. A
        /// swap records the first-swap key when the profile lacked it at level start.
        /// </summary>
        public override void OnCharacterTeleport(bool isSwap)
        {
            oldSelfCharacterPosition = TrueEngine.SoundManager.Core.ListenerPosition;
            oldSelfCharacterPosition.Z = 0f;

            camera.OnCharacterTeleport();

            if (!isFirstSwapPerformed)
            {
                if (isSwap)
                {
                    TrueEngine.ProfileManager.CurrentProfile.AddTriggerProgressKey(PROGRESS_KEY_FIRST_SWAP_PERFORMED);
                }
            }
            oldNewAudioPositionInterpolation = 0f;
        }

        /// <summary>
        /// Returns the live list, so changes made by callers change the tracked set.
        /// </summary>
        public override List<ICharacterControllable> CharacterEntities
        {
            get
            {
                return characterEntities;
            }
        }

        public override void GenerateMapGeometryObstacles()
        {
            pdaHud.GenerateMapObstacles();
        }

        /// <summary>
        /// Stores the player's position and gravity flip as the spawn point. The profile is saved
        /// even when there is no player.
        /// </summary>
        public override void SaveIncludingPlayerPosition()
        {
            if (playerCharacter != null)
            {
                spawnInfo.IsCharacterGravityFlipped = playerCharacter.IsFlippedAroundXAxis;
                spawnInfo.ReturnToAfterDeathPosition = false;
                spawnInfo.CurrentLevelName = CurrentLevelName;
                spawnInfo.SpawnPositionX = playerCharacter.XPosition;
                spawnInfo.SpawnPositionY = playerCharacter.YPosition;
                spawnInfo.UseSpawnPosition = true;
                TrueEngine.ProfileManager.CurrentProfile.SetCurrentPlayerPosition(spawnInfo);
            }
            TrueEngine.ProfileManager.CurrentProfile.SaveAll();
        }

        /// <summary>
        /// 0 when there is no subtitle HUD.
        /// </summary>
        public override float GetVoiceoverVolume()
        {
            if (subtitleHud == null)
            {
                return 0f;
            }
            else
            {
                return subtitleHud.CurrentVolume;
            }
        }

        public override void FadeOut()
        {
            if (fadeState != TrueEngine.FadeState.FadedOut)
            {
                FadeOut(FadeOutTime);
            }
        }

        /// <summary>
        /// The state is set before the fade starts, so repeated calls return early.
        /// </summary>
        public override void FadeOut(float fadeOutTime)
        {
            if (fadeState == TrueEngine.FadeState.FadedOut)
            {
                return;
            }

            blurFadeOutTimeStep = 1f / fadeOutTime;
            fadeState = TrueEngine.FadeState.FadedOut;

            vignetteFader.FadeOut(fadeOutTime, TrueEngine.ColorF.Black);
            float volumeEffect = TrueEngine.SoundManager.Core.
                GetGroupVolume(TrueEngine.SoundPlayerGroup.Voiceover);
            TrueEngine.SoundManager.Core.GetEnvironmentMasterFade();
            float time = GetInterpolatorTime(fadeOutTime);
            // The interpolator runs from the current clarity down to 0. Each step sets voiceover
            // volume from the value normalised over -0.1..1 times the volume read at the start: a
            // value of 0.5 gives about 0.545 of it, and 0 still leaves about 0.09. On completion,
            // blur and vignette are set to exactly 1, which Update's level-end check needs.
            if (fadeInterpolator == null)
            {
                fadeInterpolator = TrueEngine.SceneManager.CurrentScene.InterpolatorManager.Create(
                1f - blurFadeValue, 0f, time, false, i =>
                    {
                        TrueEngine.SoundManager.Core.
                            SetGroupVolume(TrueEngine.SoundPlayerGroup.Voiceover,
                                TrueEngine.Matf.ClampToZeroOneRange(
                                    TrueEngine.Matf.MinMaxNormalize(i.Value, -0.1f, 1f) * volumeEffect));
                        blurFadeValue = 1 - i.Value;
                    }, i =>
                    {
                        blurFadeValue = 1f;
                        vignetteFader.FadeAlpha = 1f;
                    });
            }
        }

        /// <summary>
        /// Level name between the singleplayer level folder and the level file extension.
        /// </summary>
        public override string GetLevelFilePath(string levelName)
        {
            return TrueEngine.FileHandling.PathSpLevels + levelName + TrueEngine.FileHandling.FileExtensionLevel;
        }

        /// <summary>
        /// Pausing is refused while unpausable, after a death, or while the PDA holds Escape. After
        /// 0.05 seconds, the current frame update stops and a fresh scene becomes current.
        /// MenuPause gets the old scene, physics world and camera pose so play can resume.
        /// </summary>
        public override void Pause()
        {
            if (canBePaused && delayRespawn == null && !pdaHud.HasReservedEscapeKey)
            {
                goingToPauseMenu = true;
                TrueEngine.SoundManager.FadeoutAndPauseGameAudio(0.05f);
                TrueEngine.GraphicsManager.Renderer.BlackOutEnabled = true;

                if (TrueEngine.PrivateConfig.TestDataCollectionEnabled)
                {
                    new TrueEngine.TestDataPosition(playerCharacter == null ? new Vector2D() :
                        playerCharacter.Position.ToVector2D(), TrueEngine.ScriptFunctions.GameController.CurrentLevelName,
                        TrueEngine.TestDataPositionType.Pausing);
                }

                TrueEngine.SceneManager.CurrentScene.DelayManager.Create(0.05f, false, d =>
                {
                    TrueEngine.GameStateController.StopCurrentFrameUpdate();
                    TrueEngine.Scene newScene = new TrueEngine.Scene(new TrueEngine.CullingSystemBruteForce());
                    TrueEngine.Scene oldScene = TrueEngine.SceneManager.CurrentScene;
                    TrueEngine.SceneManager.CurrentScene = newScene;
                    new MenuPause(this, oldScene, TrueEngine.PhysicsManager.Core.CurrentWorld,
                        TrueEngine.GraphicsManager.Camera.Position, TrueEngine.GraphicsManager.Camera.Angle, true);
                    goingToPauseMenu = false;
                });
            }
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Replaces any running flash with a 1.5 second interpolator from the current target up to
        /// π. The target is the sine of that value, so it rises to 1 and returns to 0. Because
        /// Update takes the sine again, the alpha peaks near sin(1) ≈ 0.84.
        /// </summary>
        private void IncreaseCloneCounterVisiblityTemporarily()
        {
            if (cloneCountHudAlphaInterpolator != null)
            {
                cloneCountHudAlphaInterpolator.Stop();
                cloneCountHudAlphaInterpolator = null;
            }
            cloneCountHudAlphaInterpolator = TrueEngine.SceneManager.CurrentScene.InterpolatorManager.Create(
                cloneCountHudAlphaTarget, (float)Math.PI, 1.5f, false,
                i => {
                    cloneCountHudAlphaTarget = (float)Math.Sin(i.Value);
                }, i =>
                {
                    cloneCountHudAlphaInterpolator = null;
                });
        }

        /// <summary>
        /// The spawn offset's Y is mirrored when gravity is flipped, so an offset of (20, -40)
        /// becomes (20, 40). A spawn facing cast to -1 adds 180 degrees to the door angle.
        /// </summary>
        private void SpawnPlayerAt(DoorImpl door)
        {
            door.SetOpenedNow(false);
            Vector2D position = door.Position.ToVector2D();
            Vector2D spawnPosition = position;
            spawnPosition.X += door.PlayerSpawnPositionOffset.X;
            spawnPosition.Y += door.PlayerSpawnPositionOffset.Y *
                (spawnInfo.IsCharacterGravityFlipped ? -1 : 1);
            float doorAngle = door.ZAngle + ((int)door.spawnFace == -1 ? 180 : 0);

            SpawnPlayerAt(true, spawnPosition, door.spawnFace, doorAngle, HasNoSwapper);
        }

        /// <summary>
        /// One 0.02 update settles the new character before the carried movement state is applied.
        /// The camera, cursor and camera target are then placed on the spawn point so the camera
        /// does not glide in.
        /// </summary>
        private void SpawnPlayerAt(bool spawnedAtDoor, Vector2D spawnPosition,
            TrueEngine.FacingDirection playerFace, float doorAngle, bool hasNoSwapper)
        {
            playerCharacter = new CharacterControllableSpacesuitNew(
                    spawnPosition.X, spawnPosition.Y,
                    playerFace, false, true,
                    spawnInfo.IsCharacterGravityFlipped, hasNoSwapper, false, this,
                    PlayerHasRescueSpacesuit ? "spacesuit_rescue_" : null, true);

            playerCharacter.Update(0.02f, 0.02f);

            if (movementState != null)
            {
                playerCharacter.MovementState = movementState;
            }

            Vector3D cameraPosition = spawnPosition.ToVector3D(camera.CameraZ);
            camera.Position = cameraPosition;
            TrueEngine.GraphicsManager.Camera.Position = camera.Position;

            Vector2D worldMouse = TrueEngine.GraphicsManager.Camera.MouseToWorldPoint(mouse.Position);
            var dir = 0f * (worldMouse - spawnPosition);

            if (dir.Magnitude > cursor.maxDist)
            {
                dir.Magnitude = cursor.maxDist;
            }

            camera.Position = cameraPosition + dir.ToVector3D(0);

            cursor.XPosition = camera.XPosition;
            cursor.YPosition = camera.YPosition;

            camera.TargetPosition = camera.Position;
            TrueEngine.GraphicsManager.Camera.Position = camera.Position;

            // At a door with gravity magnitude under about 3.16 (squared magnitude below 10), a
            // 0.1 impulse pushes the player out along the door angle; an angle of 180 gives
            // roughly (-0.1, 0).
            if (spawnedAtDoor)
            {
                Vector2D g = StartGravity;
                if (g.MagnitudeSq < 10f)
                {
                    Vector2D direction = new Vector2D(0.1f, 0f).Rotated(-TrueEngine.Matf.ToRadians(doorAngle));
                    playerCharacter.ApplyImpulse(direction);
                }
            }
        }

        private void SetMusicBasedOnCloneNumber()
        {
        }

        /// <returns>time in seconds</returns>
        private static float GetInterpolatorTime(float fadeOutTime)
        {
            // Returns the fade time unchanged.
            return fadeOutTime;
        }

        /// <summary>
        /// Fallback speed for forced slow motion when no speed is set.
        /// </summary>
        private static float GetForcedSlowmotionSpd() { return 0.0005f; }

        #endregion


        #region IProgressChangeProvider & IProgressSaver Members

        /// <summary>
        /// Outside the editor, forwards each progress change to every scene entity listening for
        /// it, then to the world manager. The count is taken before dispatch, so entities added
        /// during dispatch are not notified.
        /// </summary>
        public void OnProgressChanged(TrueEngine.ProgressKeyEvent changeEvent)
        {
            if (!TrueEngine.Globals.inEditor)
            {
                List<TrueEngine.Entity> scene = TrueEngine.SceneManager.CurrentScene.GetEntityList();
                int length = scene.Count;

                for (int i = 0; i < length; i++)
                {
                    TrueEngine.IProgressChangeListener listenerEntity = scene[i] as TrueEngine.IProgressChangeListener;
                    if (listenerEntity != null)
                    {
                        listenerEntity.OnProgressChanged(changeEvent);
                    }
                }
                TrueEngine.WorldManager.OnProgressChanged(changeEvent);
            }
        }

        public void OnProgressSaved()
        {
            // Saving progress also saves the player's state when a player exists.
            if (playerCharacter != null)
            {
                playerCharacter.OnSave();
            }
        }

        #endregion

        /// <summary>
        /// Game speed factor applied in Update while StartVacuum is set.
        /// </summary>
        public const float GAME_SPEED_IN_VACUUM = 0.65f;
    }
}
