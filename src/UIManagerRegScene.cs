/*
 * Runs the loading screen: Update moves the slider 1 per frame toward 300, and
 * SliderOnValueChanged loads GameScene once the value is exactly 300. A non-empty force_update
 * pref stops the advance for good. It is deleted so it is handled once, and the update popup
 * opens.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Alnovio.PossibleGame;

public class UIManagerRegScene : MonoBehaviour {

    public static UIManagerRegScene instance;

    [SerializeField]
    public Slider slider;

    [SerializeField]
    public GameObject sponsors;

    [SerializeField]
    public GameObject background;

    [SerializeField]
    public Sprite sprite;

    [SerializeField]
    public GameObject popupMessagePanel;

    [SerializeField]
    public Text popupMessage;

    [SerializeField]
    public bool stopLoading = false;

    private void Awake()
    {
        instance = this;
    }

    // Update is called once per frame
    void Update ()
    {
        if(stopLoading == false)
        {
            if(!KMPrefs.GetString("force_update").Equals(string.Empty))
            {
                stopLoading = true;
                showPopupMessage("Force Update.");
                KMPrefs.DeleteKey("force_update");
                L.debug("FORCE UPDATE PREFS");
            }
            // MoveTowards never overshoots and lands exactly on 300, so the equality test can
            // match; from 0 that takes 300 frames if the slider's range reaches 300.
            slider.value = Mathf.MoveTowards(slider.value, 300, 1f);
        }
        

    }

    public void SliderOnValueChanged()
    {
        if(slider.value == 300)
        {
            goToMainMenu();
            L.debug("LOADING BAR FINISH");
        }
    }

    private void goToMainMenu()
    {
        SceneManager.LoadScene("GameScene");
    }

    public void showSponsors()
    {
        sponsors.SetActive(true);
        background.GetComponent<Image>().sprite = sprite;
    }

    public void showPopupMessage(string msg)
    {
        popupMessagePanel.SetActive(true);
        popupMessage.text = "Update available. Download the new Prize Quiz mobile app.";
    }

    public void close(GameObject obj)
    {
        obj.SetActive(false);
    }
}
