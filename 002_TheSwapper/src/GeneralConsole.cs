/*
 * Implements an in-level console that the player uses once to advance progress. Init checks the
 * profile for the console's progress key. If the key exists, the console counts as already used
 * and only the existing-key script runs. Otherwise Init compiles the interact script, builds a
 * trigger rectangle and adds three point lights. Each Update tests whether the live player stands
 * safely inside that rectangle, shows prompts, eases the light intensity, and calls OnInteract
 * when the interact key is pressed. OnInteract runs the scripts, fires the linked triggables,
 * removes clones and the lights. The next Update then stores the spawn point, records the key and
 * saves. The console also draws an icon on the map until its key is recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdvanceMath;
using TE;

namespace TheSwapper
{
    /// <summary>
    /// Console that resides in the field that is used to control other entities.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    [Editable("GeneralConsole", EditorImageName = "light_console", Group = "Dynamic:Progress"
        , Info = "Used to control stuff after completing a puzzle.")]
    public class GeneralConsole : NormalMappedProp, IInitializable, ITrigger, TE.IDontFlipXOnEditor, IMapRenderableObject
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public GeneralConsole()
            : base(TE.GraphicsManager.GetShaderTexture("light_console"), EntityGeometryPreBatchingType.Auto)
        {
            // The scale of 1.4 is set here and again in Init. The texture object copies Scale so
            // that the drawn sprite matches the entity.
            float s =  1.4f;
            XScale = s;
            YScale = s;
            ShaderTextureObj.Scale = Scale;
            CanBeInteracted = true;
            KillsClonesWhenInteracted = true;
            // Both script containers are created here. The string properties below read and write
            // their Text directly and would fail on a null container.
            OnInteractScriptSrc = new ScriptSourceCode();
            OnProgressKeyExistsScriptSrc = new ScriptSourceCode();
            TranslationKeyPrefix = STR_TRANSLATION_KEY_PREFIX_DEFAULT;

            // Info must exist before any editor value is assigned to IsNotAvailableOnMap, because
            // that property stores its value in Info.
            Info = new MapRenderableObjectInfo();
            Info.MapRenderableObjectType = MapRenderableObjectType.Console;
            Info.Magnet = new Magnet();
        }

        #region Editables

        /// <summary>
        /// A key value that determines if the console should kill all clones when interacted.
        /// </summary>
        /// <remarks>Editor information:<br/> - Type: Bool<br/> - Default value: true</remarks>
        [Editable("KillsClonesWhenInteracted", DefaultValue = true)]
        [System.ComponentModel.Category("Console")]
        public bool KillsClonesWhenInteracted { get; set; }

        /// <summary>
        /// A key value that determines if the console is completely unusable (won't blink, or be safely interactable.
        /// </summary>
        /// <remarks>Editor information:<br/> - Type: Bool<br/> - Default value: false</remarks>
        [Editable("CompletelyUnUsable", DefaultValue = false)]
        [System.ComponentModel.Category("Console")]
        public bool CompletelyUnUsable { get; set; }

        /// <summary>
        /// A key value that determines if the console is interactable by the player.
        /// </summary>
        /// <remarks>Editor information:<br/> - Type: Bool<br/> - Default value: true</remarks>
        [Editable("CanBeInteracted", DefaultValue = true)]
        [System.ComponentModel.Category("Console")]
        public bool CanBeInteracted { get; set; }

        /// <summary>
        /// The key that is added to profile and save file when this console is interacted by the player.
        /// </summary>
        /// <remarks>Editor information:<br/> - Type: string<br/> - Default value: ""</remarks>
        [Editable("ProgressKey", DefaultValue = "")]
        [System.ComponentModel.Category("Console")]
        [System.ComponentModel.Description("The key that is added to profile and save file when this console is interacted by the player.")]
        public string ProgressKey { get; set; }

        /// <summary>
        /// The console's screen's color.
        /// </summary>
        /// <remarks>Editor information:<br/> - Type: <see cref="LightColorValue"/><br/> - Default value: DodgerBlue</remarks>
        [Editable("LightColor", DefaultValue = LightColorValue.DodgerBlue)]
        [System.ComponentModel.Category("Console")]
        [System.ComponentModel.Description("The console's screen's color.")]
        public LightColorValue LightColor { get; set; }

        /// <summary>
        /// The prefix that is used in keys in string translation lookup.
        /// </summary>
        /// <remarks>Editor information:<br/> - Type: string<br/> - Default value: <see cref="STR_TRANSLATION_KEY_PREFIX_DEFAULT"/></remarks>
        [Editable("TranslationKeyPrefix", DefaultValue = STR_TRANSLATION_KEY_PREFIX_DEFAULT)]
        [System.ComponentModel.Category("Console")]
        [System.ComponentModel.Description("The prefix that is used in keys in string translation lookup.")]
        public string TranslationKeyPrefix { get; set; }

        /// <summary>
        /// If true, this console doesn't send data to profile and write to file when it's being interacted.
        /// </summary>
        [Editable("DontSaveProgressWhenInteracted", DefaultValue = false)]
        [System.ComponentModel.Category("Console")]
        public bool DontSaveProgressWhenInteracted { get; set; }

        #endregion // Editables

        #region Properties

        /// <summary>
        /// If true, this console is not shown in the map even when conditions are full-filled.
        /// </summary>
        /// <remarks>Editor information:<br/> - Type: bool<br/> - Default value: false</remarks>
        [Editable("IsNotAvailableOnMap", DefaultValue = false)]
        [System.ComponentModel.Category("Map")]
        public bool IsNotAvailableOnMap
        {
            // Stores the value in the map info object rather than in a field of its own.
            get { return Info.IsNotAvailableOnMap; }
            set { Info.IsNotAvailableOnMap = value; }
        }

        /// <summary>
        /// This string view of the script is not serialized itself. The text is kept through
        /// OnInteractScriptSrc, which wraps the same object.
        /// </summary>
        [Editable("OnInteractScriptSourceCode", IsNotSerialized = true)]
        [System.ComponentModel.Category("Console")]
        [System.ComponentModel.Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
        public string OnInteractScriptSourceCode
        {
            get { return OnInteractScriptSrc.Text; }
            set { OnInteractScriptSrc.Text = value; }
        }

        [Editable("OnProgressKeyExistsScriptSourceCode", IsNotSerialized = true)]
        [System.ComponentModel.Category("Console")]
        [System.ComponentModel.Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
        public string OnProgressKeyExistsScriptSourceCode
        {
            get { return OnProgressKeyExistsScriptSrc.Text; }
            set { OnProgressKeyExistsScriptSrc.Text = value; }
        }

        /// <summary>
        /// Script source code.
        /// </summary>
        [Editable("OnInteractScriptScriptSrc")]
        [System.ComponentModel.Browsable(false)]
        public TE.ScriptSourceCode OnInteractScriptSrc { get; set; }

        /// <summary>
        /// Script source code.
        /// </summary>
        [Editable("OnProgressKeyExistsScriptSrc")]
        [System.ComponentModel.Browsable(false)]
        public TE.ScriptSourceCode OnProgressKeyExistsScriptSrc { get; set; }

        /// <summary>
        /// Each assignment checks the profile again. If the progress key exists, the console is
        /// marked as used and the existing-key script runs, on every assignment.
        /// </summary>
        public override bool Enabled 
        {
            get { return base.Enabled; }
            set
            {
                base.Enabled = value;

                bool exists = TE.ProfileManager.CurrentProfile.IsConsoleInteractionProgressKeyAvailable(ProgressKey);
                if (exists)
                {
                    isInteracted = true;
                    hasFinishedInteraction = true;
                    if (onProgressKeyExistsScript != null)
                    {
                        onProgressKeyExistsScript.Execute(null);
                    }
                }

                // The lights change only when the console is disabled or the key is absent. For
                // example, enabling a console whose key exists leaves the lights as they are. They
                // may be null if Init took the existing-key path.
                if (!value || !exists)
                {
                    if (light1 != null)
                    {
                        light1.Enabled = value;
                    }
                    if (light2 != null)
                    {
                        light2.Enabled = value;
                    }
                    if (light3 != null)
                    {
                        light3.Enabled = value;
                    }
                }
            }
        }

        #endregion // Properties

        #region Methods

        public override void Update(float deltaTime, float realDeltaTime)
        {
            // Prompts and light fading happen only while the console is usable, not yet used, and
            // the player exists and is alive. After OnInteract sets isInteracted, control moves to
            // the branch below.
            if (!CompletelyUnUsable && !isInteracted && gameController != null && gameController.playerCharacter != null && gameController.playerCharacter.IsAlive)
            {
                BoundingShape.ZPos = 0;
                // The player must be on the ground safely and overlap the rectangle built in Init.
                // Standing inside it while airborne counts as out of range.
                if (gameController.playerCharacter.IsSafelyOnGround && gameController.playerCharacter.CollidesWith(collisionBoundingShape))
                {
                    // Interaction is possible.
                    if (CanBeInteracted)
                    {
                        // While the console can be used, the light eases toward 0 at rate 3. The
                        // malfunction and out-of-range cases ease it toward 1 instead.
                        lightIntensity = Matf.InterpolateTowardsValue(lightIntensity, 0, deltaTime, 3.0f);

                        // We try to create a new GUI indicator.
                        if (indicator == null)
                        {
                            // The prompt is created only once. With the default prefix its key is
                            // the prefix followed by "_press". Later frames only fade it back in.
                            indicator = new UseIndicator(gameController, TranslationKeyPrefix + "_press");
                        }
                        else
                        {
                            indicator.FadeIn();
                        }

                        if (indicatorInWorldKey == null)
                        {
                            indicatorInWorldKey = new UseIndicatorInWorld(gameController);
                            // The offset (5, -98) is rotated by the negated console angle, so the
                            // in-world key sign stays at the same spot relative to a rotated
                            // console.
                            AdvanceMath.Vector2D v = new AdvanceMath.Vector2D(5, -98);
                            v.Rotate(-Matf.ToRadians(ZAngle));
                            indicatorInWorldKey.ZAngle = ZAngle;
                            indicatorInWorldKey.Position = Position + v;
                            indicatorInWorldKey.ZPosition -= 2; 
                        }

                        // IsJustPressed fires on the press itself and not while the key is held.
                        // OnInteract also has its own guard against running twice.
                        if (keyboard.IsJustPressed(Program.Assets.KeyInteract))
                        {
                            OnInteract();
                        }
                    }
                    else
                    {
                        if (indicator == null)
                        {
                            // When interaction is switched off, the same prompt slot shows the
                            // malfunction text.
                            indicator = new UseIndicator(gameController, TranslationKeyPrefix + "_malfunction");
                        }
                        else
                        {
                            indicator.FadeIn();
                        }
                        lightIntensity = Matf.InterpolateTowardsValue(lightIntensity, 1, deltaTime, 3.0f);
                    }

                    if (indicatorInWorldKey != null)
                    {
                        indicatorInWorldKey.FadeIn();
                    }
                }
                else
                {
                    if (indicator != null)
                    {
                        // FadeOutAndRemove is called every frame while the player is out of range.
                        // The reference is dropped only once the alpha reaches 0, so the next
                        // approach creates a new prompt.
                        indicator.FadeOutAndRemove();
                        if (indicator.Alpha <= 0)
                        {
                            indicator = null;
                        }
                    }
                    if (indicatorInWorldKey != null)
                    {
                        indicatorInWorldKey.FadeOut();
                    }

                    lightIntensity = Matf.InterpolateTowardsValue(lightIntensity, 1, deltaTime, 3.0f);
                }
            }
            else if (!hasFinishedInteraction && isInteracted && gameController != null)
            {
                this.gameController.spawnInfo.IsCharacterGravityFlipped = gameController.playerCharacter.IsFlippedAroundXAxis;;
                // The console's own position, not the player's, becomes the respawn point,
                // together with the player's current gravity flip.
                this.gameController.spawnInfo.SpawnPositionX = this.XPosition;
                this.gameController.spawnInfo.SpawnPositionY = this.YPosition;
                this.gameController.spawnInfo.UseSpawnPosition = true;
                TE.ProfileManager.CurrentProfile.SetCurrentPlayerPosition(gameController.spawnInfo);
                // An empty progress key saves the position without recording any console progress.
                if (!string.IsNullOrEmpty(ProgressKey))
                {
                    TE.ProfileManager.CurrentProfile.AddConsoleInteractionProgressKey(ProgressKey);
                }

                if (!DontSaveProgressWhenInteracted)
                {
                    TE.ProfileManager.CurrentProfile.SaveAll();
                }

                if (indicator != null)
                {
                    // Unlike the out-of-range path, the prompts are released at once rather than
                    // kept until they finish fading.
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

            // Init creates the three lights together, so checking light1 covers the other two. The
            // first light is five times brighter: a lightIntensity of 0.6 gives 3.0, 0.6 and 0.6.
            if (light1 != null)
            {
                light1.Intensity = lightIntensity * 5;
                light2.Intensity = lightIntensity;
                light3.Intensity = lightIntensity;
            }

            // The base update runs after the console's own logic.
            base.Update(deltaTime, realDeltaTime);
        }

        private void OnInteract()
        {
            // The guard makes the effects happen only once, even if several calls arrive in the
            // same frame.
            if (!isInteracted)
            {
                SoundManager.PlaySound(Program.Assets.sndBeepInteractionGo, position);
                if (onInteractScript != null)
                {
                    // The interact script runs first, followed by the existing-key script. The
                    // existing-key script is the same one Init and Enabled run when a saved key is
                    // found.
                    onInteractScript.Execute(null);
                }
                if (onProgressKeyExistsScript != null)
                {
                    onProgressKeyExistsScript.Execute(null);
                }

                // Normal triggables receive OnTriggerTrue and inverted ones receive
                // OnTriggerFalse. Entities already removed are skipped.
                int len = triggables.Count;
                for (int i = 0; i < len; i++)
                {
                    if (!triggables[i].IsRemoved)
                    {
                        triggables[i].OnTriggerTrue();
                    }
                }

                len = triggablesInverted.Count;
                for (int i = 0; i < len; i++)
                {
                    if (!triggablesInverted[i].IsRemoved)
                    {
                        triggablesInverted[i].OnTriggerFalse();
                    }
                }

                // Only clones that are alive fade out, and the player's own character is left
                // alone. The loop starts at the last index, so the remaining indices stay valid if
                // a removal shrinks the list.
                if (KillsClonesWhenInteracted)
                {
                    List<ICharacterControllable> lst = gameController.CharacterEntities;
                    len = lst.Count - 1;
                    for (int i = len; i > -1; i--)
                    {
                        ICharacterControllable clone = lst[i];
                        if (clone != null && clone.IsClone && clone.IsAlive)
                        {
                            clone.FadeOutAndRemove();
                        }
                    }
                }

                this.light1.Remove();
                this.light2.Remove();
                this.light3.Remove();

                // Setting this flag moves the next Update into the save branch and shuts down the
                // prompt branch.
                isInteracted = true;

                if (PrivateConfig.TestDataCollectionEnabled)
                {
                    TestDataPosition dat = new TestDataPosition(position.ToVector2D(), TE.ScriptFunctions.GameController.CurrentLevelName, ProgressKey, TestDataPositionType.Console);
                }
            }
        }

        /// <summary>
        /// The lights are null-checked because they exist only when Init found no saved progress
        /// key.
        /// </summary>
        public override void Remove() 
        {
            if (light1 != null)
            {
                light1.Remove();
            }
            if (light2 != null)
            {
                light2.Remove();
            }
            if (light3 != null)
            {
                light3.Remove();
            }
            base.Remove();
        }

        /// <summary>
        /// Initializes this entity.
        /// </summary>
        /// <param name="gameControllerThatInitializes">The <see cref="GameControllerBase"/> that initializes this entity.</param>
        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            // The as cast yields null for other controller types. Both Update branches test
            // gameController for null, so such a console stays inactive.
            this.gameController = gameControllerThatInitializes as GameControllerBaseImpl;
            // Forces the scale back to 1.4 at init, overriding any scale set between construction
            // and Init.
            float s =  1.4f;
            XScale = s;
            YScale = s;
            ShaderTextureObj.Scale = Scale;
            
            // The existing-key script is compiled on both paths, because OnInteract also runs it.
            // TryCreateScript may return null, which every caller checks.
            onProgressKeyExistsScript = TE.ScriptInstance.TryCreateScript(OnProgressKeyExistsScriptSourceCode);
            // When progress already exists, the console gets no lights, no trigger rectangle and
            // no interact script. Update then does nothing but call the base.
            if (TE.ProfileManager.CurrentProfile.IsConsoleInteractionProgressKeyAvailable(ProgressKey))
            {
                isInteracted = true;
                hasFinishedInteraction = true;
                
                if (onProgressKeyExistsScript != null)
                {
                    onProgressKeyExistsScript.Execute(null);
                }
            }
            else
            {
                onInteractScript = TE.ScriptInstance.TryCreateScript(OnInteractScriptSourceCode);

                float xs = 380;
                float ys = 360;
                // The rectangle is 380 by 360, centred on its half-size origin and rotated by the
                // console angle. It is built once, so if the console moves after Init, the
                // rectangle does not follow.
                this.collisionBoundingShape = new TE.OBRect2D(XPosition, YPosition, xs, ys, xs * 0.5f, ys * 0.5f, 0, ZAngle);

                float lightRadius1 = 140;
                float lightRadius2 = 50;
                float zpos = 0;
                TE.ColorF lightcol;
                // The default label falls through to DodgerBlue, so any value other than Red gives
                // blue light.
                switch (LightColor)
                {
                    default:
                    case LightColorValue.DodgerBlue:
                        lightcol = TE.ColorF.DodgerBlue;
                        break;
                    case LightColorValue.Red:
                        lightcol = TE.ColorF.Red;
                        break;
                }

                // The offsets grow with the console scale. At scale 1.4, the first offset is
                // (22.4, -91, -50) before rotation. Rotating each by the negated angle keeps the
                // lights on the same points of the screen sprite.
                AdvanceMath.Vector3D lightOffset1 = new Vector3D(16 * Scale.X, -65 * Scale.Y, -50);
                AdvanceMath.Vector3D lightOffset2 = new Vector3D(-13 * Scale.X, -56 * Scale.Y, 0);
                AdvanceMath.Vector3D lightOffset3 = new Vector3D(-5 * Scale.X, -37 * Scale.Y, 0);

                lightOffset1.RotateZ(-ZAngle);
                lightOffset2.RotateZ(-ZAngle);
                lightOffset3.RotateZ(-ZAngle);

                // The first light has a radius of 140 and the other two share a radius of 50. All
                // three use depth 0.
                light1 = new TE.LightPoint(Position + lightOffset1, lightRadius1, lightcol, zpos);
                light2 = new TE.LightPoint(Position + lightOffset2, lightRadius2, lightcol, zpos);
                light3 = new TE.LightPoint(Position + lightOffset3, lightRadius2, lightcol, zpos);
                light1.WavingSpeed = 2;
                light2.WavingSpeed = 1.4f;
                light3.WavingSpeed = 1;
                light1.WavingAmplitude = 0.3f;
                light2.WavingAmplitude = 0.3f;
                light3.WavingAmplitude = 0.3f;
                light1.affectsGetColorCalculations = false;
                light2.affectsGetColorCalculations = false;
                light3.affectsGetColorCalculations = false;
                light1.IlluminatesFog = false;
                light2.IlluminatesFog = false;
                light3.IlluminatesFog = false;
                // Only the first light has specular turned off.
                light1.HasSpecular = false;
            }
            // One update with zero time lets the console settle before the first frame and gives
            // the lights an intensity taken from lightIntensity, which starts at 0.
            Update(0,0);
        }
        #endregion // Methods

        #region ITrigger Implementation

        [Editable("TriggerGroupName")]
        public string TriggerGroupName { get; set; }

        [Editable("InvertedTriggerGroupName")]
        public string InvertedTriggerGroupName { get; set; }

        public void AddEntityToTrigger(TE.ITriggable entity)
        {
            // Other code fills these lists. Nothing prevents duplicates, and an entity added twice
            // is triggered twice.
            triggables.Add(entity);
        }

        public void AddEntityToInvertedTrigger(TE.ITriggable entity)
        {
            triggablesInverted.Add(entity);
        }

        /// <summary>
        /// Nothing needs preparing, because the lists are used exactly as filled.
        /// </summary>
        public void InitTrigger()
        {
        }

        #endregion // ITrigger Implementation

        #region IMapRenderableObject Implementation

        public AdvanceMath.Vector2D RenderPosOnMap { get; set; }

        private static readonly TE.ITexture texObjective = TE.GraphicsManager.GetTexture("map_objectiveicon");
        private static readonly TE.ITexture texObjectiveCompleted = TE.GraphicsManager.GetTexture("map_objectiveicon_completed");

        public void DrawOnMap(ref MapRenderableObjectRenderData data)
        {
            // The map alpha is tripled and capped at 1. For example, 0.2 becomes 0.6 and 0.5
            // becomes 1.
            float alpha = data.color.A;
            float scale = 0.6f;
            ColorF col = ColorF.DodgerBlue;
            col.A = Math.Min(alpha * 3, 1);
            // The objective icon is drawn at 0.6 scale and rotated by the map's symbol angle.
            texObjective.Draw(
                RenderPosOnMap.X, 
                RenderPosOnMap.Y, 
                0, 
                data.mapSymbolAngle, 
                scale, 
                scale, 
                col,
                BlendingMode.Normal);

            col = ColorF.DodgerBlue;
            col.A = Math.Min(alpha * 3, 1);
            // The ring keeps the blue colour but takes its alpha from the map data, not from the
            // tripled value.
            ColorF lightRingCol = col;
            lightRingCol.A = data.lightRingAlpha;
            
            MapRenderer.DrawLightRing(lightRingCol, RenderPosOnMap, data.lightRingRadius);
        }

        public string Description
        {
            get { return "Console"; }
        }

        public MapRenderableObjectInfo Info { get; set; }

        public bool ShouldBeVisibleOnMap
        {
            // The console leaves the map once its progress key is in the profile.
            get { return !TE.ProfileManager.CurrentProfile.IsConsoleInteractionProgressKeyAvailable(ProgressKey); }
        }

        #endregion IMapRenderableObject Implementation

        #region IDontFlipXOnEditor

        /// <summary>
        /// Called when the editor flips the scale of x.
        /// </summary>
        public void OnFlipXScale()
        {
            // Do nothing by design.
        }

        /// <summary>
        /// Gets a value indicating whether the x position of this entity is always flipped in the editor.
        /// </summary>
        
        public bool IsXPosFlipped
        {
            // Always reports true.
            get { return true; }
        }

        #endregion IDontFlipXOnEditor

        #region Fields

        private const string STR_TRANSLATION_KEY_PREFIX_DEFAULT = "generalconsole";

        // ITrigger Implementation
        private readonly List<ITriggable> triggables = new List<ITriggable>();
        /// <summary>
        /// Entities that receive the opposite signal, OnTriggerFalse, when the console is used.
        /// </summary>
        private readonly List<ITriggable> triggablesInverted = new List<ITriggable>();

        private GameControllerBaseImpl gameController;
        /// <summary>
        /// isInteracted marks the console as used, either now or from saved progress.
        /// hasFinishedInteraction marks the save step as done.
        /// </summary>
        private bool isInteracted = false;
        private bool hasFinishedInteraction = false;
        /// <summary>
        /// Keyboard of input device 0, read every frame for the interact key.
        /// </summary>
        private readonly KeyboardState keyboard = InputManager.GetInput(0).KeyboardState;
        private TE.OBRect2D collisionBoundingShape;
        private UseIndicator indicator;
        private UseIndicatorInWorld indicatorInWorldKey;
        private TE.ScriptInstance onInteractScript;
        private TE.ScriptInstance onProgressKeyExistsScript;
        private TE.Light light1;
        private TE.Light light2;
        private TE.Light light3;
        /// <summary>
        /// Eased toward 0 or 1 in Update and copied into the lights' intensities.
        /// </summary>
        private float lightIntensity;
        #endregion // Fields
    }
}
