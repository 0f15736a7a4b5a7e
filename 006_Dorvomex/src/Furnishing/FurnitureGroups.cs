/*
 * Groups furniture types into named sets and turns a type into ten 0/1 flags, one per group, in a
 * fixed order. A type can belong to several groups, so more than one flag may be set, and a type
 * in no group gives ten zeros. bathroomComponentOrder and cornerFurnitureTypes play no part in the
 * vector. The sets are public static mutable fields, so adding a type to one changes the vectors
 * of every later call.
 */
using ML.NeuralNetwork;
using System.Collections.Generic;

namespace Dorvomex.Furnishing
{
    /// <summary>
    /// These define properties for pieces of furniture.
    /// </summary>
    public static class FurnitureGroups
    {
        /// <summary>
        /// Transform a furniture type into a vector with one flag per group.
        /// </summary>
        public static int[] ToFeatureVector(this FurnitureType furnitureType)
        {
            // Flag order: seating, sitting, dining tables, beds, coffee tables, kitchen
            // components, seating clusters, sinks, bathroom components, body washing. SofaBed
            // gives [1,1,0,1,0,0,0,0,0,0] and KitchenSink gives [0,0,0,0,0,1,0,1,0,0].
            return new int[]
            {
                seating.Contains(furnitureType) ? 1 : 0,
                sitting.Contains(furnitureType) ? 1 : 0,
                diningTables.Contains(furnitureType) ? 1 : 0,
                beds.Contains(furnitureType) ? 1 : 0,
                coffeeTables.Contains(furnitureType) ? 1 : 0,
                kitchenComponents.Contains(furnitureType) ? 1 : 0,
                seatingClusters.Contains(furnitureType) ? 1 : 0,
                sinks.Contains(furnitureType) ? 1 : 0,
                bathroomComponents.Contains(furnitureType) ? 1 : 0,
                bodyWashing.Contains(furnitureType) ? 1 : 0,
            };
        }


        //only normal furniture
        public static HashSet<FurnitureType> seating = new HashSet<FurnitureType> { FurnitureType.Chair, FurnitureType.SofaSmall, FurnitureType.SofaLarge, FurnitureType.SofaCorner, FurnitureType.SofaBed, FurnitureType.CoffeeSmall, FurnitureType.CoffeeLarge, FurnitureType.SquareCoffeeTable, FurnitureType.TV};
        // sofas, chairs, beds
        public static HashSet<FurnitureType> sitting = new HashSet<FurnitureType> { FurnitureType.Chair, FurnitureType.SofaSmall, FurnitureType.SofaLarge, FurnitureType.SofaCorner, FurnitureType.SofaBed};
        // all types of dining tables
        public static HashSet<FurnitureType> diningTables = new HashSet<FurnitureType> { FurnitureType.DiningTwo, FurnitureType.DiningFour, FurnitureType.DiningSix, FurnitureType.DiningThree, FurnitureType.DiningRound, FurnitureType.DiningEight };
        // all types of beds
        public static HashSet<FurnitureType> beds = new HashSet<FurnitureType> { FurnitureType.Bed, FurnitureType.BedSingle, FurnitureType.BedWithoutSides, FurnitureType.SofaBed, };
        /// <summary>
        /// Coffee tables are also in seating, so each of them sets two flags.
        /// </summary>
        public static HashSet<FurnitureType> coffeeTables = new HashSet<FurnitureType> { FurnitureType.CoffeeSmall, FurnitureType.CoffeeLarge, FurnitureType.SquareCoffeeTable,  };
        public static HashSet<FurnitureType> kitchenComponents = new HashSet<FurnitureType> { FurnitureType.KitchenFridge, FurnitureType.KitchenSink, FurnitureType.KitchenStove,  };
        public static HashSet<FurnitureType> seatingClusters = new HashSet<FurnitureType> { FurnitureType.SeatingXS, FurnitureType.SeatingXSWide, FurnitureType.SeatingS, FurnitureType.SeatingSWide,
            FurnitureType.SeatingM, FurnitureType.SeatingMDeep, FurnitureType.SeatingMDeepest, FurnitureType.SeatingL, FurnitureType.SeatingLWithoutTV, FurnitureType.SeatingXL};
        /// <summary>
        /// KitchenSink is in both sinks and kitchenComponents; SinkToilet is a sink but not a
        /// bathroom component.
        /// </summary>
        public static HashSet<FurnitureType> sinks = new HashSet<FurnitureType> { FurnitureType.Sink, FurnitureType.KitchenSink, FurnitureType.SinkToilet, FurnitureType.DoubleSink };
        public static HashSet<FurnitureType> bathroomComponents = new HashSet<FurnitureType> { FurnitureType.Sink, FurnitureType.DoubleSink, FurnitureType.Toilet, FurnitureType.Bath, FurnitureType.Shower, FurnitureType.Laundry };
        /// <summary>
        /// An ordered array holding the same six types as bathroomComponents, kept apart from the
        /// feature vector.
        /// </summary>
        public static FurnitureType[] bathroomComponentOrder = { FurnitureType.Bath, FurnitureType.Shower, FurnitureType.DoubleSink, FurnitureType.Sink, FurnitureType.Toilet, FurnitureType.Laundry };
        public static HashSet<FurnitureType> bodyWashing = new HashSet<FurnitureType> { FurnitureType.Shower, FurnitureType.Bath };
        /// <summary>
        /// Same two members as bodyWashing, held in a separate set.
        /// </summary>
        public static HashSet<FurnitureType> cornerFurnitureTypes = new HashSet<FurnitureType> { FurnitureType.Shower, FurnitureType.Bath };
    }
}
