using System.Collections.Generic;
using Utils;

namespace Dorvomex.PlanLibrary;

/// <summary>
/// Indexer structure used to speed up querying on certain properties.
/// </summary>
public class Indexer
{
    /// <summary>
    /// Range in which deviations and ranges can be.
    /// </summary>
    public const int snappingDistanceArea = 1000000; //1m²

    /// <summary>
    /// Dimensions are in millimetres and areas in square millimetres, so these snap values are 1 m
    /// and 1 m².
    /// </summary>
    public const int snappingDistanceDim = 1000; //1m

    /// <summary>
    /// Maps the area value
    /// </summary>
    public DefaultDictionary<uint, HashSet<ushort>> Areas { get; set; }
    /// <summary>
    /// Each map goes from a snapped value to the indices of the plans having it; facade types hold
    /// plan index times 8 plus variant.
    /// </summary>
    public DefaultDictionary<uint, HashSet<ushort>> XDims { get; set; }
    public DefaultDictionary<uint, HashSet<ushort>> YDims { get; set; }
    public DefaultDictionary<byte, HashSet<ushort>> Beds { get; set; }
    public DefaultDictionary<byte, HashSet<ushort>> Baths { get; set; }
    public DefaultDictionary<byte, HashSet<ushort>> Countries { get; set; }
    public DefaultDictionary<ushort, HashSet<ushort>> FacadeOrientationTypes { get; set; }

    public Indexer()
    {
        Areas = new();
        XDims = new();
        YDims = new();
        Beds = new();
        Baths = new();
        Countries = new();
        FacadeOrientationTypes = new();
    }
}
