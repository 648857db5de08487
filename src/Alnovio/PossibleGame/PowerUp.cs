namespace Alnovio.PossibleGame
{
	/// <summary>
	/// Power-up prices and names as the store list saves them (the code as key, code + "_name"), the
	/// counts the player owns, and the ones switched on in the running level.
	/// </summary>
	public class PowerUp {

		public const string POWERUP1_PRICE = "PU01";
		public const string POWERUP2_PRICE = "PU02";
		public const string POWERUP3_PRICE = "PU03";

		public static int Item1_Activated;
		public static int FlyingPUActivated;
		public static int RevivePUActivated;

		public static int ItemOnePrice { get{ return KMPrefs.GetInt(POWERUP1_PRICE); } }
		public static int ItemTwoPrice { get{ return KMPrefs.GetInt(POWERUP2_PRICE); } }
		public static int ItemThreePrice { get{ return KMPrefs.GetInt(POWERUP3_PRICE); } }

		public static string ItemOneName { get{ return KMPrefs.GetString(POWERUP1_PRICE + "_name"); } }
		public static string ItemTwoName { get{ return KMPrefs.GetString(POWERUP2_PRICE + "_name"); } }
		public static string ItemThreeName { get{ return KMPrefs.GetString(POWERUP3_PRICE + "_name"); } }

		public static int ItemOneCount { get{ return KMPrefs.GetInt(POWERUP1_PRICE + "_count"); } set{ KMPrefs.SetInt(POWERUP1_PRICE + "_count", value); } }
		public static int ItemTwoCount { get{ return KMPrefs.GetInt(POWERUP2_PRICE + "_count"); } set{ KMPrefs.SetInt(POWERUP2_PRICE + "_count", value); } }
		public static int ItemThreeCount { get{ return KMPrefs.GetInt(POWERUP3_PRICE + "_count"); } set{ KMPrefs.SetInt(POWERUP3_PRICE + "_count", value); } }

		/// <summary>
		/// The claimed KM code's last day ("yyyy-MM-dd"); the store discounts prices until then.
		/// </summary>
		public static string PromoValidity { get{ return KMPrefs.GetString("PromoValidity"); } set{ KMPrefs.SetString("PromoValidity", value); } }
	}
}
