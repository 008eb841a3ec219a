/*
 * Tears down the current scene and builds an empty one for the level named in the spawn info, then
 * loads that level's file through a game controller. The spawn info is first redirected to its
 * virtual target. After a death, or a restart that allows it, it is moved to the stored
 * after-death position. Progress is recorded on the current profile before the controller's
 * level-start hook runs.
 */
using System;
using System.Linq;
using TE;

namespace TheSwapper
{
    /// <summary>
    /// Clears the content of the current scene and loads a level from file.
    /// </summary>
    public class GameLevelStarter
    {
        public GameLevelStarter(PlayerSpawnInfo spawnInfo)
            : this(spawnInfo, null)
        {
        }

        public GameLevelStarter(PlayerSpawnInfo spawnInfo, CharacterMovementState movementState)
        {
            // When a virtual target is set, every later read and write in this constructor applies
            // to that target instead of the passed object.
            if (spawnInfo.VirtualSpawnTarget != null)
                spawnInfo = spawnInfo.VirtualSpawnTarget;

            if (spawnInfo.IsDead || (spawnInfo.Restarting && !spawnInfo.DontReturnToAfterDeathPositionOnRestart))
            {
                if (spawnInfo.ReturnToAfterDeathPosition)
                {
                    spawnInfo.UseSpawnPosition = true;
                    spawnInfo.SpawnPositionX = spawnInfo.AfterDeathSpawnPositionX;
                    spawnInfo.SpawnPositionY = spawnInfo.AfterDeathSpawnPositionY;
                    spawnInfo.CurrentLevelName = spawnInfo.AfterDeathLevelName;
                    // The after-death position is used once: clearing the flag means a later death
                    // or restart keeps the current level name unless the flag is set again.
                    spawnInfo.ReturnToAfterDeathPosition = false;
                }
            }

            // Returning here, before any teardown, leaves the existing scene and sounds untouched.
            if (string.IsNullOrEmpty(spawnInfo.CurrentLevelName))
            {
                Log.Write("GameLevelStarter.CurrentLevelName is undefined.", DebugLevel.Errors);
                return;
            }

            SoundManager.Core.ClearEnvironmentAreas();
            SoundManager.RemoveNonStreamedSoundPlayers(false, false, false, false); //don't cut music
            SceneManager.RemoveScene(SceneManager.CurrentScene);
            Scene newScene = new Scene(new CullingSystemBruteForce());
            SceneManager.AddScene(newScene);
            SceneManager.CurrentScene = newScene;

            GameControllerBase gameController;
            // A configured controller type must have a constructor that takes only the spawn info;
            // only the single-player default receives the movement state.
            if (Globals.gameControllerType != null)
                gameController = (GameControllerBase)Activator.CreateInstance(Globals.gameControllerType, spawnInfo as object);
            else
                gameController = new GameControllerSingleplayer(spawnInfo, movementState);
            // These flags are cleared after the controller is constructed, so they are still set
            // while it is being built.
            spawnInfo.IsDead = false;
            spawnInfo.Restarting = false;
            spawnInfo.VirtualSpawnTarget = null;

            string levelFile = gameController.GetLevelFilePath(spawnInfo.CurrentLevelName);
            LevelFile.LoadFromFile(levelFile, gameController);
            ProfileManager.CurrentProfile.RegisterProgressChangeProvider((GameControllerSingleplayer)gameController);

            ProfileManager.CurrentProfile.AddLevelProgressKey(spawnInfo.CurrentLevelName);
            //don't save the current level after the tutorial, we want the game to start at the outside area
            if (!spawnInfo.DontSaveProgress)
            {
                ProfileManager.CurrentProfile.SetCurrentPlayerPosition(spawnInfo);
                ProfileManager.CurrentProfile.SaveAll();
            }
            // Runs last, after the level file is loaded and progress is recorded.
            gameController.OnLevelStart();
        }
    }
}
