// Engine stand-in (not the real engine): Input. Plain; it holds only what the game calls.
using System;
using System.Collections.Generic;
using AdvanceMath;

namespace TE
{
    public class Globals { }
    public class InputManager { }
    public enum Key { }
    public interface IInputStream { }
    public class KeyboardState { }
    public class KeyOrButton { }
    public class GuiButton : GuiWidget { }
    public interface IDisplayWindow { }
    public class MagnetHelper { }
    public class MouseState { }
    public class GuiManager { }
    public enum MouseButton { }
    public class GamepadInputManager { }
    public enum GamepadButton { }
    public class GuiWidget { }
    public class GuiSliderHorizontal : GuiWidget { }
    public class GuiCheckbox : GuiWidget { }
    public class GuiKeyBindingField : GuiWidget { }
    public class Magnet { }
    public class GamepadRumble { }
    public enum KeyOrButtonState { }
    public class GamepadSettings { }
    public class GuiButtonCenteredText : GuiWidget { }
    public class GuiMessagebox { }
    public class GuiQuestionbox { }
    public class GuiTextfield : GuiWidget { }
    public class InputHelper { }
    public class ExitHelper { }
    public class GuiSliderVertical : GuiWidget { }
    public class GuiTitle { }
    public class GuiKeyBindingbox { }
    public enum GamepadScheme { }
    public delegate void GuiButtonClickDelegate(GuiButton button);
    public class GuiQuestionboxTimed { }
    public enum PlayerIndex { }
    public class WebBrowserOpener { }
}
