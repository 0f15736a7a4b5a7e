/*
 * Lists the two planar axes X and Y, plus a third value None.
 */
namespace Geometry
{
    public enum Axis2D
    {
        X,
        Y,
        None
    }
}
