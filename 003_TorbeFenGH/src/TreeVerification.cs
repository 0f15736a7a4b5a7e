using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System.Linq;

namespace TorbeFenGH
{
  static class TreeVerification
  {
    /// <summary>
    /// Verify if all trees have the same amount of branches.
    /// </summary>
    internal static bool VerifyTrees(GH_Structure<GH_Curve> boundaryCurveTreeGH,
      GH_Structure<IGH_GeometricGoo> entranceTreeGH,
      GH_Structure<GH_Curve> facadeTreeGH)
    {
      // Returns true when the trees can be walked branch by branch together.
      var boundaryCurveTreePathCount = boundaryCurveTreeGH.PathCount;

      // Fast-path for if there are no inputs supplied (all 1 branch)
      if (boundaryCurveTreePathCount == 1)
      {
        // With a single boundary branch no further check runs, so entrance and facade counts are
        // not compared.
        return true;
      }

      // Only continue if entrance amount corresponds to the boundary curve amount
      if (entranceTreeGH.PathCount != boundaryCurveTreePathCount)
      {
        return false;
      }

      // The total amount of non-null inputs must be 1-to-1, count is done in deltas
      if (boundaryCurveTreeGH.NonNulls.Count() != entranceTreeGH.NonNulls.Count())
      {
        return false;
      }

      // We have set up a 1-to-1 mapping of the boundaries and entrances at this point
      // we will verify the facadeTree input if the user supplied it, else skip it
      return SamePathCountIfThere(facadeTreeGH, boundaryCurveTreePathCount);
    }

    /// <summary>
    /// An empty facade tree is accepted because facades are optional.
    /// </summary>
    private static bool SamePathCountIfThere<T>(GH_Structure<T> facadeTreeGH, int boundaryCurveTreePathCount)
      where T : IGH_Goo
    {
      return facadeTreeGH.IsEmpty || facadeTreeGH.PathCount == boundaryCurveTreePathCount;
    }
  }
}
