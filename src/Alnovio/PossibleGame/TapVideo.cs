/*
 * The taps on the video screen: download, five sponsors, navigation and dialog buttons.
 */
namespace Alnovio.PossibleGame
{
	public enum TapVideo
	{
		DLC, SPONSOR_0, SPONSOR_1, SPONSOR_2, SPONSOR_3, SPONSOR_4, LEVELSELECT, Close, SuccessOK, CancelDLC
	}
}
