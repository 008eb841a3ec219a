/*
 * Builds and runs a 2D ragdoll of twelve textured physics parts linked by eleven limited revolute
 * joints, keeping the entity's position on the body part. A subclass loads textures with
 * SetPartTexturesFromName, sets hasHeadLight, then calls Init, which creates the parts, joins
 * them, stops them colliding with one another, and sets the entity depth. Flip mirrors every part
 * and the joints below jointNum so the figure faces the other way. FadeIn and FadeAndRemove only
 * set a fade state; each Update then scales the parts' XScale toward full width or toward zero.
 * When a fade-out reaches zero, Remove tears down every part and then the entity.
 */
using System;
using System.Collections.Generic;
using TE;
using AdvanceMath;

namespace TheSwapper
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers=true)]
    public class Ragdoll : Entity
    {
        /// <summary>
        /// Kept in step with face: Right pairs with 1 and Left with -1, and only Flip changes
        /// either.
        /// </summary>
        protected FacingDirection faceDir = FacingDirection.Right;
        /// <summary>
        /// Sign form of faceDir (+1 or -1), usable as a multiplier for mirrored offsets.
        /// </summary>
        protected int face = 1;
        /// <summary>
        /// Read once in Init when the head is built, so it must be set before Init runs.
        /// </summary>
        protected bool hasHeadLight;
        protected PhysicsCollisionGroup collisionGroup;

        /// <summary>
        /// Body-local anchors for the shoulder and hip joints; both hip joints share
        /// footUpOffsetFromBody.
        /// </summary>
        protected Vector2D armLeftOffsetFromBody = new Vector2D(15, -40);
        protected Vector2D armRightOffsetFromBody = new Vector2D(15, -38);
        protected Vector2D footUpOffsetFromBody = new Vector2D(15, 80);

        /// <summary>
        /// Init passes these to the part constructors, so they must be filled, e.g. by
        /// SetPartTexturesFromName, before Init.
        /// </summary>
        public IShaderTexture texArmLeftUp;
        public IShaderTexture texArmLeftDown;
        public IShaderTexture texLegLeftUp;
        public IShaderTexture texLegLeftDown;
        public IShaderTexture texLegLeftBoot;
        public IShaderTexture texBody;
        public IShaderTexture texHead;
        public IShaderTexture texHeadDead;
        public IShaderTexture texLegRightUp;
        public IShaderTexture texLegRightDown;
        public IShaderTexture texLegRightBoot;
        public IShaderTexture texArmRightUp;
        public IShaderTexture texArmRightDown;

        public RdArmLeftUp armLeftUp;
        public RdArmLeftDown armLeftDown;
        public RdLegUp legLeftUp;
        public RdLegDown legLeftDown;
        public RdLegBoot legLeftBoot;
        public RdBody body;
        public RdHead head;
        public RdLegUp legRightUp;
        public RdLegDown legRightDown;
        public RdLegBoot legRightBoot;
        public RdArmRightUp armRightUp;
        public RdArmRightDown armRightDown;

        /// <summary>
        /// Holds the twelve parts in Init's build order; Flip, the fade code and Remove all walk it
        /// up to partNum.
        /// </summary>
        protected RdPart[] parts;
        protected int partNum = 12;

        private IRevoluteJoint body_head;
        protected IRevoluteJoint body_armleftup;
        protected IRevoluteJoint armleftup_armleftdown;
        protected IRevoluteJoint body_armrightup;
        protected IRevoluteJoint armrightup_armrightdown;
        protected IRevoluteJoint body_legleftup;
        protected IRevoluteJoint legleftup_legleftdown;
        protected IRevoluteJoint legleftdown_legleftboot;
        protected IRevoluteJoint body_legrightup;
        protected IRevoluteJoint legrightup_legrightdown;
        protected IRevoluteJoint legrightdown_legrightboot;
        protected IRevoluteJoint[] joints;
        /// <summary>
        /// One less than the joints array length, so Flip only touches indices 0 to jointNum-1 of
        /// the slots Init fills.
        /// </summary>
        protected int jointNum = AnimationManager.humanJointCount - 1;

        /// <summary>
        /// Width factor from 0 to 1 applied to every part during a fade; it starts at 1 and
        /// FadeAndRemove does not reset it.
        /// </summary>
        private float fadeScale = 1;
        private FadeState fadeState = FadeState.None;
        /// <summary>
        /// Holds 1/fadeTime, the share of the fade covered per unit of deltaTime; fadeTime 2 gives
        /// 0.5 per unit.
        /// </summary>
        private float fadeStepTime;

        /// <summary>
        /// Only allocates the arrays; the parts and joints stay null until Init, so calling Update,
        /// Flip or Remove first would dereference null entries.
        /// </summary>
        public Ragdoll()
        {
            joints = new IRevoluteJoint[AnimationManager.humanJointCount];
            parts = new RdPart[partNum];
        }

        /// <summary>
        /// Follows the body part, which the physics moves, then advances any fade.
        /// </summary>
        public override void Update(float deltaTime, float realDeltatime)
        {
            // Keeps the entity's own ZPosition while taking X and Y from the body part's physics
            // position.
            Position =  body.PhysicsBody.Position.ToVector3D(ZPosition);
            UpdateGfx(deltaTime);
        }

        /// <summary>
        /// Builds every part at position plus a fixed offset, stores each in parts in order, joins
        /// them, and turns off collisions among them.
        /// </summary>
        protected void Init(Vector3D position, PhysicsCollisionGroup cGroup)
        {
            int jointCounter = 0;
            int partCounter = 0;
            // The lower arms use the thinner value; the body uses half of thickness, 0.03.
            float thickness = 0.06f;
            float thickness2 = 0.05f;

            // The Z offsets differ per part: left arm 2.6 and 2.4, left leg 1.2 down to 0.6, head
            // -1, right leg -0.3 down to -0.9, right arm -1.2 and -1.5, so the left-side parts
            // have higher Z than the right-side ones.
            armLeftUp = new RdArmLeftUp(new Vector3D(0, 0, 2.6f) + position, texArmLeftUp, cGroup, thickness);
            parts[partCounter] = armLeftUp;
            partCounter++;
            armLeftDown = new RdArmLeftDown(new Vector3D(0, 0, 2.4f) + position, texArmLeftDown, cGroup, thickness2);
            parts[partCounter] = armLeftDown;
            partCounter++;
            legLeftUp = new RdLegUp(new Vector3D(0, 100, 1.2f) + position, texLegLeftUp, cGroup, thickness);
            parts[partCounter] = legLeftUp;
            partCounter++;
            legLeftDown = new RdLegDown(new Vector3D(0, 150, 0.9f) + position, texLegLeftDown, cGroup, thickness);
            parts[partCounter] = legLeftDown;
            partCounter++;
            legLeftBoot = new RdLegBoot(new Vector3D(0, 200, 0.6f) + position, texLegLeftBoot, cGroup, thickness);
            parts[partCounter] = legLeftBoot;
            partCounter++;
            legLeftBoot.PhysicsBody.SpecialId = 3;
            // The body is the root every chain hangs from, and Update reads the ragdoll's position
            // from it.
            body = new RdBody(new Vector3D(-25, 60, 0.6f) + position, texBody, cGroup, thickness * 0.5f);
            parts[partCounter] = body;
            partCounter++;
            head = new RdHead(new Vector3D(0, 30, -1) + position, texHead, texHeadDead, cGroup, thickness, hasHeadLight);
            parts[partCounter] = head;
            partCounter++;
            legRightUp = new RdLegUp(new Vector3D(0, 100, -0.3f) + position, texLegRightUp, cGroup, thickness);
            parts[partCounter] = legRightUp;
            partCounter++;
            legRightDown = new RdLegDown(new Vector3D(0, 150, -0.6f) + position, texLegRightDown, cGroup, thickness);
            parts[partCounter] = legRightDown;
            partCounter++;
            legRightBoot = new RdLegBoot(new Vector3D(0, 200, -0.9f) + position, texLegRightBoot, cGroup, thickness);
            parts[partCounter] = legRightBoot;
            partCounter++;
            legRightBoot.PhysicsBody.SpecialId = 4;
            armRightUp = new RdArmRightUp(new Vector3D(0, 0, -1.2f) + position, texArmRightUp, cGroup, thickness);
            parts[partCounter] = armRightUp;
            partCounter++;
            armRightDown = new RdArmRightDown(new Vector3D(0, 0, -1.5f) + position, texArmRightDown, cGroup, thickness2);
            parts[partCounter] = armRightDown;
            partCounter++;

            // Gives every part body a back-reference to this ragdoll, so code holding only a
            // physics body can reach the owner.
            armLeftDown.PhysicsBody.ParentEntity = this;
            armLeftUp.PhysicsBody.ParentEntity = this;
            armRightDown.PhysicsBody.ParentEntity = this;
            armRightUp.PhysicsBody.ParentEntity = this;
            body.PhysicsBody.ParentEntity = this;
            head.PhysicsBody.ParentEntity = this;
            legLeftBoot.PhysicsBody.ParentEntity = this;
            legLeftDown.PhysicsBody.ParentEntity = this;
            legLeftUp.PhysicsBody.ParentEntity = this;
            legRightBoot.PhysicsBody.ParentEntity = this;
            legRightDown.PhysicsBody.ParentEntity = this;
            legRightUp.PhysicsBody.ParentEntity = this;

            // A zero anchor is passed to each factory call; each joint's real anchors are then set
            // through LocalAnchorA and LocalAnchorB.
            Vector2D localAnchorA;
            localAnchorA = new Vector2D();

            // Neck joint. The head may turn from -45 to 55, anchored 22 right of and 53 above the
            // body's center, and 25 below the head's center.
            body_head = PhysicsManager.JointFactory.RevoluteJoint(body.PhysicsBody, head.PhysicsBody, localAnchorA);
            body_head.UpperLimit = 55;
            body_head.LowerLimit = -45;
            body_head.LimitEnabled = true;
            body_head.LocalAnchorA = new Vector2D(22, -53);
            body_head.LocalAnchorB = new Vector2D(0, 25);
            // Each joint's SpecialId equals its index in joints, from 0 for the neck to 10 for the
            // right ankle, so a joint maps back to its slot.
            body_head.SpecialId = jointCounter;
            joints[jointCounter] = body_head;
            jointCounter++;
            // Shoulder allows -180 to 60, and the elbow below allows -130 to 0, so an elbow bends
            // only toward negative angles.
            body_armleftup = PhysicsManager.JointFactory.RevoluteJoint(body.PhysicsBody, armLeftUp.PhysicsBody, localAnchorA);
            body_armleftup.LocalAnchorA = armLeftOffsetFromBody;
            body_armleftup.LocalAnchorB = new Vector2D(0, -30);
            body_armleftup.UpperLimit = 60;
            body_armleftup.LowerLimit = -180;
            body_armleftup.LimitEnabled = true;
            body_armleftup.SpecialId = jointCounter;
            joints[jointCounter] = body_armleftup;
            jointCounter++;
            armleftup_armleftdown = PhysicsManager.JointFactory.RevoluteJoint(armLeftUp.PhysicsBody, armLeftDown.PhysicsBody, localAnchorA);
            armleftup_armleftdown.LocalAnchorA = new Vector2D(0, 30);
            armleftup_armleftdown.LocalAnchorB = new Vector2D(0, -35);
            armleftup_armleftdown.UpperLimit = 0;
            armleftup_armleftdown.LowerLimit = -130;
            armleftup_armleftdown.LimitEnabled = true;
            armleftup_armleftdown.SpecialId = jointCounter;
            joints[jointCounter] = armleftup_armleftdown;
            jointCounter++;

            body_armrightup = PhysicsManager.JointFactory.RevoluteJoint(body.PhysicsBody, armRightUp.PhysicsBody, localAnchorA);
            body_armrightup.LocalAnchorA = armRightOffsetFromBody;
            body_armrightup.LocalAnchorB = new Vector2D(8, -20);
            body_armrightup.UpperLimit = 60;
            body_armrightup.LowerLimit = -180;
            body_armrightup.LimitEnabled = true;
            body_armrightup.SpecialId = jointCounter;
            joints[jointCounter] = body_armrightup;
            jointCounter++;
            armrightup_armrightdown = PhysicsManager.JointFactory.RevoluteJoint(armRightUp.PhysicsBody, armRightDown.PhysicsBody, localAnchorA);
            armrightup_armrightdown.LocalAnchorA = new Vector2D(0, 30);
            armrightup_armrightdown.LocalAnchorB = new Vector2D(0, -35);
            armrightup_armrightdown.UpperLimit = 0;
            armrightup_armrightdown.LowerLimit = -130;
            armrightup_armrightdown.LimitEnabled = true;
            armrightup_armrightdown.SpecialId = jointCounter;
            joints[jointCounter] = armrightup_armrightdown;
            jointCounter++;

            // Hips allow -140 to 35 and knees 0 to 120, so knees bend only toward positive angles,
            // the opposite way from the elbows.
            body_legleftup = PhysicsManager.JointFactory.RevoluteJoint(body.PhysicsBody, legLeftUp.PhysicsBody, localAnchorA);
            body_legleftup.LocalAnchorA = footUpOffsetFromBody;
            body_legleftup.LocalAnchorB = new Vector2D(0, -25);
            body_legleftup.UpperLimit = 35;
            body_legleftup.LowerLimit = -140;
            body_legleftup.LimitEnabled = true;
            body_legleftup.SpecialId = jointCounter;
            joints[jointCounter] = body_legleftup;
            jointCounter++;
            legleftup_legleftdown = PhysicsManager.JointFactory.RevoluteJoint(legLeftUp.PhysicsBody, legLeftDown.PhysicsBody, localAnchorA);
            legleftup_legleftdown.LocalAnchorA = new Vector2D(0, 30);
            legleftup_legleftdown.LocalAnchorB = new Vector2D(0, -20);
            legleftup_legleftdown.UpperLimit = 120;
            legleftup_legleftdown.LowerLimit = 0;
            legleftup_legleftdown.LimitEnabled = true;
            legleftup_legleftdown.SpecialId = jointCounter;
            joints[jointCounter] = legleftup_legleftdown;
            jointCounter++;

            // Ankles allow -25 to 45, with anchors off-center at X -15 and -10; Flip negates those
            // X values when mirroring.
            legleftdown_legleftboot = PhysicsManager.JointFactory.RevoluteJoint(legLeftDown.PhysicsBody, legLeftBoot.PhysicsBody, localAnchorA);
            legleftdown_legleftboot.LocalAnchorA = new Vector2D(-15, 25);
            legleftdown_legleftboot.LocalAnchorB = new Vector2D(-10, -15);
            legleftdown_legleftboot.UpperLimit = 45;
            legleftdown_legleftboot.LowerLimit = -25;
            legleftdown_legleftboot.LimitEnabled = true;
            legleftdown_legleftboot.SpecialId = jointCounter;
            joints[jointCounter] = legleftdown_legleftboot;
            jointCounter++;
            body_legrightup = PhysicsManager.JointFactory.RevoluteJoint(body.PhysicsBody, legRightUp.PhysicsBody, localAnchorA);
            body_legrightup.LocalAnchorA = footUpOffsetFromBody;
            body_legrightup.LocalAnchorB = new Vector2D(0, -25);
            body_legrightup.UpperLimit = 35;
            body_legrightup.LowerLimit = -140;
            body_legrightup.LimitEnabled = true;
            body_legrightup.SpecialId = jointCounter;
            joints[jointCounter] = body_legrightup;
            jointCounter++;
            legrightup_legrightdown = PhysicsManager.JointFactory.RevoluteJoint(legRightUp.PhysicsBody, legRightDown.PhysicsBody, localAnchorA);
            legrightup_legrightdown.LocalAnchorA = new Vector2D(0, 30);
            legrightup_legrightdown.LocalAnchorB = new Vector2D(0, -20);
            legrightup_legrightdown.UpperLimit = 120;
            legrightup_legrightdown.LowerLimit = 0;
            legrightup_legrightdown.LimitEnabled = true;
            legrightup_legrightdown.SpecialId = jointCounter;
            joints[jointCounter] = legrightup_legrightdown;
            jointCounter++;
            legrightdown_legrightboot = PhysicsManager.JointFactory.RevoluteJoint(legRightDown.PhysicsBody, legRightBoot.PhysicsBody, localAnchorA);
            legrightdown_legrightboot.LocalAnchorA = new Vector2D(-15, 25);
            legrightdown_legrightboot.LocalAnchorB = new Vector2D(-10, -15);
            legrightdown_legrightboot.UpperLimit = 45;
            legrightdown_legrightboot.LowerLimit = -25;
            legrightdown_legrightboot.LimitEnabled = true;
            legrightdown_legrightboot.SpecialId = jointCounter;
            joints[jointCounter] = legrightdown_legrightboot;
            jointCounter++;
            

            // Turns off collisions for every ordered pair of distinct parts, 12 × 11 = 132 calls,
            // so overlapping joined limbs don't push each other apart.
            for(int part_i=0;part_i<partNum;part_i++)
                for(int part_j=0;part_j<partNum;part_j++)
                {
                    if(part_i!=part_j)
                        parts[part_i].PhysicsBody.SetCollidesWithBody(parts[part_j].PhysicsBody, false);
                }


            // Sets the entity's depth relative to the right upper arm's Z.
            ZPosition = armRightUp.ZPosition - 300;
        }

        /// <summary>
        /// Loads textures named name plus a fixed suffix; the left and right arms get separate
        /// textures, while the right leg parts reuse the left leg's.
        /// </summary>
        protected void SetPartTexturesFromName(string name)
        {
            texArmLeftDown = GraphicsManager.GetShaderTexture(name + "_armleft_down");
            texArmLeftUp = GraphicsManager.GetShaderTexture(name + "_armleft_up");
            texArmRightDown = GraphicsManager.GetShaderTexture(name + "_armright_down");
            texArmRightUp = GraphicsManager.GetShaderTexture(name + "_armright_up");
            texBody = GraphicsManager.GetShaderTexture(name + "_body");
            texHead = GraphicsManager.GetShaderTexture(name + "_head");
            texHeadDead = GraphicsManager.GetShaderTexture(name + "_head_dead1");
            texLegLeftBoot = GraphicsManager.GetShaderTexture(name + "_leg_boot");
            texLegLeftUp = GraphicsManager.GetShaderTexture(name + "_leg_up");
            texLegLeftDown = GraphicsManager.GetShaderTexture(name + "_leg_down");
            texLegRightBoot = texLegLeftBoot;
            texLegRightDown = texLegLeftDown;
            texLegRightUp = texLegLeftUp;
        }

        /// <summary>
        /// Mirrors the ragdoll about the vertical axis: joint limits and anchor X values flip sign,
        /// every part's XScale flips, and the head flips itself.
        /// </summary>
        protected void Flip()
        {
            for (int i = 0; i < jointNum; i++)
            {
                // Mirroring swaps and negates the limits: the neck's range of -45 to 55 becomes
                // -55 to 45, since an angle θ turns into -θ.
                float oldup = -joints[i].UpperLimit;
                joints[i].UpperLimit = -joints[i].LowerLimit;
                joints[i].LowerLimit = oldup;
                joints[i].LocalAnchorA = new Vector2D(-joints[i].LocalAnchorA.X, joints[i].LocalAnchorA.Y);
                joints[i].LocalAnchorB = new Vector2D(-joints[i].LocalAnchorB.X, joints[i].LocalAnchorB.Y);
            }
            for (int i = 0; i < partNum; i++)
            {
                // Only the sign changes, so a fade that is running keeps its magnitude and
                // UpdateGfx, which reads Math.Sign, keeps the new direction.
                parts[i].XScale = -parts[i].XScale;
            }
            head.Flip();
            // Toggles the facing state, so two Flip calls in a row restore the original pose rules
            // and facing.
            if (faceDir == FacingDirection.Right)
            {
                faceDir = FacingDirection.Left;
                face = -1;
            }
            else
            {
                faceDir = FacingDirection.Right;
                face = 1;
            }

        }

        public FacingDirection FacingDirection
        {
            get { return faceDir; }
        }

        /// <summary>
        /// Starts a fade-in of fadeTime duration from near-zero width; UpdateGfx then raises
        /// fadeScale to 1.
        /// </summary>
        protected void FadeIn(float fadeTime)
        {
            // Shrinks to a small width instead of 0 because UpdateGfx rebuilds XScale from
            // Math.Sign, and a zero scale would lose the facing sign for good.
            for (int i = 0; i < partNum; i++)
                parts[i].XScale *= 0.011f;

            fadeScale = 0;
            fadeStepTime = 1 / fadeTime;
            fadeState = FadeState.Start;
        }
        /// <summary>
        /// Starts shrinking from the current fadeScale, which is 1 unless a fade-in is still
        /// running; UpdateGfx calls Remove once it reaches 0.
        /// </summary>
        protected void FadeAndRemove(float fadeTime)
        {
            fadeStepTime = 1 / fadeTime;
            fadeState = FadeState.End;
        }

        /// <summary>
        /// Forces each part to update with zero time, e.g. right after Init or Flip, without
        /// waiting for the next frame.
        /// </summary>
        protected void UpdatePartsNow()
        {
            for (int i = 0; i < partNum; i++)
                parts[i].Update(0,0);
        }

        /// <summary>
        /// Moves fadeScale by fadeStepTime × deltaTime and writes it into every part's XScale,
        /// keeping each part's own sign.
        /// </summary>
        private void UpdateGfx(float deltaTime)
        {
            if (fadeState == FadeState.End)
            {
                // For example, fadeTime 2 and deltaTime 0.1 lower fadeScale by 0.05 per update, so
                // a fade from 1 ends after 20 updates.
                fadeScale -= fadeStepTime * deltaTime;
                if (fadeScale <= 0)
                {
                    // Zeroing the width before Remove keeps the parts from showing any leftover
                    // scale; state goes back to None so the branch does not run again.
                    for (int i = 0; i < partNum; i++)
                        parts[i].XScale = 0;
                    Remove();
                    fadeState = FadeState.None;
                }
                else
                {
                    // Math.Sign keeps mirrored parts mirrored: XScale -0.8 with fadeScale 0.6
                    // becomes -0.6.
                    for (int i = 0; i < partNum; i++)
                        parts[i].XScale = fadeScale * Math.Sign(parts[i].XScale);
                }
            }
            else if (fadeState == FadeState.Start)
            {
                // Once fadeScale reaches or passes 1, the else branch snaps every part to exactly
                // ±1, so an overshoot is never drawn.
                fadeScale += fadeStepTime * deltaTime;
                if (fadeScale < 1)
                {
                    for (int i = 0; i < partNum; i++)
                        parts[i].XScale = fadeScale * Math.Sign(parts[i].XScale);
                }
                else
                {
                    for (int i = 0; i < partNum; i++)
                        parts[i].XScale = Math.Sign(parts[i].XScale);
                    fadeState = FadeState.None;
                }
            }
        }
        /// <summary>
        /// Removes every part before the entity itself, so no part outlives its ragdoll.
        /// </summary>
        public override void Remove()
        {
            for(int i=0;i<partNum;i++)
            {
                // Collision callbacks are cleared first, so no handler fires for a part that is
                // being removed.
                parts[i].PhysicsBody.ClearOnCollisionEvent();
                parts[i].Remove();
            }
            base.Remove();
        }
    }

}
