/*
 * Serves as the base for cutscenes. It gives each cutscene a 100-unit bounding sphere. Its Init
 * stores the controller, turns off cursor emission and, when a camera exists, moves the camera to
 * the origin and stops it following the player. Subclasses that override Init need to call it to
 * keep this setup.
 */
using System.Reflection;
using TE;
using AdvanceMath;

namespace TheSwapper
{
	[Obfuscation(Feature = "properties renaming")]
	public abstract class Cutscene : AlwaysUpdatedRendered, IInitializable
	{
		protected GameControllerBaseImpl gameController;

        public Cutscene()
		{
            this.BoundingShape = new Sphere3D(default(Vector3D), 100f);
		}

        #region IInitializable implementation

        public virtual void Init(GameControllerBase gameController)
		{
			this.gameController = (GameControllerBaseImpl)gameController;

            this.gameController.cursor.Emits = false;

            if (this.gameController.camera != null)
            {
                this.gameController.camera.Position = default(Vector3D);
                this.gameController.camera.FollowPlayer = false;
            }
		}

        #endregion
    }
}
