/*
 * Sends purchases, death milestones and session starts to the Tenjin SDK, and can reduce a
 * localized price string to digits and a decimal point. Awake keeps the first handler as the
 * static instance and connects, and resuming from pause connects again. ValidateRecipt unpacks the
 * Unity IAP receipt and its nested payload JSON, and marks each payload in PlayerPrefs so the
 * transaction is sent once per payload. DeathMilstones counts deaths in PlayerPrefs and sends an
 * event at set counts.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine.Analytics;

public class TenjinHandler : MonoBehaviour
{
    public static TenjinHandler instance;

    const string tenjinID = "YOUR_TENJIN_API_KEY";

    void Awake()
    {
        // A second handler destroys only this component, not its GameObject, and the connect below
        // runs in both branches.
        if (instance)
        {
            Destroy(this);
        }
        else
        {
            instance = this;
        }

        BaseTenjin tenjin = Tenjin.getInstance(tenjinID);
        tenjin.Connect();
    }

    public static void ValidateRecipt(UnityEngine.Purchasing.Product _product)
    {
        // getting IAP info
        decimal localizedPrice = _product.metadata.localizedPrice;
        string isoCurrencyCode = _product.metadata.isoCurrencyCode;
        string productId = _product.definition.id;

        // parse receipt
        Dictionary<string, object> json_receipt = MiniJson.JsonDecode(_product.receipt) as Dictionary<string, object>;
        // The receipt holds Store and Payload, and the payload is JSON in turn, whose json and
        // signature entries go to Transaction as order data and signature.
        if (json_receipt != null)
        {
            string store = (string)json_receipt["Store"];
            string payload = (string)json_receipt["Payload"];
            double price = 0;
            price = (double)localizedPrice;
            Dictionary<string, object> json_payload = MiniJson.JsonDecode(payload) as Dictionary<string, object>;
            string orderJson = (string)json_payload["json"];
            string signature = (string)json_payload["signature"];

            // This handle multi purchase for same product id
            if (PlayerPrefs.GetInt(payload) != 1)
            {
                // buy event
                BaseTenjin instance2 = Tenjin.getInstance(tenjinID);
                instance2.Transaction(productId, isoCurrencyCode, 1, price, null, orderJson, signature);
            }

            // The payload is marked after the check, so a later call with the same payload skips
            // Transaction; an unseen key reads as 0.
            PlayerPrefs.SetInt(payload, 1);
            PlayerPrefs.Save();
        }
        else
        {
            UnityEngine.Debug.LogError("Could not validate purchase, '" + _product.receipt + "' gave null JSON");
        }
    }

    private void CheckForRepeatPurchase()
    {
        // The count climbs to 4 and stops: a stored 3 becomes 4, and from 4 on the method returns
        // early.
        int _purchaseCount = PlayerPrefs.GetInt("af_repeatPurchase");
        if (_purchaseCount > 3)
        {
            return;
        }
        PlayerPrefs.SetInt("af_repeatPurchase", _purchaseCount + 1);
        if (_purchaseCount + 1 == 2)
        {
            Dictionary<string, string> eventValue = new Dictionary<string, string>();
        }
    }

    public static void DeathMilstones()
    {
        // A stored 51 becomes 52 and then the count stops, so each milestone event fires once,
        // when the new count reaches 10 or 50.
        int _deaths = PlayerPrefs.GetInt("af_dies");
        if (_deaths > 51)
        {
            return;
        }
        int checkDeaths = _deaths + 1;
        PlayerPrefs.SetInt("af_dies", checkDeaths);
        BaseTenjin tenjin = Tenjin.getInstance(tenjinID);
        switch (checkDeaths)
        {
            case 10:
                tenjin.SendEvent("Death_10");
                break;
            case 50:
                tenjin.SendEvent("Death_50");

                break;

        }
    }



     void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
        {
            BaseTenjin instance = Tenjin.getInstance(tenjinID);
            instance.Connect();
        }
    }

    
    /// <summary>
    /// Example: "$1,234.56" becomes "$1.234.56", the first pass drops the '$' to give "1.234.56",
    /// and the second keeps only the dot three from the end, giving "1234.56".
    /// </summary>
    public string TrimMoneyString(string val)
    {
        if (val.Contains(","))
        {
            val = val.Replace(',', '.');
        }
        char[] valCharArray = val.ToCharArray();
        string finalVal = string.Empty;
        int count = valCharArray.Length;
        for (int i = 0; i < count; i++)
        {
            char currentChar = valCharArray[i];
            // Letters, spaces and currency symbols are dropped, since they are neither digits nor
            // punctuation.
            if (char.IsDigit(currentChar) || char.IsPunctuation(currentChar))
            {
                finalVal = finalVal + currentChar;
            }

        };
        char[] finalValCharArray = finalVal.ToCharArray();
        finalVal = string.Empty;
        count = finalValCharArray.Length;
        for (int p = 0; p < count; p++)
        {
            char currentChar2 = finalValCharArray[p];
            // A punctuation mark is kept only when exactly two characters follow it, so it is read
            // as a decimal point.
            if (char.IsPunctuation(currentChar2))
            {
                if (p + 3 == count)
                {
                    finalVal = finalVal + currentChar2;
                }
            }
            else
            {
                finalVal = finalVal + currentChar2;
            }
        };
        return finalVal;
    }
   
}
