/*
 * Extension methods for C# rectangular arrays: Flatten turns a 2-D or 3-D array into a flat array
 * with the first index varying fastest, the same order Matrix.ToIndex uses, so the output can
 * serve as Matrix.Values. Get2DSlice copies a half-open x/y window of one z-plane, and
 * Get2DRayCastingTable gathers the cells along eight directions going out from a point.
 */
namespace Utils;

public static class MultiDimensionalArrayExtensions
{
    public static T[] Flatten<T>(this T[,,] array)
    {
        int size1 = array.GetLength(0);
        int size2 = array.GetLength(1);
        int size3 = array.GetLength(2);
        T[] ret = new T[size1 * size2 * size3];
        for (int i = 0; i < size1; i++)
        {
            for (int j = 0; j < size2; j++)
            {
                for (int k = 0; k < size3; k++)
                {
                    // For example, sizes (4,3,2) put [1,2,1] at 1*12 + 2*4 + 1 = 21.
                    var index = k * size2 * size1 + j * size1 + i;
                    ret[index] = array[i, j, k];
                }
            }
        }
        return ret;
    }

    public static T[] Flatten<T>(this T[,] array)
    {
        int size1 = array.GetLength(0);
        int size2 = array.GetLength(1);
        T[] ret = new T[size1 * size2];
        for (int i = 0; i < size1; i++)
        {
            for (int j = 0; j < size2; j++)
            {
                var index = j * size1 + i;
                ret[index] = array[i, j];
            }
        }
        return ret;
    }

    // assume it's x_dim fastest moving
    public static T[,] Get2DSlice<T>(this T[,,] array, long x1, long y1, long x2, long y2, int z)
    {
        // we use left inclusive, right exclusive
        T[,] toReturn = new T[x2 - x1, y2 - y1];

        for (long x = x1; x < x2; x++)
        {
            for (long y = y1; y < y2; y++)
            {
                toReturn[x - x1, y - y1] = array[x, y, z];
            }
        }
        return toReturn;
    }

    /// <summary>
    /// Row d holds radius cells, stepping out from distance 1, in the direction order +x, +x+y, +y,
    /// -x+y, -x, -x-y, -y, +x-y. The point needs radius cells of room on every side, or the
    /// indexing throws.
    /// </summary>
    public static T[,] Get2DRayCastingTable<T>(this T[,,] array, long x, long y, int radius, int z)
    {
        T[,] toReturn = new T[8,radius];
        for (int i = 0; i < radius; i++)
        {
            int j = i + 1;
            toReturn[0, i] = array[x + j, y, z];
            toReturn[1, i] = array[x + j, y + j, z];
            toReturn[2, i] = array[x, y + j, z];
            toReturn[3, i] = array[x - j, y + j, z];
            toReturn[4, i] = array[x - j, y, z];
            toReturn[5, i] = array[x - j, y - j, z];
            toReturn[6, i] = array[x, y - j, z];
            toReturn[7, i] = array[x + j, y - j, z];
        }
        return toReturn;
    }
}
