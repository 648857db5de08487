using UnityEngine;

namespace Alnovio.PossibleGame
{
	/// <summary>
	/// Fixed messages, and the promo dates and messages that KM_LocalNotification stores.
	/// </summary>
	public class GameConstant {

		public const string ENTER_VERIF = "Please enter your verification code.";
		public const string INCOMPLETE_VERIF = "Your verification code must have 6 characters.";
		public const string UPDATE_PROFILE = "You have successfully updated your profile!";
		public const string RESEND_CODE = "Your KM ID has been sent to your mobile number.";

		public static string DATE_BEFORE_END { get{ return KMPrefs.GetString("LstWeekPromoDate"); } }
		public static string DATE_PROMO_END { get{ return KMPrefs.GetString("EndOfPromoDate"); } }
		public static string MSG_BEFORE_END { get{ return PlayerPrefs.GetString("LstWeekPromoMsg"); } }
		public static string MSG_END_PROMO { get{ return PlayerPrefs.GetString("EndOfPromoMsg"); } }

		public static string LastWeekPromo = string.Empty;
		public static string EndWeekPromo = string.Empty;
		public static string LastWeekMsg = string.Empty;
		public static string EndWeekMsg = string.Empty;

		public static int TutorialActivate { get{ return KMPrefs.GetInt("TutorialON"); } set{ KMPrefs.SetInt("TutorialON", value); } }
	}
}
