/*
 * Drives a ragdoll's joint motors from keyframed animations, head-aim angles and two-bone IK, and
 * lets it hold a swapper device. The constructor hooks Animate into the physics sub-update, so
 * motor targets are set during physics stepping. Update handles per-frame work: finishing a
 * pending drop, aiming the head light and, while an item is held, solving arm IK and placing the
 * arm parts and the item. Init must run before any animation call because it sizes the per-joint
 * tables. AddAnim copies an Animation into those tables, and Animate advances per-joint play
 * frames, retargets on keyframe crossings and sets motor angle, speed and torque; Remove unhooks
 * the handler.
 */
using System;
using System.Xml.Serialization;

using TE;
using AdvanceMath;


namespace TheSwapper
{
    /// <summary>
    /// A Ragdoll that can be animated via code.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true )]
    public class RagdollAnimated : Ragdoll
    {
        /// <summary>
        /// Read in Remove to free this character's collision group, so it has to be set by the time
        /// the ragdoll is removed.
        /// </summary>
        protected GameControllerBaseImpl gameController;

        // these constants are so the animation speeds (using keyframes) looks good at different refreshrates
        private readonly int animLength = AnimationManager.animationLength;

        /// <summary>
        /// If an animated ragdoll can not be animated it will use a base set of angles instead (ragdoll-like).
        /// </summary>
        protected bool isAnimated = true;

        /// <summary>
        /// Keeps the same delegate instance that was added to the physics sub-update notifier, so
        /// Remove can subtract exactly that handler.
        /// </summary>
        protected PhysicsSubUpdateDelegate updateDelegate;
        /// <summary>
        /// Non-null only while an item is held; the deferred drop in Update removes the joint and
        /// nulls this field.
        /// </summary>
        protected IRevoluteJoint item_armleft; // the joint that connects the lower left arm to the item
        /// <summary>
        /// Set by PickItem and not cleared on drop; hasItem decides whether it is used.
        /// </summary>
        protected SwapperDevice item;

        /// <summary>
        /// If the owner is in the zero-g part of the level.
        /// </summary>
        protected bool isInZeroG;

        /// <summary>
        /// Rotation around the spine when falling.
        /// </summary>
        protected float bodyAngle; // used when falling

        /// <summary>
        /// The current animation that is playing
        /// </summary>
        protected Animation currentAnim;

        /// <summary>
        /// Force multiplier that is added to the joint forces
        /// </summary>
        protected float extraForce;

        /// <summary>
        /// If the character is wearing the suit required for zero-g then it will also have the spacesuitheads max rotation.
        /// </summary>
        protected float headAngle;
        
        /// <summary>
        /// When true, Animate drives joint 0 straight from headAngle and keyframe animation begins
        /// at joint 1. The IsAnimated setter changes it together with isAnimated.
        /// </summary>
        protected bool useHeadAngle;

        /// <summary>
        /// Used to offset the body angle (so when turning a direction the body will be straight for example).
        /// </summary>
        protected float bodyAngleOffset;

        /// <summary>
        /// Only its sign is used: it multiplies each play-frame advance in Animate, so a zero value
        /// freezes every play frame.
        /// </summary>
        protected float animationTime;
        /// <summary>
        /// Selects the body-bob force multiplier in Animate: 2.15 on the ground, 50 otherwise.
        /// </summary>
        protected bool isOnGround;
        /// <summary>
        /// Set by DropItem and consumed at the start of the next Update, where the hand joint is
        /// actually removed.
        /// </summary>
        private bool dropItem;

        /// <summary>
        /// True from PickItem until the deferred drop. It switches the head light to follow the
        /// item, enables arm IK in Update and gives joints 1 to 4 item-holding motor targets in
        /// Animate.
        /// </summary>
        private bool hasItem;

        /// <summary>
        /// Multiplies the spine motor speed in Animate by 3.2.
        /// </summary>
        protected bool isMoving;
        
        /// <summary>
        /// Two-bone chains for each arm, 60 units per bone. Update moves their start to armStartPos
        /// and solves them only while an item is held.
        /// </summary>
        protected IKBone armLeftUpperIKBone;
        protected IKBone armLeftLowerIKBone;
        protected IKBone armRightUpperIKBone;
        protected IKBone armRightLowerIKBone;

        /// <summary>
        /// Leg chains solved in Animate when useFootIK is set; their solved world angles become
        /// per-joint angle offsets for the leg motors.
        /// </summary>
        protected IKBone footLeftUpperIKBone;
        protected IKBone footLeftLowerIKBone;
        protected IKBone footRightUpperIKBone;
        protected IKBone footRightLowerIKBone;

        /// <summary>
        /// IK targets in world coordinates; each is built relative to its chain start, then the
        /// start is added back before solving.
        /// </summary>
        protected Vector2D armLeftIKTarget;
        protected Vector2D armRightIKTarget;
        protected Vector2D footLeftIKTarget;
        protected Vector2D footRightIKTarget;

        /// <summary>
        /// Subtracted from the Y of both arm targets before solving, lowering where the hands
        /// reach.
        /// </summary>
        protected float armIKTargetYOffset;
        /// <summary>
        /// Turned on by PickItem; arm IK also requires hasItem, so a dropped item stops it even
        /// while this stays true.
        /// </summary>
        protected bool useArmIK;
        protected bool useFootIK;

        /// <summary>
        /// World point on the body at the right arm's vertical offset, recomputed every Update
        /// after the base update. Both arm chains and the item ray start here.
        /// </summary>
        public Vector2D armStartPos;

        /// <summary>
        /// Prismatic joint whose maximum motor force Animate varies with the body-bob keyframes;
        /// when null that step is skipped.
        /// </summary>
        protected IPrismaticJoint movementBodyYOffsetJoint;
        /// <summary>
        /// Play state for the body bob, kept separately from the per-joint playFrame/targetFrame
        /// arrays but advanced the same way.
        /// </summary>
        private int yOffsetJointTargetFrame;
        private float yOffsetJointPlayFrame;
        private float yOffsetJointPlayFramePrev;

        protected float debugBodyAngleOffset;

        #region ANIMATION

        /// <summary>
        /// Incremented for every keyframe copied by AddAnim or AddAnimSimple. While it is 0,
        /// Animate never searches for a target frame.
        /// </summary>
        int keyframeNum;

        // though this is only used by ragdolls which are never many at the same time.
        bool[,] keyframe;

        /// <summary>
        /// Indexed [frame, joint]; only frames marked as keyframes are written, and values are
        /// joint angles in degrees.
        /// </summary>
        float[,] targetAngle;

        float[,] targetSpeed;

        /// <summary>
        /// Per-keyframe force factor that Animate multiplies into the joint's maximum motor torque.
        /// </summary>
        float[,] targetForce;

        /// <summary>
        /// Fractional play position per joint. playFramePrev holds the previous step's value so
        /// Animate can tell when a keyframe was crossed or the play position wrapped.
        /// </summary>
        float[] playFrame;
        float[] playFramePrev;
        /// <summary>
        /// All true after Init, so every enabled joint advances its play frame.
        /// </summary>
        bool[] animPlaying;
        /// <summary>
        /// Whether Animate applies keyframe motor targets to the joint.
        /// </summary>
        bool[] animEnabled;
        /// <summary>
        /// Animation speed and force stored in hundredths, e.g. a speed of 150 becomes 1.5.
        /// </summary>
        float[] animSpd;
        float[] animForce;
        /// <summary>
        /// Index of the next keyframe each joint is heading toward.
        /// </summary>
        int[] targetFrame;
        /// <summary>
        /// Motor speed toward the target keyframe, recomputed whenever a new target frame is
        /// chosen.
        /// </summary>
        float[] playTargetSpd;
        /// <summary>
        /// Degrees added to a leg joint's target from the foot IK solve.
        /// </summary>
        float[] ikTargetAngleOffset;

        /// <summary>
        /// Speed of the current animation in hundredths, scaling head and keyframe motor speeds.
        /// </summary>
        float animGlobalSpeed;

        #endregion ANIMATION

        /// <summary>
        /// Hooks Animate into the physics sub-update and creates the IK bones with zero start
        /// points. The bones are repositioned before each solve.
        /// </summary>
        public RagdollAnimated(): base()
        {
            updateDelegate += Animate;
            PhysicsManager.Core.PhysicsSubUpdateNotifier += updateDelegate;


            // instantiate ik-bones
            Vector2D zerovec = new Vector2D();
            armLeftUpperIKBone = new IKBone(zerovec, 60, 0);
            armLeftLowerIKBone = new IKBone(zerovec, 60, 0);
            armRightUpperIKBone = new IKBone(zerovec, 60, 0);
            armRightLowerIKBone = new IKBone(zerovec, 60, 0);

            float boneLength1 = 58f; // 60 is too much and makes it collide with the arm
            // The lower leg bone is longer, so full leg reach is 58 + 80 = 138.
            float boneLength2 = 80f;
            footLeftUpperIKBone = new IKBone(zerovec, boneLength1, 0);
            footLeftLowerIKBone = new IKBone(zerovec, boneLength2, 0);
            footRightUpperIKBone = new IKBone(zerovec, boneLength1, 0);
            footRightLowerIKBone = new IKBone(zerovec, boneLength2, 0);
        }

        /// <summary>
        /// Sizes all keyframe tables as [animationLength, jointNum] and the per-joint arrays as
        /// [jointNum] before calling base.Init. jointNum is read before base.Init runs.
        /// </summary>
        public void Init( Vector3D position, PhysicsCollisionGroup group )
        {
            // Animation storage
            keyframe = new bool[AnimationManager.animationLength, jointNum];
            targetAngle = new float[AnimationManager.animationLength, jointNum];
            targetSpeed = new float[AnimationManager.animationLength, jointNum];
            targetForce = new float[AnimationManager.animationLength, jointNum];
            playFrame = new float[jointNum];
            playFramePrev = new float[jointNum];

            animPlaying = new bool[jointNum];

            // Starts every joint playing so its frame advances as soon as an animation is enabled.
            for (int i = 0; i < jointNum; i++)
            {
                animPlaying[i] = true;
            }

            animEnabled = new bool[jointNum];
            animSpd = new float[jointNum];
            animForce = new float[jointNum];
            targetFrame = new int[jointNum];
            playTargetSpd = new float[jointNum];

            ikTargetAngleOffset = new float[jointNum];

            base.Init(position, group);
        }

        /// changes ragdoll angle while falling
        public override void Update(float deltaTime, float realDeltatime)
        {
            // if it has an item the item angle must be same as the light angle
            if (dropItem && item_armleft != null)
            {
                // Deferred drop: stops IK blending on the item, removes the hand joint and clears
                // both flags. This runs here, outside the physics event that called DropItem.
                item.PhysicsVsIKInterpolation = 0;
                item_armleft.Remove();
                item_armleft = null;
                hasItem = false;
                dropItem = false;
            }

            // While holding, the head light follows the item's light angle plus 90; otherwise it
            // points at -headAngle.
            if (hasItem)
            {
                head.LightTargetAngle = item.LightAngle + 90;
            }
            else
            {
                // for each animated ragdoll there is a veriable called headAngle - 
                // the headAngle variable is a angle which is always between 0-360 and decides
                // in which direction the light will be pointed. 
                head.LightTargetAngle = -headAngle;
            }

            // The base update runs first so the shoulder point below is taken from the body's
            // updated pose.
            base.Update(deltaTime, realDeltatime);

            // Converts the body-local point (0, armRightOffsetFromBody.Y) to world space.
            armStartPos = body.PhysicsBody.GetWorldPoint(new Vector2D(0, armRightOffsetFromBody.Y));

            // dirty ik arm code below

            if (useArmIK && hasItem)
            {
                float headRad = Matf.ToRadians(headAngle);
                float startingPointYOffset = armIKTargetYOffset; // this ajustes the height of the arms a bit

                // Left-arm reach is the chain length minus 4, 60 + 60 - 4 = 116, so the target
                // stays short of a fully straight arm.
                float len = armLeftUpperIKBone.length + armLeftLowerIKBone.length - 4f;
                armLeftIKTarget = new Vector2D(0, len);
                // Rotating (0, len) by the head angle plus π/2 points the arm along the aim
                // direction.
                armLeftIKTarget.Rotate(headRad + Matf.PiOver2);

                armLeftIKTarget.Y -= startingPointYOffset;

                // this can only happens if the character has a gun
                // we need to find the endpoint of the gun arm if it is pointing at the ground,
                // and scale down the arms / guns length

                float extendAmount = 1.43f; // how much shold it be extended to check for collisions
                float scale = 1;
                // The probe ray runs 1.43 times past the arm target, e.g. about 166 units for a
                // 116 reach.
                Vector2D endPos = armLeftIKTarget * extendAmount + armStartPos;
                Vector2D intersectionPoint, intersectionNormal;
                // Same collision mask as the foot rays in Animate: SmallProp combined with one
                // more group bit.
                PhysicsCollisionGroup clgr = ( PhysicsCollisionGroup )( 2 | ( int )PhysicsCollisionGroup.SmallProp );
                IPhysicsBody hitBody = PhysicsManager.Core.CheckForRayCollisions( armStartPos, endPos, clgr, null, out intersectionPoint, out intersectionNormal );

                if ( hitBody != null )
                {
                    // Shrinks the target by the hit distance over the full probe length. E.g. a
                    // hit 83 units away with a 166-unit probe gives 0.5, halving the reach so arm
                    // and device pull back.
                    scale = ( intersectionPoint - armStartPos ).Magnitude / ( len * extendAmount );
                    armLeftIKTarget *= scale;
                }

                // Keeps the target inside the chain's reach after the Y offset and scaling.
                if (armLeftIKTarget.Magnitude > len)
                    armLeftIKTarget.Magnitude = len;

                // The right arm uses a fixed reach of 80, shrunk by the same scale and pointed the
                // same way.
                armRightIKTarget = new Vector2D(0, 80 * scale);
                armRightIKTarget.Rotate(headRad + Matf.PiOver2);
                armRightIKTarget.Y -= startingPointYOffset;

                if (armRightIKTarget.Magnitude > len)
                    armRightIKTarget.Magnitude = len;

                // Targets were relative to the shoulder; adding armStartPos makes them world
                // points for the solver.
                armLeftIKTarget += armStartPos;
                armRightIKTarget += armStartPos;

                armLeftUpperIKBone.startPosition = armStartPos;
                armRightUpperIKBone.startPosition = armStartPos;

                // Both arms bend with face, whereas the legs in Animate pass -face.
                IKSolver.Solve(armLeftUpperIKBone, armLeftLowerIKBone, armLeftIKTarget, face);
                IKSolver.Solve(armRightUpperIKBone, armRightLowerIKBone, armRightIKTarget, face);

                Vector2D offsetOrigin, temp;

                // Each arm part is centred halfway along its bone: half the part's Size.Y along
                // the bone angle. The bone's radian angle becomes the part angle as negated
                // degrees minus 90.
                offsetOrigin = new Vector2D(armLeftUp.Size.Y * .5f, 0);
                offsetOrigin.Rotate(armLeftUpperIKBone.WorldRadianAngle);
                armLeftUp.IKPosition = armStartPos + offsetOrigin;
                armLeftUp.IKAngle = -Matf.ToDegrees(armLeftUpperIKBone.WorldRadianAngle) - 90;

                temp = new Vector2D(armLeftDown.Size.Y * .5f, 0);
                offsetOrigin = armLeftUpperIKBone.endPosition + temp.GetRotated(armLeftLowerIKBone.WorldRadianAngle);
                armLeftDown.IKPosition = armStartPos + offsetOrigin;
                armLeftDown.IKAngle = -Matf.ToDegrees(armLeftLowerIKBone.WorldRadianAngle) - 90;

                // Updates the left parts at once so their IK pose applies this frame.
                armLeftUp.Update(0, 0);
                armLeftDown.Update(0, 0);

                offsetOrigin = new Vector2D(armRightUp.Size.Y * .5f, 0);
                offsetOrigin.Rotate(armRightUpperIKBone.WorldRadianAngle);
                armRightUp.IKPosition = armStartPos + offsetOrigin;
                armRightUp.IKAngle = -Matf.ToDegrees(armRightUpperIKBone.WorldRadianAngle) - 90;

                temp = new Vector2D(armRightDown.Size.Y * .5f, 0);
                offsetOrigin = armRightUpperIKBone.endPosition + temp.GetRotated(armRightLowerIKBone.WorldRadianAngle);
                armRightDown.IKPosition = armStartPos + offsetOrigin;
                armRightDown.IKAngle = -Matf.ToDegrees(armRightLowerIKBone.WorldRadianAngle) - 90;

                if (item != null)
                {
                    float f = .7f;
                    temp = new Vector2D(armLeftDown.Size.Y * f, 0);
                    // The item sits at 0.7 of the upper bone plus 0.7 of the lower part's length
                    // along the lower bone, and is angled to -headAngle.
                    offsetOrigin = armLeftUpperIKBone.endPosition * f + temp.GetRotated(armLeftLowerIKBone.WorldRadianAngle);

                    item.IKPosition = armStartPos + offsetOrigin;
                    item.IKAngle = -headAngle;
                    item.Update(0,0);
                }

                // Returning here leaves the arm parts blended to IK; only the non-holding path
                // below hands them back to physics.
                return;
            }
            else
            {
                // Without arm IK, all four arm parts go back to pure physics.
                armLeftUp.PhysicsVsIKInterpolation = 0f;
                armLeftDown.PhysicsVsIKInterpolation = 0f;
                armRightUp.PhysicsVsIKInterpolation = 0f;
                armRightDown.PhysicsVsIKInterpolation = 0f;

            }
        }

        /// <summary>
        /// Pick up item with revolute joint
        /// </summary>
        /// <param name="item"></param>
        public void PickItem(SwapperDevice item)
        {
            // Order matters: the item is reparented and regrouped before the hand joint is made.
            // Then arm IK is switched on and collisions between the item and every listed body
            // part are disabled.
            this.item = item;
            hasItem = true;
            
            // makes sure that the item does not collide with the ragdolls' body parts, and that the ragdoll can hold the item
            item.PhysicsBody.ParentEntity = this;

            // Interpolation 1 below makes the item follow the IK placement set in Update.
            item.PhysicsBody.CollisionGroup = PhysicsCollisionGroup.DebrisProp; // but update() code will interpolate it with ik if the joint is still active

            item.PhysicsVsIKInterpolation = 1f;

            item_armleft = PhysicsManager.JointFactory.RevoluteJoint(armLeftDown.PhysicsBody, 
                item.PhysicsBody, new Vector2D() );

            // Anchors the item 25 units along the lower left arm and 10 units into the item.
            item_armleft.LocalAnchorA = new Vector2D( 0, 25 );
            item_armleft.LocalAnchorB = new Vector2D( 10, 0 );

            useArmIK = true;

            // uses ik on arms when item is on them
            armLeftUp.PhysicsVsIKInterpolation = 1f;
            armLeftDown.PhysicsVsIKInterpolation = 1f;
            armRightUp.PhysicsVsIKInterpolation = 1f;
            armRightDown.PhysicsVsIKInterpolation = 1f;

            // Body parts would otherwise push against the held item.
            head.PhysicsBody.SetCollidesWithBody( item.PhysicsBody, false );
            body.PhysicsBody.SetCollidesWithBody( item.PhysicsBody, false );

            armLeftUp.PhysicsBody.SetCollidesWithBody( item.PhysicsBody, false );
            armLeftDown.PhysicsBody.SetCollidesWithBody( item.PhysicsBody, false );

            armRightUp.PhysicsBody.SetCollidesWithBody( item.PhysicsBody, false );
            armRightDown.PhysicsBody.SetCollidesWithBody( item.PhysicsBody, false );

            legLeftUp.PhysicsBody.SetCollidesWithBody( item.PhysicsBody, false );
            legLeftDown.PhysicsBody.SetCollidesWithBody( item.PhysicsBody, false );

            legLeftBoot.PhysicsBody.SetCollidesWithBody( item.PhysicsBody, false );
            legRightUp.PhysicsBody.SetCollidesWithBody( item.PhysicsBody, false );

            legRightDown.PhysicsBody.SetCollidesWithBody( item.PhysicsBody, false );
            legRightBoot.PhysicsBody.SetCollidesWithBody( item.PhysicsBody, false );
        }

        /// <summary>
        /// Only raises a flag; Update does the removal on its next run.
        /// </summary>
        protected void DropItem()
        {
            //use weird workaround when we cannot remove the item right away, since it is called from physical event thread.
            dropItem = true;
        }

        /// <summary>
        /// After the base flip, every play frame is moved 32 frames on and wrapped. E.g. with a
        /// 64-frame table, frame 40 becomes 72 and wraps to 8.
        /// </summary>
        protected void Flip()
        {
            base.Flip(); // flip the unanimated ragdoll

            for (int i = 0; i < jointNum; i++)
            {
                playFrame[i] += 32;

                if (playFrame[i] > animLength)
                {
                    playFrame[i] -= animLength;
                }
            }

            // The head flips separately from the base ragdoll.
            head.Flip();
        }

        /// <summary>
        /// Copies the animation into the tables for each affected joint and sets its play position
        /// from startFrame. It then finds the joint's next keyframe and a speed to reach it.
        /// Unaffected joints keep their state, or are switched off with their motors when
        /// disableNonActiveParts is set.
        /// </summary>
        protected void AddAnim(Animation anim, bool disableNonActiveParts, int startFrame)
        {
            currentAnim = anim;

            // Divides by 100, e.g. speed 150 gives 1.5.
            animGlobalSpeed = anim.speed * .01f;

            for (int n = 0; n < jointNum; n++)
            {
                if (anim.affectedJoints[n])
                {
                    animEnabled[n] = true;
                    animSpd[n] = anim.speed * .01f;
                    animForce[n] = anim.force * .01f;

                    for (int i = 0; i < animLength; i++)
                    {
                        // The keyframe pattern comes from anim.isKeyframe, so every affected joint
                        // shares the same keyframe frames.
                        if (anim.isKeyframe[i])
                        {
                            keyframeNum++;
                            keyframe[i, n] = true;
                            targetAngle[i, n] = anim.rotationsFrameJoint[i, n];

                            targetForce[i, n] = anim.forcesFrameJoint[i, n];
                        }
                        else
                        {
                            keyframe[i, n] = false;
                        }
                    }

                    // A startFrame of -1 keeps the joint's current play position.
                    if (startFrame > -1)
                    {
                        playFrame[n] = startFrame;
                    }

                    // Takes the next whole frame after the play position, wrapping past the last
                    // frame to 0. The loop then steps forward, also wrapping, to the first
                    // keyframe.
                    targetFrame[n] = (int)Math.Floor(playFrame[n]) + 1;

                    if (targetFrame[n] > animLength - 1)
                        targetFrame[n] = 0;

                    while (!keyframe[targetFrame[n], n])
                    {
                        targetFrame[n]++;

                        if (targetFrame[n] > animLength - 1)
                        {
                            targetFrame[n] = 0;
                        }
                    }

                    // A target behind the play position is reached by wrapping: e.g. 64 frames,
                    // play 60, target 2 gives 64 - 60 + 2 = 6 frames. Max(1, …) keeps short gaps
                    // such as 0.5 frames from inflating the speed.
                    if (targetFrame[n] < playFrame[n])
                    {
                        playTargetSpd[n] = .00029f * Math.Abs(GetPartAngleDifference(n, targetAngle[targetFrame[n], n]) *
                          (animSpd[n] / (Math.Max(1, animLength - playFrame[n] + targetFrame[n]) / (float)animLength)));
                    }
                    else
                    {
                        // Speed is 0.00029 × angle gap × animSpd × animLength / frames to go. A
                        // larger gap or a nearer keyframe gives a faster motor.
                        playTargetSpd[n] = .00029f * Math.Abs(GetPartAngleDifference(n, targetAngle[targetFrame[n], n]) *
                            (animSpd[n] / (Math.Max(1, targetFrame[n] - playFrame[n]) / (float)animLength)));
                    }
                }
                else
                {
                    // With disableNonActiveParts, joints outside this animation stop animating and
                    // go limp.
                    if (disableNonActiveParts)
                    {
                        animEnabled[n] = false;
                        joints[n].MotorEnabled = false;
                    }
                }


            }
        }

        /// <summary>
        /// Same table copy as AddAnim but without a start frame or a target-frame search.
        /// targetFrame and playTargetSpd keep their old values until Animate next crosses a
        /// keyframe.
        /// </summary>
        protected void AddAnimSimple(Animation anim)
        {
            currentAnim = anim;
            animGlobalSpeed = anim.speed * .01f;
            for (int n = 0; n < jointNum; n++)
            {
                if (anim.affectedJoints[n])
                {
                    animEnabled[n] = true;
                    animSpd[n] = anim.speed * .01f;
                    animForce[n] = anim.force * .01f;

                    for (int i = 0; i < animLength; i++)
                    {
                        if (anim.isKeyframe[i])
                        {
                            keyframeNum++;
                            keyframe[i, n] = true;
                            targetAngle[i, n] = anim.rotationsFrameJoint[i, n];

                            targetForce[i, n] = anim.forcesFrameJoint[i, n];
                        }
                        else
                        {
                            keyframe[i, n] = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs from the physics sub-update. It first updates foot IK offsets, then sets motors for
        /// the head, for the held-item arm joints and for keyframed joints, and finally the
        /// body-bob force.
        /// </summary>
        protected void Animate(float deltaTime)
        {
            #region ik for feet

            if (useFootIK)
            {
                Vector2D hitPoint, hitNormal;

                // Hip point on the body, mirrored on X by face; both leg chains start here.
                Vector2D sitOffset = body.PhysicsBody.GetWorldPoint(new Vector2D(footUpOffsetFromBody.X * face, footUpOffsetFromBody.Y));

                PhysicsCollisionGroup collisionMask = (PhysicsCollisionGroup)(2 | (int)PhysicsCollisionGroup.SmallProp);
                // Leg reach 58 + 80 - 2 = 136.
                float extendedIKMaxLength = footLeftUpperIKBone.length + footLeftLowerIKBone.length - 2;
                Vector2D footReRef = new Vector2D(0, extendedIKMaxLength);

                footReRef.Rotate(Matf.ToRadians(targetAngle[targetFrame[body_legleftup.SpecialId], body_legleftup.SpecialId]));

                footLeftIKTarget = legLeftBoot.PhysicsBody.Position - sitOffset;
                footLeftIKTarget *= 1.1f; // increase difference somewhat so the ragdoll will go down

                Vector2D endPos = footLeftIKTarget;
                endPos += sitOffset;

                // Probes from the hip toward the stretched boot position, and shortens the target
                // when the ray hits something.
                IPhysicsBody physBody = PhysicsManager.Core.CheckForRayCollisions(sitOffset, endPos, collisionMask, null, out hitPoint, out hitNormal);
                if (physBody != null)
                {
                    // traced ray hit so we use a closer target
                    Vector2D dist = hitPoint - sitOffset;
                    // E.g. a hit 68 units from the hip with a 136 reach gives 0.5, halving the
                    // target length so the foot rests on the surface.
                    float scale = dist.Magnitude / extendedIKMaxLength;
                    footLeftIKTarget.Magnitude *= scale;
                }

                footLeftIKTarget += sitOffset; //make it global coordinate not local
                extendedIKMaxLength = footRightUpperIKBone.length + footRightLowerIKBone.length - 2;
                footRightIKTarget = legRightBoot.PhysicsBody.Position - sitOffset;
                footRightIKTarget *= 1.1f;

                endPos = footRightIKTarget;
                endPos += sitOffset;

                physBody = PhysicsManager.Core.CheckForRayCollisions(sitOffset, endPos, collisionMask, null, out hitPoint, out hitNormal);
                if (physBody != null)
                {
                    // traced ray hit so we use a closer target
                    float scale = (hitPoint - sitOffset).Magnitude / extendedIKMaxLength;
                    footRightIKTarget.Magnitude *= scale;
                }

                footRightIKTarget += sitOffset; //make it global coordinate not local

                footLeftUpperIKBone.startPosition = sitOffset;
                footRightUpperIKBone.startPosition = sitOffset;

                // Legs bend opposite to the arms.
                IKSolver.Solve(footLeftUpperIKBone, footLeftLowerIKBone, footLeftIKTarget, -face);
                IKSolver.Solve(footRightUpperIKBone, footRightLowerIKBone, footRightIKTarget, -face);

                int n;
                n = body_legleftup.SpecialId;
                // Stores how far the solved bone angle is from the joint's current angle, in
                // degrees. The keyframe loop adds this to the leg joint's target.
                ikTargetAngleOffset[n] = Matf.ToDegrees(footLeftUpperIKBone.WorldRadianAngle) - Matf.ToDegrees(joints[n].JointAngle);
                n = legleftup_legleftdown.SpecialId;
                ikTargetAngleOffset[n] = Matf.ToDegrees(footLeftLowerIKBone.WorldRadianAngle) - Matf.ToDegrees(joints[n].JointAngle);
                n = body_legrightup.SpecialId;
                ikTargetAngleOffset[n] = Matf.ToDegrees(footRightUpperIKBone.WorldRadianAngle) - Matf.ToDegrees(joints[n].JointAngle);
                n = legrightup_legrightdown.SpecialId;
                ikTargetAngleOffset[n] = Matf.ToDegrees(footRightLowerIKBone.WorldRadianAngle) - Matf.ToDegrees(joints[n].JointAngle);
            }
            #endregion

            // Skipped for paused steps (deltaTime 0) and when animation is off.
            if (isAnimated && deltaTime > 0)
            {
                int n;

                if ( useHeadAngle )
                {
                    // The head joint is handled here, so keyframe animation starts after it.
                    n = 1;

                    // scale the speed so it fits with the size
                    float scaleAngle = 1f;

                    // Head speed grows with the square root of the angle gap, e.g. a 100-degree
                    // gap at global speed 1 gives 0.3 × 10 = 3.
                    playTargetSpd[0] = animGlobalSpeed * .3f * ( float )Math.Sqrt( Math.Abs( Math.Pow( GetPartAngleDifference( 0, headAngle ), 1 ) / scaleAngle ) );

                    joints[0].MotorEnabled = true;

                    // this stuff is so that the head looks in the correct direction (so it matches the body lightning)
                    // for the water and zero-g
                    float joint0Target;

                    // In zero-g the head target is held out of the 89 to 271 band. Angles below
                    // 240 are capped at 89, e.g. 120 becomes 89; others are raised to at least
                    // 271.
                    if (isInZeroG)
                    {
                        if (headAngle < 240)
                        {
                            joint0Target = Math.Min(headAngle, 90 - 1);
                        }
                        else
                        {
                            joint0Target = Math.Max(headAngle, 270 + 1);
                        }
                    }
                    else
                    {
                        // Angles under 90 or from 270 up are used as they are. Angles in between
                        // get 180 added, e.g. 100 becomes 280.
                        if (headAngle < 90)// head is looking left
                        {

                            joint0Target = headAngle;
                        }
                        else
                        {
                            if (headAngle < 90 + 180) // head is looking left
                            {
                                joint0Target = 180 + headAngle;
                            }
                            else
                            {
                                joint0Target = headAngle;
                            }
                        }
                    }

                    // The motor takes the negated target at 0.4 of the head speed; torque is 95 ×
                    // animForce[0] plus extraForce.
                    joints[0].SetMotorRotationSmooth(-joint0Target, playTargetSpd[0] * .4f);
                    joints[0].MaxMotorTorque = 95 * animForce[0] + extraForce;
                }
                else
                {
                    n = 0;
                }

                // While holding an item, joints 1 to 4 follow headAngle instead of keyframes, and
                // the keyframe loop starts at joint 5.
                if(hasItem)
                {
                    float joint1Angle;
                    float joint3Angle;


                    // Picks the bend for joints 3 and 4 from the head direction band; zero-g uses
                    // the first band.
                    if (headAngle < 90 || isInZeroG)//-90 +16
                    {
                        joint1Angle = 40f;
                        joint3Angle = 89;
                    }
                    else if (headAngle < 270)// -90
                    {
                        joint1Angle = 40f + 99;
                        joint3Angle = -91f;
                    }
                    else
                    {
                        joint1Angle = 40 + 1;
                        joint3Angle = 89 + 5;
                    }
                    

                    float inPos1 = -headAngle;
                    
                    for (int i = 1; i < 5; i++)
                    {
                        float dif = Math.Max(50, Math.Abs(joints[i].JointAngle - headAngle));
                        playTargetSpd[i] = 50 * (float)Math.Abs(Math.Pow(dif, 2)) * (.5f / GameStateController.GameSpeed);

                        joints[i].MotorEnabled = true;

                        if (i == 1)
                        {
                            joints[i].LimitEnabled = false;
                            // Joint 1 aims at -headAngle - 90. Speed and torque scale with
                            // GameSpeed: at 1, speed is 15 × 0.5 / 1 = 7.5; at 0.5, speed is 15 ×
                            // 0.5 / 0.6 = 12.5 and the torque divisor is 0.55.
                            joints[i].SetMotorRotationSmooth(inPos1 - 90, 15 * (.5f / ((GameStateController.GameSpeed * .8f) + .2f)));
                            joints[i].MaxMotorTorque = (.35f * animForce[0] + extraForce) / ((GameStateController.GameSpeed * .9f) + .1f);
                        }
                        else if (i == 3)
                        {
                            joints[i].LimitEnabled = false;
                            // Joint 3 aims at -headAngle - joint1Angle.
                            joints[i].SetMotorRotationSmooth(inPos1 - joint1Angle, 20);
                            joints[i].MaxMotorTorque = .35f * animForce[0] + extraForce;
                        }
                        else if (i == 2)
                        {
                            // Equal limits of 0 with limits on hold joint 2 straight.
                            joints[i].UpperLimit = 0; // off
                            joints[i].LowerLimit = 0; // off
                            joints[i].LimitEnabled = true;

                            joints[i].SetMotorRotationForAnim(0, 15);
                            joints[i].MaxMotorTorque = .33f * animForce[0];
                        }
                        else
                        {
                            // Joint 4 is driven to the band's fixed angle.
                            joints[i].SetMotorRotationForAnim(joint3Angle, 15);
                            joints[i].MaxMotorTorque = .33f * animForce[0];
                        }
                    }

                    // Holds the item joint to a 0.2-wide window around 90, fixing the item's angle
                    // on the forearm.
                    item_armleft.UpperLimit = 90 + .1f;
                    item_armleft.LowerLimit = 90 - .1f;
                    item_armleft.LimitEnabled = true;

                    n = 5;
                }

                float targetAngl;

                for (int i = n; i < jointNum; i++)
                {
                    // In zero-g no keyframe targets are applied, but the previous play frame is
                    // still recorded below.
                    if (animEnabled[i] && !isInZeroG)
                    {
                        // Base offset added to the keyframe target, chosen per joint: the body
                        // angle offset, the foot IK offset, or joint 11's current keyframe angle.
                        // Other joints get 0.
                        targetAngl = 0;

                        if (i == 1 || i == 3)
                        {
                            targetAngl = bodyAngleOffset + 0 * targetAngle[targetFrame[11], 11] + ikTargetAngleOffset[i];
                        }
                        else if ( i == legleftdown_legleftboot.SpecialId || i == legrightdown_legrightboot.SpecialId )
                        {
                            targetAngl = ikTargetAngleOffset[i];
                        }
                        else if (i == 5 || i == 8)
                        {
                            targetAngl = bodyAngleOffset + targetAngle[targetFrame[11], 11];
                        }
                        else if ( i == 11 )
                        {
                            targetAngl = bodyAngleOffset;
                        }


                        #region anim

                        if (animPlaying[i])
                        {
                            // Advances by animSpd × deltaTime × 25, e.g. 1 × 0.02 × 25 = 0.5
                            // frames per step. Past the last frame it wraps by animLength - 1.
                            playFrame[i] += animSpd[i] * deltaTime * Math.Sign(animationTime) * 25f;
                            if (playFrame[i] > animLength - 1)
                            {
                                playFrame[i] -= animLength - 1;
                            }
                        }

                        if (keyframeNum > 0)
                        {
                            // the player has now reached a frame he was not at before
                            // also happens if the player passes a frame in one frame
                            if (playFramePrev[i] > playFrame[i] || ((playFramePrev[i] < targetFrame[i]) && (playFrame[i] > targetFrame[i])))
                            {
                                // finding the animlength of the animation that should be played

                                targetFrame[i] = ( int )Math.Floor( playFrame[i] ) + 1;

                                if ( targetFrame[i] > animLength - 1 )
                                {
                                    targetFrame[i] = 0;
                                }

                                // use max number of loops to iterate if no more keyframes are available before breaking.
                                int maxNumberLoopEnd = 0;
                                while (!keyframe[targetFrame[i], i])
                                {
                                    targetFrame[i]++;
                                
                                    if (targetFrame[i] > animLength - 1)
                                    {
                                        targetFrame[i] = 0;
                                    }

                                    if (maxNumberLoopEnd++ > animLength + 2)
                                    {
                                        break;
                                    }
                                }

                                // Frames to go, counted across the wrap when needed, as in
                                // AddAnim.
                                float animLen;
                                if (targetFrame[i] < playFrame[i])
                                {
                                    animLen = Math.Max(1, animLength - playFrame[i] + targetFrame[i]);
                                }
                                else
                                {
                                    animLen = Math.Max(1, targetFrame[i] - playFrame[i]);
                                }

                                // Speed is 0.28 × global speed × √(gap^1.36 / frames). E.g. a
                                // 100-degree gap, 4 frames and global speed 1 give about 0.28 ×
                                // √(525/4) ≈ 3.2.
                                playTargetSpd[i] = .28f * animGlobalSpeed *
                                    (float)Math.Sqrt(Math.Abs(Math.Pow(GetPartAngleDifference(i, targetAngl + targetAngle[targetFrame[i], i]), 1.36f) / animLen));

                            }
                        }
                        #endregion

                        joints[i].MotorEnabled = true;

                        // The last joint is the spine. A huge angular damping on the body lets the
                        // spine motor alone set the body's rotation.
                        if (i == jointNum - 1)
                        {
                            // make the spine less rigit
                            body.PhysicsBody.AngularDamping = 10000000000; // some really high number to ignore other forces

                            float joint1Angle = GetPartAngleDifference( i, -targetAngl + targetAngle[targetFrame[i], i] );
                            float PI = 1f;
                            if (isMoving)
                            {
                                PI = 3.2f;
                            }

                            // Spine speed is 0.05102 × √gap, tripled and more (×3.2) while moving.
                            joints[i].SetMotorRotationForAnim(((targetAngl - targetAngle[targetFrame[i], i]) ) * face,
                                PI * 0.05102f * ( float )Math.Sqrt( joint1Angle ) );

                            PI = hasItem ? .35f : .14f;
                            // Torque base is 0.35 while holding and 0.14 otherwise, plus a share
                            // that grows with the gap. E.g. a 90-degree gap gives 0.14 × (1 +
                            // 1.571/90) ≈ 0.142.
                            joints[i].MaxMotorTorque = PI + PI * Matf.ToRadians( joint1Angle ) / 90;
                        }
                        else
                        {
                            // The target is the base offset minus the keyframe angle, mirrored by
                            // face, at 0.32 of the computed speed.
                            joints[i].SetMotorRotationForAnim( ( targetAngl - targetAngle[targetFrame[i], i] ) * face, playTargetSpd[i] * .32f );

                            float barrel = 1;
                            // Arm joints 1 to 4 get a much weaker motor.
                            if (i == 1 || i == 2 || i == 3 || i == 4)
                            {
                                barrel = .19f;
                            }

                            // Torque is barrel × 0.096 × animForce² × keyframe force, plus
                            // extraForce.
                            joints[i].MaxMotorTorque = barrel * .06f * 1.6f * animForce[i] * targetForce[targetFrame[i], i] * animForce[i] + extraForce;
                        }
                    }

                    // Recorded for every joint, animated or not, so crossing detection starts from
                    // the current position.
                    playFramePrev[i] = playFrame[i];
                }

                // The body bob runs on its own frame counter at joint 0's speed, and reads joint
                // 0's keyframes with a loop cap.
                if (movementBodyYOffsetJoint != null)
                {
                    // moving up and down
                    yOffsetJointPlayFrame += animSpd[0] * deltaTime * Math.Sign( animationTime ) * 25f;
                    // Same wrap as the per-joint play frames.
                    if (yOffsetJointPlayFrame > animLength - 1)
                    {
                        yOffsetJointPlayFrame -= animLength - 1;
                    }

                    if ( keyframeNum > 0 )
                    {
                        // the player has now reached a frame he was not at before
                        if ( yOffsetJointPlayFramePrev > yOffsetJointPlayFrame || ( ( yOffsetJointPlayFramePrev < yOffsetJointTargetFrame ) && ( yOffsetJointPlayFrame > yOffsetJointTargetFrame ) ) )
                        {
                            yOffsetJointTargetFrame = (int)Math.Floor(yOffsetJointPlayFrame) + 1;
                            if (yOffsetJointTargetFrame > animLength - 1)
                            {
                                yOffsetJointTargetFrame = 0;
                            }

                            int maxNumberLoopEndY = 0;
                            while (!keyframe[yOffsetJointTargetFrame, 0])
                            {
                                yOffsetJointTargetFrame++;
                                if (yOffsetJointTargetFrame > animLength - 1)
                                {
                                    yOffsetJointTargetFrame = 0;
                                }

                                if (maxNumberLoopEndY++ > animLength + 2)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    {
                        // The spine's keyframe value doubles as the bob height.
                        float posY = targetAngle[yOffsetJointTargetFrame, jointNum - 1];

                        // A value below -9 uses a weak force (0.8 holding, 0.69 not), otherwise
                        // 3.1. E.g. on the ground, not holding, at -12: 0.69 × 2.15 ≈ 1.48.
                        float onGroundForceMultiplier = isOnGround ? 2.15f : 50;
                        if (posY < -9)
                        {
                            movementBodyYOffsetJoint.MaxMotorForce = ( hasItem ? .8f : .69f ) * onGroundForceMultiplier;
                        }
                        else
                        {
                            movementBodyYOffsetJoint.MaxMotorForce = 3.1f * onGroundForceMultiplier;
                        }
                    }

                    // Stored for the next step's crossing test.
                    yOffsetJointPlayFramePrev = yOffsetJointPlayFrame;
                }
            }
        }

        /// <summary>
        /// Used to prevent animations which are not used
        /// </summary>
        protected bool IsAnimated
        {
            get { return isAnimated; }
            // Sets isAnimated and useHeadAngle together and enables or disables animation on every
            // joint. Turning it off also switches all motors off, and turning it on resets the
            // body angle to 0. Init must have run, since animEnabled is indexed.
            set
            {
                isAnimated = value;
                useHeadAngle = value;

                for (int i = 0; i < jointNum; i++)
                {
                    animEnabled[i] = isAnimated;

                    if (!isAnimated)
                    {
                        joints[i].MotorEnabled = false;
                    }
                }

                // restore body angle so it looks normal when defined as animated again
                if (isAnimated)
                {
                    body.PhysicsBody.Angle = 0;
                }
            }
        }

        /// <summary>
        /// Absolute degree gap between the joint's current angle and the target, with no wrap at
        /// 360: e.g. 350 against 10 gives 340.
        /// </summary>
        private float GetPartAngleDifference(int partId, float targetAngle)
        {
            return Math.Abs(Matf.ToDegrees(joints[partId].JointAngle) - targetAngle);
        }
        /// <summary>
        /// Frees the collision group through gameController and unhooks Animate from the physics
        /// sub-update before the base removal.
        /// </summary>
        public override void Remove()
        {
            gameController.characterManager.FreeCharacterGroup(collisionGroup);
            
            PhysicsManager.Core.PhysicsSubUpdateNotifier -= updateDelegate;
            base.Remove();
        }
    }
}
