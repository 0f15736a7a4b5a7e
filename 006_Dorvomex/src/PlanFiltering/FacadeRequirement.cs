namespace Dorvomex.PlanFiltering;

/// <summary>
/// Facade Requirement.
/// </summary>
/// <summary>
/// Facade Constraint.
/// </summary>
public enum FacadeRequirement
{
    /// <summary>
    /// Any.
    /// </summary>
    Any = 0,

    /// <summary>
    /// Required.
    /// </summary>
    Required = 1,

    /// <summary>
    /// Excluded.
    /// </summary>
    Excluded = 2
}
