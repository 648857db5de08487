using UnityEngine;

namespace Alnovio.PossibleGame
{
	/// <summary>
	/// Level progress and the entries picked up per sponsor (KMPrefs keys "701" to "704").
	/// </summary>
	public class Data {

		/// <summary>
		/// Keeps the highest level saved as PlayerPrefs "HighestLevel", which the submit sends.
		/// </summary>
		public static void SaveData(int level, bool unlocked, int stars) {
			if (unlocked && level > PlayerPrefs.GetInt("HighestLevel")) {
				PlayerPrefs.SetInt("HighestLevel", level);
				PlayerPrefs.Save();
			}
		}

		public static void entriesTotal() {
			int total = 0;
			for (int i = 701; i < 705; i++)
				total += KMPrefs.GetInt(i.ToString());
			UserPrefs.UnsubmittedEntries = total.ToString();
		}

		public static void clearEntries() {
			for (int i = 701; i < 705; i++)
				KMPrefs.DeleteKey(i.ToString());
		}
	}
}
