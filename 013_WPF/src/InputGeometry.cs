using Geometry;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace WPF
{
    /// <summary>
    /// Holds references to the caller's collections as given; nothing is copied, so later changes
    /// by the caller show here.
    /// </summary>
    public class InputGeometry
    {
        // Inner Boundary of Environment
        public PFPolygon boundary;

        // "Internal Walls are seperate walls that enclose the boundary of the environment"
        public List<PFPolyline> internalWalls;

        // Polylines Representing Enter/Exit Locations
        public List<PFPolyline> facades;

        // Points that represent starting points for the GA
        public IEnumerable<PFPoint> entrancePoints;

        // Lines that represent starting locations for the GA
        public IEnumerable<PFLine> entranceLines;

        public InputGeometry(PFPolygon boundary, List<PFPolyline> internalWalls, List<PFPolyline> facades, IEnumerable<PFPoint> entrancePoints, IEnumerable<PFLine> entranceLines)
        {
            this.boundary = boundary;
            this.internalWalls = internalWalls;
            this.facades = facades;
            this.entrancePoints = entrancePoints;
            this.entranceLines = entranceLines;
        }
        /// <summary>
        /// This overload leaves internalWalls null, so readers must check for null rather than an
        /// empty list.
        /// </summary>
        public InputGeometry(PFPolygon boundary, List<PFPolyline> facades, IEnumerable<PFPoint> entrancePoints, IEnumerable<PFLine> entranceLines)
        {
            this.boundary = boundary;
            this.facades = facades;
            this.entrancePoints = entrancePoints;
            this.entranceLines = entranceLines;
        }

        /// <summary>
        /// Wraps the single point in a one-item array and gives an empty, non-null array of
        /// entrance lines.
        /// </summary>
        public InputGeometry(PFPolygon boundary, List<PFPolyline> facades, PFPoint entrancePoint)
        {
            this.boundary = boundary;
            this.facades = facades;
            this.entrancePoints = new PFPoint[] { entrancePoint };
            this.entranceLines = new PFLine[0];
        }
    }
}
