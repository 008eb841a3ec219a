/*
 * A collectible that, once the primary player touches it, is recorded in save data and plays a
 * pickup effect before removing itself. Init removes it at once if that type is already collected;
 * otherwise it stores the game controller and creates a waving blue point light. Update tests
 * overlap with the primary player each frame and keeps the light on the entity. Pickup can only
 * happen after Init has set the controller, which is also when the light that PickUp animates is
 * created. Remove takes the light with it, and DrawOnMap shows a marker until collection.
 */
using System;
using ValraVel.TrueEngine;
using ValraVel.TrueEngine.Audio;
using ValraVel.TrueEngine.Entities;
using ValraVel.TrueEngine.Graphics;
using ValraVel.TrueEngine.Physics;
using AdvanceMath;

namespace ValraVel.TheSwapper
{
	[Editable("TeslaSuitCollectible", Info = "When collided gives the player protection form electricity", EditorImageName = "map_viewer_collectible", Group = "Dynamic:Collectables")]
	[EditorIcon("map_viewer_collectible", Scale = 1)]
	public class TeslaSuitCollectible : PhysicalizedTextured, IInitializable
	{
		#region Variables
		[FieldStaticInit("map_viewer_collectible")]
		static IShaderTexture commonTex;

		[FieldStaticInit("map_attentionicon")]
		static ITexture attentionIconTex;

		[FieldStaticInit("map_light_ring")]
		static ITexture mapLightRingTex;

		GameControllerBaseImpl gameController;

		/// <summary>
		/// Created in Init, and animated and removed by this entity.
		/// </summary>
		LightPoint myLight;

		/// <summary>
		/// Guards against repeated pickups while the entity shrinks, since it stays in the scene
		/// until that animation finishes.
		/// </summary>
		bool pickedUp;

		Vector2D renderPosOnMap;
		MapRenderableObjectInfo info;
		#endregion

		/// <summary>
		/// A 64 by 64 body in the Enemy collision group; in the editor it is marked as not
		/// scalable.
		/// </summary>
		public TeslaSuitCollectible()
			: base(commonTex, new Vector3D(), 64, 64, 3, PhysicsCollisionGroup.Enemy, true)
		{
			PhysicsBody.Friction = 2;
			SetAudioMaterial(TeslaSuitAudioMaterial.Instance);

			if (Globals.inEditor)
			{
				EditorCustomBehaviour = new EditorCustomBehaviour();
				EditorCustomBehaviour.CantBeScaled = true;
			}
		}

		public override void Update(float deltaTime, float realDeltatime)
		{
			// Collection is keyed by type, so once any instance is marked collected, no instance
			// can be picked up.
			if (gameController != null && !SaveData.IsCollected(typeof(TeslaSuitCollectible)) && gameController.PrimaryPlayer != null && gameController.PrimaryPlayer.IsAlive && !pickedUp && gameController.PrimaryPlayer.CollidesWith(BoundingShape))
			{
				PickUp();
			}
			base.Update(deltaTime, realDeltatime);

			// Moves the light each frame so it stays with the physics-driven body.
			if (myLight != null)
				myLight.Position = Position;
		}

		void PickUp()
		{
			pickedUp = true;
			SaveData.MarkCollected(GetType());

			new Insignificant(gameController, "rem_power0");

			ISound pickupSound = SoundManager.Get("rem_power0");
			SoundManager.PlaySound(pickupSound, new Vector3D());

			float myLightIntensity = myLight.Intensity;
			float myLightRadius = myLight.Radius;
			// Two-stage light pulse: with Radius 150 from Init, the first 0.3 s takes the radius
			// from 150 to 300 (value + 1 goes from 1 to 2). Its completion starts a second 0.3 s
			// stage in which the radius goes from 300 to 0 (value times 2) and the intensity from
			// 10 to 0.
			SceneManager.CurrentScene.InterpolatorManager.Create(0, 1, 0.3f, false, a =>
				{
					float shockerLightIntensityDeltaTime = a.Value + 1;
					myLight.Radius = myLightRadius * (shockerLightIntensityDeltaTime);
				}, a =>
				{
					SceneManager.CurrentScene.InterpolatorManager.Create(1, 0, 0.3f, false, a2 =>
						{
							float shockerLightIntensityDeltaTime = a2.Value * 2;
							myLight.Intensity = myLightIntensity * a2.Value;
							myLight.Radius = myLightRadius * (shockerLightIntensityDeltaTime);
						}, null, InterpolatorScales.DoubleCosine);
				}, InterpolatorScales.DoubleCosine);

			float initialScale = XScale;
			// Shrinks both scales from their starting size to zero over one second, then removes
			// the entity.
			SceneManager.CurrentScene.InterpolatorManager.Create(1, 0, 1, false, a =>
				{
					float scale = a.Value * initialScale;
					XScale = scale;
					YScale = scale;
					XScale = scale;
					YScale = scale;
				}, a => Remove(), InterpolatorScales.DoubleCosine);
		}

		public void Init(GameControllerBase gameControllerThatInitializes)
		{
			// Already collected in an earlier session, so the entity is dropped before the
			// controller or light are set up.
			if (SaveData.IsCollected(typeof(TeslaSuitCollectible)))
			{
				Remove();
				return;
			}
			gameController = (GameControllerBaseImpl)gameControllerThatInitializes;

			myLight = new LightPointDodgerBlue();
			myLight.Position = Position;
			myLight.WavingAmplitude = 0.4f;
			myLight.WavingSpeed = 10;
			myLight.Radius = 150;
			myLight.Intensity = 10;
		}

		public override void Remove()
		{
			// Removes the light first so it does not stay in the scene after the entity is gone.
			if (myLight != null)
				myLight.Remove();
			base.Remove();
		}

		public Vector2D RenderPosOnMap
		{
			get { return renderPosOnMap; }
			set { renderPosOnMap = value; }
		}

		public void DrawOnMap(ref MapRenderableObjectRenderData data)
		{
			if (SaveData.IsCollected(typeof(TeslaSuitCollectible)))
				return;

			// The icon alpha is three times the map alpha, capped at 1; for example, 0.2 gives 0.6
			// and 0.5 gives 1.
			float thisAlpha = data.color.A;
			float scale = 1.0f;
			float scaleMult = 0.3f * data.scaleMult * scale;

			ColorF color = new ColorF(1, 1, 1, Math.Min(thisAlpha * 3, 1));
			attentionIconTex.Draw(RenderPosOnMap.X, RenderPosOnMap.Y, 0.0f, 0.0f, scaleMult, scaleMult, color,
				  BlendingMode.AlphaAdditive);
			color = ColorF.DodgerBlue;
			color.A = Math.Min(thisAlpha * 3, 1);
			// The ring's alpha comes from the map data's lightRingAlpha, and its size is 1.5 times
			// the ring radius.
			color.A = data.lightRingAlpha;

			mapLightRingTex.Draw(RenderPosOnMap.X, RenderPosOnMap.Y, 0.0f, 0.0f, data.lightRingRadius * 1.5f,
			                     data.lightRingRadius * 1.5f, color, BlendingMode.AlphaAdditive);
		}

		public string Description
		{
			get { return "It's a Tesla power source."; }
		}

		public MapRenderableObjectInfo Info
		{
			get { return info; }
			private set { info = value; }
		}
	}
}
