/*
 * When the player enters, shows the green pod and adds one to LevelManager's jump count; a Recycle
 * collider instead deactivates this trigger's object.
 */
using UnityEngine;

namespace Alnovio.PossibleGame {
public class PodTrigger : MonoBehaviour {
    public GameObject podGreen;
    void OnTriggerEnter2D(Collider2D coll)
    {
        if (coll.gameObject.tag == "Player")
        {
            podGreen.SetActive(true);

            LevelManager.Instance.jumpedTime++;
        }

        else if (coll.gameObject.tag == "Recycle")
        {
            this.gameObject.SetActive(false);
        }
    }

}

}
