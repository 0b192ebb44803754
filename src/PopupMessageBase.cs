using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Content of a popup window: title, message, positive button label and an optional image.
/// Empty strings in a PopupInfo keep the text the window was built with.
/// </summary>
public class PopupMessageBase : MonoBehaviour
{
    /// <summary>
    /// One popup request: texts, the window layout to show it in (_windowId) and the actions of
    /// its positive and negative buttons.
    /// </summary>
    public class PopupInfo
    {
        public string title;
        public Sprite image;
        public string message;
        public string positiveButtonName;
        public PopupWindowContainer.PopupIDs windowId;
        public Action positiveAction;
        public Action negativeAction;

        public PopupInfo(string _title, Sprite _image, string _msg, string _posButtonName,
            PopupWindowContainer.PopupIDs _windowId, Action _posAction = null, Action _negAction = null)
        {
            title = _title;
            image = _image;
            message = _msg;
            positiveButtonName = _posButtonName;
            windowId = _windowId;
            positiveAction = _posAction;
            negativeAction = _negAction;
        }
    }

    public Text title;
    public Text message;
    public Text positiveButtonLabel;
    public Image image;

    string defaultTitle, defaultMessage, defaultLabel;
    bool defaultsRead;

    /// <summary>
    /// Fills the texts and activates the window.
    /// </summary>
    public void Show(PopupInfo info)
    {
        if (!defaultsRead)
        {
            defaultTitle = title ? title.text : null;
            defaultMessage = message ? message.text : null;
            defaultLabel = positiveButtonLabel ? positiveButtonLabel.text : null;
            defaultsRead = true;
        }
        SetText(title, info.title, defaultTitle);
        SetText(message, info.message, defaultMessage);
        SetText(positiveButtonLabel, info.positiveButtonName, defaultLabel);
        if (image && info.image)
            image.sprite = info.image;
        gameObject.SetActive(true);
    }

    static void SetText(Text text, string value, string fallback)
    {
        if (text)
            text.text = string.IsNullOrEmpty(value) ? fallback : value;
    }
}
