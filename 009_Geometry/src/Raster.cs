/*
 * Maps polygons in integer coordinates onto a grid of cells and writes a value into one z-layer of
 * a Matrix for each covered cell. A cell counts as covered when its sample point, the scaled grid
 * position shifted by the fixed offset, lies inside the polygon. Yielded indices are shifted by
 * padding. FromGridCoordinates goes the other way, from a padded index back to a scaled
 * coordinate.
 */
using ClipperLib;
using Utils;

namespace Geometry;

public static class Raster

{
    private const int offset = 11;

    public static void Fill2D(this Matrix matrix, int gridSize, int padding, PFPolygon polygon, int z, double value)
    {
        var coordinates = GetCoordinatesInPolygon(gridSize, padding, polygon).ToList();
        foreach (var coordinate in coordinates)
        {
            matrix.Values[matrix.ToIndex(coordinate.Item1, coordinate.Item2, z)] = value;
        }
    }


    public static void Fill2DPoint(this Matrix matrix, int gridSize, int padding, IntPoint point, int z, double value)
    {
        // gridSize / 2 is integer division, so gridSize 5 gives a half-size of 2.
        matrix.Fill2D(gridSize, padding, Geo.RectangleFromCenter(point, gridSize / 2), z, value);
    }


    public static IEnumerable<Tuple<int, int>> GetCoordinatesInPolygon(int gridSize, int padding, PFPolygon polygon)
    {
        var boundingBox = polygon.MakeBoundingBox();
        // The bounding box is widened to whole cells: with gridSize 10 and X from 25 to 47, gridX
        // runs from 2 to 5 inclusive.
        var xStart = (int)Math.Floor((double)boundingBox.X.Va / gridSize);
        var xEnd = (int)Math.Ceiling((double)boundingBox.X.Vb / gridSize);
        var yStart = (int)Math.Floor((double)boundingBox.Y.Va / gridSize);
        var yEnd = (int)Math.Ceiling((double)boundingBox.Y.Vb / gridSize);
        for (var gridX = xStart; gridX <= xEnd; gridX++)
        {
            for (var gridY = yStart; gridY <= yEnd; gridY++)
            {
                // For gridX 4 and gridSize 10 the sample X is 29; with padding 1 the yielded index
                // is 5.
                var coordinatePoint = new IntPoint(gridX * gridSize - offset, gridY * gridSize - offset);
                if (polygon.Contains(coordinatePoint))
                {
                    yield return Tuple.Create(gridX + padding, gridY + padding);
                }
            }
        }
    }


    public static IEnumerable<Tuple<int, int>> GetCoordinatesInPolygon(int gridSize, int padding,
        IEnumerable<PFPolygon> polygons)
    {
        foreach (var polygon in polygons)
        {
            foreach (var coordinate in GetCoordinatesInPolygon(gridSize, padding, polygon))
            {
                yield return coordinate;
            }
        }
    }


    public static IntPoint FromGridCoordinates(long x, long y, int padding, int gridSize)
    {
        // Removes the padding and scales by gridSize without re-applying the sample offset: index
        // 5 with padding 1 and gridSize 10 gives 40.
        x -= padding;
        y -= padding;
        x *= gridSize;
        y *= gridSize;
        return new IntPoint(x, y);
    }

    // matrix stuff
    public static void Fill2D(this Matrix matrix, int gridSize, int padding, IEnumerable<PFPolygon> polygons, int z,
        double value)
    {
        foreach (var polygon in polygons)
        {
            matrix.Fill2D(gridSize, padding, polygon, z, value);
        }
    }
}
