/*
 * Implements a console the player unlocks by collecting enough orbs and then activates with the
 * interact key. Init checks the profile for the console's progress key and either restores the
 * finished state by running its scripts, or builds the collision rectangle, the interact script
 * and three waving lights. While live, Update chooses which indicators to show from proximity and
 * orb count, and an interact press calls OnInteract. OnInteract fires scripts and triggables, can
 * remove clones, and removes the lights. The next Update stores the spawn point and progress key,
 * saves, and tears down the indicators once. DrawOnMap and Description show the orb requirement on
 * the map.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing.Design;
using AdvanceMath;
using TE;
using System.Reflection;

namespace TheSwapper
{
	[Editable("CounterGeneralConsole", Info="Used to control lights and shit.", EditorImageName="light_console", Group="Dynamic:Progress")]
	[Obfuscation(Feature="properties renaming")]
	public class CounterGeneralConsole : NormalMappedProp, IInitializable, ITrigger, IMapRenderableObject, IDontFlipXOnEditor
	{
		/// <summary>
		/// Default prefix for indicator text keys, which are built as prefix plus "_press",
		/// "_needsorb" or "_needsorbs".
		/// </summary>
		private const string STR_TRANSLATION_KEY_PREFIX_DEFAULT = "countergeneralconsole";

		private GameControllerBaseImpl gameController;
		/// <summary>
		/// Set either by OnInteract or by Init when the progress key is already recorded. Once set,
		/// Update never runs its live branch again.
		/// </summary>
		private bool isInteracted;
		/// <summary>
		/// Makes the save-and-teardown branch of Update run at most once. Init sets it as well, so
		/// a console restored as done skips that branch entirely.
		/// </summary>
		private bool hasFinishedInteraction;
		/// <summary>
		/// Built only in Init's not-yet-interacted branch. Update reads it only while isInteracted
		/// is false, which is the same case.
		/// </summary>
		private OBRect2D collisionBoundingShape;
		/// <summary>
		/// Screen-space prompt. It is nulled only after its fade-out reaches zero alpha, so coming
		/// back during a fade reuses it and fades it back in.
		/// </summary>
		private UseIndicator indicator;
		/// <summary>
		/// In-world indicators: the count one shows while the player is away, the key one when the
		/// player is near with enough orbs, and the restricted one when near without enough.
		/// </summary>
		private UseIndicatorInWorld indicatorInWorldCount;
		private UseIndicatorInWorld indicatorInWorldKey;
		private UseIndicatorInWorld indicatorInWorldAccessRestricted;
		/// <summary>
		/// Lights exist only when Init took the live branch. Remove null-checks them for that
		/// reason.
		/// </summary>
		private Light light1;
		private Light light2;
		private Light light3;
		private int orbsNeededPrev;
		private ScriptInstance onInteractScript;
		private ScriptInstance onProgressKeyExistsScript;
		private static readonly ITexture texObjective = GraphicsManager.GetTexture("map_consoleicon");
		private static readonly TranslatedString strMapDescription = TranslationManager.GetWrapped("map_countergeneralconsole");
		private static readonly TranslatedString strMapDescriptionUsable = TranslationManager.GetWrapped("map_countergeneralconsole_usable");
		/// <summary>
		/// Indicator offset from the console position, rotated by the console's ZAngle before use.
		/// </summary>
		private static readonly Vector2D indicatorOffsetS = new Vector2D(5.0f, -98.0f);
		/// <summary>
		/// Captured at construction from input 0 and read every frame for the interact key.
		/// </summary>
		private readonly KeyboardState keyboard = InputManager.GetInput(0).KeyboardState;

		/// <summary>
		/// Script sources are created so the text wrapper properties never hit null. The map info
		/// marks the console as a Teleport-type object with a Magnet. Init sets the 1.4 scale
		/// again.
		/// </summary>
		public CounterGeneralConsole()
			: base(GraphicsManager.GetShaderTexture("light_console"), EntityGeometryPreBatchingType.BackgroundBatch1)
		{
			XScale = 1.4f;
			YScale = 1.4f;

			ShaderTextureObj.Scale = Scale;
			this.KillsClonesWhenInteracted = true;
			this.OnInteractScriptSrc = new ScriptSourceCode();
			this.OnProgressKeyExistsScriptSrc = new ScriptSourceCode();
			this.OnInteractedScriptSrc = new ScriptSourceCode();
			this.TranslationKeyPrefix = STR_TRANSLATION_KEY_PREFIX_DEFAULT;
			this.Info = new MapRenderableObjectInfo();
			this.Info.MapRenderableObjectType = MapRenderableObjectType.Teleport;
			this.Info.Magnet = new Magnet();
			if (Globals.inEditor)
			{
				EditorCustomBehaviour = new EditorCustomBehaviour();
				EditorCustomBehaviour.CantBeScaled = true;
			}
		}
		
		[Editable("KillsClonesWhenInteracted", DefaultValue=true)]
		[Category("Console")]
		public bool KillsClonesWhenInteracted { get; set; }

		[Description("The number of orbs needed to interact with this console.")]
		[Category("Console")]
		[Editable("OrbsNeeded")]
		public int OrbsNeeded { get; set; }

		[Description("The key that is added to save file when this LightConsole is interacted by the player.")]
		[Editable("ProgressKey", DefaultValue="")]
		[Category("Console")]
		public string ProgressKey { get; set; }

		[Category("Console")]
		[Editable("LightColor", DefaultValue=LightColorValue.DodgerBlue)]
		[Description("The console's screen's color. Should be the same as the color of the light affected by the console")]
		public LightColorValue LightColor { get; set; }
		
		[Editable("TranslationKeyPrefix", DefaultValue=STR_TRANSLATION_KEY_PREFIX_DEFAULT)]
		[Category("Console")]
		[Description("The prefix that is used in keys in string translation lookup.")]
		public string TranslationKeyPrefix { get; set; }

		[Category("Console")]
		[Editable("DontSaveProgressWhenInteracted", DefaultValue=false)]
		public bool DontSaveProgressWhenInteracted { get; set; }

		[Category("Map")]
		[Editable("IsNotAvailableOnMap", DefaultValue=false)]
		public bool IsNotAvailableOnMap
		{
			get { return this.Info.IsNotAvailableOnMap; }
			set { this.Info.IsNotAvailableOnMap = value; }
		}

		[Category("Console")]
		[Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
		[Description("Called when the player interacts with the console.")]
		[Editable("OnInteractScriptSourceCode", IsNotSerialized=true)]
		public string OnInteractScriptSourceCode
		{
			get { return this.OnInteractScriptSrc.Text; }
			set { this.OnInteractScriptSrc.Text = value; }
		}

		[Editable("OnInteractedScriptSourceCode", IsNotSerialized=true)]
		[Description("Called in the start of a scene when the console has been interacted before.")]
		[Category("Console")]
		[Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
		public string OnInteractedScriptSourceCode
		{
			get { return this.OnInteractedScriptSrc.Text; }
			set { this.OnInteractedScriptSrc.Text = value; }
		}

		[Editable("OnProgressKeyExistsScriptSourceCode", IsNotSerialized=true)]
		[Category("Console")]
		[Description("Called in the start of a room when the console has been interacted before or when the player interacts with the console, after OnInteracted -script has been called.")]
		[Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
		public string OnProgressKeyExistsScriptSourceCode
		{
			get { return this.OnProgressKeyExistsScriptSrc.Text; }
			set { this.OnProgressKeyExistsScriptSrc.Text = value; }
		}

		[Browsable(false)]
		[Editable("OnInteractScriptScriptSrc")]
		public ScriptSourceCode OnInteractScriptSrc { get; set; }

		[Browsable(false)]
		[Editable("OnInteractedScriptScriptSrc")]
		public ScriptSourceCode OnInteractedScriptSrc { get; set; }
		
		[Browsable(false)]
		[Editable("OnProgressKeyExistsScriptSrc")]
		public ScriptSourceCode OnProgressKeyExistsScriptSrc { get; set; }

		private readonly List<ITriggable> triggables = new List<ITriggable>();
		private readonly List<ITriggable> triggablesInverted = new List<ITriggable>();

		#region Component Implementations

		public override void Update(float deltaTime, float realDeltaTime)
		{
			// The live branch needs Init to have run (gameController set), an alive player, and no
			// interaction yet.
			if (!this.isInteracted
				&& this.gameController != null
				&& this.gameController.playerCharacter != null
				&& this.gameController.playerCharacter.IsAlive)
			{
				int orbsCollected = ProfileManager.CurrentProfile.OrbsCollected;
				// Created once. Its mode is chosen only at creation, e.g. OrbsNeeded 3 with 3
				// collected gives TextOk, and later orb changes do not update it.
				if (this.indicatorInWorldCount == null)
				{
					this.indicatorInWorldCount = new UseIndicatorInWorld(this.gameController);
					Vector2D indicatorOffset = CounterGeneralConsole.indicatorOffsetS;
					indicatorOffset.Rotate(-Matf.ToRadians(this.ZAngle));
					this.indicatorInWorldCount.Position = this.Position + indicatorOffset;
					this.indicatorInWorldCount.ZPosition -= 2.0f;
					this.indicatorInWorldCount.ZAngle = this.ZAngle;
					this.indicatorInWorldCount.SetText(OrbsNeeded.ToStringInvariant());

					if (orbsCollected >= OrbsNeeded)
					{
						this.indicatorInWorldCount.Mode = UseIndicatorMode.TextOk;
					}
					else
					{
						this.indicatorInWorldCount.Mode = UseIndicatorMode.TextDisabled;
					}
				}

				this.BoundingShape.ZPos = 0.0f;
				// The player counts as near only when safely on the ground and overlapping the
				// collision rectangle.
				if (this.gameController.playerCharacter.IsSafelyOnGround
					&& this.gameController.playerCharacter.CollidesWith(this.collisionBoundingShape))
				{
					if (orbsCollected >= OrbsNeeded)
					{
						if (this.indicator == null)
						{
							this.indicator = new UseIndicator(this.gameController, this.TranslationKeyPrefix + "_press");
						}
						else
						{
							this.indicator.FadeIn();
							this.indicator.SetText(this.TranslationKeyPrefix + "_press", 0);
						}

						if (this.indicatorInWorldKey == null)
						{
							this.indicatorInWorldKey = new UseIndicatorInWorld(this.gameController);
							Vector2D indicatorOffset2 = CounterGeneralConsole.indicatorOffsetS;
							indicatorOffset2.Rotate(-Matf.ToRadians(this.ZAngle));
							this.indicatorInWorldKey.Position = this.Position + indicatorOffset2;
							this.indicatorInWorldKey.ZPosition -= 2.0f;
						}
					}
					else
					{
						// Remaining orbs, e.g. 5 needed with 3 collected gives 2 and the plural
						// "_needsorbs" key; exactly 1 uses the singular key.
						int num = this.OrbsNeeded - ProfileManager.CurrentProfile.OrbsCollected;
						if (this.indicator == null)
						{
							if (num == 1)
							{
								this.indicator = new UseIndicator(this.gameController, this.TranslationKeyPrefix + "_needsorb", num);
							}
							else
							{
								this.indicator = new UseIndicator(this.gameController, this.TranslationKeyPrefix + "_needsorbs", num);
							}
						}
						else
						{
							if (num == 1)
							{
								this.indicator.SetText(this.TranslationKeyPrefix + "_needsorb", num);
							}
							else
							{
								this.indicator.SetText(this.TranslationKeyPrefix + "_needsorbs", num);
							}
							this.indicator.FadeIn();
						}

						if (this.indicatorInWorldAccessRestricted == null)
						{
							this.indicatorInWorldAccessRestricted = new UseIndicatorInWorld(this.gameController);
							Vector2D indicatorOffset2 = CounterGeneralConsole.indicatorOffsetS;
							indicatorOffset2.Rotate(-Matf.ToRadians(this.ZAngle));
							this.indicatorInWorldAccessRestricted.Position = this.Position + indicatorOffset2;
							this.indicatorInWorldAccessRestricted.ZPosition -= 2.0f;
							this.indicatorInWorldAccessRestricted.Mode = UseIndicatorMode.Disabled;
						}
					}

					// Once the key indicator exists it takes precedence and hides the restricted
					// one. It is never destroyed while the console is live.
					if (this.indicatorInWorldKey != null)
					{
						this.indicatorInWorldKey.FadeIn();
						if (this.indicatorInWorldAccessRestricted != null)
						{
							this.indicatorInWorldAccessRestricted.FadeOut();
						}
					}
					else if (this.indicatorInWorldAccessRestricted != null)
					{
						this.indicatorInWorldAccessRestricted.FadeIn();
					}

					if (this.indicatorInWorldCount != null)
					{
						this.indicatorInWorldCount.FadeOut();
					}
					// The orb count is checked again at the press. OnInteract has its own
					// isInteracted guard, so a repeated press cannot run it twice.
					if (this.keyboard.IsJustPressed(Program.Assets.KeyInteract) && ProfileManager.CurrentProfile.OrbsCollected >= this.OrbsNeeded)
					{
						OnInteract();
					}
				}
				else
				{
					if (this.indicator != null)
					{
						// Called every frame while away, until the alpha reaches zero and the
						// reference is dropped.
						this.indicator.FadeOutAndRemove();
						if (this.indicator.Alpha <= 0.0f)
						{
							this.indicator = null;
						}
					}
					if (this.indicatorInWorldCount != null)
					{
						this.indicatorInWorldCount.FadeIn();
					}
					if (this.indicatorInWorldKey != null)
					{
						this.indicatorInWorldKey.FadeOut();
					}
					if (this.indicatorInWorldAccessRestricted != null)
					{
						this.indicatorInWorldAccessRestricted.FadeOut();
					}
				}
				this.orbsNeededPrev = orbsCollected;
			}
			else if (!this.hasFinishedInteraction && this.isInteracted && this.gameController != null)
			{
				
				// Save savefile and other important data
				this.gameController.spawnInfo.IsCharacterGravityFlipped = this.gameController.playerCharacter.IsFlippedAroundXAxis;
				// Runs on the first Update after OnInteract. The spawn point becomes the console
				// position and keeps the player's gravity flip, so a respawn starts here.
				this.gameController.spawnInfo.SpawnPositionX = this.XPosition;
				this.gameController.spawnInfo.SpawnPositionY = this.YPosition;
				this.gameController.spawnInfo.UseSpawnPosition = true;
				
				ProfileManager.CurrentProfile.SetCurrentPlayerPosition(this.gameController.spawnInfo); 

				// To keep the console interacted -status saved when changing a room, we need to add interaction key (to be serialized to profile)
				if (!string.IsNullOrEmpty(this.ProgressKey))
				{
					// An empty ProgressKey records nothing, so this step does not restore the done
					// state in later rooms.
					ProfileManager.CurrentProfile.AddConsoleInteractionProgressKey(this.ProgressKey);
				}
				// Saving after setting both the spawn position and the key makes both persist
				// together.
				ProfileManager.CurrentProfile.SaveAll();

				// Remove the interacted UI indicator
				if (this.indicator != null)
				{
					this.indicator.FadeOutAndRemove();
					// Here references are dropped immediately, unlike the fade loop in the live
					// branch.
					this.indicator = null;
				}
				if (this.indicatorInWorldCount != null)
				{
					this.indicatorInWorldCount.FadeOutAndRemove();
					this.indicatorInWorldCount = null;
				}
				if (this.indicatorInWorldKey != null)
				{
					this.indicatorInWorldKey.FadeOutAndRemove();
					this.indicatorInWorldKey = null;
				}
				if (this.indicatorInWorldAccessRestricted != null)
				{
					this.indicatorInWorldAccessRestricted.FadeOutAndRemove();
					this.indicatorInWorldAccessRestricted = null;
				}
				this.hasFinishedInteraction = true;
			}
			// Runs on every path, whether live, finishing, or already done.
			base.Update(deltaTime, realDeltaTime);
		}

		/// <summary>
		/// Lights may be null because they are created only when Init found no recorded progress
		/// key.
		/// </summary>
		public override void Remove()
		{
			if (this.light1 != null)
			{
				this.light1.Remove();
			}
			if (this.light2 != null)
			{
				this.light2.Remove();
			}
			if (this.light3 != null)
			{
				this.light3.Remove();
			}
			base.Remove();
		}

		/// <summary>
		/// Order matters: the interact script runs before the progress-key script, then triggables
		/// receive true and inverted ones false, skipping removed ones. Every registered triggable
		/// must be an Entity, or the cast throws.
		/// </summary>
		private void OnInteract()
		{
			if (!this.isInteracted)
			{
				SoundManager.PlaySound(Program.Assets.sndBeepInteractionGo, this.position);
				if (this.onInteractScript != null)
				{
					this.onInteractScript.Execute();
				}
				if (this.onProgressKeyExistsScript != null)
				{
					this.onProgressKeyExistsScript.Execute();
				}

				int triggablesCount = this.triggables.Count;
				for (int t = 0; t < triggablesCount; t++)
				{
					if (!((Entity)this.triggables[t]).IsRemoved)
					{
						this.triggables[t].OnTriggerTrue();
					}
				}

				int triggablesInvertedCount = this.triggablesInverted.Count;
				for (int t = 0; t < triggablesInvertedCount; t++)
				{
					if (!((Entity)this.triggablesInverted[t]).IsRemoved)
					{
						this.triggablesInverted[t].OnTriggerFalse();
					}
				}
				if (this.KillsClonesWhenInteracted)
				{
					List<ICharacterControllable> characters = this.gameController.CharacterEntities;
					// Walks backwards so that, if removing a clone shrinks the list, the remaining
					// indices stay valid.
					for (int i = characters.Count - 1; i > -1; i--)
					{
						ICharacterControllable chara = characters[i];
						if (chara != null && chara.IsClone && chara.IsAlive)
						{
							chara.FadeOutAndRemove();
						}
					}
				}
				// These are non-null here, because OnInteract is reached only from the live
				// Update, which requires Init's live branch.
				this.light1.Remove();
				this.light2.Remove();
				this.light3.Remove();
				this.isInteracted = true;
				// When enabled, records the console position, level name and progress key as test
				// data.
				if (PrivateConfig.TestDataCollectionEnabled)
				{
					new TestDataPosition(position.ToVector2D(), ScriptFunctions.GameController.CurrentLevelName, this.ProgressKey, TestDataPositionType.CounterGeneralConsole); 
				}
			}
		}

		/// <summary>
		/// The scale is re-applied here. The progress-key script is compiled in both branches
		/// because it runs both at room start and on interaction. TryCreateScript may return null,
		/// so each use is checked.
		/// </summary>
		public void Init(GameControllerBase gameControllerThatInitializes)
		{
			this.gameController = (GameControllerBaseImpl) gameControllerThatInitializes;

			XScale = 1.4f;
			YScale = 1.4f;
			ShaderTextureObj.Scale = Scale;

			this.onProgressKeyExistsScript = ScriptInstance.TryCreateScript(this.OnProgressKeyExistsScriptSourceCode);
			// Restored as done: both flags are set so Update skips both branches, and no lights or
			// collision shape are created.
			if (ProfileManager.CurrentProfile.IsConsoleInteractionProgressKeyAvailable(this.ProgressKey))
			{
				this.isInteracted = true;
				this.hasFinishedInteraction = true;

				// The interacted script is created, run once and not kept.
				ScriptInstance interactedScript = ScriptInstance.TryCreateScript(this.OnInteractedScriptSourceCode);
				if (interactedScript != null)
				{
					interactedScript.Execute();
				}
				if (this.onProgressKeyExistsScript != null)
				{
					this.onProgressKeyExistsScript.Execute();
				}
			}
			else
			{
				this.onInteractScript = ScriptInstance.TryCreateScript(this.OnInteractScriptSourceCode);

				float w = 380.0f;
				float h = 360.0f;
				// A 380 by 360 rectangle whose origin is its centre, rotated by the console's
				// ZAngle.
				this.collisionBoundingShape = new OBRect2D(this.XPosition, this.YPosition, w, h, w * 0.5f, h * 0.5f, 0.0f, this.ZAngle);

				float orbLightRadius = 50.0f;
				float orbLightStrenth = 1.0f;
				ColorF orbLightsColor;
				// Only Red maps to red; DodgerBlue and any other value give DodgerBlue.
				switch (this.LightColor)
				{
					case LightColorValue.Red:
					{
						orbLightsColor = ColorF.Red;
						break;
					}
					case LightColorValue.DodgerBlue:
					default:
					{
						orbLightsColor = ColorF.DodgerBlue;
						break;
					}
				}

				// Offsets scale with the 1.4 scale, e.g. the first light sits 22.4 by -91 from the
				// position. Only the first light has a z offset of -50.
				Vector3D orbLightPosOffset1 = new Vector3D(+16.0f * Scale.X, -65.0f * Scale.Y, -50.0f);
				Vector3D orbLightPosOffset2 = new Vector3D(-13.0f * Scale.X, -56.0f * Scale.Y, 0.0f);
				Vector3D orbLightPosOffset3 = new Vector3D(-5.0f * Scale.X, -37.0f * Scale.Y, 0.0f);

				// Rotated by -ZAngle so the lights follow the console's rotation.
				orbLightPosOffset1.RotateZ(-this.ZAngle);
				orbLightPosOffset2.RotateZ(-this.ZAngle);
				orbLightPosOffset3.RotateZ(-this.ZAngle);

				this.light1 = new LightPoint(this.Position + orbLightPosOffset1, orbLightRadius, orbLightsColor, orbLightStrenth);
				this.light2 = new LightPoint(this.Position + orbLightPosOffset2, orbLightRadius, orbLightsColor, orbLightStrenth);
				this.light3 = new LightPoint(this.Position + orbLightPosOffset3, orbLightRadius, orbLightsColor, orbLightStrenth);

				// Different waving speeds keep the three lights from pulsing in step.
				this.light1.WavingSpeed = 2.0f;
				this.light2.WavingSpeed = 1.4f;
				this.light3.WavingSpeed = 1.0f;
				this.light1.WavingAmplitude = 0.3f;
				this.light2.WavingAmplitude = 0.3f;
				this.light3.WavingAmplitude = 0.3f;

				this.light1.affectsGetColorCalculations = false;
				this.light2.affectsGetColorCalculations = false;
				this.light3.affectsGetColorCalculations = false;

				this.light1.IlluminatesFog = false;
				this.light2.IlluminatesFog = false;
				this.light3.IlluminatesFog = false;
		
				// Only light1 has specular turned off.
				this.light1.HasSpecular = false;
			}
		}

		#endregion

		#region IMapRenderableObject Members
		[Browsable(false)]
		public Vector2D RenderPosOnMap { get; set; }

		public void DrawOnMap(ref MapRenderableObjectRenderData data)
		{
			// Availability depends only on orbs collected, not on whether the console was
			// interacted.
			bool isNotAvailable = ProfileManager.CurrentProfile.OrbsCollected < this.OrbsNeeded;

			float objMapAlpha = data.color.A;
			// Teleport-only rendering boosts available consoles fourfold before the clamp below,
			// e.g. alpha 0.2 becomes 0.8, then min(2.4, 1) gives 1.
			if (data.renderingTeleportsOnly)
			{
				if (!isNotAvailable)
				{
					objMapAlpha *= 4.0f;
				}
			}

			Vector2D renderPosOnMap = this.RenderPosOnMap;
			float factorSize = 0.3f * data.scaleMult;

			ColorF symbolColor = ColorF.White;
			symbolColor.A = Math.Min(objMapAlpha * 3.0f, 1.0f);

			ColorF ringColor = ColorF.BlueViolet;
			ringColor.A = symbolColor.A;

			ColorF textColor;
			if (isNotAvailable)
			{
				// Not available
				textColor = ColorF.Red;
			}
			else
			{
				// Available
				textColor = ColorF.DodgerBlue;
				// The edge arrow is drawn only for an available console.
				MapRenderer.DrawMapEdgeArrowIfNeeded(ref data, ref ringColor, ref renderPosOnMap);
			}
			textColor.A = symbolColor.A * 0.8f;

			CounterGeneralConsole.texObjective.Draw(
				renderPosOnMap.X,
				renderPosOnMap.Y,
				0.0f,
				data.mapSymbolAngle,
				factorSize,
				factorSize,
				symbolColor,
				BlendingMode.Additive);

			// An available console gets a light ring four times the base radius.
			int lightRingRadiusFactor = isNotAvailable ? 1 : 4;
			ringColor.A = data.lightRingAlpha;
			MapRenderer.DrawLightRing(ringColor, renderPosOnMap, data.lightRingRadius * lightRingRadiusFactor);

			factorSize = 0.6f;
			// The label offset is rotated by the map angle and the text is drawn at -mapAngle.
			renderPosOnMap += new Vector2D(-2.0f, -30.0f).Rotated(Matf.ToRadians(data.mapAngle));
			Program.Assets.fontDefault.DrawString(OrbsNeeded.ToStringInvariant(), renderPosOnMap.X, renderPosOnMap.Y, 0.0f, textColor, factorSize, factorSize, -data.mapAngle, TextAlignment.CenterLeft, BlendingMode.Additive);
		}

		[Browsable(false)]
		public string Description
		{
			get
			{
				// The unusable case appends progress, e.g. 2 of 5 collected gives "<description> -
				// 2 / 5 orbs".
				int orbsCollected = ProfileManager.CurrentProfile.OrbsCollected;

				if (orbsCollected >= this.OrbsNeeded)
				{
					return CounterGeneralConsole.strMapDescriptionUsable;
				}
				else
				{
					return CounterGeneralConsole.strMapDescription + " - " + ProfileManager.CurrentProfile.OrbsCollected + " / " + this.OrbsNeeded + " orbs";
				}

			}
		}

		[Browsable(false)]
		public MapRenderableObjectInfo Info { get; set; }

		[Browsable(false)]
		public bool ShouldBeVisibleOnMap
		{
			// Hidden on the map once the progress key is recorded in the profile.
			get { return !ProfileManager.CurrentProfile.IsConsoleInteractionProgressKeyAvailable(ProgressKey); }
		}

		public void OnFlipXScale()
		{
			// Do nothing
		}

		[Browsable(false)]
		public bool IsXPosFlipped
		{
			get { return true; }
		}

		#endregion

		#region ITrigger Members

		[Editable("TriggerGroupName")]
		public string TriggerGroupName { get; set;  }

		[Editable("InvertedTriggerGroupName")]
		public string InvertedTriggerGroupName { get; set; }

		/// <summary>
		/// Entities added here get OnTriggerTrue in OnInteract. Adding the same entity twice makes
		/// it fire twice.
		/// </summary>
		public void AddEntityToTrigger(ITriggable entity)
		{
			this.triggables.Add(entity);
		}

		/// <summary>
		/// Entities added here get OnTriggerFalse in OnInteract.
		/// </summary>
		public void AddEntityToInvertedTrigger(ITriggable entity)
		{
			this.triggablesInverted.Add(entity);
		}

		/// <summary>
		/// No setup is needed, since the lists are filled through the Add methods.
		/// </summary>
		public void InitTrigger()
		{
		}

		#endregion
	}
}
