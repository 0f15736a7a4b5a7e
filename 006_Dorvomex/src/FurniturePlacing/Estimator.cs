using Dorvomex.Entities;
using Dorvomex.FurniturePlacing.FurnitureLivingPlacing.DiningClassifier;
using Dorvomex.FurniturePlacing.FurnitureLivingPlacing.KitchenRegressor;
using Dorvomex.Furnishing;

namespace Dorvomex.FurniturePlacing;

/// <summary>
/// All estimates are computed once from the plan in the constructor.
/// </summary>
public class Estimator
{
    

    public Estimator(Plan plan)
    {

        

        // The second and third arguments select the kitchen variant: open (0, 1), corner (1, 1)
        // and corner with island (1, 2).
        KitchenLength = KitchenRegressor.Compute(plan, 0, 1);//estimated length of open kitchen
        KitchenLengthCorner = KitchenRegressor.Compute(plan, 1, 1);//estimated length of corner kitchen
        KitchenLengthWithIsland = KitchenRegressor.Compute(plan, 1, 2);//estimated length of corner kitchen with island
        DiningType = DiningClassifier.Compute(plan);
        // Plans with a boundary area above 110 m² allow a hallway up to 2410 wide; all others are
        // capped at 2000.
        MaxHallwayWidth = plan.Boundary.Area() > 110 * Geometry.GeometryUnits.PerSquareMetre ? Dorvomex.Settings.Furnish.maxHallwayWidthLarge : Dorvomex.Settings.Furnish.maxHallwayWidthSmall;
    }

    public FurnitureType DiningType { get; set; }
    public double KitchenLength { get; set; }

    public int MaxHallwayWidth { get; set; }

    public double KitchenLengthCorner { get; set; }
    
    public double KitchenLengthWithIsland { get; set; }
}
