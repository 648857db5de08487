/*
 * Hides the scroll-down button once the scrollbar reaches 0 and moves it down by half its range
 * per press; Unity clamps value to 0..1, so two presses from 1 reach the end.
 */
using UnityEngine;
using UnityEngine.UI;
using Alnovio.PossibleGame;

public class RegScrollButton : MonoBehaviour {


	public Scrollbar scrollBar;
	public GameObject scrollBtn;

	public RegScrollButton ()
	{
		
	}

	public void ScrollOnValueChanged (){



		if(scrollBar.value == 0){
			L.debug ("REG BOTTOM");
			scrollBtn.SetActive (false);
		}else{ 
			
			scrollBtn.SetActive (true);
		}

	}


	public void scrollDown()
	{
		float scrollPosition = 0.5f;
		L.debug ("SCROLL DOWN",scrollPosition);
		scrollBar.value -= scrollPosition;

	}


}
