using UnityEngine;

namespace Alnovio.PossibleGame
{
	public class LevelManager : MonoBehaviour
	{
		public static LevelManager Instance;

		public bool isTimerStop;
		public float Speed = 1f;
		public int jumpedTime;

		void Awake()
		{
			Instance = this;
		}
	}
}
