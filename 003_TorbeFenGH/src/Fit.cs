/*
 * Turns per-branch Grasshopper input trees and planning results into GHPlan outputs. For each
 * boundary branch, ValidateInput checks the boundary, entrances and facades. Branches that pass
 * and have a result get their plans converted from cm by MakeRhinoPlans. RhinoPlanToGHPlan then
 * gathers each plan's geometry layers, and RoomsWithFurniture hands each furniture block instance
 * to the room whose curve contains its placement point. The returned array lines up index for
 * index with the boundary branches.
 */
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using RhinoUtils;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvomex;
using Dorvomex.DrawingPlan;

namespace TorbeFenGH
{
  static class Fit
  {
    /// <summary>
    /// The results array must be indexed like the boundary tree's branches and hold at least
    /// PathCount entries, since results[boundaryBranchIdx] is read for every valid branch.
    /// </summary>
    static internal Tuple<List<GHPlan>, string>[] FitPlansBatch(
      GH_Structure<GH_Curve> boundaryCurveTreeGH,
      GH_Structure<IGH_GeometricGoo> entranceTreeGH,
      GH_Structure<GH_Curve> facadeTreeGH,
      Rhino.UnitSystem unitSystem,
      Planning.Result[] results)
    {
      // A slot stays null when its branch fails validation or has no result, so callers must
      // expect null entries.
      var planTuples = new Tuple<List<GHPlan>, string>[boundaryCurveTreeGH.PathCount];
      for (int boundaryBranchIdx = 0; boundaryBranchIdx < boundaryCurveTreeGH.PathCount; boundaryBranchIdx++)
      {
        var inputGeometryAndValidationFeedback = ValidateInput(
          boundaryCurveTreeGH,
          boundaryBranchIdx,
          entranceTreeGH,
          facadeTreeGH);
        // Item2.Item1 is the validity flag; the failure message in Item2.Item2 is not passed on
        // from here.
        if (inputGeometryAndValidationFeedback.Item2.Item1)
        {
          // Convert units to cm, which is what the AI model uses
          var conversion = new Conversion(unitSystem, inputGeometryAndValidationFeedback.Item1.Boundary);
          var outerPath = boundaryCurveTreeGH.Paths[boundaryBranchIdx];
          var result = results[boundaryBranchIdx];
          if (result != null)
          {
            var rhinoPlans = MakeRhinoPlans(result.Plans, conversion);
            var planList = new List<GHPlan>();
            for (int planIdx = 0; planIdx < rhinoPlans.Count; planIdx++)
            {
              // Each plan gets its own sub-path under its boundary branch, e.g. branch {0;2} with
              // plan index 1 becomes {0;2;1}.
              var path = outerPath.AppendElement(planIdx);
              var plan = RhinoPlanToGHPlan(rhinoPlans[planIdx], path);
              planList.Add(plan);
            }
            // Pairs the converted plans with the planner's feedback text for the same branch.
            planTuples[boundaryBranchIdx] = Tuple.Create(planList, results[boundaryBranchIdx].Feedback);
          }
        }
      }

      return planTuples;
    }

    /// <summary>
    /// Converts paths taken from the PFModel API (which are in cm) to the
    /// correct units of the Rhino document
    /// </summary>
    static List<Tuple<RhinoPlan2DGH, Drawing>> MakeRhinoPlans(List<Dorvomex.Entities.Plan> plans, Conversion c)
    {
      var rhinoPlans = new List<Tuple<RhinoPlan2DGH, Drawing>>();
      foreach (var plan in plans)
      {
        var rhinoPlan = new RhinoPlan2DGH(plan, plan.Drawing, c);
        // The Drawing is kept next to the converted plan because RhinoPlanToGHPlan reads its
        // FurniturePoints to build furniture polylines.
        rhinoPlans.Add(Tuple.Create(rhinoPlan, plan.Drawing));
      }

      return rhinoPlans;
    }

    internal static Tuple<InputGeometry, Tuple<bool, string>> ValidateInput(
      GH_Structure<GH_Curve> boundaryCurveTreeGH,
      int branchIndex,
      GH_Structure<IGH_GeometricGoo> entranceTreeGH,
      GH_Structure<GH_Curve> facadeTreeGH)
    {
      // Boundary is always Tree of Curves
      var boundaryCurveTree = boundaryCurveTreeGH.get_Branch(branchIndex);
      if (boundaryCurveTree == null)
      {
        // Every failure returns an empty InputGeometry with a false flag and a message, so callers
        // only look at the geometry when the flag is true.
        return Tuple.Create(new InputGeometry(), Tuple.Create(false, "Boundary branch is null"));
      }

      if (boundaryCurveTree.Count == 0)
      {
        return Tuple.Create(new InputGeometry(), Tuple.Create(false, "No boundary"));
      }
      // there is at least one curve
      var boundaryCurve = (Rhino.Geometry.Curve)Grasshopper.Kernel.GH_Convert.ToGeometryBase(boundaryCurveTree[0]);

      // cast boundary to curve
      if (boundaryCurve == null)
      {
        return Tuple.Create(new InputGeometry(), Tuple.Create(false, "Boundary cannot be cast to curve"));
      }

      // check if the curve has an area
      var boundaryArea = AreaMassProperties.Compute(boundaryCurve);
      if (boundaryArea == null)
      {
        return Tuple.Create(new InputGeometry(), Tuple.Create(false, "Cannot compute area of curve, try a different curve which has an area, or is closer to the origin"));
      }
      // The threshold is in the curve's own units squared, so an open or degenerate curve with
      // near-zero area is rejected here.
      if (boundaryArea.Area < 0.01)
      {
        return Tuple.Create(new InputGeometry(), Tuple.Create(false, "Curve has no area, try a different curve which has an area"));
      }

      // Entrances are Tree of Geometry (Points and Curves)
      var entranceTree = entranceTreeGH.get_Branch(branchIndex);
      if (entranceTree == null)
      {
        return Tuple.Create(new InputGeometry(), Tuple.Create(false, "Entrances branch is null"));
      }

      if (entranceTree.Count == 0)
      {
        return Tuple.Create(new InputGeometry(), Tuple.Create(false, "No Entrances"));
      }

      // cast entrances to GeometryBase
      var entrances = new List<GeometryBase>();
      foreach (var entrance in entranceTree)
      {
        // Null items are skipped, so a branch holding only nulls passes the Count check above but
        // is caught by the Any check below.
        if (entrance == null) continue;
        var geomBase = Grasshopper.Kernel.GH_Convert.ToGeometryBase(entrance);

        // unknown geometry, invalid input
        if (geomBase.ObjectType != Rhino.DocObjects.ObjectType.Point && geomBase.ObjectType != Rhino.DocObjects.ObjectType.Curve)
        {
          return Tuple.Create(new InputGeometry(), Tuple.Create(false, "Entrances cannot be cast to valid geometry (curve or point)"));
        }

        entrances.Add(geomBase);
      }

      if (!entrances.Any())
      {
        return Tuple.Create(new InputGeometry(), Tuple.Create(false, "Entrances is null"));
      }

      // Facades are Tree of Curves
      var facades = new List<Rhino.Geometry.Curve>();
      // Facades are optional: an empty tree, a missing branch or items that do not convert to
      // curves all just give fewer facades, never a failure.
      if (!facadeTreeGH.IsEmpty)
      {
        var facadeTree = facadeTreeGH.get_Branch(branchIndex);

        if (facadeTree != null)
        {
          foreach (var facade in facadeTree)
          {
            var facadeCurve = (Rhino.Geometry.Curve)Grasshopper.Kernel.GH_Convert.ToGeometryBase(facade);
            if (facadeCurve != null)
            {
              facades.Add(facadeCurve);
            }
          }
        }
      }

      return Tuple.Create(new InputGeometry(boundaryCurve, entrances, facades), Tuple.Create(true, "ok"));
    }

    internal static GHPlan RhinoPlanToGHPlan(
      Tuple<RhinoPlan2DGH, Drawing> plan,
      GH_Path planPath)
    {
      // Select is lazy, so these sequences are only evaluated when the GHPlan consumer enumerates
      // them.
      var interiorWalls = plan.Item1.InteriorWalls.Select(wall => wall.Item1);
      var exteriorWalls = plan.Item1.ExteriorWalls.Select(wall => wall.Item1);

      // Doors and their placements
      var doors = new List<GeometryBase>();
      doors.AddRange(plan.Item1.Doors.Select(door => door.Item1));
      var doorBlockInstances = BlockInstancePreviewGeometry.DoorBlockInstances(plan.Item1).ToList();

      var glass = plan.Item1.Glass.Select(pane => pane.Item1);
      var windowFrames = plan.Item1.WindowFrames.Select(windowFrame => windowFrame.Item1);

      var furniture = new List<GeometryBase>();
      // Polygons
      furniture.AddRange(plan.Item1.FurniturePolygons.Select(f => f.Item1));
      // Polylines
      furniture.AddRange(plan.Item1.FurniturePolylines(plan.Item2.FurniturePoints));

      // Furniture block instances together with their placement points
      var furniturePlacements = BlockInstancePreviewGeometry
        .FurnitureBlockInstancePlacements(plan.Item1)
        .ToList();
      // This list keeps every furniture instance, including those whose placement lies in no room,
      // while the per-room lists below only hold contained ones.
      var furnitureBlockInstances = furniturePlacements
        .Select(placement => placement.Item2)
        .ToList();

      // Room structure. Furniture is also split per room; each room carries only
      // the instances it contains, while the global list stays on the
      // top-level FurnitureBlockInstances output.
      RhinoRoom[] rooms = RoomsWithFurniture(plan.Item1.RhinoPlanMeta.Rooms, furniturePlacements);

      return new GHPlan2D(planPath, interiorWalls, exteriorWalls, doors, doorBlockInstances, glass, windowFrames, furniture, furnitureBlockInstances, plan.Item1.RhinoPlanMeta.Score, rooms);
    }

    private static RhinoRoom[] RoomsWithFurniture(
      RhinoRoom[] rooms,
      IEnumerable<Tuple<Point3d, BlockInstance>> furnitureBlockInstancePlacements)
    {
      if (rooms == null)
        return Array.Empty<RhinoRoom>();

      // A null placement sequence is treated as empty, so every room then gets an empty furniture
      // list.
      var placements = furnitureBlockInstancePlacements?.ToList()
                       ?? new List<Tuple<Point3d, BlockInstance>>();
      // Uses the active document's absolute tolerance, falling back to RhinoMath.ZeroTolerance
      // when there is no document or its tolerance is smaller.
      double containmentTolerance = Math.Max(
        RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? RhinoMath.ZeroTolerance,
        RhinoMath.ZeroTolerance);
      // One list per room, parallel to rooms by index, so furnitureByRoom[i] belongs to rooms[i].
      var furnitureByRoom = rooms.Select(_ => new List<BlockInstance>()).ToArray();

      // Assign each placement to exactly one room: the first that contains it.
      foreach (var placement in placements)
      {
        // The break gives the placement to the first room in array order that contains it; with
        // overlapping rooms, or a point on a shared wall, the earlier room wins.
        for (int roomIndex = 0; roomIndex < rooms.Length; roomIndex++)
        {
          if (RoomContains(rooms[roomIndex], placement.Item1, containmentTolerance))
          {
            furnitureByRoom[roomIndex].Add(placement.Item2);
            break;
          }
        }
      }

      // Each room is wrapped as a GHRoom carrying its own furniture instances, keeping the input
      // room order.
      return rooms
        .Select((room, roomIndex) => (RhinoRoom)new GHRoom(room, furnitureByRoom[roomIndex]))
        .ToArray();
    }

    private static bool RoomContains(RhinoRoom room, Point3d point, double tolerance)
    {
      // Rooms with no curve never contain anything, so their furniture list stays empty.
      if (room?.Curve == null)
        return false;

      var containment = room.Curve.Contains(point, Rhino.Geometry.Plane.WorldXY, tolerance);
      // Points on the boundary within tolerance count as inside, so furniture placed on a wall
      // line is still assigned.
      return containment == Rhino.Geometry.PointContainment.Inside ||
             containment == Rhino.Geometry.PointContainment.Coincident;
    }
  }
}
