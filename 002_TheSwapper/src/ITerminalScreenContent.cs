/*
 * Terminal screen content that fades by Alpha and draws at an offset.
 */
using AdvanceMath;
using TE;
using TE.Graphics;

namespace TheSwapper
{
    interface ITerminalScreenContent
    {
        float Alpha { get; set; }

        void Draw(Vector3D offset, float angleOffset, ITextStyle font, ColorF color);
    }
}
