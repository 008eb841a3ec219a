/*
 * Turns a physics-driven pickup into a one-time grant of the map. Init either removes the pickup
 * at once, when the map type is already recorded in CollectedItems, or stores the game controller
 * and creates a waving light at the pickup's position. On the first Update where a living
 * character touches the pickup, it records the pickup, creates ObtainedMap, plays a sound, and
 * starts interpolations that flare and fade the light and shrink the sprite. When the shrink ends,
 * the object removes itself, and Remove takes the light with it.
 */
namespace ValraVel.TheSwapper
{
    using AdvanceMath;
    using ValraVel.TrueEngine;
    using ValraVel.TrueEngine.Audio;
    using ValraVel.TrueEngine.Debugging;
    using ValraVel.TrueEngine.Entities;
    using ValraVel.TrueEngine.Physics;
    using ValraVel.TrueEngine.Graphics;

    [EditableAttribute("MapDeviceCollectible", Info="When collided gives the player the map.", EditorImageName="map_viewer_collectible", Group="Dynamic:Collectables")]
    [EditorIcon("map_viewer_collectible", Scale=1.0f)]
    public class MapDeviceCollectible : PhysicalizedTextured, IInitializable
    {
        [FieldStaticInit("map_viewer_collectible")]
        private static IShaderTexture texture;

        private TheSwapGameController gameController;
        private LightPoint light;
        private bool collected = false;

        public MapDeviceCollectible()
            : base(MapDeviceCollectible.texture, new Vector3D(), 64, 64, 3, PhysicsCollisionGroup.Dynamic, true)
        {
            base.PhysicsBody.Friction = 2f;

            base.SetAudioMaterial(AudioMaterial.Metal);

            // In the editor, scaling is switched off, so the pickup keeps its fixed size.
            if(Globals.inEditor)
            {
                this.EditorCustomBehaviour = new EditorCustomBehaviour();
                this.EditorCustomBehaviour.CantBeScaled = true;
            }
        }

        public override void Update(float deltaTime, float realDeltatime)
        {
            // The local collected flag stops this block from running again on later frames while
            // the shrink animation still plays. The CollectedItems check stops any other instance
            // once the type is recorded. A null controller means Init removed the object or has
            // not run yet.
            if(this.gameController != null && 
                !CollectedItems.IsCollected(typeof(MapDeviceCollectible)) &&
                this.gameController.Character != null && 
                this.gameController.Character.IsAlive && 
                !this.collected && 
                this.gameController.Character.CollidesWith(this.BoundingShape))
            {
                this.collected = true;
                CollectedItems.SetCollected(typeof(MapDeviceCollectible));
                new ObtainedMap(this.gameController);

                ISound sound = SoundManager.Get("map_collect");
                SoundManager.PlaySound(sound, new Vector3D());

                // Radius and intensity are captured once, so both phases scale from the starting
                // values. With Init's radius of 150, the first 0.3 phase grows the radius from 150
                // to 300 as value+1 goes from 1 to 2. The second phase then runs value from 1 to
                // 0, taking the radius from 300 to 0 and the intensity from 10 to 0, so the two
                // phases join without a jump.
                float intensity = light.Intensity;
                float radius = light.Radius;
                SceneManager.CurrentScene.InterpolatorManager.Create(
                    0, 1, 0.3f, false, 
                    (_interp0) => {
                        float timesC4 = _interp0.Value + 1;
                        light.Radius = radius * timesC4;
                    }, 
                    (_interp0) => {
                        SceneManager.CurrentScene.InterpolatorManager.Create(
                            1, 0, 0.3f, false, 
                            (_interp5) => {
                                float timesC4 = _interp5.Value * 2;
                                light.Intensity = intensity * _interp5.Value;
                                light.Radius = radius * timesC4;
                            },
                            null,
                            InterpolatorScales.DoubleCosine);
                    },
                    InterpolatorScales.DoubleCosine);

                // scale out the thing
                float scale = this.XScale;
                // Shrinks both scales from the current XScale to zero over 1, and calls Remove
                // only when the interpolation completes; Remove also removes the light.
                SceneManager.CurrentScene.InterpolatorManager.Create(
                    1, 0, 1f, false, 
                    (_interp1) => {
                        float newScale = _interp1.Value * scale;
                        this.XScale = newScale;
                        this.YScale = newScale;
                        this.XScale = newScale;
                        this.YScale = newScale;
                    },
                    (_interp) => {
                        this.Remove();
                    },
                    InterpolatorScales.DoubleCosine);
            }

            base.Update(deltaTime, realDeltatime);

            // This runs after base.Update, so the light sits at the position that update leaves.
            // The light is null when Init removed an already collected pickup.
            if(this.light != null)
            {
                this.light.Position = this.Position;
            }
        }

        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            if(CollectedItems.IsCollected(typeof(MapDeviceCollectible)))
            {
                this.Remove();
                return;
            }
            
            this.gameController = (TheSwapGameController)gameControllerThatInitializes;
            this.light = new LevelLightPoint();
            this.light.Position = this.Position;
            this.light.WavingAmplitude = 0.4f;
            this.light.WavingSpeed = 10;
            this.light.Radius = 150;
            this.light.Intensity = 10;
        }

        public override void Remove()
        {
            if(this.light != null)
            {
                this.light.Remove();
            }

            base.Remove();
        }
    }
}
