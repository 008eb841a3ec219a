/*
 * Door prop opened and closed by triggers. OnTriggerTrue and OnTriggerFalse start a fade of
 * fadeIntensity toward 1 or 0 at 3 per second. Update then slides the door from the position
 * recorded at Init along its rotated local Y axis by OpenOffset times intensity times Face, and
 * moves a static physics rectangle along with it. Movement starts only after Init has set
 * gameController. While the door is closing, IsLethal reports hits just past its edge.
 * OnFlipXScale negates both OpenOffset and Face, so their product, and with it the slide
 * direction, stays the same.
 */
namespace TheSwapper
{
    using System;
    using System.ComponentModel;
    using System.Reflection;

    using AdvanceMath;

    using TE;

    [EditorIcon("door_editoricon"), Obfuscation(Feature = "properties renaming"), Editable("DoorSwitchable", EditorImageName = "door_editoricon", Group = "Physicalized")]
    public class DoorSwitchable : Prop, IInitializable, ITriggable, ILethal, IDontFlipXOnEditor
    {
        private FadeState fadeState = FadeState.Off;
        private float fadeIntensity;
        private IPhysicsBody body;
        private Vector3D origPosition;
        private Vector3D offset;
        private GameControllerBaseImpl gameController;
        private readonly bool isOpenedOnLevelStart;

        public DoorSwitchable()
            : base(GraphicsManager.GetTexture("black3x3"))
        {
            // 320/7.5 is about 42.7 and 1280/7.5 is about 170.7; Init sizes the physics body and
            // IsLethal sizes its danger zone from these scales.
            this.XScale = 320f / 7.5f;
            this.YScale = 1280f / 7.5f;
            this.XScale = this.XScale;
            this.YScale = this.YScale;
            OpenOffset = -512;
            this.isUpdatedAlways = true;
            Face = 1;
        }

        [Editable("Face"), Browsable(false)]
        public int Face { get; set; }

        [Editable("IsOpenedOnLevelStart", DefaultValue = false)]
        public bool IsOpenedOnLevelStart { get; set; }

        [Editable("OpenOffset")]
        public float OpenOffset { get; set; }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            // Switchable:
            if (this.gameController != null)
            {
                // Example: OpenOffset -512, intensity 0.5 and Face 1 give an offset of (0, -256,
                // 0), which is rotated by ZAngle and added to origPosition.
                this.offset = new Vector3D(0, this.OpenOffset * this.fadeIntensity * this.Face, 0);
                this.offset.RotateZ(this.ZAngle);
                var pos = this.origPosition + this.offset;
                this.XPosition = pos.X;
                this.YPosition = pos.Y;
                this.ZPosition = pos.Z;
                // Z is taken again from origPosition on every frame before 10 is subtracted, so
                // the shift does not build up over frames.
                this.ZPosition -= 10;
                if (this.body != null)
                {
                    this.body.Position = this.Position.ToVector2D();
                }
            }

            // Fade:
            if (this.fadeState == FadeState.FadingIn)
            {
                if (this.fadeIntensity < 1)
                {
                    // At 3 per second a full fade takes about a third of a second. The overshoot
                    // is clamped below, and the state returns to Off with the intensity left at
                    // its end value.
                    this.fadeIntensity += deltaTime * 3;
                }

                if (this.fadeIntensity > 1)
                {
                    this.fadeIntensity = 1;
                    this.fadeState = FadeState.Off;
                }
            }
            else if (this.fadeState == FadeState.FadingOut)
            {
                if (this.fadeIntensity > 0)
                {
                    this.fadeIntensity -= deltaTime * 3;
                }

                if (this.fadeIntensity < 0)
                {
                    this.fadeIntensity = 0;
                    this.fadeState = FadeState.Off;
                }
            }

            base.Update(deltaTime, realDeltaTime);
        }

        [Editable("TriggerGroupName")]
        public string TriggableGroupName { get; set; }

        public void OnTriggerTrue()
        {
            this.fadeState = FadeState.FadingIn;
        }

        public void OnTriggerFalse()
        {
            this.fadeState = FadeState.FadingOut;
        }

        /// <summary>
        /// These overloads that take a message do nothing; only the overloads without parameters
        /// move the door.
        /// </summary>
        public void OnTriggerTrue(TriggerMessage msg)
        {
        }

        public void OnTriggerFalse(TriggerMessage msg)
        {
        }

        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            this.gameController = (GameControllerBaseImpl)gameControllerThatInitializes;
            if (this.IsOpenedOnLevelStart)
            {
                // A door that starts open gets full intensity, so the first Update places it at
                // the full offset while fadeState stays Off.
                this.fadeIntensity = 1f;
            }

            // The body is 3 times XScale by 2.8 times YScale. It is static, so Update moves it by
            // setting its Position directly.
            this.body = PhysicsManager.Core.CreateBody2DRectangle(3f * this.XScale, 2.8f * this.YScale, 2, PhysicsCollisionGroup.Prop);
            this.body.IsStatic = true;
            this.body.ParentEntity = this;

            // origPosition is the closed-position anchor for every later Update. Any Position
            // change after Init is overwritten by it.
            this.origPosition = this.Position;

            this.body.Position = this.Position.ToVector2D();
            const float HalfSize = 1.5f;

            this.ShapePolyOrig = new[]
                                     {
                                         new Vector2D(-HalfSize, -HalfSize), new Vector2D(HalfSize, -HalfSize),
                                         new Vector2D(HalfSize, HalfSize), new Vector2D(-HalfSize, HalfSize)
                                     };
            this.IsShadowCaster = true;
        }

        public bool IsLethal(Vector2D CollidedPosition, bool onGround)
        {
            if (this.fadeState == FadeState.FadingOut)
            {
                // The hit point is brought into the door's frame by rotating it by the door's
                // angle. Example: with YScale about 170.7, a hit is lethal when relY is above
                // about 85.3 and |X| is under XScale.
                var relPos = CollidedPosition - this.Position.ToVector2D();
                relPos.Rotate(Matf.ToRadians(this.ZAngle));
                float relY = relPos.Y;

                return relY > 0.5f * this.YScale && Math.Abs(relPos.X) < this.XScale;
            }
            else
            {
                return false;
            }
        }

        public void OnFlipXScale()
        {
            this.OpenOffset *= -1;
            this.Face *= -1;
        }

        public bool IsXPosFlipped
        {
            get
            {
                return true;
            }
        }
    }
}
