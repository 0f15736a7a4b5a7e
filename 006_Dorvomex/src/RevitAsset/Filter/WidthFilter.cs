/*
 * Width range per room name; Passes compares rooms only with its Min.
 */
using Geometry.Float;

namespace Dorvomex.RevitAsset.Filter;

public class WidthFilter
{
    public Domain1D Domain { get; set; }

    public WidthFilter(Domain1D domain)
    {
        this.Domain = domain;
    }
}
