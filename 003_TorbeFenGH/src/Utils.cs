/*
 * Reads the first integer of one tree branch, returning -1 for a null tree, an out-of-range index,
 * a null or empty branch, or a thrown conversion error.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace TorbeFenGH
{
  static class Utils
  {
    internal static int GetIntFromBranch(int index, GH_Structure<GH_Integer> ghTree)
    {
      int value = -1;
      if (ghTree == null || index < 0 || index >= ghTree.PathCount)
      {
        return value;
      }

      try
      {
        var ghRange = ghTree.get_Branch(index);
        if (ghRange != null && ghRange.Count > 0)
        {
          GH_Convert.ToInt32(ghRange[0], out value, GH_Conversion.Both);
        }
      }
      catch
      {
        // ignore
      }

      return value;
    }
  }
}
