/*
 * Moves the game camera along a straight editor-placed path. Init takes over the camera: it moves
 * it to the origin, stops it following the player and turns off cursor emission. If
 * TriggerOnFrameStart is set, Init starts an interpolator. That interpolator moves the fixed
 * camera from this entity's Position and ZAngle to the End* position and EndAngle. Progress eases
 * in, runs at constant speed, then eases out, with the phase lengths set by StartFadeTime,
 * MiddleTime and EndFadeTime. Remove stops a running move and releases the camera. Draw shows the
 * path only when debug rendering is enabled.
 */
using AdvanceMath;
using System;
using System.Collections.Generic;
using System.Linq;
using TE;
using System.Reflection;
using System.ComponentModel;

namespace TheSwapper
{
    [Editable("CameraLinearPath", Group = "Game")]
    [Obfuscation(Feature = "properties renaming")]
	public class CameraLinearPath : AlwaysUpdatedRendered, IInitializable, IDontFlipXOnEditor
    {
        protected GameControllerBaseImpl gameController;
        /// <summary>
        /// Animate sets this and its finish callback clears it to null, so Remove stops only a move
        /// that is still running.
        /// </summary>
        private Interpolator interpolator;

        public CameraLinearPath()
        {
            if (Globals.inEditor)
            {
                this.EditorCustomBehaviour = new EditorCustomBehaviour();
                this.EditorCustomBehaviour.CantBeScaled = true;
            }

            this.RenderMoment = RenderMoment.BeforeDrawingEntities;
        }

        [Editable("TriggerOnFrameStart")]
        [Category("Path")]
        public bool TriggerOnFrameStart
        {
            get;
            set;
        }

        [Editable("EndPositionX")]
        [Category("Path")]
        public float EndPositionX
        {
            get;
            set;
        }

        [Editable("EndPositionY")]
        [Category("Path")]
        public float EndPositionY
        {
            get;
            set;
        }

        [Editable("EndPositionZ")]
        [Category("Path")]
        public float EndPositionZ
        {
            get;
            set;
        }

        [Editable("EndAngle")]
        [Category("Path")]
        public float EndAngle
        {
            get;
            set;
        }

        [Editable("StartFadeTime")]
        [Category("Path")]
        public float StartFadeTime
        {
            get;
            set;
        }

        [Editable("MiddleTime")]
        [Category("Path")]
        public float MiddleTime
        {
            get;
            set;
        }

        [Editable("EndFadeTime")]
        [Category("Path")]
        public float EndFadeTime
        {
            get;
            set;
        }

		public override void Update(float deltaTime, float realDeltaTime)
		{
            if (this.gameController == null)
            {
                return;
            }
        }

        public override void Draw()
        {
            if (!PrivateConfig.DebugRenderEnabled)
            {
                return;
            }

            ColorF debugColor = ColorF.Wheat;
            // The end point is rebuilt from the three editable floats each time. The start point
            // is the entity's own Position.
            Vector3D endPos = new Vector3D(EndPositionX, EndPositionY, EndPositionZ);

            GraphicsManager.Core.DrawLine3D(this.Position, endPos, 2f, debugColor);
            GraphicsManager.Core.DrawCircle(endPos, 20f, debugColor);
        }

        public override void Remove()
        {
            if (this.interpolator != null)
            {
                this.interpolator.Stop();
            }

            if (this.gameController != null && this.gameController.camera != null)
            {
                this.gameController.camera.SetFixed(false, false, default(Vector3D), 0f);
            }

            base.Remove();
        }

        #region Animation

        private void Animate()
        {
            var startPos = this.Position;
            var endPos = new Vector3D(EndPositionX, EndPositionY, EndPositionZ);

            var startAngle = this.ZAngle;
            var endAngle = EndAngle;

            // Each phase is forced to at least 0.01 s, so the divisions in Interpolate never
            // divide by zero. The clamped values are written back into the properties.
            this.StartFadeTime = Math.Max(this.StartFadeTime, 0.01f);
            this.MiddleTime = Math.Max(this.MiddleTime, 0.01f);
            this.EndFadeTime = Math.Max(this.EndFadeTime, 0.01f);

            // For example, phases of 1, 2 and 1 seconds give a 4-second move.
            float totalTime = this.StartFadeTime + this.MiddleTime + this.EndFadeTime;

            // The interpolated value runs from 0 to totalTime and is passed to Interpolate as
            // elapsed seconds. startPos and endPos are captured here, so editing End* later does
            // not change a move already running.
            this.interpolator = SceneManager.CurrentScene.InterpolatorManager.Create(0f, totalTime, totalTime, false, i =>
                {
                    float percentage = Interpolate(this.StartFadeTime, this.MiddleTime, this.EndFadeTime, 1f, i.Value);
                    // Clamping keeps float overshoot at the ends from pushing the camera past
                    // either point.
                    percentage = Matf.ClampToZeroOneRange(percentage);
                    var currentPos = Matf.LinearInterpolate(startPos, endPos, percentage);
                    var currentAngle = Matf.LinearInterpolate(startAngle, endAngle, percentage);

                    gameController.camera.SetFixed(true, true, currentPos, currentAngle);
                }, i =>
                {
                    interpolator = null;
                });
        }

        private float Interpolate(float accelTime, float middleTime, float deccelTime, float finalValue, float time)
        {
            float m1,
                  m2;

            // This is the peak rate of a trapezoid speed profile whose area equals finalValue.
            // With phases 1, 2 and 1 and finalValue 1, it is 1/(0.5+2+0.5) = 1/3.
            float totalAreaToBeAchieved = finalValue / (accelTime / 2f +
                                                        middleTime +
                                                        deccelTime / 2f);

            // m1 is the distance covered while accelerating, m2 the distance in the constant
            // phase. In the example, m1 = 1/6 and m2 = 2/3, and the deceleration triangle adds the
            // last 1/6.
            m1 = totalAreaToBeAchieved * accelTime / 2f;
            m2 = totalAreaToBeAchieved * middleTime;

            if (time <= accelTime)
            {
                float t = time / accelTime;
                // The curve goes from 0 to m1. Its end tangent is the peak rate times the phase
                // length, in example terms 1/3, so its slope meets the linear middle without a
                // jump.
                return CubicHermite(t, 0f, m1, 0f, m2 / middleTime * accelTime);
            }
            else if (time <= accelTime + middleTime)
            {
                // In the middle phase, progress rises linearly at the peak rate, from m1 to m1+m2
                // (5/6 in the example).
                return m1 + (m2 * (time - accelTime) / middleTime);
            }
            else
            {
                float t = (time - accelTime - middleTime) / deccelTime;
                // In the last phase, progress moves from m1+m2 to finalValue, starting at the peak
                // slope and ending with zero slope, so the camera comes to rest.
                return CubicHermite(t, m1 + m2, finalValue, m2 / middleTime * deccelTime, 0f);
            }
        }

        /// <summary>
        /// This is the cubic Hermite basis on t in [0,1]. It passes through p0 at t=0 and p1 at
        /// t=1, with tangents m0 and m1 measured in units of t.
        /// </summary>
        private float CubicHermite(float t, float p0, float p1, float m0, float m1)
        {
            float t2 = t * t;
            float t3 = t2 * t;

            float value = (2 * t3 - 3 * t2 + 1) * p0 + (t3 - 2 * t2 + t) * m0 + (-2 * t3 + 3 * t2) * p1 + (t3 - t2) * m1;

            return value;
        }

        #endregion

        #region IInitializable implementation

        public void Init(GameControllerBase gameController)
        {
            // A path removed before initialization does not take over the camera.
            if (this.IsRemoved)
            {
                return;
            }

            // The cast throws if the controller is not a GameControllerBaseImpl.
            this.gameController = (GameControllerBaseImpl)gameController;

            if (this.gameController.camera != null)
            {
                this.gameController.cursor.Emits = false;

                this.gameController.camera.Position = default(Vector3D);
                this.gameController.camera.FollowPlayer = false;
            }

            if (this.TriggerOnFrameStart)
            {
                Animate();
            }
        }

        #endregion

        /// <summary>
        /// The editor flips this entity's X position. OnFlipXScale also negates EndPositionX so the
        /// whole path mirrors.
        /// </summary>
        public bool IsXPosFlipped
        {
            get { return true; }
        }

        public void OnFlipXScale()
        {
            this.XPosition = -this.XPosition;
            this.EndPositionX = -this.EndPositionX;
        }
    }
}
