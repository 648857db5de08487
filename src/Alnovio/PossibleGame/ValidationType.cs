/*
 * Chooses which ValidateData checks run: registration, login or profile update.
 */
namespace Alnovio.PossibleGame
{
	public enum ValidationType
	{
		Registration, Login, Update
	}
}
