/*
 * Treats the point list as an open chain: edges join only consecutive points, so n points give n-1
 * edges and no closing segment, which Length and Simplify respect. Besides copying and conversion,
 * it can stretch its two ends, flip its direction so it starts near a polygon boundary, and
 * interpolate toward another polyline. Extend, AlignWithPolygon and Simplify change this
 * instance's Points, while Morph builds new points unless param is 0 or 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace Geometry
{
    public class PFPolyline : PFPoly
    {
        public PFPolyline(IEnumerable<ClipperLib.IntPoint> points) : base(points)
        {
        }

        public void Extend(int v1, int v2)
        {
            var lines = ExplodeToLines();
            // Only the end edges move; with a single edge, First and Last are the same line, so
            // both extensions apply to it.
            lines.First().Extend(v1, 0);
            lines.Last().Extend(0, v2);

            // The lines are fresh objects, so the moved endpoints must be written back into
            // Points; interior vertices are untouched.
            Points[0] = lines.First().Points.First();
            Points[Points.Length - 1] = lines.Last().Points.Last();
        }

        public override PFLine[] ExplodeToLines()
        {
            // Needs at least one point; a single point gives an empty array.
            var result = new PFLine[Points.Length-1];
            for (int i = 0; i < Points.Length - 1; i++)
            {
                result[i] = new PFLine(Points[i], Points[i + 1]);
            }
            return result;
        }

        public override PFPoly DeepCopyPFPoly()
        {
            return this.DeepCopy();
        }

        public PFPolyline DeepCopy()
        {
            return new PFPolyline(DeepCopyPoints());
        }

        /// <summary>
        /// Reverse polyline so its start is closest to the given polygon boundary.
        /// </summary>
        public void AlignWithPolygon(PFPolygon boundary)
        {
            var bestIndex = 0;
            var shortestSum = double.MaxValue;
            var lines = ExplodeToLines();
            // Each edge is scored by the boundary distance of its start plus that of a point two
            // units along it, and the lowest score wins, the first edge on ties.
            for (var index = 0; index < lines.Length; index++)
            {
                var l = lines[index];
                var p0 = l.Start();
                var p1 = l.PointOnAbsoluteLength(2);
                var sum = 0.0;
                sum += boundary.Distance(p0);
                sum += boundary.Distance(p1);

                if (sum < shortestSum)
                {
                    shortestSum = sum;
                    bestIndex = index;
                }
            }

            var shortenLine = ExplodeToLines()[bestIndex];
            // Shortens the chosen edge to length 2, e.g. a length of 10 gives Extend(0, -8), so
            // both ends are scored close to where the edge begins.
            shortenLine.Extend(0, -(long)Math.Round(shortenLine.Length() - 2));
            var alphaDist = boundary.Evaluate(shortenLine.Start());
            var betaDist = boundary.Evaluate(shortenLine.End());

            //Reverse so start is aligned to boundary
            if (alphaDist > betaDist)
            {
                Reverse();
            }
        }

        public ClipperLib.IntPoint[] EndPoints()
        {
            return new[] {Start(), End()};
        }

        public PFPolyline Morph(PFPolyline b, double param)
        {
            // At 0 or 1 the input objects themselves are returned, not copies.
            if (Utils.Common.EqualDoubles(param, 0)) return this;
            if (Utils.Common.EqualDoubles(param, 1)) return b;

            // With equal counts each point moves by param times the vector to its partner, e.g.
            // (0,0) toward (10,20) at 0.5 gives (5,10).
            if (this.Points.Length == b.Points.Length)
            {
                var newPoints = new List<ClipperLib.IntPoint>();
                for (int i = 0; i < this.Points.Length; i++)
                {
                    var segment = Geo.ScaleVector(Geo.VectorTwoPoint(Points[i], b.Points[i]), param);
                    newPoints.Add(Geo.TranslatePoint(Points[i], segment));
                }
                return new PFPolyline(newPoints);
            }

            var covers = new int[2];
            var combinations = new List<ClipperLib.IntPoint>[2];


            // Two passes pair the points greedily; the second pass holds back the opposite list
            // whenever the two edge directions disagree.
            for (int z = 0; z < 2; z++)
            {

                var bestList = new List<ClipperLib.IntPoint>();

                int cover = 0;
                var indexA = 0;
                var indexB = 0;

                while (indexA < this.Points.Length || indexB < b.Points.Length)
                {


                    // The first points are always paired with each other.
                    if (indexA == 0 && indexB == 0)
                    {
                        var segment = Geo.ScaleVector(Geo.VectorTwoPoint(Points.First(), b.Points.First()), param);
                        bestList.Add(Geo.TranslatePoint(Points.First(), segment));
                        indexA++;
                        indexB++;
                    }
                    else if (indexA == Points.Length)
                    {
                        var segment = Geo.ScaleVector(Geo.VectorTwoPoint(Points.Last(), b.Points[indexB]), param);
                        bestList.Add(Geo.TranslatePoint(Points.Last(), segment));
                        indexB++;
                        // cover counts points paired against the other polyline's last point after
                        // that list has run out.
                        cover++;
                    }
                    else if (indexB == b.Points.Length)
                    {
                        var segment = Geo.ScaleVector(Geo.VectorTwoPoint(Points[indexA], b.Points.Last()), param);
                        bestList.Add(Geo.TranslatePoint(Points[indexA], segment));
                        indexA++;
                        cover++;
                    }
                    else
                    {
                        //find small angle between parts
                        var vvA = Geo.VectorTwoPoint(Points[indexA - 1], Points[indexA]);
                        var vvB = Geo.VectorTwoPoint(b.Points[indexB - 1], b.Points[indexB]);

                        // Directions within 0.00001 of a multiple of π count as aligned, and both
                        // current points are paired.
                        if (Math.Abs(Geo.AngleBetween(vvA, vvB) % Math.PI) < 0.00001)
                        {
                            var segment = Geo.ScaleVector(Geo.VectorTwoPoint(Points[indexA], b.Points[indexB]), param);
                            bestList.Add(Geo.TranslatePoint(Points[indexA], segment));
                        }
                        else
                        {
                            // Decrementing one index before the shared increment leaves that index
                            // unchanged, so only the other list advances this step.
                            if (indexA < Points.Length - 1)
                            {
                                var vv3 = Geo.VectorTwoPoint(Points[indexA], Points[indexA + 1]);
                                var vv4 = Geo.VectorTwoPoint(b.Points[indexB - 1], b.Points[indexB]);
                                if (Geo.AngleBetween(vv3, vv4) < 0.00001)
                                {
                                    if (z == 0)
                                        indexA--;
                                    else
                                        indexB--;

                                }
                                else
                                {
                                    if (z == 0)
                                        indexB--;
                                    else
                                        indexA--;
                                }
                            }
                            else if (indexB < b.Points.Length - 1)
                            {
                                //here we reached the end of A so we skip one side
                                var vv3 = Geo.VectorTwoPoint(b.Points[indexB], b.Points[indexB + 1]);
                                var vv4 = Geo.VectorTwoPoint(Points[indexA - 1], Points[indexA]);
                                if (Geo.AngleBetween(vv3, vv4) < 0.00001)
                                {
                                    if (z == 0)
                                        indexB--;
                                    else
                                        indexA--;

                                }
                                else
                                {
                                    if (z == 0)
                                        indexA--;
                                    else
                                        indexB--;
                                }
                            }
                            var segment = Geo.ScaleVector(Geo.VectorTwoPoint(Points[indexA], b.Points[indexB]), param);

                            bestList.Add(Geo.TranslatePoint(Points[indexA], segment));
                        }

                        indexA++;
                        indexB++;

                    }
                }

                covers[z] = cover;
                combinations[z] = bestList;

            }

            // The pass with fewer overrun pairings wins; on a tie the second pass's result is
            // used.
            if (covers[0] >= covers[1])
                return new PFPolyline(combinations[1]);
            return new PFPolyline(combinations[0]);
        }

        public override void Simplify()
        {
            var newPoints = new List<ClipperLib.IntPoint>();
            newPoints.Add(Points.First());
            // The first and last points are always kept, and only interior vertices whose angle
            // equals π are dropped.
            for (int i = 1; i < Points.Length-1; i++)
            {
                var angle = Geo.Angle(Points[i], Points.Prev(i), Points.Next(i));
                if (!Math.PI.EqualDoubles(angle))
                {
                    newPoints.Add(Points[i]);
                }
            }
            newPoints.Add(Points.Last());

            Points = newPoints.ToArray();
            RemoveDuplicateVertices();
        }

        public override double Length()
        {
            var totalDist = 0.0;
            // Sums consecutive gaps only, with no closing edge.
            for (var i = 0; i < Points.Length-1; i++)
            {
                var distance = Geo.Distance(Points[i], Points[i + 1]);
                totalDist += distance;
            }
            return totalDist;
        }

        public Geometry.Float.Polyline2D ToPolyline2D()
        {
            return new Geometry.Float.Polyline2D(Points.Select(p => p.ToPoint2D()));
        }
    }

}
