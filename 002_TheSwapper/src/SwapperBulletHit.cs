/*
 * Short-lived flash at a bullet impact. It creates a white point light and a sphere distorter,
 * then shrinks the light's radius and intensity together as intensity falls from 1 to 0 over 0.4
 * s. At zero it removes itself, and its Remove override also removes the light.
 */
#region Using Directives

using AdvanceMath;
using TE;

#endregion

namespace TheSwapper
{
	public class SwapperBulletHit : Entity
	{
		readonly private Light light;

		private float intensity;

		public SwapperBulletHit( Vector3D position )
		{
			Position = position;
			ZPosition = 0;

			// light
            light = new LightPoint( position, 250, ColorF.White, 1.2f );
            light.affectsGetColorCalculations = false;

			intensity = 1;

            new SphereDistorterPowerful( position );
		}

		#region Updating

		public override void Update( float deltaTime, float realDeltaTime )
		{
			// When game time has nearly stopped, half the real frame time is used instead, so the
			// flash still fades.
			if( deltaTime < 0.0001f )
				deltaTime = realDeltaTime * 0.5f;

			intensity -= deltaTime * 2.5f;
			float factor = intensity;
			// For example, at intensity 0.5 the radius is 175 and the light intensity is 0.5.
			light.Radius = factor * 350;
			light.Intensity = factor;

			if( intensity <= 0 )
				Remove();
		}

		public override void Remove()
		{
			light.Remove();

			base.Remove();
		}
		#endregion
	}

}
