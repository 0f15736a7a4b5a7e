namespace Dorvomex.Furnishing.FurniturePlacing.FurnitureBathPlacing;

/// <summary>
/// WCInBathroom.
/// </summary>
public enum WCInBathroom
{
    /// <summary>
    /// DontCare.
    /// </summary>
    DontCare = 0,

    /// <summary>
    /// Yes.
    /// </summary>
    Yes = 1,

    /// <summary>
    /// No.
    /// </summary>
    No = 2
}
