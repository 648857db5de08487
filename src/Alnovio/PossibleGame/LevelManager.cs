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

		/// <summary>
		/// A level starts with the power-ups switched off; the in-game buttons switch them on.
		/// </summary>
		void Awake()
		{
			Instance = this;
			PowerUp.Item1_Activated = PowerUp.FlyingPUActivated = PowerUp.RevivePUActivated = 0;
		}
	}
}
