using System;

namespace Alnovio.PossibleGame
{
	/// <summary>
	/// The watched flags of the five sponsor videos, kept under the sponsors' names as LoadTVCActual
	/// keeps them.
	/// </summary>
	public class Sponsor {

		public static Sponsor instance = new Sponsor();
		static readonly string[] SPONSORS = { "del", "zonrox", "aji", "sting", "mechanics" };

		/// <summary>
		/// Sets the flags from the account's watched videos ("[0,1,0,0,0]") that saveUserData stored,
		/// and the watched count to match.
		/// </summary>
		public void setWatchedVideoCMS() {
			string[] watched = KMPrefs.GetString("watched_videos").Trim('[', ']').Split(',');
			int total = 0;
			for (int i = 0; i < SPONSORS.Length; i++) {
				int flag = 0;
				if (i < watched.Length)
					int.TryParse(watched[i], out flag);
				KMPrefs.SetInt(SPONSORS[i], flag);
				total += flag;
			}
			KMPrefs.SetInt("TotalNumVideo", total);
		}

		public string submitWatchedTVC() {
			return "[" + string.Join(",", Array.ConvertAll(SPONSORS, sponsor => KMPrefs.GetInt(sponsor).ToString())) + "]";
		}
	}
}
