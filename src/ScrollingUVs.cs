using UnityEngine;

/// <summary>
/// Scrolls the main texture of this object's renderer by speed, in UV units per second.
/// </summary>
public class ScrollingUVs : MonoBehaviour
{
    public Vector2 speed;
    Renderer rend;

    void Awake()
    {
        rend = GetComponent<Renderer>();
    }

    void Update()
    {
        Material mat = rend.material;
        Vector2 offset = mat.mainTextureOffset + speed * Time.deltaTime;
        // Wrapped to 0-1 so the offset never grows large enough to lose precision.
        mat.mainTextureOffset = new Vector2(Mathf.Repeat(offset.x, 1f), Mathf.Repeat(offset.y, 1f));
    }
}
