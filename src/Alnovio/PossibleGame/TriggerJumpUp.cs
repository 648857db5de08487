/*
 * Switches HopHop's next hops to upward landings by setting jumpUp and clearing jumpDown when the
 * player enters.
 */
using UnityEngine;

namespace Alnovio.PossibleGame {
public class TriggerJumpUp : MonoBehaviour {

    public void OnTriggerEnter2D(Collider2D collider)
    {

        if (collider.tag == "Player")
        {
            GameManager.Instance.jumpUp = true;

            GameManager.Instance.jumpDown = false;
        }
    }

}

}
