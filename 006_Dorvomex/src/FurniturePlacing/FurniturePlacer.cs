/*
 * Fills rooms' furniture options by passing each room to the placer that matches its room
 * function. Compute overwrites the options of the chosen rooms, while the additional-options
 * methods add new sets to the existing list. Rooms without an entrance, or whose function is not
 * in the implemented list, are skipped.
 */
using Dorvomex.Entities;
using Dorvomex.FurniturePlacing.FurnitureLivingPlacing;
using Dorvomex.Settings;

namespace Dorvomex.FurniturePlacing;

public static class FurniturePlacer
{
    /// <summary>
    /// Covers every room index from 0 to the room count minus one.
    /// </summary>
    public static void Compute(Plan plan) => Compute(plan, Enumerable.Range(0, plan.Rooms.Length));

    /// <summary>
    /// Replaces the options of the listed rooms only; the others keep theirs.
    /// </summary>
    public static void Compute(Plan plan, IEnumerable<int> roomIndices)
    {
        foreach (int i in roomIndices)
            if (plan.Rooms[i].Entrance != null && Furnish.implementedFurnishing.Contains(plan.Rooms[i].RoomFunction))
                plan.Rooms[i].FurnitureDesigner.FurnitureOptions = PlaceFurniture(plan, i);
    }

    public static void ComputeAdditionalOptions(Plan plan)
    {
        for (int i = 0; i < plan.Rooms.Length; i++)
            ComputeAdditionalFurnishOptions(plan, i);
    }
    public static void ComputeAdditionalFurnishOptions(Plan plan, int roomIndex)
    {
        if (plan.Rooms[roomIndex].Entrance != null && Furnish.implementedFurnishing.Contains(plan.Rooms[roomIndex].RoomFunction))
            plan.Rooms[roomIndex].FurnitureDesigner.FurnitureOptions.AddRange(PlaceFurniture(plan, roomIndex));

    }

    private static List<FurnitureSet> PlaceFurniture(Plan plan, int roomIndex)
    {
        switch (plan.Rooms[roomIndex].RoomFunction)
        {
            case "Living":
                return PlaceFurnitureLiving.Compute(plan, roomIndex);
            case "Bed":
                return PlaceFurnitureBed.Compute(plan, roomIndex);
             case "Bath":
                 return PlaceFurnitureBath.Compute(plan, roomIndex);
            case "WC":
                return PlaceFurnitureWC.Compute(plan.Rooms[roomIndex]);
           case "Kitchen": return PlaceKitchen.ComputeKitchenRoom(plan, roomIndex);
        }

        // A function with no case here yields an empty list, which Compute then stores as that
        // room's options.
        return new List<FurnitureSet>();
    }
}
