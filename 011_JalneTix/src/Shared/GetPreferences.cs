/*
 * Holds the chosen polygon mode and entrance mode together, both set by the constructor and freely
 * reassignable.
 */
using Dorvomex.RevitAsset.Asset;

namespace JalneTix.Shared;

public class GetPreferences
{
    public GetPolygonMode GetPolygonMode { get; set; }
    public GetEntranceMode GetEntranceMode { get; set; }

    public GetPreferences(GetPolygonMode getPolygonMode, GetEntranceMode getEntranceMode)
    {
        GetPolygonMode = getPolygonMode;
        GetEntranceMode = getEntranceMode;
    }
}
