/*
 * Places a console that the player activates with the interact key once the profile's collected
 * orb count reaches OrbsNeeded. Init stores the game controller and returns at once as already
 * finished when the profile already holds ProgressKey. Otherwise it builds a fixed 380 by 360
 * trigger rectangle and three waving point lights tinted by LightColor. Before interaction, Update
 * shows or hides a screen prompt and three in-world markers, depending on whether the player
 * overlaps the trigger and has enough orbs. On the first frame after interaction it saves the
 * spawn point, records the key, saves the profile and removes every indicator. OnInteract turns
 * the lights off, and DrawOnMap draws a spinning objective or completed icon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TE;
using AdvanceMath;
using System.ComponentModel;

namespace TheSwapper
{
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    [EditableAttribute("LightConsoleSameRoom", Info = "Used to control lights and shit after completing a puzzle.",
        EditorImageName = "light_console", Group = "Dynamic:Progress")]
    public class LightConsoleSameRoom : NormalMappedProp, IInitializable, IDontFlipXOnEditor
    {
        private static readonly ITexture texObjective = GraphicsManager.GetTexture("map_objectiveicon");
        private static readonly ITexture texObjectiveCompleted = GraphicsManager.GetTexture("map_objectiveicon_completed");
        private static readonly ITexture texAccessResctricted = GraphicsManager.GetTexture("map_objectiveicon_completed");
        private static readonly ITexture texGlow = GraphicsManager.GetTexture("useindicator");
        private static readonly ITexture texGlowAccessResctricted = GraphicsManager.GetTexture("useindicator_red");

        /// <summary>
        /// Keyboard of input slot 0, read for the interact key press.
        /// </summary>
        private readonly KeyboardState keyboard = InputManager.GetInput(0).KeyboardState;
        /// <summary>
        /// Grows by 0.2 on every DrawOnMap call, so the map icon spins per drawn frame rather than
        /// per second.
        /// </summary>
        private float mapSymbolAngle = 0f;
        private GameControllerBaseImpl gameController;

        /// <summary>
        /// The number of orbs needed to interact with this LightConsoleSameRoom.
        /// </summary>
        [Editable("OrbsNeeded")]
        [Description("The number of orbs needed to interact with this console.")]
        public int OrbsNeeded { get; set; }

        /// <summary>
        /// The key that is added to save file when this LightConsole is interacted by the player.
        /// </summary>
        [Editable("ProgressKey", DefaultValue = "")]
        [Description("The key that is added to save file when this LightConsole is interacted by the player.")]
        public string ProgressKey { get; set; }

        /// <summary>
        /// The console's screen's color. Should be the same as the color of the light affected
        /// by the console
        /// </summary>
        [Editable("LightColor", DefaultValue = LightColorValue.DodgerBlue)]
        [Description("The console's screen's color. Should be the same as the color of the light affected by the console")]
        public LightColorValue LightColor { get; set; }




        /// <summary>
        /// isInteracted is set once, by OnInteract or by Init for saved progress.
        /// hasFinishedInteraction marks that the one-time save and cleanup in Update has run. Both
        /// stay true afterwards.
        /// </summary>
        bool isInteracted = false;
        bool hasFinishedInteraction = false;

        /// <summary>
        /// Trigger area checked against the player. Init builds it from the console's position and
        /// angle, and it is never created when Init returns early for saved progress.
        /// </summary>
        OBRect2D collisionBoundingShape;

        /// <summary>
        /// A screen prompt plus three in-world markers at the console: the orb count, the key hint
        /// once enough orbs are held, and the restricted marker otherwise. Update creates each one
        /// lazily.
        /// </summary>
        UseIndicator indicator;
        UseIndicatorInWorld indicatorInWorldCount;
        UseIndicatorInWorld indicatorInWorldKey;
        UseIndicatorInWorld indicatorInWorldAccessRestricted;
        /// <summary>
        /// Created in Init and removed on interaction or in Remove.
        /// </summary>
        Light light1;
        Light light2;
        Light light3;

        int orbsNeededPrev;

        /// <summary>
        /// Fixes the scale at 1.4 and, inside the editor, forbids scaling. Init sets the same scale
        /// again, overriding anything set in between.
        /// </summary>
        public LightConsoleSameRoom()
            : base(GraphicsManager.GetShaderTexture("light_console"), EntityGeometryPreBatchingType.Static)
        {
            float scale = 1.4f;
            XScale = scale;
            YScale = scale;
            ShaderTextureObj.Scale = Scale;

            if (Globals.inEditor)
            {
                EditorCustomBehaviour = new EditorCustomBehaviour();
                EditorCustomBehaviour.CantBeScaled = true;
            }
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {            
            // Pre-interaction branch; it runs only while the controller is known and the player
            // exists and is alive.
            if (!isInteracted && gameController != null && gameController.playerCharacter != null && gameController.playerCharacter.IsAlive)
            {
                int orbsCollected = ProfileManager.CurrentProfile.OrbsCollected;
                // The count marker is created on the first qualifying frame without a mode. Its Ok
                // or Disabled mode is set only from later frames on.
                if (indicatorInWorldCount == null)
                {
                    indicatorInWorldCount = new UseIndicatorInWorld(ValueTypeStringConverter.ToStringInvariant(OrbsNeeded), gameController);
                    Vector2D orbCountIndicPos = new Vector2D(0f, -70f);
                    // The -70 Y offset is rotated by the negated console angle in radians, so the
                    // marker keeps the same place relative to the console when it is rotated.
                    orbCountIndicPos.Rotate(-Matf.ToRadians(ZAngle));
                    indicatorInWorldCount.Position = Position + orbCountIndicPos;
                    indicatorInWorldCount.ZPosition -= 2f;
                }
                else if (orbsCollected >= OrbsNeeded)
                {
                    indicatorInWorldCount.Mode = UseIndicatorMode.Ok;
                }
                else
                {
                    indicatorInWorldCount.Mode = UseIndicatorMode.Disabled;
                }

                BoundingShape.ZPos = 0f;
                // While the player overlaps the trigger, the prompt text depends on the orb count,
                // and the key marker or the restricted marker fades in in place of the count
                // marker.
                if (gameController.playerCharacter.CollidesWith(collisionBoundingShape))
                {      
                    if (orbsCollected >= OrbsNeeded)
                    {
                        if (indicator == null)
                        {
                            indicator = new UseIndicator(gameController, "lightconsole2_singlelight_press");
                        }
                        else
                        {                            
                            indicator.FadeIn();
                            indicator.SetText("lightconsole2_singlelight_press", 0);
                        }
                        if (indicatorInWorldKey == null)
                        {
                            indicatorInWorldKey = new UseIndicatorInWorld(gameController);

                            Vector2D indicPosKey = new Vector2D(0f, -70f);
                            indicPosKey.Rotate(-Matf.ToRadians(ZAngle));
                            indicatorInWorldKey.Position = Position + indicPosKey;
                            indicatorInWorldKey.ZPosition -= 2f;
                        }
                    }
                    else
                    {
                        // Remaining orbs: 3 needed with 1 collected gives 2 and the plural text
                        // key, while exactly 1 uses the singular key.
                        int orbsNeededNum = OrbsNeeded - ProfileManager.CurrentProfile.OrbsCollected;
                        if (indicator == null)
                        {
                            if (orbsNeededNum == 1)
                            {
                                indicator = new UseIndicator(gameController, "lightconsole2_needsorb", orbsNeededNum);
                            }
                            else
                            {
                                indicator = new UseIndicator(gameController, "lightconsole2_needsorbs", orbsNeededNum);
                            }
                        }
                        else
                        {
                            if (orbsNeededNum == 1)
                            {
                                indicator.SetText("lightconsole2_needsorb", orbsNeededNum);
                            }
                            else
                            {
                                indicator.SetText("lightconsole2_needsorbs", orbsNeededNum);
                            }
                            indicator.FadeIn();
                        }

                        if (indicatorInWorldAccessRestricted == null)
                        {
                            indicatorInWorldAccessRestricted = new UseIndicatorInWorld(gameController);

                            Vector2D indicPos = new Vector2D(0f, -70f);
                            indicPos.Rotate(-Matf.ToRadians(ZAngle));
                            indicatorInWorldAccessRestricted.Position = Position + indicPos;
                            indicatorInWorldAccessRestricted.ZPosition -= 2f;
                        }
                    }


                    // Once a key marker exists it takes precedence and the restricted marker is
                    // faded out. The key marker is only created after enough orbs are collected
                    // and is not removed before interaction.
                    if (indicatorInWorldKey != null)
                    {
                        indicatorInWorldKey.FadeIn();
                        if (indicatorInWorldAccessRestricted != null)
                        {
                            indicatorInWorldAccessRestricted.FadeOut();
                        }
                    }
                    else if (indicatorInWorldAccessRestricted != null)
                    {
                        indicatorInWorldAccessRestricted.FadeIn();
                    }

                    if (indicatorInWorldCount != null)
                    {
                        indicatorInWorldCount.FadeOut();
                    }



                        // Interaction needs a fresh press this frame plus a second check of the
                        // orb count against OrbsNeeded.
                        if (keyboard.IsJustPressed(Program.Assets.KeyInteract) && ProfileManager.CurrentProfile.OrbsCollected >= OrbsNeeded)
                        {
                            OnInteract();
                        }
                }
                else
                {
                    // Outside the trigger the prompt fades out, and its reference is dropped once
                    // fully transparent so that re-entering creates a new prompt. The count marker
                    // fades back in.
                    if (indicator != null)
                    {
                        indicator.FadeOutAndRemove();
                        if (indicator.Alpha <= 0f) indicator = null;
                    }
                    if (indicatorInWorldCount != null)
                    {
                        indicatorInWorldCount.FadeIn();
                    }
                    if (indicatorInWorldKey != null)
                    {
                        indicatorInWorldKey.FadeOut();
                    }
                    if (indicatorInWorldAccessRestricted != null)
                    {
                        indicatorInWorldAccessRestricted.FadeOut();
                    }
                }
                orbsNeededPrev = orbsCollected;
            }
            else if (!hasFinishedInteraction && isInteracted && gameController != null)
            {
                // Runs once after OnInteract. The console becomes the respawn point, keeping the
                // player's current gravity flip, and the progress is written to the profile before
                // the indicators are removed.
                gameController.spawnInfo.IsCharacterGravityFlipped = gameController.playerCharacter.IsFlippedAroundXAxis;
                gameController.spawnInfo.SpawnPositionX = XPosition;
                gameController.spawnInfo.SpawnPositionY = YPosition;
                gameController.spawnInfo.UseSpawnPosition = true;
                ProfileManager.CurrentProfile.SetCurrentPlayerPosition(gameController.spawnInfo);

                // With an empty or null ProgressKey the profile is still saved, but no key is
                // added.
                if (!string.IsNullOrEmpty(ProgressKey))
                {
                    ProfileManager.CurrentProfile.AddConsoleInteractionProgressKey(ProgressKey);
                }
                ProfileManager.CurrentProfile.SaveAll();

                if (indicator != null)
                {
                    indicator.FadeOutAndRemove();
                    indicator = null;
                }
                if (indicatorInWorldCount != null)
                {
                    indicatorInWorldCount.FadeOutAndRemove();
                    indicatorInWorldCount = null;
                }
                if (indicatorInWorldKey != null)
                {
                    indicatorInWorldKey.FadeOutAndRemove();
                    indicatorInWorldKey = null;
                }
                if (indicatorInWorldAccessRestricted != null)
                {
                    indicatorInWorldAccessRestricted.FadeOutAndRemove();
                    indicatorInWorldAccessRestricted = null;
                }

                hasFinishedInteraction = true;
            }

            // The base update runs every frame whatever the console's state.
            base.Update(deltaTime, realDeltaTime);
        }


        /// <summary>
        /// Removes any lights that are still set before removing the entity itself. The lights are
        /// null when Init returned early for saved progress.
        /// </summary>
        public override void Remove()
        {
            if (light1 != null) light1.Remove();
            if (light2 != null) light2.Remove();
            if (light3 != null) light3.Remove();

            base.Remove();
        }

        /// <summary>
        /// The isInteracted guard means the lights are removed and the state flips only once. The
        /// save happens later in Update.
        /// </summary>
        private void OnInteract()
        {
            if (!isInteracted)
            {
                light1.Remove();
                light2.Remove();
                light3.Remove();

                isInteracted = true;   
            }
        }

        /// <summary>
        /// Map position set by the caller; DrawOnMap adds the caller's offset to it.
        /// </summary>
        public AdvanceMath.Vector2D RenderPosOnMap { get; set; }

        public void DrawOnMap(Vector2D offset, float alpha)
        {
            mapSymbolAngle += 0.2f;
            float angle = mapSymbolAngle;
            float scale = 0.6f;

            // Alpha is tripled and capped at 1, so a map alpha of 0.2 draws at 0.6 and anything
            // from about 0.34 up draws fully opaque.
            ColorF colorWithNotStrangeAlpha = new ColorF(1f, 1f, 1f,
                Math.Min((alpha * 3f), 1f));

            if (isInteracted)
            {
                texObjectiveCompleted.Draw(
                    RenderPosOnMap.X + offset.X,
                    RenderPosOnMap.Y + offset.Y, 0f,
                    angle, scale, scale, colorWithNotStrangeAlpha, BlendingMode.Additive);
            }
            else
            {
                texObjective.Draw(
                    RenderPosOnMap.X + offset.X,
                    RenderPosOnMap.Y + offset.Y, 0f,
                    angle, scale, scale, colorWithNotStrangeAlpha, BlendingMode.Additive);
            }
        }

        public new void Init(GameControllerBase gameControllerThatInitializes)
        {
            // The cast throws InvalidCastException for a controller that is not a
            // GameControllerBaseImpl.
            gameController = (GameControllerBaseImpl)gameControllerThatInitializes;

            float scale = 1.4f;
            XScale = scale;
            YScale = scale;
            ShaderTextureObj.Scale = Scale;

            // A console already recorded in the profile starts finished. It gets no trigger and no
            // lights, and both Update branches are skipped.
            if (ProfileManager.CurrentProfile.IsConsoleInteractionProgressKeyAvailable(ProgressKey))
            {
                isInteracted = true;
                hasFinishedInteraction = true;
                return;
            }

            float w = 380f;
            float h = 360f;
            // The trigger's origin is its center (half width, half height), and the trigger takes
            // the console's angle.
            collisionBoundingShape = new OBRect2D(XPosition, YPosition, w, h, w * 0.5f, h * 0.5f, 0f, ZAngle);

            //Dodger blue 30, 144, 255
            float size = 50f;
            float intensity = 1f;

            ColorF color;
            // Only Red has its own case; every other LightColorValue falls through to DodgerBlue.
            switch (LightColor)
            {
                case LightColorValue.Red:
                    color = ColorF.Red;
                    break;
                case LightColorValue.DodgerBlue:
                default:
                    color = ColorF.DodgerBlue;
                    break;
            }

            // Light offsets are given at unit scale and multiplied by Scale, so at scale 1.4 the
            // first light sits at 22.4, -91 from the console.
            Vector3D offset1 = new Vector3D(16f * Scale.X, -65f * Scale.Y, 0f);
            Vector3D offset2 = new Vector3D(-13f * Scale.X, -56f * Scale.Y, 0f);
            Vector3D offset3 = new Vector3D(-5f * Scale.X, -37f * Scale.Y, 0f);
            light1 = new LightPoint(Position + offset1, size, color, intensity);
            light2 = new LightPoint(Position + offset2, size, color, intensity);
            light3 = new LightPoint(Position + offset3, size, color, intensity);

            // Different speeds keep the three lights from waving in step.
            light1.WavingSpeed = 2f;
            light2.WavingSpeed = 1.4f;
            light3.WavingSpeed = 1f;

            light1.WavingAmplitude = 0.3f;
            light2.WavingAmplitude = 0.3f;
            light3.WavingAmplitude = 0.3f;

            // Excludes these lights from GetColor calculations.
            light1.affectsGetColorCalculations = false;
            light2.affectsGetColorCalculations = false;
            light3.affectsGetColorCalculations = false;
        }

        public void OnFlipXScale()
        {
        }

        /// <summary>
        /// Always reports true, and OnFlipXScale does nothing.
        /// </summary>
        public bool IsXPosFlipped
        {
            get { return true; }
        }
    }
}
