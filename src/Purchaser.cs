/*
 * Connects the store screens to Unity IAP. InitializePurchasing registers every HtrStore box
 * product as a consumable, plus fppCode, doubleXpcode and noAdsCode as non-consumables, and
 * OnInitialized keeps the returned controller and extension provider in static fields. A purchase
 * runs PurchaseProduct, then BuyProductID, then InitiatePurchase. The store answers through
 * ProcessPurchase or OnPurchaseFailed, and each of these closes the loading panel and plays a
 * sound. Price and currency lookups read the same static controller, so they return store data
 * only after initialization has succeeded.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class Purchaser : MonoSingleton<Purchaser>, IStoreListener
{
    /// <summary>
    /// Static, so the references outlive this component, and Start skips initialization once they
    /// are set.
    /// </summary>
    static IStoreController m_StoreController;          // The Unity Purchasing system.
    static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

    /// <summary>
    /// Stored as 1 or 0 in PlayerPrefs; any other stored int reads as false.
    /// </summary>
    public static bool S_PurchasesRestored
    {
        get { return PlayerPrefs.GetInt("S_PurchasesRestored", 0) == 1; }
        private set { PlayerPrefs.SetInt("S_PurchasesRestored", value ? 1 : 0); }
    }

    #region ios
    // Apple App Store-specific product identifier for the subscription product.
    private static string kProductNameAppleSubscription = "com.unity3d.subscription.new"; 

    // Google Play Store-specific product identifier subscription product.
    private static string kProductNameGooglePlaySubscription = "com.unity3d.subscription.original";
    #endregion

    // Start is called before the first frame update
    void Start()
    {
        if (m_StoreController == null) { InitializePurchasing(); }
    }

    public void InitializePurchasing() 
    {
        if (IsInitialized())
        {
            return;
        }

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Box codes are lowercased to match PurchaserNotifier, which lowercases ids before calling
        // PurchaseProduct.
        for (int i = 0; i < HtrStore.Inst.boxProducts.Length; i++)
            builder.AddProduct(HtrStore.Inst.boxProducts[i].code.ToLower(), ProductType.Consumable);

        builder.AddProduct(HtrStore.Inst.fppCode, ProductType.NonConsumable);
        builder.AddProduct(HtrStore.Inst.doubleXpcode, ProductType.NonConsumable);
        builder.AddProduct(HtrStore.Inst.noAdsCode, ProductType.NonConsumable);

        // Initialization is asynchronous; the result comes back through OnInitialized or
        // OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// Unlike the static Initialized, this check also passes in the editor.
    /// </summary>
    private bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    public void PurchaseProduct(string id)
    {
        BuyProductID(id);
    }

    void BuyProductID(string productId)
    {
        if (IsInitialized())
        {
            Product product = m_StoreController.products.WithID(productId);
            if (product != null && product.availableToPurchase)
            {
                // The product is awarded in ProcessPurchase once the store confirms it.
                m_StoreController.InitiatePurchase(product);
                // Returns before the failure handling, so the loading screen stays up until
                // ProcessPurchase or OnPurchaseFailed closes it.
                return;
            }
            Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
        }
        else
        {
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }

        // Reached on both failure paths: the product is missing or unavailable, or the store is
        // not initialized.
        PanelManager.Instance.DisableScreen(PanelID.Loading);
        AudioController.Play("UI_Fail");
    }

    // restore purchases
    public void RestorePurchases() 
    {
    }

    // --- IStoreListener
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");

        // Purchasing has succeeded initializing. Collect our Purchasing references.
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
        // Called after both references are set, so IsInitialized is true and GetPrice no longer
        // returns null for anything run from here.
        HtrStore.Inst.UpdateButtons();
    }

    /// <summary>
    /// The static references stay null, so BuyProductID takes its not-initialized path and GetPrice
    /// returns null.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        Debug.Log("ProcessPurchase: " + args.purchasedProduct.definition.id); 
        PanelManager.Instance.DisableScreen(PanelID.Loading);
        // Awarded by definition id, the same lowercase id that InitializePurchasing registered for
        // box products.
        HtrStore.Inst.AwardProduct(args.purchasedProduct.definition.id);
        string productId = args.purchasedProduct.definition.id;
        AudioController.Play("UI_Purchase");
        
        // Complete tells Unity IAP the transaction is finished, so it is not delivered to
        // ProcessPurchase again.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        PanelManager.Instance.DisableScreen(PanelID.Loading);
        
        PopupWindowUI.instance.PopupOrQueue(new PopupMessageBase.PopupInfo("Purchase Failed", null,
            "Purchase failed!", string.Empty, PopupWindowContainer.PopupIDs.SingleOption, null, null));
        AudioController.Play("UI_Fail");
    }

    

    public string GetPrice(string productId)
    {
        // Returns null before initialization, so callers see either null or "Unavailable" when
        // there is no price.
        if (m_StoreController == null) return null;
        var meta = m_StoreController.products.WithID(productId);
        string output = meta.metadata.localizedPriceString;

        // An empty price string or exactly "$0.01" is shown as "Unavailable".
        if (String.IsNullOrEmpty(output) || output.Equals("$0.01")) 
        {
            output = "Unavailable";
        }
        return output;
    }

    //Wrapper for getting Cost as a decimal (To verify that IAP worked).
    public static decimal GetCostDecimal(string productId)
    {
        if (Initialized())
        {
            Product product = m_StoreController.products.WithID(productId);
            if (product != null && product.metadata != null)
            {
                return product.metadata.localizedPrice;
            }
        }
        // Zero with scale 2, i.e. 0.00; this is also returned in the editor, where Initialized is
        // false.
        return new decimal(0, 0, 0, false, 2);
    }
    
    
    //Wrapper for getting transaction Currency Code
    public static string GetCurrencyCode(string productId)
    {
        if (Initialized())
        {
            Product product = m_StoreController.products.WithID(productId);
            if (product != null)
            {
                string code = product.metadata.isoCurrencyCode;
                return code;
            }
        }
        return String.Empty;
    }

    public static bool Initialized() 
    { 
        // False in the editor even after OnInitialized, so the static lookups return their
        // fallbacks there.
        return Application.isEditor ? false : m_StoreController != null && m_StoreExtensionProvider != null;
    }
}
