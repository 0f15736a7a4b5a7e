/*
 * Holds one possible door position as a plan point with a probability score.
 */
using Geometry;

namespace Dorvomex.Furnishing.DoorPlacing
{
    internal class DoorCandidate
    {
        internal PFPoint Point { get; set; }
        internal double Probability { get; set; }

        public DoorCandidate(PFPoint point, double probability)
        {
            Point = point;
            Probability = probability;
        }
    }
}
