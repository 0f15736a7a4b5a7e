namespace Geometry {
    /// <summary>
    /// The kind of geometry the host asks the user to pick again: one point, the walls that hold
    /// the entrance lines, or several facade polylines.
    /// </summary>
    public enum InputGeometryType {
        Point,
        Wall,
        Multis
    }

    /// <summary>
    /// The input the picked geometry stands for.
    /// </summary>
    public enum InputEntityType {
        Entrance,
        Facade
    }
}
