using UnityEngine;

namespace Alnovio.PossibleGame
{
	public class LevelManager : MonoBehaviour
	{
		public static LevelManager Instance;

		/// <summary>
		/// True while the level runs (no start countdown holds it back); ParallaxOffset scrolls only then.
		/// </summary>
		public bool isTimerStop = true;
		public float Speed = 1f;
		public int jumpedTime;

		void Awake()
		{
			Instance = this;
		}
	}
}
