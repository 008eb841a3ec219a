/*
 * Simulates one playable character that can be the player, a swapper clone or an NPC, and moves it
 * from keyboard and mouse input or from script commands. The constructor builds the animated
 * skeleton and subscribes handlers to the physics and scene notifiers. Init then creates the
 * physics rig: an upright box body with a wheel welded at its bottom. Each physics sub-step reads
 * the rig's velocity, checks fall damage and radiation, and runs Movement to apply impulses; the
 * after-update step runs Animate, which poses the skeleton, IK targets, head and held item from
 * that shared state. Update handles aiming, facing, clone collection and building the ragdoll
 * after death, and Remove unsubscribes everything the constructor registered.
 */
using System;
using System.Collections.Generic;
using AdvanceMath;
using TE;
using TheSwapper;

namespace TheSwapper
{
    /// <summary>
    /// The same class serves as player and clone (switched through IsClone) and as NPC (IsNpc). It
    /// implements the character, scripting, swapper-bullet and progress-listener contracts, so
    /// scripts, the game controller and item progress all drive one instance.
    /// </summary>
    public class CharacterControllableNew : Entity,
        ICharacterControllable, IScriptableCharacter, ISwapperBulletCollidable, IProgressChangeListener
    {
#region Constants and static fields

    /// <summary>
    /// Seconds of real time between two logged player positions when test data collection is on.
    /// Update adds realDeltatime to the timer, not deltaTime, so a changed game speed does not
    /// stretch the logging interval.
    /// </summary>
    const float POSITION_TESTDATA_LOG_TIME_BETWEEN = 2.5f;

    /// <summary>
    /// When true, a clone is not collected when the player touches it, it may still jump and walk
    /// after the player dies (isAllowedToMove || IsNpc), and its positions are never logged as test
    /// data.
    /// </summary>
    public bool IsNpc { get; set; }

    /// <summary>
    /// Each action accepts two or three keys. These fields are only read through IsKeyJumpDown,
    /// IsKeyLeftDown and the other key properties, and those switch to scripted input while
    /// scripted movement is enabled.
    /// </summary>
    readonly Key keyJump = Key.W;
	readonly Key keyJump2 = Key.Up;
	readonly Key keyJump3 = Key.Space;
	readonly Key keyLeft = Key.A;
	readonly Key keyLeft2 = Key.Left;
	readonly Key keyRight = Key.D;
	readonly Key keyRight2 = Key.Right;
	readonly Key keyDown = Key.S;
	readonly Key keyDown2 = Key.Down;

    /// <summary>
    /// Size of the upright movement box, also copied into the bounding box in Init. The wheel sits
    /// half the height (132.5) below the box centre, and the weld joint uses the same offset.
    /// </summary>
    readonly float movementBodyW = 56;
	readonly float movementBodyH = 265;
	/// <summary>
	/// Ledge probes are cast 160 above the body's centre. The ledge-hang joint is anchored 160 - 47
	/// = 113 above the centre, so the body hangs a little lower than the probe line.
	/// </summary>
	readonly float ledgeHangBodyH = 160;
	readonly float bodyHLedgeHangAdd = 47;

    /// <summary>
    /// Animations are looked up by name once per instance. Movement and Animate compare
    /// currentAnimation against these references to decide whether a new animation must be started.
    /// </summary>
    readonly SkeletonAnimation animStand = AnimationManager.GetSkeletonAnimation("stand");
	readonly SkeletonAnimation animWalk = AnimationManager.GetSkeletonAnimation("walk");
	readonly SkeletonAnimation animWalkBackwards = AnimationManager.GetSkeletonAnimation("walk_backwards");
	readonly SkeletonAnimation animRun = AnimationManager.GetSkeletonAnimation("run");
	readonly SkeletonAnimation animRunBackwards = AnimationManager.GetSkeletonAnimation("run_backwards");
	readonly SkeletonAnimation animPush = AnimationManager.GetSkeletonAnimation("push");
	readonly SkeletonAnimation animSlide = AnimationManager.GetSkeletonAnimation("slide");
	readonly SkeletonAnimation animSlideBackwards = AnimationManager.GetSkeletonAnimation("slide_backwards");
	readonly SkeletonAnimation animJump = AnimationManager.GetSkeletonAnimation("jump");
	readonly SkeletonAnimation animJumpRun = AnimationManager.GetSkeletonAnimation("jump_run");
	readonly SkeletonAnimation animFall = AnimationManager.GetSkeletonAnimation("fall");
	readonly SkeletonAnimation animLand = AnimationManager.GetSkeletonAnimation("land");
	readonly SkeletonAnimation animZerogStill = AnimationManager.GetSkeletonAnimation("zerog_still");
	readonly SkeletonAnimation animTeleportHover = AnimationManager.GetSkeletonAnimation("teleport_hover");
	readonly SkeletonAnimation animWalk2 = AnimationManager.GetSkeletonAnimation("walk2");

	/// <summary>
	/// Vertical offset from the movement body's position to the skeleton's base position. Init and
	/// Animate add ikYOffset to it, so landings can squash the skeleton without moving the physics
	/// body.
	/// </summary>
	readonly float bodyYOffset = 25;
    #endregion

    #region Private data

        // movement properties
        readonly float maxVelocityX = 420;
		/// <summary>
		/// On the ground the target speed is 420 when walking and 420 * 2.2 = 924 when running,
		/// pushing or pulling. Animate uses the same product to scale the run animation's speed.
		/// </summary>
		readonly float runVelocityMultiplier = 2.2f;
        /// <summary>
        /// Wobble phases, item offsets, key timers and running flags shared by Movement and
        /// Animate. The MovementState property can swap the whole object.
        /// </summary>
        CharacterMovementState movementState = new CharacterMovementState();

        /// <summary>
        /// Ledge detection geometry: the upper probe ray sits 4 units above the ledge line and both
        /// rays reach 26 units past the body's side in the facing direction.
        /// </summary>
        readonly float ledgehang_buffer = 4f;
		readonly float ledgehangXBufferIn = 26;
		readonly float ledgehangXBufferOut = 26;

        /// <summary>
        /// Reused by Animate for every overlap check and cleared at the start of each call, so no
        /// list is allocated per frame.
        /// </summary>
        readonly List<ICharacterControllable> overlappingClones = new List<ICharacterControllable>();
        bool isAlive = true;
        /// <summary>
        /// Seconds left before the ragdoll starts fading. When it drops below 9 (one second after
        /// death) the boots switch collision filters, and below 0 the fade starts.
        /// </summary>
        float deadFadeDelay = 10f;
        readonly bool isRagdollCollisionWithDynamicEnabled = true;
        /// <summary>
        /// Stays true until Update has added the general dead-body filter to the boots, so that
        /// switch happens only once.
        /// </summary>
        bool isRagdollCollisionWithDynamicEnabledBoot = true;

        readonly KeyboardState keyboard;
        readonly MouseState mouse;
        /// <summary>
        /// Rising-edge detection for jump: Update latches pressedJumpKey when the key goes from up
        /// to down. Movement consumes it. Because the latch stays set until consumed, a press made
        /// between physics steps is not lost.
        /// </summary>
        bool jumpKeyDownPrev;
        bool pressedJumpKey;
        /// <summary>
        /// Gates the whole ledge-hang check in the airborne branch of Movement.
        /// </summary>
        readonly bool canLedgehang;

        SkeletonAnimation currentAnimation;

        // movement
        Skeleton skeleton;
        /// <summary>
        /// bodyAngleOffset is damped toward zero while grounded. ikYOffset and ikYOffsetChangeSpd
        /// form a small spring that Animate uses to squash the skeleton after landings.
        /// </summary>
        float bodyAngleOffset;
        float ikYOffsetChangeSpd;
        float ikYOffset;
        AnimationJoint root_bodyJoint;
        AnimationJoint body_headJoint;
        AnimationJoint body_armleftupJoint;
        AnimationJoint body_armrightupJoint;
        AnimationJoint armrightup_armrightdownJoint;
        AnimationJoint body_legleftupJoint;
        AnimationJoint body_legrightupJoint;
        AnimationJoint body_head;
        AnimationJoint legrightup_legrightdown;
        AnimationJoint legleftup_legleftdown;
        Bone bodyBone;

        /// <summary>
        /// Starts at a large value meaning "long ago". Grab resets it to 0 and Animate counts it up
        /// while not grabbing.
        /// </summary>
        float timeSinceGrabbing = 999;
        float itemYOffset;
        float animationSpeed;
        float timeStanding;
        float zeroGLegAngle;
        float skeletonAngleOffset;
        float ragdollLightAngleOffset;
        float ragdollLightTargetAngleOffset;
        bool canRun = true;

        ISound sndLastFootstepSound;
        ISound sndLastJumpSound;
        ISound sndLastLandSound;
        float timeSinceLastFootStepSound;

        float bodyAngle;
        bool isOnGround;
        bool isOnGroundPrev;
        float groundTime;
        float airTimePrev;
        public float airTime;
        public float timeSinceLastJump;
        /// <summary>
        /// +1 for right, -1 for left. Update casts face to FacingDirection, and Movement multiplies
        /// speeds by (int)arrowKeyDownDirection, so the enum's values are used as this same ±1
        /// sign.
        /// </summary>
        protected int face;
        protected int facePrev;
        /// <summary>
        /// Count of current wheel contacts with a standable surface. BeginContact increments it and
        /// EndContact decrements it. Movement treats any value above zero as ground contact.
        /// </summary>
        int isMovementWheelOnGround;
        /// <summary>
        /// Remaining seconds of extra upward push while jump stays held. A jump sets it to 0.4, and
        /// releasing the key zeroes it.
        /// </summary>
        float variableJumpPower;
        bool isLedgehanging;
        float timeSinceLastLedgehang;

        /// <summary>
        /// nonrotatedVelocity is the body's world velocity. velocity is the same vector rotated
        /// into the gravity frame, so its Y component runs along gravity and its X component across
        /// it.
        /// </summary>
        AdvanceMath.Vector2D nonrotatedVelocity;
        float gravityDir;
        AdvanceMath.Vector2D velocity;
        AdvanceMath.Vector2D velocityPrev;
        AdvanceMath.Vector2D fallStartPos;
        AdvanceMath.Vector2D armStartPos;

        bool isPushing;
        readonly bool isPulling = false;
        bool isInZeroG;
        /// <summary>
        /// A counter rather than a flag so overlapping beams nest. The wheel's original density is
        /// restored only when the count returns to zero.
        /// </summary>
        uint isInTractorBeam;
        float wheelDensity;

        bool isTeleporting;

        /// <summary>
        /// Smoothed horizontal skeleton shift that Animate uses to spread clones standing on almost
        /// the same X position.
        /// </summary>
        float overlapCorrectionOffset;

        HeadLights headLights;
        protected NowShadowLayerColorsCanBeAskedDelegate shadowLayerUpdateDelegate;

        bool startedFading;

        /// <summary>
        /// Direction of the held movement key, or 0 when none is held. It is cast to int to sign
        /// the movement force and the air impulse.
        /// </summary>
        FacingDirection arrowKeyDownDirection;

		PhysicsMaterial groundMaterial;

        /// <summary>
        /// justJumped stops a second jump impulse in the step right after a jump. justTeleported
        /// limits TeleportToPosition to one move per frame and is cleared in Update.
        /// </summary>
        bool justJumped;
        bool justTeleported;

        AnimatedSkeletonBodyLights bodyLights;
        bool isDisappering;
        /// <summary>
        /// Orientation of the feet in degrees: 0 when upright and 180 after a flip around the X
        /// axis. Code across the file treats values between 90 and 270 as upside down.
        /// </summary>
        float footVecDir;
        /// <summary>
        /// Set by FlipAroundXAxis and applied at the start of the next physics sub-step, so body
        /// angle, wheel position and gravity reversal change together.
        /// </summary>
        bool shouldBeFlippedAroundXAxis;

        IPhysicsBody bodyCollidedWithOnDeath;

        protected Physicalized movementBody;
        protected Physicalized movementBodyWheel;
        protected IWeldJoint movementBodyWheelJoint;
        IRevoluteJoint ledgeHangJoint;
        PhysicsCollisionGroup collisionGroup;

        /// <summary>
        /// The delegates are stored so that Remove can unsubscribe the same instances that the
        /// constructor subscribed.
        /// </summary>
        protected PhysicsSubUpdateDelegate physicsUpdateDelegate;
        protected PhysicsSubUpdateDelegate physicsAfterUpdateDelegate;
        protected PhysicsBeginContactDelegate beginContactDelegate;
        protected PhysicsEndContactDelegate endContactDelegate;
        protected PhysicsPostSolveDelegate postSolveDelegate;

        /// <summary>
        /// Set in mid-air when the velocity jumps sharply after a long enough fall. The next
        /// landing then kills the character even if the remaining fall is short.
        /// </summary>
        bool dieOfNextImpact;
        SkeletonRagdoll ragdoll;
        Vector2D ragdollVelocity;

        /// <summary>
        /// canGrab marks a grab point in reach, grabbableObject is the last candidate, and
        /// grabbedObject is the one held by grabJoint. grabbedPointId indexes its GrabPositions.
        /// grabStartFace records the facing at grab time; turning around releases the grab.
        /// </summary>
        bool canGrab;
        bool isGrabbing;
        IGrabbablePhysicalized grabbableObject;
        IGrabbablePhysicalized grabbedObject;
        IRevoluteJoint grabJoint;
        int grabbedPointId;
        Vector2D lastGrabPos;
        float grabIKTargetInterpolation;
        int grabStartFace;

        readonly GameControllerBaseImpl gameController;
        bool hasItem;
        protected bool hasFaceLight;
        /// <summary>
        /// Set by Die_Private and consumed once in Update. The ragdoll is therefore built during
        /// the frame update even when death was triggered from a physics contact callback.
        /// </summary>
        bool dieNow;
        bool neverFadeRagdoll;
        float timeSinceLastPositionDataLogged;
        #endregion

        #region IScriptableCharacter methods
        /// <summary>
        /// Scripted-movement state. While isScriptedMovementEnabled is set, the key properties,
        /// running and the idle animation all read these fields instead of the keyboard.
        /// </summary>
        bool isScriptedMovementEnabled;
        bool isScriptedRunning;
        float scriptedJumpKeyPressRemaining;

        SkeletonAnimation scriptedAnimationCurrent;

        bool isScriptAnimatedAimAuto;
        float scriptAnimatedAimAngleTarget;
        float scriptAnimatedAimAngleSpeed;
        float scriptAnimatedAimAngleInterpolation;

        float lastAimAngleBeforeScriptedAimEnabled;
        /// <summary>
        /// Blend weight between lastAimAngleBeforeScriptedAimEnabled and the live aim. Update
        /// drives it toward 0 while scripted and back to 1 otherwise, and snaps it to 1 when the
        /// aim crosses to the other side.
        /// </summary>
        float defaultAimAngleInterpolation = 1;
        float lastAimAngleBeforeForcedGroundAimEnabled;
        float forcedAimToGroundAimAngleInterpolation;
        float forcedAimAngleInAirOffset;

        float forcedAimTargetNodeInterpolation;

        /// <summary>
        /// Scripted walk-until target: Movement stops scripted movement once the body's X passes
        /// scriptMoveTargetX, in the direction chosen by scriptStopWhenXIsGreater, and clears the
        /// flag.
        /// </summary>
        bool useScriptMoveTargetX;
        float scriptMoveTargetX;
        bool scriptStopWhenXIsGreater;

        /// <summary>
        /// One-shot X trigger: once the body's X passes the target, Movement fires
        /// scriptTriggerXTriggerGroup and clears useScriptTriggerTargetX.
        /// </summary>
        bool useScriptTriggerTargetX;
        float scriptTriggerTargetX;
        bool scriptTriggerWhenXIsGreater;
        string scriptTriggerXTriggerGroup;

        bool useScriptedFacingDirectionAfterStopped;
        FacingDirection scriptedFacingDirectionAfterStopped;

        /// <summary>
        /// Scripted movement starts stopped and facing right until SetScriptedMovementWalking or a
        /// similar call releases it.
        /// </summary>
        bool isScriptedStopped = true;
        FacingDirection scriptedMovementDirection = FacingDirection.FacingRight;
        bool isScriptedFollowingMainCharacterY;
        #endregion

        #region Game modding specific
        /// <summary>
        /// Protection flags are set by OnProgressChanged when the matching collectible's progress
        /// key changes; radiation and oxygen state accumulates through TakeAreaDamage.
        /// </summary>
        bool hasOxygenTank;
        bool hasRadiationProtection;
        bool hasTeslaSuit;
        /// <summary>
        /// Radiation starts to decay only after 1 second without new damage. Beyond 100 the
        /// character dies. A vacuum kills after 15 seconds of accumulated exposure.
        /// </summary>
        readonly float RADIATION_HEALING_DELAY = 1;
        readonly float RADIATION_DAMAGE_MAX = 100;
        readonly float VACUUM_TIME_MAX = 15;
        float timeSinceLastRadiationDamage;
        float radiationDamage;
        float secondsOfOxygenUsed;
        #endregion

        /// <summary>
        /// Builds the skeleton (with custom textures when a prefix is given), caches the joints and
        /// subscribes to the physics and scene notifiers. Init must run before the first physics
        /// sub-step, because OnPhysicsSubUpdate and Movement dereference the movement bodies that
        /// Init creates.
        /// </summary>
        public CharacterControllableNew(bool isClone, GameControllerBaseImpl controller, string customTextureNamePrefix)
        {
            defaultAimAngleInterpolation = 1;
            IsCameraControllable = true;
            CanUseSwapperDevice = true;

            if (customTextureNamePrefix != null)
            {
                skeleton = Skeleton.CreateBasicCharacterSkeleton(customTextureNamePrefix);
            } else {
                skeleton = Skeleton.CreateBasicCharacterSkeleton();
            }
            skeleton.SetAlternativeInterpolationSpeedJoints(alternativeInterpolationSpeedJointNames);
			root_bodyJoint = skeleton.GetJoint("root_body");
			body_headJoint = skeleton.GetJoint("body_head");
			body_armleftupJoint = skeleton.GetJoint("body_armleftup");
			body_armrightupJoint = skeleton.GetJoint("body_armrightup");
			armrightup_armrightdownJoint = skeleton.GetJoint("armrightup_armrightdown");
			body_legleftupJoint = skeleton.GetJoint("root_legleftup");
			body_legrightupJoint = skeleton.GetJoint("root_legrightup");
			body_head = skeleton.GetJoint("body_head");
			legrightup_legrightdown = skeleton.GetJoint("legrightup_legrightdown");
			legleftup_legleftdown = skeleton.GetJoint("legleftup_legleftdown");
			bodyBone = skeleton.GetBone("body");
			root_bodyJoint.LowPassEnabled = true;

			// A clone's skeleton starts fully faded and fades in. The player's skeleton is shown
			// at once, and only the player is announced to the controller through OnPlayerCreate.
			if (isClone)
			{
				skeleton.SetFade(0);
				skeleton.FadeIn();
			}
			else
			{
				skeleton.SetFade(1);
				controller.OnPlayerCreate(this);
			}

			keyboard = InputManager.GetInput(0).KeyboardState;
			mouse = InputManager.GetInput(0).MouseState;

			isUpdatedAlways = true;
			isRenderedAlways = true;

			IsClone = isClone;
			gameController = controller;

			// face and facePrev both start at 1, so the first Update sees no change of facing and
			// does not call Flip.
			FacingDirection = FacingDirection.FacingRight;
			Face = 1;
			facePrev = 1;

			// Five physics notifiers and one scene notifier are subscribed. Remove unsubscribes
			// each of them with the stored delegate.
			beginContactDelegate = BeginContact;
			PhysicsManager.Core.PhysicsBeginContactNotifier += beginContactDelegate;

			endContactDelegate = EndContact;
			PhysicsManager.Core.PhysicsEndContactNotifier += endContactDelegate;

			physicsUpdateDelegate = OnPhysicsSubUpdate;
			PhysicsManager.Core.PhysicsSubUpdateNotifier += physicsUpdateDelegate;

			physicsAfterUpdateDelegate = PhysicsAfterUpdate;
			PhysicsManager.Core.PhysicsAfterUpdateNotifier += physicsAfterUpdateDelegate;

			postSolveDelegate = PostSolve;
			PhysicsManager.Core.PhysicsPostSolveNotifier += postSolveDelegate;

			shadowLayerUpdateDelegate = OnShadowLayerColorUpdate;
			SceneManager.CurrentScene.ShadowLayerColorsCanBeAskedNotifier += shadowLayerUpdateDelegate;

			bodyLights = new AnimatedSkeletonBodyLights();
		}

        public Physicalized MovementBody
        {
            get { return movementBody; }
        }

        public Physicalized MovementBody2
        {
            get { return movementBodyWheel; }
        }

        /// <summary>
        /// Sizes the bounding box and creates the rig: a rotation-locked box and a wheel welded at
        /// its bottom. It creates the head lights and poses the skeleton once, so armStartPos and
        /// the head position are valid before the first Update.
        /// </summary>
        public void Init(Vector3D position, PhysicsCollisionGroup group)
		{
			Position = position;

			// bounding box
			OBRect2D bb = (OBRect2D)BoundingShape;
			bb.XPos = bb.XPos;
			bb.Width = movementBodyW;
			bb.Height = movementBodyH;
			bb.CenterXOffset = movementBodyW * 0.5f;
			bb.CenterYOffset = movementBodyH * 0.5f;

			collisionGroup = group;
			// movement physic bodies
			movementBody = new Physicalized(new Vector3D(), movementBodyW, movementBodyH, 0.2548f, group, true);
			// The box has no friction so it slides along walls. Grip comes only from the wheel,
			// whose friction Movement changes between 0, 1, 10 and 15 by situation.
			movementBody.PhysicsBody.Friction = 0f;
			movementBody.PhysicsBody.ParentEntity = this;
			movementBody.PhysicsBody.SpecialId = 5;
			movementBody.PositionCanBeReseted = false;
			movementBody.PhysicsBody.CollidesWithGroup = (Int16)(PhysicsCollisionGroup.CharactersAndItems |
				PhysicsCollisionGroup.Exit);

			movementBodyWheel = new Physicalized(new Vector3D(), 31f, 0.955966f, group, true);
			movementBodyWheel.PhysicsBody.Friction = 10f;
			movementBodyWheel.Restitution = 0;
			movementBodyWheel.PhysicsBody.ParentEntity = this;
			movementBodyWheel.PhysicsBody.SpecialId = 6;
			movementBodyWheel.PositionCanBeReseted = false;

			// Rotation is locked here. Update unlocks it each frame while in zero gravity and
			// locks it again once gravity returns.
			movementBody.PhysicsBody.FixedRotation = true;
			movementBody.PhysicsBody.CollidesWithGroup = (Int16)(PhysicsCollisionGroup.CharactersAndItems |
				PhysicsCollisionGroup.Exit);

			movementBody.PhysicsBody.Position = position.ToVector2D();
			// The wheel starts half the box height (132.5) below the box centre. Positive Y points
			// toward the feet here, since jumps push with negative Y impulses.
			movementBodyWheel.PhysicsBody.Position = position.ToVector2D() + new Vector2D(0f, movementBodyH * 0.5f);
			CreateMovementBodyJoints();

			headLights = new HeadLights(position, hasFaceLight, !IsClone);
			if (headLights.LensFlare != null)
				headLights.LensFlare.gameController = gameController;
			headLights.SetIsClone(IsClone);

			// Posing with a zero time step gives the joints valid world positions, so armStartPos
			// can be read right after.
			skeleton.basePosition = (movementBody.PhysicsBody.Position + new Vector2D(0f, bodyYOffset + ikYOffset)).ToVector3D();
			skeleton.UpdateAnimations(0);
			skeleton.UpdateIK(0);

			armStartPos = body_armleftupJoint.WorldPosition.ToVector2D();
			bodyLights.XPosition = bodyBone.Position.X;
			bodyLights.YPosition = bodyBone.Position.Y;
			bodyLights.ZAngle = bodyBone.ZAngle;

			Head.AsEntity.Position = body_head.ChildBone.CurrentWorldPos;
			Head.LightTargetAngle = -AimAngle;
			headLights.Update(0, 0);
			bodyLights.Update(0, 0);

			// The fall start begins at the spawn point, so the first landing measures its drop
			// from there and not from the origin.
			fallStartPos = position.ToVector2D();
		}

        /// <summary>
        /// While alive, it resolves the aim angle and facing (scripted, copied from the player for
        /// clones, or from the mouse), latches jump presses and handles clone collection. After
        /// death it builds the ragdoll once and manages its fade. Both paths then handle
        /// disappearance, the fire sound and the depth order.
        /// </summary>
        public override void Update(float deltaTime, float realDeltatime)
		{
			float moveKeyAngleY = 0f;
			if (!isAlive)
			{
				if (dieNow)
				{
					bodyLights.IsLightOn = false;

					UnGrab();

					// The ragdoll inherits the last physics step's velocity plus any force given
					// to DieOfImpact. For example, a velocity of (300, 0) and a force of (0, -200)
					// start the ragdoll at (300, -200).
					ragdollVelocity = velocityPrev + ragdollDeathAppliedForce;
					ragdoll = new SkeletonRagdoll(skeleton, gameController.characterManager, collisionGroup,
                        new Func<Vector2D, IPhysicsBody, IPhysicsBody, bool>(OnBodyCollisionWhenDead));
					ragdoll.SetVelocity(ragdollVelocity, TransferMomentumToRagdollFeet);

					ragdoll.SetAudioMaterial(Program.Assets.physicsMaterialSpacesuit);
					// The player's ragdoll never fades. A clone's ragdoll fades unless
					// SetScriptedMovementDead asked for it to stay.
					ragdoll.NeverFade = !IsClone || neverFadeRagdoll;

					// The ragdoll takes over from the physics rig and the animated skeleton, so
					// both are removed here.
					RemoveMovementBodies();
					skeleton.Remove();

					// when dead, reverse needed bodyparts gravity if player body is upside down
					if (footVecDir > 90 && footVecDir < 270)
					{
						ragdoll.ReverseGravity = true;
					}
					// The general filter drops ragdoll contacts with characters and items. The
					// boot filter keeps such a contact only depending on which body is higher,
					// with the comparison reversed when the character is flipped.
					ragdoll.AddOnCollisionEvent(OnBodyCollisionWhenDead);
					ragdoll.AddOnCollisionEventToBoots(OnBodyCollisionWhenDeadBoot);

					if (leakAirOnDeath)
					{
						AnimatedSkeletonBodyFx bodyFx = new AnimatedSkeletonBodyFx(ragdoll.RootBody);
						ragdoll.BodyFx = bodyFx;
					}

					ragdollLightAngleOffset = Head.AsEntity.ZAngle;
					ragdollLightTargetAngleOffset = Head.LightTargetAngle;
					dieNow = false;
				}

				deadFadeDelay -= deltaTime;

				// One second after death (the delay falls from 10 to below 9), the general filter
				// is added to the boots too. The flag ensures this happens once.
				if (deadFadeDelay < 9f && isRagdollCollisionWithDynamicEnabledBoot)
				{
					ragdoll.AddOnCollisionEventToBoots(OnBodyCollisionWhenDead);
					isRagdollCollisionWithDynamicEnabledBoot = false;
				}

				// Fading starts when the delay runs out. While the character manager has fewer
				// than 17 layers available, it can also start early with a 5% chance per frame.
				if ((deadFadeDelay < 0f && !startedFading) || (gameController.characterManager.LayersAvailable < 17 && Matf.Random.Bool(0.05f)))
				{
					ragdoll.FadeOutAndRemove(Remove);
					startedFading = true;
				}
			}
			else // alive
			{
				// The body lights glow only on the player while a voiceover plays and the player
				// has no rescue spacesuit.
				bodyLights.IsLightOn = gameController.subtitleHud != null && gameController.subtitleHud.IsPlayingVoiceover && !IsClone && !gameController.PlayerHasRescueSpacesuit;

				// Zero gravity means a gravity vector shorter than 1. In that case the body may
				// rotate freely, and the jump latch and body re-enabling below are skipped.
				isInZeroG = gameController.currentGravityVec.Magnitude < 1f;

				movementBody.PhysicsBody.FixedRotation = !isInZeroG;

				if (!isInZeroG)
				{
					// If the bodies were disabled, both are re-enabled and the weld joint is built
					// again before movement resumes.
					if (!movementBody.PhysicsBody.Enabled)
					{
						movementBody.PhysicsBody.Enabled = true;
						movementBodyWheel.PhysicsBody.Enabled = true;
						CreateMovementBodyJoints();
					}

					bool isJumpKeyDown = IsKeyJumpDown;
					if (!jumpKeyDownPrev)
					{
						if (isJumpKeyDown)
						{
							pressedJumpKey = true;
						}
					}
					jumpKeyDownPrev = isJumpKeyDown;
				}

				// aim angle
				if (isScriptedMovementEnabled)
				{
					// In scripted mode the blend runs to 0 at rate 1, moving the aim from the
					// angle captured at SetScriptingEnabled to the scripted angle. Auto aim
					// follows the walking direction (0 or 180 degrees), and
					// SetScriptedMovementAimAt turns toward its target at the given speed.
					defaultAimAngleInterpolation = Matf.InterpolateTowardsValue(defaultAimAngleInterpolation, 0f, deltaTime, 1);

					if (isScriptAnimatedAimAuto)
					{
						scriptAnimatedAimAngleInterpolation = Matf.InterpolateTowardsValue(scriptAnimatedAimAngleInterpolation, 0.0f, deltaTime,
							scriptAnimatedAimAngleSpeed);
					}
					else
					{
						scriptAnimatedAimAngleInterpolation = Matf.InterpolateTowardsValue(scriptAnimatedAimAngleInterpolation, 1f, deltaTime,
							scriptAnimatedAimAngleSpeed);
					}
					float keyAngle = (scriptedMovementDirection == FacingDirection.FacingRight) ? 0 : 180;
					keyAngle = Matf.InterpolateRadianAngles(Matf.ToRadians(keyAngle), Matf.ToRadians(scriptAnimatedAimAngleTarget),
						scriptAnimatedAimAngleInterpolation);
					AimAngle = Matf.ToDegrees(Matf.InterpolateRadianAngles(keyAngle,
						Matf.ToRadians(lastAimAngleBeforeScriptedAimEnabled), defaultAimAngleInterpolation));

					// Facing comes from the aim relative to the body. For example, an aim of 200
					// with a body angle of 0 gives 200, which is inside 90..270, so the character
					// faces left.
					float faceAngle = Matf.FitAngleTo360Degrees(AimAngle - bodyAngle);
					if (faceAngle > 90 && faceAngle < 270)
					{
						face = -1;
					}
					else
					{
						face = 1;
					}
				}
				else
				{
					// Outside scripting the blend returns to free aim at rate 2. The
					// forced-ground-aim blend moves toward 1 or 0 at rate 4, following
					// ForceAimItemToGroundAndMakeItemUnusable.
					defaultAimAngleInterpolation = Matf.InterpolateTowardsValue(defaultAimAngleInterpolation, 1f, deltaTime, 2);

					forcedAimToGroundAimAngleInterpolation = Matf.InterpolateTowardsValue(forcedAimToGroundAimAngleInterpolation,
						(ForceAimItemToGroundAndMakeItemUnusable ? 1 : 0), deltaTime, 4);

					// If the aim and the stored pre-script aim are on opposite sides (left half
					// versus right half), the blend snaps to 1. For example, a stored 30 and a
					// current 200 snap straight to the live aim.
					if ((AimAngle > 90f && AimAngle < 270f && (lastAimAngleBeforeScriptedAimEnabled <= 90 || lastAimAngleBeforeScriptedAimEnabled >= 270)) ||
						((AimAngle < 90 || AimAngle > 270) && (lastAimAngleBeforeScriptedAimEnabled >= 90 && lastAimAngleBeforeScriptedAimEnabled <= 270)))
					{
						defaultAimAngleInterpolation = 1;
					}

					// Clones mirror the player's aim angle and derive their own facing from it
					// relative to their body angle.
					if (IsClone)
					{
						AimAngle = gameController.playerCharacter.AimAngle;
						float faceAngle = Matf.FitAngleTo360Degrees(AimAngle - bodyAngle);
						if (faceAngle > 90 && faceAngle < 270)
						{
							face = -1;
						}
						else
						{
							face = 1;
						}
					}
					else
					{
						// The player aims at the mouse, or at the forced target node when one is
						// set. armVec runs from the shoulder to the target, shifted 50 units
						// against the body's rotation. fromAimToMouse is measured from the body
						// centre at shoulder height, because the shoulder's X offset is zeroed.
						Vector2D aimatPos = mouse.WorldPosition;
						if (ForceAimTargetNodeId != 0)
						{
							aimatPos = TargetNode.GetTargetNodeFromCurrentSceneWithId(ForceAimTargetNodeId).Position.ToVector2D();
						}
						Vector2D armVec = aimatPos - armStartPos + new Vector2D(0f, -50f).Rotated(-Matf.ToRadians(movementBody.PhysicsBody.Angle));
						Vector2D armOffset = armStartPos - movementBody.Position.ToVector2D();
						armOffset.X = 0;
						Vector2D aimAtOffset = movementBody.Position.ToVector2D() + armOffset;
						Vector2D fromAimToMouse = aimatPos - aimAtOffset;

						// In zero gravity both vectors are rotated by the gravity angle, and the
						// facing vector also by the body angle, so left and right stay relative to
						// the floating body.
						if (isInZeroG)
						{
							moveKeyAngleY = gameController.currentGravityVec.Angle;
						}

						armVec.Rotate(-moveKeyAngleY);
						fromAimToMouse.Rotate(-moveKeyAngleY);

						if (isInZeroG)
						{
							fromAimToMouse.Rotate(-Matf.ToRadians(bodyAngle));
						}

						AimAngle = Matf.ToDegrees(armVec.Angle);
						// A zero-length armVec can give a NaN angle. It is replaced with 0 so the
						// NaN does not spread into the head and arm angles.
						if (float.IsNaN(AimAngle))
						{
							AimAngle = 0;
						}

						if (defaultAimAngleInterpolation < 1f)
						{
							AimAngle = Matf.ToDegrees(Matf.InterpolateRadianAngles(Matf.ToRadians(lastAimAngleBeforeScriptedAimEnabled),
								Matf.ToRadians(AimAngle), defaultAimAngleInterpolation));
						}

						#region Face according to the mouse
						// Facing has a dead zone of 20 units. Facing right with the mouse 15 units
						// to the left keeps facing right, while 25 units to the left turns the
						// character left.
						float faceOffsetDivider = 20f;

						fromAimToMouse.Rotate(Matf.ToRadians(footVecDir));

						if (face == -1 && fromAimToMouse.X > faceOffsetDivider)
						{
							face = 1;
						}
						else if (face == 1 && fromAimToMouse.X < -faceOffsetDivider)
						{
							face = -1;
						}

						if (face != facePrev)
						{
							defaultAimAngleInterpolation = 1;
						}
						FacingDirection = (FacingDirection)face;
						#endregion
					}
				}
				// Flip mirrors the lights and skeleton only when the facing changed in this frame.
				// facePrev is updated afterwards, so each change flips exactly once.
				if (face != facePrev)
				{
					Flip();
				}
				facePrev = face;
				// isRunning is set to true each frame. Movement's grounded branch overwrites it
				// with !isPushing && IsRunning during physics, and the previous value feeds
				// Animate's restart of the run wobble.
				movementState.isRunningPrev = movementState.isRunning;
				movementState.isRunning = true;

				if (IsClone)
				{
					// A living, non-NPC clone within 50 units of the player (squared distance
					// 2500) is collected: a sound plays and it fades out.
					if (!isDisappering && !IsNpc && gameController.playerCharacter != null && gameController.playerCharacter.IsAlive)
					{
						if ((gameController.playerCharacter.Position - Position).MagnitudeSq < (50f * 50f))
						{
							SoundManager.PlaySound(Program.Assets.sndSwapperCloneCollect, gameController.playerCharacter.Position, 0.1f, 0.1f);
							FadeOutAndRemove();
						}
					}
				}

				// Cleared once per frame, so TeleportToPosition moves the rig at most once per
				// frame.
				justTeleported = false;

				#region AI test data
				if (PrivateConfig.TestDataCollectionEnabled)
				{
					if (!IsClone && !IsNpc)
					{
						timeSinceLastPositionDataLogged += realDeltatime;

						if (timeSinceLastPositionDataLogged > POSITION_TESTDATA_LOG_TIME_BETWEEN)
						{
							new TestDataPosition(position.ToVector2D(), gameController.CurrentLevelName, TestDataPositionType.Player);
							timeSinceLastPositionDataLogged = 0f;
						}
					}
				}
				#endregion
			}

			// A disappearing character is removed when its skeleton fade reaches 0. A held item
			// fades and is dropped first.
			if (isDisappering && skeleton.GetFade() == 0)
			{
				if (Item != null)
				{
					Item.FadeAndRemove();
					DropItem();
				}
				Remove();
			}

			// The looping fire sound started by SetDamageEffect is moved to the character every
			// frame.
			if (damageEffectEnabled && damageType == LethalAreaPolygon.DamageTypeEnum.Fire && fireDamageSoundPlayer != null)
			{
				fireDamageSoundPlayer.Position = position;
			}

			// make sure player always gets behind all the objects so that it looks the most natural
			ZPosition = -20;

			base.Update(deltaTime, realDeltatime);
		}

        /// <summary>
        /// Removes the rig and skeleton, unsubscribes every handler the constructor registered,
        /// removes the lights and returns the collision group to the character manager.
        /// RemoveMovementBodies checks for null, so calling this after the ragdoll took over does
        /// not remove the rig twice.
        /// </summary>
        public override void Remove()
		{
			// settings this false fixes some bug when player is teleporting (duplicating collectables)
			isAlive = false;

			RemoveMovementBodies();

			PhysicsManager.Core.PhysicsSubUpdateNotifier -= physicsUpdateDelegate;
			PhysicsManager.Core.PhysicsAfterUpdateNotifier -= physicsAfterUpdateDelegate;
			PhysicsManager.Core.PhysicsBeginContactNotifier -= beginContactDelegate;
			PhysicsManager.Core.PhysicsEndContactNotifier -= endContactDelegate;
			PhysicsManager.Core.PhysicsPostSolveNotifier -= postSolveDelegate;
			SceneManager.CurrentScene.ShadowLayerColorsCanBeAskedNotifier -= shadowLayerUpdateDelegate;
			skeleton.Remove();
			headLights.Remove();
			bodyLights.Remove();
			gameController.characterManager.FreeCharacterGroup(collisionGroup);
			base.Remove();
		}

        /// <summary>
        /// Runs once per physics sub-step. It applies a deferred X-axis flip, advances radiation
        /// damage and the HUD, detects deadly falls, and then runs Movement. All of it is skipped
        /// after death.
        /// </summary>
        private void OnPhysicsSubUpdate(float deltaTime)
		{
			// The gravity angle plus 90 degrees is used to rotate world velocity into the gravity
			// frame stored in velocity. nonrotatedVelocity keeps the raw copy that Movement later
			// rotates into the feet frame.
			float gravAngle = gameController.currentGravityVec.Angle + (float)(Math.PI * 0.5f);
			velocityPrev = velocity;

			if (isAlive)
			{
				velocity = movementBody.PhysicsBody.Velocity;
				nonrotatedVelocity = velocity;
				velocity.Rotate(-gravAngle);
                // The flip requested by FlipAroundXAxis is applied here. The wheel is mirrored
                // through the body's centre, the body is turned to 180 or 0, footVecDir follows,
                // both bodies are woken and gravity is reversed on both.
                if (shouldBeFlippedAroundXAxis)
                {
                    var updatedAngle = Matf.FitAngleTo360Degrees(IsFlippedAroundXAxis ? 180 : 0);
                    var toUpdatedPosition = movementBody.PhysicsBody.Position;
                    var wheelOffset = movementBodyWheel.PhysicsBody.Position - toUpdatedPosition;
                    movementBodyWheel.PhysicsBody.Position = toUpdatedPosition - wheelOffset;
                    movementBody.PhysicsBody.Angle = updatedAngle;
                    footVecDir = updatedAngle;
                    movementBody.PhysicsBody.IsAwake = true;
                    movementBodyWheel.PhysicsBody.IsAwake = true;
                    movementBody.PhysicsBody.ReverseGravity = IsFlippedAroundXAxis;
                    movementBodyWheel.PhysicsBody.ReverseGravity = movementBody.PhysicsBody.ReverseGravity;
                    shouldBeFlippedAroundXAxis = false;
                }

                // Radiation above 100 kills. Above 0.01 the HUD shows until 1 second passes
                // without new damage; then the damage decays toward zero at rate 2 and the HUD
                // hides. At or below 0.01 the HUD is hidden.
                if (radiationDamage > RADIATION_DAMAGE_MAX)
                {
                    DieOfRadiation();
                    if (!IsClone)
                    {
                        gameController.radiationHud.IsDisplayed = false;
                    }
                }
                else if (radiationDamage > 0.01f)
                {
                    if (!IsClone)
                    {
                        gameController.radiationHud.IsDisplayed = true;
                    }
                    if (timeSinceLastRadiationDamage < RADIATION_HEALING_DELAY)
                    {
                        timeSinceLastRadiationDamage += deltaTime;
                    }
                    else
                    {
                        radiationDamage = Matf.InterpolateTowardsZero(radiationDamage, deltaTime, 2);
                        if (!IsClone)
                        {
                            gameController.radiationHud.IsDisplayed = false;
                        }
                    }
                }
                else if (!IsClone && gameController.radiationHud != null)
                {
                    gameController.radiationHud.IsDisplayed = false;
                }
                if (!IsClone && gameController.radiationHud != null)
                {
                    // The HUD effect strength is the damage fraction; for example, 50 damage gives
                    // 0.5.
                    gameController.radiationHud.EffectVisiblity = radiationDamage / RADIATION_DAMAGE_MAX;
                }

                if (movementBody != null)
                {
                    Vector2D deltaVelo = velocity - velocityPrev;
                    float veloDeltaMag = deltaVelo.Magnitude;
                    // The deadly fall height scales with start gravity: 16000 / StartGravityY, for
                    // example 400 units when StartGravityY is 40.
                    float ragdollYVeloThreshold = 16000f / gameController.StartGravityY;

                    // A velocity change above 2300 in one step, more than 0.2 s after a jump,
                    // marks a hit. If by then the body has dropped more than the threshold in the
                    // feet direction, the next landing is fatal. For example, with a fall start at
                    // Y 0 and the body at Y 500, dir3.Y is -500, which is below -400.
                    if (veloDeltaMag > 2300f && timeSinceLastJump > 0.2f)
                    {
                        int dirBotVec = (footVecDir < 90 || footVecDir > 270) ? 1 : -1;
                        Vector2D dir3 = fallStartPos - movementBody.PhysicsBody.Position;
                        if ((dirBotVec * dir3.Y) < -ragdollYVeloThreshold)
                        {
                            dieOfNextImpact = true;
                        }
                    }
                    // The fall start is reset when leaving the ground, when vertical velocity
                    // changes sign (the top of an arc), and all the time inside a tractor beam, so
                    // only the final descent counts.
                    if (!isOnGround && (isOnGroundPrev || Math.Sign(velocity.Y) != Math.Sign(velocityPrev.Y) || isInTractorBeam > 0))
                    {
                        fallStartPos = movementBody.PhysicsBody.Position;
                    }
                    else if (isOnGround && !isOnGroundPrev)
                    {
                        int dirBotVec = (footVecDir < 90 || footVecDir > 270) ? 1 : -1;
                        Vector2D dir3 = fallStartPos - movementBody.PhysicsBody.Position;
                        float ragdollThreshold = dirBotVec * dir3.Y;
                        if (dieOfNextImpact || ragdollThreshold < -ragdollYVeloThreshold)
                        {
                            DieOfImpact();
                        }
                        dieOfNextImpact = false;

                        fallStartPos = movementBody.PhysicsBody.Position;
                    }
                    isOnGroundPrev = isOnGround;
                }
                Movement(deltaTime);
            }
		}

		/// <summary>
		/// Applies all per-step movement. It probes the walls and ground, then handles push
		/// detection, grabbing, ledge hanging, jumping, ground walking or air control, and picks
		/// the animation. Zero gravity gets its own damping branch. The ledge-hang branch returns
		/// early, so jumping and walking are skipped while hanging.
		/// </summary>
		void Movement(float deltaTime)
		{
			isOnGroundPrev = isOnGround;
			airTimePrev = airTime;

			// bodyAngle is the negated Z angle of the body. Update and Animate use it to measure
			// the aim relative to the body.
			bodyAngle = -movementBody.ZAngle;

			float jumpFallAngleAdd = (float)(Math.PI * 1.5f);
			// gravityDir turns the gravity angle into the frame used to aim the air-control and
			// air-drag impulses.
			gravityDir = gameController.currentGravityVec.Angle - jumpFallAngleAdd;

			float radAngle = Matf.ToRadians(footVecDir);
			// A clone may move only while the player lives, and the player only while alive. NPCs
			// bypass this check where it is tested.
			bool isAllowedToMove = (gameController.playerCharacter != null && gameController.playerCharacter.IsAlive) || (!IsClone && isAlive);

			// vel is the velocity in the feet frame, so its Y component is positive when falling
			// toward the feet, whichever way gravity points.
			Vector2D vel = nonrotatedVelocity.Rotated(radAngle);

			const PhysicsCollisionGroup groundCollisionMask = PhysicsCollisionGroup.PlayerAndWorld | PhysicsCollisionGroup.MovableWorld;

			Vector2D wheelBottomOffset = new Vector2D(0, 40);

			float moveAngleX = 0;
			float moveImpulse = 0.62f;
			float jumpImpulse = 1.3f;
			float runningAddImpulse = 0.09f;
			float airMoveImpulseMaxVelo = 450f;
			float airMoveResistance = 0.008f;
			float freeJumpFromLedgeDelay = 0.3f;
			float variableJumpPowerMultiplier = 0.4f;
			float forceJumpSpd = 0.1f;
			// Coyote-time window after leaving the ground: max(0.05, 0.1 * GameSpeed), which is
			// 0.1 s at GameSpeed 1 and 0.05 s at GameSpeed 0.3.
			float justGroundedFrictionThreshold = Math.Max(0.05f, 0.1f * GameStateController.GameSpeed);

			#region Timers
			timeSinceLastJump += deltaTime;

			// justJumped lasts only through the step in which the jump happened.
			if (timeSinceLastJump > deltaTime)
			{
				justJumped = false;
			}
			#endregion

			#region Constants
			float landingFromAirTimeThreshold = 0.33f;
			float pushMoveResistance = 0.01f;
			float ledgeHangTimeoutWhenMovingAway = 0.12f;
			#endregion

			#region WASD buttons
			// A scripted jump holds the virtual jump key for the requested seconds. IsKeyJumpDown
			// reports true while time remains.
			if (scriptedJumpKeyPressRemaining > 0)
			{
				scriptedJumpKeyPressRemaining -= deltaTime;
			}

			// Scripted walk-until: once X passes the target in the configured direction, the flag
			// is cleared and scripted movement stops. This also applies a queued facing direction.
			if (useScriptMoveTargetX)
			{
				if (scriptStopWhenXIsGreater)
				{
					if (movementBody.PhysicsBody.Position.X > scriptMoveTargetX)
					{
						useScriptMoveTargetX = false;
						SetScriptedMovementStop();
					}
				}
				else
				{
					if (movementBody.PhysicsBody.Position.X < scriptMoveTargetX)
					{
						useScriptMoveTargetX = false;
						SetScriptedMovementStop();
					}
				}
			}

			// The scripted X trigger fires its trigger group once and then disarms.
			if (useScriptTriggerTargetX)
			{
				if (scriptTriggerWhenXIsGreater)
				{
					if (movementBody.PhysicsBody.Position.X > scriptTriggerTargetX)
					{
						useScriptTriggerTargetX = false;
						TriggerHelper.TriggerTrueOnTriggerGroup(scriptTriggerXTriggerGroup);
					}
				}
				else
				{
					if (movementBody.PhysicsBody.Position.X < scriptTriggerTargetX)
					{
						useScriptTriggerTargetX = false;
						TriggerHelper.TriggerTrueOnTriggerGroup(scriptTriggerXTriggerGroup);
					}
				}
			}

			// Pulls this character toward the player's Y with an impulse proportional to the
			// distance. For example, 100 units at dt 1/60 gives an impulse of about 0.001 per
			// step.
			if (isScriptedFollowingMainCharacterY && gameController != null && gameController.playerCharacter != null)
			{
				Vector3D dist = gameController.playerCharacter.Position - Position;
				Vector2D impulse = new Vector2D(0, dist.Y * 0.0006f * deltaTime);
				movementBody.PhysicsBody.ApplyLinearImpulse(ref impulse);
			}

			#endregion

			#region Running and pushing/pulling

			if (!isInZeroG)
			{
				bool isLeftKeyDown = IsKeyLeftDown;
				bool isRightKeyDown = IsKeyRightDown;

				#region Check left and right walls

				Vector2D collisionPoint;
				Vector2D collisionNormal;
				const float radialHorizontalOffset = 31;
				const float feetHorizontalOffset = 34;
				const float checkLength = 165;
				const float fromBottom = 135;

				// Probes use the physics position that is not interpolated, so they match the
				// solver's state rather than the rendered one.
				Vector2D playerPosition = movementBody.PhysicsBody.PositionNonInterpolated;

				#region Wheel touching walls check
				// Two point probes 31 units left and right and 165 units toward the feet test for
				// solid ground or wall near the wheel. A middle ray reaching 185 units down finds
				// the ground directly below and returns its normal for the slope checks.
				Vector2D collisionCheckPosMiddle = new Vector2D(0, checkLength + 20).Rotated(radAngle);
				Vector2D collisionCheckPos = new Vector2D(-radialHorizontalOffset, checkLength).Rotated(radAngle);
				bool isTouchingWallToTheLeft = PhysicsManager.Core.CheckForCollisions(playerPosition + collisionCheckPos, groundCollisionMask) != null;

				collisionCheckPos = new Vector2D(radialHorizontalOffset, checkLength).Rotated(radAngle);
				bool isTouchingWallToTheRight = PhysicsManager.Core.CheckForCollisions(playerPosition + collisionCheckPos, groundCollisionMask) != null;

				IPhysicsBody wheelBodyTouchingWallMiddle = PhysicsManager.Core.CheckForRayCollisions(playerPosition, playerPosition + collisionCheckPosMiddle,
					groundCollisionMask, null, out collisionPoint, out collisionNormal);
				bool isTouchingGroundMiddle = wheelBodyTouchingWallMiddle != null;
				#endregion

				#region Feet thouching walls check
				// Feet probes 34 units out at 135 units down. Only PlayerAndWorld bodies count as
				// walls that block movement; isFeetTouchingLeft accepts any ground-mask body and
				// is used for the wall-slide animation.
				collisionCheckPos = new Vector2D(-feetHorizontalOffset, fromBottom).Rotated(radAngle);
				IPhysicsBody feetBodyTouchingWallLeft = PhysicsManager.Core.CheckForCollisions(playerPosition + collisionCheckPos, groundCollisionMask);

				collisionCheckPos = new Vector2D(feetHorizontalOffset, fromBottom).Rotated(radAngle);
				IPhysicsBody feetBodyTouchinWallRight = PhysicsManager.Core.CheckForCollisions(playerPosition + collisionCheckPos, groundCollisionMask);

				bool isFeetTouchingLeft = feetBodyTouchingWallLeft != null;
				bool isCharacterTouchingWallRight = feetBodyTouchinWallRight != null && feetBodyTouchinWallRight.CollisionGroup == PhysicsCollisionGroup.PlayerAndWorld;
				bool isCharacterTouchingWallLeft = feetBodyTouchingWallLeft != null && feetBodyTouchingWallLeft.CollisionGroup == PhysicsCollisionGroup.PlayerAndWorld;

				// The probes rotate with the feet, so after an X-axis flip the left probe lands on
				// the world's right. Swapping the flags keeps them in world terms.
				if (IsFlippedAroundXAxis)
				{
					bool temp = isCharacterTouchingWallLeft;
					isCharacterTouchingWallLeft = isCharacterTouchingWallRight;
					isCharacterTouchingWallRight = temp;
				}
				#endregion

				wheelBottomOffset = wheelBottomOffset.Rotated(radAngle);
				bool isWheelBottomTouchingSomething = PhysicsManager.Core.CheckForCollisions(movementBodyWheel.PhysicsBody.Position + wheelBottomOffset, groundCollisionMask) != null;
				bool isSlowEnoughToLand = Math.Abs(velocity.Y) < 15;
				// On ground unless ledge hanging. Contacts, the bottom probe or the side probes
				// count only when vertical speed in the gravity frame is below 15. A hit of the
				// middle ray counts at any speed.
				isOnGround = !isLedgehanging &&
					(((isMovementWheelOnGround > 0 || isWheelBottomTouchingSomething || isTouchingWallToTheLeft || isTouchingWallToTheRight) && isSlowEnoughToLand) || isTouchingGroundMiddle);

				if (wheelBodyTouchingWallMiddle != null && wheelBodyTouchingWallMiddle.PhysicsMaterial != null)
					groundMaterial = wheelBodyTouchingWallMiddle.PhysicsMaterial;
				#endregion

				#region Pushing/pulling
				float pushPullXOffset = 103f;
				float pushPullYOffset = 30;

				const float checkWidthHalf = 93;
				const float checkHeight = 70;
				playerPosition = movementBody.PhysicsBody.Position;
				// Push probe: 93 units ahead in the facing direction and 70 down, mirrored when
				// flipped. Any grabbable ground-mask body there marks the character as pushing.
				Vector2D offset = ((IsFlippedAroundXAxis ? -1 : 1) * new Vector2D(checkWidthHalf * face, checkHeight));
				var sideBodyTouched = PhysicsManager.Core.CheckForCollisions(playerPosition + offset, groundCollisionMask, IsGrabbable);
                isPushing = sideBodyTouched != null;

                #endregion

                #region Grabbing
                bool isGrabKeyDown = keyboard.IsDown(Program.Assets.KeyInteract);

				// Objects moving vertically faster than 310 can't be grabbed, and a held object
				// that exceeds it is released.
				float maxGrabVelo = 310f;

				if (!isGrabbing)
				{
					bool usedPreciseGrab = false;

					// Precise grab: a 170-unit ray from the shoulder along the aim, shifted
					// sideways by the item's Y offset, looks for a grabbable movable body. A hit
					// passes the exact hit point to TryGrab.
					float preciseGrabLength = 170f;
					Vector2D preciseGrabPosRelative = new Vector2D(preciseGrabLength, -itemYOffset * face).Rotated(Matf.ToRadians(AimAngle));
					preciseGrabPosRelative.Magnitude = preciseGrabLength;
					Vector2D preciseGrabPos = armStartPos + preciseGrabPosRelative;

					Vector2D precisePreciseCollPos;
					Vector2D precisePreciseCollNorm;
					var preciseGrabBody = PhysicsManager.Core.CheckForRayCollisions(armStartPos, preciseGrabPos, PhysicsCollisionGroup.MovableWorld,
						out precisePreciseCollPos, out precisePreciseCollNorm, IsGrabbable);

					if (preciseGrabBody != null)
					{
                        sideBodyTouched = preciseGrabBody;
						usedPreciseGrab = true;

						var grabbedEntityPrecise = sideBodyTouched.ParentEntity;
                        var grabbedEntityPrecise2 = grabbedEntityPrecise as IGrabbablePhysicalized;
                        if (grabbedEntityPrecise2 != null && grabbedEntityPrecise2.CanBeGrabbed && Math.Abs(grabbedEntityPrecise2.PhysicsBody.Velocity.Y) < maxGrabVelo)
						{
							TryGrab(grabbedEntityPrecise2, precisePreciseCollPos, usedPreciseGrab, isGrabKeyDown);
						}
					}
					else
					{
						canGrab = false;
					}

					// Fallback probe 103 units ahead and 30 down, rotated with the feet. It is
					// used only when no precise grab happened. An already found push body takes
					// priority over it.
					offset = (new Vector2D(pushPullXOffset * face, pushPullYOffset)).Rotated(Matf.ToRadians(footVecDir));

					if (!isGrabbing)
					{
						usedPreciseGrab = false;

						if (sideBodyTouched == null)
						{
							var grabbedPreciseBody3 = PhysicsManager.Core.CheckForCollisions(playerPosition + offset, PhysicsCollisionGroup.MovableWorld, IsGrabbable);
							sideBodyTouched = grabbedPreciseBody3;
						}

						if (sideBodyTouched != null)
						{
                            if (sideBodyTouched != null)
                            {
                                var grabbedEntityPrecise = sideBodyTouched.ParentEntity;
                                var grabbedEntityPrecise2 = grabbedEntityPrecise as IGrabbablePhysicalized;
                                if (grabbedEntityPrecise2 != null && grabbedEntityPrecise2.CanBeGrabbed && Math.Abs(grabbedEntityPrecise2.PhysicsBody.Velocity.Y) < maxGrabVelo)
                                {
                                    TryGrab(grabbedEntityPrecise2, preciseGrabPos, usedPreciseGrab, isGrabKeyDown);
                                }
                            }
						}
						else
						{
							canGrab = false;
						}
					}
				}
				else
				{
					// Release rules while holding: turning to face the other way, the object's
					// vertical speed above 310, the shoulder more than 190 from the grab point, or
					// the grab key released.
					if (Face != grabStartFace)
					{
						timeSinceGrabbing = 999;
						grabIKTargetInterpolation = 0f;
						UnGrab();
					}
                    else if (Math.Abs(grabbedObject.PhysicsBody.Velocity.Y) > maxGrabVelo)
					{
						UnGrab();
					}
					else if ((armStartPos - grabbedObject.GrabPositions[grabbedPointId]).Magnitude > 190f)
					{
						UnGrab();
					}
					else if (!isGrabKeyDown)
					{
						UnGrab();
					}

					// When the character and the object are both nearly still sideways (below 20),
					// the object's horizontal velocity is zeroed so it does not creep away.
					if (grabbedObject != null)
					{
						float noAccumulateVelo = 20f;
						if (Math.Abs(velocity.X) < noAccumulateVelo && Math.Abs(velocityPrev.X) < noAccumulateVelo)
						{
							grabbedObject.PhysicsBody.Velocity = new Vector2D(0f, grabbedObject.PhysicsBody.Velocity.Y);
						}
					}
				}
				#endregion

				#region Ledgehanging
				// While hanging, the ground timer keeps running and the re-hang timer is held at
				// 0. Landing, jumping, pressing down or pressing away from the ledge ends the
				// hang. Each exit returns, skipping the rest of the step.
				if (isLedgehanging)
				{
					groundTime += deltaTime;
					timeSinceLastLedgehang = 0;
					// cancel ledgehanging if we happened to collide with ground
					if (isOnGround)
					{
						if (ledgeHangJoint != null)
						{
							ledgeHangJoint.Remove();
							ledgeHangJoint = null;
						}
						isLedgehanging = false;
					}
					else
					{
						// jump to cancel ledgehanging
						if (pressedJumpKey && timeSinceLastJump > freeJumpFromLedgeDelay)
						{
							if (ledgeHangJoint != null)
							{
								ledgeHangJoint.Remove();
								ledgeHangJoint = null;
							}
							isLedgehanging = false;
							groundTime = 0;
							timeSinceLastJump = 0;
							// Jumping off a ledge: impulse -1.3, reduced while already moving up.
							// For example, vy = -100 gives -1.3 + 0.3 = -1.0. Math.Min keeps it
							// non-positive.
							float velYOffset = -jumpImpulse - 0.003f * Math.Min(0, velocity.Y);
							Vector2D impulse = new Vector2D(moveAngleX, Math.Min(0f, velYOffset));
							impulse.Rotate(Matf.ToRadians(footVecDir));
							movementBody.PhysicsBody.ApplyLinearImpulse(ref impulse);
							justJumped = true;

							if (currentAnimation != animJump)
							{
								if (currentAnimation == animRun)
								{
									AddAnim(animJumpRun, -1);
								}
								else
								{
									AddAnim(animJump, -1);
								}
							}
							pressedJumpKey = false;

							return;
						}

						// cancel ledgehanging if we happened to press down button
						if (IsKeyDownDown)
						{
							if (ledgeHangJoint != null)
							{
								ledgeHangJoint.Remove();
								ledgeHangJoint = null;
							}
							isLedgehanging = false;
							return;
						}

						// cancel ledgehanging if we happened to move away
						if (face == 1 && IsKeyLeftDown)
						{
							if (ledgeHangJoint != null)
							{
								ledgeHangJoint.Remove();
								ledgeHangJoint = null;
							}
							isLedgehanging = false;
							return;
						}
						else if (face == -1 && IsKeyRightDown)
						{
							if (ledgeHangJoint != null)
							{
								ledgeHangJoint.Remove();
								ledgeHangJoint = null;
							}
							isLedgehanging = false;
						}
						return;
					}
				}
				else
				{
					// The time since the last hang is capped at 1 second. Only its comparison with
					// the 0.12 s re-hang timeout matters.
					timeSinceLastLedgehang += deltaTime;
					timeSinceLastLedgehang = Math.Min(1f, timeSinceLastLedgehang);
				}
				#endregion

				#region Jumping
				// The latched press is consumed as soon as movement is allowed and no tractor beam
				// holds the character, even if the ground, timing or direction checks below then
				// refuse the jump.
				if (pressedJumpKey && gameController.playerCanMove && isInTractorBeam == 0u)
				{
					pressedJumpKey = false;

					// Jumping is allowed on the ground, or within the coyote window if more than
					// 0.5 s passed since the last jump, so holding jump at the top of an arc can't
					// trigger a double jump.
					if (isOnGround || (airTime < justGroundedFrictionThreshold && timeSinceLastJump > 0.5f))
					{
						if (!justJumped)
						{
							if (isAllowedToMove || IsNpc)
							{
								if (timeSinceLastJump > freeJumpFromLedgeDelay)
								{
									// movementDir combines facing with upside-down state. Holding
									// the key in that direction adds a sideways kick of ±0.15.
									int dirBotVec = (footVecDir < 90 || footVecDir > 270) ? 1 : -1;
									int movementDir = face * dirBotVec;

									if (movementDir == 1)
									{
										if (IsKeyRightDown)
										{
											moveAngleX = 0.15f;
										}
									}
									else if (IsKeyLeftDown)
									{
										moveAngleX = -0.15f;
									}

									// Base jump impulse -0.62, reduced by upward speed in the feet
									// frame. For example, vy = -500 gives -0.62 + 0.1 = -0.52. At
									// about 3100 upward the value reaches 0 and no jump is
									// applied.
									float velYOffset = -moveImpulse - 0.0002f * Math.Min(0, dirBotVec * velocity.Y);

									if (velYOffset < 0)
									{
										// Wheel friction is dropped to 0 for the take-off so the
										// ground does not hold the wheel back.
										movementBodyWheel.PhysicsBody.Friction = 0;
										CreateJumpSoundAndParticles(groundMaterial);
										isOnGround = false;
										groundTime = 0;
										timeSinceLastJump = 0;
										// Starts the variable-jump budget. The airborne branch
										// adds upward impulse while the key stays held.
										variableJumpPower = variableJumpPowerMultiplier;
										Vector2D impulse = new Vector2D(dirBotVec * moveAngleX, Math.Min(0f, velYOffset));
										impulse.Rotate(Matf.ToRadians(footVecDir));
										movementBody.PhysicsBody.ApplyLinearImpulse(ref impulse);
										justJumped = true;

										if (currentAnimation != animJump)
										{
											if (currentAnimation == animRun)
											{
												AddAnim(animJumpRun, -1);
											}
											else
											{
												AddAnim(animJump, -1);
											}
										}
										movementState.fallWobbleVelocity = 6f;
										UnGrab();
									}
								}
							}
						}
					}
				}
				#endregion

				// A teleport hover animation overrides the ground and air animation choices.
				if (isTeleporting)
				{
					if (currentAnimation != animTeleportHover)
					{
						AddAnim(animTeleportHover, 0, 0.3f);
					}
				}
				else if (isOnGround)
				{
					// Landing after more than 0.1 s in the air kicks the wobble and the IK squash
					// spring. For example, 2 s in the air gives a wobble of -min(8, 0.5 * 4) = -2
					// and a squash speed of min(8, 16) = 8.
					if (!isOnGroundPrev && airTimePrev > 0.1f)
					{
						movementState.fallWobbleVelocity = -Math.Min(8f, 0.5f * airTimePrev * airTimePrev);
						ikYOffsetChangeSpd = Math.Min(8f, 8f * airTimePrev);
					}

					float bodyOffsetDampening = -bodyAngleOffset * deltaTime;
					bodyAngleOffset += bodyOffsetDampening;

					// Running is turned off while pushing, whatever the run setting.
					MovementState.isRunning = !isPushing && IsRunning;
					timeSinceLastFootStepSound += deltaTime * animationSpeed;
					CreateFootstepSoundAndParticles(movementBodyWheel.PhysicsBody, groundMaterial);

					bool isMovingInDirection = false;

					groundTime += deltaTime;

					// Target horizontal speed: 420 walking, or 924 when running, pushing or
					// pulling.
					float aboveMaxVeloMaxDampDes = maxVelocityX;
					if (movementState.isRunning || isPushing || isPulling)
						aboveMaxVeloMaxDampDes *= runVelocityMultiplier;
					else
						aboveMaxVeloMaxDampDes *= 1f;

					#region Horizontal movement on ground
					if (isAllowedToMove || IsNpc)
					{
						if (gameController.playerCanMove && (isLeftKeyDown || isRightKeyDown))
						{
							arrowKeyDownDirection = isLeftKeyDown ? FacingDirection.FacingLeft : FacingDirection.FacingRight;

							if (isLeftKeyDown)
							{
								movementState.keyLeftTimer += deltaTime;
								// Moving left also requires no blocking wall on the left. Both
								// directions require a slope gentle enough for running in that
								// direction.
								isMovingInDirection = isGroundNormalOkForRunning(ref collisionNormal, -1) && !isCharacterTouchingWallLeft;
							}
							else
							{
								movementState.keyRightTimer += deltaTime;
								isMovingInDirection = isGroundNormalOkForRunning(ref collisionNormal, 1);
							}

							if (isMovingInDirection)
							{
								SetMovingOnGroundAnimation(landingFromAirTimeThreshold, isPushing, arrowKeyDownDirection);
								// Pushing forward or grabbing any object other than a cart lowers
								// the target speed to 60% and raises the response factor from 0.01
								// to 0.03.
								if ((isPushing && Face == (int)arrowKeyDownDirection) || isGrabbing)
								{
                                    if (!(grabbedObject is CartBody))
                                    {
									    aboveMaxVeloMaxDampDes *= 0.6f;
									    pushMoveResistance = 0.03f;
                                    }
								}

								if ((groundTime > 0.2 || airTimePrev < 1.4f))
								{
									movementBodyWheel.PhysicsBody.Friction = 0;
								}

								// The force is proportional to the speed error. For example,
								// running right at a target of 924 with vx 400 gives (924 - 400) *
								// 0.01 = 5.24.
								float horVeloIncrement = ((int)arrowKeyDownDirection * aboveMaxVeloMaxDampDes - velocity.X) * pushMoveResistance;
								Vector2D horizontalMoveForce = new Vector2D(horVeloIncrement, 0);
								movementBody.PhysicsBody.ApplyForce(ref horizontalMoveForce);
							}
						}
					}
					#endregion

					// Without active movement, a slope too steep in either direction makes the
					// character slide with friction 1. Flat ground gives friction 15 and picks
					// land or stand animations from the landing speed and the time on the ground.
					if (!isMovingInDirection) // if was not move by keyboard
					{
						bool slideInGround = !isGroundNormalOkForRunning(ref collisionNormal, -1) || !isGroundNormalOkForRunning(ref collisionNormal, 1);
						if (slideInGround) //if we're not walking on horizontal terrain
						{
							movementBodyWheel.PhysicsBody.Friction = 1f;
                            if ((IsFlippedAroundXAxis ? -1 : 1) * Math.Sign(velocity.X) != face)
                            {
                                AddAnim(animSlideBackwards, 0, 0.2f, 0.5f);
                            }
                            else
                            {
                                AddAnim(animSlide, 0, 0.2f, 0.5f);
                            }

						}
						else // horizontal normal ground
						{
							movementBodyWheel.PhysicsBody.Friction = 15f;

							if (currentAnimation != AnimStandCurrent)
							{
								if (!isOnGroundPrev)
								{
									// Arriving faster than 860 in the feet frame plays the land
									// animation; slower arrivals go straight to standing.
									if (vel.Magnitude > 860f)
									{
										AddAnim(animLand, 0, 0.2f, 0.5f);
									}
									else
									{
										AddAnim(AnimStandCurrent, 0, 0.5f);
									}
								}
								else if (currentAnimation == animLand)
								{
									if (groundTime > 0.2f)
									{
										AddAnim(AnimStandCurrent, 0, 1f);
									}
								}
								else if (groundTime > 0.2f && currentAnimation != animStand)
								{
									AddAnim(AnimStandCurrent, 0, 0.5f);
								}
							}
						}
						// The held-direction state and the key timers reset whenever no
						// keyboard-driven movement happened this step.
						arrowKeyDownDirection = 0;

						movementState.keyLeftTimer = 0f;
						movementState.keyRightTimer = 0f;
					}

					airTime = 0f;
				}
				else // not on ground
				{
					// when we not on ground for some time, cancel grab if we are grabbing
					if (airTime > 0.15f)
					{
						UnGrab();
					}

					if (isInTractorBeam < 1u)
					{
						// Falling (vel.Y > 20 in the feet frame) next to a wall plays the forward
						// or backward slide, depending on how the sideways velocity compares with
						// the facing. Otherwise the fall animation is used, and after a jump only
						// once 0.25 s have passed.
						if (vel.Y > 20f)
						{
							float dir = (IsFlippedAroundXAxis ? -1 : 1) * Math.Sign(velocity.X);
							bool isOnSide = (isFeetTouchingLeft && dir > 0f) || (isTouchingWallToTheRight && dir < 0f);
							if (isOnSide)
							{
								if (dir != face)
								{
									AddAnim(animSlideBackwards, 0, 0.2f, 0.5f);
								} else
								{
									AddAnim(animSlide, 0, 0.2f, 0.5f);
								}
							}
							else if (currentAnimation != animFall)
							{
								if (currentAnimation == animJump || currentAnimation == animJumpRun)
								{
									if (airTime > 0.25f)
									{
										AddAnim(animFall, 0, 0.2f, 0.5f);
									}
								}
								else
								{
									AddAnim(animFall, 0, 0.3f, 0.5f);
								}
							}
						}
						else if (vel.Y < 0 && currentAnimation != animJump && currentAnimation != animJumpRun)
						{
							if (currentAnimation == animRun)
							{
								AddAnim(animJumpRun, 0, 0.35f);
							}
							else
							{
								AddAnim(animJump, 0, 0.35f);
							}
						}
						else if ((currentAnimation != AnimStandCurrent) && Math.Abs(vel.Y) < 10f)
						{
							AddAnim(AnimStandCurrent, 0, 0.35f);
						}
					}
					else if (currentAnimation != animZerogStill)
					{
						AddAnim(animZerogStill, 0, 0.5f);
					}

					// Variable jump: while the key is held, each step adds an impulse of -0.65 *
					// power * 0.1 and the power shrinks by deltaTime. The first step gives -0.026,
					// the whole boost lasts at most 0.4 s, and releasing the key ends it.
					if (variableJumpPower > 0)
					{
						if (IsKeyJumpDown)
						{
							float variableJumpForce = -0.65f * variableJumpPower * forceJumpSpd;
							Vector2D impulse = new Vector2D(0, Math.Min(0f, variableJumpForce));
							impulse.Rotate(Matf.ToRadians(footVecDir));
							movementBody.PhysicsBody.ApplyLinearImpulse(ref impulse);
							variableJumpPower -= deltaTime;
						}
						else
						{
							variableJumpPower = 0;
						}
					}

					// dampThePlayerFlyMoveSpeed
					if (!IsKeyLeftDown && !IsKeyRightDown)
					{
                        var veloPrev = movementBody.PhysicsBody.Velocity;
                        float veloPrevRotatedX = veloPrev.Rotated(gravityDir).X;
						var tmpOff = new Vector2D(-Math.Sign(veloPrevRotatedX) * Math.Min(Math.Abs(veloPrevRotatedX), airMoveResistance), 0f).Rotated(gravityDir);
						movementBody.PhysicsBody.ApplyLinearImpulse(ref tmpOff);
					}
					movementBodyWheel.PhysicsBody.Friction = 0;

					groundTime = 0f;
					airTime += deltaTime;

					#region movement while in air
					bool airControlHasKey = false;

					if (isAllowedToMove || IsNpc)
					{
						if (isInTractorBeam < 1u)
						{
							// Air control applies only below 450 sideways speed in that direction
							// and not against a blocking wall. When both keys qualify, the left
							// check runs last and wins.
							if (!isCharacterTouchingWallRight // right check
								&& IsKeyRightDown
								&& velocity.X < airMoveImpulseMaxVelo)
							{
								arrowKeyDownDirection = FacingDirection.FacingRight;

								airControlHasKey = true;
							}

							if (!isCharacterTouchingWallLeft // left check
								&& IsKeyLeftDown
								&& velocity.X > -airMoveImpulseMaxVelo)
							{
								arrowKeyDownDirection = FacingDirection.FacingLeft;

								airControlHasKey = true;
							}
						}
					}

					if (airControlHasKey)
					{
						// A fixed 0.09 impulse per step in the held direction, rotated into the
						// gravity frame.
						Vector2D impulse = new Vector2D((int)arrowKeyDownDirection * runningAddImpulse, 0);

						impulse.Rotate(gravityDir);

						movementBody.PhysicsBody.ApplyLinearImpulse(impulse);
					}

					justJumped = false;
					#endregion

					#region Ledgehanging check
					if (canLedgehang)
					{
						var ledgeBody = CanHangFromLedgeInCurrentPosition(gravityDir);
						bool canHangFromLedge = ledgeBody != null;

						// ledgehang if needed
						if (!isLedgehanging && canHangFromLedge && ((timeSinceLastLedgehang > ledgeHangTimeoutWhenMovingAway)))
						{
							isLedgehanging = true;

							// The revolute joint is anchored at the world point 113 units above
							// the body's centre. That point is converted into each body's local
							// space, so the character hangs from the ledge body and moves with it.
							ledgeHangJoint = PhysicsManager.JointFactory.RevoluteJoint(movementBody.PhysicsBody, ledgeBody, new Vector2D(0f, 0f));

							Vector2D anchorPosRelativeToPos = movementBody.PhysicsBody.PositionNonInterpolated;
							anchorPosRelativeToPos.Y -= (ledgeHangBodyH - bodyHLedgeHangAdd);
							ledgeHangJoint.LocalAnchorA = movementBody.PhysicsBody.GetLocalPoint(anchorPosRelativeToPos);
							ledgeHangJoint.LocalAnchorB = ledgeBody.GetLocalPoint(anchorPosRelativeToPos);
						}
					}
					#endregion
				}
			}
			else // in zero gravity
			{
				// In zero gravity the player's camera follows the body's rotation.
				if (!IsClone && gameController.camera != null)
				{
					gameController.camera.TargetAngle = movementBody.ZAngle - 0f;
				}

				movementBodyWheel.PhysicsBody.Friction = 0;
				var tempVel = movementBody.PhysicsBody.Velocity;
				// Linear damping is -1.2e-6 times the velocity, ten times stronger above 1400. For
				// example, a speed of 1000 gives an impulse of 0.0012 against the motion.
				Vector2D dampeningVelo = tempVel * -1.2e-6f;

				if (tempVel.Magnitude > 1400)
				{
					dampeningVelo *= 10;
				}
				movementBody.PhysicsBody.ApplyLinearImpulse(ref dampeningVelo);

				if (currentAnimation != animZerogStill)
				{
					AddAnim(animZerogStill, 0, 0.2f, 0.5f);
				}

				// dampen the spinning of the character
				float playerAngularVeloOdd = movementBody.PhysicsBody.AngularVelocity;
				movementBody.PhysicsBody.ApplyAngularImpulse(-0.0007f * playerAngularVeloOdd);
			}
			#endregion
		}

        /// <summary>
        /// Filter for the grab and push probes: bodies whose parent entity is a CartWheel are
        /// ignored; everything else passes.
        /// </summary>
        private bool IsGrabbable(IPhysicsBody body)
        {
            if (body.ParentEntity is CartWheel)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Picks a grab point on the object and grabs it if the key is down. The character must be
        /// on the ground, more than 0.1 s after a jump, moving within 200 of the object's velocity
        /// and not disappearing. A point counts if it lies within 170 of the shoulder, and points
        /// within 43 of grabPos use that distance instead.
        /// </summary>
        void TryGrab(IGrabbablePhysicalized grabbedEntity, Vector2D grabPos, bool preciseGrab, bool isGrabKeyDown)
		{
			canGrab = false;
			if (!isOnGround || timeSinceLastJump < 0.1f)
			{
				return;
			}
            var deltaVelo = grabbedEntity.PhysicsBody.Velocity - movementBody.PhysicsBody.Velocity;
			if (deltaVelo.Magnitude > 200f || isDisappering)
			{
				return;
			}

			var armPos = armStartPos;
            var playerToArmPos = armStartPos - movementBody.PhysicsBody.Position;
            playerToArmPos.X = 0;
			float maxGrabDist = 170f;
			canGrab = false;
            var grabPositions = grabbedEntity.GrabPositions;
            if (grabPositions == null)
            {
                return;
            }
			float minDist = 999999f;
			int minGrabPoint = 0;
			int count = grabPositions.Length;
			// The nearest valid point wins. For example, point A 150 from the shoulder and point B
			// 180 from the shoulder but 30 from grabPos score 150 and 30, so B is chosen.
			for (int i = 0; i < count; i++)
			{
				Vector2D tkpos = grabPositions[i] - armPos;
				float dist = tkpos.Magnitude;

				float dist2 = (grabPositions[i] - grabPos).Magnitude;
				if (dist2 < 43f)
				{
					dist = Math.Min(dist, dist2);
				}

				if (dist < minDist && dist < maxGrabDist)
				{
					minDist = dist;
					minGrabPoint = i;
					canGrab = true;
				}
			}

            // The candidate is stored even when no point was in reach. Animate reads
            // grabbableObject for the arm's IK target while a grab is held.
            grabbableObject = grabbedEntity;

			if (canGrab)
			{
				grabbedPointId = minGrabPoint;
                // The object is excluded from the right arm's IK collision, so the hand can reach
                // its grab point.
                body_armrightupJoint.ExcludedIKCollisionBody = grabbableObject.PhysicsBody;
				if (isGrabKeyDown)
				{
					Grab(grabbedEntity, playerToArmPos);
				}
			}
		}

        /// <summary>
        /// Joins the body to the object with a revolute joint at the chosen grab point. The
        /// object-side anchor is the point's offset from the object's centre rotated by its angle,
        /// and the body-side offset is mirrored when flipped. The facing is recorded so turning
        /// releases the grab.
        /// </summary>
        void Grab(IGrabbablePhysicalized grabbedEntity, Vector2D bodyGrabOffset)
		{
			Vector2D objectGrabPoint = grabbedEntity.GrabPositions[grabbedPointId];
            IPhysicsBody grabbedPhysicalized = grabbedEntity.PhysicsBody;
            Vector2D grabjointB = objectGrabPoint - grabbedPhysicalized.Position;
			grabjointB.Rotate(Matf.ToRadians(grabbedPhysicalized.Angle));

			// joint anchor on the movement body, mirrored when flipped around the X axis
			Vector2D jointALocal = objectGrabPoint - movementBody.PhysicsBody.Position;
			jointALocal *= (IsFlippedAroundXAxis ? -1 : 1);
			grabJoint = PhysicsManager.JointFactory.RevoluteJoint(movementBody.PhysicsBody, grabbedEntity.PhysicsBody, jointALocal, grabjointB);

            // The body and the object keep colliding while joined.
            grabJoint.CollideConnected = true;

			grabbedObject = grabbedEntity;
			grabStartFace = Face;

            body_armrightupJoint.ExcludedIKCollisionBody = grabbedPhysicalized;
            body_legleftupJoint.ExcludedIKCollisionBody = grabbedPhysicalized;
            body_legrightupJoint.ExcludedIKCollisionBody = grabbedPhysicalized;
			timeSinceGrabbing = 0;
			isGrabbing = true;
			grabbedEntity.OnGrab();
		}

		/// <summary>
		/// Releases any held object; calling it while not grabbing does nothing. The object's
		/// friction multiplier is reset only if nothing else still holds it. A nearly still release
		/// (below 30 sideways) also zeroes the object's horizontal velocity.
		/// </summary>
		void UnGrab()
		{
			if (isGrabbing)
			{
				grabbedObject.OnRelease();
                if (!grabbedObject.IsGrabbed)
                {
                    grabbedObject.PhysicsBody.FrictionMultiplier = 1.0f;
                }

				grabJoint.Remove();
				grabJoint = null;

                body_legleftupJoint.ExcludedIKCollisionBody = null;
                body_legrightupJoint.ExcludedIKCollisionBody = null;

				float noAccumulateVelo = 30f;
				if (Math.Abs(velocity.X) < noAccumulateVelo && Math.Abs(velocityPrev.X) < noAccumulateVelo)
				{
					grabbedObject.PhysicsBody.Velocity = new Vector2D(0f, grabbedObject.PhysicsBody.Velocity.Y);
				}

				isGrabbing = false;
				grabbedObject = null;
			}
		}

		/// <summary>
		/// Animation runs after each physics update, so the skeleton follows the bodies' final
		/// positions for that step.
		/// </summary>
		void PhysicsAfterUpdate(float deltaTime)
		{
			Animate(deltaTime);
		}

		/// <summary>
		/// Finds which of the two bodies belongs to this character's rig. A lethal other body kills
		/// through DieOfImpact. Wheel contacts with a normal more vertical than horizontal, other
		/// than Exit bodies, raise the ground count and record the ground material.
		/// </summary>
		void BeginContact(Vector2D collisionPoint, float velocity, Vector2D normal, Vector2D velA, Vector2D velB, IPhysicsBody bodyA, IPhysicsBody bodyB)
		{
			IPhysicsBody collidedBody = null;
			IPhysicsBody otherBody = null;

			if (bodyA.ParentEntity == this && bodyA.SpecialId > 0)
			{
				collidedBody = bodyA;
				otherBody = bodyB;
			}
			else if (bodyB.ParentEntity == this && bodyB.SpecialId > 0)
			{
				collidedBody = bodyB;
				otherBody = bodyA;
			}
			if (collidedBody != null)
			{
				ILethal lethalObject = otherBody.ParentEntity as ILethal;
				if (lethalObject != null && lethalObject.IsLethal(bodyA.Position, isOnGround))
				{
					DieOfImpact();
				}

				if (collidedBody.SpecialId == 6)
				{
					if (isGroundNormalOkForStanding(ref normal) && otherBody.CollisionGroup != PhysicsCollisionGroup.Exit)
					{
						isMovementWheelOnGround++;
					}

					if (otherBody.PhysicsMaterial != null)
						groundMaterial = otherBody.PhysicsMaterial;
				}
			}
		}

		/// <summary>
		/// Any ended contact of this character's wheel lowers the ground count.
		/// </summary>
		void EndContact(IPhysicsBody bodyA, IPhysicsBody bodyB)
		{
			if (bodyA.ParentEntity == this)
			{
				if (bodyA.SpecialId == 6)
				{
					isMovementWheelOnGround--;
				}
			}
			else if (bodyB.ParentEntity == this)
			{
				if (bodyB.SpecialId == 6)
				{
					isMovementWheelOnGround--;
				}
			}
		}

		/// <summary>
		/// Any contact impulse above 2.4 on the rig kills the living character. The other body is
		/// stored as bodyCollidedWithOnDeath.
		/// </summary>
		void PostSolve(IPhysicsBody bodyA, IPhysicsBody bodyB, float contactImpulse)
		{
			if (bodyA.ParentEntity == this && bodyA.SpecialId > 0 ||
				bodyB.ParentEntity == this && bodyB.SpecialId > 0)
			{
				if (isAlive && contactImpulse > 2.4f)
				{
					DieOfImpact();
					if (bodyA.ParentEntity == this)
					{
						bodyCollidedWithOnDeath = bodyB;
					}
					else
					{
						bodyCollidedWithOnDeath = bodyA;
					}
				}
			}
		}

		/// <summary>
		/// Collision filter for the dead ragdoll: it returns false, skipping the contact, when
		/// either body is in the characters-and-items group.
		/// </summary>
		bool OnBodyCollisionWhenDead(Vector2D normal, IPhysicsBody collider1, IPhysicsBody collider2)
		{
			if (EnumHelper.IsOptionSet(PhysicsCollisionGroup.CharactersAndItems, collider1.CollisionGroup) ||
				EnumHelper.IsOptionSet(PhysicsCollisionGroup.CharactersAndItems, collider2.CollisionGroup))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Boot filter: a contact with a characters-and-items body is kept only by Y order. In
		/// normal gravity it is kept when collider1 has the larger Y; flipped, the comparison is
		/// reversed. Other contacts are kept.
		/// </summary>
		bool OnBodyCollisionWhenDeadBoot(Vector2D normal, IPhysicsBody collider1, IPhysicsBody collider2)
		{
			if (EnumHelper.IsOptionSet(PhysicsCollisionGroup.CharactersAndItems, collider1.CollisionGroup))
			{
                if (IsFlippedAroundXAxis)
                {
				    return collider1.Position.Y < collider2.Position.Y;

                }
				return collider1.Position.Y > collider2.Position.Y;
			}
			else if (EnumHelper.IsOptionSet(PhysicsCollisionGroup.CharactersAndItems, collider2.CollisionGroup))
			{
                if (IsFlippedAroundXAxis)
                {
                    return collider1.Position.Y > collider2.Position.Y;
                }
				return collider1.Position.Y < collider2.Position.Y;
			}

			return true;
		}

		/// <summary>
		/// The wheel must not collide with its own box. The weld anchors it 132.5 from the box's
		/// centre. Update calls this again when it re-enables disabled bodies.
		/// </summary>
		void CreateMovementBodyJoints()
		{
			movementBodyWheel.PhysicsBody.SetCollidesWithBody(movementBody.PhysicsBody, false);

			movementBodyWheelJoint = PhysicsManager.JointFactory.WeldJoint(movementBodyWheel.PhysicsBody, movementBody.PhysicsBody,
				new Vector2D(0f, -movementBodyH * 0.5f));
		}

		/// <summary>
		/// Removes both rig bodies once. The wheel is removed only together with the box, based on
		/// the box's null check.
		/// </summary>
		void RemoveMovementBodies()
		{
			if (movementBody != null)
			{
				movementBody.Remove();
				movementBody = null;

				movementBodyWheel.Remove();
				movementBodyWheel = null;
			}
		}

		/// <summary>
		/// A surface is standable when its normal is more vertical than horizontal, that is steeper
		/// than 45 degrees from the wall. For example, (0.6, -0.8) qualifies and (0.8, -0.6) does
		/// not.
		/// </summary>
		bool isGroundNormalOkForStanding(ref Vector2D normal)
		{
			return Math.Abs(normal.X) < Math.Abs(normal.Y);
		}

        /// <summary>
        /// Toggles the flip state and leaves the physics change to the next sub-step. With
        /// rightNow, the skeleton's angle offset jumps to the body angle plus 180, so the visual
        /// flips at once instead of rotating over.
        /// </summary>
        protected void FlipAroundXAxis(bool rightNow)
        {
            IsFlippedAroundXAxis = !IsFlippedAroundXAxis;
            shouldBeFlippedAroundXAxis = true;
            if (rightNow)
            {
                skeletonAngleOffset = Matf.FitAngleTo360Degrees(movementBody.PhysicsBody.Angle + 180);
            }
        }

		/// <summary>
		/// With a zero normal (no ground normal from the middle ray), it allows running only after
		/// 0.2 s on the ground. Otherwise the normal is rotated into the gravity and feet frame and
		/// the incline is its angle minus 90. Moving is allowed when incline * direction &lt; 40;
		/// an incline of 50 blocks moving right but allows moving left.
		/// </summary>
		bool isGroundNormalOkForRunning(ref Vector2D normal, int movementDir)
		{
			Vector2D normalRotated = normal;

			if (normal.X == 0 && normal.Y == 0)
			{
				if (groundTime > 0.2f)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				normalRotated.Rotate(gameController.currentGravityVec.Angle + (float)(Math.PI * 0.5f) + Matf.ToRadians(footVecDir));
				float inclineInDegrees = Matf.ToDegrees(normalRotated.Angle) - 90;

				float slopeThreshold = 40;
				bool slopeSteepness = inclineInDegrees * movementDir < slopeThreshold;
				return slopeSteepness;
			}
		}

		/// <summary>
		/// Checks for a ledge in the 1-unit rows swept since the last step: steps is the rounded-up
		/// downward travel, so rising or standing still checks nothing, and falling 12.3 units
		/// checks 13 rows. A row matches when the upper ray at the facing side misses and the lower
		/// ray hits, which means a wall edge with free space above it.
		/// </summary>
		IPhysicsBody CanHangFromLedgeInCurrentPosition(float gravDir)
		{
			const PhysicsCollisionGroup collGroup = PhysicsCollisionGroup.PlayerAndWorld | PhysicsCollisionGroup.MovableWorld;

			Vector2D positioNonInterpolated = movementBody.PhysicsBody.PositionNonInterpolated;
			Vector2D positioNonInterpolatedPrev = movementBody.PhysicsBody.PositionNonInterpolatedPrev;

			float steps = (float)Math.Ceiling(positioNonInterpolated.Y - positioNonInterpolatedPrev.Y);

			float xPos = positioNonInterpolated.X;
			float yPos = positioNonInterpolated.Y;
			float ledgeTopY = yPos - ledgeHangBodyH;

			for (int i = 0; i < steps; i++)
			{
				Vector2D rayCheck1 = new Vector2D(xPos + movementBodyW * 0.5f * face, ledgeTopY - ledgehang_buffer - (i));
				Vector2D rayCheck2 = new Vector2D(xPos + (movementBodyW * 0.5f + ledgehangXBufferOut) * face, ledgeTopY - ledgehang_buffer - (i));
				Vector2D rayCheck2a = new Vector2D(xPos + movementBodyW * 0.5f * face, ledgeTopY - (i));
				Vector2D rayCheck3 = new Vector2D(xPos + (movementBodyW * 0.5f + ledgehangXBufferIn) * face, ledgeTopY - (i));
				Vector2D coll1;
				Vector2D coll2;
				IPhysicsBody ledge1 = PhysicsManager.Core.CheckForRayCollisions(rayCheck1, rayCheck2, collGroup, null, out coll1, out coll2);
				IPhysicsBody ledge2 = PhysicsManager.Core.CheckForRayCollisions(rayCheck2a, rayCheck3, collGroup, null, out coll1, out coll2);

				// The hit's second output is rotated into the gravity frame and must have Y at
				// most 0.01 to count as a ledge top; other hits are logged and the scan continues.
				if (ledge2 != null && ledge1 == null)
				{
					coll2.Rotate(gravDir);
					if (coll2.Y <= 0.01f)
						return ledge2;
					else
						Log.Write(coll2);
				}
			}

			return null;
		}

        /// <summary>
        /// While alive, it positions the skeleton from the movement body (spreading overlapping
        /// clones), computes the head angle, springs and wobbles, animation speeds, aim overrides
        /// and arm IK targets, then runs IK and places the held item. After death it only makes the
        /// head follow the ragdoll.
        /// </summary>
        void Animate(float deltaTime)
		{
			if (isAlive)
			{
				if (movementBody != null)
				{
					movementBody.UpdatePosition();
                    var basePosition = movementBody.Position + new Vector2D(0f, bodyYOffset + ikYOffset).Rotated(Matf.ToRadians(skeletonAngleOffset)).ToVector3D(0);
					float overlapCheckDistance = 12;
					float overlapOffsetAmount = 13;

					var canBePlayerClones = overlappingClones;
					int clonesOverlappingThisClone = 0;
					canBePlayerClones.Clear();
					var chars = gameController.CharacterEntities;
					// Clones within 12 units of this one on X are collected in list order, and
					// this clone's own list index is found among them.
					for (int i = 0, l = chars.Count; i < l; i++)
					{
						var clone = chars[i];
						if (clone.IsClone && Math.Abs(clone.Position.X - position.X) < overlapCheckDistance)
						{
							canBePlayerClones.Add(clone);
							if (object.ReferenceEquals(clone, this))
							{
								// This stores the index in the overlap list, so the offset is
								// relative to the clone's place among the overlapping clones.
								clonesOverlappingThisClone = canBePlayerClones.Count - 1;
							}
						}
					}

					// Overlapping clones are spread 13 units apart around the middle index. With 3
					// clones the middle is floor(1.5) = 1, so indices 0, 1 and 2 drift toward +13,
					// 0 and -13 at rate 5.
					if (canBePlayerClones.Count > 1)
					{
						int index = (int)Math.Floor((float)(canBePlayerClones.Count * 0.5f));
						overlapCorrectionOffset = Matf.InterpolateTowardsValue(overlapCorrectionOffset, (index - clonesOverlappingThisClone) * overlapOffsetAmount, deltaTime, 5);
						basePosition.X += overlapCorrectionOffset;
					}


					skeleton.basePosition = basePosition;
					// In zero gravity the skeleton matches the body's angle directly. Otherwise
					// its angle offset turns toward the body's angle at 5 * deltaTime, giving a
					// gradual turn after flips.
					if (isInZeroG)
					{
						skeleton.degreeBaseAngle = Matf.FitAngleTo360Degrees(bodyAngle);
					}
					else
					{
						skeletonAngleOffset = Matf.RotateAngleTowardsDegreeAngle(Matf.FitAngleTo360Degrees(bodyAngle), skeletonAngleOffset, deltaTime * 5);
						skeleton.degreeBaseAngle = Matf.FitAngleTo360Degrees(skeletonAngleOffset);
					}
				}

				if (movementBody != null)
					Position = movementBody.Position;

				// head angle - looking up and down by mouse
				float faceAngle = Matf.FitAngleTo360Degrees(AimAngle - bodyAngle);
				float headAngle;
				if (faceAngle < 90)
				{
					headAngle = faceAngle * 0.5f;
				}
				else if (faceAngle < 270)
				{
					headAngle = ((180f) - (faceAngle - 90)) * 0.5f - 45;
				}
				else
				{
					headAngle = (-90 + (faceAngle - 270)) * 0.5f;
				}

                HeadAngle = headAngle;
				body_headJoint.ForcedAngle = HeadAngle;
				// The head's forced angle is weighted by 0.8 times the aim blend, so scripted aim
				// also eases the head.
				body_headJoint.ForcedAngleInterpolation = defaultAimAngleInterpolation * 0.8f;

				// Landing squash spring: its speed decays at 3 per second, the offset integrates
				// that speed and relaxes at 8 per second, both scaled to 0.3 in the air. The root
				// body leans -2.5 times the offset.
				float currentIKSeed = isOnGround ? 1 : 0.3f;
				ikYOffsetChangeSpd -= ikYOffsetChangeSpd * deltaTime * 3;
				ikYOffset += ikYOffsetChangeSpd * deltaTime * 20 * currentIKSeed;
				ikYOffset -= ikYOffset * deltaTime * 8 * currentIKSeed;
				root_bodyJoint.AddedAngle = -2.5f * ikYOffset;

				#region Arm arms IK target change speed
				// Arm IK targets follow at 10 both ways while pushing and grabbing; otherwise they
				// extend at 8 and retract at 35.
				if (isPushing && isGrabbing)
				{
					float winSpeedExpand = 10f;
					float winSpeedContract = winSpeedExpand;
					body_armleftupJoint.IKTargetChangeSpeedExpand = winSpeedExpand;
					body_armrightupJoint.IKTargetChangeSpeedExpand = winSpeedExpand;

					body_armleftupJoint.IKTargetChangeSpeedContract = winSpeedContract;
					body_armrightupJoint.IKTargetChangeSpeedContract = winSpeedContract;
				}
				else
				{
					float winSpeedExpand = 8f;
					float winSpeedContract = 35f;

					body_armleftupJoint.IKTargetChangeSpeedExpand = winSpeedExpand;
					body_armrightupJoint.IKTargetChangeSpeedExpand = winSpeedExpand;
					body_armleftupJoint.IKTargetChangeSpeedContract = winSpeedContract;
					body_armrightupJoint.IKTargetChangeSpeedContract = winSpeedContract;
				}
				#endregion

				#region Arm legs IK target change speed
				// After more than 0.8 s of the idle animation the leg IK targets slow to 10,
				// otherwise they follow at 35.
				if (currentAnimation == AnimStandCurrent)
				{
					timeStanding += deltaTime;
				}
				else
				{
					timeStanding = 0;
				}

				if (timeStanding > 0.8f)
				{
					float winSpeedExpand = 10f;
					float winSpeedContract = 10f;
					body_legleftupJoint.IKTargetChangeSpeedExpand = winSpeedExpand;
					body_legrightupJoint.IKTargetChangeSpeedExpand = winSpeedExpand;

					body_legleftupJoint.IKTargetChangeSpeedContract = winSpeedContract;
					body_legrightupJoint.IKTargetChangeSpeedContract = winSpeedContract;
				}
				else
				{
					float winSpeedExpand = 35f;
					float winSpeedContract = 35f;
					body_legleftupJoint.IKTargetChangeSpeedExpand = winSpeedExpand;
					body_legrightupJoint.IKTargetChangeSpeedExpand = winSpeedExpand;
					body_legleftupJoint.IKTargetChangeSpeedContract = winSpeedContract;
					body_legrightupJoint.IKTargetChangeSpeedContract = winSpeedContract;
				}
				#endregion

				float xcal;
				float itemAimY = -56;
				#region Body wobble dampening
				float minRunWobbleAngle = 50;
				// The run wobble phase advances 10 radians per second and wraps at 2π. It restarts
				// at 0 when running begins, and the wobble offset gains sin(phase) * 50 *
				// deltaTime each frame while running with a key held.
				movementState.runWobbleSineSeed += deltaTime * 10;
				if (movementState.runWobbleSineSeed > (Matf.Pi * 2))
				{
					movementState.runWobbleSineSeed -= (Matf.Pi * 2);
				}

				if (movementState.isRunning && (IsKeyLeftDown || IsKeyRightDown))
				{
					if (!movementState.isRunningPrev)
					{
						movementState.runWobbleSineSeed = 0;
					}

					// While running the item offset approaches -56 at rate 1; otherwise it returns
					// to 0 at rate 3.
					float itemOffset = (itemAimY - movementState.runItemOffset);
					movementState.runItemOffset += deltaTime * itemOffset * 1;

					float runWobbleOffsetAdd = (((float)Math.Sin(movementState.runWobbleSineSeed)) * minRunWobbleAngle * deltaTime);
					movementState.runWobbleOffset += runWobbleOffsetAdd;
				}
				else
				{
					movementState.runItemOffset -= deltaTime * movementState.runItemOffset * 3;
				}
				// The fall wobble velocity decays at 10 per second and drives the offset at 90
				// times that velocity. The offset then relaxes at 1 per second, like the run
				// wobble offset below.
				movementState.fallWobbleVelocity -= movementState.fallWobbleVelocity * deltaTime * 10;
				movementState.fallWobbleOffset += movementState.fallWobbleVelocity * deltaTime * 90;
				movementState.fallWobbleOffset -= movementState.fallWobbleOffset * deltaTime;

				movementState.runWobbleOffset -= deltaTime * movementState.runWobbleOffset * 1;
				xcal = 0;
				#endregion

				// Smoothing factor derived from how far the head is turned, relative to 45
				// degrees. It drives the root body's angle weight below.
				float aimCosSmoothing = Matf.CosineSmooth(Math.Abs(headAngle / 45f));

				#region Body angle (to support the aimimg holded items and the wobbling going on)
				root_bodyJoint.ForcedAngle = 0f;
				float targetInterp = root_bodyJoint.ForcedAngleInterpolation;
				// The root body's forced-angle weight chases the smoothing value at 60 per second.
				// If a step overshoots (the sign of the difference flips), it is set to the value
				// squared instead, and the weight is capped at 1.
				float intersp2 = (aimCosSmoothing - targetInterp) * deltaTime * 60;
				root_bodyJoint.ForcedAngleInterpolation += intersp2;
				if (Math.Sign(targetInterp - aimCosSmoothing) != Math.Sign(root_bodyJoint.ForcedAngleInterpolation - aimCosSmoothing))
				{
					root_bodyJoint.ForcedAngleInterpolation = aimCosSmoothing * aimCosSmoothing;
				}

				if (root_bodyJoint.ForcedAngleInterpolation > 1f)
				{
					root_bodyJoint.ForcedAngleInterpolation = 1f;
				}
				#endregion

				#region Speeding up weapon movement if neccessary

				// Animation speed is sideways speed divided by 924 when running or 840 otherwise,
				// with a 0.95 power curve when not running, then clamped to 0..6. For example,
				// running at 462 gives 0.5.
				float maxVelocityXAir = maxVelocityX;

				if (movementState.isRunning)
				{
					maxVelocityXAir *= runVelocityMultiplier;
				}
				else
				{
					maxVelocityXAir *= 2f;
				}

				animationSpeed = movementState.isRunning ? Math.Abs(velocity.X / maxVelocityXAir) : (float)Math.Pow(Math.Abs(velocity.X / maxVelocityXAir), 0.95f);
				animationSpeed = Math.Min(6f, Math.Max(0f, animationSpeed));
				if (currentAnimation == animRun)
				{
					skeleton.SetAnimSpeedMultiplier(animRun, animationSpeed);
				}
				else if (currentAnimation == animRunBackwards)
				{
					skeleton.SetAnimSpeedMultiplier(animRunBackwards, animationSpeed);
				}
				else if (currentAnimation == animPush)
				{
					skeleton.SetAnimSpeedMultiplier(animPush, animationSpeed);
				}
				else if (currentAnimation == animWalk)
				{
					// The forward walk plays at 3.5 times the computed speed; the other moving
					// animations use it as is.
					skeleton.SetAnimSpeedMultiplier(animWalk, animationSpeed * 3.5f);
				}
				else if (currentAnimation == animWalkBackwards)
				{
					skeleton.SetAnimSpeedMultiplier(animWalkBackwards, animationSpeed);
				}
				#endregion

				#region Leg floating in zero g
				// In zero gravity the legs swing with the spin: angular velocity * -40 * face,
				// clamped to ±65 and eased at 2.5. Outside zero gravity the angle eases back to 0
				// at rate 3. The lower legs get 60% of it.
				if (isInZeroG)
				{
					float niceZeroGAngle = movementBody.PhysicsBody.AngularVelocity;
					niceZeroGAngle *= -40 * face;
					float maxLegRot = 65;
					float zeroGLegAngle = Matf.ClampToRange(niceZeroGAngle, -maxLegRot, maxLegRot);
					this.zeroGLegAngle = Matf.InterpolateTowardsValue(this.zeroGLegAngle, zeroGLegAngle, deltaTime, 2.5f);

					float legIKPopSpd = 5;
					float legIKReturnSpd = 15;
					body_legleftupJoint.IKTargetChangeSpeedExpand = legIKPopSpd;
					body_legrightupJoint.IKTargetChangeSpeedExpand = legIKPopSpd;

					body_legleftupJoint.IKTargetChangeSpeedContract = legIKReturnSpd;
					body_legrightupJoint.IKTargetChangeSpeedContract = legIKReturnSpd;
				}
				else
				{
					zeroGLegAngle = Matf.InterpolateTowardsValue(zeroGLegAngle, 0f, deltaTime, 3);
				}
				body_legleftupJoint.AddedAngle = zeroGLegAngle;
				body_legrightupJoint.AddedAngle = zeroGLegAngle;
				legleftup_legleftdown.AddedAngle = zeroGLegAngle * 0.6f;
				legrightup_legrightdown.AddedAngle = zeroGLegAngle * 0.6f;
				#endregion

				skeleton.UpdateAnimations(deltaTime);

				// The shoulder position is refreshed after the animation update. Movement uses it
				// next for grab rays and distances, and Update uses it for aiming.
				armStartPos = body_armleftupJoint.WorldPosition.ToVector2D();

				Head.LightTargetAngle = -AimAngle;

				Head.AsEntity.ZAngle = headAngle + face * bodyAngle;

				if (HeadFaceLightIntensityControlledByVoiceoverVolume)
				{
					headLights.IntensityMultiplier = gameController.subtitleHud.CurrentVolume;
				}

				// The item's aim is shifted by up to 55 units as the head turns toward 45 degrees,
				// and the sign follows the facing.
				float armVertiAngle = 1 - Matf.CosineSmooth(Math.Abs(headAngle / 45f));
				float itemYOffsetTarget = 55f;
				itemYOffset = -itemYOffsetTarget * armVertiAngle;

				float dynamicSpeedYOffsetForaim = -(itemYOffset + 2.5f * xcal) * face;

				// The live aim is stored while forced ground aim is off, so turning it on blends
				// from that angle.
				if (!ForceAimItemToGroundAndMakeItemUnusable)
				{
					lastAimAngleBeforeForcedGroundAimEnabled = AimAngle;
				}
				#region Aim towards the target node in 'Target' directive
				// Forced ground aim points at 310 degrees facing right or 230 facing left. In the
				// air it moves 70 further, toward 20 or 160. It blends toward a forced target
				// node's direction at rate 5 when one exists.
				float forceAimToTargetAngleDegree = 0f;
				if (ForceAimTargetNodeId != 0)
				{
					forcedAimTargetNodeInterpolation = Matf.InterpolateTowardsValue(forcedAimTargetNodeInterpolation, 1, deltaTime, 5);
					var node = TargetNode.GetTargetNodeFromCurrentSceneWithId(ForceAimTargetNodeId);
					if (node != null)
					{
						forceAimToTargetAngleDegree = Matf.ToDegrees((node.Position.ToVector2D() - armStartPos).Angle);
					}
				} else
				{
					forcedAimTargetNodeInterpolation = Matf.InterpolateTowardsValue(forcedAimTargetNodeInterpolation, 0f, deltaTime, 5);
				}
				#endregion
				forcedAimAngleInAirOffset = Matf.InterpolateTowardsValue(forcedAimAngleInAirOffset, (ForceAimItemToGroundAndMakeItemUnusable && !isOnGround ? 70 : 0), deltaTime, isOnGround ? 5 : 4);
				float forcedAimToGroundAimAngle = Matf.InterpolateRadianAngles(Matf.ToRadians(face > 0 ? 310 + forcedAimAngleInAirOffset : 230 - forcedAimAngleInAirOffset),
					Matf.ToRadians(forceAimToTargetAngleDegree), forcedAimTargetNodeInterpolation);
				if (forcedAimToGroundAimAngleInterpolation > 0)
				{
					AimAngle = Matf.ToDegrees(Matf.InterpolateRadianAngles(Matf.ToRadians(lastAimAngleBeforeForcedGroundAimEnabled), forcedAimToGroundAimAngle, forcedAimToGroundAimAngleInterpolation));
				}

				// From here the variable holds the final aim in radians for the hand and grab IK
				// calculations.
				forcedAimToGroundAimAngle = Matf.ToRadians(AimAngle);
				#region Arm aiming through hand holded item
				const float maxAimArmLen = 135f;
				// With an item and automatic hand animation, the left hand's IK target is a point
				// 135 units from the shoulder along the aim, fully overriding the animation.
				if (!DontAutoanimateHandsIfHasItem && hasItem) // aim hands in the pointing direction
				{
					Vector2D handDirec = new Vector2D(maxAimArmLen, dynamicSpeedYOffsetForaim).Rotated(forcedAimToGroundAimAngle);
					handDirec.Magnitude = maxAimArmLen;
					body_armleftupJoint.CustomIKTarget = armStartPos + (handDirec);
					body_armleftupJoint.AnimationIKTargetVsCustomIKTargetInterpolation = 1;
				}
				#endregion

				// The grab IK target is kept between 20 and 140 units from the shoulder, so the
				// arm neither folds fully nor overstretches.
				if (grabbedObject != null)
				{
                    lastGrabPos = grabbableObject.GrabPositions[grabbedPointId];
					Vector2D armPosToGrabPosAddOffsTo = lastGrabPos - armStartPos;
					int lastMaxAngle = 140;
					float curMagn = armPosToGrabPosAddOffsTo.Magnitude;

					if (curMagn < 20f)
					{
						armPosToGrabPosAddOffsTo.Magnitude = 20f;
						lastGrabPos = armPosToGrabPosAddOffsTo + armStartPos;
					}
					else if (curMagn > lastMaxAngle)
					{
						armPosToGrabPosAddOffsTo.Magnitude = (float)lastMaxAngle;
						lastGrabPos = armPosToGrabPosAddOffsTo + armStartPos;
					}
				}

				#region Grabbing inverse kinematic targeting
				if (!isGrabbing)
				{
					timeSinceGrabbing += deltaTime;
				}

				// While grabbing, the IK weight target rises with time on the ground: 1 - max(0,
				// 0.7 - groundTime), for example 0.8 at 0.5 s. Otherwise it is 0. The weight eases
				// at 10 while grabbing and 7.5 after.
				float suggestedGrabIKTargetInterpolation = (isGrabbing || timeSinceGrabbing < 0) ? 1 - Math.Max(0, 0.7f - groundTime) : 0;
				float grabSpeed = isGrabbing ? 10 : 7.5f;
				grabIKTargetInterpolation = Matf.InterpolateTowardsValue(grabIKTargetInterpolation, suggestedGrabIKTargetInterpolation, deltaTime, grabSpeed);

				// The right hand's target swings from a point 100 units along the aim toward the
				// grab point, and its distance eases from 100 to the real distance with cosine
				// interpolation.
				Vector2D behindGrabVerticalPos = new Vector2D(100f, dynamicSpeedYOffsetForaim).Rotated(forcedAimToGroundAimAngle);
				float behindShoulder = behindGrabVerticalPos.Angle;
				float grabDir = (lastGrabPos - armStartPos).Angle;
				float minInf = 100;
				float maxInf = (lastGrabPos - armStartPos).Magnitude;
				float infMid = Matf.CosineInterpolate(minInf, maxInf, grabIKTargetInterpolation);

				body_armrightupJoint.CustomIKTarget = armStartPos + (new Vector2D(infMid, 0f).Rotated(Matf.InterpolateRadianAngles(behindShoulder, grabDir, grabIKTargetInterpolation)));

				#endregion

				#region Interpolate to 1 when grabbing or holding a item

				// The right arm's custom-IK weight goes to 1 when it holds an item or grabs and
				// automatic hand animation is on. It goes to 0.65 for a grab held more than 0.5 s
				// on the ground when automatic animation is off, and to 0 otherwise.
				bool isGrabbingForALongTime = isGrabbing && groundTime > 0.5f;
				float suggestTarget = !DontAutoanimateHandsIfHasItem && (hasItem || isGrabbing) ? 1 :
					isGrabbingForALongTime ? 0.65f : 0;
				float arrIKInterpolation = body_armrightupJoint.AnimationIKTargetVsCustomIKTargetInterpolation;
				body_armrightupJoint.AnimationIKTargetVsCustomIKTargetInterpolation = Matf.InterpolateTowardsValue(arrIKInterpolation, suggestTarget, deltaTime,
					isGrabbing ? 8f : 3.5f);

				#endregion

				// IK runs only after all targets and weights above are set; the fade update
				// follows.
				skeleton.UpdateIK(deltaTime);
				skeleton.UpdateFade(deltaTime);

				// The held item follows the left hand's bone, shifted 10 units to correct its
				// off-centre pivot. Its angle comes from that bone when automatic hand animation
				// is off, and from the aim otherwise.
				if (hasItem)
				{
					Bone holdedItemHand = body_armleftupJoint.ChildBone.GetChildJoints()[0].ChildBone;

					Vector2D holdedItemPosOffsetFromHand = holdedItemHand.CurrentWorldPos.ToVector2D();

					// Fix the positioning of the holded NOT_centered item
					holdedItemPosOffsetFromHand -= new Vector2D(-10, 0).Rotated(Matf.ToRadians(holdedItemHand.CurrentWorldAngle) - (float)Math.PI * 0.5f);

					Item.IKPosition = holdedItemPosOffsetFromHand;

					Item.PhysicsVsIKInterpolation = 1;

					if (DontAutoanimateHandsIfHasItem)
					{
						Item.IKAngle = -body_armleftupJoint.ChildBone.GetChildJoints()[0].ChildBone.CurrentWorldAngle + 90f;
					}
					else
					{
						Item.IKAngle = -AimAngle;
					}
				}

				#region Secondary skeleton
				// The body lights and head entity copy the body bone and head bone after IK,
				// including the head bone's Z depth.
				bodyLights.XPosition = bodyBone.Position.X;
				bodyLights.YPosition = bodyBone.Position.Y;
				bodyLights.ZAngle = bodyBone.ZAngle;
				Vector3D headPos = body_head.ChildBone.CurrentWorldPos;
				headPos.Z = body_head.ChildBone.ZPosition;
				Head.AsEntity.Position = headPos;
				#endregion
			}
			else //dead ragdoll
			{
				// After death the head lights follow the ragdoll's head, using the angle offsets
				// captured when the ragdoll was built.
				if (ragdoll != null)
				{
					Head.AsEntity.Position = ragdoll.HeadPosition;
					Head.LightTargetAngle = ragdoll.HeadAngle + ((ragdoll.Face > 0) ? 0 : 0) + ragdollLightTargetAngleOffset;
					Head.AsEntity.ZAngle = (ragdoll.HeadAngle + ragdollLightAngleOffset * ((ragdoll.Face > 0) ? -1 : 1)) * ((ragdoll.Face > 0) ? -1 : 1);
				}
			}
		}

		/// <summary>
		/// Chooses the walking animation for keyboard movement. Below 0.03 sideways speed it shows
		/// idle. Moving toward the facing gives run, walk or push variants, and moving away gives
		/// the backward walk. Landings after more than 0.33 s in the air start at frame 37,
		/// otherwise frame 25.
		/// </summary>
		void SetMovingOnGroundAnimation(float landingFromAirTimeThreshold, bool isPushingSomething, FacingDirection frontFace)
		{
			float velocityXAbs = Math.Abs(velocity.X);
			if (velocityXAbs < 0.03f)
			{
				if (currentAnimation != AnimStandCurrent)
				{
					AddAnim(AnimStandCurrent, 0);
				}
			}
			else
			{
				int bodyFace = (int)frontFace;

				// When upside down the key direction is reversed before it is compared with the
				// facing.
				if (footVecDir > 90 && footVecDir < 270)
				{
					bodyFace *= -1;
				}

				if (face == bodyFace)
				{
					if (!isOnGroundPrev && airTime > landingFromAirTimeThreshold)
					{
						if (movementState.isRunning)
						{
							if (currentAnimation != animRun)
							{
								AddAnim(animRun, 37);
							}
						}
						else
						{
							if (currentAnimation != animWalk)
							{
								AddAnim(animWalk, 37);
							}
						}
					}
					else if (!isGrabbing && !isPushingSomething && movementState.isRunning)
					{
						if (currentAnimation != animRun)
						{
							// Setting the footstep timer to 1 makes the first run step sound on
							// the next footstep check.
							timeSinceLastFootStepSound = 1;
							AddAnim(animRun, 25);
						}
					}
					else if (isPushingSomething)
					{
						if (isGrabbing)
						{
							if (currentAnimation != animWalk)
							{
								AddAnim(animWalk, 25);
							}
						}
						else
						{
							// Pushing without a grab has a speed band: walk below 757, run above
							// 777, and between those the current animation is kept, so it does not
							// flicker.
							float velocityCooy = Math.Abs(velocity.X);
							float maxVelocityXModified = maxVelocityX * 1.85f;
							if (currentAnimation != animWalk && velocityCooy < maxVelocityXModified - 20)
							{
								AddAnim(animWalk, 25);
							}
							else if (currentAnimation != animRun && velocityCooy > maxVelocityXModified)
							{
								timeSinceLastFootStepSound = 1;
								AddAnim(animRun, 25, 0.6f);
							}
						}
					}
					else
					{
						if (currentAnimation != animWalk)
						{
							AddAnim(animWalk, 25);
						}
					}
				}
				else
				{
					if (!isOnGroundPrev && airTime > landingFromAirTimeThreshold)
					{
						if (currentAnimation != animWalkBackwards)
						{
							AddAnim(animWalkBackwards, 37);
						}
					}
					else
					{
						if (currentAnimation != animWalkBackwards)
						{
							AddAnim(animWalkBackwards, 25);
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets both face and facePrev, so the next Update sees no change and does not call Flip.
		/// </summary>
		protected void SetFaceAndFaceprev(FacingDirection face)
		{
			FacingDirection = face;
			this.face = (int)face;
			facePrev = this.face;
		}

		/// <summary>
		/// Mirrors the zero-gravity leg pose, both light sets and the skeleton. Once the character
		/// has spent any time grounded or airborne, it re-runs Animate with a zero time step so the
		/// arms and head match the new side at once.
		/// </summary>
		protected void Flip()
		{
			zeroGLegAngle *= -1f;
			body_legleftupJoint.AddedAngle = zeroGLegAngle;
			body_legrightupJoint.AddedAngle = zeroGLegAngle;
			legleftup_legleftdown.AddedAngle = zeroGLegAngle * 0.6f;
			legrightup_legrightdown.AddedAngle = zeroGLegAngle * 0.6f;

			bodyLights.Flip();
			headLights.Flip();
			skeleton.Flip();

			if (groundTime + airTime > 0)
			{
				// Update the arms and head to match the face change
				Animate(0f);
			}
		}

		/// <summary>
		/// Starts an animation only if it differs from the current one; the default fade-in is 0.2
		/// s.
		/// </summary>
		void AddAnim(SkeletonAnimation animation, int startFrame)
		{
			AddAnim(animation, startFrame, 0.2f);
		}

		void AddAnim(SkeletonAnimation animation, int startFrame, float fadeInTime)
		{
			if (currentAnimation != animation)
			{
				skeleton.AddAnim(animation, fadeInTime, startFrame);
				currentAnimation = animation;
			}
		}

		void AddAnim(SkeletonAnimation animation, int startFrame, float fadeInTime, float fadeInTimeAlternative)
		{
			if (currentAnimation != animation)
			{
				skeleton.AddAnim(animation, fadeInTime, fadeInTimeAlternative, startFrame);
				currentAnimation = animation;
			}
		}

		/// <summary>
		/// Joints given the skeleton's alternative interpolation speed in the constructor: the root
		/// body and both arms' joints.
		/// </summary>
		static readonly string[] alternativeInterpolationSpeedJointNames = new string[] {
			"root_body",
			"body_armleftup",
			"armleftup_armleftdown",
			"body_armrightup",
			"armrightup_armrightdown"
		};

		/// <summary>
		/// Turns low-pass filtering on or off for both upper arms, the right forearm joint and the
		/// first child joint of the right forearm bone.
		/// </summary>
		void UpdateArmAnimationLowPassState(bool isEnabled)
		{
			body_armrightupJoint.LowPassEnabled = isEnabled;
			body_armleftupJoint.LowPassEnabled = isEnabled;
			armrightup_armrightdownJoint.LowPassEnabled = isEnabled;
			body_armrightupJoint.ChildBone.GetChildJoints()[0].LowPassEnabled = isEnabled;
		}

		/// <summary>
		/// Idle animation: the scripted one while scripting is enabled, otherwise the standard
		/// stand.
		/// </summary>
		SkeletonAnimation AnimStandCurrent
		{
			get
			{
				if (isScriptedMovementEnabled)
				{
					return scriptedAnimationCurrent;
				}
				return animStand;
			}
		}

		#region Particle/sound effects

		/// <summary>
		/// Plays the ground material's jump sound at the head position, passing the last jump sound
		/// and storing the new one. Nothing plays without a material or sound.
		/// </summary>
		void CreateJumpSoundAndParticles(PhysicsMaterial groundMaterial)
		{
			if (groundMaterial != null)
			{
				if (groundMaterial.sndJump != null)
				{
					sndLastJumpSound = SoundManager.PlaySound(groundMaterial.sndJump, sndLastJumpSound, HeadPosition, 0.12f, 0.04f).Sound;
				}
			}
		}

		/// <summary>
		/// Plays landing and footstep sounds from the wheel's speed. Alive, the wheel needs at
		/// least 1.5; dead, at least 400. A landing within 0.1 s after more than 0.2 s in the air,
		/// or any qualifying dead contact, plays a land sound, with a 50% chance of a footstep
		/// while alive, and raises dust.
		/// </summary>
		void CreateFootstepSoundAndParticles(IPhysicsBody footBody, PhysicsMaterial groundMaterial)
		{
			Vector2D veloPre = footBody.Velocity;
			float velocityXAbs = veloPre.Magnitude;
			if (isAlive)
			{
				if (velocityXAbs < 1.5f || groundMaterial == null)
				{
					return;
				}
			} else
			{
				if (velocityXAbs < 400f || groundMaterial == null)
				{
					return;
				}
			}

			if ((groundTime < 0.1f && airTimePrev > 0.2f) || !isAlive)
			{
				if (groundMaterial.sndLand != null)
				{
					if (isAlive)
					{
						ISoundPlayer soundp;
						if (Matf.Random.Bool(0.5f))
						{
							soundp = SoundManager.PlaySound(groundMaterial.sndLand, sndLastLandSound, ((Vector2D)footBody.Position).ToVector3D(), 0.252f, 0.04f);
						}
						else
						{
							soundp = SoundManager.PlaySound(groundMaterial.sndFootstep, sndLastFootstepSound, ((Vector2D)footBody.Position).ToVector3D(), 0.25f, 0.04f);
						}
						if (soundp != null)
							sndLastLandSound = soundp.Sound;
					}
					else
					{
						ISoundPlayer play2 = SoundManager.PlaySound(groundMaterial.sndLand, sndLastLandSound, ((Vector2D)footBody.Position).ToVector3D(), 0.252f, 0.04f);

						if (play2 != null)
						{
							sndLastLandSound = play2.Sound;
							play2.Volume = 1;
						}
					}

					var bodyPos = footBody.Position;
					new FootstepFogDustParticle(bodyPos.ToVector3D());
					return;
				}
			}

			// Footstep intervals, counted in animation-scaled time: 0.2295 for walking backwards,
			// 0.24 for push and walk, 0.285 otherwise. Steps sound only while a direction key is
			// held and running is allowed.
			if (timeSinceLastFootStepSound > (currentAnimation == animWalkBackwards ? 0.18f * 1.275f : (currentAnimation == animPush || currentAnimation == animWalk || currentAnimation == animWalk2 ? 0.32f * 0.75f : 0.38f * 0.75f)))
			{
				if (IsKeyLeftDown || IsKeyRightDown)
				{
					if (groundMaterial.sndFootstep != null && IsRunning)
					{
						var play = SoundManager.PlaySound(groundMaterial.sndFootstep, sndLastFootstepSound, ((Vector2D)footBody.Position).ToVector3D(), 0.12f, 0.04f);

						sndLastFootstepSound = play?.Sound;
						timeSinceLastFootStepSound = 0f;
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// The player's item input is handled in the scene's shadow-layer callback. A left click
		/// shoots unless ground aim is forced without a target node, or the character is
		/// teleporting. Holding the right button charges the spawn trigger; releasing it, or the
		/// flag left set without the button, sends the final call with its last argument set to
		/// true.
		/// </summary>
		void OnShadowLayerColorUpdate(float deltaTime, float realDeltaTime)
		{
			if (!IsClone && isAlive && Item != null)
			{
				Item.OnShadowLayerColorUpdate();

				if (mouse.IsJustPressed(MouseButton.Left) && CanUseSwapperDevice && gameController.playerCanMove &&
					(!ForceAimItemToGroundAndMakeItemUnusable || ForceAimTargetNodeId != 0))
				{
					if (!isTeleporting)
						Item.OnShootTriggerPress();
				}

				if (CanUseSwapperDevice && !ForceAimItemToGroundAndMakeItemUnusable && !isTeleporting)
				{
					if (mouse.IsDown(MouseButton.Right) && gameController.playerCanMove)
					{
						gameController.spawnTriggerIsDown = true;
						Item.OnSpawnTriggerPress(deltaTime, realDeltaTime, mouse.WorldPosition, false);
					}
					else if (mouse.IsJustReleased(MouseButton.Right))
					{
						gameController.spawnTriggerIsDown = false;
						Item.OnSpawnTriggerPress(deltaTime, realDeltaTime, mouse.WorldPosition, true);
					}
					else if (gameController.spawnTriggerIsDown && gameController.playerCanMove)
					{
						gameController.spawnTriggerIsDown = false;
						Item.OnSpawnTriggerPress(deltaTime, realDeltaTime, mouse.WorldPosition, true);
					}
				}
				else
				{
					// While the device can't be used, the spawn flag is cleared once the right
					// button is up.
					if (!mouse.IsDown(MouseButton.Right))
					{
						gameController.spawnTriggerIsDown = false;
					}
				}
			}
		}

		#region IScriptableCharacter methods

		/// <summary>
		/// Scripted movement reports a direction only while not stopped. Outside scripting both
		/// bound keys are read.
		/// </summary>
		bool IsKeyRightDown
		{
			get
			{
				if (isScriptedMovementEnabled)
				{
					return !isScriptedStopped && scriptedMovementDirection == FacingDirection.FacingRight;
				}
				else
				{
					return keyboard.IsDown(keyRight) || keyboard.IsDown(keyRight2);
				}
			}
		}

		bool IsKeyLeftDown
		{
			get
			{
				if (isScriptedMovementEnabled)
				{
					return !isScriptedStopped && scriptedMovementDirection == FacingDirection.FacingLeft;
				}
				else
				{
					return keyboard.IsDown(keyLeft) || keyboard.IsDown(keyLeft2);
				}
			}
		}

		bool IsKeyJumpDown
		{
			get
			{
				if (isScriptedMovementEnabled)
				{
					return scriptedJumpKeyPressRemaining > 0;
				}
                else
                {
				    return keyboard.IsDown(keyJump) || keyboard.IsDown(keyJump2) || keyboard.IsDown(keyJump3);
                }
			}
		}

		/// <summary>
		/// Scripted movement never presses down, so scripts can't drop from a ledge this way.
		/// </summary>
		bool IsKeyDownDown
		{
			get
			{
				if (isScriptedMovementEnabled)
				{
					return false;
				}
				else
                {
				    return keyboard.IsDown(keyDown) || keyboard.IsDown(keyDown2);
                }
			}
		}

		bool IsRunning
		{
			get
			{
				if (isScriptedMovementEnabled)
				{
					return isScriptedRunning;
				}
				return canRun;
			}
		}

		public bool IsDisappearing
		{
			get { return isDisappering; }
		}

		/// <summary>
		/// True while alive and either grounded within 300 units below the fall start, or grounded
		/// for over 0.1 s with the last vertical velocity below 1000.
		/// </summary>
		public bool IsSafelyOnGround
		{
			get
			{
				return isAlive && (groundTime > 0f && fallStartPos.Y - Position.Y > -300f ||
					velocityPrev.Y < 1000f && groundTime > 0.1f);
			}
		}

		/// <summary>
		/// Transfers the player role between this character and the other; it changes no positions.
		/// When one side is the player, the item ownership, the spot, second point light and lens
		/// flare move to the new player, the face lights are exchanged and the clone flags switch.
		/// When neither is the player nothing happens.
		/// </summary>
		public void SwapPositionWithCharacter(ICharacterControllable toSwapPositionsWith)
		{
			if (isDisappering)
			{
				return;
			}

			if (this == gameController.playerCharacter)
			{
				gameController.OnCharacterTeleport(true);

				gameController.playerCharacter = (CharacterControllableNew)toSwapPositionsWith;
				IsClone = true;
				toSwapPositionsWith.IsClone = false;

				if (Item != null)
				{
					Item.IsOwnedByPlayer = false;
					Item.OnSwap();
				}

				if (toSwapPositionsWith.Item != null)
				{
					toSwapPositionsWith.Item.IsOwnedByPlayer = true;
					toSwapPositionsWith.Item.OnSwap();
				}

				toSwapPositionsWith.Head.LightSpot = Head.LightSpot;
				Head.LightSpot = null;
				toSwapPositionsWith.Head.LightPoint2 = Head.LightPoint2;
				Head.LightPoint2 = null;
				Light lspt = toSwapPositionsWith.Head.LightPointFace;
                toSwapPositionsWith.Head.LightPointFace = Head.LightPointFace;
				Head.LightPointFace = lspt;
				toSwapPositionsWith.Head.LensFlare = Head.LensFlare;
				Head.LensFlare = null;

				toSwapPositionsWith.HasHeadLight = true;
				HasHeadLight = false;

				Head.SetIsClone(true);
				toSwapPositionsWith.Head.SetIsClone(false);
			}
			else if (toSwapPositionsWith == gameController.playerCharacter)
			{
				gameController.OnCharacterTeleport(true);

				gameController.playerCharacter = (CharacterControllableNew)this;
				IsClone = false;
				toSwapPositionsWith.IsClone = true;

				if (Item != null)
				{
					Item.IsOwnedByPlayer = true;
					Item.OnSwap();
				}

				if (toSwapPositionsWith.Item != null)
				{
					toSwapPositionsWith.Item.IsOwnedByPlayer = false;
					toSwapPositionsWith.Item.OnSwap();
				}

				Head.LightSpot = toSwapPositionsWith.Head.LightSpot;
				toSwapPositionsWith.Head.LightSpot = null;
				Head.LightPoint2 = toSwapPositionsWith.Head.LightPoint2;
				toSwapPositionsWith.Head.LightPoint2 = null;
				Light lspt = Head.LightPointFace;
				Head.LightPointFace = toSwapPositionsWith.Head.LightPointFace;
				toSwapPositionsWith.Head.LightPointFace = lspt;
				Head.LensFlare = toSwapPositionsWith.Head.LensFlare;
				toSwapPositionsWith.Head.LensFlare = null;

				toSwapPositionsWith.HasHeadLight = false;
				HasHeadLight = true;

				Head.SetIsClone(false);
				toSwapPositionsWith.Head.SetIsClone(true);
			}
		}

		/// <summary>
		/// In zero gravity a shot gives recoil: an impulse opposite the shot angle, scaled by 0.1
		/// and by the head-angle smoothing. The rest of the smoothing becomes a spin against the
		/// facing.
		/// </summary>
		public void OnShootSwapperDevice(Vector2D muzzlePos, float angle)
		{
			if (isInZeroG && isAlive)
			{
                float aimCosSmoothing = Matf.CosineSmooth(Math.Abs(HeadAngle / 25f));
                Vector2D shootImpulse = new Vector2D(-1.5f, 0);
                shootImpulse.Rotate(-Matf.ToRadians(angle));
                shootImpulse *= aimCosSmoothing;
                shootImpulse *= 0.1f;
				movementBody.PhysicsBody.ApplyLinearImpulse(ref shootImpulse);
				movementBody.PhysicsBody.ApplyAngularImpulse((1f - aimCosSmoothing) * 0.025f * (-face));
			}
		}

		public Entity AsEntity()
		{
			return this;
		}

		public void OnSave()
		{
		}

		public bool IsClone { get; set; }

		public bool HasHeadLight { get; set; }

		public bool IsCameraControllable { get; set; }

		public bool CanUseSwapperDevice { get; set; }

		public float TimeSinceLastJump
		{
			get
			{
				return timeSinceLastJump;
			}
			set
			{
				timeSinceLastJump = value;
			}
		}

		public Vector2D BodyPosition
		{
			get { return default(Vector2D); }
		}

		/// <summary>
		/// The setter turns the physics body as well as the cached angle; the getter returns only
		/// the cached value.
		/// </summary>
		public float MovementPhysicsBodyDegreeAngle
		{
			get
			{
				return bodyAngle;
			}
			set
			{
				movementBody.PhysicsBody.Angle = value;
				bodyAngle = value;
			}
		}

		/// <summary>
		/// After death the velocity comes from the ragdoll, or is zero when no ragdoll exists.
		/// </summary>
		public Vector2D NonrotatedVelocity
		{
			get
			{
                if (isAlive)
                {
				    return nonrotatedVelocity;
                }
                else
                {
                    if (ragdoll != null)
                    {
				        return ragdoll.Velocity;
                    }
                    else
                    {
                        return default(Vector2D);
                    }
                }
			}
		}

		/// <summary>
		/// Once the rig is gone the ragdoll's body position stands in for the shoulder; with no
		/// ragdoll it returns zero.
		/// </summary>
		public Vector2D ArmStartPos
		{
			get
            {
                if (movementBody == null)
                {
                    if (ragdoll != null)
                    {
                        return ragdoll.BodyPosition.ToVector2D();
                    }
                    else
                    {
                        return default(Vector2D);
                    }
                }
                else
                {
				    return armStartPos;
                }
			}
		}

        /// <summary>
        /// While alive this returns the movement body's position, not the head bone. After death it
        /// returns the ragdoll's body position.
        /// </summary>
        public Vector3D HeadPosition
		{
			get {
                if (movementBody == null)
                {
                    if (ragdoll != null)
                    {
                        return ragdoll.BodyPosition;
                    }
                    else
                    {
                        return default(Vector3D);
                    }
                }
                else
                {
				    return movementBody.Position;
                }
			}
		}

		public Vector3D HeadPositionPrev
		{
			get {
                if (movementBody == null)
                {
                    if (ragdoll != null)
                    {
                        return ragdoll.BodyPosition;
                    }
                    else
                    {
                        return default(Vector3D);
                    }
                }
                else
                {
				    return movementBody.PrevPosition;
                }
			}
		}

		public float HeadAngle { get; private set; }

		public float AimAngle { get; private set; }

		public FacingDirection FacingDirection { get; set; }

		public int Face
		{
			get
			{
				return face;
			}
			set
			{
				face = value;
			}
		}

		public float ArmLeftDownAngle
		{
			get
			{
				return 0;
			}
		}

		public ICharacterHead Head
		{
			get
			{
				 return headLights;
			}
		}

		public SwapperDevice Item { get; set; }

		/// <summary>
		/// Radiation adds damage for the living and unprotected, and kills beyond 100. Vacuum adds
		/// seconds without an oxygen tank and kills beyond 15; for example, 7.5 s shows the effect
		/// at 0.5 and 50% oxygen. Electricity kills at once without the suit.
		/// </summary>
		public void TakeAreaDamage(ObstacleAreaPolygonType areaType, float damageAmount)
		{
			switch (areaType)
			{
				case ObstacleAreaPolygonType.Radiation:
				{
					if (!hasRadiationProtection && isAlive)
					{
						radiationDamage += damageAmount;
						timeSinceLastRadiationDamage = 0f;
						if (!IsClone)
						{
							gameController.radiationHud.IsDisplayed = true;
						}
						if (radiationDamage > RADIATION_DAMAGE_MAX)
						{
							DieOfRadiation();
							if (!IsClone)
							{
								gameController.radiationHud.IsDisplayed = false;
							}
						}
					}
					break;
				}
				
				case ObstacleAreaPolygonType.Vacuum:
				{
					if (!hasOxygenTank)
					{
                        var secondsOfOxygenUsedPrev = secondsOfOxygenUsed;
						secondsOfOxygenUsed += damageAmount;
						// The oxygen HUD is shown only when time was actually added, so a zero
						// refresh does not show it.
						if (secondsOfOxygenUsed > secondsOfOxygenUsedPrev)
						{
							gameController.oxygenNeededHud.IsDisplayed = true;
						}
						float visib = Matf.ClampToZeroOneRange(secondsOfOxygenUsed / VACUUM_TIME_MAX);
						gameController.oxygenNeededHud.EffectVisiblity = visib;
						gameController.oxygenNeededHud.OxygenPercentRemaining = (1f - visib) * 100f;
						if (secondsOfOxygenUsed > VACUUM_TIME_MAX)
						{
							gameController.oxygenNeededHud.IsDisplayed = false;
							DieOfOxygenDepletion();
						}
					}
					break;
				}
				
				case ObstacleAreaPolygonType.Electrity:
				{
					if (!hasTeslaSuit)
					{
						DieOfElectricity();
					}
					break;
				}
			}
		}

		public float RadiationDamage
		{
			get
			{
				return radiationDamage;
			}
			// The setter re-runs the damage check with zero damage, so the HUD and a possible
			// death reflect the new value.
			set
			{
				radiationDamage = value;
				TakeAreaDamage(ObstacleAreaPolygonType.Radiation, 0f);
			}
		}

		public float TimeInVacuum
		{
			get
			{
				return secondsOfOxygenUsed;
			}
			// As with radiation, a zero-damage call refreshes the oxygen HUD and death check for
			// the new exposure time.
			set
			{
				secondsOfOxygenUsed = value;
                TakeAreaDamage(ObstacleAreaPolygonType.Vacuum, 0f);
			}
		}

        public bool IsFlippedAroundXAxis { get; protected set; }

        public void FlipAroundXAxis()
        {
            FlipAroundXAxis(false);
        }

		/// <summary>
		/// Latches a jump for the next Movement step, which still applies its ground, timing and
		/// beam conditions.
		/// </summary>
		public void Jump()
		{
			pressedJumpKey = true;
			if (!jumpKeyDownPrev)
			{
				jumpKeyDownPrev = true;
			}
		}

		/// <summary>
		/// The first entry saves the wheel's density, and every entry sets it to almost zero so the
		/// beam can carry the character.
		/// </summary>
		public void OnEnteredTractorBeam()
		{
			if (isAlive)
			{
				isInTractorBeam++;
				if (isInTractorBeam == 1u)
				{
					wheelDensity = movementBodyWheel.PhysicsBody.Density;
				}
				movementBodyWheel.PhysicsBody.Density = 0.0000001f;
				AddAnim(animZerogStill, 0);
			}
		}

		/// <summary>
		/// The density is restored only when the last nested beam is left.
		/// </summary>
		public void OnExitedTractorBeam()
		{
			if (isAlive)
			{
				isInTractorBeam--;
				if (isInTractorBeam < 1u)
				{
					movementBodyWheel.PhysicsBody.Density = wheelDensity;
					fallStartPos = movementBody.PhysicsBody.Position; // make fall start stay same to prevent dying after flying into forcefield
					AddAnim(animFall, 0);
				}
			}
		}

		public bool IsInTractorBeam
		{
			get { return isInTractorBeam != 0u; }
		}

		public void PickItem(SwapperDevice item)
		{
			PickItem(item, true);
		}

		/// <summary>
		/// Takes ownership of the item: its physics is disabled, its collision group cleared and
		/// its collision with both rig bodies turned off. A clone's item fades in. A pickup with
		/// both timers at 0 snaps the right arm's IK weight to 1.
		/// </summary>
		public void PickItem(SwapperDevice item, bool playPickupSound)
		{
			if (playPickupSound && !IsClone)
			{
				SoundManager.PlaySound(Program.Assets.sndSwapperPickUp, Position, 0.04f, 0.04f);
			}

			Item = item;
			hasItem = true;
			item.PhysicsBody.CollisionGroup = PhysicsCollisionGroup.Nothing;
			item.PhysicsBody.ParentEntity = this;
			item.PhysicsVsIKInterpolation = 1f;
			item.PhysicsBody.SetCollidesWithBody(movementBody.PhysicsBody, false);
			item.PhysicsBody.SetCollidesWithBody(movementBodyWheel.PhysicsBody, false);

			if (IsClone)
			{
				Item.FadeIn();
			}

			item.PhysicsBody.Enabled = false;

			if (airTimePrev == 0 && groundTime == 0)
			{
				// no rubberband movement on equip body when on ground
				body_armrightupJoint.AnimationIKTargetVsCustomIKTargetInterpolation = 1;
			}
		}

		/// <summary>
		/// Releases the item with the last step's velocity and a random spin of 3 to 10 in either
		/// direction, with reversed gravity when flipped, and returns both arms to animation-driven
		/// IK.
		/// </summary>
		protected void DropItem()
		{
			if (hasItem)
			{
				hasItem = false;
				Item.MakeDropped();
				Item.PhysicsBody.Velocity = velocityPrev;
				Item.PhysicsBody.AngularVelocity = Matf.Random.Sign() * Matf.Random.Float(3, 10);
                if (IsFlippedAroundXAxis)
                {
                    Item.PhysicsBody.ReverseGravity = true;
                }
				body_armrightupJoint.AnimationIKTargetVsCustomIKTargetInterpolation = 0;
				body_armleftupJoint.AnimationIKTargetVsCustomIKTargetInterpolation = 0;
				Item = null;
			}
		}

		public bool CollidesWith(IBoundingShape shape)
		{
			return BoundingShape.CollidesWith(shape);
		}

		/// <summary>
		/// Expensive check
		/// </summary>
		public bool CollidesWithPrecise(IBoundingShape shape)
		{
			if (BoundingShape.CollidesWith(shape))
			{
				return true;
			}

			List<Bone> bones = skeleton.GetBones();
			int count = bones.Count;
			for (int i = 0; i < count; i++)
			{
				if (bones[i].BoundingShape.CollidesWith(shape))
				{
					return true;
				}
			}

			return false;
		}

		public bool IsAlive
		{
			get
			{
				return isAlive;
			}
		}

		public bool TransferMomentumToRagdollFeet { get; set; }

		/// <summary>
		/// Public death entry points return at once when already dead; each one sets its flags and
		/// then calls Die_Private.
		/// </summary>
		public void Die()
		{
			if (!isAlive)
			{
				return;
			}

			Die_Private();
		}

		public void DieOfImpact()
		{
			DieOfImpact(default(Vector2D));
		}

		/// <summary>
		/// A non-zero force adds a deep impact sound and later becomes part of the ragdoll's
		/// initial velocity. A random hard-hit sound plays at half volume, plus the ground
		/// material's landing sound with 1.5 times the hit sound's range.
		/// </summary>
		public void DieOfImpact(Vector2D impactForce)
		{
			if (!isAlive)
				return;

			leakAirOnDeath = true;

			ragdollDeathAppliedForce = impactForce;
			if (Math.Abs(impactForce.X) > 0f || Math.Abs(impactForce.Y) > 0f)
			{
				ISound soundb = SoundManager.Get("impact(deep2)");
				ISoundPlayer play = SoundManager.PlaySound(soundb, position);
				play.PlaybackSpeed = 4;
				play.Volume = 0.4f;
			}

			int clothesHitSoundVariatorClothesHit = Matf.Random.Next(Program.Assets.sndRagdollHardHit.Length);
			ISoundPlayer playp = SoundManager.PlaySound(Program.Assets.sndRagdollHardHit[clothesHitSoundVariatorClothesHit],
				HeadPosition);
			playp.Volume *= 0.5f;

			if (groundMaterial != null)
			{
				ISoundPlayer playp2 = SoundManager.PlaySound(groundMaterial.sndLand, sndLastLandSound, ((Vector2D)movementBodyWheel.PhysicsBody.Position).ToVector3D(), 0.252f, 0.04f);
				if (playp2 != null)
					playp2.MaxDistance = playp.MaxDistance * 1.5f;
			}

			Die_Private();
		}

		/// <summary>
		/// Oxygen, radiation and electricity deaths carry the body's momentum to the ragdoll's
		/// feet. Electricity also leaks air.
		/// </summary>
		public void DieOfOxygenDepletion()
		{
			if (!isAlive)
				return;

			TransferMomentumToRagdollFeet = true;
			Die_Private();
		}

		public void DieOfRadiation()
		{
			if (!isAlive)
				return;

			TransferMomentumToRagdollFeet = true;
			Die_Private();
		}

		public void DieOfElectricity()
		{
			if (!isAlive)
				return;

			leakAirOnDeath = true;
			TransferMomentumToRagdollFeet = true;
			Die_Private();
		}

		/// <summary>
		/// A casual death leaks air unless a damage effect is active.
		/// </summary>
		public void DieCasually()
		{
			if (!isAlive)
				return;

			if (!damageEffectEnabled)
			{
				leakAirOnDeath = true;
			}
			TransferMomentumToRagdollFeet = true;
			Die_Private();
		}

        bool leakAirOnDeath;
        Vector2D ragdollDeathAppliedForce = default(Vector2D);

        bool damageEffectEnabled;
		LethalAreaPolygon.DamageTypeEnum damageType;
		ISoundPlayer fireDamageSoundPlayer;
        /// <summary>
        /// Stores the damage type for death effects. For a living character, fire starts a looping
        /// fire sound and fire, electricity and knock-out deaths leak no air.
        /// </summary>
        public void SetDamageEffect(LethalAreaPolygon.DamageTypeEnum damageType)
		{
			this.damageType = damageType;
			damageEffectEnabled = true;

			if (isAlive)
			{
				if (damageType == LethalAreaPolygon.DamageTypeEnum.Fire)
				{
					ISound sound = SoundManager.Get("fire1");
					fireDamageSoundPlayer = SoundManager.PlaySound(sound, Position, 0.2f, 0.2f, true);
					fireDamageSoundPlayer.PlaybackSpeed = 1f;
					fireDamageSoundPlayer.FadeIn(0.25f);
					leakAirOnDeath = false;
				}
				else if (damageType == LethalAreaPolygon.DamageTypeEnum.Electricity)
				{
					leakAirOnDeath = false;
				}
				else if (damageType == LethalAreaPolygon.DamageTypeEnum.KnockedOutOfSight)
				{
					leakAirOnDeath = false;
				}
			}
		}

		/// <summary>
		/// Runs once per life: it removes the body lights, shakes the player's camera by up to 4
		/// degrees, kills the head and drops the item. It marks the character dead, sets dieNow so
		/// Update builds the ragdoll, and notifies the controller of a clone or player death.
		/// </summary>
		void Die_Private()
		{
			if (isAlive)
			{
				bodyLights.Remove();

				if (!IsClone && gameController.camera != null)
				{
					gameController.camera.TargetAngle += Matf.Random.Float(-4, 4);
				}
				Head.Die();
				if (Item != null)
				{
					Item.FadeAndRemove();
					DropItem();
				}
				isAlive = false;
				dieNow = true;
				if (IsClone)
				{
					gameController.OnCloneDie(this);
				}
				else
				{
					gameController.OnPlayerDie();
				}

				#region AI test data
				if (PrivateConfig.TestDataCollectionEnabled)
				{
					new TestDataPosition(position.ToVector2D(), gameController.CurrentLevelName, IsClone ? TestDataPositionType.CloneDeath : TestDataPositionType.PlayerDeath);
				}
				#endregion
			}
		}

		/// <summary>
		/// Starts a one-time fade: it releases any grab, notifies the controller while still alive
		/// and fades the skeleton. isAlive stays true, and Update removes the character when the
		/// fade reaches 0.
		/// </summary>
		public void FadeOutAndRemove()
		{
			if (!isDisappering)
			{
				UnGrab();
				if (isAlive)
				{
					if (IsClone)
					{
						gameController.OnCloneDie(this);
					}
					else
					{
						gameController.OnPlayerDie();
					}
				}

				isDisappering = true;
				skeleton.FadeOut();
			}
		}

		public CharacterMovementState MovementState
		{
			get
			{
				return movementState;
			}
			set
			{
				movementState = value;
			}
		}

		/// <summary>
		/// Moves both rig bodies at most once per frame and resets the fall start so the jump isn't
		/// judged as a fall. Both bodies get an upward impulse of 0.001. The entity position is set
		/// even when the rig was not moved.
		/// </summary>
		public void TeleportToPosition(Vector3D position)
		{
			if (!justTeleported && IsAlive && movementBody != null && movementBody.PhysicsBody != null)
			{
				gameController.OnCharacterTeleport(false);

				Vector2D impulse = new Vector2D(0f, -0.001f);

				fallStartPos = position.ToVector2D();

				movementBody.PhysicsBody.Position = position.ToVector2D();
				movementBody.PhysicsBody.ApplyLinearImpulse(ref impulse);

				movementBodyWheel.PhysicsBody.Position = position.ToVector2D();
				movementBodyWheel.PhysicsBody.ApplyLinearImpulse(ref impulse);

				justTeleported = true;
			}

			base.Position = position;
		}

		public void ApplyImpulse(Vector2D impulse)
		{
			if (movementBody != null && movementBody.PhysicsBody != null)
			{
				movementBody.PhysicsBody.ApplyLinearImpulse(ref impulse);
			}
		}

		public void OffsetInZAxis(float offset)
		{
			if (skeleton != null)
			{
				skeleton.OffsetBoneZ(offset);
			}
		}

		public void SetLightOn(bool isOn, bool dimFast)
		{
			if (headLights != null)
			{
				if (isOn)
				{
					headLights.TurnLightOn();
				}
				else
				{
					if (dimFast)
					{
						headLights.DimLightInstantly();
					}
					else
					{
						headLights.DimLight();
					}
				}

				if (Item != null)
					Item.IsLightOn = isOn;
			}
		}

		public void SetBehavesLikeNormalClone(bool enabled)
		{
			gameController.SetCharacterIsTracked(this, enabled);
		}

		public void SetCanRun(bool can)
		{
			canRun = can;
		}

		/// <summary>
		/// Enabling or disabling scripting resets the scripted direction to 0, stops scripted
		/// movement, restores the standard idle animation, selects auto aim and captures the
		/// current aim as the blend's starting angle.
		/// </summary>
		public void SetScriptingEnabled(bool enabled)
		{
			isScriptedMovementEnabled = enabled;
			scriptedMovementDirection = 0;
			isScriptedStopped = true;
			scriptedAnimationCurrent = animStand;

			useScriptedFacingDirectionAfterStopped = false;
			isScriptAnimatedAimAuto = true;

            lastAimAngleBeforeScriptedAimEnabled = AimAngle;
		}

		/// <summary>
		/// Scripted animation calls take effect only while scripting is enabled.
		/// </summary>
		public void SetScriptedAnimation(SkeletonAnimation animation, int startFrame, float fadeInTime)
		{
			if (isScriptedMovementEnabled)
			{
				skeleton.AddAnim(animation, fadeInTime, startFrame);
				scriptedAnimationCurrent = animation;
			}
		}

		public void SetScriptedAnimationWhenStopped(SkeletonAnimation animation)
		{
			if (isScriptedMovementEnabled)
			{
				scriptedAnimationCurrent = animation;
			}
		}

		public void SetScriptedAnimationSpd(float speed)
		{
			if (isScriptedMovementEnabled && scriptedAnimationCurrent != null)
			{
				skeleton.SetAnimSpeedMultiplier(scriptedAnimationCurrent, speed);
			}
		}

		public void SetScriptedFacingDirection(FacingDirection direction)
		{
			scriptedMovementDirection = direction;
		}

		public void SetScriptedFacingDirectionAfterStopped(FacingDirection faceDir)
		{
			scriptedFacingDirectionAfterStopped = faceDir;
			useScriptedFacingDirectionAfterStopped = true;
		}

		public void SetScriptedMovementWalking()
		{
			isScriptedStopped = false;
			isScriptedRunning = false;
		}

		public void SetScriptedMovementRunning()
		{
			isScriptedStopped = false;
			isScriptedRunning = true;
		}

		/// <summary>
		/// Only while scripting is enabled: starts movement that Movement stops once X passes the
		/// target.
		/// </summary>
		public void SetScriptedMovementMovingUntil(bool isRunning, float targetX, bool untilXGreater)
		{
			if (isScriptedMovementEnabled)
			{
				isScriptedStopped = false;
				isScriptedRunning = isRunning;
				useScriptMoveTargetX = true;
				scriptMoveTargetX = targetX;
				scriptStopWhenXIsGreater = untilXGreater;
			}
		}

		public void SetScriptedMovementTriggerWhen(float targetX, bool untilXGreater, string triggerGroup)
		{
			if (isScriptedMovementEnabled)
			{
				useScriptTriggerTargetX = true;
				scriptTriggerTargetX = targetX;
				scriptTriggerWhenXIsGreater = untilXGreater;
				scriptTriggerXTriggerGroup = triggerGroup;
			}
		}

		public void SetScriptedMovementJump(float buttonDownSeconds)
		{
			scriptedJumpKeyPressRemaining = buttonDownSeconds;
		}

		/// <summary>
		/// Stops scripted movement and, if one was queued, turns to the facing set by
		/// SetScriptedFacingDirectionAfterStopped.
		/// </summary>
		public void SetScriptedMovementStop()
		{
			isScriptedStopped = true;

			if (useScriptedFacingDirectionAfterStopped)
			{
				useScriptedFacingDirectionAfterStopped = false;
				scriptedMovementDirection = scriptedFacingDirectionAfterStopped;
			}
		}

		public void SetScriptedMovementFollowingMainCharacterY(bool isFollowing)
		{
			isScriptedFollowingMainCharacterY = isFollowing;
		}

		/// <summary>
		/// Restarts the aim blend from 0, so the aim eases toward the new angle at the given speed.
		/// </summary>
		public void SetScriptedMovementAimAt(float degreeAngle, float speed)
		{
			scriptAnimatedAimAngleInterpolation = 0;

			scriptAnimatedAimAngleTarget = degreeAngle;
			scriptAnimatedAimAngleSpeed = speed;

			isScriptAnimatedAimAuto = false;
		}

		public void SetScriptedMovementAimAuto(float speed)
		{
			scriptAnimatedAimAngleSpeed = speed;
			isScriptAnimatedAimAuto = true;
		}

		public void SetScriptedMovementShootSwapper(float swapperShotTravelDistance)
		{
			if (Item != null)
			{
				Item.OnShootTriggerPress(swapperShotTravelDistance);
			}
		}

		/// <summary>
		/// Makes the current item collectable under the given id and drops it. For the player the
		/// progress key for owning the swapper device is cleared.
		/// </summary>
		public void SetDropSwapper(int itemIdForDroppedItem, bool fadesAway)
		{
			if (Item != null)
			{
				Item.ItemId = itemIdForDroppedItem;
				Item.MakeCollectable();
				DropItem();

				if (!IsClone)
				{
					ItemHelper.SetHasItemProgressKey(typeof(SwapperDevice), false);
				}
			}
		}

		/// <summary>
		/// Dies with the given velocity as the ragdoll force, moving momentum to the feet without
		/// leaking air. Setting neverFadeRagdoll after Die works because the ragdoll is built in
		/// the next Update, which reads the flag then.
		/// </summary>
		public void SetScriptedMovementDead(bool isRagdollNotFaded, Vector2D velocityVec)
		{
			TransferMomentumToRagdollFeet = true;
			ragdollDeathAppliedForce = velocityVec;
			leakAirOnDeath = false;
			Die();
			neverFadeRagdoll = true;
		}

		/// <summary>
		/// Fades the character and removes its item immediately, once.
		/// </summary>
		public void SetScriptedMovementFadeOutAndRemove()
		{
			if (!isDisappering)
			{
				FadeOutAndRemove();

				if (Item != null)
				{
					Item.FadeAndRemoveNow();
				}
			}
		}

		public void SetPosition(float x, float y)
		{
			TeleportToPosition(new Vector3D(x, y, 0));
		}

		public void PlayTeleportationAnimation()
		{
			isTeleporting = true;
		}

		public bool ForceAimItemToGroundAndMakeItemUnusable { get; set; }

		public int ForceAimTargetNodeId { get; set; }

		public bool SetItemUsable
		{
			get
			{
				return CanUseSwapperDevice;
			}
			set
			{
				CanUseSwapperDevice = value;
			}
		}

		public bool IsNotCollidedBySwapperShots { get; set; }

		public bool DontAutoanimateHandsIfHasItem { get; set; }

		bool _headFaceLightIntensityControlledByVoiceoverVolume;
		/// <summary>
		/// Turning this off also zeroes the head light's intensity multiplier. While on, Animate
		/// copies the voiceover volume into it each frame.
		/// </summary>
		public bool HeadFaceLightIntensityControlledByVoiceoverVolume
		{
			get
			{
				return _headFaceLightIntensityControlledByVoiceoverVolume;
			}
			set
			{
				_headFaceLightIntensityControlledByVoiceoverVolume = value;
				if (!value && headLights != null)
				{
					headLights.IntensityMultiplier = 0;
				}
			}
		}

		bool _isArmArmAnimationLowPassEnabled;
		/// <summary>
		/// The setter applies the low-pass state to the arm joints immediately.
		/// </summary>
		public bool IsArmArmAnimationLowPassEnabled
		{
			get
			{
				return _isArmArmAnimationLowPassEnabled;
			}
			set
			{
				_isArmArmAnimationLowPassEnabled = value;
				UpdateArmAnimationLowPassState(value);
			}
		}

		public string TriggerGroupTriggeredOnSwapperCollision { get; set; }

		public string TriggerGroupTriggeredOnSwapperHitscanCollision { get; set; }
		#endregion

		/// <summary>
		/// Only the player reacts: a progress change whose key matches a collectible's item key
		/// grants radiation protection, the tesla suit or the oxygen tank.
		/// </summary>
		public void OnProgressChanged(ProgressKeyEvent changeEvent)
		{
			if (IsClone)
			{
				return;
			}

			if (changeEvent.Key == Profile.progressKeyHeaderItem + ItemHelper.GetItemName(typeof(RadiationProtectionCollectible)))
			{
				hasRadiationProtection = true;
			}

			if (changeEvent.Key == Profile.progressKeyHeaderItem + ItemHelper.GetItemName(typeof(TeslaSuitCollectible)))
			{
				hasTeslaSuit = true;
			}

			if (changeEvent.Key == Profile.progressKeyHeaderItem + ItemHelper.GetItemName(typeof(OxygenTankCollectible)))
			{
				hasOxygenTank = true;
			}
		}
    }
}
