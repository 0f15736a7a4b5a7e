using System;
using System.Collections.Generic;
using System.Linq;
using Geometry;
using Rhino.Geometry;
using Transform = Rhino.Geometry.Transform;
using Dorvomex.Drawing;
using Dorvomex.DrawingPlan;
using Dorvomex.Furnishing;
using Dorvomex.Furnishing.Entities.Block;
using Dorvomex.PlanFiltering;

namespace RhinoUtils
{
  /// <summary>
  /// A plan and its drawing converted to Rhino geometry. Each geometry tuple holds the Rhino
  /// geometry first and the plan geometry it came from second.
  /// </summary>
  public class RhinoPlan2DGH
  {
    readonly Conversion conversion;

    public RhinoPlan2DGH(Dorvomex.Entities.Plan plan, Drawing drawing, Conversion conversion)
    {
      this.conversion = conversion;
      InteriorWalls = Closed(drawing.InteriorWalls);
      ExteriorWalls = Closed(drawing.ExteriorWalls);
      Glass = Closed(drawing.Glass);
      WindowFrames = Closed(drawing.WindowFrames);
      Doors = drawing.Doors.Select(door => Tuple.Create((GeometryBase)conversion.ToCurve(door, false), door)).ToList();
      FurniturePolygons = drawing.FurniturePolygons
        .Select(furniture => Tuple.Create((GeometryBase)conversion.ToCurve(furniture.Polygon, true), furniture)).ToList();
      FurniturePoints = drawing.FurniturePoints
        .Select(furniture => Tuple.Create(conversion.ToPoint3d(furniture.BasePoint.ToIntPoint()), furniture.Name, furniture.Identifier, Placement(furniture)))
        .ToList();
      var rooms = InternalRoomGeometry.GetInternalRooms(plan).Select(ToRhinoRoom).ToArray();
      RhinoPlanMeta = new RhinoPlanMeta(rooms, plan.Meta.FitScore);
    }

    public IEnumerable<Tuple<Curve, PFPolygon>> InteriorWalls { get; }
    public IEnumerable<Tuple<Curve, PFPolygon>> ExteriorWalls { get; }
    public IEnumerable<Tuple<Curve, PFPolygon>> Glass { get; }
    public IEnumerable<Tuple<Curve, PFPolygon>> WindowFrames { get; }
    public IEnumerable<Tuple<GeometryBase, PFPolyline>> Doors { get; }
    public IEnumerable<Tuple<GeometryBase, FurniturePolygon>> FurniturePolygons { get; }

    /// <summary>Placement point, type, block identifier and the transform that places its block.</summary>
    public IEnumerable<Tuple<Point3d, FurnitureType, BlockIdentifier, Transform>> FurniturePoints { get; }

    public RhinoPlanMeta RhinoPlanMeta { get; }

    /// <summary>The outlines of point-based furniture; doors are drawn apart, so they are left out.</summary>
    public IEnumerable<GeometryBase> FurniturePolylines(List<FurnitureObject> furniture)
    {
      return furniture
        .Where(item => !Dorvomex.Settings.Furniture.doors.Contains(item.Name))
        .SelectMany(item => item.Polylines)
        .Select(polyline => (GeometryBase)conversion.ToCurve(polyline, false))
        .ToList();
    }

    List<Tuple<Curve, PFPolygon>> Closed(IEnumerable<PFPolygon> polygons)
    {
      return (polygons ?? Enumerable.Empty<PFPolygon>()).Select(polygon => Tuple.Create(conversion.ToCurve(polygon, true), polygon)).ToList();
    }

    /// <summary>
    /// Library furniture is drawn around (0, 0), then mirrored in x, turned by Rotation (radians)
    /// and moved so that (0, 0) lands on BasePoint; the block is placed the same way.
    /// </summary>
    Transform Placement(FurnitureObject furniture)
    {
      var mirror = furniture.Mirror ? Transform.Mirror(Point3d.Origin, Vector3d.XAxis) : Transform.Identity;
      var move = Transform.Translation(conversion.ToPoint3d(furniture.BasePoint.ToIntPoint()) - Point3d.Origin);
      return move * Transform.Rotation(furniture.Rotation, Point3d.Origin) * mirror;
    }

    RhinoRoom ToRhinoRoom(InternalRoom room)
    {
      return new RhinoRoom(
        conversion.ToPoint3d(room.Boundary.WeightedCentroid()),
        conversion.ToArea(Math.Abs(room.Boundary.Area())),
        conversion.ToCurve(room.Boundary, true),
        room.HasInternalBoundary ? conversion.ToCurve(room.InternalBoundary, true) : null,
        room.RoomFunction);
    }
  }

  /// <summary>The rooms of a converted plan and the plan's fit score.</summary>
  public class RhinoPlanMeta
  {
    public RhinoPlanMeta(RhinoRoom[] rooms, double score)
    {
      Rooms = rooms;
      Score = score;
    }

    public RhinoRoom[] Rooms { get; }

    public double Score { get; }
  }
}
