/*
 * Computes three summary figures for a plan once, in the constructor: the share of plan area
 * outside circulation rooms, the total interior wall length, and the share of plan area in rooms
 * that have a facade.
 */
using Geometry;
using Utils;
using Dorvomex.Entities;

namespace Dorvomex.Analysis
{
    public class PlanStatistics
    {
        public double Efficiency { get; set; }
        public double WallLength { get; set; }
        public double DayLightPenetrationIndex { get; set; }

        public PlanStatistics(Plan plan)
        {
            Efficiency = CalculateEfficiency(plan);
            WallLength = CalculateWallLength(plan);
            DayLightPenetrationIndex = CalculateDayLightPenetrationIndex(plan);
        }

        private double CalculateEfficiency(Plan plan)
        {
            if (plan.Rooms.None(r=> r.RoomFunction == "Circulation")) return 1;

            double circulationArea = plan.Rooms.Where(r => r.RoomFunction == "Circulation").Sum(r => r.Boundary.Area());
            double totalArea = plan.Boundary.Area();
            // Example: plan area 100 with circulation rooms summing to 20 gives (100 - 20) / 100 =
            // 0.8.
            return (totalArea - circulationArea) / totalArea;
        }

        private double CalculateWallLength(Plan plan)
        {
            return plan.InteriorWall.Sum(w => w.Length());
        }

        private double CalculateDayLightPenetrationIndex(Plan plan)
        {
            // A room with at least one facade segment adds its whole area.
            double facadeCoverage = plan.Rooms.Where(r => r.Facade.Any()).Sum(r => r.Boundary.Area());
            double totalArea = plan.Boundary.Area();
            return facadeCoverage / totalArea;
        }
    }
}
