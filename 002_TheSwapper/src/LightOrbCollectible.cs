/*
 * Makes a collectible orb that, while the player character is alive and touching it, saves
 * progress and a respawn point at the orb, plays a slow-motion burst and then shrinks away.
 * PostInit either removes an orb whose progress key is already recorded or creates its light and a
 * ring of smaller orbiters sized from OrbValue. Update runs the collision check, moves the
 * orbiters along their circle and keeps the light on the orb. OnCollect chains interpolators: game
 * speed drops and recovers while the light and orbiters swell and fade, and the HUD effect starts
 * when the second stage ends. The orb also draws itself on the map until collected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using AdvanceMath;
using TE;
using TE.Graphics;
using TheSwapper;

namespace TheSwapper
{
    /// <summary>
    /// Orb entity placed from the editor, which also draws a spinning icon and light ring on the
    /// map.
    /// </summary>
    [Editable("LightOrbCollectible", Info = "When collided gives the player the player a light orb.", EditorImageName = "orb_orbiter", Group = "Dynamic:Collectables")]
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    public class LightOrbCollectible : OrbOrbiter, IPostInitializable, IMapRenderableObject
    {
        #region Constructor

        /// <summary>
        /// Starts at half scale with the one-orb value; Info gets a Magnet instance for the map.
        /// </summary>
        public LightOrbCollectible()
        {
            XScale = 0.5f;
            YScale = 0.5f;
            ProgressKey = "";
            // Assigned through the property so the matching map icon and description are picked at
            // construction.
            OrbValue = OrbValue.One;

            Info = new MapRenderableObjectInfo() { Magnet = new Magnet() };

            // In the editor the orb is marked as not scalable.
            if (TE.Globals.inEditor)
                EditorCustomBehaviour = new EditorCustomBehaviour { CantBeScaled = true };
        }

        #endregion
        #region Public Properties

        [Editable("ProgressKey")]
        public string ProgressKey { get; set; }

        [Editable("OrbType")]
        public OrbValue OrbValue
        {
            get { return orbValue; }
            set
            {
                // Only One, Three and Nine pick an icon and description; any other value is stored
                // but keeps the previous icon and description.
                switch(value)
                {
                    case OrbValue.One:
                        texIcon = texIcon1;
                        strMapDescription = strMapDescription1;
                        break;
                    case OrbValue.Three:
                        texIcon = texIcon3;
                        strMapDescription = strMapDescription3;
                        break;
                    case OrbValue.Nine:
                        texIcon = texIcon9;
                        strMapDescription = strMapDescription9;
                        break;
                }
                orbValue = value;
            }
        }

        #endregion
        #region Public Functions

        /// <summary>
        /// Order per frame: collision, orbiter placement, then either the editor transform sync or
        /// the base update, and finally the light follows the orb.
        /// </summary>
        public override void Update(float deltaTime, float realDeltatime)
        {
            // The collected flag keeps OnCollect from running again on later frames while the
            // shrink animation still overlaps the player.
            if (gameController != null && gameController.playerCharacter != null && gameController.playerCharacter.IsAlive)
                if (!collected && gameController.playerCharacter.CollidesWith(BoundingShape))
                    OnCollect();

            UpdateGfx(deltaTime);
            // In the editor the shader texture object is synced to this entity's transform
            // directly instead of running the base update.
            if (Globals.inEditor)
            {
                ShaderTextureObj.Scale = Scale;
                ShaderTextureObj.Angle = ZAngle;
                ShaderTextureObj.Position = Position;
            }
            else 
                base.Update(deltaTime, realDeltatime);

            if (light != null)
                light.Position = Position;
        }

        /// <summary>
        /// Orbiters and the light are separate scene objects, so they are removed here before the
        /// orb itself.
        /// </summary>
        public override void Remove()
        {
            for (int i = 0; i < orbiterCount; i++)
                orbiters[i].Remove();
            if (light != null)
                light.Remove();
            base.Remove();
        }

        #endregion
        #region Private Functions

        /// <summary>
        /// Runs once per orb. It removes clones, records progress unless the puzzle is being
        /// retried, stores a respawn point and saves the profile, then starts the effects and the
        /// animations that end in Remove.
        /// </summary>
        private void OnCollect()
        {
            // Set first so the Update collision check can't call this method a second time.
            collected = true;

            // Remove all clones since we can't take them to the next level
            var characterEntitiesCopy = gameController.CharacterEntities;
            // Walks from the end so that removing entries from the list during the loop doesn't
            // shift entries not yet visited; only live clones are faded out.
            for (int i = characterEntitiesCopy.Count - 1; i > -1; i--)
            {
                var c = characterEntitiesCopy[i];
                if (c == null || !(c.IsClone && c.IsAlive)) continue;
                c.FadeOutAndRemove();
            }

            // Consume the orb
            if (!gameController.retryingPuzzle)
            {
                // The progress key is what PostInit and ShouldBeVisibleOnMap check to treat this
                // orb as already collected.
                ProfileManager.CurrentProfile.AddConsoleInteractionProgressKey(ProgressKey);
                // The count grows by the enum's integer value, the same value PostInit uses for
                // the orbiter count.
                ProfileManager.CurrentProfile.OrbsCollected += (int)OrbValue;
            }

            // The respawn point becomes the orb's position with the player's current gravity flip,
            // so a later spawn starts here.
            gameController.spawnInfo.IsCharacterGravityFlipped = gameController.playerCharacter.IsFlippedAroundXAxis;
            gameController.spawnInfo.SpawnPositionX = XPosition;
            gameController.spawnInfo.SpawnPositionY = YPosition;
            gameController.spawnInfo.UseSpawnPosition = true;
            ProfileManager.CurrentProfile.SetCurrentPlayerPosition(gameController.spawnInfo);
            // Saves right away, so the progress key, orb count and respawn point are stored
            // together.
            ProfileManager.CurrentProfile.SaveAll();

            HandleFxOnCollection();

            var hud = new OrbCollectedHud(gameController, OrbValue);
            new SphereDistorterShockwave(Position);

            // The starting light and orbiter values are captured once so each animation frame
            // scales from them instead of compounding its own earlier changes.
            var lightIntensity = light.Intensity;
            var lightRadius = light.Radius;
            var scaleVal = orbiterCount > 0 ? orbiters[0].XScale : 0;
            var orbiterOffsetVal = orbiterOffset;
            // First stage over 0.3: game speed eases from 1 toward 0.05 while the factor val goes
            // 1 to 2, so light radius, orbiter distance and orbiter scale grow to twice their
            // start.
            SceneManager.CurrentScene.InterpolatorManager.Create(0, 1, 0.3f, false,
            (interp) =>
            {
                gameController.GameSpeedMultiplier = Matf.LinearInterpolate(1, 0.05f, interp.Value);
                var val = interp.Value + 1;
                light.Radius = lightRadius*val;

                for (int i = 0; i < orbiterCount; i++)
                {
                    orbiterOffset = orbiterOffsetVal*val;
                    var orbiter = orbiters[i];
                    var scaleValVal = scaleVal*val;
                    orbiter.XScale = scaleValVal;
                    orbiter.YScale = scaleValVal;
                }
            }, ((interp2) =>
            {
                // Second stage, started when the first completes: the interpolator runs 1 to 0, so
                // game speed returns to 1, val falls from 2 to 0 and light intensity fades to
                // zero. For example, at interp.Value 0.5 the radius is back at its original size
                // and the intensity is half.
                SceneManager.CurrentScene.InterpolatorManager.Create(1, 0, 0.3f, false,
                (interp) =>
                {
                    gameController.GameSpeedMultiplier = Matf.LinearInterpolate(1, 0.05f, interp.Value);
                    var val = interp.Value*2;
                    
                    light.Intensity = lightIntensity * interp.Value;
                    light.Radius = lightRadius * val;

                    for (int i = 0; i < orbiterCount; i++)
                    {
                        orbiterOffset = orbiterOffsetVal*val;
                        var orbiter = orbiters[i];
                        var scaleValVal = scaleVal*val;
                        orbiter.XScale = scaleValVal;
                        orbiter.YScale = scaleValVal;
                    }

                }, interp =>
                {
                    // Once the light has faded, the HUD effect starts from the orb's position.
                    hud.StartHudOrbCollectEffect(Position);
                }, InterpolatorScales.DoubleCosine);
            }), InterpolatorScales.DoubleCosine);

            var scale = XScale;
            // Runs alongside the light stages: the orb's own scale shrinks from its current value
            // to 0 over a duration of 1, and Remove then also takes out the orbiters and light.
            SceneManager.CurrentScene.InterpolatorManager.Create(1, 0, 1, false,
            (interp) =>
            {
                var newScale = interp.Value * scale;
                XScale = newScale;
                YScale = newScale;
                XScale = newScale;
                YScale = newScale;
            }, (interp) =>
            {
                Remove();
            }, InterpolatorScales.DoubleCosine);

            // Data Collection
            if (PrivateConfig.TestDataCollectionEnabled)
                new TestDataPosition(position.ToVector2D(), ScriptFunctions.GameController.CurrentLevelName, ProgressKey, TestDataPositionType.CollectedOrb);
        }

        /// <summary>
        /// Advances each orbiter's angle by speed times deltaTime, wraps it past 360, and places
        /// the orbiter at that angle around the orb. Its distance is 1.5 times orbiterOffset, so
        /// 120 at the default offset.
        /// </summary>
        void UpdateGfx(float deltaTime)
        {
            for (int i = 0; i < orbiterCount; i++)
            {
                var orbiter = orbiters[i];
                var speed = orbiterSpeeds[i];
                var val = orbiterValues[i];
                val += deltaTime*speed;

                // A single subtraction keeps the value in range as long as one frame adds less
                // than 360.
                if (val > 360) val -= 360;
                orbiterValues[i] = val;

                var ppos = new Vector3D(orbiterOffset*1.5f, 0, 0);
                ppos.RotateZ(val);
                ppos += Position;

                orbiter.Position = ppos;
            }
        }

        static void HandleFxOnCollection()
        {
            SoundManager.PlaySound(SoundManager.Get("item_acquired_orb"));
            new GamepadRumble(1, 0.5f, true).Register();
        }

        #endregion
        #region Private Fields
        /// <summary>
        /// Shared by every instance; the OrbValue setter picks one of these per orb.
        /// </summary>
        static readonly TranslatedString strMapDescription1 = TranslationManager.GetWrapped("map_orb1");
        static readonly TranslatedString strMapDescription3 = TranslationManager.GetWrapped("map_orb3");
        static readonly TranslatedString strMapDescription9 = TranslationManager.GetWrapped("map_orb9");
        static readonly ITexture texIcon1 = GraphicsManager.GetTexture("map_orb1icon");
        static readonly ITexture texIcon3 = GraphicsManager.GetTexture("map_orb3icon");
        static readonly ITexture texIcon9 = GraphicsManager.GetTexture("map_orb9icon");

        GameControllerBaseImpl gameController;
        LightPoint light;
        /// <summary>
        /// Base orbiter distance; UpdateGfx multiplies it by 1.5, and the collect animation scales
        /// it.
        /// </summary>
        float orbiterOffset = 80;
        float[] orbiterSpeeds;
        float[] orbiterValues;
        float[] orbiterValues2;
        OrbOrbiter[] orbiters;
        int orbiterCount;
        bool collected;
        OrbValue orbValue;
        ITexture texIcon;
        TranslatedString strMapDescription;
        float mapIconAngle;

        #endregion

        #region IPostInitializable Members

        /// <summary>
        /// An orb whose progress key is already recorded removes itself and returns before the
        /// light and orbiters exist. Otherwise it makes a white waving light 50 units back in Z and
        /// the orbiters.
        /// </summary>
        public void PostInit(GameControllerBase gameControllerThatInitializes)
        {
            gameController = (GameControllerBaseImpl)gameControllerThatInitializes;
            if (ProfileManager.CurrentProfile.IsConsoleInteractionProgressKeyAvailable(ProgressKey))
            {
                Remove();
                return;
            }

            // Init the light
            light = new LightPointWhite
            {
                Position = Position,
                ZPosition = this.ZPosition - 50,
                WavingAmplitude = 0.15f,
                AffectsGetColorCalculations = false,
                WavingSpeed = 3,
                Radius = 250,
                Intensity = 4
            };

            // Init orbiters
            orbiterCount = (int)OrbValue - 1;
            // The orbiter count is the enum's integer value minus one; when that is zero or less,
            // no arrays are made and every orbiter loop is skipped.
            if (orbiterCount > 0)
            {
                orbiters = new OrbOrbiter[orbiterCount];
                orbiterValues = new float[orbiterCount];
                orbiterValues2 = new float[orbiterCount];
                orbiterSpeeds = new float[orbiterCount];

                for (int i = 0; i < orbiterCount; i++)
                {
                    orbiters[i] = new OrbOrbiter();

                    var count = orbiterCount;
                    // Starting angles are spread evenly around the circle. For example, with two
                    // orbiters they are 0 and 180, and every orbiter turns at 30 per unit of time.
                    orbiterValues[i] = (360.0f * i) / count;
                    orbiterValues2[i] = (360.0f * (1f - ((float)i / count)));
                    orbiterSpeeds[i] = 30;
                }
            }

            // Places the orbiters once before the first Update so they don't appear at their
            // default position.
            UpdateGfx(0);
        }
        #endregion
        #region IMapRenderableObject Members
        [Browsable(false)]
        public Vector2D RenderPosOnMap { get; set; }

        /// <summary>
        /// Draws the spinning icon and light ring at the map position, with opacity taken from the
        /// alpha of data.color.
        /// </summary>
        public void DrawOnMap(ref MapRenderableObjectRenderData data)
        {
            float visibility = data.color.A;

            Vector2D pos = RenderPosOnMap;
            // The icon turns 90 per unit of deltaTime and wraps past 360.
            mapIconAngle += data.deltaTime * 90;
            if (mapIconAngle > 360)
                mapIconAngle -= 360;

            // Opacity is tripled and capped at 1. For example, a visibility of 0.2 gives 0.6, and
            // 0.4 or more gives full opacity.
            var colorOrbText = GameGlobals.COLORF_ORB; colorOrbText.A = Math.Min(visibility*3, 1);

            // The edge arrow is only drawn for rooms the player has visited; it may adjust pos
            // before the icon is drawn.
            if (data.isInVisitedRoom)
                MapRenderer.DrawMapEdgeArrowIfNeeded(ref data, ref colorOrbText, ref pos);

            float scale = 0.30f * data.scaleMult;
            var color = new ColorF(1, 1, 1, Math.Min(visibility * 3, 1));

            texIcon.Draw((float)pos.X, (float)pos.Y, 0, mapIconAngle,
                         scale, scale,
                         color, BlendingMode.AlphaBlending);

            // The ring reuses the orb color but takes its alpha from the render data, not from
            // visibility.
            colorOrbText.A = data.lightRingAlpha;
            MapRenderer.DrawLightRing(colorOrbText, pos, data.lightRingRadius);
        }

        [Browsable(false)]
        public string Description { get { return strMapDescription; } }
        [Browsable(false)]
        public MapRenderableObjectInfo Info { get; set; }
        [Browsable(false)]
        public bool ShouldBeVisibleOnMap
        {
            // Stays on the map only while the progress key is not yet recorded, which is the same
            // check PostInit uses to remove collected orbs.
            get { return !ProfileManager.CurrentProfile.IsConsoleInteractionProgressKeyAvailable(ProgressKey); }
        }

        #endregion
    }
}
