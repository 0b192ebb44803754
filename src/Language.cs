/// <summary>
/// Languages the game's texts can be shown in; Localisation cycles through them in this order.
/// </summary>
public enum Language
{
    English,
    French,
    German,
    Spanish,
    Chinese,
}
