/// <summary>
/// Garage camera views; the values are the indices Garage uses for each item category.
/// </summary>
public enum CameraPositions
{
    Overview = 0,
    Body = 1,
    Front = 2,
    Middle = 3,
    Back = 4,
    Rims = 5,
    Trail = 6,
}
