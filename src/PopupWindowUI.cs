using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows one popup at a time and queues the rest. This object is active only while a popup is
/// up; each request is shown in the child PopupWindowContainer with its window id (the Default
/// one when there is none). The windows' buttons call PositiveButton and NegativeButton.
/// </summary>
public class PopupWindowUI : MonoBehaviour
{
    public static PopupWindowUI instance;

    /// <summary>
    /// What the back key does while a popup shows: closing it as a negative answer, or with its
    /// one button on a window that has only a positive one.
    /// </summary>
    public Action CancelCallback;

    /// <summary>
    /// The windows with only a positive button.
    /// </summary>
    public static readonly HashSet<PopupWindowContainer.PopupIDs> OneButtonWindows = new HashSet<PopupWindowContainer.PopupIDs>
    {
        PopupWindowContainer.PopupIDs.SingleOption, PopupWindowContainer.PopupIDs.TapToContinue, PopupWindowContainer.PopupIDs.XpLootBox,
        PopupWindowContainer.PopupIDs.EightysChallange, PopupWindowContainer.PopupIDs.MPUnlock, PopupWindowContainer.PopupIDs.FppPurchased,
        PopupWindowContainer.PopupIDs.FTUE_Upgrade, PopupWindowContainer.PopupIDs.FTUE_Overview,
    };

    readonly Queue<PopupMessageBase.PopupInfo> queue = new Queue<PopupMessageBase.PopupInfo>();
    readonly Dictionary<PopupWindowContainer.PopupIDs, PopupWindowContainer> windows = new Dictionary<PopupWindowContainer.PopupIDs, PopupWindowContainer>();
    PopupMessageBase.PopupInfo current;
    PopupWindowContainer currentWindow;

    /// <summary>
    /// The object must start active so Awake runs; it hides itself until the first popup.
    /// </summary>
    void Awake()
    {
        instance = this;
        foreach (PopupWindowContainer window in GetComponentsInChildren<PopupWindowContainer>(true))
        {
            windows[window.id] = window;
            window.gameObject.SetActive(false);
        }
        gameObject.SetActive(false);
    }

    public bool IsShowing()
    {
        return current != null;
    }

    public void PopupOrQueue(PopupMessageBase.PopupInfo info)
    {
        if (current == null && queue.Count == 0)
            Show(info);
        else
            queue.Enqueue(info);
    }

    /// <summary>
    /// Shows the window's own texts, with no button actions.
    /// </summary>
    public void PopupOrQueue(PopupWindowContainer.PopupIDs id)
    {
        PopupOrQueue(new PopupMessageBase.PopupInfo(null, null, null, null, id));
    }

    public void PositiveButton()
    {
        if (current != null)
            Close(current.positiveAction);
    }

    public void NegativeButton()
    {
        if (current != null)
            Close(current.negativeAction);
    }

    void Show(PopupMessageBase.PopupInfo info)
    {
        current = info;
        if (!windows.TryGetValue(info.windowId, out currentWindow))
            currentWindow = windows[PopupWindowContainer.PopupIDs.Default];
        gameObject.SetActive(true);
        currentWindow.Show(info);
        CancelCallback = OneButtonWindows.Contains(currentWindow.id) ? PositiveButton : NegativeButton;
    }

    /// <summary>
    /// Hides the window, shows the next queued popup if any (else hides this object), then runs
    /// the button's action, which may show a popup of its own.
    /// </summary>
    void Close(Action action)
    {
        currentWindow.gameObject.SetActive(false);
        current = null;
        currentWindow = null;
        CancelCallback = null;
        if (queue.Count > 0)
            Show(queue.Dequeue());
        else
            gameObject.SetActive(false);
        if (action != null)
            action();
    }
}
