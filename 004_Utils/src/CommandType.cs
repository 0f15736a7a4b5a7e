/*
 * Lists command kinds; values run from zero in declared order.
 */
namespace Utils
{
    public enum CommandType
    {
        Fit,
        Furnish,     
        Generate,
        PreviewPlan,
        CreateLibrary,
        FitRevitAsset,
        F_BuildingMassing,
        Variation
}}
