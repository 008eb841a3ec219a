/*
 * Places a sparks particle system in a level and keeps the system's origin on the entity's
 * position. The constructor builds sparks settings with a dodger-blue glow texture and registers
 * the system with the current scene, so the entity must be created while that scene is current. A
 * true trigger respawns the particles, and so does the debug cheat key in the editor. Remove
 * unregisters the system.
 */
using AdvanceMath;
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
	#region [ ParticleSystemSparks ]
	
	[Obfuscation(Feature = "properties renaming")]
	[Editable("ParticleSystemSparks", EditorImageName="action_editoricon", Group = "Fx")]
	[EditorIcon("action_editoricon")]
	public class ParticleSystemSparks : TE.LogicEntity, ITransformationAttachable, TE.ITriggable, IDontFlipXOnEditor
	{
		private ParticleSystemSettingsFactory.ParticleSystemSettings_Sparks.Data settingsData;
		private ParticleSystem system;
		private readonly KeyboardState keyboard;

		public ParticleSystemSparks()
		{
			this.settingsData = new ParticleSystemSettingsFactory.ParticleSystemSettings_Sparks.Data();
			this.settingsData.CustomTextureKey = "particle_dodgerblueglow";

			var settings = ParticleSystemSettingsFactory.Sparks(100, Vector3D.Zero, settingsData);
			
			this.system = SceneManager.CurrentScene.ParticleSystemManager.CreateSystem(settings);

			// Captures the keyboard state of input 0 once, at construction.
			this.keyboard = InputManager.GetInput(0).KeyboardState;
		}

        [Editable("ParticleSettings")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
		public ParticleSystemSettingsFactory.ParticleSystemSettings_Sparks.Data ParticleSettings
        {
            get
            {
				return this.settingsData;
            }
            set
            {
                // Replacing the data also pushes it into the live system. This relies on the
                // system's settings being the sparks type the constructor created.
                this.settingsData = value;
				if (this.system != null)
				{
					((ParticleSystemSettingsFactory.ParticleSystemSettings_Sparks)this.system.Settings).Datas = value;
				}
            }
        }

		public override void Update(float deltaTime, float realDeltaTime)
		{
			this.system.Settings.originPosition = this.Position;
			
			// Respawn 
			if (Globals.inEditor)
			{
				if (this.keyboard.IsJustPressed(Program.Assets.KeyDebugCheat))
				{
					this.system.RespawnParticles();
				}
			}

			base.Update(deltaTime, realDeltaTime);
		}

		public override void Remove()
		{
			if (this.system != null)
			{
				SceneManager.CurrentScene.ParticleSystemManager.RemoveSystem(this.system);
				// Cleared so that a second Remove or a later trigger skips the system.
				this.system = null;
			}

			base.Remove();
		}

		#region [ ITransformationAttachable ]
		private TransformationAttachmentHandler attachmentHandler;

		/// <summary>
		/// Created on first request and reused afterwards.
		/// </summary>
		public TransformationAttachmentHandler GetAttachmentHandler()
		{
			if (this.attachmentHandler == null)
			{
				this.attachmentHandler = new TransformationAttachmentHandler(this);
			}

			return this.attachmentHandler;
		}
		#endregion

		#region [ IDontFlipXOnEditor ]
		public void OnFlipXScale()
		{
		}

		public bool IsXPosFlipped
		{
			get
			{
				return true;
			}
		}
		#endregion

		#region [ ITriggable ]
		[Editable("TriggableGroupName")]
		public string TriggableGroupName { get; set; }

		public void OnTriggerTrue()
		{
			if (this.system != null)
			{
				this.system.RespawnParticles();
			}
		}

		/// <summary>
		/// Only the parameterless true trigger has an effect. The other three trigger handlers do
		/// nothing.
		/// </summary>
		public void OnTriggerFalse()
		{
		}

		public void OnTriggerTrue(TE.TriggerMessage msg)
		{
		}

		public void OnTriggerFalse(TE.TriggerMessage msg)
		{
		}
		#endregion
	}
	#endregion
}
