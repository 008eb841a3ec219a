/*
 * Defines a body part as a physics-driven textured box or circle that can be pulled toward a
 * target pose. After each physics update, a non-zero PhysicsVsIKInterpolation blends position and
 * angle toward IKPosition and IKAngle, writing the result to both the entity and its texture.
 * RdArmRightUp is a 25 by 60 box with its own friction, restitution and special id 10.
 */
using System.Linq;
using TE;
using AdvanceMath;

namespace TheSwapper
{
    #region Parts

    public class RdPart : PhysicalizedTextured
    {
        public Vector2D Size = new Vector2D();

        public Vector2D IKPosition = new Vector2D();
        public float IKAngle = 0f;

        /// <summary>
        /// Should be from scale -1f to 1f
        /// </summary>
        public float PhysicsVsIKInterpolation = 0f;

        public RdPart(IShaderTexture texture, Vector3D position, float w, float h, float density, PhysicsCollisionGroup cgroup)
            : base(texture, position, w, h, density, cgroup, true)
        {
            Size = new Vector2D(w, h);
            SetAudioMaterial(Program.Assets.physicsMaterialSpacesuit);
            PhysicsBody.Restitution = 0f;
        }

        /// <summary>
        /// The circle constructor leaves Size at zero and keeps the default restitution.
        /// </summary>
        public RdPart(IShaderTexture texture, Vector3D position, float radius, float density, PhysicsCollisionGroup cgroup)
            : base(texture, position, radius, density, cgroup, true)
        {
            SetAudioMaterial(Program.Assets.physicsMaterialSpacesuit);
        }

        public override void Update(float deltaTime, float realDeltatime)
        {
            base.Update(deltaTime, realDeltatime);

            // A value of 0 leaves the physics result alone, and 1 snaps to the IK pose. At 0.5 the
            // result lands halfway, so X 0 with an IK X of 10 gives 5.
            if (PhysicsVsIKInterpolation != 0f)
            {
                Vector3D pos = Matf.LinearInterpolate(Position.ToVector2D(), IKPosition, PhysicsVsIKInterpolation).ToVector3D(ZPosition);
                float angle = Matf.LinearInterpolate(ZAngle, IKAngle, PhysicsVsIKInterpolation);
                ZAngle = angle;
                ShaderTextureObj.Angle = angle;
                Position = pos;
                ShaderTextureObj.Position = pos;
            }
        }
    }   

    public class RdArmRightUp: RdPart
    {
        public RdArmRightUp(Vector3D position, IShaderTexture texture
            , PhysicsCollisionGroup cgroup, float density)
            : base(texture, position, 25f, 60f, density, cgroup)
        {
            PhysicsBody.Restitution = 0.1f;
            PhysicsBody.Friction = 0.6f;
            PhysicsBody.SpecialId = 10;
        }
    }
    #endregion
}
