/*
 * Rotating spotlight preset that passes a full-alpha magenta color (red and blue at 1) and 4.0 to
 * the base constructor.
 */
using TE;
using AdvanceMath;

namespace TheSwapper
{
    [Editable("LightSpotRotatingPurple", EditorImageName = "spotlightpurple_editoricon", Group = "Lights")]
    public class LightSpotRotatingPurple : LightSpotRotating
    {
        public LightSpotRotatingPurple() : 
            base(new ColorF(1.0f, 0.0f, 1.0f, 1.0f), 4.0f)
        {

        }
    }
}
