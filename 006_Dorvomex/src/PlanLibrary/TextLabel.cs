/*
 * Pairs a name with a point; the constructor stores both.
 */
using Geometry;

namespace Dorvomex.PlanLibrary;

public class TextLabel
{
    public PFPoint Point { get; set; }
    public string Name { get; set; }

    public TextLabel(PFPoint point, string name)
    {
        Point = point;
        Name = name;
    }
}
