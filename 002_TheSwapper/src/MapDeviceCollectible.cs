/*
 * Gives the player the map the first time it is touched. Init removes the item at once if the map
 * progress key already exists. Otherwise Init stores the controller and creates a waving blue
 * point light. Each Update checks for a living player touching the bounding shape, triggers
 * OnCollect once and keeps the light on the item. OnCollect records the key, shows the map HUD and
 * plays a sound. It then flares and fades the light over 0.6 s and shrinks the item to zero over 1
 * s, and removes the item when the shrink ends. Remove also removes the light.
 */
using AdvanceMath;
using System.Collections.Generic;
using System.Reflection;
using TE;

namespace TheSwapper
{
    [Obfuscation(Feature = "properties renaming")]
    [Editable("MapDeviceCollectible", Info = "When collided gives the player the map.", EditorImageName = "map_viewer_collectible", Group = "Dynamic:Collectables")]
    [EditorIcon("map_viewer_collectible", Scale = 1f)]
    public class MapDeviceCollectible : PhysicalizedTextured, IInitializable
    {
        [FieldStaticInit("map_viewer_collectible")]
        private static IShaderTexture texture;

        private GameControllerBaseImpl gameController;
        private LightPoint light;
        /// <summary>
        /// This is a second guard beside the progress key, so OnCollect cannot run twice while the
        /// item shrinks under the player.
        /// </summary>
        private bool collected;

        public MapDeviceCollectible()
            : base(texture, default(Vector3D), 64f, 64f, 3f, PhysicsCollisionGroup.Items, sleepUntilCollision: true)
        {
            this.PhysicsBody.Friction = 2f;
            this.SetAudioMaterial(Program.Assets.physicsMaterialMetalGeneric);
            if (Globals.inEditor)
            {
                this.EditorCustomBehaviour = new EditorCustomBehaviour();
                this.EditorCustomBehaviour.CantBeScaled = true;
            }
        }

        public override void Update(float deltaTime, float realDeltatime)
        {
            // Before Init, gameController is null, so nothing is collected. Once the key exists,
            // collection never triggers.
            if (this.gameController != null && 
                !ItemHelper.HasItemProgressKey(typeof(MapDeviceCollectible)) && 
                this.gameController.playerCharacter != null &&
                this.gameController.playerCharacter.IsAlive && 
                !this.collected &&
                this.gameController.playerCharacter.CollidesWith(this.BoundingShape))
            {
                this.OnCollect();
            }

            base.Update(deltaTime, realDeltatime);

            if (this.light != null)
            {
                this.light.Position = this.Position;
            }
        }

        private void OnCollect()
        {
            this.collected = true;

            ItemHelper.AddItemProgressKey(typeof(MapDeviceCollectible));

            new MapDeviceCollectedHud(this.gameController);
            ISound sound = SoundManager.Get("item_acquired_mapdevice");
            SoundManager.PlaySound(sound, default(Vector3D));

            // The base values are read before animating, so both stages scale from the original
            // light rather than from already-changed values.
            float lightIntensity = this.light.Intensity;
            float lightRadius = this.light.Radius;

            // The first stage lasts 0.3 s: its value goes 0→1, so the radius grows to double. The
            // second stage lasts 0.3 s: its value goes 1→0, taking the radius from double down to
            // 0 and the intensity from full to 0. With the radius of 150 set in Init, that is
            // 150→300→0.
            SceneManager.CurrentScene.InterpolatorManager.Create(0f, 1f, 0.3f, false, interp =>
                {
                    float lightMultiplier = interp.Value + 1f;
                    this.light.Radius = lightRadius * lightMultiplier;
                }, interp2 => 
                    {
                        SceneManager.CurrentScene.InterpolatorManager.Create(1f, 0f, 0.3f, false, interp =>
                        {
                            float lightMultiplier2 = interp.Value * 2f;
                            this.light.Intensity = lightIntensity * interp.Value;
                            this.light.Radius = lightRadius * lightMultiplier2;
                        }, null, InterpolatorScales.DoubleCosine);    
                    }, InterpolatorScales.DoubleCosine);

            // The shrink starts from the current XScale and applies the same value to both axes.
            // Its completion calls Remove, which also removes the light.
            float scale = this.XScale;
            
            SceneManager.CurrentScene.InterpolatorManager.Create(1f, 0f, 1f, false, interp =>
                {
                    float value = interp.Value * scale;
                    this.XScale = value;
                    this.YScale = value;
                    this.XScale = value;
                    this.YScale = value;
                }, interp => 
                    {
                        this.Remove();
                    }, InterpolatorScales.DoubleCosine);
        }

        #region Implementation of IInitializable

        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            // An already-collected map removes itself before the light is created, so Remove finds
            // the light null.
            if (ItemHelper.HasItemProgressKey(typeof(MapDeviceCollectible)))
            {
                this.Remove();
                return;
            }

            this.gameController = (GameControllerBaseImpl)gameControllerThatInitializes;

            this.light = new LightPointDodgerBlue();
            this.light.Position = this.Position;
            this.light.WavingAmplitude = 0.4f;
            this.light.WavingSpeed = 10f;
            this.light.Radius = 150f;
            this.light.Intensity = 10f;
        }

        #endregion

        public override void Remove()
        {
            if (this.light != null)
            {
                this.light.Remove();
            }

            base.Remove();
        }
    }
}
