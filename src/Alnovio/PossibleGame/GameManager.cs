using UnityEngine;

namespace Alnovio.PossibleGame
{
	/// <summary>
	/// The running level's state: started by a tap, the next hop's height, and the points and
	/// entries picked up.
	/// </summary>
	public class GameManager : MonoBehaviour
	{
		public static GameManager Instance;

		public string GAME_SCENE = "Level 1";
		public string MORELIVES_SCENE = "MoreLives";
		public bool tapToStart;
		public bool jumpUp;
		public bool jumpDown;
		public int powerUpCost;
		public float Points { get; private set; }
		int entries;

		void Awake()
		{
			Instance = this;
		}

		public void AddPoints(int points)
		{
			Points += points;
		}

		public void AddEntries(int count)
		{
			entries += count;
		}

		public void UnPauseTobz()
		{
			Time.timeScale = 1f;
		}
	}
}
