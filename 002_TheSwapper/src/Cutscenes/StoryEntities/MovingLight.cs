/*
 * Moves a point light toward editor-set target values, and changes its intensity and radius, once
 * a matching progress key event arrives. OnProgressChanged captures the light's current position,
 * intensity and radius. It then starts three independent cosine-scaled interpolators on the
 * current scene, each running from 0 to 1 over its own duration and writing a linear blend between
 * start and target back to the light.
 */
using System.Reflection;
using AdvanceMath;
using TE;

namespace TheSwapper.Cutscenes.StoryEntities
{
    [Obfuscation(Feature = "properties renaming")]
    [Editable("MovingLight", EditorImageName = "pointlight_editoricon", Group = "Cutscenes")]
    public class MovingLight : LightPoint, IProgressChangeListener
    {
        public MovingLight() : base(default(Vector3D), 1000, ColorF.White, 1)
        {
            TriggingProgressKey = "";
        }

        [Editable("TargetX")]
        public float TargetX { get; set; }

        [Editable("TargetY")]
        public float TargetY { get; set; }

        [Editable("TargetZ")]
        public float TargetZ { get; set; }

        [Editable("TargetIntensity")]
        public float TargetIntensity { get; set; }

        [Editable("TargetRadius")]
        public float TargetRadius { get; set; }

        [Editable("TriggingProgressKey")]
        public string TriggingProgressKey { get; set; }

        [Editable("Duration")]
        public float Duration { get; set; }

        [Editable("IntensityDuration")]
        public float IntensityDuration { get; set; }

        [Editable("RadiusDuration")]
        public float RadiusDuration{ get; set; }

        #region Implementation of IProgressChangeListener
        public void OnProgressChanged(ProgressKeyEvent changeEvent)
        {
            // Only events for a key that exists and whose name matches exactly (an ordinal
            // comparison) start the animation. Each such event starts a fresh set of interpolators
            // from wherever the light is at that moment.
            if (changeEvent.Existed && string.Equals(changeEvent.Key, TriggingProgressKey))
            {
                // Start values are copied into locals so the lambdas blend from a fixed start,
                // even though they overwrite Position, Intensity and Radius on every tick. Reading
                // the properties inside the lambdas would compound the blend.
                Vector3D posCurrent = Position;
                Vector3D posTarget = new Vector3D(TargetX, TargetY, TargetZ);
                float intensityCurrent = Intensity;
                float intensityTarget = TargetIntensity;
                float radiusCurrent = Radius;
                float radiusTarget = TargetRadius;

                SceneManager.CurrentScene.InterpolatorManager.Create(0, 1, Duration, false, i =>
                {
                    float value = i.Value;
                    // Example: a start X of 0 and a TargetX of 100 give X = 50 when the
                    // interpolator value is 0.5.
                    XPosition = Matf.LinearInterpolate(posCurrent.X, posTarget.X, value);
                    YPosition = Matf.LinearInterpolate(posCurrent.Y, posTarget.Y, value);
                    ZPosition = Matf.LinearInterpolate(posCurrent.Z, posTarget.Z, value);
                }, null, InterpolatorScales.Cosine);
                
                SceneManager.CurrentScene.InterpolatorManager.Create(0, 1, IntensityDuration, false, i =>
                {
                    float value = i.Value;
                    Intensity = Matf.LinearInterpolate(intensityCurrent, intensityTarget, value);
                }, null, InterpolatorScales.Cosine);
                
                SceneManager.CurrentScene.InterpolatorManager.Create(0, 1, RadiusDuration, false, i =>
                {
                    float value = i.Value;
                    Radius = Matf.LinearInterpolate(radiusCurrent, radiusTarget, value);
                }, null, InterpolatorScales.Cosine);
            }
        }
        #endregion
    }
}
