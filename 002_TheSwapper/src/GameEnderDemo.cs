/*
 * Editor-placeable logic entity that can be grouped as a trigger target. It stores the
 * singleplayer controller passed to Init, and its four trigger handlers have empty bodies.
 */
using System.Reflection;
using AdvanceMath;
using TE;

namespace TheSwapper
{
	[Editable( "GameEnderDemo", Group = "Game", EditorImageName = "action_editoricon" )]
	[EditorIcon("action_editoricon")]
	[Obfuscation( Feature = "properties renaming" )]
	public class GameEnderDemo : LogicEntity, IInitializable, ITriggable
	{
		GameControllerSingleplayer gameController;
		
		public GameEnderDemo()
			: base()
		{
			if ( Globals.inEditor )
			{
				// Only in the editor does it get custom editor behaviour, which blocks scaling.
				EditorCustomBehaviour = new EditorCustomBehaviour();
				EditorCustomBehaviour.CantBeScaled = true;
			}
		}
		
		public void Init( GameControllerBase gameControllerThatInitializes )
		{
			// Any other controller type leaves gameController null.
			if ( gameControllerThatInitializes is GameControllerSingleplayer )
			{
				gameController = (GameControllerSingleplayer)gameControllerThatInitializes;
			}
		}
		
		[Editable( "TriggableGroupName" )]
		public string TriggableGroupName { get; set; }
		
		public void OnTriggerTrue()
		{
			
		}
		
		public void OnTriggerFalse()
		{
			
		}
		
		public void OnTriggerTrue( TriggerMessage msg )
		{			
		}
		
		public void OnTriggerFalse( TriggerMessage msg )
		{		
		}
	}
}
