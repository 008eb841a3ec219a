/*
 * Swapper projectile that moves in small fixed time steps inside the scene's shadow-layer-colour
 * notification rather than in Update. Each step checks the shadow layer colour at its centre, and
 * the bullet stops if SwapperDevice rejects that colour. Otherwise it probes three points for
 * physics bodies. Hitting an eligible character swaps that character with the shooter, hitting a
 * wall ends the bullet, and anything else is flown through. Bullets given a non-negative travel
 * distance never hit anything and vanish past it. Every bullet is removed once its own time passes
 * 0.15 s.
 */
using TE;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using TE.Graphics;
using TE.Physics;
using TE.GameStates;
using TE.GameControllers;
using TE.Modules;
using TE.ShaderObjects;
using TE.Interfaces;
using TE.TrueInputManager;
using TE.Modules.DataSaving;
using AdvanceMath;
using TE.SpecialCharacters;
using TE.Collectibles;
using TE.MathStuff;
using TE.Sounds;
using TE.VisualEffects.Post;

using Color = TE.ColorF;
using Math = System.Math;

namespace TheSwapper
{
    public class SwapperBullet : SelfIlluminatingParticle
    {
        const float TIME_ALIVE_MAX = 5f;

        /// <summary>
        /// Kept because ZPosition is overwritten with a huge value for rendering; the hit effect
        /// uses this original depth.
        /// </summary>
        readonly float renderZ;
        /// <summary>
        /// Velocity along the direction in degrees, rotated by its negative: velocity 3000 at 90
        /// gives (0, -3000).
        /// </summary>
        readonly Vector2D velocityVec;
        readonly float direction;
        readonly float distortionSpawnInterval = 1f / 270f;

        /// <summary>
        /// Held so that the same delegate added to the notifier can be removed again in Remove.
        /// </summary>
        readonly NowShadowLayerColorsCanBeAskedDelegate shadowLayerUpdateDelegate;

        float timeAlive;
        bool collidedWithCheckpointLight;
        CheckpointLight collidedCheckpointLight;
        /// <summary>
        /// Negative means a real bullet; zero or more makes it a fake that ignores collisions.
        /// </summary>
        readonly float fakeBulletTravelDistance;
        readonly ICharacterControllable creator;

        float distortionDelay;

        readonly SwapperBulletLightTrail lightTrail;
        /// <summary>
        /// Start point for the travelled distance, which sizes the light trail and ends fake
        /// bullets.
        /// </summary>
        readonly Vector2D startPosition;

        /// <summary>Instantiates a new instance of SwapperBullet.</summary>
        public SwapperBullet(ICharacterControllable creator, Vector3D position, float direction, float velocity)
            : this(creator, position, direction, velocity, -1) // -1 = not set,
                                                               // disables the "fake" bullet logic that causes the bullet to disappear after a certain distance
        { }

        /// <summary>Instantiates a new instance of SwapperBullet.</summary>
        public SwapperBullet(ICharacterControllable creator, Vector3D position, float direction, float velocity, float fakeBulletTravelDistance)
            : base(GraphicsManager.GetTexture("swapper_bullet"), position, new Vector2D(2.5f, 2.0f), direction) 
        {
            this.renderZ = position.Z;
            this.creator = creator;
            this.fakeBulletTravelDistance = fakeBulletTravelDistance;

            velocityVec = new Vector2D(velocity, 0.0f);
            velocityVec.Rotate(-direction.ToRadians());
            this.direction = direction;

            startPosition = position.ToVector2D();

            lightTrail = new SwapperBulletLightTrail(position, direction);

            shadowLayerUpdateDelegate = GetColorUpdate;
            // All movement and collision happen when the scene raises this notifier; each raise
            // runs GetColorUpdate until Remove unsubscribes.
            SceneManager.CurrentScene.ShadowLayerColorsCanBeAskedNotifier += shadowLayerUpdateDelegate;

            this.isTransparent = true;
            this.ZPosition = 999999; // make it renders over *almost* any other thing on the game

            // With hitscan on, a 4500-unit ray along the firing direction is cast once at spawn
            // and fires the first body's hitscan trigger group. The bullet itself still flies and
            // collides as usual.
            if (ScriptFunctions.GameController.HitScanSwapperEnabled)
            {
                Vector2D hitPoint;
                Vector2D hitNormal;
                Vector2D hitScanRay = new Vector2D(4500f, 0f);
                hitScanRay.Rotate((-direction).ToRadians());

                PhysicsCollisionGroup cgroup = (PhysicsCollisionGroup.Default | PhysicsCollisionGroup.Character | PhysicsCollisionGroup.NPC | PhysicsCollisionGroup.DynamicGround);
                IPhysicsBody hitBody = PhysicsManager.Core.CheckForRayCollisions(position.ToVector2D(), position.ToVector2D() + hitScanRay,
                    cgroup, null, out hitPoint, out hitNormal);
                if (hitBody != null)
                {
                    ISwapperBulletCollidable collidable = hitBody.ParentEntity as ISwapperBulletCollidable;
                    if (collidable != null && !string.IsNullOrEmpty(collidable.TriggerGroupTriggeredOnSwapperHitscanCollision))
                        TriggerHelper.TriggerTrueOnTriggerGroup(collidable.TriggerGroupTriggeredOnSwapperHitscanCollision);
                }
            }

            if (PrivateConfig.TestDataCollectionEnabled)
            {
                new TestDataPosition(position.ToVector2D(), ScriptFunctions.GameController.CurrentLevelName,
                    TestDataPositionType.SwapperUsedFromPosition);
            }
        }

        void GetColorUpdate(float deltaTime, float realDeltatime)
        {
            const float MAX_TIME_STEP = 1 / 1500f;
            const float DISTORTION_INTERVAL = 1f / 120f;

            // Frame time is capped at 0.5 s. Below 1e-4 s, a tenth of the real frame time is used
            // instead, so the bullet keeps moving when game time nearly stops.
            deltaTime = Math.Min(0.5f, deltaTime);

            float travelDistance = 0;

            if (deltaTime < 1e-4)
                deltaTime = realDeltatime * 0.1f;

            // Steps are at most 1/1500 s, so a 1/60 s frame runs 25 of them. The loop ends when
            // the time is used up, when a hit zeroes deltaTime, or once the bullet is removed.
            while (deltaTime > 0f && !IsRemoved)
            {
                float dt = deltaTime > MAX_TIME_STEP ? MAX_TIME_STEP : deltaTime;

                timeAlive += dt;
                distortionDelay += dt;

                // A distorter spawns every 1/120 s of bullet time, with leftover time carried
                // between steps.
                if (distortionDelay > DISTORTION_INTERVAL)
                {
                    distortionDelay -= DISTORTION_INTERVAL;
                    new SwapperBulletDistorter(new Vector3D(XPosition, YPosition, 0), direction);
                }

                // Besides the centre, points 20 units ahead and behind along ZAngle are probed;
                // the first body found in the order centre, ahead, back is used.
                Vector2D posCheck = new Vector2D(20, 0);
                posCheck.Rotate(ZAngle.ToRadians());

                Vector2D center = Position.ToVector2D();
                Vector2D foward = center + posCheck;
                Vector2D back = center - posCheck;

                Color color = GameStateController.GetShadowLayerColorAtPoint(center);
                // A colour rejected by SwapperDevice goes to the else branch below, which stops
                // the bullet as blocked.
                if (SwapperDevice.IsColorOKForSwapperBullet(color))
                {
                    // ONLY NORMAL SHADOW LAYER BULLETS CAN BE COLLIDED
                    PhysicsCollisionGroup cgroup = (PhysicsCollisionGroup.Default | PhysicsCollisionGroup.Character | PhysicsCollisionGroup.NPC | PhysicsCollisionGroup.DynamicGround);
                    IPhysicsBody spb = PhysicsManager.Core.CheckForCollisions(center, cgroup);
                    if (spb == null)
                        spb = PhysicsManager.Core.CheckForCollisions(foward, cgroup);
                    if (spb == null)
                        spb = PhysicsManager.Core.CheckForCollisions(back, cgroup);

                    // Fake bullets drop any body found and skip the checkpoint light scan.
                    if (fakeBulletTravelDistance >= 0)
                        spb = null; // "fake" bullets don't hit anything
                    else if (!collidedWithCheckpointLight)
                    {
                        // light list is sorted by priority, the checkpoint light has same priority
                        // as other lights (sad :(()
                        // so gotta iterate thru all lights
                        var lightList = SceneManager.CurrentScene.GetLightList();
                        // Every CheckpointLight in the scene is tested, and if several contain the
                        // position, the last one in the list is remembered. Once flagged, no
                        // further scans run. The flag only matters if the bullet later hits a
                        // character.
                        var count = lightList.Count;
                        for (int i = 0; i < count; i++)
                        {
                            CheckpointLight checkpointLight = lightList[i] as CheckpointLight;
                            if (checkpointLight != null)
                            {
                                if (checkpointLight.LightCollidesWith(Position.ToVector2D(), true))
                                {
                                    collidedCheckpointLight = checkpointLight;
                                    collidedWithCheckpointLight = true;
                                }
                            }
                        }
                    }

                    if (spb == null) // no collision with anything? okay just move forward
                    {
                        // Free movement; travelDistance is the straight-line distance from
                        // startPosition, which also ends fake bullets.
                        Position += velocityVec * dt;
                        // update the light to the point of collision or so...
                        travelDistance = (startPosition - Position.ToVector2D()).Magnitude;

                        // "fake" bullet logic... disappears after x unit travel distance
                        if ((fakeBulletTravelDistance >= 0 && travelDistance > fakeBulletTravelDistance))
                        {
                            Remove();
                            deltaTime = 0f; // to break outer loop
                        }
                    }
                    else
                    {
                        ICharacterControllable character = spb.ParentEntity as ICharacterControllable;

                        if (character != null)
                        {
                            // Only a different, living, non-disappearing character that is not
                            // marked immune is swapped; the bullet flies through the shooter and
                            // any other character.
                            if (!ReferenceEquals(character, creator)
                                && creator.IsAlive
                                && character.IsAlive
                                && !creator.IsDisappearing
                                && !character.IsDisappearing
                                && !character.IsNotCollidedBySwapperShots)
                            {
                                // Zeroing deltaTime ends the loop after this step, and
                                // OnCharacterCollision removes the bullet.
                                deltaTime = 0f;

                                ISwapperBulletCollidable collidable = spb.ParentEntity as ISwapperBulletCollidable;
                                if (collidable != null && !string.IsNullOrEmpty(collidable.TriggerGroupTriggeredOnSwapperCollision))
                                    TriggerHelper.TriggerTrueOnTriggerGroup(collidable.TriggerGroupTriggeredOnSwapperCollision);

                                if (PrivateConfig.TestDataCollectionEnabled)
                                {
                                    Vector2D pos = position.ToVector2D();
                                    string level = ScriptFunctions.GameController.CurrentLevelName;
                                    new TestDataPosition(pos, level, TestDataPositionType.EnemyKilledBySwapperFromPosition);
                                }

                                OnCharacterCollision((ICharacterControllable)spb.ParentEntity);
                            }
                            else
                            {
                                Position += velocityVec * dt;
                            }
                        }
                        else
                        {
                            // Only Ground, Default, or BlackWall bodies owned by a
                            // BlackWallPolygon stop the bullet; other bodies, such as dynamic
                            // ground, are passed through.
                            bool isWall = spb.CollisionGroup == PhysicsCollisionGroup.Ground
                                || spb.CollisionGroup == PhysicsCollisionGroup.Default
                                || (spb.CollisionGroup == PhysicsCollisionGroup.BlackWall && spb.ParentEntity is BlackWallPolygon);

                            if (!isWall)
                            {
                                Position += velocityVec * dt;
                            }
                            else
                            {
                                // On a wall hit: effect and sound, the wall's trigger group if it
                                // has one, then removal and an immediate break.
                                CreateCollisionFx();
                                SoundManager.PlaySound(Program.Assets.sndSwapperHitWall, new Vector3D(XPosition, YPosition, 0), 0.04f, 0.04f);

                                ISwapperBulletCollidable collidable = spb.ParentEntity as ISwapperBulletCollidable;
                                if (collidable != null && !string.IsNullOrEmpty(collidable.TriggerGroupTriggeredOnSwapperCollision))
                                    TriggerHelper.TriggerTrueOnTriggerGroup(collidable.TriggerGroupTriggeredOnSwapperCollision);

                                if (PrivateConfig.TestDataCollectionEnabled)
                                {
                                    new TestDataPosition(position.ToVector2D(), ScriptFunctions.GameController.CurrentLevelName,
                                        TestDataPositionType.SwapperHitWallFromPosition);
                                }

                                deltaTime = 0f;
                                Remove();

                                break;
                            }
                        }
                    }
                }
                else
                {
                    // the bullet can't travel through this shadow layer color
                    CreateCollisionFx();
                    // Blocked by colour: the same effect and removal as a wall, but no trigger
                    // group fires.
                    SoundManager.PlaySound(Program.Assets.sndSwapperHitWall, Position, 0.04f, 0.04f);

                    if (PrivateConfig.TestDataCollectionEnabled)
                    {
                        new TestDataPosition(position.ToVector2D(), ScriptFunctions.GameController.CurrentLevelName,
                            TestDataPositionType.SwapperBlockedByLightFromPosition);
                    }

                    deltaTime = 0f;
                    Remove();

                    break;
                }

                deltaTime -= dt;
            }

            // update the light to the point of collision or so...
            lightTrail.Radius = travelDistance;
                
            // destroy after a short while if the bullet hasn't hit anything
            if (timeAlive > 0.15f)
            {
                // Bullet time over 0.15 s ends the bullet even without a hit; at 3000 units per
                // second that limits its reach to about 450 units.
                Remove();
            }
        }

        /// <summary>
        /// The effect sits 4 units back along the flight direction at renderZ; moving along +X from
        /// (100, 0), it appears at (96, 0).
        /// </summary>
        void CreateCollisionFx()
        {
            // place fx a bit to the back of hit direction -
            // otherwise it gets culled off
            Vector2D temp = velocityVec.Normalized;
            temp.Magnitude = 4;
            new SwapperBulletHit(new Vector3D(XPosition, YPosition, renderZ) - temp);
        }

        /// <summary>
        /// The IsRemoved guard stops a second swap. After positions are swapped and the bullet
        /// removed, a checkpoint light crossed on the way is saved and triggered. The shooter then
        /// dies or fades out, depending on CheckPointLightKills.
        /// </summary>
        void OnCharacterCollision(ICharacterControllable characterCollided)
        {
            if (!IsRemoved)
            {
                CreateCollisionFx();
                SoundManager.PlaySound(Program.Assets.sndSwapperHitCharacter, Position, 0.04f, 0.04f); // hit enemy
                characterCollided.SwapPositionWithCharacter(creator);
                Remove();

                if (collidedWithCheckpointLight)
                {
                    collidedCheckpointLight.Save();
                    collidedCheckpointLight.OnCollideWithPlayer();

                    if (CheckpointLight.CheckPointLightKills)
                    {
                        creator.Die();
                    }
                    else
                    {
                        creator.FadeOutAndRemove();
                    }
                }
            }
        }

        public override void Remove()
        {
            // Repeated calls return here, so the delegate is unsubscribed and base.Remove runs
            // only once.
            if (IsRemoved)
                return;

            // remove shadow layer update notification for removed bullet
            SceneManager.CurrentScene.ShadowLayerColorsCanBeAskedNotifier -= shadowLayerUpdateDelegate;

            base.Remove();
        }
    }
}
