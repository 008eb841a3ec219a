/*
 * A swaying vegetation prop whose WavingPlant base gets the texture "flower3" at construction.
 */
using TE;
using AdvanceMath;

namespace TheSwapper
{
    [Editable("Flower3",
    Info = "A black silhoutte flower.", EditorImageName = "flower3",
    Group = "Static:Vegetation")]
    public class Flower3 : WavingPlant
    {
        public Flower3()
            : base(GraphicsManager.GetTexture("flower3"))
        {
        }
    }
}
