/*
 * Editor-placed logic entity that holds four map scroll limits; when the single-player controller
 * initializes it, it hands the limits to the PDA HUD and removes itself.
 */
using System.Reflection;

namespace TheSwapper
{
    [Obfuscation(Feature = "properties renaming")]
    [TE.Editable("CustomMapScrollBounds", Group = "Game", EditorImageName = "action_editoricon")]
    [TE.EditorIcon("action_editoricon")]
    public class CustomMapScrollBounds : TE.LogicEntity, TE.IInitializable
    {
        public CustomMapScrollBounds()
        {
            // Custom editor behaviour is created only in the editor, where it locks the entity
            // against scaling.
            if (TE.Globals.inEditor)
            {
                this.EditorCustomBehaviour = new TE.EditorCustomBehaviour();
                this.EditorCustomBehaviour.CantBeScaled = true;
            }
        }

        [TE.Editable("Left")]
        public float Left { get; set; }

        [TE.Editable("Right")]
        public float Right { get; set; }

        [TE.Editable("Top")]
        public float Top { get; set; }

        [TE.Editable("Bottom")]
        public float Bottom { get; set; }

        #region IInitializable Members

        /// <summary>
        /// The cast means initialization by any other controller type throws InvalidCastException,
        /// and the bounds are passed in left, top, right, bottom order rather than the property
        /// order.
        /// </summary>
        public void Init(TE.GameControllerBase gameControllerThatInitializes)
        {
            ((GameControllerSingleplayer)gameControllerThatInitializes).pdaHud.SetMapScrollBounds(Left,Top, Right, Bottom);
            Remove();
        }

        #endregion
    }
}
