/*
 * A collision trigger whose message tells its triggerables to jump to a down or an up position,
 * chosen through the LiftPositionWarpState property. Because DestroyAfterFirstFrame is on, it can
 * only act on a player who overlaps it during its first three Updates.
 */
using System.Reflection;
using AdvanceMath;
using TE;

namespace TheSwapper.Dynamic.Triggers
{
    [TE.EditorIconAttribute("action_editoricon")]
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    [TE.Editable("LiftPositionSetterTrigger", EditorImageName = "action_editoricon", Group = "Dynamic:Triggers")]
    public class LiftPositionSetterTrigger : CollisionTrigger
    {
        private LiftPositionWarpState liftPositionWarpState = LiftPositionWarpState.GoDown;

        public LiftPositionSetterTrigger()
        {
            // The field starts at GoDown without going through the setter, so the matching down
            // message is set here to keep the two in step.
            msgToUseOnTrigger.messageType = TriggerMessageType.JumpToPositionDown;
            DestroyAfterFirstFrame = true;
            isUpdatedAlways = true;
        }

        [Editable("LiftPositionWarpState")]
        public LiftPositionWarpState LiftPositionWarpState
        {
            get
            {
                return liftPositionWarpState;
            }
            set
            {
                this.liftPositionWarpState = value;

                // Any state other than GoDown maps to the up message.
                if (value == LiftPositionWarpState.GoDown)
                {
                    msgToUseOnTrigger.messageType = TriggerMessageType.JumpToPositionDown;
                }
                else
                {
                    msgToUseOnTrigger.messageType = TriggerMessageType.JumpToPositionUp;
                }
            }
        }
    }
}
