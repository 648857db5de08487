/*
 * Maps each account field to a KMPrefs string key through static properties, so every read and
 * write goes straight to storage with no copy kept here. saveUserData fills the fields from the
 * account JSON. deleteUserPrefs removes every key in USER_KEYS, and isUserActive counts any
 * non-empty session key as active.
 */
using UnityEngine;
using SimpleJSON;

namespace Alnovio.PossibleGame
{
	/// <summary>
	/// The signed-in player's account and progress, read and written through KMPrefs. "lives" and
	/// "unsubmitted_entries" are the keys the scenes read directly.
	/// </summary>
	public class UserPrefs {

		/// <summary>
		/// "lives" and the power-up "_count" keys are not in this list, so deleteUserPrefs leaves
		/// them in place.
		/// </summary>
		static readonly string[] USER_KEYS = { "session_key", "email", "mobile", "firstname", "fullname", "gender", "birthday", "address",
			"region", "kmid", "level", "coupons", "entries", "unsubmitted_coupons", "unsubmitted_entries", "need_to_verify", "watched_videos" };

		public static string SessionKey { get{ return KMPrefs.GetString("session_key"); } set{ KMPrefs.SetString("session_key", value); } }
		public static string Email { get{ return KMPrefs.GetString("email"); } set{ KMPrefs.SetString("email", value); } }
		public static string Mobile { get{ return KMPrefs.GetString("mobile"); } set{ KMPrefs.SetString("mobile", value); } }
		public static string Firstname { get{ return KMPrefs.GetString("firstname"); } set{ KMPrefs.SetString("firstname", value); } }
		public static string Fullname { get{ return KMPrefs.GetString("fullname"); } set{ KMPrefs.SetString("fullname", value); } }
		public static string Gender { get{ return KMPrefs.GetString("gender"); } set{ KMPrefs.SetString("gender", value); } }
		public static string Birthday { get{ return KMPrefs.GetString("birthday"); } set{ KMPrefs.SetString("birthday", value); } }
		public static string Address { get{ return KMPrefs.GetString("address"); } set{ KMPrefs.SetString("address", value); } }
		public static string Region { get{ return KMPrefs.GetString("region"); } set{ KMPrefs.SetString("region", value); } }
		public static string KMID { get{ return KMPrefs.GetString("kmid"); } set{ KMPrefs.SetString("kmid", value); } }
		public static string Level { get{ return KMPrefs.GetString("level"); } set{ KMPrefs.SetString("level", value); } }
		public static string Coupons { get{ return KMPrefs.GetString("coupons"); } set{ KMPrefs.SetString("coupons", value); } }
		public static string Entries { get{ return KMPrefs.GetString("entries"); } set{ KMPrefs.SetString("entries", value); } }
		public static string Lives { get{ return KMPrefs.GetString("lives"); } set{ KMPrefs.SetString("lives", value); } }
		public static string UnsubmittedEntries { get{ return KMPrefs.GetString("unsubmitted_entries"); } set{ KMPrefs.SetString("unsubmitted_entries", value); } }
		public static string NeedToVerify { get{ return KMPrefs.GetString("need_to_verify"); } set{ KMPrefs.SetString("need_to_verify", value); } }

		/// <summary>
		/// "0" until a coupon is picked up, since Coin parses it as a number.
		/// </summary>
		public static string UnsubmittedCoupons
		{
			// Only an empty stored value becomes "0"; any other text, even text that is not a
			// number, comes back unchanged.
			get{ string coupons = KMPrefs.GetString("unsubmitted_coupons"); return coupons.Equals(string.Empty) ? "0" : coupons; }
			set{ KMPrefs.SetString("unsubmitted_coupons", value); }
		}

		/// <summary>
		/// The same id the login and submit forms send as uuid, so the submit signature matches it.
		/// </summary>
		public static string DeviceUuid { get{ return SystemInfo.deviceUniqueIdentifier; } }

		public static bool isUserActive() {
			// Setting SessionKey to "" or deleting "session_key" makes this return false.
			return !SessionKey.Equals(string.Empty);
		}

		public static void saveEmailAndMobile(User user) {
			Email = user.email;
			Mobile = user.mobile;
		}

		/// <summary>
		/// Stores the account details answer (account/get), power-up counts included. Lives stay the
		/// device's own.
		/// </summary>
		public static void saveUserData(string account) {
			// Parsed once for the nested powerups object; the flat fields go through
			// Utils.parseJson, which gives "" for a missing field or a body that is not a JSON
			// object instead of throwing.
			JSONNode powerups = JSONNode.Parse(account)["powerups"];
			Email = Utils.parseJson(account, "email");
			Mobile = Utils.parseJson(account, "mobile");
			Firstname = Utils.parseJson(account, "firstname");
			// Firstname has to be saved first, because this line reads it back through its getter.
			// Firstname "X" and lastname "Y" give "X Y"; a missing lastname leaves "X " with a
			// trailing space.
			Fullname = Firstname + " " + Utils.parseJson(account, "lastname");
			Gender = Utils.parseJson(account, "gender");
			Birthday = Utils.parseJson(account, "birthday");
			Address = Utils.parseJson(account, "address");
			Region = Utils.parseJson(account, "region");
			KMID = Utils.parseJson(account, "kmid");
			Level = Utils.parseJson(account, "level");
			Coupons = Utils.parseJson(account, "coupons");
			// The stored entries come from the answer's total_entries field, not from a field
			// named entries.
			Entries = Utils.parseJson(account, "total_entries");
			// An array such as [0,1,0,0,0] comes back from parseJson as its compact JSON text
			// "[0,1,0,0,0]". Sponsor.setWatchedVideoCMS later splits that text.
			KMPrefs.SetString("watched_videos", Utils.parseJson(account, "watched_videos"));
			// The counts sit inside powerups under the price codes, so {"powerups":{"PU01":2}}
			// sets ItemOneCount to 2.
			PowerUp.ItemOneCount = powerups[PowerUp.POWERUP1_PRICE].AsInt;
			PowerUp.ItemTwoCount = powerups[PowerUp.POWERUP2_PRICE].AsInt;
			PowerUp.ItemThreeCount = powerups[PowerUp.POWERUP3_PRICE].AsInt;
		}

		public static void deleteUserPrefs() {
			foreach (string key in USER_KEYS)
				KMPrefs.DeleteKey(key);
		}
	}
}
