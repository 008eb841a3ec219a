/*
 * Two directions, up or down, for a lift position warp.
 */
namespace TheSwapper.Dynamic.Triggers
{
    public enum LiftPositionWarpState
    {
        GoUp,
        GoDown,
    }
}
