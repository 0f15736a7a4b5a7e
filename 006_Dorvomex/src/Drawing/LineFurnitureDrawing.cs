/*
 * Serializable line-based furniture: a FurnitureType, a base line and an offset Domain. Rotate and
 * Translate move only the line.
 */
using System.Runtime.Serialization;
using ClipperLib;
using Geometry;
using Utils;
using Dorvomex.DrawingPlan;
using Dorvomex.Furnishing;
using Dorvomex.Settings;
using Dorvomex.Utils;

namespace Dorvomex.Drawing;

[DataContract]
public class LineFurnitureDrawing
{
    [DataMember] public FurnitureType FurnitureType { get; set; }
    [DataMember] public PFLine Line { get; set; }
    [DataMember] public Domain Offset { get; set; }
    /// <summary>Index in plan.Rooms of the room the line furniture belongs to.</summary>
    [DataMember] public int RoomIndex { get; set; }

    public LineFurnitureDrawing(FurnitureType furnitureType, PFLine line, Domain offset)
    {
        FurnitureType = furnitureType;
        Line = line;
        Offset = offset;
    }

    public PFPolygon GetBasePolygon()
    {
        // The rectangle depth is the type's entry in lineBasedFurnitureDepth plus Offset.Range()
        // cast to int. A depth of 600 and an offset range of 50 give 650.
        var height = Furniture.lineBasedFurnitureDepth[FurnitureType];
        return Line.RectangleByOffset(height + (int) Offset.Range());
    }

    public void Rotate(IntPoint anchor, double angle)
    {
        Line.Rotate(anchor, angle);
    }

    public void Translate(IntPoint vector)
    {
        Line.Translate(vector);
    }
}
