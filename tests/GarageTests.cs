using System.Linq;
using UnityEngine;
using Xunit;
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
        var button = (GameObject)typeof(UI_Unlock).GetField("reRollButton", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(UI_Unlock.Inst);
        return button.activeInHierarchy;
    }

    static Vector3 Locator(CameraPositions id)
    {
        return Object.FindObjectsOfType<CameraLocator>().First(l => l.positionID == id).transform.position;
    }

    /// <summary>Opens the hourly box (popup, rewarded ad), taps the crate and claims it.</summary>
    static string OpenHourlyBox()
    {
        return Do("call UI_MainMenu.HourLootBox", "call PopupWindowUI.PositiveButton", "wait 1",
            "call UI_Unlock.ProgressUnlock", "wait 2", "call UI_Unlock.ClaimReward", "wait 2", "show");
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
        Assert.Contains("panels: MainMenu", Do("show"));
        Assert.Equal(Locator(CameraPositions.Overview), Garage.Inst.cameraTrans.position);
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
        Do("call HtrDebug.CycleCar");
        Assert.Equal("C00", HtrInventory.S_SelectedCar.code);
        Do("set HtrDebug.unlockAllCars true", "call HtrDebug.CycleCar");
        Assert.Equal("C01", HtrInventory.S_SelectedCar.code);
    }

    [Fact]
    public void HourlyBoxGivesItsRewardToTheGarage()
    {
        var claimed = OpenHourlyBox();
        Assert.Contains("NewNotification: Garage NEW", claimed);
        Assert.DoesNotContain("Unlock", claimed.Split('\n')[1]);
        Assert.True(HtrInventory.ItemLookup["B05"].S_Unlocked);
        Assert.True(UI_MainMenu.S_HourTimerStart > System.DateTime.Now.AddMinutes(-1));

        var garage = Do("call UI_MainMenu.TransitionToGarage", "call BackButton:Button.Click", "show");
        Assert.Contains("NewNotification: Back NEW", garage);
        Assert.Contains("Title: Street Back", garage);
        Do("call GarageItemButton#2.ButtonPressed", "call GarageItemButton#2.ButtonPressed");
        Assert.Equal("B05", HtrInventory.S_EquippedCar.GetEquippedItem(SlotType.Back).code);
        Assert.DoesNotContain("Back NEW", Do("show"));
    }

    [Fact]
    public void LevelUpsOpenCratesOneAfterAnotherAndAReRollDrawsAgain()
    {
        Do("call HtrGame.CheckLevelUp true", "wait 3");
        Assert.Contains("Unlock", Do("show").Split('\n')[1]);
        Assert.Equal("B05", UI_Unlock.RewardCode);
        Assert.False(HtrInventory.ItemLookup["B05"].S_Unlocked);
        Do("call UI_Unlock.ProgressUnlock", "wait 2");
        Assert.Contains(Object.FindObjectsOfType<UnityEngine.UI.Text>(), t => t.name == "BannerCarName" && t.text == "Starter");
        Assert.False(ReRollOffered());
        Do("call UI_Unlock.ClaimReward");
        Assert.True(HtrInventory.ItemLookup["B05"].S_Unlocked);

        // Two boxes pending: the second crate follows the first.
        for (int i = 0; i < 3; i++)
            HtrGatcha.AddPendingBox(HtrGatcha.BoxType.Free);
        Do("wait 2", "call HtrGatcha.OpenBoxes", "call UI_Unlock.ProgressUnlock", "wait 2", "call UI_Unlock.ClaimReward", "wait 2");
        Assert.Equal("F05", UI_Unlock.RewardCode);
        Do("call UI_Unlock.ProgressUnlock", "wait 2");
        Do("call UI_Unlock.ClaimReward", "wait 2");
        Assert.Equal("C01", UI_Unlock.RewardCode);
        Assert.True(HtrInventory.CarLookup["C01"].S_Unlocked);
        Do("call UI_Unlock.ProgressUnlock", "wait 2", "call UI_Unlock.ClaimReward", "wait 2");
        Assert.False(UI_Unlock.Opening);
        Assert.False(PanelManager.Instance.IsScreenEnabled(PanelID.Unlock));

        // Past the scripted five a re-roll is offered once: a rewarded ad draws another reward.
        HtrGatcha.AddPendingBox(HtrGatcha.BoxType.NoCar);
        HtrGatcha.AddPendingBox(HtrGatcha.BoxType.NoCar);
        Do("call HtrGatcha.OpenBoxes", "call UI_Unlock.ProgressUnlock", "wait 2", "call UI_Unlock.ClaimReward", "wait 2");
        Do("call UI_Unlock.ProgressUnlock", "wait 2");
        Assert.True(ReRollOffered());
        var first = UI_Unlock.RewardCode;
        Do("call UI_Unlock.ReRoll", "wait 2");
        Assert.NotEqual(first, UI_Unlock.RewardCode);
        Assert.False(ReRollOffered());
    }

    [Fact]
    public void GarageTutorialLeadsToTheBackPartAndCompletes()
    {
        OpenHourlyBox();
        UI_Garage.S_ShowGarageNuf = true; // what the end of the first levelled-up round sets
        Do("call UI_MainMenu.TransitionToGarage", "wait 0.5");
        Assert.Contains("popup Title: Upgrade Your Car", Do("show"));
        Do("call PopupWindowUI.PositiveButton", "wait 0.2");
        Assert.Contains("FTUE", Do("show").Split('\n')[1]);
        Do("call BackButton:Button.Click", "call GarageItemButton#2.ButtonPressed", "call GarageItemButton#2.ButtonPressed", "wait 0.2");
        Assert.Contains("popup Title: The Garage", Do("show"));
        Do("call PopupWindowUI.PositiveButton", "wait 0.2");
        Assert.False(UI_Garage.S_ShowGarageNuf);
        Assert.True(UI_Garage.S_GarageNufShown);
        Assert.False(TutorialManager.ShowTutorial());
    }

    // ---------------------------------------------------------------- the rules the jobs rest on

    [Fact]
    public void GatchaKeepsAQueueScriptsTheFirstFiveAndForcesCarsAtTheirLevels()
    {
        HtrGatcha.AddPendingBox(HtrGatcha.BoxType.Rare);
        HtrGatcha.AddPendingBox(HtrGatcha.BoxType.NoCar);
        Assert.Equal(HtrGatcha.BoxType.Rare, HtrGatcha.GetNextPendingBox());
        HtrGatcha.ConsumeNextPendingBox();
        Assert.Equal(HtrGatcha.BoxType.NoCar, HtrGatcha.GetNextPendingBox());
        HtrGatcha.ConsumeNextPendingBox();
        Assert.False(HtrGatcha.PendingBoxes);
        Assert.Equal(HtrGatcha.BoxType.Free, HtrGatcha.GetNextPendingBox());

        string Draw(HtrGatcha.BoxType? box = null)
        {
            if (box.HasValue)
                HtrGatcha.AddPendingBox(box.Value);
            var code = HtrGatcha.Inst.GetReward(out bool car);
            return code + (car ? " car" : "");
        }
        Assert.Equal(new[] { "B05", "M05", "F05", "C01 car", "R02-8" }, Enumerable.Range(0, 5).Select(_ => Draw()));

        // At a car-unlock level the car is owed, and paid out from the next Free box only.
        Random.InitState(3);
        HtrGatcha.SlotProbabilities = new System.Collections.Generic.List<float> { 1, 0, 0, 0, 0, 0, 0 };
        HtrGame.S_Level = RemoteSync.CarUnlockLevels[0];
        Assert.Equal("P01", Draw(HtrGatcha.BoxType.NoCar));
        Assert.Equal("C01 car", Draw());
        Assert.Equal("P02", Draw());
        HtrGame.S_Level = 1;
    }

    [Fact]
    public void GatchaRollsSlotsByWeightRaritiesByBoxAndGivesNothingWhenAllIsUnlocked()
    {
        Random.InitState(7);
        HtrGatcha.S_BoxesUnlocked = 5;
        string Draw(HtrGatcha.BoxType box)
        {
            HtrGatcha.AddPendingBox(box);
            return HtrGatcha.Inst.GetReward(out _);
        }
        var weights = HtrGatcha.SlotProbabilities;

        // Only the paint slot weighs: paints come in their order, then nothing.
        HtrGatcha.SlotProbabilities = new System.Collections.Generic.List<float> { 1, 0, 0, 0, 0, 0, 0 };
        Assert.Equal(new[] { "P01", "P02", "P03", "P04", "P05", "P06", null }, Enumerable.Range(0, 7).Select(_ => Draw(HtrGatcha.BoxType.NoCar)));

        // No slot weighs: a Free box early on has no car slot, a Paid box has.
        HtrGatcha.SlotProbabilities = new System.Collections.Generic.List<float> { 0, 0, 0, 0, 0, 0, 0 };
        Assert.Null(Draw(HtrGatcha.BoxType.Free));
        Assert.Equal("C01", Draw(HtrGatcha.BoxType.Paid));

        // Only decals (no car left to give): the box sets the rarity to start from, falling back to lower ones.
        Do("set HtrDebug.unlockAllCars true");
        HtrGatcha.SlotProbabilities = new System.Collections.Generic.List<float> { 0, 0, 1, 0, 0, 0, 0 };
        HtrInventory.Rarity RarityOf(string code) => HtrInventory.ItemLookup[code].rarity;
        Assert.Equal(HtrInventory.Rarity.Common, RarityOf(Draw(HtrGatcha.BoxType.NoCar)));
        Assert.Equal(HtrInventory.Rarity.Rare, RarityOf(Draw(HtrGatcha.BoxType.Rare)));
        Assert.Equal(HtrInventory.Rarity.Epic, RarityOf(Draw(HtrGatcha.BoxType.Epic)));
        HtrInventory.ItemLookup["D03-0"].S_Unlocked = true;
        Assert.Equal(HtrInventory.Rarity.Rare, RarityOf(Draw(HtrGatcha.BoxType.Epic)));

        HtrGatcha.SlotProbabilities = weights;
        Do("set HtrDebug.unlockAllItems true");
        HtrGatcha.S_CurrentRimUnlock = 999;
        HtrGatcha.AddPendingBox(HtrGatcha.BoxType.Paid);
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
        car.SelectItem("P03");
        Assert.Equal("P00", car.GetEquippedItem(SlotType.Paint).code);
        car.EquipItem(SlotType.Paint);
        Assert.Equal("P03", car.GetEquippedItem(SlotType.Paint).code);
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
