/// <summary>
/// A popup window layout, picked by its id.
/// </summary>
public class PopupWindowContainer : PopupMessageBase
{
    public enum PopupIDs
    {
        Default,
        SingleOption,
        TapToContinue,
        BoostEXP,
        DoubleChestCoins,
        XpLootBox,
        EightysChallange,
        MPUnlock,
        FirstPurchasePackage,
        FppPurchased,
        RateUsEnjoy,
        RateUsPrompt,
        FTUE_Upgrade,
        FTUE_Overview,
    }

    public PopupIDs id;
}
