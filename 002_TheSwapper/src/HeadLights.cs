/*
 * Drives the lights attached to a character's head. A small point light is always present. A face
 * point light is optional, and so is a spotlight, which comes with a large point light and a lens
 * flare. Each Update eases an X offset toward a target that Flip mirrors, then rotates that offset
 * by the entity angle. It also fades the lights in or out depending on whether the small light
 * sits inside a physics body and on the dimmed flag set by the Dim and TurnLightOn calls. Die
 * starts a timed flicker. Remove removes all owned lights and the flare together with the entity.
 */
using AdvanceMath;
using System;
using TheSwapper;
using TE;
using TE.Graphics;
using TE.MathLib;
using TE.ContentPipeline;

namespace TheSwapper
{
	public class HeadLights : Entity, ICharacterHead
	{
		float timeDead = 0;

		/// <summary>
		/// Shared target for both interpolated X offsets. Flip negates it, so the lights ease
		/// across to the other side of the head.
		/// </summary>
		float interpolatedLightPosXTarget = 31.0f;
		Vector2D lightPosInterpolated = new Vector2D(-22, -25);
		/// <summary>
		/// Offset for the face light. Update forces its Y to 5 every frame, so only its X comes
		/// from this starting value.
		/// </summary>
		Vector2D lightPosInterpolated2 = new Vector2D(0, -25);

		bool isAlive = true;
		readonly bool hasLight;
		/// <summary>
		/// Set by DimLight and DimLightInstantly, and cleared by TurnLightOn. When the small light
		/// is unobstructed, this flag picks whether the lights fade in or fade out.
		/// </summary>
		bool lightIsDimmed;

		public Light lightSpot = null;
		public Light lightPointSmall = null;
		public Light lightPointBig = null;
		public Light lightPointFace = null;

		public IShaderTexture texDead = null;

		/// <summary>
		/// Flicker level. It scales the face light on every update, and scales the spot and big
		/// lights only after death.
		/// </summary>
		float lightAlpha = 1;
		public float IntensityMultiplier = 1;
		
		public HeadLights(Vector3D position, bool hasFaceLight, bool hasSpotLight)
		{
			this.isRenderedAlways = true;

			// Small light
			this.lightPointSmall = new LightPoint(new Vector3D(0, 0, -8), 20, ColorF.White, 3.5f);
			this.lightPointSmall.FogIlluminationIntensity = 0.3f;
			this.lightPointSmall.affectsGetColorCalculations = false;
			this.lightPointSmall.fadeSpeed = 10;
			this.lightPointSmall.HasSpecular = false;

			// Face light
			if (hasFaceLight)
			{
				this.lightPointFace = new LightPoint(new Vector3D(0, 0, -8), 50, ColorF.White, 2);
				this.lightPointFace.FogIlluminationIntensity = 0.01f;
				this.lightPointFace.affectsGetColorCalculations = false;
				this.lightPointFace.HasSpecular = false;
				this.lightPointFace.fadeSpeed = 10;
			}

			// Light
			this.hasLight = hasSpotLight;
			if (hasSpotLight)
			{
				// Light big
				this.lightSpot = new LightSpot(new Vector3D(0, 0, -30), 800, new Vector3D(90, 0, 0), 20, 50, ColorF.White, 3.85f);
				// The spotlight starts fully faded out and is then triggered on, so it fades in
				// instead of appearing at full strength.
				this.lightSpot.SetFadedOut();
				this.lightSpot.OnTriggerTrue();
				this.lightSpot.FogIlluminationIntensity = 0.16f;
				this.lightSpot.AffectsGetColorCalculations = false;
				this.lightSpot.softenSpotlightEdge = true;
				this.lightSpot.fadeSpeed = 10;

				this.lightPointBig = new LightPoint(new Vector3D(0, 0, -30), 750, ColorF.White, 0.45f);
				this.lightPointBig.CastsShadows = false;
				this.lightPointBig.IlluminatesFog = false;

				this.LensFlare = new LensFlareAnamorphicReal(GraphicsManager.GetTexture("lensflare1"));
				this.LensFlare.LightRadius = 10;
			}
		}

		public override void Update(float deltaTime, float realDeltatime)
		{
			base.Update(deltaTime, realDeltatime);

			// The spotlight angle is the target angle minus 90. For example, a target of 90 gives
			// a spot angle of 0.
			float a = this.LightTargetAngle - 90;
			
			if (this.lightPointSmall != null)
			{
				// Light effects on dying.
				if (!this.isAlive)
				{
					this.timeDead += deltaTime;

					// Death timeline. From 1 to 1.5 s the light is mostly on, with 10% dips to
					// 0.2. From 2.2 to 2.6 s it is mostly off, with rare full flashes. From 3 to
					// 3.06 s there is one full flash. After 3.1 s it stays at 0. Between these
					// windows the last value holds.
					if (timeDead > 1 && timeDead < 1.5f)
					{
						this.lightAlpha = Matf.Random.Bool(0.9f) ? 1 : 0.2f;
					}
					else if (timeDead > 2.2f && timeDead < 2.6f)
					{
						this.lightAlpha = Matf.Random.Bool(0.07f) ? 1 : 0;
					}
					else if (timeDead > 3 && timeDead < 3.06f)
					{
						this.lightAlpha = 1;
					}
					else if (timeDead > 3.1f)
					{
						this.lightAlpha = 0;
					}

					if (this.lightPointBig != null || this.lightSpot != null)
					{
						this.lightSpot.Intensity = lightAlpha;
						this.lightPointBig.Intensity = lightAlpha * 0.4f;
					}
				}

				// Interpolate lightpos.
				this.lightPosInterpolated.X = Matf.InterpolateTowardsValue(this.lightPosInterpolated.X, this.interpolatedLightPosXTarget, realDeltatime, 10);
				this.lightPosInterpolated2.X = Matf.InterpolateTowardsValue(this.lightPosInterpolated2.X, this.interpolatedLightPosXTarget, realDeltatime, 10);
				this.lightPosInterpolated2.Y = 5;

				Vector2D lightPosTarget = this.lightPosInterpolated;
				Vector2D lightPos2Target = this.lightPosInterpolated2;
				// The rotation direction follows the side the offset is on, so a mirrored offset
				// turns the mirrored way with the head angle.
				if (this.lightPosInterpolated.X < 0)
				{
					Matf.RotatePoint(ref lightPosTarget, Matf.ToRadians(this.ZAngle));
					Matf.RotatePoint(ref lightPos2Target, Matf.ToRadians(this.ZAngle));
				}
				else
				{
					Matf.RotatePoint(ref lightPosTarget, Matf.ToRadians(-this.ZAngle));
					Matf.RotatePoint(ref lightPos2Target, Matf.ToRadians(-this.ZAngle));
				}

				if (this.lightPointFace != null)
				{
					this.lightPointFace.Intensity = this.lightAlpha * this.IntensityMultiplier * 2;
				}

				#region [ Light dim/go out shadow tweaking ]

				// This is used to make the light able to turn on/off nicely (so no shadows are intersecting in the setup when light is on or off).
				PhysicsCollisionGroup checkGroup = 
					PhysicsCollisionGroup.Default |
					PhysicsCollisionGroup.Character2 |
					PhysicsCollisionGroup.Scenery;


				// Tests whether the small light's position lies inside a body in the default,
				// Character2 or scenery groups. If it does, all lights fade out in the branch
				// below.
				IPhysicsBody checkedBody = PhysicsManager.Core.CheckForCollisions(this.lightPointSmall.Position.ToVector2D(), checkGroup);
				if (checkedBody == null)
				{
					// With nothing in the way, the dimmed flag alone decides whether every light
					// fades toward on or toward off, at speed 10.
					if (!this.lightIsDimmed)
					{
						this.lightPointSmall.fadeSpeed = 10;
						this.lightPointSmall.OnTriggerTrue();
						if (this.lightSpot != null)
						{
							this.lightPointBig.fadeSpeed = 10;
							this.lightPointBig.OnTriggerTrue();

							this.lightSpot.fadeSpeed = 10;
							this.lightSpot.OnTriggerTrue();
						}
						if (this.lightPointFace != null)
						{
							this.lightPointFace.fadeSpeed = 10;
							this.lightPointFace.OnTriggerTrue();
						}
					}
					else
					{
						this.lightPointSmall.fadeSpeed = 10;
						this.lightPointSmall.OnTriggerFalse();

						if (this.lightSpot != null)
						{
							this.lightPointBig.fadeSpeed = 10;
							this.lightPointBig.OnTriggerFalse();

							this.lightSpot.fadeSpeed = 10;
							this.lightSpot.OnTriggerFalse();
						}
						if (this.lightPointFace != null)
						{
							this.lightPointFace.fadeSpeed = 10;
							this.lightPointFace.OnTriggerFalse();
						}
					}
				}
				else
				{
					// A hit on a Character1 body fades the lights out faster, at speed 15 instead
					// of 10.
					if (checkedBody.CollisionGroup == PhysicsCollisionGroup.Character1)
					{
						this.lightPointSmall.fadeSpeed = 15;
						if (this.lightSpot != null)
						{
							this.lightSpot.fadeSpeed = 15;
						}
						if (this.lightPointFace != null)
						{
							this.lightPointFace.fadeSpeed = 15;
						}
					}

					this.lightPointSmall.OnTriggerFalse();
					if (this.lightSpot != null)
					{
						this.lightSpot.OnTriggerFalse();
						this.LensFlare.AlphaMultiplier = 0.2f * this.lightPointSmall.Intensity.ClampToZeroOneRange();
					}
					if (this.lightPointFace != null)
					{
						this.lightPointFace.OnTriggerFalse();
					}
				}
				#endregion

				// Lights.
				Vector3D lightPos = this.Position + lightPosTarget;
				// The small light is shifted by -10 on Z from the rotated head position. The face,
				// big and spot lights apply their own Z offsets below.
				lightPos.Z -= 10;
				this.lightPointSmall.Position = lightPos;
				if (this.lightPointFace != null)
				{
					this.lightPointFace.Position = this.Position + lightPos2Target;
					this.lightPointFace.ZPosition -= 20;
				}
				if (this.lightPointBig != null || this.lightSpot != null)
				{
					this.lightPointBig.Position = lightPos;
					this.lightPointBig.ZPosition -= 200;

					this.lightSpot.ZAngle = a;
					this.lightSpot.Position = lightPos;
					this.lightSpot.ZPosition -= 10;

					this.LensFlare.Position = this.lightPointSmall.Position;
					// The flare alpha is 0 while dimmed and 0.2 otherwise. Its size follows the
					// small light's intensity times 0.9, so an intensity of 3.5 gives a scale of
					// 3.15.
					this.LensFlare.AlphaMultiplier = this.lightIsDimmed ? 0 : 0.2f;

					float lensflareSizeMul = 0.9f;
					this.LensFlare.XScale = this.lightPointSmall.Intensity * lensflareSizeMul;
					this.LensFlare.YScale = this.lightPointSmall.Intensity * lensflareSizeMul;
				}
			}
		}

		public void Flip()
		{
			this.interpolatedLightPosXTarget = -this.interpolatedLightPosXTarget;
		}

		/// <summary>
		/// Marks the head dead, which starts the flicker timeline on the next Update. It also sets
		/// the spot and small lights' fade speed to 0.2.
		/// </summary>
		public void Die()
		{
			this.isAlive = false;

			if (this.lightSpot != null)
			{
				this.lightSpot.fadeSpeed = 0.2f;
			}

			this.lightPointSmall.fadeSpeed = 0.2f;
		}

		public override void Remove()
		{
			// Removes every owned light and the flare before the entity itself is removed.
			this.lightPointSmall.RemoveIfIsNotNull();
			this.lightPointBig.RemoveIfIsNotNull();
			this.lightSpot.RemoveIfIsNotNull();
			this.lightPointFace.RemoveIfIsNotNull();
			this.LensFlare.RemoveIfIsNotNull();

			base.Remove();
		}

		public Entity AsEntity
		{
			get { return this; }
		}

		public Light LightSpot
		{
			get
			{
				return this.lightSpot;
			}
			set
			{
				this.lightSpot = value;
			}
		}

		/// <summary>
		/// Exposes the large point light that is created with the spotlight.
		/// </summary>
		public Light LightPoint2
		{
			get
			{
				return this.lightPointBig;
			}
			set
			{
				this.lightPointBig = value;
			}
		}

		public Light LightPointFace
		{
			get
			{
				return this.lightPointFace;
			}
			set
			{
				this.lightPointFace = value;
			}
		}

		public LensFlareAnamorphicReal LensFlare { get; set; }

		public float LightTargetAngle { get; set; }

		/// <summary>
		/// Unlike DimLight, which only sets the flag and lets Update fade the lights over time,
		/// this also snaps every existing light to faded out. It hides the flare too, and updates
		/// the flare with zero time so the change shows at once.
		/// </summary>
		public void DimLightInstantly()
		{
			this.lightIsDimmed = true;

			this.lightPointSmall.SetFadedOut();

			if (this.LensFlare != null)
			{
				this.LensFlare.AlphaMultiplier = 0;
				this.LensFlare.Update(0, 0);
			}

			if (this.lightPointBig != null)
			{
				this.lightPointBig.SetFadedOut();
			}
			if (this.lightPointFace != null)
			{
				this.lightPointFace.SetFadedOut();
			}
			
			if (this.lightSpot != null)
			{
				this.lightSpot.SetFadedOut();
			}
		}

		public void DimLight()
		{
			this.lightIsDimmed = true;
		}

		public void TurnLightOn()
		{
			this.lightIsDimmed = false;
		}

		/// <summary>
		/// A clone gets a dodger-blue small light at intensity 6 with waving speed 6. Otherwise the
		/// light is white at 3.5 with no waving. The other lights are left unchanged.
		/// </summary>
		public void SetIsClone(bool isClone)
		{
			if (this.lightPointSmall != null)
			{
				this.lightPointSmall.Color = isClone ? ColorF.DodgerBlue : ColorF.White;
				this.lightPointSmall.Intensity = isClone ? 6 : 3.5f;
				this.lightPointSmall.WavingSpeed = isClone ? 6 : 0;
				this.lightPointSmall.WavingAmplitude = 0.25f;
			}
		}
	}
}
