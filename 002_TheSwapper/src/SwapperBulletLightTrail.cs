/*
 * A white spot light that follows a swapper shot's path, dims every frame and removes itself once
 * its intensity drops below -0.1.
 */
using System;
using AdvanceMath;
using TE;

namespace TheSwapper
{
	public class SwapperBulletLightTrail : LightSpot
	{
		public SwapperBulletLightTrail(Vector3D position, float direction)
			: base(position, 0f, new Vector3D(90, 0f, 0f), 1f, 4f, TE.ColorF.White, 1.5f)
		{
			ZPosition = 0f;
			IlluminatesNormalMaps = false;
			ZAngle = direction - 90;
			isVisibleWithoutFog = true;
			FogIlluminationIntensity = 1.5f;
			this.affectsGetColorCalculations = false;
		}

		public override void Update(float deltaTime, float realDeltaTime)
		{
			// With game time stopped it still fades at half real-time speed. For example, a
			// realDeltaTime of 0.016 drains about 0.034 intensity per frame.
			if (deltaTime < 0.0001f)
				deltaTime = realDeltaTime * 0.5f;
			FogIlluminationIntensity -= deltaTime * 4.3f;
			Intensity -= deltaTime * 4.3f;
			var bigness = Math.Min(1.0f, Radius * 0.002f);
			// The cone narrows from 20 to 4 as Radius reaches 500, where bigness is capped at 1.
			SpotOuterAngle = Matf.LinearInterpolate(20f, 4f, bigness);

			if (this.Intensity < -0.1f)
				Remove();

			base.Update(deltaTime, realDeltaTime);
		}
	}
}
