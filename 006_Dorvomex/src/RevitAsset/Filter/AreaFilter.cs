/*
 * Area range per room name; Passes ignores it while Min is zero.
 */
using Geometry.Float;

namespace Dorvomex.RevitAsset.Filter;

public class AreaFilter
{
    public Domain1D AreaDomain { get; set; } = new Domain1D(0, double.MaxValue);
}
