using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using RhinoUtils;
using System.Collections.Generic;
using System.Linq;

namespace TorbeFenGH
{
  abstract class GHPlan
  {
    internal GH_Path Path { get; set; }
    /// <summary>
    /// These sequences may be lazy LINQ queries over the converted plan and are evaluated on every
    /// enumeration.
    /// </summary>
    internal IEnumerable<GeometryBase> InteriorWalls { get; set; }
    internal IEnumerable<GeometryBase> ExteriorWalls { get; set; }
    internal IEnumerable<GeometryBase> Doors { get; set; }
    internal IEnumerable<BlockInstance> DoorBlockInstances { get; set; }
    internal IEnumerable<GeometryBase> Glass { get; set; }
    internal IEnumerable<GeometryBase> WindowFrames { get; set; }
    internal IEnumerable<GeometryBase> Furniture { get; set; }
    internal IEnumerable<BlockInstance> FurnitureBlockInstances { get; set; }
    internal GH_Number Score { get; set; }
    internal List<GH_Point> RoomCentroids { get; set; }
    internal List<GH_Number> RoomAreas { get; set; }

    // Rooms of the plan. Order matches RoomCentroids/RoomAreas.
    internal RhinoRoom[] Rooms { get; set; }

    /// <summary>
    /// Adds the score and the meta information of each room of the plan
    /// On output in Grasshopper they are displayed as GH_Points and GH_Number
    /// </summary>
    protected void SetGHPlanMeta(double score, RhinoRoom[] rooms)
    {
      // Rooms must not be null here; the room list from RoomsWithFurniture is never null.
      Score = DoubleToGHNumber(score);
      RoomCentroids = rooms.Select(r => PointToGHPoint(r.Centroid)).ToList();
      RoomAreas = rooms.Select(r => DoubleToGHNumber(r.Area)).ToList();
      Rooms = rooms;
    }

    protected static GH_Point PointToGHPoint(Point3d point)
    {
      var ghPoint = new GH_Point();
      GH_Convert.ToGHPoint(point, GH_Conversion.Both, ref ghPoint);
      return ghPoint;
    }

    protected static GH_Number DoubleToGHNumber(double value)
    {
      var ghNumber = new GH_Number();
      GH_Convert.ToGHNumber(value, GH_Conversion.Both, ref ghNumber);
      return ghNumber;
    }
  }

  class GHPlan2D : GHPlan
  {
    public GHPlan2D(
      GH_Path path,
      IEnumerable<Curve> interiorWalls,
      IEnumerable<Curve> exteriorWalls,
      IEnumerable<GeometryBase> doors,
      IEnumerable<BlockInstance> doorBlockInstances,
      IEnumerable<Curve> glass,
      IEnumerable<Curve> windowFrames,
      IEnumerable<GeometryBase> furniture,
      IEnumerable<BlockInstance> furnitureBlockInstances,
      double score,
      RhinoRoom[] rooms)
    {
      Path = path;
      InteriorWalls = interiorWalls;
      ExteriorWalls = exteriorWalls;
      Doors = doors;
      DoorBlockInstances = doorBlockInstances;
      Glass = glass;
      WindowFrames = windowFrames;
      Furniture = furniture;
      FurnitureBlockInstances = furnitureBlockInstances;

      SetGHPlanMeta(score, rooms);
    }
  }

  /// <summary>
  /// Room exposed by the GH plugin. Geometry and attributes come from the
  /// core room, together with the furniture block instances it contains.
  /// </summary>
  public sealed class GHRoom : RhinoRoom
  {
    /// <summary>
    /// Copies the core room fields and snapshots the furniture into an array; null furniture gives
    /// an empty list.
    /// </summary>
    internal GHRoom(RhinoRoom room, IEnumerable<BlockInstance> furnitureBlockInstances)
      : base(room.Centroid, room.Area, room.Curve, room.InteriorCurve, room.Function)
    {
      FurnitureBlockInstances =
        furnitureBlockInstances?.ToArray() ?? new BlockInstance[0];
    }

    /// <summary>Block instances assigned to this room by furniture containment.</summary>
    public System.Collections.Generic.IReadOnlyList<BlockInstance> FurnitureBlockInstances { get; }

    public override string ToString()
    {
      return "Room (" + Function + ")";
    }
  }
}
