/*
 * Attaches one StoreItemData record to a scene object.
 */
using UnityEngine;

namespace Alnovio.PossibleGame
{
	public class StoreItemObject : MonoBehaviour
	{
		public StoreItemData StoreItemData;
	}
}
