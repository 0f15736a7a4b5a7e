/*
 * Maps an engine room index to its position in roomIndices, returning -1 for unlisted rooms or
 * out-of-range indices.
 */
namespace Playground.Engine;

public sealed class RoomIndexMap
{
    private readonly int[] indices;

    public RoomIndexMap(int[] roomIndices, int roomCount)
    {
        indices = new int[roomCount];
        Array.Fill(indices, -1);
        for (int i = 0; i < roomIndices.Length; i++) indices[roomIndices[i]] = i;
    }

    public int this[int engineIndex] => engineIndex >= 0 && engineIndex < indices.Length ? indices[engineIndex] : -1;
}
