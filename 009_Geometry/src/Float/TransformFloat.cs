/*
 * Holds a reflection flag, a rotation and a translation, set once in the constructor and read-only
 * afterwards; nothing here applies them to geometry.
 */
namespace Geometry.Float
{
    public class TransformFloat
    {
        public bool Reflection { get; }
        public double Rotation { get; }
        public Point2D Translation { get; }


        public TransformFloat(bool reflection, double rotation, Point2D translation)
        {
            Reflection = reflection;
            Rotation = rotation;
            Translation = translation;
        }
    }
}
