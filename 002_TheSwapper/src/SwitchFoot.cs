/*
 * Floor pressure switch that watches a short ray along its face and drives two lists of triggable
 * targets. Each Update casts the ray, debounces releases, optionally latches down, squashes the
 * sprite's height, then sends OnTriggerTrue or OnTriggerFalse to the normal and inverted lists
 * depending on state and on press or release edges. It finishes by animating a running light
 * pattern over five lights. Targets are registered from outside through AddEntityToTrigger and
 * AddEntityToInvertedTrigger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TE;
using AdvanceMath;

namespace TheSwapper
{
    [Obfuscation(Feature = "properties renaming")]
    [Editable("SwitchFoot", EditorImageName = "switch_foot", Group = "Dynamic:Triggers")]
    public class SwitchFoot : Entity, ITrigger, IDontFlipXOnEditor
    {
        private bool isPushedDown;
        private bool isPushedDownPrev;
        /// <summary>
        /// Seconds since the ray last hit something; a release counts only once this exceeds 0.15.
        /// </summary>
        private float upTime;

        private readonly LightPoint[] lights;
        private float currentBrightLight;
        /// <summary>
        /// Vertical sprite scale; it starts at 0, so the first frames grow the switch to full
        /// height.
        /// </summary>
        private float yScale;

        /// <summary>
        /// Latched once the switch is pressed while StaysDown is set; nothing in this class clears
        /// it again.
        /// </summary>
        private bool stayDown;

        private bool invertedLight;

        public SwitchFoot()
        {
            isUpdatedAlways = true;

            var foot_texture = GraphicsManager.GetShaderTexture("switch_foot");
            ShaderTextureObj = new ShaderTextureRenderData(foot_texture);
            NormalmappedDrawList.Add(ShaderTextureObj);

            BoundingShape = new OBRect2D(0, 0, 240, 75, 120, 85, 0, 0);

            lights = new LightPoint[5];
            for (int i = 0; i < 5; i++)
            {
                lights[i] = new LightPoint(Position, 100, ColorF.Orange, 6);
            }

            CollidesWithCharacters = true;
            if (Globals.inEditor)
            {
                EditorCustomBehaviour = new EditorCustomBehaviour();
                EditorCustomBehaviour.CantBeScaled = true;
            }
        }

        /// <summary>
        /// Specifies if the switch will remain in down state.
        /// </summary>
        [Editable("StaysDown", DefaultValue = false)]
        public bool StaysDown { get; set; }

        [Editable("InvertedLight")]
        public bool InvertedLight
        {
            get
            {
                return invertedLight;
            }
            set
            {
                invertedLight = value;
                // Only true recolors the lights; setting false just stores the flag. EditorUpdate
                // recolors them again from StaysDown.
                if (value == true)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        lights[i].Color = ColorF.DodgerBlue;
                    }
                }
            }
        }

        [Editable("CollidesWithCharacters", DefaultValue = true)]
        public bool CollidesWithCharacters { get; set; }

        static readonly PhysicsCollisionGroup groups = PhysicsCollisionGroup.StaticSolids | PhysicsCollisionGroup.Characters;
        static readonly PhysicsCollisionGroup groupsWithoutCharacters = PhysicsCollisionGroup.StaticSolids;

        public override void EditorUpdate(float deltaTime, float realDeltatime)
        {
            BoundingShape.XPos = XPosition;
            BoundingShape.YPos = YPosition;
            BoundingShape.ZPos = ZPosition;
            BoundingShape.Angle = ZAngle;
            ShaderTextureObj.Scale = Scale;
            ShaderTextureObj.Angle = ZAngle;
            ShaderTextureObj.Position = Position;


            // Five lights spaced 140/3 ≈ 46.7 apart and shifted 20 left: i = 0 sits at local x ≈
            // -113.3, i = 2 at -20, i = 4 at ≈ 73.3, all at local y -42 with Z lowered by 35.
            float dphase = 140f / 3;
            float rotation = -Matf.ToRadians(this.ZAngle);
            for (int i = 0; i < 5; i++)
            {
                var llp = Position + new Vector2D((i - 2) * dphase - 20, -42).Rotated(rotation);
                llp.Z -= 35;
                lights[i].Position = llp;
            }

            // In the editor the color previews the StaysDown setting, overriding any color
            // InvertedLight set.
            if (StaysDown)
            {
                for (int i = 0; i < 5; i++)
                {
                    lights[i].Color = ColorF.DodgerBlue;
                }
            }
            else
            {
                for (int i = 0; i < 5; i++)
                {
                    lights[i].Color = ColorF.Orange;
                }
            }
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            Vector2D start;
            Vector2D end;
            float length = 120;

            float rotation = -Matf.ToRadians(this.ZAngle);

            // Sensor segment 240 units long, 30 units off centre in local y, rotated with the
            // entity.
            Vector2D raystart = new Vector2D(XPosition, YPosition) + new Vector2D(-length, -30).Rotated(rotation);
            Vector2D rayend = new Vector2D(XPosition, YPosition) + new Vector2D(length, -30).Rotated(rotation);

            // Character bodies can press the switch only when CollidesWithCharacters selects the
            // wider mask.
            PhysicsCollisionGroup collisionGroup = CollidesWithCharacters ? groups : groupsWithoutCharacters;

            IPhysicsBody colBody = PhysicsManager.Core.CheckForRayCollisions(raystart, rayend, collisionGroup, out start, out end, isEntityOk);
            if (colBody == null)
            {
                // When the forward cast finds nothing, the same segment is cast in reverse; only a
                // miss both ways counts as empty.
                colBody = PhysicsManager.Core.CheckForRayCollisions(rayend, raystart, collisionGroup, out start, out end, isEntityOk);
                if (colBody == null)
                {
                    upTime += deltaTime;
                    // Debounce: at 60 fps about ten empty frames pass before isPushedDown drops to
                    // false.
                    if (upTime > 0.15f)
                    {
                        isPushedDown = false;
                    }
                }
                else
                {
                    upTime = 0;
                    isPushedDown = true;
                    if (StaysDown) { stayDown = true; }
                }
            }
            else
            {
                upTime = 0;
                isPushedDown = true;
                if (StaysDown) { stayDown = true; }
            }
            // A latched switch stays pressed even when nothing is on it.
            isPushedDown = isPushedDown || stayDown;

            if (isPushedDown)
            {
                // Shrinks at 9 per second toward 0.4 and grows at 5 per second toward 1; the limit
                // is applied on the frame after it is crossed.
                if (yScale > 0.4f)
                {
                    yScale -= deltaTime * 9f;
                }
                else
                {
                    yScale = 0.4f;
                }
            }
            else
            {
                if (yScale < 1.0f)
                {
                    yScale += deltaTime * 5f;
                }
                else
                {
                    yScale = 1.0f;
                }
            }
            ShaderTextureObj.Scale.Y = yScale;

            int count;
            if (isPushedDown)
            {
                // While pressed, normal targets receive OnTriggerTrue every frame, not only on the
                // edge.
                count = triggables.Count;
                for (int i = 0; i < count; i++)
                {
                    // The cast requires every registered ITriggable to be an Entity; anything else
                    // throws InvalidCastException.
                    if (!((Entity)triggables[i]).IsRemoved)
                        triggables[i].OnTriggerTrue();
                }
                // On the press edge only: play the down sound and switch inverted targets off
                // once.
                if (isPushedDownPrev != true)
                {
                    SoundManager.PlaySound(Program.Assets.sndFootSwitchDown, Position);
                    count = triggablesInverted.Count;
                    for (int i = 0; i < count; i++)
                    {
                        if (!((Entity)triggablesInverted[i]).IsRemoved)
                            triggablesInverted[i].OnTriggerFalse();
                    }
                }
            }
            else
            {
                // On the release edge only: play the up sound and switch normal targets off once;
                // inverted targets then get OnTriggerTrue every released frame.
                if (isPushedDownPrev == true)
                {
                    SoundManager.PlaySound(Program.Assets.sndFootSwitchUp, Position);
                    count = triggables.Count;
                    for (int i = 0; i < count; i++)
                    {
                        if (!((Entity)triggables[i]).IsRemoved)
                            triggables[i].OnTriggerFalse();
                    }
                }

                count = triggablesInverted.Count;
                for (int i = 0; i < count; i++)
                {
                    if (!((Entity)triggablesInverted[i]).IsRemoved)
                        triggablesInverted[i].OnTriggerTrue();
                }
            }

            // Chase phase advances 10 light units per second and wraps after 4, i.e. every 0.4
            // seconds.
            currentBrightLight += deltaTime * 10;
            if (currentBrightLight > 4) { currentBrightLight -= 4; }

            float diffl1, diffl2;

            // Each light's intensity is 2 minus its circular distance from the phase, floored at
            // 0; diffl1 covers the wrap. E.g. phase 1: light 1 gets 2, lights 0, 2 and 4 get 1
            // (light 4 via diffl1 = 1), light 3 gets 0.
            for (int i = 0; i < 5; i++)
            {
                diffl1 = (4 - i) + currentBrightLight;
                diffl2 = Math.Min(4 - currentBrightLight + i, Math.Abs(currentBrightLight - i));

                lights[i].Intensity = Math.Max(0, 2 - Math.Min(diffl1, diffl2));
            }
            // Stored last so the next frame can detect press and release edges.
            isPushedDownPrev = isPushedDown;
            base.Update(deltaTime, realDeltaTime);
        }

        public override void Draw()
        {
            // Draws the same sensor segment Update casts, in red; keep both geometries in step.
            if (PrivateConfig.DebugRenderEnabled)
            {
                float length = 120;

                float rotation = -Matf.ToRadians(this.ZAngle);

                Vector3D raystart = new Vector2D(XPosition, YPosition) + new Vector2D(-length, -30).Rotated(rotation).ToVector3D(ZPosition);
                Vector3D rayend = new Vector2D(XPosition, YPosition) + new Vector2D(length, -30).Rotated(rotation).ToVector3D(ZPosition);
                GraphicsManager.Core.DrawLine3D(raystart, rayend, 2, ColorF.Red);
            }
        }

        public override void Remove()
        {
            for (int i = 0; i < 5; i++)
            {
                lights[i].Remove();
            }
            base.Remove();
        }

        [Editable("TriggerGroupName")]
        public string TriggerGroupName { get; set; }
        [Editable("InvertedTriggerGroupName")]
        public string InvertedTriggerGroupName { get; set; }

        private readonly List<ITriggable> triggables = new List<ITriggable>();
        private readonly List<ITriggable> triggablesInverted = new List<ITriggable>();

        public void AddEntityToTrigger(ITriggable entity)
        {
            // Duplicates are not filtered, so an entity added twice is signalled twice per call.
            triggables.Add(entity);
        }

        public void AddEntityToInvertedTrigger(ITriggable entity)
        {
            triggablesInverted.Add(entity);
        }

        /// <summary>
        /// Only bodies whose AffectsTriggers is true can press the switch.
        /// </summary>
        private readonly Func<IPhysicsBody, bool> isEntityOk = tbody => tbody.AffectsTriggers;

        public void InitTrigger() { }

        public void OnFlipXScale() { }
        public bool IsXPosFlipped { get { return true; } }
    }
}
