using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Box = HtrGatcha.BoxType;
using SlotType = HtrInventory.SlotType;

/// <summary>The garage and the loot boxes, driven as a person does from the main menu.</summary>
public class GarageTests : GameScene
{
    static GarageItemButton Tile(string title)
    {
        return Object.FindObjectsOfType<GarageItemButton>().First(t => t.Item != null && t.Item.name == title);
    }

    static bool ReRollOffered()
    {
        return ((GameObject)typeof(UI_Unlock).GetField("reRollButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(UI_Unlock.Inst)).activeInHierarchy;
    }

    static Vector3 Locator(CameraPositions id)
    {
        return Object.FindObjectsOfType<CameraLocator>().First(l => l.positionID == id).transform.position;
    }

    /// <summary>One box drawn (the given one queued first): its reward code, " car" added for a car.</summary>
    static string Draw(Box? box = null)
    {
        if (box.HasValue)
            HtrGatcha.AddPendingBox(box.Value);
        return HtrGatcha.Inst.GetReward(out bool car) + (car ? " car" : "");
    }

    /// <summary>The slot weights (paint, rims, decal, trail, front, middle, back); the car's goes in front.</summary>
    static void Weights(params float[] w)
    {
        HtrGatcha.SlotProbabilities = w.ToList();
    }

    /// <summary>Taps the crate, claims the reward and shows the screen.</summary>
    static string Claim()
    {
        return Do("call UI_Unlock.ProgressUnlock", "wait 2", "call UI_Unlock.ClaimReward", "wait 2", "show");
    }

    [Fact]
    public void GarageCameraFollowsCategoriesAndASwipeTurnsTheCar()
    {
        Do("call UI_MainMenu.TransitionToGarage", "wait 1");
        Assert.Equal(HtrGame.State.Garage, HtrGame.CurrentState);
        Assert.Equal(Garage.Inst.carParent, HtrGame.Player.transform.parent);
        Assert.Equal(Locator(CameraPositions.Body), Garage.Inst.cameraTrans.position);
        Do("call BackButton:Button.Click", "wait 1");
        Assert.Equal(Locator(CameraPositions.Back), Garage.Inst.cameraTrans.position);
        Do("call TrailButton:Button.Click", "call RimsButton:Button.Click", "wait 1");
        Assert.Equal(Locator(CameraPositions.Rims), Garage.Inst.cameraTrans.position);

        var swivel = Garage.Inst.carParent.parent;
        // The swipe ends by leaving the touch band, so the car coasts on and slows down.
        Do("touch 300 640", "hold", "touch 400 640", "touch 500 640");
        var turned = swivel.eulerAngles.y;
        Assert.NotEqual(0f, turned);
        Do("touch 500 1200", "release", "wait 0.1");
        Assert.NotEqual(turned, swivel.eulerAngles.y);
        Do("wait 2");
        var stopped = swivel.eulerAngles.y;
        Do("touch 300 50", "hold", "touch 500 50", "release", "wait 0.5");
        Assert.Equal(stopped, swivel.eulerAngles.y, 1);

        Do("call UI_Garage.CloseGarage", "wait 1");
        Assert.Equal(HtrGame.State.MainMenu, HtrGame.CurrentState);
        Assert.Equal(Locator(CameraPositions.Overview), Garage.Inst.cameraTrans.position);

        // The garage-to-game blend ends on the in-game offset, whichever way the car faces.
        var camera = HtrCamera.Inst;
        camera.transform.parent.rotation = Quaternion.Euler(0, 90, 0);
        camera.StoreGarageFinalPositions();
        camera.SetGarageGameTransitionPosition(1f);
        Assert.True((camera.transform.localPosition - camera.inGamePosition).magnitude < 0.001f);
    }

    [Fact]
    public void TilesSelectThenEquipAndTheEquippedPaintStaysAfterARestart()
    {
        Do("call UI_MainMenu.TransitionToGarage", "call PaintButton:Button.Click");
        Assert.Equal(SlotType.Paint, UI_Garage.CurrentCategory);
        Assert.Equal(new[] { "Crimson", "Ocean", "Lime", "Sunset", "Midnight", "Chrome", "Gold" },
            Object.FindObjectsOfType<GarageItemButton>().Select(t => t.Item.name));

        // A locked paint: previewed, no equip overlay; a second press plays its locked press.
        var screen = Do("call GarageItemButton#4.ButtonPressed", "show");
        Assert.Contains("PartName: Sunset", screen);
        Assert.DoesNotContain("EQUIP", screen);
        Do("call GarageItemButton#4.ButtonPressed");
        Assert.Equal("Locked_Pressed", Tile("Sunset").itemAnim.CurrentState);
        Assert.Equal("P00", HtrInventory.S_EquippedCar.GetEquippedItem(SlotType.Paint).code);

        // Unlocked (the inspector's unlock-all switch): the first press shows the gain, the second equips.
        Do("set HtrDebug.unlockAllItems true", "call CarButton:Button.Click", "call ColorButton:Button.Click");
        Assert.Equal(SlotType.Paint, UI_Garage.CurrentCategory);
        screen = Do("call GarageItemButton#4.ButtonPressed", "wait 0.5", "show");
        Assert.Contains("EQUIP", screen);
        Assert.Contains("Speed: 122", screen);
        Assert.Contains("SpeedDelta: +2", screen);
        screen = Do("call GarageItemButton#4.ButtonPressed", "wait 0.5", "show");
        Assert.DoesNotContain("EQUIP", screen);
        Assert.Contains("Title: Sunset\n  SelectedTick: equipped", screen.Replace("\r", ""));
        Assert.Contains("SpeedDelta: 0", screen);
        Assert.Equal("P03", PlayerPrefs.GetString("C00EquippedItemPaint"));

        // A preview that is not equipped is put back on leaving.
        Do("call GarageItemButton#5.ButtonPressed", "call UI_Garage.CloseGarage", "wait 0.5");
        Assert.Equal("P03", HtrInventory.S_SelectedCar.GetSelectedItem(SlotType.Paint).code);

        EngineHost.Reset();
        Program.Start();
        screen = Do("set HtrDebug.unlockAllItems false", "call UI_MainMenu.TransitionToGarage", "call PaintButton:Button.Click", "wait 0.5", "show");
        Assert.Contains("Speed: 122", screen);
        Assert.Contains("Title: Sunset\n  SelectedTick: equipped", screen.Replace("\r", ""));
    }

    [Fact]
    public void TintTilesAndDebugCyclingPickUnlockedItems()
    {
        Do("call UI_MainMenu.TransitionToGarage", "call RimsButton:Button.Click", "call ColorButton:Button.Click");
        Assert.True(UI_Garage.Inst.TintSelect);
        Assert.Equal(10, Object.FindObjectsOfType<GarageItemButton>().Length);
        Do("call GarageItemButton#3.ButtonPressed", "call GarageItemButton#3.ButtonPressed");
        Assert.Equal("R00-2", HtrInventory.S_EquippedCar.GetEquippedItem(SlotType.Rims).code);

        Do("call HtrDebug.CycleItem 2");
        Assert.Equal("R00-1", HtrInventory.S_SelectedCar.GetSelectedItem(SlotType.Rims).code);
        Do("set HtrDebug.unlockAllCars true", "call HtrDebug.CycleCar");
        Assert.Equal("C01", HtrInventory.S_SelectedCar.code);
    }

    [Fact]
    public void HourlyBoxGivesItsRewardToTheGarage()
    {
        var claimed = Do("call UI_MainMenu.HourLootBox", "call PopupWindowUI.PositiveButton", "wait 1") + Claim();
        Assert.Contains("NewNotification: Garage NEW", claimed);
        Assert.DoesNotContain("Unlock", claimed.Split('\n')[1]);
        Assert.True(HtrInventory.ItemLookup["B05"].S_Unlocked);
        Assert.True(UI_MainMenu.S_HourTimerStart > System.DateTime.Now.AddMinutes(-1));

        var garage = Do("call UI_MainMenu.TransitionToGarage", "call BackButton:Button.Click", "show");
        Assert.Contains("NewNotification: Back NEW", garage);
        Do("call GarageItemButton#2.ButtonPressed", "call GarageItemButton#2.ButtonPressed");
        Assert.Equal("B05", HtrInventory.S_EquippedCar.GetEquippedItem(SlotType.Back).code);
        Assert.DoesNotContain("Back NEW", Do("show"));

        // From the rate-me level on, claiming asks for a rating once, then offers the starter pack.
        HtrGame.S_Level = RemoteSync.FppLevel;
        Do("call UI_Garage.CloseGarage", "wait 1");
        HtrGatcha.AddPendingBox(Box.NoCar);
        Assert.Contains("popup Title: Enjoying the game?", Do("call HtrGatcha.OpenBoxes") + Claim());
        HtrGatcha.AddPendingBox(Box.NoCar);
        Assert.Contains("popup Title: Starter Pack", Do("call PopupWindowUI.NegativeButton", "call HtrGatcha.OpenBoxes") + Claim());
        Assert.True(HtrStore.S_FppShown);

        // A challenge's car set as the reward after an item's draw opens as a car.
        UI_Unlock.Inst.SetChallengeReward("C02");
        UI_Unlock.Inst.InitUnlock();
        Assert.True(HtrInventory.CarLookup["C02"].S_Unlocked);
    }

    [Fact]
    public void LevelUpsOpenCratesOneAfterAnotherAndAReRollDrawsAgain()
    {
        Random.InitState(11);
        Do("call HtrGame.CheckLevelUp true", "wait 3");
        Assert.Contains("Unlock", Do("show").Split('\n')[1]);
        Assert.Equal("B05", UI_Unlock.RewardCode);
        Assert.False(HtrInventory.ItemLookup["B05"].S_Unlocked);
        Do("call UI_Unlock.ProgressUnlock", "wait 2");
        Assert.Contains(Object.FindObjectsOfType<UnityEngine.UI.Text>(), t => t.name == "BannerCarName" && t.text == "Starter");
        Assert.False(ReRollOffered());
        Do("call UI_Unlock.ClaimReward");
        Assert.True(HtrInventory.ItemLookup["B05"].S_Unlocked);

        // With boxes pending, each claimed crate is followed by the next.
        for (int i = 0; i < 3; i++)
            HtrGatcha.AddPendingBox(Box.Free);
        Do("wait 2", "call HtrGatcha.OpenBoxes");
        Claim();
        Assert.Equal("F05", UI_Unlock.RewardCode);
        Claim();
        Assert.Equal("C01", UI_Unlock.RewardCode);
        Assert.True(HtrInventory.CarLookup["C01"].S_Unlocked);
        Assert.DoesNotContain("Unlock", Claim().Split('\n')[1]);

        // Past the scripted five a re-roll is offered once: a rewarded ad draws another reward.
        HtrGatcha.AddPendingBox(Box.NoCar);
        HtrGatcha.AddPendingBox(Box.NoCar);
        Do("call HtrGatcha.OpenBoxes");
        Claim();
        Do("call UI_Unlock.ProgressUnlock", "wait 2");
        Assert.True(ReRollOffered());
        var first = UI_Unlock.RewardCode;
        Do("call UI_Unlock.ReRoll", "wait 2");
        Assert.NotEqual(first, UI_Unlock.RewardCode);
        Assert.False(ReRollOffered());
    }

    [Fact]
    public void FirstLevelUpLeadsIntoTheGarageTutorialAndBack()
    {
        // A race (the race's own tutorial switched off), the end of round with its level-up crate.
        Do("set HtrDebug.autoPlay true", "set HtrDebug.disableFtue true", "call UI_MainMenu.TransitionToGame", "wait 50");
        Do("set HtrDebug.disableFtue false", "call PopupWindowUI.PositiveButton", "wait 8");
        Assert.Equal("B05", UI_Unlock.RewardCode);
        Claim();
        Do("wait 6", "call PopupWindowUI.PositiveButton", "wait 3");
        // The level-up tutorial prompt, then the garage's.
        Assert.Contains("Tutorial: LEVEL UP YOUR PROFILE TO WIN LOOT BOXES", Do("show"));
        Do("hold", "release", "wait 3");
        Assert.True(UI_EOR.S_LevelUpNufCompleted);
        Assert.Contains("Tutorial: ENTER THE GARAGE", Do("show"));
        Do("hold", "release", "wait 3");
        Assert.True(UI_Garage.S_ShowGarageNuf);

        Assert.Contains("popup Title: Upgrade Your Car", Do("call UI_EOR.TransitionToGarage", "wait 1", "show"));
        Assert.Contains("FTUE", Do("call PopupWindowUI.PositiveButton", "wait 0.2", "show").Split('\n')[1]);
        Do("call BackButton:Button.Click", "call GarageItemButton#2.ButtonPressed", "call GarageItemButton#2.ButtonPressed", "wait 0.2");
        Assert.Contains("popup Title: The Garage", Do("show"));
        Do("call PopupWindowUI.PositiveButton", "wait 0.2");
        Assert.False(UI_Garage.S_ShowGarageNuf);
        Assert.True(UI_Garage.S_GarageNufShown);
        Assert.False(TutorialManager.ShowTutorial());

        // Entered from the end of round, closing reloads the scene onto the main menu.
        Do("call UI_Garage.CloseGarage", "wait 1");
        Assert.Equal(HtrGame.State.MainMenu, HtrGame.CurrentState);
        Assert.Equal("B05", HtrInventory.S_EquippedCar.GetEquippedItem(SlotType.Back).code);
    }

    // ---------------------------------------------------------------- the rules the jobs rest on

    [Fact]
    public void GatchaKeepsAQueueScriptsTheFirstFiveAndForcesCarsAtTheirLevels()
    {
        HtrGatcha.AddPendingBox(Box.Rare);
        HtrGatcha.AddPendingBox(Box.NoCar);
        Assert.Equal(Box.Rare, HtrGatcha.GetNextPendingBox());
        HtrGatcha.ConsumeNextPendingBox();
        Assert.Equal(Box.NoCar, HtrGatcha.GetNextPendingBox());
        HtrGatcha.ConsumeNextPendingBox();
        Assert.False(HtrGatcha.PendingBoxes);
        Assert.Equal(Box.Free, HtrGatcha.GetNextPendingBox());
        Assert.Equal(new[] { "B05", "M05", "F05", "C01 car", "R02-8" }, Enumerable.Range(0, 5).Select(_ => Draw()));

        // At a car-unlock level the car is owed, and paid out from the next Free box only.
        Random.InitState(3);
        Weights(1, 0, 0, 0, 0, 0, 0);
        HtrGame.S_Level = RemoteSync.CarUnlockLevels[0];
        Assert.Equal("P01", Draw(Box.NoCar));
        Assert.Equal("C01 car", Draw());
        Assert.Equal("P02", Draw());
        UI_Unlock.ShowRateMe = UI_Unlock.ShowFpp = false; // a static the draws at that level raised
    }

    [Fact]
    public void GatchaRollsSlotsByWeightRaritiesByBoxAndGivesNothingWhenAllIsUnlocked()
    {
        Random.InitState(7);
        HtrGatcha.S_BoxesUnlocked = 5;
        var weights = HtrGatcha.SlotProbabilities;

        // Only the paint slot weighs: paints come in their order, then nothing.
        Weights(1, 0, 0, 0, 0, 0, 0);
        Assert.Equal(new[] { "P01", "P02", "P03", "P04", "P05", "P06", "" }, Enumerable.Range(0, 7).Select(_ => Draw(Box.NoCar)));

        // No slot weighs: a Free box early on has no car slot, a Paid box has, and so has a Free
        // box once the player's level is past the last forced car's, however few boxes are open.
        Weights(0, 0, 0, 0, 0, 0, 0);
        Assert.Equal("", Draw(Box.Free));
        Assert.Equal("C01 car", Draw(Box.Paid));
        HtrGame.S_Level = RemoteSync.CarUnlockLevels.Last() + 1;
        HtrGatcha.S_CurrentCarUnlock = 0;
        Assert.Equal("C01 car", Draw(Box.Free));
        HtrGame.S_Level = 1;
        UI_Unlock.ShowRateMe = UI_Unlock.ShowFpp = false; // a static the draw at that level raised

        // Only decals (no car left to give): the box sets the rarity to start from, falling back to lower ones.
        Do("set HtrDebug.unlockAllCars true");
        Weights(0, 0, 1, 0, 0, 0, 0);
        HtrInventory.Rarity RarityOf(string code) => HtrInventory.ItemLookup[code].rarity;
        Assert.Equal(HtrInventory.Rarity.Common, RarityOf(Draw(Box.NoCar)));
        Assert.Equal(HtrInventory.Rarity.Rare, RarityOf(Draw(Box.Rare)));
        Assert.Equal(HtrInventory.Rarity.Epic, RarityOf(Draw(Box.Epic)));
        HtrInventory.ItemLookup["D03-0"].S_Unlocked = true;
        Assert.Equal(HtrInventory.Rarity.Rare, RarityOf(Draw(Box.Epic)));

        HtrGatcha.SlotProbabilities = weights;
        Do("set HtrDebug.unlockAllItems true");
        HtrGatcha.S_CurrentRimUnlock = 999;
        HtrGatcha.AddPendingBox(Box.Paid);
        Do("call HtrGatcha.OpenBoxes", "wait 1");
        Assert.Null(UI_Unlock.RewardCode);
        Assert.False(PanelManager.Instance.IsScreenEnabled(PanelID.Unlock));
    }

    [Fact]
    public void SelectingPreviewsAndEquippingKeepsThePicks()
    {
        var ocean = HtrInventory.ItemLookup["P01"];
        Assert.False(ocean.S_Unlocked);
        Do("call UI_MainMenu.TransitionToGarage", "call CarButton:Button.Click");
        var coupe = Object.FindObjectsOfType<GarageItemButton>().First(t => t.Car != null && t.Car.code == "C01");
        coupe.ButtonPressed();
        Assert.Equal("C01", HtrInventory.S_SelectedCar.code);
        Assert.True(ocean.S_Unlocked); // the selected car's own paint
        coupe.ButtonPressed();
        Assert.Equal("Locked_Pressed", coupe.itemAnim.CurrentState);
        Assert.Equal("C00", HtrInventory.S_EquippedCar.code);
        Do("call UI_Garage.CloseGarage", "wait 0.5");
        Assert.Equal("C00", HtrInventory.S_SelectedCar.code);
        Assert.False(ocean.S_Unlocked);

        var car = HtrInventory.S_SelectedCar;
        car.SelectItem("D01-3");
        car.EquipItem(SlotType.Decal);
        car.UnselectItem(SlotType.Decal);
        Assert.Equal("D00-0", car.GetEquippedItem(SlotType.Decal).code);
        Assert.Equal(car.defaultFront, car.GetEquippedItem(SlotType.Front).code);

        // A rim tile is equipped when its collection is, whatever the tint.
        car.SelectItem("R01-4");
        car.EquipItem(SlotType.Rims);
        Do("call UI_MainMenu.TransitionToGarage", "call RimsButton:Button.Click");
        Assert.True(Tile("Spoke").Equipped);
        Assert.False(Tile("Classic").Equipped);
    }

    [Fact]
    public void StatSlidersSpanTheInventorysRangeAndACarWithNoDecalRendererTakesADecal()
    {
        // The starter car with its default parts has the least of every bonus: each slider starts.
        var inventory = HtrInventory.Inst;
        Assert.Equal(0.1f, inventory.GetTimeSliderValue(HtrInventory.ExtraTime), 3);
        Assert.Equal(0.1f, inventory.GetFlairSliderValue(HtrInventory.ScoreMultiplier), 3);
        Assert.InRange(inventory.GetSpeedSliderValue(HtrInventory.SpeedMultiplier), 0.1f, 1f);
        Assert.True(HtrInventory.MaxScoreMultiplier > HtrInventory.MinScoreMultiplier);
        Assert.Equal(1f, inventory.GetFlairSliderValue(HtrInventory.MaxScoreMultiplier), 3);

        typeof(HtrPlayer).GetField("decalRenderer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(HtrGame.Player, null);
        HtrGame.Player.ApplyDecal(new Material(Shader.Find("Standard")));
    }

    class StartCounter : MonoBehaviour
    {
        public int starts;
        void Start() { starts++; }
    }

    [Fact]
    public void PooledCopiesStartOnceEachTimeTheyAreHandedOut()
    {
        var prefab = EngineHost.CreatePrefab("Counted");
        prefab.AddComponent<StartCounter>();
        var copy = Pooling.Instantiate(prefab);
        Do("wait 0.1");
        Assert.Equal(1, copy.GetComponent<StartCounter>().starts);
        Pooling.Destroy(copy.gameObject);
        Assert.Same(copy, Pooling.Instantiate(prefab));
        Do("wait 0.1");
        Assert.Equal(2, copy.GetComponent<StartCounter>().starts);
    }

    [Fact]
    public void NewUnlocksAreTrackedPerCollectionUntilSeen()
    {
        HtrInventory.ItemLookup["D01-4"].S_Unlocked = true;
        HtrInventory.ItemLookup["P03"].S_Unlocked = true;
        HtrInventory.CarLookup["C01"].S_Unlocked = true;
        Assert.Equal(new[] { "D01", "P03" }, HtrInventory.NewItems.OrderBy(c => c));
        Assert.Contains("D01", HtrInventory.NewInCategory[SlotType.Decal]);
        Assert.True(HtrInventory.ItemLookup["D01-0"].S_New);
        Assert.Contains("C01", HtrInventory.NewCars);
        Assert.False(HtrInventory.ItemLookup["R00-0"].S_New); // unlocked from the start

        var garage = Do("call UI_MainMenu.TransitionToGarage", "call CarButton:Button.Click", "show");
        Assert.Contains("Car NEW", garage);
        Assert.Contains("Paint NEW", garage);
        Assert.Contains("Decal NEW", garage);
        Assert.DoesNotContain("Paint NEW", Do("call DecalButton:Button.Click", "show"));

        EngineHost.Reset();
        Program.Start();
        Assert.Equal(new[] { "D01", "P03" }, HtrInventory.NewItems.OrderBy(c => c));
        HtrInventory.S_SelectedCar.SelectItem("P03");
        HtrInventory.S_SelectedCar.SelectItem("D01-2");
        Assert.Empty(HtrInventory.NewItems);
        Assert.False(HtrInventory.ItemLookup["D01-4"].S_New);
    }
}
