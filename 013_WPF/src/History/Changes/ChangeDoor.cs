/*
 * Undoable move of a room's door from oldPoint to newPoint through PlanModel.PlaceNewDoor. The
 * constructor also takes the furniture option lists and preferred option indexes of the room and
 * of the room the door connected to before. Undo puts those back, while Redo only places the door.
 */
namespace WPF.History.Changes {
    using ClipperLib;
    using Utils;
    using WPF.Model;
    using Dorvomex.Entities;
    using System.Collections.Generic;


    internal class ChangeDoor : IChange {
        private readonly int roomIndex;
        /// <summary>
        /// Index of the room the door connected to before the change; Undo restores that room's
        /// furniture as well.
        /// </summary>
        private readonly int oldConnectingRoomIndex;
        private readonly List<FurnitureSet> oldFurnitureSets;
        private readonly int oldPreferredFurnitureOptionIndex;
        private readonly List<FurnitureSet> oldFurnitureSetsConnectingRoom;
        private readonly int oldPreferredFurnitureOptionIndexConnectingRoom;
        private readonly IntPoint oldPoint;
        private readonly IntPoint newPoint;

        internal ChangeDoor(int roomIndex, int oldConnectingRoomIndex, List<FurnitureSet> oldFurnitureSets, int oldPreferredFurnitureOptionIndex, List<FurnitureSet> oldFurnitureSetsConnectingRoom, int oldPreferredFurnitureOptionIndexConnectingRoom, IntPoint oldPoint, IntPoint newPoint) {
            this.roomIndex = roomIndex;
            this.oldConnectingRoomIndex = oldConnectingRoomIndex;
            this.oldFurnitureSets = oldFurnitureSets;
            this.oldPreferredFurnitureOptionIndex = oldPreferredFurnitureOptionIndex;
            this.oldFurnitureSetsConnectingRoom = oldFurnitureSetsConnectingRoom;
            this.oldPreferredFurnitureOptionIndexConnectingRoom = oldPreferredFurnitureOptionIndexConnectingRoom;
            this.oldPoint = oldPoint;
            this.newPoint = newPoint;
        }

        public void Undo(PlanModel planModel) {
            planModel.PlaceNewDoor(this.oldPoint, this.roomIndex);
            // These assignments come after PlaceNewDoor, so the saved furniture state overwrites
            // whatever the placement leaves; the saved List objects themselves are assigned back,
            // not copies of them.
            planModel.plan.Rooms[roomIndex].FurnitureDesigner.FurnitureOptions = this.oldFurnitureSets;
            planModel.plan.Rooms[roomIndex].FurnitureDesigner.PreferredFurnitureOption = this.oldPreferredFurnitureOptionIndex;

            planModel.plan.Rooms[oldConnectingRoomIndex].FurnitureDesigner.FurnitureOptions = this.oldFurnitureSetsConnectingRoom;
            planModel.plan.Rooms[oldConnectingRoomIndex].FurnitureDesigner.PreferredFurnitureOption = this.oldPreferredFurnitureOptionIndexConnectingRoom;
        }

        public void Redo(PlanModel planModel) {
            // Furniture is not touched here, so after Redo both rooms hold whatever PlaceNewDoor
            // leaves.
            planModel.PlaceNewDoor(this.newPoint, this.roomIndex);
        }
    }
}
