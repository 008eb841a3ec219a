/*
 * Runs the pause menu over a suspended game, holding the game's scene, physics world and camera
 * values so they can be put back later. The constructor lays out a column of buttons. Each button
 * handler only records a destination in gotoState and starts FadeOut, apart from quit, which first
 * asks for confirmation. When the menu ends, OnMenuEnd switches on that recorded destination: it
 * resumes the game, tears down physics, sound and the game scene before restarting or going to the
 * main menu, opens options in a new scene, or exits.
 */
#region

using TE;
using TE.Graphics;
using AdvanceMath;

#endregion

namespace TheSwapper
{
    public class MenuPause : MenuBase
    {
        /// <summary>
        /// Destinations read by OnMenuEnd once the fade-out finishes.
        /// </summary>
        private enum MenuGotoState
        {
            ContinueGame,
            Restart,
            RestartRetry,
            Options,
            MainMenu,
            Quit
        }

        /// <summary>
        /// Starts as ContinueGame, the first enum value, until a handler sets it.
        /// </summary>
        private MenuGotoState gotoState;

        // A menu pause needs access to the gameController in order to exit the game
        private readonly GameControllerBaseImpl gameController;
        /// <summary>
        /// Game state captured at pause time and restored only in the ContinueGame case.
        /// </summary>
        private readonly Scene gameScene;
        private readonly IPhysicsWorld gamePhysicsWorld;
        private readonly Vector3D gameCameraPosition;
        private readonly Vector3D gameCameraAngle;
        /// <summary>
        /// Top of the button column; the constructor moves it down after each button.
        /// </summary>
        private readonly Vector3D buttonPos = new Vector3D(450, 140, 0);
        private readonly float buttonSpacingY = GuiManager.CurrentGuiStyle.buttonTextStyle.LineHeight * 0.6f;
        private readonly ITexture texDofMask = GraphicsManager.GetTexture("menudofmask");

        public MenuPause(GameControllerBase gameController, Scene gameScene, IPhysicsWorld world, Vector3D cameraPosition, Vector3D cameraAngle, bool hasRestartButton)
            : base(false)
        {
            // The game's own angle was passed in as cameraAngle, so clearing Z here is undone on
            // continue.
            GraphicsManager.Camera.Angle.Z = 0;

            // Throws if the controller is not a GameControllerBaseImpl; the subtype is needed for
            // OnReturnFromPause, Restart, retryingPuzzle and staticMeshHandler.
            this.gameController = (GameControllerBaseImpl) gameController;
            this.gameScene = gameScene;
            gamePhysicsWorld = world;
            gameCameraPosition = cameraPosition;
            gameCameraAngle = cameraAngle;

            GuiManager.CurrentGuiStyle.buttonTextStyle.SetCorrection(true);
            GuiManager.CurrentGuiStyle.buttonTextStyleBig.SetCorrection(true);

            // From Y 140 with 35 per step, and double steps for gaps: continue is at 140, restart
            // at 210, options at 245, gotomenu at 280 and quitgame at 350. Without restart,
            // options is at 210, gotomenu at 245 and quitgame at 315.
            float lineHeight = 35;
            AddButtonCenteredText("continue", buttonPos, continueButton_OnClick);
            buttonPos.Y += lineHeight;
            buttonPos.Y += lineHeight;

            if (hasRestartButton)
            {
                AddButtonCenteredText("restart", buttonPos + new Vector3D(0, 0, 0), restartButton_OnClick);
                buttonPos.Y += lineHeight;
            }

            AddButtonCenteredText("options", buttonPos, gotooptionsButton_OnClick);
            buttonPos.Y += lineHeight;

            AddButtonCenteredText( "gotomenu", buttonPos, gotomainmenuButton_OnClick);
            buttonPos.Y += lineHeight;
            buttonPos.Y += lineHeight;

            AddButtonCenteredText( "quitgame", buttonPos, quitButton_OnClick);
            buttonPos.Y += lineHeight;

            GraphicsManager.Renderer.SkyBoxTexture = GraphicsManager.GetTexture("sky_stars2");
            StartPostFxBlurDOF = 200;
            StartPostFxBlurFocalPoint = 0;
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            #region continue with keypress

            // The pause key resumes only when nothing has focus or the focused widget has no
            // parent, so a nested widget holding focus keeps the menu open.
            if (keyboard.IsJustPressed(Program.Assets.KeyPause))
            {
                if (GuiManager.FocusedWidget == null || GuiManager.FocusedWidget.Parent == null)
                {
                    // Null is passed because the handler ignores its argument.
                    continueButton_OnClick(null);
                }
            }

            #endregion

            // Runs after the key check, so a continue triggered here starts fading in this same
            // update.
            base.Update(deltaTime, realDeltaTime);
        }

        public override void Draw()
        {
            // Other rendering modes skip drawing the mask.
            if (GraphicsManager.RenderingMode == RenderMode.NormalScene)
            {
                texDofMask.Draw(400, 400, 0, 0, 20, 20, ColorF.White);
            }
        }


        #region Buttonclick

        private void continueButton_OnClick(GuiWidget button)
        {
            gotoState = MenuGotoState.ContinueGame;
            FadeOut();
        }
        private void restartButton_OnClick(GuiWidget button)
        {
            gotoState = MenuGotoState.Restart;
            FadeOut();
        }

        private void gotomainmenuButton_OnClick(GuiWidget button)
        {
            // Discarding runs before SaveAll, so the saved profile leaves out the trashed keys.
            ProfileManager.CurrentProfile.TrashNonSavedProgressKeys();
            ProfileManager.CurrentProfile.SaveAll();

            gotoState = MenuGotoState.MainMenu;
            FadeOut();
        }

        private void gotooptionsButton_OnClick(GuiWidget button)
        {
            gotoState = MenuGotoState.Options;
            FadeOut();
        }

        private void quitButton_OnClick(GuiWidget button)
        {
            // Nothing changes here; the exit happens only if the callback receives true.
            new GuiQuestionbox("areyousureexittitle", "areyousureexittext", areYouSureYouWantToExit_buttonClick);
        }

        private void areYouSureYouWantToExit_buttonClick(bool wantsToExit)
        {
            if (wantsToExit)
            {
                // Progress not yet marked as saved is dropped only once the player confirms, so
                // cancelling goes back to the level with it.
                ProfileManager.CurrentProfile.TrashNonSavedProgressKeys();
                // Stats go out here, before the Quit case closes all connections in OnMenuEnd.
                PlayerstatHelper.SendPlayerStats();

                ProfileManager.CurrentProfile.SaveAll();
                gotoState = MenuGotoState.Quit;
                FadeOut();
            }
        }

        #endregion

        protected override void OnMenuEnd()
        {
            // Stops the rest of this frame's update before scenes, physics and menus are swapped
            // below.
            GameStateController.StopCurrentFrameUpdate();

            switch (gotoState)
            {
                case MenuGotoState.ContinueGame:
                #region Continue Game

                // The menu's own scene is removed while it is still current, then the game scene
                // is reinstalled and the controller is told it has resumed.
                PhysicsManager.Core.CurrentWorld = gamePhysicsWorld;

                GraphicsManager.Camera.Position = gameCameraPosition;
                GraphicsManager.Camera.Angle = gameCameraAngle;
                SceneManager.RemoveScene(SceneManager.CurrentScene);

                SceneManager.CurrentScene = gameScene;
                gameController.OnReturnFromPause();
                break;

                #endregion

                case MenuGotoState.Restart:
                    #region Restart
                    // The restart button does not save, so the save happens here, before teardown.
                    ProfileManager.CurrentProfile.TrashNonSavedProgressKeys();
                    ProfileManager.CurrentProfile.SaveAll();

                    // Physics subscriptions, sound players and music are cleared before the scene
                    // is removed, so the restarted level does not start with them still in place.
                    PhysicsManager.Core.ClearAllEventSubscriptions();
                    SoundManager.Core.RemoveStreamedSoundPlayers(true);
                    SoundManager.RemoveNonStreamedSoundPlayers(true, false, true, true);
                    MusicManager.Reset();

                    SceneManager.RemoveScene(gameScene);

                    gameController.Restart();
                    break;
                #endregion

                case MenuGotoState.RestartRetry:
                    #region Restart Dead

                    PhysicsManager.Core.ClearAllEventSubscriptions();
                    SoundManager.Core.RemoveStreamedSoundPlayers(true);
                    SoundManager.RemoveNonStreamedSoundPlayers(true, false, true, true);
                    ProfileManager.CurrentProfile.TrashNonSavedProgressKeys();
                    SceneManager.RemoveScene(gameScene);

                    // Set before Restart so the restart can see that this is a retry.
                    gameController.retryingPuzzle = true;
                    gameController.Restart();

                    break;

                    #endregion

                case MenuGotoState.Options:
                    #region Options
                    // Options gets a fresh scene using brute-force culling; the previous scene and
                    // this menu are handed to MenuOptionsPause.
                    Scene newScene = new Scene(new CullingSystemBruteForce());
                    Scene previousScene = SceneManager.CurrentScene;
                    SceneManager.AddScene(newScene);
                    SceneManager.CurrentScene = newScene;
                    new MenuOptionsPause(previousScene, this);
                    break;
                    #endregion

                case MenuGotoState.MainMenu:
                    #region Mainmenu

                    PhysicsManager.Core.ClearAllEventSubscriptions();
                    SoundManager.Core.RemoveStreamedSoundPlayers(true);
                    SoundManager.RemoveNonStreamedSoundPlayers(true, false, true, true);
                    // The static mesh is deleted here and on quit, but not on restart.
                    gameController.staticMeshHandler.DeleteMesh();
                    ProfileManager.CurrentProfile.TrashNonSavedProgressKeys();
                    SceneManager.RemoveScene(gameScene);

                    // Runs before the main menu is built.
                    BeforeMenuChange();
                    new MenuMain(false, MenuMain.MenuFromState.None);
                    break;
                #endregion

                case MenuGotoState.Quit:
                    #region quit

                PhysicsManager.Core.ClearAllEventSubscriptions();
                gameController.staticMeshHandler.DeleteMesh();

                ProfileManager.CurrentProfile.TrashNonSavedProgressKeys();

                PlayerstatHelper.KillAllConnections();

                    // A test-data record is created only when test data collection is enabled.
                    if (PrivateConfig.TestDataCollectionEnabled)
                    {
                        new TestDataTime("", 0, TestDataTimeType.GameContinue);
                    }

                // Exit comes last, after the profile cleanup and after the connections are closed.
                ExitHelper.Exit();
                break;

                    #endregion
            }
        }
    }
}
