using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using TE;
using Xunit;

namespace TheSwapper.Tests
{
    /// <summary>
    /// The menu jobs G2–G8 run as a person runs them: the game under mono from its start, input typed
    /// a line a frame, the screen, the log and the profile files read back.
    /// </summary>
    public abstract class MenuProcessTests
    {
        protected const string Door = "DoorInvisible DoorId=0 Position=0,0,0\n";

        /// <summary>A saved profile (its .pro, as the game writes it), and the common settings (the nameless
        /// ".ini") naming it the default if asked.</summary>
        protected static void Profile(GameRun game, string name, bool isDefault = false, string pro = "")
        {
            Directory.CreateDirectory(game.Profiles);
            File.WriteAllText(Path.Combine(game.Profiles, name + ".pro"), "Name=" + name + "\n" + pro);
            if (isDefault) File.WriteAllText(Path.Combine(game.Profiles, ".ini"), "DefaultProfileName=" + name + "\n");
        }

        protected static string Read(GameRun game, string file) { return File.ReadAllText(Path.Combine(game.Profiles, file)); }

        /// <summary>Where the output stands after a short pause: texts shown later come after it.</summary>
        protected static int Mark(GameRun game)
        {
            Thread.Sleep(300);
            return game.Output.Length;
        }

        protected static int Shown(GameRun game, string label, int from) { return game.WaitFor("\"" + label + "\" @", from); }

        /// <summary>Waits for the label, then for the screen to settle (GameRun.Settle). The output's length then.</summary>
        protected static int Ready(GameRun game, string label, int from)
        {
            Shown(game, label, from);
            return game.Settle();
        }

        /// <summary>Clicks the first widget with this label in the last frame that showed it (rows of a list).</summary>
        protected static void ClickFirst(GameRun game, string label)
        {
            string output = game.Output;
            int frame = output.LastIndexOf("[screen] --- frame", output.LastIndexOf("\"" + label + "\" @", StringComparison.Ordinal), StringComparison.Ordinal);
            Match m = Regex.Match(output.Substring(frame), "\"" + Regex.Escape(label) + "\" @ \\((-?\\d+), (-?\\d+)\\)");
            ClickAt(game, int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value));
        }

        /// <summary>Clicks the widget whose label starts so, <paramref name="dx"/> window pixels right of its middle (a slider's value).</summary>
        protected static void ClickBeside(GameRun game, string labelStart, int dx)
        {
            MatchCollection found = Regex.Matches(game.Output, "\"" + Regex.Escape(labelStart) + "[^\"]*\" @ \\((-?\\d+), (-?\\d+)\\)");
            Match last = found[found.Count - 1];
            ClickAt(game, int.Parse(last.Groups[1].Value) + dx, int.Parse(last.Groups[2].Value));
        }

        protected static string Invariant(float value) { return value.ToString("R", System.Globalization.CultureInfo.InvariantCulture); }

        protected static void ClickAt(GameRun game, int x, int y)
        {
            game.Send("mouse " + x + " " + y);
            game.Send("mouse " + x + " " + y + " MouseLeft");
            game.Send();
        }

        /// <summary>The texts of the frame printed at this index of the output.</summary>
        protected static string FrameAt(GameRun game, int at)
        {
            string output = game.Output;
            int start = output.LastIndexOf("[screen] --- frame", at, StringComparison.Ordinal);
            int end = output.IndexOf("[screen] --- frame", at, StringComparison.Ordinal);
            return end < 0 ? output.Substring(start) : output.Substring(start, end - start);
        }

        /// <summary>Runs frames until the game ends by itself (it asks for a line each frame).</summary>
        protected static void Ends(GameRun game)
        {
            for (int i = 0; i < 600 && !game.HasExited(0); i++)
            {
                try { game.Send(); } catch (IOException) { }
                Thread.Sleep(10);
            }
            Assert.True(game.HasExited(5), "The game did not end.\n" + game.Output);
        }

        /// <summary>The last text shown that starts so (e.g. "volume: " gives the slider's value).</summary>
        protected static string LastShown(GameRun game, string start)
        {
            MatchCollection found = Regex.Matches(game.Output, "\"" + Regex.Escape(start) + "([^\"]*)\" @");
            return found[found.Count - 1].Groups[1].Value;
        }
    }

    /// <summary>G2, G3, G6: profiles and the pad scheme, from the start.</summary>
    public class MenuProfileTests : MenuProcessTests
    {
        // G2: from the profile list a second profile is created; the game asks whether it becomes the default,
        // and the list comes back with it current and default.
        [Fact]
        public void G2_ProfileListCreatesASecondProfileAndAsksToMakeItDefault()
        {
            using (var game = new GameRun())
            {
                Profile(game, "Alice", isDefault: true);
                game.Start();
                int at = Ready(game, "switchuser", 0);
                game.Click("switchuser");
                at = Ready(game, "profilenew", at);
                game.Click("profilenew");
                at = Ready(game, "typeyourname: [] (focused)", at);
                game.Send("text Bob");
                Shown(game, "ok", Shown(game, "typeyourname: [Bob] (focused)", at));
                game.Click("ok");
                at = Shown(game, "profilesetasdefaulttitle", at);
                game.Click("yes");
                at = Shown(game, "currentlydefault", Shown(game, "profilecheckmarkBob", at));
                Assert.Contains("\"Alice\" @", FrameAt(game, at));
                Assert.Contains("Name=Bob", Read(game, "Bob.pro"));
                Assert.Contains("DefaultProfileName=Bob", Read(game, ".ini"));
                Assert.Equal(0, game.Close());
            }
        }

        // G3: in the profile list one profile is made the default and the other removed (a "no" first, then a
        // "yes"); the next start goes straight to the main menu with the default profile, the removed one gone.
        [Fact]
        public void G3_ProfileListSetsTheDefaultAndRemovesAProfileForTheNextStart()
        {
            using (var game = new GameRun())
            {
                Profile(game, "Alice");
                Profile(game, "Bob");
                game.Start();
                int at = Ready(game, "setasdefault", Shown(game, "chooseuser", 0));
                game.Click("setasdefault"); // Bob's row, the last
                at = Ready(game, "currentlydefault", at);
                ClickFirst(game, "remove"); // Alice's row
                Shown(game, "profilereallyremovetitle", at);
                game.Click("no");
                at = Mark(game);
                Assert.True(File.Exists(Path.Combine(game.Profiles, "Alice.pro")));
                ClickFirst(game, "remove");
                Shown(game, "profilereallyremovetitle", at);
                game.Click("yes");
                at = Ready(game, "profilenew", game.WaitFor("Profile removed: Alice", at));
                Assert.False(File.Exists(Path.Combine(game.Profiles, "Alice.pro")));
                Assert.Contains("DefaultProfileName=Bob", Read(game, ".ini"));
                ClickBeside(game, "Bob", 12); // off the name's middle
                Shown(game, "newgame", at);
                Assert.Equal(0, game.Close());

                int second = game.Output.Length;
                game.Start();
                at = Ready(game, "switchuser", second);
                Assert.DoesNotContain("chooseuser", game.Output.Substring(second, at - second));
                game.Click("switchuser");
                at = Shown(game, "currentlydefault", Shown(game, "profilecheckmarkBob", at));
                Assert.DoesNotContain("Alice", FrameAt(game, at));
                Assert.Equal(0, game.Close());
            }
        }

        // G6: with a pad reported connected the scheme chooser comes before the main menu and sets the
        // profile's scheme (saved when the options are left).
        [Fact]
        public void G6_WithAPadTheSchemeChooserSetsTheProfilesScheme()
        {
            using (var game = new GameRun())
            {
                Profile(game, "Alice", isDefault: true);
                game.Start();
                game.Send("gamepad on");
                int at = Ready(game, "gamepadscheme_ps", Shown(game, "selectgamepadscheme", 0));
                game.Click("gamepadscheme_ps");
                at = Ready(game, "options", at);
                game.Click("options");
                at = Ready(game, "[x] bloom", at);
                game.Click("return");
                Shown(game, "newgame", at);
                Assert.Contains("Pad_Scheme=ps3", Read(game, "Alice.ini"));
                Assert.Equal(0, game.Close());
            }
        }
    }

    /// <summary>G4, G5: options and key bindings, from the start.</summary>
    public class MenuOptionTests : MenuProcessTests
    {
        // G4: the options land in the profile's and the common settings; a new display mode is asked about,
        // taken by the window, kept on "yes"; after a restart the window opens in it and the options show it all.
        [Fact]
        public void G4_OptionsAreSavedAndShownAgainAfterARestart()
        {
            using (var game = new GameRun())
            {
                Profile(game, "Alice", isDefault: true);
                game.Start();
                Ready(game, "options", 0);
                game.Click("options");
                int at = Ready(game, "[x] bloom", 0);
                ClickBeside(game, "volume: ", -100);
                ClickBeside(game, "gamepadsensitivity: ", 100);
                game.Click("[x] subtitles");
                game.Click("[x] bloom");
                game.Click("[x] blur");
                game.Click("[x] vsync");
                game.Click("[ ] fpscap");
                ClickBeside(game, "empty: ", 60);
                game.Click("[ ] fullscreen");
                ClickBeside(game, "resolution: ", 200);
                at = Ready(game, "resolution: 1920x1080", at);
                string volume = LastShown(game, "volume: "), pad = LastShown(game, "gamepadsensitivity: "), cap = LastShown(game, "empty: ");
                Assert.NotEqual("100", volume);
                Assert.NotEqual("15", pad);
                Assert.NotEqual("60", cap);
                game.Click("return");
                Shown(game, "changerestitle", at);
                game.Click("ok");
                at = game.WaitFor("[log] Display mode: 1920x1080 fullscreen", at);
                Shown(game, "changedresoktitle", at);
                game.Click("yes");
                Shown(game, "newgame", at);

                string settings = Read(game, "Alice.ini"), common = Read(game, ".ini");
                Assert.Contains("AudioEffectVolume=" + Invariant(int.Parse(volume) * 0.01f), settings);
                Assert.Contains("Pad_ThumbstickSensitivity=" + Invariant((int.Parse(pad) + 5) / 40f), settings);
                Assert.Contains("SubtitlesEnabled=false", settings);
                Assert.Contains("PostFxBlurQuality=Off", settings);
                Assert.Contains("PostFxBloomQuality=Off", settings);
                Assert.Contains("XResolution=1920", common);
                Assert.Contains("IsFullscreen=true", common);
                Assert.Contains("IsVsyncEnabled=false", common);
                Assert.Contains("ScreenRefreshRateCapEnabled=true", common);
                Assert.Contains("ScreenRefreshRateCap=" + cap, common);
                Assert.Equal(0, game.Close());

                int second = game.Output.Length;
                game.Start();
                game.WaitFor("[log] Display mode: 1920x1080 fullscreen", second);
                Ready(game, "options", second);
                game.Click("options");
                string shown = FrameAt(game, Shown(game, "[ ] bloom", second));
                foreach (string text in new[] { "volume: " + volume, "gamepadsensitivity: " + pad, "[ ] subtitles", "[x] fullscreen",
                    "[ ] vsync", "resolution: 1920x1080", "[x] fpscap", "empty: " + cap, "[ ] blur" })
                    Assert.Contains("\"" + text + "\"", shown);
                Assert.Equal(0, game.Close());
            }
        }

        // G5: a key rebound in the key bindings menu is saved in the profile, and the game's input uses it:
        // in a level with an intro skipper (Escape or Space skip), the old Space no longer skips, the new key does.
        [Fact]
        public void G5_AReboundKeyIsSavedAndDoesItsJobInTheGame()
        {
            using (var game = new GameRun())
            {
                Profile(game, "Alice", isDefault: true);
                game.WriteLevel("intro", "LevelHeaderSp\n" + Door + "HelperFloatingWord Text=IN_INTRO\nIntroSkipper TargetLevelName=hall\n");
                game.WriteLevel("hall", "LevelHeaderSp\n" + Door + "HelperFloatingWord Text=IN_HALL\n");
                game.Start();
                Ready(game, "options", 0);
                game.Click("options");
                int at = Ready(game, "keybindings", Shown(game, "[x] bloom", 0));
                game.Click("keybindings");
                at = Ready(game, "input_space: Space", at);
                game.Click("input_space: Space");
                Shown(game, "bindakey", at);
                game.Send("J");
                at = Shown(game, "input_space: J", at);
                game.Click("return");
                at = Ready(game, "[x] bloom", at);
                game.Click("return");
                at = Ready(game, "newgame", at);
                Assert.Contains("KeySpace=Key.J", Read(game, "Alice.ini"));

                game.Click("newgame");
                Shown(game, "IN_INTRO", at);
                game.Send("Space");
                for (int i = 0; i < 120; i++) { game.Send(); Thread.Sleep(17); }
                Thread.Sleep(1500); // the game may run behind the lines sent
                at = game.Output.Length;
                Assert.DoesNotContain("IN_HALL", game.Output);
                game.Send("J");
                Shown(game, "IN_HALL", at);
                Assert.Equal(0, game.Close());
            }
        }
    }

    /// <summary>G7, G8: the main menu and the pause menu around a level, from the start.</summary>
    public class MenuPlayTests : MenuProcessTests
    {
        // G7: the main menu: continue starts the saved level; new game asks when progress exists ("no" keeps it,
        // "yes" resets it and starts the first level); credits starts its level; the twitter bird and a handle go
        // to the web-link opener; shutdown asks, then the game ends.
        [Fact]
        public void G7_MainMenuContinuesStartsANewGameShowsCreditsOpensLinksAndQuits()
        {
            using (var game = new GameRun())
            {
                Profile(game, "Alice", isDefault: true, pro: "Position.CurrentLevelName=hall\nProgress.level_intro=\nProgress.general_lever=\n");
                game.WriteLevel("intro", "LevelHeaderSp\n" + Door + "HelperFloatingWord Text=IN_INTRO\n");
                game.WriteLevel("hall", "LevelHeaderSp\n" + Door + "HelperFloatingWord Text=IN_HALL\n");
                game.WriteLevel("ending_credits", "LevelHeaderSp\n" + Door + "HelperFloatingWord Text=ROLLING_CREDITS\n");
                game.Start();
                Ready(game, "continue", 0);
                game.Click("continue");
                int at = Shown(game, "IN_HALL", 0);
                ToMainMenu(game, at);
                at = Ready(game, "newgame", at);
                game.Click("newgame");
                Shown(game, "areyousurenewgametitle", at);
                game.Click("no");
                at = Mark(game);
                Assert.Contains("Progress.general_lever=", Read(game, "Alice.pro"));
                game.Click("newgame");
                Shown(game, "areyousurenewgametitle", at);
                game.Click("yes");
                at = Shown(game, "IN_INTRO", at);
                string pro = Read(game, "Alice.pro");
                Assert.Contains("Position.CurrentLevelName=intro", pro);
                Assert.DoesNotContain("general_lever", pro);

                ToMainMenu(game, at);
                at = Ready(game, "credits", at);
                game.Click("credits");
                at = Shown(game, "ROLLING_CREDITS", at);
                ToMainMenu(game, at);
                at = Ready(game, "shutdown", at);
                Assert.Contains("Position.CurrentLevelName=intro", Read(game, "Alice.pro"));

                game.Send("mouse 49 674"); // the bird, at (35, 485) of the menu plane
                for (int i = 0; i < 30; i++) game.Send();
                game.Send("mouse 49 674 MouseLeft");
                at = game.WaitFor("[log] Web browser: https://twitter.com/game_account", at);
                game.Settle(); // the handles slide in
                game.Click("\\u000C@developer_one");
                at = game.WaitFor("[log] Web browser: https://twitter.com/developer_one", at);
                Assert.Contains("Web browser: https://twitter.com/developer_one", Read(game, "log.txt"));

                game.Click("shutdown");
                Shown(game, "areyousureexittitle", at);
                game.Click("yes");
                Ends(game);
            }
        }

        // G7: started with `-festival`, the main menu left idle for ten seconds starts the attract-mode level (its
        // cutscene asks for Space), and Space goes back to the main menu; started without it, the idle menu stays.
        [Fact]
        public void G7_FestivalSwitchMakesTheIdleMainMenuStartTheAttractMode()
        {
            using (var game = new GameRun())
            {
                Profile(game, "Alice", isDefault: true);
                game.WriteLevel("attractmode0", "LevelHeaderSp\nCutsceneAttractMode TargetLevelName=attractmode0 EndPosition=1000000\n");
                game.Start();
                int at = Ready(game, "options", 0);
                for (int i = 0; i < 660; i++) game.Send();
                game.Click("options");
                int options = Shown(game, "[x] bloom", at);
                Assert.DoesNotContain("PRESS SPACE", game.Output.Substring(at, options - at));
                Assert.Equal(0, game.Close());

                at = game.Output.Length;
                game.Start("-festival");
                at = Shown(game, "PRESS SPACE", Ready(game, "newgame", at));
                game.Send("Space");
                Shown(game, "newgame", at);
                Assert.DoesNotContain("Unknown command line argument", game.Output);
                Assert.Equal(0, game.Close());
            }
        }

        /// <summary>Pauses the level (P) and picks the pause menu's "gotomenu".</summary>
        protected static void ToMainMenu(GameRun game, int from)
        {
            game.Send("P");
            Ready(game, "gotomenu", from);
            game.Click("gotomenu");
        }

        // G8: the pause menu over a running level: continue goes back to it, restart reloads it, options come back
        // to the pause menu, the main menu leaves the level, and quit saves and ends the game.
        [Fact]
        public void G8_PauseMenuContinuesRestartsVisitsOptionsLeavesAndQuits()
        {
            using (var game = new GameRun())
            {
                Profile(game, "Alice", isDefault: true);
                game.WriteLevel("intro", "LevelHeaderSp\n" + Door + "HelperFloatingWord Text=IN_INTRO VisibleDistance=-1\n");
                game.Start();
                Ready(game, "newgame", 0);
                game.Click("newgame");
                int at = Shown(game, "IN_INTRO", 0);
                foreach (string button in new[] { "continue", "restart" })
                {
                    game.Send("P");
                    at = Ready(game, "quitgame", at);
                    game.Click(button);
                    at = Shown(game, "IN_INTRO", at);
                }
                game.Send("P");
                at = Ready(game, "quitgame", at);
                game.Click("options");
                at = Ready(game, "[x] bloom", at);
                game.Click("return");
                at = Ready(game, "quitgame", at);
                game.Click("gotomenu");
                at = Ready(game, "continue", at);
                game.Click("continue");
                at = Shown(game, "IN_INTRO", at);
                File.Delete(Path.Combine(game.Profiles, "Alice.pro"));
                game.Send("P");
                at = Ready(game, "quitgame", at);
                game.Click("quitgame");
                Shown(game, "areyousureexittitle", at);
                game.Click("yes");
                Ends(game);
                Assert.Contains("Progress.level_intro=", Read(game, "Alice.pro"));
            }
        }
    }

    /// <summary>
    /// The rules the menu jobs rest on, run in the tests' own process (EngineRun): the game's menus and levels
    /// made as the game makes them, frames stepped with input lines, the screen read from the output.
    /// </summary>
    [Collection("Engine")]
    public class MenuRuleTests
    {
        const string Door = "DoorInvisible DoorId=0 Position=0,0,0\n";

        static System.Text.StringBuilder Out { get { return EngineRun.Output.GetStringBuilder(); } }

        static int Mark() { return Out.Length; }

        static string After(int from) { return Out.ToString(from, Out.Length - from); }

        /// <summary>Steps frames until the output from <paramref name="from"/> on shows the text; its index.</summary>
        static int Until(string text, int from, int frames = 2000)
        {
            for (int i = 0; i <= frames; i++)
            {
                int at = After(from).IndexOf(text, StringComparison.Ordinal);
                if (at >= 0) return from + at;
                EngineRun.Frame();
            }
            throw new Xunit.Sdk.XunitException("Not shown in " + frames + " frames: " + text + "\n" + After(Math.Max(0, Out.Length - 6000)));
        }

        static int Shown(string label, int from) { return Until("\"" + label + "\" @", from); }

        /// <summary>Waits for the label and for the menu's camera to settle; the output's length then.</summary>
        static int Ready(string label, int from)
        {
            Shown(label, from);
            EngineRun.Frames(70);
            return Mark();
        }

        /// <summary>Moves the mouse onto the last printed widget with this label (plus dx pixels) and clicks.</summary>
        static void Click(string label, int dx = 0)
        {
            string recent = After(Math.Max(0, Out.Length - 40000));
            MatchCollection found = Regex.Matches(recent, "\"" + Regex.Escape(label) + "\" @ \\((-?\\d+), (-?\\d+)\\)");
            Assert.True(found.Count > 0, "No widget shown: " + label);
            Match last = found[found.Count - 1];
            string at = (int.Parse(last.Groups[1].Value) + dx) + " " + last.Groups[2].Value;
            EngineRun.Frame("mouse " + at);
            EngineRun.Frame("mouse " + at + " MouseLeft");
            EngineRun.Frame();
        }

        /// <summary>The texts of the last frame printed.</summary>
        static string LastFrame()
        {
            string recent = After(Math.Max(0, Out.Length - 40000));
            return recent.Substring(recent.LastIndexOf("[screen] --- frame", StringComparison.Ordinal));
        }

        /// <summary>The last printed label that starts so (a slider's full label).</summary>
        static string Label(string start)
        {
            MatchCollection found = Regex.Matches(After(Math.Max(0, Out.Length - 40000)), "\"(" + Regex.Escape(start) + "[^\"]*)\" @");
            return found[found.Count - 1].Groups[1].Value;
        }

        /// <summary>Shows a menu as the game's menus do (BeforeMenuChange): a fresh scene, then the menu.</summary>
        static int Open(Action make)
        {
            GameStateController.StopCurrentFrameUpdate();
            SceneManager.RemoveScene(SceneManager.CurrentScene);
            var scene = new Scene(new CullingSystemBruteForce());
            SceneManager.AddScene(scene);
            SceneManager.CurrentScene = scene;
            int from = Mark();
            make();
            return from;
        }

        /// <summary>A new profile of this test's own, made current; removed again by <see cref="Drop"/>.</summary>
        static Profile UseProfile(string name)
        {
            EngineRun.Start();
            EngineRun.Frame("gamepad off");
            if (ProfileManager.ProfilesNamePath.ContainsKey(name)) ProfileManager.RemoveProfile(name);
            ProfileManager.AddProfile(name);
            ProfileManager.SetCurrentProfile(name);
            return ProfileManager.CurrentProfile;
        }

        /// <summary>Removes the test's profile and puts the pointer back in the middle of the window, where it starts.</summary>
        static void Drop(string name)
        {
            if (ProfileManager.ProfilesNamePath.ContainsKey(name)) ProfileManager.RemoveProfile(name);
            EngineRun.Frame("mouse " + Globals.window.width / 2 + " " + Globals.window.height / 2);
            EngineRun.Frame();
        }

        // G2 rules: an empty name cannot be confirmed, and a digit is typed into the name, not taken as a key; a name
        // shorter than three letters, one the path sanitiser does not allow and one already taken (in any case) are
        // each refused with a message, nothing added.
        [Fact]
        public void G2_ProfileNamesEmptyShortNotAllowedOrTakenAreRefused()
        {
            UseProfile("Taken");
            try
            {
                int at = Open(() => new MenuNewProfileGameStart(true));
                at = Ready("typeyourname: [] (focused)", at);
                Assert.Contains("\"ok (disabled)\"", LastFrame());
                EngineRun.Frame("Enter"); // the OK shortcut
                EngineRun.Frame("text A");
                EngineRun.Frame("1 text 1"); // a digit typed into the name
                EngineRun.Frames(5);
                Assert.DoesNotContain("title\" @", After(at));
                EngineRun.Frame("Enter");
                at = Shown("profiletooshorttitle", at);
                EngineRun.Frame();
                EngineRun.Frame("Enter");
                EngineRun.Frames(2);
                foreach (char c in "A1") { EngineRun.Frame("Backspace"); EngineRun.Frame(); }
                at = Shown("typeyourname: [] (focused)", at);

                foreach (var name in new[] { new[] { "Al", "profiletooshorttitle" }, new[] { "A/b", "notallowedtitle" },
                    new[] { "TAKEN", "profilenotavailabletitle" } })
                {
                    EngineRun.Frame("text " + name[0]);
                    EngineRun.Frames(2);
                    Click("ok");
                    at = Shown(name[1], at);
                    EngineRun.Frame("Enter");
                    EngineRun.Frames(2);
                    foreach (char c in name[0]) { EngineRun.Frame("Backspace"); EngineRun.Frame(); }
                    at = Shown("typeyourname: [] (focused)", at);
                }
                Assert.Equal(new[] { "Taken" }, ProfileManager.ProfilesNamePath.Keys
                    .Where(k => string.Equals(k, "taken", StringComparison.OrdinalIgnoreCase) || k == "Al" || k == "A/b"));
            }
            finally { Drop("Taken"); }
        }

        // G4 rules: a new display mode is put on the window at once and asked about with a timed question;
        // a "no", and the question running out, both put the old mode back and reopen the options.
        [Fact]
        public void G4_ANewDisplayModeIsRevertedOnNoAndWhenTheQuestionTimesOut()
        {
            UseProfile("Revert");
            try
            {
                int width = Globals.window.width, height = Globals.window.height;
                CommonSettingsProfile common = ProfileManager.CommonSettingsProfile;
                Assert.Equal(width, common.XResolution);
                int at = Open(() => new MenuOptions());
                foreach (bool timeout in new[] { false, true })
                {
                    at = Ready("[x] bloom", at);
                    string old = Label("resolution: ");
                    Click(old, 200);
                    at = Ready("resolution: 1920x1080", at);
                    Click("return");
                    at = Shown("changerestitle", at);
                    EngineRun.Frame("Enter");
                    at = Shown("changedresoktitle", at);
                    Assert.Equal(1920, Globals.window.width);
                    Assert.Equal(1920, common.XResolution);
                    if (timeout) EngineRun.Frames(20 * 60);
                    else EngineRun.Frame("Escape");
                    at = Shown(old, at);
                    Assert.Equal(width, Globals.window.width);
                    Assert.Equal(height, Globals.window.height);
                    Assert.Equal(width, common.XResolution);
                    Assert.Contains("XResolution=" + width, File.ReadAllText(ProfileManager.GetSettingsFullFilename("")));
                }
            }
            finally { Drop("Revert"); }
        }

        // G5 rules: a key taken by another action leaves that action unbound and the bindings cannot be left
        // so; reset asks, keeps the fields on "no" and puts the defaults back on "yes"; return stores them.
        [Fact]
        public void G5_KeyBindingsRefuseUnboundActionsAndResetToTheDefaults()
        {
            Profile profile = UseProfile("Keys");
            try
            {
                int at = Open(() => new MenuOptions());
                at = Ready("keybindings", at);
                Click("keybindings");
                at = Ready("input_space: Space", at);
                foreach (string field in new[] { "input_space: Space", "input_w: W" })
                {
                    Click(field);
                    at = Shown("bindakey", at);
                    EngineRun.Frame("K");
                    at = Shown(field.Substring(0, field.IndexOf(':')) + ": K", at);
                }
                Assert.Contains("\"input_space: -\"", LastFrame());
                Click("return");
                at = Shown("unbindedkeys", at);
                Assert.Equal(new KeyOrButton(Key.Space), profile.KeySpace);
                EngineRun.Frame("Enter");

                foreach (string answer in new[] { "Escape", "Enter" })
                {
                    EngineRun.Frames(3);
                    at = Mark();
                    Click("resettodefaults");
                    at = Shown("areyousureresettitle", at);
                    EngineRun.Frame(answer);
                    EngineRun.Frames(3);
                    Assert.Contains(answer == "Escape" ? "\"input_w: K\"" : "\"input_w: W\"", LastFrame());
                }
                Assert.Contains("\"input_space: Space\"", LastFrame());

                Click("input_e: E");
                at = Shown("bindakey", at);
                EngineRun.Frame("J");
                Shown("input_e: J", at);
                Click("return");
                Ready("[x] bloom", at);
                Assert.Equal(new KeyOrButton(Key.J), profile.KeyE);
                Assert.Equal(new KeyOrButton(Key.Space), profile.KeySpace);
                Assert.Equal(new KeyOrButton(Key.W), profile.KeyW);
            }
            finally { Drop("Keys"); }
        }

        // G8 rules: restart (a new scene of the level) and the main menu drop the progress not saved, and the main
        // menu saves the profile; quit cancelled at its question keeps that progress.
        [Fact]
        public void G8_PauseRestartAndMainMenuDropUnsavedProgress()
        {
            Profile profile = UseProfile("Pause");
            try
            {
                EngineRun.WriteLevel("pause_room", "LevelHeaderSp\n" + Door + "HelperFloatingWord Text=PAUSE_ROOM VisibleDistance=-1\n");
                int at = Mark();
                new GameLevelStarter(new PlayerSpawnInfo("pause_room", 0));
                at = Shown("PAUSE_ROOM", at);
                Scene level = SceneManager.CurrentScene;
                profile.AddGeneralProgressKey("lever");

                EngineRun.Frame("P");
                at = Ready("quitgame", at);
                Click("quitgame");
                at = Ready("areyousureexittitle", at);
                Click("no");
                Click("continue");
                at = Shown("PAUSE_ROOM", at);
                Assert.True(profile.IsGeneralProgressKeyAvailable("lever"));

                foreach (string button in new[] { "restart", "gotomenu" })
                {
                    EngineRun.Frames(10);
                    EngineRun.Frame("P");
                    at = Ready("quitgame", at);
                    Click(button);
                    if (button == "restart")
                    {
                        at = Shown("PAUSE_ROOM", at);
                        Assert.NotSame(level, SceneManager.CurrentScene);
                        Assert.False(profile.IsGeneralProgressKeyAvailable("lever"));
                        profile.AddGeneralProgressKey("lever");
                    }
                }
                Assert.False(profile.IsGeneralProgressKeyAvailable("lever"));
                Shown("newgame", at);
                string saved = File.ReadAllText(ProfileManager.GetProfileFullFilename("Pause"));
                Assert.Contains("Progress.level_pause_room=", saved);
                Assert.DoesNotContain("lever", saved);
            }
            finally { Drop("Pause"); }
        }

        // G9: a game ender reached in a level shows the end screens (statistics, then the closing paragraph),
        // marks the game finished, and returns to the main menu, which then offers no "continue".
        [Fact]
        public void G9_GameEnderShowsTheEndScreensMarksTheGameFinishedAndReturnsToTheMainMenu()
        {
            Profile profile = UseProfile("Ender");
            try
            {
                EngineRun.WriteLevel("finale", "LevelHeaderSp\n" + Door + "GameEnder Position=0,0,0 Scale=20,20\n");
                int at = Mark();
                new GameLevelStarter(new PlayerSpawnInfo("finale", 0));
                Ready("end_gotomenu", at);
                Assert.Contains("\"end_idied0end_times\"", LastFrame());
                Assert.True(profile.IsLevelReached("FINISHED"));
                Click("end_gotomenu");
                at = Ready("ok", Shown("end_paragraph", at));
                Click("ok");
                Ready("newgame", at);
                Assert.DoesNotContain("\"continue\"", LastFrame());
            }
            finally { Drop("Ender"); }
        }
    }
}
