/*
 * Starts the game up. The constructor runs two init phases and stops if the first one already
 * requested an exit. It then hooks the bug-report screenshot event, starts the update loop, loads
 * the progress-bar textures and hands control to the render window's run loop. AssetLoadCallBack,
 * registered with the loading state, returns true while assets are still loading and moves the
 * bar. Its final call initialises the renderer, GUI, globals, entities and world, opens the logo
 * menu and returns false.
 */
using TE;
using TE.Graphics;
using System;
using AdvanceMath;

namespace TheSwapper
{
    public class Runner
    {
        private const uint SteamAppId = 0;

        private bool assetsLoaded = false;

        internal static ITexture texProgressBar;
        internal static ITexture texProgressBarBg;

        public Runner(string[] args)
        {
            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine("The Swapper is starting.");
            Console.WriteLine();
            Console.WriteLine();

            // With a debugger attached, exceptions are left uncaught so the debugger breaks on
            // them; otherwise they are logged and start-up goes on.
            if( System.Diagnostics.Debugger.IsAttached )
            {
                InitSystemsNeededOnVeryVeryStartOfGame(args);
            }
            else
            {
                try
                {
                    Console.WriteLine("InitSystemsNeededOnVeryVeryStartOfGame.");
                    InitSystemsNeededOnVeryVeryStartOfGame(args);
                }
                catch (Exception ex)
                {
                    Log.Write("An exception occured while intitializing engine (initial phase): ", ex);
                }
            }

            // If the first phase asked to exit, the rest of start-up is skipped.
            if (ExitHelper.Exiting)
                return;


            if (System.Diagnostics.Debugger.IsAttached)
            {
                InitSystems(args);
            }
            else
            {
                try
                {
                    InitSystems(args);
                }
                catch (Exception ex)
                {
                    Log.Write("An exception occured while intitializing engine: ", ex);
                }
            }

            // Any exception from here through the end of the window's run loop is logged, and the
            // constructor ends.
            try
            {
                DebugUtilities.OnScreencapturedForReport += DisplayHelper_OnScreencapturedForReport;

                UpdateManager.StartUpdateLoop();

                #region Load resources as needed (like progress bar)
                
                InitProgressbar();

                #endregion

                Globals.RenderWindow.Run();
            }
            catch (Exception ex)
            {
                Log.Write("An exception occured: ", ex);
            }
        }

        static void InitSystemsNeededOnVeryVeryStartOfGame(string[] args)
        {
            Globals.InitSystemsNeededOnVeryVeryStartOfGame();

            // The loggers are hooked up before Steam.Init, so its messages reach the game log.
            SteamManagedWrapper.Steam.SetLoggerFunction(Log.Write);
            SteamManagedWrapper.Steam.SetExceptionLoggerFunction(
                (str, ex) =>
                    {
                        Log.Write(str, ex, 0);
                    });

            // Arguments are parsed before the DisableSteam check and the window settings below.
            Globals.ParseCommandLineArgs(args);

            if (PrivateConfig.DisableSteam == false)
            {
                SteamManagedWrapper.Steam.Init(SteamAppId);
            }

            // The window opens at 1280 by 720.
            Globals.InitSystemsNeededOnVeryStartOfGame("The Swapper", new Vector2D(1280, 720), 1280, false);
        }

        static void InitSystems(string[] args)
        {
            Globals.InitSystems();

            // Hides the cursor and adds a first scene that uses brute-force culling.
            InputManager.Core.IsCursorVisible = false;

            var newScene = new Scene(new CullingSystemBruteForce());
            SceneManager.AddScene(newScene);
        }

        void InitProgressbar()
        {
            // Both bar textures use center (128, 16) and clamped wrapping.
            var texSettings = new TextureSettings()
                              {
                                  centerX = 128,
                                  centerY = 16,
                                  wrappingMode = TextureWrappingMode.ClampNormal
                              };

            texProgressBar = GraphicsManager.Core.LoadTexture(FileHandling.PathPreload + "progressbar.png", ref texSettings);
            texProgressBarBg = GraphicsManager.Core.LoadTexture(FileHandling.PathPreload + "progressbar_bg.png", ref texSettings);


            // Draw initial screen
            var state = new RendererLoadbarState();
            state.cameraPosition = new Vector3D(0, 0, -1280);
            state.progressBar = TextureRenderData.Create(texProgressBar);
            state.progressBarBg = TextureRenderData.Create(texProgressBarBg);

            GameStateController.StartLoadingAssets(state, AssetLoadCallBack);
        }

        bool AssetLoadCallBack(RendererLoadbarState progressBarState)
        {
            /* Assets */
            if (assetsLoaded == false)
            {
                // Each call moves loading forward. A progress above 1 marks the assets done, but
                // that call still returns true, so the setup below runs on the next call. For
                // example, progress 0.3 gives a bar scale of 0.3 and alpha 0.8, while 1.2 clamps
                // the scale to 1.
                float progress = Globals.LoadAssets();
                if (progress > 1)
                    assetsLoaded = true;

                progressBarState.progressBar.Scale.X = Math.Min(1, progress);
                progressBarState.progressBar.BlendColor.A = 0.5f + progress;

                return true;
            }


                // Runs once after loading: the renderer, GUI, Program.Assets, entity serialisation
                // and world manager are initialised in that order.
                Log.Write("Assets loaded");

                Log.Write("Renderer init");
                GraphicsManager.Renderer.Init();

                Log.Write("GuiManager init");
                GuiManager.Init();

                Log.Write("Assets init");
                Program.Assets = new GameGlobals();

            Log.Write("SerializationManager InitEntities");
                SerializationManager.InitEntities();

                Log.Write("World Manager Initializing.", 0);
                WorldManager.Init();

                /* We're all loaded!! Enough with loading screens!! */
                new MenuLogos();

                GC.Collect();

            return false;
        }

        void DisplayHelper_OnScreencapturedForReport(string screenCapturePath)
        {
            // Matches only the exact type GameControllerSingleplayer, not subclasses, and pauses
            // it if found.
            var x = SceneManager.CurrentScene.GetEntityList().Find(delegate( Entity entity) { return entity.GetType() == typeof(GameControllerSingleplayer); });
            if (x != null)
            {
                ((GameControllerSingleplayer)x).Pause();
            }
            bool isInFullscreen = ProfileManager.CommonSettingsProfile.IsFullscreen;
            // In fullscreen the game window is minimized before the reporter starts.
            if (isInFullscreen)
            {
                Globals.RenderWindow.Minimize();
            }

            Log.Write("Launching bug reporter.");

            // With no current profile, an empty name is used to build the profile path.
            string profFilename = ProfileManager.CurrentProfile != null ? ProfileManager.CurrentProfile.Name : "";

            var serializedProfilePath = ProfileManager.GetProfileFullFilename(profFilename);
            // The ini path is the profile path with its extension swapped.
            var serializedIniPath = System.IO.Path.ChangeExtension(serializedProfilePath, FileHandling.FileExtensionIni);

            // The reporter receives the log, ini, profile and screenshot paths, plus whether the
            // error was non-crashing.
            ValraVel.BugReporter2.BugReporterLauncher.Launch(FileHandling.PathGame + "BugReporter.exe",
                                                               PrivateConfig.GameName, "Report",

                                                               Log.logFileName,
                                                               serializedIniPath,
                serializedProfilePath,
                                                               screenCapturePath,
                                                               true,
                                                               DebugUtilities.IsErrorNonCrashing
                                                               );
        }
    }
}
