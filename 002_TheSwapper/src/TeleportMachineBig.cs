using System.ComponentModel;
using System.Drawing.Design;
using System;
using System.Reflection;
using AdvanceMath;
using TE;

namespace TheSwapper {
    /// <summary>
    /// Entity for teleporting to other levels.
    /// </summary>
    [EditableAttribute("TeleportMachineBig", Info = "Allows the player to teleport around the game world.", Group = "Dynamic:Machines", EditorImageName = "light_console")]
    [ObfuscationAttribute(Feature = "properties renaming")]
    public class TeleportMachineBig : NormalMappedProp, IInitializable, IDontFlipXOnEditor, IMapRenderableObject, IProgressChangeListener {
        [FieldStaticInitAttribute("teleport_big")]
        private static ISound sndTeleport;

        [FieldStaticInitAttribute("teleport_big_uncalibrated")]
        private static ISound sndTeleportUncalibrated;

        [FieldStaticInitAttribute("teleport_hum")]
        private static ISound sndTeleportHum;

        [FieldStaticInitAttribute("map_teleporticon")]
        private static ITexture texMapIcon;

        [FieldStaticInitAttribute("map_teleportmachinebig")]
        private static TranslatedString strMapDescription;

        private readonly KeyboardState keyboard = InputManager.GetInput(0).KeyboardState;

        private float mapIconAngle;

        private ScriptInstance targetDoorIdScript;
        private ScriptInstance targetLevelNameScript;
        private ScriptInstance hasPowerScript;
        private ScriptInstance onInteractScript;

        private GameControllerSingleplayer gameController;

        /// <summary>
        /// Returns true if player already have used this machine.
        /// </summary>
        private bool isInteracted;

        /// <summary>
        /// Returns true if player is using this machine's map screen.
        /// </summary>
        private bool isInteracting;

        /// <summary>
        /// Returns true if player has finished interaction, used to one-time execute of finish actions.
        /// </summary>
        private bool hasFinishedInteraction;

        private OBRect2D collisionBoundingShape;

        /// <summary>
        /// Returns true if player is colliding with the teleport machine.
        /// </summary>
        private bool playerWasColliding;

        private UseIndicator indicator;

        private UseIndicatorInWorld indicatorInWorldKey;

        private Light teleportLight;

        private bool hasPower;

        private readonly TeleportFx fx;

        private ISoundPlayer sndPlayerHum;

        [EditableAttribute("TargetLocationDoorIdcriptSrc")]
        [Browsable(false)]
        public ScriptSourceCode TargetLocationDoorIdScriptSrc { get; set; }
        [EditableAttribute("TargetLocationLevelNameScriptSrc")]
        [Browsable(false)]
        public ScriptSourceCode TargetLocationLevelNameScriptSrc { get; set; }
        [EditableAttribute("CalibrationPercentScriptSrc")]
        [Browsable(false)]
        public ScriptSourceCode CalibrationPercentScriptSrc { get; set; }

        [Category("Teleport")]
        [EditableAttribute("CanBeInteracted", DefaultValue = true)]
        [PropertyOrder(1.0f)]
        public bool CanBeInteracted { get; set; }

        [CategoryAttribute("Teleport")]
        [EditableAttribute("DoorId")]
        [PropertyOrder(2.0f)]
        public int DoorId { get; set; }

        [PropertyOrder(1.0f)]
        [CategoryAttribute("Teleport")]
        [EditableAttribute("CustomInteractTextKey", DefaultValue = "")]
        public string CustomInteractTextKey { get; set; }

        [CategoryAttribute("Teleport")]
        [EditableAttribute("OnInteractScriptSourceCode", IsNotSerialized = true)]
        [Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        [PropertyOrderAttribute(4.0f)]
        public string OnInteractScriptSourceCode {
            get { return OnInteractScriptSrc.Text; }
            set { OnInteractScriptSrc.Text = value; }
        }

        [CategoryAttribute("Teleport")]
        [EditableAttribute("NoMap", DefaultValue = false)]
        [PropertyOrderAttribute(5.0f)]
        public bool UseScriptsToGetTarget { get; set; }

        [CategoryAttribute("Teleport")]
        [EditableAttribute("TargetLocationDoorIdScriptSourceCode", IsNotSerialized = true)]
        [Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        [PropertyOrderAttribute(6.0f)]
        public string TargetLocationDoorIdScriptSourceCode {
            get { return TargetLocationDoorIdScriptSrc.Text; }
            set { TargetLocationDoorIdScriptSrc.Text = value; }
        }

        [CategoryAttribute("Teleport")]
        [EditableAttribute("TargetLocationLevelNameScriptSourceCode", IsNotSerialized = true)]
        [Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        [PropertyOrderAttribute(7.0f)]
        public string TargetLocationLevelNameScriptSourceCode {
            get { return TargetLocationLevelNameScriptSrc.Text; }
            set { TargetLocationLevelNameScriptSrc.Text = value; }
        }

        [CategoryAttribute("Teleport")]
        [EditableAttribute("CalibrationPercentScriptSourceCode", IsNotSerialized = true)]
        [Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        [PropertyOrderAttribute(8.0f)]
        public string CalibrationPercentScriptSourceCode {
            get { return CalibrationPercentScriptSrc.Text; }
            set { CalibrationPercentScriptSrc.Text = value; }
        }

        [CategoryAttribute("Teleport")]
        [EditableAttribute("LightColor", DefaultValue = LightColorValue.DodgerBlue)]
        [DescriptionAttribute("The console's screen's color.")]
        [PropertyOrderAttribute(9.0f)]
        public LightColorValue LightColor { get; set; }

        [CategoryAttribute("Teleport")]
        [EditableAttribute("ShouldBeVisibleOnMap", DefaultValue = true)]
        [PropertyOrderAttribute(10.0f)]
        public bool ShouldBeVisibleOnMap { get; set; }

        [EditableAttribute("OnInteractScriptSrc")]
        [Browsable(false)]
        public ScriptSourceCode OnInteractScriptSrc { get; set; }

        public TeleportMachineBig()
            : base(GraphicsManager.GetShaderTexture("lab_donut"), EntityGeometryPreBatchingType.Dynamic) {
            TargetLocationDoorIdScriptSrc = new ScriptSourceCode();
            TargetLocationLevelNameScriptSrc = new ScriptSourceCode();
            CalibrationPercentScriptSrc = new ScriptSourceCode();
            OnInteractScriptSrc = new ScriptSourceCode();
            float scale = 1.0f;
            XScale = scale;
            YScale = scale;
            ShaderTextureObj.Scale = Scale;

            CanBeInteracted = true;
            CustomInteractTextKey = "";
            Info = new MapRenderableObjectInfo {
                MapRenderableObjectType = MapRenderableObjectType.Teleporter,
            };
            Info.Magnet = new Magnet();
            ShouldBeVisibleOnMap = true;

            fx = new TeleportFx(true);
        }

        public override void Update(float deltaTime, float realDeltaTime) {
            if(teleportLight != null) {
                if(CanBeInteracted && hasPower) {
                    if(sndPlayerHum == null) {
                        sndPlayerHum = SoundManager.PlaySound(sndTeleportHum, position, 0, 0, true);
                        sndPlayerHum.FadeIn(0.5f);
                    } else {
                        if(!sndPlayerHum.IsPlaying) {
                            sndPlayerHum.IsPlaying = true;
                        }
                    }
                    teleportLight.Intensity = Matf.InterpolateTowardsValue(teleportLight.Intensity, 4.0f, deltaTime, 1.0f);
                } else {
                    teleportLight.Intensity = Matf.InterpolateTowardsValue(teleportLight.Intensity, 0, deltaTime, 4.0f);
                    if(sndPlayerHum != null) {
                        sndPlayerHum.IsPlaying = false;
                    }
                }
            }

            if(isInteracted == false && gameController != null && gameController.playerCharacter != null && gameController.playerCharacter.IsAlive) {
                BoundingShape.ZPos = 0;
                bool playerIsColliding = gameController.playerCharacter.IsSafelyOnGround && gameController.playerCharacter.CollidesWith(collisionBoundingShape);
                if(playerIsColliding && !isInteracting) {
                    if(CanBeInteracted) {
                        if(hasPower) {
                            if(indicator == null) {
                                string useLangKey = string.IsNullOrEmpty(CustomInteractTextKey) ? "teleportmachine_press" : CustomInteractTextKey;
                                indicator = new UseIndicator(gameController, useLangKey);
                            } else {
                                indicator.FadeIn();
                            }
                            if(indicatorInWorldKey == null) {
                                indicatorInWorldKey = new UseIndicatorInWorld(gameController);
                                Vector2D pos = new Vector2D(-26, -670);
                                pos.Rotate(Matf.ToRadians(90 - ZAngle));
                                indicatorInWorldKey.Position = Position + pos;
                                indicatorInWorldKey.ZPosition += 6;
                            }
                            if(keyboard.IsJustPressed(Program.Assets.KeyInteract) && !keyboard.IsDown(Program.Assets.keyQuickShowHideMap)) {
                                onInteractScript.Execute(typeof(bool));
                                if(UseScriptsToGetTarget) {
                                    OnInteract((string)targetLevelNameScript.Execute(typeof(String)), Convert.ToInt32(targetDoorIdScript.Execute(typeof(double))));
                                } else {
                                    DisplayMapScreen();
                                }
                            }
                        } else {
                            if(indicator == null) {
                                indicator = new UseIndicator(gameController, "teleportmachine_nopower");
                            } else {
                                indicator.FadeIn();
                            }
                        }
                    } else {
                        if(indicator == null) {
                            indicator = new UseIndicator(gameController, "teleportmachine_malfunction");
                        } else {
                            indicator.FadeIn();
                        }
                    }
                    if(indicatorInWorldKey != null) {
                        indicatorInWorldKey.FadeIn();
                    }
                    playerWasColliding = true;
                } else {
                    if(!playerIsColliding && playerWasColliding) {
                        if(!UseScriptsToGetTarget) {
                            HideMapScreen();
                        }
                        playerWasColliding = false;
                    }
                    if(indicator != null) {
                        indicator.FadeOutAndRemove();
                        if(indicator.Alpha <= 0) {
                            indicator = null;
                        }
                    }
                    if(indicatorInWorldKey != null) {
                        indicatorInWorldKey.FadeOut();
                    }
                }
            } else {
                if(hasFinishedInteraction == false && isInteracted == true && gameController != null) {
                    if(indicator != null) {
                        indicator.FadeOutAndRemove();
                        indicator = null;
                    }
                    if(indicatorInWorldKey != null) {
                        indicatorInWorldKey.FadeOutAndRemove();
                        indicatorInWorldKey = null;
                    }
                    hasFinishedInteraction = true;
                }
            }

            if(teleportLight != null) {
                teleportLight.WavingSpeed = Matf.LinearInterpolate(2.0f, 20.0f, indicator == null ? 0 : indicator.Alpha);
                teleportLight.WavingAmplitude = Matf.LinearInterpolate(0.2f, 0.05f, indicator == null ? 0 : indicator.Alpha);
                fx.SetIntensity(teleportLight.Intensity * (this.isInteracted ? 4 : 1));
            }

            base.Update(deltaTime, realDeltaTime);
        }

        public override void EditorUpdate(float deltaTime, float realDeltatime) {
            fx.Position = this.position;
            base.EditorUpdate(deltaTime, realDeltatime);
        }

        /// <summary>
        /// Called when player collides with the teleporter and press Interaction Button.
        /// </summary>
        public void OnInteract(string targetLevelName, int targetDoorId) {
            if(isInteracted == false) {
                isInteracted = true;
                gameController.playerCharacter.PlayTeleportationAnimation();
                SoundManager.PlaySound(Program.Assets.sndBeepInteractionGo, gameController.playerCharacter.Position);
                ISoundPlayer teleportSoundPlayer = SoundManager.PlaySound(sndTeleport, position);
                teleportSoundPlayer.PlaybackSpeed = 0.8f;
                teleportSoundPlayer.PositionOnListener = true;
                TeleportDelayed(targetLevelName, targetDoorId);
            }
        }

        /// <summary>
        /// Hide the map view of this teleporter.
        /// </summary>
        public void HideMapScreen() {
            if(gameController.pdaHud.IsTeleportInteractionEnabled) {
                SoundManager.PlaySound(Program.Assets.sndPdaExitBeep, position);
            }
            gameController.pdaHud.IsTeleportInteractionEnabled = false;
            isInteracting = false;
        }

        /// <summary>
        /// Display the map view of this teleporter.
        /// </summary>
        private void DisplayMapScreen() {
            SoundManager.PlaySound(Program.Assets.sndPdaEnterBeep, position);
            gameController.pdaHud.IsTeleportInteractionEnabled = true;
            gameController.pdaHud.TeleportInteractionSource = this;
            isInteracting = true;
        }

        private void UpdatePowerAvailabilityState() {
            if(hasPowerScript == null) {
                this.hasPower = true;
                return;
            } else {
                this.hasPower = (bool) hasPowerScript.Execute(typeof(bool));
            }
            if(indicator != null) {
                if(hasPower) {
                    string useLangKey = string.IsNullOrEmpty(CustomInteractTextKey) ? "teleportmachine_press" : CustomInteractTextKey;
                    indicator.SetText(useLangKey, 0);
                } else {
                    indicator.SetText("teleportmachine_nopower", 0);
                }
            }
        }

        private void TeleportDelayed(string targetLevelName, int targetDoorId) {
            SceneManager.CurrentScene.DelayManager.Create(0.5f, true, d => Teleport(targetLevelName, targetDoorId));
        }

        private void Teleport(string targetLevelName, int targetDoorId) {
            PlayerSpawnInfo spawnInfo = new PlayerSpawnInfo(targetLevelName, targetDoorId);
            spawnInfo.SubtitleHudIntance = gameController.subtitleHud;
            gameController.SetChangeLevelDataForFadeOut(spawnInfo);
            gameController.FadeOut(0.3f);

            new GamepadRumble(1.0f, 0.3f).Register();

            #if !STEAM_BUILD
            if(PrivateConfig.TestDataCollectionEnabled) {
                new TestDataPosition(Position.ToVector2D(), ScriptFunctions.GameController.CurrentLevelName, targetLevelName, TestDataPositionType.TeleportMachineRealTime);
            }
            #endif
        }

        public override void Remove() {
            teleportLight.RemoveIfIsNotNull();
            fx.RemoveIfIsNotNull();
            base.Remove();
        }

        public void Init(GameControllerBase gameControllerThatInitializes) {
            gameController = (GameControllerSingleplayer)gameControllerThatInitializes;
            targetDoorIdScript = ScriptInstance.TryCreateScript(TargetLocationDoorIdScriptSourceCode);
            targetLevelNameScript = ScriptInstance.TryCreateScript(TargetLocationLevelNameScriptSourceCode);
            if(!string.IsNullOrEmpty(CalibrationPercentScriptSourceCode)) {
                hasPowerScript = ScriptInstance.TryCreateScript(CalibrationPercentScriptSourceCode);
            }
            onInteractScript = ScriptInstance.TryCreateScript(OnInteractScriptSourceCode);
            float width = 400f;
            float height = 660f;
            collisionBoundingShape = new OBRect2D(XPosition, YPosition, width, height, width * 0.5f, height * 0.5f, 0, 90 + ZAngle);

            teleportLight = new LightPoint(Position, 450, TeleportMachine.COLOR_TELEPORT_LIGHT, 4);
            teleportLight.FogIlluminationIntensity = 0.9f;
            teleportLight.ZPosition = 0;
            teleportLight.WavingSpeed = 2.0f;
            teleportLight.WavingAmplitude = 0.2f;
            teleportLight.affectsGetColorCalculations = false;
            UpdatePowerAvailabilityState();
            if(!hasPower) {
                teleportLight.Intensity = 0;
            }

            DoorInvisible door = new DoorInvisible();
            door.Position = this.Position;
            door.DoorId = DoorId;
        }

        #region IProgressChangeListener Members
        public void OnProgressChanged(ProgressKeyEvent changeEvent) {
            UpdatePowerAvailabilityState();
        }
        #endregion

        #region MapObject

        public Vector2D RenderPosOnMap { get; set; }

        /// <summary>
        /// Draw this object on player's map.
        /// </summary>
        public void DrawOnMap(ref MapRenderableObjectRenderData data) {
            float alpha = data.color.A;
            float renderingZoomMult = data.renderingTeleportsOnly ? 1.5f : 1;
            float size = (0.3f * data.scaleMult) * renderingZoomMult;

            ColorF spriteColor = new ColorF(1, 1, 1, Math.Min(alpha * 3.0f, 1.0f));

            mapIconAngle += data.deltaTime * 90;
            if(mapIconAngle > 360) {
                mapIconAngle -= 360;
            }

            Vector2D renderPos = this.RenderPosOnMap;

            var lightColor = ColorF.DodgerBlue;
            lightColor.A = spriteColor.A;
            if(data.renderingTeleportsOnly) {
                MapRenderer.DrawMapEdgeArrowIfNeeded(ref data, ref lightColor, ref renderPos);
            }

            texMapIcon.Draw(renderPos.X, renderPos.Y, 0, mapIconAngle, size, size, spriteColor);

            lightColor.A = data.lightRingAlpha;
            MapRenderer.DrawLightRing(lightColor, renderPos, data.lightRingRadius * (data.renderingTeleportsOnly ? 3 : 1));
        }

        public string Description {
            get {
                return strMapDescription;
            }
        }

        public MapRenderableObjectInfo Info { get; set; }
        #endregion

        public void OnFlipXScale() {
        }

        public bool IsXPosFlipped {
            get { return true; }
        }
    }
}
