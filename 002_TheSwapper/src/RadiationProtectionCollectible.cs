/*
 * Implements a physical pickup that grants radiation protection once per profile. The pickup is
 * keyed by its type. Init removes it at once if the item's progress key is already stored;
 * otherwise it adds a waving blue light. While the key is missing, Update waits for the live
 * player to touch it. OnCollect then stores the key, shows a HUD notice, plays a sound, pulses the
 * light, shrinks the body away and saves the player's position. On the map it shows an attention
 * icon and a light ring until collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdvanceMath;
using TE;

namespace TheSwapper
{
    [EditorIcon("map_viewer_collectible", Scale = 1)]
    [Editable("RadiationProtectionCollectible", EditorImageName = "map_viewer_collectible", Group = "Dynamic:Collectables"
        , Info = "When collided gives the player extra radiation protection")]
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    public class RadiationProtectionCollectible : PhysicalizedTextured, IInitializable, IMapRenderableObject
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public RadiationProtectionCollectible()
            : base(texture, new AdvanceMath.Vector3D(), 64, 64, 3, PhysicsCollisionGroup.MetalGeneric, true)
        {
            // High friction keeps the pickup from sliding.
            PhysicsBody.Friction = 2;
            this.SetAudioMaterial(Program.Assets.physicsMaterialMetalGeneric);

            if (Globals.inEditor)
            {
                EditorCustomBehaviour = new TE.EditorCustomBehaviour();
                EditorCustomBehaviour.CantBeScaled = true;
            }
        }

        public override void Update(float deltaTime, float realDeltatime)
        {
            // The check is keyed by type rather than by instance. Once any one of these pickups is
            // collected, every instance stops checking for the player.
            if (gameController != null && !ItemHelper.HasItemProgressKey(typeof(RadiationProtectionCollectible)))
            {
                if (gameController.playerCharacter != null && gameController.playerCharacter.IsAlive)
                {
                    if (!collected)
                    {
                        if (gameController.playerCharacter.CollidesWith(BoundingShape))
                        {
                            OnCollect();
                        }
                    }
                }
            }
            // The light is moved after the base update, so it follows wherever physics has put the
            // body this frame.
            base.Update(deltaTime, realDeltatime);
            if (light != null)
            {
                light.Position = Position;
            }
        }

        private void OnCollect()
        {
            // Set first, so that the touch check cannot call OnCollect again while the body
            // shrinks over the next second.
            collected = true;

            ItemHelper.AddItemProgressKey(this.GetType());

            ItemCollectedHud hud = new ItemCollectedHud(gameController, "item_acquired_radiationprotection");

            ISound snd = SoundManager.Get("item_acquired_radiationprotection");
            SoundManager.PlaySound(snd, new AdvanceMath.Vector3D());

            // The starting values are captured so both light phases scale from them. Each phase
            // lasts 0.3 s. In the first, the radius grows to double (f = value + 1). In the
            // second, the intensity falls to 0 and the radius shrinks from double to 0. A 150
            // radius goes 150, 300, 0.
            float lightIntensity = light.Intensity;
            float lightRadius = light.Radius;

            SceneManager.CurrentScene.InterpolatorManager.Create(0, 1, 0.3f, false, delegate(Interpolator interp)
            {
                float f = interp.Value + 1;
                light.Radius = lightRadius * f;
            }
            , delegate(Interpolator interp2)
            {
                SceneManager.CurrentScene.InterpolatorManager.Create(1, 0, 0.3f, false, delegate(Interpolator interp)
                {
                    float f = interp.Value * 2;
                    light.Intensity = lightIntensity * interp.Value;
                    light.Radius = lightRadius * f;
                }
                , null, InterpolatorScales.DoubleCosine);
            }, InterpolatorScales.DoubleCosine);


            // The scale shrinks from its current value to 0 over one second. The Remove at the end
            // also removes the light.
            float bakeScale = XScale;
            SceneManager.CurrentScene.InterpolatorManager.Create(1, 0, 1, false, delegate(Interpolator interp)
            {
                float bs = interp.Value * bakeScale;
                XScale = bs;
                YScale = bs;
                XScale = bs;
                YScale = bs;
            }
            , delegate(Interpolator interp)
            {
                Remove();
            }, InterpolatorScales.DoubleCosine);
            // The save happens immediately, not after the shrink animation finishes.
            Save();
        }

        private void Save()
        {
            // The respawn point becomes the player's current position and gravity flip in the
            // current level. ReturnToAfterDeathPosition is cleared, and then the whole profile is
            // written.
            gameController.spawnInfo.SpawnPositionX = gameController.playerCharacter.XPosition;
            gameController.spawnInfo.SpawnPositionY = gameController.playerCharacter.YPosition;
            gameController.spawnInfo.IsCharacterGravityFlipped = gameController.playerCharacter.IsFlippedAroundXAxis;
            gameController.spawnInfo.UseSpawnPosition = true;
            gameController.spawnInfo.ReturnToAfterDeathPosition = false;
            gameController.spawnInfo.CurrentLevelName = gameController.CurrentLevelName;
            ProfileManager.CurrentProfile.SetCurrentPlayerPosition(gameController.spawnInfo);
            ProfileManager.CurrentProfile.SaveAll();
        }

        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            // A pickup already collected in this profile is removed before it gets a light or a
            // controller.
            if (ItemHelper.HasItemProgressKey(typeof(RadiationProtectionCollectible)))
            {
                Remove();
            }
            else
            {
                this.gameController = gameControllerThatInitializes as GameControllerBaseImpl;
                // The light exists only on this path. Update and Remove check it for null.
                light = new LightPointDodgerBlue();
                light.Position = Position;
                light.WavingAmplitude = 0.4f;
                light.WavingSpeed = 10;
                light.Radius = 150;
                light.Intensity = 10;
            }
        }

        public override void Remove()
        {
            if (light != null)
            {
                light.Remove();
            }
            base.Remove();
        }

        #region IMapRenderableObject Implementation

        public AdvanceMath.Vector2D RenderPosOnMap { get; set; }

        [FieldStaticInit("map_attentionicon")]
        private static TE.ITexture texMapIcon;

        [FieldStaticInit("map_light_ring")]
        private static TE.ITexture texLightRing;

        [FieldStaticInit("map_viewer_collectible")]
        private static TE.IShaderTexture texture;

        public void DrawOnMap(ref MapRenderableObjectRenderData data)
        {
            // Nothing is drawn once the item is collected, matching ShouldBeVisibleOnMap.
            if (ItemHelper.HasItemProgressKey(typeof(RadiationProtectionCollectible)))
            {
                return;
            }
            float alpha = data.color.A;

            float scale = 1;
            // The icon size follows the map's scale multiplier. A multiplier of 2 gives 0.6.
            float xs = 0.3f * data.scaleMult * scale;

            ColorF col = new ColorF(1, 1, 1, Math.Min(alpha * 3, 1));
            texMapIcon.Draw(RenderPosOnMap.X, RenderPosOnMap.Y, 0, 0, xs, xs, col);

            col = TE.ColorF.DodgerBlue;
            col.A = Math.Min(alpha * 3, 1);
            ColorF lightRingCol = col;
            lightRingCol.A = data.lightRingAlpha;
            // The ring is drawn at 1.5 times the map's ring radius, with alpha taken from the map
            // data.
            texLightRing.Draw(RenderPosOnMap.X, RenderPosOnMap.Y, 0, 0, data.lightRingRadius * 1.5f, data.lightRingRadius * 1.5f, lightRingCol);
        }

        public string Description
        {
            get { return "Radiation protection gear"; }
        }

        public MapRenderableObjectInfo Info { get; set; }

        public bool ShouldBeVisibleOnMap
        {
            get { return !ItemHelper.HasItemProgressKey(typeof(RadiationProtectionCollectible)); }
        }

        #endregion IMapRenderableObject Implementation

        private GameControllerBaseImpl gameController;
        private LightPoint light;
        /// <summary>
        /// Set once in OnCollect and never cleared.
        /// </summary>
        private bool collected;
    }
}
