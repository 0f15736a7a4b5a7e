/*
 * Finds a large axis-aligned rectangle inside a polygon with holes. It first turns the geometry so
 * that the angle from MainRotation lines up with the axes, then builds a grid from the distinct X
 * and Y coordinates of all vertices. A grid cell is blocked when a sloped edge passes through it
 * with real length, or when its centre lies outside the geometry. The free cells are grouped into
 * vertical runs per column, and each run is widened to the right. The largest block found is
 * turned back by the same angle.
 */
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace Geometry.Float
{
    public class LargestRectangleInPolygonWithHolesCellGrid
    {
        private const double Epsilon = 1e-05;

        public Polygon2DWithHoles Geometry { get; set; }

        private List<double> XValuesGrid { get; set; }

        private List<double> YValuesGrid { get; set; }

        public Polygon2D LargestRectanglePolygon { get; set; }

        public LargestRectangleInPolygonWithHolesCellGrid(Polygon2DWithHoles geometry)
        {
            Geometry = geometry;
        }

        /// <summary>
        /// The geometry is rotated in place, so the finally block turns it back even when the
        /// search throws. The result stays null when no free cell exists.
        /// </summary>
        public void LargestRectangle()
        {
            var rotation = Geometry.Polygon.MainRotation();
            Geometry.Rotate(-rotation);

            try
            {
                LargestRectanglePolygon = LargestRectangleInAlignedGeometry();
                LargestRectanglePolygon?.Rotate(rotation);
            }
            finally
            {
                Geometry.Rotate(rotation);
            }
        }

        private Polygon2D LargestRectangleInAlignedGeometry()
        {
            GetUniqueGrid();

            // Cell (x, y) spans XValuesGrid[x]..XValuesGrid[x + 1] and
            // YValuesGrid[y]..YValuesGrid[y + 1], so each axis has one cell fewer than it has grid
            // values. In this array, true first means blocked.
            var cells = new bool[XValuesGrid.Count - 1, YValuesGrid.Count - 1];

            var nonAxisAlignedLines = NonAxisAlignedLines();

            var allLines = Geometry.AllLines();

            // Every vertex coordinate is a grid value, so axis-aligned edges lie on grid lines and
            // never cut a cell's interior. Only sloped edges need a clip test.
            foreach (var line in nonAxisAlignedLines)
            {
                var xDomain = line.XDomain();
                var yDomain = line.YDomain();

                // The segment's bounding-box ends are vertex coordinates, so they map to grid
                // indices. The loops then visit only the cells inside that box, from xStart up to
                // xEnd - 1.
                int xStart = Common.IndexNearest(XValuesGrid, xDomain.Min);
                int xEnd = Common.IndexNearest(XValuesGrid, xDomain.Max);
                int yStart = Common.IndexNearest(YValuesGrid, yDomain.Min);
                int yEnd = Common.IndexNearest(YValuesGrid, yDomain.Max);

                for (int x = xStart; x < xEnd; ++x)
                {
                    for (int y = yStart; y < yEnd; ++y)
                    {
                        Polygon2D cell = GeoFloat.AxisAlignedRectangleFromCornerPoints(
                            new Point2D(XValuesGrid[x], YValuesGrid[y]),
                            new Point2D(XValuesGrid[x + 1], YValuesGrid[y + 1])
                        );

                        // Every edge is tested, not just the current sloped one, and a cell is
                        // blocked only if the clipped pieces add up to more than Epsilon in
                        // length. Contact at a single point adds no length and does not block the
                        // cell.
                        bool touching = allLines.Any(l => cell.ClipIntersection(l).Sum(lines => lines.Length()) > Epsilon);

                        if (touching)
                        {
                            cells[x, y] = true;
                        }
                    }
                }
            }

            //add polygon interior no touching
            for (int x = 0; x < XValuesGrid.Count - 1; ++x)
            {
                for (int y = 0; y < YValuesGrid.Count - 1; ++y)
                {
                    if (cells[x, y])
                        continue;

                    // A cell that no edge cuts lies wholly inside or wholly outside, so its centre
                    // decides. For example, the cell [0,2]x[0,1] is tested at (1, 0.5).
                    var cellCenter = new Point2D(
                        (XValuesGrid[x] + XValuesGrid[x + 1]) / 2,
                        (YValuesGrid[y] + YValuesGrid[y + 1]) / 2
                    );

                    if (!Geometry.Contains(cellCenter))
                    {
                        cells[x, y] = true;
                    }
                }
            }

            //Inverse to find the grid
            for (int x = 0; x < XValuesGrid.Count - 1; ++x)
            {
                for (int y = 0; y < YValuesGrid.Count - 1; ++y)
                {
                    // After this flip, true means the cell is free and may be part of the
                    // rectangle.
                    cells[x, y] = !cells[x, y];
                }
            }

            //Get lines
            var lines = new List<int[]>[cells.GetLength(0)];

            // Each column is scanned upward for maximal runs of free cells, stored as inclusive
            // [start, end] row pairs. For example, F T T F T gives [1,2] and [4,4]. A run that
            // reaches the top row is closed at the y == last check, because no later false cell
            // will close it.
            for (int x = 0; x < cells.GetLength(0); ++x)
            {
                var linesAtX = new List<int[]>();
                bool gridIsActive = false;
                int startIndex = -1;

                for (int y = 0; y < cells.GetLength(1); ++y)
                {
                    if (cells[x, y])
                    {
                        if (!gridIsActive)
                        {
                            startIndex = y;
                        }
                        gridIsActive = true;

                        if (y == cells.GetLength(1) - 1)
                        {
                            linesAtX.Add(new[] { startIndex, y });
                        }
                    }
                    else
                    {
                        if (gridIsActive)
                        {
                            linesAtX.Add(new[] { startIndex, y - 1 });
                        }
                        gridIsActive = false;
                    }
                }

                lines[x] = linesAtX;
            }

            double maxArea = 0;
            Polygon2D maxRectangle = null;

            for (int i = 0; i < lines.Length; ++i)
            {
                foreach (var pt in lines[i])
                {
                    // Each row range from GetAllDomainsEndsInclusive inside the run is tried as
                    // the rectangle's vertical extent.
                    List<List<int>> ranges = Common.GetAllDomainsEndsInclusive(pt[0], pt[1]);

                    foreach (var range in ranges)
                    {

                        // The block grows one column at a time while every row index of the range
                        // is free in column j. It stops at the first column that fails, so the
                        // columns stay contiguous, and nextX ends as the last column taken.
                        int nextX = i;
                        for (int j = i + 1; j < lines.Length; ++j)
                        {
                            bool allXpresent = range.All(index => cells[j, index]);

                            if (!allXpresent)
                                break;

                            nextX = j;
                        }

                        // Cell indices become coordinates: the lower-left corner comes from the
                        // first column and row, the upper-right from the index + 1 edges. For
                        // example, i = 0, nextX = 2 and range 1..3 give (X[0], Y[1]) to (X[3],
                        // Y[4]).
                        var pt1 = new Point2D(XValuesGrid[i], YValuesGrid[range.First()]);
                        var pt2 = new Point2D(XValuesGrid[nextX + 1], YValuesGrid[range.Last() + 1]);

                        double area = RectangleArea(pt1, pt2);
                        // The strict comparison keeps the first of equal-area rectangles. Since
                        // maxArea starts at 0, a zero-area block is never chosen.
                        if (area > maxArea)
                        {
                            maxArea = area;

                            maxRectangle = GeoFloat.AxisAlignedRectangleFromCornerPoints(
                                pt1,
                                pt2
                            );
                        }
                    }
                }
            }

            return maxRectangle;
        }

        private double RectangleArea(Point2D a, Point2D b)
        {
            // The result is positive for the corners built above, because the grid lists are
            // sorted ascending and pt2 uses higher indices.
            double dWidth = b.X - a.X;
            double dHeight = b.Y - a.Y;
            return dWidth * dHeight;
        }

        private IEnumerable<Line2D> NonAxisAlignedLines()
        {
            return Geometry.AllLines().Where(l => !l.AxisAligned(Epsilon));
        }

        private void GetUniqueGrid()
        {
            var points = new List<Point2D>();
            points.AddRange(Geometry.Polygon.Points.Select(p => p.DeepCopy()));
            points.AddRange(Geometry.Holes.SelectMany(h => h.Points.Select(p => p.DeepCopy())));

            // Values closer than Epsilon collapse into one by way of DistinctWithEpsilon. Sorting
            // ascending makes index order match coordinate order, which the cell spans and the
            // corner lookups rely on.
            XValuesGrid = Common.DistinctWithEpsilon(points.Select(p => p.X), Epsilon).OrderBy(x => x).ToList();
            YValuesGrid = Common.DistinctWithEpsilon(points.Select(p => p.Y), Epsilon).OrderBy(y => y).ToList();
        }
    }
}
