using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AdvanceMath;
using TE;
using Xunit;

namespace TheSwapper.Tests
{
    /// <summary>
    /// Play (G10-G13) in the tests' own process: a level text written by the test is entered through
    /// GameLevelStarter, as the menus enter it, and frames are stepped with input lines. The physics
    /// stand-in has no contact solver, so where a body would have to be carried by collisions the test
    /// moves the player with the game's own TeleportToPosition or sets a body's velocity.
    /// </summary>
    [Collection("Engine")]
    public class PlayTests
    {
        const string Floor = "BlackWall Position=0,200,0 Scale=60,1\n";

        static GameControllerSingleplayer Enter(string level, string text, int door = 0, params Type[] items)
        {
            EngineRun.Start();
            ProfileManager.CurrentProfile.ResetProgress();
            foreach (Type item in items) ItemHelper.AddItemProgressKey(item);
            EngineRun.WriteLevel(level, "LevelHeaderSp\n" + text);
            new GameLevelStarter(new PlayerSpawnInfo(level, door));
            return (GameControllerSingleplayer)ScriptFunctions.GameController;
        }

        /// <summary>The input line that puts the mouse on a world point (through the camera of this frame).</summary>
        static string MouseAt(Vector2D world, string held = "")
        {
            Vector2D size = Globals.window.Size;
            Vector3D cam = GraphicsManager.Camera.Position;
            float zoom = -cam.Z / (size.X * 0.5f);
            float x = size.X * 0.5f + (world.X - cam.X) / zoom, y = size.Y * 0.5f + (world.Y - cam.Y) / zoom;
            return FormattableString.Invariant($"mouse {x:0.##} {y:0.##} {held}");
        }

        static void Hold(Vector2D world, string held, int frames)
        {
            for (int i = 0; i < frames; i++) EngineRun.Frame(MouseAt(world, held));
        }

        /// <summary>Right mouse held over the point, then released: the swapper's clone making (then the slow
        /// motion of the held button wears off, since clones come at most every 0.1 s of game time).</summary>
        static void MakeClone(Vector2D at)
        {
            Hold(at, "MouseRight", 20);
            Hold(at, "", 30);
        }

        static List<ICharacterControllable> Clones(GameControllerSingleplayer gc)
        {
            return gc.CharacterEntities.Where(c => c.IsClone && c.IsAlive && !c.IsDisappearing).ToList();
        }

        // The player spawns under a checkpoint light (which fills the clone count), then is moved out of its cone.
        static GameControllerSingleplayer EnterWithClones(string level, string extra = "", bool powerup = false)
        {
            var gc = Enter(level, Floor + "DoorInvisible Position=0,0,0 DoorId=0\nCheckpointLight Position=0,-300,0\n" + extra, 0,
                powerup ? new[] { typeof(SwapperDevice), typeof(SwappingPowerupCollectible) } : new[] { typeof(SwapperDevice) });
            EngineRun.Frames(3);
            gc.playerCharacter.TeleportToPosition(new Vector3D(-1500, 0, 0));
            EngineRun.Frames(3);
            return gc;
        }

        // ---------------------------------------------------------------- one test per job

        // G10: the level file's entities are made through the registry, the header sets the controller, Init and
        // the trigger wiring run (the trigger at the spawn opens the door of its group), the player spawns at
        // the spawn door and the profile file holds the level and position.
        [Fact]
        public void G10_EnteringALevelMakesItsEntitiesWiresTriggersSpawnsAtTheDoorAndSaves()
        {
            EngineRun.Start();
            ProfileManager.AddProfile("PlayG10");
            ProfileManager.SetCurrentProfile("PlayG10", false);
            try
            {
                string entities = Floor +
                    "DoorInvisible Position=0,0,0 DoorId=0\n" +
                    "DoorInvisible Position=1200,-40,0 DoorId=3\n" +
                    "BlackWallPolygon Position=-1500,0,0 PolygonShape=\"-50,-300;50,-300;50,300;-50,300\"\n" +
                    "LightPointWhite Position=0,-400,0\n" +
                    "LightOrbCollectible Position=3000,0,0\n" +
                    "CollisionTrigger Position=1200,-40,0 TriggerGroupName=g10\n" +
                    "DoorSwitchable Position=2000,-100,0 TriggerGroupName=g10\n";
                int logFrom = EngineRun.Output.ToString().Length;
                EngineRun.WriteLevel("play_g10", "LevelHeaderSp FadeInTime=0.5\n" + entities);
                new GameLevelStarter(new PlayerSpawnInfo("play_g10", 3));
                var gc = (GameControllerSingleplayer)ScriptFunctions.GameController;

                Assert.Equal(8, SceneManager.CurrentScene.GetEntityList().Count(e => e.IsPartOfLevel));
                Assert.Contains("play_g10.lvl: 8 entities made", EngineRun.Output.ToString().Substring(logFrom));
                Assert.Equal(0.5f, gc.FadeInTime);
                Assert.Equal(new Vector3D(1200, -40, -20), gc.playerCharacter.Position);
                string saved = File.ReadAllText(ProfileManager.GetProfileFullFilename("PlayG10"));
                Assert.Contains("Position.CurrentLevelName=play_g10", saved);
                Assert.Contains("Position.SpawnDoorId=3", saved);
                Assert.Contains("Progress.level_play_g10=", saved);

                var door = SceneManager.CurrentScene.GetEntityList().OfType<DoorSwitchable>().Single();
                EngineRun.Frames(30);
                Assert.Equal(-100 - 512, door.YPosition, 1);
            }
            finally { ProfileManager.RemoveProfile("PlayG10"); }
        }

        // Every [Editable] class that a level file may hold is registered under its name, and a level
        // line of that name makes one entity of that class (the level header sets the controller instead).
        [Fact]
        public void G10_EveryEditableClassIsRegisteredAndMadeFromALevelLineOfItsName()
        {
            EngineRun.Start();
            var classes = typeof(Program).Assembly.GetTypes()
                .Select(t => new { Type = t, Attr = (EditableAttribute)Attribute.GetCustomAttribute(t, typeof(EditableAttribute), false) })
                .Where(c => c.Attr != null && !c.Attr.IsNotSerialized && !typeof(GameControllerBase).IsAssignableFrom(c.Type))
                .ToList();
            Assert.True(classes.Count > 150, "Editable classes found: " + classes.Count);
            foreach (var c in classes)
                Assert.True(SerializationManager.GetEntityType(c.Attr.Name.Trim()) == c.Type, c.Attr.Name + " is not registered as " + c.Type.Name);

            EngineRun.WriteLevel("play_all", "LevelHeaderSp FadeInTime=0.25\n" +
                string.Join("\n", classes.Select((c, i) => c.Attr.Name.Trim() + " Position=" + (i * 1000) + ",-9000,0")));
            SceneManager.RemoveScene(SceneManager.CurrentScene);
            var scene = new Scene(new CullingSystemBruteForce());
            SceneManager.AddScene(scene);
            SceneManager.CurrentScene = scene;
            var gc = new GameControllerSingleplayer(new PlayerSpawnInfo("play_all", 0), null);
            LevelFile.LoadFromFile(gc.GetLevelFilePath("play_all"), gc);

            var made = scene.GetEntityList().Where(e => e.IsPartOfLevel).ToList();
            foreach (var c in classes)
                Assert.True(made.Count(e => e.GetType() == c.Type) == 1, c.Attr.Name + " was not made from its level line");
            Assert.Equal(0.25f, gc.FadeInTime);
        }

        // G11: the player stands on the floor without sinking, walks left and right on it, a wall stops it, a jump
        // rises and lands back on the floor; a clone (it reads the same keys) stands and walks the same way; W
        // beside a box grabs it and walking drags it along.
        [Fact]
        public void G11_PlayerAndClonesStandWalkJumpAndDragABox()
        {
            var gc = Enter("play_g11", Floor + "DoorInvisible Position=0,0,0 DoorId=0\nBlackWall Position=-900,0,0 Scale=1,3\nBoxMetal Position=130,81,0\n"
                + "BlackWall Position=0,2200,0 Scale=60,1\n");                        // the clone's own floor

            var player = gc.playerCharacter;
            var clone = new CharacterControllableSpacesuitNew(0, 1900, FacingDirection.Right, true, false, gc);
            gc.OnCloneCreate(clone);
            Func<IPhysicsBody> body = () => player.MovementBody.PhysicsBody;
            IPhysicsBody cloneBody = clone.MovementBody.PhysicsBody;
            var box = SceneManager.CurrentScene.GetEntityList().OfType<BoxMetal>().Single();
            var right = new Vector2D(900, 0);
            Hold(right, "", 30);
            float standY = body().Position.Y, cloneY = cloneBody.Position.Y, cloneX = cloneBody.Position.X;
            Hold(right, "", 600);                                                   // 10 s
            Assert.Equal(standY, body().Position.Y, 1);
            Assert.Equal(cloneY, cloneBody.Position.Y, 1);
            Assert.Equal(136 - 132.5f - 31, standY, 1);                             // the wheel on the floor's top

            // W beside the box grabs it (W is also a jump key: the player jumps and, back on the floor with W still
            // held, grabs it again); with W held, A walks left dragging it.
            Hold(right, "W", 1);
            Assert.True(box.IsGrabbed, "W beside the box did not grab it");
            Hold(right, "W", 70);
            Assert.True(box.IsGrabbed);
            float boxX = box.XPosition, x = body().Position.X;
            Hold(right, "W A", 40);
            Assert.True(box.IsGrabbed);
            Assert.True(body().Position.X < x - 60, "A did not walk left: " + body().Position.X);
            Assert.True(box.XPosition < boxX - 60, "the box was not dragged: " + box.XPosition);
            Hold(right, "", 30);
            Assert.False(box.IsGrabbed);

            // A walks on until the wall stops the player; D walks back right. The clone walked both ways too.
            Hold(right, "A", 150);
            Assert.Equal(-900 + 64 + 31, body().Position.X, 0);                     // the wheel touches the wall
            Assert.Equal(standY, body().Position.Y, 1);
            Assert.True(cloneBody.Position.X < cloneX - 300, "the clone did not walk left");
            cloneX = cloneBody.Position.X;
            Hold(right, "D", 20);
            Assert.True(body().Position.X > -900 + 64 + 31 + 100, "D did not walk right: " + body().Position.X);
            Assert.True(cloneBody.Position.X > cloneX + 100, "the clone did not walk right");
            Assert.Equal(cloneY, cloneBody.Position.Y, 1);

            // A jump rises and falls back onto the floor.
            Hold(right, "", 30);
            float top = standY;
            Hold(right, "Space", 1);
            for (int i = 0; i < 60; i++) { Hold(right, "", 1); top = Math.Min(top, body().Position.Y); }
            Assert.True(top < standY - 50, "the jump rose only to " + top);
            Assert.Equal(standY, body().Position.Y, 1);
        }

        // G12: right mouse held then released makes a clone there and the count drops; a left-mouse shot at it
        // (with the swapping power-up) hands control to it; the left body walking back into the player is
        // re-absorbed and the count comes back.
        [Fact]
        public void G12_RightMouseMakesACloneAShotSwapsIntoItAndItIsReabsorbed()
        {
            var gc = EnterWithClones("play_g12", "", true);
            var first = gc.playerCharacter;
            Assert.Equal(4, gc.numberOfClonesAvailable);

            var at = new Vector2D(-900, -20);
            MakeClone(at);
            var clone = Assert.Single(Clones(gc));
            Assert.Equal(3, gc.numberOfClonesAvailable);
            Assert.True((clone.Position.ToVector2D() - at).Magnitude < 100, "clone made at " + clone.Position);

            Hold(clone.Position.ToVector2D(), "", 20);
            Hold(clone.Position.ToVector2D(), "MouseLeft", 1);
            Hold(clone.Position.ToVector2D(), "", 3);
            Assert.Same(clone, gc.playerCharacter);
            Assert.True(first.IsClone);
            Assert.True(ProfileManager.CurrentProfile.IsTriggerProgressKeyAvailable("first_swap"));

            first.TeleportToPosition(clone.Position + new Vector3D(30, 0, 0));
            EngineRun.Frames(20);
            Assert.True(first.IsDisappearing, "the clone next to the player was not re-absorbed");
            Assert.Equal(4, gc.numberOfClonesAvailable);
        }

        // G13: a wall moved by its trigger closes down on the player standing on the floor and crushes it; the death
        // HUD asks for Enter, which reloads the level at the position that the checkpoint light saved (its floor
        // ray, 120 up), and the death is counted.
        [Fact]
        public void G13_CrushedByAMovingWallShowsTheDeathHudAndEnterRespawnsAtTheCheckpoint()
        {
            var gc = Enter("play_g13", Floor + "DoorInvisible Position=0,0,0 DoorId=0\nCheckpointLight Position=2000,-300,0\n"
                + "BlackWallPolygonMoving Position=-2000,-400,0 PolygonShape=\"-64,-64;64,-64;64,64;-64,64\" TriggerGroupName=crush OpenOffsetX=0 OpenOffsetY=400 MovementSpeed=256\n"
                + "CollisionTrigger Position=-2000,0,0 TriggerGroupName=crush\n");
            EngineRun.Frames(2);
            gc.playerCharacter.TeleportToPosition(new Vector3D(2000, 0, 0));
            EngineRun.Frames(3);
            var saved = PlayerSpawnInfo.GenerateFromCurrentProfile();
            Assert.True(saved.UseSpawnPosition);
            Assert.Equal(2000, saved.SpawnPositionX, 1);
            Assert.Equal(136 - 120, saved.SpawnPositionY, 1);

            int deaths = ProfileManager.CurrentProfile.OwnDeaths;
            gc.playerCharacter.TeleportToPosition(new Vector3D(-2000, 0, 0));
            int from = EngineRun.Output.ToString().Length;
            EngineRun.Frames(30);
            Assert.True(gc.playerCharacter.IsAlive, "died before the wall reached it");
            EngineRun.Frames(40);
            Assert.False(gc.playerCharacter.IsAlive);
            Assert.True(SceneManager.CurrentScene.GetEntityList().OfType<BlackWallPolygonMoving>().Single().YPosition > -400 + 200, "the wall did not come down");
            EngineRun.Frames(40);
            Assert.Contains("\"pressanykey\"", EngineRun.Output.ToString().Substring(from));

            EngineRun.Frame("Enter");
            EngineRun.Frames(40);
            var respawned = (GameControllerSingleplayer)ScriptFunctions.GameController;
            Assert.NotSame(gc, respawned);
            Assert.True(respawned.playerCharacter.IsAlive);
            Assert.Equal(2000, respawned.playerCharacter.XPosition, 1);
            Assert.Equal(-27.5, respawned.playerCharacter.YPosition, 1);            // then fell onto the floor
            Assert.Equal(deaths + 1, ProfileManager.CurrentProfile.OwnDeaths);
        }

        // ---------------------------------------------------------------- the rules the jobs rest on

        // Clone making needs a count above zero, a clear line from the muzzle to the spot, and a spot whose
        // light colour allows clones (not a saturated blue-violet); the count is the limit.
        [Fact]
        public void G12_CloneLimitClearLineAndColourRules()
        {
            var gc = Enter("play_g12_none", Floor + "DoorInvisible Position=0,0,0 DoorId=0\n", 0, typeof(SwapperDevice));
            Assert.Equal(0, gc.numberOfClonesAvailable);
            Assert.NotNull(gc.playerCharacter.Item);
            MakeClone(new Vector2D(700, -20));
            Assert.Empty(Clones(gc));

            gc = EnterWithClones("play_g12_rules",
                "BlackWall Position=-900,-200,0 Scale=1,4\nLightPointBlue Position=-2100,-20,0 Radius=300\n");
            MakeClone(new Vector2D(-900, -200));
            Assert.Empty(Clones(gc));
            MakeClone(new Vector2D(-2100, -20));
            Assert.Empty(Clones(gc));
            Assert.Equal(4, gc.numberOfClonesAvailable);

            for (int i = 0; i < 5; i++) MakeClone(new Vector2D(-1200 - 60 * i, -20));
            Assert.Equal(4, Clones(gc).Count);
            Assert.Equal(0, gc.numberOfClonesAvailable);
            Assert.Equal(4, ProfileManager.CurrentProfile.ClonesCreated);
        }

        // A shot swaps only with the swapping power-up in the profile, and not from a muzzle in red light.
        [Theory]
        [InlineData(false, "", false)]
        [InlineData(true, "LightPointRed Position=-1400,-40,0 Radius=250\n", false)]
        public void G12_SwapConditions(bool powerup, string extra, bool swaps)
        {
            var gc = EnterWithClones(powerup ? "play_g12_swap" : "play_g12_noswap", extra, powerup);
            var first = gc.playerCharacter;
            MakeClone(new Vector2D(-900, -20));
            var clone = Assert.Single(Clones(gc));
            Hold(clone.Position.ToVector2D(), "", 20);
            Hold(clone.Position.ToVector2D(), "MouseLeft", 1);
            Hold(clone.Position.ToVector2D(), "", 3);
            Assert.Equal(swaps, !ReferenceEquals(first, gc.playerCharacter));
        }

        // The causes of death: a long fall onto the floor (more than 16000 / gravity units), a hard hit during a
        // long fall, radiation over 100, more than 15 s of vacuum and electricity (without the suit or tank for
        // them); a short fall does not kill.
        [Theory]
        [InlineData("longfall", true)]
        [InlineData("shortfall", false)]
        [InlineData("hardhit", true)]
        [InlineData("radiation", true)]
        [InlineData("vacuum", true)]
        [InlineData("vacuumtank", false)]
        [InlineData("electricity", true)]
        public void G13_DeathCauses(string cause, bool dies)
        {
            var gc = Enter("play_g13_" + cause, Floor +
                "DoorInvisible Position=0,0,0 DoorId=0\n");
            if (cause == "vacuumtank") ItemHelper.AddItemProgressKey(typeof(OxygenTankCollectible));
            var player = gc.playerCharacter;
            IPhysicsBody body = player.MovementBody.PhysicsBody;
            EngineRun.Frames(2);
            switch (cause)
            {
                case "longfall":
                case "shortfall":
                    player.TeleportToPosition(new Vector3D(-1000, cause == "shortfall" ? -600 : -1300, 0));
                    break;
                case "hardhit":
                    player.TeleportToPosition(new Vector3D(-1000, -1400, 0));
                    EngineRun.Frame();
                    body.Velocity = new Vector2D(0, 2000);
                    {
                        // After more than 1000 of fall a bounce (a velocity change over 2300) marks the next
                        // landing as deadly, though the drop after the bounce is short.
                        EngineRun.Frames(33);
                        body.Velocity = new Vector2D(0, -400);
                        EngineRun.Frames(3);
                        body.Velocity = new Vector2D(0, 600);
                    }
                    break;
                case "radiation": player.TakeAreaDamage(ObstacleAreaPolygonType.Radiation, 101); break;
                case "vacuum":
                case "vacuumtank": player.TimeInVacuum = 10; player.TakeAreaDamage(ObstacleAreaPolygonType.Vacuum, 6); break;
                case "electricity": player.TakeAreaDamage(ObstacleAreaPolygonType.Electrity, 0); break;
            }
            EngineRun.Frames(90);
            Assert.Equal(dies, !player.IsAlive);
            Assert.Equal(dies, gc.spawnInfo.IsDead);
        }

        // A checkpoint light that the player enters removes every clone and refills the count to its limit,
        // and saves the spawn: the floor under the light, 120 against gravity. A clone that enters the light
        // later is removed too.
        [Fact]
        public void G13_CheckpointRemovesClonesRefillsTheCountAndSaves()
        {
            var gc = EnterWithClones("play_g13_cp");
            MakeClone(new Vector2D(-900, -20));
            MakeClone(new Vector2D(-1100, -20));
            Assert.Equal(2, Clones(gc).Count);
            Assert.Equal(2, gc.numberOfClonesAvailable);

            gc.playerCharacter.TeleportToPosition(new Vector3D(0, 0, 0));
            EngineRun.Frames(2);
            Assert.Empty(Clones(gc));
            Assert.Equal(4, gc.numberOfClonesAvailable);
            var saved = PlayerSpawnInfo.GenerateFromCurrentProfile();
            Assert.Equal(0, saved.SpawnPositionX, 1);
            Assert.Equal(16, saved.SpawnPositionY, 1);

            gc.playerCharacter.TeleportToPosition(new Vector3D(-1500, 0, 0));
            EngineRun.Frames(2);
            MakeClone(new Vector2D(-900, -20));
            var clone = Assert.Single(Clones(gc));
            clone.TeleportToPosition(new Vector3D(0, 0, 0));
            EngineRun.Frames(2);
            Assert.True(clone.IsDisappearing);
            Assert.Equal(4, gc.numberOfClonesAvailable);
        }

        // Holding T for a second restarts the level from the last save; the progress since then is dropped.
        [Fact]
        public void G13_SuicideHudHoldingTRestartsFromTheLastSave()
        {
            var gc = Enter("play_g13_suicide", Floor + "DoorInvisible Position=0,0,0 DoorId=0\nDoorInvisible Position=700,0,0 DoorId=1\n", 1);
            ProfileManager.CurrentProfile.AddTriggerProgressKey("play_unsaved");
            EngineRun.Frames(30, "T");
            Assert.Same(gc, ScriptFunctions.GameController);
            EngineRun.Frames(40, "T");
            var restarted = (GameControllerSingleplayer)ScriptFunctions.GameController;
            Assert.NotSame(gc, restarted);
            Assert.Equal(700, restarted.playerCharacter.XPosition, 1);              // at door 1, on the floor
            Assert.Equal(-27.5, restarted.playerCharacter.YPosition, 1);
            Assert.False(ProfileManager.CurrentProfile.IsTriggerProgressKeyAvailable("play_unsaved"));
        }
    }
}
