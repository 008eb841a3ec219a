/*
 * Options menu opened from the pause menu; it keeps the pause scene and menu and sets PauseMenu as
 * the state to go to.
 */
using System.Linq;
using TE;

namespace TheSwapper
{
    public class MenuOptionsPause : MenuOptions
    {
        public MenuOptionsPause(Scene pauseMenuScene, MenuPause menuPause)
        {
            // A null scene is only logged; it is still stored.
            if (pauseMenuScene == null)
            {
                TE.Log.Write("pauseMenuScene can't be null when going to options from pause menu.", DebugLevel.Error);
            }

            previousScene = pauseMenuScene;
            this.menuPause = menuPause;

            gotoState = MenuGotoState.PauseMenu;
        }
    }
}
