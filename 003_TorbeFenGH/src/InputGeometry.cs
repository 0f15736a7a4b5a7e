/*
 * Bundles one branch's validated boundary curve, entrance geometry and facade curves; the
 * parameterless constructor leaves all three null for failed validation.
 */
using Rhino.Geometry;
using System.Collections.Generic;

namespace TorbeFenGH
{
  class InputGeometry
  {
    internal Curve Boundary { get; set; }
    internal IList<GeometryBase> Entrances { get; set; }
    internal IList<Curve> Facades { get; set; }

    public InputGeometry()
    {
    }

    public InputGeometry(Curve boundary, IList<GeometryBase> entrances, IList<Curve> facades)
    {
      Boundary = boundary;
      Entrances = entrances;
      Facades = facades;
    }
  }
}
