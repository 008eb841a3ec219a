/*
 * A swaying leaf whose WavingPlant base gets the texture "leaf0" at construction.
 */
using TE;
using AdvanceMath;

namespace TheSwapper
{
    [Editable("Leaf0",
        Info = "A black leaf.", EditorImageName = "leaf0",
        Group = "Static:Vegetation")]
    public class Leaf0 : WavingPlant
    {
        public Leaf0() : base(GraphicsManager.GetTexture("leaf0"))
        {
        }
    }
}
