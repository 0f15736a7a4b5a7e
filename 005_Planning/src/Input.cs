using System.Collections.Generic;
using System.Linq;
using ClipperLib;
using Geometry;
using Geometry.Float;
using Utils;
using Dorvomex.PlanLibrary;

namespace Planning
{
    /// <summary>
    /// The input of FindPlans turned onto the axes. Library plans are fitted in this rotated frame
    /// and the results are turned back by -Rotation about the origin.
    /// </summary>
    public class Input
    {
        public Filters.PlanFilter Filter { get; }

        /// <summary>
        /// The turn (radians, about Geo.origin, within a quarter turn either way) that brings the
        /// main direction of the input boundary onto the x axis.
        /// </summary>
        public double Rotation { get; }
        public RotatedInputGeometry RotatedInputGeometry { get; }
        public InputStats Stats { get; }

        /// <summary>
        /// The rotated entrance lines, shortened by half a door at each end so an entrance placed on
        /// them keeps its door clear of the line ends. A line not longer than a door becomes its
        /// midpoint.
        /// </summary>
        public IEnumerable<PFLine> ShortenedEntranceLines { get; }

        public Input(Filters.PlanFilter filter, PFPolygon inputBoundary, IEnumerable<PFPoint> entrancePoints, IEnumerable<PFLine> entranceLines, IEnumerable<PFPoly> facades, Polygon2D boundary)
        {
            Filter = filter;

            // The float boundary gives the main edge direction; turns of whole quarters are left to
            // the plan variations, so only the rest is applied.
            var rotation = Rectilinear.WrapToQuarterTurn(-boundary.MainRotation());
            Rotation = Common.AlmostEqualsZero(rotation) ? 0.0 : rotation;

            // Copies, so the caller's geometry is left as given.
            var rotatedBoundary = inputBoundary.DeepCopy();
            var rotatedFacades = facades.Select(f => f.DeepCopyPFPoly()).ToList();
            var rotatedEntrancePoints = entrancePoints.Select(p => p.DeepCopy()).ToList();
            var rotatedEntranceLines = entranceLines.Select(l => l.DeepCopy()).ToList();
            if (Rotation != 0.0)
            {
                rotatedBoundary.Rotate(Geo.origin, Rotation);
                // Rotating rounds every point to whole units. An outline that is orthogonal within
                // the rectilinear tolerance is snapped back onto the axes; any other outline is
                // left as it is, so validation still refuses it.
                if (Rectilinear.IsAlignedAfterRotation(Rectilinear.SegmentVectors(inputBoundary.Points, true), Rotation))
                {
                    rotatedBoundary.Points = Rectilinear.SnapToAxes(rotatedBoundary.Points, true);
                    rotatedBoundary.RemoveDuplicateVertices();
                }

                // Facades and entrances are put back onto the snapped outline.
                foreach (var facade in rotatedFacades)
                {
                    facade.Rotate(Geo.origin, Rotation);
                    facade.RoughProjectionPolygon(rotatedBoundary);
                }
                foreach (var entrancePoint in rotatedEntrancePoints)
                {
                    entrancePoint.Rotate(Geo.origin, Rotation);
                    entrancePoint.RoughProjectionPolygon(rotatedBoundary);
                }
                foreach (var entranceLine in rotatedEntranceLines)
                {
                    entranceLine.Rotate(Geo.origin, Rotation);
                    entranceLine.RoughProjectionPolygon(rotatedBoundary);
                }
            }
            rotatedBoundary.MakeCCW();

            RotatedInputGeometry = new RotatedInputGeometry(rotatedBoundary, rotatedFacades, rotatedEntrancePoints);
            Stats = new InputStats(rotatedBoundary, rotatedFacades);
            ShortenedEntranceLines = rotatedEntranceLines.Select(Shorten).ToList();

            var settings = Dorvomex.Settings.CustomSettingsPresenter.CustomSettings;
            Filter.SpatialFilter = new Filters.SpatialFilter(rotatedBoundary, settings.MinimalScalingFit, settings.MaximalScalingFit);
        }

        static PFLine Shorten(PFLine line)
        {
            long halfDoor = Dorvomex.Settings.Furniture.doorWidth / 2;
            if (line.Length() <= 2 * halfDoor)
            {
                var middle = line.PointOnRelativeLength(0.5);
                return new PFLine(middle, middle);
            }

            var shortened = line.DeepCopy();
            shortened.Extend(-halfDoor, -halfDoor);
            return shortened;
        }
    }

    /// <summary>
    /// The input geometry in the rotated frame: boundary (counter-clockwise), facades and entrance
    /// points.
    /// </summary>
    public class RotatedInputGeometry
    {
        public PFPolygon Boundary { get; }
        public IEnumerable<PFPoly> Facades { get; }
        public IEnumerable<PFPoint> EntrancePoints { get; }

        public RotatedInputGeometry(PFPolygon boundary, IEnumerable<PFPoly> facades, IEnumerable<PFPoint> entrancePoints)
        {
            Boundary = boundary;
            Facades = facades;
            EntrancePoints = entrancePoints;
        }
    }

    /// <summary>
    /// Measures of the rotated input that every library plan variation is compared with.
    /// </summary>
    public class InputStats
    {
        /// <summary>
        /// The corners of BbInput in PFBoundingBox.Corners order, so snapping point i is matched
        /// with corner i of a library plan's box.
        /// </summary>
        public IList<IntPoint> SnappingPoints { get; }
        public PFBoundingBox BbInput { get; }
        public FacadeOrientation FacadeOrientation { get; }

        public InputStats(PFPolygon boundary, IEnumerable<PFPoly> facades)
        {
            BbInput = boundary.MakeBoundingBox();
            SnappingPoints = BbInput.Corners().ToList();
            FacadeOrientation = new FacadeOrientation(boundary, facades);
        }
    }
}
