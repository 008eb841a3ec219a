/*
 * Base for full-screen menus. A menu fades in by lowering a blur value from 1 to 0 while a
 * vignette fades in. It fades out by raising the blur to 1.1, at which point the derived class's
 * OnMenuEnd runs and the renderer's blackout is enabled. Each frame, Update also moves the camera
 * toward a target Z, reapplies the Start post-processing values, loops the menu music and switches
 * gamepads to menu bindings. The Add helpers create widgets, hook up their callbacks and record
 * them so that FadeOut and ResetState can disable or enable them all, and each new widget gets a
 * slightly lower sound pitch than the one before.
 */
using System;
using System.Collections.Generic;
using AdvanceMath;
using TE;

namespace TheSwapper
{
// ------------------------------------------------------------------------------------------------------
	
	public abstract class MenuBase : GameControllerBaseImpl
	{
		/// <summary>
		/// Stored by ResetState so that subclasses can read it.
		/// </summary>
		protected ColorF fadeColor;
		
		// Fading
		private readonly VignetteHud vignetteFader;
		/// <summary>
		/// FadeIn changes to Fading when the blur reaches 0, and FadeOut changes to Fading when the
		/// blur reaches 1.1. Fading is the resting state after either transition has finished.
		/// </summary>
		private FadeState fadeState;

		/// <summary>
		/// Duration used by the parameterless FadeOut. ResetState overwrites it with the value
		/// passed in.
		/// </summary>
		private float fadeOutTime = 0.35f;
		/// <summary>
		/// Change in blur per real second, the reciprocal of the fade duration. For example, a 0.35
		/// s fade-out gives about 2.86 per second.
		/// </summary>
		private float blurFadeInTimeStep,
					  blurFadeOutTimeStep;
		
		// Camera zoom out
		protected float cameraDistMul = 0.36f;
		/// <summary>
		/// Resting camera Z, a negative value equal to -(projection width * cameraDistMul). The
		/// fade-out target is 10% farther.
		/// </summary>
		private float cameraTargetZ;
		private float cameraFadeOutTargetZ;
		
		// Blur/fade for various widgets
		private float blurFadeValue = 1;
		
		private readonly List<GuiWidget> widgets = new List<GuiWidget>();
		/// <summary>
		/// Number of widgets created so far. GetWidgetAudioPitch uses it to lower the pitch step by
		/// step.
		/// </summary>
		private float addedWidgetNum;
		
		/// <summary>
		/// Created only when the menu creates a cursor. Otherwise it stays null and Update skips
		/// it.
		/// </summary>
		protected MagnetHelper magnetHelper;
		
		// -----------------------
		// Override these in derived classes to specify what happens when returning to a game state
		
		protected abstract void OnMenuEnd();
		
		// -----------------------
		
		public MenuBase(bool rotateCameraSlightly)
			: this(rotateCameraSlightly, 0.7f, 0.350f, true, ColorF.Black)
		{}
		
		/// <summary>
		/// fadeInTime and fadeOutTime must not be zero, because ResetState divides 1 by each of
		/// them.
		/// </summary>
		public MenuBase(bool rotateCameraSlightly, float fadeInTime, float fadeOutTime, bool createCursor, ColorF fadeColor)
		{
			// The vignette must exist before ResetState runs, because ResetState starts its
			// fade-in.
			vignetteFader = new VignetteHud(1.05f, fadeColor);

			if (createCursor)
			{
				new MenuCursor();

				// The magnet helper uses mouse mode only if no gamepad is connected at the moment
				// the menu is constructed.
				bool mouseMode = !GamepadInputManager.IsAnyGamepadConnected;
				
				magnetHelper = new MagnetHelper
				               	(
				               	GuiWidget.MagnetUpdaterMenuStyle,
				               	true,
				               	mouseMode
				               	);
			}
			
			ResetState(rotateCameraSlightly, fadeInTime, fadeOutTime, fadeColor);
		}
		
		public override void Update(float deltaTime, float realDeltaTime)
		{
			ISoundPlayer music = SoundManager.Core.GetCurrentMainStream(SoundStreamChannel.Music);
			
			if (magnetHelper != null) magnetHelper.Activate(0);

			InputManager.GetInput(0).GamepadSettings.UseBothThumbsticksForMouse = true;
			
			// Loop music
			bool music_started;
			// Switches to MenuMain.music1 once music0 is within 10 seconds of its end. For
			// example, a 120 s track switches after 110 s.
			if (music != null && ReferenceEquals(music.Sound, MenuMain.music0) && music.PlaybackPositionInSeconds > (music.Sound.LengthInSeconds - 10f))
				SoundManager.PlayStream(MenuMain.music1, SoundStreamChannel.Music, -1, 5, true, out music_started);
			
			// Fader
			bool isMenuEnd = false;
			// During fade-in the blur drops by blurFadeInTimeStep per real second. With a 0.7 s
			// fade-in it goes from 1 to 0 in 0.7 s, then it is clamped to 0 and the state becomes
			// Fading.
			if (fadeState == FadeState.FadeIn)
			{
				if (blurFadeValue > 0)
				{
					blurFadeValue -= blurFadeInTimeStep * realDeltaTime;
					if (blurFadeValue < 0)
					{
						blurFadeValue = 0;
						fadeState = FadeState.Fading;
					}
				}
			}
			else if (fadeState == FadeState.FadeOut)
			{
				// The blur climbs to 1.1 rather than 1, so starting from 0 the fade-out lasts 1.1
				// times fadeOutTime. For example, a 0.35 s fade-out takes about 0.385 s.
				if (blurFadeValue < 1.1)
				{
					blurFadeValue += blurFadeOutTimeStep * realDeltaTime;
					if (blurFadeValue > 1.1f)
					{
						blurFadeValue = 1.1f;
						fadeState = FadeState.Fading;

						// OnMenuEnd runs once, on the frame the clamp is reached. Switching the
						// state to Fading keeps it from running again.
						OnMenuEnd();
						isMenuEnd = true;
						GraphicsManager.Renderer.BlackOutEnabled = true;
					}
				}
			}
			
			// Camera Z
			if (isMenuEnd == false)
			{
				float z = GraphicsManager.Camera.Position.Z;
				
				// The camera Z moves toward its target at 15 times the square root of the
				// remaining distance per real second, so it slows as it gets close. For example,
				// at 100 units away it moves 150 units per second. During fade-out the value is
				// not clamped. Otherwise it is set to cameraTargetZ as soon as it is no longer
				// above it.
				if (fadeState == FadeState.FadeOut)
				{
					if (z > cameraFadeOutTargetZ)
						GraphicsManager.Camera.Position.Z -= ((float)Math.Sqrt(z - cameraFadeOutTargetZ) * 15) * realDeltaTime;
				}
				else
				{
					if (z > cameraTargetZ)
						GraphicsManager.Camera.Position.Z -= ((float)Math.Sqrt(z - cameraTargetZ) * 15) * realDeltaTime;
					else
						GraphicsManager.Camera.Position.Z = cameraTargetZ;
				}
	
				// Color
				GraphicsManager.Renderer.SunColor = StartSunColor;
				GraphicsManager.Renderer.SunPosition = StartSunPosition;
				GraphicsManager.Renderer.SunRadius = StartSunRadius;
	
				GraphicsManager.Renderer.PostFxSaturation = StartPostFxSaturation * PostFxSaturationFinalMultiplier;
				GraphicsManager.Renderer.PostFxInBlackRed = StartPostFxRedIB;
				GraphicsManager.Renderer.PostFxInWhiteRed = StartPostFxRedIW;
				
				GraphicsManager.Renderer.PostFxInBlackGreen = StartPostFxGreenIB;
				GraphicsManager.Renderer.PostFxInWhiteGreen = StartPostFxGreenIW;
				
				GraphicsManager.Renderer.PostFxInBlackBlue = StartPostFxBlueIB;
				GraphicsManager.Renderer.PostFxInWhiteBlue = StartPostFxBlueIW;

				// Blur
				GraphicsManager.Renderer.PostFxBlurDepthOfField = StartPostFxBlurDOF;
				GraphicsManager.Renderer.PostFxBlurFocalPlaneZ = StartPostFxBlurFocalPoint;
				// The blur spread follows blurFadeValue directly, and the extra blurriness is 1.5
				// times that value.
				GraphicsManager.Renderer.PostFxBlurSpread = blurFadeValue;
				GraphicsManager.Renderer.PostFxBlurExtraBlurriness = blurFadeValue * 1.5f;
				GraphicsManager.Renderer.PostFxNoiseAmount = 0;
				GraphicsManager.Renderer.PostFxBloomThreshold = StartPostFxBloomThreshold;
				
				// Glitch
				GraphicsManager.Renderer.PostFxGlitchAmount = 0;
				
				// Rotating sky
				GraphicsManager.Renderer.SkyAngle += deltaTime;
			}
			
			// When a gamepad is connected, both the player input and the menu input are switched
			// to flipped thumbsticks and menu bindings.
			if (GamepadInputManager.IsAnyGamepadConnected)
			{
				input.GamepadSettings.FlipThumbsticks = true;
				input.GamepadSettings.UseMenuBindings = true;

				InputManager.GetMenuInput().GamepadSettings.FlipThumbsticks = true;
				InputManager.GetMenuInput().GamepadSettings.UseMenuBindings = true;
			}

			// The in-menu flag is set every frame, and the time spent in menus is added to the
			// current profile in real seconds.
			Globals.inMenu = true;
			ProfileManager.CurrentProfile.TimeInMenus += realDeltaTime;
		}
	
		/// <summary>
		/// All the Add helpers follow one pattern: translate the key, create the widget with the
		/// next pitch, subscribe the callback and record the widget. The callback must not be null,
		/// because taking onClicked.Invoke dereferences it.
		/// </summary>
		protected GuiButton AddButton(string translationManagerKey, Vector3D position,
			System.Action<GuiButton> onClicked)
		{
			return AddButton(translationManagerKey, position, onClicked, false);	
		}
		
		protected GuiButton AddButton(string translationManagerKey, Vector3D position, System.Action<GuiButton> onClicked, bool bigText)
		{
			GuiButton button = new GuiButton(TranslationManager.Get(translationManagerKey), position, null, GetWidgetAudioPitch(), bigText);
			button.OnClicked += onClicked.Invoke;
			widgets.Add(button);

			return button;
		}
		
		/// <summary>
		/// Also moves the magnet attractor to position plus the button size scaled by
		/// relativeAttractorPos, and sets the button's magnet strength. For example, 0.5 puts the
		/// attractor halfway across the button's size from position.
		/// </summary>
		protected GuiButton AddButton (string translationManagerKey, Vector3D position, System.Action<GuiButton> onClicked,
		                               bool bigText, float relativeAttractorPos, float magnetStrength)
		{
			GuiButton button = new GuiButton(TranslationManager.Get(translationManagerKey), position, null, GetWidgetAudioPitch(), bigText);
			button.OnClicked += onClicked.Invoke;
			Log.Write(button.Position + button.Size() * relativeAttractorPos);
			button.SetMagnetAttractorPositionEnter(position +button.Size() * relativeAttractorPos);
			button.MagnetStrength = magnetStrength;
			widgets.Add(button);

			return button;
		}
		
		protected GuiButtonCenteredText AddButtonCenteredText(string translationManagerKey, Vector3D position,
			System.Action<GuiButton> onClicked)
		{
			return AddButtonCenteredText(translationManagerKey, position, onClicked, 1);
		}
		
		protected GuiButtonCenteredText AddButtonCenteredText(string translationManagerKey, Vector3D position,
		                                                      System.Action<GuiButton> onClicked, float scale)
		{
			// Turns text correction on for the shared button text style, and the style keeps that
			// setting after this call.
			GuiManager.CurrentGuiStyle.buttonTextStyle.SetCorrection(true);
			GuiButtonCenteredText button = new GuiButtonCenteredText(TranslationManager.Get(translationManagerKey),
				position, null, GetWidgetAudioPitch(), scale);
			button.OnClicked += onClicked.Invoke;
			widgets.Add(button);

			return button;
		}

		protected GuiCheckbox AddCheckbox(string translationManagerKey, Vector3D position,
			System.Action<GuiCheckbox> onValueChanged)
		{
			GuiCheckbox checkbox = new GuiCheckbox(TranslationManager.Get(translationManagerKey), position, null,
				GetWidgetAudioPitch());
			// The callback is optional here, unlike in the button and textfield helpers. The same
			// holds for the vertical slider.
			if (onValueChanged != null)
				checkbox.OnCheckedChanged += onValueChanged.Invoke;
			widgets.Add(checkbox);

			return checkbox;
		}
		
		protected GuiSliderHorizontal AddSliderHorizontal(string translationManagerKey, int min, int max, object valueNames,
			Vector3D position, float width, System.Action<GuiSliderHorizontal> onValueChanged, float pitch = 0)
		{
			Log.Write("Gui - Creating slider - '" + translationManagerKey + "'");
			
			// A pitch of 0 means the next automatic pitch is used. Any other value is used as
			// given and does not advance the widget counter.
			GuiSliderHorizontal slider = new GuiSliderHorizontal(TranslationManager.Get(translationManagerKey), min, max, valueNames, position, width, null, pitch == 0 ? GetWidgetAudioPitch() : pitch);
			slider.OnValueChanged += onValueChanged.Invoke;
			widgets.Add(slider);

			return slider;
		}

		protected GuiSliderVertical AddSliderVertical(string translationManagerKey, int min, int max, string[] valueNames, Vector3D position, float height, System.Action<GuiSliderVertical> onValueChanged)
		{
			GuiSliderVertical slider = new GuiSliderVertical(TranslationManager.Get(translationManagerKey), min, max, valueNames, position, height, null, GetWidgetAudioPitch());
			if (onValueChanged != null)
				slider.OnValueChanged += onValueChanged.Invoke;
			widgets.Add(slider);

			return slider;
		}

		protected GuiTextfield AddTextfield(string translationManagerKey, Vector3D position, float width, int maxLength,
			System.Action<GuiTextfield> onValueChanged)
		{
			GuiTextfield textfield = new GuiTextfield(TranslationManager.Get(translationManagerKey), position, width, maxLength,
				null, GetWidgetAudioPitch());
			textfield.OnValueChanged += onValueChanged.Invoke;
			widgets.Add(textfield);

			return textfield;
		}
		
		protected GuiKeyBindingField AddKeyBindingField(string translationManagerKey, Vector3D position, float width, KeyOrButton keyOrButton, System.Action<GuiKeyBindingField> onClicked)
		{
			// Passes the raw key rather than a translated string, unlike the other helpers.
			GuiKeyBindingField button = new GuiKeyBindingField(translationManagerKey, position, width, null, GetWidgetAudioPitch(), keyOrButton);
			button.OnClicked += onClicked.Invoke;
			widgets.Add(button);

			return button;
		}
		
		/// <summary>
		/// Uses the fade-out time stored by ResetState.
		/// </summary>
		public virtual void FadeOut()
		{
			FadeOut(fadeOutTime);
		}

		/// <summary>
		/// Disables GUI input and every recorded widget before the fade starts, so no further
		/// clicks arrive while the menu fades. The vignette fades out to black.
		/// </summary>
		public override void FadeOut (float fadeOutTime)
		{
			GuiManager.AreWidgetsEnabled = false;
			foreach (GuiWidget widget in widgets)
				widget.IsWidgetEnabled = false;

			fadeState = FadeState.FadeOut;
			vignetteFader.FadeOut(fadeOutTime, ColorF.Black);
		}
		
		/// <summary>
		/// True only while a fade-out is running.
		/// </summary>
		protected bool IsFading { get { return fadeState == FadeState.FadeOut; } }

		/// <summary>
		/// Stops the rest of this frame's update and replaces the current scene with a new empty
		/// one. The derived menus here call it in OnMenuEnd before they construct the next menu.
		/// </summary>
		protected void BeforeMenuChange()
		{
			GameStateController.StopCurrentFrameUpdate();
			SceneManager.RemoveScene(SceneManager.CurrentScene);
			
			Scene scene = new Scene(new CullingSystemBruteForce());
			SceneManager.AddScene(scene);
			SceneManager.CurrentScene = scene;
		}
		
		/// <summary>
		/// The first widget gets pitch 1.5, the next 1.44, then 1.38, and so on. The 26th widget
		/// gets 0.
		/// </summary>
		protected float GetWidgetAudioPitch()
		{
			float pitch = 1.5f - (addedWidgetNum * 0.06f);
			addedWidgetNum++;
			
			return pitch;
		}
		
		/// <summary>
		/// Used by both the constructor and Restart. Example: with a projection width of 1280, camZ
		/// is 460.8 and the target Z is -460.8. The camera starts at -414.72 and Update moves it
		/// out toward the target, and the fade-out target is -506.88.
		/// </summary>
		private void ResetState(bool rotateCameraSlightly, float fadeInTime, float fadeOutTime, ColorF fadeColor)
		{
			GameStateController.GameSpeed = 1;
			
			GuiManager.AreWidgetsEnabled = true;
			RenderMoment = RenderMoment.Before3DWorld;

			rotateCameraSlightly = false;

			if (rotateCameraSlightly)
			{
				GraphicsManager.Camera.Angle.X = -2.5f;
				GraphicsManager.Camera.Position.X = 470;
				GraphicsManager.Camera.Position.Y = 280;
			}
			else
			{
				GraphicsManager.Camera.Angle.X = 0;
				GraphicsManager.Camera.Position.X = Globals.RenderWindow.ProjectionSize.X * cameraDistMul;
				GraphicsManager.Camera.Position.Y = Globals.RenderWindow.ProjectionSize.Y * cameraDistMul;
			}

			this.fadeColor = fadeColor;

			float camZ = Globals.RenderWindow.ProjectionSize.X * cameraDistMul;
			cameraTargetZ = -camZ;
			GraphicsManager.Camera.Position.Z = cameraTargetZ * 0.9f;
			cameraFadeOutTargetZ = cameraTargetZ * 1.1f;

			// The step sizes are the reciprocals of the durations, so a 0.7 s fade-in gives about
			// 1.43 per second.
			vignetteFader.FadeIn(fadeInTime, fadeColor);
			blurFadeInTimeStep = 1.0f / fadeInTime;
			blurFadeOutTimeStep = 1.0f / fadeOutTime;
			this.fadeOutTime = fadeOutTime;

			fadeState = FadeState.FadeIn;
			blurFadeValue = 1;

			// PostFx
			StartPostFxSaturation = 0.9f;
			
			StartPostFxRedIB = 0.080f;
			StartPostFxRedIW = 0.95f;
			
			StartPostFxGreenIB = 0.075f;
			StartPostFxGreenIW = 0.95f;
			
			StartPostFxBlueIB = 0.080f;
			StartPostFxBlueIW = 0.95f;
			
			StartPostFxBloomThreshold = 1;
			
			// Blur starts
			StartPostFxBlurDOF = 200;
			StartPostFxBlurFocalPoint = 0;
			StartPostFxBlurSpread = 0;	// Will be changed in the menu code

			GraphicsManager.Renderer.SkyBoxTexture = GraphicsManager.GetTexture("sky_stars2");
			
			// Re-enables the recorded widgets, which undoes FadeOut when the menu is restarted.
			foreach (GuiWidget w in widgets)
				w.IsWidgetEnabled = true;
		}
		
		/// <summary>
		/// Uses the default durations and black, not the values that were passed to the
		/// constructor.
		/// </summary>
		public override void Restart()
		{
			ResetState(false, 0.7f, 0.35f, ColorF.Black);
		}
	}
	
// ------------------------------------------------------------------------------------------------------
}
