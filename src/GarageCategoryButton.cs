/*
 * Holds inspector references for a garage category button. Its press handler has no body.
 */
using UnityEngine;
using UnityEngine.UI;

public class GarageCategoryButton : MonoBehaviour
{
	public Button button;

	public bool isColorButton;

	public HtrInventory.SlotType slotType;

	public Animator anim;

	public void OnButtonPressed()
	{
	}
}
