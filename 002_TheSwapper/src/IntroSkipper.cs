/*
 * Watches player one's keyboard each frame and skips an intro on the first press of Escape or
 * Space. When a singleplayer controller was supplied through Init, it fades the screen out for one
 * second toward the level named by TargetLevelName and fades the music out. Without such a
 * controller, the press does nothing.
 */
using TE;
using AdvanceMath;
using TE.Graphics;

namespace TheSwapper
{
	[EditorIcon("action_editoricon")]
	[System.Reflection.Obfuscation(Feature = "properties renaming")]
	[Editable("IntroSkipper", Group="Game", EditorImageName="action_editoricon")]
	public class IntroSkipper : LogicEntity, IInitializable
	{
		GameControllerSingleplayer gameController;
		
		/// <summary>
		/// Fetched once in the constructor, then read on every update.
		/// </summary>
		readonly KeyboardState kb;
		
		/// <summary>
		/// A latch so that only the first skip press counts. It is set even when Trigger had no
		/// controller to act on.
		/// </summary>
		bool isTriggered;

		[Editable]
		public string TargetLevelName{ get; set; }
		
		public IntroSkipper()
		{
			if(Globals.inEditor)
			{
				EditorCustomBehaviour = new EditorCustomBehaviour();
				EditorCustomBehaviour.CantBeScaled = true;
			}
			
			TargetLevelName = "";
			
			kb = InputManager.GetInput((int)PlayerIndex.Player1).KeyboardState;
		}
		
		public override void Update(float deltaTime, float realDeltaTime)
		{
			if(!isTriggered)
			{
				if(kb.IsJustPressed(Key.KeyboardEscape) || kb.IsJustPressed(Key.Space))
				{
					Trigger();
					isTriggered = true;
				}
			}			
		}
		
		void Trigger()
		{
			if(gameController != null)
			{
				// Stores TargetLevelName with spawn index 0 as the fade-out's level data before
				// the one-second fade starts.
				gameController.SetChangeLevelDataForFadeOut(new PlayerSpawnInfo(TargetLevelName, 0));
				gameController.FadeOut(1.0f);
				SoundManager.Core.FadeOutStreams(null, SoundStreamChannel.Music, 0.6f);
			}
		}
		
		public void Init(GameControllerBase gameControllerThatInitializes)
		{
			// Any other controller type leaves gameController null, so Trigger does nothing.
			if(gameControllerThatInitializes is GameControllerSingleplayer)
			{
				gameController = (GameControllerSingleplayer)gameControllerThatInitializes;
			}
		}
	}
}
