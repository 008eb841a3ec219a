/*
 * Keeps a blue point light beside the entity and lets callers switch it on or flash it for a fixed
 * time. Each Update places the light at an offset that Flip mirrors, rotated by the entity's
 * angle. OnSave sets full intensity and schedules a delay that turns the light off after LightTime
 * seconds.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using TE;
using TE.Graphics;
using TE.Graphics.Shadows;
using AdvanceMath;

#endregion

#region Nameless
namespace TheSwapper
{
	public class AnimatedSkeletonBodyLights : Entity
	{
		readonly Light light;
		readonly float lightZ = -20;

		float interpolatedLightPosXTarget = 13;
		Delay brightnessDelay;

		public AnimatedSkeletonBodyLights()
		{
			light = new LightPointDodgerBlue();
			light.Intensity = 0; //when we spawn in
			light.WavingAmplitude = 0.5f;
			light.WavingSpeed = (float)Math.PI;
			light.Radius = 30;
		}

		public bool IsLightOn
		{
			get
			{
				// Intensity 0 is the off state, so any nonzero value counts as on.
				return light.Intensity != 0;
			}
			set
			{
				if (value)
				{
					// The wave seed is reset only when switching from off, so repeated true sets
					// don't restart the flicker.
					if (light.Intensity == 0)
					{
						light.Intensity = LightIntensity;
						light.ResetWaveSineSeed();
					}
				}
				else light.Intensity = 0;
			}
		}

		public override void Update(float deltaTime, float realDeltaTime)
		{
			//light is a bit further away
			var offset = new Vector2D(interpolatedLightPosXTarget * 1.07f, 47);
			var angle = ZAngle;
			// Adding 180 degrees when XScale is positive mirrors the offset for the other facing
			// direction.
			if (XScale > 0)
				angle += 180;
			light.WavingSpeed = 4.5f * (float)Math.PI;
			offset.Rotate(-Matf.ToRadians(angle));
			light.Position = Position + offset;
			base.Update(deltaTime, realDeltaTime);
		}

		public void Flip()
		{
			interpolatedLightPosXTarget = -interpolatedLightPosXTarget;
		}

		public void OnSave()
		{
			// A pending flash is stopped first so that its callback cannot switch the new flash
			// off early.
			if (brightnessDelay != null)
			{
				brightnessDelay.Stop();
				brightnessDelay = null;
			}

			light.Intensity = LightIntensity;
			light.ResetWaveSineSeed();
			brightnessDelay = SceneManager.CurrentScene.DelayManager.Create(LightTime, true, delegate (Delay d) { light.Intensity = 0; brightnessDelay = null; });
		}

		public override void Remove()
		{
			light.Remove();
			base.Remove();
		}

		private float LightTime
		{
			get
			{

				return 1.45f;
			}

		}

		private float LightIntensity
		{
			get
			{

				return 12;
			}

		}

	}
}
#endregion
