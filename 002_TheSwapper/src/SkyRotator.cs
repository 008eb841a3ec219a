/*
 * Rotates the renderer's sky through an editor-placed logic entity. Each update, it adds
 * RotationSpeed times the game delta to the shared SkyAngle.
 */
using AdvanceMath;
using TE;
using System.Reflection;

namespace TheSwapper
{
    [Editable("SkyRotator", Group = "Game", EditorImageName = "action_editoricon")]
    [EditorIcon("action_editoricon")]
    [Obfuscation(Feature = "properties renaming")]
	public class SkyRotator : LogicEntity
	{
        public SkyRotator()
		{
            if (Globals.inEditor)
            {
                this.EditorCustomBehaviour = new EditorCustomBehaviour();
                this.EditorCustomBehaviour.CantBeScaled = true;
            }
		}

        [Editable("RotationSpeed")]
        public float RotationSpeed
		{
			get;
			set;
		}

		public override void Update(float deltaTime, float realDeltaTime)
		{
            // The angle is added, not set, so several rotators stack. A zero deltaTime leaves the
            // sky still.
            GraphicsManager.Renderer.SkyAngle += this.RotationSpeed * deltaTime;
        }
    }
}
