// Stand-in for the Tenjin SDK (Tenjin, BaseTenjin; global namespace). Nothing is sent: each call
// is kept in BaseTenjin.Events (a stand-in API) and written to Debug.Log.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class Tenjin
{
    static readonly Dictionary<string, BaseTenjin> instances = new Dictionary<string, BaseTenjin>();

    public static BaseTenjin getInstance(string apiKey)
    {
        BaseTenjin t;
        if (!instances.TryGetValue(apiKey, out t)) instances[apiKey] = t = new BaseTenjin(apiKey);
        return t;
    }
}

public class BaseTenjin
{
    /// <summary>Stand-in: every call so far, e.g. "Connect", "SendEvent Death_10", "Transaction id USD 1 0.99".</summary>
    public static readonly List<string> Events = new List<string>();

    public string apiKey { get; private set; }

    internal BaseTenjin(string apiKey) { this.apiKey = apiKey; }

    public void Connect() { Record("Connect"); }

    public void SendEvent(string eventName) { Record("SendEvent " + eventName); }

    public void Transaction(string productId, string currencyCode, int quantity, double unitPrice, string transactionId, string receipt, string signature)
    {
        Record("Transaction " + productId + " " + currencyCode + " " + quantity + " " + unitPrice.ToString(CultureInfo.InvariantCulture));
    }

    static void Record(string e)
    {
        Events.Add(e);
        Debug.Log("Tenjin: " + e);
    }
}
