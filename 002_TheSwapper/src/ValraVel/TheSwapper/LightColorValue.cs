/*
 * Two light colours, DodgerBlue and Red, with fixed values.
 */
namespace ValraVel.TheSwapper
{
	public enum LightColorValue
	{
		DodgerBlue = 0,
		Red = 1,
	}
}
