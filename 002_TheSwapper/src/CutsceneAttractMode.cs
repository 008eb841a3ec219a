/*
 * Runs an attract-mode cutscene in which the entity glides along X at XMovementSpeed while the
 * game camera tracks it and slowly turns, and a pulsing PRESS SPACE prompt is drawn. Init can hide
 * the scene behind a depth-of-field blur, then after StartBlurrinessTime ease both blur values
 * back over StartBlurFadeoutTime. Passing EndXPosition queues a level change to TargetLevelName
 * that does not save progress. Pressing Space tears down the current scene and builds a fresh one
 * holding the main menu. The sine generator is advanced by real time in Update and read in Draw
 * for the prompt's alpha.
 */
using TE;
using TE.Graphics;
using TE.Graphics.Rendering;
using AdvanceMath;
using System.Reflection;
using TE.Graphics.Geometry;

namespace TheSwapper
{
    [Obfuscation(Feature = "properties renaming")]
    [EditableAttribute("CutsceneAttractMode", EditorImageName = "cutscene_editoricon", Group = "Cutscenes")]
    [EditorIcon("cutscene_editoricon")]
    public class CutsceneAttractMode : Cutscene
    {
        readonly ITextStyle font = TextManager.GetTextStyle("GeosansLight");
        readonly SineWaveGenerator sine = new SineWaveGenerator();

        /// <summary>
        /// Keyboard state of input 0, fetched once at construction and polled every Update for the
        /// Space press.
        /// </summary>
        readonly KeyboardState keyboard = InputManager.GetInput(0).KeyboardState;

        public CutsceneAttractMode()
        {
            TargetLevelName = "";

            XMovementSpeed = 300;

            CameraRotationSpeed = 0.1f;
            // Applied negated, so the default -5280 puts the camera and its target at Z = 5280.
            CameraStartZ = -5280;

            SpacehipScale = 1;

            ShipLightScale = 1;

            RenderMoment = RenderMoment.Custom4;

        }

        /// <summary>
        /// Blur values read from the controller in Init; the fade-in interpolation ends on them.
        /// </summary>
        float origBlurDof;
        float origBlurFocalPoint;

        public override void Init(GameControllerBase gameController)
        {
            GraphicsManager.Camera.Angle.Z = -30;

            origBlurDof = gameController.StartPostFxBlurDOF;
            origBlurFocalPoint = gameController.StartPostFxBlurFocalPoint;
            // Both timings must be positive, otherwise the controller's blur is left untouched;
            // the lambdas capture the gameController parameter.
            if (StartBlurrinessTime > 0 && StartBlurFadeoutTime > 0)
            {
                // Start state: focal point at minus twice the original depth of field (DOF 40
                // gives -80) and DOF zero; as i.Value runs from 0 to 1, a value of 0.5 gives a DOF
                // of 20.
                gameController.StartPostFxBlurFocalPoint = -2 * origBlurDof;
                gameController.StartPostFxBlurDOF = 0;
                SceneManager.CurrentScene.DelayManager.Create(StartBlurrinessTime, false, false, delegate(Delay d)
                {
                    SceneManager.CurrentScene.InterpolatorManager.Create(0, 1, StartBlurFadeoutTime, false, i =>
                    {
                        gameController.StartPostFxBlurFocalPoint = Matf.LinearInterpolate(-2f * origBlurDof, origBlurFocalPoint, i.Value);
                        gameController.StartPostFxBlurDOF = Matf.LinearInterpolate(0, origBlurDof, i.Value);
                    }, null);

                });
            }

            base.Init(gameController);

            // Camera setup uses the gameController field after base.Init, whereas the blur code
            // above works on the parameter.
            this.gameController.camera.XPosition = XPosition;
            this.gameController.camera.YPosition = YPosition;
            this.gameController.camera.ZPosition = -CameraStartZ;
            this.gameController.camera.TargetPosition = Position;
            this.gameController.camera.TargetPosition.Z = -CameraStartZ;

            this.gameController.canBePaused = false;

            sine.Speed = 3;
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            if (gameController != null)
            {
                // Moves only while a controller is set; at 300 units per second and a 1/60 s frame
                // that is 5 units.
                this.XPosition += deltaTime * XMovementSpeed;

                // EndXPosition is an absolute world X here, not an offset from the start.
                if (this.XPosition > this.EndXPosition)
                {
                    gameController.SetChangeLevelDataForFadeOut(new PlayerSpawnInfo(TargetLevelName, TargetLevelDoorId) { DontSaveProgress = true });
                    gameController.FadeOut();
                }

                gameController.camera.TargetPosition = Position;
                gameController.camera.TargetPosition.Z = -CameraStartZ;
                gameController.camera.TargetAngle += CameraRotationSpeed * deltaTime;
            }

            // Checked outside the controller test, so Space works even with no controller. Sounds
            // are cut and the frame update is stopped before the scene is removed; the new scene
            // is made current before MenuMain is built, and the camera roll of -30 set in Init
            // goes back to 0.
            if (keyboard.IsJustPressed(Key.Space))
            {
                SoundManager.RemoveNonStreamedSoundPlayers(true, false);
                GameStateController.StopCurrentFrameUpdate();
                SceneManager.RemoveScene(SceneManager.CurrentScene);
                Scene menuScene = new Scene(new CullingSystemBruteForce());
                SceneManager.AddScene(menuScene);
                SceneManager.CurrentScene = menuScene;
                GraphicsManager.Camera.Angle.Z = 0;
                new MenuMain(false, MenuMain.MenuFromState.None);
            }

            // Real time keeps the prompt pulsing at the same rate whatever deltaTime is.
            sine.AddToSeed(realDeltaTime);

            base.Update(deltaTime, realDeltaTime);
        }

        public override void Draw()
        {
            string text = "PRESS SPACE";
            float size = 0.6f;
            // Centered 90 units above the bottom of the projection; alpha is 0.5 + 0.5 ×
            // sine.Value, so a value of 0 gives 0.5 and 1 gives full opacity.
            font.DrawString(text, Globals.RenderWindow.ProjectionSize.X * 0.5f, Globals.RenderWindow.ProjectionSize.Y - 90, 0, new ColorF(1, 1, 1, 0.5f + sine.Value * 0.5f), size, size, 0, TextAlignment.Middle);
            base.Draw();
        }


        [EditableAttribute("TargetLevelName")]
        public string TargetLevelName
        {
            get;
            set;
        }

        [EditableAttribute("TargetLevelDoorId")]
        public int TargetLevelDoorId
        {
            get;
            set;
        }


        /// <summary>
        /// Edited under the name EndPosition and compared straight against XPosition.
        /// </summary>
        [EditableAttribute("EndPosition")]
        public int EndXPosition
        {
            get;
            set;
        }

        [EditableAttribute("XMovementSpeed")]
        public float XMovementSpeed
        {
            get;
            set;
        }

        [EditableAttribute("CameraRotationSpeed")]
        public float CameraRotationSpeed
        {
            get;
            set;
        }

        [EditableAttribute("CameraStartZ")]
        public float CameraStartZ
        {
            get;
            set;
        }

        [EditableAttribute("SpacehipScale")]
        public float SpacehipScale
        {
            get;
            set;
        }

        [EditableAttribute("StartBlurrinessTime")]
        public float StartBlurrinessTime
        {
            get;
            set;
        }

        [EditableAttribute("StartBlurFadeoutTime")]
        public float StartBlurFadeoutTime
        {
            get;
            set;
        }

        [EditableAttribute("ShipLightScale")]
        public float ShipLightScale
        {
            get;
            set;
        }
    }
}
