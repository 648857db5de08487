/*
 * Toggles a dropdown on pointer down, then eases the Container child's vertical scale toward 1
 * when open or 0 when closed on every frame. The Image child is shown only while the dropdown is
 * open.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DropdownScript: MonoBehaviour, IPointerEnterHandler,IPointerExitHandler,IPointerDownHandler {

	private RectTransform container;
	private RectTransform background;
	private GameObject image;
	private bool isOpen;

	const string CONTAINER = "Container";
	const string IMAGE = "Image";

	// Use this for initialization
	void Start () {

		// These lookups need children named exactly Container and Image.
		container = transform.FindChild(CONTAINER).GetComponent<RectTransform>();
		background = transform.FindChild(IMAGE).GetComponent<RectTransform>();
		image = transform.FindChild(IMAGE).gameObject;
		isOpen = false;
	}
	
	// Update is called once per frame
	void Update () {

		openDropDown(container);
		image.SetActive(isOpen);
	}

	//	SMOOTH OPEN
	private void openDropDown(RectTransform obj)
	{
		var scale = obj.localScale;
		// Lerp with factor deltaTime*24 covers part of the remaining gap each frame. At 60 fps
		// that is 40%, so the scale eases toward its target; below 24 fps the factor clamps and
		// the target is reached at once.
		scale.y = Mathf.Lerp(scale.y,isOpen ? 1:0 ,Time.deltaTime * 24);
		obj.localScale = scale;
	}


	#region EVENT SYSTEM
	public void OnPointerEnter(PointerEventData eventData)
	{}
	
	public void OnPointerExit(PointerEventData eventData)
	{}
	
	public void OnPointerDown(PointerEventData eventData)
	{
		// Flips the state, and the next Update starts animating toward it.
		if(isOpen)
		{	isOpen = false;}
		else
		{	isOpen = true; }
	}
	#endregion

}
