using UnityEngine;

namespace Alnovio.PossibleGame
{
	public static class CorgiTools
	{
		/// <summary>
		/// Sets an animator's bool parameter; a character with no animator is left alone.
		/// </summary>
		public static void UpdateAnimatorBool(Animator animator, string parameterName, bool value)
		{
			if (animator != null)
				animator.SetBool(parameterName, value);
		}
	}
}
