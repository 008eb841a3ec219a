/*
 * Loads the sound sets and text styles listed here, and bundles sound sets with physics values
 * into shared PhysicsMaterial objects. All field initializers run before the constructor body, so
 * every array is already filled when the constructor passes it to a material. Other code reads
 * these members through an instance; the water-drip spawner, for example, uses
 * Program.Assets.sndWaterDrop. The constructor also registers map rendering helpers, so building
 * this object has effects beyond loading assets.
 */
using AdvanceMath;
using TE;

namespace TheSwapper
{
	public class GameGlobals
	{
		// More Sounds
		public ISound sndDoorOpenVacuum = SoundManager.Get("door_open_vacuum_weak");
		public ISound sndDoorOpen = SoundManager.Get("door_open");
		public ISound sndDoorClose = SoundManager.Get("door_close");
		/// <summary>
		/// Each array holds interchangeable variants of one event. The drip spawner picks a random
		/// index in the range from 0 to Length-1, so an entry added there widens its choice with no
		/// other change.
		/// </summary>
		public ISound[] sndElectricLightBlink = new ISound[]
		{
			SoundManager.Get("electric_lightblink0"),
			SoundManager.Get("electric_lightblink1"),
			SoundManager.Get("electric_lightblink2"),
			SoundManager.Get("electric_lightblink3"),
			SoundManager.Get("electric_lightblink4"),
		};
		public ISound[] sndWaterDrop = new ISound[] {
			SoundManager.Get("water_drop0"),
			SoundManager.Get("water_drop1"),
			SoundManager.Get("water_drop2"),
			SoundManager.Get("water_drop3"),
			SoundManager.Get("water_drop4"),
			SoundManager.Get("water_drop5"),
			SoundManager.Get("water_drop6"),
			SoundManager.Get("water_drop7"),
		};
		public ISound[] sndFootStepConcrete = new ISound[]
		{
			SoundManager.Get("foostep_concrete1"),
			SoundManager.Get("foostep_concrete2"),
			SoundManager.Get("foostep_concrete3"),
			SoundManager.Get("foostep_concrete4"),
			SoundManager.Get("foostep_concrete5"),
			SoundManager.Get("foostep_concrete6"),
			SoundManager.Get("foostep_concrete7"),
			SoundManager.Get("foostep_concrete8"),
			SoundManager.Get("foostep_concrete9"),
			SoundManager.Get("foostep_concrete10"),
		};
		public ISound[] sndJumpConcrete = new ISound[]
		{
			SoundManager.Get("jump_concrete1"),
			SoundManager.Get("jump_concrete2"),
			SoundManager.Get("jump_concrete3"),
			SoundManager.Get("jump_concrete4"),
			SoundManager.Get("jump_concrete5"),
			SoundManager.Get("jump_concrete6"),
		};
		public ISound[] sndLandConcrete = new ISound[]
		{
			SoundManager.Get("land_concrete1"),
			SoundManager.Get("land_concrete2"),
			SoundManager.Get("land_concrete3"),
			SoundManager.Get("land_concrete4"),
			SoundManager.Get("land_concrete5"),
			SoundManager.Get("land_concrete6"),
		};
		public ISound[] sndFootStepMetallic = new ISound[]
		{
			SoundManager.Get("footstep_metallic1"),
			SoundManager.Get("footstep_metallic2"),
			SoundManager.Get("footstep_metallic3"),
		};
		public ISound[] sndJumpMetallic = new ISound[]
		{
			SoundManager.Get("jump_metallic1"),
			SoundManager.Get("jump_metallic2"),
			SoundManager.Get("jump_metallic3"),
			SoundManager.Get("jump_metallic4"),
		};
		public ISound[] sndLandMetallic = new ISound[]
		{
			SoundManager.Get("land_metallic1"),
			SoundManager.Get("land_metallic2"),
			SoundManager.Get("land_metallic3"),
		};
		/// <summary>
		/// Only three numbered soft-wet footstep assets are used here. The jump and land sets below
		/// take numbers 14 to 17 and 11 to 13 from the same asset family, so the three sets do not
		/// overlap.
		/// </summary>
		public ISound[] sndFootStepSoftWet = new ISound[]
		{
			SoundManager.Get("footstep_softwet1"),
			SoundManager.Get("footstep_softwet3"),
			SoundManager.Get("footstep_softwet10"),
		};
		public ISound[] sndJumpSoftWet = new ISound[]
		{
			SoundManager.Get("footstep_softwet14"),
			SoundManager.Get("footstep_softwet15"),
			SoundManager.Get("footstep_softwet16"),
			SoundManager.Get("footstep_softwet17"),
		};
		public ISound[] sndLandSoftWet = new ISound[]
		{
			SoundManager.Get("footstep_softwet11"),
			SoundManager.Get("footstep_softwet12"),
			SoundManager.Get("footstep_softwet13"),
		};
		public ISound[] sndSuitAirleak = new ISound[]
		{
			SoundManager.Get("airleak0"),
			SoundManager.Get("airleak1"),
		};
		/// <summary>
		/// A one-element array still has the shape of a variant set, so a random pick over it
		/// always yields this sound.
		/// </summary>
		public ISound[] sndRagdollHardHit = new ISound[]
		{
			SoundManager.Get("ragdoll_hardhit"),
		};
		public ISound sndBreathVacuum = SoundManager.Get("breath_vacuum");
		public ISound[] sndWalkieTalkieConnect = new ISound[]
		{
			SoundManager.Get("walkie_talkie0"),
			SoundManager.Get("walkie_talkie1"),
			SoundManager.Get("walkie_talkie2"),
			SoundManager.Get("walkie_talkie3"),
 		};
		public ISound[] sndWalkieTalkieDisconnect = new ISound[]
		{
			SoundManager.Get("walkie_talkie_disconnect0"),
			SoundManager.Get("walkie_talkie_disconnect1"),
			SoundManager.Get("walkie_talkie_disconnect2"),
			SoundManager.Get("walkie_talkie_disconnect3"),
 		};
		public ISound sndWalkieTalkieNoiseLoop = SoundManager.Get("walkie_talkie_loop");
		public ISound sndPdaEnterBeep = SoundManager.Get("pda_enter");
		public ISound sndPdaExitBeep = SoundManager.Get("pda_exit");

		public ISound sndBeepInteractionCall = SoundManager.Get("beep_interaction_call");
		public ISound sndBeepInteractionGo = SoundManager.Get("beep_interaction_go");
		public ISound sndMovingWall = SoundManager.Get("wall_moving1");
		public ISound sndLiftMove = SoundManager.Get("lift_move");
		public ISound sndFootSwitchUp = SoundManager.Get("footswitch_up");
		public ISound sndFootSwitchDown = SoundManager.Get("footswitch_down");
		public ISound sndGravitySwitchHum = SoundManager.Get("gravity_switch_hum");
		public ISound sndGravitySwitchCollide = SoundManager.Get("gravity_switch_collide");
		public ISound sndGravitySwitchStart = SoundManager.Get("gravity_switch_start");
		/// <summary>
		/// The swapper sounds are one-element arrays as well, matching the shape of the
		/// multi-variant sets.
		/// </summary>
		public ISound[] sndSwapperPickUp = new ISound[] { SoundManager.Get("swapper_pickup") };
		public ISound[] sndSwapperShot = new ISound[] { SoundManager.Get("swapper_shot") };
		public ISound[] sndSwapperShotBlocked = new ISound[] { SoundManager.Get("swapper_shot_blocked") };
		public ISound[] sndSwapperHitCharacter = new ISound[] { SoundManager.Get("swapper_hit_character") };
		public ISound[] sndSwapperHitWall = new ISound[] { SoundManager.Get("swapper_hit_wall") };
		public ISound[] sndSwapperCloneStart = new ISound[] { SoundManager.Get("swapper_clone_start") };
		public ISound[] sndSwapperCloneCancel = new ISound[] { SoundManager.Get("swapper_clone_cancel") };
		public ISound[] sndSwapperCloneCreate = new ISound[] { SoundManager.Get("swapper_clone_create") };
		public ISound[] sndSwapperCloneCollect = new ISound[] { SoundManager.Get("swapper_clone_collect") };
		    
		/// <summary>
		/// These three metal collision tiers fill the collision slots of the generic metal, cart
		/// wheel, cart body and spacesuit materials.
		/// </summary>
		public ISound[] sndMetalCollisionHard = new ISound[] { SoundManager.Get("metal_collision_hard1"), SoundManager.Get("metal_collision_hard2"), };
		public ISound[] sndMetalCollisionMid = new ISound[] { SoundManager.Get("metal_collision_mid1"), SoundManager.Get("metal_collision_mid2"), SoundManager.Get("metal_collision_mid3"), SoundManager.Get("metal_collision_mid4") };
		public ISound[] sndMetalCollisionLow = new ISound[] { SoundManager.Get("metal_collision_low1") };
		public ISound sndWheelRoll = SoundManager.Get("wheel_roll1");

		/// <summary>
		/// Assigned in the constructor, because a C# field initializer cannot read other instance
		/// fields such as the sound arrays.
		/// </summary>
		public PhysicsMaterial physicsMaterialMetalGeneric;
		public PhysicsMaterial physicsMaterialMetalGround;
		public PhysicsMaterial physicsMaterialConcreteGround;
		public PhysicsMaterial physicsMaterialSoftWetGround;
		public PhysicsMaterial physicsMaterialCartWheel;
		public PhysicsMaterial physicsMaterialCartBody;
		public PhysicsMaterial physicsMaterialSpacesuit;

		/// <summary>
		/// Static, unlike the other members, so it can be read without a GameGlobals instance.
		/// </summary>
		public static readonly ColorF COLORF_ORB = new ColorF(0, 1, 0.2509804f, 1f);

		private readonly short physicsGroupWalls = -10;
		/// <summary>
		/// Default key bindings. They are public and not readonly, so code holding this instance
		/// can reassign them.
		/// </summary>
		public Key keyQuickShowHideMap = Key.Z;
		public Key keyShowTextlogs = Key.X;
		public Key KeyPause = Key.P;
		public Key KeyDebugCheat = Key.C;
		public Key KeyInteract = Key.W;
		public ITextStyle fontDefault = TextManager.GetTextStyle("GeosansLight");
		public ITextStyle fontDefaultSubtitles = TextManager.GetTextStyle("GeosansLightSubtitle");

		public GameGlobals()
		{
			// The argument order is three collision tiers and then a fourth sound slot, which only
			// the cart wheel fills (with sndWheelRoll). Footstep, jump and land sets follow, then
			// six numbers and two flags.
			physicsMaterialMetalGeneric = new PhysicsMaterial(
				sndMetalCollisionHard, sndMetalCollisionMid, sndMetalCollisionLow, null,
				sndFootStepMetallic, sndJumpMetallic, sndLandMetallic,
				1800f, 1000f, 200f, 0f, 0.35f, 0.1f, false, false);
			// The three ground materials pass null to all four collision slots and true to the
			// last flag. They differ from each other only in their footstep, jump and land sets.
			physicsMaterialMetalGround = new PhysicsMaterial(
				null, null, null, null,
				sndFootStepMetallic, sndJumpMetallic, sndLandMetallic,
				1800f, 1000f, 200f, 0f, 0.1f, 0.1f, false, true);
			physicsMaterialConcreteGround = new PhysicsMaterial(
				null, null, null, null,
				sndFootStepConcrete, sndJumpConcrete, sndLandConcrete,
				1800f, 1000f, 200f, 0f, 0.1f, 0.1f, false, true);
			physicsMaterialSoftWetGround = new PhysicsMaterial(
				null, null, null, null,
				sndFootStepSoftWet, sndJumpSoftWet, sndLandSoftWet,
				1800f, 1000f, 200f, 0f, 0.1f, 0.1f, false, true);
			// The cart wheel shares its numbers with the cart body except the third value, which
			// is 800 here against 500 for the body.
			physicsMaterialCartWheel = new PhysicsMaterial(
				sndMetalCollisionHard, sndMetalCollisionMid, sndMetalCollisionLow, sndWheelRoll,
				sndFootStepMetallic, sndJumpMetallic, sndLandMetallic,
				3000f, 2000f, 800f, 90f, 0.1f, 0.1f, false, false);
			physicsMaterialCartBody = new PhysicsMaterial(
				sndMetalCollisionHard, sndMetalCollisionMid, sndMetalCollisionLow, null,
				sndFootStepMetallic, sndJumpMetallic, sndLandMetallic,
				3000f, 2000f, 500f, 90f, 0.1f, 0.1f, false, false);
			// The spacesuit has no footstep, jump or land sets, and it is the only material that
			// passes true to the first flag.
			physicsMaterialSpacesuit = new PhysicsMaterial(
				sndMetalCollisionHard, sndMetalCollisionMid, sndMetalCollisionLow, null,
				null, null, null,
				30000000f, 20000000f, 50000000f, 0f, 0.35f, 0.1f, true, false);
			// These registrations repeat on every construction of GameGlobals, after all materials
			// exist.
			MapRenderHelper.Init();
			DoorMapIconProvider.SetIconType(typeof(DoorMapIcon));
		}
	}
}
