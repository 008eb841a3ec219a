/*
 * Level-placed marker that copies its TopLimit into the game camera's top limit when initialized
 * and then removes itself. TopLimit starts as NaN unless the editor sets it, and that NaN is
 * passed to the camera unchanged.
 */
namespace TheSwapper
{
    using System.Reflection;

    using TE;

    [EditorIcon("camerapos_editoricon"), Obfuscation(Feature = "properties renaming"), Editable("CameraLimitSetter", EditorImageName = "camerapos_editoricon", Group = "Game:Camera")]
    public class CameraLimitSetter : Entity, IInitializable
    {
        public CameraLimitSetter()
        {
            this.TopLimit = float.NaN;

            if (Globals.inEditor)
            {
                this.EditorCustomBehaviour = new EditorCustomBehaviour();
                this.EditorCustomBehaviour.CantBeScaled = true;
            }
        }

        #region Fields

        [Editable("TopLimit", DefaultValue = float.NaN)]
        public float TopLimit { get; set; }
        #endregion

        #region EntityBase

        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            ((GameControllerBaseImpl)gameControllerThatInitializes).camera.CameraLimitTop = this.TopLimit;
            // Removing the marker right after copying means it acts only once, at Init, and never
            // updates or draws afterwards.
            this.Remove();
        }

        #endregion
    }
}
