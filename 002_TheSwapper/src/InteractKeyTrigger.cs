/*
 * A one-shot logic entity that fires a trigger group when a key is just pressed, by default the
 * game's interact key. Init must run first: it takes the keyboard state of input 0, and it removes
 * the entity at once if the current profile already holds its progress key. When it fires, Update
 * triggers the group, records the progress key if one is set, and removes the entity so it cannot
 * fire again.
 */
using TE;
using AdvanceMath;
using System.Reflection;

namespace TheSwapper
{
    [Editable("InteractKeyTrigger", Group = "Dynamic:Triggers",
        EditorImageName = "action_editoricon")]
    [EditorIcon("action_editoricon")]
    [Obfuscation(Feature = "properties renaming")]
    public class InteractKeyTrigger : LogicEntity, IInitializable
    {
        KeyboardState keyboard;

        public InteractKeyTrigger()
        {
            ProgressKey = "";
            Key = Program.Assets.KeyInteract;
        }

        [Editable("ProgressKey")]
        public string ProgressKey
        {
            get;
            set;
        }

        [Editable("TriggerGroupName")]
        public string TriggerGroupName
        {
            get;
            set;
        }

        [Editable("Key")]
        public Key Key
        {
            get;
            set;
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {
            // A null keyboard, which is the state before Init, or an empty group name keeps the
            // trigger idle.
            if(keyboard != null && keyboard.IsJustPressed(Key) && !string.IsNullOrEmpty(TriggerGroupName))
            {
                TE.TriggerHelper.TriggerTrueOnTriggerGroup(TriggerGroupName);
                if (!string.IsNullOrEmpty(ProgressKey))
                    ProfileManager.CurrentProfile.AddTriggerProgressKey(ProgressKey);
                Remove();
            }

            base.Update(deltaTime, realDeltaTime);
        }

        public void Init(GameControllerBase gameControllerThatInitializes)
        {
            keyboard = InputManager.GetInput(0).KeyboardState;
            if (ProgressKey != "" && TE.ProfileManager.CurrentProfile.IsTriggerProgressKeyAvailable(ProgressKey))
                Remove();
        }
    }
}
