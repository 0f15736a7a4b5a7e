using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Dorvomex.Drawing;
using Dorvomex.DrawingPlan;
using Dorvomex.Furnishing;
using Dorvomex.Furnishing.Entities.Block;

namespace RhinoUtils
{
  /// <summary>
  /// Names and defines the furniture blocks that plan block instances refer to.
  /// </summary>
  public static class Block
  {
    /// <summary>
    /// "TorbeFen_" + the external block's name when there is an identifier, else the furniture
    /// type, + "_" + dimensions, e.g. "TorbeFen_Bed_2D".
    /// </summary>
    public static string BlockName(FurnitureType furnitureType, BlockIdentifier identifier, string dimensions)
    {
      return "TorbeFen_" + (identifier?.Name ?? furnitureType.ToString()) + "_" + dimensions;
    }

    /// <summary>
    /// Adds to the document, in its units, a block for every furniture type from the furniture
    /// library and one for every external block of these dimensions; names already there are kept.
    /// </summary>
    public static void AddBlockDefinitions(RhinoDoc doc, string dimensions, UnitSystem unitSystem)
    {
      var scale = RhinoMath.UnitScale(UnitSystem.Millimeters, unitSystem);
      foreach (FurnitureType type in Enum.GetValues(typeof(FurnitureType)))
        AddDefinition(doc, BlockName(type, null, dimensions), FurnitureLibrary.GetFurniture(type).Polylines, scale);

      var external = (ExternalFurnitureLibrary.Definitions ?? new List<BlockDefinition>())
        .Where(definition => definition.BlockIdentifier.TwoDimensional == (dimensions == "2D"));
      foreach (var definition in external)
        AddDefinition(doc, BlockName(FurnitureType.External, definition.BlockIdentifier, dimensions), definition.FlatRepresentation, scale);
    }

    static void AddDefinition(RhinoDoc doc, string name, IEnumerable<Geometry.PFPolyline> polylines, double scale)
    {
      if (doc.InstanceDefinitions.Find(name) != null)
        return;
      var curves = polylines.Select(polyline =>
        (GeometryBase)new PolylineCurve(polyline.Points.Select(p => new Point3d(p.X * scale, p.Y * scale, 0))));
      doc.InstanceDefinitions.Add(name, name, Point3d.Origin, curves);
    }
  }
}
