/*
 * A swaying leaf whose WavingPlant base gets the texture "leaf1" at construction.
 */
using TE;
using AdvanceMath;

namespace TheSwapper
{
    [Editable("Leaf1",
      Info = "A black leaf.", EditorImageName = "leaf1",
      Group = "Static:Vegetation")]
    public class Leaf1 : WavingPlant
    {
        public Leaf1() : base(GraphicsManager.GetTexture("leaf1"))
        {
        }
    }
}
