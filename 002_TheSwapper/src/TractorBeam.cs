/*
 * Editor-placed rectangular area that drags physics objects and player characters along its long
 * axis. Init builds a static sensor body from the rectangle, and its collision and contact
 * callbacks add entering bodies to capturedEntities. PhysicsUpdate, subscribed to the physics
 * sub-update, pushes each captured body every step and drops those that leave or are removed.
 * Capturing needs both the trigger-driven active flag and the beam activation. Activation comes
 * from a general progress key or from AlwaysActive, and it also starts the particle effect. Remove
 * unhooks the body, the particles and the sub-update.
 */
using System.Collections.Generic;
using System.Reflection;
using AdvanceMath;
using TE;

namespace TheSwapper
{
	[Editable("TractorBeam", Info = "Transfers objects.", EditorImageName = "action_editoricon", Group = "Dynamic:Areas")]
	[Obfuscation(Feature = "properties renaming")]
	[EditorIcon("action_editoricon")]
    public class TractorBeam : Entity, IInitializable, ITriggable, IProgressChangeListener, IDontFlipXOnEditor
    {
        /// <summary>
        /// Tracks one captured entity: the entity used as the dictionary key, the Physicalized
        /// whose body is pushed, and the seconds it has spent in the beam.
        /// </summary>
        private class CapturedEntityInfo
        {
            public readonly Entity capturedEntity;
            public readonly Physicalized capturedEntityPhysicsBody;
            public float timeCaptured;

            public CapturedEntityInfo(Entity capturedEntity, Physicalized capturedEntityBody)
            {
                this.capturedEntity = capturedEntity;
                this.capturedEntityPhysicsBody = capturedEntityBody;
                timeCaptured = 0;
            }
        }

        private const string STR_PROGRESS_KEY_ACTIVATED = "tractorbeamsactivated";
        private GameControllerBaseImpl gameController;
        private bool active;
        private IPhysicsBody body;
        private readonly PhysicsMaterialType material;
        /// <summary>
        /// Kept in a field so that Remove unsubscribes the same delegate instance that Init added.
        /// </summary>
        private readonly PhysicsSubUpdateDelegate physicsUpdateDelegate;
        /// <summary>
        /// Entities to drop are collected here during PhysicsUpdate and removed after the loop,
        /// because the dictionary can't change while it is being enumerated.
        /// </summary>
        private readonly List<Entity> removedEntities = new List<Entity>();
        private readonly Dictionary<Entity, CapturedEntityInfo> capturedEntities = new Dictionary<Entity, CapturedEntityInfo>();
        private Vector2D lineStart;
        private Vector2D lineEnd;
        private OBRect2D bodyObrect;
        private ParticleSystem particles;
        private bool isTractorBeamActivated;

        public TractorBeam()
        {
            physicsUpdateDelegate = PhysicsUpdate;

            active = true;
            // Default beam rectangle of 800 by 400.
            float w = 800;
            float h = 400;

            BoundingShape = new OBRect2D(XPosition, YPosition, w, h, w * .5f, h * .5f, ZPosition, ZAngle);

            isUpdatedAlways = true;

            Speed = 1275;
            // Empty trigger groups mean that entering the beam fires no trigger.
            CharacterEnteredTriggerGroup = "";
            PhysicalizedEnteredTriggerGroup = "";
        }
        
        #region Public Properties

        [Editable("Direction")]
        public bool Direction { get; set; }

        [Editable("Speed")]
        public float Speed { get; set; }

        [Editable("AlwaysActive", DefaultValue = false)]
        public bool AlwaysActive { get; set; }
        
        [Editable("CharacterEnteredTriggerGroup", DefaultValue="")]
        public string CharacterEnteredTriggerGroup { get; set; }

        [Editable("PhysicalizedEnteredTriggerGroup", DefaultValue = "")]
        public string PhysicalizedEnteredTriggerGroup { get; set; }
        #endregion

        public override void Update(float deltaTime, float realDeltaTime)
        {
            if (Globals.inEditor) return;

            if(particles != null) {
                // Particles run only while the beam rectangle is on screen.
                particles.Active = SceneManager.CurrentScene.IsBoundingShapeVisible(bodyObrect);
            }

            base.Update(deltaTime, realDeltaTime);
        }

        public override void EditorUpdate(float deltaTime, float realDeltaTime)
        {
            const float MIN_SIZE = .05f;

            // Keeps each scale at 0.05 or more, so the rectangle can't collapse to zero width or
            // height.
            XScale = System.Math.Max(MIN_SIZE, XScale);
            YScale = System.Math.Max(MIN_SIZE, YScale);

            OBRect2D r = BoundingShape as OBRect2D;

            // lineStart and lineEnd are the midpoints of the left and right edges, which form the
            // centre axis that PhysicsUpdate pulls bodies toward. They are set only here.
            lineStart = (r.UpperLeftCorner + r.LowerLeftCorner) * .5f;
            lineEnd = (r.UpperRightCorner + r.LowerRightCorner) * .5f;
        }

        public override void Remove()
        {
            // Unhooks both collision handlers before the sensor body is removed, then drops the
            // particles and the physics sub-update subscription.
            if (body != null) {
                body.ClearOnCollisionEvent();
                body.ClearOnContactCreatedEvent();
                body.Remove();
            }

            if(particles != null) {
                SceneManager.CurrentScene.ParticleSystemManager.RemoveSystem(particles);
            }

            PhysicsManager.Core.PhysicsSubUpdateNotifier -= physicsUpdateDelegate;
            base.Remove();
        }

        void PhysicsUpdate(float deltaTime)
        {
            var rect = BoundingShape as OBRect2D;

            // A reversed beam carries at the same speed the other way.
            float dirMul = (Direction ? -1f : 1f) * Speed;

            foreach(var obj in capturedEntities)
            {
                Entity entity = obj.Value.capturedEntity;
                Physicalized entityPhys = obj.Value.capturedEntityPhysicsBody;

                if (entityPhys != null) {
                    if (active) {
                        // Time in the beam, clamped to 0..1, ramps the push in over the first
                        // second of capture. At 0.25 seconds the velocity correction and the
                        // centring pull are at a quarter strength.
                        float timeCaptured = obj.Value.timeCaptured;
                        timeCaptured += deltaTime;
                        obj.Value.timeCaptured = timeCaptured;

                        float timeCapturedInterpolator = Matf.ClampToZeroOneRange(timeCaptured);

                        // Target velocity along the beam, rotated by the beam's angle. With Speed
                        // 1275 and ZAngle 0 it is (1275, 0), or (-1275, 0) when Direction is set.
                        Vector2D beamImpulse = new Vector2D(dirMul, 0f).Rotated(-Matf.ToRadians(ZAngle));

                        IPhysicsBody bodyToAffect = entityPhys.PhysicsBody;

                        Vector2D pos = bodyToAffect.Position;
                        // For the spacesuit character, the sampled point is shifted by (0, 10)
                        // rotated to the body's angle before the distance to the axis is measured.
                        if(entity is CharacterControllableSpacesuitNew) {
                            pos += new Vector2D(0f, 10f).Rotated(Matf.ToRadians(bodyToAffect.Angle));
                        }

                        Vector2D clampedPoint = Matf.ClosestPointOnLineInfinite(lineStart, lineEnd, pos);
                        // Pulls toward the nearest point on the infinite centre line, at five
                        // times the offset, scaled by the ramp.
                        Vector2D toCenterVector = 5f * (clampedPoint - pos) * timeCapturedInterpolator;

                        float velocityDot = beamImpulse.Normalized * bodyToAffect.Velocity.Normalized;

                        // A body already moving with the beam keeps most of the target early. With
                        // velocity (1000, 0) and Speed 1275 the difference is 275, giving (1 -
                        // 0.1375) * 1 = 0.8625, which beats a ramp of 0.2.
                        float nonZeroImpulseMul = (1f - (beamImpulse - bodyToAffect.Velocity).Magnitude * .0005f) * velocityDot;

                        beamImpulse *= System.Math.Max(timeCapturedInterpolator, nonZeroImpulseMul);
                        
                        // Steers the body's velocity toward the beam velocity while cancelling the
                        // current gravity, then adds the centring pull.
                        Vector2D impulseToApply = (beamImpulse - bodyToAffect.Velocity - gameController.currentGravityVec) * timeCapturedInterpolator + toCenterVector;

                        float mass = bodyToAffect.Mass;

                        const float MAX_MAGN = 10.5f;

                        // Scaling by mass gives heavy and light bodies the same velocity change,
                        // and the result is then capped at magnitude 10.5 per step.
                        Vector2D impulse = impulseToApply * mass * .005f;
                        if(impulse.Magnitude > MAX_MAGN) {
                            impulse.Magnitude = MAX_MAGN;
                        }

                        bodyToAffect.ApplyLinearImpulse(ref impulse);

                        // Nudges the angular velocity toward 0.5, scaled by the step time.
                        bodyToAffect.ApplyAngularImpulse((.5f - bodyToAffect.AngularVelocity) * deltaTime * .003f);
                    }

                    // Membership is checked even while the beam is inactive. Removed bodies, and
                    // bodies no longer overlapping the rectangle, are queued for release.
                    if (entityPhys.IsRemoved) {
                        removedEntities.Add(obj.Key);
                    } else {
                        CharacterControllableNew ch = entity as CharacterControllableNew;
                        if (ch != null) {
                            // Characters use their precise collision test, while other bodies test
                            // their bounding shape against the beam rectangle.
                            if (!ch.CollidesWithPrecise(rect)) {
                            	removedEntities.Add(obj.Key);
                            }
                        } else {
                            if(!rect.CollidesWith(entityPhys.BoundingShape)) {
                                removedEntities.Add(obj.Key);
                            }
                        }
                    }
                } else {
                    removedEntities.Add(obj.Key);
                }
            }

            if (removedEntities.Count > 0) {
                foreach (Entity removed in removedEntities) {
                    capturedEntities.Remove(removed);

                    CharacterControllableNew asCharacter = removed as CharacterControllableNew;
                    if (asCharacter != null) {
                        // Only characters get an exit callback, matching the OnEnteredTractorBeam
                        // call made at capture.
                        asCharacter.OnExitedTractorBeam();
                    }
                }

                removedEntities.Clear();
            }
        }
        
        private void OnCollision(IPhysicsBody body1, IPhysicsBody body2)
        {
            // Collision events carry no position, so an empty vector is passed to the shared
            // handler.
            OnCollision(new Vector2D(), body1, body2);
        }

        private bool OnCollision(Vector2D pos, IPhysicsBody body1, IPhysicsBody body2)
        {
            // Capturing needs both the trigger-driven active flag and the activation set by
            // ActivateBeam.
            if (!active || !isTractorBeamActivated) return false;

            // The sensor may be either body of the pair; this makes body2 the other one.
            if (ReferenceEquals(body2, body)) {
                body2 = body1;
            }

            Entity ent = body2.ParentEntity;

            CharacterControllableNew ch = ent as CharacterControllableNew;
            if (ch != null) {
                // Characters are captured only through one of their two movement bodies, and only
                // when not already in a tractor beam. MovementBody is the body that gets pushed.
                if(ch.MovementBody != null &&!ch.IsInTractorBeam && (body2 == ch.MovementBody.PhysicsBody || body2 == ch.MovementBody2.PhysicsBody)) {
                    // The ContainsKey check prevents duplicate entries, so the enter trigger fires
                    // once per capture.
                    if (!capturedEntities.ContainsKey(ch)) {
                        CapturedEntityInfo capturedEntityInfo = new CapturedEntityInfo(ch, ch.MovementBody);
                        capturedEntities.Add(ch, capturedEntityInfo);

                        ch.OnEnteredTractorBeam();

                        if (!string.IsNullOrEmpty(CharacterEnteredTriggerGroup)) {
                            TriggerHelper.TriggerTrueOnTriggerGroup(CharacterEnteredTriggerGroup);
                        }
                    }
                }
            } else {
                Physicalized phys = ent as Physicalized;
                if(phys != null && !phys.NotGrabbedByTractorBeams) {
                    if (!capturedEntities.ContainsKey(phys)) {
                        CapturedEntityInfo capturedEntityInfo = new CapturedEntityInfo(phys, phys);
                        capturedEntities.Add(phys, capturedEntityInfo);

                        if (!string.IsNullOrEmpty(PhysicalizedEnteredTriggerGroup)) {
                            if (!(phys is SkeletonRagdollPart)) {
                                // If triggered on ragdoll parts, the trigger group will likely trigger multiple times.
                                TriggerHelper.TriggerTrueOnTriggerGroup(PhysicalizedEnteredTriggerGroup);
                            }
                        }
                    }
                }
            }

            // Every path returns false.
            return false;
        }

        private void ActivateBeam()
        {
            // Particles are created only once; later calls only set the flag.
            if (!isTractorBeamActivated && particles == null) {
                if (bodyObrect == null) {
                    bodyObrect = BoundingShape as OBRect2D;
                }

                ITexture particleLette = GraphicsManager.GetTexture("particle_tractorbeam");
                ITexture particleBlurred = GraphicsManager.GetTexture("particle_tractorbeam_blurred");

                ParticleSystemSettings setting = ParticleSystemSettingsFactory.TractorBeam(0.00043478262f,
                                                                                           bodyObrect,
                                                                                           50f,
                                                                                           Speed,
                                                                                           particleLette, particleBlurred);

                particles = SceneManager.CurrentScene.ParticleSystemManager.CreateSystem(setting);
            }

            isTractorBeamActivated = true;
        }

        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            gameController = (GameControllerBaseImpl)gameControllerThatInitializes;
            bodyObrect = BoundingShape as OBRect2D;
            // Builds a static kinematic sensor polygon from the rectangle's four corners in
            // collision group 4, and it reports overlaps through the two callbacks.
            body = PhysicsManager.Core.CreateBody2D(new[] { bodyObrect.UpperLeftCorner, bodyObrect.UpperRightCorner,
                bodyObrect.LowerRightCorner, bodyObrect.LowerLeftCorner },
                1, PhysicsCollisionGroup.Group4);

            body.IsStatic = true;
            body.BodyType = PhysicsBodyType.KinematicBody;
            body.IsSensor = true;
            body.AddOnCollisionEvent(OnCollision);
            body.AddOnContactCreatedEvent(OnCollision);

            // From here PhysicsUpdate runs on each physics sub-update until Remove unsubscribes
            // it.
            PhysicsManager.Core.PhysicsSubUpdateNotifier += physicsUpdateDelegate;

            // Starts activated if the general activation key is already stored or AlwaysActive is
            // set; otherwise OnProgressChanged activates it later.
            if (ProfileManager.CurrentProfile.IsGeneralProgressKeyAvailable(STR_PROGRESS_KEY_ACTIVATED) ||
                AlwaysActive) {
                ActivateBeam();
            }
        }

        #region Implementation of ITriggable

        [Editable("TriggableGroupName")]
        public string TriggableGroupName { get; set; }
        
        public void OnTriggerTrue()
        {
            active = true;
        }
        
        public void OnTriggerFalse()
        {
            // Turning the beam off stops pushing and new captures, but captured entities stay
            // listed until they leave or are removed.
            active = false;
        }

        public void OnTriggerTrue(TriggerMessage msg) { }

        public void OnTriggerFalse(TriggerMessage msg) { }
        #endregion

        public void OnProgressChanged(ProgressKeyEvent changeEvent)
        {
            // Change events carry the full key with the general-key header, unlike the unprefixed
            // name passed to IsGeneralProgressKeyAvailable in Init.
            if (changeEvent.Existed && string.Equals(changeEvent.Key, Profile.progressKeyHeaderGeneral + STR_PROGRESS_KEY_ACTIVATED)) {
                ActivateBeam();
            }
        }

        public void OnFlipXScale()
        {
            // Flipping in the editor turns the beam half round, which reverses its push direction.
            this.ZAngle += 180;
        }

        [System.ComponentModel.Browsable(false)]
        public bool IsXPosFlipped {
            get { return true; }
        }
    }
}
