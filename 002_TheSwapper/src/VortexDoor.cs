/*
 * Holds two editor entities. VortexDoor pulls physics bodies toward its center: Init subscribes to
 * the physics sub-update, which applies a negative-power explosion on each sub-step, Remove
 * unsubscribes, and Update spawns distortion particles that travel from random points to the
 * center. CutsceneIntroSpaceship creates a cutscene ship in Init and flies it along X each Update
 * while the camera follows and turns. It can also ease in from a depth-of-field blur and queue a
 * level change once the ship passes its end point; Remove also removes the ship.
 */
using System;
using System.Collections.Generic;
using TE;
using TE.Graphics.Shaders;
using AdvanceMath;
using System.Reflection;

namespace TheSwapper
{
    [EditableAttribute("VortexDoor", Group = "Physicalized:Forces")]
    [Obfuscation(Feature = "properties renaming")]
    public class VortexDoor : Entity, IInitializable
    {
        float timeSinceParticleSpawn = 0;

        /// <summary>
        /// Bodies pulled when AffectsCharacters is false; when it is true, only the characters
        /// group is used instead.
        /// </summary>
        readonly PhysicsCollisionGroup groups = PhysicsCollisionGroup.Group3Collidables | PhysicsCollisionGroup.Group2DynamicPhysics;
        readonly PhysicsCollisionGroup groupsWithCharacters = PhysicsCollisionGroup.Characters;

        public VortexDoor()
        {
            isUpdatedAlways = true;

            // The bounding sphere of 128 is separate from the pull Radius of 1280.
            BoundingShape = new Sphere3D(new Vector3D(), 128);

            Radius = 1280;
            Power = 1000;
        }

        [EditableAttribute("Radius")]
        public float Radius { get; set; }

        [EditableAttribute("Power")]
        public float Power { get; set; }

        [EditableAttribute("AffectsCharacters")]
        public bool AffectsCharacters { get; set; }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            //spawn particles
            float delay = 1 / 30f;
            timeSinceParticleSpawn += deltaTime;
            // Spawns at most one particle per Update, at about 30 per second. Subtracting the
            // delay keeps the remainder, so a 0.1 s frame spawns one particle and carries 0.0667
            // forward, catching up over the next frames.
            if (timeSinceParticleSpawn > delay)
            {
                timeSinceParticleSpawn -= delay;

                float radius = Radius;

                // A point at distance Matf.Random.Float(radius) along X, turned by a random angle
                // about Z around Position.
                Vector3D randomVector = new Vector3D(Matf.Random.Float(radius), 0, 0);
                randomVector.RotateZ(Matf.Random.DegreeAngle());

                new ParticleVortexDistortion(Position + randomVector, Position);
            }
        }

        public override void Remove()
        {
            // Pairs with the subscription in Init, so a removed door stops pulling.
            PhysicsManager.Core.PhysicsSubUpdateNotifier -= Core_PhysicsSubUpdateNotifier;

            base.Remove();
        }

        private void Core_PhysicsSubUpdateNotifier(float deltaTime)
        {
            // Negative power makes the explosion pull inward, scaled by the sub-step time: Power
            // 1000 and a 0.01 s sub-step give -10.
            if (AffectsCharacters)
                PhysicsManager.Core.CreateExplosion(Position.ToVector2D(), Radius, -Power * deltaTime, groupsWithCharacters, null);
            else
                PhysicsManager.Core.CreateExplosion(Position.ToVector2D(), Radius, -Power * deltaTime, groups, null);
        }

        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            PhysicsManager.Core.PhysicsSubUpdateNotifier += Core_PhysicsSubUpdateNotifier;
        }
    }

    [EditableAttribute("CutsceneIntroSpaceship", EditorImageName = "cutscene_editoricon", Group = "Cutscenes")]
    [EditorIcon("cutscene_editoricon")]
    [Obfuscation(Feature = "properties renaming")]
    public class CutsceneIntroSpaceship : Cutscene
    {
        SpaceshipCutscene ship;


        readonly KeyboardState keyboard = InputManager.GetInput(0).KeyboardState;


        public CutsceneIntroSpaceship()
        {
            TargetLevelName = "";

            SpaceshipSpeed = 300;

            CameraRotationSpeed = 0.1f;
            CameraStartZ = -5280;

            SpacehipScale = 1;

            ShipLightScale = 1;
        }



        public override void Init(GameControllerBase gameController)
        {
            // Scale and light scale are read once here, so later edits do not resize the existing
            // ship.
            ship = new SpaceshipCutscene(SpacehipScale, ShipLightScale);
            ship.ZAngle = 90;
            GraphicsManager.Camera.Angle.Z = -30;

            origBlurDof = gameController.StartPostFxBlurDOF;
            origBlurFocalPoint = gameController.StartPostFxBlurFocalPoint;
            if (StartBlurrinessTime > 0 && StartBlurFadeoutTime > 0)
            {
                gameController.StartPostFxBlurFocalPoint = -2 * origBlurDof;
                gameController.StartPostFxBlurDOF = 0;
                SceneManager.CurrentScene.DelayManager.Create(StartBlurrinessTime, false, false, delegate(Delay d)
                {
                    SceneManager.CurrentScene.InterpolatorManager.Create(0, 1, StartBlurFadeoutTime, false, i =>
                    {
                        gameController.StartPostFxBlurFocalPoint = Matf.LinearInterpolate(-2f * origBlurDof, origBlurFocalPoint, i.Value);
                        gameController.StartPostFxBlurDOF = Matf.LinearInterpolate(0, origBlurDof, i.Value);
                    }, null);
                    
                });
            }

            base.Init(gameController);
        }

        /// <summary>
        /// Original blur values, restored by the fade-in interpolation as in the attract-mode
        /// cutscene.
        /// </summary>
        float origBlurDof;
        float origBlurFocalPoint;

        public override void Update(float deltaTime, float realDeltaTime)
        {
            // In the editor nothing moves and base.Update is skipped.
            if (Globals.inEditor)
            {
                return;
            }

            if (ship != null && gameController != null)
            {
                ship.XPosition += deltaTime * SpaceshipSpeed;

                // The end point is relative to this entity: at X 1000 with EndXPosition 5000, the
                // change triggers once the ship passes 6000.
                if (ship.XPosition > XPosition + EndXPosition)
                {
                    // With the default empty TargetLevelName the ship flies on and no level change
                    // happens; unlike the attract mode, DontSaveProgress is not set.
                    if (!string.IsNullOrEmpty(TargetLevelName))
                    {
                        gameController.SetChangeLevelDataForFadeOut(new PlayerSpawnInfo(TargetLevelName, TargetLevelDoorId));
                        gameController.FadeOut();
                    }
                }

                gameController.camera.TargetPosition = ship.Position;
                gameController.camera.TargetPosition.Z = -CameraStartZ;
                gameController.camera.TargetAngle += CameraRotationSpeed * deltaTime;
            }

            base.Update(deltaTime, realDeltaTime);
        }

        [EditableAttribute("TargetLevelName")]
        public string TargetLevelName
        {
            get;
            set;
        }

        [EditableAttribute("TargetLevelDoorId")]
        public int TargetLevelDoorId
        {
            get;
            set;
        }

        public override void Remove()
        {
            if (ship != null)
                ship.Remove();

            base.Remove();
        }

        [EditableAttribute("EndPosition")]
        public int EndXPosition
        {
            get;
            set;
        }

        [EditableAttribute("SpaceshipSpeed")]
        public float SpaceshipSpeed
        {
            get;
            set;
        }

        [EditableAttribute("CameraRotationSpeed")]
        public float CameraRotationSpeed
        {
            get;
            set;
        }

        [EditableAttribute("CameraStartZ")]
        public float CameraStartZ
        {
            get;
            set;
        }

        [EditableAttribute("SpacehipScale")]
        public float SpacehipScale
        {
            get;
            set;
        }

        [EditableAttribute("StartBlurrinessTime")]
        public float StartBlurrinessTime
        {
            get;
            set;
        }

        [EditableAttribute("StartBlurFadeoutTime")]
        public float StartBlurFadeoutTime
        {
            get;
            set;
        }

        [EditableAttribute("ShipLightScale")]
        public float ShipLightScale
        {
            get;
            set;
        }
    }
}
