/*
 * Runs one single-player room from construction to hand-off: the constructor prepares the map
 * segment, HUDs, subtitle carry-over, input and camera. OnLevelStart then initializes every scene
 * entity, links triggers to triggables by group name, spawns the player at a door or a saved
 * position, starts room audio, saves progress and streams textures. Update runs each frame; it
 * applies fades, renderer settings, time scale, listener placement, low-pass filtering, aim assist
 * and rumble. Once a fade-out completes, OnLevelEnd tears the room down and builds a new
 * GameSceneSingleplayer from the same playerSpawnInfo. On death, OnPlayerDie sets IsDead and
 * schedules a Respawn; OnDeathRespawnRequested fades out, and Update clears unsaved progress
 * before reloading.
 */
namespace ValraVel.TheSwapper
{
    using System;
    using System.Collections.Generic;

    using ValraVel.TrueEngine;
    using ValraVel.TrueEngine.Audio;
    using ValraVel.TrueEngine.Entities;
    using ValraVel.TrueEngine.Graphics;
    using ValraVel.TrueEngine.Input;
    using ValraVel.TrueEngine.Input.Gamepad;
    using ValraVel.TrueEngine.Mathematics;
    using ValraVel.TrueEngine.Scripting;

    using AdvanceMath;

    /// <summary>
    /// Holds the fade, time-scale, audio and clone-count state for one single-player room. As an
    /// IProgressChangeProvider it relays profile progress events to the entities of the current
    /// scene.
    /// </summary>
    [Editable("LevelHeaderSp", UserAddable = false)]
    public class GameControllerSingleplayer : SwapperGameControllerBase, IProgressChangeProvider
    {
        /// <summary>
        /// Trigger progress keys. OnLevelStart caches whether each is already available; while a
        /// cached flag is false, every clone creation or swap in this room adds the key again.
        /// </summary>
        public const string PROGRESS_KEY_FIRST_CLONE_CREATED = "first_clone_created";
        public const string PROGRESS_KEY_FIRST_SWAP_PERFORMED = "first_swap";

        /// <summary>
        /// Multiplies the target time scale while StartVacuum is set, so a normal target of 1.0
        /// becomes 0.65 and a slow-motion target of 0.05 becomes 0.0325.
        /// </summary>
        public const float GAME_SPEED_IN_VACUUM = 0.65f;

        /// <summary>
        /// Colour used by the vignette fade-in, both on construction and when returning from pause.
        /// </summary>
        private readonly ColorF fadeInColor = ColorF.Black;
        private FadeState fadeState;
        public VignetteHud vignetteFader;
        private float vignetteFadeSpeed;
        /// <summary>
        /// 1 means the screen is fully covered and 0 means it is clear; FadeValue exposes the
        /// inverse. Update's level-end check needs this to equal exactly 1.
        /// </summary>
        private float fadeAmount = 1f;
        private float fadeInSpeed;
        private float fadeOutSpeed;
        private readonly float fadeOutStateEnterWaitTime = 2.5f;
        /// <summary>
        /// Stays at 0 until delayRespawn exists, then eases toward 1; it drives desaturation, blur
        /// and the HUD fade-out during a death.
        /// </summary>
        private float respawnTimer;
        /// <summary>
        /// The running interpolator behind the clone-icon pulse; it is kept so a new pulse can stop
        /// the old one.
        /// </summary>
        private Interpolator shakeOfClonesRemaining;

        // extras
        public WorldSpaceHud worldSpaceHud;
        public PdaHud pdaHud;

        /// <summary>
        /// Smoothed toward the sine of iconCloneRemainingShakeKickPulsateInterpolator each frame
        /// and added to the clone icons' alpha in Draw.
        /// </summary>
        private float cloneIconPulseAlpha;
        private readonly ITexture cloneRemainingIcon = GraphicsManager.GetTexture(imageCloneIden);
        /// <summary>
        /// Written by the shakeOfClonesRemaining interpolator as sin(value) while that value runs
        /// toward Pi.
        /// </summary>
        private float iconCloneRemainingShakeKickPulsateInterpolator;

        /// <summary>
        /// Copied unchanged into the FMOD_DSP_WATCHER_INTENSITY mastering setting each frame.
        /// </summary>
        public float audioWatcherFXIntensity;

        /// <summary>
        /// The looping vacuum stream. It exists only when the room starts with StartVacuum, and it
        /// is moved to the player's head each frame.
        /// </summary>
        protected ISoundPlayer sndplayerVacuum;
        /// <summary>
        /// Blend weight from listenerLastPosition (0) to the player's head (1). OnCharacterTeleport
        /// resets it to 0 and Update eases it back, so the listener glides instead of jumping.
        /// </summary>
        private float listenerPositionDisablerInterpolator = 1f;
        /// <summary>
        /// Blend weight toward a camera-based listener, eased toward 1 while
        /// IsCutsceneAudioListenerEnabled is set and toward 0 otherwise.
        /// </summary>
        private float disableListenerPositionInterpolator;
        private float latestFocusTime = 0.25f;
        private bool cloneCreateTutorialTriggerObtained;
        private bool swapTutorialTriggerObtained;
        /// <summary>
        /// True between a Pause request and the 0.05 s delay that swaps in the pause scene; while
        /// it is set, a finished fade-out does not end the level.
        /// </summary>
        private bool waitingForPausingGame;
        /// <summary>
        /// Counts frames spent fully faded out. It is 0 on the first such frame and 1 on the next,
        /// so the level ends one black frame after the fade completes.
        /// </summary>
        private int levelEndTimer;
        /// <summary>
        /// Created by the first FadeOut only; later calls reuse whatever fade is already running.
        /// </summary>
        private Interpolator fadeOutInterpolator;
        /// <summary>
        /// Non-null while a death respawn is pending. Update then changes post-fx and time scale,
        /// and Pause is refused.
        /// </summary>
        protected Delay delayRespawn;
        /// <summary>
        /// Movement state handed over from the previous room; when it is non-null, it replaces the
        /// new player's state at spawn.
        /// </summary>
        private readonly CharacterMovementState movementState;

        /// <summary>
        /// Listener position captured at the last teleport with Z set to 0; it is the starting
        /// point of the listener glide.
        /// </summary>
        private Vector3D listenerLastPosition;
        /// <summary>
        /// Player, clones and NPCs. Aim assist reads this list, and CharacterEntities returns it
        /// directly.
        /// </summary>
        private List<ICharacterControllable> trackedCharacter = new List<ICharacterControllable>();

        /// <summary>
        /// Set by OnLevelStart so that the next Update assigns the skybox texture once and then
        /// clears the flag.
        /// </summary>
        bool rebakeSkyShader;

        /// <summary>
        /// True only when this controller constructed a new SubtitleHud because the spawn info
        /// carried none.
        /// </summary>
        readonly bool isSubtitleHudFromSpawnInfo;

        public GameControllerSingleplayer(PlayerSpawnInfo spawnInfo, CharacterMovementState movementState)
        {
            if (PrivateConfig.DebugModeEnabled)
            {
                new Debugger();
            }

            // A retry clears the retry flag and the saved spawn data. With UseSpawnPosition false
            // and SpawnDoorId 0, OnLevelStart spawns the player at the door whose DoorId is 0.
            if (spawnInfo != null)
            {
                if (spawnInfo.Retrying)
                {
                    spawnInfo.Retrying = false;
                    spawnInfo.UseSpawnPosition = false;
                    spawnInfo.SpawnDoorId = 0;
                    retryingLevel = true;
                }
            }

            this.movementState = movementState;

            playerSpawnInfo = spawnInfo;

            // Defaults the map segment to -1, then takes the first map room whose RoomKey equals
            // the level name. An unavailable room leaves -1, and the room name text is set only
            // when a name key exists.
            SetMapSegment(-1);
            if (spawnInfo != null)
            {
                CurrentLevelName = spawnInfo.CurrentLevelName;

                List<MapRoomRenderData> mapRooms = WorldManager.GetMapDrawList();
                int x = mapRooms.Count;
                for (int i = 0; i < x; i++)
                {
                    var currentMapRoomInfo = mapRooms[i];
                    if (!string.Equals(currentMapRoomInfo.RoomKey, CurrentLevelName)) continue;
                    if (currentMapRoomInfo.RoomIsNotAvailableInMap) break;

                    SetMapSegment(i);
                    if (currentMapRoomInfo.RoomNameKey == null) break;

                    SetMapText(TranslationManager.Get(currentMapRoomInfo.RoomNameKey));
                    break;
                }

            }
            levelModelHandler = new LevelStaticMeshHandler();
            vignetteFader = new VignetteHud(1.05f, this.fadeInColor);
            // Resets the camera angle so a new room never inherits rotation from the previous
            // scene's camera.
            GraphicsManager.Camera.Angle = Vector3D.Zero;

            this.RenderMoment = RenderMoment.PreSwap;

            this.worldSpaceHud = new WorldSpaceHud(this);
            this.pdaHud = new PdaHud(this);

            // A HUD carried in the spawn info comes from OnLevelEnd of the previous room. It is
            // re-added to the new scene so subtitles continue across rooms; with a null spawnInfo,
            // no subtitle HUD is assigned here.
            if (spawnInfo != null)
            {
                if (spawnInfo.SubtitleHudIntance == null)
                {
                    this.subtitleHud = new SubtitleHud(SingleplayerConfig.Current.SubtitleTextStyle, this);
                    this.isSubtitleHudFromSpawnInfo = true;
                }
                else
                {
                    this.subtitleHud = (SubtitleHud)spawnInfo.SubtitleHudIntance;
                    this.subtitleHud.OnSceneLoadedKeepAlive();
                    SceneManager.CurrentScene.AddEntity(this.subtitleHud);
                }
            }

            // The voiceover group starts silent each time a controller is constructed.
            SoundManager.Core.SetGroupVolume(SoundPlayerGroup.Voiceover, 0.0f);
            SetIconsVisible();

            // The shared core, input and camera target are created before the camera controller.
            // The controller is also published through Globals.morphableCamera, and player
            // creation reads it when placing the camera.
            this.gameControllerSharedCore = new GameControllerSharedCore(this);

            this.inputController = new InputController(this);

            this.cameraTarget = new CameraTarget(this);

            this.cameraController = new CameraController(this);
            Globals.morphableCamera = this.cameraController;
        }

        public override float FadeValue
        {
            // Inverts fadeAmount: 0 while the screen is covered and 1 once it is clear.
            get { return 1f - this.fadeAmount; }
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            // Level-end path: it runs only after a fade-out has fully completed. Black-out is
            // forced on every frame spent here.
            if (this.fadeAmount == 1f && this.fadeState == FadeState.FadedOut)
            {
                if (!this.waitingForPausingGame)
                {
                    GraphicsManager.Renderer.BlackOutEnabled = true;
                    if (this.levelEndTimer == 1)
                    {
                        // After a death, unsaved progress keys are discarded and physics
                        // subscriptions, sounds and music are reset before OnLevelEnd rebuilds the
                        // room. The return skips the rest of this frame.
                        if (this.playerSpawnInfo.IsDead)
                        {
                            ProfileManager.CurrentProfile.TrashNonSavedProgressKeys();

                            PhysicsManager.Core.ClearAllEventSubscriptions();
                            SoundManager.Core.RemoveStreamedSoundPlayers(true);
                            SoundManager.RemoveNonStreamedSoundPlayers(true, false, true, true);

                            MusicManager.Reset();
                        }

                        OnLevelEnd();
                        return;
                    }
                }

                this.levelEndTimer ++;
            }

            if (this.rebakeSkyShader)
            {
                // An empty key falls back to the gradient texture here, whereas OnReturnFromPause
                // uses null in the same case.
                if (this.SkyImageKey != string.Empty)
                {
                    GraphicsManager.Renderer.SkyBoxTexture = GraphicsManager.GetTexture(this.SkyImageKey);
                }
                else
                {
                    GraphicsManager.Renderer.SkyBoxTexture = GraphicsManager.GetTexture(gradient);
                }
                this.rebakeSkyShader = false;
            }

            // The extra vignette alpha decays by vignetteFadeSpeed per real second; for example,
            // 1.0 with a speed of 2 reaches 0 after 0.5 s. One negative step is clamped to 0 on
            // the following frame.
            if (this.vignetteFader.FadeAlphaAddition2 > 0f)
            {
                this.vignetteFader.FadeAlphaAddition2 -= this.vignetteFadeSpeed * realDeltaTime;
            }
            else
            {
                this.vignetteFader.FadeAlphaAddition2 = 0f;
            }

            // During a fade-in, fadeAmount falls by fadeInSpeed per real second. For example,
            // FadeInTime 2 gives a speed of 0.5, so the fade takes 2 s; the state becomes NoFade
            // only when the value crosses below zero.
            if (this.fadeState == FadeState.FadedIn)
            {
                if (this.fadeAmount > 0f)
                {
                    this.fadeAmount -= this.fadeInSpeed * realDeltaTime;

                    if (this.fadeAmount < 0f)
                    {
                        this.fadeAmount = 0f;
                        this.fadeState = FadeState.NoFade;
                    }
                }
            }

            // Without a pending respawn, bloom and saturation come straight from the room's start
            // values. During a respawn, respawnTimer eases toward 1; bloom threshold blends toward
            // 0.3 at half that rate, and saturation blends toward 0.
            if (this.delayRespawn == null)
            {
                GraphicsManager.Renderer.PostFxBloomThreshold = StartPostFxBloomThreshold;
                GraphicsManager.Renderer.PostFxSaturation = this.StartPostFxSaturation * PostFxSaturationFinalMultiplier;
            }
            else
            {
                this.respawnTimer = MathTools.InterpolateTowardsValue(this.respawnTimer, 1f, realDeltaTime, 0.333f);

                GraphicsManager.Renderer.PostFxBloomThreshold = MathTools.CosineInterpolate(StartPostFxBloomThreshold, 0.3f, this.respawnTimer * 0.5f);
                GraphicsManager.Renderer.PostFxSaturation = MathTools.CosineInterpolate(this.StartPostFxSaturation * PostFxSaturationFinalMultiplier, 0f, Math.Min(1, this.respawnTimer));
            }

            // HUD alpha falls four times as fast as respawnTimer rises; a timer of 0.1 gives 0.6,
            // and 0.25 or more hides the HUD.
            SetHudAlphaMultiplier(Math.Max(0f, 1f - this.respawnTimer * 4f));

            // graphics post-fx settings
            var temporaryScreenShake = MathTools.ClampToZeroOneRange(this.screenShakeValue.Value);

            // Every renderer and camera setting is reassigned from the Start* values each frame,
            // so changes made elsewhere between frames do not persist.
            GraphicsManager.Renderer.SunColor = this.StartSunColor;
            GraphicsManager.Renderer.SunPosition = this.StartSunPosition;
            GraphicsManager.Renderer.SunRadius = this.StartSunRadius;
            GraphicsManager.Renderer.PostFxInBlackRed = this.StartPostFxRedIB;
            GraphicsManager.Renderer.PostFxInWhiteRed = this.StartPostFxRedIW;
            GraphicsManager.Renderer.PostFxInBlackGreen = this.StartPostFxGreenIB;
            GraphicsManager.Renderer.PostFxInWhiteGreen = this.StartPostFxGreenIW;
            GraphicsManager.Renderer.PostFxInBlackBlue = this.StartPostFxBlueIB;
            GraphicsManager.Renderer.PostFxInWhiteBlue = this.StartPostFxBlueIW;
            GraphicsManager.Renderer.PostFxBlurDepthOfField = this.StartPostFxBlurDOF + this.blurSingleFrame;
            GraphicsManager.Renderer.PostFxBlurFocalPlaneZ = this.StartPostFxBlurFocalPoint;
            // Blur spread moves toward 1 as fade, shake and respawn progress together approach 1;
            // a fully faded screen always gets a spread of 1.
            GraphicsManager.Renderer.PostFxBlurSpread = MathTools.CosineInterpolate(this.StartPostFxBlurSpread + this.blurMultiplier, 1f, MathTools.ClampToZeroOneRange(this.fadeAmount + temporaryScreenShake + this.respawnTimer));
            GraphicsManager.Renderer.PostFxBlurInfinity = this.StartPostFxBlurInfinity;
            GraphicsManager.Renderer.PostFxBlurExtraBlurriness = Math.Max(this.respawnTimer, this.fadeAmount) + temporaryScreenShake;
            GraphicsManager.Renderer.PostFxLightshaftType = this.StartPostFXLightshaftType;
            GraphicsManager.Renderer.PostFxLightshaftsEnabled = this.StartPostFxLightshaftsEnabled;
            GraphicsManager.Renderer.PostFxLightshaftDecay = this.StartPostFxLightshaftDecay;
            GraphicsManager.Renderer.PostFxLightshaftDensity = this.StartPostFxLightshaftDensity;
            GraphicsManager.Renderer.PostFxLightshaftExposure = this.StartPostFxLightshaftExposure;
            var gamSpeed_glitchAmount = 0;
            // Because the clamp limits the added term, the result before the final multiplier is
            // the larger of the base amount and GlitchFxAmount*0.0004, as long as the gap is at
            // most 1. For example, a base of 0.2 with GlitchFxAmount 1000 gives 0.4.
            GraphicsManager.Renderer.PostFxGlitchAmount = (PostFxGlitchAmount.Value + MathTools.ClampToZeroOneRange(gamSpeed_glitchAmount * 0.001f + this.pdaHud.GlitchFxAmount * 0.0004f - PostFxGlitchAmount.Value)) * PostFxGlitchAmountFinalMultiplier;
            GraphicsManager.Renderer.PostFxNoiseAmount = this.PostFxNoiseFinalBlendAmount;
            GraphicsManager.Camera.NearPlaneZ = this.ZNear;
            GraphicsManager.Camera.FarPlaneZ = this.ZFar;
            var callingAlertForceMultiplier = 5f;
            // Alert displays are capped by 1 - fadeAmount, so they are hidden while the screen is
            // covered.
            callingAlertMultiplier = Math.Min(liftCallAlertMultiplier, 1f - fadeAmount);
            collectibleAlertDisplayMultiplier = Math.Min(collectibleAlertMultiplier, 1f - fadeAmount);
            this.cloneIconPulseAlpha = MathTools.InterpolateTowardsValue(this.cloneIconPulseAlpha, (float)Math.Sin(iconCloneRemainingShakeKickPulsateInterpolator), realDeltaTime, callingAlertForceMultiplier);

            // Aim assist applies while a gamepad is connected, enabled in the profile, and the
            // cursor is mostly in gamepad mode. It finds the tracked non-player character nearest
            // the cursor. Within 600 units, cursor speed eases toward a cosine blend from 0.75 at
            // 100 units to 1 at 600; with no candidates, closestOf stays at MaxValue and speed
            // eases back to 1.
            if (GamepadInputManager.IsAnyGamepadConnected && ProfileManager.CurrentProfile.Pad_AimAssist && gamepadCursorModeness > 0.9f)
            {
                var closestOf = float.MaxValue;
                var AREA_RADIUS_MIN = 100f;
                var AREA_RADIUS_MAX = 600f;
                foreach (var c in trackedCharacter)
                {
                    if (ReferenceEquals(c, playerCharacterControllable)) continue;
                    var tempApart = (mouseCursor.WorldPosition - c.Position).Magnitude;
                    if (tempApart < closestOf) closestOf = tempApart;

                }

                if (closestOf < AREA_RADIUS_MAX)
                {
                    gamepadInput.GamepadSettings.CursorSpeedMultiplier = MathTools.InterpolateTowardsValue(gamepadInput.GamepadSettings.CursorSpeedMultiplier, MathTools.CosineInterpolate(0.75f, 1f, MathTools.MinMaxNormalize(closestOf, AREA_RADIUS_MIN, AREA_RADIUS_MAX)), realDeltaTime, 12f);

                }
                else
                {
                    gamepadInput.GamepadSettings.CursorSpeedMultiplier = MathTools.InterpolateTowardsValue(gamepadInput.GamepadSettings.CursorSpeedMultiplier, 1f, realDeltaTime, 12f);
                }
            }
            else if (gamepadInput.GamepadSettings != null)
            {
                gamepadInput.GamepadSettings.CursorSpeedMultiplier = 1f;
            }

            // Death is detected by polling. OnPlayerDie ignores repeated calls once IsDead has
            // been set.
            if (playerCharacterControllable != null && !playerCharacterControllable.IsAlive && !Globals.inEditor)
            {
                OnPlayerDie();
            }

            var extraSpeedForCloneRemainAnimAfterClonesIsRefreshed = 1.0f;
            // The base target is 1. With no respawn pending, it drops to 0.05 when allowed, usable
            // slow motion is on, or when recording mode is enabled and the Multiply key is held.
            // It is then scaled by the vacuum factor.
            var currentFadeValWithAllowanceOfSlowMomoAndSpeedChangerTrigger = this.delayRespawn == null ? ((this.timeIntervalSlowMoAllowed && IsSlowmotionUsable) || (ProfileManager.CurrentProfile.RecordingModeEnabled && keyboardManager.IsDown(Key.Multiply)) ? 0.05f : extraSpeedForCloneRemainAnimAfterClonesIsRefreshed) : extraSpeedForCloneRemainAnimAfterClonesIsRefreshed;
            currentFadeValWithAllowanceOfSlowMomoAndSpeedChangerTrigger *= this.StartVacuum ? GAME_SPEED_IN_VACUUM : 1.0f;

            var intendedTimeScale = currentFadeValWithAllowanceOfSlowMomoAndSpeedChangerTrigger;

            if (ForceSlowmotion)
            {
                // A zero ForcedSlowmotionSpeed means the fixed fallback from
                // getDynamicSlowmotionSpeed is used. Forced slow motion can only lower the target,
                // never raise it.
                var forcedSlowmotionSpeed = ForcedSlowmotionSpeed != 0f ? ForcedSlowmotionSpeed : getDynamicSlowmotionSpeed();
                intendedTimeScale = Math.Min(forcedSlowmotionSpeed, intendedTimeScale);
            }

            // Slow-motion and camera-shake interpolators scale the target further, and the target
            // is floored at 0.
            intendedTimeScale *= this.timeInterpolatorSlowMo * this.timeInterpolatorCameraShake.Value;
            intendedTimeScale = Math.Max(0, intendedTimeScale);

            var timeScaleIncreasing = intendedTimeScale - GameStateController.GameSpeed;

            // Game speed closes the gap at different rates: 8 per second during a respawn, 12 when
            // slowing down, and 3 when speeding up. For example, going from 1 toward 0.05 with dt
            // 0.016 gives 1 + 12*0.016*(-0.95) ≈ 0.818.
            if (this.delayRespawn != null)
            {
                GameStateController.GameSpeed += 8f * realDeltaTime * timeScaleIncreasing;
            }
            else if (ForceSlowmotion)
            {
                GameStateController.GameSpeed = MathTools.InterpolateTowardsValue(GameStateController.GameSpeed, intendedTimeScale, ForcedSlowmotionInterpolationSpeed != 0f ? ForcedSlowmotionInterpolationSpeed : 24f, realDeltaTime);
            }
            else if (timeScaleIncreasing < 0)
            {
                GameStateController.GameSpeed += 12f * realDeltaTime * timeScaleIncreasing;
            }
            else
            {
                GameStateController.GameSpeed += 3f * realDeltaTime * timeScaleIncreasing;
            }
            GameStateController.GameSpeed = Math.Max(0, GameStateController.GameSpeed);

            // Gravity is restored from the room's start value every frame, for both physics and
            // this controller.
            PhysicsManager.Core.Gravity = this.StartGravity;
            this.gravity = this.StartGravity;

            var interpolationGameState = GameStateController.GameSpeed;
            // Background audio slows by 0.095 for each clone in use; with 3 clones and 1
            // available, the target is 0.81. The current value is read from the Normal group and
            // moves toward the target by the gap times realDeltaTime.
            var bgAudioTimeScale = 1.0f - (maxNumberOfClonesAvailable - numberOfClonesAvailable) * 0.095f;
            var currentNormalPlaybackSpeed = SoundManager.Core.GetGroupPlaybackSpeed(SoundPlayerGroup.Normal);
            timeScaleIncreasing = bgAudioTimeScale - currentNormalPlaybackSpeed;
            var interpolationBgAudio = currentNormalPlaybackSpeed + timeScaleIncreasing * realDeltaTime;

            // Voiceover playback follows the game speed directly, so it slows with slow motion.
            SoundManager.Core.SetGroupPlaybackSpeed(SoundPlayerGroup.Voiceover, interpolationGameState);
            SoundManager.Core.SetGroupPlaybackSpeed(SoundPlayerGroup.Background, interpolationBgAudio);

            #region sound related to other worlds
            if (this.playerCharacterControllable != null)
            {
                // Listener depth offset: camera Z + 1480, capped at 0, times 0.3, then clamped to
                // -600. For example, Z = -2480 gives -300, Z = -4000 gives -600, and any Z above
                // -1480 gives 0.
                var thisLevelHeightAtZeroZEvenItIsNegativeValue = Math.Min(0f, (float)GraphicsManager.Camera.Position.Z + 1480);
                var thisHeightInMagnitude = thisLevelHeightAtZeroZEvenItIsNegativeValue * 0.3f;
                thisHeightInMagnitude = MathTools.ClampToRange(thisHeightInMagnitude, -600, 0f);

                // The listener first blends from the last teleport position to the head and is
                // lowered by the depth offset. It then blends toward the camera's XY at that depth
                // by the cutscene weight.
                var interpolatedListenerPosition = MathTools.CosineInterpolate(this.listenerLastPosition, this.playerCharacterControllable.HeadPosition, this.listenerPositionDisablerInterpolator);
                interpolatedListenerPosition.Z += thisHeightInMagnitude;

                this.disableListenerPositionInterpolator = MathTools.InterpolateTowardsValue(this.disableListenerPositionInterpolator, this.IsCutsceneAudioListenerEnabled ? 1 : 0, realDeltaTime, 1);
                SoundManager.Core.ListenerPosition = MathTools.CosineInterpolate(interpolatedListenerPosition, new Vector3D(GraphicsManager.Camera.Position.X, GraphicsManager.Camera.Position.Y, thisHeightInMagnitude), this.disableListenerPositionInterpolator);

                this.listenerPositionDisablerInterpolator = MathTools.InterpolateTowardsValue(this.listenerPositionDisablerInterpolator, 1f, realDeltaTime, 10f);

                // Head velocity is derived from the position change over this frame's scaled
                // deltaTime, then amplified by 1.5 as the listener velocity.
                var playerAmbienceVelocity = this.playerCharacterControllable.HeadPosition - this.playerCharacterControllable.HeadPositionPrev;
                playerAmbienceVelocity.X /= deltaTime;
                playerAmbienceVelocity.Y /= deltaTime;
                playerAmbienceVelocity.Z /= deltaTime;

                SoundManager.Core.ListenerVelocity = playerAmbienceVelocity * 1.5f;
            }
            else
            {
                SoundManager.Core.ListenerPosition = GraphicsManager.Camera.Position;
            }
            #endregion

            if (this.playerCharacterControllable != null && this.sndplayerVacuum != null)
            {
                this.sndplayerVacuum.Position = this.playerCharacterControllable.HeadPosition;
            }

            // Only the camera's Z angle is passed on as listener orientation.
            SoundManager.Core.ListenerOrientation = new Vector3D(0, 0, GraphicsManager.Camera.Angle.Z);

            // Being in a tractor beam or in a vacuum room makes the filter settle quickly, at rate
            // 20 instead of 0.2.
            var soundPlayerSnipVacuum = this.playerCharacterControllable != null && this.playerCharacterControllable.IsInTractorBeam;
            var forceSoundPlayerVacuum = soundPlayerSnipVacuum || this.StartVacuum;
            
            {
                // Resonance targets are 1 by default, 1.5 in a beam and 1.3 in vacuum.
                // Semi-vacuum, checked last, overrides these back to 1.
                var soundPlayersvLowPassResonanceCache = SoundManager.Core.SoundMasteringSettings.FMOD_DSP_LOWPASS_RESONANCE;
                var soundPlayersvLowPassResonanceBase = soundPlayerSnipVacuum ? 1.5f : 1f;
                if (this.StartVacuum) soundPlayersvLowPassResonanceBase = 1.3f;
                if (this.StartSemiVacuum) soundPlayersvLowPassResonanceBase = 1f;

                SoundManager.Core.SoundMasteringSettings.FMOD_DSP_LOWPASS_RESONANCE = MathTools.InterpolateTowardsValue(soundPlayersvLowPassResonanceCache, soundPlayersvLowPassResonanceBase, realDeltaTime, forceSoundPlayerVacuum ? 20 : 0.2f);

                // Cutoff targets are 22000 when open, 850 in a beam, 150 in vacuum and 300 in
                // semi-vacuum. Semi-vacuum always uses rate 2, ahead of the beam and vacuum rate.
                soundPlayersvLowPassResonanceCache = SoundManager.Core.SoundMasteringSettings.FMOD_DSP_LOWPASS_CUTOFF;
                soundPlayersvLowPassResonanceBase = soundPlayerSnipVacuum ? 850 : 22000;

                if (this.StartVacuum) soundPlayersvLowPassResonanceBase = 150f;

                if (this.StartSemiVacuum) soundPlayersvLowPassResonanceBase = 300f;

                SoundManager.Core.SoundMasteringSettings.FMOD_DSP_LOWPASS_CUTOFF = MathTools.InterpolateTowardsValue(soundPlayersvLowPassResonanceCache, soundPlayersvLowPassResonanceBase, realDeltaTime, this.StartSemiVacuum ? 2 : (forceSoundPlayerVacuum ? 20 : 0.2f));
                SoundManager.Core.SoundMasteringSettings.FMOD_DSP_WATCHER_INTENSITY = this.audioWatcherFXIntensity;
                // Writes the edited settings object back through the SoundMasteringSettings
                // setter.
                SoundManager.Core.SoundMasteringSettings = SoundManager.Core.SoundMasteringSettings;
            }
            this.latestFocusTime += realDeltaTime;

            #region gamepad
            float rumbling_gamepad = 0f;

            // Rumble follows a third of the last screen-shake amounts. When a positive threshold
            // is set, values below it are zeroed.
            var fadeInSpeedBasedRumble = (this.cameraController.GetLastScreenShakeAmountX() + this.cameraController.GetLastScreenShakeAmountY()) * 0.33f;
            if (this.GamepadScreenshakeRumbleThreshold > 0f)
            {
                if (fadeInSpeedBasedRumble < this.GamepadScreenshakeRumbleThreshold)
                {
                    fadeInSpeedBasedRumble = 0f;
                }
            }

            gamepadInput.GamepadRumbler.BaseRumble = rumbling_gamepad + (soundPlayerSnipVacuum ? 0f * (1f - this.fadeAmount) * (1f - this.fadeAmount) * 1f : 0f) + fadeInSpeedBasedRumble;
            gamepadInput.GamepadRumbler.Update(realDeltaTime);
            #endregion

            // Checked after all per-frame effects are set; the pause itself is deferred by Pause.
            Globals.inMenu = false;
            if (this.keyboardManager.IsJustPressed(SingleplayerConfig.Current.PauseKey))
            {
                Pause();
            }

            // Play time counts real seconds, so slow motion does not shorten it.
            ProfileManager.CurrentProfile.TimeInGame += realDeltaTime;

            // The base update runs last, after game speed, gravity and audio have been set for
            // this frame.
            base.Update(deltaTime, realDeltaTime);
        }

        public override void Draw()
        {
            // Recording mode hides the clone icons and everything the base class draws.
            if (ProfileManager.CurrentProfile.RecordingModeEnabled) return;

            #region clone icons
            // Clone icons are drawn only while the player holds an item. They run right to left
            // from the bottom-right corner, 30 units inset and 40 apart; with a 1280-wide
            // projection and 3 clones, they sit at x = 1250, 1210 and 1170, drawn additively at
            // scale 0.4.
            if (this.playerCharacterControllable != null && this.playerCharacterControllable.Item != null)
            {
                const float xPos = 30f;
                // Alpha is the lift-call alert plus the pulse, clamped to 0..1 and scaled by HUD
                // alpha, so icons vanish during a respawn.
                var calculatedAlpha = MathTools.ClampToZeroOneRange(callingAlertMultiplier + this.cloneIconPulseAlpha) * GetHudAlphaMultiplier();
                if (calculatedAlpha > 0f)
                {
                    var colorF = new ColorF(1f, 1f, 1f, calculatedAlpha);
                    const float spaceBetweenIcons = 40f;
                    var vector2D = new Vector2D(Globals.RenderWindow.ProjectionSize.X - xPos, Globals.RenderWindow.ProjectionSize.Y - xPos);
                    for (var i = 0; i < numberOfClonesAvailable; i ++)
                    {
                        this.cloneRemainingIcon.Draw(vector2D.X - i * spaceBetweenIcons, vector2D.Y, 0f, 0f, 0.4f, 0.4f, colorF,BlendingMode.Add);
                    }
                }
            }
            #endregion
            base.Draw();
        }

        /// <summary>
        /// Fallback forced slow-motion speed, used when ForcedSlowmotionSpeed is 0.
        /// </summary>
        private static float getDynamicSlowmotionSpeed()
        {
            return 0.0005f;
        }

        /// <summary>
        /// Restart rebuilds the spawn info from the saved profile, keeps the retry flag, and marks
        /// the spawn info as restarting without a virtual spawn target. It passes a null movement
        /// state, so the player starts without carried-over movement.
        /// </summary>
        public override void Restart()
        {
            ProfileManager.CurrentProfile.ClearProgressChangeProviders();
            this.levelModelHandler.DeleteMesh();
            this.playerSpawnInfo = PlayerSpawnInfo.GenerateFromCurrentProfile();

            if (this.retryingLevel == true)
            {
                this.playerSpawnInfo .Retrying = true;
            }

            playerSpawnInfo  .Restarting = true;
            playerSpawnInfo.VirtualSpawnTarget = null;

            new GameSceneSingleplayer(playerSpawnInfo, null);
        }

        /// <summary>
        /// Fades game audio back in over the room's FadeInTime.
        /// </summary>
        private void bootGameAgainOningameReturn()
        {
            SoundManager.UnPauseAndFadeinGameAudio(this.FadeInTime);
            SetIconsVisible();
        }

        /// <summary>
        /// Returning from pause fades audio in over 0.25 s and restores the sky. Unless a fade is
        /// already running, it restarts a 0.3 s fade-in from fully covered. Game speed snaps to 1
        /// instead of easing.
        /// </summary>
        public override void OnReturnFromPause()
        {
            SoundManager.UnPauseAndFadeinGameAudio(0.25f);

            if (this.SkyImageKey != string.Empty)
            {
                GraphicsManager.Renderer.SkyBoxTexture = GraphicsManager.GetTexture(this.SkyImageKey);
            }
            else
            {
                GraphicsManager.Renderer.SkyBoxTexture = null;
            }

            if (this.fadeState != FadeState.FadedOut && this.fadeState != FadeState.FadedIn)
            {
                var fadeDuration = 0.3f;

                this.vignetteFader.FadeAlpha = 1f;
                this.vignetteFader.FadeIn(fadeDuration, this.fadeInColor);
                this.fadeInSpeed = 1f / fadeDuration;
                this.fadeOutSpeed = 1f / fadeDuration;
                this.fadeAmount = 1f;
                this.fadeState = FadeState.FadedIn;
                this.vignetteFader.Update(0f, 0f);
            }

            GameStateController.GameSpeed = 1f;

            #region game test data

            // Test data records where the player was when the game resumed; without a player, the
            // zero vector is recorded.
            if (PrivateConfig.TestDataCollectionEnabled)
            {
                new TestDataPosition((this.playerCharacterControllable == null) ? Vector2D.Zero : this.playerCharacterControllable.Position.ToVector2D(), ScriptFunctions.GameController.CurrentLevelName, TestDataPositionType.Unpause);
            }
            #endregion
        }

        public override void OnLevelStart()
        {
            // Makes this controller the one script functions act on, and registers it for profile
            // progress events.
            ScriptFunctions.GameController = this;

            ProfileManager.CurrentProfile.RegisterProgressChangeProvider(this);

            // Tutorial flags are read once per room, so keys added during this room do not change
            // them.
            cloneCreateTutorialTriggerObtained = ProfileManager.CurrentProfile.IsTriggerProgressKeyAvailable(PROGRESS_KEY_FIRST_CLONE_CREATED);
            swapTutorialTriggerObtained = ProfileManager.CurrentProfile.IsTriggerProgressKeyAvailable(PROGRESS_KEY_FIRST_SWAP_PERFORMED);

            IsAnyLiftCallingConsoleUsedBefore = LiftManager.IsAnyLiftCallingConsoleUsedBefore;
            IsAnyLiftUsedBefore = Lift.IsAnyLiftUsedBefore;
            isTeleportUsedBefore = Teleporter.IsAnyTeleportUsedBefore;

            WorldManager.OnLevelStart();

            // The skybox is assigned on the next Update rather than here.
            this.rebakeSkyShader = true;

            // The extra vignette alpha starts at 1 and decays at the same speed as the main
            // fade-in.
            this.vignetteFader.FadeAlpha = 0f;
            this.vignetteFader.FadeAlphaAddition2 = 1f;
            this.fadeInSpeed = 1f / this.FadeInTime;

            // When re-entering space01 after having left space, the fade is skipped: fadeAmount
            // and the vignette addition start at 0, and lightshaft exposure is raised to 1.3.
            if (this.CurrentLevelName == "space01" && ProfileManager.CurrentProfile.IsGeneralProgressKeyAvailable(PROGRESS_KEY_HAS_LEFT_SPACE))
            {
                this.fadeInSpeed = 10.0f;
                this.StartPostFxLightshaftExposure = 1.3f;
                this.vignetteFader.FadeAlphaAddition2 = 0f;
                this.fadeAmount = 0.0f;
            }

            this.fadeOutSpeed = 1f / this.FadeOutTime;

            this.vignetteFadeSpeed = this.fadeInSpeed;
            this.fadeState = FadeState.FadedIn;

            GraphicsManager.Renderer.SetLightShaftTextureWrappingMode(this.StartPostFxLightshaftTextureWrappingMode);

            this.bootGameAgainOningameReturn();

            if (this.isSubtitleHudFromSpawnInfo)
            {
                this.subtitleHud.OnLevelSceneCreated();
            }

            this.gamepadInput.GamepadRumbler.Reset();
            this.gravity = this.StartGravity;

            // Three passes over the entities. First, EditorUpdate and Init run, and triggables
            // with a group name are collected. Next, triggers are linked to them. Last, PostInit
            // runs and the player spawns. Every Init finishes before any linking, and every link
            // exists before any PostInit.
            var triggables = new List<ITriggable>();

            var cachedBoolForCloneSpawnPusher = false;

            var entities = SceneManager.GetEntityList();
            var x = entities.Count;
            for (var i = 0; i < x; i++)
            {
                var entity = entities[i];
                if (!entity.IsRemoved)
                {
                    entity.EditorUpdate(0, 0);

                    var initializable = entity as IInitializable;
                    if (initializable != null)
                    {
                        initializable.Init(this);
                    }

                    ITriggable destTriggable = entity as ITriggable;
                    if (destTriggable != null && !string.IsNullOrEmpty(destTriggable.TriggableGroupName))
                    {
                        triggables.Add(destTriggable);
                    }
                }
            }

            var cachedTriggablesCount = triggables.Count;
            // Each trigger is matched against every collected triggable. The normal group is
            // tested first, so a triggable whose group matches both names joins only the normal
            // list.
            for (var j = 0; j < x; j++)
            {
                ITrigger Enabler = entities[j] as ITrigger;
                if (Enabler != null)
                {
                    var hasTrigger = !string.IsNullOrEmpty(Enabler.TriggerGroupName);
                    var hasInvertedTrigger = !string.IsNullOrEmpty(Enabler.InvertedTriggerGroupName);

                    var triggerGroupNameCachedValue = Enabler.TriggerGroupName;
                    var invertedTriggerGroupNameCachedValue = Enabler.InvertedTriggerGroupName;

                    for (var k = 0; k < cachedTriggablesCount; k++)
                    {
                        ITriggable destTriggable = triggables[k];
                        if (hasTrigger && destTriggable.TriggableGroupName == triggerGroupNameCachedValue)
                        {
                            Enabler.AddEntityToTrigger(destTriggable);
                        }
                        else if (hasInvertedTrigger && destTriggable.TriggableGroupName == invertedTriggerGroupNameCachedValue)
                        {
                            Enabler.AddEntityToInvertedTrigger(destTriggable);
                        }
                    }
                }
            }
            // The entity list is fetched again so entities added during Init also receive
            // PostInit. Entities not part of the level get EditorUpdate(0, 0) immediately before
            // PostInit.
            entities = SceneManager.GetEntityList();
            x = entities.Count;
            for (var i = 0; i < x; i++)
            {
                Entity entity = entities[i];
                if (!entity.IsRemoved)
                {
                    if (entity.IsPartOfLevel)
                    {
                        var postInitializable = entity as IPostInitializable;
                        if (postInitializable != null)
                        {
                            postInitializable.PostInit(this);
                        }
                    }
                    else
                    {
                        var postInitializable = entity as IPostInitializable;
                        if (postInitializable != null)
                        {
                            entity.EditorUpdate(0, 0);
                            postInitializable.PostInit(this);
                        }
                    }

                    // The player spawns at the door matching SpawnDoorId only when no saved
                    // position is used and the door has no DoorWordKey. The first match wins, and
                    // later duplicates are logged and skipped. If nothing matches and no position
                    // is saved, no player is created here.
                    var door = entity as Door;
                    if (door != null)
                    {
                        door.gameController = this;
                        if (!this.playerSpawnInfo.UseSpawnPosition && door.DoorId == this.playerSpawnInfo.SpawnDoorId && door.DoorWordKey == null)
                        {
                            if (cachedBoolForCloneSpawnPusher)
                            {
                                Log.Write("WARNING: More than one door has the same ID(level=\"" + this.playerSpawnInfo.CurrentLevelName + "\", ID=\"" + this.playerSpawnInfo.SpawnDoorId + "\"). No clone player created.", DebugLevel.Errors);
                                continue;
                            }
                            cachedBoolForCloneSpawnPusher = true;
                            this.createPlayerDependingOnGameSessionData(door);
                        }
                    }
                }
            }

            // A saved position spawns the player facing right with no initial impulse.
            if (this.playerSpawnInfo.UseSpawnPosition)
            {
                this.createPlayerDependingOnGameSessionData(false, new Vector2D(playerSpawnInfo.SpawnPositionX, this.playerSpawnInfo.SpawnPositionY), FacingDirection.Right, 0f, this.HasNoSwapper);
            }

            // sounds
            if (this.StartVacuum)
            {
                bool flag;
                this.sndplayerVacuum = SoundManager.PlayStream(SingleplayerConfig.Current.VacuumLoopSound, SoundStreamChannel.Secondary, -1f, 0.2f, false, out flag);
                this.sndplayerVacuum.IsPlaying = true;
            }
            else
            {
                SoundManager.Core.FadeOutStreamWithGivenSound(SingleplayerConfig.Current.VacuumLoopSound, SoundStreamChannel.Secondary, 2.0f);
            }

            // saving
            WorldManager.OnProgressChanged(new ProgressKeyEvent(true, PROGRESS_KEY_IN_NEW_ROOM));

            if (!playerSpawnInfo.DontSaveProgress && playerCharacterControllable != null)
            {
                playerCharacterControllable.OnSave();
            }

            // The map is built after the player exists, and sound is updated once with zero time.
            pdaHud.GenerateMap();

            SoundManager.Core.Update(0f, 0f);

            // textures
            if (NeededTextureKeys != null)
            {
                TextureStreamManager.Instance.LoadTextures(NeededTextureKeys.Items, true);
            }

            if (this.LevelVersion < 2)
            {
                this.levelModelHandler.GenerateMesh();
            }
            else
            {
                var doorLinkageData = WorldManager.GetDoorLinkageData(CurrentLevelName);
                var dict = doorLinkageData == null ? null : doorLinkageData.doorLinks;

                if (dict != null)
                {
                    foreach (var door in dict)
                    {
                        var levelName = door.Value.otherLevelName;
                        var textureKeyList = WorldManager.GetTextureKeys(levelName);
                        if (textureKeyList != null)
                        {
                            TextureStreamManager.Instance.LoadTextures(textureKeyList, false);
                        }
                    }
                }
            }

            // Streamed textures no longer used are freed and a garbage collection is forced before
            // the game state is told a new level has started.
            TextureStreamManager.Instance.FreeUnUsedStreamedTextures();
            GC.Collect();

            GameStateController.OnNewLevelStart();
        }

        public override void OnLevelEnd()
        {
            // Teardown runs before the next scene is built: providers, sky, vacuum sound, pending
            // respawn, physics subscriptions and mesh.
            ProfileManager.CurrentProfile.ClearProgressChangeProviders();

            GraphicsManager.Renderer.SkyBoxTexture = null;

            if (this.sndplayerVacuum != null)
            {
                this.sndplayerVacuum.FadeOutAndRemove(1f);
            }

            if (this.delayRespawn != null)
            {
                this.delayRespawn.Stop();
            }

            PhysicsManager.Core.ClearAllEventSubscriptions();

            this.levelModelHandler.DeleteMesh();

            // The player's movement state is carried into the next room; with no player, the next
            // room receives null.
            CharacterMovementState movementState = null;
            if (playerCharacterControllable != null)
            {
                movementState = playerCharacterControllable.MovementState;
            }

            // A normal exit lets the subtitle HUD branch for the room ending. A death resets it as
            // if a new scene had been created.
            if (this.playerSpawnInfo.IsDead == false)
            {
                this.subtitleHud.OnRoomEndingBranch();
            }
            else
            {
                this.subtitleHud.OnPlayerDead();
                this.subtitleHud.OnLevelSceneCreated();
            }

            TextureStreamManager.Instance.LoadTexturesToGPUOnRoomEnd();
            TextureStreamManager.Instance.ResetTextureRefCounts();

            // Storing the HUD in the spawn info is what lets the next controller's constructor
            // reuse it.
            this.playerSpawnInfo.SubtitleHudIntance = this.subtitleHud;

            new GameSceneSingleplayer(playerSpawnInfo, movementState);
        }

        public override Entity GetPlayerEntity()
        {
            return this.playerCharacterControllable;
        }

        /// <summary>
        /// NPCs are marked as NPCs and tracked. hasItem is passed negated in one argument and as-is
        /// in the next.
        /// </summary>
        public override IScriptableCharacter SpawnNPC(float x, float y, bool hasItem, bool hasFaceLight, string customTextureNamePrefix)
        {
            var temp = new EchoBane(x, y, FacingDirection.Right, true, false, false, !hasItem, hasItem, this, customTextureNamePrefix, hasFaceLight);
            temp.IsNpc = true;
            this.trackedCharacter.Add(temp);
            return temp;
        }

        /// <summary>
        /// Ignores characters that are not ICharacterControllable, and never adds the same
        /// character twice.
        /// </summary>
        public override void SetCharacterIsTracked(IScriptableCharacter character, bool isTracked)
        {
            ICharacterControllable c = character as ICharacterControllable;
            if (c != null)
            {
                if (isTracked)
                {
                    if (!this.trackedCharacter.Contains(c))
                    {
                        this.trackedCharacter.Add(c);
                    }
                }
                else
                {
                    this.trackedCharacter.Remove(c);
                }
            }
        }

        public override void OnPlayerCreate(ICharacterControllable createdPlayer)
        {
            this.trackedCharacter.Add(createdPlayer);
        }

        /// <summary>
        /// Each clone uses one available clone and increments the profile's creation count. This
        /// method places no lower bound on the available count.
        /// </summary>
        public override void OnCloneCreate(ICharacterControllable createdClone)
        {
            numberOfClonesAvailable -= 1;
            this.trackedCharacter.Add(createdClone);

            ProfileManager.CurrentProfile.ClonesCreated += 1;
            if (!this.cloneCreateTutorialTriggerObtained)
            {
                ProfileManager.CurrentProfile.AddTriggerProgressKey(PROGRESS_KEY_FIRST_CLONE_CREATED);
            }

            SetIconsVisible();
        }

        /// <summary>
        /// A clone is refunded only if it was tracked and is not an NPC; the count is capped at the
        /// maximum, so 3 of 3 stays 3. Each refund also restarts the icon pulse and counts a clone
        /// kill.
        /// </summary>
        public override void OnCloneDie(ICharacterControllable deadClone)
        {
            bool IsCloneInTheGame = this.trackedCharacter.Remove(deadClone);
            var isCloneNotNpc = !deadClone.IsNpc ;

            if (IsCloneInTheGame == true && isCloneNotNpc == true)
            {
                numberOfClonesAvailable++;
                if (numberOfClonesAvailable > maxNumberOfClonesAvailable)
                {
                    numberOfClonesAvailable = maxNumberOfClonesAvailable;
                }

                SetIconsVisible();

                this.recalculateExpandedCloneIconSfxSpeed();
                ProfileManager.CurrentProfile.CloneMurders += 1;
            }
        }

        /// <summary>
        /// The IsDead guard makes this run once per death. When CanRestartOnDeath is set, a Respawn
        /// is created after a 0.5 s delay, and delayRespawn stays set, which blocks Pause and
        /// shifts Update's effects.
        /// </summary>
        public override void OnPlayerDie()
        {
            if (this.playerSpawnInfo.IsDead == true) return;

            if (this.sndplayerVacuum != null)
            {
                this.sndplayerVacuum.FadeOutAndRemove(0.3f);
            }

            if (this.subtitleHud != null)
            {
                this.subtitleHud.OnPlayerDead();
            }

            new GamepadRumble(1f, 0.2f, false, false).Register();

            if (this.CanRestartOnDeath)
            {
                ProfileManager.CurrentProfile.OwnDeaths += 1;
                this.playerSpawnInfo.IsDead = true;

                this.delayRespawn = SceneManager.CurrentScene.DelayManager.Create(0.5f, false, false, 
                    new Action<Delay>(delegate
                    {
                        new Respawn(this);     
                    })
                );
            }
        }

        /// <summary>
        /// Fades and pauses audio, targets the same spawn info, and fades out over 0.35 s. Update
        /// then sees IsDead and resets progress and audio before reloading.
        /// </summary>
        public override void OnDeathRespawnRequested()
        {
            SoundManager.FadeoutAndPauseGameAudio(0.3f);
            SetChangeLevelDataForFadeOut(this.playerSpawnInfo);
            FadeOut(0.35f);
        }

        /// <summary>
        /// The icon pulse plays only when the count actually changes.
        /// </summary>
        public override void ResetNumberOfAvailableClones()
        {
            if (numberOfClonesAvailable != maxNumberOfClonesAvailable)
            {
                this.recalculateExpandedCloneIconSfxSpeed();
            }
            numberOfClonesAvailable = maxNumberOfClonesAvailable;
        }

        /// <summary>
        /// The listener glide restarts from the pre-teleport position, with Z zeroed, because the
        /// weight returns to 0. The camera snaps to the player. Only a swap adds the swap tutorial
        /// key.
        /// </summary>
        public override void OnCharacterTeleport(bool isSwap)
        {
            this.listenerLastPosition = SoundManager.Core.ListenerPosition;
            this.listenerLastPosition.Z = 0;

            this.cameraController.SetCameraToPlayerPos();

            if (!this.swapTutorialTriggerObtained)
            {
                if (isSwap)
                {
                    ProfileManager.CurrentProfile.AddTriggerProgressKey(PROGRESS_KEY_FIRST_SWAP_PERFORMED);
                }
            }

            this.listenerPositionDisablerInterpolator = 0.0f;
        }

        /// <summary>
        /// Returns the tracked list instance itself.
        /// </summary>
        public override List<ICharacterControllable> CharacterEntities
        {
            get
            {
                return this.trackedCharacter;
            }
        }

        public override void GenerateMapGeometryObstacles()
        {
            this.pdaHud.GenerateMapObstacles();
        }

        /// <summary>
        /// Records gravity flip, level and position with UseSpawnPosition set, so the next load
        /// spawns here instead of at a door. The profile is saved even when no player exists.
        /// </summary>
        public override void SaveIncludingPlayerPosition()
        {
            if (this.playerCharacterControllable != null)
            {
                this.playerSpawnInfo.IsCharacterGravityFlipped = this.playerCharacterControllable.IsFlippedAroundXAxis;
                this.playerSpawnInfo.ReturnToAfterDeathPosition = false;
                this.playerSpawnInfo.CurrentLevelName = this.CurrentLevelName;
                this.playerSpawnInfo.SpawnPositionX = playerCharacterControllable.XPosition;
                this.playerSpawnInfo.SpawnPositionY = playerCharacterControllable.YPosition;
                this.playerSpawnInfo.UseSpawnPosition = true;

                ProfileManager.CurrentProfile.SetCurrentPlayerPosition(this.playerSpawnInfo);
            }

            ProfileManager.CurrentProfile.SaveAll();
        }

        /// <summary>
        /// With no subtitle HUD, the voiceover volume is 0.
        /// </summary>
        public override float GetVoiceoverVolume()
        {
            if (this.subtitleHud == null)
            {
                return 0f;
            }
            return this.subtitleHud.GetCurrentSubtitleVolume();
        }

        /// <summary>
        /// Uses the room's FadeOutTime unless a fade-out is already in progress.
        /// </summary>
        public override void FadeOut()
        {
            if (this.fadeState != FadeState.FadedOut)
            {
                this.FadeOut(this.FadeOutTime);
            }
        }

        /// <summary>
        /// The state switches to FadedOut at once, so repeated calls return early. An interpolator
        /// runs from the current FadeValue to 0 over the fade time. Each step sets fadeAmount = 1 -
        /// value and scales the captured voiceover volume; a value of 0.45 normalizes to (0.45 +
        /// 0.1) / 1.1 = 0.5, which halves it. Completion forces fadeAmount to exactly 1, which
        /// Update's level-end check requires.
        /// </summary>
        public override void FadeOut(float fadeOutTime)
        {
            if (this.fadeState == FadeState.FadedOut)
            {
                return;
            }

            this.fadeOutSpeed = 1f / fadeOutTime;
            this.fadeState = FadeState.FadedOut;
            this.vignetteFader.FadeOut(fadeOutTime, ColorF.Black);

            float groupVolume = SoundManager.Core.GetGroupVolume(SoundPlayerGroup.Voiceover);
            SoundManager.Core.GetEnvironmentMasterFade();

            var voiceoverFadeTime = getVoiceoverFadeTimeWhenExiting(fadeOutTime);

            if (this.fadeOutInterpolator == null)
            {
                this.fadeOutInterpolator = SceneManager.CurrentScene.InterpolatorManager.Create(1f - this.fadeAmount, 0f, voiceoverFadeTime, false, delegate (Interpolator a)
                {
                    SoundManager.Core.SetGroupVolume(SoundPlayerGroup.Voiceover, MathTools.ClampToZeroOneRange(MathTools.MinMaxNormalize(a.Value, -0.1f, 1f) * groupVolume));
                    this.fadeAmount = 1f - a.Value;
                }, delegate (Interpolator a)
                {
                    this.fadeAmount = 1f;
                    this.vignetteFader.FadeAlpha = 1f;
                });
            }
        }

        /// <summary>
        /// Returns the fade-out time unchanged, so voiceover fades with the screen.
        /// </summary>
        private static float getVoiceoverFadeTimeWhenExiting(float fadeOutTime)
        {
            return fadeOutTime;
        }

        /// <summary>
        /// Single-player level path: the single-player directory, the level name, then the level
        /// file extension.
        /// </summary>
        public override string GetLevelFilePath(string levelName)
        {
            return FileHandling.PathSpLevels + levelName + FileHandling.FileExtensionLevel;
        }

        public void Pause()
        {
            // Pausing is refused during a respawn, when the room disallows it, or while the PDA
            // holds the escape key. Audio fades for 0.05 s before the scene swap.
            if (this.CanPauseWhenNotRespawning && this.delayRespawn == null && !this.pdaHud.HasReservedEscapeKey)
            {
                this.waitingForPausingGame = true;
                SoundManager.FadeoutAndPauseGameAudio(0.05f);
                GraphicsManager.Renderer.BlackOutEnabled = true;

                #region game test data
                if (PrivateConfig.TestDataCollectionEnabled)
                {
                    new TestDataPosition((this.playerCharacterControllable == null) ? Vector2D.Zero : this.playerCharacterControllable.Position.ToVector2D(), ScriptFunctions.GameController.CurrentLevelName, TestDataPositionType.Pause);
                }
                #endregion
                // After the delay, the current frame's update is stopped and a new scene becomes
                // current. The pause screen gets the game scene, physics world and camera pose so
                // it can return to them.
                SceneManager.CurrentScene.DelayManager.Create(0.05f, false, delegate (Delay a)
                {
                    GameStateController.StopCurrentFrameUpdate();
                    var pauseScene = new Scene(new CullingSystemBruteForce());
                    var gameScene = SceneManager.CurrentScene;
                    SceneManager.CurrentScene = pauseScene;
                    new PauseScreen(this, gameScene, PhysicsManager.Core.CurrentWorld, GraphicsManager.Camera.Position, GraphicsManager.Camera.Angle, true);

                    this.waitingForPausingGame = false;
                });
            }
        }

        /// <summary>
        /// Restarts the icon pulse: any running one is stopped. A new interpolator runs from the
        /// current value to Pi over 1.5 s and stores sin of each step. Starting from 0, the stored
        /// value rises to 1 halfway and falls back to about 0.
        /// </summary>
        void recalculateExpandedCloneIconSfxSpeed()
        {
            if (this.shakeOfClonesRemaining != null)
            {
                this.shakeOfClonesRemaining.Stop();
                this.shakeOfClonesRemaining = null;
            }

            this.shakeOfClonesRemaining = SceneManager.CurrentScene.InterpolatorManager.Create(iconCloneRemainingShakeKickPulsateInterpolator, MathHelper.Pi, 1.5f, false, delegate (Interpolator a)
            {
                iconCloneRemainingShakeKickPulsateInterpolator = (float)Math.Sin(a.Value);
            }, 
            delegate (Interpolator a)
            {
                this.shakeOfClonesRemaining = null;
            });
        }

        private void createPlayerDependingOnGameSessionData(Door door)
        {
            // Spawn position is the door position plus its offset, with the Y offset negated under
            // flipped gravity. A door at (500, 200) with offset (0, -40) and flipped gravity gives
            // (500, 240). A spawnFace of -1 adds 180 degrees to the rotation.
            door.SetOpenedNow(false);
            var xyCache = door.Position.ToVector2D();

            var xyPlayerSpawnOffset = new Vector2D(xyCache.X, xyCache.Y);

            xyPlayerSpawnOffset.X += door.PlayerSpawnPositionOffset.X;
            xyPlayerSpawnOffset.Y += door.PlayerSpawnPositionOffset.Y * (this.playerSpawnInfo.IsCharacterGravityFlipped ? -1 : 1);

            var combinedRotationOfBoth = door.ZAngle + (((int)door.spawnFace == -1) ? 180 : 0);
            this.createPlayerDependingOnGameSessionData(true, xyPlayerSpawnOffset, door.spawnFace, combinedRotationOfBoth, this.HasNoSwapper);
        }

        private void createPlayerDependingOnGameSessionData(bool shouldIncludeExtras, Vector2D xyPos, FacingDirection facingDirection, float combinedRotationOfBoth, bool bornWithNoSwapper)
        {
            // create player
            this.playerCharacterControllable = new EchoBane(xyPos.X, xyPos.Y, facingDirection, false, true, this.playerSpawnInfo.IsCharacterGravityFlipped,
                bornWithNoSwapper, false, this, (this.PlayerHasRescueSpacesuit) ? EchoBane.CONST_RESCUE_SPACESUIT_KEY : null, true);

            // One fixed 0.02 s update runs before the carried-over movement state is applied and
            // the camera is placed.
            this.playerCharacterControllable.Update(0.02f, 0.02f);

            if (this.movementState != null)
            {
                this.playerCharacterControllable.MovementState = this.movementState;
            }
            #region camera behavior
            // The camera, its target and its position buffer are all set to the spawn point,
            // offset toward the mouse and capped at MaxMouseOffsetDistance, so the camera does not
            // pan in from the previous position.
            Vector3D cacheVert = xyPos.ToVector3D(this.cameraController.Z);

            this.cameraController.Position = cacheVert;
            GraphicsManager.Camera.Position = this.cameraController.Position;

            Vector2D vectorMousePoint = GraphicsManager.Camera.MouseToWorldPoint(this.mouseCursor.Position);
            Vector3D maxVelo = 0f * (vectorMousePoint - xyPos).ToVector3D(0f);
            if (maxVelo.Magnitude > this.cameraTarget.MaxMouseOffsetDistance)
            {
                maxVelo.Magnitude = this.cameraTarget.MaxMouseOffsetDistance;
            }
            cameraController.Position = cacheVert + maxVelo;

            cameraTarget.XPosition = cameraController.XPosition;
            cameraTarget.YPosition = cameraController.YPosition;

            cameraController.PositionBuffer = cameraController.Position;

            GraphicsManager.Camera.Position = cameraController.Position;

            #endregion

            // Door spawns in weak gravity (squared magnitude under 10) get a small push of 0.1
            // along the door's rotation; at 180 degrees this is (-0.1, 0).
            if (shouldIncludeExtras)
            {
                Vector2D standardGravity = this.StartGravity;
                if (standardGravity.MagnitudeSq < 10f)
                {
                    Vector2D calculatedGravity = new Vector2D(0.1f, 0f).Rotated(-MathTools.ToRadians(combinedRotationOfBoth));
                    this.playerCharacterControllable.ApplyImpulse(calculatedGravity);
                }
            }
        }

        private void SetIconsVisible()
        {
        }
        
        /// <summary>
        /// Forwards the event to every progress listener in the current scene, then to the world
        /// manager; nothing is forwarded in the editor.
        /// </summary>
        public void OnProgressChanged(ProgressKeyEvent changeEvent)
        {
            if (!Globals.inEditor)
            {
                List<Entity> entityList = SceneManager.CurrentScene.GetEntityList();
                int count = entityList.Count;
                for (int i = 0; i < count; ++i)
                {
                    IProgressChangeListener progressChangeListener = entityList[i] as IProgressChangeListener;
                    if (progressChangeListener != null)
                        progressChangeListener.OnProgressChanged(changeEvent);
                }
                WorldManager.OnProgressChanged(changeEvent);
            }
        }

        /// <summary>
        /// On a profile save, the player entity also saves its own state, if it exists.
        /// </summary>
        public void OnProgressSaved()
        {
            if (playerCharacterControllable != null)
            {
                playerCharacterControllable.OnSave();
            }
        }
    }
}
