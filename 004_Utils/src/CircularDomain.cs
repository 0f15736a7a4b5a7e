/*
 * An interval on a circular scale of length DomainSize, where Start greater than or equal to End
 * means the interval wraps past the end of the scale back to zero.
 */
namespace Utils;

public class CircularDomain
{
    public double Start { get; set; }
    public double End { get; set; }
    public double DomainSize { get; set; }

    public CircularDomain(double start, double end, double size)
    {
        this.Start = start;
        this.End = end;
        this.DomainSize = size;
    }
    
    public double DistanceStartToEnd()
    {
        if (Start < End)
            return End - Start;
        // Wrapped case: with size 360, start 350 and end 10 the distance is 360 - 350 + 10 = 20,
        // and 5 is contained; Start equal to End counts as a full turn of DomainSize.
        return DomainSize - Start + End;
    }

    public bool Contains(double value, bool includeEnds)
    {
        if (Start < End)
        {
            if (includeEnds)
                return value >= Start && value <= End;
            return value > Start && value < End;
        }
        if (includeEnds)
            return value <= End || value >= Start;
        return value < End || value > Start;
    }
}
