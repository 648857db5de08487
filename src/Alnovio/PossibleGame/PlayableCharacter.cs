using UnityEngine;

namespace Alnovio.PossibleGame
{
	/// <summary>
	/// Base of the player's character: its animator, grounded state and main action.
	/// </summary>
	public class PlayableCharacter : MonoBehaviour
	{
		protected Animator _animator;
		protected bool _grounded;

		protected virtual void Awake()
		{
			_animator = GetComponent<Animator>();
		}

		protected virtual void Update()
		{
			UpdateAnimator();
		}

		protected virtual void UpdateAnimator()
		{
			UpdateAllMecanimAnimators();
		}

		protected virtual void UpdateAllMecanimAnimators() {}

		public virtual void MainActionStart() {}

		public virtual void MainActionEnd() {}
	}
}
