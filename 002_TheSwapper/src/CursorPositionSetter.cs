using TE;

namespace TheSwapper
{
    /// <summary>
    /// Editor logic entity that moves the mouse cursor to a fixed point of the viewport.
    /// </summary>
    [Editable("CursorPositionSetter", EditorImageName = "action_editoricon", Group = "Game")]
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    [EditorIcon("action_editoricon")]
    public class CursorPositionSetter : TE.LogicEntity, TE.IInitializable, TE.ITriggable
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public CursorPositionSetter()
        {
            if (Globals.inEditor)
            {
                // In the editor this entity cannot be scaled.
                EditorCustomBehaviour = new TE.EditorCustomBehaviour();
                EditorCustomBehaviour.CantBeScaled = true;
            }
        }

        /// <summary>
        /// Passed unchanged as a normalized viewport coordinate, so a fraction such as 0.5 is
        /// expected here and in Y, not a percentage like 50.
        /// </summary>
        [Editable("CursorPercentOnScreenX", EditorImageName = "action_editoricon", Group = "Game")]
        public float CursorPercentOnScreenX
        {
            get;
            set;
        }

        [Editable("CursorPercentOnScreenY", EditorImageName = "action_editoricon", Group = "Game")]
        public float CursorPercentOnScreenY
        {
            get;
            set;
        }

        private void OnTrigger()
        {
            InputManager.Core.SetMousePositionOnNormalizedViewportCoordinates(new AdvanceMath.Vector2D(CursorPercentOnScreenX, CursorPercentOnScreenY));
        }

        /// <summary>
        /// Initializes this entity.
        /// </summary>
        /// <param name="gameControllerThatInitializes">The <see cref="GameControllerBase"/> that initializes this entity.</param>
        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            // Moves the cursor once at init whether or not a group name is set. Without a group name,
            // the entity is then removed.
            OnTrigger();
            if (string.IsNullOrEmpty(TriggableGroupName))
            {
                Remove();
            }
        }

        [Editable("TriggableGroupName")]
        public string TriggableGroupName
        {
            get;
            set;
        }

        /// <summary>
        /// Method called when a parent <see cref="TriggerInfo"/> is triggered with true and its stateSet is assigned to this.
        /// </summary>
        public void OnTriggerTrue()
        {
            // Only this parameterless callback moves the cursor; the other three trigger callbacks
            // do nothing.
            OnTrigger();
        }

        /// <summary>
        /// Method called when a parent <see cref="TriggerInfo"/> is triggered with false and its stateSet is assigned to this.
        /// </summary>
        public void OnTriggerFalse()
        {
        }

        /// <summary>
        /// Method called when a parent <see cref="TriggerInfo"/> is triggered with true and its stateSet is assigned to this.
        /// </summary>
        public void OnTriggerTrue(TE.TriggerMessage msg)
        {
        }

        /// <summary>
        /// Method called when a parent <see cref="TriggerInfo"/> is triggered with false and its stateSet is assigned to this.
        /// </summary>
        public void OnTriggerFalse(TE.TriggerMessage msg)
        {
        }
    }
}
