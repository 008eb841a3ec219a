/*
 * A pickup that checks on each update whether the living player overlaps it, until its type's
 * progress key is recorded. On contact it records the key, shows a HUD message and plays a sound.
 * It then pulses its blue light and shrinks to nothing before removing itself. Init removes the
 * pickup at once if the key already exists; otherwise it creates the light, which Update keeps on
 * the item's position and Remove disposes. On the map it draws an icon and a light ring until the
 * item is collected.
 */
using System;
using AdvanceMath;
using TE;

namespace TheSwapper
{
	[EditorIcon("map_viewer_collectible", Scale = 1f)]
	[System.Reflection.Obfuscation(Feature = "properties renaming")]
	[Editable("TeslaSuitCollectible", Group="Dynamic:Collectables", Info = "When collided gives the player protection form electricity", EditorImageName = "map_viewer_collectible")]
	public class TeslaSuitCollectible : PhysicalizedTextured, IInitializable
	{
		[FieldStaticInit("map_viewer_collectible")]
		static IShaderTexture texture;
		
		[FieldStaticInit("map_attentionicon")]
		static ITexture texMapIcon;
		
		[FieldStaticInit("map_light_ring")]
		static ITexture texLightRing;
		
		/// <summary>
		/// Set only by Init. While it is null, Update skips the pickup check.
		/// </summary>
		GameControllerBaseImpl gameController;
		LightPoint light;
		
		public TeslaSuitCollectible() : base(texture, Vector3D.Zero, 64, 64, 3, PhysicsCollisionGroup.Dynamic, true)
		{
			PhysicsBody.Friction = 2;
			SetAudioMaterial(Program.Assets.physicsMaterialMetalGeneric);
			
			if(Globals.inEditor)
			{
				EditorCustomBehaviour = new EditorCustomBehaviour();
				EditorCustomBehaviour.CantBeScaled = true;
			}
		}
		
		/// <summary>
		/// Set by OnCollect so that contact during the shrink cannot collect the item again.
		/// </summary>
		bool collected = false;
		
		public override void Update(float deltaTime, float realDeltatime)
		{
			if(gameController != null)
			{
				// The key is stored per type, so once any TeslaSuitCollectible is collected, no
				// instance can be collected again.
				if(!ItemHelper.HasItemProgressKey(typeof(TeslaSuitCollectible)))
				{
					if(gameController.playerCharacter != null)
					{
						if(gameController.playerCharacter.IsAlive)
						{
							if(!collected)
							{
								if(gameController.playerCharacter.CollidesWith(this.BoundingShape))
								{
									OnCollect();
								}
							}
						}
					}
				}
			}
			
			base.Update(deltaTime, realDeltatime);
			
			if(light != null)
				light.Position = this.Position;
		}
		
		void OnCollect()
		{
			collected = true;
			
			ItemHelper.AddItemProgressKey(GetType());
			new ItemCollectedHud(gameController, "item_acquired_teslasuit");
			ISound collectSound = SoundManager.Get("item_acquired_teslasuit");
			SoundManager.PlaySound(collectSound);
			
			// The light's starting values are captured so both phases scale from them. With Init's
			// radius of 150, the first phase grows the radius to 300.
			float startLightIntensity = light.Intensity;
			float startLightRadius = light.Radius;
			
			SceneManager.CurrentScene.InterpolatorManager.Create(0.0f, 1.0f, 0.3f, false, (interp)=>
			{
				// Maps the value range 0 to 1 onto 1 to 2, doubling the radius over 0.3 seconds.
				float m = interp.Value + 1.0f;
				light.Radius = startLightRadius * m;
			}, (interp2)=>
			{
				// Runs when the first phase completes. The value falls from 1 to 0, so the radius
				// shrinks from twice its start to 0 and the intensity fades from 10 to 0.
				SceneManager.CurrentScene.InterpolatorManager.Create(1.0f, 0.0f, 0.3f, false, (interp)=>
				{
					float m = interp.Value * 2.0f;
					
					light.Intensity = startLightIntensity * interp.Value;
					light.Radius = startLightRadius * m;
				}, null, InterpolatorScales.DoubleCosine);
			}, InterpolatorScales.DoubleCosine);
			
			float startScale = XScale;
			
			// Shrinks the item from its current scale to zero over one second. The completion
			// callback removes the entity, and the overridden Remove also removes the light.
			SceneManager.CurrentScene.InterpolatorManager.Create(1.0f, 0.0f, 1.0f, false, (interp)=>
			{
				float s = interp.Value * startScale;
				XScale = s;
				YScale = s;
				XScale = s;
				YScale = s;
			}, (interp)=>
			{
				this.Remove();
			},InterpolatorScales.DoubleCosine);
		}
		
		public void Init(GameControllerBase gameControllerThatInitializes)
		{
			// Removed before the light exists, so Remove finds light null.
			if(ItemHelper.HasItemProgressKey(typeof(TeslaSuitCollectible)))
			{
				this.Remove();
				return;
			}
			
			// A direct cast, so a controller of any other type throws InvalidCastException here.
			gameController = (GameControllerBaseImpl)gameControllerThatInitializes;
			
			light = new LightPointDodgerBlue();
			light.Position = this.Position;
			light.WavingAmplitude = 0.4f;
			light.WavingSpeed = 10.0f;
			light.Radius = 150;
			light.Intensity = 10;
		}
		
		public override void Remove()
		{
			// The light is null when Init returned early or has not run yet.
			if(light != null)
				light.Remove();
			
			base.Remove();
		}
		
		#region Map rendering
		
		public Vector2D RenderPosOnMap{ get; set; }
		
		public void DrawOnMap(ref MapRenderableObjectRenderData data)
		{
			// Nothing is drawn on the map once the item is collected.
			if(ItemHelper.HasItemProgressKey(typeof(TeslaSuitCollectible)))
			{
				return;
			}
			
			float alpha = data.color.A;
			
			float indicatorScale = 1.0f;
			
			float iconScale = 0.3f * data.scaleMult * indicatorScale;
			
			// Tripling the alpha and capping it at 1 means a fade alpha of 0.2 draws at 0.6, and
			// 0.5 or more draws fully opaque.
			var iconColor = new ColorF(1,1,1,Math.Min(alpha*3, 1));
			
			texMapIcon.Draw(RenderPosOnMap.X, RenderPosOnMap.Y, 0, 0, iconScale, iconScale, iconColor, BlendingMode.Additive);
			
			var lightRingColor = ColorF.DodgerBlue;
			lightRingColor.A = Math.Min(alpha*3, 1);
			
			// The ring's alpha comes from data.lightRingAlpha, and its size is 1.5 times
			// data.lightRingRadius.
			lightRingColor.A = data.lightRingAlpha;
			texLightRing.Draw(RenderPosOnMap.X, RenderPosOnMap.Y, 0, 0, data.lightRingRadius*1.5f, data.lightRingRadius*1.5f, lightRingColor, BlendingMode.Additive);
		}
		
		public string Description{ get{ return "Tesla suit"; } }
		
		public MapRenderableObjectInfo Info{ get; private set; }

		#endregion
	}
}
