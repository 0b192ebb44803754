/*
 * Loads cars and items from two comma-separated text assets into static lookup tables keyed by
 * code, and keeps per-car and per-item player state (unlocks, selections, equipped items, XP,
 * level, "new" flags) in PlayerPrefs under keys built from those codes. The nested Car and Item
 * classes read and write that state through their S_ properties and reach the static tables
 * directly, so ReadInventory must have run before any of them is used. After parsing, the "new"
 * tracking sets are rebuilt from PlayerPrefs and then kept current as unlock and new flags change.
 * Stat methods combine the selected car's current level with the item selected in each slot, and
 * per-slot bounds gathered while parsing scale those stats into slider positions. UpdateCar
 * applies the selected items to a player object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// All tables and new-content sets are static and replaced wholesale each time ReadInventory runs,
/// so every Car and Item reaches whichever load ran last.
/// </summary>
public class HtrInventory : MonoSingleton<HtrInventory> {
	/// <summary>
	/// Built from one header row of the car list plus any following level rows; persistent fields
	/// are re-read from PlayerPrefs on each access rather than cached.
	/// </summary>
	public class Car {
		public string code;
		public string name;
		public Rarity rarity;
		public GameObject Prefab;

		public List<CarLevel> levels;

		public bool initiallyUnlocked;
		public string defaultPaint;
		public string defaultTrail;
		/// <summary>
		/// Filled while the item list is parsed, with the first kit item listed for this car in
		/// each slot; they stay null for a car that no kit row names.
		/// </summary>
		public string defaultFront;
		public string defaultMiddle;
		public string defaultBack;
		public bool specialUnlock;

		public bool S_Unlocked {
			get {
				// The stored value wins once written; until then the car counts as unlocked when
				// the debug unlock-all switch is on or the list marked it initially unlocked.
				return PlayerPrefs.GetInt("Car_S_Unlocked" + code, HtrDebug.Inst.unlockAllCars || initiallyUnlocked ? 1 : 0) == 1;
			}
			set {
				// Only a false-to-true change marks the car new, so setting true again does not
				// re-add it after it was acknowledged.
				if (!S_Unlocked && value) {
					NewCars.Add(code);
				}
				PlayerPrefs.SetInt("Car_S_Unlocked" + code, value ? 1 : 0);
			}
		}

		public int S_LevelIndex {
			get {
				// Zero-based, and it must stay below levels.Count because CurrentLevel indexes the
				// list with it directly.
				return PlayerPrefs.GetInt("Car_Level" + code, 0);
			}
			set {
				PlayerPrefs.SetInt("Car_Level" + code, value);
			}
		}
		public int CurrentLevelNum {
			get { return S_LevelIndex + 1; }
		}
		public CarLevel CurrentLevel {
			get {
				return levels[S_LevelIndex];
			}
		}

		public int S_Xp {
			get {
				return PlayerPrefs.GetInt("Car_Xp" + code, 0);
			}
			set {
				PlayerPrefs.SetInt("Car_Xp" + code, value);
			}
		}
		public float LevelProgress {
			get {
				// The float cast avoids integer division, e.g. 150 XP against 600 gives 0.25; the
				// value passes 1 once XP exceeds the threshold.
				return ((float)S_Xp) / CurrentLevel.xpToLevel;
			}
		}
		public bool ReadyToLevel {
			get {
				return S_Xp >= CurrentLevel.xpToLevel;
			}
		}

		public bool S_New {
			get {
				// The flag defaults to 1, so a car unlocked later counts as new until S_New is set
				// false; initially unlocked cars are never new.
				return !initiallyUnlocked && S_Unlocked && PlayerPrefs.GetInt("S_New" + code, 1) == 1;
			}
			set {
				PlayerPrefs.SetInt("S_New" + code, value ? 1 : 0);
				// Refreshes garage badges only when a garage instance exists, so this can be set
				// outside the garage scene.
				if (UI_Garage.Inst) {
					UI_Garage.Inst.UpdateNewNotificationIcons();
				}
			}
		}

		/// <summary>
		/// Falls back when no valid code is stored: paint and trail use this car's defaults, decal
		/// uses a fixed code, kit slots return null (UpdateCar then applies kit index 0), and other
		/// slots use DefaultLookup when it has an entry.
		/// </summary>
		public Item GetSelectedItem(SlotType slot) {
			var selection = PlayerPrefs.GetString(code + "SelectedItem" + slot, string.Empty);
			if (ItemLookup.ContainsKey(selection)) {
				return ItemLookup[selection];
			} else {
				if (slot == SlotType.Paint) {
					return ItemLookup[defaultPaint];
				}
				if (slot == SlotType.Trail) {
					return ItemLookup[defaultTrail];
				}
				if (slot == SlotType.Decal) {
					return ItemLookup["D00-0"];
				}
				if (slot == SlotType.Front || slot == SlotType.Middle || slot == SlotType.Back) {
					return null;
				}
				if (DefaultLookup.ContainsKey(slot)) {
					return DefaultLookup[slot];
				}
				return null;
			}
		}
		/// <summary>
		/// The PlayerPrefs key uses the item's own slot, so the code alone decides which slot
		/// changes; an unknown code throws KeyNotFoundException. The new flag is cleared only for
		/// unlocked items.
		/// </summary>
		public void SelectItem(string itemCode) {
			var item = ItemLookup[itemCode];
			PlayerPrefs.SetString(code + "SelectedItem" + item.slot, itemCode);
			if (item.S_Unlocked) {
				item.S_New = false;
			}
		}
		/// <summary>
		/// Clears both the selection and the equipped entry, so both getters return to their
		/// fallbacks.
		/// </summary>
		public void UnselectItem(SlotType slot) {
			PlayerPrefs.SetString(code + "SelectedItem" + slot, string.Empty);
			UnequipItem(slot);
		}
		/// <summary>
		/// Same fallbacks as GetSelectedItem, except kit slots resolve through the default kit
		/// codes of the currently selected car.
		/// </summary>
		public Item GetEquippedItem(SlotType slot) {
			var selection = PlayerPrefs.GetString(code + "EquippedItem" + slot, string.Empty);
			if (ItemLookup.ContainsKey(selection)) {
				return ItemLookup[selection];
			} else {
				if (slot == SlotType.Paint) {
					return ItemLookup[defaultPaint];
				}
				if (slot == SlotType.Trail) {
					return ItemLookup[defaultTrail];
				}
				if (slot == SlotType.Decal) {
					return ItemLookup["D00-0"];
				}
				if (slot == SlotType.Front) {
					return ItemLookup[S_SelectedCar.defaultFront];
				}
				if (slot == SlotType.Middle) {
					return ItemLookup[S_SelectedCar.defaultMiddle];
				}
				if (slot == SlotType.Back) {
					return ItemLookup[S_SelectedCar.defaultBack];
				}
				if (DefaultLookup.ContainsKey(slot)) {
					return DefaultLookup[slot];
				}
				return null;
			}
		}
		/// <summary>
		/// Selection is what the garage previews; equipping copies the current selection into the
		/// separate EquippedItem key that RevertToEquippedCar restores from.
		/// </summary>
		public void EquipItem(SlotType slot) {
			var item = GetSelectedItem(slot);
			PlayerPrefs.SetString(code + "EquippedItem" + slot, item == null ? null : item.code);
		}
		public void UnequipItem(SlotType slot) {
			PlayerPrefs.SetString(code + "EquippedItem" + slot, string.Empty);
		}

		public bool CheckLevelUp(bool force = false) {
			return false;
		}

		/// <summary>
		/// Matches tracked codes on correspondingCarCode, which parsing sets only for kit items, so
		/// this is used for the three kit slots, as HasAnyNewKits does.
		/// </summary>
		public bool HasAnyNewForSlot(SlotType slot) {
			if (NewInCategory.ContainsKey(slot)) {
				foreach (var itemCode in NewInCategory[slot]) {
					var item = ItemLookup[itemCode];
					if (item.correspondingCarCode == code) {
						return true;
					}
				}
			}
			return false;
		}
		public bool HasAnyNewKits {
			get { return HasAnyNewForSlot(SlotType.Front) || HasAnyNewForSlot(SlotType.Middle) || HasAnyNewForSlot(SlotType.Back); }
		}
	}
	/// <summary>
	/// One per car-list row; xpToLevel is the threshold for ReadyToLevel, and the stats feed the
	/// Set methods below.
	/// </summary>
	public class CarLevel {
		public int xpToLevel;

		public float speedMultiplier;
		public float extraTime;
		public float scoreMultiplier;
		public float speedDisplay;
	}

	/// <summary>
	/// One per item row, except that rims and decals expand into one clone per tint, and those
	/// clones share the base code as collectionCode.
	/// </summary>
	public class Item {
		public string code;
		public string name;
		public SlotType slot;
		public Rarity rarity;

		public UnityEngine.Object asset;
		public float speedMultiplier;
		public float extraTime;
		public float scoreMultiplier;
		public int speedDisplay;
		public int tintIndex;
		public int collectionIndex;
		public int categoryIndex;
		public string correspondingCarCode;
		public Sprite icon;
		public Sprite colorIcon;

		public string collectionCode;

		public bool initiallyUnlocked;

		private bool UnlockedByDefault {
			// Evaluated on each read and only used when no stored value exists; the paint and
			// trail defaults of whichever car is selected at that moment count as unlocked.
			get { return HtrDebug.Inst.unlockAllItems || initiallyUnlocked || (slot == SlotType.Paint && S_SelectedCar != null && S_SelectedCar.defaultPaint == code) || (slot == SlotType.Trail && S_SelectedCar != null && S_SelectedCar.defaultTrail == code); }
		}
		public bool S_Unlocked {
			get {
				// Decals, rims and trails unlock as a collection: once any member sets the shared
				// flag, every member reports unlocked whatever its own key holds.
				if ((slot == SlotType.Decal || slot == SlotType.Rims || slot == SlotType.Trail) && S_AnyOfCollectionUnlocked) {
					return true;
				} else {
					return PlayerPrefs.GetInt("Item_S_Unlocked" + code, UnlockedByDefault ? 1 : 0) == 1;
				}
			}
			set {
				// New-tracking is added only on a real unlock of an item that was not initially
				// unlocked; kit items have no collectionCode, so they never set the collection
				// flag.
				if (!S_Unlocked && value && !initiallyUnlocked) {
					AddToNewItemTracking();
				}
				PlayerPrefs.SetInt("Item_S_Unlocked" + code, value ? 1 : 0);
				if (value && !string.IsNullOrEmpty(collectionCode)) {
					S_AnyOfCollectionUnlocked = true;
				}
			}
		}
		public bool S_AnyOfCollectionUnlocked {
			get {
				// Kit slots have no shared flag and report their own S_Unlocked; S_Unlocked
				// consults this property only for decal, rims and trail slots, so the two never
				// call each other in a loop.
				switch (slot) {
					case SlotType.Front:
					case SlotType.Middle:
					case SlotType.Back:
						return S_Unlocked;
					default:
						return PlayerPrefs.GetInt("Item_S_AnyOfCollectionUnlocked" + collectionCode, HtrDebug.Inst.unlockAllItems ? 1 : 0) == 1;
				}
			}
			set {
				PlayerPrefs.SetInt("Item_S_AnyOfCollectionUnlocked" + collectionCode, value ? 1 : 0);
			}
		}

		public Color TintColor {
			// Items without tint clones keep tintIndex 0, so they read the first tint.
			get { return Inst.rimDecalTints[tintIndex].tint; }
		}

		public List<Item> Collection {
			get {
				// Null for paint and kit items, which get no collectionCode; for rims and decals
				// the list holds every tint copy in tint order.
				return collectionCode == null ? null : CollectionLookup[collectionCode];
			}
		}

		public bool ShowPartButton {
			get {
				// One button per collection: rims and decals show only their tint-0 copy, trails
				// only the row with an icon (the row that opened a collection), and kits only
				// those for the selected car.
				switch (slot) {
				case SlotType.Front:
				case SlotType.Middle:
				case SlotType.Back:
					return correspondingCarCode == S_SelectedCar.code;
				case SlotType.Rims:
				case SlotType.Decal:
					return tintIndex == 0;
				case SlotType.Trail:
					// Uses UnityEngine.Object's implicit bool, which is true when an icon is
					// assigned and not destroyed.
					return icon;
				default:
					return true;
				}
			}
		}

		public bool S_New {
			get {
				// The key uses the collection code when present, so all tints of a rim or decal
				// share one new flag; it defaults to 1, like the car flag.
				return !initiallyUnlocked && S_Unlocked && PlayerPrefs.GetInt("S_New" + (collectionCode ?? code), 1) == 1;
			}
			set {
				// Tracking sets change only when the flag actually flips; turning it on adds to
				// tracking only for items not initially unlocked, and every other change removes.
				if (S_New != value) {
					if (value && !initiallyUnlocked) {
						AddToNewItemTracking();
					} else {
						RemoveFromNewItemTracking();
					}
				}
				PlayerPrefs.SetInt("S_New" + (collectionCode ?? code), value ? 1 : 0);
				if (UI_Garage.Inst) {
					UI_Garage.Inst.UpdateNewNotificationIcons();
				}
			}
		}

		public void AddToNewItemTracking() {
			// Decal, rims and trail items are tracked under their collection code, so a collection
			// shows once; e.g. tint copies B-0, B-1 and B-2 all add key B, and the HashSets ignore
			// the repeats.
			var key = (slot == SlotType.Decal || slot == SlotType.Rims || slot == SlotType.Trail) && collectionCode != null ? collectionCode : code;
			NewItems.Add(key);
			if (!NewInCategory.ContainsKey(slot)) {
				NewInCategory.Add(slot, new HashSet<string>());
			}
			NewInCategory[slot].Add(key);
			if (!string.IsNullOrEmpty(collectionCode)) {
				if (!NewInCollection.ContainsKey(collectionCode)) {
					NewInCollection.Add(collectionCode, new HashSet<string>());
				}
				NewInCollection[collectionCode].Add(key);
			}
		}

		public void RemoveFromNewItemTracking() {
			// Uses the same key as AddToNewItemTracking, so clearing one member clears the whole
			// collection's entry.
			var key = (slot == SlotType.Decal || slot == SlotType.Rims || slot == SlotType.Trail) && collectionCode != null ? collectionCode : code;
			if (NewItems.Contains(key)) {
				NewItems.Remove(key);
			}
			if (NewInCategory.ContainsKey(slot)) {
				NewInCategory[slot].Remove(key);
			}
			if (!string.IsNullOrEmpty(collectionCode) && NewInCollection.ContainsKey(collectionCode)) {
				NewInCollection[collectionCode].Remove(key);
			}
		}

		public Item Clone() {
			// Shallow copy: clones share asset, icon and sprite references, so the tint loop in
			// ReadInventory must overwrite code, tintIndex and icon on each copy.
			return (Item)MemberwiseClone();
		}
	}
	
	/// <summary>
	/// Each member's ordinal is the column index of that field in a comma-split row.
	/// </summary>
	public enum CarField { Code, Name, Rarity, AssetName, Level, XpToLevel, SpeedMultiplier, TriggerSize, ScoreMultiplier, InitiallyUnlocked, DefaultPaint, DefaultTrail, SpeedDisplay, SpecialUnlock }
	public enum ItemField { Code, Name, Slot, Rarity, AssetName, SpeedMultiplier, ExtraTime, ScoreMultiplier, InitiallyUnlocked, Icon, ColorIcon, SpeedDisplay }
	/// <summary>
	/// Ordinals index the per-slot min/max arrays; stat loops run from 1 to Length - 2, covering
	/// Paint through Back and skipping Car and None.
	/// </summary>
	public enum SlotType { Car, Paint, Rims, Decal, Trail, Front, Middle, Back, None }
	public enum Rarity { Common, Rare, Epic, Legendary }

	[Serializable] public struct Tint { public string name; public Color tint; }
	[Serializable] public struct ItemAssetBucket { public string type; public UnityEngine.Object[] assets; }
	[Serializable] public struct SpriteAssetBucket { public string type; public Sprite[] assets; }

	[SerializeField] private TextAsset carList;
	[SerializeField] private TextAsset itemList;
	[SerializeField] private Material[] rimAtlasses;
	/// <summary>
	/// Its length decides how many clones each rim and decal row produces and how many rim unlocks
	/// one initially unlocked rim row counts.
	/// </summary>
	public Tint[] rimDecalTints;
	[SerializeField] private int initiallyUnlockedTintIndex;
	/// <summary>
	/// Output of the slider methods when a stat sits at its minimum; the maximum maps to 1.
	/// </summary>
	[SerializeField] private float minSliderValue;

	[SerializeField] private GameObject[] carAssetBucket;
	[SerializeField] private ItemAssetBucket[] itemAssetBuckets;
	[SerializeField] private SpriteAssetBucket[] spriteBuckets;

	/// <summary>
	/// Keyed by Unity object name; item and sprite buckets are looked up by SlotType.ToString(), so
	/// a bucket's type string must match a slot name exactly.
	/// </summary>
	public static Dictionary<string, GameObject> CarAssetLookup;
	public static Dictionary<string, Dictionary<string, UnityEngine.Object>> ItemAssetLookup;
	public static Dictionary<string, Dictionary<string, Sprite>> SpriteLookup;

	public static Dictionary<string, Car> CarLookup;
	public static Dictionary<string, Item> ItemLookup;
	/// <summary>
	/// File order per slot, except Paint and Rims, which are re-sorted by rarity after loading.
	/// </summary>
	public static Dictionary<SlotType, List<Item>> ItemGroups;
	public static Dictionary<string, List<Item>> CollectionLookup;

	/// <summary>
	/// Holds the first initially unlocked item met in each slot, in file order.
	/// </summary>
	public static Dictionary<SlotType, Item> DefaultLookup;
	
	/// <summary>
	/// These sets hold codes, or collection codes, of unlocked content the player has not
	/// acknowledged; they are rebuilt at load from the S_New flags.
	/// </summary>
	public static HashSet<string> NewCars;
	public static HashSet<string> NewItems;
	public static Dictionary<SlotType, HashSet<string>> NewInCategory;
	public static Dictionary<string, HashSet<string>> NewInCollection;

	/// <summary>
	/// These hold the result of the last Set call; the Equipped copies below change only when that
	/// call passes equipped = true.
	/// </summary>
	public static float SpeedMultiplier { get; private set; }
	public static float Speed { get { return SpeedMultiplier * RemoteSync.BaseSpeed; } }
	public static float SpeedDisplay { get; private set; }
	public static float ExtraTime { get; private set; }
	public static float Time { get { return ExtraTime + RemoteSync.BaseTimeLimit; } }
	public static float ScoreMultiplier { get; private set; }

	public static float EquippedSpeedMultiplier { get; private set; }
	public static float EquippedSpeed { get { return EquippedSpeedMultiplier * RemoteSync.BaseSpeed; } }
	public static float EquippedSpeedDisplay { get; private set; }
	public static float EquippedExtraTime { get; private set; }
	public static float EquippedTime { get { return EquippedExtraTime + RemoteSync.BaseTimeLimit; } }
	public static float EquippedScoreMultiplier { get; private set; }

	/// <summary>
	/// Bounds over every possible combination, computed once per load for the stat sliders.
	/// </summary>
	public static float MinSpeedMultiplier { get; private set; }
	public static float MinExtraTime { get; private set; }
	public static float MinScoreMultiplier { get; private set; }

	public static float MaxSpeedMultiplier { get; private set; }
	public static float MaxExtraTime { get; private set; }
	public static float MaxScoreMultiplier { get; private set; }

	/// <summary>
	/// Indexed by SlotType ordinal and filled while cars and items are parsed.
	/// </summary>
	private float[] minSpeedMultipliers;
	private float[] minExtraTimes;
	private float[] minScoreMultipliers;

	private float[] maxSpeedMultipliers;
	private float[] maxExtraTimes;
	private float[] maxScoreMultipliers;

	public static Car S_SelectedCar {
		get {
			// GetString returns an empty string when nothing is stored, which CarLookup does not
			// contain, so the getter then returns null.
			var code = PlayerPrefs.GetString("S_SelectedCar");
			return CarLookup.ContainsKey(code) ? CarLookup[code] : null;
		}
		set {
			// Null falls back to a fixed default car code, so reverting with no equipped car
			// stored still selects a car.
			value = value ?? CarLookup["C00"];
			PlayerPrefs.SetString("S_SelectedCar", value.code);
			if (NewCars.Contains(value.code)) {
				NewCars.Remove(value.code);
			}
			value.S_New = false;

			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.CarName, value.name);
			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.CarRarity, value.rarity.ToString());
			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.CarLevel, value.CurrentLevelNum.ToString());
			// Shows the zero-based index as the previous level, e.g. index 2 shows level 3 and
			// previous level 2.
			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.PrevCarLevel, value.S_LevelIndex.ToString());
		}
	}
	public static Car S_EquippedCar {
		get {
			var code = PlayerPrefs.GetString("S_EquippedCar");
			return CarLookup.ContainsKey(code) ? CarLookup[code] : null;
		}
		set {
			// Requires a non-null car; unlike S_SelectedCar there is no fallback.
			PlayerPrefs.SetString("S_EquippedCar", value.code);
		}
	}
	/// <summary>
	/// First-run flag; once set, ReadInventory skips AssignDefaults on later loads.
	/// </summary>
	public bool S_DefaultsAssigned {
		get { return PlayerPrefs.GetInt("S_DefaultsAssigned", 0) == 1; }
		set { PlayerPrefs.SetInt("S_DefaultsAssigned", value ? 1 : 0); }
	}

	/// <summary>
	/// -1 means not yet computed; the count is cached on first read (nine with the enum as
	/// declared).
	/// </summary>
	private static int _numSlots = -1;
	public static int NumSlots {
		get {
			if (_numSlots == -1) {
				return _numSlots = Enum.GetValues(typeof(SlotType)).Length;
			}
			return _numSlots;
		}
	}

	/// <summary>
	/// Parsing in Awake means the static tables exist before Start methods of objects loaded with
	/// this scene run.
	/// </summary>
	private void Awake() {
		ReadInventory();
	}

	public void ReadInventory() {
		CarAssetLookup = new Dictionary<string, GameObject>();
		// Dictionary.Add throws on a repeated asset name, so each car prefab name must be unique.
		for (int i = 0; i < carAssetBucket.Length; i++) {
			CarAssetLookup.Add(carAssetBucket[i].name, carAssetBucket[i]);
		}
		ItemAssetLookup = new Dictionary<string, Dictionary<string, UnityEngine.Object>>();
		for (int i = 0; i < itemAssetBuckets.Length; i++) {
			ItemAssetLookup.Add(itemAssetBuckets[i].type, new Dictionary<string, UnityEngine.Object>());
			for (int j = 0; j < itemAssetBuckets[i].assets.Length; j++) {
				ItemAssetLookup[itemAssetBuckets[i].type].Add(itemAssetBuckets[i].assets[j].name, itemAssetBuckets[i].assets[j]);
			}
		}
		SpriteLookup = new Dictionary<string, Dictionary<string, Sprite>>();
		for (int i = 0; i < spriteBuckets.Length; i++) {
			SpriteLookup.Add(spriteBuckets[i].type, new Dictionary<string, Sprite>());
			for (int j = 0; j < spriteBuckets[i].assets.Length; j++) {
				SpriteLookup[spriteBuckets[i].type].Add(spriteBuckets[i].assets[j].name, spriteBuckets[i].assets[j]);
			}
		}

		int numberOfSlots = Enum.GetValues(typeof(SlotType)).Length;

		minSpeedMultipliers = new float[numberOfSlots];
		minExtraTimes = new float[numberOfSlots];
		minScoreMultipliers = new float[numberOfSlots];
		for (int i = 0; i < numberOfSlots; i++) {
			// Minima start at Infinity so the first Mathf.Min takes the parsed value; maxima keep
			// the array default of 0, so a maximum never falls below 0.
			minSpeedMultipliers[i] = minExtraTimes[i] = minScoreMultipliers[i] = Mathf.Infinity;
		}

		maxSpeedMultipliers = new float[numberOfSlots];
		maxExtraTimes = new float[numberOfSlots];
		maxScoreMultipliers = new float[numberOfSlots];

		CarLookup = new Dictionary<string, Car>();

		// The file is split on newlines and each row is trimmed, which drops any carriage return;
		// row 0 is a header and is skipped.
		var lines = carList.text.Trim().Split(new char[] { '\n' });
		int carLineIndex = 1;
		while (carLineIndex < lines.Length) {
			var line = lines[carLineIndex].Trim().Split(new char[] { ',' });

			var car = new Car();

			car.code = line[(int)CarField.Code];
			car.name = line[(int)CarField.Name];
			car.rarity = (Rarity)int.Parse(line[(int)CarField.Rarity]);

			// Any non-blank text in the column counts as true.
			car.initiallyUnlocked = line[(int)CarField.InitiallyUnlocked].Trim() != string.Empty;
			car.defaultPaint = line[(int)CarField.DefaultPaint];
			car.defaultTrail = line[(int)CarField.DefaultTrail];
			car.specialUnlock = line[(int)CarField.SpecialUnlock].Trim() != string.Empty;

			// The dictionary indexer throws on an unknown asset name, so the LogError below runs
			// only when the stored entry itself is missing or destroyed.
			car.Prefab = CarAssetLookup[line[(int)CarField.AssetName]];
			if (!car.Prefab) {
				Debug.LogError("Asset not recognised for item code [" + car.code + "]");
			}

			car.levels = new List<CarLevel>();
			// The header row also supplies level 1; each following row with an empty asset column
			// adds another level. E.g. car A, blank, blank, car B gives A three levels, and the
			// loop stops on B's row without consuming it, so the outer loop reads B next.
			do {
				CarLevel level = GetCarLevel(line, car);
				car.levels.Add(level);
				
				if (++carLineIndex >= lines.Length) {
					break;
				}
				line = lines[carLineIndex].Trim().Split(new char[] { ',' });
			} while (line[(int)CarField.AssetName] == string.Empty);
			
			CarLookup.Add(car.code, car);
		}

		// Counters are reset here because the item rows below add to them.
		HtrGatcha.InitiallyUnlockedPaints = HtrGatcha.InitiallyUnlockedRims = 0;
		ItemLookup = new Dictionary<string, Item>();
		ItemGroups = new Dictionary<SlotType, List<Item>>();
		CollectionLookup = new Dictionary<string, List<Item>>();

		DefaultLookup = new Dictionary<SlotType, Item>();

		lines = itemList.text.Trim().Split(new char[] { '\n' });
		for (int i = 1; i < lines.Length; i++) {
			var line = lines[i].Trim().Split(new char[] { ',' });

			// Only the first character of the slot column decides the slot.
			var slotChar = line[(int)ItemField.Slot][0];
			var item = new Item();
			switch (slotChar) {
				case 'D': item.slot = SlotType.Decal; break;
				case 'R': item.slot = SlotType.Rims; break;
				case 'F': item.slot = SlotType.Front; break;
				case 'M': item.slot = SlotType.Middle; break;
				case 'B': item.slot = SlotType.Back; break;
				case 'P': item.slot = SlotType.Paint; break;
				case 'T': item.slot = SlotType.Trail; break;
				default: Debug.LogError("Slot Type [" + slotChar + "] not recognised for item code [" + item.code + "]"); break;
			}
			item.code = line[(int)ItemField.Code];
			item.name = line[(int)ItemField.Name];
			item.rarity = (Rarity)int.Parse(line[(int)ItemField.Rarity]);

			item.initiallyUnlocked = line[(int)ItemField.InitiallyUnlocked].Trim() != string.Empty;
			if (item.slot == SlotType.Paint && item.initiallyUnlocked) {
				HtrGatcha.InitiallyUnlockedPaints++;
			}
			if (item.slot == SlotType.Rims && item.initiallyUnlocked) {
				// Rims are counted once per tint, because each rim row becomes one clone per tint.
				HtrGatcha.InitiallyUnlockedRims += rimDecalTints.Length;
			}

			switch (item.slot) {
			case SlotType.Rims:
				// The asset column holds an atlas index and a cell index separated by a dash, e.g.
				// 2-5 picks rimAtlasses[2] and cell 5, which UpdateCar places in a 4x4 grid.
				var rimCode = line[(int)ItemField.AssetName].Split(new char[] { '-' });
				item.asset = rimAtlasses[int.Parse(rimCode[0])];
				item.collectionIndex = int.Parse(rimCode[1]);
				break;
			case SlotType.Front:
			case SlotType.Middle:
			case SlotType.Back:
				// The asset column holds a car code and a kit index; index 0 counts as initially
				// unlocked, and the car must appear in the car list or the CarLookup indexer
				// throws.
				var kitCode = line[(int)ItemField.AssetName].Split(new char[] { '-' });
				item.correspondingCarCode = kitCode[0];
				item.collectionIndex = int.Parse(kitCode[1]);
				item.initiallyUnlocked = item.initiallyUnlocked || item.collectionIndex == 0;

				var correspondingCar = CarLookup[item.correspondingCarCode];
				switch (item.slot) {
					case SlotType.Front: if (string.IsNullOrEmpty(correspondingCar.defaultFront)) { correspondingCar.defaultFront = item.code; } break;
					case SlotType.Middle: if (string.IsNullOrEmpty(correspondingCar.defaultMiddle)) { correspondingCar.defaultMiddle = item.code; } break;
					case SlotType.Back: if (string.IsNullOrEmpty(correspondingCar.defaultBack)) { correspondingCar.defaultBack = item.code; } break;
				}
				break;
			default:
				// Other slots look up the asset in the bucket named after the slot.
				item.asset = ItemAssetLookup[item.slot.ToString()][line[(int)ItemField.AssetName]];
				if (!item.asset) {
					Debug.LogError("Asset not recognised for item code [" + item.code + "]");
				}
				break;
			}

			if (line[(int)ItemField.Icon].Trim() != string.Empty) {
				item.icon = SpriteLookup[item.slot.ToString()][line[(int)ItemField.Icon]];
				if (!item.icon) {
					Debug.LogError("Item icon [" + line[(int)ItemField.Icon] + "] not found for item code [" + item.code + "]");
				}
			}

			if (line[(int)ItemField.ColorIcon].Trim() != string.Empty) {
				item.colorIcon = SpriteLookup[item.slot.ToString()][line[(int)ItemField.ColorIcon]];
			}

			var speedEntry = line[(int)ItemField.SpeedMultiplier];
			// A blank or unparsable speed counts as 1, a neutral factor. Extra time and score,
			// which add up, fall back to 0 below.
			if (!float.TryParse(speedEntry, out item.speedMultiplier)) {
				item.speedMultiplier = 1;
			}
			minSpeedMultipliers[(int)item.slot] = Mathf.Min(minSpeedMultipliers[(int)item.slot], item.speedMultiplier);
			maxSpeedMultipliers[(int)item.slot] = Mathf.Max(maxSpeedMultipliers[(int)item.slot], item.speedMultiplier);
			// On failure TryParse leaves speedDisplay at 0, so a blank column adds nothing to
			// SpeedDisplay.
			int.TryParse(line[(int)ItemField.SpeedDisplay], out item.speedDisplay);

			var triggerEntry = line[(int)ItemField.ExtraTime];
			if (!float.TryParse(triggerEntry, out item.extraTime)) {
				item.extraTime = 0;
			}
			minExtraTimes[(int)item.slot] = Mathf.Min(minExtraTimes[(int)item.slot], item.extraTime);
			maxExtraTimes[(int)item.slot] = Mathf.Max(maxExtraTimes[(int)item.slot], item.extraTime);

			var multiEntry = line[(int)ItemField.ScoreMultiplier];
			if (!float.TryParse(multiEntry, out item.scoreMultiplier)) {
				item.scoreMultiplier = 0;
			}
			minScoreMultipliers[(int)item.slot] = Mathf.Min(minScoreMultipliers[(int)item.slot], item.scoreMultiplier);
			maxScoreMultipliers[(int)item.slot] = Mathf.Max(maxScoreMultipliers[(int)item.slot], item.scoreMultiplier);

			// This is the group count before this row is added, and all tint clones share it; e.g.
			// with three tints the first rim row gets 0 and the second gets 3.
			if (ItemGroups.ContainsKey(item.slot)) {
				item.categoryIndex = ItemGroups[item.slot].Count;
			} else {
				item.categoryIndex = 0;
			}

			switch (item.slot) {
			case SlotType.Rims:
			case SlotType.Decal:
				for (int tintIndex = 0; tintIndex < rimDecalTints.Length; tintIndex++) {
					Item copy = item.Clone();
					copy.code += "-" + tintIndex;
					copy.tintIndex = tintIndex;
					// Only the tint-0 copy keeps the icon, matching ShowPartButton.
					if (tintIndex != 0) {
						copy.icon = null;
					}
					copy.collectionCode = item.code;
					if (item.initiallyUnlocked) {
						// Writes PlayerPrefs on every load and, through the setter, also sets the
						// collection's shared unlock flag.
						copy.S_Unlocked = true;
					}
					ItemLookup.Add(copy.code, copy);
					if (!ItemGroups.ContainsKey(copy.slot)) {
						ItemGroups.Add(copy.slot, new List<Item>());
					}
					ItemGroups[copy.slot].Add(copy);

					if (!CollectionLookup.ContainsKey(item.code)) {
						CollectionLookup.Add(item.code, new List<Item>());
					}
					CollectionLookup[item.code].Add(copy);

					if (!DefaultLookup.ContainsKey(copy.slot) && copy.initiallyUnlocked) {
						DefaultLookup.Add(copy.slot, copy);
					}
				}
				break;
			case SlotType.Trail:
				// A trail row with an icon opens a collection and rows without one join it; e.g.
				// T1 with an icon, then T2 and T3 give all three T1 as collectionCode and indices
				// 0, 1 and 2.
				if (item.icon) {
					currentTrailCollectionCode = item.code;
					currentTrailCollectionIndex = 0;
				}
				item.collectionCode = currentTrailCollectionCode;
				item.collectionIndex = currentTrailCollectionIndex++;
				if (item.initiallyUnlocked) {
					item.S_Unlocked = true;
				}
				ItemLookup.Add(item.code, item);
				if (!ItemGroups.ContainsKey(item.slot)) {
					ItemGroups.Add(item.slot, new List<Item>());
				}
				ItemGroups[item.slot].Add(item);

				if (!CollectionLookup.ContainsKey(item.code)) {
					CollectionLookup.Add(item.code, new List<Item>());
				}
				CollectionLookup[item.collectionCode].Add(item);

				if (!DefaultLookup.ContainsKey(item.slot) && item.initiallyUnlocked) {
					DefaultLookup.Add(item.slot, item);
				}
				break;
			default:
				ItemLookup.Add(item.code, item);
				if (!ItemGroups.ContainsKey(item.slot)) {
					ItemGroups.Add(item.slot, new List<Item>());
				}
				ItemGroups[item.slot].Add(item);

				if (!DefaultLookup.ContainsKey(item.slot) && item.initiallyUnlocked) {
					DefaultLookup.Add(item.slot, item);
				}
				break;
			}
		}

		// These indexers throw if either list has no rows; the comparison sorts by rarity, then by
		// categoryIndex.
		ItemGroups[SlotType.Paint].Sort(RaritySortComparison);
		ItemGroups[SlotType.Rims].Sort(RaritySortComparison);

		NewCars = new HashSet<string>();
		NewItems = new HashSet<string>();
		NewInCategory = new Dictionary<SlotType, HashSet<string>>();
		NewInCollection = new Dictionary<string, HashSet<string>>();
		// Runs after every table is built, since S_New reads collection flags and the selected car
		// through them.
		foreach (var car in CarLookup.Values) {
			if (car.S_New) {
				NewCars.Add(car.code);
			}
		}
		foreach (var item in ItemLookup.Values) {
			// Collection members share one flag key, so checking the first member gives the whole
			// collection's state; the HashSets absorb the repeated adds.
			if (item.Collection == null ? item.S_New : item.Collection[0].S_New) {
				item.AddToNewItemTracking();
			}
		}
		// Must follow the tables and new sets, because AssignDefaults selects items by code and
		// the S_Unlocked setter adds to NewCars.
		if (!S_DefaultsAssigned) {
			AssignDefaults();
			S_DefaultsAssigned = true;
		}

		// Slot arrays are indexed by SlotType; taking the product up to Length - 2 leaves out the
		// trailing None slot. The sums, like the bonuses they bound, add up every slot, so the
		// None slot, which has no rows, counts as adding nothing. Other slots with no rows keep
		// their initial values: Infinity for minima, zero for maxima.
		minExtraTimes[(int)SlotType.None] = minScoreMultipliers[(int)SlotType.None] = 0;
		MinSpeedMultiplier = CustUtils.ProductTo(minSpeedMultipliers, minSpeedMultipliers.Length - 2, null);
		MinExtraTime = CustUtils.Sum(minExtraTimes);
		MinScoreMultiplier = CustUtils.Sum(minScoreMultipliers);

		MaxSpeedMultiplier = CustUtils.ProductTo(maxSpeedMultipliers, maxSpeedMultipliers.Length - 2, null);
		MaxExtraTime = CustUtils.Sum(maxExtraTimes);
		MaxScoreMultiplier = CustUtils.Sum(maxScoreMultipliers);
		if (HtrDebug.Inst.log) {
			Debug.Log("SPEED MULTIPLIER - min: " + MinSpeedMultiplier + "x, max: " + MaxSpeedMultiplier + "x");
			Debug.Log("TRIGGER SIZE - min: " + MinExtraTime + ", max: " + MaxExtraTime + "");
			Debug.Log("SCORE MULTIPLIER - min: " + MinScoreMultiplier + "x, max: " + MaxScoreMultiplier + "x");
		}
	}
		
	/// <summary>
	/// xpToLevel and speedDisplay use int.Parse and throw on blank or bad text; speed and score
	/// fall back to 1 and extra time to 0, widening only the Car slot's bounds.
	/// </summary>
	private CarLevel GetCarLevel(string[] entry, Car car) {
		CarLevel level = new CarLevel();

		level.xpToLevel = int.Parse(entry[(int)CarField.XpToLevel]);

		var speedEntry = entry[(int)CarField.SpeedMultiplier];
		if (!float.TryParse(speedEntry, out level.speedMultiplier)) {
			level.speedMultiplier = 1;
		}
		level.speedDisplay = int.Parse(entry[(int)CarField.SpeedDisplay]);
		minSpeedMultipliers[(int)SlotType.Car] = Mathf.Min(minSpeedMultipliers[(int)SlotType.Car], level.speedMultiplier);
		maxSpeedMultipliers[(int)SlotType.Car] = Mathf.Max(maxSpeedMultipliers[(int)SlotType.Car], level.speedMultiplier);

		var triggerEntry = entry[(int)CarField.TriggerSize];
		if (!float.TryParse(triggerEntry, out level.extraTime)) {
			level.extraTime = 0;
		}
		minExtraTimes[(int)SlotType.Car] = Mathf.Min(minExtraTimes[(int)SlotType.Car], level.extraTime);
		maxExtraTimes[(int)SlotType.Car] = Mathf.Max(maxExtraTimes[(int)SlotType.Car], level.extraTime);

		var multiEntry = entry[(int)CarField.ScoreMultiplier];
		if (!float.TryParse(multiEntry, out level.scoreMultiplier)) {
			// A car level's score is the base that item scores are added to, so it falls back to 1
			// rather than 0.
			level.scoreMultiplier = 1;
		}
		minScoreMultipliers[(int)SlotType.Car] = Mathf.Min(minScoreMultipliers[(int)SlotType.Car], level.scoreMultiplier);
		maxScoreMultipliers[(int)SlotType.Car] = Mathf.Max(maxScoreMultipliers[(int)SlotType.Car], level.scoreMultiplier);
		
		return level;
	}

	/// <summary>
	/// Recomputes all three stats from the selected car and its selected items; with equipped true
	/// the results are also stored as the equipped stats, and the garage display refreshes only
	/// while its panel is active.
	/// </summary>
	public void SetInventoryAttributes(bool equipped) {
		SetSpeedMulitiplier(equipped);
		SetExtraTime(equipped);
		SetScoreMultiplier(equipped);

		if (PanelManager.PanelLookup[PanelID.Garage].gameObject.activeInHierarchy) {
			UI_Garage.Inst.SetStats(equipped);
		}
	}
	private void SetSpeedMulitiplier(bool equipped) {
		SpeedMultiplier = 1;
		// Speed bonuses multiply, e.g. level 1.1 with a 1.05 paint and neutral other items gives
		// 1.155, while SpeedDisplay adds the items' integers to the level's value.
		SpeedMultiplier *= S_SelectedCar.CurrentLevel.speedMultiplier;
		SpeedDisplay = S_SelectedCar.CurrentLevel.speedDisplay;
		for (int i = 1; i < Enum.GetValues(typeof(SlotType)).Length - 1; i++) {
			var item = S_SelectedCar.GetSelectedItem((SlotType)i);
			if (item != null) {
				SpeedMultiplier *= item.speedMultiplier;
				SpeedDisplay += item.speedDisplay;
			}
		}
		if (equipped) {
			EquippedSpeedMultiplier = SpeedMultiplier;
			EquippedSpeedDisplay = SpeedDisplay;
		}
	}
	private void SetExtraTime(bool equipped) {
		ExtraTime = 0;
		// Extra time adds up, starting from the car level's value.
		ExtraTime += S_SelectedCar.CurrentLevel.extraTime;
		for (int i = 1; i < Enum.GetValues(typeof(SlotType)).Length - 1; i++) {
			var item = S_SelectedCar.GetSelectedItem((SlotType)i);
			if (item != null) {
				ExtraTime += item.extraTime;
			}
		}
		if (equipped) {
			EquippedExtraTime = ExtraTime;
		}
	}
	private void SetScoreMultiplier(bool equipped) {
		ScoreMultiplier = 0;
		ScoreMultiplier += S_SelectedCar.CurrentLevel.scoreMultiplier;
		for (int i = 1; i < Enum.GetValues(typeof(SlotType)).Length - 1; i++) {
			var item = S_SelectedCar.GetSelectedItem((SlotType)i);
			if (item != null) {
				ScoreMultiplier += item.scoreMultiplier;
			}
		}
		// The sum is clamped to at least 1, e.g. a level score of 1 with items at 0.5 and 0.25
		// gives 1.75, and a total below 1 becomes 1.
		ScoreMultiplier = Mathf.Max(ScoreMultiplier, 1);
		if (equipped) {
			EquippedScoreMultiplier = ScoreMultiplier;
		}
	}

	public float GetSpeedSliderValue(float curValue) {
		// Mathf.Lerp clamps its t to 0..1; e.g. min 1, max 2, a value of 1.5 and minSliderValue
		// 0.2 give 0.6.
		return Mathf.Lerp(minSliderValue, 1, (curValue - MinSpeedMultiplier) / (MaxSpeedMultiplier - MinSpeedMultiplier));
	}
	public float GetTimeSliderValue(float curValue) {
		return Mathf.Lerp(minSliderValue, 1, (curValue - MinExtraTime) / (MaxExtraTime - MinExtraTime));
	}
	public float GetFlairSliderValue(float curValue) {
		return Mathf.Lerp(minSliderValue, 1, (curValue - MinScoreMultiplier) / (MaxScoreMultiplier - MinScoreMultiplier));
	}

	public void UpdateCar(Car car = null, HtrPlayer player = null) {
		// Passing no car means the selected car, which is also treated as the equipped view; a
		// preview of a locked car then shows grey default rims and no decal.
		bool equipped = (car == null);
		car = car ?? S_SelectedCar;

		Item item;

		player = player ?? HtrGame.Player;

		if ((item = car.GetSelectedItem(SlotType.Paint)) != null) {
			player.ApplyPaintJob(item.asset as Material);
		}

		if ((item = car.GetSelectedItem(SlotType.Rims)) != null) {
			var material = item.asset as Material;
			if (equipped || car.S_Unlocked) {
				// Cells run left to right in a 4x4 atlas, e.g. collectionIndex 6 gives column 2
				// and row 1, an offset of (0.5, 0.25).
				int collectionX = item.collectionIndex % 4;
				int collectionY = item.collectionIndex / 4;
				material.SetTextureOffset("_Diffuse", new Vector2(((float)collectionX) / 4, ((float)collectionY) / 4));
				// The material comes from rimAtlasses and is shared by every rim item using that
				// atlas, so these calls change the shared material itself.
				material.SetColor("_Tint", item.TintColor);
				player.ApplyRims(material);
			} else {
				material.SetTextureOffset("_Diffuse", new Vector2(0, 0));
				material.SetColor("_Tint", Color.gray);
				player.ApplyRims(material);
			}
		}

		if (equipped || car.S_Unlocked) {
			if ((item = car.GetSelectedItem(SlotType.Decal)) != null) {
				var material = item.asset as Material;
				material.SetColor("_Tint", item.TintColor);
				player.ApplyDecal(material);
			} else {
				player.ApplyDecal(null);
			}
		} else {
			player.ApplyDecal(null);
		}

		if ((item = car.GetSelectedItem(SlotType.Trail)) != null) {
			player.ApplyTrail(item.asset as GameObject);
		}

		item = car.GetSelectedItem(SlotType.Front);
		// A null kit item means no kit, applied as kit index 0.
		player.ApplyFrontBodyKit(item == null ? 0 : item.collectionIndex);
		item = car.GetSelectedItem(SlotType.Middle);
		player.ApplyMidBodyKit(item == null ? 0 : item.collectionIndex);
		item = car.GetSelectedItem(SlotType.Back);
		player.ApplyBackBodyKit(item == null ? 0 : item.collectionIndex);
	}
	/// <summary>
	/// Copies each equipped item back into the selection so previews are undone; when no item is
	/// equipped, a slot falls back to the car's defaults, a fixed rim code, or no decal, while Car
	/// and None have no case and are left unchanged.
	/// </summary>
	public void RevertToEquippedCar() {
		S_SelectedCar = S_EquippedCar;
		for (int slot = 0; slot < Enum.GetValues(typeof(SlotType)).Length; slot++) {
			var item = S_SelectedCar.GetEquippedItem((SlotType)slot);
			if (item != null) {
				S_SelectedCar.SelectItem(item.code);
			} else {
				switch ((SlotType)slot) {
					case SlotType.Paint: S_SelectedCar.SelectItem(S_SelectedCar.defaultPaint); break;
					case SlotType.Rims: S_SelectedCar.SelectItem("R00-8"); break;
					case SlotType.Decal: S_SelectedCar.UnselectItem(SlotType.Decal); break;
					case SlotType.Trail: S_SelectedCar.SelectItem(S_SelectedCar.defaultTrail); break;
					case SlotType.Front: S_SelectedCar.SelectItem(S_SelectedCar.defaultFront); break;
					case SlotType.Middle: S_SelectedCar.SelectItem(S_SelectedCar.defaultMiddle); break;
					case SlotType.Back: S_SelectedCar.SelectItem(S_SelectedCar.defaultBack); break;
				}
			}
		}
	}

	/// <summary>
	/// Ascending by rarity, then by position in the slot group; both values are small, so the
	/// subtraction cannot overflow.
	/// </summary>
	public static int RaritySortComparison(Item a, Item b) {
		int rarityDifference = (int)a.rarity - (int)b.rarity;
		if (rarityDifference != 0) { return rarityDifference; }

		return a.categoryIndex - b.categoryIndex;
	}

	/// <summary>
	/// Runs once on first launch: unlocks the default car, sets it as both equipped and selected,
	/// and gives every car its default paint and trail plus fixed rim and decal selections.
	/// </summary>
	public void AssignDefaults() {
		var defaultCar = CarLookup["C00"];
		defaultCar.S_Unlocked = true;
		S_SelectedCar = S_EquippedCar = defaultCar;

		foreach (var car in CarLookup.Values) {
			car.SelectItem(car.defaultPaint);
			car.SelectItem(car.defaultTrail);
			car.SelectItem("R01-8");
			car.SelectItem("D00-0");
		}
	}


	/// <summary>
	/// Overrides the preview stats only; e.g. 25 gives a speed multiplier of 1.25, and the Equipped
	/// values are left as they were.
	/// </summary>
	public void SetSpecificSpeed(int speed) {
		SpeedMultiplier = 1 + (((float)speed) / 100);
	}
	public void SetSpecificTime(int time) {
		ExtraTime = time;
	}
	public void SetSpecificMulti(int multi) {
		ScoreMultiplier = multi;
	}

	/// <summary>
	/// Cursor for trail parsing: the code and next index of the collection that the latest trail
	/// row with an icon opened.
	/// </summary>
	private string currentTrailCollectionCode;
	private int currentTrailCollectionIndex;
}
