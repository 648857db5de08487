/*
 * Drives the menus and panels of the game scene: each public method switches which panels are
 * active and fills their texts from UserPrefs and KMPrefs values, and buttons or other scripts
 * reach it through the static instance. Awake publishes that instance and, when a session key is
 * stored, hides the login button and may open verification. Start then seeds default lives and
 * audio settings and reads one-shot prefs flags to choose the opening panel. Registration and
 * login inputs are emptied each time their panels open, and the region dropdown switches between a
 * five-option list with a placeholder and a four-option list without it. Count texts get thousands
 * commas from allowThousands.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Alnovio.PossibleGame
{
    public class UIManagerGameScene : MonoBehaviour
    {
        /// <summary>
        /// Copied into the appVersion label by setStartingLives when the scene starts.
        /// </summary>
        public string version = "6.0.6";

        [SerializeField]
        public GameObject registrationPanel;

        [SerializeField]
        public InputField firstnameInput;

        [SerializeField]
        public InputField middlenameInput;

        [SerializeField]
        public InputField lastnameInput;

        [SerializeField]
        public InputField mobileNumberInputReg;

        [SerializeField]
        public InputField emailAddressInputReg;

        [SerializeField]
        public InputField birthdayMonthInput;

        [SerializeField]
        public InputField birthdayDayInput;

        [SerializeField]
        public InputField birthdayYearInput;

        [SerializeField]
        public InputField addressInputReg;

        [SerializeField]
        public Dropdown regionDropDownReg;

        [SerializeField]
        public Button registerBtn;

        [SerializeField]
        public Toggle maleToggle;

        [SerializeField]
        public Toggle femaleToggle;

        [SerializeField]
        public Toggle tacToggle;

        [SerializeField]
        public Scrollbar regScroll;

        /// <summary>
        /// Guards resetDropdown(true): true means the placeholder list is in place and may be
        /// replaced once. resetDropdown sets it false after replacing the list and true again after
        /// restoring the placeholder.
        /// </summary>
        [SerializeField]
        public bool clickedOnce = true;

        [SerializeField]
        public Text popupMessage;

        [SerializeField]
        public Text popupTitle;

        [SerializeField]
        public GameObject popupMessagePanel;

        [SerializeField]
        public Button goToLoginBtn;

        [SerializeField]
        public Button goToRegistrationBtn;

        [SerializeField]
        public Button goToUserProfileBtn;

        [SerializeField]
        public Button loginBtn;

        [SerializeField]
        public Button closeBtn;

        [SerializeField]
        public Button goToEditProfilePanelBtn;

        [SerializeField]
        public Button verifyBtn;

        [SerializeField]
        public Button updateBtn;

        [SerializeField]
        public InputField emailAddressInputLogin;

        [SerializeField]
        public InputField mobileNumberInputLogin;

        [SerializeField]
        public InputField nameInput;

        [SerializeField]
        public InputField addressInputProfile;

        [SerializeField]
        public GameObject menuPanel;

        [SerializeField]
        public GameObject loginPanel;

        [SerializeField]
        public GameObject userProfilePanel;

        [SerializeField]
        public GameObject editProfilePanel;

        [SerializeField]
        public GameObject loadingPanel;

        [SerializeField]
        public GameObject verificationPanel;

        [SerializeField]
        public GameObject weeklyObjectivesPanel;

        [SerializeField]
        public GameObject tacPanel;

        [SerializeField]
        public GameObject howToPlay;

        [SerializeField]
        public Text emailAddressText;

        [SerializeField]
        public Text nameTextEdit;

        [SerializeField]
        public Text nameText;

        [SerializeField]
        public Text genderText;

        [SerializeField]
        public Text birthdateText;

        [SerializeField]
        public InputField mobileNumberInputProfile;

        [SerializeField]
        public InputField vericationCodeInput;

        [SerializeField]
        public Dropdown regionDropDownEdit;

        [SerializeField]
        public Text weeklyObjectiveDateText;

        [SerializeField]
        public Text couponsText;

        [SerializeField]
        public Text levelsText;

        [SerializeField]
        public Text videosText;

        [SerializeField]
        public Text playDaysText;

        [SerializeField]
        public Text gmaCouponsText;

        [SerializeField]
        public Text digitalEntriesText;

        [SerializeField]
        public Text profileSubmittedEntriesText;

        [SerializeField]
        public Text profileEarnedEntriesText;

        [SerializeField]
        public Text profileLivesText;

        [SerializeField]
        public Text kmIdText;

        [SerializeField]
        public Text kmIdEdit;

        [SerializeField]
        public Text unsubmittedCoupons;

        [SerializeField]
        public GameObject androidTacText;

        [SerializeField]
        public GameObject iosTacText;

        [SerializeField]
        public GameObject androidContentText;

        [SerializeField]
        public GameObject iosContentText;

        /// <summary>
        /// Set in Awake to the instance that woke last; checkSubmitButton and showProgressBar reach
        /// fields through it, so it must be set before they run.
        /// </summary>
        public static UIManagerGameScene instance;

        [SerializeField]
        public GameObject progressBar;

        [SerializeField]
        public GameObject mainPanel;

        [SerializeField]
        public GameObject progressBarPanel;

        [SerializeField]
        public GameObject aboutPanel;

        [SerializeField]
        public GameObject submitEntriesPanel;

        [SerializeField]
        public Text submittedCoupons;

        [SerializeField]
        public Text submittedEntries;

        /// <summary>
        /// Holds only the most recent progress bar copy made by showProgressBar, and that copy is
        /// the one a hide call destroys.
        /// </summary>
        private GameObject progressBarUi;
        public bool fromLogin = false;
        public bool fromAbout = false;

        private GameObject gameObj;
        private Button dropdownMenu;

        [SerializeField]
        public GameObject aboutContainerPanel;

        [SerializeField]
        public GameObject mechanicsContainerPanel;

        [SerializeField]
        public GameObject popContainerPanel;

        [SerializeField]
        public GameObject successVerificationPanel;

        [SerializeField]
        public GameObject howToPlayImage;

        [SerializeField]
        public Sprite levelSelectionSprite;

        [SerializeField]
        public Sprite gameplaySprite;

        [SerializeField]
        public Sprite levelSelectionSpriteBtnEnable;

        [SerializeField]
        public Sprite gameplaySpriteBtnEnable;

        [SerializeField]
        public Sprite controlsSpriteBtnEnable;

        [SerializeField]
        public Sprite levelSelectionSpriteBtnDisable;

        [SerializeField]
        public Sprite gameplaySpriteBtnDisable;

        [SerializeField]
        public Sprite controlsSpriteBtnDisable;

        [SerializeField]
        public GameObject levelSelectionBtn;

        [SerializeField]
        public GameObject gameplayBtn;

        [SerializeField]
        public GameObject controlsBtn;

        [SerializeField]
        public GameObject mechanicsPanel;

        [SerializeField]
        public GameObject imageContainer;

        [SerializeField]
        public GameObject scrollContainer;

        [SerializeField]
        public GameObject dropdownLabel;

        [SerializeField]
        public GameObject popupWarningPanel;

        [SerializeField]
        public GameObject popupLogoutPanel;

        [SerializeField]
        public Text progressText;

        [SerializeField]
        public Text dropdownTitle;

        [SerializeField]
        public Text warningText;

        [SerializeField]
        public Button submitBtn;

        [HideInInspector]
        public bool atLevelSelect = false;

        [SerializeField]
        public Text appVersion;

        [SerializeField]
        public GameObject reminderPopUp;

        [SerializeField]
        public Text reminderMsg;

        private void Awake()
        {
            // Awake runs before Start, so the session check and any verification panel it opens
            // happen before Start's flag handling opens other panels.
            instance = this;
            checkIfActiveUser();
            

        }
        
        private void Start()
        {
            // Defaults are written first, before any flag-driven panel opens.
            setStartingLives();
            checkMusicSFXSetting();

            // Start reads one-shot flags from prefs to pick the opening panel. The go-to methods
            // reset the profile and guest flags; the win-more and how-to-play flags stay until
            // closeAbout or the Menu button reads them to unload the scene, and reset them there.
            if(KMPrefs.GetInt("WinMoreC") == 1)
            {
                // The win-more flag swaps the about panel's content to the pop container before
                // showing it. It is checked apart from the profile/how-to branch below, so both
                // can apply.
                showPopContainerPanel();
                goToAboutPanel();
            }

            // toProfile wins over toHow when both are 1. The guest flags after it are checked on
            // their own, so several panels can end up active together.
            if(KMPrefs.GetInt("toProfile") == 1)
            {
                goToUserProfile();
                L.debug("Profile");
            }
            else if(KMPrefs.GetInt("toHow") == 1)
            {
                goToHowToPlay();
                L.debug("HowTo");
            }

            if(KMPrefs.GetInt("GuestSubmit") == 1)
            {
                goToLogin();
            }

            if (KMPrefs.GetInt("GuestRegister") == 1)
            {
                goToRegistrationGuest();
            }
        }

        /// <summary>
        /// Seeds the lives pref with "7" only when the stored string is missing or not an integer;
        /// a stored "0" parses and is kept. It also shows version in appVersion.
        /// </summary>
        private void setStartingLives()
        {
            int storedLives;
            bool hasRemainingLives = int.TryParse(KMPrefs.GetString("lives"), out storedLives);
            // storedLives is 0 whenever the parse fails, so this log shows 0 for a missing or
            // non-numeric value.
            L.debug("LIFE COUNT: "+storedLives);
            appVersion.text = version;
            if(!hasRemainingLives)
            {
                Alnovio.PossibleGame.KMPrefs.SetString("lives", "7");
            }
        }

        /// <summary>
        /// Each audio flag defaults to 1 only when its key is absent, so a stored 0 survives
        /// restarts.
        /// </summary>
        public void checkMusicSFXSetting()
        {
            if (!PlayerPrefs.HasKey("SFX"))
            {
                PlayerPrefs.SetInt("SFX", 1);
            }
            if (!PlayerPrefs.HasKey("Music"))
            {
                PlayerPrefs.SetInt("Music", 1);
            }
        }

        /// <summary>
        /// Shows the generic popup with the given text; popupTitle is left as it was.
        /// </summary>
        public void displayPopupMessage(string message)
        {
            popupMessagePanel.SetActive(true);
            popupMessage.text = message;
        }

        /// <summary>
        /// Clearing GuestSubmit makes the login redirect in Start fire only once. The login inputs
        /// are emptied on every visit.
        /// </summary>
        public void goToLogin()
        {
            menuPanel.SetActive(false);
            loginPanel.SetActive(true);
            KMPrefs.SetInt("GuestSubmit", 0);
            clearLoginFields();
        }

        /// <summary>
        /// prevPanel must be non-null because its name is read. The name is stored under
        /// prev_panel, and the panel is hidden before registration opens.
        /// </summary>
        public void goToRegistration(GameObject prevPanel)
        {
            L.debug("PREVIOUS PANEL", prevPanel.name);
            KMPrefs.SetString("prev_panel", prevPanel.name);
            prevPanel.SetActive(false);
            registrationPanel.SetActive(true);
            // Resets the form's scroll position to value 1, clears GuestRegister and empties every
            // registration input.
            regScroll.value = 1;
            KMPrefs.SetInt("GuestRegister", 0);
            clearRegFields();
        }

        /// <summary>
        /// Guest variant called from Start: it opens registration over whatever is showing, hides
        /// no panel and stores no prev_panel.
        /// </summary>
        public void goToRegistrationGuest()
        {
            registrationPanel.SetActive(true);
            regScroll.value = 1;
            KMPrefs.SetInt("GuestRegister", 0);
            clearRegFields();
        }

        /// <summary>
        /// Fills the profile panel from UserPrefs each time it opens, passing entry and coupon
        /// counts through allowThousands. It then sets the submit button's state from the
        /// unsubmitted_entries pref.
        /// </summary>
        public void goToUserProfile()
        {
            userProfilePanel.SetActive(true);
            KMPrefs.SetInt("toProfile", 0);
            nameText.text = "Welcome, " + UserPrefs.Firstname + "!";
            profileSubmittedEntriesText.text = allowThousands(UserPrefs.Entries);
            profileLivesText.text = "x " + UserPrefs.Lives;
            profileEarnedEntriesText.text = allowThousands(UserPrefs.UnsubmittedEntries);
            kmIdText.text = "Your KM ID is " + UserPrefs.KMID;
            unsubmittedCoupons.text = allowThousands(UserPrefs.UnsubmittedCoupons);
            
            L.debug("UNSUBMITTED Entries: " + UserPrefs.UnsubmittedEntries);
            L.debug("UNSUBMITTED Coupons: " + UserPrefs.UnsubmittedCoupons);
            L.debug("TOTAL Coupons: " + UserPrefs.Coupons);
            checkSubmitButton();
        }

        /// <summary>
        /// Inserts commas by string length alone. Strings of 4 to 6 characters get one comma, for
        /// example "12345" becomes "12,345". Strings of 7 to 9 get two. Strings of 3 or fewer, or
        /// 10 or more, come back unchanged. str must not be null because its Length is read.
        /// </summary>
        private string allowThousands(string str)
        {
            string value = str;
            if ((str.Length > 3) && (str.Length == 4))
            {
                value = str.Insert(1, ",");
            }
            if ((str.Length > 3) && (str.Length == 5))
            {
                value = str.Insert(2, ",");
            }
            if ((str.Length > 3) && (str.Length == 6))
            {
                value = str.Insert(3, ",");
            }
            if ((str.Length > 6) && (str.Length == 7))
            {
                // Inserting the right-hand comma first keeps index 1 valid: "1234567" becomes
                // "1234,567" and then "1,234,567". The reverse order would shift the second index.
                value = str.Insert(4, ",").Insert(1,",");
            }
            if ((str.Length > 6) && (str.Length == 8))
            {
                value = str.Insert(5, ",").Insert(2, ",");
            }
            if ((str.Length > 6) && (str.Length == 9))
            {
                value = str.Insert(6, ",").Insert(3, ",");
            }
            return value;
        }

        /// <summary>
        /// Hides the menu and shows the how-to-play panel; showHowToPlayImage sets the tab shown
        /// inside it.
        /// </summary>
        public void goToHowToPlay()
        {
            menuPanel.SetActive(false);
            howToPlay.SetActive(true);
        }

        public void goToEditProfilePanel()
        {
            editProfilePanel.SetActive(true);
        }

        /// <summary>
        /// Also empties the code input, so a code typed on an earlier visit does not stay in the
        /// field.
        /// </summary>
        public void showVerificationPanel()
        {
            registrationPanel.SetActive(false);
            verificationPanel.SetActive(true);
            vericationCodeInput.text = string.Empty;
        }

        /// <summary>
        /// Shows the Android text variant and hides the iOS one, whatever the platform.
        /// </summary>
        public void showTac()
        {
            tacPanel.SetActive(true);
            androidContentText.SetActive(true);
            iosContentText.SetActive(false);
        }

        /// <summary>
        /// With show true it activates the panel, instantiates a fresh copy of the progressBar
        /// prefab under it, anchors it at (0,0) and sets the caption. With show false it destroys
        /// the kept copy and hides the panel.
        /// </summary>
        public void showProgressBar(string text, bool show)
        {
            if (show)
            {
                progressBarPanel.SetActive(true);
                progressBarUi = Instantiate(progressBar);
                // Passing worldPositionStays false keeps the prefab's local layout instead of its
                // world position under the new parent.
                progressBarUi.transform.SetParent(instance.progressBarPanel.transform, false);
                var rt = progressBarUi.GetComponent<RectTransform>();
                rt.anchoredPosition = new Vector2(0, 0);
                progressText.text = text;    
            }
            else
            {
                Destroy(progressBarUi);
                progressBarPanel.SetActive(false);
            }
        }

        /// <summary>
        /// Resets every registration input, both gender toggles and the terms toggle. It rebuilds
        /// the region dropdown with its placeholder via resetDropdown(false).
        /// </summary>
        private void clearRegFields()
        {
            firstnameInput.text = string.Empty;
            middlenameInput.text = string.Empty;
            lastnameInput.text = string.Empty;
            birthdayMonthInput.text = string.Empty;
            birthdayDayInput.text = string.Empty;
            birthdayYearInput.text = string.Empty;
            maleToggle.isOn = false;
            femaleToggle.isOn = false;
            addressInputReg.text = string.Empty;
            mobileNumberInputReg.text = string.Empty;
            emailAddressInputReg.text = string.Empty;
            resetDropdown(false);
            tacToggle.isOn = false;
        }

        private void clearLoginFields()
        {
            emailAddressInputLogin.text = string.Empty;
            mobileNumberInputLogin.text = string.Empty;
        }

        /// <summary>
        /// Shows or hides the whole button object rather than changing interactable, unlike
        /// checkSubmitButton.
        /// </summary>
        public void enableButton(Button btn, bool enable)
        {
            btn.gameObject.SetActive(enable);
        }

        public void goToAboutPanel()
        {
            menuPanel.SetActive(false);
            aboutPanel.SetActive(true);
        }

        /// <summary>
        /// A non-empty stored session key counts as an active user: the login button is hidden, and
        /// verification opens if the stored flag asks for it. SessionKey must not be null, since
        /// Equals is called on it.
        /// </summary>
        private void checkIfActiveUser()
        {

            if(!UserPrefs.SessionKey.Equals(string.Empty))
            {
                L.debug("HAS ACTIVE USER", UserPrefs.SessionKey);
                enableButton(goToLoginBtn, false);
                needToVerify();
            }
            else
            {
                L.debug("NO ACTIVE USER", UserPrefs.SessionKey);
            }
        }

        /// <summary>
        /// Hides the login panel, then hides the progress bar panel and destroys its current copy.
        /// </summary>
        public void hideMenuPanel()
        {
            loginPanel.SetActive(false);
            showProgressBar(string.Empty, false);
        }

        /// <summary>
        /// Only the exact string "true" opens verification; any other value, including "True", does
        /// nothing.
        /// </summary>
        private void needToVerify()
        {
            if (UserPrefs.NeedToVerify.Equals("true"))
            {
                showVerificationPanel();
            }
        }

        /// <summary>
        /// Shows fixed x1 counts rather than values read from prefs.
        /// </summary>
        public void showSubmittedEntries()
        {
            submitEntriesPanel.SetActive(true);
            submittedCoupons.text = "x1";
            submittedEntries.text = "x1";
        }

        public void showAboutContainerPanel(GameObject obj)
        {
            obj.SetActive(false);
            aboutContainerPanel.SetActive(true);
        }

        /// <summary>
        /// Sets fromAbout before swapping the about container for the mechanics one. It shows the
        /// Android terms text and hides the iOS one.
        /// </summary>
        public void showMechanicsContainerPanel()
        {
            fromAbout = true;
            aboutContainerPanel.SetActive(false);
            mechanicsContainerPanel.SetActive(true);
            androidTacText.SetActive(true);
            iosTacText.SetActive(false);
        }

        /// <summary>
        /// Same swap as the mechanics variant but to the pop container; Start uses it when the
        /// win-more flag is set.
        /// </summary>
        public void showPopContainerPanel()
        {
            fromAbout = true;
            aboutContainerPanel.SetActive(false);
            popContainerPanel.SetActive(true);
        }

        public void showSuccessVerification()
        {
            verificationPanel.SetActive(false);
            successVerificationPanel.SetActive(true);
        }

        /// <summary>
        /// Highlights the chosen tab's button sprite and dims the other two. LevelSelection and
        /// Gameplay show the image container with the matching picture. Controls shows the scroll
        /// container and leaves the picture as it was. Any other value changes nothing.
        /// </summary>
        public void showHowToPlayImage(HowToPlayButtons btn)
        {
            switch (btn)
            {
                case HowToPlayButtons.LevelSelection:
                    scrollContainer.SetActive(false);
                    imageContainer.SetActive(true);
                    howToPlayImage.GetComponent<Image>().sprite = levelSelectionSprite;
                    levelSelectionBtn.GetComponent<Image>().sprite = levelSelectionSpriteBtnEnable;
                    gameplayBtn.GetComponent<Image>().sprite = gameplaySpriteBtnDisable;
                    controlsBtn.GetComponent<Image>().sprite = controlsSpriteBtnDisable;
                    break;
                case HowToPlayButtons.Gameplay:
                    scrollContainer.SetActive(false);
                    imageContainer.SetActive(true);
                    howToPlayImage.GetComponent<Image>().sprite = gameplaySprite;
                    levelSelectionBtn.GetComponent<Image>().sprite = levelSelectionSpriteBtnDisable;
                    gameplayBtn.GetComponent<Image>().sprite = gameplaySpriteBtnEnable;
                    controlsBtn.GetComponent<Image>().sprite = controlsSpriteBtnDisable;
                    break;
                case HowToPlayButtons.Controls:
                    imageContainer.SetActive(false);
                    scrollContainer.SetActive(true);
                    levelSelectionBtn.GetComponent<Image>().sprite = levelSelectionSpriteBtnDisable;
                    gameplayBtn.GetComponent<Image>().sprite = gameplaySpriteBtnDisable;
                    controlsBtn.GetComponent<Image>().sprite = controlsSpriteBtnEnable;
                    break;
            }   
        }

        public void showWinMorePrizesPanel()
        {
            mechanicsPanel.SetActive(true);
        }

        /// <summary>
        /// Opens a fixed web page through Application.OpenURL.
        /// </summary>
        public void viewAppPrizes()
        {
            Application.OpenURL("https://www.broadcaster.example/prizequiz/app");
        }

        /// <summary>
        /// Resets lives to "7" only when the stored value does not parse as an integer, then loads
        /// the SelectLevel scene; a parsed "0" is left as is.
        /// </summary>
        public void play()
        {
            if(!hasDeviceLives())
            {
                KMPrefs.SetString("lives", "7");
            }
            SceneManager.LoadScene("SelectLevel");
        }

        /// <summary>
        /// Reports whether the lives pref parses as an integer, not whether any lives remain: "0"
        /// gives true, while "" or "abc" gives false.
        /// </summary>
        private bool hasDeviceLives()
        {
            int storedLives;
            bool hasRemainingLives = int.TryParse(KMPrefs.GetString("lives"), out storedLives);
            L.debug("HAS DEVICE LIVES", hasRemainingLives);
            return hasRemainingLives;
        }

        /// <summary>
        /// Enables submit only for a parsed non-zero unsubmitted_entries value. A missing or
        /// unparsable value is rewritten as "0" and the button is disabled. For example, "5"
        /// enables it, while "abc" stores "0" and disables it.
        /// </summary>
        public void checkSubmitButton()
        {
            int entries;
            bool isEntriesValid = int.TryParse(KMPrefs.GetString("unsubmitted_entries"), out entries);
            L.debug("entries: "+ entries);
            if (isEntriesValid == false || entries == 0)
            {
                KMPrefs.SetString("unsubmitted_entries", "0");
                instance.submitBtn.interactable = false;
            }
            else
            {
                instance.submitBtn.interactable = true;
            }
        }

        /// <summary>
        /// reset false always rebuilds the five-option list with the placeholder at index 0,
        /// selects it and sets clickedOnce true. reset true acts only while clickedOnce is true: it
        /// replaces the list with the four regions and then clears clickedOnce, so repeated calls
        /// leave the list alone.
        /// </summary>
        public void resetDropdown(bool reset)
        {
            if(reset)
            {
                if (clickedOnce)
                {

                    // The caption is read before ClearOptions rebuilds the list it is drawn from,
                    // so the shown choice can be carried over.
                    string selected = regionDropDownReg.captionText.text;
                    regionDropDownReg.ClearOptions();
                    List<string> newOption = new List<string>();
                    newOption.Add("NCR");
                    newOption.Add("Luzon");
                    newOption.Add("Visayas");
                    newOption.Add("Mindanao");
                    regionDropDownReg.AddOptions(newOption);
                    // Indexes shift by one between the lists, for example NCR is 1 with the
                    // placeholder and 0 here. So the new value comes from getRegionIndex applied
                    // to the caption text, not from the old index.
                    regionDropDownReg.value = ValidateData.getRegionIndex(selected);
                    clickedOnce = false;

                }
            }
            else
            {
                regionDropDownReg.ClearOptions();
                List<string> newOption = new List<string>();
                newOption.Add("Select Area");
                newOption.Add("NCR");
                newOption.Add("Luzon");
                newOption.Add("Visayas");
                newOption.Add("Mindanao");
                regionDropDownReg.AddOptions(newOption);
                regionDropDownReg.value = 0;
                clickedOnce = true;
            }
            
            
            
        }

        /// <summary>
        /// Opens the warning popup and sets its message each call.
        /// </summary>
        public void showPopupWarningPanel(string msg)
        {
            popupWarningPanel.SetActive(true);
            warningText.text = msg;
        }

        /// <summary>
        /// Only activates the logout popup; removeLogoutPopup hides it again.
        /// </summary>
        public void showLogoutPopup()
        {
            popupLogoutPanel.SetActive(true);
        }

        public void removeLogoutPopup()
        {
            popupLogoutPanel.SetActive(false);
        }

        /// <summary>
        /// Opens the reminder popup with the given message.
        /// </summary>
        public void showReminderPanel(string msg)
        {
            reminderPopUp.SetActive(true);
            reminderMsg.text = msg;
        }
    }
}
