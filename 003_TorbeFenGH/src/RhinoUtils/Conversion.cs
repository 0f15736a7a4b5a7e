using System.Linq;
using ClipperLib;
using Geometry;
using Rhino;
using Rhino.Geometry;

namespace RhinoUtils
{
  /// <summary>
  /// Turns plan geometry (integer millimetres, as the Dorvomex furniture library states) into
  /// Rhino geometry in the document's units, lying at the height of the input boundary.
  /// </summary>
  public class Conversion
  {
    public Conversion(UnitSystem unitSystem, Curve boundary)
    {
      Scale = RhinoMath.UnitScale(UnitSystem.Millimeters, unitSystem);
      Elevation = boundary.PointAtStart.Z;
    }

    /// <summary>Document units per plan millimetre.</summary>
    public double Scale { get; }

    public double Elevation { get; }

    public Point3d ToPoint3d(IntPoint point)
    {
      return new Point3d(point.X * Scale, point.Y * Scale, Elevation);
    }

    /// <summary>A polyline through the points; a closed one ends on its first point.</summary>
    public Curve ToCurve(PFMultiPoint polyline, bool closed)
    {
      var points = polyline.Points.Select(ToPoint3d).ToList();
      if (closed && points.Count > 0 && !polyline.Points.First().Equals(polyline.Points.Last()))
        points.Add(points[0]);
      return new PolylineCurve(points);
    }

    public double ToArea(double squareMillimetres)
    {
      return squareMillimetres * Scale * Scale;
    }
  }
}
