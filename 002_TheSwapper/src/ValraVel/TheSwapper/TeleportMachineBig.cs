/*
 * A placeable teleport console that lets the player travel to another level and door. Init, given
 * a single-player game controller, compiles the editor-supplied scripts, builds an oriented
 * trigger rectangle and a point light, and checks calibration. Each Update then tests whether the
 * living player stands safely on the ground inside that rectangle and shows one of three prompt
 * texts: calibrated, uncalibrated or no control. When calibrated, Enter runs the on-interact
 * script and then either opens the PDA map teleport screen or calls OnInteract with the scripted
 * target. OnInteract locks the console, plays sounds and schedules doTeleport half a second later,
 * which fades the level out. Progress events re-run the calibration script, and DrawOnMap draws a
 * spinning icon with light rings.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing.Design;
using Cult.Reality.Assets;
using AdvanceMath;
using ValraVel.TrueEngine;
using ValraVel.TrueEngine.Audio;
using ValraVel.TrueEngine.Entities;
using ValraVel.TrueEngine.Graphics;
using ValraVel.TrueEngine.Input;
using ValraVel.TrueEngine.Mathematics;
using ValraVel.TrueEngine.Scripting;

#endregion

namespace ValraVel.TheSwapper
{
    /// <summary>
    /// Until Init has run, levelController and lightEffect are null, so Update skips all of its
    /// light, sound and player logic.
    /// </summary>
    [Editable("TeleportMachineBig", Info = "Allows the player to teleport around the game world.",
        EditorImageName = "light_console", Group = "Dynamic:Machines")]
    public class TeleportMachineBig : NormalMappedProp, IDontFlipXOnEditor, IInitializable, IProgressChangeListener,
        IMapRenderableObject
    {
        #region Fields

        [FieldStaticInit("teleport_big")]
        private static ISound snd_teleport;

        [FieldStaticInit("teleport_big_uncalibrated")]
        private static ISound snd_uncalibrated;

        /// <summary>
        /// Looped hum started by Update while the console is both interactable and calibrated, and
        /// paused otherwise.
        /// </summary>
        [FieldStaticInit("teleport_hum")]
        private static ISound soundEffectTeleportActiveMotorLoop;

        /// <summary>
        /// Icon that DrawOnMap spins at the console's position on the map.
        /// </summary>
        [FieldStaticInit("map_teleporticon")]
        private static ITexture teleporticon;

        [FieldStaticInit("map_teleportmachinebig")]
        private static TranslatedString teleportTex;

        /// <summary>
        /// Map icon rotation in degrees, advanced 90 per second of map time; once it passes 360,
        /// 360 is subtracted, e.g. 365 becomes 5.
        /// </summary>
        private float angle;
        private ScriptInstance calibrationPercentScript;
        private ScriptInstance destinationDoorIdScriptInstance;
        private ScriptInstance destinationLevelNameScriptInstance;
        /// <summary>
        /// Compiled from OnInteractScriptSourceCode; executed on every Enter press before the
        /// target is chosen.
        /// </summary>
        private ScriptInstance _doorScript;
        /// <summary>
        /// Keyboard state object taken once at construction and polled in Update for Enter and Left
        /// Alt.
        /// </summary>
        private readonly KeyboardState keyState = InputManager.GetInput().KeyboardState;
        private GameControllerSingleplayer levelController;
        /// <summary>
        /// Set by OnInteract and never cleared here; it blocks repeated teleports and moves Update
        /// into its one-time cleanup branch.
        /// </summary>
        private bool myLocalUITransfer;
        /// <summary>
        /// True while this console's map screen is open; while set, Update takes the out-of-area
        /// path and fades the prompts even though the player is still inside.
        /// </summary>
        private bool myLocalUIVisible;
        /// <summary>
        /// Makes the post-teleport cleanup in Update run only once.
        /// </summary>
        private bool wasUpdated;
        private OBRect2D areaRect;
        /// <summary>
        /// Remembers that the player was in the area, so leaving it closes the map screen exactly
        /// once.
        /// </summary>
        private bool canInteract;
        private HudElementTeleportInstr helpInstance;
        private TeleportInteractInstructionHudElement interactInstructionHudElement;
        private Light lightEffect;
        private bool shouldBeInteractable;
        private ISoundPlayer soundEffectConsoleMotorSound;
        /// <summary>
        /// Result of the calibration script, or true when there is none; besides the hum, it
        /// chooses between calibrated and uncalibrated behaviour.
        /// </summary>
        private bool enableSoundEffectTeleportActiveMotorLoop;
        private int doorId;
        private string customInteractTextKey;
        private LightColorValue lightColor;
        private ScriptSourceCode targetLocationDoorIdScriptSrc;
        private ScriptSourceCode targetLocationLevelNameScriptSrc;
        private ScriptSourceCode calibrationPercentScriptSrc;
        private ScriptSourceCode onInteractScriptSrc;
        private readonly LightManager lightManager;
        private Vector2D _renderPosOnMap;
        private MapRenderableObjectInfo info;

        #endregion

        #region Properties

        /// <summary>
        /// When false, the console shows the no-control prompt and Update fades its light to zero.
        /// </summary>
        [PropertyOrder(1)]
        [Category("Teleport")]
        [Editable("CanBeInteracted", DefaultValue = true)]
        public bool CanBeInteracted
        {
            get { return shouldBeInteractable; }
            set { shouldBeInteractable = value; }
        }

        [PropertyOrder(2)]
        [Editable("DoorId")]
        [Category("Teleport")]
        public int DoorId
        {
            get { return doorId; }
            set { doorId = value; }
        }

        /// <summary>
        /// Null or empty falls back to the default interaction key, both in Update and in
        /// toggleEnabled.
        /// </summary>
        [PropertyOrder(1)]
        [Category("Teleport")]
        [Editable("CustomInteractTextKey", DefaultValue = "")]
        public string CustomInteractTextKey
        {
            get { return customInteractTextKey; }
            set { customInteractTextKey = value; }
        }

        /// <summary>
        /// Proxies the text of OnInteractScriptSrc, so the ScriptSourceCode object carries the
        /// saved text; the accessors throw if OnInteractScriptSrc has been set to null.
        /// </summary>
        [Editor(
            "System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a",
            typeof (UITypeEditor))]
        [Category("Teleport")]
        [Editable("OnInteractScriptSourceCode", IsNotSerialized = true)]
        [PropertyOrder(4)]
        public string OnInteractScriptSourceCode
        {
            get { return OnInteractScriptSrc.Text; }
            set { OnInteractScriptSrc.Text = value; }
        }

        /// <summary>
        /// Shown in the editor as NoMap. When true, Enter teleports straight to the scripted
        /// target, and leaving the area does not call HideMapScreen.
        /// </summary>
        [PropertyOrder(5)]
        [Category("Teleport")]
        [Editable("NoMap", DefaultValue = false)]
        public bool UseScriptsToGetTarget { get; set; }

        /// <summary>
        /// The script's result is taken as a double and converted by Convert.ToInt32, which rounds
        /// half to even, so 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        [Editable("TargetLocationDoorIdScriptSourceCode", IsNotSerialized = true)]
        [Category("Teleport")]
        [PropertyOrder(6)]
        [Editor(
            "System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a",
            typeof (UITypeEditor))]
        public string TargetLocationDoorIdScriptSourceCode
        {
            get { return TargetLocationDoorIdScriptSrc.Text; }
            set { TargetLocationDoorIdScriptSrc.Text = value; }
        }

        /// <summary>
        /// The script's result is cast to string, so a result of another type throws when Enter is
        /// pressed.
        /// </summary>
        [Category("Teleport")]
        [Editable("TargetLocationLevelNameScriptSourceCode", IsNotSerialized = true)]
        [PropertyOrder(7)]
        [Editor(
            "System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a",
            typeof (UITypeEditor))]
        public string TargetLocationLevelNameScriptSourceCode
        {
            get { return TargetLocationLevelNameScriptSrc.Text; }
            set { TargetLocationLevelNameScriptSrc.Text = value; }
        }

        /// <summary>
        /// Despite the name, the result is cast to bool, with true meaning calibrated; empty text
        /// leaves the console always calibrated.
        /// </summary>
        [PropertyOrder(8)]
        [Editable("CalibrationPercentScriptSourceCode", IsNotSerialized = true)]
        [Editor(
            "System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a",
            typeof (UITypeEditor))]
        [Category("Teleport")]
        public string CalibrationPercentScriptSourceCode
        {
            get { return CalibrationPercentScriptSrc.Text; }
            set { CalibrationPercentScriptSrc.Text = value; }
        }

        [PropertyOrder(9)]
        [Description("The console's screen's color.")]
        [Category("Teleport")]
        [Editable("LightColor", DefaultValue = 0)]
        public LightColorValue LightColor
        {
            get { return lightColor; }
            set { lightColor = value; }
        }

        [Editable("ShouldBeVisibleOnMap", DefaultValue = true)]
        [PropertyOrder(10)]
        [Category("Teleport")]
        public bool ShouldBeVisibleOnMap { get; set; }

        /// <summary>
        /// Hidden backing objects behind the string script properties above; these are the editable
        /// values that hold the script text.
        /// </summary>
        [Browsable(false)]
        [Editable("TargetLocationDoorIdcriptSrc")]
        public ScriptSourceCode TargetLocationDoorIdScriptSrc
        {
            get { return targetLocationDoorIdScriptSrc; }
            set { targetLocationDoorIdScriptSrc = value; }
        }

        [Editable("TargetLocationLevelNameScriptSrc")]
        [Browsable(false)]
        public ScriptSourceCode TargetLocationLevelNameScriptSrc
        {
            get { return targetLocationLevelNameScriptSrc; }
            set { targetLocationLevelNameScriptSrc = value; }
        }

        [Browsable(false)]
        [Editable("CalibrationPercentScriptSrc")]
        public ScriptSourceCode CalibrationPercentScriptSrc
        {
            get { return calibrationPercentScriptSrc; }
            set { calibrationPercentScriptSrc = value; }
        }

        [Editable("OnInteractScriptSrc")]
        [Browsable(false)]
        public ScriptSourceCode OnInteractScriptSrc
        {
            get { return onInteractScriptSrc; }
            set { onInteractScriptSrc = value; }
        }

        #endregion

        #region Constructor and Destructor

        /// <summary>
        /// The script holders are created first because the string properties dereference them, and
        /// the map info marks this object as a teleport machine for map rendering.
        /// </summary>
        public TeleportMachineBig()
            : base(GraphicsManager.GetShaderTexture(asset.gfx_teleportmachine_big),
                EntityGeometryPreBatchingType.TangentBased)
        {
            TargetLocationDoorIdScriptSrc = new ScriptSourceCode();
            TargetLocationLevelNameScriptSrc = new ScriptSourceCode();
            CalibrationPercentScriptSrc = new ScriptSourceCode();
            OnInteractScriptSrc = new ScriptSourceCode();
            XScale = YScale = 1;
            // Copies the unit scale just set onto the shader texture so the sprite matches the
            // entity.
            ShaderTextureObj.Scale = Scale;
            CanBeInteracted = true;
            CustomInteractTextKey = string.Empty;
            Info = new MapRenderableObjectInfo
            {
                MapRenderableObjectType = MapRenderableObjectType.TeleportMachine,
                Magnet = new Magnet()
            };
            ShouldBeVisibleOnMap = true;
            // The light manager also follows Position in EditorUpdate, and its intensity mirrors
            // lightEffect in Update.
            lightManager = new LightManager(true);
        }

        #endregion

        #region Public Methods and Operators

        public override void Update(float deltaTime, float realDeltaTime)
        {
            // The light exists only after Init, so this whole block runs only once the console is
            // initialized.
            if (lightEffect != null)
            {
                // Active state: the hum is started once with a 0.5 s fade-in and resumed if
                // paused, while the light approaches intensity 4 at rate 1.
                if (CanBeInteracted && enableSoundEffectTeleportActiveMotorLoop)
                {
                    if (soundEffectConsoleMotorSound == null)
                    {
                        soundEffectConsoleMotorSound = SoundManager.PlaySound(soundEffectTeleportActiveMotorLoop,
                            Position,
                            0f,
                            0,
                            true);
                        soundEffectConsoleMotorSound.FadeIn(0.5f);
                    }
                    else if (!soundEffectConsoleMotorSound.IsPlaying)
                        soundEffectConsoleMotorSound.IsPlaying = true;
                    lightEffect.Intensity = MathTools.InterpolateTowardsValue(lightEffect.Intensity, 4f, deltaTime, 1f);
                }
                else
                {
                    // Inactive state: the light falls toward 0 at rate 4, faster than it rises,
                    // and the hum is paused but kept for reuse.
                    lightEffect.Intensity = MathTools.InterpolateTowardsValue(lightEffect.Intensity, 0F, deltaTime, 4f);
                    if (soundEffectConsoleMotorSound != null)
                        soundEffectConsoleMotorSound.IsPlaying = false;
                }
            }

            // Normal interaction runs only before a teleport has started and while a living player
            // exists.
            if (!myLocalUITransfer && levelController != null && levelController.player != null &&
                levelController.player.IsAlive)
            {
                // The bounding shape's Z is reset to 0 before the collision test against the
                // trigger rectangle.
                BoundingShape.ZPos = 0f;
                // player needs to be on the ground and is clearly inside the teleport-trigger
                bool playerInArea = levelController.player.IsSafelyOnGround &&
                                    levelController.player.CollidesWith(areaRect);
                if (playerInArea && !myLocalUIVisible)
                {
                    // Three cases follow: interactable and calibrated, interactable but
                    // uncalibrated (prompt only, Enter ignored), and not interactable (no-control
                    // prompt).
                    if (CanBeInteracted)
                    {
                        if (enableSoundEffectTeleportActiveMotorLoop)
                        {
                            // The prompt is created once and re-shown later; the out-of-area path
                            // drops it only after it has faded to alpha 0, so a new one is built
                            // next time.
                            if (interactInstructionHudElement == null)
                            {
                                string keyOrText = CustomInteractTextKey;
                                if (string.IsNullOrEmpty(keyOrText)) keyOrText = "hudelement_teleportinteraction";
                                interactInstructionHudElement = new TeleportInteractInstructionHudElement(
                                    levelController,
                                    keyOrText);
                            }
                            else interactInstructionHudElement.Show();

                            if (helpInstance == null)
                            {
                                helpInstance = new HudElementTeleportInstr(levelController);
                                // Offset from the console to the hint, rotated by 90 minus ZAngle
                                // degrees; at ZAngle 90 the rotation is zero and the hint sits at
                                // (-26, -670) from Position.
                                var footPosition = new Vector2D(-26f, -670f);
                                footPosition.Rotate(MathTools.ToRadians(90 - ZAngle));
                                helpInstance.Position = Position + footPosition;
                                helpInstance.ZPosition = helpInstance.ZPosition + 6;
                            }

                            // Enter with Left Alt held is ignored, so that key combination never
                            // triggers a teleport.
                            if (keyState.IsJustPressed(Keys.Enter) &&
                                !keyState.IsDown(Keys.LeftAlt))
                            {
                                // The on-interact script's result is requested as bool but
                                // discarded; only its side effects matter.
                                _doorScript.Execute(typeof(bool));
                                if (UseScriptsToGetTarget)
                                {
                                    // The level-name script is evaluated before the door-id
                                    // script, and both run only when Enter is pressed.
                                    OnInteract((string) destinationLevelNameScriptInstance.Execute(typeof (string)),
                                        Convert.ToInt32(destinationDoorIdScriptInstance.Execute(typeof (double))));
                                }
                                else
                                {
                                    ShowMapScreen();
                                }
                            }
                        }
                        else
                        {
                            if (interactInstructionHudElement == null)
                            {
                                interactInstructionHudElement = new TeleportInteractInstructionHudElement(
                                    levelController,
                                    "hudelement_teleportinteractionuncal");
                            }
                            else interactInstructionHudElement.Show();
                        }
                    }
                    else
                    {
                        if (interactInstructionHudElement == null)
                        {
                            interactInstructionHudElement = new TeleportInteractInstructionHudElement(
                                levelController,
                                "hudelement_teleportinteractionnocontrol");
                        }
                        else interactInstructionHudElement.Show();
                    }
                    // The hint is created only in the calibrated branch, so in the other cases
                    // this re-shows a hint left over from an earlier visit.
                    if (helpInstance != null) helpInstance.Show();

                    canInteract = true;
                }
                else
                {
                    // Runs on the frame the player leaves after being inside, and also when the
                    // map screen is open.
                    if (!playerInArea && canInteract)
                    {
                        if (!UseScriptsToGetTarget)
                        {
                            HideMapScreen();
                        }
                        canInteract = false;
                    }
                    if (interactInstructionHudElement != null)
                    {
                        interactInstructionHudElement.Hide();
                        // The prompt is released only once its fade-out reaches alpha 0; until
                        // then Hide is called again every frame.
                        if (interactInstructionHudElement.Alpha <= 0)
                        {
                            interactInstructionHudElement = null;
                        }
                    }
                    if (helpInstance != null)
                    {
                        helpInstance.Hide();
                    }
                }
            }
            else if (!wasUpdated && myLocalUITransfer && levelController != null)
            {
                if (interactInstructionHudElement != null)
                {
                    interactInstructionHudElement.Hide();
                    interactInstructionHudElement = null;
                }
                if (helpInstance != null)
                {
                    helpInstance.HideInstantly();
                    helpInstance = null;
                }
                wasUpdated = true;
            }

            if (lightEffect != null)
            {
                // With no prompt the light waves at speed 2 and amplitude 0.2; as the prompt's
                // alpha rises toward 1, these move toward 20 and 0.05.
                lightEffect.WavingSpeed = MathTools.LinearInterpolate(2, 20,
                    interactInstructionHudElement == null ? 0 : interactInstructionHudElement.Alpha);
                lightEffect.WavingAmplitude = MathTools.LinearInterpolate(0.2f, 0.05f,
                    interactInstructionHudElement == null ? 0 : interactInstructionHudElement.Alpha);
                // During a teleport the manager gets four times the light's intensity, e.g. 4
                // becomes 16.
                lightManager.SetIntensity(lightEffect.Intensity*(myLocalUITransfer ? 4 : 1));
            }

            base.Update(deltaTime, realDeltaTime);
        }

        public override void EditorUpdate(float deltaTime, float realDeltatime)
        {
            // Keeps the light manager following the console while it is moved in the editor.
            lightManager.Position = Position;
            base.EditorUpdate(deltaTime, realDeltatime);
        }

        /// <summary>
        /// Requires Init to have run, because it uses levelController.player; the guard makes any
        /// second call a no-op.
        /// </summary>
        public void OnInteract(string targetLevelName, int targetDoorId)
        {
            if (myLocalUITransfer) return;
            myLocalUITransfer = true;
            levelController.player.PlayTeleportationAnimation();
            SoundManager.PlaySound(Sounds.misc_teleport, levelController.player.Position);
            ISoundPlayer sp = SoundManager.PlaySound(snd_teleport, Position);
            // The console's teleport sound plays at 0.8 speed and is placed on the listener rather
            // than at the console.
            sp.PlaybackSpeed = 0.8f;
            sp.PositionOnListener = true;
            // The actual level change waits for the delay scheduled here, so the animation and
            // sounds can play first.
            StartDelay(targetLevelName, targetDoorId);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Registers this console as the PDA's teleport source; the PDA side then handles target
        /// choice and presumably calls OnInteract.
        /// </summary>
        private void ShowMapScreen()
        {
            SoundManager.PlaySound(Sounds.gui_map_show, Position);
            levelController.pdaHud.IsTeleportInteractionEnabled = true;
            levelController.pdaHud.TeleportInteractionSource = this;
            myLocalUIVisible = true;
        }

        /// <summary>
        /// The hide sound plays only if the screen was enabled, but the PDA flag and the local
        /// visibility flag are cleared on every call.
        /// </summary>
        public void HideMapScreen()
        {
            // Make sure the player just closed a machine's teleport screen
            if (levelController.pdaHud.IsTeleportInteractionEnabled)
            {
                SoundManager.PlaySound(Sounds.gui_map_hide, Position);
            }
            
            levelController.pdaHud.IsTeleportInteractionEnabled = false;
            myLocalUIVisible = false;
        }

        /// <summary>
        /// Evaluates the scripts and updates the UI according to the criteria.
        /// </summary>
        private void toggleEnabled()
        {
            // A null script, either from empty source or because compilation produced none, counts
            // as calibrated.
            if (calibrationPercentScript == null)
            {
                enableSoundEffectTeleportActiveMotorLoop = true;
            }
            else
            {
                enableSoundEffectTeleportActiveMotorLoop = (bool) calibrationPercentScript.Execute(typeof(bool));
                // An existing prompt has its text swapped right away, so a progress change updates
                // the prompt while the player is still standing there.
                if (interactInstructionHudElement != null)
                {
                    if (enableSoundEffectTeleportActiveMotorLoop)
                    {
                        var keyOrText = CustomInteractTextKey;
                        if (string.IsNullOrEmpty(keyOrText)) keyOrText = "hudelement_teleportinteraction";
                        interactInstructionHudElement.SetKeyOrText(keyOrText, 0);
                    }
                    else interactInstructionHudElement.SetKeyOrText("hudelement_teleportinteractionuncal", 0);
                }
            }
        }

        private void StartDelay(string targetLevelName, int targetDoorId)
        {
            // Creates a 0.5 s delay on the current scene; the lambda captures the target, so
            // doTeleport gets the values passed to OnInteract.
            SceneManager.CurrentScene.DelayManager.Create(0.5f, true,
                delay => doTeleport(targetLevelName, targetDoorId));
        }

        private void doTeleport(string targetLevelName, int targetDoorId)
        {
            // The spawn target is stored on the controller before FadeOut, which applies it to the
            // level change after a 0.3 s fade.
            var info = new PlayerSpawnInfo(targetLevelName, targetDoorId)
            {
                SubtitleHudIntance = levelController.subtitleHud
            };
            levelController.SetChangeLevelDataForFadeOut(info);
            levelController.FadeOut(0.3f);
            new GamepadRumble(1.0f, 0.3f, false, true).Register();

            // When test data collection is on, the console's position and the source and target
            // level names are recorded.
            if (PrivateConfig.TestDataCollectionEnabled)
            {
                new TestDataPosition(
                    position.ToVector2D(),
                    ScriptFunctions.GameController.CurrentLevelName,
                    targetLevelName,
                    TestDataPositionType.TeleportMachine);
            }
        }

        public override void Remove()
        {
            // Removes the light and the light manager only if they exist, since the light is
            // created only in Init.
            lightEffect.RemoveIfIsNotNull();
            lightManager.RemoveIfIsNotNull();
            base.Remove();
        }

        /// <summary>
        /// Must be called before gameplay Update; the cast throws if the controller is not
        /// single-player.
        /// </summary>
        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            levelController = (GameControllerSingleplayer) gameControllerThatInitializes;
            destinationDoorIdScriptInstance = ScriptInstance.TryCreateScript(TargetLocationDoorIdScriptSourceCode);
            destinationLevelNameScriptInstance =
                ScriptInstance.TryCreateScript(TargetLocationLevelNameScriptSourceCode);
            // The calibration script is compiled only for non-empty source, which is what lets
            // toggleEnabled treat the console as always calibrated.
            if (!string.IsNullOrEmpty(CalibrationPercentScriptSourceCode))
                calibrationPercentScript = ScriptInstance.TryCreateScript(CalibrationPercentScriptSourceCode);
            _doorScript = ScriptInstance.TryCreateScript(OnInteractScriptSourceCode);

            var width = 400f;
            var height = 660f;
            // Trigger area 400 by 660 with its origin at its centre (200, 330), rotated by 90 plus
            // ZAngle to match the console's orientation.
            areaRect = new OBRect2D(XPosition, YPosition, width, height, width * 0.5f, height * 0.5f, 0, 90 + ZAngle);
            // Point light of radius 450 with a gentle wave; the motor-active branch of Update
            // later pushes its intensity toward 4.
            lightEffect = new LightPoint(Position + new Vector3D(), 450f, LightColors.TeleportMachine, 4)
            {
                FogIlluminationIntensity = 0.9f,
                ZPosition = 0f,
                WavingSpeed = 2f,
                WavingAmplitude = 0.2f,
                affectsGetColorCalculations = false
            };
            // Calibration is evaluated once here; if the console is uncalibrated, the light starts
            // dark instead of fading down.
            toggleEnabled();
            if (!enableSoundEffectTeleportActiveMotorLoop) lightEffect.Intensity = 0f;
            // Initialize the portal fx
            var portal = new PortalMachineBigEffect();
            portal.Position = Position;
            portal.DoorId = DoorId;
        }

        /// <summary>
        /// Re-evaluates calibration on every progress change, so the hum, light and prompt text
        /// follow game progress.
        /// </summary>
        public void OnProgressChanged(ProgressKeyEvent changeEvent)
        {
            toggleEnabled();
        }

        #region Map Rendering

        public Vector2D RenderPosOnMap
        {
            get { return _renderPosOnMap; }
            set { _renderPosOnMap = value; }
        }

        /// <summary>
        /// Example: in teleports-only mode with scaleMult 1, the draw size is 0.3 × 1 × 1.5 = 0.45;
        /// with input alpha 0.2 the icon alpha is 0.6, and any alpha from 1/3 upward is capped at
        /// 1.
        /// </summary>
        public void DrawOnMap(ref MapRenderableObjectRenderData data)
        {
           var alpha = data.color.A;
            var mult = data.renderingTeleportsOnly ? 1.5f : 1.0f;
            var drawSize = 0.3f*data.scaleMult*mult;
            var localColor = new ColorF(1, 1, 1, Math.Min(alpha*3.0f, 1));
            angle += data.deltaTime*90;
            if (angle > 360) angle -= 360;
            var r = RenderPosOnMap;
            var col = ColorF.DodgerBlue;
            col.A = localColor.A;

            // Render an animated ring to denote significance
            if (data.renderingTeleportsOnly)
            {
                // The animated ring is drawn only in teleports-only mode, beneath the icon.
                MapRenderingHelper.DrawTeleportRing(ref data, ref col, ref r);
            }

            #region Render teleport icon

            // Draw small teleporticon
            teleporticon.Draw(r.X, r.Y, 0, angle, drawSize, drawSize, localColor, BlendingMode.Alphablend);

            #endregion

            // Draw light ring and glow of the waypoint
            col.A = data.lightRingAlpha;
            // The light ring's radius is tripled in teleports-only mode, and its alpha comes from
            // the render data, not the icon.
            MapRenderingHelper.DrawLightRing(col, r, data.lightRingRadius*(data.renderingTeleportsOnly ? 3 : 1));
        }

        public string Description
        {
            // Converts the translated map label to a string for the map UI.
            get { return teleportTex; }
        }

        public MapRenderableObjectInfo Info
        {
            get { return info; }
            set { info = value; }
        }

        #endregion

        public void OnFlipXScale()
        {
        }

        /// <summary>
        /// Returns true unconditionally.
        /// </summary>
        public bool IsXPosFlipped
        {
            get { return true; }
        }

        #endregion
    }
}
