/*
 * Ends the level when the Player or SuperTobz object enters this trigger. It stops play, marks the
 * win in PlayerPrefs, shows the trivia panel and saves the level. It then sets up the
 * congratulations screen from the entries collected during this play.
 */
using UnityEngine;
using Alnovio.PossibleGame;

namespace Alnovio.PossibleGame {
public class FinishLevelTrigger : MonoBehaviour {

	void OnTriggerEnter2D(Collider2D coll)
	{

            // Read before the tag check; Data.SaveData later receives this value as the level.
            int level = PlayerPrefs.GetInt("json");
        L.debug(this.GetType().Name, "OnTriggerEnter2D()");
		if (coll.gameObject.tag == "Player" || coll.gameObject.tag == "SuperTobz") {
			GameManager.Instance.tapToStart = false;
            L.debug("Finished Level");
            // Save writes JustWon to disk immediately.
            PlayerPrefs.SetInt("JustWon", 1);
            PlayerPrefs.Save();
            GUIManager.Instance.ShowTrivia(true);

                Data.SaveData(level, true, 3);

                CollectedEntries collEntries = FindObjectOfType<CollectedEntries>();
                Data.entriesTotal();



                // Submit is enabled only when at least one entry was collected during this play.
                int recentEntries = collEntries.PlayerEntriesList.Count;
                if (recentEntries == 0)
                {
                    GUIManager.Instance.submitAtCongrats.interactable = false;

                }
                else
                {
                    GUIManager.Instance.submitAtCongrats.interactable = true;
                }

                string levelNumber = PlayerPrefs.GetString("LoadLevelJson");

                // LoadLevelJson holds the level index as text; when it is 42 the proceed button is
                // hidden.
                int levelindex = int.Parse(levelNumber);

                if (levelindex == 42)
                {
                    GUIManager.Instance.levelProceedBtn.SetActive(false);
                }
		}
	}
}
}
