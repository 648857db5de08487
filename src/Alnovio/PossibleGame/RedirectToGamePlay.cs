/*
 * A yes-or-no choice of whether to go on to gameplay.
 */
namespace Alnovio.PossibleGame
{
	public enum RedirectToGamePlay
	{
		Yes, No
	}
}
