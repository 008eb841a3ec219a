namespace TheSwapper
{
	#region [ Spaceship ]

	/// <summary>
	/// The ship of the intro cutscene; SpaceshipCutscene moves, turns and scales it.
	/// </summary>
	public class Spaceship : CustomEntityNormalmapped
	{
		public Spaceship()
			: base("spaceship")
		{
		}
	}
	#endregion
}
