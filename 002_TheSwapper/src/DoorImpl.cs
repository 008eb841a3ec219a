/*
 * Abstract Door base that gives subclasses a public game controller field.
 */
using TE;
using AdvanceMath;

namespace TheSwapper
{
	public abstract class DoorImpl : Door
	{
		public GameControllerBaseImpl gameController;
		
		protected DoorImpl()
			: base()
		{
		}
	}
}
