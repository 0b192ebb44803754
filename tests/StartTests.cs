/*
 * A fresh scene opens on the main menu at level 1 with no XP or high score, and starting a race
 * switches to the game state, with the HUD and a time limit showing.
 */
using UnityEngine;
using Xunit;

public class StartTests : GameScene
{
    [Fact]
    public void StartsOnTheMainMenuThenRaces()
    {
        var menu = Do("show");
        Assert.Contains("state: MainMenu", menu);
        Assert.Contains("PlayerLevel: 1", menu);
        Assert.Contains("XpBar: 0.00", menu);
        Assert.Contains("HighScore: 0", menu);

        var race = Do("call UI_MainMenu.TransitionToGame", "wait 5", "show");
        Assert.Contains("state: Game", race);
        Assert.Contains("panels: HUD", race);
        Assert.Contains("TimeLimit: ", race);
    }
}
