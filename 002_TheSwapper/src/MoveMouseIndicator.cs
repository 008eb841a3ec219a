/*
 * A HUD prompt that draws a pulsing glow and a mouse icon and fades by animating Alpha. Each fade
 * method stops the running interpolator and starts a new one from the current Alpha, so only one
 * fade writes Alpha at a time. Draw scales both textures by Alpha and adds a sine pulse to their
 * transparency. Init removes the entity at once if its ProgressKey is already available in the
 * current profile.
 */
using AdvanceMath;
using TE;

namespace TheSwapper
{
	[System.Reflection.Obfuscation(Feature = "properties renaming")]
	[Editable("MoveMouseIndicator ", Group = "Dynamic:Information", EditorImageName = "helperword_editoricon", Info = "Used to tell the user that mouse should be moved should be pressed.")]
	public class MoveMouseIndicator : Entity, IInitializable, IDontFlipXOnEditor
	{
		private static readonly ITexture texGlow = GraphicsManager.GetTexture("useindicator");
		private static readonly ITexture texMouse = GraphicsManager.GetTexture("tutorial_mouse_indicator");
		private static readonly ITextStyle font = TextManager.GetTextStyle("GeosansLight");
		private Interpolator interpolator;
		private bool isFaded;
		private KeyboardState keyboard;
		private ColorF textColor = ColorF.White;
		private float textColorMaxA = 0.4f;
		private float fadeTime = 1.0f;
		private SineWaveGenerator sine = new SineWaveGenerator();
		private FadeState fadeState = FadeState.FadedOut;
		

		public MoveMouseIndicator()
		{
			this.sine.Speed = 6;
			RenderMoment = RenderMoment.Hud;
			this.isRenderedAlways = true;
			this.isUpdatedAlways =true;
			this.Alpha = 0.1f;
			// Fades from 0.1 to 1 at construction with no finish callback, so the field stays set
			// until a fade method replaces it.
			this.interpolator = SceneManager.CurrentScene.InterpolatorManager.Create(Alpha, 1.0f, fadeTime, true, (i) =>
			{
				float val = i.Value;
				this.Alpha = val;
			}, null);
			keyboard = InputManager.GetInput(0).KeyboardState;
		}

		[Editable("ProgressKey")]
		public string ProgressKey
		{
			get;
			set;
		}

		/// <summary>
		/// Fades in, linearly interpolating the alpha.
		/// </summary>
		public void FadeIn()
		{
			if (this.interpolator != null)
			{
				// Stopping first keeps the old fade from writing Alpha alongside the new one.
				this.interpolator.Stop();
			}
			this.interpolator = SceneManager.CurrentScene.InterpolatorManager.Create(this.Alpha, 1f, fadeTime, true, (i) =>
			{
				float val = i.Value;
				this.Alpha = val;
			}, (i) =>
			{
				this.interpolator = null;
			});
			this.fadeState = FadeState.FadingIn;
		}

		public void FadeOutAndRemove()
		{
			if (this.interpolator != null)
			{
				this.interpolator.Stop();
			}
			this.interpolator = SceneManager.CurrentScene.InterpolatorManager.Create(this.Alpha, 0f, fadeTime, true, (i) =>
			{
				float val = i.Value;
				this.Alpha = val;
			}, (i) =>
			{
				// Removal waits for the fade to finish, so the indicator stays visible while
				// fading out.
				this.Remove();
				this.interpolator = null;
			});
			this.fadeState = FadeState.FadingOut;
		}

		public void FadeOut()
		{
			if (this.interpolator != null)
			{
				this.interpolator.Stop();
			}
			this.interpolator = SceneManager.CurrentScene.InterpolatorManager.Create(this.Alpha, 0f, fadeTime, true, (i) =>
			{
				float val = i.Value;
				this.Alpha = val;
			}, (i) =>
			{
				this.interpolator = null;
			});
			this.fadeState = FadeState.FadingOut;
		}

		public override void Update(float deltaTime, float realDeltaTime)
		{
			if (Globals.inEditor)
				return;

			// In the editor both the pulse and the base update are skipped, so the pulse stays
			// still there.
			sine.AddToSeed(deltaTime);
			base.Update(deltaTime, realDeltaTime);
		}

		public override void Draw()
		{
			//0.0-1.0 fine calibration to make the circle have a larger radius
			float scale = 1.0f + 2.0f - 1.0f + 0.6f;
			// The sum is 2.6, so the size grows from 0.26 at the starting Alpha of 0.1 to 2.6 when
			// fully faded in.
			scale *= Alpha;
			// The alpha is (Alpha - 0.2 + 0.2 * sine) * 0.4. For example, Alpha 1 with a sine
			// value of 0 gives 0.32.
			textColor.A = (Alpha - 0.2f) + sine.Value * 0.2f;
			textColor.A *= textColorMaxA;
			texGlow.Draw(XPosition, YPosition, ZPosition, 0f, scale * XScale, scale * YScale, textColor, BlendingMode.None);

			font.SetCorrection(false);

			Vector2D p = new Vector2D(0, -50);
			p.Rotate(Matf.ToRadians(ZAngle));
			ColorF mouseColor = ColorF.DodgerBlueLight;
			mouseColor.A = Alpha * 2.5f - 0.1f + sine.Value*0.1f;
			mouseColor.A *= textColorMaxA;
			mouseColor.A = 1;
			texMouse.Draw(XPosition, YPosition, ZPosition, 0f, scale * XScale, scale * YScale, textColor, BlendingMode.None);
		}

		public void Init(GameControllerBase gameControllerThatInitializes)
		{
			// A null or empty key never removes the indicator; the profile is only queried for a
			// non-empty key.
			if (ProgressKey != null && ProgressKey != "" && ProfileManager.CurrentProfile.IsGeneralProgressKeyAvailable(ProgressKey))
			{
				this.Remove();
			}
		}

		public void OnFlipXScale()
		{
		}

		public bool IsXPosFlipped
		{
			get { return false; }
		}
	}
}
