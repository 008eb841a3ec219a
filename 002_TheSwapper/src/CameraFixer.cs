using AdvanceMath;
using TE;

namespace TheSwapper
{
	[System.Reflection.Obfuscation(Feature = "properties renaming")]
	[Editable("CameraFixer", Group = "Game:Camera", EditorImageName = "camerapos_editoricon")]
	[EditorIcon("camerapos_editoricon")]
	public class CameraFixer : Entity, IInitializable
	{
		GameControllerBaseImpl gameController;

		/// <summary>
		/// Both flags default to true so a newly placed fixer pins position and rotation.
		/// </summary>
		public CameraFixer()
		{
			FixPosition = true;
			FixRotation = true;

			if (Globals.inEditor)
			{
				EditorCustomBehaviour = new EditorCustomBehaviour();
				EditorCustomBehaviour.CantBeScaled = true; //otherwise it opens an editor window for no reason since scale 0 makes it out of bound
			}
		}

		public override bool Enabled
		{
			get
			{
				return base.Enabled;
			}
			set
			{
				// Before Init there is no camera to tell; the value is kept, and Init passes it on.
				if (this.gameController != null)
				{
					gameController.camera.SetFixed(FixPosition && value, FixRotation && value, Position, ZAngle);
				}
				base.Enabled = value;
			}
		}

		[Editable("FixPosition", DefaultValue = true)]
		public bool FixPosition
		{
			get;
			set;
		}

		[Editable("FixRotation", DefaultValue = true)]
		public bool FixRotation
		{
			get;
			set;
		}

		public void Init(GameControllerBase gameControllerThatInitializes)
		{
			this.gameController = (GameControllerBaseImpl)gameControllerThatInitializes;
			// Reassigning the current value replays the setter now that the controller is known,
			// pushing the fixed state to the camera.
			Enabled = Enabled;
		}
	}
}
