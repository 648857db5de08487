using UnityEngine;

namespace Alnovio.PossibleGame
{
	/// <summary>
	/// A pickup: the player's contact picks it up once and hides it.
	/// </summary>
	public abstract class PickableObject : MonoBehaviour
	{
		protected virtual void OnTriggerEnter2D(Collider2D collider)
		{
			if (collider.tag == "Player")
			{
				ObjectPicked();
				gameObject.SetActive(false);
			}
		}

		protected abstract void ObjectPicked();
	}
}
