/*
 * A swaying vegetation prop whose WavingPlant base gets the texture "flower0" at construction.
 */
using TE;
using AdvanceMath;

namespace TheSwapper
{
    [Editable("Flower0",
    Info = "A black silhoutte flower.", EditorImageName = "flower0",
    Group = "Static:Vegetation")]
    public class Flower0 : WavingPlant
    {
        public Flower0()
            : base(GraphicsManager.GetTexture("flower0"))
        {
        }
    }
}
