/*
 * A swaying leaf whose WavingPlant base gets the texture "leaf3" at construction.
 */
using TE;
using AdvanceMath;

namespace TheSwapper
{
    [Editable("Leaf3",
      Info = "A black leaf.", EditorImageName = "leaf3",
      Group = "Static:Vegetation")]
    public class Leaf3 : WavingPlant
    {
        public Leaf3() : base(GraphicsManager.GetTexture("leaf3"))
        {
        }
    }
}
