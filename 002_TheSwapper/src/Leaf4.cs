/*
 * A swaying leaf whose WavingPlant base gets the texture "leaf4" at construction.
 */
using TE;
using AdvanceMath;

namespace TheSwapper
{
    [Editable("Leaf4",
      Info = "A black leaf.", EditorImageName = "leaf4",
      Group = "Static:Vegetation")]
    public class Leaf4 : WavingPlant
    {
        public Leaf4() : base(GraphicsManager.GetTexture("leaf4"))
        {
        }
    }
}
