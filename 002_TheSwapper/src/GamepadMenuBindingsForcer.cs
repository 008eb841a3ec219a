/*
 * On every Update, switches the gamepad of input 0 to menu bindings and disables the PDA HUD of a
 * single-player controller. Because the settings are applied again each frame, any change
 * elsewhere is undone on the next Update while this entity exists.
 */
using TE;
using TE.Input;

namespace TheSwapper
{
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    [TE.Editable("GamepadMenuBindingsForcer", EditorImageName = "action_editoricon", Group = "Game")]
    [TE.EditorIconAttribute("action_editoricon")]
    public class GamepadMenuBindingsForcer : LogicEntity
    {
        public override void Update(float deltaTime, float realDeltaTime)
        {
            GamepadSettings gamepadSettings =
                InputManager.GetInput(0).GamepadSettings;

            if (gamepadSettings != null)
            {
                gamepadSettings.UseMenuBindings = true;
            }

            // Under another controller type the as-cast yields null, and the HUD is left alone.
            GameControllerSingleplayer gameController = ScriptFunctions.GameController as GameControllerSingleplayer;
            if (gameController != null && gameController.pdaHud != null)
            {
                gameController.pdaHud.Enabled = false;
            }
        }
    }
}
