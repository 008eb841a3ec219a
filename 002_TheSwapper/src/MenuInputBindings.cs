/*
 * Builds a menu screen that lets the player rebind ten game inputs, saves the choices to the
 * current profile, and returns to the pause options menu. Each row is a key binding field stored
 * in a dictionary under the input it stands for. Clicking a row opens a binding box, and that
 * box's change event moves the new input onto the row and clears it from any other row holding it.
 * Return refuses to save while any row is unbound; otherwise it copies every row into the profile
 * and fades out. When the menu ends, the input system is notified and the stored pause scene and
 * options menu are brought back.
 */
using System;
using System.Collections.Generic;
using AdvanceMath;
using TE;

namespace TheSwapper
{
    public class MenuInputBindings : MenuBase
    {
        /// <summary>
        /// Scene made current again in OnMenuEnd when this menu closes.
        /// </summary>
        protected Scene previousScene;
        /// <summary>
        /// Options menu restarted in OnMenuEnd after the scene swap.
        /// </summary>
        protected MenuOptions menuOptionsPause;

        protected enum MenuGotoState
        {
            Options,
        }

        /// <summary>
        /// Decides where OnMenuEnd goes next; the constructor sets Options, the enum's only value.
        /// </summary>
        protected MenuGotoState gotoState;
        private readonly ITexture texDofMask = GraphicsManager.GetTexture("menudofmask");
        /// <summary>
        /// Maps each input's default to the row that edits it. OnKeyBindingChanged looks rows up by
        /// this key, and the reset path relies on the key being the row's default input.
        /// </summary>
        private readonly Dictionary<KeyOrButton, GuiKeyBindingField> keyBindingFields = new Dictionary<KeyOrButton, GuiKeyBindingField>();
        /// <summary>
        /// Binding box opened by the last row click. While it exists and is not removed, Update
        /// does not let Escape close the menu.
        /// </summary>
        private GuiKeyBindingbox box;
        /// <summary>
        /// Warning shown when Return is pressed while a row has no usable binding.
        /// </summary>
        private GuiMessagebox unbindedKeysMessagebox;

        public MenuInputBindings(Scene pauseMenuScene, MenuOptions menuOptionsPause)
            : base(false)
        {
            this.previousScene = pauseMenuScene;
            this.menuOptionsPause = menuOptionsPause;

            // Rows stack downward from y = 40 in steps of 40. Because textLine++ uses the old
            // value, Space sits at 40, W at 80, and the tenth row, Escape, at 40 + 40 * 9 = 400.
            float panelX = 400;
            float panelY = 40;
            float contentHeight = 40;

            float fieldWidth = 370;

            int textLine = 0;

            KeyOrButton originalKey;

            // Each pair creates a row keyed by its default input. Dictionary.Add throws on a
            // repeated key, so each default can appear only once.
            originalKey = new KeyOrButton(Key.Space);
            this.keyBindingFields.Add(originalKey, this.AddKeyBindingField("input_space", new Vector3D(panelX, panelY + (contentHeight * textLine++), 0), fieldWidth, originalKey, keyBindingField_OnClick));
            originalKey = new KeyOrButton(Key.W);
            this.keyBindingFields.Add(originalKey, this.AddKeyBindingField("input_w", new Vector3D(panelX, panelY + (contentHeight * textLine++), 0), fieldWidth, originalKey, keyBindingField_OnClick));
            originalKey = new KeyOrButton(Key.A);
            this.keyBindingFields.Add(originalKey, this.AddKeyBindingField("input_a", new Vector3D(panelX, panelY + (contentHeight * textLine++), 0), fieldWidth, originalKey, keyBindingField_OnClick));
            originalKey = new KeyOrButton(Key.D);
            this.keyBindingFields.Add(originalKey, this.AddKeyBindingField("input_d", new Vector3D(panelX, panelY + (contentHeight * textLine++), 0), fieldWidth, originalKey, keyBindingField_OnClick));
            originalKey = new KeyOrButton(Key.E);
            this.keyBindingFields.Add(originalKey, this.AddKeyBindingField("input_e", new Vector3D(panelX, panelY + (contentHeight * textLine++), 0), fieldWidth, originalKey, keyBindingField_OnClick));
            originalKey = new KeyOrButton(Key.Q);
            this.keyBindingFields.Add(originalKey, this.AddKeyBindingField("input_q", new Vector3D(panelX, panelY + (contentHeight * textLine++), 0), fieldWidth, originalKey, keyBindingField_OnClick));
            originalKey = new KeyOrButton(Key.F);
            this.keyBindingFields.Add(originalKey, this.AddKeyBindingField("input_f", new Vector3D(panelX, panelY + (contentHeight * textLine++), 0), fieldWidth, originalKey, keyBindingField_OnClick));
            originalKey = new KeyOrButton(MouseButton.Left);
            this.keyBindingFields.Add(originalKey, this.AddKeyBindingField("input_mouseleft", new Vector3D(panelX, panelY + (contentHeight * textLine++), 0), fieldWidth, originalKey, keyBindingField_OnClick));
            originalKey = new KeyOrButton(MouseButton.Right);
            this.keyBindingFields.Add(originalKey, this.AddKeyBindingField("input_mouseright", new Vector3D(panelX, panelY + (contentHeight * textLine++), 0), fieldWidth, originalKey, keyBindingField_OnClick));
            originalKey = new KeyOrButton(Key.Escape);
            this.keyBindingFields.Add(originalKey, this.AddKeyBindingField("input_escape", new Vector3D(panelX, panelY + (contentHeight * textLine++), 0), fieldWidth, originalKey, keyBindingField_OnClick));

            // Both buttons sit on one line at y = 450, with Return on the left and reset on the
            // right.
            this.AddButton("return", new Vector3D(50, 450, 0), returnButton_OnClick, true);
            this.AddButton("resettodefaults", new Vector3D(550, 450, 0), resetButton_OnClick, true);

            GraphicsManager.Renderer.SkyBoxTexture = GraphicsManager.GetTexture("sky_stars2");
            this.StartPostFxBlurDOF = 200;
            this.StartPostFxBlurFocalPoint = 0;

            this.gotoState = MenuGotoState.Options;
        }

        /// <summary>
        /// Escape acts as Return only when no binding box is open and the focused widget, if there
        /// is one, has no parent. Otherwise this method ignores the key.
        /// </summary>
        public override void Update(float deltaTime, float realDeltaTime)
        {
            if (this.keyboard.IsJustPressed(Key.Escape))
            {
                if (this.box == null || this.box.IsRemoved)
                {
                    if (GuiManager.FocusedWidget == null || GuiManager.FocusedWidget.Parent == null)
                    {
                        returnButton_OnClick(null);
                    }
                }
            }

            base.Update(deltaTime, realDeltaTime);
        }

        public override void Draw()
        {
            // The depth-of-field mask is drawn only in the orthographic 2D pass.
            if (GraphicsManager.RenderingMode == RenderMode.Ortho2D)
            {
                this.texDofMask.Draw(400, 400, 0, 0, 20, 20, ColorF.White);
            }
        }

        /// <summary>
        /// Saving takes two passes. The first looks for any unbound row and stops there, so the
        /// profile is never partly updated. The second writes every row into the profile field
        /// named after the row's default input.
        /// </summary>
        private void returnButton_OnClick(GuiWidget button)
        {
            foreach (KeyValuePair<KeyOrButton, GuiKeyBindingField> kvp in this.keyBindingFields)
            {
                // A row counts as unbound when its binding is unassigned, which is how
                // OnKeyBindingChanged leaves it. It also counts when it holds Key.Unknown for keys
                // or MouseButton.None for mouse buttons.
                if (!kvp.Value.BindedKey.IsAssigned
                    || (kvp.Value.BindedKey.IsKey
                           ? (kvp.Value.BindedKey.Value == (int)Key.Unknown)
                           : (kvp.Value.BindedKey.Value == (int)MouseButton.None)))
                {
                    // An unassigned row always opens a new warning. For a row holding Unknown or
                    // None, a warning still on screen is left alone instead of stacking another.
                    if (!kvp.Value.BindedKey.IsAssigned || this.unbindedKeysMessagebox == null || this.unbindedKeysMessagebox.IsRemoved)
                    {
                        this.unbindedKeysMessagebox = new GuiMessagebox("unbindedkeys", "unbindedkeystext", null);
                    }
                    return;
                }
            }
            {
                Profile profile = ProfileManager.CurrentProfile;
                foreach (KeyValuePair<KeyOrButton, GuiKeyBindingField> kvp in this.keyBindingFields)
                {
                    // The switch is chosen by the row's default input, not its new binding; a
                    // default that matches no case writes nothing.
                    KeyOrButton originalKey = kvp.Value.OriginalKey;
                    KeyOrButton bindedKey = kvp.Value.BindedKey;
                    if (originalKey.IsKey)
                    {
                        switch (originalKey.Value)
                        {
                            case (int)Key.W:
                                profile.KeyW = bindedKey;
                                break;
                            case (int)Key.A:
                                profile.KeyA = bindedKey;
                                break;
                            case (int)Key.S:
                                profile.KeyS = bindedKey;
                                break;
                            case (int)Key.D:
                                profile.KeyD = bindedKey;
                                break;
                            case (int)Key.E:
                                profile.KeyE = bindedKey;
                                break;
                            case (int)Key.Q:
                                profile.KeyQ = bindedKey;
                                break;
                            case (int)Key.F:
                                profile.KeyF = bindedKey;
                                break;
                            case (int)Key.Space:
                                profile.KeySpace = bindedKey;
                                break;
                            case (int)Key.Escape:
                                profile.KeyEsc = bindedKey;
                                break;
                        }
                    }
                    else
                    {
                        switch (originalKey.Value)
                        {
                            case (int)MouseButton.Left:
                                profile.MouseLeft = bindedKey;
                                break;
                            case (int)MouseButton.Right:
                                profile.MouseRight = bindedKey;
                                break;
                        }
                    }
                }
                // Fading out happens only after the profile has been updated.
                this.FadeOut();
            }
        }

        private void resetButton_OnClick(GuiWidget button)
        {
            // Nothing is reset until the player answers the question box; the answer arrives in
            // areYouSureYouWantToReset_buttonClick.
            new GuiQuestionbox("areyousureresettitle", "areyousureresettext", areYouSureYouWantToReset_buttonClick, null);
        }

        private void areYouSureYouWantToReset_buttonClick(bool wantsToReset)
        {
            if (wantsToReset)
            {
                // Each dictionary key is the row's default input, so assigning it back restores
                // the defaults. The profile itself changes only when Return is pressed.
                foreach (KeyValuePair<KeyOrButton, GuiKeyBindingField> kvp in this.keyBindingFields)
                {
                    kvp.Value.BindedKey = kvp.Key;
                }
            }
        }

        private void keyBindingField_OnClick(GuiKeyBindingField keyBindingField)
        {
            // Keeps the box so Update can tell it is open. The chosen input comes back through
            // OnKeyBindingChanged, with the row's default as the first argument.
            this.box = new GuiKeyBindingbox("bindakey", keyBindingField.TranslationKey, keyBindingField.OriginalKey, null);
            this.box.OnKeyBindingChanged += OnKeyBindingChanged;
        }

        private void OnKeyBindingChanged(KeyOrButton originalInput, KeyOrButton newInput)
        {
            // Looks up the row by its default input; an input that is not a dictionary key makes
            // the indexer throw.
            GuiKeyBindingField changedField = this.keyBindingFields[originalInput];

            // Keeps bindings unique by emptying any other row that already holds the new input.
            // For example, binding Space to the W row empties the Space row, and Return then
            // refuses to save until that row is bound again.
            foreach (KeyValuePair<KeyOrButton, GuiKeyBindingField> kvp in this.keyBindingFields)
            {
                if (kvp.Value != changedField && kvp.Value.BindedKey.IsAssigned)
                {
                    KeyOrButton inputToCheck = kvp.Value.BindedKey;
                    if (inputToCheck.Equals(newInput))
                    {
                        kvp.Value.BindedKey = new KeyOrButton(); //remove old input
                    }
                }
            }

            changedField.BindedKey = newInput;
        }

        protected override void OnMenuEnd()
        {
            // The input system is told about the new bindings before the scene changes.
            InputManager.OnInputBindingsChanged();

            switch (this.gotoState)
            {
                case MenuGotoState.Options:
                    // The current scene is removed and replaced by the stored pause scene, and
                    // then the pause options menu is restarted.
                    GameStateController.StopCurrentFrameUpdate();
                    SceneManager.RemoveScene(SceneManager.CurrentScene);
                    SceneManager.CurrentScene = this.previousScene;

                    this.menuOptionsPause.Restart();
                    break;
            }
        }
    }
}
