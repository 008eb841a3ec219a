/*
 * A one-time pickup: when the living player character touches it, it records a progress key for
 * its type, removes living clones, saves the player's position as the respawn point, then animates
 * its light and sprite before removing itself. Init must run before Update does anything, because
 * Init supplies the game controller and creates the light. Init also removes the entity at once if
 * the key already exists. The same key hides its map marker through ShouldBeVisibleOnMap.
 */
using AdvanceMath;
using ValraVel.TrueEngine;
using ValraVel.TrueEngine.Audio;
using ValraVel.TrueEngine.Entities;
using ValraVel.TrueEngine.Graphics;
using ValraVel.TrueEngine.Physics;
using System;
using System.Collections.Generic;

namespace ValraVel.TheSwapper
{
    [Editable("SwappingPowerupCollectible", Info = "When collided gives the player the ability to swap.", EditorImageName = "map_viewer_collectible", Group = "Dynamic:Collectables")]
    [EditorIcon("map_viewer_collectible", Scale = 1f)]
    public class SwappingPowerupCollectible : PhysicalizedTextured, IInitializable, IMapRenderableObject
    {
        /// <summary>
        /// Filled by FieldStaticInit from the named keys and shared by every instance.
        /// </summary>
        [FieldStaticInit("map_viewer_collectible")]
        private static IShaderTexture collectibleTexture;

        [FieldStaticInit("map_attentionicon")]
        private static ITexture attentionIconTexture;

        [FieldStaticInit("map_light_ring")]
        private static ITexture lightRingTexture;

        [FieldStaticInit("map_swappingpowerup")]
        private static TranslatedString mapDescription;

        private GameControllerBaseImpl gameController;

        private LightPoint light;

        /// <summary>
        /// Set at the start of Collect so the overlap check in Update fires only once while the
        /// shrink animation still runs.
        /// </summary>
        private bool collected;

        private Vector2D renderPosOnMap;

        private MapRenderableObjectInfo info;

        public AdvanceMath.Vector2D RenderPosOnMap
        {
            get
            {
                return renderPosOnMap;
            }
            set
            {
                renderPosOnMap = value;
            }
        }

        public string Description => (string)mapDescription;

        public MapRenderableObjectInfo Info
        {
            get
            {
                return info;
            }
            set
            {
                info = value;
            }
        }

        /// <summary>
        /// The key is stored per type, so collecting any one instance hides every instance of this
        /// class on the map.
        /// </summary>
        public bool ShouldBeVisibleOnMap => !ItemHelper.HasItemProgressKey(typeof(SwappingPowerupCollectible));

        public SwappingPowerupCollectible()
            : base(collectibleTexture, default(Vector3D), 64f, 64f, 3f, PhysicsCollisionGroup.Collectibles, true)
        {
            PhysicsBody.Friction = 2f;
            SetAudioMaterial(Program.Assets.physicsMaterialMetalGeneric);
            // In the editor this object is marked as not scalable.
            if (Globals.inEditor)
            {
                EditorCustomBehaviour = new EditorCustomBehaviour();
                EditorCustomBehaviour.CantBeScaled = true;
            }
        }

        public override void Update(float deltaTime, float realDeltatime)
        {
            // gameController stays null until Init assigns it, so an uninitialised entity never
            // collects.
            if (gameController != null && !ItemHelper.HasItemProgressKey(typeof(SwappingPowerupCollectible)) && gameController.playerCharacter != null && gameController.playerCharacter.IsAlive && !collected && gameController.playerCharacter.CollidesWith(BoundingShape))
            {
                Collect();
                // Copying the player's gravity flip and position with UseSpawnPosition makes this
                // spot the respawn point. Saving the profile right away stores it together with
                // the new progress key.
                gameController.spawnInfo.IsCharacterGravityFlipped = gameController.playerCharacter.IsFlippedAroundXAxis;
                gameController.spawnInfo.SpawnPositionX = gameController.playerCharacter.XPosition;
                gameController.spawnInfo.SpawnPositionY = gameController.playerCharacter.YPosition;
                gameController.spawnInfo.UseSpawnPosition = true;
                ProfileManager.CurrentProfile.SetCurrentPlayerPosition(gameController.spawnInfo);
                ProfileManager.CurrentProfile.SaveAll();
            }
            base.Update(deltaTime, realDeltatime);
            // light is null before Init. Following Position keeps the glow on the body as physics
            // moves it.
            if (light != null)
            {
                light.Position = Position;
            }
        }

        private void Collect()
        {
            collected = true;
            ItemHelper.AddItemProgressKey(GetType());
            List<ICharacterControllable> characterEntities = gameController.CharacterEntities;
            // Walks backwards, so removing a clone from this list during the loop skips no
            // remaining entry.
            for (int num = characterEntities.Count - 1; num > -1; num--)
            {
                ICharacterControllable characterControllable = characterEntities[num];
                if (characterControllable != null && characterControllable.IsClone && characterControllable.IsAlive)
                {
                    characterControllable.FadeOutAndRemove();
                }
            }
            ISound sound = SoundManager.Get(eb.azw(571733510));
            SoundManager.PlaySound(sound, default(Vector3D));
            // Originals are captured so each frame scales from them rather than compounding. With
            // Init's values, the radius goes from 150 to 300 in 0.3 s. The nested interpolator
            // then runs b from 1 to 0, taking the radius from 300 to 0 and the intensity from 10
            // to 0.
            float intensity = light.Intensity;
            float scaleModifiyableRadius = light.Radius;
            SceneManager.CurrentScene.InterpolatorManager.Create(0f, 1f, 0.3f, false, delegate (Interpolator a)
            {
                float value = a.Value + 1f;
                light.Radius = scaleModifiyableRadius * value;
            }, delegate (Interpolator a)
            {
                SceneManager.CurrentScene.InterpolatorManager.Create(1f, 0f, 0.3f, false, delegate (Interpolator b)
                {
                    float value2 = b.Value * 2f;
                    light.Intensity = intensity * b.Value;
                    light.Radius = scaleModifiyableRadius * value2;
                }, null, InterpolatorScales.DoubleCosine);
            }, InterpolatorScales.DoubleCosine);
            // The sprite scales from its current X scale to 0 over one second, and both axes take
            // the X value. Completion calls OnShrinkFinished.
            float xScale = XScale;
            SceneManager.CurrentScene.InterpolatorManager.Create(1f, 0f, 1f, false, delegate (Interpolator a)
            {
                float value = a.Value * xScale;
                XScale = value;
                YScale = value;
                XScale = value;
                YScale = value;
            }, OnShrinkFinished, InterpolatorScales.DoubleCosine);
        }

        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            // If this profile already owns the power-up, the entity is removed before any light is
            // created.
            if (ItemHelper.HasItemProgressKey(typeof(SwappingPowerupCollectible)))
            {
                Remove();
                return;
            }
            gameController = (GameControllerBaseImpl)gameControllerThatInitializes;
            light = new LightPointDodgerBlue();
            light.Position = Position;
            light.WavingAmplitude = 0.4f;
            light.WavingSpeed = 10f;
            light.Radius = 150f;
            light.Intensity = 10f;
        }

        public override void Remove()
        {
            if (light != null)
            {
                light.Remove();
            }
            base.Remove();
        }

        public void DrawOnMap(ref MapRenderableObjectRenderData data)
        {
            // The icon's alpha is the map alpha tripled and capped at 1. For example, a map alpha
            // of 0.2 gives 0.6, and any value from one third up gives full opacity.
            float a = data.color.A;
            float num = 1f;
            float scaleY = 0.3f * data.scaleMult * num;
            ColorF color = new ColorF(1f, 1f, 1f, Math.Min(a * 3f, 1f));
            attentionIconTexture.Draw(RenderPosOnMap.X, RenderPosOnMap.Y, 0f, 0f, scaleY, scaleY, color, BlendingMode.Additive);
            color = ColorF.DodgerBlue;
            color.A = Math.Min(a * 3f, 1f);
            // The ring keeps the blue colour but takes its alpha from data.lightRingAlpha, and its
            // radius is 1.5 times the given ring radius.
            ColorF color2 = color;
            color2.A = data.lightRingAlpha;
            lightRingTexture.Draw(RenderPosOnMap.X, RenderPosOnMap.Y, 0f, 0f, data.lightRingRadius * 1.5f, data.lightRingRadius * 1.5f, color2, BlendingMode.Additive);
        }

        /// <summary>
        /// Removing the entity also removes its light through the Remove override.
        /// </summary>
        private void OnShrinkFinished(Interpolator a)
        {
            Remove();
        }
    }
}
