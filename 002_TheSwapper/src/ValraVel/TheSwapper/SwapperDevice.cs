/*
 * Drives a handheld swapper device that can shoot bullets, preview and spawn clones, pull
 * characters with an implosion, and lie in the world waiting to be picked up. Each Update picks
 * the muzzle point either from the physics body or from a pose blended toward an
 * inverse-kinematics target. While the player owns the device, Update publishes bullet-preview
 * positions and blend factors to the singleplayer game controller. The trigger handlers are called
 * between updates and set the flags and interpolators that the next Update reads back, decays or
 * clears. Pickup replaces this instance with a fresh owned one and fires any registered
 * triggables; progress-key events unlock swapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValraVel.TrueEngine;
using ValraVel.TrueEngine.Audio;
using ValraVel.TrueEngine.Entities;
using ValraVel.TrueEngine.Mathematics;
using AdvanceMath;
using ValraVel.TrueEngine.Physics;
using ValraVel.TrueEngine.Scripting;

namespace ValraVel.TheSwapper
{ 
    /// <summary>
    /// The constructor casts the controller to GameControllerSingleplayer, so a controller of any
    /// other type throws at construction.
    /// </summary>
    public class SwapperDevice : PhysicalizedTextured, IProgressChangeListener, ITrigger, IScriptItem
    {
        readonly GameControllerSingleplayer gameController;
        /// <summary>
        /// Seconds since the last successful shot, compared against timeToShootMax in
        /// OnShootTriggerPress.
        /// </summary>
        float timeToShoot;

        /// <summary>
        /// Starts at 0.5 and only serves to seed timeToShoot; the constructor then lowers it to
        /// 0.02, so the first shot is allowed right away (0.5 &gt; 0.02).
        /// </summary>
        private readonly float timeToShootMax = 0.5f;

        bool isCollectible;
        bool isSwappingUnlocked;
        private readonly ICharacterControllable owner;
        /// <summary>
        /// Muzzle offset in the body's local space; the IK branch of Update replaces it with (50,
        /// 0), and later physics frames and OnForceTriggerPress keep using that value.
        /// </summary>
        AdvanceMath.Vector2D shootingPosition = new AdvanceMath.Vector2D(64, 0);
        bool isForceTriggerPressed = false;
        public bool isOwnedByPlayer = false;

        /// <summary>
        /// Both held interpolators rise while the spawn trigger is held and decay in Update; they
        /// are published to the controller as bulletSyncOffset2 and bulletSyncOffset.
        /// </summary>
        float heldAction1Interpolator;
        float heldAction2Interpolator;

        /// <summary>
        /// Time since the last clone spawn, clamped at 10; a clone needs more than 0.1 of it.
        /// </summary>
        float holdingCounterShooting = 0;

        /// <summary>
        /// Set by OnSpawnTriggerPress and cleared by the next Update. This lets Update know whether
        /// the trigger was held since the previous frame.
        /// </summary>
        bool spawnedCloneOnAction1 = false;

        private readonly float spawnDistance = 80;

        /// <summary>
        /// isHolding2WayTrigger has the same one-frame handshake as spawnedCloneOnAction1;
        /// intTrigger2WayLast keeps the value it had when the spawn trigger was last pressed.
        /// </summary>
        bool isHolding2WayTrigger = false;
        bool intTrigger2WayLast = false;

        /// <summary>
        /// Shift applied to the clone spawn point so that a preview end that lands inside geometry
        /// is pushed out to its surface; zero when no shift fits.
        /// </summary>
        AdvanceMath.Vector2D cloneSpawnManualOffset;

        float HeldTrigger2WayInterpolator = 0;

        /// <summary>
        /// Pairs of preview end points: the first of each pair is the unshifted or ray-clipped end,
        /// and the _2 form includes cloneSpawnManualOffset. Update cosine-blends between them.
        /// </summary>
        AdvanceMath.Vector2D bulletStart1;
        AdvanceMath.Vector2D bulletStart2;
        AdvanceMath.Vector2D bulletStart1_2;
        AdvanceMath.Vector2D bulletStart2_2;

        /// <summary>
        /// World position of the muzzle, recomputed at the start of every Update and used by
        /// shooting, collision checks and the light.
        /// </summary>
        AdvanceMath.Vector2D bulletStart;

        readonly ValraVel.TrueEngine.Entities.Light lightEntity;

        /// <summary>
        /// Pose target set from outside; PhysicsVsIKInterpolation 0 uses the physics body only, and
        /// 1 uses the IK pose only. For example, 0.5 renders halfway between the two.
        /// </summary>
        public AdvanceMath.Vector2D  IKPosition;
        public float IKAngle;
        public float PhysicsVsIKInterpolation;

        /// <summary>
        /// Smooths the light direction while the player is dead or missing, by feeding it the body
        /// angle each frame.
        /// </summary>
        readonly AverageAngleCounter angleAverager = new AverageAngleCounter(6);

        float lightAngle;
        public float LightAngle
        {
            get
            {
                // Shifts the 0–360 muzzle angle by -90, the same shift Update applies before
                // writing the light's ZAngle.
                return lightAngle - 90;
            }
        }

        /// <summary>
        /// Snapshot of lightAngle taken only in frames where the player owns the device; shots and
        /// recoil use this snapshot.
        /// </summary>
        float lightAngleOriginal;

        public bool IsLightOn=true;

        
        public SwapperDevice(GameController gameController,
            AdvanceMath.Vector3D position,
            PhysicsCollisionGroup group,
            bool isOwnedByPlayer,
            ICharacterControllable owner)
            : base(GraphicsManager.GetShaderTexture("swapper_body"),
            position,64,25,0.05f,group,true)
        {

            // Reads the unlock key once here; OnProgressChanged can set the flag later if the key
            // appears.
            isSwappingUnlocked = Profile.CheckProgressKey(progressKey);
            this.IsOwnedByPlayer = isOwnedByPlayer;
            this.owner = owner;
            // Update and the trigger handlers dereference this field without null checks (Update
            // only while owned), so a controller must be supplied.
            this.gameController = (GameControllerSingleplayer)gameController;
            timeToShoot = timeToShootMax;
            timeToShootMax = 0.02f;
            lightEntity = new Light();
            lightEntity.IsVisible = false;

            // Keeps the device's own body from activating triggers.
            PhysicsBody.AffectsTriggers = false;
            isRenderedAlways = true;

            PositionCanBeReseted = false;         
        }

        /// <summary>
        /// Swapping is unlocked by the collectible power-up's key, not by this class's own key,
        /// which RunCollectibleCode and PickUpByCharacter use.
        /// </summary>
        static readonly string progressKey = Profile.progressKeyHeaderItem+typeof(SwappingPowerupCollectible).Name;

        public bool IsOwnedByPlayer
        {
            get
            {
                return isOwnedByPlayer;
            }
            // Changing ownership zeroes both held interpolators so that no preview state carries
            // over to a new owner.
            set
            {
                isOwnedByPlayer = value;
                heldAction2Interpolator = 0;
                heldAction1Interpolator = 0;
            }
        }

        public override void Update(float deltaTime, float realDeltatime)
        {
            base.Update(deltaTime, realDeltatime); 
            // A near-zero game delta, such as a paused frame or the Update(0, 0) call from
            // MakeDropped, falls back to real time so timers and decays keep moving.
            if (deltaTime < 0.0001f)
                deltaTime = realDeltatime;

            // Any nonzero blend means the drawn pose no longer matches the physics body. The
            // texture is placed at the blended pose, and the muzzle and light are derived from
            // that pose.
            if (PhysicsVsIKInterpolation != 0)
            {
                Vector3D pos = MathTools.LinearInterpolate(Position.ToVector2D(), IKPosition, PhysicsVsIKInterpolation).ToVector3D(ZPosition);
                
                
                float ang = MathTools.LinearInterpolate(ZAngle, IKAngle, PhysicsVsIKInterpolation);
               
                ShaderTextureObj.Position = pos;
                ShaderTextureObj.Angle = ang;
                ShaderTextureObj.Scale.X = Scale.X * scaleMult.X;
                ShaderTextureObj.Scale.Y = Scale.Y * scaleMult.Y;

                shootingPosition = new AdvanceMath.Vector2D(50, 0);

                bulletStart = pos.ToVector2D();
               
                // Rotates the local muzzle offset by the blended angle converted to radians and
                // negated, matching the sign used in OnForceTriggerPress.
                AdvanceMath.Vector2D bulletOffset = shootingPosition.Rotated(-MathTools.ToRadians (ang));
                

                lightAngle = MathTools.FitAngleTo360Degrees (ang);

                bulletStart += bulletOffset;

            }
            else
            {
                // With no IK blend the muzzle comes straight from the body transform.
                bulletStart = PhysicsBody.GetWorldPoint(shootingPosition);
                lightAngle = MathTools.FitAngleTo360Degrees(PhysicsBody.Angle);
            }

           

            // Only counts below 5, which keeps the value bounded while the device sits unused.
            if (timeToShoot < 5)
                timeToShoot += deltaTime;


            if (IsOwnedByPlayer)
            {
                holdingCounterShooting += deltaTime;
                holdingCounterShooting = (holdingCounterShooting > 10) ? 10 : holdingCounterShooting; //So that it doesn't stack infinitly and we would need years to get out of this loop


                // If the spawn trigger ran since the last frame, only the flag is consumed;
                // otherwise the preview fades at 7 per second, so a full 1 reaches 0 in about 0.14
                // s, and the spawn shift is reset.
                if (spawnedCloneOnAction1)
                    spawnedCloneOnAction1 = false;
                else
                {
                    heldAction1Interpolator -= realDeltatime*7;
                    heldAction1Interpolator = Math.Max(0, heldAction1Interpolator);
                    cloneSpawnManualOffset = new Vector2D();
                }

                // Eases toward 1 while the two-way trigger is held and toward 0 otherwise; the
                // result picks how far the published preview ends sit between the unshifted and
                // shifted points.
                HeldTrigger2WayInterpolator = MathTools.InterpolateTowardsValue(HeldTrigger2WayInterpolator,
                   (isHolding2WayTrigger) ? 1 : 0, realDeltatime,15);

                gameController.bulletSyncStart1 = MathTools.CosineInterpolate(bulletStart1, bulletStart1_2, HeldTrigger2WayInterpolator);
                gameController.bulletSyncStart2 = MathTools.CosineInterpolate(bulletStart2, bulletStart2_2, HeldTrigger2WayInterpolator);

                if (isHolding2WayTrigger)
                    isHolding2WayTrigger = false;
                else
                {
                    // Runs in every frame where the trigger is no longer held but was held at the
                    // last spawn-trigger call, playing the deactivation sound.
                    if (intTrigger2WayLast)
                    {
                        SoundManager.PlaySound(Resources.swapper_altDeactivate, Position,0.04f,0.04f);
                    }

                    // Decay speeds up as the two-way blend falls: 10 per second at blend 1, and 16
                    // per second at blend 0.
                    heldAction2Interpolator -= realDeltatime * (10 + 6 * (1 - HeldTrigger2WayInterpolator));
                    heldAction2Interpolator = Math.Max(heldAction2Interpolator, 0);
                }

                gameController.bulletSyncOffset = heldAction2Interpolator;


                gameController.bulletSyncOffset2 = heldAction1Interpolator;

                // Both sync positions take the same muzzle point.
                gameController.bulletSyncPosition = bulletStart;
                gameController.bulletSyncPosition2 = bulletStart;

                if (gameController.player != null)
                    gameController.bulletSyncCharacterDirection =
                        (int)gameController.player.FacingDirection;

                //Light Entity
                if (gameController.player != null && gameController.player.IsAlive)
                {
                    // A living player gets the direct angle, but it is still fed to the averager
                    // so the history is current if the player dies.
                    float prelimResult = lightAngle - 90;

                    angleAverager.AddValue(prelimResult);
                    lightEntity.ZAngle = prelimResult;
                }
                else
                {
                    // Without a living player the light follows the averaged body angle, which
                    // damps the spinning of a loose device.
                    angleAverager.AddValue(PhysicsBody.Angle - 90);
                    lightEntity.ZAngle = angleAverager.Value;

                }
               
                // These light properties are reapplied every owned frame; the light sits at the
                // muzzle and is hidden when IsLightOn is false.
                lightEntity.SpotOuterAngle = 5;
                lightEntity.Radius = 1800;
                lightEntity.IsVisible = IsLightOn;
                lightEntity.Position = bulletStart.ToVector3D (0);

                lightEntity.IlluminatesNormalMaps = false;
                lightEntity.FogIlluminationIntensity = 0.11f;
                lightEntity.isVisibleWithoutFog = true;
                lightEntity.FogIlluminationIntensity = 0.25f;

                lightEntity.AffectsGetColorCalculations = false;

                lightAngleOriginal = lightAngle;
            }
            else
            {
                // An unowned device keeps its light hidden and, if flagged collectible, checks for
                // pickup each frame.
                lightEntity.IsVisible = false;

                if (isCollectible)
                    RunCollectibleCode();
            }
        }

        public void OnShadowLayerColorUpdate()
        {
        }


        /// <summary>
        /// Called while the spawn trigger is held. It lays out a 310-unit line of five preview
        /// points centred on the mouse and perpendicular to the player's movement angle, then
        /// shifts or clips its ends against geometry. If all points pass, it builds up the held
        /// interpolators and spawns a clone on release. The results go into fields that Update
        /// publishes.
        /// </summary>
        public void OnSpawnTriggerPress(float deltaTime, float realDeltatime, Vector2D mouseWorldPos, bool isTriggerJustReleased)
        {
            Vector2D contactPointBullet1 = new Vector2D();
            Vector2D normalPointBullet1 = new Vector2D();
            Vector2D contactPointBullet2 = new Vector2D();
            Vector2D normalPointBullet2 = new Vector2D();

            // Records whether the two-way trigger was active before this call; Update uses it to
            // detect the release.
            intTrigger2WayLast = isHolding2WayTrigger;

            float ang = gameController.player.MovementPhysicsBodyDegreeAngle;

            float radAng = MathTools.ToRadians(ang);

            float distBetweenBullets=310;
            

            // With 5 points over 310 units the half span is 155 and the step is 310 / 4 = 77.5, so
            // point 0 is start1_1 and point 4 is start2_1.
            int numberOfBulletsSine = 5;

            float halfSineBullets = distBetweenBullets*0.5f;

            float oneQuarterSineRes = distBetweenBullets / (numberOfBulletsSine - 1);

         


            AdvanceMath.Vector2D startVec1 = mouseWorldPos;
            AdvanceMath.Vector2D posOffset1 = new Vector2D(0, -halfSineBullets);
            AdvanceMath.Vector2D bullet1Offset;
            
            AdvanceMath.Vector2D startVec2 = mouseWorldPos;
            AdvanceMath.Vector2D posOffset2 = new Vector2D(0, halfSineBullets);
            AdvanceMath.Vector2D bullet2Offset;

            // Local (0, ±155) rotated by the movement angle places the two ends on either side of
            // the mouse.
            bullet1Offset = posOffset1.Rotated(radAng);

            Vector2D start1_1 = startVec1 + bullet1Offset; 

            bullet2Offset = posOffset2.Rotated(radAng);

            Vector2D start2_1 = startVec2 + bullet2Offset;

            bool isFirstAllowed = true;
            var collisionLayer = PhysicsCollisionGroup.StaticMaps | PhysicsCollisionGroup.Characters;
            
            // With no clones left, only the manual offset and flip override at the end are
            // written.
            if (gameController.numberOfClonesAvailable > 0)
            {
                spawnedCloneOnAction1 = true;

             
                // If the muzzle itself overlaps a map or character, the preview collapses and the
                // method returns before writing the manual offset and flip override.
                IPhysicsBody playerColl_1 = PhysicsManager.Core.CheckForCollisions(bulletStart, collisionLayer);

                if(playerColl_1 !=null)
                {
                    heldAction1Interpolator = 0;
                    return;
                }

                float addOffset = 1;

                bool bothCollided_1 =  
                    (PhysicsManager.Core.CheckForCollisions(start1_1,  collisionLayer) != null);

                bool bothCollided_2 =  
                    (PhysicsManager.Core.CheckForCollisions(start2_1, collisionLayer) != null);                
             
                // A shift is tried only when exactly one end is inside geometry; with both ends or
                // neither inside, the offset stays zero.
                if (!bothCollided_1 || !bothCollided_2)
                {
                    if (bothCollided_1)
                    {
                        // Casts from 80 units beyond the buried end back to it, finds the surface,
                        // and adds 1 unit so the shifted end sits just outside.
                        AdvanceMath.Vector2D checkVec1 = (new AdvanceMath.Vector2D(0, spawnDistance)).Rotated(radAng);
                        AdvanceMath.Vector2D checkPos1 = start1_1 + checkVec1;

                        PhysicsManager.Core.CheckForRayCollisions(checkPos1, start1_1, collisionLayer, null, ref contactPointBullet1, ref normalPointBullet1);

                        Vector2D addVec_1 = (new Vector2D(0, addOffset)).Rotated(radAng);
                        Vector2D finalVec_1 = (contactPointBullet1 - start1_1) + addVec_1;

                        float finalDist1 = finalVec_1.Magnitude;

                        // The shift is kept only if it is shorter than spawnDistance and the other
                        // end, moved by the same vector, is clear.
                        if (finalDist1 < spawnDistance)
                        {
                            bool checkPos_1Bullet_2 = PhysicsManager.Core.CheckForCollisions(start2_1 + finalVec_1, collisionLayer) == null;
                            if (checkPos_1Bullet_2)
                            {
                                cloneSpawnManualOffset = finalVec_1;
                            }
                        }
                    }
                    else if (bothCollided_2)
                    {
                        // Mirror of the branch above for the second end, using -80 and -1 along
                        // the rotated axis.
                        Vector2D checkVec2 = (new Vector2D(0, -spawnDistance)).Rotated(radAng);
                        Vector2D checkPos2 = start1_1 + checkVec2;

                        PhysicsManager.Core.CheckForRayCollisions(checkPos2, start2_1, collisionLayer, null, ref contactPointBullet2, ref normalPointBullet2);

                        Vector2D addVec_2 = (new Vector2D(0, -addOffset)).Rotated(radAng);
                        Vector2D finalVec_2 = (contactPointBullet2 - start2_1) + addVec_2;
                        float finalDist2 = finalVec_2.Magnitude;
                        if (finalDist2 < spawnDistance)
                        {
                            bool checkPos_2Bullet_1 = PhysicsManager.Core.CheckForCollisions(start1_1 + finalVec_2,  collisionLayer) == null;
                            if (checkPos_2Bullet_1)
                            {
                                cloneSpawnManualOffset = finalVec_2;
                            }
                        }
                    }
                    else
                        cloneSpawnManualOffset = new Vector2D();
                }
                else
                     cloneSpawnManualOffset = new Vector2D();

                // Each of the five points must be visible from the muzzle by ray and lie on an
                // allowed shadow colour; any failure clears isFirstAllowed. Only points 0 and 4
                // update the stored end pairs.
                for (int i = 0; i < numberOfBulletsSine; i++)
                {
                    bool canIShoot = true;

                    
                    AdvanceMath.Vector2D singleBulletOffset = new Vector2D(0, i * oneQuarterSineRes).Rotated(radAng);

                    AdvanceMath.Vector2D checkPos = start1_1 + singleBulletOffset;

                    checkPos += cloneSpawnManualOffset;

                    IPhysicsBody checkRayCollision = PhysicsManager.Core.CheckForRayCollisions(bulletStart,  checkPos, collisionLayer, null, ref contactPointBullet1, ref normalPointBullet1);


                    if (checkRayCollision == null)
                    {
                        if (i == 0)
                        {
                            bulletStart1_2 = start1_1 + cloneSpawnManualOffset;
                            bulletStart1 = start1_1;
                        }
                        else if (i == numberOfBulletsSine - 1)
                        {
                            bulletStart2_2 = start2_1 + cloneSpawnManualOffset;
                            bulletStart2 = start2_1;
                        }
                    }
                    else
                    {
                        if (i == 0)
                        {
                            // The _2 value is computed from the previous bulletStart1 before it is
                            // overwritten with the ray contact, so the order of these two lines
                            // matters.
                            bulletStart1_2 = bulletStart1 + cloneSpawnManualOffset;
                            bulletStart1 = contactPointBullet1;
                        }
                        else if (i == numberOfBulletsSine - 1)
                        {
                            bulletStart2_2 = bulletStart2 + cloneSpawnManualOffset;
                            bulletStart2 = contactPointBullet1;
                        }

                        canIShoot = false;
                        isFirstAllowed = false;
                    }

                    // The empty branch means an allowed colour leaves the ends as set above; only
                    // a disallowed colour changes them.
                    if (IsColorOKForCloneSpawning (GameStateController.GetShadowLayerColorAtPoint (checkPos)))
                    {

                    }
                    else
                    {
                        if (canIShoot)
                        {

                            if (i == 0)
                            {
                                bulletStart1_2 = bulletStart1 + cloneSpawnManualOffset;
                                bulletStart1 = start1_1;
                            }
                            else if (i == numberOfBulletsSine - 1)
                            {
                                bulletStart2_2 = bulletStart2 + cloneSpawnManualOffset;
                                bulletStart2 = start2_1;
                            }
                        }

                        isFirstAllowed = false;
                    }
                }

                // Every point passed, so the two-way preview is marked active and the
                // interpolators rise at 3 and 5 per second, capped at 1.
                if (isFirstAllowed)
                {
                    isHolding2WayTrigger = true;

                    if (heldAction1Interpolator < 1)
                    {
                        heldAction1Interpolator += realDeltatime * 3;
                    }
                    else
                        heldAction1Interpolator = 1;

                    if (heldAction2Interpolator < 1)
                    {
                        heldAction2Interpolator += realDeltatime * 5;
                    }
                    else
                        heldAction2Interpolator = 1;

                    if (isTriggerJustReleased == true)
                    {
                        // A clone spawns on release only after about 0.12 s of holding from 0
                        // (heldAction2Interpolator above 0.6) and more than 0.1 since the last
                        // spawn.
                        if (heldAction2Interpolator > 0.6f)
                        if (holdingCounterShooting > 0.1f)
                        {
                            SoundManager.PlaySound(Resources.swapper_clone_create, mouseWorldPos.ToVector3D(0), 0.04f,0.03f);

                            // The clone is placed at the mouse plus any surface shift and copies
                            // the player's facing, the owner's X-axis flip, radiation damage and
                            // vacuum time.
                            kitten clone = new kitten(mouseWorldPos.X + cloneSpawnManualOffset.X,
                                mouseWorldPos.Y + cloneSpawnManualOffset.Y,
                                gameController.player.FacingDirection,
                                true, false,
                                owner.IsFlippedAroundXAxis,
                                false, gameController);

                            clone.RadiationDamage = gameController.player.RadiationDamage;
                            clone.TimeInVacuum = gameController.player.TimeInVacuum;

                            holdingCounterShooting = 0;

                            // Clearing the flag makes the next Update decay the preview instead of
                            // holding it.
                            spawnedCloneOnAction1 = false;

                            gameController.OnCloneCreate(clone);

                            if (PrivateConfig.TestDataCollectionEnabled)
                            {
                                new TestDataPosition(Position.ToVector2D(), gameController.CurrentLevelName, TestDataPositionType.SwapperDevicePosition);
                            }
                        }
                    }
                }
                else
                {
                    // A blocked preview eases heldAction1Interpolator toward 0.5 instead of 1.
                    float dest2 =  0.5f;
                   

                    heldAction1Interpolator = MathTools.InterpolateTowardsValue(heldAction1Interpolator,
                        dest2, realDeltatime, 15);
                }
            }

            gameController.bulletSyncOffsetManual = mouseWorldPos + cloneSpawnManualOffset;

            gameController.bulletFlipOverride = -ang;
        }

        string signalTemp = null;
        /// <summary>
        /// Shoots with -1 as the fake travel distance.
        /// </summary>
        public void OnShootTriggerPress()
        {
            OnShootTriggerPress(-1);
        }

        public void OnShootTriggerPress(float fakeBulletTravelDistance)
        {
            // Shooting needs the unlock key unless the owner is a clone; when neither holds, the
            // method does nothing and plays no sound.
            if (isSwappingUnlocked || owner.IsClone)
            { 
            if (timeToShoot > timeToShootMax)
            {
                // The shadow colour at the muzzle must pass IsColorOKForSwapperBullet, and the
                // muzzle must not overlap a map or character, before a bullet is spawned.
                if (IsColorOKForSwapperBullet(GameStateController.GetShadowLayerColorAtPoint(bulletStart)))
                {
                    if (PhysicsManager.Core.CheckForCollisions(bulletStart, PhysicsCollisionGroup.StaticMaps | PhysicsCollisionGroup.Characters) == null)
                    {
                        SoundManager.PlaySound(Resources.swapper_shoot, Position,0.04f,0.04f);

                        // Small recoil: (-0.03, 0) rotated by the owned-frame angle snapshot and
                        // applied to the body.
                        Vector2D impulse = new AdvanceMath.Vector2D(-0.03f,0);
                        impulse.Rotate(lightAngleOriginal);

                        PhysicsBody.ApplyLinearImpulse(ref impulse);

                        Bullet1 bullet = new Bullet1(gameController, bulletStart.ToVector3D(ZPosition),
                                                               this, lightAngleOriginal, true,fakeMaxBulletTravelDistance:fakeBulletTravelDistance);
                        // Resetting the timer enforces the 0.02 cooldown set in the constructor.
                        timeToShoot =  0;
                    }
                    else
                    {
                        SoundManager.PlaySound(Resources.swapper_shoot, Position,0.04f,0.04f);
                    }

                    // The owner is notified after a passing colour check even when the muzzle was
                    // blocked and no bullet was created.
                    if (owner != null)
                        owner.OnShootSwapperDevice(bulletStart, lightAngleOriginal);
                }
                else
                {
                     
                    SoundManager.PlaySound(Resources.swapper_shootFail, Position,0.04f,0.04f);
                }
            }
            else
            {
                SoundManager.PlaySound(Resources.swapper_shootFail, Position, 0.04f, 0.04f);
            }
            }
        }
        
        public void OnForceTriggerPress()
        {
            // Places the implosion centre 90 units beyond the muzzle along the body's angle, and
            // passes 110, -40, the Characters group and the player entity to CreateImplosion.
            Vector2D push1Pos = PhysicsBody.GetWorldPoint(shootingPosition);

            Vector2D offset = new Vector2D(90, 0);
            offset.Rotate(-MathTools.ToRadians(PhysicsBody.Angle));

            push1Pos += offset;
            
            isForceTriggerPressed = true;
            PhysicsManager.Core.CreateImplosion(push1Pos, 110, -40, PhysicsCollisionGroup.Characters, gameController.player.AsEntity());
        }


        /// <summary>
        /// Grows the vertical scale from 0 to 1 over 0.2; the finish callback snaps it to exactly
        /// 1.
        /// </summary>
        public void FadeIn()
        {
            YScale = 0;
            ShaderTextureObj.Scale.Y = 0;
            SceneManager.CurrentScene.InterpolatorManager.Create (0, 1, 0.2f, true, new Action<ValraVel.TrueEngine.Interpolator>(delegate(Interpolator a)
            {
                YScale = a.Value;
            }), OnStep1Finish);
        }

        void OnStep1Finish(ValraVel.TrueEngine.Interpolator a)
        {
             YScale = 1;
        }

        /// <summary>
        /// Turns a held device into a loose physics object: the body is moved to the currently
        /// drawn blended pose so it does not jump, and the IK blend is zeroed.
        /// </summary>
        public void MakeDropped()
        {
            if (PhysicsBody != null)
            {
                Vector3D pos = MathTools.LinearInterpolate(Position.ToVector2D(), IKPosition, PhysicsVsIKInterpolation).ToVector3D(ZPosition);

                float ang = MathTools.LinearInterpolate(ZAngle, IKAngle, PhysicsVsIKInterpolation);
                

                PhysicsBody.Position = pos.ToVector2D();
                PhysicsBody.Angle = ang;


                // Rejects contacts with other ItemsCollectible bodies. The body pair may arrive in
                // either order, so y is swapped to the other body first.
                PhysicsBody.AddOnCollisionEvent((a, x,y) =>
                {
                    if (y == PhysicsBody)
                        y = x;

                    if (y.CollisionGroup == PhysicsCollisionGroup.ItemsCollectible)
                        return false;

                    return true;
                });
                
                
                PhysicsBody.CollisionGroup = PhysicsCollisionGroup.ItemsCollectible;

                PhysicsVsIKInterpolation = 0;

                Density = 0.7f;

                PhysicsBody.Friction = 10;

                PhysicsBody.Enabled = true;


                isCollectible = false;

                // Update(0, 0) refreshes the muzzle and light from the new physics pose right
                // away.
                Update(0, 0);
            }
        }

        public void OnSwap()
        {
            // Hides the world-space HUD for a few frames and drops the clone preview after a swap.
            gameController.worldSpaceHud.SetZeroVisiblityForNextFewFrames();
            heldAction1Interpolator = 0;
        }

        /// <summary>
        /// Waits 5, then shrinks YScale from 1 to 0 over 1 and removes the device when the shrink
        /// finishes.
        /// </summary>
        public void FadeAndRemove()
        {
            DelayManager dm = SceneManager.CurrentScene.DelayManager;

            dm.Create(5, false, true, new Action<Delay>(
                delegate(Delay a)
                {
                    SceneManager.CurrentScene.InterpolatorManager.Create(1, 0, 1, true, a1 =>
                        {
                            YScale = a1.Value;
                        },
                        delegate(Interpolator a2)
                        {
                            Remove();
                        }
                        );
                }
                ));
            
        }

        public override void Remove()
        {
            // Clears the collision callback added in MakeDropped and removes the separate light
            // entity, which base.Remove would not know about.
            PhysicsBody.ClearOnCollisionEvent();

            lightEntity.Remove();

             base.Remove();
        }

        /// <summary>
        /// Converts to HSL; &amp;&amp; binds tighter than ||, so the first test is a hue range from
        /// 0.1 to 0.78. Low saturation (≤0.2) or low lightness (≤0.15) also passes. For example, h
        /// 0.05, sat 0.9, l 0.5 fails all tests and blocks the shot.
        /// </summary>
        public static bool IsColorOKForSwapperBullet(ColorF color)
        {
            float h, sat, l;

            color.ToHSL(out h, out sat, out l);

            if (h <= 0.78f && h >= 0.1f || sat <= 0.2f || l <= 0.15f)
                return true;

            return false;
        }

        /// <summary>
        /// Passes hues up to 0.46 or from 0.88, or colours with saturation up to 0.387 or lightness
        /// up to 0.02. For example, h 0.6, sat 0.8, l 0.5 fails and blocks clone spawning at that
        /// point.
        /// </summary>
        public static bool IsColorOKForCloneSpawning(ColorF color)
        {
            float h, sat, l;

            color.ToHSL(out h, out sat, out l);

            if (h <= 0.46f || h >= 0.88f || sat <= 0.387f || l <= 0.02f)
                return true;

            return false;
        }

        /// <summary>
        /// Runs each frame for an unowned collectible device. If the SwapperDevice key is not set
        /// yet and a living player touches the bounding shape, it plays the collect sound and
        /// spawns a light core. It then animates bulletStartOffset from 1 toward 0.05 over 0.8,
        /// animates it back over another 0.8, and hands the device to the player.
        /// </summary>
        void RunCollectibleCode()
        {
            if (gameController != null)
            {
                if (!Profile.CheckProgressKey(Profile.progressKeyHeaderItem + typeof(SwapperDevice).Name))
                {
                    if (gameController.player != null)
                    {
                        if (gameController.player.IsAlive)
                        {
                            if (gameController.player.CollidesWith(BoundingShape))
                            {
                                ISound sound = SoundManager.Get(Resources.swapper_collect);

                                SoundManager.PlaySound(sound);

                                new LightCore(Position);

                                SceneManager.CurrentScene.InterpolatorManager.Create(0, 1, 0.8f, false, b =>
                                    {

                                        gameController.bulletStartOffset =
                                            MathTools.LinearInterpolate(1, 0.05f, b.Value);

                                    }, a =>
                                        {
                                            SceneManager.CurrentScene.InterpolatorManager.Create(1, 0, 0.8f, false,
                                                new Action<Interpolator>(
                                                delegate(Interpolator aa)
                                                {
                                                    gameController.bulletStartOffset = MathTools.LinearInterpolate(1, 0.05f, aa.Value);
                                                }),
                                                 null, InterpolatorScales.DoubleCosine);
                                        }, InterpolatorScales.DoubleCosine);

                                PickUpByCharacter(gameController.player);
                            }
                        }
                    }
                }
            }
        }

        public int ItemId
        {
            get
            {
                return itemId;
            }
            set
            {
                this.itemId = value;
            }
        }

        int itemId;

        /// <summary>
        /// Removes this loose instance and spawns a fresh device in its place at z 2.24, attached
        /// to the character at its left-arm angle. The character must implement
        /// ICharacterControllable, because the cast result is used without a check. Only the
        /// controller's player gets ownership, the temp progress key and the progress trigger.
        /// </summary>
        public void PickUpByCharacter(IScriptableCharacter character)
        {
            ICharacterControllable characterControllable = character as ICharacterControllable;

            PhysicsBody.CollisionGroup = PhysicsCollisionGroup.NoCollisions;
            PhysicsBody.Angle = 0;

            isCollectible = false;

            IsOwnedByPlayer = true;

            Remove();

            bool isFirstPlayerCharacter = characterControllable == gameController.player;

            SwapperDevice device = new SwapperDevice(gameController, new AdvanceMath.Vector3D(
                               XPosition, YPosition, 2.24f), PhysicsCollisionGroup.ItemsTossed, isFirstPlayerCharacter,
                               characterControllable);


            device.PhysicsBody.Angle = characterControllable.ArmLeftDownAngle;

            characterControllable.PickItem(device);

            if (isFirstPlayerCharacter)
            {
                ProfileManager.CurrentProfile.AddTempProgressKey(typeof(SwapperDevice).Name);

                GameStateController.CheckProgressTrigger(typeof(SwapperDevice));
            }

            // Every triggable registered through AddEntityToTrigger fires on each pickup,
            // including duplicates added more than once.
            for(int i =0; i < triggers.Count; i++)
            {
                triggers[i].OnTriggerTrue();
            }
        }

        public void FadeAndRemoveNow()
        {
            SceneManager.CurrentScene.InterpolatorManager.Create(1, 0, 1, true, new Action<Interpolator>(
                 delegate(Interpolator b1)
                 {
                     YScale = b1.Value;
                 }), new Action<Interpolator>(
                delegate(Interpolator a2)
                {
                    Remove();
                }));
        }

        /// <summary>
        /// Marks the device for pickup checks; the ownership setter also zeroes the held
        /// interpolators.
        /// </summary>
        public void MakeCollectable()
        {
            isCollectible = true;
            IsOwnedByPlayer = false;
        }

        public string TriggerGroupName
        {
            get
            {
                return signalTemp;
            }
            set
            {
                signalTemp = value;
            }
        }

        /// <summary>
        /// Inverted triggers are unsupported: the getter returns an empty string, and the setter
        /// and AddEntityToInvertedTrigger ignore their input.
        /// </summary>
        public string InvertedTriggerGroupName
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        readonly List<ITriggable> triggers = new List<ITriggable>();

        public void AddEntityToTrigger(ITriggable entity)
        {
            triggers.Add(entity);
        }

        public void AddEntityToInvertedTrigger(ITriggable entity)
        {
        }

        public void InitTrigger()
        {
        }

        /// <summary>
        /// Once unlocked, swapping stays unlocked. Events with KeyWasChanged set, or for any other
        /// key, are ignored; otherwise the flag takes the event's Existed value.
        /// </summary>
        public void OnProgressChanged(ProgressKeyEvent changeEvent)
        {
            if (isSwappingUnlocked)
                return;

            if (changeEvent.KeyWasChanged)
                return;

            if (!string.Equals(changeEvent.Key, progressKey))
                return;

            isSwappingUnlocked = changeEvent.Existed;
        }
    }
}
