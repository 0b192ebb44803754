// Stand-in for the cross-promotion popup service (CrossPromoPopUp; global namespace): no promotion
// is shown, it only keeps whether the small icon is up.
using System;

public class CrossPromoPopUp
{
    static CrossPromoPopUp inst;
    public static CrossPromoPopUp instance { get { return inst ?? (inst = new CrossPromoPopUp()); } }

    bool smallIcon;

    public void ShowSmallIcon() { smallIcon = true; }

    public void RemoveSmallIcon(Action onRemoved)
    {
        smallIcon = false;
        if (onRemoved != null) onRemoved();
    }

    public bool SmallIconActive() { return smallIcon; }
}
