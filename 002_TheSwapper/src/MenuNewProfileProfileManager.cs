/*
 * New-profile menu opened from the profile manager. Both creating a profile and escaping send the
 * menu back to the profile manager state with a fade-out.
 */
using TE;

namespace TheSwapper
{
    public class MenuNewProfileProfileManager : MenuNewProfileGameStart
    {
    	public MenuNewProfileProfileManager() : base(true)
    	{
    	}

        protected override void setasdefaultQuestion_Clicked(bool set)
        {
            // Making the profile default is optional, but the new profile always becomes current
            // before the fade.
            if(set) {
                ProfileManager.SetAsDefaultProfile(name);
            }

            ProfileManager.SetCurrentProfile(name, false);
            gotoState = MenuNewProfileGameStart.MenuGotoState.ProfileManager;
            FadeOut();
        }

        protected override void onEscape()
        {
            gotoState = MenuNewProfileGameStart.MenuGotoState.ProfileManager;
            FadeOut();
        }
    }
}
