/*
 * Drives a ragdoll's joint motors from keyframed animations and places its arms and legs with
 * two-bone inverse kinematics. The constructor subscribes Animate to the physics engine's sub-step
 * notifier, and Remove unsubscribes it, so animation runs once per physics sub-step while Update
 * runs once per game update. Init allocates the per-joint keyframe and playback tables, and it has
 * to run before AddAnim or AddAnimSimple fill them and before Animate reads them. AddAnim copies
 * an animation's keyframes into the tables and sets the start frame. Animate then advances each
 * joint's play frame, finds the next keyframe and sets motor targets, speeds and torques. PickItem
 * attaches a carried device to the left forearm with a revolute joint; DropItem only sets a flag,
 * and the next Update removes that joint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using ValraVel.TrueEngine.Entities;
using ValraVel.TrueEngine;
using ValraVel.TrueEngine.Physics;
using ValraVel.TrueEngine.Anims;
using ValraVel.TrueEngine.Mathematics;
using AdvanceMath;

namespace ValraVel.TheSwapper
{
    /// <summary>
    /// Ragdoll whose joints follow motor targets built from the current animation's keyframes,
    /// corrected by leg IK offsets, and whose arms are posed by IK while an item is held.
    /// </summary>
    public class RagdollAnimated : Ragdoll
    {
        /// <summary>
        /// Remove dereferences this to free the character's collision group, so it has to be set
        /// before Remove runs.
        /// </summary>
        protected GameController gameController;
        /// <summary>
        /// Holds the exact delegate instance added to the physics sub-update notifier, so Remove
        /// can unsubscribe the same instance.
        /// </summary>
        protected PhysicsSubUpdateDelegate updateDelegate;

        /// <summary>
        /// Revolute joint between the left lower arm and the held item. PickItem creates it, and
        /// Update removes it and sets it to null once a drop has been requested.
        /// </summary>
        protected IRevoluteJoint item_armleft;

        protected SwapperDevice item;
        /// <summary>
        /// When true, the head angle is clamped, the carry branch uses its first arm-rotation case,
        /// and the whole-body loop in Animate drives no joint motors.
        /// </summary>
        protected bool isInZeroG;

        protected float bodyAngle;

        protected Animation currentAnim;
        protected float extraForce;
        /// <summary>
        /// Head aim in degrees. The branches in Update and Animate compare it against 90, 240 and
        /// 270, and most targets use it negated.
        /// </summary>
        protected float headAngle;
        /// <summary>
        /// When true, Animate drives joint 0 toward headAngle itself and the keyframe loop starts
        /// at joint 1 instead.
        /// </summary>
        protected bool useHeadAngle;
        /// <summary>
        /// Added to the IK target angle of joints 1, 3, 5, 8 and 11 in the whole-body loop.
        /// </summary>
        protected float bodyAngleOffset;

        /// <summary>
        /// Only its sign is read. It multiplies every frame advance, so zero freezes playback and a
        /// negative value runs frames backward.
        /// </summary>
        protected float animationTime;
        protected bool isAnimated = true;
        /// <summary>
        /// Picks the strength of the vertical offset joint: a multiplier of 2.15 on the ground, 50
        /// in the air.
        /// </summary>
        protected bool isOnGround;

        /// <summary>
        /// Cached frame count. Every per-frame table is indexed from 0 to animLength - 1.
        /// </summary>
        private readonly int animLength = AnimationManager.animationLength;

        /// <summary>
        /// Drop request set by DropItem. Update consumes it, and only when item_armleft exists.
        /// </summary>
        private bool dropItem;
        /// <summary>
        /// Switches the head angle source, enables arm IK and hands joints 1 to 4 to the carry pose
        /// in Animate.
        /// </summary>
        private bool hasItem;

        /// <summary>
        /// Raises the rest-joint motor speed factor from 1 to 3.2.
        /// </summary>
        protected bool isMoving;

        #region animations
        // Variables for storing keyframe data
        private int keyframeNum;
        /// <summary>
        /// keyframe[frame, joint] is true where that joint has a keyframe. keyframeNum only grows
        /// as animations are added, and it is only tested for being greater than zero before
        /// retargeting.
        /// </summary>
        private bool[,] keyframe;

        // Stores the angle for the keyframes (0-AnimationManager.animationLength frames)
        // rotationsFrame[frameNum][body animation_up rotation, body animation_down rotation, body animation_left rotation...etc]
        private float[,] targetAngle;
        private float[,] targetSpeed;
        /// <summary>
        /// Per-frame, per-joint force multiplier from the animation. It scales MaxMotorTorque for
        /// the keyframe joints.
        /// </summary>
        private float[,] targetForce;

        // Played frame time
        private float[] playFrame;
        /// <summary>
        /// Play frame from the previous Animate pass. Comparing it with the current frame detects a
        /// wrap or the crossing of the target keyframe.
        /// </summary>
        private float[] playFramePrev;
        /// <summary>
        /// Init sets every entry to true. A false entry stops that joint's play frame from
        /// advancing.
        /// </summary>
        private bool[] animPlaying;

        // Disables animation for specific parts of the body
        private bool[] animEnabled;

        /// <summary>
        /// Animation speed divided by 100, stored per affected joint. It sets how many frames each
        /// physics step advances.
        /// </summary>
        private float[] animSpd;
        /// <summary>
        /// Animation force divided by 100. It appears squared in the keyframe joints' torque and
        /// scales the head and arm torques.
        /// </summary>
        private float[] animForce;

        // Target frame number - for smooth acceleration to target keyframes
        private int[] targetFrame;
        /// <summary>
        /// Motor speed toward the current target keyframe. It is recomputed only when the target
        /// changes, except for joint 0, which is recomputed every step.
        /// </summary>
        private float[] playTargetSpd;

        /// <summary>
        /// Speed of the most recently added animation divided by 100. It scales the head speed and
        /// the retargeted keyframe speeds.
        /// </summary>
        private float animGlobalSpeed;
        #endregion

        #region IK parts
        /// <summary>
        /// Upper and lower arm bones. They are solved from armStartPos each Update while an item is
        /// held.
        /// </summary>
        protected IKBone armLeftUpperIKBone, armLeftLowerIKBone;
        protected IKBone armRightUpperIKBone, armRightLowerIKBone;

        /// <summary>
        /// Upper and lower leg bones. They are solved from the hip point each physics step while
        /// useFootIK is set.
        /// </summary>
        protected IKBone footLeftUpperIKBone, footLeftLowerIKBone;
        protected IKBone footRightUpperIKBone, footRightLowerIKBone;

        /// <summary>
        /// Arm targets are built relative to armStartPos and then moved to world space before
        /// solving. Foot targets are built relative to the hip point the same way.
        /// </summary>
        protected Vector2D armLeftIKTarget, armRightIKTarget;
        protected Vector2D footLeftIKTarget, footRightIKTarget;

        /// <summary>
        /// Subtracted from the Y of both arm targets before the ray test and the solve.
        /// </summary>
        protected float armIKTargetYOffset;

        /// <summary>
        /// PickItem sets this. Arm IK runs only when it and hasItem are both true.
        /// </summary>
        protected bool useArmIK;
        protected bool useFootIK;

        /// <summary>
        /// World-space shoulder point, recomputed each Update after base.Update, from which both
        /// arm chains start.
        /// </summary>
        public Vector2D armStartPos;

        /// <summary>
        /// Per-joint offset in degrees between an IK bone's world angle and the joint's current
        /// angle. Foot IK writes it for the four upper and lower leg joints, and the whole-body
        /// loop adds it to their targets.
        /// </summary>
        private float[] ikTargetAngleOffset;
        #endregion

        // "Cheat" joint for smoothing out non-realistic movement patterns.
        // Prismatic joints allow for small vertical movements so that the legs don't have
        // to bend unnaturally. 
        protected IPrismaticJoint movementBodyYOffsetJoint;
        /// <summary>
        /// Playback state for the vertical offset joint. It mirrors the per-joint frame tracking
        /// but follows joint 0's keyframes.
        /// </summary>
        private int yOffsetJointTargetFrame;
        private float yOffsetJointPlayFrame, yOffsetJointPlayFramePrev;

        protected float debugBodyAngleOffset;

        /// <summary>
        /// Subscribes Animate before Init has allocated any tables. The IK bones start at the
        /// origin, because every solve overwrites their start positions. Arm segments are 60 long;
        /// leg segments are 58 for the upper part and 80 for the lower part.
        /// </summary>
        public RagdollAnimated()
            : base()
        {
            updateDelegate = Animate;
            PhysicsManager.Core.PhysicsSubUpdateNotifier += updateDelegate;

            Vector2D v = new Vector2D();
            armLeftUpperIKBone = new IKBone(v, 60, 0);
            armLeftLowerIKBone = new IKBone(v, 60, 0);
            armRightUpperIKBone = new IKBone(v, 60, 0);
            armRightLowerIKBone = new IKBone(v, 60, 0);

            float upperLegLength = 58;
            float lowerLegLength = 80;
            footLeftUpperIKBone = new IKBone(v, upperLegLength, 0);
            footLeftLowerIKBone = new IKBone(v, lowerLegLength, 0);
            footRightUpperIKBone = new IKBone(v, upperLegLength, 0);
            footRightLowerIKBone = new IKBone(v, lowerLegLength, 0);
        }

        /// <summary>
        /// Sizes every keyframe table as animation length by jointNum and every playback array by
        /// jointNum, then calls base.Init. animPlaying starts true for all joints, while
        /// animEnabled stays false until an animation enables a joint.
        /// </summary>
        public void Init(Vector3D position, PhysicsCollisionGroup group)
        {
            keyframe = new bool[AnimationManager.animationLength, jointNum];
            targetAngle = new float[AnimationManager.animationLength, jointNum];
            targetSpeed = new float[AnimationManager.animationLength, jointNum];
            targetForce = new float[AnimationManager.animationLength, jointNum];

            playFrame = new float[jointNum];
            playFramePrev = new float[jointNum];
            animPlaying = new bool[jointNum];
            animEnabled = new bool[jointNum];
            animSpd = new float[jointNum];
            animForce = new float[jointNum];
            targetFrame = new int[jointNum];
            playTargetSpd = new float[jointNum];
            for (int i = 0; i < jointNum; i++)
            {
                animPlaying[i] = true;
            }

            ikTargetAngleOffset = new float[jointNum];
            base.Init(position, group);
        }

        /// <summary>Update RagdollAnimated and animate</summary>
        public override void Update(float deltaTime, float realDeltatime)
        {
            // Deferred drop. Setting the interpolation to 0 reverses the 1 set in PickItem, and
            // the joint is removed and cleared so that later Animate passes see no held item.
            if (dropItem && item_armleft != null)
            {
                item.PhysicsVsIKInterpolation = 0f;
                item_armleft.Remove();
                item_armleft = null;
                hasItem = false;
                dropItem = false;
            }

            // While holding an item, the head follows the item's light angle plus 90. Otherwise it
            // takes the negated headAngle.
            if (hasItem)
            {
                head.angle = item.LightAngle + 90;
            }
            else
            {
                head.angle = -headAngle;
            }

            // Runs before armStartPos is read, so the shoulder point comes from this update's body
            // pose.
            base.Update(deltaTime, realDeltatime);

            armStartPos = body.PhysicsBody.GetWorldPoint(new Vector2D(0, armRightOffsetFromBody.Y));

            #region Update arm IK
            // Example: the reach is 60 + 60 - 4 = 116 along headAngle + 90°. The ray is cast 1.43
            // times farther, about 165.9. A hit 83 away gives a ratio of about 0.5, which halves
            // the left target, and the result is clamped to 116.
            if (useArmIK && hasItem)
            {
                float armOffset = armIKTargetYOffset;

                float rad = MathTools.ToRadians(headAngle);
                float armLengths = armLeftUpperIKBone.length + armLeftLowerIKBone.length - 4;
                armLeftIKTarget = new Vector2D(0, armLengths);
                armLeftIKTarget.Rotate(rad + MathTools.PI_Over2);

                float ikY = armLeftIKTarget.Y - armOffset;
                armLeftIKTarget.Y = ikY;

                // addIk lengthens the probe ray. shortenIk is the ratio used when nothing is hit,
                // leaving the targets unscaled.
                const float addIk = 1.43f;
                const float shortenIk = 1f;

                Vector2D collisionPoint = armLeftIKTarget;
                collisionPoint.Magnitude *= addIk;
                collisionPoint += armStartPos;

                Vector2D collisionNormal;
                IPhysicsBody coll =
                    PhysicsManager.Core.CheckForRayCollisions(armStartPos, collisionPoint,
                    PhysicsCollisionGroup.Debris | PhysicsCollisionGroup.Items,
                    null, out collisionPoint, out collisionNormal);


                float iktShortenAmount = shortenIk;

                // Ray hit
                if (coll != null)
                {
                    Vector2D line = collisionPoint - armStartPos;
                    // The ratio is the hit distance over the full probe length, so a hit at the
                    // probe's end still gives 1.
                    iktShortenAmount = line.Magnitude / (armLengths * addIk);
                    armLeftIKTarget.Magnitude *= iktShortenAmount;
                }

                if (armLeftIKTarget.Magnitude > armLengths)
                    armLeftIKTarget.Magnitude = armLengths;

                // The right arm reaches a fixed 80, scaled by the same hit ratio and offset, then
                // clamped to the same 116 reach.
                armRightIKTarget = new Vector2D(0, 80 * iktShortenAmount);
                armRightIKTarget.Rotate(rad + MathTools.PI_Over2);
                armRightIKTarget.Y -= armOffset;
                if (armRightIKTarget.Magnitude > armLengths)
                    armRightIKTarget.Magnitude = armLengths;

                // The solver expects world-space targets, so both relative vectors are moved onto
                // the shoulder here.
                armLeftIKTarget += armStartPos;
                armRightIKTarget += armStartPos;

                armLeftUpperIKBone.startPosition = armStartPos;
                armRightUpperIKBone.startPosition = armStartPos;

                // face selects the elbow bend side, so it flips with the character's facing.
                IKSolver.Solve(armLeftUpperIKBone, armLeftLowerIKBone, armLeftIKTarget, face);
                IKSolver.Solve(armRightUpperIKBone, armRightLowerIKBone, armRightIKTarget, face);

                // Each segment's centre is placed half its bodyPos.Y along its bone. The bone's
                // radian angle is turned into the part angle in degrees by negating it and
                // subtracting 90. The lower segment starts at the upper bone's endPosition, which
                // is relative to the shoulder.
                Vector2D offs = new Vector2D(armLeftUp.bodyPos.Y * 0.5f, 0);
                offs.Rotate(armLeftUpperIKBone.WorldRadianAngle);
                armLeftUp.v = armStartPos + offs;
                armLeftUp.angle = -MathTools.ToDegrees(armLeftUpperIKBone.WorldRadianAngle) - 90;

                offs = new Vector2D(armLeftDown.bodyPos.Y * 0.5f, 0);
                offs.Rotate(armLeftLowerIKBone.WorldRadianAngle);
                armLeftDown.v = armStartPos + armLeftUpperIKBone.endPosition + offs;
                armLeftDown.angle = -MathTools.ToDegrees(armLeftLowerIKBone.WorldRadianAngle) - 90;
                armLeftUp.Update(0, 0);
                armLeftDown.Update(0, 0);

                offs = new Vector2D(armRightUp.bodyPos.Y * 0.5f, 0);
                offs.Rotate(armRightUpperIKBone.WorldRadianAngle);
                armRightUp.v = armStartPos + offs;
                armRightUp.angle = -MathTools.ToDegrees(armRightUpperIKBone.WorldRadianAngle) - 90;

                offs = new Vector2D(armRightDown.bodyPos.Y * 0.5f, 0);
                offs.Rotate(armRightLowerIKBone.WorldRadianAngle);
                armRightDown.v = armStartPos + armRightUpperIKBone.endPosition + offs;
                armRightDown.angle = -MathTools.ToDegrees(armRightLowerIKBone.WorldRadianAngle) - 90;

                // The item sits at 0.7 of the upper bone's end plus 0.7 of the forearm length
                // along the lower bone, and is aimed at the negated headAngle.
                if (item != null)
                {
                    const float offs2 = .7f;
                    offs = new Vector2D(armLeftDown.bodyPos.Y * offs2, 0);
                    offs.Rotate(armLeftLowerIKBone.WorldRadianAngle);
                    item.IKPosition = armStartPos + armLeftUpperIKBone.endPosition * offs2 + offs;
                    item.IKAngle = -headAngle;
                    item.Update(0, 0);
                }
            }
            else
            {
                // Without arm IK, the arms' force importance returns to 0, undoing the 1 set in
                // PickItem.
                armLeftUp.forceImportance = 0;
                armLeftDown.forceImportance = 0;
                armRightUp.forceImportance = 0;
                armRightDown.forceImportance = 0;
            }
            #endregion
        }
        
        /// <summary>
        /// Moves the item into the ObjectsHeld group under this entity, pins it to the left forearm
        /// at local anchors (0,25) and (10,0), and sets its interpolation to 1, the value Update
        /// resets to 0 on drop. It also turns on arm IK and stops the item colliding with the head,
        /// body, arm and leg segments.
        /// </summary>
        public void PickItem(SwapperDevice item)
        {
            this.item = item;
            hasItem = true;
            item.PhysicsBody.ParentEntity = this;
            item.PhysicsBody.CollisionGroup = PhysicsCollisionGroup.ObjectsHeld;
            item.PhysicsVsIKInterpolation = 1f;
            

            item_armleft = PhysicsManager.JointFactory.RevoluteJoint(armLeftDown.PhysicsBody, item.PhysicsBody, new Vector2D(0,0));
            item_armleft.LocalAnchorA = new Vector2D(0,25);
            item_armleft.LocalAnchorB = new Vector2D(10, 0);

            useArmIK = true;
            armLeftUp.forceImportance = 1;
            armLeftDown.forceImportance = 1;
            armRightUp.forceImportance = 1;
            armRightDown.forceImportance = 1;

            head.PhysicsBody.SetCollidesWithBody(item.PhysicsBody, false);
            body.PhysicsBody.SetCollidesWithBody(item.PhysicsBody, false);

            armLeftUp.PhysicsBody.SetCollidesWithBody(item.PhysicsBody, false);
            armLeftDown.PhysicsBody.SetCollidesWithBody(item.PhysicsBody, false);
            armRightUp.PhysicsBody.SetCollidesWithBody(item.PhysicsBody, false);
            armRightDown.PhysicsBody.SetCollidesWithBody(item.PhysicsBody, false);

            legLeftUp.PhysicsBody.SetCollidesWithBody(item.PhysicsBody, false);
            legLeftDown.PhysicsBody.SetCollidesWithBody(item.PhysicsBody, false);
            legLeftDown.PhysicsBody.SetCollidesWithBody(item.PhysicsBody, false);
            legRightUp.PhysicsBody.SetCollidesWithBody(item.PhysicsBody, false);
            legRightDown.PhysicsBody.SetCollidesWithBody(item.PhysicsBody, false);
            legRightBoot.PhysicsBody.SetCollidesWithBody(item.PhysicsBody, false);
        }

        /// <summary>
        /// Drops the currently carried item
        /// </summary>
        protected void DropItem()
        {
            // Only requests the drop. The joint is removed on the next Update, and only if
            // item_armleft is set.
            dropItem = true;
        }

        /// <summary>
        /// Flip the direction of the RagdollAnimated vertically and horizontally
        /// </summary>
        protected void Flip()
        {
            base.Flip();
            
            // Shifts every joint's play position by 32 frames, and a result past animLength wraps
            // around by subtracting animLength. This keeps the flipped pose in step with the
            // animation.
            for (int i = 0; i < jointNum; i++)
            {
                playFrame[i] += 32;
                if (playFrame[i] > animLength)
                    playFrame[i] -= animLength;
            }

            head.Flip();
        }
        #region Animation functions
        /// <summary>
        /// Applies an animation to the RagdollAnimated
        /// </summary>
        /// <param name="anim">The animation to be played</param>
        /// <param name="disableNonActiveParts">Set to true to disable parts of animation that the animation does not apply to</param>
        /// <param name="startFrame">The first frame of the animation (-1 to not set)</param>
        protected void AddAnim(Animation anim, bool disableNonActiveParts, int startFrame)
        {
            // Speeds and forces arrive as percentages, so 100 becomes 1.
            currentAnim = anim;
            animGlobalSpeed = anim.speed * 0.01f;

            // Keyframe positions come from anim.isKeyframe, which has one flag per frame, so every
            // affected joint gets keyframes at the same frames with its own angle and force.
            for (int i = 0; i < this.jointNum; i++)
            {       
                if (anim.affectedJoints[i])
                {
                    animEnabled[i] = true;
                    animSpd[i] = anim.speed * 0.01f;
                    animForce[i] = anim.force * 0.01f;
                    for (int j = 0; j < animLength; j++)
                    {
                        if (anim.isKeyframe[j])
                        {
                            keyframeNum++;
                            keyframe[j, i] = true;
                            targetAngle[j, i] = anim.rotationsFrameJoint[j, i];
                            targetForce[j, i] = anim.forcesFrameJoint[j, i];
                        }
                        else
                            keyframe[j, i] = false;
                    }
                    // A negative startFrame keeps each joint's current play position.
                    if (startFrame > -1)
                        playFrame[i] = startFrame;
                    // The target is the next whole frame, wrapping to 0, and the scan moves
                    // forward from there until it meets a keyframe.
                    targetFrame[i] = (int)Math.Floor(playFrame[i]) + 1;
                    if (targetFrame[i] > animLength - 1)
                        targetFrame[i] = 0;
                    // try to find the frame which is set as keyframe
                    // note: if no keyframe is set, this is likely to loop forever ;)
                    while (!keyframe[targetFrame[i], i])
                    {
                        targetFrame[i]++;
                        if (targetFrame[i] > animLength - 1)
                            targetFrame[i] = 0;
                    }
                    // The distance to the target counts the wrap and is at least 1. Example:
                    // playFrame 60 and target 2 give animLength - 60 + 2. Speed grows with the
                    // angle still to cover and shrinks as that distance takes up more of the loop.
                    if (targetFrame[i] < playFrame[i])
                        playTargetSpd[i] = 0.00029f * Math.Abs(GetPartAngleDifference(i, targetAngle[targetFrame[i], i]) * (animSpd[i] / (Math.Max((float)(1f), (float)(animLength - playFrame[i] + targetFrame[i])) / animLength)));
                    else
                        playTargetSpd[i] = 0.00029f * Math.Abs(GetPartAngleDifference(i, targetAngle[targetFrame[i], i]) * (animSpd[i] / (Math.Max((float)(1f), (float)(targetFrame[i] - playFrame[i])) / animLength)));
                }
                else
                {
                    // Joints the animation does not affect keep their old tables. With
                    // disableNonActiveParts set, they are disabled and their motors turned off.
                    if (disableNonActiveParts)
                    {
                        animEnabled[i] = false;
                        joints[i].MotorEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Loads keyframes like AddAnim but leaves play frames, target frames and speeds as they
        /// are. Animate picks up the new keyframes the next time a joint wraps or passes its
        /// target. Unaffected joints keep their previous state.
        /// </summary>
        protected void AddAnimSimple(Animation anim)
        {
            currentAnim = anim;
            animGlobalSpeed = anim.speed * 0.01f;
            for (int i = 0; i < this.jointNum; i++)
            {
                if (anim.affectedJoints[i])
                {
                    animEnabled[i] = true;
                    animSpd[i] = anim.speed * 0.01f;
                    animForce[i] = anim.force * 0.01f;
                    for (int j = 0; j < animLength; j++)
                    {
                        if (anim.isKeyframe[j])
                        {
                            keyframeNum++;
                            keyframe[j, i] = true;
                            targetAngle[j, i] = anim.rotationsFrameJoint[j, i];
                            targetForce[j, i] = anim.forcesFrameJoint[j, i];
                        }
                        else
                            keyframe[j, i] = false;
                    }
                }
            }
        }
        #endregion
        #region Movement
        /// <summary>
        /// Called on every physics sub-step. Foot IK first fills ikTargetAngleOffset, then the
        /// head, carry pose, keyframe joints and vertical offset joint are driven, in that order.
        /// </summary>
        protected void Animate(float deltaTime)
        {
            #region IKFootUpdating
            if (useFootIK)
            {
                Vector2D footLeftEff, footRightEff, hipStart;
                float rad;
                // The hip point is mirrored in X by face. Rays are tested only against the Debris
                // and Items groups.
                hipStart = body.PhysicsBody.GetWorldPoint(new Vector2D(footUpOffsetFromBody.X * face, footUpOffsetFromBody.Y));
                PhysicsCollisionGroup collGroup = PhysicsCollisionGroup.Debris | PhysicsCollisionGroup.Items;

                // Left foot IK
                rad = footLeftUpperIKBone.length + footLeftLowerIKBone.length - 2f;
                Vector2D kneeCross = new Vector2D(0, rad);
                kneeCross.Rotate(MathTools.ToRadians(targetAngle[targetFrame[body_legleftup.SpecialId], body_legleftup.SpecialId]));

                // The target points from the hip toward the boot, stretched by 1.1. The ray along
                // it finds ground, and a hit scales the target by hit distance over the leg reach
                // of 58 + 80 - 2 = 136. Example: a hit 68 away scales it by 0.5.
                footLeftIKTarget = legLeftBoot.PhysicsBody.Position - hipStart;
                footLeftIKTarget *= 1.1f;

                Vector2D collisionPoint = footLeftIKTarget + hipStart;
                Vector2D collisionNormal;
                IPhysicsBody coll = PhysicsManager.Core.CheckForRayCollisions(hipStart, collisionPoint, collGroup, null, out collisionPoint, out collisionNormal);

                if (coll != null)
                {
                    float dm = (collisionPoint - hipStart).Magnitude / rad;
                    footLeftIKTarget.Magnitude *= dm;
                }
                footLeftIKTarget += hipStart;

                // Right foot IK
                rad = footRightUpperIKBone.length + footRightLowerIKBone.length - 2f;
                footRightIKTarget = legRightBoot.PhysicsBody.Position - hipStart;
                footRightIKTarget *= 1.1f;

                collisionPoint = footRightIKTarget + hipStart;
                coll = PhysicsManager.Core.CheckForRayCollisions(hipStart, collisionPoint, collGroup, null, out collisionPoint, out collisionNormal);
                if (coll != null)
                {
                    float dm = (collisionPoint - hipStart).Magnitude / rad;
                    footRightIKTarget.Magnitude *= dm;
                }

                footRightIKTarget += hipStart;

                footLeftUpperIKBone.startPosition = hipStart;
                footRightUpperIKBone.startPosition = hipStart;

                // -face bends the knees to the opposite side from the elbows.
                IKSolver.Solve(footLeftUpperIKBone, footLeftLowerIKBone, footLeftIKTarget, -face);
                IKSolver.Solve(footRightUpperIKBone, footRightLowerIKBone, footRightIKTarget, -face);

                int i = body_legleftup.SpecialId;

                // Records, in degrees, how far each solved leg bone's angle is from the physical
                // joint angle. The keyframe loop adds this to those joints' targets.
                ikTargetAngleOffset[i] = MathTools.ToDegrees(footLeftUpperIKBone.WorldRadianAngle) - MathTools.ToDegrees(joints[i].JointAngle);
                i = legleftup_legleftdown.SpecialId;
                ikTargetAngleOffset[i] = MathTools.ToDegrees(footLeftLowerIKBone.WorldRadianAngle) - MathTools.ToDegrees(joints[i].JointAngle);
                i = body_legrightup.SpecialId;
                ikTargetAngleOffset[i] = MathTools.ToDegrees(footRightUpperIKBone.WorldRadianAngle) - MathTools.ToDegrees(joints[i].JointAngle);
                i = legrightup_legrightdown.SpecialId;
                ikTargetAngleOffset[i] = MathTools.ToDegrees(footRightLowerIKBone.WorldRadianAngle) - MathTools.ToDegrees(joints[i].JointAngle);
            }
            #endregion

            #region Main animation function
            // Skipped while animation is off or on a zero-length step. The latter also keeps the
            // frame advance and the speed divisions from working with zero time.
            if (isAnimated && deltaTime > 0)
            {
                int jointStart = 0;

                #region Head update
                if (useHeadAngle)
                {
                    jointStart = 1;

                    // Head speed is the square root of the angle error. Example: a 100° error
                    // gives 0.3 × 10 = 3 times animGlobalSpeed.
                    playTargetSpd[0] = (animGlobalSpeed) * 0.3f *
                            (float)(Math.Sqrt(
                                                Math.Abs(
                                                            Math.Pow(GetPartAngleDifference(0, this.headAngle), 1) / 1
                                                        )
                                             ));

                    joints[0].MotorEnabled = true;

                    float _headAngle;

                    // In zero-g the angle is clamped to at most 89 below 240, or to at least 271.
                    // Otherwise, angles from 90 up to 270 get 180 added. Example: 120 becomes 300,
                    // while 45 and 300 pass unchanged.
                    if (isInZeroG == true)
                    {
                        if (headAngle < 240)
                            _headAngle = Math.Min(headAngle, 89);
                        else
                            _headAngle = Math.Max(headAngle, 271);
                    }
                    else if (headAngle < 90)
                    {
                        _headAngle = headAngle;
                    }
                    else if (headAngle < 270)
                    {
                        _headAngle = 180 + headAngle;
                    }
                    else
                    {
                        _headAngle = headAngle;
                    }

                    joints[0].SetMotorRotationSmooth(-_headAngle, playTargetSpd[0] * .4f);
                    joints[0].MaxMotorTorque = 95 * animForce[0] + extraForce;
                }
                #endregion

                #region If carrying an item...
                // While carrying, joints 1 to 4 hold a carry pose in place of the keyframes.
                // armRot and leftArmRot depend on the quadrant of headAngle, and zero-g always
                // takes the first case.
                if (hasItem)
                {
                    float armRot;
                    float leftArmRot;
                    if (headAngle < 90 || isInZeroG)
                    {
                        armRot = 40;
                        leftArmRot = 89;
                    }
                    else if (headAngle < 270)
                    {
                        armRot = 180 - 41;
                        leftArmRot = -180 + 89;
                    }
                    else
                    {
                        armRot = 41;
                        leftArmRot = 94;
                    }

                    float hedAng = -headAngle;

                    for (int i = 1; i < 5; i++)
                    {
                        Debug.Assert(float.IsNaN(joints[i].JointAngle) == false);

                        float jointDif = Math.Max(50, Math.Abs(joints[i].JointAngle - headAngle));

                        playTargetSpd[i] =
                            50f *
                            (float)
                            (Math.Abs(
                            (double)
                            (Math.Pow(jointDif, 2)))) * (0.5f / GameStateController.GameSpeed)
                            ;

                        joints[i].MotorEnabled = true;

                        // Joint 1 tracks the head turned by 90. Its speed is 15 × 0.5 / (0.8 ×
                        // GameSpeed + 0.2), which gives 7.5 at GameSpeed 1, and its torque is
                        // divided by a similar term.
                        if (i == 1)
                        {
                            joints[i].LimitEnabled = false;
                            joints[i].SetMotorRotationSmooth(hedAng - 90,
                                15f * (0.5f / (GameStateController.GameSpeed * 0.8f + (1f - 0.8f))));

                            joints[i].MaxMotorTorque = (0.35f * animForce[0] + extraForce) / (GameStateController.GameSpeed * 0.9f + (1 - 0.9f));
                        }
                        else if (i == 3)
                        {
                            joints[i].LimitEnabled = false;
                            joints[i].SetMotorRotationSmooth(hedAng - armRot,
                                20);
                            joints[i].MaxMotorTorque = 0.35f * animForce[0] + extraForce;
                        }
                        else if (i == 2)
                        {
                            // Joint 2 is locked at 0 by a zero-width limit as well as its motor.
                            joints[i].UpperLimit = 0;
                            joints[i].LowerLimit = 0;
                            joints[i].LimitEnabled = true;
                            joints[i].SetMotorRotationForAnim(0f,
                                15);
                            joints[i].MaxMotorTorque = (0.33f * animForce[0]);
                        }
                        else
                        {
                            joints[i].SetMotorRotationForAnim(leftArmRot,
                                15);
                            joints[i].MaxMotorTorque = (0.33f * animForce[0]);
                        }
                    }

                    // Holds the item joint inside a 0.2-wide window around 90, so the item keeps a
                    // fixed angle to the forearm.
                    item_armleft.UpperLimit = 90 + .1f;
                    item_armleft.LowerLimit = 90 - .1f;
                    item_armleft.LimitEnabled = true;

                    // Starting at 5 keeps the keyframe loop off the arm joints just posed.
                    jointStart = 5;
                }
                #endregion

                #region Animate entire body
                // Each enabled joint gets an extra target term. Joints 1 and 3 take
                // bodyAngleOffset plus their IK offset, the term multiplied by 0 adding nothing.
                // The boot joints take only their IK offset. Joints 5 and 8 follow joint 11's
                // current keyframe angle plus bodyAngleOffset.
                for (int i = jointStart; i < jointNum; i++)
                {
                    if (animEnabled[i])
                    {
                        if (!isInZeroG)
                        {
                            float ikTargetA = 0f;

                            if (i == 1 || i == 3)
                            {
                                ikTargetA = bodyAngleOffset + (0f * targetAngle[targetFrame[11], 11]) + ikTargetAngleOffset[i];
                            }
                            else if (i == legleftdown_legleftboot.SpecialId || i == legrightdown_legrightboot.SpecialId)
                            {
                                ikTargetA = ikTargetAngleOffset[i];
                            }
                            else if (i == 5 || i == 8)
                            {
                                ikTargetA = bodyAngleOffset + targetAngle[targetFrame[11], 11];
                            }
                            else if (i == 11)
                            {
                                ikTargetA = bodyAngleOffset;
                            }

                            #region Animate one body part/joint
                            // Update frame play time
                            if (animPlaying[i])
                            {
                                // Advances animSpd × deltaTime × 25 frames, in the direction of
                                // animationTime's sign. Example: speed 100 and a 0.02 step give
                                // 0.5 frames. Overflow wraps by subtracting animLength - 1.
                                playFrame[i] += animSpd[i] * deltaTime * Math.Sign(animationTime) * 25;
                                if (playFrame[i] > animLength - 1)
                                    playFrame[i] -= animLength - 1;
                            }
                            // Update target frames etc.

                            {
                                if (keyframeNum > 0)
                                {
                                    // Retarget when the frame wrapped or jumped past the target.
                                    // The search is capped at animLength + 2 steps, so a joint
                                    // with no keyframes ends the search instead of spinning
                                    // forever.
                                    if (playFramePrev[i] > playFrame[i]
                                    || (playFramePrev[i] < targetFrame[i] && playFrame[i] > targetFrame[i]))
                                    {
                                        targetFrame[i] = (int)Math.Floor(playFrame[i]) + 1;
                                        if (targetFrame[i] > animLength - 1)
                                            targetFrame[i] = 0;
                                        int n = 0;
                                        while (!keyframe[targetFrame[i], i])
                                        {
                                            targetFrame[i]++;
                                            if (targetFrame[i] > animLength - 1)
                                                targetFrame[i] = 0;

                                            if (n++ > animLength + 2)
                                            {
                                                break;
                                            }
                                        }

                                        float framesBetween;

                                        if (targetFrame[i] < playFrame[i])
                                            framesBetween = Math.Max(1, animLength - playFrame[i] + targetFrame[i]);
                                        else
                                            framesBetween = Math.Max(1, targetFrame[i] - playFrame[i]);

                                        // Example: a 50° error and 4 frames to go give 50^1.36 ≈
                                        // 204, divided by 4 gives 51, and the square root is about
                                        // 7.1, for a speed of about 2 times animGlobalSpeed.
                                        playTargetSpd[i] = 0.28f * animGlobalSpeed *
                                            (float)(Math.Sqrt(
                                                             Math.Abs(Math.Pow(GetPartAngleDifference(i, ikTargetA + targetAngle[targetFrame[i], i]) , 1.36f) / framesBetween )
                                                             ));
                                    }
                                }
                            }

                            // Animate part
                            joints[i].MotorEnabled = true;
                            // The last joint holds the body upright. Very high angular damping
                            // stops the body spinning, and motor speed grows with the square root
                            // of the remaining error, 3.2 times faster while moving.
                            if (i == jointNum - 1)
                            {
                                body.PhysicsBody.AngularDamping = 1e10f;

                                float restAngleDif = GetPartAngleDifference(i, -ikTargetA + targetAngle[targetFrame[i], i]);

                                float restMotorSpd = 1f;

                                if (isMoving)
                                {
                                    restMotorSpd = 3.2f;
                                }

                                float a = (ikTargetA - targetAngle[targetFrame[i], i]);

                                joints[i].SetMotorRotationForAnim(a * face,
                                    restMotorSpd * 0.05102f
                                    * (float)Math.Sqrt(restAngleDif));

                                const float normalBodyForce = 0.14f;
                                const float heavyBodyForce = 0.35f;

                                float weight = (hasItem ? heavyBodyForce : normalBodyForce);

                                // Torque barely rises with the error. Example: 90° with weight
                                // 0.14 gives 0.14 × (1 + 1.571 / 90) ≈ 0.142. A held item raises
                                // the base weight to 0.35.
                                joints[i].MaxMotorTorque = weight + weight * MathTools.ToRadians(restAngleDif) / 90f;
                            }
                            else
                            {
                                // Targets are mirrored by face. Speed is 0.32 of the keyframe
                                // speed.
                                joints[i].SetMotorRotationForAnim(
                                    (ikTargetA - targetAngle[targetFrame[i], i])
                                    * face,
                                    playTargetSpd[i] * 0.32f
                                    );
                                float temp = 1f;
                                if (i == 1 || i == 2 || i == 3 || i == 4)
                                {
                                    temp = 0.19f;
                                }
                                // animForce appears squared. Example: animForce 1 and keyframe
                                // force 10 give 0.96, and joints 1 to 4 are cut to 0.19 of that.
                                joints[i].MaxMotorTorque = temp * 0.06f * 1.6f * animForce[i] * targetForce[targetFrame[i], i] * animForce[i] + extraForce;
                            }

                            #endregion
                        }
                    } 
                    // Stored for every joint, even skipped ones, so a joint re-enabled later
                    // compares against its current frame.
                    playFramePrev[i] = playFrame[i];
                }
                #endregion

                #region Return to base position
                if (movementBodyYOffsetJoint != null)
                {
                    // Advances at joint 0's rate and looks for keyframes in joint 0's column. The
                    // found frame then reads the last joint's target angle.
                    yOffsetJointPlayFrame += animSpd[0] * deltaTime * Math.Sign(animationTime) * 25;
                    if (yOffsetJointPlayFrame > animLength - 1)
                        yOffsetJointPlayFrame -= animLength - 1;

                    if (keyframeNum > 0)
                    {
                        if (yOffsetJointPlayFramePrev > yOffsetJointPlayFrame
                        || (yOffsetJointPlayFramePrev < yOffsetJointTargetFrame && yOffsetJointPlayFrame > yOffsetJointTargetFrame))
                        {
                            yOffsetJointTargetFrame = (int)Math.Floor(yOffsetJointPlayFrame) + 1;
                            if (yOffsetJointTargetFrame > animLength - 1)
                                yOffsetJointTargetFrame = 0;
                            int yn = 0;
                            while (!keyframe[yOffsetJointTargetFrame, 0])
                            {
                                yOffsetJointTargetFrame++;
                                if (yOffsetJointTargetFrame > animLength - 1)
                                    yOffsetJointTargetFrame = 0;
                                if (yn++ > animLength + 2)
                                {
                                    break;
                                }
                            }

                            float yOffsetFramesBetween;

                            if (yOffsetJointTargetFrame < yOffsetJointPlayFrame)
                                yOffsetFramesBetween = Math.Max(1, animLength - yOffsetJointPlayFrame + yOffsetJointTargetFrame);
                            else
                                yOffsetFramesBetween = Math.Max(1, yOffsetJointTargetFrame - yOffsetJointPlayFrame);
                        }
                    }

                    float angle = targetAngle[yOffsetJointTargetFrame, jointNum - 1];
                    // Example: on the ground with an angle below -9 and no item, the force is 0.69
                    // × 2.15 ≈ 1.48, and otherwise it is 3.1 × 2.15 ≈ 6.67. In the air the
                    // multiplier is 50.
                    float power = isOnGround ? 2.15f : 50;
                    if (angle < -9)
                    {

                        movementBodyYOffsetJoint.MaxMotorForce = hasItem ? 0.8f * power : 0.69f * power;
                    }
                    else
                    {
                        movementBodyYOffsetJoint.MaxMotorForce = 3.1f * power;
                    }

                    yOffsetJointPlayFramePrev = yOffsetJointPlayFrame;
                }
                #endregion
            }
            #endregion
        }

        /// <summary>
        /// Setting this also turns head tracking on or off and sets every joint's animEnabled to
        /// match. Disabling turns all motors off. Enabling zeroes the body angle and leaves the
        /// motors for Animate to turn back on.
        /// </summary>
        protected bool IsAnimated
        {
            get { return isAnimated; }
            set
            {
                isAnimated = value;
                useHeadAngle = value;

                for (int i = 0; i < jointNum; i++)
                {
                    animEnabled[i] = isAnimated;
                    if (!isAnimated)
                        joints[i].MotorEnabled = false;
                }
                if (isAnimated)
                    body.PhysicsBody.Angle = 0;
            }
        }

        /// <summary>
        /// Absolute difference in degrees between the joint's current angle and the target, not
        /// reduced modulo 360. Example: 350 against 10 gives 340.
        /// </summary>
        private float GetPartAngleDifference(int partId, float targetAngle)
        {
            return (float)Math.Abs(MathTools.ToDegrees(joints[partId].JointAngle) - targetAngle);
        }
        #endregion

        /// <summary>
        /// Frees the collision group and unsubscribes Animate before base.Remove, so no physics
        /// sub-step animates a removed ragdoll.
        /// </summary>
        public override void Remove()
        {
            gameController.characterManager.FreeCharacterGroup(this.collisionGroup);

            PhysicsManager.Core.PhysicsSubUpdateNotifier -= updateDelegate;

            base.Remove();
        }
    }
}
