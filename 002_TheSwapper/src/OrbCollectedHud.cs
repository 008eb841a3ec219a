/*
 * Shows the feedback after orbs are picked up: a centred message with the new total, an optional
 * notice that a console is usable, and one small orb per collected unit. Each orb circles the
 * pickup point on screen and then flies to the counter in the top-left corner. The constructor
 * starts the message fade; StartHudOrbCollectEffect must then be called with the pickup's world
 * position to start the orbs and the counter. Update writes the flight into one buffer while Draw
 * reads the other, and the counter climbs from the old total as each orb lands.
 */
using System;
using System.Linq;
using TE;
using TE.Graphics;
using AdvanceMath;
using Math = System.Math;

namespace TheSwapper
{
	public class OrbCollectedHud : Entity
	{
		static readonly ISound sndIncreaseOrbcount = SoundManager.Get( "item_acquired_orb_increase_orbcount" );
		static readonly ITexture texOrb = GraphicsManager.GetTexture( "map_orb1icon" );
		static readonly TranslatedString strConsoleIsUsable = TranslationManager.GetWrapped( "item_acquired_orb_console_is_usable" );
		static Vector2D finalTargetPos;

		readonly GameControllerSingleplayer gameController;
		readonly string strCollected;
		readonly KeyboardState keyboard = InputManager.GetInput( 0 ).KeyboardState;
		readonly MouseState mouse = InputManager.GetInput( 0 ).MouseState;
		readonly ITextStyle font = Program.Assets.fontDefault;
		readonly SineWaveGenerator sine = new SineWaveGenerator();
		readonly int orbCount;
		readonly int orbValue;
		readonly bool drawConsoleUsableIndicator;

		int orbCountBeforeCollecting;
		int orbsEnteredCounter;
		bool orbVisualEffectStarted = false;
		float orbAlphaGlobal = 0f;
		float orbVisualEffectInterp = 0f;

		/// <summary>
		/// Each entry holds one orb's screen X and Y, with its alpha in Z. Update swaps the arrays
		/// every frame and refills orbRenderDataUpdated, so Draw and the arrival check read the
		/// previous update's values.
		/// </summary>
		Vector3D[] orbRenderDataRendered;
		Vector3D[] orbRenderDataUpdated;

		Vector3D orbStartPos;
		Vector2D orbStartPosScreenSpace;

		float orbCountHudAlphaTarget = 0f;
		float orbCountHudAlpha = 0f;

		readonly float offsetY = 150;
		readonly float offset2Y = 100;
		Vector2D textOffset;
		FadeState fadeState = FadeState.Fading;
		float masterAlpha = 1f;

		public OrbCollectedHud( GameControllerBaseImpl gameController, OrbValue orbValue )
		{
			this.gameController = (GameControllerSingleplayer)gameController;
			this.orbValue = (int)orbValue;
			this.orbCount = ProfileManager.CurrentProfile.OrbsCollected;
			// The profile count already includes this pickup, so the counter starts lower and
			// Update adds one per landing orb. For example, 12 collected with a Nine orb shows 3
			// rising to 12.
			this.orbCountBeforeCollecting = this.orbCount - this.orbValue;
			this.drawConsoleUsableIndicator = IsNewConsoleUsable();

			string orbString = orbCount.ToString();
			string itemAcquiredKey = orbValue switch
			{
				OrbValue.One => "item_acquired_orb1",
				OrbValue.Three => "item_acquired_orb3",
				OrbValue.Nine => "item_acquired_orb9",
				_ => "item_acquired_orb1"
			};
			strCollected = TranslationManager.Get( itemAcquiredKey ).Replace( "{count}", orbString );

			sine.Speed = 6f;

			Alpha = 0f;
			SetupInterpolators();

			// The integer value of OrbValue is the orb count used for both arrays, the Update loop
			// and the stagger timing.
			orbRenderDataRendered = new Vector3D[ this.orbValue ];
			orbRenderDataUpdated = new Vector3D[ this.orbValue ];

			finalTargetPos = new Vector2D( 30f, 30f );

			ZPosition = -9999987.0f;
			isRenderedAlways = true;
			isUpdatedAlways = true;
			RenderMoment = RenderMoment.OnTop;
		}

		public override void Update( float deltaTime, float realDeltaTime )
		{
			// Losing the player starts a fade that does not reverse: masterAlpha drops by 5 per
			// second, reaches 0 after 0.2 s and then goes negative, which the > 0 checks in Draw
			// treat as hidden.
			if( gameController.playerCharacter == null || !gameController.playerCharacter.IsAlive )
			{
				fadeState = FadeState.FadingOut;
			}

			if( fadeState == FadeState.FadingOut )
			{
				masterAlpha -= deltaTime * 5f;
			}

			if( orbVisualEffectStarted )
			{
				// Orb i starts flying once orbVisualEffectInterp passes (i + 1) * effectSpeed, so
				// the last orb always starts near 1.26 s and lands about a second later. With 3
				// orbs the starts are 0.42, 0.84 and 1.26 s.
				float effectSpeed = 1.2566371f / orbValue;
				float effectFallOutBeginAt = 0.95f;

				// The target runs from 0 to 1 and passes through Math.Sin, so the counter alpha
				// peaks near sin(1) ≈ 0.84.
				orbCountHudAlpha = Matf.InterpolateTowardsValue( orbCountHudAlpha, (float)Math.Sin( orbCountHudAlphaTarget ), realDeltaTime, 5f );
				Vector3D[] swap = orbRenderDataRendered;
				orbRenderDataRendered = orbRenderDataUpdated;
				orbRenderDataUpdated = swap;

				orbAlphaGlobal = Matf.InterpolateTowardsValue( orbAlphaGlobal, 1f, realDeltaTime, 4f );

				GraphicsManager.Camera.WorldPointToHudProjectionCoordinates( orbStartPos );

				//Main orb point to collect
				Vector2D orbTargetPoint = GetOrbTargetPos().ToVector2D();

				//Update state
				orbVisualEffectInterp += realDeltaTime;
				for( int i = 0; i < orbValue; i++ )
				{
					float renderedZ = orbRenderDataRendered[ i ].Z;
					//Orbiting offset around parent
					Vector2D currentWorldToHud = orbStartPosScreenSpace + GetOrbOrbitingOffset( orbVisualEffectInterp, 6.2831855f * i / orbValue );

					float interpolated = Matf.ClampToZeroOneRange( orbVisualEffectInterp - ( i + 1 ) * effectSpeed );
					// Alpha stays at 1 until 95% of the flight, then falls linearly to 0; at 0.975
					// it is 1 - 0.025 * 20 = 0.5.
					float nextAlpha = interpolated > effectFallOutBeginAt ? 1f - ( ( interpolated - effectFallOutBeginAt ) * ( 1f / ( 1f - effectFallOutBeginAt ) ) ) : 1f;
					nextAlpha *= orbAlphaGlobal;

					float cutoffOfAlpha = 0.03f;
					// An orb lands on the frame its alpha drops below 0.03 after being above that
					// value the frame before. So each orb plays the sound and raises the counter
					// once, and every later sound is 0.02 quieter.
					if( nextAlpha < cutoffOfAlpha && renderedZ > cutoffOfAlpha )
					{
						var sound = SoundManager.PlaySound( sndIncreaseOrbcount );
						sound.Volume -= orbsEnteredCounter * 0.02f;
						orbsEnteredCounter++;
						orbCountBeforeCollecting++;
					}

					orbRenderDataUpdated[ i ] = Matf.CosineInterpolate( currentWorldToHud, orbTargetPoint, interpolated ).ToVector3D( nextAlpha );
				}

				// Removal is reached only after StartHudOrbCollectEffect has run, once the counter
				// alpha has faded back to 0.01 or less after its stay time.
				if( orbVisualEffectInterp > 0.3f && orbCountHudAlpha <= 0.01f )
				{
					Remove();
				}
			}

			sine.AddToSeed( realDeltaTime );
		}

		public override void Draw()
		{
			if( ProfileManager.CurrentProfile.RecordingModeEnabled )
				return;

			ColorF renderColor = ColorF.White;
			float scale = 0.6f;

			// The HUD-wide alpha times the death fade scales every element, and the message text
			// is further capped at 0.4 of Alpha.
			float alphaMultiplier = gameController.GameplayHudAlpha * masterAlpha;
			renderColor.A = 0.4f * Alpha * alphaMultiplier;
			font.SetCorrection( false );

			if( renderColor.A > 0f )
			{
				Vector3D textRenderPos = new Vector3D(
					TE.Globals.RenderWindow.ProjectionSize.X * 0.5f + textOffset.X,
					TE.Globals.RenderWindow.ProjectionSize.Y * 0.5f + textOffset.Y, 0f );

				TextBgRenderHelper.RenderBgForText( font, strCollected, TextAlignment.Center, textRenderPos, new Vector2D( scale, scale ), 0f, renderColor.A );

				font.DrawString( strCollected,
				textRenderPos.X, textRenderPos.Y, 0f, renderColor, scale, scale, 0f, TextAlignment.Center );

				if( drawConsoleUsableIndicator )
				{
					textRenderPos.Y += 25;
					TextBgRenderHelper.RenderBgForText( font, (string)strConsoleIsUsable, TextAlignment.Center, textRenderPos, new Vector2D( scale, scale ), 0f, renderColor.A );
					font.DrawString( (string)strConsoleIsUsable,
					textRenderPos.X, textRenderPos.Y, 0f, renderColor, scale, scale, 0f, TextAlignment.Center );
				}
			}

		//Draw orbitting orbs
			{
				scale = GetOrbScale();
				var renderPos = GetOrbTargetPos();

				var point = orbCountHudAlpha * alphaMultiplier;
				if( point > 0f )
				{
					renderColor = ColorF.White;
					renderColor.A = point;
					texOrb.Draw( renderPos.X, renderPos.Y, 0f, 0f, scale, scale, renderColor, BlendingMode.Additive );

					float offset = 75;
					float offset2 = 62;
					renderColor = GameGlobals.COLORF_ORB;
					renderColor.A = point;
					renderPos = new( GetEdgeSeparator() + offset, GetEdgeSeparator() + 30, 0 );
					string orbCountInString = ValueTypeStringConverter.ToStringInvariant( orbCountBeforeCollecting );

					TextBgRenderHelper.RenderBgForText( Program.Assets.fontDefault, orbCountInString, TextAlignment.Left, renderPos - new Vector2D( offset2, 10 ), new( scale * 3.1f, scale * 1.7f ), 0f, renderColor.A * 0.15f );
					Program.Assets.fontDefault.DrawString( orbCountInString, renderPos.X, renderPos.Y, 0, renderColor, scale, scale, 0f, TextAlignment.Left, BlendingMode.Additive );
				}
			}

		//Draw transient orbs
			{
				float point = orbAlphaGlobal * alphaMultiplier;
				if( point > 0f )
				{
					for( int i = 0; i < orbValue; i++ )
					{
						Vector3D renderPos = orbRenderDataRendered[ i ];
						// Z sets both each orb's alpha and its scale, up to 0.3. The RGB is
						// whatever renderColor last held: the orb colour when the counter was
						// drawn this frame, white otherwise.
						renderColor.A = renderPos.Z * point;

						scale = 0.3f * renderPos.Z;

						texOrb.Draw( renderPos.X, renderPos.Y, 0f, 0f, scale, scale, renderColor, BlendingMode.Additive );
					}
				}
			}
		}

		public void StartHudOrbCollectEffect( Vector3D orbPos )
		{
			// The counter target rises from 0 to 1 over 0.5 s, holds for GetOrbCountStayTime, then
			// falls from 1 to 0 over 0.5 s. Update eases orbCountHudAlpha toward it.
			SceneManager.CurrentScene.InterpolatorManager.Create( 0f, 1, 0.5f, false, ( i ) =>
			{
				orbCountHudAlphaTarget = i.Value;
			}, ( i ) =>
			{
				var orbCountStayTime = GetOrbCountStayTime();
				SceneManager.CurrentScene.DelayManager.Create( orbCountStayTime, false, d =>
				{
					SceneManager.CurrentScene.InterpolatorManager.Create( 1f, 0, 0.5f, false, ( i ) =>
					{
						orbCountHudAlphaTarget = i.Value;
					}, ( i ) =>
					{
						orbCountHudAlphaTarget = 0;
					}, InterpolatorScales.Cosine );

				} );

			}, InterpolatorScales.DoubleCosine );

			orbStartPos = orbPos;

			// The pickup point is projected once here, so the orbs circle a fixed screen point
			// even if the camera moves.
			Vector2D screenPosition = GraphicsManager.Camera.WorldPointToHudProjectionCoordinates( orbPos );
			orbStartPosScreenSpace = screenPosition;

			orbVisualEffectStarted = true;
		}

		void SetupInterpolators()
		{
			// A 4.5 s chain. First, 0 to 1 over 1 s, with Alpha reaching full at the halfway point
			// and the text offset sliding from 150 to 250. Then Alpha goes from 1 to 0.6 over 2.5
			// s and from 0.6 to 0 over 1 s.
			SceneManager.CurrentScene.InterpolatorManager.Create( 0f, 1f, 1f, false, ( i ) =>
			{
				Alpha = Math.Min( 1f, i.Value * 2f );
				textOffset.Y = offsetY + offset2Y * i.Value;
			}, ( i ) =>
			{
				textOffset.Y = offsetY + offset2Y;

				SceneManager.CurrentScene.InterpolatorManager.Create( 1f, 0.6f, 2.5f, false, ( i ) =>
				{
					Alpha = i.Value;
				}, ( i ) =>
				{
					SceneManager.CurrentScene.InterpolatorManager.Create( 0.6f, 0f, 1.0f, false, ( i ) =>
					{
						Alpha = i.Value;
					}, ( i ) =>
					{
						Alpha = 0f;

					}, InterpolatorScales.Cosine );

				} );
			}, InterpolatorScales.Cosine );
		}

		float GetOrbCountStayTime()
		{
			// For one orb this gives 3.03 s; for nine, 3.27 s.
			float orbCountStayTime = 3.0f + orbValue * 0.03f;
			return orbCountStayTime;
		}

		/// <summary>
		/// True when any reached room holds a CounterGeneralConsole whose OrbsNeeded the current
		/// total meets and whose Info is null or uses progress-based visibility. A console already
		/// usable before this pickup also counts.
		/// </summary>
		static bool IsNewConsoleUsable()
		{
			Profile profile = ProfileManager.CurrentProfile;
			int OrbsCollected = profile.OrbsCollected;
			foreach( var room in WorldManager.GetMapDrawList() )
			{
				if( !profile.IsLevelReached( room.RoomKey ) )
					continue;

				foreach( var item in room.RenderableObjects )
				{
					if( item is CounterGeneralConsole console )
					{
						if( OrbsCollected >= console.OrbsNeeded )
						{
							if( console.Info is null || console.Info.ProgressBasedVisibility )
								return true;
						}
					}
				}
			}
			return false;
		}

		static float GetOrbScale()
		{
			return 0.65f;
		}

		static Vector3D GetOrbTargetPos()
		{
			float pos = GetEdgeSeparator();
			// Edge gap plus half the scaled texture size: for a 64-unit texture, 30 + 64 * 0.5 *
			// 0.65 = 50.8 on each axis.
			return new Vector3D( pos, pos, 0 ) + ( texOrb.Size * 0.5f * GetOrbScale() );
		}

		static float GetEdgeSeparator()
		{
			return 30;
		}

		static Vector2D GetOrbOrbitingOffset( float interp, float angleAddition )
		{
			// The radius eases from 0 to 30 while interp goes from 0 to 1, then stays at 30. The
			// angle turns a full circle per unit of interp, plus the per-orb offset.
			return new Vector2D( Matf.CosineInterpolate( 0f, 30f, Matf.ClampToZeroOneRange( interp ) ), 0 ).Rotated( interp * 6.2831855f + angleAddition );
		}
	}

}
