/*
 * Summarises which parts of a plan's bounding box face a facade, in four directions. The
 * constructor computes the bounding box first, then the open facade spans per direction, then the
 * wall spans as their complement. Last, it builds a 16-bit pattern from those spans, and this
 * order is required because each step reads the previous results.
 */
using System;
using Utils;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using ClipperLib;
using Geometry;

namespace Dorvomex.PlanLibrary;

public class FacadeOrientation
{
    /// <summary>
    /// The domains of the plan with respect to the x-dimensions in the direction of its facades. One for each direction.
    /// </summary>
    public List<Domain>[] OpenDomains { get; set; }

    /// <summary>
    /// The domains of the plan, the walls, with respect to the x-dimensions in the direction of its non-filled locations. One for each direction.
    /// </summary>
    public List<Domain>[] ClosedDomains { get; set; }
    private PFBoundingBox BoundingBox { get; }
    public ushort FacadePattern { get; set; }

    public FacadeOrientation(PFPolygon polygon, IEnumerable<PFPoly> facades)
    {
        BoundingBox = polygon.MakeBoundingBox();
        OpenDomains = ComputeFacadeDomains(facades, polygon);
        ClosedDomains = ComputeWallDomains();
        FacadePattern = GetFacadePattern();
    }

    private ushort GetFacadePattern()
    {
        // Side i of the box is paired with OpenDomains[i]; even sides are measured along X and odd
        // sides along Y.
        var facadeLines = BoundingBox.ToPolygon().ExplodeToLines();
        var patterns = new bool[16];
        for (int i = 0; i < 4; i++)
        {
            var facadeLine = facadeLines[i];
            var facadeDomainParts = (i % 2 == 0 ? facadeLine.XDomain() : facadeLine.YDomain()).Split(4);
            if (i >= 2)
                Array.Reverse(facadeDomainParts);

            for (int j = 0; j < 4; j++)
            {
                // A quarter sets bit i*4+j when open facade covers at least half of it. For
                // example, a quarter of 2500 with 1300 of facade overlap qualifies, because 1300 ≥
                // 1250.
                if (facadeDomainParts[j].Intersection(OpenDomains[i]).Sum(intersection => intersection.Range()) >= facadeDomainParts[j].Range() * 0.5)
                    patterns[i * 4 + j] = true;
            }
        }
        return Common.ToUShort(patterns);
    }

    private List<Domain>[] ComputeWallDomains()
    {
        var wallDomains = new List<Domain>[4];
        for (int directionNr = 0; directionNr < OpenDomains.Length; directionNr++)
        {
            var domain = directionNr % 2 == 0 ? BoundingBox.X : BoundingBox.Y;
            // Any part of the box's span along this axis that no facade covers counts as wall.
            wallDomains[directionNr] = domain.Subtract(OpenDomains[directionNr]);
        }

        return wallDomains;
    }

    private List<Domain>[] ComputeFacadeDomains(IEnumerable<PFPoly> facades, PFPolygon originalPolygon)
    {
        // The polygon is copied before it is made counter-clockwise, so the caller's polygon keeps
        // its orientation.
        var polygon = originalPolygon.DeepCopy();
        polygon.MakeCCW();

        List<Domain>[] detected = Enumerable.Range(0, 4).Select(i => new List<Domain>()).ToArray();
        foreach (var facade in facades)
        {
            var segments = facade.ExplodeToLines();
            foreach (var segment in segments)
            {
                // Each segment is aligned with the polygon before its direction is read, and then
                // it is sorted into buckets: 0 for +X, 2 for −X, 1 for +Y and 3 for −Y. A diagonal
                // segment adds to both an X bucket and a Y bucket.
                segment.AlignWithPolygon(polygon);
                var xDomain = segment.XDomain();
                if (xDomain.Range() > 0)
                {
                    if (segment.End().X > segment.Start().X)
                        detected[0].SafeAdd(xDomain);
                    else
                        detected[2].SafeAdd(xDomain);
                }

                var yDomain = segment.YDomain();
                if (yDomain.Range() > 0)
                {
                    if (segment.End().Y > segment.Start().Y)
                        detected[1].SafeAdd(yDomain);
                    else
                        detected[3].SafeAdd(yDomain);
                }
            }
        }

        for (int i = 0; i < detected.Length; i++)
            detected[i] = MultiDomain.UnionDomains(detected[i]).ToList();

        return detected;
    }
}
