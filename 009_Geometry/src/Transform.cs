/*
 * Immutable holder of a reflection flag, a rotation angle and an integer translation; it applies
 * nothing itself.
 */
using ClipperLib;

namespace Geometry
{
    public class Transform
    {
        public bool Reflection { get; }
        public double Rotation { get; }
        public IntPoint Translation { get; }

        public Transform(bool reflection, double rotation, IntPoint translation)
        {
            Reflection = reflection;
            Rotation = rotation;
            Translation = translation;
        }
    }
}
