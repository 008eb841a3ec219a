/*
 * A profile selection menu that lists each saved profile as a row of buttons: select, make
 * default, and remove. Further buttons create a new profile or clear the default. Every action
 * stores a destination in gotoState and calls FadeOut, and OnMenuEnd then builds the next menu.
 * After a change to the profiles that menu is a fresh MenuProfiles, so the list is read again.
 * Each button's CustomData holds its row index into profileNames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TE;
using TE.MathsHelpers;
using TE.Graphics;
using AdvanceMath;
using TE.Input;
using System.Xml.Serialization;

using AdvanceMath.Geometry2D;
using Color = TE.ColorF;
using TE.Physics;

namespace TheSwapper
{
    public class MenuProfiles : MenuBase
    {        
        #region private MenuProgressKeys variables

        /// <summary>
        /// This reopens the profile menu itself, which refreshes the rows after a change.
        /// </summary>
        private enum MenuGotoState
        {
            MainMenu,
            NewProfile,
            This,
        }
        /// <summary>
        /// Defaults to MainMenu, the first member, when no action has set it.
        /// </summary>
        MenuGotoState gotoState;

        GuiButton[] nameButtons;
        GuiButton[] setasdefaultButtons;
        GuiButton[] removeButtons;

        float buttonSpacingY = GuiManager.CurrentGuiStyle.buttonTextStyle.LineHeight * 0.6f;
        /// <summary>
        /// The row chosen by a remove button, kept until the confirmation box answers.
        /// </summary>
        private int profileToRemoveId;

        readonly ITexture texDofMask = GraphicsManager.GetTexture("menudofmask");

        /// <summary>
        /// Filled once in the constructor. The three button arrays use the same indices, so the
        /// order must not change while the menu is open.
        /// </summary>
        readonly List<string> profileNames = new List<string>();

        bool isGameStart;
        #endregion

        /// <summary>
        /// Rows start at Y 82 and step down by 32, in columns at X 70, 400 and 700. For example,
        /// row index 2 sits at Y 146.
        /// </summary>
        public MenuProfiles(bool isGameStart = false)
            : base(false)
        {
            this.isGameStart = isGameStart;
            Vector3D pos = new Vector3D(70, 50, 0);
            Vector3D posDefault = new Vector3D(400, 50, 0);
            Vector3D posRemove = new Vector3D(700, 50, 0);

            new GuiTitle("chooseuser", pos);

            pos.Y += 32;
            posDefault.Y += 32;
            posRemove.Y += 32;

            FindProfilesNames();
            int numberOfControlsToCheck = profileNames.Count;
            nameButtons = new GuiButton[numberOfControlsToCheck];
            setasdefaultButtons = new GuiButton[numberOfControlsToCheck];
            removeButtons = new GuiButton[numberOfControlsToCheck];
            string profileCheckmark = TranslationManager.Get("profilecheckmark");

            for (int i = 0; i < numberOfControlsToCheck; i++)
            {
                // The current profile's name is prefixed with the translated checkmark.
                bool isCurrentProfile = string.Equals(
                    ProfileManager.CurrentProfile.Name, profileNames[i]);
                string buttonText = isCurrentProfile ?
                    profileCheckmark + profileNames[i] : profileNames[i];
                this.nameButtons[i] = new GuiButton(
                    buttonText, pos, null, GetWidgetAudioPitch());
                this.nameButtons[i].OnClicked += new GuiButtonClickDelegate(nameButton_OnClick);
                this.nameButtons[i].CustomData = i;
                // The default profile's row shows a title instead of a button, so its slot in
                // setasdefaultButtons stays null.
                if (profileNames[i] == ProfileManager.DefaultProfileName)
                {
                    new GuiTitle( "currentlydefault", posDefault);
                }
                else
                {
                    this.setasdefaultButtons[i] =
                        this.AddButton("setasdefault", posDefault, this.setasdefaultButton_OnClick, true);
                    setasdefaultButtons[i].CustomData = i;
                }

                this.removeButtons[i] = this.AddButton("remove", posRemove, this.removeButton_OnClick, true);
                removeButtons[i].CustomData = i;

                pos.Y += 32;
                posDefault.Y += 32;
                posRemove.Y += 32;
            }

            // The new-profile button only appears below the profile limit. The disable-default
            // button appears whenever a default exists: at X 420 beside the new button, or at X 70
            // when the new button is hidden.
            if (profileNames.Count < ProfileManager.MaxNumberOfProfiles)
            {
                AddButton("profilenew", new Vector3D(70, 430, 0), newprofileButton_OnClick, true);
                if (ProfileManager.DefaultProfileName != null)
                {
                    AddButton("profiledisabledefault", new Vector3D(420, 430, 0),
                        this.disabledefaultprofileButton_OnClick, true);
                }
            }
            else if (ProfileManager.DefaultProfileName != null)
            {
                AddButton("profiledisabledefault", new Vector3D(70, 430, 0),
                    this.disabledefaultprofileButton_OnClick, true);
            }

            GraphicsManager.Renderer.SkyBoxTexture = GraphicsManager.GetTexture("sky_stars2");

            this.StartPostFxBlurDOF = 200;
            this.StartPostFxBlurFocalPoint = 0;
        }

        public override void Update(float deltaTime, float realDeltaTime)
        {            
            // Audio group volumes are eased towards the current profile's settings at rate 5,
            // using real time.
            SoundManager.InterpolateAudioGroupVolumesTowardsValuesInProfile(ProfileManager.CurrentProfile,
                5, realDeltaTime);
                       
            // Pressing NUM2 leaves towards the main menu, like choosing the current profile.
            if (keyboard.IsJustPressed(Key.NUM2))
            {
                gotoState = MenuGotoState.MainMenu;
                FadeOut();
            }

            base.Update(deltaTime, realDeltaTime);
        }

        public override void Draw()
        {
            // The depth-of-field mask is only drawn in the framebuffer-object rendering pass.
            if (GraphicsManager.RenderingMode == RenderMode.ForFrameBufferObject)
            {
                texDofMask.Draw(400,
                400, 0, 0, 20, 20,
                Color.White, BlendingMode.None);
            }
        }       

        /// <summary>
        /// Remembers the clicked name so the corrupt-profile answer knows which profile to remove.
        /// </summary>
        string _nameButtonProfileName;
        void nameButton_OnClick(GuiButton button)
        {
            int i = button.CustomData;
            _nameButtonProfileName = profileNames[i];
            if (ProfileManager.CurrentProfile.Name != _nameButtonProfileName)
            {
                // On a successful switch, all name buttons are disabled so no other name can be
                // clicked during the fade. isGameStart is forced true, which sends OnMenuEnd to
                // the gamepad start chooser.
                if (ProfileManager.SetCurrentProfile(_nameButtonProfileName))
                {
                    for (int j = 0; j < nameButtons.Length; j++)
                    {
                        nameButtons[j].IsWidgetEnabled = false;
                    }
                    this.isGameStart = true;

                    gotoState = MenuGotoState.MainMenu;
                    FadeOut();
                }
                else
                {
                    // If switching fails, the player is asked whether to delete the unreadable
                    // profile.
                    new GuiQuestionbox("profilecorrupttitle", "profilecorrupttext",
                        profileCorruptQuestionBox_Click);
                }
            }
            else
            {
                // Clicking the profile that is already current just leaves, keeping isGameStart as
                // given.
                for (int j = 0; j < nameButtons.Length; j++)
                {
                    nameButtons[j].IsWidgetEnabled = false;
                }
                gotoState = MenuGotoState.MainMenu;
                FadeOut();
            }
        }

        private void profileCorruptQuestionBox_Click(bool answer)
        {
            // Only a yes answer removes the profile and reopens this menu; no leaves everything as
            // it is.
            if (answer)
            {
                for (int i = 0; i < nameButtons.Length; i++)
                {
                    nameButtons[i].IsWidgetEnabled = false;
                }
                ProfileManager.RemoveProfile(_nameButtonProfileName);
                gotoState = MenuGotoState.This;
                FadeOut();
            }
        }

        void setasdefaultButton_OnClick(GuiButton button)
        {
            int i = button.CustomData;
            ProfileManager.SetAsDefaultProfile(profileNames[i]);

            // The menu is reopened so the default label and buttons reflect the new default.
            gotoState = MenuGotoState.This;
            FadeOut();
        }

        void removeButton_OnClick(GuiButton button)
        {
            profileToRemoveId = button.CustomData;

            // The confirmation text gets the profile's name in place of {username}.
            string text = TranslationManager.Get("profilereallyremovetext").
                    Replace("{username}", profileNames[profileToRemoveId]);
            new GuiQuestionbox(false,
                TranslationManager.Get("profilereallyremovetitle"),
                text, reallyremoveButton_OnClick);
        }

        void reallyremoveButton_OnClick(bool remove)
        {
            if (remove)
            {
                // The default is cleared first if the profile being removed is the default.
                if (string.Equals(ProfileManager.DefaultProfileName,
                    profileNames[profileToRemoveId]))
                {
                    ProfileManager.SetAsDefaultProfile(null);
                }
                ProfileManager.RemoveProfile(profileNames[profileToRemoveId]);

                // profileNames still counts the removed profile. A count of 1 therefore means none
                // are left, and the menu goes to profile creation; otherwise it reopens itself.
                if (profileNames.Count > 1)
                {
                    gotoState = MenuGotoState.This;
                    FadeOut();
                }
                else
                {
                    gotoState = MenuGotoState.NewProfile;
                    FadeOut();
                }
            }
        }

        void newprofileButton_OnClick(GuiButton button)
        {
            gotoState = MenuGotoState.NewProfile;
            FadeOut();
        }

        void disabledefaultprofileButton_OnClick(GuiButton button)
        {
            ProfileManager.SetAsDefaultProfile(null);
            gotoState = MenuGotoState.This;
            FadeOut();
        }

        void FindProfilesNames()
        {
            // Cleared first so calling it again does not duplicate names. The names are the keys
            // of ProfilesNamePath.
            this.profileNames.Clear();
            foreach (var profileName in ProfileManager.ProfilesNamePath)
            {
                profileNames.Add(profileName.Key);
            }
        }

        protected override void OnMenuEnd()
        {
            // Every branch calls BeforeMenuChange before creating the next menu.
            switch (gotoState)
            {
                case MenuGotoState.MainMenu:
                    BeforeMenuChange();
                    // Menus opened at game start go to the gamepad start chooser instead of the
                    // main menu.
                    if (isGameStart)
                    {
                        new StartMenuChooserGamepadSelect();
                    }
                    else
                    {
                        new MenuMain(false, MenuMain.MenuFromState.Profiles);
                    }
                    break;
                case MenuGotoState.This:
                    BeforeMenuChange();
                    new MenuProfiles(this.isGameStart);
                    break;
                case MenuGotoState.NewProfile:
                    BeforeMenuChange();
                    new MenuNewProfileProfileManager();
                    break;
            }
        }
    }
}
