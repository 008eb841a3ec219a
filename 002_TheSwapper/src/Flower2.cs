/*
 * A swaying vegetation prop whose WavingPlant base gets the texture "flower2" at construction.
 */
using TE;
using AdvanceMath;

namespace TheSwapper
{
    [Editable("Flower2",
    Info = "A black silhoutte flower.", EditorImageName = "flower2",
    Group = "Static:Vegetation")]
    public class Flower2 : WavingPlant
    {
        public Flower2()
            : base(GraphicsManager.GetTexture("flower2"))
        {
        }
    }
}
