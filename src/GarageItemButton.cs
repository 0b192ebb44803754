/*
 * Sets up one garage list button as a car, an item, a colour variant of the selected item, or an
 * unequip entry, through the three SetItem overloads or SetUnequipItem. The first press selects
 * the entry, previews it on the selected car and parks the confirm overlay here. A second press
 * equips the entry if it is unlocked, and plays a locked animation if not. Equipped state is read
 * each time from the inventory's equipped car rather than stored, and the tick and new badge are
 * refreshed from it.
 */
using UnityEngine;
using UnityEngine.UI;

public class GarageItemButton : MonoBehaviour
{
	public Button button;

	[SerializeField]
	private GameObject mainArtHolder;

	public Animator itemAnim;

	[SerializeField]
	private Text txtTitle;

	[SerializeField]
	private Image image;

	[SerializeField]
	private RawImage rawImage;

	[SerializeField]
	private Transform carHolder;

	[SerializeField]
	private GameObject newNotification;

	[SerializeField]
	private Color disabledColor;

	[SerializeField]
	private Image rarityImage;

	[SerializeField]
	private GameObject selectedTick;

	private bool tintSelect;

	private GameObject itemModel;

	private HtrPlayer carPlayer;

	private bool unlocked;

	public HtrInventory.Car Car { get; private set; }

	public HtrInventory.Item Item { get; private set; }

	public int ColorIndex { get; private set; }

	public bool Unequip { get; private set; }

	public bool Selected { get; private set; }

	/// <summary>
	/// For non-colour buttons in slots other than paint, front, middle and back, an item counts as
	/// equipped when it heads the collection of the equipped variant. The base button therefore
	/// shows the tick whichever colour is on. Items with no collection code are not counted as
	/// equipped.
	/// </summary>
	public bool Equipped
	{
		get
		{
			if (Car != null)
			{
				return HtrInventory.S_EquippedCar.code == Car.code;
			}
			if (Item != null)
			{
				HtrInventory.Item equippedItem = HtrInventory.S_EquippedCar.GetEquippedItem(Item.slot);
				if (equippedItem == null)
				{
					return false;
				}
				if (!tintSelect && !Item.slot.EqualsAnyOf(HtrInventory.SlotType.Paint, HtrInventory.SlotType.Front, HtrInventory.SlotType.Middle, HtrInventory.SlotType.Back))
				{
					if (!string.IsNullOrEmpty(Item.collectionCode))
					{
						return HtrInventory.S_EquippedCar.GetEquippedItem(Item.slot).Collection[0].code == Item.code;
					}
					return false;
				}
				if (equippedItem != null)
				{
					return equippedItem.code == Item.code;
				}
				return Item.collectionIndex == 0;
			}
			return false;
		}
	}

	public void Select()
	{
		Selected = true;
		itemAnim.SetBool("Selected", true);
		// The confirm overlay appears only for an entry that is unlocked and not already equipped.
		UI_Garage.Inst.SetConfirmOverlayParent((!unlocked || Equipped) ? null : transform);
		UI_Garage.Inst.SetPrevSelectedItemAnimator(this);
		if (Car != null)
		{
			HtrInventory.S_SelectedCar = Car;
			// Choosing a car respawns the preview player under the garage car parent.
			HtrGame.Inst.SpawnPlayer(Garage.Inst.carParent);
		}
		else if (tintSelect)
		{
			HtrInventory.S_SelectedCar.SelectItem(Item.code);
		}
		else
		{
			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.PartName, Item.name);
			if (Item.slot == HtrInventory.SlotType.Rims || Item.slot == HtrInventory.SlotType.Decal || Item.slot == HtrInventory.SlotType.Trail)
			{
				// These slots select the collection variant at ColorIndex, so the colour already
				// chosen carries over to the new part.
				HtrInventory.S_SelectedCar.SelectItem(GetItemToSelect(Item.slot));
			}
			else
			{
				HtrInventory.S_SelectedCar.SelectItem(Item.code);
			}
		}
		HtrInventory.Inst.SetInventoryAttributes(false);
		HtrInventory.Inst.UpdateCar(null, null);
	}

	public void Deselect()
	{
		Selected = false;
		itemAnim.SetBool("Selected", false);
	}

	public void EquipItem()
	{
		// Locked or already equipped entries do nothing here.
		if (unlocked && !Equipped)
		{
			selectedTick.SetActive(true);
			UI_Garage.Inst.SetPrevEquippedItemAnimator(this);
			UI_Garage.Inst.SetConfirmOverlayParent(null);
			if (Car != null)
			{
				HtrInventory.S_EquippedCar = Car;
			}
			else
			{
				HtrInventory.S_SelectedCar.EquipItem(Item.slot);
			}
			HtrInventory.Inst.SetInventoryAttributes(true);
			HtrInventory.Inst.UpdateCar(null, null);
			AudioController.Play("UI_InstallPart");
			AudioController.Play("UI_Select_Part");
		}
	}

	public void UnequipItem()
	{
		selectedTick.SetActive(false);
	}

	public void SetItem(HtrInventory.Car car)
	{
		Car = car;
		// Only the first child is destroyed before the new model is spawned.
		if (carHolder.childCount > 0)
		{
			Destroy(carHolder.GetChild(0).gameObject);
		}
		SpawnCar(carHolder);
		// Locked cars are painted with the disabled panel material instead of their selected
		// paint.
		Material mat = !car.S_Unlocked ? UI_Garage.Inst.disabledPanelMaterial : car.GetSelectedItem(HtrInventory.SlotType.Paint).asset as Material;
		carPlayer.ApplyPaintJob(mat);
		carPlayer.animator.enabled = false;
		image.enabled = false;
		rawImage.enabled = false;
		mainArtHolder.SetActive(false);
		// Assigns and tests the unlock flag in one step.
		if (!(unlocked = car.S_Unlocked))
		{
			itemAnim.Play("Locked", 0, 0f);
		}
		UpdateNewNotification();
		UpdateEquippedTick();
	}

	public void SetItem(HtrInventory.Item item, bool unlockScreen = false)
	{
		Item = item;
		tintSelect = false;
		if (item.slot.EqualsAnyOf(HtrInventory.SlotType.Decal, HtrInventory.SlotType.Rims) && HtrInventory.S_SelectedCar.GetEquippedItem(item.slot) != null)
		{
			// For decals and rims the button takes the tint of the variant equipped on the
			// selected car, so it shows that colour.
			ColorIndex = HtrInventory.S_SelectedCar.GetEquippedItem(item.slot).tintIndex;
		}
		else
		{
			ColorIndex = item.tintIndex;
		}
		image.enabled = false;
		rawImage.enabled = false;
		rarityImage.enabled = true;
		rarityImage.sprite = HtrGame.Inst.rarityChips[(int)item.rarity];
		unlocked = item.S_AnyOfCollectionUnlocked;
		HtrInventory.Item equippedItem = HtrInventory.S_EquippedCar.GetEquippedItem(item.slot);
		switch (item.slot)
		{
		case HtrInventory.SlotType.Paint:
		{
			// Paint uses its own unlock flag, not whether any item in its collection is unlocked.
			unlocked = item.S_Unlocked;
			image.enabled = false;
			rawImage.enabled = true;
			Material material = item.asset as Material;
			rawImage.texture = material.GetTexture("_Gradient");
			rawImage.color = material.GetColor("_Tint") * ((unlocked || unlockScreen) ? Color.white : disabledColor);
			break;
		}
		case HtrInventory.SlotType.Decal:
		{
			image.enabled = false;
			rawImage.enabled = true;
			Material material = item.asset as Material;
			// A material whose name contains None leaves the RawImage's existing texture in place.
			if (!material.name.Contains("None"))
			{
				rawImage.texture = material.GetTexture("_Diffuse");
			}
			rawImage.color = unlocked || unlockScreen ? Color.white : disabledColor;
			break;
		}
		case HtrInventory.SlotType.Rims:
		case HtrInventory.SlotType.Trail:
		case HtrInventory.SlotType.Front:
		case HtrInventory.SlotType.Middle:
		case HtrInventory.SlotType.Back:
			if (item.icon)
			{
				image.enabled = true;
				image.sprite = item.icon;
				image.color = unlocked || unlockScreen ? Color.white : disabledColor;
			}
			else if (unlockScreen)
			{
				image.enabled = true;
				image.sprite = item.Collection[0].icon;
				image.color = unlocked || unlockScreen ? Color.white : disabledColor;
			}
			break;
		}
		UpdateNewNotification();
		UpdateEquippedTick();
		if (item.slot == HtrInventory.SlotType.Trail)
		{
			// Trail names are split on spaces. This button shows the second word and colour
			// buttons show the first, so a name "A B" gives "B" here and "A" there.
			txtTitle.text = item.name.Split(' ')[1];
		}
		else
		{
			txtTitle.text = item.name;
		}
		if (!unlocked)
		{
			itemAnim.Play("Locked", 0, 0f);
		}
	}

	public void SetItem(int colorIndex)
	{
		// The item becomes the variant at colorIndex in the collection of the item selected for
		// the open category.
		Item = HtrInventory.S_SelectedCar.GetSelectedItem(UI_Garage.CurrentCategory).Collection[colorIndex];
		tintSelect = true;
		ColorIndex = colorIndex;
		image.enabled = true;
		rawImage.enabled = false;
		rarityImage.enabled = false;
		unlocked = Item.S_AnyOfCollectionUnlocked;
		if (Item.slot == HtrInventory.SlotType.Trail)
		{
			image.sprite = Item.colorIcon;
			image.color = Color.white * (!unlocked ? disabledColor : Color.white);
		}
		else
		{
			image.sprite = UI_Garage.Inst.colorSprite;
			// Non-trail colours use a shared swatch sprite, tinted from the inventory tint table
			// at the same index.
			image.color = HtrInventory.Inst.rimDecalTints[colorIndex].tint * (!unlocked ? disabledColor : Color.white);
		}
		if (Item.slot == HtrInventory.SlotType.Trail)
		{
			txtTitle.text = Item.name.Split(' ')[0];
		}
		else
		{
			txtTitle.text = HtrInventory.Inst.rimDecalTints[colorIndex].name;
		}
		if (!unlocked)
		{
			itemAnim.Play("Locked", 0, 0f);
		}
		UpdateNewNotification();
		UpdateEquippedTick();
	}

	public void SetUnequipItem()
	{
		Unequip = true;
		image.enabled = true;
		rawImage.enabled = false;
		rarityImage.enabled = false;
		unlocked = true;
		newNotification.SetActive(false);
		// The tick shows when nothing is equipped in the open category.
		if (HtrInventory.S_EquippedCar.GetEquippedItem(UI_Garage.CurrentCategory) == null)
		{
			selectedTick.SetActive(true);
		}
	}

	public void Hide()
	{
		image.enabled = false;
		rawImage.enabled = false;
	}

	private void SpawnCar(Transform holder)
	{
		itemModel = Instantiate(Car != null ? Car.Prefab : HtrInventory.S_SelectedCar.Prefab);
		itemModel.transform.SetParent(holder, worldPositionStays: false);
		// The preview is moved to the UI layer, and its trail, lights and player component are
		// switched off so it stays a still model.
		CustUtils.SetLayerRecursive(itemModel, "UI");
		carPlayer = itemModel.GetComponent<HtrPlayer>();
		HtrInventory.Inst.UpdateCar(Car, carPlayer);
		carPlayer.SetTrailEnabled(false);
		carPlayer.SetLightsEnabled(false);
		carPlayer.enabled = false;
	}

	public void ButtonPressed()
	{
		AudioController.Play("UI_Select_Part");
		if (Unequip)
		{
			// The unequip entry clears the selected car's decal slot.
			HtrInventory.S_SelectedCar.UnselectItem(HtrInventory.SlotType.Decal);
			HtrInventory.Inst.UpdateCar(null, null);
		}
		else if (!Selected)
		{
			if (Item != null)
			{
				HtrInventory.Item equippedItem = HtrInventory.S_EquippedCar.GetEquippedItem(Item.slot);
				UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.SelectedIndicator, equippedItem != null && equippedItem.code == Item.code);
			}
			if (Car != null)
			{
				UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.SelectedIndicator, HtrInventory.S_EquippedCar.code == Car.code);
			}
			Select();
		}
		else if (unlocked)
		{
			UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.SelectedIndicator, true);
			EquipItem();
		}
		else
		{
			itemAnim.Play("Locked_Pressed", 0, 0f);
		}
		// The player's trail is turned on only when this button holds a trail item, and off
		// otherwise.
		HtrGame.Player.SetTrailEnabled(Item != null && Item.slot == HtrInventory.SlotType.Trail);
		UI_Garage.Inst.UpdateColorButton();
		UI_Garage.Inst.UpdateCarBadge();
	}

	public void UpdateNewNotification()
	{
		if (Car != null)
		{
			newNotification.SetActive(Car.S_New || Car.HasAnyNewKits);
		}
		else if (Item != null)
		{
			newNotification.SetActive(Item.S_New);
		}
		else
		{
			newNotification.SetActive(false);
		}
	}

	public void UpdateEquippedTick()
	{
		selectedTick.SetActive(Equipped);
		if (Equipped)
		{
			// An equipped button registers itself with the garage UI as the previously equipped
			// one.
			UI_Garage.Inst.SetPrevEquippedItemAnimator(this);
		}
	}

	public string GetItemToSelect(HtrInventory.SlotType slot)
	{
		// The slot argument is not used. The code comes from the Item's collection at ColorIndex.
		return Item.Collection[ColorIndex].code;
	}
}
