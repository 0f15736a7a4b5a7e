namespace Dorvomex.Settings;

/// <summary>
/// Signed layer codes, as the field names say, with boundary and facade below zero; each value
/// should stay distinct from the others.
/// </summary>
public static class Parsing
{
    /// <summary>
    /// Boundary ground truth layer.
    /// </summary>
    public const int heightBoundary = -2;

    /// <summary>
    /// Facade ground truth layer.
    /// </summary>
    public const int heightFacade = -1;

    /// <summary>
    /// Internal wall ground truth layer.
    /// </summary>
    public const int heightInternalWall = 0;

    /// <summary>
    /// Closed wall ground truth layer.
    /// </summary>
    public const int heightClosedWall = 1; // Wall that doesnt have line color but has region fill: usually balcony wall.

    /// <summary>
    /// Closet ground truth layer.
    /// </summary>
    public const int heightClosetLine = 2;

    /// <summary>
    /// Kitchen ground truth layer.
    /// </summary>
    public const int heightKitchenLine = 3;

    /// <summary>
    /// Virtual entrance ground truth layer.
    /// </summary>
    public const int heightVirtualEntrance = 4;

    /// <summary>
    /// Kitchen (extended) ground truth layer.
    /// </summary>
    public const int heightThiccKitchen = 5;
}
