/*
 * Turns a white spotlight into a checkpoint. Once Init has supplied the singleplayer game
 * controller, each Update tests whether the player stands inside the light cone. While the player
 * is inside, live clones are removed and the clone count is reset every frame. On the frame the
 * player enters, the light also flashes and writes a respawn point to the current profile. Clones
 * that touch the cone on their own are faded out, and each hit flashes the light. The light also
 * emits sparks near the player, eases its fog brightness back after flashes, and keeps a looping
 * hum placed near the listener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdvanceMath;
using TE;
using System.Reflection;

namespace TheSwapper
{
    /**
     * @brief A light for defining the position where the player is respawned.
     * 
     * @created 2013/09/06 (0.16 devcycle).
     * @lastmod 2014/10/15 (0.21 devcycle).
     */
    [Obfuscation(Feature = "properties renaming")]
    [Editable("CheckpointLight", Info = "Should be placed in the beginning of every puzzle.", Group = "Dynamic:Progress")]
    public class CheckpointLight : LightSpotWhite, IInitializable
    {
        /// <summary>
        /// These static sound and texture fields are filled by the FieldStaticInit attribute keys,
        /// not by code in this class.
        /// </summary>
        [FieldStaticInit("anticlonefield_hum")]
        static ISound sndHum;
        [FieldStaticInit("anticlonefield_collide")]
        static ISound sndAnticlone;
        [FieldStaticInit("particle_whiteglow")]
        static ITexture texParticleWhite;

        GameControllerSingleplayer gameController;

        /// <summary>
        /// Holds the previous frame's player-collision result, so entering can be told apart from
        /// staying inside.
        /// </summary>
        bool collidesWithPlayer = false;

        ISoundPlayer sndPlayerHum;

        /// <summary>
        /// Accumulates time toward the 0.25 s spark interval.
        /// </summary>
        float timeSinceLastSpark = 0;
        float timeSinceLastVisualizedCollision = 0;
        /// <summary>
        /// Fog pulse speed. A flash sets it to 1, and Update lowers it until the idle easing takes
        /// over.
        /// </summary>
        float intensityChangeVel = 0;

        Interpolator interpolator;
        Interpolator interpolator2;

        /// <summary>
        /// Refreshed by IsCollidingWithPlayer each frame. It is float.MaxValue when there is no
        /// live player.
        /// </summary>
        float distanceToPlayer;
        bool isNotFirstFrame = false;

        #region Constructor.

        /// <summary>
        /// A method which initializes properties to certain values.
        /// </summary>
        /// <created>2013/09/06</created>
        /// <changed>2013/10/16</changed>
        public CheckpointLight()
            : base()
        {
            this.isUpdatedAlways = true;

            this.InitLight();

            // Radius scales the collision test, the spark placement and range, and the hum line.
            // InitLight, which Init calls again, does not reset it.
            this.Radius = 700;
        }

        #endregion

        #region Update.

        /// <summary>
        /// Always false, so every branch that tests it fades clones out instead of killing them.
        /// </summary>
        public static bool CheckPointLightKills
        {
            get
            {
                return false;
            }
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            // gameController is set only in Init. Until then the light does nothing, including the
            // base update.
            if (this.gameController == null) return;

            if (this.IsCollidingWithPlayer())
            {
                this.OnCollideWithPlayer();

                // Because collidesWithPlayer still holds last frame's result here, the flash and
                // the save happen once per entry. Clone clearing above repeats every frame the
                // player stays inside.
                if (!this.collidesWithPlayer)
                {
                    this.VisualizeCollision();
                    this.Save();
                }

                this.collidesWithPlayer = true;
            }
            else
            {
                this.collidesWithPlayer = false;
            }

            List<ICharacterControllable> chars = this.gameController.CharacterEntities;
            int charCount = chars.Count;

            // Iterating from the end keeps the remaining indexes valid if an entry leaves the list
            // during the loop. Only live clones that are not already disappearing are affected.
            for (int i = charCount - 1; i > -1; i--)
            {
                ICharacterControllable c = chars[i];

                if (c == null || !c.IsClone || !c.IsAlive || c.IsDisappearing) continue;

                if (this.IsCollidingWithPoint(c.Position.ToVector2D()))
                {
                    if(CheckPointLightKills)
                        c.DieOfImpact();
                    else
                        c.FadeOutAndRemove();
                    this.VisualizeCollision();
                }
            }


            // Sparks appear only within max(1.2 × Radius, 3000). With Radius 700 that is 3000,
            // because 840 is smaller. A missing or dead player sets the distance to
            // float.MaxValue, so no sparks appear then.
            if (this.distanceToPlayer < Math.Max(this.Radius * 1.2f, 3000))
            {
                float desiredSparkInterval = 0.25f;
                this.timeSinceLastSpark += deltaTime;

                // Subtracting the interval instead of zeroing the timer keeps the average at one
                // spark per 0.25 s. For example, 0.3 s accumulated leaves 0.05 s toward the next
                // spark.
                if (this.timeSinceLastSpark > desiredSparkInterval)
                {
                    this.CreateSparkOnLightSpot();
                    this.timeSinceLastSpark -= desiredSparkInterval;
                }
            }

            this.timeSinceLastVisualizedCollision += deltaTime;

            float idleFogStrength = 0.5f;

            // After a flash the velocity starts at 1 and falls by 5 per second, so for about 0.2 s
            // the intensity climbs by velocity × dt × 10, about 1 in total. Once the velocity
            // reaches 0, the intensity eases back toward 0.5.
            if (this.intensityChangeVel > 0)
            {
                this.FogIlluminationIntensity += intensityChangeVel * deltaTime * 10;
                this.intensityChangeVel -= deltaTime * 5;
            }
            else
            {
                this.FogIlluminationIntensity = Matf.InterpolateTowardsValue(this.FogIlluminationIntensity, idleFogStrength, deltaTime, 5);
            }

            // Becomes true after the first Update. Save checks it both to decide whether to write
            // a spawn position and to decide whether a flipped player skips the raycast.
            this.isNotFirstFrame = true;
            this.UpdateHumSoundPlayerPos();
            base.Update(deltaTime, realDeltaTime);
        }

        /// <summary>
        /// Runs the same cone test for outside callers and can flash the light on a hit.
        /// </summary>
        public bool LightCollidesWith(Vector2D point, bool visualizeCollision)
        {
            bool collisionTest = this.IsCollidingWithPoint(point);

            if (collisionTest)
            {
                if (visualizeCollision)
                {
                    this.VisualizeCollision();
                }
            }
            return collisionTest;
        }

        #endregion
        #region Checkpoint Light Function Methods.

        /// <summary>
        /// Works out a respawn point, stores it with the level name in spawnInfo, and saves the
        /// whole profile. A gravity-flipped player respawns at the light itself. Otherwise the
        /// point is where a 10000-unit ray from the light hits Group01, or the ray's end if nothing
        /// is hit. The point is then moved by (-120, 0) rotated to the current gravity angle, plus
        /// π when flipped.
        /// </summary>
        public void Save()
        {
            Vector2D pos;
            Vector2D posStart = this.Position.ToVector2D(); 
            Vector2D posOffset = new Vector2D(-120, 0).Rotated(gameController.currentGravityVec.Angle + 
                (gameController.playerCharacter.IsFlippedAroundXAxis ? (float)Math.PI : 0));

            if (isNotFirstFrame && gameController.playerCharacter.IsFlippedAroundXAxis)
            {
                pos = posStart;
            }
            else
            {
                PhysicsCollisionGroup group = PhysicsCollisionGroup.Group01;
                // (0, 10000) rotated by minus the light's Z angle points the ray along the light's
                // direction.
                Vector2D dir = new Vector2D(0, 10000).Rotated(-this.ZAngle.ToRadians());
                Vector2D posEnd = posStart + dir;

                Vector2D posCollision;
                Vector2D surfaceNormal;
                IPhysicsBody body = PhysicsManager.Core.CheckForRayCollisions(posStart, posEnd, group, null, out posCollision, out surfaceNormal);

                if (body == null)
                {
                    posCollision = posEnd;
                }

                pos = posCollision;
            }

            // When Save runs during the first Update, the stored position and flip flag keep their
            // previous values. Only the flags and level name below are written.
            if (isNotFirstFrame)
            {
                gameController.spawnInfo.IsCharacterGravityFlipped = gameController.playerCharacter.IsFlippedAroundXAxis;

                pos += posOffset;
                gameController.spawnInfo.SpawnPositionX = pos.X;
                gameController.spawnInfo.SpawnPositionY = pos.Y;
            }

            // These fields are written on every save, including the first frame, so spawnInfo
            // always names this level and uses its spawn position.
            gameController.spawnInfo.UseSpawnPosition = true;
            gameController.spawnInfo.ReturnToAfterDeathPosition = false;
            gameController.spawnInfo.CurrentLevelName = gameController.CurrentLevelName;

            ProfileManager.CurrentProfile.SetCurrentPlayerPosition(gameController.spawnInfo);
            ProfileManager.CurrentProfile.SaveAll();
        }

        /// <summary>
        /// Called every frame the player is inside the cone. It removes each live, non-disappearing
        /// clone with a flash, then restores the number of clones the player may create.
        /// </summary>
        public void OnCollideWithPlayer()
        {
            List<ICharacterControllable> chars = this.gameController.CharacterEntities;
            int charCount = chars.Count;

            for (int i = charCount - 1; i > -1; i--)
            {
                ICharacterControllable c = chars[i];
                if (c == null || !c.IsClone || !c.IsAlive || c.IsDisappearing) continue;

                if(CheckPointLightKills)
                c.Die();
                else
                    c.FadeOutAndRemove();
                this.VisualizeCollision();
            }

            this.gameController.ResetNumberOfAvailableClones();
            
        }

        bool IsCollidingWithPlayer()
        {
            // When the player is missing or dead, the distance becomes float.MaxValue, which also
            // stops sparks.
            if (this.gameController != null && this.gameController.playerCharacter != null && this.gameController.playerCharacter.IsAlive)
            {
                this.distanceToPlayer = (this.gameController.playerCharacter.Position - this.Position).Magnitude;

                // Less expensive than the actual tests for now.
                if (this.distanceToPlayer > this.Radius + 200) return false;

                // The cheap bounding-shape test gates the more expensive cone test.
                if (this.gameController.playerCharacter.CollidesWith(BoundingShape))
                {
                    return this.IsCollidingWithPoint(this.gameController.playerCharacter.Position.ToVector2D());
                }
            }
            else
            {
                this.distanceToPlayer = float.MaxValue;
            }

            return false;
        }

        /// <summary>
        /// Collision strength is a radial falloff multiplied by an angular falloff, and a hit needs
        /// more than 0.2. On the axis with Radius 700, 300 units gives 1 − 300^0.98/700 ≈ 1 −
        /// 268/700 ≈ 0.62, which is a hit. The radial factor reaches 0.2 at about 637 units,
        /// because 637^0.98 ≈ 560.
        /// </summary>
        bool IsCollidingWithPoint(Vector2D point)
        {
            float collisionCenterTolerance = 0.2f; // If the test returns this or less strength, it's not colliding.

            Vector2D distance = this.Position.ToVector2D() - point;
            float distanceNormalized = (1 - (float)Math.Pow(distance.Magnitude, 0.98) / this.Radius).ClampToZeroOneRange();

            // Turns the light's three rotation angles into a direction, then flips X before
            // projecting it to 2D.
            Vector3D direction = new Vector3D(0, 0, 1);
            direction.RotateX(this.XAngle);
            direction.RotateY(this.YAngle);
            direction.RotateZ(this.ZAngle);
            direction.X *= -1;

            Vector2D directionLightToPoint = direction.ToVector2D().Normalized;

            // Here Vector2D × Vector2D is a dot product, giving the cosine between the light axis
            // and the light-to-point direction.
            float stepTwo = directionLightToPoint * -distance.Normalized;
            // Maps that cosine linearly so the outer cone edge gives 0 and the inner edge gives 1,
            // clamped outside that range.
            distanceNormalized *= ((stepTwo - spotOuterAngleCos) / (spotInnerAngleCos - spotOuterAngleCos)).ClampToZeroOneRange();

            return distanceNormalized > collisionCenterTolerance;
        }

        /// <summary>
        /// Plays the hit sound and starts a fog pulse. It widens the cone from 25° to 45° and back
        /// over 0.2 s each way, with a burst of 20 sparks at most once per second. Any running
        /// interpolators are stopped first, so only one animation drives SpotOuterAngle.
        /// </summary>
        void VisualizeCollision()
        {
            SoundManager.PlaySound(CheckpointLight.sndAnticlone, this.Position, 0.1f, 0.1f);
            this.intensityChangeVel = 1;

            if (this.interpolator != null)
            {
                this.interpolator.Stop();
                this.interpolator = null;
            }

            if (this.interpolator2 != null)
            {
                this.interpolator2.Stop();
                this.interpolator2 = null;
            }

            float startOuterAngle = 25;
            float targetOuterAngle = 45;

            // The animation starts from the current SpotOuterAngle, so a hit during a flash
            // continues from that width. Its completion callback starts the return to 25.
            this.interpolator = SceneManager.CurrentScene.InterpolatorManager.Create(this.SpotOuterAngle, targetOuterAngle, 0.2f, true,
                delegate(Interpolator i) { this.SpotOuterAngle = i.Value; },
                delegate(Interpolator i)
                {
                    this.interpolator = null;
                    this.interpolator2 = SceneManager.CurrentScene.InterpolatorManager.Create(targetOuterAngle, startOuterAngle, 0.2f, true,
                 delegate(Interpolator i2) { this.SpotOuterAngle = i2.Value; },
                 delegate(Interpolator i2) { this.interpolator2 = null; },
                 InterpolatorScales.DoubleCosine);
                },
                InterpolatorScales.DoubleCosine);

            if (this.timeSinceLastVisualizedCollision > 1)
            {
                for (int i = 0; i < 20; i++)
                {
                    this.CreateSparkOnLightSpot();
                }

                this.timeSinceLastVisualizedCollision = 0;
            }
        }

        void CreateSparkOnLightSpot()
        {
            // Places the spark at a random distance up to Radius, turned by the light angle plus a
            // random offset of up to half the outer angle either way.
            Vector3D sparkOnLightPos = new Vector3D(0, Matf.Random.Float(this.Radius), 0);
            sparkOnLightPos.RotateZ(-this.ZAngle + 0.5f * Matf.Random.Float(-SpotOuterAngle, SpotOuterAngle));
            sparkOnLightPos = this.Position + sparkOnLightPos;

            SparkParticle particle = new SparkParticle(sparkOnLightPos, false);
            particle.TexturedDrawList.Items[0].Texture = texParticleWhite;
            particle.TexturedDrawList.Items[0].UseDepthTesting = true;
            particle.RenderMoment = RenderMoment.FadeColored;
            particle.Alpha = 0.01f;
            particle.FadesIn = true;

            particle.Update(0, 0);
        }

        /// <summary>
        /// Sets fixed light settings: no shadows, a fog intensity of 0.5, and an 18° inner and 25°
        /// outer cone. The collision test and the flash animation are based on this cone.
        /// </summary>
        void InitLight()
        {
            this.CastsShadows = false;
            this.AffectsGetColorCalculations = false;

            this.FogIlluminationIntensity = 0.5f;
            this.Intensity = 15;

            this.WavingAmplitude = 0.2f;
            this.WavingSpeed = 12;

            this.SpotOuterAngle = 25;
            this.SpotInnerAngle = 18;
        }

        /// <summary>
        /// Moves the hum to the point closest to the listener on the line from the light centre
        /// through a point Radius away, at right angles to the light's Z angle.
        /// </summary>
        void UpdateHumSoundPlayerPos()
        {
            if (this.gameController.playerCharacter != null)
            {
                Vector2D a = this.position.ToVector2D();
                Vector2D perpLine = new Vector2D(this.radius, 0).Rotated((-90 - this.ZAngle).ToRadians());
                Vector2D b = a + perpLine;

                Vector3D closestPoint = Matf.ClosestPointOnLine(a, b, SoundManager.Core.ListenerPosition.ToVector2D()).ToVector3D(0);
                
                this.sndPlayerHum.Position = closestPoint;
            }
        }
        #endregion


        /// <summary>
        /// Must run before Update does anything. The cast requires a GameControllerSingleplayer, so
        /// any other controller type throws InvalidCastException. This is also where the looping
        /// hum is started.
        /// </summary>
        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            this.gameController = (GameControllerSingleplayer)gameControllerThatInitializes;
            this.InitLight();

            this.sndPlayerHum = SoundManager.PlaySound(CheckpointLight.sndHum, this.Position);
            this.UpdateHumSoundPlayerPos();

            base.Init(gameControllerThatInitializes);
        }
    }
}
