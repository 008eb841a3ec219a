// Engine stand-in (not the real engine): Game (level flow). Plain; it holds only what the game calls.
// GameControllerBase (the level header entity), GameStateController (the per-frame update), PlayerSpawnInfo,
// doors and the terminal interface.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using AdvanceMath;

namespace TE
{
    /// <summary>Base of every controller (menus and the level controller). Its [Editable] properties are the
    /// level header's keys; the virtual members do the plain thing here and are overridden by the game.</summary>
    public class GameControllerBase : Entity
    {
        public string CurrentLevelName { get; set; }
        public int numberOfClonesAvailable;
        public bool playerCanMove = true;
        public bool IsPdaUsable { get; set; } = true;

        [Editable("StartGravityX")] public float StartGravityX { get; set; }
        [Editable("StartGravityY")] public float StartGravityY { get; set; } = 16f;
        public Vector2D StartGravity { get { return new Vector2D(StartGravityX, StartGravityY); } }
        [Editable("StartVacuum")] public bool StartVacuum { get; set; }
        [Editable("StartSemiVacuum")] public bool StartSemiVacuum { get; set; }
        [Editable("StartSunColor")] public ColorF StartSunColor { get; set; } = ColorF.White;
        [Editable("StartSunPosition")] public Vector3D StartSunPosition { get; set; }
        [Editable("StartSunRadius")] public float StartSunRadius { get; set; }
        [Editable("StartPostFxBloomThreshold")] public float StartPostFxBloomThreshold { get; set; } = 1f;
        [Editable("StartPostFxSaturation")] public float StartPostFxSaturation { get; set; } = 1f;
        [Editable("StartPostFxRedIB")] public float StartPostFxRedIB { get; set; }
        [Editable("StartPostFxRedIW")] public float StartPostFxRedIW { get; set; } = 1f;
        [Editable("StartPostFxGreenIB")] public float StartPostFxGreenIB { get; set; }
        [Editable("StartPostFxGreenIW")] public float StartPostFxGreenIW { get; set; } = 1f;
        [Editable("StartPostFxBlueIB")] public float StartPostFxBlueIB { get; set; }
        [Editable("StartPostFxBlueIW")] public float StartPostFxBlueIW { get; set; } = 1f;
        [Editable("StartPostFxBlurDOF")] public float StartPostFxBlurDOF { get; set; }
        [Editable("StartPostFxBlurFocalPoint")] public float StartPostFxBlurFocalPoint { get; set; }
        [Editable("StartPostFxBlurSpread")] public float StartPostFxBlurSpread { get; set; }
        [Editable("StartPostFxBlurInfinity")] public float StartPostFxBlurInfinity { get; set; }
        [Editable("StartPostFxLightshaftsEnabled")] public bool StartPostFxLightshaftsEnabled { get; set; }
        [Editable("StartPostFxLightshaftDecay")] public float StartPostFxLightshaftDecay { get; set; }
        [Editable("StartPostFxLightshaftDensity")] public float StartPostFxLightshaftDensity { get; set; }
        [Editable("StartPostFxLightshaftExposure")] public float StartPostFxLightshaftExposure { get; set; }
        [Editable("StartPostFXLightshaftType")] public int StartPostFXLightshaftType { get; set; }
        [Editable("StartPostFxLightshaftTextureWrappingMode")] public TextureWrappingMode StartPostFxLightshaftTextureWrappingMode { get; set; }
        [Editable("PostFxSaturationFinalMultiplier")] public float PostFxSaturationFinalMultiplier { get; set; } = 1f;
        [Editable("PostFxGlitchAmountFinalMultiplier")] public float PostFxGlitchAmountFinalMultiplier { get; set; } = 1f;
        [Editable("PostFxNoiseFinalBlendAmount")] public float PostFxNoiseFinalBlendAmount { get; set; }
        public ValueAdditionCombiner PostFxGlitchAmount = new ValueAdditionCombiner();
        [Editable("ZNear")] public float ZNear { get; set; } = 10f;
        [Editable("ZFar")] public float ZFar { get; set; } = 100000f;
        [Editable("SkyImageKey")] public string SkyImageKey { get; set; } = "";
        [Editable("FadeInTime")] public float FadeInTime { get; set; } = 1f;
        [Editable("FadeOutTime")] public float FadeOutTime { get; set; } = 1f;
        [Editable("IsSlowmotionUsable")] public bool IsSlowmotionUsable { get; set; } = true;
        [Editable("ForceSlowmotion")] public bool ForceSlowmotion { get; set; }
        [Editable("ForcedSlowmotionSpeed")] public float ForcedSlowmotionSpeed { get; set; }
        [Editable("ForcedSlowmotionInterpolationSpeed")] public float ForcedSlowmotionInterpolationSpeed { get; set; }
        [Editable("IsCutsceneAudioListenerEnabled")] public bool IsCutsceneAudioListenerEnabled { get; set; }
        [Editable("GamepadScreenshakeRumbleThreshold")] public float GamepadScreenshakeRumbleThreshold { get; set; }
        [Editable("CanRestartOnDeath")] public bool CanRestartOnDeath { get; set; } = true;
        [Editable("HasNoSwapper")] public bool HasNoSwapper { get; set; }
        [Editable("PlayerHasRescueSpacesuit")] public bool PlayerHasRescueSpacesuit { get; set; }
        [Editable("LevelVersion")] public int LevelVersion { get; set; } = 2;
        [Editable("TextlogCloseTrigger")] public bool TextlogCloseTrigger { get; set; }
        [Editable("HitScanSwapperEnabled")] public bool HitScanSwapperEnabled { get; set; }
        [Editable("DontPlayVoiceovers")] public bool DontPlayVoiceovers { get; set; }
        [Editable("CanUseDoors")] public bool CanUseDoors { get; set; } = true;
        [Editable("CanInteractMachines")] public bool CanInteractMachines { get; set; } = true;
        public float VoiceReverbWet { get; set; }
        public float VoiceReverbDry { get; set; } = 1f;
        /// <summary>Textures the level asks to be streamed in at its start (none in the stand-in's levels unless listed).</summary>
        public TextureKeyList NeededTextureKeys { get; set; }

        public virtual void OnLevelStart() { }
        public virtual void OnLevelEnd() { }
        public virtual void OnReturnFromPause() { }
        public virtual void Pause() { }
        public virtual void Restart() { }
        public virtual void FadeOut() { FadeOut(FadeOutTime); }
        public virtual void FadeOut(float fadeOutTime) { }
        public virtual string GetLevelFilePath(string levelName) { return FileHandling.PathSpLevels + levelName + FileHandling.FileExtensionLevel; }
        public virtual void SetChangeLevelDataForFadeOut(PlayerSpawnInfo spawnInfo) { }
        public virtual void SetCamShakeAmount(float positionShake, float rotationShake) { }
        public virtual void SetCamPosition(Vector3D position) { }
        public virtual void SetCameraControllable(bool isControllable) { }
        public virtual Entity GetPlayerEntity() { return null; }
        public virtual IScriptableCharacter SpawnNPC(float x, float y, bool hasItem, bool hasFaceLight, string customTextureNamePrefix) { return null; }
        public virtual void SetCharacterIsTracked(IScriptableCharacter character, bool isTracked) { }
        public virtual void GenerateMapGeometryObstacles() { }
        public virtual void SaveIncludingPlayerPosition() { ProfileManager.CurrentProfile.SaveAll(); }
        public virtual float GetVoiceoverVolume() { return 0f; }
    }

    /// <summary>Texture keys a level wants streamed in.</summary>
    public class TextureKeyList
    {
        public List<string> Items = new List<string>();
    }

    /// <summary>Runs the frame: the loading callback while one is active, otherwise the current scene.</summary>
    public static class GameStateController
    {
        public static float GameSpeed = 1f;
        public static float updateTime;
        public static int UpdatedEntityCount, RenderedEntityCount;

        static Func<RendererLoadbarState, bool> loadingCallback;
        static RendererLoadbarState loadingState;

        public static void StartLoadingAssets(RendererLoadbarState state, Func<RendererLoadbarState, bool> callback)
        {
            loadingState = state;
            loadingCallback = callback;
        }

        /// <summary>The current scene updates no more entities this frame (it is being swapped out).</summary>
        public static void StopCurrentFrameUpdate() { SceneManager.StopCurrentFrameUpdate(); }

        /// <summary>The level's controller has set the level up (entities initialised, player spawned).</summary>
        public static void OnNewLevelStart()
        {
            GameSpeed = 1f;
            GameControllerBase controller = ScriptFunctions.GameController;
            if (controller == null || SceneManager.CurrentScene == null) return;
            Entity player = controller.GetPlayerEntity();
            Log.Write("Level " + controller.CurrentLevelName + " started: " + SceneManager.CurrentScene.GetEntityList().Count
                + " entities; " + (player != null ? "player at " + player.Position : "no player"));
        }

        /// <summary>The colour the scene's lights (those that affect colour calculations) give a point: each light adds
        /// its colour × intensity, falling off linearly to zero at its radius (no shadows). Clamped to 0..1.</summary>
        public static ColorF GetShadowLayerColorAtPoint(Vector2D point)
        {
            float r = 0, g = 0, b = 0;
            if (SceneManager.CurrentScene != null)
                foreach (var light in SceneManager.CurrentScene.GetLightList())
                {
                    if (!light.affectsGetColorCalculations || !light.Enabled || light.Radius <= 0) continue;
                    float d = (light.Position.ToVector2D() - point).Magnitude;
                    if (d >= light.Radius) continue;
                    float w = (1 - d / light.Radius) * light.Intensity;
                    r += light.Color.R * w;
                    g += light.Color.G * w;
                    b += light.Color.B * w;
                }
            return new ColorF(Math.Min(1, r), Math.Min(1, g), Math.Min(1, b), 1);
        }

        /// <summary>No rendering: the query is never run.</summary>
        public static void CalculateOcclusionQuery(OcclusionQuery query, Vector3D position, float size) { }

        /// <summary>Frame loop contract (called by the window's Run once per frame).</summary>
        internal static void UpdateFrame(float deltaTime)
        {
            var watch = Stopwatch.StartNew();
            if (loadingCallback != null)
            {
                var cb = loadingCallback;
                if (!cb(loadingState) && loadingCallback == cb) loadingCallback = null;
            }
            else if (SceneManager.CurrentScene != null)
            {
                SceneManager.CurrentScene.UpdateFrame(deltaTime);
                if (SceneManager.CurrentScene != null) SceneManager.CurrentScene.DrawFrame();
            }
            updateTime = (float)watch.Elapsed.TotalMilliseconds;
        }
    }

    /// <summary>Where the player enters a level: a door id, or a saved position.</summary>
    public class PlayerSpawnInfo
    {
        public string CurrentLevelName;
        public int SpawnDoorId;
        public bool UseSpawnPosition;
        public float SpawnPositionX, SpawnPositionY;
        public bool IsCharacterGravityFlipped;
        public bool ReturnToAfterDeathPosition;
        public string AfterDeathLevelName;
        public float AfterDeathSpawnPositionX, AfterDeathSpawnPositionY;
        public bool DontSaveProgress, DontReturnToAfterDeathPositionOnRestart;
        public bool IsDead, Restarting, Retrying;
        public bool IsVirtualSpawnInfo;
        public PlayerSpawnInfo VirtualSpawnTarget;
        /// <summary>The subtitle HUD carried over from the previous level.</summary>
        public Entity SubtitleHudIntance;

        public PlayerSpawnInfo(string levelName, int doorId)
        {
            CurrentLevelName = levelName;
            SpawnDoorId = doorId;
        }

        /// <summary>The position saved in the current profile (the first level's door 0 when none is saved).</summary>
        public static PlayerSpawnInfo GenerateFromCurrentProfile() { return ProfileManager.CurrentProfile.GetSavedPlayerPosition(); }
    }

    /// <summary>A door between levels. A door with no DoorTargetLevelName leads where WorldManager links it.</summary>
    public class Door : Entity
    {
        [Editable("DoorId")] public int DoorId { get; set; }
        [Editable("DoorTargetLevelName")] public string DoorTargetLevelName { get; set; }
        [Editable("DoorTargetId")] public int DoorTargetId { get; set; }
        public string DoorWordKey { get; set; }
        public Vector2D PlayerSpawnPositionOffset;
        public bool isSideways;
        public FacingDirection spawnFace = FacingDirection.Right;

        public virtual void Open() { }
        public virtual void Close() { }
        public virtual void SetOpenedNow(bool playOpeningSound) { }
        public virtual void SetClosedNow() { }
    }

    /// <summary>A map icon the world map puts on each door (the type is set by DoorMapIconProvider).</summary>
    public interface IDoorMapIcon
    {
        string TargetLevelName { get; set; }
        DynamicValue CustomVisiblityScript { get; set; }
        string MapRequiredEnteredRoomToBeVisibleIfOwnRoomNotEntered { get; set; }
    }

    public static class DoorMapIconProvider
    {
        internal static Type IconType { get; private set; }
        public static void SetIconType(Type type) { IconType = type; }
    }

    /// <summary>A screen that scripts can write on (ScriptFunctions).</summary>
    public interface ITerminal
    {
        void Clear();
        void AddText(float x, float y, float scale, string text);
        void AddPicture(float x, float y, float scale, ITexture texture);
    }
}
