/*
 * Holds the entries picked up during the current play, starting as an empty list in Awake; each
 * PlayerEntries records a sponsor ID, a count and the day it was played.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Alnovio.PossibleGame {
[Serializable]
public class CollectedEntries : MonoBehaviour
{

	public List<PlayerEntries> PlayerEntriesList;

	void Awake(){

		PlayerEntriesList = new List<PlayerEntries>();

	}
	public class PlayerEntries{

		public int sponsorID;
		public int sponsorCount;
		public string playDate;

		//default constructor to initialize the object
		public PlayerEntries(int newSponsorID, int newSponsorCount, DateTime newPlayDate){
			this.sponsorID 	= newSponsorID;
			this.sponsorCount = newSponsorCount;
			// Kept as text in year-month-day form rather than as a DateTime.
			this.playDate = newPlayDate.ToString("yyyy-MM-dd");
		}

	}

}

}
