/*
 * A console the player uses to call a lift. Init builds a widened interaction rectangle, three
 * waving blue point lights and an optional power script, then sets the power state, which
 * OnProgressChanged re-evaluates. While the player is alive and power is on, Update reads whether
 * the linked lift is away and whether the player is close, grounded and inside the rectangle. It
 * then shows or fades the use indicators, and on the interact key calls OnInteract. OnInteract
 * sends OnTriggerTrue to the normal triggerable and OnTriggerFalse to the inverted one. Each list
 * accepts a single entity.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Reflection;
using AdvanceMath;
using TE;
using TE.Exceptions;

namespace TheSwapper
{
    [System.Reflection.Obfuscation(Feature = "properties renaming"), Editable("LiftCallingConsole", Group = "Dynamic:Lifts", EditorImageName = "lift_console", Info = "Used to call lifts.")]
    public class
        LiftCallingConsole : NormalMappedProp, IInitializable, ITrigger, IProgressChangeListener, IDontFlipXOnEditor
    {
        /// <summary>
        /// General progress key marking that some lift console has been used.
        /// IsAnyLiftCallingConsoleUsedBefore reads it, and OnInteract writes it.
        /// </summary>
        private const string PROGRESS_KEY_IS_LIFT_CONSOLE_USED = "lift_console_used";

        private GameControllerBaseImpl gameController;
        /// <summary>
        /// The keyboard state of input 0 is captured once, when the console is constructed.
        /// </summary>
        private readonly KeyboardState keyboard = InputManager.GetInput(0).KeyboardState;
        /// <summary>
        /// Starts true. UpdatePowerAvailabilityState overwrites it with the script's result, or
        /// with true when there is no script.
        /// </summary>
        private bool isPowerAvailable = true;
        ScriptInstance isPowerAvailableScript;
         
        readonly List<ITriggable> triggables = new List<ITriggable>();
        /// <summary>
        /// A collection of inverted triggers. This is a completely independent with ITriggers needed for the trigger to be 
        /// executed.
        /// </summary>
        readonly List<ITriggable> triggablesInverted = new List<ITriggable>();
        private readonly bool isInteracted = false;
        private bool hasFinishedInteraction = false;
        private static readonly ITexture texNoPower = GraphicsManager.GetTexture("no_power_icon");
        private UseIndicatorInWorld indicatorInWorld;
        private Light light1, light2, light3;
        /// <summary>
        /// Built in Init from BoundingShape but 1.4 times wider. The player must overlap this
        /// rectangle, not the bounding shape, to use the console.
        /// </summary>
        private OBRect2D collisionShape;
        private static readonly ITexture texGlowNoPower = GraphicsManager.GetTexture("useindicator_red");
        private UseIndicatorInWorld indicatorInWorldAccessRestricted;
        private UseIndicator indicator;
        /// <summary>
        /// Accumulates game time and is only ever added to. Once it passes 0.05 seconds, the lift
        /// state is read on every later Update.
        /// </summary>
        private float timeSinceLastActivityCheck = 0f;
        /// <summary>
        /// True when the linked lift is at the other end. For the normal link that means not up;
        /// for the inverted link it means up.
        /// </summary>
        private bool isTargetLiftInCallingState = false;

        public LiftCallingConsole()
            : base(GraphicsManager.GetShaderTexture("lift_console"))
        {
            // The 1.2 scale goes to both axes and the shader texture. Init also multiplies the
            // light offsets by it.
            Scale = new Vector2D(1.2f, 1.2f);

            XScale = Scale.X;
            YScale = Scale.Y;

            ShaderTextureObj.Scale = Scale;
			PowerAvailableProgressKey = "";
            IsPowerAvailableScriptSrc = new ScriptSourceCode();
        }

        [Editable("PowerAvailableProgressKey", DefaultValue = "")]
        [System.ComponentModel.Category("Console")]
        public string PowerAvailableProgressKey { get; set; }

        [System.ComponentModel.Category("Console")]
        [Editable("RequiresPowerAvailableProgressKey", DefaultValue = false)]
        public bool
            RequiresPowerAvailableProgressKey
        { get; set; }

        /// <summary>
        /// Edits the script text in a multiline editor. It is not serialized itself; the text is
        /// stored through IsPowerAvailableScriptSrc, which the constructor creates so this getter
        /// never sees null.
        /// </summary>
        [Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a",typeof(UITypeEditor))]
        [System.ComponentModel.Category("Console")]
        [Editable("IsPowerAvailableScriptSourceCode", IsNotSerialized = true)]
        public string
            IsPowerAvailableScriptSourceCode
        { get { return IsPowerAvailableScriptSrc.Text; }
            set { IsPowerAvailableScriptSrc.Text = value; }
        }

        [Editable("IsPowerAvailableScriptSrc")]
        [System.ComponentModel.Browsable(false)]
        public ScriptSourceCode
            IsPowerAvailableScriptSrc
        { get; set; }

        
		[System.ComponentModel.Browsable(false)]
        public static bool IsAnyLiftCallingConsoleUsedBefore
        {
            get
            {
                // Read from the current profile on every access; nothing is cached.
                return ProfileManager.CurrentProfile.IsGeneralProgressKeyAvailable(PROGRESS_KEY_IS_LIFT_CONSOLE_USED);
            }
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            if (!isInteracted && gameController != null && gameController.playerCharacter != null && gameController.playerCharacter.IsAlive)
            {
                if (isPowerAvailable)
                {
                    timeSinceLastActivityCheck += deltaTime;

                    // Until the first check runs, isTargetLiftInCallingState keeps its false
                    // default, so the console cannot be used during that time.
                    if (timeSinceLastActivityCheck > 0.05f)
                    {
                        int numTriggables = triggables.Count;

                        for (int triggablesIndex = 0; triggablesIndex < numTriggables; triggablesIndex++)
                        {
                            ITriggable triggable =
                                triggables[triggablesIndex];

                            // Only LiftOld entries affect the state. If both lists hold a lift,
                            // the inverted loop runs last and its lift decides.
                            if (triggable as LiftOld != null)
                            {
                                isTargetLiftInCallingState =
                                    !((LiftOld)triggable).IsUp;
                            }
                        }

                        numTriggables = triggablesInverted.Count;

                        for (int triggablesIndex = 0; triggablesIndex < numTriggables; triggablesIndex++)
                        {
                            ITriggable triggable =
                                triggablesInverted[triggablesIndex];

                            if (triggable as LiftOld != null)
                            {
                                isTargetLiftInCallingState =
                                    ((LiftOld)triggable).IsUp;
                            }
                        }
                    }

                    // The vertical speed test is not an absolute value, so any negative
                    // NonrotatedVelocity.Y passes. The player must also be within 800 units of the
                    // console and overlap collisionShape.
                    if (isTargetLiftInCallingState &&
                        gameController.CanInteractMachines &&
                        gameController.playerCharacter.IsSafelyOnGround &&
                        gameController.playerCharacter.IsAlive &&
                        gameController.playerCharacter.NonrotatedVelocity.Y < 1200f &&
                        (gameController.playerCharacter.Position - this.Position).Magnitude < 800f &&
                        gameController.playerCharacter.CollidesWith(collisionShape)
                        )
                    {
                        // The on-screen hint appears only until the controller records that a lift
                        // console has been used.
                        if (!gameController.isLiftConsoleUsedBefore && isPowerAvailable)
                        {
                            if (indicator == null)
                            {
                                indicator = new UseIndicator(gameController, "liftconsole_press");
                            }
                            else
                            {
                                indicator.FadeIn();
                            }
                        }

                        if (indicatorInWorld == null)
                        {
                            indicatorInWorld =
                                new UseIndicatorInWorld(gameController);

                            // The offset is rotated by the console's negated angle, converted from
                            // degrees to radians, so the indicator keeps its place relative to the
                            // console. At ZAngle 0 it sits at Position + (-5, -73).
                            Vector2D indicatorPos = new Vector2D(-5f, -73f);

                            indicatorPos.Rotate(-Matf.ToRadians(ZAngle));

                            indicatorInWorld.Position = Position + indicatorPos;

                            indicatorInWorld.ZPosition -= 2f;
                        }
                        else
                        {
                            indicatorInWorld.FadeIn();
                        }

                        // IsJustPressed makes one press call the lift once, even if the key is
                        // held.
                        if (keyboard.IsJustPressed(Program.Assets.KeyInteract))
                        {
                            OnInteract();
                        }
                    }
                    else
                    {
                        if (indicatorInWorld != null)
                        {
                            // The reference is dropped once the alpha reaches 0.01, so a later
                            // approach creates a fresh in-world indicator.
                            indicatorInWorld.FadeOutAndRemove();

                            if (indicatorInWorld.Alpha <= 0.01f)
                            {
                                indicatorInWorld.Remove();

                                indicatorInWorld = null;
                            }
                        }

                        if (indicator != null)
                        {
                            indicator.FadeOutAndRemove();

                            // Unlike the in-world indicator, this one is only forgotten at alpha 0
                            // and is not removed here.
                            if (indicator.Alpha <= 0f)
                            {
                                indicator = null;
                            }
                        }
                    }

                    if (indicatorInWorldAccessRestricted != null)
                    {
                        indicatorInWorldAccessRestricted.FadeOut();
                    }
                }
                else
                {
                    // Without power, the restricted indicator and the hint fade out and are
                    // released. The in-world use indicator only fades and stays available for
                    // reuse.
                    if (indicatorInWorldAccessRestricted != null)
                    {
                        indicatorInWorldAccessRestricted.FadeOutAndRemove();

                        if (indicatorInWorldAccessRestricted.Alpha <= 0.01f)
                        {
                            indicatorInWorldAccessRestricted.Remove();

                            indicatorInWorldAccessRestricted = null;
                        }
                    }

                    if (indicator != null)
                    {
                        indicator.FadeOutAndRemove();

                        if (indicator.Alpha <= 0f)
                        {
                            indicator = null;
                        }
                    }

                    if (indicatorInWorld != null)
                    {
                        indicatorInWorld.FadeOut();
                    }
                }
            }
            else
            {
                // hasFinishedInteraction makes this save and cleanup run once only.
                if (isInteracted && !hasFinishedInteraction && gameController != null)
                {
                    ProfileManager.CurrentProfile.SaveAll();

                    if (indicatorInWorld != null)
                    {
                        indicatorInWorld.Remove();

                        indicatorInWorld = null;
                    }

                    hasFinishedInteraction = true;
                }
            }

            // The base prop update runs on every frame, whichever branch was taken.
            base.Update(deltaTime, realDeltaTime);
        }

        void OnInteract()
        {
            SoundManager.PlaySound(Program.Assets.sndBeepInteractionCall, Position);

            int numTriggables = triggables.Count;
            for (int triggablesIndex = 0; triggablesIndex < numTriggables; triggablesIndex++)
            {
                // Each triggerable is cast to Entity to check IsRemoved. A triggerable that is not
                // an Entity would throw InvalidCastException here.
                if (!((Entity)triggables[triggablesIndex]).IsRemoved)
                {
                    ITriggable triggable =
                        triggables[triggablesIndex];

                    triggable.OnTriggerTrue();
                }
            }

            numTriggables = triggablesInverted.Count;
            for (int triggablesIndex = 0; triggablesIndex < numTriggables; triggablesIndex++)
            {
                if (!((Entity)triggablesInverted[triggablesIndex]).IsRemoved)
                {
                    ITriggable triggable =
                        triggablesInverted[triggablesIndex];

                    triggable.OnTriggerFalse();
                }
            }

            // The use is recorded only when tips are set to show once. After that, the on-screen
            // hint no longer appears at any console.
            if (!gameController.isLiftConsoleUsedBefore && PrivateConfig.DisplaySmallObjectInteractionTipsOnlyOnce)
            {
                gameController.isLiftConsoleUsedBefore = true;

                ProfileManager.CurrentProfile.AddGeneralProgressKey(PROGRESS_KEY_IS_LIFT_CONSOLE_USED);
            }
        }

        void UpdatePowerAvailabilityState()
        {
            if (isPowerAvailableScript != null)
            {
                // The script's result is unboxed to bool, so a result of any other type would
                // throw.
                isPowerAvailable =
                    (bool)isPowerAvailableScript.Execute(
                        typeof(bool));
            }
            else
            {
                isPowerAvailable = true;
            }

            float lightBrightness;
            
            if (isPowerAvailable)
            {
                lightBrightness = 0.6f;
            }
            else
            {
                lightBrightness = 0;
            }

            // Only light1 is null-checked because Init creates all three lights together; before
            // Init none exist.
            if (light1 != null)
            {
                light1.Intensity = lightBrightness;
                light2.Intensity = lightBrightness;
                light3.Intensity = lightBrightness;
            }
        }



        /// <summary>
        /// The lights are separate entities, so they are removed along with the console.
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

        #region IInitializable Members

        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            // The cast throws if the controller is not a GameControllerBaseImpl. If BoundingShape
            // is not an OBRect2D, oB is null and the next statement throws.
            gameController = (GameControllerBaseImpl)gameControllerThatInitializes;

            OBRect2D oB = BoundingShape as OBRect2D;
            // Only the width and the x centre offset are scaled. For example, a scaled width of
            // 100 gives a rectangle 140 wide with the same height.
            float zoomFactor = 1.4f;

            collisionShape = 
                new OBRect2D(
                    XPosition,
                    YPosition,
                    oB.ScaledWidth * zoomFactor,
                    oB.ScaledHeight,
                    oB.CenterXOffset * zoomFactor,
                    oB.CenterYOffset,
                    0,
                    oB.Angle);


            float lightRadius = 50f;
            float lightBrightness = 0.6f;
            ColorF lightColor = ColorF.DodgerBlue;

            // Offsets are scaled with the console. At the 1.2 scale, the first light sits at
            // (19.2, -78, 0) before rotation.
            Vector3D lightOffset1 = new Vector3D(16f * Scale.X,-65f * Scale.Y, 0f);
            Vector3D lightOffset2 = new Vector3D(-13f * Scale.X, -56f * Scale.Y, 0f);
            Vector3D lightOffset3 = new Vector3D(-5f * Scale.X, -37f * Scale.Y, 0);

            // Rotating by the console's negated angle keeps the lights on the console face when it
            // is turned.
            lightOffset1.RotateZ(-ZAngle);
            lightOffset2.RotateZ(-ZAngle);
            lightOffset3.RotateZ(-ZAngle);

            light1 = new LightPoint(Position + lightOffset1, lightRadius, lightColor, lightBrightness);
            light2 = new LightPoint(Position + lightOffset2, lightRadius, lightColor, lightBrightness);
            light3 = new LightPoint(Position + lightOffset3, lightRadius, lightColor, lightBrightness);

            // Different waving speeds keep the three lights from pulsing in step.
            light1.WavingSpeed = 2;
            light2.WavingSpeed = 1.4f;
            light3.WavingSpeed = 1f;

            light1.WavingAmplitude = 0.3f;
            light2.WavingAmplitude = 0.3f;
            light3.WavingAmplitude = 0.3f;

            light1.affectsGetColorCalculations = false;
            light2.affectsGetColorCalculations = false;
            light3.affectsGetColorCalculations = false;
            
            // With empty source, or when no script is created, isPowerAvailableScript stays null
            // and power counts as available.
            if (!string.IsNullOrEmpty(IsPowerAvailableScriptSourceCode))
            {
                isPowerAvailableScript =
                    ScriptInstance.TryCreateScript(IsPowerAvailableScriptSourceCode);
            }
            
            // This runs after the lights exist, so an unpowered console starts with its lights at
            // zero.
            UpdatePowerAvailabilityState();
        }

        #endregion

        #region ITrigger Members

        [Editable("TriggerGroupName")]
        public string TriggerGroupName { get;set;}

        [Editable("InvertedTriggerGroupName")]
        public string InvertedTriggerGroupName { get;set;}

        public void AddEntityToTrigger(ITriggable entity)
        {
            // Only the first entity is kept; later ones are logged as critical and ignored.
            if (triggables.Count > 0)
            {
                Log.Write("A lift calling console with the TriggerGroup" + TriggerGroupName + " already has at least one Triggable. Not adding others anymore.", DebugLevel.Critical);
                return;
            }
            
            triggables.Add(entity);
        }

        public void AddEntityToInvertedTrigger(ITriggable entity)
        {
            if (triggablesInverted.Count > 0)
            {
                Log.Write("A lift calling console with the InvertedTriggerGroup" + InvertedTriggerGroupName + " already has at least one InvertedTriggable. Not adding others anymore.", DebugLevel.Critical);
                return;
            }
            
            triggablesInverted.Add(entity);
        }

        public void InitTrigger()
        {
            
        }

        #endregion

        #region IProgressChangeListener Members

        /// <summary>
        /// Power is re-evaluated on every progress change, whatever key changed.
        /// </summary>
        public void OnProgressChanged(ProgressKeyEvent changeEvent)
        {
            UpdatePowerAvailabilityState();
        }

        #endregion

        #region IDontFlipXOnEditor Members

        public void OnFlipXScale()
        {
            
        }

        /// <summary>
        /// OnFlipXScale does nothing, and this property always reports true.
        /// </summary>
        public bool IsXPosFlipped
        {
            get { return true; }
        }

        #endregion
    }
}
