/*
 * Searches for the largest-area rectangle lying inside a polygon with holes. The whole geometry is
 * rotated by the negative of its main rotation so the search can use axis-aligned rectangles, then
 * the geometry and the result are rotated back. Candidate corners are the outline and hole
 * vertices plus the points where axis-parallel rays from selected corners hit the geometry. They
 * are grouped into columns by X, and every lower-left and upper-right pair from different columns
 * is tried. A candidate is accepted only when clipping it against the geometry keeps its full
 * area.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Utils;

namespace Geometry.Float
{
    public class LargestRectangleInPolygonWithHoles
    {
        public Polygon2DWithHoles Geometry { get; set; }
        /// <summary>
        /// Holds the deduplicated candidate corners of the last search, in the rotated frame; it is
        /// set during LargestRectangle.
        /// </summary>
        public List<Point2D> Points { get; set; }

        public LargestRectangleInPolygonWithHoles(Polygon2DWithHoles geometry)
        {
            Geometry = geometry;
        }

        public Polygon2D LargestRectangle()
        {
            var rotation = Geometry.Polygon.MainRotation();
            // Rotate changes Geometry in place; the matching rotation below turns it back once the
            // search is done.
            Geometry.Rotate(-rotation);
            var rectanglePoints = LargestRectangleInAlignedGeometry();
            Geometry.Rotate(rotation);
            // The result is null when no candidate passed validation, hence the conditional call.
            rectanglePoints?.Rotate(rotation);
            return rectanglePoints;
        }

        private Polygon2D LargestRectangleInAlignedGeometry()
        {
            var pointsOfInterest = GetPointsOfInterest();
            Points = pointsOfInterest.ToList();
            var orderedUniquePoints = OrderUniquePointsInGrid(pointsOfInterest);
            Polygon2D currentMaximum = null;
            // The last column is never a source of p1 because p4 must come from a strictly later
            // column.
            for (var i = 0; i < orderedUniquePoints.Count - 1; i++)
            {
                var column = orderedUniquePoints[i];
                // Every point of a column, the top one included, can be p1, because the height
                // comes from p4 in a later column.
                for (var j = 0; j < column.Count; j++)
                {
                    var p1 = column[j];
                    for (var k = i + 1; k < orderedUniquePoints.Count; k++)
                    {
                        var nextColumn = orderedUniquePoints[k];
                        for (var l = 0; l < nextColumn.Count; l++)
                        {
                            var p4 = nextColumn[l];
                            // p1 serves as the lower-left and p4 as the upper-right corner, so a
                            // p4 below p1 is skipped; an equal Y still gives a zero-area
                            // candidate.
                            if (p4.Y < p1.Y)
                            {
                                continue;
                            }

                            var rectangle = GeoFloat.AxisAlignedRectangleFromCornerPoints(p1, p4);
                            if (!ValidateRectangleProposal(rectangle))
                            {
                                continue;
                            }

                            if (currentMaximum == null)
                            {
                                currentMaximum = rectangle;
                            }
                            else if (rectangle.Area() > currentMaximum.Area())
                            {
                                currentMaximum = rectangle;
                            }
                        }
                    }
                }
            }

            return currentMaximum;
        }

        private bool ValidateRectangleProposal(Polygon2D rectangle)
        {
            // The rectangle counts as inside when the summed area of its intersection pieces with
            // the geometry matches its own area under AlmostEquals; any part over a hole or
            // outside the outline lowers the sum.
            return Geometry.ClipIntersection(rectangle).Sum(g => g.Area())
                .AlmostEquals(rectangle.Area());
        }

        private static List<List<Point2D>> OrderUniquePointsInGrid(IList<Point2D> uniquePoints)
        {
            // X values closer than the tolerance form one column; points are then assigned to a
            // column by AlmostEquals with its default tolerance.
            var orderedX = uniquePoints
                .Select(p => p.X)
                .DistinctWithEpsilon(GeoFloat.tolerance)
                .OrderBy(x => x);
            var result = new List<List<Point2D>>();
            foreach (var xValue in orderedX)
            {
                var orderedPoints = uniquePoints.Where(p => p.X.AlmostEquals(xValue))
                    .OrderBy(p => p.Y).ToList();
                result.Add(orderedPoints);
            }

            return result;
        }

        private IList<Point2D> GetPointsOfInterest()
        {
            var pointsOfInterest = new List<Point2D>();
            pointsOfInterest.AddRange(Geometry.Polygon.Points.Select(p => p.DeepCopy()));
            pointsOfInterest.AddRange(Geometry.Holes.SelectMany(h => h.Points.Select(p => p.DeepCopy())));

            var outline = Geometry.Polygon;
            // The outline casts rays from corners whose interior angle exceeds a right angle, the
            // holes from their remaining corners.
            CastRaysFromPolygon(pointsOfInterest, outline, false);
            for (var i = 0; i < Geometry.Holes.Count; i++)
            {
                var hole = Geometry.Holes[i];
                CastRaysFromPolygon(pointsOfInterest, hole, true);
            }

            return GeoFloat.RemoveDuplicatePoints(pointsOfInterest, GeoFloat.tolerance);
        }

        private void CastRaysFromPolygon(List<Point2D> pointsOfInterest, Polygon2D polygon, bool outwards)
        {
            var relevantAnglePointsIndices =
                Enumerable.Range(0, polygon.Points.Length).Where(i =>
                    polygon.InteriorAngleCorner(i) > Math.PI / 2 + GeoFloat.tolerance);
            if (outwards)
            {
                relevantAnglePointsIndices = Enumerable.Range(0, polygon.Points.Length)
                    .Except(relevantAnglePointsIndices);
            }

            foreach (var i in relevantAnglePointsIndices)
            {
                var nextPoint = polygon.Points.Next(i) - polygon.Points[i];
                var prevPoint = polygon.Points.Prev(i) - polygon.Points[i];
                // The arc of allowed ray directions runs from the next-edge angle to the
                // previous-edge angle for the outline; for holes the ends are swapped, selecting
                // the opposite arc between the same two edges.
                var firstVectorAngle = outwards
                    ? GeoFloat.AngleBetweenPositive(Point2D.XVector, prevPoint)
                    : GeoFloat.AngleBetweenPositive(Point2D.XVector, nextPoint);
                var secondVectorAngle = outwards
                    ? GeoFloat.AngleBetweenPositive(Point2D.XVector, nextPoint)
                    : GeoFloat.AngleBetweenPositive(Point2D.XVector, prevPoint);
                var domain = new CircularDomain(firstVectorAngle, secondVectorAngle, 2 * Math.PI);
                // Only the four axis directions 0, π/2, π and 3π/2 are tried, matching the
                // axis-aligned rectangles of the search.
                var quadrantAngles = Enumerable.Range(0, 4).Select(quadrant => quadrant * Math.PI / 2);
                foreach (var quadrantAngle in quadrantAngles)
                {
                    if (domain.Contains(quadrantAngle, false))
                    {
                        var ray = new Point2D(1, 0);
                        ray.Rotate(quadrantAngle);
                        // The line starts one unit from the vertex along the ray; every point
                        // where it meets the geometry becomes a candidate corner.
                        var line = new Line2D(polygon.Points[i] + ray, ray, 100000);
                        var hits = Geometry.Intersects(line);
                        pointsOfInterest.AddRange(hits);
                    }
                }
            }
        }
    }
}
