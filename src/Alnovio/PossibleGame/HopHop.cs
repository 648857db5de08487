/*
 * Moves a character that hops forward on its own once a tap has started the game. Each frame
 * AutoJump starts a Hop coroutine if none is running, taking the landing height from the jumpUp
 * and jumpDown flags that the jump triggers set on GameManager. Hop carries the character along a
 * sine arc to that point over timerNormal seconds, and the hopping flag keeps hops from
 * overlapping. MainActionStart sets tapToStart and plays the hop sound, and Update stops that
 * sound on every frame while tapToStart is false.
 */
using UnityEngine;
using System.Collections;

namespace Alnovio.PossibleGame {
public class HopHop : PlayableCharacter
{
    /// <summary>
    /// True while a Hop coroutine runs; both AutoJump and Hop check it so only one hop moves the
    /// character at a time.
    /// </summary>
    bool hopping;
    public Transform groundCheckTransform;
    public LayerMask groundCheckLayerMask;
    /// <summary>
    /// Peak height of the arc, added above the straight line between start and landing point.
    /// </summary>
    public float hopHeight = 1.0f;
    public float jumpNormal_X = 1.5f;
    /// <summary>
    /// Absolute world Y that flat and downward hops land at; it replaces Y rather than offsetting
    /// it.
    /// </summary>
    public float jumpNormal_Y = -2.6f;
    public float jumpUp_Y = -2.0f;
    /// <summary>
    /// Seconds each hop takes.
    /// </summary>
    public float timerNormal = 0.9f;

    // Update is called once per frame
    protected override void Update()
    {
        AutoJump();
        UpdateAnimator();
        UpdateGroundedStatus();
        if (!GameManager.Instance.tapToStart) {
            AudioSource hopStart = GetComponent<AudioSource>();
            hopStart.Stop();
        }
    }

    public void AutoJump() {
       
        if (GameManager.Instance.tapToStart) {
            if (false == hopping) {
                Vector3 jump = transform.position;
                    // X moves forward by a fixed step of 1.54, 1.53 or 1.5 units, depending on the
                    // branch, and Y is set to an absolute height.
                    if (GameManager.Instance.jumpUp) {
                        Debug.Log("Jumper UP: "+jump.y);
                        jump.x += 1.54f;
                        jump.y = jumpUp_Y;
                        jump.z = 0;
                    StartCoroutine(Hop(jump, timerNormal));
                    }
                    else if (GameManager.Instance.jumpDown) {
                        
                        Debug.Log("Jumper DOWN: "+jump.x);
                        jump.x += 1.53f;
                        jump.y = jumpNormal_Y;
                        jump.z = 0;
                    StartCoroutine(Hop(jump, timerNormal));
                    }
                    else {
                        Debug.Log("Jumper ELSE: "+jump.x);
                        jump.x += 1.5f;
                        jump.y = jumpNormal_Y;
                        jump.z = 0;
                    StartCoroutine(Hop(jump, timerNormal));
                    }
               
            }
        }
    }

    IEnumerator Hop(Vector3 dest, float time) {
        if (true == hopping)
        {
            yield break;
        }
        hopping = true;
        Vector3 startPos = transform.position;
        float timer = 0;
        // Timer runs from 0 to 1 over time seconds. For example, with time 0.9 at 60 fps it grows
        // by about 0.0185 per frame, so a hop lasts about 54 frames. Sin(PI*timer) is 0 at both
        // ends and equals hopHeight at 0.5, which gives the arc.
        while (timer <= 1.0f)
        {
            float height = Mathf.Sin(Mathf.PI * timer) * hopHeight;
            transform.position = Vector3.Lerp(startPos, dest, timer) + Vector3.up * height;
            timer += Time.deltaTime / time;
            yield return null;
        }
        // Clearing the flag only after the loop lets the next frame's AutoJump begin the following
        // hop.
        hopping = false;
    }


    

    public override void MainActionStart()
    {
        // Each main action starts play and plays the hop sound from this object's AudioSource.
        GameManager.Instance.tapToStart = true;
        if (GameManager.Instance.tapToStart)
        {
            AudioSource hopStart = GetComponent<AudioSource>();
            hopStart.Play();
        }

    }

    public override void MainActionEnd()
    {
        
            
       
    }

    void UpdateGroundedStatus()
    {
        // Grounded when any collider on groundCheckLayerMask is within 0.1 units of
        // groundCheckTransform; the result also sets the Animator's Grounded bool.
        _grounded = Physics2D.OverlapCircle(groundCheckTransform.position, 0.1f, groundCheckLayerMask);
        CorgiTools.UpdateAnimatorBool(_animator, "Grounded", _grounded);
    }



    protected override void UpdateAllMecanimAnimators () {}

    public virtual void GameStart(){}

    /// <summary>
    /// Subscribing in OnEnable and unsubscribing in OnDisable means a disabled character receives
    /// no GameStart calls.
    /// </summary>
    void OnEnable() {
		EventManager.GameStart += GameStart;
	}

	void OnDisable() {
		EventManager.GameStart -= GameStart;
	}

}

}
