/*
 * Lists every button action across the account, menu, tutorial, store-exchange and popup screens;
 * each button is set to exactly one of these values.
 */
namespace Alnovio.PossibleGame
{
	/// <summary>
	/// Which action a ButtonOnClick runs.
	/// </summary>
	public enum ButtonType
	{
		Register, GoToLogin, GoToRegistration, GoToUserProfile, Login, GoToEditProfile, Verify, Update, About,
		StartGame, Logout, Submit, GetMoreLives, ResendCode, NotYetRegistered, TAC, Menu, HowToPlay, ShowMechanics,
		ShowPOP, GoToLevelSelection, ShowLevelSelection, ShowGameplay, ShowControls, ShowWinMorePrizes, ViewAppPrizes,
		LogoutPopup, SubmitCompareDate, PowerUpList, Exchange1, Exchange2, Exchange3, CodeClaim, CloseBTN
	}
}
