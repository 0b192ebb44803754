using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on a horizontal carousel's viewport and scales its items down towards the viewport's
/// edges, so the centred item stands out.
/// </summary>
public class ShrinkScrollEdgeItems : MonoBehaviour
{
    [SerializeField] private RectTransform content;
    [SerializeField, Range(0f, 1f)] private float edgeScale = 0.7f;

    readonly List<RectTransform> items = new List<RectTransform>();

    /// <summary>
    /// Picks up the content's current children; call it after the items have been rebuilt.
    /// </summary>
    public void Initialize()
    {
        items.Clear();
        for (int i = 0; i < content.childCount; i++)
            items.Add((RectTransform)content.GetChild(i));
        Shrink();
    }

    void LateUpdate()
    {
        Shrink();
    }

    void Shrink()
    {
        float halfWidth = ((RectTransform)transform).rect.width / 2f;
        for (int i = 0; i < items.Count; i++)
        {
            if (!items[i])
                continue;
            // Offset of the item from the viewport centre, as the garage computes it for snapping.
            float offset = items[i].anchoredPosition.x + content.anchoredPosition.x - content.rect.width / 2f;
            float scale = Mathf.Lerp(1f, edgeScale, Mathf.Abs(offset) / halfWidth);
            items[i].localScale = new Vector3(scale, scale, 1f);
        }
    }
}
