/*
 * Wraps a spark particle system as a level entity. Init builds the system from the editable
 * settings data and the entity's bounding rectangle, Update moves the system's origin to the
 * entity's position every frame, and Remove unregisters the system from the scene's particle
 * manager. FadeIn and FadeOut only switch the emits flag on the settings data. In the editor,
 * pressing the debug cheat key rebuilds the system and turns emission on.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using TE;

using AdvanceMath;
using System.Reflection;

namespace TheSwapper {
    [EditorIconAttribute("action_editoricon")]
    [EditableAttribute("ParticleSystemSparkWall", Group = "Fx", EditorImageName = "action_editoricon")]
    [ObfuscationAttribute(Feature = "properties renaming")]
    public class ParticleSystemSparkWall : LogicEntity, IInitializable, ITriggable, ITransformationAttachable, IDontFlipXOnEditor, IFadeable {
        private ParticleSystemSettingsFactory.ParticleSystemSettings_TheseusLanding.Data settingsData;
        private ParticleSystemSettingsFactory.ParticleSystemSettings_TheseusLanding settings;
        private ParticleSystem system;
        private readonly KeyboardState keyboard;
        private float originalParticleSystemDirection;

        /// <summary>
        /// The settings data and the keyboard are created only when running inside the editor.
        /// Because keyboard is readonly, this constructor is the only place it can be set.
        /// </summary>
        public ParticleSystemSparkWall() {
            if(Globals.inEditor) {
                settingsData = new ParticleSystemSettingsFactory.ParticleSystemSettings_TheseusLanding.Data();
            }
            if(Globals.inEditor) {
                keyboard = InputManager.GetInput(0).KeyboardState;
            }
        }

        [EditableAttribute("ParticleSettings")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public ParticleSystemSettingsFactory.ParticleSystemSettings_TheseusLanding.Data ParticleSettings {
            get {
                return settingsData;
            }
            // The new data is also pushed into a live system, so edits take effect without a
            // rebuild. Before the system exists, the data is only stored.
            set {
                settingsData = value;
                if(system != null) {
                    ((ParticleSystemSettingsFactory.ParticleSystemSettings_TheseusLanding)system.Settings).Datas = value;
                }
            }
        }

        public override void Update(float deltaTime, float realDeltaTime) {
            // The inEditor test comes first, so keyboard, which is unset outside the editor, is
            // never read in game.
            if(Globals.inEditor && keyboard.IsJustPressed(Program.Assets.KeyDebugCheat)) {
                CreateSystem();
                settingsData.emits = true;
            }
            if(system != null) {
                // Re-syncing the origin every frame lets the emitter follow the entity when it
                // moves.
                system.Settings.originPosition = this.Position;
            }
            base.Update(deltaTime, realDeltaTime);
        }

        public override void Remove() {
            if(system != null) {
                // The system is removed from the scene manager before base.Remove runs, so no
                // emitter is left behind without its entity.
                SceneManager.CurrentScene.ParticleSystemManager.RemoveSystem(system);
                system = null;
            }
            base.Remove();
        }

        private void CreateSystem() {
            // Any earlier system is removed first, so Init followed by debug rebuilds still leaves
            // exactly one system in the scene.
            if(system != null) {
                SceneManager.CurrentScene.ParticleSystemManager.RemoveSystem(system);
                system = null;
            }
            OBRect2D bounds = BoundingShape as OBRect2D;
            ITexture sparkTexture = GraphicsManager.GetTexture("particle_sparktwisted");
            settings = (ParticleSystemSettingsFactory.ParticleSystemSettings_TheseusLanding)ParticleSystemSettingsFactory.TheseusLanding(sparkTexture, sparkTexture);
            settings.Datas = settingsData;
            settings.SetBoundingShape(bounds);
            settings.originPosition = this.Position;
            // The render moment is copied only here, so changing it in the data afterwards has no
            // effect until CreateSystem runs again.
            settings.renderMoment = settings.Datas.RenderMoment;
            system = SceneManager.CurrentScene.ParticleSystemManager.CreateSystem(settings);
        }

        public void Init(GameControllerBase gameControllerThatInitializes) {
            CreateSystem();
        }

        [EditableAttribute("TriggableGroupName")]
        public string TriggableGroupName { get; set; }

        public void OnTriggerTrue() {
        }

        public void OnTriggerFalse() {
        }

        public void OnTriggerTrue(TriggerMessage msg) {

        }

        public void OnTriggerFalse(TriggerMessage msg) {

        }

        private TransformationAttachmentHandler attachmentHandler;

        /// <summary>
        /// The handler is created lazily on the first call. Only that first call records the
        /// system's current direction, and only if a system already exists.
        /// </summary>
        public TransformationAttachmentHandler GetAttachmentHandler() {
            if(attachmentHandler == null) {
                if(system != null) {
                    originalParticleSystemDirection = ((ParticleSystemSettingsFactory.ParticleSystemSettings_TheseusLanding)system.Settings).Datas.directionDegrees;
                }
                attachmentHandler = new TransformationAttachmentHandler(this);
            }
            return attachmentHandler;
        }

        #region IFadeObject Members

        /// <summary>
        /// The speed argument is ignored, and fading only toggles emission.
        /// </summary>
        public void FadeOut(float speed) {
            settingsData.emits = false;
        }

        public void FadeIn(float speed) {
            settingsData.emits = true;
        }

        #endregion
        #region IDontFlipXOnEditor

        public void OnFlipXScale() {
        }

        /// <summary>
        /// This always returns true.
        /// </summary>
        public bool IsXPosFlipped {
            get { return true; }
        }
        #endregion
    }
}
