/*
 * Reports game analytics through the AppsFlyer SDK: ad callbacks, death and purchase milestones,
 * and store receipts. Awake sets a singleton reachable through inst. Start configures the SDK and
 * then, if the serialized flag is on, sends default ad revenue events. Milestone counters live in
 * PlayerPrefs, so their counts carry across sessions. TrackAdRevenue reads adType, so callers set
 * it with SetAddType before reporting an ad.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System.Collections.Generic;

public class AppsFlyerManager : MonoBehaviour {
	public static AppsFlyerManager inst;

	[SerializeField] bool sendDefaultEvents;
	AdType adType;

	// For android, must put your Google Developer Public Key in the @gpgPublicKey variable.
	const string gpgPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

	/// <summary>
	/// The first instance becomes inst; any later one removes only this component, so inst keeps
	/// pointing at the first.
	/// </summary>
	void Awake(){
		if (!inst) {
			inst = this;
		} else {
			Destroy (this);
		}
	}

	void Start(){
		AppsFlyer.setAppsFlyerKey ("YOUR_APPSFLYER_DEV_KEY");
		AppsFlyer.setAppID ("com.example.game");
		// init runs after the key and app id are set; its second argument names the object that
		// receives tracker callbacks.
		AppsFlyer.init ("YOUR_APPSFLYER_DEV_KEY", "AppsFlyerTrackerCallbacks");

		AppsFlyer.setCollectIMEI (true);

		SendDefaultAdEvents ();
	}	

	#region Ad Revenue
	public enum AdType{ 
		Incentivized, 
		Intersitial
	}

	/// <summary>
	/// A revenue event fires only for a listed network and only when the callback matches the mode
	/// in adType, e.g. "dismiss" while adType is Incentivized sends nothing. Clicks and completed
	/// rewarded views are handled for any network.
	/// </summary>
	public void TrackAdRevenue(string network, string callback){
		
		//Network Revenue
		if ((network == "adcolony" || network == "applovin" || network == "admob" || network == "vungle" || network == "facebook" || network == "iron_source" || network == "unityads")) {
			if (callback == "incentivized_result_complete" && adType == AdType.Incentivized) {
				AppsFlyer.trackRichEvent ("af_adrevenue_" + network, new Dictionary<string,string> ());
			} 

			if (callback == "dismiss" && adType == AdType.Intersitial) {
				AppsFlyer.trackRichEvent ("af_adrevenue_" + network, new Dictionary<string,string> ());
			}

		}

		// Ad Clicked
		if (callback == "click") {
			AppsFlyer.trackRichEvent ("ad_clicked_" + network, new Dictionary<string,string> ());
		}

		//Ads Watched
		if (callback == "incentivized_result_complete") {
			AddWatchedAd ();
		}

	}
	#endregion

	#region Die tracking
	/// <summary>
	/// The counter stops at 250 and events fire only on 1, 50 and 100, so each milestone is sent
	/// once per reset; e.g. a stored 49 becomes 50 and sends death_milestone_50.
	/// </summary>
	public static void AppsflyerDeath(){
		int diesEver = PlayerPrefs.GetInt ("monkey_Dies");
		if (diesEver < 250) {
			PlayerPrefs.SetInt ("monkey_Dies", diesEver + 1);
		}
		// Reread after the possible write; once at 250 the value no longer changes and matches no
		// case.
		diesEver = PlayerPrefs.GetInt ("monkey_Dies");

		switch (diesEver) {
		case 1:
			DieEvent (diesEver);
			break;
		case 50:
			DieEvent (diesEver);
			break;
		case 100:
			DieEvent (diesEver);
			break;
		}
	}

	[ContextMenu("Rest Die Milstones")]
	void ResetDieMilestone(){
		PlayerPrefs.SetInt ("monkey_Dies",0);
		Debug.Log ("Reseting Die Milestones");
	}

	static void DieEvent(int amt){
		Dictionary <string,string> test = new Dictionary<string, string>();
		AppsFlyer.trackRichEvent ("death_milestone_" + amt, test);
	}

	//2nd IAP Purchased!
	void RegisterRepeatPurchase(){
		// The event fires only when the count reaches exactly 2; later purchases keep counting
		// silently until ClearPurchaseAmount sets it back to 0.
		int repeatPurchases = PlayerPrefs.GetInt ("monkeyropes_Repeat_Purchase");
		PlayerPrefs.SetInt ("monkeyropes_Repeat_Purchase", repeatPurchases + 1);
		if (PlayerPrefs.GetInt ("monkeyropes_Repeat_Purchase") == 2) {
			Dictionary <string,string> additionalParameters = new Dictionary<string, string>();
			AppsFlyer.trackRichEvent ("Repeat Purchase", additionalParameters);
		}
	}

	public void ClearPurchaseAmount(){
		PlayerPrefs.SetInt ("monkeyropes_Repeat_Purchase", 0);
	}
	#endregion

	#region IAP Revenue
	public void ValidateRecipt(PurchaseEventArgs args, string costWithoutCurrency, string currencyCode){

		var product = args.purchasedProduct.definition.id;

		// The receipt is JSON holding Store and Payload; Payload is itself a JSON string, decoded
		// again to get json and signature.
		Dictionary<string,object> wrapper = (Dictionary<string, object>)MiniJson.JsonDecode(args.purchasedProduct.receipt);

		if (null != wrapper) {
			var store = (string)wrapper["Store"];
			var payload = (string)wrapper["Payload"]; // Payload of the receipt.
			var payloadJSON = (Dictionary<string, object>)MiniJson.JsonDecode(payload);
			var productJSON = (string)payloadJSON["json"];
			var signature = (string)payloadJSON["signature"];
			if(productJSON != System.String.Empty && signature != System.String.Empty){
				// Validation runs only when both json and signature are non-empty, and the result
				// listener is registered right after.
				AppsFlyer.validateReceipt(gpgPublicKey, productJSON, signature, costWithoutCurrency, currencyCode, null);
				AppsFlyer.createValidateInAppListener("AppsFlyerTrackerCallbacks", "onInAppBillingSuccess", "onInAppBillingFailure");
			}
		} else {
			Debug.LogError ("Could not validate purchase, '" + args.purchasedProduct.receipt + "' gave null JSON");
		}
		// The repeat-purchase count goes up whether or not the receipt decoded.
		RegisterRepeatPurchase ();
	}
	#endregion

	#region Watched Ads
	void AddWatchedAd(){
		int wtch = PlayerPrefs.GetInt ("AdsWatched");
		PlayerPrefs.SetInt ("AdsWatched", wtch + 1);
		// watched_20 is sent once, on the twentieth completed rewarded view.
		if (PlayerPrefs.GetInt ("AdsWatched") == 20) {
			AppsFlyer.trackRichEvent ("watched_20", new Dictionary<string, string>());
		}
	}

	public void SetAddType(AdType ad){
		adType = ad;
	}
	#endregion

	#region Defaults
	/// <summary>
	/// Sends one parameterless revenue event per network name, and does nothing when the inspector
	/// flag is off.
	/// </summary>
	public void SendDefaultAdEvents(){
		if(!sendDefaultEvents)
			return;
		
		AppsFlyer.trackRichEvent ("af_adrevenue_unityads", new Dictionary<string, string>()); 
		AppsFlyer.trackRichEvent ("af_adrevenue_adcolony", new Dictionary<string, string>()); 
		AppsFlyer.trackRichEvent ("af_adrevenue_admob", new Dictionary<string, string>());	
		AppsFlyer.trackRichEvent ("af_adrevenue_applovin", new Dictionary<string, string>());	
		AppsFlyer.trackRichEvent ("af_adrevenue_vungle", new Dictionary<string, string>()); 
		AppsFlyer.trackRichEvent ("af_adrevenue_facebook", new Dictionary<string, string>()); 
		AppsFlyer.trackRichEvent ("af_adrevenue_iron_source", new Dictionary<string, string>()); 
	}
	#endregion
}
