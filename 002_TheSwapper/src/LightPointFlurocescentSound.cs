/*
 * Point light that plays the "fluorocescent1" sound at its position once, when it is constructed,
 * and otherwise passes every value to the base point light.
 */
namespace TheSwapper
{
    using AdvanceMath;

    using TE;

    public class LightPointFlurocescentSound : LightPointImpl
    {
        #region Constructors and destructors

        public LightPointFlurocescentSound(Vector3D position, float radius, ColorF color, float intensity)
            : base(position, radius, color, intensity)
        {
            SoundManager.PlaySound(SoundManager.Get("fluorocescent1"), position);
        }

        #endregion
    }
}
