/*
 * Holds an n-dimensional array of doubles as one flat Values array plus a Dimensions array, with
 * the first dimension (x) varying fastest, then y, z and a fourth. ToIndex and FlatIndexToIndexes
 * convert between coordinates and flat positions, and the slicing, padding, stacking and
 * transposing methods build new matrices by copying through those positions, often whole
 * contiguous x-runs with Array.Copy. ExpandDims, Squeeze and ReShape rewrite only Dimensions and
 * leave Values as they are, so they rely on the element count staying the same. Dot products,
 * element-wise addition and a plain matrix multiply work directly on the flat values.
 */
using Newtonsoft.Json;

namespace Utils;

/// <summary>
/// Dimensions lists sizes from fastest to slowest varying, e.g. [width, height, depth].
/// </summary>
public class Matrix
{
    public double[] Values { get; set; }
    public int[] Dimensions { get; set; }

    /// <summary>
    /// Used by Json.NET on load; the given arrays are stored as they are, with no check that their
    /// product matches values.Length.
    /// </summary>
    [JsonConstructor]
    public Matrix(double[] values, params int[] dimensions)
    {
        Values = values;
        Dimensions = dimensions;
    }

    public Matrix(params int[] dimensions)
    {
        // Allocates product-of-dimensions zeros, e.g. (4, 3, 2) gives 24 values.
        Values = new double[dimensions.Aggregate((a,b) => a*b)];
        Dimensions = dimensions;
    }

    public Matrix(double[] values) {
        Values = values;
        Dimensions = new int[]{ Values.Length };
    }

    public int ToIndex(int x, int y=-1, int z=-1, int f=-1)
    {
        return ToIndex(Dimensions, x, y, z, f);
    }

    /// <summary>
    /// The flat index is x + y*d0 + z*d0*d1 + f*d0*d1*d2; e.g. dims [4,3,2] and (1,2,1) give 1 + 8
    /// + 12 = 21. Callers pass as many coordinates as the rank, and ranks above 4 give -1.
    /// </summary>
    static public int ToIndex(int[] dimensions, int x, int y=-1, int z=-1, int f=-1)
    {
        return dimensions.Length switch
        {
            1 => x,
            2 => x + y * dimensions[0],
            3 => x + y * dimensions[0] + z * dimensions[1] * dimensions[0],
            4 => x + y * dimensions[0] + z * dimensions[1] * dimensions[0] + f * dimensions[2] * dimensions[1] * dimensions[0],
            _ => -1
        };
    }

    public int[] FlatIndexToIndexes(int flatIndex) {
        return FlatIndexToIndexes(flatIndex, Dimensions);
    }

    /// <summary>
    /// Inverse of ToIndex: entry i is (flatIndex / product of the earlier dimensions) % dimension
    /// i; e.g. 21 with [4,3,2] gives 21%4 = 1, (21/4)%3 = 2, (21/12)%2 = 1, so [1,2,1].
    /// </summary>
    static public int[] FlatIndexToIndexes(int flatIndex, int[] dimensions) {
        int[] toReturn = new int[dimensions.Length];
        for (int i = 0; i < dimensions.Length; i++)
        {
            var slice = dimensions.Take(i);
            toReturn[i] = slice.Any() ? (flatIndex / slice.Aggregate((a, b) => a * b)) % dimensions[i] : flatIndex % dimensions[0];
        }
        return toReturn;
    }

    /// <summary>
    /// Draws the first z-plane row by row, with a block for each cell that Common.EqualDoubles
    /// finds equal to 1 and a space otherwise.
    /// </summary>
    public void Print2DBinary()
    {
        for (int y = 0; y < Dimensions[1]; y++)
        {
            for (int x = 0; x < Dimensions[0]; x++) {
                if (Common.EqualDoubles(Values[ToIndex(x, y, 0)], 1))
                    Console.Write("█");
                else
                    Console.Write(" ");
            }
            Console.Write("\n");
        }
    }

    public void Print2D()
    {
        for (int y = 0; y < Dimensions[1]; y++)
        {
            for (int x = 0; x < Dimensions[0]; x++) {
                Console.Write(string.Format("{0:f2}", Values[ToIndex(x, y, 0)]));
                Console.Write(" ");
            }
            Console.Write("\n");
        }
    }

    /// <summary>
    /// Takes every z-plane of the x/y window.
    /// </summary>
    public Matrix Get2DSlice(int x1, int y1, int x2, int y2)
    {
        return Get2DSlice(x1, y1, x2, y2, 0, Dimensions[2]);
    }

    /// <summary>
    /// The result is still three-dimensional, with a z size of 1.
    /// </summary>
    public Matrix Get2DSlice(int x1, int y1, int x2, int y2, int z)
    {
        return Get2DSlice(x1, y1, x2, y2, z, z + 1);
    }

    public Matrix Get2DSliceFromCenter(int xCenter, int yCenter, int radius, int zHeight)
    {
        return Get2DSliceFromCenter(xCenter, yCenter, radius, 0, zHeight);
    }

    /// <summary>
    /// The window runs from center - radius up to, but not including, center + radius, so its side
    /// is 2*radius; e.g. center 5 with radius 2 covers 3..6.
    /// </summary>
    public Matrix Get2DSliceFromCenter(int xCenter, int yCenter, int radius, int z1, int z2)
    {
        return Get2DSlice(xCenter - radius, yCenter - radius, xCenter + radius, yCenter + radius, z1, z2);
    }

    /// <summary>
    /// Ranges are half-open, so x2, y2 and z2 are excluded; because x is contiguous, each (y, z)
    /// pair is copied as one run of xLen values into the result of size [xLen, yLen, zLen].
    /// </summary>
    public Matrix Get2DSlice(int x1, int y1, int x2, int y2, int z1, int z2)
    {
        var xLen = x2 - x1;
        var yLen = y2 - y1;
        var zLen = z2 - z1;
        Matrix toReturn = new Matrix(new[] { xLen, yLen, zLen });

        for (int y = y1; y < y2; y++)
        {
            for (int z = z1; z < z2; z++)
            {
                Array.Copy(Values, ToIndex(x1, y, z), toReturn.Values, toReturn.ToIndex(0, y - y1, z - z1), xLen);
            }
        }

        return toReturn;
    }

    /// <summary>
    /// Keeps columns x1 up to x2 of every row of a 2-D matrix.
    /// </summary>
    public Matrix Get1DSlice(int x1, int x2)
    {
        if (Dimensions.Length != 2)
        {
            throw new ArgumentException("Right now, we can only apply 1dslice to 2d arrays");
        }

        var xLen = x2 - x1;
        Matrix toReturn = new Matrix(new[] { xLen, Dimensions[1] });

        for (int y = 0; y < Dimensions[1]; y++)
        {
            Array.Copy(Values, ToIndex(x1, y), toReturn.Values, toReturn.ToIndex(0, y), xLen);
        }

        return toReturn;
    }

    // function to vertically stack two matrices with the same dims
    static public Matrix VStack(Matrix a, Matrix b)
    {
        if (a.Dimensions.Length != b.Dimensions.Length)
        {
            throw new ArgumentException("Trying to stack two matrices with different dimension lengths");
        }

        for (int i = 0; i < a.Dimensions.Length - 1; i++)
        {
            if (a.Dimensions[i] != b.Dimensions[i])
            {
                throw new ArgumentException("Dims don't match");
            }
        }

        var retDims = new int[a.Dimensions.Length];
        for (int i = 0; i < a.Dimensions.Length - 1; i++)
        {
            retDims[i] = a.Dimensions[i];
        }

        retDims[^1] = a.Dimensions[^1] + b.Dimensions[^1];

        return new Matrix(Common.ConcatenateArrays(a.Values, b.Values), retDims);
    }

    /// <summary>
    /// Writes a 3-D slice with its corner at (x1, y1) and z starting at 0; no bounds are checked,
    /// so the slice has to fit.
    /// </summary>
    public void Set2DSlice(int x1, int y1, Matrix slice)
    {
        for (int x = 0; x < slice.Dimensions[0]; x++)
        {
            for (int y = 0; y < slice.Dimensions[1]; y++)
            {
                for (int z = 0; z < slice.Dimensions[2]; z++)
                {
                    Values[ToIndex(x1 + x, y1 + y, z)] = slice.Values[slice.ToIndex(x, y, z)];
                }
            }
        }
    }

    public byte[] ToByteArray()
    {
        return Common.ToByteArray(Values);
    }

    /// <summary>
    /// A fourth-index block is one contiguous run of d0*d1*d2 values, starting at fourthIndex times
    /// that length.
    /// </summary>
    public Matrix Get3DSlice(int fourthIndex)
    {
        Matrix toReturn = new Matrix(new[] { Dimensions[0], Dimensions[1], Dimensions[2] });
        var threeDLen = toReturn.Values.Length;
        Array.Copy(Values, threeDLen * fourthIndex, toReturn.Values, 0, threeDLen);
        return toReturn;
    }

    /// <summary>
    /// Likewise a z-plane is one contiguous run of d0*d1 values.
    /// </summary>
    public Matrix Get2DSlice(int thirdIndex)
    {
        Matrix toReturn = new Matrix(new[] { Dimensions[0], Dimensions[1] });
        var twoDLen = toReturn.Values.Length;
        Array.Copy(Values, twoDLen * thirdIndex, toReturn.Values, 0, twoDLen);
        return toReturn;
    }

    /// <summary>
    /// Returns the sum of products of the two flat value arrays, i.e. their dot product, not an
    /// element-wise sum.
    /// </summary>
    public static double SumElementWise(Matrix a, Matrix b)
    {
        return DotProduct(a.Values, b.Values);
    }

    /// <summary>
    /// Loops over a's length, so b needs at least as many values.
    /// </summary>
    public static double DotProduct(double[] a, double[] b)
    {
        double toReturn = 0;
        for (int i = 0; i < a.Length; i++)
        {
            toReturn += (a[i] * b[i]);
        }
        return toReturn;
    }

    /// <summary>
    /// Sixteen separate running sums are kept so the additions in one block do not depend on each
    /// other; the grouping differs from DotProduct, so results may differ in the last bits.
    /// </summary>
    public static double DotProduct16(double[] a, double[] b)
    {
        double toReturn = 0;
        double toReturn2 = 0;
        double toReturn3 = 0;
        double toReturn4 = 0;
        double toReturn5 = 0;
        double toReturn6 = 0;
        double toReturn7 = 0;
        double toReturn8 = 0;
        double toReturn9 = 0;
        double toReturn10 = 0;
        double toReturn11 = 0;
        double toReturn12 = 0;
        double toReturn13 = 0;
        double toReturn14 = 0;
        double toReturn15 = 0;
        double toReturn16 = 0;
        // Covers whole blocks of 16 only; e.g. length 37 runs blocks at 0 and 16 and stops, since
        // 32 is not below 22.
        for (int i = 0; i < a.Length - 15; i += 16)
        {
            toReturn += (a[i] * b[i]);
            toReturn2 += (a[i + 1] * b[i + 1]);
            toReturn3 += (a[i + 2] * b[i + 2]);
            toReturn4 += (a[i + 3] * b[i + 3]);
            toReturn5 += (a[i + 4] * b[i + 4]);
            toReturn6 += (a[i + 5] * b[i + 5]);
            toReturn7 += (a[i + 6] * b[i + 6]);
            toReturn8 += (a[i + 7] * b[i + 7]);
            toReturn9 += (a[i + 8] * b[i + 8]);
            toReturn10 += (a[i + 9] * b[i + 9]);
            toReturn11 += (a[i + 10] * b[i + 10]);
            toReturn12 += (a[i + 11] * b[i + 11]);
            toReturn13 += (a[i + 12] * b[i + 12]);
            toReturn14 += (a[i + 13] * b[i + 13]);
            toReturn15 += (a[i + 14] * b[i + 14]);
            toReturn16 += (a[i + 15] * b[i + 15]);
        }
        // The tail starts after the last whole block, e.g. 37 - 37%16 = 32, so indices 32..36 go
        // into the first sum.
        for (int i = a.Length - a.Length % 16; i < a.Length; i++)
        {
            toReturn += (a[i] * b[i]);
        }
        return toReturn + toReturn2 + toReturn3 + toReturn4 + toReturn5 + toReturn6 + toReturn7 + toReturn8 +
               toReturn9 + toReturn10 + toReturn11 + toReturn12 + toReturn13 + toReturn14 + toReturn15 + toReturn16;
    }

    public void ElementWiseAddition(double[] a)
    {
        if (a.Length != Values.Length)
        {
            throw new InvalidDataException("invalid matrix input dimensions");
        }

        for (int i = 0; i < Values.Length; i++)
        {
            Values[i] += a[i];
        }
    }

    /// <summary>
    /// Row rowIndex of a 2-D matrix is d0 contiguous values.
    /// </summary>
    public double[] GetRow(int rowIndex)
    {
        var toReturn = new double[Dimensions[0]];
        Array.Copy(Values, Dimensions[0] * rowIndex, toReturn, 0, Dimensions[0]);
        return toReturn;
    }

    /// <summary>
    /// Column values are d0 apart, starting at columnIndex.
    /// </summary>
    public double[] GetColumn(int columnIndex)
    {
        var toReturn = new double[Dimensions[1]];
        int j = 0;
        for (int i = columnIndex; i < Values.Length; i += Dimensions[0])
        {
            toReturn[j++] = Values[i];
        }
        return toReturn;
    }

    /// <summary>
    /// Inserting a size-1 axis leaves the element count and the Values layout unchanged.
    /// </summary>
    public void ExpandDims(int index)
    {
        var asList = Dimensions.ToList();
        asList.Insert(index, 1);
        Dimensions = asList.ToArray();
    }

    // not an efficient implementation
    public static Matrix MatrixMultiplication(Matrix a, Matrix b)
    {
        if (a.Dimensions.Length != 2 || b.Dimensions.Length != 2) {
            throw new InvalidDataException("invalid matrix input dimensions");
        }

        Matrix toReturn = new Matrix(new int[]{b.Dimensions[0], a.Dimensions[1]});
        // toReturn dims == x:b.dims[0], y:a.dims[1]
        for (int y = 0; y < a.Dimensions[1]; y++) {
            for (int x = 0; x < b.Dimensions[0]; x++)
            {
                var aRow = a.GetRow(y);
                var bCol = b.GetColumn(x);
                toReturn.Values[toReturn.ToIndex(x, y)] = DotProduct(aRow, bCol);
            }
        }
        return toReturn;
    }

    /// <summary>
    /// Returns a zero-filled copy that is larger by padding on each x and y side, with z unchanged;
    /// e.g. [2,2,1] with padding 1 becomes [4,4,1], with the data at x and y 1..2.
    /// </summary>
    public Matrix Pad2D(int padding)
    {
        if (Dimensions.Length != 3 )
        {
            throw new InvalidDataException("invalid matrix input dimensions");
        }

        Matrix toReturn = new Matrix(new[] { Dimensions[0] + 2*padding, Dimensions[1] + 2*padding, Dimensions[2] });
        for (int y = 0; y < Dimensions[1]; y++)
        {
            for (int z = 0; z < Dimensions[2]; z++)
            {
                Array.Copy(Values, ToIndex(0, y, z), toReturn.Values, toReturn.ToIndex(padding, y+padding, z), Dimensions[0]);
            }
        }

        return toReturn;
    }

    /// <summary>
    /// Same as Pad2D but pads only x of a 2-D matrix.
    /// </summary>
    public Matrix Pad1D(int padding)
    {
        if (Dimensions.Length != 2 )
        {
            throw new InvalidDataException("invalid matrix input dimensions");
        }

        Matrix toReturn = new Matrix(new[] { Dimensions[0] + 2*padding, Dimensions[1] });
        for (int y = 0; y < Dimensions[1]; y++)
        {
            Array.Copy(Values, ToIndex(0, y), toReturn.Values, toReturn.ToIndex(padding, y), Dimensions[0]);
        }

        return toReturn;
    }

    // transpose a 2d matrix
    public Matrix Transpose()
    {
        Matrix toReturn = new Matrix(new[] { Dimensions[1], Dimensions[0] });

        for (int y = 0; y < Dimensions[0]; y++)
        {
            for (int x = 0; x < Dimensions[1]; x++)
            {
                // Cell (x, y) of the result takes cell (y, x) of this matrix, whose dimensions are
                // the reverse of the result's.
                toReturn.Values[toReturn.ToIndex(x, y)] = Values[ToIndex(y, x)];
            }
        }

        return toReturn;
    }

    public Matrix DeepCopy()
    {
        return new Matrix(Common.DeepCopyArray(Values), Common.DeepCopyArray(Dimensions));
    }

    /// <summary>
    /// Drops every size-1 axis; if all axes are 1, Dimensions ends up empty.
    /// </summary>
    public void Squeeze()
    {
        List<int> toReplace = new List<int>();
        foreach (var i in Dimensions)
        {
            if (i != 1)
            {
                toReplace.Add(i);
            }
        }
        Dimensions = toReplace.ToArray();
    }

    public static Matrix operator+(Matrix a, Matrix b)
    {
        // The result shares a's Dimensions array, because an int[] passed to a params parameter is
        // used as it is, so changing its entries later affects both matrices.
        Matrix toReturn = new Matrix(a.Dimensions);
        for (int i = 0; i < a.Values.Length; i++)
        {
            toReturn.Values[i] = a.Values[i] + b.Values[i];
        }

        return toReturn;
    }

    /// <summary>
    /// Only the way indices map changes; Values keep their order, and the new shape's product is
    /// expected to match Values.Length.
    /// </summary>
    public void ReShape(int[] targetShape)
    {
        Dimensions = targetShape;
    }

    /// <summary>
    /// Lazily yields [i / d0, i % d0] for each matching value, so the first entry merges all the
    /// slower axes; e.g. d0 = 4 and i = 9 give [2, 1].
    /// </summary>
    public IEnumerable<int[]> Get2DLocations(Func<double, bool> func)
    {
        for (int i = 0; i < Values.Length; i++)
        {
            if (func(Values[i]))
            {
                var j = i / Dimensions[0];
                var k = i % Dimensions[0];
                // maxi/j will be the combination of the fastest/slowest moving changing dims
                yield return new[] { j, k };
            }
        }
    }

    /// <summary>
    /// Half-open range: endIndex itself is not written.
    /// </summary>
    public void FillWithValue(int startIndex, int endIndex, double value)
    {
        for (int i = startIndex; i < endIndex; i++)
        {
            Values[i] = value;
        }
    }

    // 3d array
    // for each x/y row
    // compute the index of the highest value in the array
    // take the third dimension and set it to dim
    public Matrix ArgMax()
    {
        if (Dimensions.Length != 3)
        {
            throw new InvalidDataException("invalid matrix input dimensions");
        }

        Matrix toReturn = new Matrix(new[] { Dimensions[0], Dimensions[1]});
        for (int x = 0; x < Dimensions[0]; x++)
        {
            for (int y = 0; y < Dimensions[1]; y++)
            {
                // this is a little cheeky since indicies are only 2d
                var index = Common.MaxIndex(Get2DSlice(x, y, x + 1, y + 1).Values);
                toReturn.Values[toReturn.ToIndex(x, y)] = index;
            }
        }

        return toReturn;
    }

    public void PrintMatrix2D()
    {
        for (int y = 0; y < Dimensions[1]; y++)
        {
            for (int x = 0; x < Dimensions[0]; x++)
            {
                var roundedValue = Common.ToRoundedInt(Values[ToIndex(x, y)]);
                // A rounded -1 is printed as 9.
                if (roundedValue == -1)
                {
                    roundedValue = 9;
                }
                Console.Write(roundedValue);
            }
            Console.Write("\n");
        }
    }
}
