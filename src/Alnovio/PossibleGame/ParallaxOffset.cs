/*
 * Scrolls this renderer's texture sideways each physics step while LevelManager.isTimerStop and
 * tapToStart are both true, at Speed scaled by the level's speed.
 */
using UnityEngine;

namespace Alnovio.PossibleGame
{
public class ParallaxOffset : MonoBehaviour {

	public float Speed;

	public static ParallaxOffset CurrentParallaxOffset;
    
    protected float _position;

	protected virtual void Start()
	{
		// The most recently started instance becomes the static current one.
		CurrentParallaxOffset = this;
	}

	protected virtual void FixedUpdate()
	{
		if (LevelManager.Instance.isTimerStop == true && GameManager.Instance.tapToStart == true) {

			_position += Speed/300 * LevelManager.Instance.Speed * Time.fixedDeltaTime;
			// Keeps the offset within 0 to 1 by subtracting one, so 1.02 becomes 0.02.
			if (_position > 1.0f)
				_position--;

			GetComponent<Renderer>().material.mainTextureOffset = new Vector2(_position, 0);

		}

        

	}
}

}
