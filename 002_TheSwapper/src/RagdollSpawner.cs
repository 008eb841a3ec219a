using System.Reflection;
using TE;

namespace TheSwapper
{
	/// <summary>
	/// Spawns a ragdoll at its position at the level start.
	/// The spawner entity removes itself after the ragdoll was created.
	/// </summary>
	[Editable("RagdollSpawner", EditorImageName = "action_editoricon", Group = "Physicalized")]
	[EditorIcon("action_editoricon")]
	[Obfuscation(Feature = "properties renaming")]
	public class RagdollSpawner : LogicEntity, IInitializable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RagdollSpawner"/> class.
		/// </summary>
		public RagdollSpawner()
		{
			if (Globals.inEditor)
			{
				EditorCustomBehaviour = new EditorCustomBehaviour
				{
					CantBeScaled = true
				};
			}
		}

		/// <summary>
		/// Initializes the entity.
		/// </summary>
		/// <param name="gameControllerThatInitializes">The game controller that initializes.</param>
		public void Init(GameControllerBase gameControllerThatInitializes)
		{
			var gc = (GameControllerSingleplayer)gameControllerThatInitializes;

			var skeleton = Skeleton.CreateBasicCharacterSkeleton();
			skeleton.basePosition = Position;
			skeleton.degreeBaseAngle = -ZAngle;


			// 20 steps of 0.1 s let animation and IK settle into a pose before the ragdoll copies
			// it.
			for (int i = 0; i < 20; i++)
			{
				skeleton.UpdateAnimations(0.1f);
				skeleton.UpdateIK(0.1f);
			}

			var group = PhysicsCollisionGroup.Ragdolls;
			var entity = new SkeletonRagdoll(skeleton, gc.characterManager, group, null);
			entity.SetAudioMaterial(Program.Assets.physicsMaterialSpacesuit);
			entity.NeverFade = true;
			// The ragdoll keeps its own state, so the skeleton and this one-shot spawner are both
			// removed.
			skeleton.Remove();
			Remove();
		}
	}
}
