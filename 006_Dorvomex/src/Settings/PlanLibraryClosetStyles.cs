namespace Dorvomex.Settings;

/// <summary>
/// Values of CustomSettings.ClosetStyle. NoDrawers is 0, the style a new settings object has, so
/// closet contents are drawn by default.
/// </summary>
public static class PlanLibraryClosetStyles
{
    public const int NoDrawers = 0;
}
