/*
 * Three swaying root silhouettes for the vegetation group. Each WavingPlant subclass differs only
 * in the texture it loads, root0, root1 or root2, so adding another root means copying one class
 * with a new name and texture.
 */
using TE;
using AdvanceMath;

namespace TheSwapper
{
    [Editable("Root0",
    Info = "A black silhoutte root.", EditorImageName = "root0",
    Group = "Static:Vegetation")]
    public class Root0 : WavingPlant
    {
        public Root0()
            : base(GraphicsManager.GetTexture("root0"))
        {
        }
    }

    [Editable("Root1",
    Info = "A black silhoutte root.", EditorImageName = "root1",
    Group = "Static:Vegetation")]
    public class Root1 : WavingPlant
    {
        public Root1()
            : base(GraphicsManager.GetTexture("root1"))
        {
        }
    }

    [Editable("Root2",
    Info = "A black silhoutte root.", EditorImageName = "root2",
    Group = "Static:Vegetation")]
    public class Root2 : WavingPlant
    {
        public Root2()
            : base(GraphicsManager.GetTexture("root2"))
        {
        }
    }
}
