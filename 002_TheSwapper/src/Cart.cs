/*
 * Builds a physical cart the first time it is updated: a cart body, two wheels held to the body by
 * revolute joints, and a small circular body welded underneath. The spawn flag makes this creation
 * happen once, and Remove tears the four physics parts down only if that creation took place. For
 * editor flipping, OnFlipXScale does nothing and IsXPosFlipped always reports true.
 */
using System.Collections.Generic;
using System.Reflection;
using AdvanceMath;
using TE;

namespace TheSwapper
{
    [Editable("Cart", EditorImageName = "cart", Group = "Physicalized")]
    [Obfuscation(Feature = "properties renaming")]
    public class Cart : Entity, IDontFlipXOnEditor
    {
        /// <summary>
        /// Dynamic circle welded below the cart body. Like the other parts, it exists only after
        /// the first Update.
        /// </summary>
        IPhysicsBody bodyBottomBody;

        CartBody body;
        CartWheel wheelLeft;
        CartWheel wheelRight;
        IRevoluteJoint jointWheelLeft;
        IRevoluteJoint jointWheelRight;

        /// <summary>
        /// True until the first Update has built the physics parts; it is then cleared so they are
        /// built only once.
        /// </summary>
        bool spawn;

        #region Constructor.

        public Cart()
            : base()
        {
            // A 372 by 160 box; 186 and 80 are half of those sizes.
            BoundingShape = new OBRect2D(
                base.XPosition, base.YPosition, 372f, 160f, 186f, 80f, 0, 0);

            spawn = true;
        }

        #endregion
        #region Update.

        public override void Update(float deltaTime, float realDeltatime)
        {
            // The parts are built here rather than in the constructor, so they are placed at
            // whatever Position the cart has on its first Update.
            if (spawn)
            {
                float distance = 56;
                float wheelRadius = 0.3f;

                body = new CartBody(this.Position, 0.1f);
                // With distance 56 the wheels sit at x offsets of -112 and +112, and 44 along y
                // from the cart position.
                wheelLeft = new CartWheel(this.Position + new Vector2D(-distance * 2, 44), wheelRadius);
                wheelRight = new CartWheel(this.Position + new Vector2D(distance * 2, 44), wheelRadius);

                body.PositionCanBeReseted = false;
                wheelLeft.PositionCanBeReseted = false;
                wheelRight.PositionCanBeReseted = false;

                bodyBottomBody = PhysicsManager.Core.CreateBody2DCircle(30, 6, PhysicsCollisionGroup.Group02);
                bodyBottomBody.Position = this.Position.ToVector2D();
                bodyBottomBody.IsStatic = false;
                bodyBottomBody.BodyType = PhysicsBodyType.Dynamic;

                // The weld at offset (0, 64) fixes the bottom circle rigidly to the cart body.
                PhysicsManager.JointFactory.WeldJoint(body.PhysicsBody, bodyBottomBody, new Vector2D(0, 64));

                // The bottom circle ignores the body and both wheels, so these jointed pieces do
                // not push against each other.
                bodyBottomBody.SetCollidesWithBody(body.PhysicsBody, false);
                bodyBottomBody.SetCollidesWithBody(wheelLeft.PhysicsBody, false);
                bodyBottomBody.SetCollidesWithBody(wheelRight.PhysicsBody, false);

                // Both joints are created with a zero anchor. LocalAnchorA is then set below to
                // (±112, 44) on the cart body, so each wheel turns about its own mount point.
                jointWheelLeft = PhysicsManager.JointFactory.RevoluteJoint(body.PhysicsBody, wheelLeft.PhysicsBody, new Vector2D(0, 0));
                jointWheelRight = PhysicsManager.JointFactory.RevoluteJoint(body.PhysicsBody, wheelRight.PhysicsBody, new Vector2D(0, 0));

                jointWheelLeft.LocalAnchorA = new Vector2D(-distance * 2, 44);
                jointWheelRight.LocalAnchorA = new Vector2D(+distance * 2, 44);

                spawn = false;
            }

            base.Update(deltaTime, realDeltatime);
        }

        #endregion
        #region Remove.

        public override void Remove()
        {
            // body is set only by the first Update, so a non-null body means all four physics
            // parts exist. A cart removed before any update has nothing to free.
            if (body != null)
            {
                body.Remove();
                wheelLeft.Remove();
                wheelRight.Remove();

                bodyBottomBody.Remove();
            }

            base.Remove();
        }

        #endregion

        public void OnFlipXScale()
        {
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
