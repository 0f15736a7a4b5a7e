/*
 * Compares objects by identity for use in dictionaries and sets, with 0 as the hash of null.
 */
namespace Utils;

public class ReferenceEqualityComparer : EqualityComparer<object>
{
    public override bool Equals(object x, object y)
    {
        return ReferenceEquals(x, y);
    }

    public override int GetHashCode(object obj)
    {
        if (obj == null)
            return 0;

        return obj.GetHashCode();
    }
}
