/*
 * Turns a plan into a sorted map of named numeric features, each produced by Common.Normalize from
 * a raw measure and a fixed pair of bounds, for example the plan area in square metres with bounds
 * 10 and 300. The raw measures come from the plan outline, facades, rooms, entrance room and
 * entrance point, plus a count of rooms in each area bin. The keys are fixed strings held in a
 * SortedDictionary, so every call lists the features in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Geometry;
using Utils;

namespace Dorvomex.Entities
{
    public static class PlanFeatures
    {
        /// <summary>
        /// Number of area bins; Compute adds one feature for each element of the array that
        /// Common.Bin returns.
        /// </summary>
        static int areaBins = 5;
        static string planArea = "plan_area";
        static string planLength = "plan_length";
        static string planConvexity = "plan_convexity";
        static string planBBMin = "plan_bounding_box_min";
        static string planBBMax = "plan_bounding_box_max";
        static string planFacadeCount = "plan_facade_count";
        static string planFacadeLength= "plan_facade_length";
        static string planRoomCount = "plan_room_count";
        static string planSmallestAreaRoom = "plan_smallest_area_room";
        static string planLargestAreaRoom = "plan_largest_area_room";
        static string planSecondLargestAreaRoom = "plan_second_largest_area_room";
        static string planEntranceRoomArea = "plan_entrance_room_area";
        static string planEntranceRoomLength = "plan_entrance_room_length";
        static string planEntranceRoomConvexity = "plan_entrance_room_convexity";
        static string planEntranceRoomBBMin = "plan_entrance_room_bounding_box_min";
        static string planEntranceRoomBBMax = "plan_entrance_room_bounding_box_max";
        static string planEntranceFacadeMinDist = "plan_entrance_facade_min_dist";
        static string maxConnectivityCount = "max_connectivity_count";

        public static SortedDictionary<string, double> Compute(Plan plan)
        {
            // Indexes Rooms directly, so EntranceRoomIndex must be in range; an empty Rooms array
            // throws here.
            var entranceRoomBoundary = plan.Rooms[plan.EntranceRoomIndex].Boundary;
            var entranceRoomBox = new PFBoundingBox(entranceRoomBoundary);
            // Lengths are divided by PerMetre and areas by PerSquareMetre, so the bounds are in
            // metres and square metres. Entrance-room convexity uses bounds -1 to 1, while plan
            // convexity uses 0 to 1.
            SortedDictionary<string, double> map = new SortedDictionary<string, double>
            {
                { planArea, Common.Normalize(plan.Boundary.Area() / GeometryUnits.PerSquareMetre, 10, 300) },
                { planLength, Common.Normalize(plan.Boundary.Length() / GeometryUnits.PerMetre, 16, 100) },
                { planConvexity, Common.Normalize(plan.Boundary.Convexity(), 0, 1) },
                { planBBMin, Common.Normalize((double)new PFBoundingBox(plan.Boundary).MinSize() / GeometryUnits.PerMetre, 2, 20) },
                { planBBMax, Common.Normalize((double)new PFBoundingBox(plan.Boundary).MaxSize() / GeometryUnits.PerMetre, 2, 30) },
                { planFacadeCount, Common.Normalize((double)plan.Facades.Length, 1, 10) },
                { planFacadeLength, Common.Normalize(Geo.SumLengthMultiPoints(plan.Facades) / GeometryUnits.PerMetre, 2, 60) },
                { planRoomCount, Common.Normalize((double)plan.Rooms.Length, 1, 16) },
                { planSmallestAreaRoom, Common.Normalize(SmallestRoomArea(plan) / GeometryUnits.PerSquareMetre, 0.1, 12) },
                { planLargestAreaRoom, Common.Normalize(LargestRoomArea(plan) / GeometryUnits.PerSquareMetre, 12, 120) },
                { planSecondLargestAreaRoom, Common.Normalize(SecondLargestRoomArea(plan) / GeometryUnits.PerSquareMetre, 8, 50) },
                { planEntranceRoomArea, Common.Normalize(entranceRoomBoundary.Area() / GeometryUnits.PerSquareMetre, 2, 120) },
                { planEntranceRoomLength, Common.Normalize(entranceRoomBoundary.Length() / GeometryUnits.PerMetre, 5, 80) },
                { planEntranceRoomConvexity, Common.Normalize(entranceRoomBoundary.Convexity(), -1, 1) },
                { planEntranceRoomBBMin, Common.Normalize((double)entranceRoomBox.MinSize() / GeometryUnits.PerMetre, 2, 16) },
                { planEntranceRoomBBMax, Common.Normalize((double)entranceRoomBox.MaxSize() / GeometryUnits.PerMetre, 3, 30) },
                { planEntranceFacadeMinDist, Common.Normalize(Geo.CPDistancePolylines(plan.Facades, plan.Entrance.Point.ToIntPoint()) / GeometryUnits.PerMetre, 0.5, 16) },
                { maxConnectivityCount, Common.Normalize(MaxConnectivityCount(plan), 1, 10) }
            };

            // Adds keys plan_amount_of_rooms_in_bucket_0 up to the bin count minus one, each room
            // count normalized between 0 and 7; Add throws if a key already exists.
            int[] bins = AreaBins(plan);
            for(int i=0; i < bins.Length; i++)
                map.Add($"plan_amount_of_rooms_in_bucket_{i}", Common.Normalize((double)bins[i], 0, 7));

            return map;
        }

        /// <summary>
        /// The largest ConnectivityCount over all rooms, each computed against every room polygon
        /// with the minimum shared length taken from the furnishing settings.
        /// </summary>
        private static double MaxConnectivityCount(Plan plan) => plan.Rooms.Max(r => r.Boundary.ConnectivityCount(plan.GetRoomPolygons(), Dorvomex.Settings.Furnish.minLengthToConsiderConnectivity));

        /// <summary>
        /// Reads the room at position Length - 2, so it gives the second-largest area only when
        /// Rooms is ordered by ascending area; with a single room it reads that room.
        /// </summary>
        private static double SecondLargestRoomArea(Plan plan) => plan.Rooms[Math.Max(0, plan.Rooms.Length - 2)].Boundary.Area();

        private static int[] AreaBins(Plan plan)
        {
            // Collects room areas in raw geometry units; binning works on these, not on square
            // metres.
            List<double> map = new List<double>();

            foreach(var room in plan.Rooms)
                map.Add(room.Boundary.Area());

            return Common.Bin(map, areaBins); 
        }

        private static double LargestRoomArea(Plan plan) => Common.MaxIfAny(plan.Rooms, x => x.Boundary.Area());

        private static double SmallestRoomArea(Plan plan) => Common.MinIfAny(plan.Rooms, x => x.Boundary.Area());
    }
}
