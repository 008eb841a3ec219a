/*
 * Draws two debug cube outlines centred on the entity whenever the smaller cube is not completely
 * inside the current camera's view frustum. Update moves both cubes to the entity's position. Draw
 * refreshes the radar culler from the camera's field of view, aspect ratio, clip planes, position
 * and Z angle, then tests only the smaller cube and renders both in red if the test fails.
 */
using AdvanceMath;
using System.Reflection;
using TE;

namespace TheSwapper
{
    /// <summary>
    /// Debug entity that can be used to check if a 
    /// cube is rendered correctly, for example.
    /// </summary>
    [EditorIcon("action_editoricon")]
    [Obfuscation(Feature = "properties renaming")]
    [Editable("CubeFrustumChecker", EditorImageName = "action_editoricon", Group = "Debug")]
    public class CubeFrustumChecker : Entity
    {
        private AABCube3D fakeBB;
        private AABCube3D fakeBB2;
        private FrustumCullerRadar culler = new FrustumCullerRadar();

        /// <summary>
        /// Default constructor
        /// </summary>
        public CubeFrustumChecker()
        {
            fakeBB = new AABCube3D(Position, 100);
            // The outer cube has a size of 700, seven times the inner one, and is drawn under the
            // inner cube's test without being tested itself.
            fakeBB2 = new AABCube3D(Position, 100 * 7);

            isRenderedAlways = true;
            isUpdatedAlways = true;
            RenderMoment = RenderMoment.BeforeFullScreenProcessingBegin;
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            fakeBB.Position = Position;
            fakeBB2.Position = Position;
        }

        public override void Draw()
        {
            float fov = GraphicsManager.Camera.Fov;
            float ratio = GraphicsManager.Camera.Ratio;
            float nearClip = GraphicsManager.Camera.NearPlaneZ;
            float farClip = GraphicsManager.Camera.FarPlaneZ;

            // The culler is reloaded from the camera on every Draw, so the test follows the camera
            // as it moves.
            culler.SetCamInternals(fov, ratio, nearClip, farClip);
            culler.SetCamDef(GraphicsManager.Camera.Position, GraphicsManager.Camera.Angle.Z);

            // A cube that is partly visible and one that is fully outside both fail, because any
            // result other than COMPLETELY_IN draws the red outlines.
            if (fakeBB.IsInsideFrustum(culler) != Intersection.COMPLETELY_IN)
            {
                fakeBB.DebugRender(ColorF.Red);
                fakeBB2.DebugRender(ColorF.Red);
            }

            base.Draw();
        }
    }
}
