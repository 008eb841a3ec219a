/*
 * Wraps a textured physics box so it can be grabbed. The constructor stores the unscaled size and
 * the border margins. Init scales that size, subtracts the margins and builds a grab rectangle,
 * and each Update moves the rectangle onto the body's position and angle. Grab state is a counter,
 * so nested OnGrab/OnRelease pairs keep the box grabbed until every grab is released.
 * GrabPositions reads the rectangle's corners, so Init must have run first.
 */
using TE;
using AdvanceMath;
using System.ComponentModel;

namespace TheSwapper
{
    public class GrabbablePhysicalizedBox : PhysicalizedTextured, IInitializable, IGrabbablePhysicalized
    {
        /// <summary>
        /// Counts outstanding grabs rather than holding a flag; IsGrabbed is true while the count
        /// is above zero.
        /// </summary>
        int isGrabbed = 0;       

        protected OBRect2D grabCollisionRect;
        protected float grabCollisionRectW;
        protected float grabCollisionRectH;
        protected float grabBoxBorderX;
        protected float grabBoxBorderY;

        public GrabbablePhysicalizedBox(IShaderTexture texture, Vector3D position, float rectangleWidth,
            float rectangleHeight, float mass, PhysicsCollisionGroup collisionGroup, 
            //boundaries for grabbing, should not include texture's borders
            float grabBoxBorderX, float grabBoxBorderY
            ) :
            base(texture, position, rectangleWidth, rectangleHeight, mass, collisionGroup, true)
        {
            this.grabCollisionRectW = rectangleWidth;
            this.grabCollisionRectH = rectangleHeight;
            this.grabBoxBorderX = grabBoxBorderX;
            this.grabBoxBorderY = grabBoxBorderY;

             PositionCanBeReseted = true;
        }

        public override void Update(float deltaTime, float realDeltatime)
        {
            base.Update(deltaTime, realDeltatime);
            // The grab rectangle exists only after Init, so Update skips syncing it until then.
            if (grabCollisionRect != null)
            {
                grabCollisionRect.XPos = XPosition;
                grabCollisionRect.YPos = YPosition;
                grabCollisionRect.Angle = ZAngle;
            }
        }
       

        #region IGrabbablePhysicalized members
        [Browsable(false)]
        public bool CanBeGrabbed            
        {
            get { return true; }
        }

        public void OnGrab()
        {
            isGrabbed++;
        }

        public void OnRelease()
        {
            isGrabbed--;
        }

        [Browsable(false)]
        public bool IsGrabbed
        {
            get
            {
                return isGrabbed > 0;
            }
        }

        [Browsable(false)]
        public IPhysicsBody PhysicsBody
        {
            get
            {
                return base.PhysicsBody;
            }
        }

        [Browsable(false)]
        public Vector2D[] GrabPositions
        {
            get
            {
                return grabCollisionRect.GetCornerArray();
            }
        }
        #endregion

        public new void Init(GameControllerBase gameControllerThatInitializes)
        {
            // Scale is applied before the border is subtracted, so a 100-wide box at XScale 2 with
            // border 10 gives a 190-wide grab rectangle.
            grabCollisionRectW *= XScale;
            grabCollisionRectH *= YScale;
            grabCollisionRectW -= grabBoxBorderX;
            grabCollisionRectH -= grabBoxBorderY;
            grabCollisionRect = new OBRect2D(0f, 0f, grabCollisionRectW, grabCollisionRectH, (grabCollisionRectW) / 2f,
                    (grabCollisionRectH) / 2f, 0f, 0f);
        }
    }
}
