/*
 * A swaying vegetation prop whose WavingPlant base gets the texture "flower1" at construction.
 */
using TE;
using AdvanceMath;

namespace TheSwapper
{
    [Editable("Flower1",
    Info = "A black silhoutte flower.", EditorImageName = "flower1",
    Group = "Static:Vegetation")]
    public class Flower1 : WavingPlant
    {
        public Flower1()
            : base(GraphicsManager.GetTexture("flower1"))
        {
        }
    }
}
