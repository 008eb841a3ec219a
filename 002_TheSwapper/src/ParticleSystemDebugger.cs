/*
 * An editor debug entity that creates explosion-test particle systems with a blue glow texture.
 * Each update it moves every system's origin to the entity's own position, and it removes those
 * systems from the current scene when the entity is removed.
 */
using System.Collections.Generic;
using System.Reflection;
using TE;

namespace TheSwapper {
    [EditorIcon("action_editoricon")]
    [Editable(name: "ParticleSystemDebugger", Group = "Debug", EditorImageName = "action_editoricon")]
    [Obfuscation(Feature = "properties renaming")]
    public class ParticleSystemDebugger : LogicEntity, IDontFlipXOnEditor {
        private readonly int syscount;
        private readonly List<ParticleSystem> systems = new List<ParticleSystem>();

        public ParticleSystemDebugger() {
            var tex = GraphicsManager.GetTexture("particle_dodgerblueglow");
            // The settings are built once with the entity's position at construction time. Update
            // later moves the origin.
            var settings = ParticleSystemSettingsFactory.ExplosionTest(256, this.Position, tex);
            // With syscount at 1, a single system is created. All the loops use syscount rather
            // than the list's count.
            syscount = 1;
            for (int i = 0; i < syscount; i++)
            {
                systems.Add(SceneManager.CurrentScene.ParticleSystemManager.CreateSystem(settings));
            }
        }

        public override void Update(float deltaTime, float realDeltaTime) {
            for (int i = 0; i < syscount; i++)
            {
                var sys = systems[i];
                // This keeps the emitter on the entity as the entity is moved.
                sys.Settings.originPosition = this.Position;
            }
            base.Update(deltaTime, realDeltaTime);
        }

        public override void Remove() {
            for (int i = 0; i < syscount; i++)
            {
                var sys = systems[i];
                SceneManager.CurrentScene.ParticleSystemManager.RemoveSystem(sys);
            }
            base.Remove();
        }

        public void OnFlipXScale()
        {
        }

        public bool IsXPosFlipped
        {
	        // X position is always reported as flipped, and OnFlipXScale does nothing in response.
	        get { return true; }
        }
    }
}
