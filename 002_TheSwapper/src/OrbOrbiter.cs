/*
 * A small normal-mapped orb drawn at 15% scale that spins steadily; each update copies its scale,
 * angle and position into the shader texture before the base update runs.
 */
using TE;
using TE.Graphics;
using AdvanceMath;

namespace TheSwapper
{
    public class OrbOrbiter : NormalMappedProp
    {
		private static readonly IShaderTexture texture = GraphicsManager.GetShaderTexture("orb_orbiter");
		
        public OrbOrbiter() : base(texture)
        {
            float scale = .15f;

            XScale = scale;
            YScale = scale;
        }


        public override void Update(float deltaTime, float realDeltaTime)
        {
            // Turns 50 degrees per second of game time, e.g. a 0.02 s step adds 1 degree, and one
            // subtraction of 360 wraps it back.
            ZAngle += deltaTime * 50;

            if ( ZAngle > 360 )
            {
                ZAngle -= 360;
            }

			ShaderTextureObj.Scale = Scale;
			ShaderTextureObj.Angle = ZAngle;
			ShaderTextureObj.Position = Position;
			
            base.Update(deltaTime, realDeltaTime);
        }
    }
}
