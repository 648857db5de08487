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
		static string lastWeekMsg = string.Empty, endWeekMsg = string.Empty;

		/// <summary>
		/// The reminder messages; until one is set, the one KM_LocalNotification stored (the profile's
		/// submit sets them only when a promo date does not parse).
		/// </summary>
		public static string LastWeekMsg { get{ return lastWeekMsg.Length > 0 ? lastWeekMsg : MSG_BEFORE_END; } set{ lastWeekMsg = value; } }
		public static string EndWeekMsg { get{ return endWeekMsg.Length > 0 ? endWeekMsg : MSG_END_PROMO; } set{ endWeekMsg = value; } }

		public static int TutorialActivate { get{ return KMPrefs.GetInt("TutorialON"); } set{ KMPrefs.SetInt("TutorialON", value); } }
	}
}
