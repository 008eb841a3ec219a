/*
 * Rotating normal-mapped prop. Init sets ZAngle to the editor's StartZangle, and each Update adds
 * RotationSpeed × deltaTime to it and copies the result to the shader texture's angle.
 */
using TE;

namespace TheSwapper
{
    [Editable("Theseus", Info = "A space station. FUCK YEAH!", EditorImageName = "theseus_front", Group = "Static:Etc")]
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    public class Theseus : NormalMappedProp, IInitializable
    {
        public Theseus()
            : base(GraphicsManager.GetShaderTexture("theseus_front"), EntityGeometryPreBatchingType.Manual)
        { }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            // For example, RotationSpeed 30 with deltaTime 0.5 adds 15. The shader texture must
            // get the new value every frame, or its angle would lag behind the entity's.
            base.ZAngle += RotationSpeed * deltaTime;
            ShaderTextureObj.Angle = ZAngle;
        }

        [Editable("RotationSpeed")]
        public float RotationSpeed
        {
            get;
            set;
        }

        [Editable("StartZangle")]
        public float StartZangle
        {
            get;
            set;
        }

        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            ZAngle = StartZangle;
        }
    }
}
