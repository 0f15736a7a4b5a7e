/*
 * Criteria for rooms of one Name: amount choices, a minimum area and a minimum width, which
 * FilterManager.Passes checks against every asset room carrying that name.
 */
using System.Collections.Generic;

namespace Dorvomex.RevitAsset.Filter;

public class RoomFilter
{
    public string Name { get; set; }
    public AreaFilter AreaFilter { get; set; }
    public WidthFilter WidthFilter { get; set; }
    public List<AmountFilter> AmountFilters { get; set; }

    public RoomFilter(string name, AreaFilter areaFilter, WidthFilter widthFilter, List<AmountFilter> amountFilters)
    {
        this.Name = name;
        this.AreaFilter = areaFilter;
        this.WidthFilter = widthFilter;
        this.AmountFilters = amountFilters;
    }
}
