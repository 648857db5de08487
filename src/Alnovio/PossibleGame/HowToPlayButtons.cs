/*
 * The three how-to-play choices: level selection, gameplay and controls.
 */
namespace Alnovio.PossibleGame
{
	public enum HowToPlayButtons
	{
		LevelSelection, Gameplay, Controls
	}
}
