/*
 * Shows an in-world screen that fades in while the living player is within
 * ProximitySwitchingRadius. It displays a minimap and a localized prompt naming the key bound to
 * showing the map quickly. Update moves masterAlpha toward its target, copies player position, map
 * angle and room from the PDA HUD, and projects the screen's corners into a normalized scissor
 * rectangle. Draw renders the map inside that rectangle and the prompt at a fixed offset, reading
 * the controller that Init stores. Init also compiles the optional scripts, creates the point
 * light whose intensity follows masterAlpha, and spawns two fog particles. The prompt is rebuilt
 * whenever input bindings change.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using AdvanceMath;
using TE;
using TE.Animations;
using TE.Geometrics;
using TE.Graphics;
using TE.SoundSystem;
using TE.Scripting;
#endregion

#region The Swapper
namespace TheSwapper
{
	[Editable("MapScreen", Info = "Used to display stuff to the player."
		, EditorImageName = "terminal", Group = "Dynamic:Information")]
	[System.Reflection.Obfuscation(Feature = "properties renaming")]
	public class MapScreen : NormalMappedProp, IInitializable, IProgressChangeListener, IDontFlipXOnEditor
	{
		TE.Light light;
		string text;
		float deltatime;

		GameControllerSingleplayer gameController;
		OBRect2D collisionBoundingShape;

		float masterAlpha;
		AdvanceMath.Vector3D worldPos;
		AdvanceMath.Vector3D playerPos;
		float mapAngle;
		int currentRoomId;
		AdvanceMath.Vector2D percentMin;
		AdvanceMath.Vector2D percentMax;
				
		#region Properties
		/// <summary>
		/// Edits the level-start script text through SetContentOnLevelStartScriptSrc. The attribute
		/// marks this string form as not serialized.
		/// </summary>
		[Editable("SetContentOnLevelStartScriptSourceCode", IsNotSerialized = true)]
		[Category("Terminal"), Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
		public string SetContentOnLevelStartSourceCode
		{
			get { return SetContentOnLevelStartScriptSrc.Text; }
			set { SetContentOnLevelStartScriptSrc.Text = value; }
		}

		[Category("Terminal"), Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
		[Editable("SetContentOnProgressChangeScriptSourceCode", IsNotSerialized = true)]
		public string SetContentOnProgressChangeSourceCode
		{
			get { return SetContentOnProgressChangeScriptSrc.Text; }
			set { SetContentOnProgressChangeScriptSrc.Text = value; }
		}

		[Category("Terminal")]
		[Editable("ProximityRadius", DefaultValue = 500f)]
		public float ProximitySwitchingRadius { get; set; }

		ScriptInstance setContentOnLevelStartScript;

		[Editable("LevelStartScriptSrc")]
		[Browsable(false)]
		public ScriptSourceCode SetContentOnLevelStartScriptSrc { get; set; }

		ScriptInstance setContentOnProgressChangeScript;

		[Editable("ProgressScriptSrc")]
		[Browsable(false)]
		public ScriptSourceCode SetContentOnProgressChangeScriptSrc { get; set; }
		#endregion

		static readonly ITexture texObjective = GraphicsManager.GetTexture("map_objectiveicon");
		static readonly ITexture texObjectiveCompleted = GraphicsManager.GetTexture("map_objectiveicon_completed");
		
		
		static readonly ITexture texLightRing = GraphicsManager.GetTexture("map_light_ring");
		static readonly ITextStyle font = TextManager.GetTextStyle("GeosansLight");


		public MapScreen() : base(GraphicsManager.GetShaderTexture("terminal"), EntityGeometryPreBatchingType.Disabled)
		{
			// Remove unsubscribes this handler from the event, pairing with the subscription made
			// here.
			InputManager.OnInputBindingsChanged_event += OnInputBindingsChanged;
			const float SCALE = 1.4f;
			XScale = SCALE;
			YScale = SCALE;
			
			// The scale is copied into the shader texture after XScale and YScale are set, so both
			// use 1.4.
			ShaderTextureObj.Scale = Scale;


			SetContentOnLevelStartScriptSrc = new ScriptSourceCode();
			SetContentOnProgressChangeScriptSrc = new ScriptSourceCode();

			ProximitySwitchingRadius = 500;

			// Field initializers run before this body, so X and Y of the initial (-150, -121.5,
			// -2) become -155 and -100 while Z stays -2.
			cornerOffset.X = -155;
			cornerOffset.Y = -100;

			RenderMoment = RenderMoment.NotEditor;

			// Builds the prompt right away so text exists before any binding change.
			OnInputBindingsChanged();

		}

		AdvanceMath.Vector3D cornerOffset = new Vector3D(-150, -121.5f, -2);

		public override void Update(float deltaTime, float realDeltaTime)
		{
			// Until Init sets the controller, alpha and map data keep their default values.
			if (gameController != null)
			{
				if (gameController.playerCharacter != null
					&& gameController.playerCharacter.IsAlive)
				{
					var visible = false;
					var playerEntity = gameController.GetPlayerEntity();
					if (playerEntity != null)
					{
						// Distance is taken in the XY plane only, so depth does not count toward
						// the radius.
						var distFromPlayerVect = (playerEntity.Position - Position).ToVector2D();
						var dist = distFromPlayerVect.Magnitude;
						if (dist < ProximitySwitchingRadius)
						{
							visible = true;
						}
					}


					if (visible)
					{
						// Different rate arguments are passed to InterpolateTowardsValue: 4 toward
						// 0.8 when near, 9 toward 0 when far, and 16 toward 0 when the player is
						// dead or missing.
						masterAlpha = Matf.InterpolateTowardsValue(masterAlpha, 0.8f, deltaTime, 4);
					}
					else
					{
						masterAlpha = Matf.InterpolateTowardsValue(masterAlpha, 0, deltaTime, 9);
					}
				}
				else
				{
					masterAlpha = Matf.InterpolateTowardsValue(masterAlpha, 0, deltaTime, 16);
				}

				if (gameController.pdaHud != null)
				{
					playerPos = gameController.pdaHud.PlayerPosOnMap;
					mapAngle = gameController.pdaHud.MapAngle;
					currentRoomId = gameController.pdaHud.PlayerRoomIdOnMap;

					// Mid is the projected center. With cornerOffset (-155, -100) and scale 1.4,
					// the left point is offset by (217, 200) and the down point by (217, 120).
					Vector2D mid = TE.GraphicsManager.Camera.WorldPointToRelativeScreenCoordinates(Position);
					Vector2D left = TE.GraphicsManager.Camera.WorldPointToRelativeScreenCoordinates(Position + new Vector2D(-cornerOffset.X * XScale, -cornerOffset.Y * YScale + 60));
					Vector2D down = TE.GraphicsManager.Camera.WorldPointToRelativeScreenCoordinates(Position + new Vector2D(-cornerOffset.X * XScale, -cornerOffset.Y * YScale - 20));

					Vector2D sub = left - mid;
					Vector2D sub2 = down - mid;
					sub *= 0.5f;
					sub2 *= 0.5f;

					// Halving and adding 0.5 maps relative coordinates from -1..1 to 0..1, so a
					// center at 0 becomes 0.5. The corner deltas are halved to match.
					mid *= 0.5f;
					mid += new Vector2D(0.5f, 0.5f);
					percentMin.X = mid.X - sub.X;
					percentMin.Y = mid.Y - sub.Y;
					percentMax.X = mid.X + sub2.X;
					percentMax.Y = mid.Y + sub2.Y;

					worldPos = Position;
					// The map is shifted 3 units in Z, the same shift the prompt text gets in
					// Draw.
					worldPos.Z -= 3;

				}
			}

			if (light != null)
				light.Intensity = masterAlpha;

			// Draw takes no time argument, so the real delta is kept here for the map renderer.
			deltatime = realDeltaTime; 
			base.Update(deltaTime, realDeltaTime);

		}

		public override void Draw()
		{
			// Nothing is drawn in the shadow pass or while nearly transparent.
			if (GraphicsManager.RenderingMode == RenderMode.Shadow || masterAlpha < 0.01f)
				return;

			var color = ColorF.DodgerBlue;

			// The map is drawn only when StartGravity's squared magnitude exceeds 0.01; otherwise
			// only the prompt is drawn.
			if (this.gameController.StartGravity.MagnitudeSq > 0.01)
			{
				GraphicsManager.Core.SetAndEnableScissorTest(percentMin, percentMax);

				float renderMapMasterAlpha = masterAlpha;
				var objectTypeToRender = (MapRenderableObjectType)int.MaxValue;
				{
					// The player position is rotated by mapAngle, while the map itself is passed
					// -mapAngle.
					playerPos.RotateZ(mapAngle);
					var extraPostMapRenderData = new MapRenderableObjectRenderData()
					{
						playerIndicatorScale = 2,
                        deltaTime = deltatime,
					};
					MapRenderer.RenderMap(color, color, renderMapMasterAlpha, masterAlpha, playerPos, worldPos - playerPos, currentRoomId, -mapAngle, objectTypeToRender, 0.0f, null, false, extraPostMapRenderData);
					// Disabling the scissor right away keeps the prompt and the base draw from
					// being clipped.
					GraphicsManager.Core.DisableScissorTest();
				}
			}
			// The alpha is set after the map call, so the map gets its alpha through parameters
			// and the text through this color.
			color.A = masterAlpha;
			const float SCALE = 1.1f;

			var pos = Position;
			pos.Y += -cornerOffset.Y * YScale - 11;
			pos.Z -= 3;
			font.SetCorrection(true);
			font.DrawString(text, pos.X, pos.Y, pos.Z, color,
				SCALE, SCALE, 0, TextAlignment.Centered, BlendingMode.Additive);

			base.Draw();
		}

		public override void Remove()
		{
			InputManager.OnInputBindingsChanged_event -= OnInputBindingsChanged;
			if (light != null)
			{
				light.Remove();
			}
			base.Remove();
		}

		void OnInputBindingsChanged()
		{
			text = TranslationManager.Get("map_press").Replace("{key}", InputManager.ConvertBindedInputToStringShort(Program.Assets.keyQuickShowHideMap)); 
		}

		public void Init(GameControllerBase gameControllerThatInitializes)
		{
			gameController = (GameControllerSingleplayer)gameControllerThatInitializes;

			if (!String.IsNullOrEmpty(SetContentOnLevelStartSourceCode))
			{
				setContentOnLevelStartScript = ScriptInstance.TryCreateScript(SetContentOnLevelStartSourceCode);
			}
			
			if (!String.IsNullOrEmpty(SetContentOnProgressChangeSourceCode))
			{
				setContentOnProgressChangeScript = ScriptInstance.TryCreateScript(SetContentOnProgressChangeSourceCode);
			}

			float width = 380;
			float height = 360;

			// Builds a 380 by 360 box at the entity's X and Y, with its origin at half the size
			// and rotated by ZAngle.
			collisionBoundingShape = new OBRect2D(XPosition, YPosition, width, height, width/2, height/2, 0, ZAngle);


				float lightradius = 600;
				float lightfallOff = 1f;
				ColorF lightcolor = ColorF.DodgerBlue;
				// The light is offset by -ZPosition in depth from the entity's position.
				var lightOffset = new Vector3D(0,0,-ZPosition); //some offset

				this.light = new TE.LightPoint(Position + lightOffset, lightradius, lightcolor, lightfallOff);
				this.light.WavingSpeed = 4;
				this.light.WavingAmplitude = 0.05f;
				light.affectsGetColorCalculations = false;
				light.FogIlluminationIntensity = 0.25f;
				light.HasSpecular = false;
				this.light.CastsShadows = false;

			// Spawns two fog particles at scale 6, placed 100 units to each side along the rotated
			// X axis and 5 units toward negative Z. Neither particle is kept in a field.
			float sc = 6;
			Vector3D offset = new Vector3D(-100, 0, -5);
			offset.RotateZ(TE.Matf.ToRadians(ZAngle));
			FogDustParticle particle = new FogDustParticle();
			particle.Position = Position + offset;
			particle.XScale = sc;
			particle.YScale = sc;
			
			offset = new Vector3D(100, 0, -5);
			offset.RotateZ(TE.Matf.ToRadians(ZAngle));
			particle = new FogDustParticle();
			particle.Position = Position + offset;
			particle.XScale = sc;
			particle.YScale = sc;
		}

		public void OnFlipXScale() 
		{
		}

		public bool IsXPosFlipped
		{
			get
			{
				// Always reports true. OnFlipXScale is empty, so editor flips leave the screen
				// unchanged.
				return true;
			}
		}

		public void OnProgressChanged(ProgressKeyEvent changeEvent)
		{

		}

		
	}
}
#endregion
