/*
 * On pickup, adds a record to the scene's CollectedEntries list, then adds to the game's entry
 * total and to a running count stored under the sponsor ID as key.
 */
using UnityEngine;

namespace Alnovio.PossibleGame {
public class Entries : PickableObject
{
	public int DBSPonsorID;
	public int EntriesToAdd = 1;
    public int doubleEntries = 2;

	protected override void ObjectPicked ()
	{
        CollectedEntries collEntries = FindObjectOfType<CollectedEntries>();
        // The record always carries EntriesToAdd, even when the power-up branch below adds
        // doubleEntries to the totals.
        collEntries.PlayerEntriesList.Add(new CollectedEntries.PlayerEntries(DBSPonsorID, EntriesToAdd, System.DateTime.Now));

            if (PowerUp.Item1_Activated == 1)
            {
                GameManager.Instance.AddEntries(doubleEntries);
                SetEntriesCount(DBSPonsorID.ToString(), doubleEntries);
            }
            else
            {
                GameManager.Instance.AddEntries(EntriesToAdd);
                SetEntriesCount(DBSPonsorID.ToString(), EntriesToAdd);
            }
	}

	/// <summary>
	/// Adds count to the integer kept in KMPrefs under the sponsor ID's decimal text, so each
	/// sponsor keeps its own count.
	/// </summary>
	void SetEntriesCount(string id, int count){

		int entrs = KMPrefs.GetInt (id);

		entrs += count;

		KMPrefs.SetInt (id, entrs);

	}


}

}
