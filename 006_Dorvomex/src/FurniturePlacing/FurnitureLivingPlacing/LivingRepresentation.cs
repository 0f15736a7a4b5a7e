/*
 * Builds the usable living-room outline for furniture placement. GenerateBase merges the non-room
 * walls into the room boundary and makes sure the room has an Estimator. The first constructor
 * then removes hallway-like strips by cutting the outline along short connectors. The second
 * constructor instead splits the room along the given dividers and keeps the largest piece. Both
 * results are stored in BoundaryWithoutHallwayWithNonRoomWalls, and the openings onto cut-off
 * parts are stored in VirtualEntrances.
 */
using System.Collections.Generic;
using System.Linq;
using ClipperLib;
using Geometry;
using Utils;
using Dorvomex.DrawingPlan;
using Dorvomex.Entities;
using Dorvomex.Settings;

namespace Dorvomex.FurniturePlacing.FurnitureLivingPlacing
{
    public class LivingRepresentation
    {
        /// <summary>
        /// Room outline with the non-room walls merged in; set by GenerateBase in both constructors
        /// and used as the starting curve for hallway removal.
        /// </summary>
        public PFPolygon BoundaryWithNonRoomWalls { get; set; }
        /// <summary>
        /// Openings where the kept living area meets cut-off parts; PlaceDining turns each one into
        /// a cutter strip.
        /// </summary>
        public List<PFLine> VirtualEntrances { get; set; } = new List<PFLine>();

        /// <summary>
        /// The living area used for furniture: the largest part left after hallway strips or room
        /// dividers are removed, simplified.
        /// </summary>
        public PFPolygon BoundaryWithoutHallwayWithNonRoomWalls { get; set; }

        public LivingRepresentation(Plan plan, int livingIndex)
        {
            // GenerateBase must run first, because it creates the Estimator whose MaxHallwayWidth
            // is read next.
            GenerateBase(plan, livingIndex);
            var doors = plan.DoorPointsOnRoom(livingIndex);
            BoundaryWithoutHallwayWithNonRoomWalls = MakeBoundaryWithoutHallway(plan.Rooms[livingIndex].FurnitureDesigner.Estimator.MaxHallwayWidth, BoundaryWithNonRoomWalls, doors, plan.Rooms[livingIndex]);
            BoundaryWithoutHallwayWithNonRoomWalls.Simplify();
        }

        public LivingRepresentation(Plan plan, int livingIndex, PFPolyline[] roomDividers)
        {
            GenerateBase(plan, livingIndex);
            var allWalls = new List<PFLine>();
            allWalls.AddRange(plan.Rooms[livingIndex].NonRoomWall);
            allWalls.AddRange(roomDividers.SelectMany(d => d.ExplodeToLines()));
            // Splits the room boundary along the non-room walls and every divider segment, then
            // keeps the part with the largest area; the smaller pieces are dropped.
            var splittedPolygon = plan.Rooms[livingIndex].Boundary.Split(allWalls).OrderBy(p => p.Area()).Last();
            // Only non-room walls whose centroid lies inside the kept part, and not on its edge,
            // are merged back in.
            var newNonRoomWalls = plan.Rooms[livingIndex].NonRoomWall.Where(l => splittedPolygon.Contains(l.Centroid()) && !splittedPolygon.Touches(l.Centroid())).ToList();
            BoundaryWithoutHallwayWithNonRoomWalls = Geo.IntegrateNonRoomWalls(newNonRoomWalls, splittedPolygon);
            BoundaryWithoutHallwayWithNonRoomWalls.Simplify();
            // Every divider segment becomes a virtual entrance, with none of the LaysOn filtering
            // used on the hallway path.
            VirtualEntrances = roomDividers.SelectMany(d => d.ExplodeToLines()).ToList();
        }

        private void GenerateBase(Plan plan, int livingIndex)
        {
            // Simplifies the plan's room boundary in place, so later users of that room see the
            // simplified outline.
            plan.Rooms[livingIndex].Boundary.Simplify();
            BoundaryWithNonRoomWalls = Geo.IntegrateNonRoomWalls(plan.Rooms[livingIndex].NonRoomWall, plan.Rooms[livingIndex].Boundary);
            if (plan.Rooms[livingIndex].FurnitureDesigner.Estimator == null)
            {
                plan.Rooms[livingIndex].FurnitureDesigner.Estimator = new Estimator(plan);
            }
        }

        /// <summary>
        /// Try to find a hallway by slicing the room in 2 along connectors narrower than the maximum hallway width,
        /// keeping the larger part as long as the cut-off part holds no door and not too much facade.
        /// </summary>
        private PFPolygon MakeBoundaryWithoutHallway(int maxHallwayWidth, PFPolygon startCurve, IEnumerable<IntPoint> doors, Room room)
        {
            // Cleared because GetVirtualEntrances only appends.
            VirtualEntrances.Clear();
            var curve = startCurve;

            var newSegments = new List<PFPolygon>();
            var maxRepetition = 4; // always substract hallway from the largest curve, some thin areas(stranger's home entrance) might need to be substract
            var repetition = 0;
            var touchedCurveBoundary = true;
            var connectors = new List<PFLine>();
            // Each pass cuts off at most one strip. Passes stop when the curve has four points or
            // fewer, when a pass accepts no cut, or after four passes.
            while (curve.Points.Length > 4 && touchedCurveBoundary && repetition < maxRepetition)
            {
                touchedCurveBoundary = false;
                var segments = curve.ExplodeToLines();
                var maxArea = 0.0;
                for (var i = 0; i < segments.Length; i++)
                {
                    var startPoint = segments[i].Start();

                    // j is the half-width of the window of segments skipped around segment i; for
                    // example, with 12 segments j runs from 2 to 5.
                    for (var j = 2; j < segments.Length / 2; j++)
                    {
                        var restCurvePoint = CPRestCurve(startPoint, segments, i, j);
                        var connectorDistance = (int)Geo.VectorLength(Geo.VectorTwoPoint(startPoint, restCurvePoint));
                        // Only connectors longer than 800 and shorter than maxHallwayWidth count
                        // as a hallway width.
                        if (connectorDistance <= 800 || connectorDistance >= maxHallwayWidth)
                        {
                            continue;
                        }
                        // The connector's midpoint must lie inside the original boundary, which
                        // rejects cuts that run outside the room past a concave corner.
                        if (!startCurve.Contains(new IntPoint((startPoint.X + restCurvePoint.X) / 2, (startPoint.Y + restCurvePoint.Y) / 2)))
                        {
                            continue;
                        }
                        var divided = curve.Divide(startPoint, restCurvePoint);
                        if (divided.Count < 2)
                        {
                            continue;
                        }
                        // The smaller of the two parts is the strip that would be cut off.
                        var strippedPart = divided[0].Area() < divided[1].Area() ? divided[0] : divided[1];
                        var strippedAreaSize = strippedPart.Area();
                        var facadeOnHallway = strippedPart.IntersectLineLevel(room.Facade);
                        var eatingTooMuchFacade = EatingTooMuchFacade(facadeOnHallway, room.Facade);

                        // A cut is kept only if all of these hold: its strip is larger than the
                        // best strip so far in this pass, CP of the strip against the door points
                        // is below 0.1, and the strip holds no more than 20% of the facade length.
                        if (!(strippedAreaSize > maxArea) || !(strippedPart.CP(doors) < 0.1) || eatingTooMuchFacade)
                        {
                            continue;
                        }
                        touchedCurveBoundary = true;
                        maxArea = strippedAreaSize;
                        newSegments = divided;
                        // Every accepted cut is recorded, including ones later beaten by a larger
                        // strip; GetVirtualEntrances keeps only those lying on the final curve.
                        connectors.Add(new PFLine(startPoint, restCurvePoint));
                    }
                }
                if (touchedCurveBoundary)
                {
                    // The larger part becomes the curve for the next pass, and the strip is
                    // discarded.
                    curve = newSegments[0].Area() > newSegments[1].Area() ? newSegments[0] : newSegments[1];
                    curve.Simplify();
                }
                repetition++;
            }
            GetVirtualEntrances(connectors, curve);
            return curve;
        }

        private bool EatingTooMuchFacade(List<PFPolyline> facadeOnHallway, List<PFPolyline> facade)
        {
            var sumLengthFacadeOnHallway = Geo.SumLengthMultiPoints(facadeOnHallway.ToArray());
            var sumLength = Geo.SumLengthMultiPoints(facade);
            // For example, 2 of 12 facade length units on the strip gives about 0.17 and is
            // allowed, while 3 of 12 gives 0.25 and blocks the cut.
            return (sumLengthFacadeOnHallway / sumLength) > 0.2;
        }

        private void GetVirtualEntrances(List<PFLine> connectors, PFPolygon initialBoundary)
        {

            foreach (var connector in connectors)
            {
                if (connector.LaysOn(initialBoundary))
                {
                    VirtualEntrances.Add(connector);
                }
            }
        }

        /// <summary>
        /// Returns what Geo.CPLines gives for searchPoint over every segment outside the window
        /// around i chosen by GetSearchIndexes.
        /// </summary>
        private IntPoint CPRestCurve(IntPoint searchPoint, PFLine[] segments, int i, int buffer)
        {
            var searchIndexes = GetSearchIndexes(i, segments.Length, buffer);
            return Geo.CPLines(Common.SelectByIndexes(segments, searchIndexes), searchPoint);
        }

        private IEnumerable<int> GetSearchIndexes(int i, int count, int buffer)
        {
            var removeIndex = new HashSet<int>();
            // Removes indices i-buffer through i+buffer-1, wrapped around the closed curve; for
            // example, count 10, i 0 and buffer 2 removes 8, 9, 0 and 1, leaving 2 to 7.
            for (var k = -buffer; k < buffer; k++)
            {
                removeIndex.Add((i + k + count) % count);
            }
            return Enumerable.Range(0, count).Except(removeIndex);
        }
    }
}
