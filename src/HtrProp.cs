/*
 * Stores a visibility flag toggled by BecameVisible and BecameInvisible, plus an overhead flag.
 */
using UnityEngine;

public class HtrProp : MonoBehaviour {

    public bool overhead;

    public bool IsVisible { get; private set; }

    public void BecameVisible()
    {
        IsVisible = true;
    }

    public void BecameInvisible()
    {
        IsVisible = false;
    }
}
