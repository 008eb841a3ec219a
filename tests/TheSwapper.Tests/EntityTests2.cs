using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AdvanceMath;
using TE;
using Xunit;

namespace TheSwapper.Tests
{
    /// <summary>
    /// Level entities, part 2 (G23–G30): each test writes a small level, starts it as a new game does
    /// (progress reset, world read, GameLevelStarter) and steps frames in-process. Results are read where the
    /// game reads them back: texts on the screen output, sound players, the camera, progress keys, the log.
    /// </summary>
    [Collection("Engine")]
    public class EntityTests2
    {
        const string Spawn = "LevelHeaderSp\nDoorInvisible Position=0,0,0 DoorId=0\nBlackWall Position=0,150,0 Scale=40,1\n";

        static GameControllerSingleplayer Start(string level, string text, int frames = 5, bool newGame = true)
        {
            EngineRun.Start();
            if (ProfileManager.CurrentProfile == null || ProfileManager.CurrentProfile.Name != "EntityTests2")
            {
                if (ProfileManager.IsProfileNameAvailable("EntityTests2")) ProfileManager.AddProfile("EntityTests2");
                ProfileManager.SetCurrentProfile("EntityTests2");
            }
            if (newGame) ProfileManager.CurrentProfile.ResetProgress();
            EngineRun.WriteLevel(level, Spawn + text);
            WorldManager.Init();
            new GameLevelStarter(new PlayerSpawnInfo(level, 0));
            EngineRun.Frames(frames);
            return (GameControllerSingleplayer)ScriptFunctions.GameController;
        }

        /// <summary>Writes Data/subtitles.txt; the game reads it on its first use, so that reading is made to happen again.</summary>
        static void Subtitles(string text)
        {
            File.WriteAllText(FileHandling.PathData + "subtitles.txt", text);
            typeof(VoiceoverSubtitleManager).GetField("subtitlesByKey", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }

        static void Animation(string name, string text)
        {
            Directory.CreateDirectory(FileHandling.PathData + "Animations");
            File.WriteAllText(FileHandling.PathData + "Animations/" + name + ".anim", text);
        }

        static T One<T>() where T : Entity { return SceneManager.GetEntityList().OfType<T>().First(e => !e.IsRemoved); }

        static int Mark { get { return EngineRun.Output.ToString().Length; } }

        static string Since(int mark) { return EngineRun.Output.ToString().Substring(mark); }

        static ISoundPlayer Playing(string sound)
        {
            return SoundManager.Core.SoundPlayers.FirstOrDefault(p => p.Sound.AudioAssetName == sound && p.IsPlaying && !p.IsRemoved);
        }

        static Profile Profile { get { return ProfileManager.CurrentProfile; } }

        // ---------------------------------------------------------------- G23 voice-over

        // G23: a trigger queues a voice-over; the HUD shows its subtitles in turn, plays its sound and keeps its
        // state and end key in the profile.
        [Fact]
        public void G23_VoiceoverTriggerShowsItsSubtitlesPlaysItsSoundAndStoresItsKeys()
        {
            Subtitles("[t2_vo_a]\n0|Can you hear me?\n2|Stay where you are.\n4.9|\n");
            int m = Mark;
            Start("t2_vo", "VoiceoverTrigger SubtitleKey=t2_vo_a ProgressKey=t2_vo_a_started ProgressKeyAddedWhenEnds=t2_vo_a_done IsTriggeredOnLevelStart=true\n", 10);

            Assert.Contains("\"Can you hear me?\" @ (640, 580)", Since(m));
            Assert.DoesNotContain("Stay where you are.", Since(m));
            Assert.NotNull(Playing("t2_vo_a"));
            Assert.True(Profile.IsGeneralProgressKeyAvailable("t2_vo_a_started"));
            Assert.Equal("t2_vo_a", Profile.GetValueProgressKey("subtitle_key"));

            EngineRun.Frames(300);
            Assert.Contains("\"Stay where you are.\" @ (640, 580)", Since(m));
            Assert.True(Profile.IsGeneralProgressKeyAvailable("t2_vo_a_done"));
            Assert.Equal("", Profile.GetValueProgressKey("subtitle_key"));
        }

        // The queue: a second voice-over waits for the first and one second more, and the queue is kept in the
        // profile. A level started again resumes the clip that was playing where it was, and a trigger whose start
        // key exists is gone.
        [Fact]
        public void G23_VoiceoversQueueResumeAfterALevelStartAndPlayOncePerProfile()
        {
            Subtitles("[t2_q_a]\n0|First clip starts.\n2|First clip goes on.\n4.9|\n[t2_q_b]\n0|Second clip.\n4.9|\n");
            int m = Mark;
            Start("t2_voq", "VoiceoverTrigger SubtitleKey=t2_q_a ProgressKey=t2_q_a_started IsTriggeredOnLevelStart=true\n"
                + "VoiceoverTrigger SubtitleKey=t2_q_b IsTriggeredOnLevelStart=true RemoveAfterTriggered=false\n", 10);
            Assert.Equal(1, Profile.GetValueProgressKeyInt("subtitle_queue_length"));
            Assert.Equal("t2_q_b", Profile.GetValueProgressKey("subtitle_key0"));
            Assert.Null(Playing("t2_q_b"));

            EngineRun.Frames(150);
            m = Mark;
            Start("t2_voq", "VoiceoverTrigger SubtitleKey=t2_q_a ProgressKey=t2_q_a_started IsTriggeredOnLevelStart=true\n", 20, newGame: false);
            Assert.Contains("\"First clip goes on.\"", Since(m));
            Assert.DoesNotContain("First clip starts.", Since(m));
            Assert.DoesNotContain(SceneManager.GetEntityList().OfType<VoiceoverTrigger>(), t => !t.IsRemoved);

            m = Mark;
            Start("t2_voq", "VoiceoverTrigger SubtitleKey=t2_q_a ProgressKey=t2_q_a_started IsTriggeredOnLevelStart=true\n"
                + "VoiceoverTrigger SubtitleKey=t2_q_b IsTriggeredOnLevelStart=true\n", 10);
            EngineRun.Frames(300);
            Assert.DoesNotContain("Second clip.", Since(m));
            EngineRun.Frames(70);
            Assert.Contains("\"Second clip.\"", Since(m));
            Assert.NotNull(Playing("t2_q_b"));
        }

        // What keeps a subtitle off the screen: a script saying no, a key without subtitle data (its sound still
        // plays, and its end lets the queue go on), subtitles turned off in the profile; and a voice-over waiting for its progress key.
        [Fact]
        public void G23_VoiceoverGates()
        {
            Subtitles("[t2_g_a]\n0|Scripted clip.\n4.9|\n[t2_g_b]\n0|Subtitled clip.\n4.9|\n[t2_g_c]\n0|Keyed clip.\n4.9|\n");
            int m = Mark;
            Start("t2_vog", "VoiceoverTrigger SubtitleKey=t2_g_a IsTriggeredOnLevelStart=true IsActuallyTriggeredScript=?false\n", 30);
            Assert.DoesNotContain("Scripted clip.", Since(m));
            Assert.Null(Playing("t2_g_a"));

            m = Mark;
            Start("t2_vog", "VoiceoverTrigger SubtitleKey=t2_g_nodata ProgressKeyAddedWhenEnds=t2_nd_done IsTriggeredOnLevelStart=true\n"
                + "VoiceoverTrigger SubtitleKey=t2_g_a IsTriggeredOnLevelStart=true\n", 30);
            Assert.NotNull(Playing("t2_g_nodata"));
            Assert.DoesNotContain("\" @ (640, 580)", Since(m));
            EngineRun.Frames(360);                                  // its sound ends: its end key, then the queued clip
            Assert.True(Profile.IsGeneralProgressKeyAvailable("t2_nd_done"));
            Assert.Contains("\"Scripted clip.\"", Since(m));

            Profile.SubtitlesEnabled = false;
            try
            {
                m = Mark;
                Start("t2_vog", "VoiceoverTrigger SubtitleKey=t2_g_b IsTriggeredOnLevelStart=true\n", 30);
                Assert.NotNull(Playing("t2_g_b"));
                Assert.DoesNotContain("Subtitled clip.", Since(m));
            }
            finally { Profile.SubtitlesEnabled = true; }

            m = Mark;
            Start("t2_vog", "VoiceoverTrigger SubtitleKey=t2_g_c TriggingProgressKey=general_t2_go\n", 30);
            Assert.DoesNotContain("Keyed clip.", Since(m));
            Profile.AddGeneralProgressKey("t2_go");
            EngineRun.Frames(10);
            Assert.Contains("\"Keyed clip.\"", Since(m));
        }

        // ---------------------------------------------------------------- G24 HUDs and hints

        // G24: the hints show their texts (a word not beyond its visible distance), the use indicator shows near a
        // console, and the oxygen HUD shows when the player is short of air.
        [Fact]
        public void G24_HudsAndHintsShowTheirTextsWhenTheirConditionsHold()
        {
            int m = Mark;
            var gc = Start("t2_hud", "PressKeyIndicator KeyToPressToFade=Q ProgressKey=t2_pressed_q Position=0,-200,0\n"
                + "HelperFloatingWord Text=\"Jump over\" VisibleDistance=-1 Position=300,-300,0\n"
                + "HelperFloatingWord Text=Far VisibleDistance=100 Position=3000,-300,0\n"
                + "GeneralConsole Position=0,0,0 ProgressKey=t2_c1\n", 30);
            string shown = Since(m);
            Assert.Contains("\"Q\" @ (0, -226)", shown);
            Assert.Contains("\"Jump over\" @ (300, -300)", shown);
            Assert.DoesNotContain("\"Far\"", shown);
            Assert.Contains("\"generalconsole_press\" @ (640, 672)", shown);
            Assert.DoesNotContain("oxygen_damage", shown);

            m = Mark;
            gc.playerCharacter.TakeAreaDamage(ObstacleAreaPolygonType.Vacuum, 7.5f);
            EngineRun.Frames(10);
            Assert.Contains("\"oxygen_damage\" @ (1225, 55)", Since(m));
        }

        // The conditions: a press-key hint adds its key and goes on the key press, and is not made again once its
        // key exists (nor a move-mouse hint); a word's script sets its text on progress changes; the radiation HUD
        // shows while damage is taken and goes when it heals; the use indicator goes when the player leaves the
        // console; the fader darkens the screen at a level's start and clears it.
        [Fact]
        public void G24_HintAndHudConditions()
        {
            var gc = Start("t2_hud2", "PressKeyIndicator KeyToPressToFade=Q ProgressKey=t2_q Position=0,-200,0\n"
                + "HelperFloatingWord Text=Before VisibleDistance=-1 Position=300,-300,0 DynamicTextScript=\"?IsGeneralProgressKeyAvailable(\\\"t2_q\\\")\"\n"
                + "GeneralConsole Position=0,0,0 ProgressKey=t2_c2\n", 1);
            Assert.True(GraphicsManager.Renderer.FadeToBlackValue > 0.5f);
            EngineRun.Frames(120);
            Assert.Equal(0f, GraphicsManager.Renderer.FadeToBlackValue);

            int m = Mark;
            EngineRun.Frame("Q");
            EngineRun.Frames(90);
            string after = Since(m);
            Assert.True(Profile.IsGeneralProgressKeyAvailable("t2_q"));
            Assert.Contains("\"True\" @ (300, -300)", after);
            Assert.DoesNotContain("\"Q\"", after.Substring(after.LastIndexOf("--- frame", StringComparison.Ordinal)));

            m = Mark;
            gc.playerCharacter.TakeAreaDamage(ObstacleAreaPolygonType.Radiation, 20f);
            EngineRun.Frames(10);
            Assert.Contains("\"radiation_damage\"", Since(m));
            m = Mark;
            gc.playerCharacter.TeleportToPosition(new Vector3D(1500, 0, 0));
            EngineRun.Frames(240);
            string later = Since(m);
            later = later.Substring(later.LastIndexOf("--- frame", StringComparison.Ordinal));
            Assert.DoesNotContain("radiation_damage", later);
            Assert.DoesNotContain("generalconsole_press", later);

            m = Mark;
            Start("t2_hud2", "PressKeyIndicator KeyToPressToFade=Q ProgressKey=t2_q Position=0,-200,0\n"
                + "MoveMouseIndicator ProgressKey=t2_q Position=0,-400,0\n", 10, newGame: false);
            Assert.DoesNotContain("\"Q\"", Since(m));
            Assert.DoesNotContain(SceneManager.GetEntityList(), e => !e.IsRemoved && (e is PressKeyIndicator || e is MoveMouseIndicator));
        }

        // ---------------------------------------------------------------- G25 music and sound

        // G25: the music player starts its stream and fires its time cue, which plays an effect; the ambience
        // players play; an effect stops on its false trigger.
        [Fact]
        public void G25_MusicAndSoundPlayersPlayAndFireTheirCues()
        {
            Start("t2_snd", "MusicPlayer Song=t2_music FadeInTime=1 TimeTriggers=\"MusicPlayerTimeTrigger TimeSeconds=1 TriggerGroup=t2_cue\"\n"
                + "SoundEffectPlayer SoundKey=t2_bang TriggerGroupName=t2_cue FadeOutTime=0.2\n"
                + "BgAmbiencePlayer Song=t2_hum\n"
                + "AmbiencePlayer Sound=t2_drip Position=200,0,0 Volume=0.5\n", 30);
            ISoundPlayer music = Playing("t2_music");
            Assert.NotNull(music);
            Assert.Same(music, SoundManager.Core.GetCurrentMainStream(SoundStreamChannel.Music));
            Assert.InRange(music.GetCurrentVolume(null, null, 0), 0.01f, 0.99f);
            Assert.Same(Playing("t2_hum"), SoundManager.Core.GetCurrentMainStream(SoundStreamChannel.BackgroundMusic));
            Assert.Equal(0.5f, Playing("t2_drip").Volume);
            Assert.Equal(new Vector3D(200, 0, 0), Playing("t2_drip").Position);
            Assert.Null(Playing("t2_bang"));

            EngineRun.Frames(45);
            Assert.Equal(1f, music.Fade);
            ISoundPlayer bang = Playing("t2_bang");
            Assert.NotNull(bang);
            One<SoundEffectPlayer>().OnTriggerFalse();
            EngineRun.Frames(20);
            Assert.True(bang.IsRemoved);
        }

        // Streams switch: a time cue of the first music triggers a second one, which takes the channel while the
        // first fades out and goes; music that does not fade other music plays beside it; a player with no song
        // plays nothing. The random-track player plays one of its numbered tracks, and the next when it ends. The
        // water-drip spawner plays drips. The rumbler rumbles the pad near the player, and stops when faded out.
        [Fact]
        public void G25_StreamsSwitchAndSpawnersAndRumblerAct()
        {
            var gc = Start("t2_snd2", "MusicPlayer Song=t2_old FadeInTime=0 TimeTriggers=\"MusicPlayerTimeTrigger TimeSeconds=0.5 TriggerGroup=t2_switch\"\n"
                + "MusicPlayer Song=t2_new FadeInTime=0.5 PlayOnlyWhenTriggered=true TriggerGroupName=t2_switch\n"
                + "MusicPlayer Song=t2_beside DontFadeOtherMusic=true FadeInTime=0\n"
                + "MusicPlayer FadeInTime=0\n"
                + "MusicPlayerRandomTrack Song=t2_track FadeInTime=0\n"
                + "SoundEnvironmentSpawnerWaterDrips IntervalTimeMin=0.1 IntervalTimeMax=0.2\n"
                + "Rumbler Power=1 Active=true Radius=500\n", 10);
            ISoundPlayer old = Playing("t2_old");
            Assert.Same(old, SoundManager.Core.GetCurrentMainStream(SoundStreamChannel.Music));
            Assert.Null(Playing("t2_new"));
            Assert.NotNull(Playing("t2_beside"));
            Assert.Equal(2, SoundManager.Core.SoundPlayers.Count(p => p.Sound.AudioAssetName.StartsWith("t2_") && p.IsPlaying));

            EngineRun.Frames(60);
            Assert.True(old.IsRemoved);
            Assert.Same(Playing("t2_new"), SoundManager.Core.GetCurrentMainStream(SoundStreamChannel.Music));
            Assert.NotNull(Playing("t2_beside"));

            float pad = 0;
            for (int i = 0; i < 30; i++) { EngineRun.Frame(); pad = Math.Max(pad, InputManager.GetInput(0).GamepadRumbler.Power); }
            Assert.True(pad > 0.3f, "pad rumble " + pad);
            One<Rumbler>().FadeOut(1);
            EngineRun.Frame();
            Assert.Equal(0f, InputManager.GetInput(0).GamepadRumbler.Power);

            EngineRun.Frames(600);
            ISoundPlayer track = SoundManager.Core.GetCurrentMainStream(SoundStreamChannel.Music2);
            Assert.NotNull(track);
            Assert.Matches("^t2_track[1-5]?$", track.Sound.AudioAssetName);
            Assert.True(SoundManager.Core.LastPlayedStreams(SoundStreamChannel.Music2).Count(s => s.AudioAssetName.StartsWith("t2_track")) >= 2);
            Assert.Contains(SoundManager.Core.SoundPlayers, p => p.Sound.AudioAssetName.StartsWith("water_drop") || Program.Assets.sndWaterDrop.Contains(p.Sound));
        }

        // ---------------------------------------------------------------- G26 camera

        // G26: the camera controller follows the player.
        [Fact]
        public void G26_CameraFollowsThePlayer()
        {
            var gc = Start("t2_cam", "BlackWall Position=3000,150,0 Scale=40,1\n", 60);
            Assert.InRange(GraphicsManager.Camera.Position.X, -100, 100);
            Assert.Equal(-1750f, GraphicsManager.Camera.Position.Z);
            gc.playerCharacter.TeleportToPosition(new Vector3D(2500, 0, 0));
            EngineRun.Frames(120);
            Assert.InRange(GraphicsManager.Camera.Position.X, 2300, 2700);
        }

        // The camera entities: a fixer holds the camera at its place and angle, unless disabled; a limit keeps it
        // below its top; a linear path carries it to the path's end; an animation player morphs it along its
        // animation while triggered, up to its end (an unknown animation is logged); a cursor setter moves the mouse, and the game cursor follows it.
        [Fact]
        public void G26_CameraEntitiesActOnTheCameraAndCursor()
        {
            Start("t2_cam2", "CameraFixer Position=500,-300,-2000 ZAngle=10\n", 30);
            Assert.Equal(new Vector3D(500, -300, -2000), GraphicsManager.Camera.Position);
            Assert.Equal(10f, GraphicsManager.Camera.Angle.Z);
            Start("t2_cam2", "CameraFixer Position=500,-300,-2000 ZAngle=10 Enabled=false\n", 30);
            Assert.NotEqual(10f, GraphicsManager.Camera.Angle.Z);

            var gc = Start("t2_cam2", "CameraLimitSetter TopLimit=100\n", 5);
            Assert.Equal(100f, gc.camera.CameraLimitTop);
            EngineRun.Frames(60, "mouse 640 0");
            Assert.True(GraphicsManager.Camera.Position.Y >= 100f, "camera y " + GraphicsManager.Camera.Position.Y);

            Start("t2_cam2", "CameraLinearPath Position=0,0,-2000 EndPositionX=1000 EndPositionY=-200 EndPositionZ=-2000 EndAngle=20 "
                + "TriggerOnFrameStart=true StartFadeTime=0.5 MiddleTime=0.5 EndFadeTime=0.5\n", 45);
            Assert.InRange(GraphicsManager.Camera.Position.X, 100, 900);
            EngineRun.Frames(60);
            Assert.Equal(1000f, GraphicsManager.Camera.Position.X, 1);
            Assert.Equal(-200f, GraphicsManager.Camera.Position.Y, 1);
            Assert.Equal(20f, GraphicsManager.Camera.Angle.Z, 1);

            Animation("t2_cam_pan", "x 0 0\nx 60 600\ny 0 0\ny 60 -300\nz 0 -1500\nz 60 -2500\nangle 0 0\nangle 60 15\n");
            int m = Mark;
            Start("t2_cam2", "CameraAnimationPlayer AnimationKey=t2_cam_pan FadeInTime=0.2 TriggableGroupName=t2_pan\n"
                + "CameraAnimationPlayer AnimationKey=t2_no_such_animation TriggableGroupName=t2_pan\n"
                + "CursorPositionSetter CursorPercentOnScreenX=0.75 CursorPercentOnScreenY=0.25\n", 10);
            Assert.Equal(new Vector2D(960, 180), new Vector2D(InputManager.GetInput(0).MouseState.Position.X, InputManager.GetInput(0).MouseState.Position.Y));
            var cursor = ((GameControllerSingleplayer)ScriptFunctions.GameController).cursor;
            var player = ((GameControllerSingleplayer)ScriptFunctions.GameController).playerCharacter.Position;
            Assert.True(cursor.XPosition > player.X + 100 && cursor.YPosition < player.Y - 100, "cursor " + cursor.Position + " player " + player);
            EngineRun.Frames(2, "mouse 100 700");
            Assert.True(cursor.XPosition < player.X - 100 && cursor.YPosition > player.Y, "cursor " + cursor.Position + " player " + player);
            TriggerHelper.TriggerTrueOnTriggerGroup("t2_pan");
            EngineRun.Frames(30);
            Assert.InRange(GraphicsManager.Camera.Position.X, 100, 500);
            EngineRun.Frames(28);
            Assert.InRange(GraphicsManager.Camera.Position.X, 540, 600);
            Assert.InRange(GraphicsManager.Camera.Position.Y, -300, -270);
            Assert.InRange(GraphicsManager.Camera.Position.Z, -2500, -2400);
            Assert.InRange(GraphicsManager.Camera.Angle.Z, 13.5f, 15);
            EngineRun.Frames(42);                                   // the animation's end ends the effect, trigger or not
            Assert.True(GraphicsManager.Camera.Position.X < 0, "camera x " + GraphicsManager.Camera.Position.X);
            Assert.Contains("Could not find animation with key 't2_no_such_animation' on CameraAnimationPlayer.", Since(m));
        }

        // ---------------------------------------------------------------- G27 cutscenes, skeletons, ragdolls

        // G27: the spaceship cutscene flies its ship with the camera following and changes level at its end; a
        // skeleton plays its animation when its progress key comes and adds its completed key at the end.
        [Fact]
        public void G27_CutsceneRunsAndSkeletonAnimationPlaysOnItsProgressKey()
        {
            EngineRun.WriteLevel("t2_after", Spawn);
            Start("t2_cut", "CutsceneIntroSpaceship Position=0,0,0 EndPosition=600 SpaceshipSpeed=600 TargetLevelName=t2_after\n", 30);
            Assert.Equal("t2_cut", ScriptFunctions.GameController.CurrentLevelName);
            float x = GraphicsManager.Camera.Position.X;
            EngineRun.Frames(30);
            Assert.True(GraphicsManager.Camera.Position.X > x + 100, "camera " + x + " -> " + GraphicsManager.Camera.Position.X);
            EngineRun.Frames(120);
            Assert.Equal("t2_after", ScriptFunctions.GameController.CurrentLevelName);

            Animation("t2_wave", "length 60\nbody_armleftup 0 0\nbody_armleftup 60 90\n");
            Directory.CreateDirectory(FileHandling.PathSkeletons);
            File.WriteAllText(FileHandling.PathSkeletons + "t2_robot" + FileHandling.FileExtensionSkeleton, "");
            Start("t2_ske", "AnimatedSkeletonEntity SkeletonKey=t2_robot Position=300,0,0 AnimationTriggers=\"AnimatedSkeletonEntityAnimationTrigger "
                + "ProgressKey=general_t2_wave AnimationKey=t2_wave PauseAfterCompleted=true PauseFadeTime=0.9 AnimationCompletedProgressKey=t2_waved\"\n", 10);
            var robot = One<AnimatedSkeletonEntity>();
            float rest = robot.GetBoneByName("armleftup").ZAngle;
            EngineRun.Frames(30);
            Assert.Equal(rest, robot.GetBoneByName("armleftup").ZAngle);
            Profile.AddGeneralProgressKey("t2_wave");
            EngineRun.Frames(30);
            Assert.NotEqual(rest, robot.GetBoneByName("armleftup").ZAngle);
            Assert.False(Profile.IsGeneralProgressKeyAvailable("t2_waved"));
            EngineRun.Frames(90);
            Assert.True(Profile.IsGeneralProgressKeyAvailable("t2_waved"));
            Assert.Equal(rest - 90f, robot.GetBoneByName("armleftup").ZAngle, 1);
        }

        // Skeleton rules: an animation set to play on room start plays at once; with its completed key already in
        // the profile the skeleton starts in its end pose; a missing skeleton file leaves it without bones. The
        // moving light moves on its key, Theseus turns, the cutscene word shows its text with the bound key, and
        // the ragdoll spawner spawns a ragdoll of its parts.
        [Fact]
        public void G27_SkeletonStoryEntitiesAndRagdollRules()
        {
            Animation("t2_lift_arm", "length 30\nbody_armleftup 0 0\nbody_armleftup 30 60\n");
            Directory.CreateDirectory(FileHandling.PathSkeletons);
            File.WriteAllText(FileHandling.PathSkeletons + "t2_robot" + FileHandling.FileExtensionSkeleton, "");
            const string robots = "AnimatedSkeletonEntity SkeletonKey=t2_robot Position=300,0,0 AnimationTriggers=\"AnimatedSkeletonEntityAnimationTrigger "
                + "StartPlayingOnRoomStart=true AnimationKey=t2_lift_arm\"\n"
                + "AnimatedSkeletonEntity SkeletonKey=t2_robot Position=600,0,0 AnimationTriggers=\"AnimatedSkeletonEntityAnimationTrigger "
                + "ProgressKey=general_t2_never AnimationKey=t2_lift_arm PauseAfterCompleted=true AnimationCompletedProgressKey=t2_lifted\"\n"
                + "AnimatedSkeletonEntity SkeletonKey=t2_no_such_skeleton Position=900,0,0\n";
            Start("t2_ske2", robots, 1);
            var list = SceneManager.GetEntityList().OfType<AnimatedSkeletonEntity>().ToList();
            float rest = list[1].GetBoneByName("armleftup").ZAngle;
            EngineRun.Frames(15);
            Assert.NotEqual(rest, list[0].GetBoneByName("armleftup").ZAngle);
            Assert.Equal(rest, list[1].GetBoneByName("armleftup").ZAngle);
            Assert.Null(list[2].GetBoneByName("armleftup"));

            Profile.AddGeneralProgressKey("t2_lifted");
            int m = Mark;
            Start("t2_ske2", robots
                + "MovingLight Position=0,-300,0 TargetX=500 TargetY=-300 TargetIntensity=5 TargetRadius=200 TriggingProgressKey=general_t2_light Duration=1 IntensityDuration=1 RadiusDuration=1\n"
                + "Theseus RotationSpeed=10 StartZangle=5 Position=0,-1000,0\n"
                + "CutsceneFloatingWord TextInputKey=E Text=\"Press {key} to look\" VisibleDistance=5000\n"
                + "RagdollSpawner Position=-300,0,0\n", 10, newGame: false);
            Assert.Equal(rest - 60f, SceneManager.GetEntityList().OfType<AnimatedSkeletonEntity>().ElementAt(1).GetBoneByName("armleftup").ZAngle, 1);
            Assert.Contains("\"Press E to look\"", Since(m));
            Assert.Equal(1, SceneManager.GetEntityList().OfType<SkeletonRagdoll>().Count(r => !r.IsRemoved));
            Assert.Contains(SceneManager.GetEntityList().OfType<SkeletonRagdollPart>(), p => !p.IsRemoved && p.PhysicsBody != null);
            Assert.DoesNotContain(SceneManager.GetEntityList().OfType<RagdollSpawner>(), r => !r.IsRemoved);

            var light = One<TheSwapper.Cutscenes.StoryEntities.MovingLight>();
            var theseus = One<Theseus>();
            float turned = theseus.ZAngle;
            Assert.Equal(new Vector3D(0, -300, 0), light.Position);
            Profile.AddGeneralProgressKey("t2_light");
            EngineRun.Frames(70);
            Assert.Equal(new Vector3D(500, -300, 0), light.Position);
            Assert.Equal(5f, light.Intensity, 3);
            Assert.Equal(200f, light.Radius, 3);
            Assert.Equal(turned + 10f * 70 / 60f, theseus.ZAngle, 1);
        }

        // The player's body lights shine while a voice-over plays; a death by impact spawns the ragdoll with the
        // suit's air-leak effect.
        [Fact]
        public void G27_PlayerBodyLightsAndDeathRagdollWithAirLeak()
        {
            Subtitles("[t2_talk]\n0|Talking.\n4.9|\n");
            var gc = Start("t2_body", "VoiceoverTrigger SubtitleKey=t2_talk IsTriggeredOnLevelStart=true\n", 10);
            Func<Light> bodyLight = () => SceneManager.GetEntityList().OfType<LightPointDodgerBlue>().Single(l => l.Radius == 30);
            Assert.True(bodyLight().Intensity > 0);
            EngineRun.Frames(300);
            Assert.Equal(0f, bodyLight().Intensity);

            gc.playerCharacter.DieOfImpact();
            EngineRun.Frames(2);
            Assert.Single(SceneManager.GetEntityList().OfType<SkeletonRagdoll>(), r => !r.IsRemoved);
            Assert.Single(SceneManager.GetEntityList().OfType<AnimatedSkeletonBodyFx>(), f => !f.IsRemoved);
            Assert.Contains(SoundManager.Core.SoundPlayers, p => Program.Assets.sndSuitAirleak.Contains(p.Sound) && p.IsPlaying);
        }

        // ---------------------------------------------------------------- G28 physics props

        // G28: the props make their bodies where they stand.
        [Fact]
        public void G28_PhysicsPropsMakeTheirBodies()
        {
            var gc = Start("t2_props", "BoxMetal Position=140,40,0\n"
                + "BoxMetalBig Position=-600,-300,0\n"
                + "Asteroid Position=-900,-300,0\n"
                + "Cart Position=600,-300,0\n"
                + "CustomEntityNormalmappedPhysicalized Position=900,-300,0 ShapeType=Rectangle RectW=100 RectH=100 Texture=box_metal\n", 0);
            Assert.Equal(new Vector2D(-600, -300), One<BoxMetalBig>().PhysicsBody.Position);
            EngineRun.Frames(30);
            foreach (var type in new[] { typeof(BoxMetal), typeof(BoxMetalBig), typeof(Asteroid), typeof(CartBody), typeof(CartWheel), typeof(CustomEntityNormalmappedPhysicalized) })
            {
                var props = SceneManager.GetEntityList().OfType<Physicalized>().Where(p => p.GetType() == type).ToList();
                Assert.True(props.Count > 0 && props.All(p => p.PhysicsBody != null && !p.PhysicsBody.IsStatic), type.Name);
            }
            Assert.Equal(2, SceneManager.GetEntityList().OfType<CartWheel>().Count());
        }

        // Walls are static bodies only within |Z| < 25; a physicalized custom entity set not grabbable has no grab
        // points and stays ungrabbed beside the player; the asteroid field spawns its asteroids.
        [Fact]
        public void G28_WallBodiesGrabbableSettingAndAsteroidField()
        {
            Start("t2_props2", "BlackWall Position=-1000,0,0\n"
                + "BlackWall Position=-1500,0,100\n"
                + "BlackWallPolygon Position=1000,0,0 PolygonShape=\"0,0;100,0;100,100\"\n"
                + "BlackWallPolygon Position=1500,0,-60 PolygonShape=\"0,0;100,0;100,100\"\n"
                + "CustomEntityNormalmappedPhysicalized Position=140,40,0 ShapeType=Rectangle RectW=100 RectH=100 Texture=box_metal IsGrabbable=false\n"
                + "AsteroidFieldX Position=0,-2000,0 AsteroidCount=5\n", 10);
            Func<float, float, bool> bodyAt = (x, y) => PhysicsManager.Core.CheckForCollisions(new Vector2D(x, y), PhysicsCollisionGroup.StaticSolids, b => true) != null;
            Assert.True(bodyAt(-1000, 0), "wall at z 0");
            Assert.False(bodyAt(-1500, 0), "wall at z 100");
            Assert.True(bodyAt(1080, 20), "polygon at z 0");
            Assert.False(bodyAt(1580, 20), "polygon at z -60");
            var custom = One<CustomEntityNormalmappedPhysicalized>();
            Assert.NotNull(custom.PhysicsBody);
            Assert.Null(custom.GrabPositions);
            EngineRun.Frames(10, "W");
            Assert.False(custom.IsGrabbed);
            Assert.Equal(5, SceneManager.GetEntityList().OfType<AsteroidFloating>().Count());
        }

        // ---------------------------------------------------------------- G29 lights, props and effects

        // G29: the game's lights, props and effects act in a level: a hanging light swings on its wire (its flare
        // light with it), a plant sways around its placed angle, and a fire-distortion emitter sends out particles
        // that fade out and are removed.
        [Fact]
        public void G29_HangingLightSwingsPlantSwaysAndFireEmitterSendsFadingParticles()
        {
            int m = Mark;
            Start("t2_decor", "LightPointHanging Position=0,-1000,0 LightOffsetY=500 WireWavingAmplitudeMultiplier=20\n"
                + "Leaf0 Position=500,-400,0 ZAngle=30 WavingAmplitudeMultiplier=0.5 WavingSpeedMultiplier=3\n"
                + "ParticleEmitterFireDistortion Position=-500,-400,0\n", 0);
            var hanging = One<LightPointHanging>();
            var leaf = One<Leaf0>();
            float least = 99, most = -99, leafLeast = 99, leafMost = -99;
            for (int i = 0; i < 240; i++)
            {
                EngineRun.Frame();
                least = Math.Min(least, hanging.ZAngle); most = Math.Max(most, hanging.ZAngle);
                leafLeast = Math.Min(leafLeast, leaf.ZAngle); leafMost = Math.Max(leafMost, leaf.ZAngle);
                Assert.Equal(500f, (hanging.Position.ToVector2D() - new Vector2D(0, -1500)).Magnitude, 1);
            }
            Assert.Equal(20f, most, 1);
            Assert.True(least < -10, "least " + least);
            Assert.Contains(SceneManager.GetEntityList().OfType<LightPoint>(), l => l.Radius == 80 && l.Position == hanging.Position);
            Assert.InRange(leafLeast, 28f, 28.1f);
            Assert.InRange(leafMost, 31.9f, 32f);
            var particles = SceneManager.GetEntityList().OfType<ParticleFireDistortion>().Where(p => !p.IsRemoved).ToList();
            Assert.InRange(particles.Count, 30, 36); // 40 sent out, each gone after 3.3 s
            Assert.DoesNotContain("xception", Since(m));
        }

        // Rotating spots start at their start angle and turn at their speed; the sky rotator turns the sky.
        [Fact]
        public void G29_RotatingLightsAndSkyTurn()
        {
            Start("t2_decor2", "LightSpotRotatingRed RotationSpeed=30 StartingAngle=15\nSkyRotator RotationSpeed=6\n", 0);
            var spot = One<LightSpotRotatingRed>();
            Assert.Equal(15f, spot.ZAngle);
            float sky = GraphicsManager.Renderer.SkyAngle;
            EngineRun.Frames(60);
            Assert.Equal(45f, spot.ZAngle, 1);
            Assert.Equal(sky + 6f, GraphicsManager.Renderer.SkyAngle, 1);
        }

        // ---------------------------------------------------------------- G30 debug tools and test data

        // G30: with `-debug` on the command line the debug HUD is made, and its log view (Ctrl+F2) shows the latest
        // log lines; without it there is no debug HUD.
        [Fact]
        public void G30_DebugHudShowsTheLogWithDebugModeOn()
        {
            Start("t2_dbg", "", 5);
            Assert.Empty(SceneManager.GetEntityList().OfType<DebugHud>());
            Globals.ParseCommandLineArgs(new[] { "-debug" });
            try
            {
                Start("t2_dbg", "", 5);
                Assert.Single(SceneManager.GetEntityList().OfType<DebugHud>());
                int m = Mark;
                EngineRun.Frame("LeftCtrl F2");
                Log.Write("t2 debug line");
                EngineRun.Frames(2);
                Assert.Contains("\"t2 debug line\" @ (200,", Since(m));
                EngineRun.Frame("LeftCtrl F5");
                m = Mark;
                Log.Write("t2 hidden line");
                EngineRun.Frames(2);
                Assert.DoesNotContain("\"t2 hidden line\"", Since(m));
            }
            finally { PrivateConfig.DebugModeEnabled = false; }
        }

        // The debug entities show their texts (time, shadow-layer colour, recording mark), the editor note is gone
        // outside the editor; test-data records are written only with `-testdata`.
        [Fact]
        public void G30_DebugToolsShowTheirTextsAndTestDataIsWrittenOnlyWithTheSwitch()
        {
            string testData = FileHandling.PathProfiles + "testdata.txt";
            File.Delete(testData);
            int m = Mark;
            var gc = Start("t2_dbg2", "DeltatimeDebugger Position=100,-100,0\nOcclusionQueryDebugger Position=200,-100,0\n"
                + "ShadowLayerDebugger Position=2400,-100,0\nLightPointRed Position=2400,-100,0 Radius=500\nEditorLevelNote Position=600,-100,0 Text=note\n"
                + "VideoRecordingHud\nCubeFrustumChecker\nParticleSystemDebugger\n", 40);
            string shown = Since(m);
            Assert.Matches("\"-4\\.[0-9]+\" @ \\(100, -80\\)", shown);
            Assert.Contains("\"1,    0,    0     Spawning: True   Swapping : False\" @ (2400, -100)", shown);
            Assert.Contains("\"hud_rec\" @ (1230, 50)", shown);
            Assert.DoesNotContain(SceneManager.GetEntityList().OfType<EditorLevelNote>(), n => !n.IsRemoved);
            gc.Pause();
            EngineRun.Frames(200);
            Assert.False(File.Exists(testData));

            Globals.ParseCommandLineArgs(new[] { "-testdata" });
            try
            {
                gc = Start("t2_dbg2", "", 160);
                gc.Pause();
                EngineRun.Frames(5);
            }
            finally { PrivateConfig.TestDataCollectionEnabled = false; }
            string[] records = File.ReadAllLines(testData);
            Assert.Contains(records, r => r.StartsWith("TestDataPosition\tX=") && r.EndsWith("\tLevelName=t2_dbg2\tText=\tType=Player"));
            Assert.Contains(records, r => r.StartsWith("TestDataPosition\tX=") && r.EndsWith("\tLevelName=t2_dbg2\tText=\tType=Pausing"));
        }
    }
}
