/*
 * Oxygen tank pickup that follows the same path as the map pickup. Init removes it when its type
 * is already in CollectedItems, or else sets up the controller and a light. The first contact with
 * a living character records the pickup, creates ObtainedOxygenTank, plays "oxtk_collect", flares
 * the light, and shrinks the sprite before the object removes itself. On pickup it also copies the
 * character's position, gravity flip and level into the controller's Values and saves them to the
 * current profile. DrawOnMap shows an attention icon and a blue ring at RenderPosOnMap until the
 * tank is collected.
 */
namespace ValraVel.TheSwapper
{
    using System;
    using AdvanceMath;
    using ValraVel.TrueEngine;
    using ValraVel.TrueEngine.Audio;
    using ValraVel.TrueEngine.Debugging;
    using ValraVel.TrueEngine.Entities;
    using ValraVel.TrueEngine.Physics;
    using ValraVel.TrueEngine.Graphics;

    [EditableAttribute("OxygenTankCollectible", Info="When collided gives the player the oxygen tank.", EditorImageName="map_viewer_collectible", Group="Dynamic:Collectables")]
    [EditorIcon("map_viewer_collectible", Scale=1.0f)]
    public class OxygenTankCollectible : PhysicalizedTextured, IInitializable
    {
        [FieldStaticInit("map_viewer_collectible")]
        private static IShaderTexture texture;

        [FieldStaticInit("map_attentionicon")]
        private static ITexture attentionIcon;

        [FieldStaticInit("map_light_ring")]
        private static ITexture lightRing;

        private TheSwapGameController gameController;
        private LightPoint light;
        private bool collected = false;
        /// <summary>
        /// Map position used by DrawOnMap; it is read and written only through RenderPosOnMap.
        /// </summary>
        private Vector2D renderPosOnMap;
        private MapRenderableObjectInfo info;

        public OxygenTankCollectible()
            : base(OxygenTankCollectible.texture, new Vector3D(), 64, 64, 3, PhysicsCollisionGroup.Dynamic, true)
        {
            base.PhysicsBody.Friction = 2f;

            base.SetAudioMaterial(AudioMaterial.Metal);

            if(Globals.inEditor)
            {
                this.EditorCustomBehaviour = new EditorCustomBehaviour();
                this.EditorCustomBehaviour.CantBeScaled = true;
            }
        }

        public override void Update(float deltaTime, float realDeltatime)
        {
            // The collected flag stops repeats while the shrink animation runs. This condition
            // also guarantees that gameController and Character are non-null for
            // SaveTheGameToMetaData further down.
            if(this.gameController != null && 
                !CollectedItems.IsCollected(typeof(OxygenTankCollectible)) &&
                this.gameController.Character != null && 
                this.gameController.Character.IsAlive && 
                !this.collected && 
                this.gameController.Character.CollidesWith(this.BoundingShape))
            {
                this.collected = true;
                CollectedItems.SetCollected(this.GetType());
                new ObtainedOxygenTank(this.gameController, "oxtk_collect");

                ISound sound = SoundManager.Get("oxtk_collect");
                SoundManager.PlaySound(sound, new Vector3D());

                // Same two-phase flare: with Init's values, the radius grows from 150 to 300 over
                // 0.3, then the radius (300) and intensity (10) fall to zero over another 0.3.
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
                // Shrinks the scale to zero over 1, then calls Remove, which also removes the
                // light.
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

                // save the player's position in the profile
                this.SaveTheGameToMetaData();
            }

            base.Update(deltaTime, realDeltatime);

            // The light is null when Init removed an already collected tank.
            if(this.light != null)
            {
                this.light.Position = this.Position;
            }
        }

        /// <summary>
        /// Relies on gameController and Character being non-null, which the condition at its only
        /// call site ensures; it runs in the same frame as SetCollected.
        /// </summary>
        private void SaveTheGameToMetaData()
        {
            Profile profile = ProfileManager.CurrentProfile;

            // so that if the person resumes with this save, they start in the right position
            this.gameController.Values.SpawnPositionX = this.gameController.Character.XPosition;
            this.gameController.Values.SpawnPositionY = this.gameController.Character.YPosition;
            this.gameController.Values.IsCharacterGravityFlipped = this.gameController.Character.IsFlippedAroundXAxis;
            this.gameController.Values.UseSpawnPosition = true;
            this.gameController.Values.ReturnToAfterDeathPosition = false;
            this.gameController.Values.CurrentLevelName = this.gameController.CurrentLevelName;

            // The profile receives Values only after every field above is set, and SaveAll then
            // writes the profile out.
            profile.SetCurrentPlayerPosition(this.gameController.Values);
            profile.SaveAll();
        }

        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            // Removing here, before the controller and light are assigned, leaves both null. As a
            // result, Update never triggers a pickup and Remove skips the light.
            if(CollectedItems.IsCollected(typeof(OxygenTankCollectible)))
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


        #region IMapRenderableObject Members

            public Vector2D RenderPosOnMap { get { return this.renderPosOnMap; } set { this.renderPosOnMap = value; } }

            public void DrawOnMap(ref MapRenderableObjectRenderData data)
            {
                // Once the tank type is collected, nothing is drawn on the map.
                if(CollectedItems.IsCollected(typeof(OxygenTankCollectible)))
                {
                    return;
                }

                float alpha = data.color.A;

                float c = 1;
                // The icon size is 0.3 times data.scaleMult; for example, a scaleMult of 2 gives
                // 0.6.
                float size = 0.3f * data.scaleMult * c;

                // The icon's alpha is the map alpha tripled and capped at 1: 0.2 gives 0.6, and
                // any value from about 0.34 upward gives 1.
                ColorF color = new ColorF(1, 1, 1, Math.Min(alpha * 3, 1f));

                attentionIcon.Draw(this.RenderPosOnMap.X, this.RenderPosOnMap.Y, 0, 0, size, size, color, BlendingMode.Alpha);

                color = ColorF.DodgerBlue;
                color.A = Math.Min(alpha * 3, 1f);
                color.A = data.lightRingAlpha;
                // The ring is drawn in DodgerBlue with data.lightRingAlpha as its final alpha, at
                // 1.5 times data.lightRingRadius; a radius of 40 draws at 60.
                lightRing.Draw(this.RenderPosOnMap.X, this.RenderPosOnMap.Y, 0, 0, data.lightRingRadius * 1.5f, data.lightRingRadius * 1.5f, color, BlendingMode.Alpha);
            }

            public string Description { get { return "Message!"; } }

            public MapRenderableObjectInfo Info
            {
                get
                {
                    return this.info;
                }
                private set
                {
                    this.info = value;
                }
            }
        #endregion
    }
}
