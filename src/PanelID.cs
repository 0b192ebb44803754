/// <summary>
/// Identifies each UI screen the PanelManager can switch.
/// </summary>
public enum PanelID
{
    MainMenu,
    Garage,
    Store,
    Settings,
    Challenges,
    Loading,
    FTUE,
    HUD,
    Pause,
    Continue,
    DoubleXP,
    EOR,
    PlayerLevelUp,
    CarLevelUp,
    Unlock,
}
