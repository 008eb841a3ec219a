/*
 * Exposes a character head's lights and lens flare, with calls to dim, switch on or aim the light,
 * mark a clone, and die.
 */
using TE;

namespace TheSwapper
{
    public interface ICharacterHead
    {
        Light LightSpot { get; set; }
        Light LightPoint2 { get; set; }
        Light LightPointFace { get; set; }
        LensFlareAnamorphicReal LensFlare { get; set; }

        void SetIsClone(bool isClone);

        void Die();

        void DimLightInstantly();

        void DimLight();

        void TurnLightOn();

        float LightTargetAngle { get; set; }

        Entity AsEntity { get; }
    }
}
