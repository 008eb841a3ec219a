/*
 * An editor-placeable point light preset that passes a zero vector, 1000, dark blue and 2 to the
 * base light.
 */
using AdvanceMath;
using TE;

namespace TheSwapper {
    [Editable(name: "LightPointDarkBlue", EditorImageName = "pointlightblue_editoricon", Group = "Lights")]
    public class LightPointDarkBlue : LightPointImpl {
        public LightPointDarkBlue()
            : base(new Vector3D(), 1000f, ColorF.DarkBlue, 2f) {
        }
    }
}
