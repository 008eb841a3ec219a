/*
 * Produces a suit air-leak effect tied to a physicalized body. The constructor starts a leak sound
 * at the body, places this entity near it and listens for the sound finishing. Update keeps the
 * sound beside the body and spawns a fog particle every 0.04 seconds of game time while the
 * sound's fade is nonzero. The entity removes itself when that fade reaches zero or when the sound
 * finishes, and Remove fades the sound out. FadeOut is the IFadeable entry point, and FadeIn does
 * nothing.
 */
using AdvanceMath;
using System;
using System.Collections.Generic;
using TE;

namespace TheSwapper
{
    public class AnimatedSkeletonBodyFx : Entity, IFadeable
    {
        private readonly ISoundPlayer airLeakSndPlayer;
        private readonly Physicalized body;
        private float timeSinceLastAirLeak;

        public AnimatedSkeletonBodyFx(Physicalized body)
        {
            this.body = body;
            this.airLeakSndPlayer = SoundManager.PlaySound(Program.Assets.sndSuitAirleak, body.Position, 0.12f, 0.12f);
            // The start point is 30 units behind the body and 70 down, mirrored by the sign of
            // XScale. Update later uses a 10-unit offset. If XScale is 0, Math.Sign gives 0 and
            // the x offset vanishes.
            this.Position = body.PhysicsBody.GetWorldPoint(new Vector2D(-30 * Math.Sign(body.XScale), -70f)).ToVector3D();
            this.airLeakSndPlayer.OnFinishedPlaying += this.airLeakSndPlayer_OnFinishedPlaying;
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            this.airLeakSndPlayer.Position = this.body.Position + new Vector2D(20f, 20f);
            this.timeSinceLastAirLeak += deltaTime;
            float window = 0.04f;
            if (this.timeSinceLastAirLeak > window)
            {
                if (this.airLeakSndPlayer.Fade == 0f)
                {
                    this.Remove();
                }
                else
                {
                    // The window is subtracted rather than reset, so leftover time carries over. A
                    // frame can spawn at most one particle. For example, a 0.1 s frame leaves 0.06
                    // after one spawn, so the next frame spawns again.
                    this.timeSinceLastAirLeak -= window;
                    this.Position = this.body.PhysicsBody.GetWorldPoint(new Vector2D(-10 * Math.Sign(body.XScale), -70f)).ToVector3D();
                    float fogAngle = this.body.PhysicsBody.Angle;
                    // The fog angle is turned 180 degrees when the body faces positive X, so the
                    // fog points away from the back.
                    if (this.body.XScale > 0f)
                    {
                        fogAngle += 180f;
                    }

                    new SpacesuitLeakFogDustParticle(this.Position, fogAngle);
                }
            }

            base.Update(deltaTime, realDeltaTime);
        }

        public override void Remove()
        {
            this.airLeakSndPlayer.FadeOutAndRemove(1f);
            base.Remove();
        }

        private void airLeakSndPlayer_OnFinishedPlaying()
        {
            // This check keeps a sound that finishes after the entity is already gone from running
            // Remove again.
            if (!this.IsRemoved)
            {
                this.Remove();
            }
        }

        #region Implementation of IFadeable

        public void FadeOut(float speed)
        {
            if (this.airLeakSndPlayer.Fade == 0f)
            {
                this.Remove();
            }
            else
            {
                this.airLeakSndPlayer.FadeOutAndRemove(speed);
            }
        }

        public void FadeIn(float speed)
        {
        }

        #endregion
    }
}
