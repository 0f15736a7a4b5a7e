/*
 * Placement state made of a mirror flag, a rotation and a translation point. Rotate adds the angle
 * to Rotation, so turns accumulate, while Translate hands the shift to the stored Translation
 * point.
 */
using Geometry.Float;

namespace Dorvomex.RevitAsset;

public class Transform
{
    public Transform(bool mirrorYZ, double rotation, Point2D translation)
    {
        this.MirrorYZ = mirrorYZ;
        this.Rotation = rotation;
        this.Translation = translation;
    }

    public Transform() { }

    public bool MirrorYZ { get; set; }

    public double Rotation { get; set; }

    public Point2D Translation { get; set; }

    internal void Rotate(Point2D point2D, double angle)
    {
        this.Rotation += angle;
    }

    internal void Translate(Point2D vector)
    {
        this.Translation.Translate(vector);
    }
}
