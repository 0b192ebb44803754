/*
 * Runs the garage screen: a horizontally scrolling carousel of buttons for cars, parts, paints or
 * tints, category switching, a stat readout with deltas, and a first-time tutorial. Init snapshots
 * stats and opens on the Car category. SetCategory updates animators, the camera and
 * CurrentCategory, and RefreshShopItems rebuilds the buttons for whatever CurrentCategory and
 * TintSelect hold, centring the selected one a frame later. When a drag ends, the code waits until
 * the scroll speed drops below a threshold, then lerps the closest button to the centre. The
 * coroutine handles statLerpIe and snapIe are stopped before being replaced, and
 * prevSpeed/prevTime/prevScore carry the last shown stats so the next SetStats animates from them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using SlotType = HtrInventory.SlotType;
using Item = HtrInventory.Item;
using Car = HtrInventory.Car;

public class UI_Garage : MonoBehaviour
{
	public AnimationCurve partFlashCurve;
	public Material disabledPanelMaterial;
	/// <summary>
	/// Sprite shown on the colour button for Rims and Decal, tinted with the selected item's tint.
	/// </summary>
	public Sprite colorSprite;

	[SerializeField] private Image colorIcon, colorImage;
	[SerializeField] private RawImage colorRawImage;
	[SerializeField] private Animator confirmFlipBtnAnim, colorPopupAnim, selectMenuAnimator;
	/// <summary>
	/// Indexed by SlotType value: entry i belongs to category (SlotType)i, and null entries are
	/// skipped.
	/// </summary>
	[SerializeField] private GameObject[] categoryNotifications;
	[SerializeField] private Transform nufCategoryButton;

	[SerializeField] private Button carCategoryButton;
	[SerializeField] private Animator carCategoryButtonAnim;

	[SerializeField, Header("Shop Items")] private RectTransform confirmOverlay;
	[SerializeField] private GameObject buttonPrefab;
	/// <summary>
	/// Cars and parts go under buttonHolder; tints and paints go under colorButtonHolder.
	/// </summary>
	[SerializeField] private RectTransform buttonHolder, colorButtonHolder;
	[SerializeField] private ScrollRect buttonScroll;
	[SerializeField] private GridLayoutGroup itemGridLayout;
	[SerializeField] private ShrinkScrollEdgeItems scrollShrink;
	[SerializeField] private float snapTime;
	[SerializeField] private AnimationCurve snapCurve;
	[SerializeField] private Transform snapCenterLoc;
	/// <summary>
	/// Horizontal grid spacing: the vehicles value is used for the Car category and the cards value
	/// for every other category.
	/// </summary>
	[SerializeField] private float carouselSpacingCards, carouselSpacingVehicles;

	/// <summary>
	/// Null until the first RefreshShopItems; GarageNuf waits on that.
	/// </summary>
	private List<GarageItemButton> currentButtons;
	/// <summary>
	/// When true, the carousel lists tint variants of the selected item instead of items.
	/// </summary>
	public bool TintSelect{get;set;}
	private bool inParts;
	/// <summary>
	/// Assigned by callers before SetCategory, which toggles it on, moves it into currentButtonAnim
	/// and clears it, so each assignment serves one switch.
	/// </summary>
	public Animator NextButtonAnim{get;set;}
	private Animator currentButtonAnim;
	public static SlotType CurrentCategory{get; private set;}
	/// <summary>
	/// Category that was current before the latest SetCategory; SetTintSelect uses it to leave
	/// Paint.
	/// </summary>
	private SlotType prevCategory;
	/// <summary>
	/// TintSelect as it stood at the end of the last SetCategory, compared against the new value to
	/// detect a tint mode change.
	/// </summary>
	private bool prevTint;

	[Header("Car Stats")]
	public Text txtCarName;
	[SerializeField] private Image imgCarBadge;
	[SerializeField] private Slider xpSlider, speedInitialSlider, speedContributionSlider, timeInitialSlider, timeContributionSlider, flairInitialSlider, flairContributionSlider;
	[SerializeField] private Animator speedBarAnim, handlingBarAnim, flairBarAnim;
	/// <summary>
	/// sliderLerpTime is the stat text animation length; sliderStopSpeed is the scroll speed in
	/// units per second below which EndDrag snaps.
	/// </summary>
	[SerializeField] private float sliderLerpTime, sliderStopSpeed;
	[SerializeField] private AnimationCurve sliderLerpCurve;
	[SerializeField] private Text speedDeltaText, timeDeltaText, scoreDeltaText;
	[SerializeField] private Color deltaIncreaseColor, deltaDecreaseColor;
	[SerializeField] private float minSpeedDisplayed, maxSpeedDisplayed;

	/// <summary>
	/// Stats snapshot taken in Init.
	/// </summary>
	private float initXp, initSpeed, initTime, initFlair;
	private IEnumerator statLerpIe;
	/// <summary>
	/// Item whose Collection TintSortComparison reads; set just before the tint list is sorted.
	/// </summary>
	private Item curItem;
	private bool lastTouch;
	private IEnumerator snapIe;
	private float lastSliderPos;
	public static UI_Garage Inst{get;private set;}

	private float speedDelta;
	private float roundTimeDelta;
	private float scoreMultiplierDelta;

	/// <summary>
	/// Last stat values shown, the start points of the next SetStats animation.
	/// </summary>
	private float prevSpeed;
	private float prevTime;
	private float prevScore;

	private GarageItemButton prevSelectedItem;
	private GarageItemButton prevEquippedItem;

	/// <summary>
	/// Stored in PlayerPrefs as 1 or 0, with false as the default when the key is missing.
	/// </summary>
	public static bool S_ShowGarageNuf
	{
		get{return PlayerPrefs.GetInt("S_ShowGarageNuf", 0) == 1;}
		set{PlayerPrefs.SetInt("S_ShowGarageNuf", value ? 1 : 0);}
	}

	public static bool S_GarageNufShown
	{
		get{return PlayerPrefs.GetInt("S_GarageNufShown", 0) == 1;}
		set{PlayerPrefs.SetInt("S_GarageNufShown", value ? 1 : 0);}
	}

	private void Awake()
	{
		Inst = this;
	}

	/// <summary>
	/// Zeroes the bar sliders, snapshots stats from HtrInventory after
	/// SetInventoryAttributes(true), and opens the Car category.
	/// </summary>
	public void Init()
	{
		speedInitialSlider.value = 0;
		speedContributionSlider.value = 0;
		timeInitialSlider.value = 0;
		timeContributionSlider.value = 0;
		flairInitialSlider.value = 0;
		flairContributionSlider.value = 0;

		HtrInventory.Inst.SetInventoryAttributes(true);
		initXp = HtrInventory.S_SelectedCar.LevelProgress;
		initSpeed = HtrInventory.SpeedMultiplier;
		initTime = HtrInventory.ExtraTime;
		initFlair = HtrInventory.ScoreMultiplier;

		AudioController.Play("UI_GarageEnter");
		colorPopupAnim.Play("Off", 0, 0f);
		prevTint = false;

		// Setting CurrentCategory to Car before SetCategory(Car) makes newCategory false and
		// prevCategory Car, so the else branch leaves the car button toggled on and not
		// interactable; NextButtonAnim is never touched there, so it may be null.
		currentButtonAnim = null;
		CurrentCategory = SlotType.Car;
		SetCategory(SlotType.Car);

		HtrGame.Player.animator.SetBool("Garage", true);

		if (S_ShowGarageNuf)
			StartCoroutine(GarageNuf());
	}

	public void CloseGarage()
	{
		// When the garage was entered directly, the game is reset instead of returning to the main
		// menu.
		if (HtrGame.straightToGarage)
		{
			HtrGame.straightToGarage = false;
			HtrGame.Inst.Reset();
		}
		else
		{
			if (currentButtonAnim)
			{
				currentButtonAnim.SetBool("ToggleOn", false);
			}
			// Runs on the next frame, after the active button animator has been told to turn off.
			StartCoroutine(CustUtils.NextFrame(() =>
			{
				Garage.Inst.CloseGarage();
				HtrGame.Player.animator.SetBool("Garage", false);
				HtrGame.Inst.TransitionToMainMenu();

				// Boxes are opened only when some are pending and remote sync is done.
				if (HtrGatcha.PendingBoxes && RemoteSync.Synced)
						HtrGatcha.Inst.OpenBoxes();

				PanelManager.PanelLookup[PanelID.Garage].NavigateBack();

            }));
		}
	}

	

	/// <summary>
	/// Stops any running stat animation, shows the delta of each displayed stat against the
	/// equipped values, then animates the three stat texts from the previously shown values to the
	/// current ones over sliderLerpTime. Example: prevSpeed 120 and SpeedDisplay 150 with a curve
	/// value of 0.5 shows 135.
	/// </summary>
	public void SetStats(bool equipped)
	{
		if (statLerpIe != null)
			StopCoroutine(statLerpIe);

		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.CarLevel, HtrInventory.S_SelectedCar.CurrentLevelNum.ToString());
		txtCarName.color = HtrGame.Inst.rarityColours[(int)HtrInventory.S_SelectedCar.rarity];
		speedDelta = HtrInventory.SpeedDisplay - HtrInventory.EquippedSpeedDisplay;
		roundTimeDelta = HtrInventory.Time - HtrInventory.EquippedTime;
		scoreMultiplierDelta = HtrInventory.ScoreMultiplier - HtrInventory.EquippedScoreMultiplier;
		// The int cast truncates toward zero, so a delta of 0.8 or -0.8 shows as 0 and triggers no
		// bar animation.
		UpdateStatDisplay((int)speedDelta, speedDeltaText, speedBarAnim, equipped);
		UpdateStatDisplay((int)roundTimeDelta, timeDeltaText, handlingBarAnim, equipped);
		UpdateStatDisplay((int)scoreMultiplierDelta, scoreDeltaText, flairBarAnim, equipped);

		// Copies are taken here because the fields are overwritten below, before the lambda runs
		// on later frames.
		var psp = prevSpeed;
		var pt = prevTime;
		var psc = prevScore;

		// Smoothly transition speed
		StartCoroutine(statLerpIe = CustUtils.TimerLoop(sliderLerpTime, t =>
		{
			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Speed, ((int)Mathf.Lerp(psp, HtrInventory.SpeedDisplay, sliderLerpCurve.Evaluate(t))).ToString());
			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Time, ((int)Mathf.Lerp(pt, HtrInventory.Time, sliderLerpCurve.Evaluate(t))).ToString());
			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Flair, ((int)Mathf.Lerp(psc, HtrInventory.ScoreMultiplier, sliderLerpCurve.Evaluate(t))).ToString());
		}));

		// Stored so the next call animates from these values.
		prevSpeed = HtrInventory.SpeedDisplay;
		prevTime = HtrInventory.Time;
		prevScore = HtrInventory.ScoreMultiplier;
	}

	/// <summary>
	/// A positive delta gets a "+" prefix; a negative one carries its own minus sign, so 5 gives
	/// "+5" and -12 gives "-12". When delta is 0 the Increase bool keeps its old value. When
	/// equipped is true the text resets to white "0", but the bar still gets Increase and Lerping.
	/// </summary>
	private void UpdateStatDisplay(int delta, Text diffText, Animator anim, bool equipped)
	{
		// Diff text setup
		if (delta != 0)
		{
			var positive = delta > 0;

			diffText.text = (positive ? "+" : string.Empty) + Mathf.RoundToInt(delta);

			diffText.color = positive ? deltaIncreaseColor : deltaDecreaseColor;
			anim.SetBool("Increase", positive);
		}
		else
		{
			diffText.text = "0";
			diffText.color = Color.white;
		}

		// Lerping bars
		if (delta != 0)
		{
			anim.SetTrigger("Lerping");

			if (equipped)
			{
				diffText.text = "0";
				diffText.color = Color.white;
			}
		}
	}

	/// <summary>
	/// Takes an int so UI events can pass a category index, cast straight to SlotType.
	/// </summary>
	public void SetCategory(int _categoryIndex)
	{
		SetCategory((SlotType)_categoryIndex);
	}

	public void SetCategory(SlotType _category)
	{
		SetCategory(_category, false);
	}

	/// <summary>
	/// Plays feedback and turns the old button off, works out whether a new category is being
	/// entered, flips the confirm panel and colour popup when tint or paint mode changes, sets the
	/// car button state, trails and lights, then stores the result in CurrentCategory and moves the
	/// camera.
	/// </summary>
	public void SetCategory(SlotType _category, bool tintSelect)
	{
		prevCategory = CurrentCategory;
		TintSelect = tintSelect;
		AudioController.Play("UI_Garage_PartSelect");
		selectMenuAnimator.Play("Switch", 0, 0);
		// Active button setup
		if (currentButtonAnim)
			currentButtonAnim.SetBool("ToggleOn", false);

		// True when the category or tint mode changes, or for Paint even when it is reselected,
		// but never for Car. Example: CurrentCategory Rims, call (Rims, false), prevTint false:
		// all three tests fail, so CurrentCategory falls back to Car and pressing the active
		// category returns to cars.
		var newCategory = (CurrentCategory != _category || prevTint != TintSelect || _category == SlotType.Paint) && _category != SlotType.Car;

		if (newCategory)
			NextButtonAnim.SetBool("ToggleOn", true);

		var back = _category == SlotType.Paint || TintSelect;
		// The flip animations replay only when tint mode changes or when entering or leaving
		// Paint.
		if (prevTint != TintSelect || _category == SlotType.Paint || prevCategory == SlotType.Paint)
		{
			confirmFlipBtnAnim.Play(back ? "Back" : "Front", 0, 0);
			colorPopupAnim.Play(back ? "On" : "Off", 0, 0);
		}

		if (newCategory || prevCategory == SlotType.Paint || TintSelect)
		{
			NextButtonAnim.SetBool("ToggleOn", true);
            carCategoryButton.interactable = true;
			carCategoryButtonAnim.SetBool("ToggleOn", false);
		}
		else
		{
			carCategoryButton.interactable = false;
			carCategoryButtonAnim.SetBool("ToggleOn", true);
		}

		// Trails are shown only when Trail becomes current, and lights are turned off exactly
		// then.
		var trailsEnabled = newCategory && _category == SlotType.Trail;
		HtrGame.Player.SetTrailEnabled(trailsEnabled);
		HtrGame.Player.SetLightsEnabled(!trailsEnabled);

		currentButtonAnim = NextButtonAnim;
        NextButtonAnim = null;

		// Category setup
		CurrentCategory = newCategory ? _category : SlotType.Car;

		Garage.Inst.SetGarageCamera(CurrentCategory);

		// Updated last because the checks above compare against the old value.
		prevTint = TintSelect;
	}

	/// <summary>
	/// Returns early for Decal with no decal selected. The car and the three body slots switch to
	/// Paint, Paint returns to prevCategory, and any other category toggles tint mode while staying
	/// put.
	/// </summary>
	public void SetTintSelect()
	{
		if (CurrentCategory == SlotType.Decal && HtrInventory.S_SelectedCar.GetSelectedItem(SlotType.Decal) == null)
			return;

		switch (CurrentCategory)
		{
			case SlotType.Car:
			case SlotType.Front:
			case SlotType.Middle:
			case SlotType.Back:
			{
				SetCategory(SlotType.Paint);
				break;
			}
			case SlotType.Paint:
			{
				SetCategory(prevCategory, false);
				break;
			}
			default:
			{
				SetCategory(CurrentCategory, !TintSelect);
				break;
			}
		}
	}

	/// <summary>
	/// Detaches the confirm overlay and clears the old buttons, builds buttons for CurrentCategory
	/// (cars, tints of the selected item, or the category's items), then centres the selected entry
	/// and refreshes the badge, colour button, edge shrink and notifications.
	/// </summary>
	public void RefreshShopItems()
	{
		SetConfirmOverlayParent(null);

		if (currentButtons == null)
			currentButtons = new List< GarageItemButton>();
		else
		{
			for (int c = 0; c < currentButtons.Count; c++)
				Pooling.Destroy(currentButtons[c].gameObject);

			currentButtons.Clear();
		}

		#region Instatiate items and colours respectively

		if (CurrentCategory == SlotType.Car)
		{
			itemGridLayout.spacing = new Vector2(carouselSpacingVehicles, 0);

			foreach (Car car in HtrInventory.CarLookup.Values)
			{
				currentButtons.Add(Pooling.Instantiate(buttonPrefab, buttonHolder).GetComponent<GarageItemButton>());
				currentButtons.Last().GetComponent<GarageItemButton>().SetItem(car);
			}
			// During the tutorial, the carousel centres on the first unlocked car instead of the
			// selected one.
			var searchCode = S_ShowGarageNuf ? HtrGatcha.S_FirstCarUnlocked : HtrInventory.S_SelectedCar.code;
			for (int i = 0; i < currentButtons.Count; i++)
			{
				if (currentButtons[i].Car != null && currentButtons[i].Car.code == searchCode)
				{
					// Deferred one frame so the layout has positioned the button. The lambda
					// captures the loop variable i, and the break keeps i at the matched index.
					// The centring sets holder x to -(buttonX - holderWidth/2); a button at x 900
					// in a 600 wide holder gives -600.
					StartCoroutine(CustUtils.NextFrame(() =>
					{
                        buttonHolder.anchoredPosition = CustUtils.SetX(buttonHolder.anchoredPosition, -(((RectTransform)currentButtons[i].transform).anchoredPosition.x - (buttonHolder.rect.width / 2)));
                    }));
					break;
				}
			}
		}
		else
		{
			itemGridLayout.spacing = new Vector2(carouselSpacingCards, 0);

			if (TintSelect)
			{
				curItem = HtrInventory.S_SelectedCar.GetSelectedItem(CurrentCategory);

				// Trail tints come from the selected trail's own collection; rims and decals share
				// the rimDecalTints table.
				var tint_count = CurrentCategory == SlotType.Trail ? HtrInventory.S_SelectedCar.GetSelectedItem(SlotType.Trail).Collection.Count : HtrInventory.Inst.rimDecalTints.Length;
				var tint_indices = new List<int>();
				for (int i = 0; i < tint_count; i++)
					tint_indices.Add(i);

				// Trail tints keep collection order; other tints are sorted with unlocked ones
				// first through curItem.
				if (!HtrDebug.Inst.dontSortItems && CurrentCategory != SlotType.Trail)
					tint_indices.Sort(TintSortComparison);

				for (int i = 0; i < tint_count; i++)
				{
					currentButtons.Add(Instantiate(buttonPrefab, colorButtonHolder).GetComponent<GarageItemButton>());

					if (TintSelect)
						currentButtons.Last().GetComponent<GarageItemButton>().SetItem(tint_indices[i]);
				}

				// The button whose ColorIndex equals the selected item's collectionIndex is
				// centred.
				var selectedColorIndex = HtrInventory.S_SelectedCar.GetSelectedItem(CurrentCategory).collectionIndex;
				for (int i = 0; i < currentButtons.Count; i++)
				{
					if (currentButtons[i].ColorIndex == selectedColorIndex)
					{
						StartCoroutine(CustUtils.NextFrame(() =>
						{
							buttonHolder.anchoredPosition = CustUtils.SetX(buttonHolder.anchoredPosition, -(((RectTransform)currentButtons[i].transform).anchoredPosition.x - (buttonHolder.rect.width / 2)));
						}));
						break;
					}
				}
			}
			else
			{
				Item selectedItem = HtrInventory.S_SelectedCar.GetSelectedItem(CurrentCategory);
				var selectedItemCode = selectedItem?.collectionCode;

				// Only items with ShowPartButton set get a button.
				var itemCount = HtrInventory.ItemGroups[CurrentCategory].Count;
				var items = new List<Item>();
				for (int i = 0; i < itemCount; i++)
					if (HtrInventory.ItemGroups[CurrentCategory][i].ShowPartButton)
						items.Add(HtrInventory.ItemGroups[CurrentCategory][i]);

				if (!HtrDebug.Inst.dontSortItems)
					items.Sort(ItemSortComparison);

				var paint = CurrentCategory == SlotType.Paint;

				for (int i = 0; i < items.Count; i++)
				{
					currentButtons.Add(Instantiate(buttonPrefab, paint ? colorButtonHolder : buttonHolder).GetComponent<GarageItemButton>());
					currentButtons.Last().GetComponent<GarageItemButton>().SetItem(items[i], false);
				}

				for (int i = 0; i < currentButtons.Count; i++)
				{
					// && binds tighter than ||: a button matches on the same collectionCode, or
					// when it is the unequip button and nothing is selected in this category.
					if (currentButtons[i].Item != null && currentButtons[i].Item.collectionCode == selectedItemCode || (currentButtons[i].Unequip && HtrInventory.S_SelectedCar.GetSelectedItem(CurrentCategory) == null))
					{
						StartCoroutine(CustUtils.NextFrame(() =>
						{
                            buttonHolder.anchoredPosition = CustUtils.SetX(buttonHolder.anchoredPosition, -(((RectTransform)currentButtons[i].transform).anchoredPosition.x - (buttonHolder.rect.width / 2)));
                        }));
						break;
					}
				}
			}
		}

		#endregion

		UpdateCarBadge();
		UpdateColorButton();
		scrollShrink.Initialize();
		UpdateNewNotificationIcons();

		// Forces a full garbage collection and asset unload on each refresh.
		GC.Collect();
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Deselects the previous button even when the same button is passed again, then remembers the
	/// new one.
	/// </summary>
	public void SetPrevSelectedItemAnimator(GarageItemButton _item)
	{
		if (prevSelectedItem)
			prevSelectedItem.Deselect();

		prevSelectedItem = _item;
	}

	/// <summary>
	/// Unlike selection, the previous equipped button is unequipped only when a different button is
	/// passed.
	/// </summary>
	public void SetPrevEquippedItemAnimator(GarageItemButton _item)
	{
		if (prevEquippedItem && prevEquippedItem != _item)
			prevEquippedItem.UnequipItem();

		prevEquippedItem = _item;
	}

	/// <summary>
	/// A null parent moves the overlay back under this object and hides it; with worldPositionStays
	/// false it takes the new parent's local layout.
	/// </summary>
	public void SetConfirmOverlayParent(Transform _parent)
	{
		if (_parent)
		{
			confirmOverlay.SetParent(_parent, false);
			confirmOverlay.gameObject.SetActive(true);
		}
		else
		{
			confirmOverlay.SetParent(transform, false);
			confirmOverlay.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Stops either snap phase and restores inertia, which the lerp phase turns off.
	/// </summary>
	public void StartDrag()
	{
		if (snapIe != null)
		{
			StopCoroutine(snapIe);
			buttonScroll.inertia = true;
		}
	}

	/// <summary>
	/// Each frame, the coroutine records the holder x until the speed |x - last| / deltaTime is at
	/// most sliderStopSpeed. Example: 3 units in 0.016 s is 187.5 per second, which stops at a
	/// threshold of 200. Starting at negative infinity makes the speed infinite until a real
	/// position has been recorded.
	/// </summary>
	public void EndDrag()
	{
		lastSliderPos = float.NegativeInfinity;

		StartCoroutine(snapIe = CustUtils.RepeatTilCondition(() => Mathf.Abs((buttonHolder.anchoredPosition.x - lastSliderPos) / Time.deltaTime) <= sliderStopSpeed, () => lastSliderPos = buttonHolder.anchoredPosition.x, () => 
		{
			// Find the closest to snap center
			var closestDist = float.PositiveInfinity;
			// Distance is the button's x offset from the holder's half width after the scroll
			// shift; the smallest wins, and the first index is kept on ties.
			var closest = 0;
			for (int i = 0; i < currentButtons.Count; i++)
			{
				var pos = ((RectTransform)currentButtons[i].transform).anchoredPosition;
				var realPos = CustUtils.AddX(pos, buttonHolder.anchoredPosition.x - (buttonHolder.rect.width / 2));
				var dist = Mathf.Abs(realPos.x);
				if (dist < closestDist)
				{
					closestDist = dist;
					closest = i;
				}
			}

			// Snap to center
			buttonScroll.inertia = false;
			var origPos = buttonHolder.anchoredPosition;
			var targetPos = CustUtils.SetX(buttonHolder.anchoredPosition, -(((RectTransform)currentButtons[closest].transform).anchoredPosition.x - (buttonHolder.rect.width / 2)));
			// snapIe is replaced by the lerp so StartDrag can stop this phase too; the final
			// callback sets the exact target and turns inertia back on.
			StartCoroutine(snapIe = CustUtils.TimerLoop(snapTime, t =>
			{
				buttonHolder.anchoredPosition = Vector2.Lerp(origPos, targetPos, snapCurve.Evaluate(t));
			}, () => 
			{
				buttonHolder.anchoredPosition = targetPos;
				buttonScroll.inertia = true;
			}));
		}));
	}

	/// <summary>
	/// Unlocked items come first (b is compared with a, so true sorts before false); for Rims,
	/// Decal and Trail, any unlocked entry in the collection counts. Ties fall back to
	/// HtrInventory.RaritySortComparison.
	/// </summary>
	private int ItemSortComparison(Item a, Item b)
	{

		var unlockedOrder = CustUtils.EqualsAnyOf(CurrentCategory, SlotType.Rims, SlotType.Decal, SlotType.Trail) ? b.S_AnyOfCollectionUnlocked.CompareTo(a.S_AnyOfCollectionUnlocked) : b.S_Unlocked.CompareTo(a.S_Unlocked);
		if (unlockedOrder != 0)
			return unlockedOrder;

		return HtrInventory.RaritySortComparison(a, b);
	}

	/// <summary>
	/// Sorts tint indices with unlocked entries of curItem.Collection first; curItem must be set
	/// before the sort.
	/// </summary>
	private int TintSortComparison(int a, int b)
	{
		return curItem.Collection[b].S_Unlocked.CompareTo(curItem.Collection[a].S_Unlocked);
	}

	public void SnapTo(RectTransform target)
	{
		Canvas.ForceUpdateCanvases();
		var test = ((RectTransform)buttonHolder.GetChild(0)).anchoredPosition.x;
		var test2 = ((RectTransform)buttonHolder.GetChild(0)).rect.width;
	}

	/// <summary>
	/// Car, Paint and the body slots show the paint material's _Gradient texture and _Tint colour
	/// on the raw image. Rims and Decal show colorSprite tinted by the item's tintIndex, and Trail
	/// shows the trail's own colorIcon. Other categories leave the images as they are, but the
	/// alpha is always forced to 1.
	/// </summary>
	public void UpdateColorButton()
	{
		switch (CurrentCategory)
		{
			case SlotType.Car:
			case SlotType.Paint:
			case SlotType.Front:
			case SlotType.Middle:
			case SlotType.Back:
			{
				colorImage.enabled = false;
				colorRawImage.enabled = true;

				var mat = HtrInventory.S_SelectedCar.GetSelectedItem(SlotType.Paint).asset as Material;
				colorRawImage.texture = mat.GetTexture("_Gradient");
				colorRawImage.color = mat.GetColor("_Tint");
				break;
			}
			case SlotType.Rims:
			case SlotType.Decal:
			case SlotType.Trail:
			{
				colorImage.enabled = true;
				colorRawImage.enabled = false;

					if (CurrentCategory == SlotType.Trail)
					{
						colorImage.sprite = HtrInventory.S_SelectedCar.GetSelectedItem(SlotType.Trail).colorIcon;
						colorImage.color = Color.white;
					}
					else
					{
						colorImage.sprite = colorSprite;
						var item = HtrInventory.S_SelectedCar.GetSelectedItem(CurrentCategory);
						// With no rim or decal selected, the image keeps its previous colour.
						if (item != null)
							colorImage.color = HtrInventory.Inst.rimDecalTints[HtrInventory.S_SelectedCar.GetSelectedItem(CurrentCategory).tintIndex].tint;
					}

					break;
			}
		}

		colorRawImage.color = colorRawImage.color.SetAlpha(1f);
		colorIcon.color = colorIcon.color.SetAlpha(1f);
	}

	public void UpdateCarBadge()
	{
		// Looks the sprite up in the "Badges" group under "CarBadge_" followed by the selected
		// car's name.
		imgCarBadge.sprite = HtrInventory.SpriteLookup["Badges"]["CarBadge_" + HtrInventory.S_SelectedCar.name];
	}

	/// <summary>
	/// A Car entry with no new cars is not switched off here; it falls through to the final else
	/// and its NewInCategory check. Paint lights only while the car, a body slot or Paint is
	/// current. Front, Middle and Back ask the selected car, and other categories use NewInCategory
	/// counts. The main menu icon and each button are refreshed afterwards.
	/// </summary>
	public void UpdateNewNotificationIcons()
	{
		// Set live
		for (int i = 0; i < categoryNotifications.Length; i++)
		{
			if (categoryNotifications[i])
			{
				var cat = (SlotType)i;
				if (cat == SlotType.Car && HtrInventory.NewCars.Count > 0)
					categoryNotifications[i].SetActive(true);
				else if (cat == SlotType.Paint)
				{
					if (CustUtils.EqualsAnyOf(CurrentCategory, SlotType.Front, SlotType.Middle, SlotType.Back, SlotType.Car, SlotType.Paint))
						categoryNotifications[i].SetActive(HtrInventory.NewInCategory.ContainsKey(cat) && HtrInventory.NewInCategory[cat].Count > 0);
					else
						categoryNotifications[i].SetActive(false);
				}
				else
				{
					if (HtrInventory.NewInCategory.ContainsKey(cat))
					{
						if (CustUtils.EqualsAnyOf(cat, SlotType.Front, SlotType.Middle, SlotType.Back))
							categoryNotifications[i].SetActive(HtrInventory.S_SelectedCar.HasAnyNewForSlot(cat));
                        else
                            categoryNotifications[i].SetActive(HtrInventory.NewInCategory[(SlotType)i].Count > 0);
                    }
                    else
                        categoryNotifications[i].SetActive(false);
                }
            }
        }

		// Main menu garage notification
		UI_EOR.Inst.garageNotification.SetActive(HtrInventory.NewItems.Count > 0 || HtrInventory.NewCars.Count > 0);

		// Check buttons

		if(currentButtons != null)
			for (int i = 0; i< currentButtons.Count;i++)
				currentButtons[i].UpdateNewNotification();

	}

	/// <summary>
	/// Queues a single-option popup with a localised title and body; the three methods below follow
	/// the same pattern.
	/// </summary>
	public void ShowSpeedStatPopup()
	{
		var info = new PopupMessageBase.PopupInfo(Localisation.Inst.GetLocalisedString("Speed", name), null, Localisation.Inst.GetLocalisedString("General speed of the car", name), null, PopupWindowContainer.PopupIDs.SingleOption);
		PopupWindowUI.instance.PopupOrQueue(info);
	}

	public void ShowHandlingStatPopup()
	{
		var info = new PopupMessageBase.PopupInfo(Localisation.Inst.GetLocalisedString("Time", name), null, Localisation.Inst.GetLocalisedString("Adds Extra Time To Get Higher Scores", name), null, PopupWindowContainer.PopupIDs.SingleOption);
		PopupWindowUI.instance.PopupOrQueue(info);
	}

	public void ShowMultStatPopup()
	{
		var info = new PopupMessageBase.PopupInfo(Localisation.Inst.GetLocalisedString("Multiplier", name), null, Localisation.Inst.GetLocalisedString("Multiplies score earned from gameplay", name), null, PopupWindowContainer.PopupIDs.SingleOption);
		PopupWindowUI.instance.PopupOrQueue(info);
	}

	public void ShowCarLevelPopup()
	{
		var info = new PopupMessageBase.PopupInfo(Localisation.Inst.GetLocalisedString("Car Level", name), null, Localisation.Inst.GetLocalisedString("Each car level unlocks improved stats", name), null, PopupWindowContainer.PopupIDs.SingleOption);
		PopupWindowUI.instance.PopupOrQueue(info);
	}

	/// <summary>
	/// Unless FTUE is disabled, the tutorial locks scrolling and waits for the upgrade popup's
	/// callback. It highlights the category button until Back is current, then the "B05" button
	/// until that part is equipped on the equipped car. After the overview popup, it clears the
	/// show flag and marks the tutorial done.
	/// </summary>
	private IEnumerator GarageNuf()
	{
		if (HtrDebug.Inst.disableFtue)
			yield break;

		PanelManager.Instance.Transition(PanelID.FTUE, "Off");
		buttonScroll.enabled = false;

		// Upgrade popup
		HtrNuf.Continue = false;
		PopupWindowUI.instance.PopupOrQueue(new PopupMessageBase.PopupInfo(string.Empty, null, null, string.Empty, PopupWindowContainer.PopupIDs.FTUE_Upgrade, () => HtrNuf.Continue = true));
		while (!HtrNuf.Continue)
			yield return null;

		// Show highlight rect
		PanelManager.Instance.Transition(PanelID.FTUE, "On");
		HtrNuf.Inst.SetNufType(HtrNuf.Type.Garage);

		while (CurrentCategory != SlotType.Back)
		{
			HtrNuf.Inst.SetGarageNufPos(nufCategoryButton.position, (int)HtrNuf.Type.Garage);
			yield return null;
		}

		// Wait until buttons are populated
		while (currentButtons == null)
			yield return null;

		Transform buttonTransform = null;

		for (int i = 0; i < currentButtons.Count; i++)
		{
			// Blocks until each button has its Item, so the "B05" search sees every button.
			while (currentButtons[i].Item == null)
				yield return null;
			if (currentButtons[i].Item.code == "B05")
				buttonTransform = currentButtons[i].transform;
		}

		while (HtrInventory.S_EquippedCar.GetEquippedItem(SlotType.Back)?.code != "B05")
		{
			HtrNuf.Inst.SetGarageNufPos(buttonTransform.position, (int)HtrNuf.Type.Garage);
			yield return null;
		}

		// Overview popup
		PanelManager.Instance.Transition(PanelID.FTUE, "Off");
		HtrNuf.Continue = false;
		PopupWindowUI.instance.PopupOrQueue(new PopupMessageBase.PopupInfo(string.Empty, null, null, string.Empty, PopupWindowContainer.PopupIDs.FTUE_Overview, () => HtrNuf.Continue = true));
		while (!HtrNuf.Continue)
			yield return null;

		buttonScroll.enabled = true;
		S_ShowGarageNuf = false;
		S_GarageNufShown = true;
		TutorialManager.CompleteTutorial();
		HtrNuf.Inst.SetNufType(HtrNuf.Type.InGame);
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.TutorialText, "NICE! EARN MORE LOOT BOXES TO EARN NEW CAR PARTS AND PAINT!");
		// Waits for the current touch to end and a new one to start, so the touch that closed the
		// popup does not count.
		while (HtrControls.Touch)
			yield return null;
		while (!HtrControls.Touch)
			yield return null;

		PanelManager.Instance.Transition(PanelID.FTUE, "Off");
	}
}
