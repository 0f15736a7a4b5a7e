/*
 * Serializable outline of one furniture piece, kept with its FurnitureType. Rotate and Translate
 * hand the transform straight to the polygon. RoomIndex is not set by the constructor and stays 0
 * until someone assigns it.
 */
using System.Runtime.Serialization;
using Geometry;
using ClipperLib;
using Dorvomex.DrawingPlan;
using Dorvomex.Furnishing;
using Dorvomex.Settings;
using Dorvomex.Utils;

namespace Dorvomex.Drawing;

[DataContract]
public class FurniturePolygon
{
    [DataMember] public PFPolygon Polygon { get; set; }
    [DataMember] public FurnitureType Name { get; set; }
    /// <summary>Index in plan.Rooms of the room the outline was drawn for.</summary>
    [DataMember] public int RoomIndex { get; set; }

    public FurniturePolygon(PFPolygon polygon, FurnitureType name)
    {
        Polygon = polygon;
        Name = name;
    }

    public void Rotate(IntPoint anchor, double angle)
    {
        Polygon.Rotate(anchor, angle);
    }

    public void Translate(IntPoint vector)
    {
        Polygon.Translate(vector);
    }
}
