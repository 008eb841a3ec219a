using System.Reflection;

using AdvanceMath;
using TE;

namespace TheSwapper
{
	[EditorIcon("action_editoricon")]
	[Obfuscation(Feature = "properties renaming")]
	[Editable("GameEnder", Group = "Game", EditorImageName = "action_editoricon")]
	public class GameEnder : LogicEntity, IInitializable, ITriggable
	{
		GameControllerSingleplayer gameController;

		public GameEnder()
		{
			if (Globals.inEditor)
			{
				EditorCustomBehaviour = new EditorCustomBehaviour();
				EditorCustomBehaviour.CantBeScaled = true;
			}
		}

		public override void Update(float deltaTime, float realDeltaTime)
		{
			// End the game if the player hits the goal
			if (gameController != null && gameController.playerCharacter != null)
			{
				// Runs every frame the player overlaps, so Trigger can run more than once before
				// the scene swap ends updates.
				if (gameController.playerCharacter.CollidesWith(BoundingShape))
				{
					Trigger();
				}
			}
		}

		void Trigger()
		{
			GraphicsManager.Renderer.SkyBoxTexture = null;
			// Stops the rest of this frame's update, since the scene it belongs to is removed
			// right below.
			GameStateController.StopCurrentFrameUpdate();

			var newScene = new Scene(new CullingSystemBruteForce());
			SceneManager.RemoveScene(SceneManager.CurrentScene);
			SceneManager.CurrentScene = newScene;

			// The returned volumes are discarded.
			SoundManager.Core.GetGroupVolume(SoundPlayerGroup.Fx);
			SoundManager.Core.GetGroupVolume(SoundPlayerGroup.Ambient);

			SceneManager.CurrentScene.InterpolatorManager.Create(1f, 0f, 0.1f, false,
				delegate(Interpolator i) {
				}, delegate(Interpolator i) {
					// The finish callback runs after the 0.1 s interpolation in the new scene,
					// when the old level is gone; gameController is only set for a single-player
					// controller.
					PhysicsManager.Core.ClearAllEventSubscriptions();
					// When the animation is done, delete the previous level's static mesh
					if (gameController != null)
						gameController.staticMeshHandler.DeleteMesh();
					
					SoundManager.Core.ClearEnvironmentAreas();
				});

			new MenuGameEnd();
		}
		
		#region IInitializable implementation

		public void Init(TE.GameControllerBase gameControllerThatInitializes)
		{
			// Other controller types leave gameController null, so the overlap check never fires
			// for them.
			if (gameControllerThatInitializes is GameControllerSingleplayer)
			{
				gameController = (GameControllerSingleplayer)gameControllerThatInitializes;
			}
		}
		
		#endregion
		
		#region ITriggable implementation

		[Editable("TriggableGroupName")]
		public string TriggableGroupName { get; set; }
		
		public void OnTriggerTrue()
		{
			Trigger();
		}

		public void OnTriggerFalse()
		{
			
		}

		public void OnTriggerTrue(TriggerMessage msg)
		{
			
		}

		public void OnTriggerFalse(TriggerMessage msg)
		{
			
		}

		#endregion
	}
}
