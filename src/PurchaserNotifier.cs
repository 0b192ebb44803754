using UnityEngine;

public class PurchaserNotifier : MonoBehaviour 
{
    // Use this wrapper to access our Purchaser instance's PurchaseProduct(string)
    public void PurchaseProduct(string id)
    {
        // Lowercased to match the box product ids registered in Purchaser.
        Purchaser.Inst.PurchaseProduct(id.ToLower());
    }

    public void OpenFpp()
    {
        PopupWindowUI.instance.PopupOrQueue(PopupWindowContainer.PopupIDs.FirstPurchasePackage);
    }
}
