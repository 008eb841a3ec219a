/*
 * Draws one line of HUD text centred near the bottom of the screen and fades it by time and by
 * distance from the camera or player. The text comes from the Text property, or from the
 * translation of TextKey during Init when a key is set. In both cases OnInputBindingsChanged
 * builds the shown text from the stored original by filling {key} and {key2} with names of bound
 * inputs. The class subscribes to the bindings-changed event when built and unsubscribes in
 * Remove, so the placeholders follow rebinding. Update only computes the alpha, and Draw uses it.
 */
using System;
using System.Reflection;
using TE;
using AdvanceMath;

namespace TheSwapper
{
	[Editable( "CutsceneFloatingWord", Info = "Used to show text in a fixed position on hud.", EditorImageName = "helperword_editoricon", Group = "Dynamic:Information" )]
	[EditorIcon("helperword_editoricon")]
	[Obfuscation( Feature = "properties renaming" )]
	public class CutsceneFloatingWord : Entity, IInitializable, IDontFlipXOnEditor
	{
		/// <summary>
		/// Ramps from 0 to 1 in real time once the visibility conditions hold; it starts at 0 so
		/// the word fades in.
		/// </summary>
		float swapperFadedAlpha;
		private GameControllerBaseImpl gameController;
		private readonly ITextStyle font = Program.Assets.fontDefault;
		/// <summary>
		/// textOrig keeps the source with its placeholders; text is the copy with them replaced,
		/// and is what gets measured and drawn.
		/// </summary>
		private string textOrig = "";
		private string text = "";
		ColorF color = ColorF.White;
		
		readonly float maxAlpha = 0.6f;
		
		public CutsceneFloatingWord()
			: base()
		{
			RenderMoment = RenderMoment.HUD;
			BoundingShape = new OBRect2D(0.0f, 0.0f, 64, 32, 32, 16, 0, 0);
			XScale = 0.7f;
			YScale = 0.7f;
			VisibleDistance = 100;
			TextInputKey = Key.None;
			TextInputButton = MouseButton.None;
			TextInputKey2 = Key.None;
			TextInputButton2 = MouseButton.None;
			
			isRenderedAlways = true;
			
			// Starts fully transparent; Update raises it.
			color.A = 0;
			swapperFadedAlpha = 0;
			
			// Empty so the Text setter takes effect until a translation key is given.
			TextKey = "";
			
			InputManager.OnInputBindingsChanged_event += OnInputBindingsChanged;
		}
		
		
		[Editable( "Text" )]
		public string Text
		{
			get { return textOrig; }
			set
			{
				// Ignored whenever TextKey is set, so a translated key wins over literal text.
				if ( string.IsNullOrEmpty( TextKey ) )
				{
					textOrig = value;
					OnInputBindingsChanged();
					
					font.SetCorrection( false );
					// Measures the text after substitution, so the bounding box matches the drawn
					// string rather than the raw placeholders.
					float width = font.GetWidth( text );
					float height = font.LineHeight;
					
					
					BoundingShape = new OBRect2D( XPosition, YPosition, width, height, width * 0.5f, 0, ZPosition, ZAngle );
					
					XScale = XScale;
					YScale = YScale;
				}
				
			}
		}
		
		[Editable( "TextKey" )]
		public string TextKey { get; set; }
		/// <summary>
		/// Called from Init. It loads the translation and repeats the setter's substitution and
		/// measuring steps, and does nothing when TextKey is empty.
		/// </summary>
		void SetText()
		{
			string strTextKey = TextKey;
			
			//Set translated text
			if ( !string.IsNullOrEmpty( strTextKey ) )
			{
				textOrig = TranslationManager.Get( strTextKey, true );
				OnInputBindingsChanged();
				
				font.SetCorrection( false );
				float width = font.GetWidth( text );
				float height = font.LineHeight;
				
				
				BoundingShape = new OBRect2D( XPosition, YPosition, width, height, width * 0.5f, 0, ZPosition, ZAngle );
				
				XScale = XScale;
				YScale = YScale;
			}
		}
		
		[Editable("VisibleDistance")]
		public float VisibleDistance { get; set; }
		
		[Editable("GamepadKey", DefaultValue = GamepadButton.None)]
		public GamepadButton GamepadKey { get; set; }
		
		[Editable("TextYOffset")]
		public float TextYOffset { get; set; }
		
		[Editable( "VisibleOnlyIfHasSwapperDevice", DefaultValue = false )]
		public bool VisibleOnlyIfHasSwapperDevice { get; set; }
		
		[Editable("VisibleOnlyIfHasSwappingPowerup", DefaultValue = false)]
		public bool VisibleOnlyIfHasSwappingPowerup { get; set; }
		
		[Editable( "PlayerRelative", DefaultValue = false )]
		public bool PlayerRelative { get; set; }
		
		[Editable("TextInputKey", DefaultValue = Key.None)]
		public Key TextInputKey { get; set; }
		
		[Editable("TextInputButton", DefaultValue = MouseButton.None)]
		public MouseButton TextInputButton { get; set; }
		
		[Editable("TextInputKey2", DefaultValue = Key.None)]
		public Key TextInputKey2 { get; set; }
		
		[Editable("TextInputButton2", DefaultValue = MouseButton.None)]
		public MouseButton TextInputButton2 { get; set; }
		
		public override void Update( float deltaTime, float realDeltaTime )
		{
			// While an item check fails the method returns before any alpha change, so the word
			// keeps its current alpha, which is 0 until it has been shown.
			if ( VisibleOnlyIfHasSwapperDevice && !ItemHelper.HasItemProgressKey( typeof( SwapperDevice ) ) )
			{
				return;
			}
			
			if ( VisibleOnlyIfHasSwappingPowerup && !ItemHelper.HasItemProgressKey( typeof( SwappingPowerupCollectible ) ) )
			{
				return;
			}
			
			// Rises 0.7 per second of real time, so a full fade-in takes about 1.43 s.
			swapperFadedAlpha += realDeltaTime * 0.7f;
			swapperFadedAlpha = Math.Min( 1, swapperFadedAlpha );
			
			//abuse texture alpha..
			Vector3D relatingPos = ( PlayerRelative && !Globals.inEditor ) ? ( ( gameController == null || gameController.playerCharacter == null ) ? Position : gameController.playerCharacter.Position ) : GraphicsManager.Camera.Position;
			
			// Distance is measured from the player when PlayerRelative is on outside the editor,
			// otherwise from the camera. Without a controller or player it falls back to the
			// word's own position, which gives full strength. The ratio is 1 at zero distance and
			// 0 at VisibleDistance: with VisibleDistance 100, 25 units gives 0.75 and 70 units
			// gives 0.3.
			float dist = ( VisibleDistance - ( Position - relatingPos ).ToVector2D().Magnitude ) / ( VisibleDistance );
			
			// The distance ratio is capped at maxAlpha, so 0.75 becomes 0.6, and the result is
			// floored at 0 beyond VisibleDistance. The HUD factors count as 1 before Init supplies
			// a controller.
			color.A = Math.Max( 0, ( gameController == null ? 1 : gameController.oneMinusPdaAlpha * gameController.GameplayHudAlpha ) * swapperFadedAlpha * Math.Min( maxAlpha, dist ) );
		}
		
		public override void Draw()
		{
			if ( ProfileManager.CurrentProfile.RecordingModeEnabled )
				return;
			
			font.SetCorrection( false );
			
			// Horizontally centred, 50 units above the bottom of the projection, and moved by
			// TextYOffset.
			Vector3D pos = new Vector3D( Globals.RenderWindow.ProjectionSize.X * 0.5f, Globals.RenderWindow.ProjectionSize.Y - 50 + TextYOffset, 0 );
			
			// The background is drawn first with the same alpha, so the text lies over it.
			TextBgRenderHelper.RenderBgForText( font, text, TextAlignment.Center, pos, Scale, 0, color.A );
			
			font.DrawString( text, pos.X, pos.Y, 0, color, XScale, YScale, 0, TextAlignment.Center );
		}
		
		public override void Remove()
		{
			InputManager.OnInputBindingsChanged_event -= OnInputBindingsChanged;
			base.Remove();
		}
		
		/// <summary>
		/// Rebuilds text from textOrig on each call, so repeated calls never stack replacements.
		/// The first binding takes the keyboard key, else the mouse button, else the gamepad
		/// button; the second only takes the key, else the mouse button. If the first binding is
		/// unassigned the text is copied unchanged and {key} stays visible. {key2} is only replaced
		/// when the second binding is assigned.
		/// </summary>
		private void OnInputBindingsChanged()
		{
			KeyOrButton bind1 = new KeyOrButton();
			if ( TextInputKey != Key.None )
			{
				bind1 = new KeyOrButton( TextInputKey );
			}
			else if ( TextInputButton != MouseButton.None )
			{
				bind1 = new KeyOrButton( TextInputButton );
			}
			else if ( GamepadKey != GamepadButton.None )
			{
				bind1 = new KeyOrButton( GamepadKey );
			}
			
			KeyOrButton bind2 = new KeyOrButton();
			if ( TextInputKey2 != Key.None )
			{
				bind2 = new KeyOrButton( TextInputKey2 );
			}
			else if ( TextInputButton2 != MouseButton.None )
			{
				bind2 = new KeyOrButton( TextInputButton2 );
			}
			
			if ( bind1.IsAssigned )
			{
				text = textOrig.Replace( "{key}", InputManager.ConvertBindedInputToString( bind1 ) );
			}
			else
			{
				text = textOrig;
			}
			
			if ( bind2.IsAssigned )
			{
				text = text.Replace( "{key2}", InputManager.ConvertBindedInputToString( bind2 ) );
			}
			
		}
		
		public void Init( GameControllerBase gameControllerThatInitializes )
		{
			// Casts directly, so a controller that is not a GameControllerBaseImpl throws
			// InvalidCastException.
			gameController = (GameControllerBaseImpl)gameControllerThatInitializes;
			
			SetText();
		}
		
		/// <summary>
		/// Empty flip handler; IsXPosFlipped below reports true for this entity.
		/// </summary>
		public void OnFlipXScale()
		{
		}

        public bool IsXPosFlipped
        {
            get { return true; }
        }
	}
}
