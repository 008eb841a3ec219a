/*
 * A polygonal wall body slides along a straight line between its start position and an open
 * offset. It is driven by a motorized prismatic joint to a static helper body. Triggers, fades and
 * a progress key only choose a direction by setting fadeState. Update, or for walls attached to a
 * moving transform a physics sub-step handler, turns that state into motor speed. Init creates the
 * helper body and joint, so nothing moves before it runs; Remove disposes the helper and drops the
 * sub-step subscription. If the listened progress key already exists at Init, the wall is snapped
 * to one end and its position pinned until a fade starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using TE;
using TE.Graphics;
using TE.MathsHelpers;
using AdvanceMath;

using AdvanceMath.Geometry2D;
using Color = TE.ColorF;
using TE.Physics;

namespace TheSwapper
{
    [Editable("BlackWallPolygonMoving",
        EditorImageName = "door_editoricon",
        Group = "Physicalized")]
    [EditorIcon("door_editoricon")]
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    public class BlackWallPolygonMoving : BlackWallPolygon, IInitializable, ITriggable, IFadeable,
        IProgressChangeListener, ITransformationAttachable
    {
        public BlackWallPolygonMoving()
            : base()
        {
            // With the default offset of 512 on X and 0 on Y, the wall travels 512 units along +X
            // when opening.
            OpenOffsetX = 512;
            MovementSpeed = 100;
            MaxMovementForce = 1000;
            isUpdatedAlways = true;

            // FadingOut drives the motor negative, towards the start position, so by default
            // FadeOut closes the wall back to where it was placed.
            FinalFadeState = FadeState.FadingOut;
            ProgressKeyFadeTime = 1;

            this.RenderMoment = RenderMoment.PhysicsSubUpdate;
        }

        #region Properties headers

        [Editable("IsOpenedOnLevelStart", DefaultValue = false)]
        [Category("Movement")]
        public bool IsOpenedOnLevelStart { get; set; }
        [Editable("CollidesWithWalls", DefaultValue = true)]
        [Category("Movement")]
        public bool CollidesWithWalls { get; set; }

        [Editable("OpenOffsetX", DefaultValue = 512)]
        [Category("Movement")]
        public float OpenOffsetX { get; set; }
        [Editable("OpenOffsetY", DefaultValue = 0)]
        [Category("Movement")]
        public float OpenOffsetY { get; set; }

        [Editable("MovementSpeed", DefaultValue = 100)]
        [Category("Movement")]
        public float MovementSpeed { get; set; }
        [Editable("MaxMovementForce", DefaultValue = 1000)]
        [Category("Movement")]
        public float MaxMovementForce { get; set; }

        [Editable("FinalFadeState", DefaultValue = FadeState.FadingOut)]
        [Category("Movement")]
        public FadeState FinalFadeState { get; set; }
        [Editable("PreciseMovement", DefaultValue = false)]
        [Category("Movement")]
        public bool PreciseMovement { get; set; }

        [Editable("ProgressKey", DefaultValue = null)]
        [Category("Movement")]
        [Description("The rectangle reacts to changes in the availability of this progress key.")]
        public string ListenedProgressKey { get; set; }

        [Editable("ProgressKeyFadeTime", DefaultValue = 1f)]
        [Category("Movement")]
        [Description("The the it takes for the rectangle to change it's state when ListenedProgressKey is added.")]
        public float ProgressKeyFadeTime { get; set; }

        [Editable("CosineInterpolateAcceleration", DefaultValue = false)]
        [Category("Movement")]
        public float CosineInterpolateAcceleration { get; set; }

        #endregion

        float fadeIntensity;
        /// <summary>
        /// Starts as FadedOut, which Update treats as "leave the motor alone". FadedOut is also the
        /// state set after PreciseMovement stops the wall at an end.
        /// </summary>
        FadeState fadeState = FadeState.FadedOut;
        /// <summary>
        /// joint and helperBody are created in Init and stay null until then.
        /// </summary>
        IPrismaticJoint joint;
        IPhysicsBody helperBody;

        readonly bool isOpenedOnLevelStart;

        #region Hacked position - fadable ob rectangle

        /// <summary>
        /// hasStartedFading makes triggers ignored once a fade or a progress-key snap has happened.
        /// useHackedPos makes the entity show hackedPos instead of following the body.
        /// </summary>
        bool hasStartedFading;
        bool useHackedPos;
        Vector3D hackedPos;

        #endregion

        /// <summary>
        /// Length of the open offset vector, used as the joint's upper limit. For example, (512, 0)
        /// gives 512 and (300, 400) gives 500.
        /// </summary>
        private float openOffsetLength;
        GameControllerBaseImpl gameController;

        public override void Update(float deltaTime, float realDeltaTime)
        {
            // Attached walls are driven by OnPhysicsSubUpdate instead. Nothing is driven before
            // Init has set gameController.
            if (attachmentHandler == null && gameController != null)
            {
                if (MovementSpeed > 0 &&
                    joint != null)
                {
                    if (fadeState == FadeState.FadingIn)
                    {
                        joint.MotorSpeed = MovementSpeed;
                        
                        // With PreciseMovement, the motor stops within 4 units of the end it is
                        // heading to. For example, with length 512 opening stops once the
                        // translation exceeds 508, and closing stops below 4.
                        if (PreciseMovement && joint.JointTranslation > openOffsetLength - 4)
                        {
                            joint.MotorSpeed = 0;
                            // Setting FadedOut after stopping means Update no longer sets the
                            // motor, until a trigger or fade picks a direction again.
                            fadeState = FadeState.FadedOut;
                        }
                    }
                    else if (fadeState == FadeState.FadingOut)
                    {
                        joint.MotorSpeed = -MovementSpeed;

                        if (PreciseMovement && joint.JointTranslation < 4)
                        {
                            joint.MotorSpeed = 0;
                            fadeState = FadeState.FadedOut;
                        }
                    }
                }
            }
            if (body != null)
            {
                body.UpdateInterpolatedTransformation();
            }

            // A pinned position takes priority over the body's position.
            if (useHackedPos)
            {
                this.Position = hackedPos;
            }
            else if (body != null && attachmentHandler == null)
            {
                // Attached walls are not repositioned from the body here.
                Position = body.Position.ToVector3D(ZPosition);
            }
        }

        public override void Draw()
        {
            #region Debug rendering joint

            // The override only draws the body outline in green when debug rendering is on; the
            // polygon itself is not drawn here.
            if (body != null &&
                PrivateConfig.DebugRenderEnabled)
            {
                body.DebugRender(ColorF.Green);
            }
            #endregion
        }

        public override void Remove()
        {
            if (helperBody != null)
            {
                helperBody.Remove();
            }
            // The sub-step handler is only subscribed once GetAttachmentHandler has created a
            // handler, so it is only unsubscribed in that case.
            if (attachmentHandler != null)
            {
                TE.PhysicsManager.Core.PhysicsSubUpdateNotifier -= OnPhysicsSubUpdate;
            }

            base.Remove();
        }

        void OnPhysicsSubUpdate(float deltaTime)
        {
            // Attached to rotateable moving platforms
            if(attachmentHandler != null && 
                body != null)
            {
                // Only the absolute vertical distance between the entity and the body matters. For
                // example, a gap of 2 with deltaTime 0.01 gives motor speed 2 × 0.01 × 1000 = 20,
                // negated when closing.
                var localPos = position - body.Position;
                localPos.Y = System.Math.Abs(localPos.Y);
                if (fadeState == FadeState.FadingIn)
                {
                    joint.MotorSpeed = localPos.Y * deltaTime * 1000;

                }
                else if (fadeState == FadeState.FadingOut)
                {
                    joint.MotorSpeed = -localPos.Y * deltaTime * 1000;
                }
            }
        }

        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            if (IsRemoved)
            {
                return;
            }

            this.gameController =
                (GameControllerBaseImpl)gameControllerThatInitializes;
            if (IsOpenedOnLevelStart)
            {
                fadeIntensity = 1;
            }

            // The body's position is read before any snapping, so the helper anchor sits at the
            // wall's start position. Joint translation 0 is therefore the start, and
            // openOffsetLength is the fully open position.
            Vector2D bodyPosition = Position.ToVector2D();
            // The body takes the entity's rotation and becomes kinematic, so it moves only under
            // the joint's motor.
            body.Angle = this.ZAngle;
            body.IsStatic = false;

            body.BodyType = PhysicsBodyType.Kinematic;

            // The joint axis is the unit vector of the offset, and the travel distance is its
            // length. For example, (300, 400) gives axis (0.6, 0.8) and length 500.
            Vector2D jointLocalB = new Vector2D(OpenOffsetX, OpenOffsetY);
            openOffsetLength = jointLocalB.Magnitude;

            // Creating a helper body that will have a joint to the object
            helperBody = TE.PhysicsManager.Core.CreateBody2DCircle(1, 1,
                PhysicsCollisionGroup.None);
            helperBody.IsStatic = true;
            helperBody.Position = bodyPosition;

            joint = TE.PhysicsManager.JointFactory.PrismaticJoint(
                helperBody, body, Vector2D.Zero, jointLocalB.Normalized);

            // The motor supplies the movement, and the limits keep the translation between the
            // start and the open offset.
            joint.MotorEnabled = true;
            joint.LimitEnabled = true;

            // The motor's force is capped at MaxMovementForce, so a load it cannot overcome stalls
            // the wall.
            joint.MaxMotorForce = MaxMovementForce;

            // The wall travels between its start point and the open offset.
            joint.LowerLimit = 0;
            joint.UpperLimit = openOffsetLength;

            if (!CollidesWithWalls)
            {
                // A fixed negative collision group replaces the body's group when
                // CollidesWithWalls is off.
                body.CollidesWithGroup = (short)(-10);
            }

            // Without an authored shape, a 3 by 3 square centred on the entity is used.
            if (ShapePolyOrig == null)
            {
                ShapePolyOrig = new Vector2D[]
                {
                    new Vector2D(-1.5f, -1.5f),
                    new Vector2D(1.5f, -1.5f),
                    new Vector2D(1.5f, 1.5f),
                    new Vector2D(-1.5f, 1.5f),
                };
            }

            // The limits are narrowed to a 3-unit band at the end matching FinalFadeState. The
            // body is placed there and the entity is pinned to that spot. For example, with length
            // 512 and a final state other than FadingOut, the band is 509 to 512 and the position
            // becomes start + offset. FadeIn or FadeOut later restore the full limits and clear
            // the pinning.
            if (!string.IsNullOrEmpty(ListenedProgressKey) &&
                ProfileManager.CurrentProfile.IsProgressKeyAvailable(ListenedProgressKey) &&
                !hasStartedFading)
            {
                Vector3D pos = Position;
                if (FinalFadeState != FadeState.FadingOut)
                {
                    joint.LowerLimit = openOffsetLength - 3;
                    joint.UpperLimit = openOffsetLength;

                    // The joint axis is the unrotated open offset, so the snapped position is the
                    // start plus that offset.
                    pos += new Vector2D(OpenOffsetX, OpenOffsetY);
                }
                else
                {
                    joint.LowerLimit = 0;
                    joint.UpperLimit = 3;
                }

                body.Position = pos.ToVector2D();

                hackedPos = pos;
                useHackedPos = true;
                hasStartedFading = true;
            }
        }

        #region ITriggable Members

        [Editable("TriggerGroupName")]
        public string TriggableGroupName { get; set; }

        public void OnTriggerTrue()
        {
            // Triggers only act before any fade or snap has started.
            if (!hasStartedFading)
            {
                fadeState = FadeState.FadingIn;
            }
        }

        public void OnTriggerFalse()
        {
            if (!hasStartedFading)
            {
                fadeState = FadeState.FadingOut;
            }
        }

        public void OnTriggerTrue(TriggerMessage msg)
        {

        }

        public void OnTriggerFalse(TriggerMessage msg)
        {

        }

        #endregion

        #region IFadeable Members

        /// <summary>
        /// Moves towards FinalFadeState at a speed of 1 / fadeTime, with the time floored at
        /// 0.00001. For example, 0.5 gives speed 2 and 0 gives 100000. It also restores the full
        /// travel limits and releases any pinned position.
        /// </summary>
        public void FadeOut(float fadeTime)
        {
            hasStartedFading = true;
            fadeState = FinalFadeState;
            MovementSpeed = 1 / System.Math.Max(0.00001f, fadeTime);
            useHackedPos = false;
            if (joint != null)
            {
                joint.LowerLimit = 0;
                joint.UpperLimit = openOffsetLength;
            }
        }

        /// <summary>
        /// Moves the opposite way to FadeOut: FadingOut when FinalFadeState is FadingIn, and
        /// FadingIn for any other final state. Speed, limits and pinning are handled as in FadeOut.
        /// </summary>
        public void FadeIn(float fadeTime)
        {
            hasStartedFading = true;
            fadeState = FinalFadeState == FadeState.FadingIn ?
                   FadeState.FadingOut : FadeState.FadingIn;

            MovementSpeed = 1 / System.Math.Max(0.00001f, fadeTime);
            useHackedPos = false;
            if (joint != null)
            {
                joint.LowerLimit = 0;
                joint.UpperLimit = openOffsetLength;
            }
        }

        #endregion

        public void OnProgressChanged(ProgressKeyEvent changeEvent)
        {
            // The event only acts when Existed is set and the key equals ListenedProgressKey. A
            // null listened key only matches a null event key.
            if (changeEvent.Existed &&
                string.Equals(changeEvent.Key, this.ListenedProgressKey))
            {
                // The fade time passed is 1 / ProgressKeyFadeTime, and FadeOut inverts it again,
                // so the resulting speed is about ProgressKeyFadeTime. For example, 2 gives speed
                // 2. This call does not check hasStartedFading.
                FadeOut(1 / System.Math.Max(0.00001f, this.ProgressKeyFadeTime));
            }
        }

        #region transform attachment
        TransformationAttachmentHandler attachmentHandler;


        /// <summary>
        /// Creates the handler lazily and subscribes to physics sub-steps only on that first call.
        /// After that, Update no longer drives the motor or copies the body position.
        /// </summary>
        public TransformationAttachmentHandler GetAttachmentHandler()
        {
            if (attachmentHandler == null)
            {
                attachmentHandler = new TransformationAttachmentHandler(this);
                TE.PhysicsManager.Core.PhysicsSubUpdateNotifier += OnPhysicsSubUpdate;
            }

            return attachmentHandler;
        }
        #endregion
    }
}
