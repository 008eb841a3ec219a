/*
 * Interactive console prop that, once used, records a progress key in the profile and is drawn as
 * completed on the map. Init either restores the used state from the profile or spawns three
 * flickering point lights near the screen. Update shows a use indicator while the player overlaps
 * the console. The interact key calls OnInteract, which removes the lights, halts the current
 * frame, silences the normal sound group and swaps in a new scene. A later Update then adds and
 * saves the progress key once.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;

using AdvanceMath;
using Math = System.Math;
using TE;
using TE.VisualEffects.Post;
using TE.SpecialCharacters;
using TE.ShaderObjects;
using TE.Physics;
using TE.MathStuff;
using TE.Collectibles;
using TE.GameControllers;
using TE.MediaManager;
using TE.Resources;
using TE.Sounds;
using TE.Graphics;
using TE.Interfaces;
using TE.TrueInputManager;
using TE.GameStates;

using Color = TE.ColorF;
using Object = System.Object;

namespace TheSwapper
{
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    [Editable("LightConsole", Info = "Used to control lights and shit after completing a puzzle.",
        EditorImageName = "light_console", Group = "Dynamic:Progress")]
    public class LightConsole : NormalMappedProp, IInitializable, IMapRenderableObject, IDontFlipXOnEditor
    {
        /// <summary>
        /// Loaded once for all consoles; these are the map icons for the open and the completed
        /// state.
        /// </summary>
        static readonly ITexture texObjective = GraphicsManager.GetTexture("map_objectiveicon");
        static readonly ITexture texObjectiveCompleted = GraphicsManager.GetTexture("map_objectiveicon_completed");

        public LightConsole()
            : base(GraphicsManager.GetShaderTexture("light_console"))
        {
            // A fixed 1.2 scale is shared by the entity and its shader texture; Init multiplies
            // the light offsets by it.
            this.Scale = new Vector2D(1.2f, 1.2f);
            this.XScale = Scale.X;
            this.YScale = Scale.Y;
            ShaderTextureObj.Scale = Scale;

            TargetCameraOffsetZ = -1280f;

            if (Globals.inEditor)
            {
                // Scaling is locked in the editor, which keeps the 1.2 scale that the light
                // positions are built around.
                EditorCustomBehaviour = new EditorCustomBehaviour();
                EditorCustomBehaviour.CantBeScaled = true;
            }
        }

        #region Editable

        [Editable("TargetLevelName", DefaultValue = "")]
        [System.ComponentModel.Description("The name of the level in which the light controlled by this console exists WITHOUT file extension or path (i.e) \"puzzle14\".")]
        public String TargetLevelName { get; set; }

        [System.ComponentModel.Description("The key that is added to save file when this LightConsole is interacted by the player.")]
        [Editable("ProgressKey", DefaultValue = "")]
        public String ProgressKey { get; set; }

        #endregion

        /// <summary>
        /// Grows by 0.2 on each DrawOnMap call, so the icon's spin rate follows how often the map
        /// is drawn.
        /// </summary>
        private float mapSymbolAngle = 0f;

        /// <summary>
        /// Set only by Init; until then Update never reacts to the player.
        /// </summary>
        GameControllerBaseImpl gameController;
        /// <summary>
        /// false/false means waiting for use, true/false means used but not yet saved, and
        /// true/true means done. The profile check in Init can jump straight to done.
        /// </summary>
        bool isInteracted = false, hasFinishedInteraction = false;
        readonly KeyboardState keyboard = InputManager.GetInput(0).KeyboardState;

        UseIndicator indicator;

        Light light1, light2, light3;

        public override void Update(float deltaTime, float realDeltaTime)
        {
            if (!isInteracted && gameController != null && gameController.playerCharacter != null &&
                gameController.playerCharacter.IsAlive)
            {
                BoundingShape.ZPos = 0;
                if (gameController.playerCharacter.CollidesWith(BoundingShape))
                {
                    // The indicator is created the first time the player arrives and is reused
                    // afterwards, fading in again on later visits.
                    if (indicator == null)
                    {
                        indicator = new UseIndicator(gameController, "generalconsole_press");
                    }
                    else
                    {
                        indicator.FadeIn();
                    }
                    // A console with no TargetLevelName shows the indicator but cannot be used.
                    if (keyboard.IsJustPressed(Program.Assets.KeyInteract) &&
                        TargetLevelName != null && TargetLevelName != "")
                    {
                        OnInteract();
                    }
                }
                else
                {
                    if (indicator != null)
                    {
                        // After the player leaves, the indicator fades and is dropped only when
                        // its alpha reaches 0, so returning mid-fade reuses it.
                        indicator.FadeOutAndRemove();
                        if (indicator.Alpha <= 0)
                        {
                            indicator.Remove();
                            indicator = null;
                        }
                    }
                }
            }
            else if (isInteracted && !hasFinishedInteraction && gameController != null)
            {
                // Runs on the first Update after the interaction; hasFinishedInteraction stops the
                // key being added and saved again.
                ProfileManager.CurrentProfile.AddGeneralProgressKey(ProgressKey);
                ProfileManager.CurrentProfile.SaveAll();
                if (indicator != null)
                {
                    indicator.Remove();
                    indicator = null;
                }
                hasFinishedInteraction = true;
            }

            base.Update(deltaTime, realDeltaTime);
        }

        void OnInteract()
        {
            if (!isInteracted)
            {
                isInteracted = true;

                // The lights are not null here: Init leaves isInteracted false only in the branch
                // that creates them.
                light1.Remove();
                light2.Remove();
                light3.Remove();


                // Halts the rest of this frame's update before the scene below replaces the
                // current one.
                GameStateController.StopCurrentFrameUpdate();

                // stop the current sound group
                SoundManager.Core.SetGroupIsPlaying(SoundPlayerGroup.NormalGroup, false);

                Scene scene = new Scene(new CullingSystemBruteForce());

                SceneManager.CurrentScene = scene;
                SceneManager.CurrentScene.AudioEnabled = false;

                List<MapRoomRenderData> rooms = WorldManager.GetMapDrawList();

                for (int i = rooms.Count, j = 0; j < i; j++)
                {
                    if (rooms[j].RoomKey == gameController.CurrentLevelName)
                    {
                        if (gameController.playerCharacter != null)
                        {
                            // Maps the player's level position onto the map: rotate by the room's
                            // negative map angle, scale by 0.02, then add the room's map position.
                            // For example, a player at (1000, 0) in a room at angle 0 placed at
                            // (10, 5) lands on (30, 5).
                            var target = (gameController.playerCharacter.Position.ToVector2D().
                                Rotated(-rooms[j].AngleOnMapCoordinates.ToRadians()) * 0.02f) + rooms[j].PositionOnMapCoordinates;
                            Vector3D v = target.ToVector3D(0);
                        }
                    }
                }
            }
        }

        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            // The cast throws if a different controller type initializes the console.
            this.gameController = (GameControllerBaseImpl)gameControllerThatInitializes;
            
            // Already used in this profile: both flags become true, no lights are spawned, and the
            // map shows the completed icon.
            if (ProfileManager.CurrentProfile.IsGeneralProgressKeyAvailable(ProgressKey))
            {
                isInteracted = true;
                hasFinishedInteraction = true;
            }
            else
            {
                const float radius = 50;
                const float intensity = 5;
                TE.ColorF color;
                // Red picks red; DodgerBlue and any other value fall to DodgerBlue through the
                // shared default label.
                switch (LightColor)
                {
                    case LightColorValue.Red:
                        color = TE.ColorF.Red;
                        break;

                    default:
                    case LightColorValue.DodgerBlue:
                        color = TE.ColorF.DodgerBlue;
                        break;
                }
                // Offsets from Position are scaled by Scale; at 1.2, pos1 is (19.2, -78, 0).
                var pos1 = new Vector3D(16 * Scale.X, -65 * Scale.Y, 0);
                var pos2 = new Vector3D(-13 * Scale.X, -56 * Scale.Y, 0);
                var pos3 = new Vector3D(-5 * Scale.X, -37 * Scale.Y, 0);
                light1 = new LightPoint(Position + pos1, radius, color, intensity);
                light2 = new LightPoint(Position + pos2, radius, color, intensity);
                light3 = new LightPoint(Position + pos3, radius, color, intensity);

                // The different waving speeds keep the three lights from pulsing in step, while
                // their amplitude is the same.
                light1.WavingSpeed = 2.0f;
                light2.WavingSpeed = 1.4f;
                light3.WavingSpeed = 1.0f;

                light1.WavingAmplitude = 0.3f;
                light2.WavingAmplitude = 0.3f;
                light3.WavingAmplitude = 0.3f;

                // The lights are left out of the scene's colour queries and do not light the fog.
                light1.affectsGetColorCalculations = false;
                light2.affectsGetColorCalculations = false;
                light3.affectsGetColorCalculations = false;

                light1.IlluminatesFog = false;
                light2.IlluminatesFog = false;
                light3.IlluminatesFog = false;
            }
        }

        public override void Remove()
        {
            // Null-conditional because Init creates no lights when the progress key was already
            // stored, or when Init never ran.
            light1?.Remove();
            light2?.Remove();
            light3?.Remove();

            base.Remove();
        }

        [Editable("LightColor", DefaultValue = LightColorValue.DodgerBlue)]
        [System.ComponentModel.Description("The console's screen's color. Should be the same as the color of the light affected by the console")]
        public LightColorValue LightColor { get; set; }

        [Editable("TargetCameraOffsetX", DefaultValue = 0)]
        public float TargetCameraOffsetX { get; set; }
        [Editable("TargetCameraOffsetY", DefaultValue = 0)]
        public float TargetCameraOffsetY { get; set; }
        [Editable("TargetCameraOffsetZ", DefaultValue = -1280)]
        public float TargetCameraOffsetZ { get; set; }

        #region IMapRenderableObject Members

        public AdvanceMath.Vector2D RenderPosOnMap
        { get; set; }

        public void DrawOnMap(ref MapRenderableObjectRenderData data)
        {
            // Icon alpha is the map alpha tripled and capped at 1: 0.2 gives 0.6, and 0.34 or more
            // gives 1.
            float dataAlpha = data.color.A;

            mapSymbolAngle += 0.2f;
            float angle = mapSymbolAngle;
            float size = 0.6f;
            Color color = new Color(1, 1, 1, Math.Min(dataAlpha * 3, 1));

            // isInteracted also covers a console restored as used from the profile, so the
            // completed icon shows from the start there.
            if (isInteracted)
            {
                texObjectiveCompleted.Draw(RenderPosOnMap.X, RenderPosOnMap.Y, 0, angle, size, size, color, BlendingMode.Additive);
            }
            else
            {
                texObjective.Draw(RenderPosOnMap.X, RenderPosOnMap.Y, 0, angle, size, size, color, BlendingMode.Additive);
            }
        }

        public string Description
        {
            get { return ""; }
        }

        public MapRenderableObjectInfo Info { get; set; }

        public bool ShouldBeVisibleOnMap
        {
            get { return true; }
        }

        #endregion

        #region IDontFlipXOnEditor Members

        public void OnFlipXScale()
        {
        }

        public bool IsXPosFlipped
        {
            get { return true; }
        }

        #endregion
    }
}
