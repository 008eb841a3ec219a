/*
 * Physics-driven body part built on RdPart with low bounce and moderate friction. After
 * StartLeakingAir is called, it emits SpacesuitLeakFogDustParticle puffs from a fixed point on the
 * body at a steady rate.
 */
using TE;
using System;
using System.Xml.Serialization;
using TE.Graphics;
using TE.Physics;
using TE.GameStates;
using TE.GameControllers;
using TE.ShaderObjects;
using TE.Interfaces;
using TE.TrueInputManager;
using TE.SpecialCharacters;

using AdvanceMath;
using TE.MathStuff;
using TE.Collectibles;
using Math = System.Math;

namespace TheSwapper
{
    public class RdBody : RdPart
    {
        /// <summary>
        /// Density is scaled by 1.1 / 1.5 * 2, about 1.467, so a density of 3 becomes 4.4.
        /// </summary>
        public RdBody(Vector3D position, IShaderTexture texture, PhysicsCollisionGroup cgroup, float density)
            : base(texture, position, 30, 150, density * 1.1f / 1.5f * 2, cgroup)
        {
            PhysicsBody.Restitution = 0.1f;
            PhysicsBody.Friction = 0.6f;
            PhysicsBody.SpecialId = 1;
        }

        bool isLeakingAir;
        float timeSinceLastAirLeak;

        public override void Update(float deltaTime, float realDeltatime)
        {
            if (isLeakingAir)
            {
                // The 1/25 s interval is subtracted rather than reset, which carries leftover time
                // forward. At most one puff spawns per Update: a 0.1 s frame gives one puff and
                // leaves 0.06 s.
                const float AIR_LEAK_INTERVAL = 1.0f / 25.0f;
                timeSinceLastAirLeak += deltaTime;
                if (timeSinceLastAirLeak > AIR_LEAK_INTERVAL)
                {
                    timeSinceLastAirLeak -= AIR_LEAK_INTERVAL;
                    // The leak point is (-30 times the sign of XScale, -70) in body space, so it
                    // mirrors with facing; puffs turn 180 when XScale is positive.
                    Vector2D worldPoint = PhysicsBody.GetWorldPoint(new Vector2D((float)(-30 * Math.Sign(XScale)), -70));
                    float angle = ZAngle;
                    if (XScale > 0)
                        angle += 180;
                    new SpacesuitLeakFogDustParticle(worldPoint.ToVector3D(), angle);
                }
            }

            base.Update(deltaTime, realDeltatime);
        }

        public void StartLeakingAir()
        {
            isLeakingAir = true;
        }
    }
}
