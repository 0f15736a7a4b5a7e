/*
 * Finds an axis-aligned rectangle inside an orthogonal polygon, maximising either the area or the
 * shorter side. Compute scans each horizontal edge that runs left to right and widens it to the
 * nearest walls when an end corner is not convex. For each such edge it builds a histogram from
 * the horizontal edges above that are visible from it, clipped to its x-span and ordered by x.
 * LargestRectangleHistogram tries every run of adjacent bars, and KeepBetterRectangle keeps the
 * best result that has no wall point strictly inside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClipperLib;
using Utils;

namespace Geometry
{
    /*
     * Histogram algorithm based on https://www.geeksforgeeks.org/largest-rectangle-under-histogram/
     */
    /// <summary>
    /// Construct the largest bounding box of a polygon with only ortogonal edges
    /// </summary>
    public static class LargestRectangleInPolygon
    {
        /// <summary>
        /// Replacement needs a strict improvement, so on ties the rectangle found first stays. A
        /// candidate with any of the nonRoomWallPoints strictly inside is rejected, however large
        /// it is.
        /// </summary>
        private static PFBoundingBox KeepBetterRectangle(PFBoundingBox maxRectangle, PFBoundingBox largestRectangleHistogram, List<IntPoint> nonRoomWallPoints, bool largestArea)
        {
            if (largestArea)
            {
                if (largestRectangleHistogram.Area() > maxRectangle.Area() && ! largestRectangleHistogram.ContainsExcludingBounds(nonRoomWallPoints))
                {
                    maxRectangle = largestRectangleHistogram;
                }
            }
            else 
            {
                if (largestRectangleHistogram.MinSize() > maxRectangle.MinSize() && ! largestRectangleHistogram.ContainsExcludingBounds(nonRoomWallPoints))
                {
                    maxRectangle = largestRectangleHistogram;
                }
            }
            
            return maxRectangle;
        }

        /// <summary>
        /// Tries every run of bars i..j as a rectangle from bar i's left end to bar j's right end,
        /// rising from the segment's Y by the smallest bar height in the run, so bars must be
        /// ordered by x. Example: bars [0,1] height 5, [1,3] height 2 and [3,4] height 4. Run 0..2
        /// gives 4 × 2 = 8, which beats the single bars (5, 4 and 4) and run 0..1 (3 × 2 = 6).
        /// </summary>
        private static PFBoundingBox LargestRectangleHistogram(PFLine segment, List<Tuple<Domain, long>> histogram, bool largestArea)
        {
            // The zero-sized start box means a run only wins with a positive area or side, and an
            // empty histogram returns this empty box.
            var maxBbox = new PFBoundingBox();

            for (var i = 0; i < histogram.Count; i++)
            {
                var minHeight = histogram[i].Item2 - segment.Start().Y;

                for (var j = i; j < histogram.Count; j++)
                {
                    // Heights are measured relative to the segment's Y and shrink to the lowest
                    // bar seen so far in the run.
                    minHeight = Math.Min(minHeight, histogram[j].Item2 - segment.Start().Y);

                    var candidateBbox = new PFBoundingBox(new IntPoint(histogram[i].Item1.Va, segment.Start().Y),
                        new IntPoint(histogram[j].Item1.Vb, segment.Start().Y + minHeight));

                    if (largestArea)
                    {
                        if (candidateBbox.Area() > maxBbox.Area())
                        {
                            maxBbox = candidateBbox;
                        }
                    }
                    else
                    {
                        if (candidateBbox.MinSize() > maxBbox.MinSize())
                        {
                            maxBbox = candidateBbox;
                        }
                    }
                }
            }

            return maxBbox;
        }

        private static List<Tuple<Domain, long>> GetHistoSegment(PFPolygon polygon, int segmentStartIndex, PFLine line)
        {
            var xDomain = new Domain(line.Points[0].X, line.Points[1].X);
            // Keeps only edges strictly above the segment that share part of its x-span, clipped
            // to that span.
            var overlapping = TrimDomains(FetchAllOverlappingSegments(polygon, segmentStartIndex, xDomain), xDomain);

            // Ascending Y puts the nearest edge first, which GetVisibleDomains relies on so that
            // lower edges hide higher ones.
            overlapping.Sort((x, y) => x.Item2.CompareTo(y.Item2));

            var visibleDomains = GetVisibleDomains(xDomain, overlapping);

            return visibleDomains.OrderBy(domain => domain.Item1.Va).ToList();
        }

        private static List<Tuple<Domain, long>> TrimDomains(List<Tuple<Domain, long>> toTrim, Domain trimmer)
        {
            var trimmed = new List<Tuple<Domain, long>>();

            foreach (var element in toTrim)
            {
                var intersection = element.Item1.Intersection(trimmer);
                // Edges that merely touch the span at one end clip to zero width and are dropped.
                if (intersection.Range() > 0)
                {
                    trimmed.Add(Tuple.Create(intersection, element.Item2));
                }
            }

            return trimmed;
        }

        /// <summary>
        /// Example: for span [0,10] with edges ([2,4], 5) and then ([0,10], 8), the first removes
        /// [2,4] and yields bar ([2,4], 5). The second covers what is left and yields ([0,2], 8)
        /// and ([4,10], 8). Parts of the span never covered by an edge produce no bar.
        /// </summary>
        private static List<Tuple<Domain, long>> GetVisibleDomains(Domain domainSegment, List<Tuple<Domain, long>> overlappingSegments)
        {
            var visibleSegments = new List<Tuple<Domain, long>>();

            var remainingDomains = new List<Domain> { domainSegment };

            // Iterate overlapping segments, ordered by height (y-value).
            // Subtract overlapping segment from remainingDomains.
            // If the remainingDomains list has been modified, then add the the domain that was subtracted to the visible domains list.
            foreach (var overlap in overlappingSegments)
            {
                var remaining = new List<Domain>();
                var removedDomains = new List<Tuple<Domain, long>>();

                foreach (var domain in remainingDomains)
                {
                    // The part of the overlap that is still uncovered becomes a bar at that
                    // overlap's height; portions already hidden by a nearer edge contribute
                    // nothing.
                    var changes = domain.Subtract(overlap.Item1);

                    remaining.AddRange(changes);

                    var intersection = domain.Intersection(overlap.Item1);
                    if (intersection.Range() > 0)
                    {
                        removedDomains.Add(Tuple.Create(intersection, overlap.Item2));
                    }
                }

                // Bars are recorded only when this overlap actually reduced the uncovered length.
                if (SumDomainRanges(remaining) != SumDomainRanges(remainingDomains))
                {
                    visibleSegments.AddRange(removedDomains);
                }

                remainingDomains = remaining;
            }

            // Fetch all segments that ultimately ended up as visible

            return visibleSegments;
        }

        private static long SumDomainRanges(List<Domain> domains)
        {
            if (domains.Count <= 0)
            {
                return 0;
            }

            return domains.Sum(d => d.Range());
        }

        /// <summary>
        /// Edge i is the segment itself and is skipped; each other edge runs from point i to the
        /// next point, wrapping around at the end. Touching overlaps are accepted here and removed
        /// later by TrimDomains.
        /// </summary>
        private static List<Tuple<Domain, long>> FetchAllOverlappingSegments(PFPolygon polygon, int segmentStartIndex, Domain domainSegment)
        {
            var overlappingSegments = new List<Tuple<Domain, long>>();
            var points = polygon.Points.ToList();

            for (var i = 0; i < points.Count; i++)
            {
                if (i == segmentStartIndex)
                {
                    continue;
                }

                var p2 = polygon.Points.Next(i);

                if (points[i].Y == p2.Y) // Horizontal
                {
                    var domain = new Domain(points[i].X, p2.X);

                    if (domainSegment.Overlaps(domain) && points[i].Y > points[segmentStartIndex].Y) // Points[start] is the horizontal segment that we are checking for overlaps
                    {
                        overlappingSegments.Add(Tuple.Create(domain, points[i].Y));
                    }
                }
            }

            return overlappingSegments;
        }

        /// <summary>
        /// Wall polylines are flattened into one point list, which KeepBetterRectangle tests for
        /// strict containment.
        /// </summary>
        public static PFBoundingBox Compute(PFPolygon polygon, bool largestArea, IEnumerable<PFMultiPoint> nonRoomWalls)
        {
            var nonRoomWallPoints = new List<IntPoint>();

            foreach (var wall in nonRoomWalls)
            {
                nonRoomWallPoints.AddRange(wall.Points);
            }

            var maxRectangle = new PFBoundingBox();
            for (var i = 0; i < polygon.Points.Length; i++)
            {
                var p1 = polygon.Points[i];
                var p2 = polygon.Points.Next(i);
                var line = new PFLine(p1, p2);

                // Only horizontal edges pointing towards greater X start a histogram, and every
                // rectangle grows from such an edge towards greater Y.
                if (line.Horizontal() && p1.X < p2.X)
                {
                    // With both end corners convex, the edge itself is the base; otherwise each
                    // end at a non-convex corner is moved outward along the edge's line.
                    if (polygon.ConvexCorner(i) && polygon.ConvexCorner(Common.NextIndexWrap(i, polygon.Points.Length)))
                    {
                        var largestRectangleHistogram = LargestRectangleHistogram(line, GetHistoSegment(polygon, i, line), largestArea);
                        maxRectangle = KeepBetterRectangle(maxRectangle, largestRectangleHistogram, nonRoomWallPoints, largestArea);
                    }
                    else
                    {
                        var extendedStart = p1;
                        var extendedEnd = p2;

                        // Cut the line's start and end if it is an edge of the object. It will break the possibility to generate a correct histogram otherwise.
                        if (!polygon.ConvexCorner(i))
                        {
                            // A probe segment to the left, ending at p1, is intersected with the
                            // polygon. After sorting by distance from p1, the nearest hit is
                            // skipped and the second nearest becomes the new start; with fewer
                            // than two hits the start stays at p1.
                            var segment = new PFLine(new IntPoint(p1.X - 100000, p1.Y), p1);
                            var intersections = polygon.IntersectsLine(segment).ToList();
                            intersections = Geo.SortByDistance(intersections, p1).ToList();

                            if (intersections.Count > 1)
                            {
                                extendedStart = intersections[1];
                            }
                        }

                        if (!polygon.ConvexCorner(Common.NextIndexWrap(i, polygon.Points.Length)))
                        {
                            // The same probe is mirrored to the right of p2 to find the new end.
                            var segment = new PFLine(p2, new IntPoint(p2.X + 100000, p2.Y));
                            var intersections = polygon.IntersectsLine(segment).ToList();
                            intersections = Geo.SortByDistance(intersections, p2).ToList();

                            if (intersections.Count > 1)
                            {
                                extendedEnd = intersections[1];
                            }
                        }

                        var extendedLine = new PFLine(extendedStart, extendedEnd);
                        // The extended line keeps index i, so FetchAllOverlappingSegments still
                        // skips edge i and compares against its Y.
                        var extendedLargestRectangleHistogram = LargestRectangleHistogram(extendedLine, GetHistoSegment(polygon, i, extendedLine), largestArea);

                        maxRectangle = KeepBetterRectangle(maxRectangle, extendedLargestRectangleHistogram, nonRoomWallPoints, largestArea);
                    }
                }
            }

            return maxRectangle;
        }
    }
}
