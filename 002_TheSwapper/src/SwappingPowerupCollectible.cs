/*
 * A collectible that grants the swap ability when the player touches it, then plays an effect,
 * saves progress and disappears. Init removes it at once if the item's progress key already
 * exists; otherwise Init stores the game controller and creates a blue point light. Update checks
 * for pickup and keeps the light on the body. On pickup the item records the progress key, fades
 * out living clones, animates the light and shrinks itself before removal. Update then stores the
 * player's position as the spawn point and saves the profile. The item is drawn on the map until
 * it is collected.
 */
using System.Reflection;
using AdvanceMath;
using TE;

namespace TheSwapper
{
    [Editable("SwappingPowerupCollectible", Info = "When collided gives the player the ability to swap.", EditorImageName = "map_viewer_collectible", Group = "Dynamic:Collectables")]
    [EditorIcon("map_viewer_collectible", Scale = 1f)]
    [Obfuscation(Feature = "properties renaming")]
    public class SwappingPowerupCollectible : PhysicalizedTextured, IInitializable, IMapRenderableObject
    {
        // Initializers
        [FieldStaticInit("map_viewer_collectible")]
        static IShaderTexture texture;
        [FieldStaticInit("map_attentionicon")]
        static ITexture texMapIcon;
        [FieldStaticInit("map_light_ring")]
        static ITexture texLightRing;
        [FieldStaticInit("map_swappingpowerup")]
        static TranslatedString strMapDescription;

        /// <summary>
        /// Set only by Init; while this is null, the pickup check in Update fails.
        /// </summary>
        GameControllerBaseImpl gameController;
        LightPoint light;
        /// <summary>
        /// Prevents OnCollect from running again during the one-second shrink before removal.
        /// </summary>
        bool collected;

        public SwappingPowerupCollectible()
            : base(texture, default(Vector3D), 64, 64, 3, PhysicsCollisionGroup.PowerupPickuppablePhysics, true)
        {
            PhysicsBody.Friction = 2;
            SetAudioMaterial(Program.Assets.physicsMaterialMetalGeneric);

            if (Globals.inEditor)
            {
                EditorCustomBehaviour = new EditorCustomBehaviour();
                EditorCustomBehaviour.CantBeScaled = true;
            }
        }

        public override void Update(float deltaTime, float realDeltatime)
        {
            // SwappingPowerupCollectible can be picked up
            var cond = gameController != null &&
                !ItemHelper.HasItemProgressKey(typeof(SwappingPowerupCollectible)) &&
                gameController.playerCharacter != null &&
                gameController.playerCharacter.IsAlive;

            // Both the progress key check and this flag block a second pickup, and OnCollect sets
            // both.
            if (cond && !collected && gameController.playerCharacter.CollidesWith(BoundingShape))
            {
                OnCollect();

                // The saved profile gets the player's position and gravity flip as they are at the
                // moment of pickup.
                gameController.spawnInfo.IsCharacterGravityFlipped = gameController.playerCharacter.IsFlippedAroundXAxis;
                gameController.spawnInfo.SpawnPositionX = gameController.playerCharacter.XPosition;
                gameController.spawnInfo.SpawnPositionY = gameController.playerCharacter.YPosition;
                gameController.spawnInfo.UseSpawnPosition = true;

                ProfileManager.CurrentProfile.SetCurrentPlayerPosition(gameController.spawnInfo);
                ProfileManager.CurrentProfile.SaveAll();
            }

            base.Update(deltaTime, realDeltatime);

            if (light != null)
            {
                light.Position = Position;
            }
        }

        void OnCollect()
        {
            collected = true;
            ItemHelper.AddItemProgressKey(GetType());

            var chars = gameController.CharacterEntities;
            // Walks the list backwards so that, if FadeOutAndRemove drops a clone from the list,
            // the indices not yet visited stay valid.
            for (int i = chars.Count - 1; i >= 0; i--)
            {
                var c = chars[i];
                if (c != null && c.IsClone && c.IsAlive)
                {
                    c.FadeOutAndRemove();
                }
            }

            var sound = SoundManager.Get("item_acquired_swappingpowerup");
            SoundManager.PlaySound(sound, default(Vector3D));

            // light shenanigans
            var initialLightIntensity = light.Intensity;
            var initialLightRadius = light.Radius;
            SceneManager.CurrentScene.InterpolatorManager.Create(0, 1, 0.3f, false, (interp) =>
            {
                // First 0.3 seconds: the value runs from 1 to 2, so a radius of 150 grows to 300.
                float value = interp.Value + 1;
                light.Radius = initialLightRadius * value;
            }, (interp2) =>
            {
                SceneManager.CurrentScene.InterpolatorManager.Create(1, 0, 0.3f, false, (interp) =>
                {
                    // Second 0.3 seconds: the interpolation runs from 1 to 0, scaling intensity by
                    // v and radius by 2v. The radius falls from twice its start value to zero
                    // together with the intensity.
                    float value = interp.Value*2;
                    light.Intensity = initialLightIntensity*interp.Value;
                    light.Radius = initialLightRadius * value;
                }, null, InterpolatorScales.DoubleCosine);
            }, InterpolatorScales.DoubleCosine);

            // dissolve shenanigans
            var initialScale = XScale;
            // Shrinks uniformly from the current X scale to zero over one second, then calls
            // Remove, which also removes the light.
            SceneManager.CurrentScene.InterpolatorManager.Create(1, 0, 1, false, (interp) =>
            {
                float value = interp.Value * initialScale;
                XScale = value;
                YScale = value;
                XScale = value;
                YScale = value;
            }, (interp) =>
            {
                Remove();
            }, InterpolatorScales.DoubleCosine);
        }

        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            // The item was already collected in this profile, so it is dropped as soon as it is
            // initialised.
            if (ItemHelper.HasItemProgressKey(typeof(SwappingPowerupCollectible)))
            {
                Remove();
                return;
            }

            gameController = (GameControllerBaseImpl)gameControllerThatInitializes;

            light = new LightPointDodgerBlue();
            light.Position = Position;
            light.WavingAmplitude = 0.4f;
            light.WavingSpeed = 10;
            light.Radius = 150;
            light.Intensity = 10;
        }

        #region Overrides of PhysicsEntityDefault
        public override void Remove()
        {
            // The light is a separate entity, so it has to be removed here along with the
            // collectible.
            if (light != null)
            {
                light.Remove();
            }

            base.Remove();
        }
        #endregion

        #region IMapRenderableObject
        public Vector2D RenderPosOnMap { get; set; }

        public void DrawOnMap(ref MapRenderableObjectRenderData data)
        {
            float renderAlpha = data.color.A;
            float specialAnimationMultiplier = 1f;
            float size = 0.3f * data.scaleMult * specialAnimationMultiplier;

            // Map alpha is tripled and capped at 1: a render alpha of 0.2 draws the icon at 0.6.
            var color = new ColorF(1, 1, 1, System.Math.Min(renderAlpha * 3, 1));
            texMapIcon.Draw(RenderPosOnMap.X, RenderPosOnMap.Y, 0, 0, size, size, color, BlendingMode.Additive);
            
            color = ColorF.DodgerBlue;
            color.A = System.Math.Min(renderAlpha * 3, 1);

            var ringColor = color;
            ringColor.A = data.lightRingAlpha;
            // The ring takes its alpha from the map data and is drawn at 1.5 times the ring radius
            // that data gives.
            texLightRing.Draw(RenderPosOnMap.X, RenderPosOnMap.Y, 0, 0, data.lightRingRadius * 1.5f, data.lightRingRadius * 1.5f, ringColor, BlendingMode.Additive);
        }

        public string Description { get { return strMapDescription; } }

        public MapRenderableObjectInfo Info { get; set; }

        public bool ShouldBeVisibleOnMap
        {
            get
            {
                // The item is hidden on the map once the progress key exists, which matches the
                // removal in Init.
                return !ItemHelper.HasItemProgressKey(typeof(SwappingPowerupCollectible));
            }
        }
        #endregion
    }
}
