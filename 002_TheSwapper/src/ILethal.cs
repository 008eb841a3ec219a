/*
 * Asks whether contact at a given point, grounded or not, is lethal.
 */
using TE;
using AdvanceMath;
using TE.Graphics;

namespace TheSwapper
{
    public interface ILethal
    {
        bool IsLethal(Vector2D CollidedPosition, bool onGround);
    }
}
