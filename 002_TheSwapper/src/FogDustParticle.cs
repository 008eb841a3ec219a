/*
 * A fog particle that spins its textured sprite at a random signed speed and fades out as the
 * camera comes close to it in depth. The constructor sizes a bounding sphere from the texture and
 * picks a rotation speed. Each Update advances the angle, copies position, scale and angle into
 * the first draw item, and sets that item's alpha from the Z distance between the camera and the
 * particle.
 */
using System;
using System.Reflection;
using AdvanceMath;
using TE;

namespace TheSwapper {
    [Editable(name: "FogDustParticle", Group = "Fx", EditorImageName = "fogdust_smallparticles", Info = "A fog/smoke-like particle that receives shadows if it's z is close to zero.")]
    [EditorIcon("fog_editoricon")]
    [Obfuscation(Feature = "properties renaming")]
    public class FogDustParticle : FogParticle {
        static readonly ITexture texture = GraphicsManager.GetTexture("fogdust_smallparticles");

        const float ALPHA_DEFAULT = 2f / 3f;
        const float VISIBLITY_FADE_START_DEFAULT = 150f;
        const float ROT_MAX_DEFAULT = 5f;
        const float ROT_MIN_DEFAULT = 2.5f;

        float rotationSpeedMax;
        float rotationSpeedMin;

        float rotSpeed;

        float angle;

        [Editable("Alpha", DefaultValue = ALPHA_DEFAULT)]
        public float Alpha { get; set; }

        [Editable("RotMin", DefaultValue = ROT_MIN_DEFAULT)]
        public float RotationSpeedMin {
            get { return rotationSpeedMin; }
            set {
                rotationSpeedMin = value;
                // Each change to either bound rolls a new speed within the bounds and a new
                // direction, so edits in the editor take effect at once.
                rotSpeed = Matf.Random.Float(rotationSpeedMin, rotationSpeedMax) * Matf.Random.Sign();
            }
        }

        [Editable("RotMax", DefaultValue = ROT_MAX_DEFAULT)]
        public float RotationSpeedMax {
            get { return rotationSpeedMax; }
            set {
                rotationSpeedMax = value;
                rotSpeed = Matf.Random.Float(rotationSpeedMin, rotationSpeedMax) * Matf.Random.Sign();
            }
        }

        [Editable("VisiblityFadeStartDistance", DefaultValue = VISIBLITY_FADE_START_DEFAULT)]
        public float VisiblityFadeStartDistance { get; set; }

        public FogDustParticle()
            : base(texture, Matf.Random.DegreeAngle()) {

            isUpdatedAlways = false;

            // This is half the texture's diagonal. A 256x128 texture gives sqrt(128² + 64²) ≈
            // 143.1, and the sphere radius becomes 0.8 × 143.1 ≈ 114.5.
            var diag = (new Vector2D(texture.Size.X, texture.Size.Y) * 0.5f).Magnitude;
            BoundingShape = new Sphere3D(Position, diag * 0.8f);

            Alpha = ALPHA_DEFAULT;
            // The minimum is set through the field so that its setter does not roll a speed while
            // the maximum is still zero. The RotationSpeedMax setter on the next line then rolls a
            // speed using both defaults.
            rotationSpeedMin = ROT_MIN_DEFAULT;
            RotationSpeedMax = ROT_MAX_DEFAULT;
            VisiblityFadeStartDistance = VISIBLITY_FADE_START_DEFAULT;

            // This roll replaces the one made by the setter, so it is the speed the particle
            // starts with.
            rotSpeed = Matf.Random.Float(RotationSpeedMin, RotationSpeedMax) * Matf.Random.Sign();
        }

        public override void Update(float deltaTime, float realDeltaTime) {
            angle += rotSpeed * deltaTime;

            TexturedDrawList.Items[0].Position = Position;
            TexturedDrawList.Items[0].Scale = Scale;
            TexturedDrawList.Items[0].Angle = angle;

            var distance = Math.Abs(GraphicsManager.Camera.Position.Z - ZPosition);
            if (distance < VisiblityFadeStartDistance) {
                // Below the fade start, alpha falls linearly with depth distance. With the
                // defaults, a particle 75 units from the camera in Z gets 2/3 × 75/150 = 1/3, and
                // one at zero distance is fully transparent.
                TexturedDrawList.Items[0].BlendColor.A = Alpha * (distance / VisiblityFadeStartDistance);
            } else {
                TexturedDrawList.Items[0].BlendColor.A = Alpha;
            }
        }
    }
}
