/*
 * Checks single-player level entities by running the game in the test process. Each test writes a
 * small level file and loads it through Start, which also switches to the EntityTests1 profile and
 * resets its progress. It then steps frames with Run or EngineRun.Frame, passing input as a line
 * of key names and mouse coordinates. Results come from entity positions, private fields read
 * through Field, the profile's progress keys, the saved profile file and the text the engine
 * writes to EngineRun.Output. All tests share one game state, so they rely on the Engine
 * collection running them one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdvanceMath;
using TE;
using Xunit;

namespace TheSwapper.Tests
{
    /// <summary>
    /// Level entities, part 1 (G15–G22): each test writes a small level, starts it through the game's own
    /// GameLevelStarter (as a new game or a door does) and steps frames in-process.
    /// </summary>
    [Collection("Engine")]
    public class EntityTests1
    {
        /// <summary>
        /// Every level begins with this wall as ground: players are placed at y 240 and doors at y
        /// 150 above it, since y grows downward (an open DoorSwitchable is 512 smaller in y).
        /// </summary>
        const string Floor = "BlackWall Position=0,300,0 Scale=40,1\n";

        /// <summary>
        /// Order matters: the game is started once, the profile is made current and reset, the
        /// level file is written, the world is reinitialised, and only then is the level started at
        /// the given door, with five frames to settle.
        /// </summary>
        static GameControllerSingleplayer Start(string level, string text, int doorId = 0)
        {
            EngineRun.Start();
            // The profile is switched only when needed, so later starts reuse it; it is added
            // first only when the name is still free.
            if (ProfileManager.CurrentProfile == null || ProfileManager.CurrentProfile.Name != "EntityTests1")
            {
                if (ProfileManager.IsProfileNameAvailable("EntityTests1")) ProfileManager.AddProfile("EntityTests1");
                ProfileManager.SetCurrentProfile("EntityTests1");
            }
            // Called on every start, so tests expect no progress keys or orb counts left over from
            // earlier tests.
            ProfileManager.CurrentProfile.ResetProgress();
            // The "LevelHeaderSp" line is put in front of the given text; a text that already
            // begins with its own header line (as in G22_LogsAreListed...) ends up with two header
            // lines.
            EngineRun.WriteLevel(level, "LevelHeaderSp\n" + text);
            WorldManager.Init();
            new GameLevelStarter(new PlayerSpawnInfo(level, doorId));
            EngineRun.Frames(5);
            // The cast throws InvalidCastException if the level did not make a single-player
            // controller.
            return (GameControllerSingleplayer)ScriptFunctions.GameController;
        }

        /// <summary>
        /// Single throws when there are no live entities of the type, or more than one, so each
        /// call also checks that exactly one live T exists; removed entities can still be in the
        /// list and are skipped.
        /// </summary>
        static T One<T>() where T : Entity { return SceneManager.GetEntityList().OfType<T>().Single(e => !e.IsRemoved); }

        static object Field(object o, string name)
        {
            // Walks up the base types because GetField on a derived type does not return private
            // fields declared in a base class; throws MissingFieldException when no type in the
            // chain has the field.
            for (var t = o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
                if (f != null) return f.GetValue(o);
            }
            throw new MissingFieldException(o.GetType().Name, name);
        }

        /// <summary>Steps frames until the level changes (or the count runs out); returns the controller then.</summary>
        static GameControllerSingleplayer Run(int frames, string line = "")
        {
            var gc = ScriptFunctions.GameController;
            // The loop compares controller references and stops as soon as
            // ScriptFunctions.GameController is a different object, as on a level change; e.g.
            // Run(120) in G15 ends on the frame of the change, and the returned controller is the
            // new level's.
            for (int i = 0; i < frames && ScriptFunctions.GameController == gc; i++) EngineRun.Frame(line);
            return (GameControllerSingleplayer)ScriptFunctions.GameController;
        }

        /// <summary>Places the player at rest (the plain physics has no contact solver, so a player left standing sinks
        /// slowly into the floor and is no longer "safely on ground" after about a second).</summary>
        static void Place(GameControllerSingleplayer gc, float x, float y)
        {
            var player = gc.playerCharacter;
            // Both movement bodies are stopped so speed left over from earlier frames does not
            // carry the player away from the new position.
            player.MovementBody.PhysicsBody.Velocity = Vector2D.Zero;
            player.MovementBody2.PhysicsBody.Velocity = Vector2D.Zero;
            player.TeleportToPosition(new Vector3D(x, y, 0));
        }

        /// <summary>
        /// Reads the profile file from disk, so the asserts check what was really written and not
        /// only the profile in memory.
        /// </summary>
        static string SavedProfile() { return System.IO.File.ReadAllText(ProfileManager.GetProfileFullFilename(ProfileManager.CurrentProfile.Name)); }

        /// <summary>Holds the mouse over a map object for some frames (the map scrolls after the pointer); returns the line.</summary>
        static string PointAt(GameControllerSingleplayer gc, IMapRenderableObject target, int frames, string keys = "")
        {
            string line = "";
            for (int i = 0; i < frames; i++)
            {
                // Recomputed on each frame because the map scrolls after the pointer; the HUD
                // point is scaled from projection size to window size, e.g. a HUD x of 1000 with
                // projection width 1920 and window width 960 gives mouse x 500.
                Vector2D hud = gc.pdaHud.MapOffsetToHudPoint(target.RenderPosOnMap.ToVector3D(0));
                Vector2D size = Globals.window.Size, proj = Globals.RenderWindow.ProjectionSize;
                // The line reads "keys mouse x y"; Trim drops the leading space when no keys are
                // held.
                line = (keys + " mouse " + (int)(hud.X * size.X / proj.X) + " " + (int)(hud.Y * size.Y / proj.Y)).Trim();
                EngineRun.Frame(line);
            }
            return line;
        }

        // ---- G15 doors and level change

        [Fact]
        public void G15_EnteringADoorChangesTheLevelToItsTargetDoor()
        {
            // The target level is written before the first one starts, so its file exists when the
            // door is used.
            EngineRun.WriteLevel("g15_b", "LevelHeaderSp\n" + Floor + "DoorCircularSide Position=-400,150,0 DoorId=3 Face=Right\n");
            var gc = Start("g15_a", Floor
                + "DoorCircularSide Position=-400,150,0 DoorId=0 Face=Right\n"
                + "DoorCircularSide Position=400,150,0 DoorId=1 DoorTargetLevelName=g15_b DoorTargetId=3 Face=Left\n");
            Assert.Equal(-300, gc.playerCharacter.XPosition, 0);   // spawned 100 in front of door 0

            // x 560 is 160 beyond door 1 at 400, on its back side since it faces left; the level
            // change is expected within 120 frames.
            gc.playerCharacter.TeleportToPosition(new Vector3D(560, 240, 0));
            var now = Run(120);

            Assert.Equal("g15_b", now.CurrentLevelName);
            Assert.Equal(-300, now.playerCharacter.XPosition, 0);   // in front of door 3 of g15_b
            // The change of level is expected to save the profile with the new level and the
            // arrival door's id.
            Assert.Contains("Position.CurrentLevelName=g15_b", SavedProfile());
            Assert.Contains("Position.SpawnDoorId=3", SavedProfile());
        }

        [Fact]
        public void G15_DoorOpensForAPlayerInItsOpeningAreaAndClosesWhenLeft()
        {
            // The player spawns at x 300, inside the opening area of the door at 400, so the door
            // should open without being entered.
            var gc = Start("g15_c", Floor
                + "DoorInvisible Position=300,240,0 DoorId=0\n"
                + "DoorCircularSide Position=400,150,0 DoorId=1 DoorTargetLevelName=g15_b Face=Left\n");
            var door = One<DoorCircularSide>();
            // The private blocker body's collision group shows whether the closed door stops
            // characters: None when open, BlocksCharacters when closed.
            var blocker = (IPhysicsBody)Field(door, "doorBlockerPhysicsBody");

            Run(30);
            Assert.Equal(0f, (float)Field(door, "doorState"));          // open
            Assert.Equal(PhysicsCollisionGroup.None, blocker.CollisionGroup);
            Assert.Equal("g15_c", gc.CurrentLevelName);               // not entered: no level change

            // x -300 is 700 from the door, outside its opening area.
            gc.playerCharacter.TeleportToPosition(new Vector3D(-300, 240, 0));
            Run(30);
            Assert.Equal(1f, (float)Field(door, "doorState"));          // closed again
            Assert.Equal(PhysicsCollisionGroup.BlocksCharacters, blocker.CollisionGroup);
        }

        [Fact]
        public void G15_DoorWithoutTargetLeadsToTheDoorThatNamesIt()
        {
            // Door 5 of g15_d names no target; g15_e's door 2 names g15_d door 5, so entering door
            // 5 is expected to lead to door 2 of g15_e.
            EngineRun.WriteLevel("g15_e", "LevelHeaderSp\n" + Floor
                + "DoorCircularSide Position=-400,150,0 DoorId=0 Face=Right\n"
                + "DoorCircularSide Position=400,150,0 DoorId=2 DoorTargetLevelName=g15_d DoorTargetId=5 Face=Left\n");
            var gc = Start("g15_d", Floor
                + "DoorInvisible Position=0,240,0 DoorId=0\n"
                + "DoorCircularSide Position=400,150,0 DoorId=5 Face=Left\n");

            gc.playerCharacter.TeleportToPosition(new Vector3D(560, 240, 0));
            var now = Run(120);

            Assert.Equal("g15_e", now.CurrentLevelName);
            // Door 2 is at x 400 and faces left, so 100 in front of it is 400 - 100 = 300.
            Assert.Equal(300, now.playerCharacter.XPosition, 0);      // 100 in front of door 2, which faces left
        }

        [Fact]
        public void G15_SwitchableDoorMovesOnItsTriggerAndKillsWhatItClosesOn()
        {
            // Open at the start (512 up); the trigger under it sends False when the player walks in, so it closes
            // down onto the player.
            var gc = Start("g15_f", Floor
                + "DoorInvisible Position=-600,240,0 DoorId=0\n"
                + "DoorSwitchable Position=0,60,0 TriggerGroupName=d1 IsOpenedOnLevelStart=true\n"
                + "CollisionTrigger Position=0,200,0 Scale=3,3 InvertedTriggerGroupName=d1\n");
            // The door is closed at its placed y 60 and open at 60 - 512 = -452.
            var door = One<DoorSwitchable>();
            Run(5);
            // More than 400 above its closed place shows it began open, as IsOpenedOnLevelStart
            // asks.
            Assert.True(door.YPosition < 60 - 400, "open: " + door.YPosition);
            // y 72 puts the player just below the door's closed position and inside the trigger;
            // one frame later the door has not yet reached the player.
            gc.playerCharacter.TeleportToPosition(new Vector3D(0, 72, 0));
            Run(1);
            Assert.True(gc.playerCharacter.IsAlive);

            // 40 frames are enough for the door to travel the full 512 down, so it ends closed on
            // the player and kills it.
            Run(40);
            Assert.Equal(60, door.YPosition, 0);                       // closed
            Assert.False(gc.playerCharacter.IsAlive);

            // The same door opens on True.
            door.OnTriggerTrue();
            // OnTriggerTrue is called directly, without any trigger, to show the same entity
            // reopens on True.
            Run(40);
            Assert.Equal(60 - 512, door.YPosition, 0);
        }

        // ---- G16 triggers and consoles

        static bool HasKey(string fullKey) { return ProfileManager.CurrentProfile.IsProgressKeyAvailable(fullKey); }

        /// <summary>
        /// The message lists every stored key, so a failure shows the names that did exist, such as
        /// a key with another prefix.
        /// </summary>
        static void AssertKey(string fullKey, bool present = true)
        {
            Assert.True(HasKey(fullKey) == present, fullKey + (present ? " missing" : " present") + "; keys: "
                + string.Join(",", ProfileManager.CurrentProfile.ProgressKeys.Select(k => k.WordKey)));
        }

        [Fact]
        public void G16_CollisionTriggerFiresItsGroupsOncePerSave()
        {
            // The collision trigger sends True to group "up" (opening the first door) and False to
            // the inverted group "down" (closing the door that starts open); its key is stored as
            // "trigger_ct1".
            string level = Floor
                + "DoorInvisible Position=-600,240,0 DoorId=0\n"
                + "DoorSwitchable Position=-1000,0,0 TriggerGroupName=up\n"
                + "DoorSwitchable Position=-1400,0,0 TriggerGroupName=down IsOpenedOnLevelStart=true\n"
                + "CollisionTrigger Position=0,200,0 Scale=2,2 ProgressKey=ct1 TriggerGroupName=up InvertedTriggerGroupName=down\n";
            var gc = Start("g16_a", level);
            Run(10);
            // At spawn x -600 the player is outside the trigger, so it must not have fired yet.
            AssertKey("trigger_ct1", false);

            gc.playerCharacter.TeleportToPosition(new Vector3D(0, 240, 0));
            Run(30);
            // The indexes rely on entities being listed in the order of the level file: doors[0]
            // is the "up" door, doors[1] the "down" one.
            var doors = SceneManager.GetEntityList().OfType<DoorSwitchable>().ToList();
            Assert.Equal(-512, doors[0].YPosition, 0);                 // normal group: True, opens
            Assert.Equal(0, doors[1].YPosition, 0);                    // inverted group: False, closes
            AssertKey("trigger_ct1");
            Assert.DoesNotContain(SceneManager.GetEntityList(), e => e is CollisionTrigger && !e.IsRemoved);   // removed after firing

            // The key is saved with the next save; the level started again holds no trigger then.
            ProfileManager.CurrentProfile.SaveAll();
            // No frame is stepped before the check, so the trigger must be left out at load and
            // not merely removed during later frames.
            new GameLevelStarter(new PlayerSpawnInfo("g16_a", 0));
            Assert.DoesNotContain(SceneManager.GetEntityList(), e => e is CollisionTrigger && !e.IsRemoved);
        }

        [Fact]
        public void G16_GeneralConsoleRunsItsScriptsFiresItsGroupsAndStoresItsKey()
        {
            // The scripts sit in quoted values; each \\\" in the C# string becomes \" in the level
            // file, so the script text reads AddGeneralProgressKey("gc_interact").
            string level = Floor
                + "DoorInvisible Position=-100,240,0 DoorId=0\n"
                + "DoorSwitchable Position=-1000,0,0 TriggerGroupName=up\n"
                + "GeneralConsole Position=0,200,0 ProgressKey=gc1 TriggerGroupName=up "
                + "OnInteractScriptSourceCode=\"AddGeneralProgressKey(\\\"gc_interact\\\")\" "
                + "OnProgressKeyExistsScriptSourceCode=\"AddGeneralProgressKey(\\\"gc_exists\\\")\"\n";
            // The output length before the start; only text written after it is searched, so
            // prompts from earlier tests cannot satisfy the check.
            int mark = EngineRun.Output.ToString().Length;
            var gc = Start("g16_b", level);
            Run(20);
            // The interaction prompt's text key appears in the output once the player, spawned at
            // x -100, is near the console at x 0.
            Assert.Contains("\"generalconsole_press\"", EngineRun.Output.ToString().Substring(mark));
            // "W" held for one frame is the interact input; the following frames let the console's
            // scripts, group and save complete.
            Run(1, "W");
            Run(30);

            AssertKey("general_gc_interact");
            AssertKey("general_gc_exists");
            AssertKey("console_gc1");
            Assert.Equal(-512, One<DoorSwitchable>().YPosition, 0);
            string saved = SavedProfile();
            // The saved profile records the console key and a spawn position at the console's x 0,
            // so a reload is expected to put the player there.
            Assert.Contains("Progress.console_gc1=", saved);
            Assert.Contains("Position.UseSpawnPosition=true", saved);
            Assert.Contains("Position.SpawnPositionX=0", saved);

            // Scripts that do not parse are skipped: the console still stores its key, fires its group and loads again.
            Start("g16_b", level.Replace("AddGeneralProgressKey(", "(("));
            // This start runs the level with both scripts made unparsable by the Replace above;
            // Start resets progress, so the console key must be stored anew.
            Run(20);
            Run(1, "W");
            Run(30);
            AssertKey("console_gc1");
            Assert.Equal(-512, One<DoorSwitchable>().YPosition, 0);
            // A second load of the same broken level checks it loads again and that the stored key
            // persists; no Start, so progress is not reset.
            new GameLevelStarter(new PlayerSpawnInfo("g16_b", 0));
            Run(5);
            AssertKey("console_gc1");
        }

        /// <summary>
        /// The index counts live DoorSwitchable entities in level-file order; ElementAt throws
        /// ArgumentOutOfRangeException when there are fewer.
        /// </summary>
        static float DoorY(int index) { return SceneManager.GetEntityList().OfType<DoorSwitchable>().Where(d => !d.IsRemoved).ElementAt(index).YPosition; }

        [Fact]
        public void G16_ScriptsAndInteractKeyTriggerFireTheirGroups()
        {
            // Four doors, one per group: s1 from a level-start script returning true (also storing
            // trigger_sk1), s2 from one returning false, s3 from a script waiting for general_go
            // plus 0.5 s, and k1 from the interact key.
            var gc = Start("g16_c", Floor
                + "DoorInvisible Position=0,240,0 DoorId=0\n"
                + "DoorSwitchable Position=-1000,0,0 TriggerGroupName=s1\n"
                + "DoorSwitchable Position=-1400,0,0 TriggerGroupName=s2\n"
                + "DoorSwitchable Position=-1800,0,0 TriggerGroupName=s3\n"
                + "DoorSwitchable Position=-2200,0,0 TriggerGroupName=k1\n"
                + "Script TriggerOnLevelStart=true ScriptSourceCode=\"return true;\" TriggerGroupName=s1 ProgressKey=sk1\n"
                + "Script TriggerOnLevelStart=true ScriptSourceCode=\"return false;\" TriggerGroupName=s2\n"
                + "Script TriggingProgressKey=general_go DelaySeconds=0.5 ScriptSourceCode=true TriggerGroupName=s3\n"
                + "InteractKeyTrigger TriggerGroupName=k1 ProgressKey=ik1\n");
            Run(30);
            Assert.Equal(-512, DoorY(0), 0);     // level-start script that gives true
            AssertKey("trigger_sk1");
            Assert.Equal(0, DoorY(1), 0);        // false: nothing fired
            Assert.Equal(0, DoorY(2), 0);        // waits for its progress key

            // The key is added in memory while the level runs; the waiting script is expected to
            // notice it during later frames.
            ProfileManager.CurrentProfile.AddGeneralProgressKey("go");
            Run(20);
            // The asserts bracket the 0.5 s delay: not fired 20 frames after the key, fired after
            // 40 more.
            Assert.Equal(0, DoorY(2), 0);        // 0.5 s delay not over
            Run(40);
            Assert.Equal(-512, DoorY(2), 0);

            Assert.Equal(0, DoorY(3), 0);
            // No console is near the spawn, so the interact key goes to the InteractKeyTrigger,
            // which fires k1 and is then removed.
            Run(1, "W");
            Run(30);
            Assert.Equal(-512, DoorY(3), 0);
            AssertKey("trigger_ik1");
            Assert.DoesNotContain(SceneManager.GetEntityList(), e => e is InteractKeyTrigger && !e.IsRemoved);
        }

        [Fact]
        public void G16_SwitchFootFiresItsGroupWhilePressedAndTheInvertedOneOnRelease()
        {
            // The switch at y 250 sits on the floor at x 0; the player spawns at x -600, away from
            // it.
            var gc = Start("g16_d", Floor
                + "DoorInvisible Position=-600,240,0 DoorId=0\n"
                + "DoorSwitchable Position=-1000,0,0 TriggerGroupName=on\n"
                + "DoorSwitchable Position=-1400,0,0 TriggerGroupName=off\n"
                + "SwitchFoot Position=0,250,0 TriggerGroupName=on InvertedTriggerGroupName=off\n");
            Run(30);
            Assert.Equal(0, DoorY(0), 0);
            Assert.Equal(-512, DoorY(1), 0);      // released: the inverted group gets True

            // Standing on the switch presses it: "on" gets True and the inverted "off" gets False.
            gc.playerCharacter.TeleportToPosition(new Vector3D(0, 240, 0));
            Run(30);
            Assert.Equal(-512, DoorY(0), 0);      // pressed by the player
            Assert.Equal(0, DoorY(1), 0);

            // Leaving the switch releases it, which should bring both doors back to their starting
            // states within 40 frames.
            gc.playerCharacter.TeleportToPosition(new Vector3D(-600, 240, 0));
            Run(40);
            Assert.Equal(0, DoorY(0), 0);
            Assert.Equal(-512, DoorY(1), 0);
        }

        [Fact]
        public void G16_ConsoleKeysAndOrbCounts()
        {
            // A console without scripts is used; its key makes it a used console on the next load, where only its
            // key-exists script runs.
            var gc = Start("g16_e", Floor
                + "DoorInvisible Position=-100,240,0 DoorId=0\n"
                + "DoorSwitchable Position=-1000,0,0 TriggerGroupName=up\n"
                + "GeneralConsole Position=0,200,0 ProgressKey=gc2 TriggerGroupName=up\n");
            Run(20);
            Run(1, "W");
            Run(5);
            AssertKey("console_gc2");
            // The same level is rewritten with a key-exists script; it is reloaded directly, not
            // through Start, so the stored console_gc2 key stays in the profile.
            EngineRun.WriteLevel("g16_e", "LevelHeaderSp\n" + Floor
                + "DoorInvisible Position=-100,240,0 DoorId=0\n"
                + "DoorSwitchable Position=-1000,0,0 TriggerGroupName=up\n"
                + "GeneralConsole Position=0,200,0 ProgressKey=gc2 TriggerGroupName=up "
                + "OnProgressKeyExistsScriptSourceCode=\"AddGeneralProgressKey(\\\"gc2_replayed\\\")\"\n");
            // With its key present the console loads as used: interacting is expected to run only
            // the key-exists script and fire no group.
            new GameLevelStarter(new PlayerSpawnInfo("g16_e", 0));
            Run(20);
            Run(1, "W");
            Run(30);
            AssertKey("general_gc2_replayed");
            // The door of the reloaded level starts closed at 0 and stays there, showing the
            // console did not fire its group again.
            Assert.Equal(0, DoorY(0), 0);         // not used again

            // CounterGeneralConsole: usable once enough orbs are collected.
            int mark = EngineRun.Output.ToString().Length;
            // Start resets progress, so the orb count is set by hand after the level loads.
            gc = Start("g16_f", Floor
                + "DoorInvisible Position=-100,240,0 DoorId=0\n"
                + "DoorSwitchable Position=-1000,0,0 TriggerGroupName=up\n"
                + "CounterGeneralConsole Position=0,200,0 OrbsNeeded=3 ProgressKey=cc1 TriggerGroupName=up\n");
            // 1 of the 3 orbs needed: using the console should only print a message whose text key
            // contains "_needsorbs".
            ProfileManager.CurrentProfile.OrbsCollected = 1;
            Run(5);
            Run(1, "W");
            Run(5);
            Assert.Contains("_needsorbs", EngineRun.Output.ToString().Substring(mark));
            AssertKey("console_cc1", false);
            Assert.Equal(0, DoorY(0), 0);
            // With 3 orbs the same console works, stores console_cc1 and opens the door.
            ProfileManager.CurrentProfile.OrbsCollected = 3;
            Run(2);
            Run(1, "W");
            Run(30);
            AssertKey("console_cc1");
            Assert.Equal(-512, DoorY(0), 0);

            // LightConsoleSameRoom: its stored key keeps it used on the next load.
            gc = Start("g16_g", Floor
                + "DoorInvisible Position=-100,240,0 DoorId=0\n"
                + "LightConsoleSameRoom Position=0,200,0 ProgressKey=lc1\n");
            Run(20);
            Run(1, "W");
            Run(5);
            AssertKey("console_lc1");
            new GameLevelStarter(new PlayerSpawnInfo("g16_g", 0));
            // Read straight after loading, without frames: the stored console_lc1 key must already
            // mark the console as interacted.
            Assert.True((bool)Field(One<LightConsoleSameRoom>(), "isInteracted"));
        }

        [Fact]
        public void G16_LiftCallingConsoleCallsTheLiftAndASetterTriggerWarpsIt()
        {
            // The lift is far away at x -1000; the calling console at x 0 reaches it through the
            // shared group lift1.
            var gc = Start("g16_h", Floor
                + "DoorInvisible Position=0,240,0 DoorId=0\n"
                + "LiftOld Position=-1000,100,0 TriggerGroupName=lift1\n"
                + "LiftCallingConsole Position=0,220,0 TriggerGroupName=lift1\n");
            var lift = One<LiftOld>();
            Run(20);
            Assert.Equal(100, lift.YPosition, 0);
            Run(1, "W");
            Run(60);
            Assert.True(lift.IsUp);
            // The full travel is 512, from 100 to -412; after 60 frames the lift must have moved
            // at least 100 but not arrived.
            Assert.InRange(lift.YPosition, -412f + 1, 100f - 100);     // on its way up at 200 a second
            // 150 more frames bring it to its upper end at 100 - 512 = -412.
            Run(150);
            Assert.Equal(100 - 512, lift.YPosition, 0);

            // A setter trigger at the spawn puts the lift at its up end at once on the level start.
            gc = Start("g16_i", Floor
                + "DoorInvisible Position=0,240,0 DoorId=0\n"
                + "LiftOld Position=-1000,100,0 TriggerGroupName=lift2\n"
                + "LiftPositionSetterTrigger Position=0,200,0 Scale=2,2 TriggerGroupName=lift2 LiftPositionWarpState=GoUp\n");
            // Checked straight after Start's five frames: the setter trigger places the lift at
            // its up end without travel.
            Assert.Equal(100 - 512, One<LiftOld>().YPosition, 0);
        }

        // ---- G17 moving walls and platforms

        const string Square = "PolygonShape=\"-64,-64;64,-64;64,64;-64,64\"";

        [Fact]
        public void G17_MovingWallsOpenOnTrueAndCloseOnFalse()
        {
            // The player spawns standing on the SwitchFoot, so group w is True from the first
            // frames and both movers open.
            var gc = Start("g17_a", Floor
                + "DoorInvisible Position=0,240,0 DoorId=0\n"
                + "SwitchFoot Position=0,250,0 TriggerGroupName=w\n"
                + "BlackWallPolygonMoving Position=-1000,0,0 " + Square + " TriggerGroupName=w OpenOffsetX=0 OpenOffsetY=-128 MovementSpeed=256\n"
                + "MovingPhysicsRectangle Position=-1500,0,0 TriggerGroupName=w OpenOffset=128 MovementSpeed=256\n");
            var wall = One<BlackWallPolygonMoving>();
            var block = One<MovingPhysicsRectangle>();
            Run(40);                                        // pressed by the player standing on it
            Assert.Equal(-128, wall.YPosition, 0);
            // The wall moves by OpenOffsetY, 0 to -128; the block by OpenOffset along x, -1500 +
            // 128 = -1372.
            Assert.Equal(-1372, block.XPosition, 0);

            gc.playerCharacter.TeleportToPosition(new Vector3D(-600, 240, 0));
            Run(50);                                        // released: False moves them back
            Assert.Equal(0, wall.YPosition, 0);
            Assert.Equal(-1500, block.XPosition, 0);
            Run(60, "A");                                   // the wall, back in place, stops the player walking into it
            // The wall's right edge is -1000 + 64 = -936; after walking left with "A" the body's
            // centre is expected 28 beyond it, at -908.
            Assert.Equal(-1000 + 64 + 28, gc.playerCharacter.MovementBody.PhysicsBody.Position.X, 0);
        }

        [Fact]
        public void G17_MovingWallsTakeTheirEndStateFromTheProgressKey()
        {
            // All three movers wait for general_open with a 512 fade; they differ only in their
            // final state: FadingIn, In and the default.
            string level = Floor
                + "DoorInvisible Position=0,240,0 DoorId=0\n"
                + "BlackWallPolygonMoving Position=-1000,0,0 " + Square + " ProgressKey=general_open FinalFadeState=FadingIn ProgressKeyFadeTime=512\n"
                + "MovingPhysicsRectangle Position=-1500,0,0 ProgressKey=general_open FinalFadeState=In ProgressKeyFadeTime=512 TriggerGroupName=w\n"
                + "MovingPhysicsRectangle Position=-2000,0,0 ProgressKey=general_open ProgressKeyFadeTime=512 TriggerGroupName=w\n"
                + "Script TriggerOnLevelStart=true ScriptSourceCode=true TriggerGroupName=w\n";
            // The key is added while in the level: the walls move to their final state.
            Start("g17_b", level);
            var blocks = SceneManager.GetEntityList().OfType<MovingPhysicsRectangle>().ToList();
            Run(20);
            // blocks[1] is the third mover (file order), the only one opened at start by the
            // level-start script on group w.
            Assert.True(blocks[1].XPosition > -2000 + 20, "the level-start trigger opens the third block: " + blocks[1].XPosition);
            ProfileManager.CurrentProfile.AddGeneralProgressKey("open");
            Run(90);
            Assert.Equal(-488, One<BlackWallPolygonMoving>().XPosition, 0);     // 512 along its open offset
            // FinalFadeState=In moves this block 512 along x, -1500 + 512 = -988.
            Assert.Equal(-988, blocks[0].XPosition, 0);
            Assert.Equal(-2000, blocks[1].XPosition, 0);                         // default final state: back at the start

            // With the key already in the profile, the next load puts them there at once, and triggers no longer move them.
            new GameLevelStarter(new PlayerSpawnInfo("g17_b", 0));
            // The list is read again because the reload made new entities.
            blocks = SceneManager.GetEntityList().OfType<MovingPhysicsRectangle>().ToList();
            Run(1);
            Assert.Equal(-488, One<BlackWallPolygonMoving>().XPosition, 0);
            Assert.Equal(-988, blocks[0].XPosition, 0);
            // The level-start script fires w again on this load, yet the positions stay where the
            // key put them.
            Run(30);
            Assert.Equal(-488, One<BlackWallPolygonMoving>().XPosition, 0);
            Assert.Equal(-988, blocks[0].XPosition, 0);
            Assert.Equal(-2000, blocks[1].XPosition, 0);
        }

        // ---- G18 teleporters

        [Fact]
        public void G18_TeleportMachineMovesThePlayerToItsTargetNodeAndSaves()
        {
            // The target id script is the plain value 2, which picks the TargetNode with Id=2 at x
            // 800 in the same level.
            var gc = Start("g18_a", Floor
                + "DoorInvisible Position=0,240,0 DoorId=0\n"
                + "TeleportMachine Position=0,200,0 TargetLocationIdScriptSourceCode=2 ProgressKey=tp1\n"
                + "TargetNode Position=800,240,0 Id=2\n");
            Run(10);
            Run(1, "W");
            // Two frames suffice: the same-level teleport is expected at once, with the console
            // key and new spawn x saved.
            Run(2);
            Assert.Equal(800, gc.playerCharacter.XPosition, 0);
            Assert.Equal("g18_a", gc.CurrentLevelName);
            AssertKey("console_tp1");
            Assert.Contains("Position.SpawnPositionX=800", SavedProfile());
            Assert.Contains("Progress.console_tp1=", SavedProfile());
        }

        [Fact]
        public void G18_TeleportMachineNeedsPowerAndTakesTheLevelFromItsScript()
        {
            // The destination level, whose door 1 is at x -500, is written first so the teleport
            // can load it.
            EngineRun.WriteLevel("g18_c", "LevelHeaderSp\n" + Floor + "DoorInvisible Position=-500,240,0 DoorId=1\n");
            int mark = EngineRun.Output.ToString().Length;
            var gc = Start("g18_b", Floor
                + "DoorInvisible Position=0,240,0 DoorId=0\n"
                + "TeleportMachine Position=0,200,0 TargetLocationIdScriptSourceCode=1 "
                + "TargetLocationLevelNameScriptSourceCode=\"\\\"g18_c\\\"\" "
                + "HasPowerScriptSourceCode=\"IsGeneralProgressKeyAvailable(\\\"power\\\")\"\n");
            // The level text places no TeleportFx, so the machine is expected to make exactly one.
            var fx = SceneManager.GetEntityList().OfType<TeleportFx>().Single();
            Run(10);
            Run(1, "W");
            Run(10);
            // Without general_power the machine only prints its no-power text key and the level
            // stays g18_b.
            Assert.Contains("\"teleportmachine_nopower\"", EngineRun.Output.ToString().Substring(mark));
            Assert.Equal("g18_b", ScriptFunctions.GameController.CurrentLevelName);
            Run(40);
            // The first draw item's alpha stands for the glow: below 0.02 unpowered, above 0.04
            // once powered.
            Assert.True(fx.TexturedDrawList.Items[0].BlendColor.A < 0.02f, "no power, no glow: " + fx.TexturedDrawList.Items[0].BlendColor.A);

            ProfileManager.CurrentProfile.AddGeneralProgressKey("power");
            // Placed again at the machine, at rest, so the player sinking into the floor over the
            // earlier frames cannot move it out of range.
            Place(gc, 0, 240);
            Run(25);
            Assert.True(fx.TexturedDrawList.Items[0].BlendColor.A > 0.04f, "powered glow: " + fx.TexturedDrawList.Items[0].BlendColor.A);
            Run(1, "W");
            var now = Run(120);
            Assert.Equal("g18_c", now.CurrentLevelName);
            Assert.Equal(-500, now.playerCharacter.XPosition, 0);
        }

        [Fact]
        public void G18_BigTeleporterTakesItsTargetFromTheMapOrItsScripts()
        {
            // The destination holds a big teleporter with DoorId=4 at x 300, and the test expects
            // arrivals to land there.
            const string Destination = "TeleportMachineBig Position=300,100,0 DoorId=4\nTargetNode Position=1200,100,0\n";
            EngineRun.WriteLevel("g18_e", "LevelHeaderSp\n" + Floor + "DoorInvisible Position=-500,240,0 DoorId=0\n" + Destination);
            // Scripted target (no map): the level changes half a second after the key.
            var gc = Start("g18_d", Floor
                + "DoorInvisible Position=0,240,0 DoorId=0\n"
                + "TeleportMachineBig Position=0,100,0 NoMap=true TargetLocationDoorIdScriptSourceCode=4 "
                + "TargetLocationLevelNameScriptSourceCode=\"\\\"g18_e\\\"\"\n");
            // NoMap=true takes the target from the scripts: door 4 of "g18_e", given as a quoted
            // string literal.
            Run(10);
            Run(1, "W");
            // 15 frames after the key the level has not changed yet; the change is expected within
            // the next 120.
            Run(15);
            Assert.Equal("g18_d", ScriptFunctions.GameController.CurrentLevelName);
            var now = Run(120);
            Assert.Equal("g18_e", now.CurrentLevelName);
            Assert.Equal(300, now.playerCharacter.XPosition, 0);     // at the arrival door the big teleporter made

            // Map target: the key opens the PDA map; a click on the teleporter of another (visited) room goes there.
            gc = Start("g18_f", Floor
                + "DoorInvisible Position=0,240,0 DoorId=0\n"
                + "TeleportMachineBig Position=0,100,0 DoorId=9\n");
            // The level key marks g18_e as visited, so the map is expected to list its room and
            // the teleporter in it.
            ProfileManager.CurrentProfile.AddLevelProgressKey("g18_e");
            Run(5);
            Run(1, "W");
            Run(5);
            Assert.True(gc.pdaHud.IsTeleportInteractionEnabled);
            Assert.True(gc.pdaHud.IsMapVisible);
            var room = WorldManager.GetMapDrawList().Single(r => r.RoomKey == "g18_e");
            var target = room.RenderableObjects.OfType<TeleportMachineBig>().Single();
            // The pointer is held over the target for 15 frames so the scrolling map settles, then
            // the same mouse position is sent with MouseLeft.
            string line = PointAt(gc, target, 15);
            EngineRun.Frame(line + " MouseLeft");
            now = Run(120);
            Assert.Equal("g18_e", now.CurrentLevelName);
            Assert.Equal(300, now.playerCharacter.XPosition, 0);
        }

        // ---- G19 collectibles

        [Fact]
        public void G19_OrbAddsItsValueStoresItsKeyShowsTheHudAndSaves()
        {
            int mark = EngineRun.Output.ToString().Length;
            string level = Floor
                + "DoorInvisible Position=-600,240,0 DoorId=0\n"
                + "LightOrbCollectible Position=0,200,0 OrbType=Nine ProgressKey=o1\n";
            var gc = Start("g19_a", level);
            var orb = One<LightOrbCollectible>();
            // OrbType=Nine is expected to make 8 orbiters; the exact type comparison leaves out
            // any subclass of OrbOrbiter.
            Assert.Equal(8, SceneManager.GetEntityList().Count(e => e.GetType() == typeof(OrbOrbiter) && !e.IsRemoved));

            gc.playerCharacter.TeleportToPosition(new Vector3D(0, 240, 0));
            // Start reset the count to 0, so after touching the orb the total is its value, 9; its
            // key is stored with the "console_" prefix.
            Run(2);
            Assert.Equal(9, ProfileManager.CurrentProfile.OrbsCollected);
            AssertKey("console_o1");
            Assert.Contains("OrbsCollected=9", SavedProfile());
            Assert.Contains("Position.SpawnPositionX=0", SavedProfile());
            Assert.Contains("\"item_acquired_orb9\"", EngineRun.Output.ToString().Substring(mark));
            Run(90);
            Assert.True(orb.IsRemoved);                        // shrunk away
            Assert.Equal(9, ProfileManager.CurrentProfile.OrbsCollected);    // counted once

            // Collected orbs are gone from the level on the next load.
            new GameLevelStarter(new PlayerSpawnInfo("g19_a", 0));
            Assert.DoesNotContain(SceneManager.GetEntityList(), e => e is LightOrbCollectible && !e.IsRemoved);
        }

        /// <summary>
        /// Each row gives the entity name, the item name (its key is "item_" plus it), the message
        /// text key or null when none is checked, and whether the pickup must show in the saved
        /// file.
        /// </summary>
        [Theory]
        [InlineData("OxygenTankCollectible", "oxygentank", "item_acquired_oxygentank", true)]
        [InlineData("RadiationProtectionCollectible", "radiationprotection", "item_acquired_radiationprotection", true)]
        [InlineData("TeslaSuitCollectible", "teslasuit", "item_acquired_teslasuit", false)]
        [InlineData("SwappingPowerupCollectible", "swappingpowerup", null, true)]
        [InlineData("MapDeviceCollectible", "mapdevice", "item_acquired_mapdevice", false)]
        public void G19_ItemsStoreTheirItemKeyAndShowTheirMessage(string entity, string item, string message, bool saves)
        {
            int mark = EngineRun.Output.ToString().Length;
            string level = Floor + "DoorInvisible Position=-600,240,0 DoorId=0\n" + entity + " Position=0,220,0\n";
            var gc = Start("g19_" + item, level);
            // Saved before the pickup, so a Progress line in the file afterwards can only come
            // from the pickup's own save.
            ProfileManager.CurrentProfile.SaveAll();
            gc.playerCharacter.TeleportToPosition(new Vector3D(0, 240, 0));
            Run(30);
            AssertKey("item_" + item);
            if (message != null) Assert.Contains("\"" + message, EngineRun.Output.ToString().Substring(mark));
            if (saves) Assert.Contains("Progress.item_" + item + "=", SavedProfile());

            // Held items are not placed again.
            ProfileManager.CurrentProfile.SaveAll();
            // Saved again first so the item key is on disk for every row, then the level is
            // reloaded and the collectible must not be placed.
            new GameLevelStarter(new PlayerSpawnInfo("g19_" + item, 0));
            Assert.DoesNotContain(SceneManager.GetEntityList(), e => e.GetType().Name == entity && !e.IsRemoved);
        }

        [Fact]
        public void G19_SwapperDeviceIsPickedUpAndFiresItsGroup()
        {
            var gc = Start("g19_c", Floor
                + "DoorInvisible Position=-600,240,0 DoorId=0\n"
                + "DoorSwitchable Position=-1000,0,0 TriggerGroupName=got\n"
                + "SwapperDeviceCollectible Position=0,220,0 OnCollectTriggerGroupName=got\n");
            // Checked straight after loading: no live collectible remains, as the comment says.
            Assert.DoesNotContain(SceneManager.GetEntityList(), e => e is SwapperDeviceCollectible && !e.IsRemoved);   // replaced by the device
            gc.playerCharacter.TeleportToPosition(new Vector3D(0, 240, 0));
            Run(30);
            AssertKey("item_swapperdevice");
            Assert.Equal(-512, DoorY(0), 0);
            // The pickup also puts an item in the player's hands.
            Assert.NotNull(gc.playerCharacter.Item);
        }

        // ---- G20 areas

        [Fact]
        public void G20_GravityFlipperFlipsCharactersAndBodiesOnceActivated()
        {
            var gc = Start("g20_a", Floor
                + "DoorInvisible Position=-800,240,0 DoorId=0\n"
                + "GravityFlipperAreaPolygon Position=0,100,0 MakeGravityInverted=true\n"
                + "GravityFlipperAreaPolygon Position=1600,100,0\n"
                + "BoxMetal Position=-1600,100,0\n");
            var box = One<BoxMetal>();
            // The flipper is locked until general_gravityswitchesactivated exists, so standing in
            // it now must not flip.
            Place(gc, 0, 240);
            Run(3);
            Assert.False(gc.playerCharacter.IsFlippedAroundXAxis);     // locked until activated

            // The player goes back to the spawn, outside the area, and re-enters it after the key
            // is added.
            Place(gc, -800, 240);
            Run(3);
            ProfileManager.CurrentProfile.AddGeneralProgressKey("gravityswitchesactivated");
            Place(gc, 0, 240);
            // The box is moved into the inverting area, at x 100, so the test also checks that
            // bodies get reversed gravity.
            box.Position = new Vector3D(100, 100, 0);
            Run(3);
            Assert.True(gc.playerCharacter.IsFlippedAroundXAxis);
            Assert.True(box.PhysicsBody.ReverseGravity);
            float y = gc.playerCharacter.YPosition;
            Run(20);
            // A smaller y is higher, so a drop of more than 100 in y means the flipped player fell
            // upwards.
            Assert.True(gc.playerCharacter.YPosition < y - 100, "the flipped player did not fall upwards: " + gc.playerCharacter.YPosition);

            // An area that does not invert turns a flipped character back.
            Place(gc, 1600, 240);
            Run(3);
            Assert.False(gc.playerCharacter.IsFlippedAroundXAxis);
        }

        [Fact]
        public void G20_TractorBeamCarriesBodiesAlongItAndVortexDoorPullsThem()
        {
            var gc = Start("g20_b", Floor
                + "DoorInvisible Position=-800,240,0 DoorId=0\n"
                + "DoorSwitchable Position=-3000,0,0 TriggerGroupName=entered\n"
                + "TractorBeam Position=0,-400,0 AlwaysActive=true Speed=600 PhysicalizedEnteredTriggerGroup=entered\n"
                + "TractorBeam Position=0,-1200,0 AlwaysActive=true Speed=600 Direction=true\n"
                + "BoxMetal Position=-2000,-400,0\n"
                + "BoxMetal Position=-2200,-400,0\n"
                + "VortexDoor Position=2000,-400,0 Radius=600 Power=1000\n"
                + "BoxMetal Position=2400,-400,0\n");
            var boxes = SceneManager.GetEntityList().OfType<BoxMetal>().ToList();
            // The first box is put into the beam at y -400, the second into the reversed beam at y
            // -1200; the third stays at x 2400, 400 from the vortex door and inside its radius
            // 600.
            boxes[0].Position = new Vector3D(-300, -400, 0);
            boxes[1].Position = new Vector3D(300, -1200, 0);
            Run(60);
            Assert.True(boxes[0].XPosition > -300 + 20, "carried along the beam: " + boxes[0].Position);
            Assert.InRange(boxes[0].YPosition, -450f, -350f);         // held on the beam's line
            Assert.True(boxes[1].XPosition < 300 - 20, "a reversed beam carries the other way: " + boxes[1].Position);
            Assert.Equal(-512, DoorY(0), 0);                          // its enter group fired
            Assert.True(boxes[2].XPosition < 2400 - 20, "pulled towards the vortex door: " + boxes[2].Position);

            // The player in the beam is carried along it too.
            Place(gc, -300, -400);
            Run(60);
            Assert.True(gc.playerCharacter.XPosition > -300 + 100, "the player was not carried: " + gc.playerCharacter.Position);
        }

        [Fact]
        public void G20_LethalAreaKillsAndRestorerAreaPutsBodiesBack()
        {
            var gc = Start("g20_c", Floor
                + "DoorInvisible Position=-800,240,0 DoorId=0\n"
                + "LethalAreaPolygon Position=0,200,0\n"
                + "PhysicalizedRestorerAreaPolygon Position=2000,-400,0 TargetPositionX=-1500 TargetPositionY=-300\n"
                + "BoxMetal Position=-2000,-400,0\n");
            // At spawn x -800 the player is away from the lethal area at x 0.
            Run(3);
            Assert.True(gc.playerCharacter.IsAlive);
            var box = One<BoxMetal>();
            // Inside the restorer area the box is expected to be moved to TargetPosition (-1500,
            // -300) within 3 frames.
            box.Position = new Vector3D(2000, -400, 0);
            Run(3);
            Assert.Equal(-1500, box.XPosition, 0);
            Assert.Equal(-300, box.YPosition, 0);

            // x 0 is inside the lethal area.
            Place(gc, 0, 240);
            Run(3);
            Assert.False(gc.playerCharacter.IsAlive);

            // KillPlayerWhenInside=false: the area kills whoever is outside it.
            gc = Start("g20_d", Floor
                + "DoorInvisible Position=-800,240,0 DoorId=0\n"
                + "LethalAreaPolygon Position=-800,200,0 KillPlayerWhenInside=false\n");
            // Here the area surrounds the spawn, so the player lives at spawn and dies once placed
            // at x 600, outside it.
            Run(3);
            Assert.True(gc.playerCharacter.IsAlive);
            Place(gc, 600, 240);
            Run(3);
            Assert.False(gc.playerCharacter.IsAlive);
        }

        [Fact]
        public void G20_ObstacleAreaGivesTheMapItsDescription()
        {
            Start("g20_e", Floor
                + "DoorInvisible Position=-800,240,0 DoorId=0\n"
                + "ObstacleAreaPolygon Position=0,0,0 AreaType=Radiation\n"
                + "ObstacleAreaPolygon Position=2000,0,0 AreaType=Vacuum IsVisibleProgressKey=general_seen\n");
            Assert.DoesNotContain(SceneManager.GetEntityList(), e => e is ObstacleAreaPolygon && !e.IsRemoved);  // map data only
            // The room's index in the map draw list is the id GetOverlappedItem takes.
            int id = WorldManager.GetMapDrawList().FindIndex(r => r.RoomKey == "g20_e");
            var room = WorldManager.GetMapDrawList()[id];
            Assert.Equal(2, room.Obstacles.Count);
            string description;
            // A point at the centre of each obstacle's map polygon picks that obstacle and returns
            // its description text key.
            MapRenderer.GetOverlappedItem(Centre(room.Obstacles[0].PolyMapCollision), id, false, out description);
            Assert.Equal("obstacle_description_radiation", description);
            MapRenderer.GetOverlappedItem(Centre(room.Obstacles[1].PolyMapCollision), id, false, out description);
            Assert.Null(description);                                  // hidden until its key exists
            ProfileManager.CurrentProfile.AddGeneralProgressKey("seen");
            MapRenderer.GetOverlappedItem(Centre(room.Obstacles[1].PolyMapCollision), id, false, out description);
            Assert.Equal("obstacle_description_vacuum", description);
        }

        /// <summary>
        /// Averages the vertices; for a rectangle this is its centre. It is not the area centroid
        /// of an uneven polygon.
        /// </summary>
        static Vector2D Centre(Vector2D[] poly)
        {
            var sum = new Vector2D(0, 0);
            foreach (var v in poly) sum += v;
            return sum / poly.Length;
        }

        [Fact]
        public void G20_TimeSpeedModifierSlowsTheGameNearItAndEnvironmentAreasSetTheReverb()
        {
            var gc = Start("g20_f", Floor
                + "DoorInvisible Position=0,240,0 DoorId=0\n"
                + "TimeSpeedModifier Position=0,240,0 TargetSpeed=0.25 InnerRadius=200 OuterRadius=600\n"
                + "EnvironmentAreaFactoryHall Position=500,0,0 MinDistance=100 MaxDistance=2000\n"
                + "EnvironmentAreaCustom Position=900,0,0 Key=PipeLarge\n");
            Run(60);
            // The player spawns at the modifier's centre, inside InnerRadius 200, so the game
            // speed is expected to reach TargetSpeed 0.25.
            Assert.Equal(0.25f, GameStateController.GameSpeed, 2);
            // x 2000 is beyond OuterRadius 600, so the speed should return to 1 within 120 frames.
            Place(gc, 2000, 240);
            Run(120);
            Assert.Equal(1f, GameStateController.GameSpeed, 2);

            var areas = SoundManager.Core.EnvironmentAreas;
            // SoundManager.Core.EnvironmentAreas keeps the areas in the order they were created;
            // the factory hall area uses the preset "factoryhall", the custom one its Key.
            Assert.Equal(new[] { "factoryhall", "PipeLarge" }, areas.Select(a => a.Key.Name).ToArray());
            Assert.Equal(new Vector3D(500, 0, 0), areas[0].Value);
            Assert.Equal(areas[1].Key.VoiceWet, gc.VoiceReverbWet);   // the voice follows the last area made
        }

        // ---- G21 PDA and map

        [Fact]
        public void G21_PdaMapOpensWithItsKeyOnceTheMapDeviceIsHeld()
        {
            var gc = Start("g21_a", Floor
                + "DoorInvisible Position=0,240,0 DoorId=0\n"
                + "MapIcon Position=300,0,0 Description=\"fuel cells\"\n");
            // "Z" opens the map only once the map device is held, so 10 frames of it show nothing
            // here.
            Run(10, "Z");
            Assert.False(gc.pdaHud.IsMapVisible);

            ProfileManager.CurrentProfile.AddItemProgressKey("mapdevice");
            int mark = EngineRun.Output.ToString().Length;
            Run(20, "Z");
            Assert.True(gc.pdaHud.IsMapVisible);
            var icon = WorldManager.GetMapDrawList().Single(r => r.RoomKey == "g21_a").RenderableObjects.OfType<MapIcon>().Single();
            // "Z" stays held while pointing, so the map stays open while the icon is hovered.
            PointAt(gc, icon, 20, "Z");
            string shown = EngineRun.Output.ToString().Substring(mark);
            Assert.Contains("\"g21_a\"", shown);                    // the room's name
            Assert.Contains("\"fuel cells\"", shown);               // the hovered icon's description

            // No keys are sent in these frames, which counts as releasing "Z".
            Run(20);
            Assert.False(gc.pdaHud.IsMapVisible);                    // closes when the key is let go
        }

        [Fact]
        public void G21_MapRoomsHoldTheLevelsIconsDoorsWallsAndScreens()
        {
            // g21_c's door leads to door 1 of g21_b, the door of g21_b that names g21_c.
            EngineRun.WriteLevel("g21_c", "LevelHeaderSp\n" + Floor + "DoorCircularSide Position=-400,150,0 DoorId=0 DoorTargetLevelName=g21_b DoorTargetId=1 Face=Right\n");
            int mark = EngineRun.Output.ToString().Length;
            var gc = Start("g21_b", Floor
                + "DoorInvisible Position=0,240,0 DoorId=0\n"
                + "DoorCircularSide Position=400,150,0 DoorId=1 DoorTargetLevelName=g21_c Face=Left\n"
                + "MapIcon Position=300,0,0 Description=icon\n"
                + "MapWallPolygon Position=0,700,0 PolygonShape=\"-100,0;100,0;100,900;-100,900\"\n"
                + "MapScreen Position=-200,100,0\n"
                + "CustomMapScrollBounds Left=-10 Top=-20 Right=30 Bottom=40\n");
            int id = WorldManager.GetMapDrawList().FindIndex(r => r.RoomKey == "g21_b");
            var room = WorldManager.GetMapDrawList()[id];
            // CurrentRoomId is expected to be the room's index in the map draw list.
            Assert.Equal(id, gc.CurrentRoomId);
            Assert.Equal("icon", room.RenderableObjects.OfType<MapIcon>().Single().Description);
            var door = room.RenderableObjects.OfType<DoorMapIcon>().Single(d => d.TargetLevelName == "g21_c");
            Assert.True(door.ShouldBeVisibleOnMap);
            Assert.Equal("map_door_unexplored", door.Description);
            ProfileManager.CurrentProfile.AddLevelProgressKey("g21_c");
            // The door's isExplored field is cleared after the level key is added; the next reads
            // report "explored", so Description follows the profile's level key.
            door.isExplored = false;
            Assert.True(door.ShouldBeVisibleOnMap);
            Assert.Equal("map_door_explored", door.Description);

            // The wall polygon widens the room on the map.
            var wall = Centre(room.Extrapolys.Single().Poly);
            // The wall polygon's centre lies outside the room's own outline, yet the room-name
            // lookup still finds this room there.
            Assert.False(room.IsPointInside(wall));
            int hit;
            Assert.Equal("g21_b", MapRenderer.GetOverlappedRoomName(wall, out hit));
            Assert.Equal(id, hit);

            // The private scroll bounds hold the CustomMapScrollBounds values, while that entity
            // itself does not remain live.
            var bounds = (Bounds)Field(gc.pdaHud, "mapScrollBounds");
            Assert.Equal(new float[] { -10, -20, 30, 40 }, new[] { bounds.Left, bounds.Top, bounds.Right, bounds.Bottom });
            Assert.DoesNotContain(SceneManager.GetEntityList(), e => e is CustomMapScrollBounds && !e.IsRemoved);

            Run(10);
            Assert.Contains("\"map_press\"", EngineRun.Output.ToString().Substring(mark));   // the map screen near the player
        }

        // ---- G22 text logs and terminals

        [Fact]
        public void G22_TextLogTerminalCollectsItsLogAndOpensIt()
        {
            // TextKey=7 gives the story key story_7 and the title text key "7title";
            // AchievementKey=reader names the achievement.
            string level = Floor
                + "DoorInvisible Position=0,240,0 DoorId=0\n"
                + "TextLogTerminal Position=0,200,0 TextLogData.TextKey=7 TextLogData.AchievementKey=reader\n";
            var gc = Start("g22_a", level);
            int mark = EngineRun.Output.ToString().Length;
            Run(5);
            Run(1, "W");
            Run(30);
            AssertKey("story_7");
            string shown = EngineRun.Output.ToString().Substring(mark);
            // Only the last frame's output, from its last "--- frame" marker on, is searched, so
            // the checks see what is shown at the end.
            string last = shown.Substring(shown.LastIndexOf("--- frame", StringComparison.Ordinal));
            // Splitting on the title and subtracting one counts its appearances: once in the list
            // and once as the open log's title.
            Assert.Equal(2, last.Split(new[] { "\"7title\"" }, StringSplitOptions.None).Length - 1);   // in the list, and as the open log's title
            Assert.Contains("\"7\" @", last);                        // the open log's text (text key 7)
            Assert.Contains("reader", shown);                         // the log's achievement

            // An accessed terminal is used up on the next load.
            new GameLevelStarter(new PlayerSpawnInfo("g22_a", 0));
            var terminal = One<TextLogTerminal>();
            // Read straight after the reload: the story key left from the visit marks the terminal
            // as interacted and hides it from the map.
            Assert.True((bool)Field(terminal, "isInteracted"));
            Assert.False(terminal.ShouldBeVisibleOnMap);
        }

        [Fact]
        public void G22_LogsAreListedWithTheLogKeyAndNumberedByTheirGroup()
        {
            // Both terminals auto-assign from start key 100, so the first log read is story_100
            // and the next one story_101.
            string level = Floor
                + "DoorInvisible Position=0,240,0 DoorId=0\n"
                + "DoorSwitchable Position=-1000,0,0 TriggerGroupName=textlog_close\n"
                + "TextLogTerminal Position=0,200,0 TextLogData.AutoAssignTextKey=true TextLogData.AutoAssignStartKey=100\n"
                + "TextLogTerminal Position=2000,200,0 TextLogData.AutoAssignTextKey=true TextLogData.AutoAssignStartKey=100\n";
            // The header line with TextlogCloseTrigger=true makes closing a log fire the group
            // "textlog_close", which opens the door.
            var gc = Start("g22_b", "LevelHeaderSp TextlogCloseTrigger=true\n" + level);
            Run(5);
            Run(1, "W");
            Run(10);
            AssertKey("story_100");
            Run(1, "X");                                               // closes the log
            Run(20);
            Assert.Equal(-512, DoorY(0), 0);                           // the level's "textlog_close" group

            Place(gc, 2000, 240);
            Run(5);
            Run(1, "W");
            Run(10);
            AssertKey("story_101");                                    // the next number of the group
            Run(1, "X");
            Run(10);

            int mark = EngineRun.Output.ToString().Length;
            // x 1000 is away from both terminals, so "X" opens the list of collected logs instead
            // of a single log.
            Place(gc, 1000, 240);
            Run(3);
            Run(1, "X");                                               // the key opens the list of collected logs
            Run(10);
            string shown = EngineRun.Output.ToString().Substring(mark);
            Assert.Contains("\"100title\"", shown);
            Assert.Contains("\"101title\"", shown);
        }

        [Fact]
        public void G22_TerminalScreenShowsTheTextItsScriptsWrite()
        {
            // The screen reacts within ProximityRadius 500; the spawn at x -1000 is outside it.
            var gc = Start("g22_c", Floor
                + "DoorInvisible Position=-1000,240,0 DoorId=0\n"
                + "TerminalScreen Position=0,100,0 ProximityRadius=500 "
                + "SetContentOnLevelStartSourceCode=\"TerminalAddText(-1, -1, 1, \\\"DOORS LOCKED\\\")\" "
                + "SetContentOnProgressChangeSourceCode=\"TerminalClear(); TerminalAddText(-1, -1, 1, \\\"DOORS OPEN\\\")\"\n");
            int mark = EngineRun.Output.ToString().Length;
            Run(20);
            Assert.DoesNotContain("DOORS LOCKED", EngineRun.Output.ToString().Substring(mark));   // too far away

            // x 100 is within 500 of the screen, so its level-start text should now be shown.
            Place(gc, 100, 240);
            Run(20);
            Assert.Contains("\"DOORS LOCKED\"", EngineRun.Output.ToString().Substring(mark));

            mark = EngineRun.Output.ToString().Length;
            // Any progress change runs the second script, which clears the screen and writes the
            // new text.
            ProfileManager.CurrentProfile.AddGeneralProgressKey("doors");
            Run(60);
            string shown = EngineRun.Output.ToString().Substring(mark);
            Assert.Contains("\"DOORS OPEN\"", shown);
            // Only the last frame is checked for the old text, since earlier frames in this output
            // could still show it.
            Assert.DoesNotContain("DOORS LOCKED", shown.Substring(shown.LastIndexOf("--- frame", StringComparison.Ordinal)));
        }
    }
}
