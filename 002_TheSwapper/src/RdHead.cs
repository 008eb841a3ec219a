/*
 * A character head body part that carries its own lights: a small face point light always, plus a
 * spotlight and a wide second point light when hasLight is set. Each Update places the lights at a
 * fixed offset from the head, mirrored when XScale is negative and rotated by ZAngle. It also aims
 * the spotlight, at LightTargetAngle minus 90 while alive and at the head's own angle after Die.
 * After Die the lights run a timed flicker and then go dark. Remove takes the lights down with the
 * head.
 */
using System;
using AdvanceMath;
using TE;
using TE.Graphics;

namespace TheSwapper
{
    public class RdHead : RdPart, ICharacterHead
    {
        private float timeDead;
        private readonly bool hasLight;

        public Light lightSpot = null;
        public Light lightPoint = null;
        public Light lightPoint2 = null;
        /// <summary>
        /// Face light offset in the head's local space; Flip negates its X.
        /// </summary>
        Vector2D lightPos = new Vector2D(19, -25);
        Vector2D lightPosMod = new Vector2D();

        public IShaderTexture texDead;
        private bool isAlive = true;

        /// <summary>
        /// Brightness factor for the lights after death. It is kept between flicker windows, so
        /// each window's last value holds until the next window starts.
        /// </summary>
        float lightAlpha = 1f;

        public RdHead(Vector3D position, IShaderTexture texture, IShaderTexture textureDead, PhysicsCollisionGroup cgroup, float density, bool hasLight)
            : base(texture, position, 25, density, cgroup)
        {
            ShaderTextureObj.dontUseEntityBbTransformation = true;

            texDead = textureDead;

            PhysicsBody.Restitution = 0;
            PhysicsBody.Friction = 0.6f;
            PhysicsBody.SpecialId = 2;

            isRenderedAlways = true;

            // The face light is created even without hasLight, which is why Update tests only
            // lightPoint.
            lightPoint = new LightPoint(new Vector3D(0, 0, -10), 25, ColorF.White, 4);
            lightPoint.AffectsGetColorCalculations = false;

            this.hasLight = hasLight;
            if (hasLight)
            {
                lightSpot = new LightSpot(new Vector3D(0, 0, -30), 800, new Vector3D(90, 0, 0), 20, 50, ColorF.White, 3.85f);
                lightSpot.SetFadedOut();
                lightSpot.fadeSpeed = 0.2f;
                lightSpot.OnTriggerTrue();
                lightSpot.FogIlluminationIntensity = 0.16f;
                lightSpot.AffectsGetColorCalculations = false;

                lightSpot.softenSpotlightEdge = true;

                lightPoint2 = new LightPoint(new Vector3D(0, 0, -30), 550, ColorF.White, 0.4f);
                lightPoint2.CastsShadows = false;
                lightPoint2.AffectsGetColorCalculations = false;

                lightPoint2.IlluminatesFog = false;
            }
        }

        public override void Update(float deltaTime, float realDeltatime)
        {
            base.Update(deltaTime, realDeltatime);

            if (lightPoint != null)
            {
                float targetAngle;
                if (isAlive)
                {
                    // While alive, the spotlight follows the angle set through LightTargetAngle,
                    // offset by -90.
                    targetAngle = LightTargetAngle - 90;
                }
                else
                {
                    // After death it follows the head's own rotation; a mirrored head (XScale < 0)
                    // subtracts 270 instead of 90, which turns the beam half a turn.
                    if (XScale < 0)
                    {
                        targetAngle = ZAngle - 270;
                    }
                    else
                    {
                        targetAngle = ZAngle - 90;
                    }

                    // Flicker timeline in seconds since death: 1 to 1.5 is mostly on (90% full,
                    // otherwise 0.2), 2.2 to 2.6 is mostly off (7% full), 3 to 3.06 is full, and
                    // after 3.1 it is 0. For example, at 2.0 s the value left from the first
                    // window still holds.
                    timeDead += deltaTime;
                    if (timeDead > 1 && timeDead < 1.5f)
                    {
                        lightAlpha = Matf.Random.Bool(0.9f) ? 1 : 0.2f;
                    }
                    else if (timeDead > 2.2f && timeDead < 2.6f)
                    {
                        lightAlpha = Matf.Random.Bool(0.07f) ? 1 : 0;
                    }
                    else if (timeDead > 3 && timeDead < 3.06f)
                    {
                        lightAlpha = 1;
                    }
                    else if (timeDead > 3.1f)
                    {
                        lightAlpha = 0;
                    }

                    // The face light gets 4 times the factor and the second point light 0.4 times,
                    // the same as their constructed intensities at factor 1; the spotlight gets
                    // the factor itself.
                    lightPoint.Intensity = lightAlpha * 4;

                    if (lightPoint2 != null || lightSpot != null)
                    {
                        lightSpot.Intensity = lightAlpha;
                        lightPoint2.Intensity = lightAlpha*0.4f;
                    }
                }

                // Copied fresh each frame so the rotation below never builds up in lightPos.
                lightPosMod.X = lightPos.X;
                lightPosMod.Y = lightPos.Y;

                // Example: lightPos (19, -25) on a mirrored head becomes (-19, -25) before it is
                // rotated by ZAngle.
                if (XScale < 0)
                {
                    lightPosMod.X = -lightPosMod.X;
                    Matf.RotatePoint(ref lightPosMod, Matf.ToRadians(ZAngle));
                }
                else
                {
                    Matf.RotatePoint(ref lightPosMod, Matf.ToRadians(ZAngle));
                }

                lightPoint.Position = Position + lightPosMod;
                // Z is shifted by -10 for the face light, by a further -200 for the second point
                // light, and by -10 from the head for the spotlight.
                lightPoint.ZPosition -= 10;
                if (lightPoint2 != null || lightSpot != null)
                {
                    lightPoint2.Position = lightPoint.Position;
                    lightPoint2.ZPosition -= 200;

                    lightSpot.ZAngle = targetAngle;
                    lightSpot.Position = Position;
                    lightSpot.ZPosition -= 10;
                }
            }
        }

        public void Flip()
        {
            lightPos.X = -lightPos.X;
        }

        public void Die()
        {
            // Swaps to the dead texture; Update then switches to the death aim and flicker, and
            // timeDead is never reset.
            ShaderTextureObj.ShaderTexture = texDead;
            isAlive = false;
        }

        public override void Remove()
        {
            // The face light is always removed; the other two are removed only when they were
            // created.
            lightPoint.RemoveIfIsNotNull();
            if (hasLight)
            {
                lightPoint2.RemoveIfIsNotNull();
                lightSpot.RemoveIfIsNotNull();
            }

            base.Remove();
        }

        #region ICharacterHead Members

        public Entity AsEntity
        {
            get { return this; }
        }

        public Light LightSpot
        {
            get { return lightSpot; }
            set { lightSpot = value; }
        }

        public Light LightPoint2
        {
            get { return lightPoint2; }
            set { lightPoint2 = value; }
        }

        public Light LightPointFace { get; set; }

        public float LightTargetAngle { get; set; }

        public void DimLight()
        {
        }

        public void SetIsClone(bool isClone)
        {
            if (lightPoint != null)
            {
                // Clones get a DodgerBlue face light instead of a white one.
                lightPoint.Color = isClone ? ColorF.DodgerBlue : ColorF.White;
            }
        }

        public LensFlareAnamorphicReal LensFlare { get; set; }

        public void DimLightInstantly()
        {
        }

        public void TurnLightOn()
        {
        }

        #endregion
    }
}
