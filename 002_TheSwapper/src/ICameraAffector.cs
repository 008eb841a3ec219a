/*
 * Values an object gives the camera (Dof, Spread, CameraZ, alpha, optional target), plus an enum
 * naming what a camera Z modifier follows.
 */
using AdvanceMath;
using TE;

namespace TheSwapper
{
    public enum CameraZModifierType
    {
        PlayerRelative,
        CameraRelative,
        CursorRelative,
        AlwaysActive,
    }

    public interface ICameraAffector
    {
        float Dof { get; }
        float Spread { get; }
        float CameraZ { get; }
        void GetAlpha(out float alpha, out Vector3D alphaVec);
        bool UseCameraTarget { get; }
        Vector3D CameraTarget { get; }

    }
}
