/*
 * Runs a store screen. On start and on every resume it gets a token, loads power-up prices and
 * costumes from the server and shows them, then uploads any coupons and entries still held on the
 * device. Each network step is a coroutine that starts the next one only on success, in the order
 * getToken, getPowerUpList, getCostumes, submit. The progress bar stays up until the end of that
 * chain or until the first error. A purchase runs a second chain, getToken with arguments and then
 * exchange, which logs in again and retries when the server reports an invalid session. Every API
 * callback writes into the one shared response field, and prices, names, ownership and session
 * data are kept in the static pref classes.
 */
using UnityEngine;
using UnityEngine.UI;
using Alnovio;

using System.Collections;
using System.Collections.Generic;

using SimpleJSON;
using System.Text;
using System;
using System.Globalization;

namespace Alnovio.PossibleGame {
  public class KMStoreGUI : MonoBehaviour {
      /// <summary>
      /// Set in Awake to the most recently awakened component, so the store can be reached
      /// statically.
      /// </summary>
      public static KMStoreGUI instance;

      [Header ("POWER UP 1")]
      public Text puName1;
      public Text puCost1;
      public Text puDescription1;

      [Space (10)]
      [Header ("POWER UP 2")]
      public Text puName2;
      public Text puCost2;
      public Text puDescription2;

      [Space (10)]
      [Header ("POWER UP 3")]
      public Text puName3;
      public Text puCost3;
      public Text puDescription3;

      [Space (10)]
      [Header ("KM CODE")]
      public InputField kmCodeInput;

      [Space (10)]
      [Header ("Stats")]
      public Text totalGMACoupons;

      [Space (10)]
      [Header ("Panels")]
      public GameObject successStatsPanel;
      /// <summary>
      /// One message panel with a title, a body and an image serves both success and error
      /// messages, and the sprite chosen tells them apart.
      /// </summary>
      public GameObject messagePanel;
      public Text messageTitle;
      public Text messageBody;
      public Image messageImage;
      public Sprite success;
      public Sprite error;
      public GameObject progressBarPanel;
      public GameObject powerUpsPanel;
      public GameObject costumePanel;

      [Space (10)]
      [Header ("Success Summary")]
      public Text s_lives;
      public Text s_totalGMACoupons;
      public Text s_pu1;
      public Text s_pu2;
      public Text s_pu3;

      [Header ("COSTUME 1")]
      public Text costumeName1;
      public Text costumePrice1;

      [Space (10)]
      [Header ("COSTUME 2")]
      public Text costumeName2;
      public Text costumePrice2;

      [Space (10)]
      [Header ("BUTTONS")]
      public Button powerUpBtn;
      public Button costumeBtn;
      public Button availableBtn;
      public Button exchangeBtnCostume1;
      public Button exchangeBtnCostume2;

      [Space (10)]
      [Header ("SPRITES")]
      public Sprite powerUpEnable;
      public Sprite powerUpDisable;
      public Sprite costumeEnable;
      public Sprite costumeDisable;
      public Sprite inUse;
      public Sprite available;

      [Space (10)]
      [Header ("COUNTER")]
      public Image counter1;
      public Image counter2;
      public Image counter3;

      /// <summary>
      /// progressBar is a prefab that is copied under progressBarPanel, and progressBarUi holds the
      /// live copy so it can be destroyed later.
      /// </summary>
      public GameObject progressBar;
      public GameObject itemObject;
      GameObject progressBarUi;

      /// <summary>
      /// Replaced with a new instance in Awake. Every server call shown here goes through it and
      /// reports back through a callback.
      /// </summary>
      public ApiCalls apiCalls;

      /// <summary>
      /// Written by the login callback and read right after login yields, to decide whether
      /// exchange or submit is retried.
      /// </summary>
      bool boolResponse;
      /// <summary>
      /// Shared by every coroutine here. Each API callback overwrites it, so its value only means
      /// something immediately after the yield that filled it. A null value, an empty string and
      /// words such as session_invalid each select a different branch in the callers.
      /// </summary>
      string response = string.Empty;

      /// <summary>
      /// Put at the front of the signature string built in signature(). encryptData and decryptData
      /// pass their own literal key instead of this field.
      /// </summary>
      private string ENCRYPTION_KEY = "YOUR_32_CHARACTER_ENCRYPTION_KEY";

      /// <summary>
      /// Filled by parseCostumes in the order the server lists the costumes. saveCostumePrefs
      /// copies only the first two entries into prefs.
      /// </summary>
      List<StoreItemData> costumesList = new List<StoreItemData>();

      private void Awake()
      {
          instance = this;
          apiCalls = new ApiCalls();
      }

      public void Start()
      {
          // Starts the load chain. The store content stays unfilled until getPowerUpList and
          // getCostumes finish.
          StartCoroutine(getToken());
      }

      void OnApplicationPause(bool loseFocus)
      {
          L.debug("OnApplicationPause()", loseFocus);

          // The platform passes false when the app regains focus. The whole load chain, including
          // the pending upload, then runs again on each resume.
          if (!loseFocus)
          {
            StartCoroutine( getToken());
          }
      }
      //--------------------------------------------------------------------------
      // SHOW SUCCESS PANEL W/ POPULATED VALUES
      //--------------------------------------------------------------------------
      public void successStatsPopUp()
      {
          // Shows fixed counts of 7 lives and 1 of each power-up, and only the coupon total comes
          // from prefs. The power-up prices are then refreshed with the saved discount.
          successStatsPanel.SetActive(true);
          s_lives.text = "7";
          s_totalGMACoupons.text = UserPrefs.Coupons;
          s_pu1.text = "1";
          s_pu2.text = "1";
          s_pu3.text = "1";

          updatePUCost();
      }
      //--------------------------------------------------------------------------
      // SUCCESSFUL BUY
      //--------------------------------------------------------------------------
      public void successBuy(string item, string price)
      {
          // Reads the balance again after updateCoupons has stored the server's new total, so the
          // header matches the purchase.
          totalGMACoupons.text = "x " + allowThousands(UserPrefs.Coupons);
          messagePanel.SetActive(true);
          // Switches to the success sprite, because showMessagePanel always leaves the error
          // sprite in place.
          messageImage.GetComponent<Image>().sprite = success;
          messageTitle.text = "Congratulations!";
          messageBody.text = "You now have a " + item + ".\n You have exchanged x " + price +" GMA coupons.";
      }
      //--------------------------------------------------------------------------
      // UPDATE POWER UP COST W/ DISCOUNTED PRIZE
      //--------------------------------------------------------------------------
      public void updatePUCost()
      {
          // The discount is a whole percentage saved under CodeDiscount, and the same value is
          // applied to all three items.
          int discount = KMPrefs.GetInt("CodeDiscount");

          var pu1 = computeDiscount(PowerUp.ItemOnePrice, discount);
          var pu2 = computeDiscount(PowerUp.ItemTwoPrice, discount);
          var pu3 = computeDiscount(PowerUp.ItemThreePrice, discount);

          showPowerUpCost(pu1, pu2, pu3);
      }
      //--------------------------------------------------------------------------
      // STORE: COMPUTE DISCOUNTED PRICE
      //--------------------------------------------------------------------------
      public float computeDiscount(int origPrice, int discount)
      {
          // For example, a price of 50 with a discount of 20 gives 50 - 1000/100f = 40. A price of
          // 15 with 10 gives 13.5, because dividing by 100f keeps the fraction instead of
          // truncating it. A discount of 0 returns the original price.
          float discountedPrice = origPrice - ((origPrice * discount) / 100f);

          return discountedPrice;
      }
      //--------------------------------------------------------------------------
      // SHOW MESSAGE PANEL
      //--------------------------------------------------------------------------
      public void showMessagePanel(string msgTitle,string msgContent)
      {
          messagePanel.SetActive(true);
          // Always sets the error sprite. Callers that report success use successBuy instead.
          messageImage.GetComponent<Image>().sprite = error;
          messageTitle.text = msgTitle;
          messageBody.text = msgContent;
      }
      //--------------------------------------------------------------------------
      // SHOW SUCCESS PANEL W/ POPULATED VALUES
      //--------------------------------------------------------------------------
      public void showsuccessStatsPanel(string _lives, string _coupons, string _pu1, string _pu2, string _pu3)
      {
          successStatsPanel.SetActive(true);
          s_lives.text = _lives;
          s_totalGMACoupons.text = _coupons;
          s_pu1.text = _pu1;
          s_pu2.text = _pu2;
          s_pu3.text = _pu3;
      }
      //--------------------------------------------------------------------------
      // SHOW POWER UP WITH DISCOUNT
      //--------------------------------------------------------------------------
      public void showPowerUpCost(float cost1, float cost2, float cost3)
      {
          // The float is printed with the default ToString, so 40 shows as "40" and 13.5 as
          // "13.5".
          puCost1.text = cost1.ToString()+" GMA Coupons";
          puCost2.text = cost2.ToString()+" GMA Coupons";
          puCost3.text = cost3.ToString()+" GMA Coupons";
      }
      //--------------------------------------------------------------------------
      // SHOW POWER UP NAME & DESCRIPTION
      //--------------------------------------------------------------------------
      public void showPowerUpNameAndDes()
      {
          // Names are read from the keys that savePowerUpsPrefs writes as code + "_name", so they
          // fill only once the server list contains codes PU01 to PU03. The descriptions are fixed
          // text.
          puName1.text = KMPrefs.GetString("PU01_name");
          puName2.text = KMPrefs.GetString("PU02_name");
          puName3.text = KMPrefs.GetString("PU03_name");

          puDescription1.text = "Doubles all collected digital entries and GMA Coupons.\n";
          puDescription2.text = "Allows Tobz to go through all obstacles while collecting Entries and GMA coupons.";
          puDescription3.text = "Allows Tobz to immediately revive after crashing into obstacles.";
      }
      //--------------------------------------------------------------------------
      // SHOW PROGRESS BAR
      //--------------------------------------------------------------------------
      public void showProgressBar(bool show)
      {
        if (show)
        {
            progressBarPanel.SetActive(true);
            // Any earlier bar is destroyed before a new one is made, so repeated calls leave a
            // single instance. It is parented without keeping its world position and placed at the
            // panel's anchor.
            Destroy(progressBarUi);
            progressBarUi = Instantiate(progressBar);
            progressBarUi.transform.SetParent(progressBarPanel.transform, false);
            progressBarUi.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,0);
        }
        else
        {
            Destroy(progressBarUi);
            progressBarPanel.SetActive(false);
        }
      }
      //--------------------------------------------------------------------------
      // GET TOKEN
      //--------------------------------------------------------------------------
      IEnumerator getToken()
      {
        // When offline, this path shows a message, disables both tab buttons and stops before any
        // server call.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
          showProgressBar(false);
          showMessagePanel("OOOPS","No internet connection. Please turn on your WIFI or data connection.");
          disableButtons();
          yield break;
        }

        showProgressBar(true);

        // The oAuth reply lands in response. The token and endpoint are taken from that JSON and
        // passed down the whole chain.
        yield return StartCoroutine(apiCalls.oAuth((value) => {
          response = value;
        }));

        // Only null counts as failure here. Any other string, including an empty one, goes on to
        // the power-up list.
        if (response != null)
        {
          L.debug("Token KM Store",Utils.parseJson(response,"token")+" "+Utils.parseJson(response,"endpoint"));
          StartCoroutine(getPowerUpList(Utils.parseJson(response,"token"), Utils.parseJson(response,"endpoint")));
        }
        else
        {
          showProgressBar(false);
          showMessagePanel("OOOPS","You are offline. Try:\n*Checking the signal in your area.\n*Turning on Mobile data or Wi-Fi.\n*Turning off airplane mode.");
        }
      }
      //--------------------------------------------------------------------------
      // COSTUME 1
      //--------------------------------------------------------------------------
      public void costume1()
      {
          // Uses the code and price last saved by saveCostumePrefs and passes an empty kmCode.
          StartCoroutine( getToken("costume1", CostumePrefs.CostumeOneCode, CostumePrefs.CostumeOnePrice, string.Empty));
      }
      //--------------------------------------------------------------------------
      // COSTUME 2
      //--------------------------------------------------------------------------
      public void costume2()
      {
          StartCoroutine( getToken("costume2", CostumePrefs.CostumeTwoCode, CostumePrefs.CostumeTwoPrice, string.Empty));
      }
      //--------------------------------------------------------------------------
      // COSTUME ACTIVATED
      //--------------------------------------------------------------------------
      public void activateCostume(bool isCostume1)
      {
          // When true, costume 1 is marked in use: its exchange button shows the in-use sprite and
          // is locked. availableBtn, the other costume's button, becomes selectable. The choice is
          // then saved through activateBtn.
          if (isCostume1)
          {
              availableBtn.GetComponent<Image>().sprite = available;
              availableBtn.interactable = true;

              exchangeBtnCostume1.GetComponent<Image>().sprite = inUse;
              exchangeBtnCostume1.interactable = false;

              activateBtn(1);
          }
          else
          {
              availableBtn.GetComponent<Image>().sprite = inUse;
              availableBtn.interactable = false;

              exchangeBtnCostume1.GetComponent<Image>().sprite = available;
              exchangeBtnCostume1.interactable = true;

              activateBtn(2);
          }
      }
      //--------------------------------------------------------------------------
      // ACTIVATE BUTTON
      //--------------------------------------------------------------------------
      private void activateBtn(int btnNum)
      {
        // Keeps exactly one of the two activated flags at 1. Any number other than 1 selects
        // costume 2.
        if (btnNum == 1)
        {
            CostumePrefs.CostumeOneActivated = 1;
            CostumePrefs.CostumeTwoActivated = 0;
        }
        else
        {
            CostumePrefs.CostumeOneActivated = 0;
            CostumePrefs.CostumeTwoActivated = 1;
        }
      }
      //--------------------------------------------------------------------------
      // GET TOKEN
      //--------------------------------------------------------------------------
      public IEnumerator getToken(string costumeNum, string code, string price, string kmCode)
      {
        // Same checks as the parameterless overload, but the tab buttons stay enabled and control
        // passes to exchange with the purchase details instead of loading the store.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
          showProgressBar(false);
          showMessagePanel("OOOPS","No internet connection. Please turn on your WIFI or data connection.");
          yield break;
        }

        showProgressBar(true);

        yield return StartCoroutine(apiCalls.oAuth((value) => {
          response = value;
        }));

        if (response != null)
        {
          L.debug("Token KM Store",Utils.parseJson(response,"token")+" "+Utils.parseJson(response,"endpoint"));
          StartCoroutine(exchange(Utils.parseJson(response,"token"),Utils.parseJson(response,"endpoint"), costumeNum, code, price, kmCode));
        }
        else
        {
          showProgressBar(false);
          showMessagePanel("OOOPS","You are offline. Try:\n*Checking the signal in your area.\n*Turning on Mobile data or Wi-Fi.\n*Turning off airplane mode.");
        }
      }
      //--------------------------------------------------------------------------
      // EXCHANGE COSTUME OR POWER UPS
      //--------------------------------------------------------------------------
      IEnumerator exchange(string token, string endpoint, string costumeNum, string code, string price, string kmCode)
      {
        // The bar is shown again here because exchange also runs itself again after a login.
        showProgressBar(true);

        yield return StartCoroutine(apiCalls.exchange(token, endpoint, code, price, kmCode, (value) =>  {response = value;}));

        L.debug("EXCHANGE response: "+response);

        // The reply decides the branch. Null means a server error and an empty string means no
        // connection. session_invalid triggers a login and then a full retry with the same token
        // and arguments. coupons_insufficient shows a message. Any other text is treated as the
        // success JSON that holds the new coupon total.
        if (response == null)
        {
          showProgressBar(false);
          showMessagePanel("OOOPS","Server error.");
        }
        else if (response.Equals(string.Empty))
        {
          showProgressBar(false);
          showMessagePanel("OOOPS","No internet connection. Please turn on your WIFI or data connection.");
        }
        else if (response.Equals("session_invalid"))
        {
          yield return StartCoroutine(login(token,endpoint, loginData(), (value) => {boolResponse = value;}));

          if (boolResponse)
          {
            // The retry is yielded, so the final progress bar and message come from the inner run.
            yield return StartCoroutine(exchange(token,endpoint,costumeNum, code, price, kmCode));
          }
          else
          {
              // login has already shown its own message for the null and empty cases. For an
              // "error" reply only the bar is hidden.
              showProgressBar(false);
          }
        }
        else if (response.Equals("coupons_insufficient"))
        {
          showMessagePanel("OOOPS","You do not have enough GMA coupons to exchange. \n Please collect more GMA coupons.");
          showProgressBar(false);
        }
        else
        {
          // Order matters here: updateCoupons stores the new total before successBuy prints it.
          updateCoupons(response);
          successBuy(getItemName(code), price);
          addCostumePrefs(costumeNum);
          madeAvailable(costumeNum);
          showProgressBar(false);
        }
      }
      //--------------------------------------------------------------------------
      // GET ITEM
      //--------------------------------------------------------------------------
      private string getItemName(string code)
      {
        // Only the two costume codes map to saved names. Every other code, power-up codes
        // included, is shown as "Power Up".
        if (code.Equals("AV01"))
        {
          return CostumePrefs.CostumeOneName;
        }
        else if (code.Equals("AV02"))
        {
          return CostumePrefs.CostumeTwoName;
        }

        return "Power Up";
      }
      //--------------------------------------------------------------------------
      // UPDATE COUPONS
      //--------------------------------------------------------------------------
      private void updateCoupons(string response)
      {
        L.debug("updateCoupons()",Utils.parseJson(response,"coupons"));
        // Stored as the raw string from the JSON. allowThousands formats it only for display.
        UserPrefs.Coupons = Utils.parseJson(response,"coupons");
      }
      //--------------------------------------------------------------------------
      // ADD COSTUME PREFS
      //--------------------------------------------------------------------------
      private void addCostumePrefs(string costumeNum)
      {
        // Marks the costume as owned. disableInUseAvatar reads CostumeTwoCount on the next load.
        if (costumeNum.Equals("costume1"))
        {
            CostumePrefs.CostumeOneCount = 1;
        }
        else if (costumeNum.Equals("costume2"))
        {
            CostumePrefs.CostumeTwoCount = 1;
        }
      }
      //--------------------------------------------------------------------------
      // GET POWERUP LIST
      //--------------------------------------------------------------------------
      IEnumerator getPowerUpList(string token, string endpoint)
      {
        // The prices and names are saved before setupStore reads them, and the costume fetch
        // starts only after that.
        yield return StartCoroutine(apiCalls.powerUpList(token,endpoint,(value) => {response = value;}));

        if (response == null)
        {
          showProgressBar(false);
          showMessagePanel("OOOPS","Server error.");
        }
        else if (response.Equals(string.Empty))
        {
          showProgressBar(false);
          showMessagePanel("OOOPS","No internet connection. Please turn on your WIFI or data connection.");
        }
        else
        {
          L.debug("getPowerUpList() RESPONSE VALUE: "+response);
          savePowerUpsPrefs(response);
          setupStore();
          displayPowerupCount();
          // Started rather than yielded, so this coroutine ends while costume loading goes on.
          // getCostumes hides the progress bar.
          StartCoroutine(getCostumes(token,endpoint));
        }
      }
      //--------------------------------------------------------------------------
      // GET COSTUME LIST
      //--------------------------------------------------------------------------
      IEnumerator getCostumes(string token, string endpoint)
      {
        yield return StartCoroutine(apiCalls.costumes(token,endpoint,(value) => {response = value;}));

        if (response == null)
        {
          showProgressBar(false);
          showMessagePanel("OOOPS","Server error.");
        }
        else if (response.Equals(string.Empty))
        {
          showProgressBar(false);
          showMessagePanel("OOOPS","No internet connection. Please turn on your WIFI or data connection.");
        }
        else
        {
          L.debug("getCostumes() RESPONSE VALUE: "+response);
          parseCostumes(response);
          saveCostumePrefs();
          displayCostumes();
          disableInUseAvatar();
          // Yielded so that the bar hides only after the upload finishes or is skipped.
          yield return StartCoroutine(submit(token,endpoint));
          showProgressBar(false);
        }
      }
      //--------------------------------------------------------------------------
      // PARSE COSTUMES
      //--------------------------------------------------------------------------
      private void parseCostumes(string response)
      {
        // Expects a JSON array of objects with code, name and value, where value becomes the
        // price. The list is cleared first, so a reload does not append the same costumes twice.
        // An empty array leaves the list empty.
        JSONNode list = JSONNode.Parse(response);
        costumesList.Clear();

        for (int i = 0; i < list.Count; i++)
        {
            StoreItemData item = new StoreItemData();

            item.code = list[i]["code"];
            item.name = list[i]["name"];
            item.price = list[i]["value"];
            costumesList.Add(item);
        }
      }
      //--------------------------------------------------------------------------
      // SAVE COSTUMES PREFS
      //--------------------------------------------------------------------------
      private void saveCostumePrefs()
      {
          // Index 0 goes to costume one and index 1 to costume two, and any further items are
          // ignored. An empty list leaves the previously saved costume prefs unchanged.
          if (costumesList.Count > 0)
          {
              for (int item = 0; item < costumesList.Count; item++)
              {
                if (item == 0)
                {
                    CostumePrefs.CostumeOneCode = costumesList[item].code;
                    CostumePrefs.CostumeOneName = costumesList[item].name;
                    CostumePrefs.CostumeOnePrice = costumesList[item].price;
                }
                else if (item == 1)
                {
                    CostumePrefs.CostumeTwoCode = costumesList[item].code;
                    CostumePrefs.CostumeTwoName = costumesList[item].name;
                    CostumePrefs.CostumeTwoPrice = costumesList[item].price;
                }
              }
          }
      }
      //--------------------------------------------------------------------------
      // DISPLAY COSTUMES
      //--------------------------------------------------------------------------
      void displayCostumes()
      {
          costumeName1.text = CostumePrefs.CostumeOneName;
          // Costume one is always labelled Free, whatever its saved price is. Costume two shows
          // its saved price.
          costumePrice1.text = "Free";

          costumeName2.text = CostumePrefs.CostumeTwoName;
          costumePrice2.text = CostumePrefs.CostumeTwoPrice+" GMA Coupons";

          scrollUp(costumePanel);
      }
      //--------------------------------------------------------------------------
      // DISPLAY COSTUMES
      //--------------------------------------------------------------------------
      void displayCostumes(List<StoreItemData> items)
      {
          L.debug("displayItems() ITEMS LIST COUNT", items.Count);
          foreach(StoreItemData item in items)
          {
              L.debug("displayItems()",item.name);
              // Makes one itemObject copy per entry under the costume panel's child named List.
              // The scale is reset because SetParent without false keeps the world transform,
              // which can alter the local scale.
              GameObject itemGO = Instantiate(itemObject);
              StoreItemObject so = itemGO.GetComponent<StoreItemObject>();
              so.StoreItemData = item;
              itemGO.transform.SetParent(costumePanel.transform.Find("List").transform);
              itemGO.transform.localScale = Vector3.one;
          }

          scrollUp(costumePanel);
      }
      //--------------------------------------------------------------------------
      // SAVE POWERUP PREFS
      //--------------------------------------------------------------------------
      private void savePowerUpsPrefs(string response)
      {
        // Each entry saves its value as an int under its own code, and its name under code +
        // "_name". For example, an entry with code PU01 and value 30 stores 30 under PU01 and its
        // name under PU01_name.
        JSONNode list = JSONNode.Parse(response);

        for (int item = 0; item < list.Count; item++)
        {
            L.debug("PU: " + item + list[item]["code"].ToString());
            L.debug("PU: " + item + list[item]["value"].ToString());
            KMPrefs.SetInt(list[item]["code"], list[item]["value"].AsInt);
            KMPrefs.SetString(list[item]["code"]+"_name", list[item]["name"]);
        }
      }
      //--------------------------------------------------------------------------
      // SET UP STORE
      //--------------------------------------------------------------------------
      private void setupStore()
      {
          totalGMACoupons.text = "x " + allowThousands(UserPrefs.Coupons);

          DateTime promoDate;

          // TryParse runs first, so a missing or unreadable validity date skips the promo and
          // shows full prices. The exact yyyy-MM-dd parse then gives that day at midnight.
          bool success = DateTime.TryParse(PowerUp.PromoValidity, out promoDate);

          if (success)
          {
            // GET TODAYS DATE AND COMPARE PROMO VALIDITY
            DateTime promoFormat;
            promoFormat = DateTime.ParseExact(PowerUp.PromoValidity, "yyyy-MM-dd", CultureInfo.InvariantCulture);

            // A result above 0 means the current time is past that midnight, so full prices show
            // from the start of the validity day onward. On earlier days the saved discount
            // applies.
            int result = DateTime.Now.CompareTo(promoFormat);

            L.debug("Promo Validity: "+promoFormat);
            L.debug("Promo: "+result);

            if (result > 0)
            {
              showPowerUpCost(PowerUp.ItemOnePrice, PowerUp.ItemTwoPrice, PowerUp.ItemThreePrice);
            }
            else
            {
              updatePUCost();
              Debug.Log("Date time now: "+DateTime.Now+" is greater than "+promoFormat);
            }
          }
          else
          {
              showPowerUpCost(PowerUp.ItemOnePrice, PowerUp.ItemTwoPrice, PowerUp.ItemThreePrice);
          }

          showPowerUpNameAndDes();

          powerUpsPanel.SetActive(true);
          // The store always opens on the power-up tab, and showCostumes(false) sets the panel and
          // the tab sprites to match.
          showCostumes(false);
          scrollUp(powerUpsPanel);
      }
      //--------------------------------------------------------------------------
      // SCROLL UP PANEL
      //--------------------------------------------------------------------------
      private void scrollUp(GameObject panel)
      {
          L.debug("scrollUp()",panel.transform.name);
          // With the default bottom-to-top direction, a value of 1 puts the view at the top. Find
          // returns null when the panel has no child named Scrollbar, and the GetComponent call
          // then fails.
          panel.transform.Find("Scrollbar").GetComponent<Scrollbar>().value = 1f;
      }
      //--------------------------------------------------------------------------
      // SHOW COSTUMES
      //--------------------------------------------------------------------------
      public void showCostumes(bool show)
      {
        // The two tabs are mutually exclusive: one panel is shown with its enabled sprite while
        // the other is hidden with its disabled sprite.
        if (show)
        {
            costumePanel.SetActive(true);
            costumeBtn.GetComponent<Image>().sprite = costumeEnable;

            powerUpsPanel.SetActive(false);
            powerUpBtn.GetComponent<Image>().sprite = powerUpDisable;
        }
        else
        {
            costumePanel.SetActive(false);
            costumeBtn.GetComponent<Image>().sprite = costumeDisable;

            powerUpsPanel.SetActive(true);
            powerUpBtn.GetComponent<Image>().sprite = powerUpEnable;
        }
      }
      //--------------------------------------------------------------------------
      // DISABLE INUSE AVATAR
      //--------------------------------------------------------------------------
      private void disableInUseAvatar()
      {
        // Runs only when costume two is owned. Its exchange button is hidden, and the in-use
        // marker follows the saved CostumeTwoActivated flag the same way activateCostume sets it,
        // so the screen matches the last choice after a reload.
        if (CostumePrefs.CostumeTwoCount == 1)
        {
            exchangeBtnCostume2.gameObject.SetActive(false);

            if (CostumePrefs.CostumeTwoActivated == 1)
            {
                availableBtn.GetComponent<Image>().sprite = inUse;
                availableBtn.interactable = false;

                exchangeBtnCostume1.GetComponent<Image>().sprite = available;
                exchangeBtnCostume1.interactable = true;
            }
            else
            {
                availableBtn.GetComponent<Image>().sprite = available;
                availableBtn.interactable = true;

                exchangeBtnCostume1.GetComponent<Image>().sprite = inUse;
                exchangeBtnCostume1.interactable = false;
            }
        }
      }
      //--------------------------------------------------------------------------
      // MADE AVAILABLE
      //--------------------------------------------------------------------------
      private void madeAvailable(string costumeNum)
      {
          // Only costume two has an exchange button to hide, so buying costume one changes nothing
          // here.
          if (costumeNum.Equals("costume2"))
          {
              exchangeBtnCostume2.gameObject.SetActive(false);
          }
      }
      //--------------------------------------------------------------------------
      // DISABLE BUTTONS
      //--------------------------------------------------------------------------
      private void disableButtons()
      {
          powerUpBtn.interactable = false;
          costumeBtn.interactable = false;
      }
      //--------------------------------------------------------------------------
      // SUBMIT SESSIONS
      //--------------------------------------------------------------------------
      IEnumerator submit(string token, string endpoint)
      {
          // The string "0" means nothing is pending. Any other value, even an empty one, starts an
          // upload.
          if (UserPrefs.UnsubmittedCoupons.Equals("0"))
          {
            L.debug("submit()", "false");
            yield break;
          }
          else
          {
            progressBarPanel.transform.FindChild("Progress Text").GetComponent<Text>().text = "Updating Digital Entries and GMA Coupons...";
            // The two-second pause keeps the status text readable before the request is sent.
            yield return new WaitForSeconds(2f);
            L.debug("submit()", "true");
            yield return StartCoroutine(submitEntries(token, endpoint, (value) => {response = value;}));
            // An empty reply means failure, or a run that was already handled by the retry. Only a
            // non-empty reply is cleaned, decrypted and saved.
            if (!response.Equals(string.Empty))
            {
              progressBarPanel.transform.FindChild("Progress Text").GetComponent<Text>().text = string.Empty;
              saveSubmitResponse(decryptData(cleanStringData(response)));
              totalGMACoupons.text = "x " + allowThousands(UserPrefs.Coupons);
            }
          }
      }
      //--------------------------------------------------------------------------
      // SUBMIT ENTRIES
      //--------------------------------------------------------------------------
      IEnumerator submitEntries(string token, string endpoint, System.Action<string> result)
      {
        // Sends the SHA-1 hash of signature() together with the encrypted player JSON. The reply
        // lands in response, and result passes it back to submit.
        yield return StartCoroutine(apiCalls.submitEntries(token, endpoint,
                                Sha1Crypt.sha1Encrypt(signature()),
                                encryptData(getPlayerData()),
                                (value) => {response = value;}));

        L.debug("ENCRYPTED SIGNATURE",Sha1Crypt.sha1Encrypt(signature()));
        L.debug("PLAYER DATA",getPlayerData());
        L.debug("ENCRYPTED PLAYER DATA",encryptData(getPlayerData()));

        if (response == null)
        {
          progressBarPanel.transform.FindChild("Progress Text").GetComponent<Text>().text = string.Empty;
          result(string.Empty);
        }
        else if (response.Equals(string.Empty))
        {
          progressBarPanel.transform.FindChild("Progress Text").GetComponent<Text>().text = string.Empty;
          result(string.Empty);
        }
        else if (response.Equals("session_invalid"))
        {
          // On an invalid session it logs in and runs submit again from the start, which rebuilds
          // the payload with the new session key. result is not called on this path, so the outer
          // submit reads response as the nested run left it.
          yield return StartCoroutine(login(token,endpoint, loginData(), (value) => {boolResponse = value;}));

          if (boolResponse)
          {
            yield return StartCoroutine(submit(token,endpoint));
          }
          else
          {
            progressBarPanel.transform.FindChild("Progress Text").GetComponent<Text>().text = string.Empty;
            showProgressBar(false);
            result(string.Empty);
          }
        }
        else
        {
          L.debug("SUBMIT ENTRIES RESPONSE",response);
          // The pending counters are set to "0" only after a non-error reply, so a failed upload
          // keeps them for the next load.
          UserPrefs.UnsubmittedCoupons = "0";
          UserPrefs.UnsubmittedEntries = "0";
          L.debug("DECRYPT SUBMIT ENTRIES RESPONSE",decryptData(cleanStringData(response)));
          result(response);
        }
      }
      //--------------------------------------------------------------------------
      // SIGNATURE
      //--------------------------------------------------------------------------
      private string signature()
      {
          // Joins the key, session key, device id and encrypted payload with no separators. Any
          // change in their order or in the payload text changes the hash computed in
          // submitEntries.
          return ENCRYPTION_KEY+UserPrefs.SessionKey+UserPrefs.DeviceUuid+encryptData(getPlayerData());
      }
      //--------------------------------------------------------------------------
      // GET PLAYER DATA
      //--------------------------------------------------------------------------
      private string getPlayerData()
      {
          StringBuilder builder = new StringBuilder();
          // When the four entry keys add up to zero, the totals are sent as 0, entries as [0], and
          // no coupons array is included.
          if (Int32.Parse(entriesTotalCount()) == 0)
          {
              builder.Append("{\"highest_level\":\"" + PlayerPrefs.GetInt("json").ToString());
              builder.Append("\",\"current_lives\":\"" + KMPrefs.GetString("lives"));
              builder.Append("\",\"account_lives\":\"" + KMPrefs.GetString("lives"));
              // The bracketed list is written inside quotes, so the server receives it as a string
              // such as "[1,0,0,2,0]" and not as a JSON array.
              builder.Append("\",\"watched_videos\":\"");
              builder.Append("[");
              builder.Append(KMPrefs.GetInt("del") + ",");
              builder.Append(KMPrefs.GetInt("zonrox") + ",");
              builder.Append(KMPrefs.GetInt("aji") + ",");
              builder.Append(KMPrefs.GetInt("sting") + ",");
              builder.Append(KMPrefs.GetInt("mechanics") + "]");
              builder.Append("\",\"total_coupons\":\"0");
              builder.Append("\",\"total_entries\":\"0");
              builder.Append("\",\"powerups\":{\"PU01\":" + PowerUp.ItemOneCount.ToString()
                                          + ",\"PU02\":" + PowerUp.ItemTwoCount.ToString()
                                          + ",\"PU03\":" + PowerUp.ItemThreeCount.ToString()+ "}");
              builder.Append(",\"entries\":[0]}");

              L.debug("SUBMIT: " + builder.ToString());

              return builder.ToString();
          }

          builder.Append("{\"highest_level\":\"" + PlayerPrefs.GetInt("json").ToString());
          builder.Append("\",\"current_lives\":\"" + KMPrefs.GetString("lives"));
          builder.Append("\",\"account_lives\":\"" + KMPrefs.GetString("lives"));
          builder.Append("\",\"watched_videos\":\"");
          builder.Append("[");
          builder.Append(KMPrefs.GetInt("del") + ",");
          builder.Append(KMPrefs.GetInt("zonrox") + ",");
          builder.Append(KMPrefs.GetInt("aji") + ",");
          builder.Append(KMPrefs.GetInt("sting") + ",");
          builder.Append(KMPrefs.GetInt("mechanics") + "]");
          builder.Append("\",\"total_coupons\":\"" + UserPrefs.UnsubmittedCoupons);
          builder.Append("\",\"total_entries\":\"" + entriesTotalCount());
          builder.Append("\",\"powerups\":{\"PU01\":" + PowerUp.ItemOneCount.ToString()
                                      + ",\"PU02\":" + PowerUp.ItemTwoCount.ToString()
                                      + ",\"PU03\":" + PowerUp.ItemThreeCount.ToString()+ "}");
          // All pending coupons are sent as a single row dated today.
          builder.Append(",\"coupons\":[[\"" + DateTime.Now.ToString("yyyy-MM-dd") + "\",\"" + UserPrefs.UnsubmittedCoupons + "\"]]");
          builder.Append(",\"entries\":[");

          int forEntryCount = 0;
          // Loops over the four keys 701 to 704. Each key with a positive value adds a row of
          // [today, key, count].
          for (int i = 701; i < 705; i++)
          {
              if (KMPrefs.GetInt(i.ToString()) > 0)
              {
                  forEntryCount++;
                  builder.Append("[\"");
                  builder.Append(DateTime.Now.ToString("yyyy-MM-dd"));
                  builder.Append("\",");
                  builder.Append(i);
                  builder.Append(",");
                  builder.Append(KMPrefs.GetInt(i.ToString()));
                  builder.Append("]");

                  // For example, if keys 701 and 703 are positive, entriesCount is 2. After the
                  // first row forEntryCount is 1, which is below 2, so a comma follows. After the
                  // second row it is 2, so none does. A single row never gets a comma.
                  if ((entriesCount() > 1) && (forEntryCount < entriesCount()))
                  {
                      builder.Append(",");
                  }
              }
          }

          builder.Append("]}");
          L.debug("SUBMIT: " + builder.ToString());

          return builder.ToString();
      }
      //--------------------------------------------------------------------------
      // CLEAN STRING DATA
      //--------------------------------------------------------------------------
      private string cleanStringData(string data)
      {
          // Removes every backslash and double quote, so a reply sent as an escaped JSON string
          // literal becomes bare Base64 that FromBase64String accepts.
          return data.Replace("\\",string.Empty).Replace("\"",string.Empty);
      }
      //--------------------------------------------------------------------------
      // DECRYPT DATA
      //--------------------------------------------------------------------------
      private string decryptData(string data)
      {
          System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
          RijndaelCrypt rijndael = new RijndaelCrypt();

          // Undoes encryptData: it Base64-decodes the text, then decrypts with the same UTF-8 key
          // and IV bytes. Text that is not valid Base64 makes FromBase64String throw.
          return rijndael.DecryptStringFromBytes(Convert.FromBase64String(data), encoding.GetBytes("YOUR_32_CHARACTER_ENCRYPTION_KEY"),encoding.GetBytes("YOUR_32_CHARACTER_INIT_VECTOR_IV"));
      }
      //--------------------------------------------------------------------------
      // ENCRYPT DATA
      //--------------------------------------------------------------------------
      private string encryptData(string data)
      {
          System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
          RijndaelCrypt rijndael = new RijndaelCrypt();

          // Returns Base64 so the encrypted bytes can travel as text. The key and IV bytes must
          // match the ones in decryptData, or the server reply cannot be read.
          return Convert.ToBase64String(rijndael.EncryptStringToBytes(data, encoding.GetBytes("YOUR_32_CHARACTER_ENCRYPTION_KEY"),encoding.GetBytes("YOUR_32_CHARACTER_INIT_VECTOR_IV")));
      }
      //--------------------------------------------------------------------------
      // GET COUPON TOTAL COUNT
      //--------------------------------------------------------------------------
      private string entriesTotalCount()
      {
          // Adds up only positive values. For example, 701=3, 702=0, 703=2 and 704=0 give "5".
          // getPlayerData parses the string back to an int.
          int entryCount = 0;

          for (int i = 701; i < 705; i++)
          {
              if (KMPrefs.GetInt(i.ToString()) > 0)
              {
                  entryCount += KMPrefs.GetInt(i.ToString());
              }
          }

          return entryCount.ToString();
      }
      //--------------------------------------------------------------------------
      // GET ENTRIES COUNT
      //--------------------------------------------------------------------------
      private int entriesCount()
      {
          // Counts the keys whose value is positive, which gives 2 in the example above.
          // getPlayerData uses it to place commas.
          int numOfEntries = 0;

          for (int i = 701; i < 705; i++)
          {
              if (KMPrefs.GetInt(i.ToString()) > 0)
              {
                  numOfEntries++;
              }
          }

          return numOfEntries;
      }
      //--------------------------------------------------------------------------
      // SAVE SUBMIT RESPONSE
      //--------------------------------------------------------------------------
      private void saveSubmitResponse(string response)
      {
          L.debug("SAVING DECRYPTED SUBMIT ENTRIES",response);

          // Stores level, coupons, total_entries and lives from the decrypted JSON as strings,
          // updates the header, and then calls Data.clearEntries.
          UserPrefs.Level = Utils.parseJson(response,"level");
          UserPrefs.Coupons = Utils.parseJson(response,"coupons");
          UserPrefs.Entries = Utils.parseJson(response,"total_entries");
          UserPrefs.Lives = Utils.parseJson(response,"lives");
          totalGMACoupons.text = "x " + allowThousands(UserPrefs.Coupons);

          Data.clearEntries();
      }
      //--------------------------------------------------------------------------
      // DISPLAY POWERUP COUNT
      //--------------------------------------------------------------------------
      public void displayPowerupCount()
      {
          L.debug("displayPowerupCount()");

          // A counter is switched on only for a positive count. A zero count leaves the counter in
          // whatever state the scene gave it.
          if (PowerUp.ItemOneCount > 0)
          {
              counter1.gameObject.SetActive(true);
              counter1.gameObject.transform.FindChild("Text").GetComponent<Text>().text = PowerUp.ItemOneCount.ToString();
          }

          if (PowerUp.ItemTwoCount > 0)
          {
              counter2.gameObject.SetActive(true);
              counter2.gameObject.transform.FindChild("Text").GetComponent<Text>().text = PowerUp.ItemTwoCount.ToString();
          }

          if (PowerUp.ItemThreeCount > 0)
          {
              counter3.gameObject.SetActive(true);
              counter3.gameObject.transform.FindChild("Text").GetComponent<Text>().text = PowerUp.ItemThreeCount.ToString();
          }
      }
      //--------------------------------------------------------------------------
      // LOGIN
      //--------------------------------------------------------------------------
      IEnumerator login(string token, string endpoint, User user, System.Action<bool> result)
      {
        yield return StartCoroutine(apiCalls.login(token, endpoint, user, (value) => {response = value;}));

        L.debug("LOGIN RETURN ");

        // Null means a server error and an empty string means no connection, and both show a
        // message. The word error means the login was refused, which only hides the bar. Any other
        // text is JSON whose session_key is saved for signature().
        if (response == null)
        {
          showMessagePanel("OOOPS","Server error.");
          showProgressBar(false);
          result(false);
        }
        else if (response.Equals(string.Empty))
        {
          showMessagePanel("OOOPS","No internet connection. Please turn on your WIFI or data connection.");
          showProgressBar(false);
          result(false);
        }
        else if (!response.Equals("error"))
        {
          UserPrefs.SessionKey = Utils.parseJson(response,"session_key");
          L.debug("SAVE SESSION KEY");
          result(true);
        }
        else
        {
          showProgressBar(false);
          result(false);
        }
      }
      //--------------------------------------------------------------------------
      // GET USER DATA
      //--------------------------------------------------------------------------
      private User loginData(){
          // The login identity is the saved email and mobile number.
          User user = new User();
          L.debug("EMAIL",UserPrefs.Email);
          L.debug("MOBILE",UserPrefs.Mobile);
          user.email = UserPrefs.Email;
          user.mobile = UserPrefs.Mobile;

          return user;
      }
      //--------------------------------------------------------------------------
      // ALLOW THOUSANDS
      //--------------------------------------------------------------------------
      private string allowThousands(string str)
      {
          // Adds commas to strings of 4 to 9 characters, so "12345" becomes "12,345". Strings of 3
          // or fewer characters, or more than 9, come back unchanged.
          string _string = str;

          if (str.Length > 3)
          {
              if (str.Length == 4)
              {
                  _string = str.Insert(1, ",");
              }
              else if (str.Length == 5)
              {
                  _string = str.Insert(2, ",");
              }
              else if (str.Length == 6)
              {
                  _string = str.Insert(3, ",");
              }
          }

          if (str.Length > 6)
          {
              if (str.Length == 7)
              {
                  // The later comma is inserted first so the earlier index still points at the
                  // right place: "1234567" becomes "1234,567" and then "1,234,567".
                  _string = str.Insert(4,",").Insert(1, ",");
              }
              else if (str.Length == 8)
              {
                  _string = str.Insert(5,",").Insert(2, ",");
              }
              else if (str.Length == 9)
              {
                  _string = str.Insert(6,",").Insert(3, ",");
              }
          }

          return _string;
      }
  }
}
