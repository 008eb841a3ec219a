/*
 * Editor-placeable vegetation entity that passes "mushroom0" to the normal-mapped base class.
 */
namespace TheSwapper
{
    [TE.EditableAttribute("Mushroom0", EditorImageName = "mushroom0", Group = "Static:Vegetation")]
    public class Mushroom0 : CustomEntityNormalmapped
    {
        public Mushroom0()
            : base("mushroom0")
        {

        }
    }
}
