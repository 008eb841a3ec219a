/*
 * A swaying leaf whose WavingPlant base gets the texture "leaf2" at construction.
 */
using TE;
using AdvanceMath;

namespace TheSwapper
{
    [Editable("Leaf2",
      Info = "A black leaf.", EditorImageName = "leaf2",
      Group = "Static:Vegetation")]
    public class Leaf2 : WavingPlant
    {
        public Leaf2() : base(GraphicsManager.GetTexture("leaf2"))
        {
        }
    }
}
