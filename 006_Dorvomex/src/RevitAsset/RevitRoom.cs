/*
 * A named room outline; FilterManager matches rooms by Name and measures Shape for area and width.
 */
using System.Diagnostics.CodeAnalysis;
using Geometry.Float;

namespace Dorvomex.RevitAsset;

public class RevitRoom
{
    public RevitRoom() { }

    public RevitRoom(Polygon2DWithHoles shape, string name)
    {
        Shape = shape;
        Name = name;
    }

    public Polygon2DWithHoles Shape { get; set; }
    public string Name;

}
