/*
 * Three static foliage tiles for the editor's vegetation group, each built as a plain Prop from
 * its own texture, foliage0 to foliage2. They derive from Prop rather than WavingPlant, so unlike
 * the flowers, leaves and roots they do not sway.
 */
using TE;
using AdvanceMath;

namespace TheSwapper
{
    [Editable("Foliage0",
    Info = "A black foliage tile.", EditorImageName = "foliage0",
    Group = "Static:Vegetation")]
    public class Foliage0 : Prop
    {
        public Foliage0()
            : base(GraphicsManager.GetTexture("foliage0"))
        {
        }
    }

    [Editable("Foliage1",
    Info = "A black foliage tile.", EditorImageName = "foliage1",
    Group = "Static:Vegetation")]
    public class Foliage1 : Prop
    {
        public Foliage1()
            : base(GraphicsManager.GetTexture("foliage1"))
        {
        }
    }

    [Editable("Foliage2",
    Info = "A black foliage tile.", EditorImageName = "foliage2",
    Group = "Static:Vegetation")]
    public class Foliage2 : Prop
    {
        public Foliage2()
            : base(GraphicsManager.GetTexture("foliage2"))
        {
        }
    }
}
