/// <summary>
/// Which environment tint material an EnvironmentColorElement takes.
/// </summary>
public enum ColorTypes
{
    Track,
    Prop,
    Sky,
    SkyMid,
    SkyFloor,
    FollowLine,
}
