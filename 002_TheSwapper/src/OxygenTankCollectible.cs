/*
 * Implements a one-time pickup that gives the player the oxygen tank and shows it on the map until
 * it is taken. Init removes the pickup at once if this type's progress key is already held.
 * Otherwise Init stores the game controller and creates a waving blue light. Update checks each
 * frame for contact with a living player. OnCollect then records the key, shows a HUD message,
 * plays a sound, animates the light, shrinks and removes the entity, and saves the player's
 * position as the spawn point. Init must run first, because collecting needs the controller and
 * the light.
 */
using AdvanceMath;
using System;
using TheSwapper;
using System.Reflection;
using System.ComponentModel;
using TE;
using TE.Graphics;
using TE.MathLib;
using TE.ContentPipeline;
using TE.Animations;

namespace TheSwapper
{
	#region [ OxygenTankCollectible ]
	
	[Obfuscation(Feature = "properties renaming")]
	[Editable("OxygenTankCollectible", EditorImageName="map_viewer_collectible", Info = "When collided gives the player the oxygen tank.", Group = "Dynamic:Collectables")]
	[EditorIcon("map_viewer_collectible", Scale = 1)]
	public class OxygenTankCollectible : PhysicalizedTextured, IInitializable
	{
		#region [ Static init ]

		[FieldStaticInit("map_viewer_collectible")]
		static IShaderTexture texture = null;
		[FieldStaticInit("map_attentionicon")]
		static ITexture texMapIcon = null;
		[FieldStaticInit("map_light_ring")]
		static ITexture texLightRing = null;

		#endregion

		GameControllerBaseImpl gameController;
		LightPoint light = null;
		bool collected = false;

		public Vector2D RenderPosOnMap { get; set; }

		public OxygenTankCollectible()
			: base(OxygenTankCollectible.texture, Vector3D.Zero, 64, 64, 3, PhysicsCollisionGroup.Pickup1, true)
		{
			this.PhysicsBody.Friction = 2.0f;
			this.SetAudioMaterial(Program.Assets.physicsMaterialMetalGeneric);

			if (Globals.inEditor)
			{
				this.EditorCustomBehaviour = new EditorCustomBehaviour();
				this.EditorCustomBehaviour.CantBeScaled = true;
			}
		}

		public override void Update(float deltaTime, float realDeltatime)
		{
			if (this.gameController != null)
			{
				// Collecting requires that the key is not yet held, that a living player exists,
				// and that this instance has not already been collected. The collected flag stops
				// repeat collection while the shrink animation runs.
				if (!ItemHelper.HasItemProgressKey(typeof(OxygenTankCollectible)) && this.gameController.playerCharacter != null && this.gameController.playerCharacter.IsAlive)
				{
					if (!this.collected)
					{
						if (this.gameController.playerCharacter.CollidesWith(this.BoundingShape))
						{
							this.OnCollect();
						}
					}
				}
			}

			base.Update(deltaTime, realDeltatime);

			// Keeps the light on the entity as physics moves it.
			if (light != null)
			{
				this.light.Position = this.Position;
			}
		}

		void OnCollect()
		{
			this.collected = true;
			ItemHelper.AddItemProgressKey(this.GetType());

			new ItemCollectedHud(this.gameController, "item_acquired_oxygentank");

			// Make sound.
			ISound sound = SoundManager.Get("item_acquired_oxygentank");
			SoundManager.PlaySound(sound, Vector3D.Zero);

			float lightIntensity = this.light.Intensity;
			float lightRadius = this.light.Radius;

			// First, over 0.3 s, the light's radius grows to twice its value (n goes from 1 to 2).
			// Then, over another 0.3 s, the intensity falls to zero while the radius shrinks from
			// twice its value to zero.
			SceneManager.CurrentScene.InterpolatorManager.Create(0, 1 - 0, 0.3f, false, (interp) =>
			{
				float n = interp.Value + 1;
				this.light.Radius = lightRadius * n;
			},
			(interp) =>
			{
				SceneManager.CurrentScene.InterpolatorManager.Create(1 - 0, 0, 0.3f, false, (interp2) =>
				{
					float n = interp2.Value * 2;
					this.light.Intensity = lightIntensity * interp2.Value;
					this.light.Radius = lightRadius * n;
				}, null, InterpolatorScales.DoubleCosine);

			}, InterpolatorScales.DoubleCosine);

			float xScale = this.XScale;
			// Shrinks both axes from the current X scale down to zero over 1 s, then removes the
			// entity.
			SceneManager.CurrentScene.InterpolatorManager.Create(1 - 0, 0, 1f, false, (interp) =>
			{
				float s = interp.Value * xScale;
				this.XScale = s;
				this.YScale = s;
				this.XScale = s;
				this.YScale = s;
			},
			(interp) =>
			{
				this.Remove();
			}, InterpolatorScales.DoubleCosine);

			// Saves immediately, without waiting for the animations to finish.
			this.Save();
		}

		void Save()
		{
			// Stores the player's current position and gravity flip as this level's spawn point
			// and clears the return-to-death-position option. The profile then writes everything
			// to storage.
			this.gameController.spawnInfo.SpawnPositionX = this.gameController.playerCharacter.XPosition;
			this.gameController.spawnInfo.SpawnPositionY = this.gameController.playerCharacter.YPosition;
			this.gameController.spawnInfo.IsCharacterGravityFlipped = this.gameController.playerCharacter.IsFlippedAroundXAxis;
			this.gameController.spawnInfo.UseSpawnPosition = true;
			this.gameController.spawnInfo.ReturnToAfterDeathPosition = false;
			this.gameController.spawnInfo.CurrentLevelName = gameController.CurrentLevelName;

			// Set it in profile so on save it is saved.
			ProfileManager.CurrentProfile.SetCurrentPlayerPosition(this.gameController.spawnInfo);
			ProfileManager.CurrentProfile.SaveAll();
		}

		#region [ IInitializable ]
		public void Init(GameControllerBase gameControllerThatInitializes)
		{
			if (ItemHelper.HasItemProgressKey(typeof(OxygenTankCollectible)))
			{
				// Already got it.
				this.Remove();
				return;
			}

			// The controller must be a GameControllerBaseImpl, otherwise the cast throws.
			this.gameController = (GameControllerBaseImpl)gameControllerThatInitializes;

			this.light = new LightPointDodgerBlue();
			this.light.Position = this.Position;
			this.light.WavingAmplitude = 0.4f;
			this.light.WavingSpeed = 10;
			this.light.Radius = 150;
			this.light.Intensity = 10;
		}
		#endregion

		public override void Remove()
		{
			if (light != null)
			{
				this.light.Remove();
			}

			base.Remove();
		}

		#region [ Map rendering ]

		/// <summary>
		/// Draws nothing once the item is collected. The icon alpha is three times the current map
		/// alpha, capped at 1, so 0.2 gives 0.6. The blue ring instead uses the supplied ring alpha
		/// and 1.5 times the ring radius.
		/// </summary>
		public void DrawOnMap(ref MapRenderableObjectRenderData data)
		{
			if (ItemHelper.HasItemProgressKey(typeof(OxygenTankCollectible)))
			{
				// Already got it.
				return;
			}

			float curAlpha = data.color.A;
			float alpha = 1;
			float scale = 0.3f * data.scaleMult * alpha;

			ColorF c = new ColorF(1, 1, 1, Math.Min(curAlpha * 3, 1));
			texMapIcon.Draw(this.RenderPosOnMap.X, this.RenderPosOnMap.Y, 0, 0, scale, scale, c, BlendingMode.Additive);

			c = ColorF.DodgerBlue;
			c.A = Math.Min(curAlpha * 3, 1);
			ColorF lightRingColorFinal = c;
			lightRingColorFinal.A = data.lightRingAlpha;

			texLightRing.Draw(this.RenderPosOnMap.X, this.RenderPosOnMap.Y, 0, 0, data.lightRingRadius * 1.5f, data.lightRingRadius * 1.5f, lightRingColorFinal, BlendingMode.Additive);
		}

		public string Description
		{
			get { return "Oxygen Tank"; }
		}

		public MapRenderableObjectInfo Info
		{
			get;
			private set;
		}
		#endregion
	}
	#endregion
}
