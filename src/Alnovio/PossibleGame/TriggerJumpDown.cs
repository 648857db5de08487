/*
 * Switches HopHop's next hops to downward landings by setting jumpDown and clearing jumpUp when
 * the player enters.
 */
using UnityEngine;

namespace Alnovio.PossibleGame {
public class TriggerJumpDown : MonoBehaviour {

    public void OnTriggerEnter2D(Collider2D collider)
    {

        if (collider.tag == "Player")
        {
            GameManager.Instance.jumpDown = true;
            GameManager.Instance.jumpUp = false;
        }
    }

}

}
