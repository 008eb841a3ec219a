/*
 * Sets up the state shared by game and menu controllers. The constructor takes input for player 0,
 * creates a character manager and a physics world with gravity (0, gravityPow), makes that world
 * current, sets which collision groups collide, and gives the game-speed combiner a first source
 * of 1. Most gameplay hooks are empty virtual methods that derived controllers override. The
 * camera helpers do nothing until a camera has been assigned.
 */
using System.Collections.Generic;
using AdvanceMath;
using TE;
using TE.GameStateInBattle;
using TE.Graphics;
using TE.Input;
using TE.Physics;

namespace TheSwapper
{
// ---------------------------------------------------------------------------------------------------------

[EditableAttribute("GameControllerBaseImpl", UserAddable = false)]
	public class GameControllerBaseImpl : GameControllerBase
	{
		#region Vars / Properties
		
		// Gameplay
		public int maxNumberOfClones = 4;
		public bool retryingPuzzle = false;
		public bool canRetryPuzzle = false;
		public bool isLiftConsoleUsedBefore = false;
		public bool isLiftUsedBefore = false;
		public bool isTeleportUsedBefore = false;
		
		/// <summary>
		/// These references start out null. The camera helpers below check camera before they use
		/// it.
		/// </summary>
		public CharacterControllableNew playerCharacter;
		public PhysicsCharacterManager characterManager;
		public Cursor cursor;
		public CameraController camera;
		public VoiceoverSubtitleHud subtitleHud;
		
		/// <summary>
		/// Input for player index 0. Its keyboard and mouse state are read once in the constructor
		/// and kept in these fields.
		/// </summary>
		protected IInputStream input;
		protected KeyboardState keyboard;
		protected MouseState mouse;

		public bool spawnTriggerIsDown = false;
		public Vector2D currentGravityVec;
		public PlayerSpawnInfo spawnInfo;
		public OxygenNeededHud oxygenNeededHud;
		public RadiationHud radiationHud;
		
		public LevelStaticMeshHandler staticMeshHandler;
		
		// Character HUD
		public float hudCharacterAlpha;
		public float hudCharacterLineAlpha;
		public float finalHudCharacterAlpha,
					 finalHudCharacterLineAlpha;
		
		public float hudCharacterAngle;
		public int hudCharacterFace;
		public Vector2D hudCharacterPos,
					    hudCharacterUpperLineStart, hudCharacterUpperLineEnd,
						hudCharacterLowerLineStart, hudCharacterLowerLineEnd;
						
		// Game speed modifier
		public ValueMultiplyCombiner GameSpeed = new ValueMultiplyCombiner();
		public float GameSpeedMultiplier = 1;

		public bool canBePaused = true;

		public ValueAdditionCombiner ExtraBlurriness = new ValueAdditionCombiner();
		public float postFxBlurDOFModifier;
		public float postFxBlurSpreadModifier;
		public float oneMinusPdaAlpha;
		
		/// <summary>
		/// The constructor also assigns this world to PhysicsManager.Core.CurrentWorld.
		/// Constructing another controller therefore replaces the current world.
		/// </summary>
		private readonly IPhysicsWorld world;
		/// <summary>
		/// The only non-zero gravity component. The world is created with the vector (0, 16).
		/// </summary>
		private readonly float gravityPow = 16;
		
		protected IDisplayWindow window = Globals.RenderWindow;
		#endregion

		public GameControllerBaseImpl()
		{
			input = InputManager.GetInput(0);
			keyboard = input.KeyboardState;
			mouse = input.MouseState;

			// Create game objects
			characterManager = new PhysicsCharacterManager();
			
			// Create physics world
			world = PhysicsManager.Core.CreateWorld( new Vector2D(0, gravityPow) );
			PhysicsManager.Core.CurrentWorld = world;

			// Add collision groups by ID
			SetCollisionGroups();
			
			// Base source for GameSpeed. Other parts of the game can combine their own sources on
			// top of it.
			GameSpeed.AddSource(new ValueSource(1));
		}
		
		/// <summary>
		/// Returns the fade value.
		/// </summary>
		public virtual float FadeValue
		{
			// Constant in this class. The property is virtual, so derived controllers can return a
			// changing value.
			get { return 1; }
		}
		
		/// <summary>
		/// Only derived classes can set this value.
		/// </summary>
		public float GameplayHudAlpha { get; protected set; }
		
		/// <summary>
		/// A virtual spawn info never replaces the stored one. It is attached as the stored one's
		/// VirtualSpawnTarget, and it is dropped if no real spawn info has been stored yet. A
		/// non-virtual spawn info always overwrites spawnInfo.
		/// </summary>
		public override void SetChangeLevelDataForFadeOut(PlayerSpawnInfo spawnInfo)
		{
			if (spawnInfo.IsVirtualSpawnInfo)
			{
				if (this.spawnInfo != null)
					this.spawnInfo.VirtualSpawnTarget = spawnInfo;
			}
			else
				this.spawnInfo = spawnInfo;
		}

		/// <summary>
		/// Empty hooks for player and clone events. Derived controllers override the ones they
		/// need.
		/// </summary>
		public virtual void OnPlayerCreate(ICharacterControllable createdPlayer) {}
		public virtual void OnCloneCreate(ICharacterControllable createdClone) {}
		public virtual void OnCloneDie(ICharacterControllable createdClone) {}
		
		public virtual void OnPlayerDie () {}
		public virtual void OnDeathRespawnRequested () {}
		
		/// <summary>
		/// The base class returns null, not an empty list, so callers that use the base type must
		/// handle null.
		/// </summary>
		public virtual List<ICharacterControllable> CharacterEntities { get { return null; } }
		
		public virtual void ResetNumberOfAvailableClones() {}

		public virtual void OnCollectWordTeleport() {}

		/// <summary>
		/// Adds a drawable that modifies the camera Z-coordinate.
		/// </summary>
		/// <param name="modifier"> Modifier drawable </param>
		public void AddCameraZModifier(ICameraAffector modifier)
		{
			// Does nothing while no camera has been assigned. The same holds for
			// RemoveCameraZModifier.
			if (camera!=null)
				camera.AddCameraAffector(modifier);
		}

		/// <summary>
		/// Removes a drawable that modifies the camera Z-coordinate.
		/// </summary>
		/// <param name="modifier"> Modifier drawable </param>
		public void RemoveCameraZModifier(ICameraAffector modifier)
		{
			if (camera!=null)
				camera.RemoveCameraAffector(modifier);
		}

		/// <summary>
		/// Sets the collision mask for each group. EVERYTHING and LEVEL collide with all groups,
		/// CHARACTER with all except SOUND, and BULLET with all except SOUND and SOUND_BLOCK. The
		/// subtraction only removes a group correctly if each group is a distinct flag contained in
		/// EVERYTHING.
		/// </summary>
		private void SetCollisionGroups()
		{
			PhysicsManager.Core.SetGroupCollidesWith(CollisionGroups.EVERYTHING, CollisionGroups.EVERYTHING);
			PhysicsManager.Core.SetGroupCollidesWith(CollisionGroups.LEVEL, CollisionGroups.EVERYTHING);
			PhysicsManager.Core.SetGroupCollidesWith(CollisionGroups.CHARACTER, CollisionGroups.EVERYTHING - CollisionGroups.SOUND);
			PhysicsManager.Core.SetGroupCollidesWith(CollisionGroups.BULLET, CollisionGroups.EVERYTHING - CollisionGroups.SOUND - CollisionGroups.SOUND_BLOCK);
		}

		/// <summary>
		/// Ignored when no camera is set.
		/// </summary>
		public override void SetCamShakeAmount(float posShake, float rotShake)
		{
			if (camera != null)
			{
				camera.CamShakePositionAmount = posShake;
				camera.CamShakeRotationAmount = rotShake;
			}
		}

		/// <summary>
		/// Sets both the current and the target position, so the camera jumps there instead of
		/// easing toward it. The cursor moves to the same point. Only camera is null-checked, so
		/// cursor must already be set whenever camera is.
		/// </summary>
		public override void SetCamPosition(Vector3D pos)
		{
			if (camera != null)
			{
				camera.Position = pos;
				camera.TargetPosition = pos;
				cursor.Position = pos;
			}
		}

		public override void SetCameraControllable(bool isControllable)
		{
			if (playerCharacter == null) return;
		}
		
		/// <summary>
		/// Set only by derived classes. The same holds for CurrentRoomName.
		/// </summary>
		public int CurrentRoomId { get; protected set; }
		public string CurrentRoomName { get; protected set; }
		
		public virtual void OnCharacterTeleport (bool isSwap) {}
	}
	
// ---------------------------------------------------------------------------------------------------------
}
