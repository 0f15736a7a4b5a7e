using Rhino.Geometry;

namespace RhinoUtils
{
  /// <summary>
  /// A room of a plan in Rhino document units: its outline, the interior outline left inside the
  /// walls (may be null), centroid, area and room function.
  /// </summary>
  public class RhinoRoom
  {
    public RhinoRoom(Point3d centroid, double area, Curve curve, Curve interiorCurve, string function)
    {
      Centroid = centroid;
      Area = area;
      Curve = curve;
      InteriorCurve = interiorCurve;
      Function = function;
    }

    public Point3d Centroid { get; }

    public double Area { get; }

    public Curve Curve { get; }

    public Curve InteriorCurve { get; }

    public string Function { get; }
  }
}
