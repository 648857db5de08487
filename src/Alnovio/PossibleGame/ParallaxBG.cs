/*
 * Moves this background piece to a fixed position near X 768 once it drifts past the left edge of
 * the main camera's view; crossing the right edge is only logged.
 */
using UnityEngine;
using Alnovio.PossibleGame;

namespace Alnovio.PossibleGame
{
public class ParallaxBG : MonoBehaviour
{
    Camera cam;
    public Transform target;
    Vector3 positionVector;
    private float PosVectorXAxis;

    
    // Use this for initialization
    void Start()
    {
        cam = Camera.main;
    }

    // Update is called once per frame
    void Update()
    {


        var viewpos = cam.WorldToViewportPoint(this.transform.position);
        // Viewport X is 0 at the camera's left edge and 1 at its right. When the move below runs,
        // X is negative, so the new X lands just under 768.1; for example, -0.2 gives 767.9, at Y
        // 39 and Z 2.5.
        PosVectorXAxis = 768.1f + viewpos.x;
        positionVector = new Vector3(PosVectorXAxis, 39f, 2.5f);

        if (viewpos.x < 0)
        {
            Debug.Log("i am to the left of the Camera");
            this.transform.position = positionVector;
        }
        if (viewpos.x > 1)
        {
            Debug.Log("I am to the right of the camera");
        }


    }

    void FixedUpdate()
    {




    }
}

}
