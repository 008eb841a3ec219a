/*
 * Drives a teleport prop that the player uses by standing in front of it and pressing the interact
 * key. Init must run before Update, because Update sets teleportLight.Intensity without a null
 * check; Init compiles the editor scripts, builds the interaction box and light, and sets the
 * first power state. While the player is alive, on the ground and has not yet started a level
 * change, each Update eases the light, shows prompts when the player is inside the box, and calls
 * OnInteract on a key press. OnInteract either moves the player to a node in the current scene and
 * saves that spawn, or queues a level change behind a fade-out. OnProgressChanged re-runs the
 * power script, and ShouldBeVisibleOnMap refreshes isExplored, which DrawOnMap and Description
 * then read.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TE;
using AdvanceMath;
using System.ComponentModel;

namespace TheSwapper
{
    /// <summary>
    /// An world object that allows the player to teleport when it's on it.
    /// </summary>
    [Obfuscation(Feature = "properties renaming")]
    [Editable("TeleportMachine", Info = @"Allows the player to teleport in the room in which the machine is contained.",
        EditorImageName = "light_console",
        Group = "Dynamic:Machines")]
    public class TeleportMachine : NormalMappedProp, IInitializable, IDontFlipXOnEditor, IProgressChangeListener, IMapRenderableObject
    {
        /// <summary>
        /// General profile key. OnInteract adds it once the first-use tip has served its purpose,
        /// and IsAnyTeleportUsedBefore reads it back.
        /// </summary>
        private const string PROGRESS_KEY_IS_TELEPORT_USED_BEFORE = "teleport_used";

        /// <summary>
        /// The color of the light emitted by the teleport machine.
        /// </summary>
        public static readonly ColorF COLOR_TELEPORT_LIGHT = ColorF.White;

        /// <summary>
        /// Map tooltip texts. Description picks one of the two according to isExplored.
        /// </summary>
        [FieldStaticInit("map_teleportmachinesmall_explored")]
        private static TranslatedString strMapDescriptionExplored;
        [FieldStaticInit("map_teleportmachinesmall_unexplored")]
        private static TranslatedString strMapDescriptionUnexplored;

        /// <summary>
        /// Rotation of the map icon in degrees. DrawOnMap advances it and wraps it to stay near the
        /// 0–360 range.
        /// </summary>
        private float mapIconAngle;

        /// <summary>
        /// Static readonly initializers run once per type, so every machine shares these sounds and
        /// this icon.
        /// </summary>
        private static readonly ISound sndTeleport = SoundManager.Get("teleport_small");
        private static readonly ISound sndTeleportToOtherRoom = SoundManager.Get("teleport_big");
        private static readonly ITexture texMapIcon = GraphicsManager.GetTexture("map_teleporticon");

        /// <summary>
        /// Keyboard state of input 0, captured once at construction. Update polls it for the
        /// interact key.
        /// </summary>
        private readonly KeyboardState keyboard = InputManager.GetInput(0).KeyboardState;

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public TeleportMachine() : base(
            GraphicsManager.GetShaderTexture("lab_donut"),
            EntityGeometryPreBatchingType.Convex)
        {
            // The script sources must exist before anything reads the string properties, since
            // those forward to .Text and would throw on null.
            TargetLocationIdScriptSrc = new ScriptSourceCode();
            TargetLocationLevelNameScriptSrc = new ScriptSourceCode();
            HasPowerScriptSrc = new ScriptSourceCode();

            // With scale 1 the prop keeps its native size, and the shader texture is given the
            // same scale.
            float scale = 1f;
            this.XScale = scale;
            this.YScale = scale;
            ShaderTextureObj.Scale = this.Scale;

            // Clones are removed on use unless the editor value turns this off.
            KillsClonesWhenInteracted = true;

            CanBeInteracted = true;

            // Marks this object as a teleport on the map, with a Magnet attached to its map info.
            Info = new MapRenderableObjectInfo() { MapRenderableObjectType = MapRenderableObjectType.Teleport };
            Info.Magnet = new Magnet();
            IntensityMultiplier = 1f;

            fx = new TeleportFx(false);
        }

        #region [Props]

        /// <summary>
        /// Gets or sets a value indicating this machine's intensity.
        /// </summary>
        [Editable("Intensity", DefaultValue = 1)]
        [Category("Teleport")]
        public float IntensityMultiplier { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if the player can interact with the teleport machine. Default: yes.
        /// </summary>
        [Editable("CanBeInteracted", DefaultValue = true)]
        [Category("Teleport")]
        public bool CanBeInteracted { get; set; }

        /// <summary>
        /// The key that is added to profile and save file when this console is interacted by the player.
        /// </summary>
        [Editable("ProgressKey", DefaultValue = "")]
        [Description("The key that is added to profile and save file when this console is interacted by the player.")]
        [Category("Teleport")]
        public string ProgressKey { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the color of the console's screen.
        /// </summary>
        [Editable("LightColor", DefaultValue = LightColorValue.DodgerBlue)]
        [Description("The console's screen's color.")]
        [Category("Teleport")]
        public LightColorValue LightColor { get; set; }

        /// <summary>
        /// If true, all entity's that are clones and active will be killed when this machine is interacted.
        /// </summary>
        [Editable("KillsClonesWhenInteracted", DefaultValue = true)]
        [Category("Teleport")]
        public bool KillsClonesWhenInteracted { get; set; }

        /// <summary>
        /// Gets or sets the target location id script.
        /// </summary>
        [Editable("TargetLocationIdScriptSourceCode", IsNotSerialized = true)]
        [Editor(@"System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
        [PropertyOrder(4f)]
        [Category("Teleport")]
        public string TargetLocationIdScriptSourceCode
        {
            get
            {
                // The script text lives in TargetLocationIdScriptSrc. This string view is marked
                // IsNotSerialized, so the saved value comes from the Src property.
                return TargetLocationIdScriptSrc.Text;
            }
            set
            {
                TargetLocationIdScriptSrc.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the target location level name script.
        /// </summary>
        [Editable("TargetLocationLevelNameScriptSourceCode", IsNotSerialized = true)]
        [Editor(@"System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
        [PropertyOrder(4f)]
        [Category("Teleport")]
        public string TargetLocationLevelNameScriptSourceCode
        {
            get
            {
                // Same forwarding as the id script: the text is stored in
                // TargetLocationLevelNameScriptSrc.
                return TargetLocationLevelNameScriptSrc.Text;
            }
            set
            {
                TargetLocationLevelNameScriptSrc.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the script source code that determines if here is power available.
        /// </summary>
        [Editable("HasPowerScriptSourceCode", IsNotSerialized = true)]
        [Editor(@"System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
        [PropertyOrder(5f)]
        [Category("Teleport")]
        public string HasPowerScriptSourceCode
        {
            get
            {
                // Forwards to HasPowerScriptSrc, which is what gets saved.
                return HasPowerScriptSrc.Text;
            }
            set
            {
                HasPowerScriptSrc.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the target location id script.
        /// </summary>
        [Editable("TargetLocationIdScriptSrc"), Browsable(false)]
        public ScriptSourceCode TargetLocationIdScriptSrc { get; set; }

        /// <summary>
        /// Gets or sets the target location level name script.
        /// </summary>
        [Editable("TargetLocationLevelNameScriptSrc"), Browsable(false)]
        public ScriptSourceCode TargetLocationLevelNameScriptSrc { get; set; }

        /// <summary>
        /// Gets or sets the script that determines if there is power available.
        /// </summary>
        [Editable("IsUncalibratedScriptSrc"), Browsable(false)]
        public ScriptSourceCode HasPowerScriptSrc { get; set; }

        /// <summary>
        /// Gets whether any teleporters have been used AND the player knows what they do.
        /// </summary>
        [Browsable(false)]
        public static bool IsAnyTeleportUsedBefore
        {
            get
            {
                // True once OnInteract has added PROGRESS_KEY_IS_TELEPORT_USED_BEFORE to the
                // current profile.
                return ProfileManager.CurrentProfile.IsGeneralProgressKeyAvailable(PROGRESS_KEY_IS_TELEPORT_USED_BEFORE);
            }
        }
        #endregion

        #region Logic
        /// <summary>
        /// Set only when a level change starts. After that Update stops offering interaction, and
        /// OnInteract ignores further calls.
        /// </summary>
        private bool isInteracted;
        /// <summary>
        /// One-shot flag so the indicator cleanup after a level change runs in a single frame only.
        /// </summary>
        private bool hasFinishedInteraction;
        /// <summary>
        /// Interaction box built in Init. The player must overlap it to see prompts or use the
        /// machine.
        /// </summary>
        private OBRect2D collisionBoundingShape;

        private UseIndicator indicator;
        private UseIndicatorInWorld indicatorInWorldKey;
        private Light teleportLight;
        private readonly Light light2, light3;

        private ScriptInstance targetLevelNameScript;
        private ScriptInstance targetIdScript;
        private ScriptInstance hasPowerScript;
        private GameControllerBaseImpl gameController;
        /// <summary>
        /// Result of the power script, or true when there is no script. It is refreshed on Init and
        /// on every progress change.
        /// </summary>
        private bool hasPower;
        private readonly TeleportFx fx;
        private bool isExplored;

        /// <inheritdoc/>
        public override void Update(float deltaTime, float realDeltaTime)
        {
            // Interaction is only checked while no level change is pending and a live player
            // stands safely on the ground. Otherwise the else branch below runs.
            if (!isInteracted && gameController != null && gameController.playerCharacter != null
                && gameController.playerCharacter.IsSafelyOnGround && gameController.playerCharacter.IsAlive)
            {
                int orbsCollectedCount = ProfileManager.CurrentProfile.OrbsCollected;

                BoundingShape.ZPos = 0;
                if (CanBeInteracted && hasPower)
                {
                    // Eases the light toward 4 × IntensityMultiplier at rate 4 when the machine is
                    // usable, so with a multiplier of 1 it settles near 4. Otherwise it fades
                    // toward 0.
                    teleportLight.Intensity = Matf.InterpolateTowardsValue(teleportLight.Intensity, 4f * IntensityMultiplier, deltaTime, 4f);
                }
                else
                {
                    teleportLight.Intensity = Matf.InterpolateTowardsValue(teleportLight.Intensity, 0, deltaTime, 4f);
                }
                // Prompt choice in this branch: powered and usable shows the press prompt (only
                // until the first use is recorded), unpowered shows the no-power text, and not
                // interactable shows the malfunction text.
                if (gameController.playerCharacter.CollidesWith(collisionBoundingShape))
                {
                    if (CanBeInteracted)
                    {
                        if (hasPower)
                        {
                            // isTeleportUsedBefore is set in OnInteract, so after the first use
                            // the on-screen press prompt is no longer created for powered
                            // machines.
                            if (gameController.isTeleportUsedBefore == false)
                            {
                                if (indicator == null)
                                {
                                    indicator = new UseIndicator(gameController, "teleportmachine_small_press");
                                }
                                else
                                {
                                    indicator.FadeIn();
                                }
                            }
                            // The world key indicator is created once and placed at that moment.
                            // Moving the machine later does not move an existing indicator.
                            if (indicatorInWorldKey == null)
                            {
                                indicatorInWorldKey = new UseIndicatorInWorld(gameController);
                                // The offset (-26, -300) is rotated by 90 − ZAngle degrees: a
                                // ZAngle of 0 rotates it by 90°, and a ZAngle of 90 leaves it
                                // unrotated. This keeps the key icon in the same place relative to
                                // the machine.
                                var offset = new Vector2D(-26f, -300f);
                                offset.Rotate(Matf.ToRadians(90f - ZAngle));
                                indicatorInWorldKey.Position = this.Position + offset;
                                indicatorInWorldKey.ZPosition = indicatorInWorldKey.ZPosition + 6f;
                            }

                            // IsJustPressed fires on the press only, so holding the key does not
                            // call OnInteract every frame.
                            if (keyboard.IsJustPressed(Program.Assets.KeyInteract))
                            {
                                OnInteract();
                            }
                        }
                        else
                        {
                            // No world key indicator is created here, but one made earlier while
                            // powered still fades in at the check below.
                            if (indicator == null)
                            {
                                indicator = new UseIndicator(gameController, "teleportmachine_nopower");
                            }
                            else
                            {
                                indicator.FadeIn();
                            }
                        }
                    }
                    else
                    {
                        if (indicator == null)
                        {
                            indicator = new UseIndicator(gameController, "teleportmachine_malfunction");
                        }
                        else
                        {
                            indicator.FadeIn();
                        }
                    }
                    // The indicator fades in whichever prompt branch was taken, as long as it
                    // exists.
                    if (indicatorInWorldKey != null)
                    {
                        indicatorInWorldKey.FadeIn();
                    }
                }
                else
                {
                    if (indicator != null)
                    {
                        // The indicator is asked to fade out every frame while the player is away.
                        // The reference is dropped only once Alpha reaches 0, so the light-waving
                        // code below keeps reading the fading alpha until then.
                        indicator.FadeOutAndRemove();
                        if (indicator.Alpha <= 0f)
                        {
                            indicator = null;
                        }
                    }
                    if (indicatorInWorldKey != null)
                    {
                        indicatorInWorldKey.FadeOut();
                    }
                }
            }
            else
            {
                // Runs in the first frame after a level change starts: it removes both indicators
                // immediately and sets hasFinishedInteraction so this happens only once.
                if (!hasFinishedInteraction && isInteracted && gameController != null)
                {
                    if (indicator != null)
                    {
                        indicator.FadeOutAndRemove();
                        indicator = null;
                    }
                    if (indicatorInWorldKey != null)
                    {
                        indicatorInWorldKey.FadeOutAndRemove();
                        indicatorInWorldKey = null;
                    }
                    hasFinishedInteraction = true;
                }
            }

            // update lights based on the indicator.
            if (teleportLight != null)
            {
                // WavingSpeed goes from 2 to 20 and WavingAmplitude from 0.2 to 0.05 as the
                // indicator alpha goes from 0 to 1. For example, an alpha of 0.5 gives a speed of
                // 11 and an amplitude of 0.125, so the light pulses faster and tighter while a
                // prompt is shown.
                teleportLight.WavingSpeed = Matf.LinearInterpolate(2f, 20f, indicator == null ? 0 : indicator.Alpha);
                teleportLight.WavingAmplitude = Matf.LinearInterpolate(0.2f, 0.05f, indicator == null ? 0 : indicator.Alpha);
                // The effect follows the light: intensity 4 drives it at 1.4 while idle and at 8
                // after a level change has started.
                fx.SetIntensity(teleportLight.Intensity * (isInteracted ? 2f : 0.35f));
            }

            base.Update(deltaTime, realDeltaTime);
        }

        public override void EditorUpdate(float deltaTime, float realDeltatime)
        {
            // Keeps the effect on the machine while it is being moved in the editor.
            fx.Position = position;
            base.EditorUpdate(deltaTime, realDeltatime);
        }
        public override void Remove()
        {
            // Lights and the effect are released before the base removal.
            teleportLight.RemoveIfIsNotNull();
            light2.RemoveIfIsNotNull();
            light3.RemoveIfIsNotNull();
            fx.RemoveIfIsNotNull();
            base.Remove();
        }

        private void OnInteract()
        {
            // A same-scene teleport leaves isInteracted false, so the machine stays usable. Only
            // the level-change branch locks it.
            if (!isInteracted)
            {
                var player = gameController.playerCharacter;
                if (player != null && player.IsAlive)
                {
                    string targetLevelName = null;
                    if (targetLevelNameScript != null)
                    {
                        // The level-name script runs only if Init or ShouldBeVisibleOnMap created
                        // it. Without it, targetLevelName stays null and the teleport stays in the
                        // current scene.
                        targetLevelName = (string)targetLevelNameScript.Execute(typeof(string));
                    }
                    // The id script is evaluated as a double and converted. Convert.ToInt32 rounds
                    // to the nearest integer with ties going to even, so 2.5 becomes 2 and 3.5
                    // becomes 4.
                    int targetLocationId = Convert.ToInt32(targetIdScript.Execute(typeof(double)));
                    if (string.IsNullOrEmpty(targetLevelName))
                    {
                        // If no node has this id, the player does not move, but the clone removal
                        // and first-use bookkeeping below still run.
                        var target = TargetNode.GetTargetNodeFromCurrentSceneWithId(targetLocationId);
                        if (target != null)
                        {
                            var episode = target.Position;
                            player.TeleportToPosition(episode);
                            // The node position becomes the stored spawn point and is written to
                            // the profile. SaveAll then persists it together with the optional
                            // progress key.
                            gameController.spawnInfo.SpawnPositionX = episode.X;
                            gameController.spawnInfo.SpawnPositionY = episode.Y;
                            gameController.spawnInfo.UseSpawnPosition = true;
                            ProfileManager.CurrentProfile.SetCurrentPlayerPosition(gameController.spawnInfo);

                            // An empty ProgressKey means the console interaction is not recorded.
                            if (!string.IsNullOrEmpty(ProgressKey))
                            {
                                ProfileManager.CurrentProfile.AddConsoleInteractionProgressKey(ProgressKey);
                            }
                            ProfileManager.CurrentProfile.SaveAll();

                            new GamepadRumble(1f, 0.2f, false, true).Register();

                            var snd = SoundManager.PlaySound(sndTeleport, this.Position, 0.1f, 0.1f);
                            snd.PositionOnListener = true;

                        }
                    }
                    else
                    {
                        new GamepadRumble(1f, 0.2f, false, true).Register();

                        SoundManager.PlaySound(sndTeleportToOtherRoom, this.Position, 0.1f, 0.1f);

                        // The target level and location id are handed to the controller for use
                        // once the 0.3 fade-out ends. Setting isInteracted switches Update to its
                        // cleanup branch.
                        var spawnInfo = new PlayerSpawnInfo(targetLevelName, targetLocationId);
                        gameController.SetChangeLevelDataForFadeOut(spawnInfo);
                        gameController.FadeOut(0.3f);
                        isInteracted = true;
                    }
                    if (KillsClonesWhenInteracted)
                    {
                        var characters = gameController.CharacterEntities;
                        // Iterating from the end keeps the remaining indexes valid if an entry
                        // leaves the list during the loop. Only live clones are faded out.
                        for (int i = (characters.Count - 1); i > -1; i--)
                        {
                            var cc = characters[i];
                            if (cc != null && cc.IsClone && cc.IsAlive)
                            {
                                cc.FadeOutAndRemove();
                            }
                        }
                    }

                    // Runs only when the config limits these tips to one showing. It sets the
                    // controller flag that hides the press prompt and also adds the profile key
                    // that IsAnyTeleportUsedBefore reads.
                    if (gameController.isTeleportUsedBefore == false && PrivateConfig.DisplaySmallObjectInteractionTipsOnlyOnce)
                    {
                        gameController.isTeleportUsedBefore = true;
                        ProfileManager.CurrentProfile.AddGeneralProgressKey(PROGRESS_KEY_IS_TELEPORT_USED_BEFORE);
                    }
                }
            }
        }

        private void UpdatePowerAvailabilityState()
        {
            // Without a power script the machine always counts as powered, and the indicator text
            // is left untouched.
            if (hasPowerScript == null)
            {
                hasPower = true;
            }
            else
            {
                hasPower = (bool)hasPowerScript.Execute(typeof(bool));
                if (indicator != null)
                {
                    if (hasPower)
                    {
                        // An existing indicator has its text swapped in place, using the "empty"
                        // key when power returns and the no-power key when it is lost.
                        indicator.SetText("empty", 0);
                    }
                    else
                    {
                        indicator.SetText("teleportmachine_nopower", 0);
                    }
                }
            }
        }
        #endregion

        #region IInitializable implementation
        /// <summary>
        /// Initializes this object.
        /// </summary>
        /// <param name="gameControllerThatInitializes">The instance of game controller that calls the initialization.</param>
        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            // The cast throws InvalidCastException if the controller is not a
            // GameControllerBaseImpl.
            this.gameController = (GameControllerBaseImpl)gameControllerThatInitializes;

            // The id script is always created. The other two are created only for non-empty
            // sources, and while they stay null OnInteract keeps the teleport in the scene and
            // UpdatePowerAvailabilityState treats the machine as powered.
            targetIdScript = ScriptInstance.TryCreateScript(TargetLocationIdScriptSourceCode);
            if (!string.IsNullOrEmpty(TargetLocationLevelNameScriptSourceCode))
            {
                targetLevelNameScript = ScriptInstance.TryCreateScript(TargetLocationLevelNameScriptSourceCode);
            }
            if (!string.IsNullOrEmpty(HasPowerScriptSourceCode))
            {
                hasPowerScript = ScriptInstance.TryCreateScript(HasPowerScriptSourceCode);
            }

            float interactionBoxWidth = 200;
            float interactionBoxHeight = 360;

            // A 200 × 360 box centred on the machine at Z 0, rotated 90 + ZAngle degrees, so a
            // ZAngle of 0 gives 90°.
            collisionBoundingShape = new OBRect2D(XPosition, YPosition,
                interactionBoxWidth, interactionBoxHeight, interactionBoxWidth * 0.5f, interactionBoxHeight * 0.5f,
                0, 90 + ZAngle);

            // The start intensity matches the powered target in Update, so a powered machine does
            // not ramp up on the first frame.
            teleportLight = new LightPoint(Position + Vector3D.Zero, 450f, COLOR_TELEPORT_LIGHT, 4f * IntensityMultiplier);
            teleportLight.FogIlluminationIntensity = 0.9f;
            teleportLight.ZPosition = 0;
            teleportLight.WavingSpeed = 2f;
            teleportLight.WavingAmplitude = 0.2f;
            teleportLight.affectsGetColorCalculations = false;
            // Must follow script creation so the power script is evaluated for the first state.
            UpdatePowerAvailabilityState();
        }
        #endregion [IInitializable]
        #region IMapRenderableObject
        /// <summary>
        /// The object's position rendered on the map.
        /// </summary>
        public Vector2D RenderPosOnMap { get; set; }

        /// <inheritdoc/>
        public void DrawOnMap(ref MapRenderableObjectRenderData data)
        {
            // Unexplored icons are green with the alpha tripled and capped at 1, so 0.2 becomes
            // 0.6 and 0.5 becomes 1. Explored icons are white at the given alpha.
            float alpha = data.color.A;
            float radiusMult = 1;
            // radiusMult is 1, so the scale is 0.2 × scaleMult.
            float drawScale = 0.2f * data.scaleMult * radiusMult;
            var color = isExplored ? ColorF.White : ColorF.Green;
            color.A = Math.Min(alpha * (isExplored ? 1f : 3f), 1f);
            // Turns 90 degrees per unit of deltaTime. Subtracting 360 wraps the angle, so 365
            // becomes 5.
            mapIconAngle += data.deltaTime * 90f;
            if (mapIconAngle > 360f) mapIconAngle -= 360f;

            var drawPos = RenderPosOnMap;
            // Only unexplored teleports get the edge arrow and light ring, and not in the
            // teleports-only view. The arrow call receives drawPos by ref and can change where the
            // icon is drawn.
            if (!isExplored && !data.renderingTeleportsOnly)
            {
                ColorF bowColor = ColorF.Green;
                bowColor.A = color.A;
                MapRenderer.DrawMapEdgeArrowIfNeeded(ref data, ref bowColor, ref drawPos);
                bowColor.A = data.lightRingAlpha;
                MapRenderer.DrawLightRing(bowColor, drawPos,
                    data.lightRingRadius * (data.renderingTeleportsOnly ? 3 : 1));
            }
            // Additive blending makes the icon brighten whatever lies under it.
            texMapIcon.Draw(drawPos.X, drawPos.Y, 0, mapIconAngle, drawScale, drawScale, color, BlendingMode.Additive);
        }

        /// <inheritdoc/>
        public string Description => isExplored ? strMapDescriptionExplored : strMapDescriptionUnexplored;

        /// <summary>
        /// The info about the renderable map object.
        /// </summary>
        public MapRenderableObjectInfo Info { get; set; }

        /// <summary>
        /// Gets whether the icon should be rendered on the map.
        /// 
        /// NOTE: this also sets the isExplored state.
        /// </summary>
        [Browsable(false)]
        public bool ShouldBeVisibleOnMap
        {
            get
            {
                // Creates the level-name script lazily when Init has not yet run, since the map
                // may query the machine before that.
                if (targetLevelNameScript == null
                    && !string.IsNullOrEmpty(TargetLocationLevelNameScriptSourceCode))
                {
                    targetLevelNameScript = ScriptInstance.TryCreateScript(TargetLocationLevelNameScriptSourceCode);
                }

                // No script means no target level, which makes the machine count as explored. A
                // named level counts as explored only once the profile has reached it.
                string levelName = targetLevelNameScript == null ? "" : targetLevelNameScript.Execute<string>();
                this.isExplored = string.IsNullOrEmpty(levelName) ||
                    ProfileManager.CurrentProfile.IsLevelReached(levelName);

                // Always visible. This getter exists mainly to refresh isExplored before drawing.
                return true;
            }
        }

        /// <inheritdoc/>
        public void OnFlipXScale()
        {
        }

        /// <inheritdoc/>
        public bool IsXPosFlipped => true;
        #endregion // IMapRenderableObject

        #region IProgressChangeListener implementation
        /// <inheritdoc/>
        public void OnProgressChanged(ProgressKeyEvent changeEvent)
        {
            // Progress keys can change the outcome of the power script, so power and the indicator
            // text are re-evaluated here.
            UpdatePowerAvailabilityState();
        }
        #endregion
    }
}
