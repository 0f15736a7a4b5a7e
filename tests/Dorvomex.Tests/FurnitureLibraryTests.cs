/*
 * Checks the furniture library against the sizes other code relies on: symbol extents in
 * millimetres, a door symbol as wide as the door width the door options use, and dining tables in
 * ascending depth.
 */
using System.Linq;
using Dorvomex.DrawingPlan;
using Dorvomex.Furnishing;
using Dorvomex.Settings;
using Geometry;
using Xunit;

namespace Dorvomex.Tests;

public class FurnitureLibraryTests
{
    [Fact]
    public void SymbolsComeAtTheirRealSizeInMillimetres()
    {
        var bed = FurnitureLibrary.GetFurniture(FurnitureType.BedWithoutSides);
        var box = new PFBoundingBox(bed.Polylines);
        // Bounding box of the bed's polylines: 1800 wide, 2000 deep.
        Assert.Equal((1800L, 2000L), (box.DiffX(), box.DiffY()));
        // The door symbol is as wide as the door the door options make room for.
        Assert.Equal(Furniture.doorWidths[FurnitureType.Door], FurnitureLibrary.GetFurnitureWidth(FurnitureType.Door));
    }

    [Fact]
    public void DiningTablesAreSortedByDepthSoFittingCanStepDown()
    {
        var depths = FurnitureLibrary.diningSizesSorted.Select(FurnitureLibrary.GetFurnitureDepth).ToList();
        // Equal depths pass too, since OrderBy keeps the order of equal keys.
        Assert.Equal(depths.OrderBy(d => d), depths);
    }
}
