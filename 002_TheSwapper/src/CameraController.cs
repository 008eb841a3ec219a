/*
 * Each frame, Update works out where the game camera should sit and writes the final position and
 * Z angle to GraphicsManager.Camera. It runs one of four modes: a debug free-fly camera toggled by
 * a key, a fixed pose from SetFixed, following the player character (velocity look-ahead, cursor
 * pull and speed-based zoom), or easing toward TargetPosition. ICameraAffector objects registered
 * through AddCameraAffector are blended by CalculateCameraStateFromModifiers into a Z offset, two
 * blur values handed to the game controller, and a per-axis target position. The mode's logical
 * Position is then blended toward the player's head, the morph target and the affector target, and
 * shaken if required. OnCharacterTeleport restarts the head blend so that a sudden jump in
 * position eases in.
 */
using System;
using System.Collections.Generic;
using AdvanceMath;
using TE;

namespace TheSwapper
{
    /// <summary>
    /// Represents the controller for the game camera.
    /// </summary>
    public class CameraController : AlwaysUpdatedRendered, IMorphableCamera
    {
        /// <summary>
        /// Supplies playerCharacter, cursor and subtitleHud, and receives the blur modifiers
        /// written on frames that blend affectors.
        /// </summary>
        private readonly GameControllerBaseImpl gameController;

        /// <summary>
        /// Destination eased toward when the camera is neither fixed nor following the player; its
        /// Z is copied straight into zOffset.
        /// </summary>
        public Vector3D TargetPosition;

        /// <summary>
        /// Degree angle that ZAngle turns toward at rate realDeltaTime * 2 whenever rotation isn't
        /// fixed.
        /// </summary>
        public float TargetAngle;

        /// <summary>
        /// Base depth; outside the debug camera, ZPosition is CameraZ + zOffset each frame, and
        /// SetFixed overwrites it with the fixed position's Z.
        /// </summary>
        public float CameraZ = -1750;

        /// <summary>
        /// When false, or when there is no player character, the camera eases toward TargetPosition
        /// instead of following.
        /// </summary>
        public bool FollowPlayer = true;

        /// <summary>
        /// NaN switches the limit off; otherwise the follow mode never leaves the camera's Y below
        /// this value.
        /// </summary>
        public float CameraLimitTop = float.NaN;

        // position added calculated from camera modifiers
        public float ZOffsetAddition;

        /// <summary>
        /// Affectors blended each frame; the blend is a sum, so their order has no effect.
        /// </summary>
        private readonly List<ICameraAffector> cameraZModifiers = new List<ICameraAffector>();

        /// <summary>
        /// Number of speed samples averaged to decide look-ahead, zoom and fast-fall blending.
        /// </summary>
        private readonly int avgVelLength = 10;

        /// <summary>
        /// Smoothed look-ahead offset; it moves toward the raw velocity at rate 7 while that is
        /// nonzero and decays toward zero at rate 3.
        /// </summary>
        private Vector2D addedVecFinal;
        /// <summary>
        /// Running average of player speed, fed once per follow frame and read again for the
        /// fast-fall blend.
        /// </summary>
        private readonly AverageCounter avgCounter;
        /// <summary>
        /// Depth offset added to CameraZ; it chases zOffsetTargetFinal, which chases the raw
        /// target, so depth is smoothed in two stages.
        /// </summary>
        private float zOffset;
        private float zOffsetTargetFinal;

        /// <summary>
        /// Set to true only by SetFixed; nothing here clears the fixed flags.
        /// </summary>
        private bool isFixedPosition;
        private bool isFixedRotation;
        private Vector3D fixedPos;
        private float fixedRot;

        // interpolation summary:
        // - interpolation between old position and new character position (this fixes the camera stop when instantly jumping)
        // - interpolation when the character jumps/falls fast, the camera slows down to the new position
        private float fastFallCameraInterpolation;
        /// <summary>
        /// Runs from 0 up to 1 after a teleport, moving the head target from
        /// oldMainCharacterPosition to the live head position.
        /// </summary>
        private float oldNewCameraPositionInterpolation;
        /// <summary>
        /// Camera position captured at teleport time, used as the start of that blend.
        /// </summary>
        private Vector3D oldMainCharacterPosition;

        public CameraController(GameControllerBaseImpl controller)
        {
            this.gameController = controller;

            this.avgCounter = new AverageCounter(this.avgVelLength);
            // Placeholder depth; the first Update outside the debug camera replaces it.
            this.ZPosition = float.MaxValue;

            // Keyboard and mouse of input 0 are kept only to drive the debug camera.
            this.keyboard = InputManager.GetInput(0).KeyboardState;
            this.mouse = InputManager.GetInput(0).MouseState;
        }

        /// <summary>
        /// An interpolation of 0 leaves the camera alone; otherwise it is cosine-smoothed and
        /// blends position linearly and angle by cosine toward these targets.
        /// </summary>
        public Vector3D MorphTargetPosition { get; set; }
        public float MorphTargetAngle { get; set; }
        public float MorphTargetInterpolation { get; set; }

        /// <summary>
        /// Positive values add uniform random jitter in [-amount, amount] every frame, to XY
        /// position and to the angle respectively.
        /// </summary>
        public float CamShakePositionAmount { get; set; }
        public float CamShakeRotationAmount { get; set; }

        /// <summary>
        /// Blends affectors weighted by the square of their alpha but divided by the sum of raw
        /// alphas; e.g. Z 100 at alpha 1 and Z 300 at alpha 0.5 give (100 + 75) / 1.5 ≈ 116.7. The
        /// position target per axis is a squared-weight average; its weight is the squared sum
        /// clamped to [0,1], so one affector at component 0.5 pulls with weight 0.25.
        /// </summary>
        private void CalculateCameraStateFromModifiers(out float cameraZ, out float cameraDof, out float cameraBlurSpread,
                                                        out Vector3D positionOffsetTarget, out Vector3D positionOffsetTargetInterpolation)
        {
            if (gameController.playerCharacter == null)
            {
                cameraZ = 0;
                cameraDof = 0;
                cameraBlurSpread = 0;
            }

            // Axes with no weighted target stay at zero target and zero interpolation, so they
            // don't move the camera.
            positionOffsetTarget = new Vector3D();
            positionOffsetTargetInterpolation = new Vector3D();

            int modifiersCount = cameraZModifiers.Count;

            // camera z offset, bluring
            float camOffsetTarget = 0;
            float blurDofTarget = 0;
            float blurSpreadTarget = 0;

            // Collects the raw alpha before it is squared; this sum is the divisor for Z and blur.
            float totalAlphaSquared = 0;

            // position offset
            int targetsCount = 0;
            Vector3D targetsTotal = new Vector3D();
            Vector3D targetsTotalSquared = new Vector3D();

            for (int i = 0; i < modifiersCount; i++)
            {
                ICameraAffector affector = cameraZModifiers[i];

                float alpha;
                Vector3D alphaComponents;

                affector.GetAlpha(out alpha, out alphaComponents);

                totalAlphaSquared += alpha;

                alpha *= alpha;

                alphaComponents.X *= alphaComponents.X;
                alphaComponents.Y *= alphaComponents.Y;
                alphaComponents.Z *= alphaComponents.Z;

                // camera offset, blurring
                camOffsetTarget += affector.CameraZ * alpha;
                blurDofTarget += affector.Dof * alpha;
                blurSpreadTarget += affector.Spread * alpha;

                // Affectors without a camera target still count toward Z and blur, just not toward
                // position.
                if (affector.UseCameraTarget)
                {
                    ++targetsCount;

                    targetsTotalSquared += alphaComponents;

                    targetsTotal.X += affector.CameraTarget.X * alphaComponents.X;
                    targetsTotal.Y += affector.CameraTarget.Y * alphaComponents.Y;
                    targetsTotal.Z += affector.CameraTarget.Z * alphaComponents.Z;
                }
            }

            // With no affectors, or all alphas zero, the outputs become zero instead of dividing
            // by zero.
            if (totalAlphaSquared > 0)
            {
                cameraZ = camOffsetTarget / totalAlphaSquared;
                cameraDof = blurDofTarget / totalAlphaSquared;
                cameraBlurSpread = blurSpreadTarget / totalAlphaSquared;
            }
            else
            {
                cameraZ = 0;
                cameraDof = 0;
                cameraBlurSpread = 0;
            }

            // Each axis is divided separately, so an affector can pull on some axes and not
            // others.
            if (targetsTotalSquared.X > 0)
            {
                positionOffsetTarget.X = targetsTotal.X * (1.0f / targetsTotalSquared.X);
                positionOffsetTargetInterpolation.X = Matf.ClampToZeroOneRange(targetsTotalSquared.X);
            }

            if (targetsTotalSquared.Y > 0)
            {
                positionOffsetTarget.Y = targetsTotal.Y * (1.0f / targetsTotalSquared.Y);
                positionOffsetTargetInterpolation.Y = Matf.ClampToZeroOneRange(targetsTotalSquared.Y);
            }

            if (targetsTotalSquared.Z > 0)
            {
                positionOffsetTarget.Z = targetsTotal.Z * (1.0f / targetsTotalSquared.Z);
                positionOffsetTargetInterpolation.Z = Matf.ClampToZeroOneRange(targetsTotalSquared.Z);
            }
        }

        private Vector3D positionOffsetTargetInterpolation;
        private Vector3D lastPositionOffsetTarget;

        private readonly KeyboardState keyboard;
        private readonly MouseState mouse;
        private bool debugTrailerCameraEnabled;

        private float debugTrailerCameraAcceleration;
        private Vector2D debugTrailerCameraAccelerationXY;
        private float debugTrailerCameraAccelerationZ;
        private float debugTrailerCameraAccelerationZRotation;

        public override void Update(float deltaTime, float realDeltaTime)
        {
            // U toggles the free camera, and only while debug mode is on.
            if (PrivateConfig.DebugModeEnabled)
            {
                if (keyboard.IsJustPressed(Key.U))
                {
                    debugTrailerCameraEnabled = !debugTrailerCameraEnabled;   
                }
            }

            // Stays zero in the fixed and debug modes, where the interpolation is reset too, so
            // the final affector blend does nothing there.
            Vector3D positionOffsetTarget = new Vector3D();

            if (PrivateConfig.DebugModeEnabled && debugTrailerCameraEnabled)
            {
                // The free camera moves by velocities that ease toward keyboard and mouse targets,
                // timed with realDeltaTime so game-time slowdowns don't affect it.
                Vector3D pos = position;

                debugTrailerCameraAcceleration += deltaTime;
                debugTrailerCameraAcceleration = Matf.ClampToZeroOneRange(debugTrailerCameraAcceleration);

                Vector2D accTrget = new Vector2D();

                if (keyboard.IsDown(Key.H))
                {
                    // Holding H sets a target XY speed of (mouse offset from window centre) *
                    // 3000; the mouse at the right edge gives 0.5 * 3000 = 1500 along X.
                    Vector2D delta = InputHelper.MousePosInWindowCoordinatesToRelativeWindowCoordinates(new Vector2i(mouse.Position.X, mouse.Position.Y));

                    delta -= new Vector2D(0.5f, 0.5f);

                    accTrget = delta * 3000;

                    debugTrailerCameraAcceleration = Matf.InterpolateTowardsValue(debugTrailerCameraAcceleration, 1, realDeltaTime, 1.0f);
                }
                else
                {
                    debugTrailerCameraAcceleration = Matf.InterpolateTowardsValue(debugTrailerCameraAcceleration, 0, realDeltaTime, 5);
                }

                // Slowing down uses a fixed rate of 1100, while speeding up is scaled by the ramp
                // value, so motion starts gently.
                if (debugTrailerCameraAccelerationXY.MagnitudeSq > accTrget.MagnitudeSq)
                {
                    debugTrailerCameraAccelerationXY = Matf.InterpolateTowardsValue(debugTrailerCameraAccelerationXY, accTrget, realDeltaTime, 1100);
                }
                else
                {
                    debugTrailerCameraAccelerationXY = Matf.InterpolateTowardsValue(debugTrailerCameraAccelerationXY, accTrget, realDeltaTime, 1500 * debugTrailerCameraAcceleration);
                }

                float accelerationZTargetFast = 500;
                float accelerationZInterpolationSpeed = 1.0f;

                if (keyboard.IsDown(Key.Circumflex))
                {
                    debugTrailerCameraAccelerationZ = Matf.InterpolateTowardsValue(debugTrailerCameraAccelerationZ, accelerationZTargetFast, realDeltaTime, accelerationZInterpolationSpeed);
                }
                else if (keyboard.IsDown(Key.T))
                {
                    debugTrailerCameraAccelerationZ = Matf.InterpolateTowardsValue(debugTrailerCameraAccelerationZ, -accelerationZTargetFast, realDeltaTime, accelerationZInterpolationSpeed);
                }
                else
                {
                    debugTrailerCameraAccelerationZ = Matf.InterpolateTowardsZero(debugTrailerCameraAccelerationZ, realDeltaTime, accelerationZInterpolationSpeed);   
                }

                float accelerationZRotationTargetFast = 0.25f;
                float accelerationZRotationInterpolationSpeed = 0.25f;

                if (keyboard.IsDown(Key.Z))
                {
                    debugTrailerCameraAccelerationZRotation = Matf.InterpolateTowardsValue(debugTrailerCameraAccelerationZRotation, accelerationZRotationTargetFast, realDeltaTime, accelerationZRotationInterpolationSpeed);
                }
                else if (keyboard.IsDown(Key.Backslash))
                {
                    debugTrailerCameraAccelerationZRotation = Matf.InterpolateTowardsValue(debugTrailerCameraAccelerationZRotation, -accelerationZRotationTargetFast, realDeltaTime, accelerationZRotationInterpolationSpeed);
                }
                else
                {
                    debugTrailerCameraAccelerationZRotation = Matf.InterpolateTowardsZero(debugTrailerCameraAccelerationZRotation, realDeltaTime, accelerationZInterpolationSpeed);   
                }

                // The velocity is in screen space, so it is rotated by the negative camera angle
                // into world space.
                pos += debugTrailerCameraAccelerationXY.Rotated(-Matf.ToRadians(GraphicsManager.Camera.Angle.Z)) * realDeltaTime;
                pos.Z += debugTrailerCameraAccelerationZ * realDeltaTime;

                this.Position = pos;
                this.ZPosition = pos.Z;
                this.ZAngle += debugTrailerCameraAccelerationZRotation;

                // Stops the affector position blend from pulling the free camera.
                positionOffsetTargetInterpolation = new Vector3D();
            }
            else
            {
                // Debug velocities are cleared so that switching the free camera back on starts
                // from rest.
                debugTrailerCameraAccelerationXY = new Vector2D();
                debugTrailerCameraAccelerationZ = 0;

                if (this.isFixedPosition)
                {
                    this.Position = this.fixedPos;
                    positionOffsetTargetInterpolation = new Vector3D();
                }
                else if (this.gameController.playerCharacter != null && this.FollowPlayer)
                {
                    // zModifier calculation
                    float zOffsetTarget;
                    float blurDofTarget;
                    float blurSpreadTarget;

                    Vector3D interpolationTarget;

                    CalculateCameraStateFromModifiers(out zOffsetTarget, out blurDofTarget, out blurSpreadTarget,
                                                        out positionOffsetTarget, out interpolationTarget);

                    // additional offset z added manually
                    zOffsetTarget += ZOffsetAddition;

                    // interpolate camera target offset
                    positionOffsetTargetInterpolation.X = Matf.InterpolateTowardsValue(positionOffsetTargetInterpolation.X, interpolationTarget.X, realDeltaTime, 5);
                    positionOffsetTargetInterpolation.Y = Matf.InterpolateTowardsValue(positionOffsetTargetInterpolation.Y, interpolationTarget.Y, realDeltaTime, 5);
                    positionOffsetTargetInterpolation.Z = Matf.InterpolateTowardsValue(positionOffsetTargetInterpolation.Z, interpolationTarget.Z, realDeltaTime, 5);

                    // Look-ahead applies only when the average speed is over 950 and the last jump
                    // was over 0.2 s ago; a speed of 1200 gives a step of 250 * deltaTime along
                    // the direction of travel.
                    Vector2D velToAdd = this.gameController.playerCharacter.NonrotatedVelocity;
                    float desiredVelocityRange = velToAdd.Magnitude;

                    this.avgCounter.AddValue(desiredVelocityRange);

                    float avg = avgCounter.Average;

                    float timeSinceLastJump = this.gameController.playerCharacter.TimeSinceLastJump;

                    if (avg > 950 && timeSinceLastJump > 0.2f)
                    {
                        velToAdd = velToAdd.Normalized * (desiredVelocityRange - 950) * deltaTime;

                        // only start scrolling down when the camera is "negative"
                        if (avg > 3000)
                        {
                            // At an average speed of 4000 this is (3000 - 4000) * 0.3 = -300,
                            // added to the target together with minus the current zOffset.
                            float playerCharacterZMod = (3000 - avg) * 0.3f;

                            zOffsetTarget += playerCharacterZMod - this.zOffset;
                        }
                    }
                    else
                    {
                        velToAdd.X = 0;
                        velToAdd.Y = 0;
                    }

                    // Two chained eases: rate 5 toward the raw target, then rate 1 for the offset
                    // actually used.
                    this.zOffsetTargetFinal = Matf.InterpolateTowardsValue(this.zOffsetTargetFinal, zOffsetTarget, deltaTime, 5);
                    this.zOffset = Matf.InterpolateTowardsValue(this.zOffset, this.zOffsetTargetFinal, deltaTime, 1.0f);

                    if (velToAdd.Magnitude > 0)
                    {
                        this.addedVecFinal += (velToAdd - this.addedVecFinal) * 7 * deltaTime;
                    }
                    else
                    {
                        this.addedVecFinal += (velToAdd - this.addedVecFinal) * 3 * deltaTime;
                    }

                    // Pulls toward the cursor at four times its distance minus a 0.3 dead zone,
                    // scaled by realDeltaTime; at distance 100 a frame moves 399.7 *
                    // realDeltaTime, in the same direction.
                    Vector3D cursorPos = gameController.cursor.Position;

                    Vector2D vecToAdd = cursorPos.ToVector2D() - this.Position.ToVector2D();

                    float magnitude = vecToAdd.Magnitude * 4;
                    magnitude = Math.Max(0, magnitude - 0.3f) * realDeltaTime;

                    vecToAdd.Magnitude = magnitude;

                    Vector2D finalVectorToOffset = vecToAdd + this.addedVecFinal;

                    // camera limit top
                    if (!float.IsNaN(CameraLimitTop))
                    {
                        Vector3D clPos = this.position;
                        float addedYOffset = clPos.Y + finalVectorToOffset.Y;

                        // Within 500 units above the limit, downward steps are scaled linearly and
                        // reach zero at the limit itself.
                        float zoneStart = 500;
                        float limit = CameraLimitTop + zoneStart;
                        if (addedYOffset < limit && finalVectorToOffset.Y < 0)
                        {
                            // Within 500 units of the limit a step towards it is scaled down
                            // linearly, reaching zero movement at the limit itself.
                            finalVectorToOffset.Y *= Matf.ClampToZeroOneRange(Matf.MinMaxNormalize(addedYOffset, CameraLimitTop, limit));   
                        }

                        // new position
                        clPos += finalVectorToOffset;
                        // Hard clamp so the Y can never end below the limit, even after a large
                        // step.
                        clPos.Y = Math.Max(clPos.Y, CameraLimitTop);

                        this.Position = clPos;
                    }
                    else
                    {
                        this.Position += finalVectorToOffset;
                    }

                    // Blur values are published to the game controller on each follow frame.
                    gameController.postFxBlurDOFModifier = blurDofTarget;
                    gameController.postFxBlurSpreadModifier = blurSpreadTarget;
                }
                else
                {
                    // Eases toward TargetPosition at twice the distance minus a 0.6 dead zone,
                    // scaled by game deltaTime.
                    Vector3D vecToAdd = this.TargetPosition - this.Position.ToVector2D();

                    float magnitude = vecToAdd.Magnitude * 2;
                    magnitude = Math.Max(0, magnitude - 0.6f) * deltaTime;

                    vecToAdd.Magnitude = magnitude;

                    this.Position += vecToAdd;
                    this.zOffset = TargetPosition.Z;

                    // With the player dead, the last affector target is kept and its weight fades
                    // to zero at rate 3.
                    if (this.gameController.playerCharacter != null && !this.gameController.playerCharacter.IsAlive)
                    {
                        positionOffsetTarget = this.lastPositionOffsetTarget;
                        this.positionOffsetTargetInterpolation.X = Matf.InterpolateTowardsZero(this.positionOffsetTargetInterpolation.X, realDeltaTime, 3);
                        this.positionOffsetTargetInterpolation.Y = Matf.InterpolateTowardsZero(this.positionOffsetTargetInterpolation.Y, realDeltaTime, 3);
                        this.positionOffsetTargetInterpolation.Z = Matf.InterpolateTowardsZero(this.positionOffsetTargetInterpolation.Z, realDeltaTime, 3);
                    }
                    else
                    {
                        // zModifier calculation
                        float zOffsetTarget;
                        float blurDofTarget;
                        float blurSpreadTarget;

                        Vector3D interpolationTarget;

                        CalculateCameraStateFromModifiers(out zOffsetTarget, out blurDofTarget, out blurSpreadTarget,
                                                            out positionOffsetTarget, out interpolationTarget);

                        zOffsetTarget += ZOffsetAddition;

                        // interpolate camera target offset
                        positionOffsetTargetInterpolation.X = Matf.InterpolateTowardsValue(positionOffsetTargetInterpolation.X, interpolationTarget.X, realDeltaTime, 5);
                        positionOffsetTargetInterpolation.Y = Matf.InterpolateTowardsValue(positionOffsetTargetInterpolation.Y, interpolationTarget.Y, realDeltaTime, 5);
                        positionOffsetTargetInterpolation.Z = Matf.InterpolateTowardsValue(positionOffsetTargetInterpolation.Z, interpolationTarget.Z, realDeltaTime, 5);

                        gameController.postFxBlurDOFModifier = blurDofTarget;
                        gameController.postFxBlurSpreadModifier = blurSpreadTarget;
                    }
                }
            }

            // The free camera sets its own depth and angle, so this step is skipped while it runs.
            if (!PrivateConfig.DebugModeEnabled || !debugTrailerCameraEnabled)
            {
                this.ZPosition = CameraZ + zOffset;

                if (!this.isFixedRotation)
                {
                    this.ZAngle = Matf.RotateAngleTowardsDegreeAngle(this.TargetAngle, this.ZAngle, realDeltaTime * 2);
                }
                else
                {
                    this.ZAngle = fixedRot;
                }
            }

            // The steps below change only what is sent to the renderer; the logical Position stays
            // as the mode left it.
            Vector3D finalCameraPosition = this.Position;

            if (gameController.playerCharacter != null)
            {
                float avg = avgCounter.Average;

                // camera gets slower when the player gets faster (towards downwards). used upon jumping when the character gets fast the camera follows a little bit later
                if (gameController.playerCharacter.IsAlive)
                {
                    // Average speed 2000 maps to 0 and 5000 to 1 (3500 gives 0.5); this is frozen
                    // while the player is dead, and at most 0.8 of it pulls toward the head.
                    this.fastFallCameraInterpolation = Matf.AdjustTowardsValue(this.fastFallCameraInterpolation,
                                                                               Matf.ClampToZeroOneRange(Matf.MinMaxNormalize(avg, 2000, 5000)), realDeltaTime, 1.0f);
                }

                // camera fast updating when jumping/falling
                this.oldNewCameraPositionInterpolation = Matf.AdjustTowardsValue(this.oldNewCameraPositionInterpolation, 1, realDeltaTime, 4);

                float finalCameraZ = finalCameraPosition.Z;

                finalCameraPosition = Matf.CosineInterpolate(this.Position, Matf.CosineInterpolate(this.oldMainCharacterPosition, gameController.playerCharacter.HeadPosition, this.oldNewCameraPositionInterpolation), this.fastFallCameraInterpolation * 0.8f);

                // Depth is kept from the logical camera, so the head blend affects only X and Y.
                finalCameraPosition.Z = finalCameraZ;
            }

            float morphAlpha = Matf.CosineSmooth(this.MorphTargetInterpolation);
            finalCameraPosition = Matf.LinearInterpolate(finalCameraPosition, this.MorphTargetPosition, morphAlpha);
            float desiredZAngle = Matf.CosineInterpolate(this.ZAngle, this.MorphTargetAngle, morphAlpha);

            // Saved so that the dead-player branch can keep blending toward it on later frames.
            this.lastPositionOffsetTarget = positionOffsetTarget;

            // Per-axis blend toward the affector target, using the eased interpolation weights.
            finalCameraPosition.X = Matf.LinearInterpolate(finalCameraPosition.X, positionOffsetTarget.X, this.positionOffsetTargetInterpolation.X);
            finalCameraPosition.Y = Matf.LinearInterpolate(finalCameraPosition.Y, positionOffsetTarget.Y, this.positionOffsetTargetInterpolation.Y);
            finalCameraPosition.Z = Matf.LinearInterpolate(finalCameraPosition.Z, positionOffsetTarget.Z, this.positionOffsetTargetInterpolation.Z);

            if (this.CamShakePositionAmount > 0)
            {
                finalCameraPosition += Matf.Random.Vector2D(-this.CamShakePositionAmount, this.CamShakePositionAmount);
            }

            // Subtitle screen shake adds a fixed ±5 position and ±0.3 angle jitter on top of any
            // other shake.
            if (gameController.subtitleHud != null && gameController.subtitleHud.IsScreenShakeOn)
            {
                finalCameraPosition += Matf.Random.Vector2D(-5, 5);
                desiredZAngle += Matf.Random.Float(-0.3f, 0.3f);
            }

            if (this.CamShakeRotationAmount > 0)
            {
                desiredZAngle += Matf.Random.Float(-this.CamShakeRotationAmount, this.CamShakeRotationAmount);
            }

            // The only place where the render camera is written.
            GraphicsManager.Camera.Position = finalCameraPosition;
            GraphicsManager.Camera.Angle.Z = desiredZAngle;
        }

        /// <summary>
        /// Duplicates are allowed; removal takes out a single occurrence.
        /// </summary>
        public void AddCameraAffector(ICameraAffector modifier)
        {
            this.cameraZModifiers.Add(modifier);
        }

        public void RemoveCameraAffector(ICameraAffector modifier)
        {
            this.cameraZModifiers.Remove(modifier);
        }

        /// <summary>
        /// A false flag leaves the earlier fixed state as it is; fixing the position also moves
        /// CameraZ to that position's Z.
        /// </summary>
        public void SetFixed(bool fixPosition, bool fixRotation, Vector3D position, float rotation)
        {
            if (fixPosition)
            {
                isFixedPosition = fixPosition;
                fixedPos = position;

                CameraZ = this.fixedPos.Z;
            }

            if (fixRotation)
            {
                isFixedRotation = fixRotation;
                fixedRot = rotation;
            }
        }

        /// <summary>
        /// Restarts the head blend from the current camera position, so the view eases to the new
        /// head position at rate 4.
        /// </summary>
        public void OnCharacterTeleport()
        {
            this.oldMainCharacterPosition = this.Position;
            this.oldNewCameraPositionInterpolation = 0;
        }
    }
}
