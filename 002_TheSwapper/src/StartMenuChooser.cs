/*
 * Chooses the first menu at startup by constructing it. With no saved profiles it opens
 * new-profile creation. With profiles but no default name it opens the profile menu. Otherwise it
 * loads the default profile and hands off to StartMenuChooserGamepadSelect. That class opens
 * gamepad scheme selection when its gamepad check is true and the main menu otherwise.
 */
using TE;

namespace TheSwapper
{
    public class StartMenuChooser
    {
        public StartMenuChooser()
        {
            if (ProfileManager.ProfilesNamePath.Count > 0)
            {
                string defaultProfileName = ProfileManager.GetDefaultProfileName();

                if (defaultProfileName != null)
                {
                    // Loading is tried up to three times and each failure is logged. The gamepad
                    // step follows even if all three attempts fail.
                    for (int i = 0; i < 3; i++)
                    {
                        bool profileWasLoadedCorrectly = ProfileManager.SetCurrentProfile(defaultProfileName);
                        if (profileWasLoadedCorrectly)
                        {
                            break;
                        }

                        Log.Write("Couldn't load personal profile" + defaultProfileName + " for some reason! Trying again.");
                    }
                    new StartMenuChooserGamepadSelect();
                }
                else
                {
                    new MenuProfiles(true);
                }
            }
            else
            {
                new MenuNewProfileGameStart(true);
            }
        }
    }

    public class StartMenuChooserGamepadSelect
    {
        public StartMenuChooserGamepadSelect()
        {
            if (GamepadInputManager.IsAnyGamepadConnectedEvenIfGamepadsAreDisabled)
            {
                new MenuSelectGamepadScheme();
            }
            else
            {
                new MenuMain(true, MenuMain.MenuFromState.None);
            }
        }
    }
}
