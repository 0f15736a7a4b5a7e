/*
 * Undoable change of a room's function through Plan.ReplaceRoomFunction. It holds the old and new
 * function names plus the room's old furniture options and preferred option index.
 */
namespace WPF.History.Changes {
    using System.Collections.Generic;
    using WPF.Model;
    using Dorvomex.Entities;
    internal class ChangeFunction : IChange {
        private readonly int roomIndex;
        private readonly List<FurnitureSet> oldFurniture;
        private readonly int oldPreferredFurnitureOptionIndex;
        private readonly string oldFunction;
        private readonly string newFunction;

        internal ChangeFunction(int roomIndex, List<FurnitureSet> oldFurniture, int oldPreferredFurnitureOptionIndex, string oldFunction, string newFunction) {
            this.roomIndex = roomIndex;
            this.oldFurniture = oldFurniture;
            this.oldPreferredFurnitureOptionIndex = oldPreferredFurnitureOptionIndex;
            this.oldFunction = oldFunction;
            this.newFunction = newFunction;
        }

        public void Undo(PlanModel planModel) {
            planModel.plan.ReplaceRoomFunction(this.roomIndex, this.oldFunction);
            // Restored after ReplaceRoomFunction, so the saved options replace whatever furniture
            // state that call leaves.
            planModel.plan.Rooms[roomIndex].FurnitureDesigner.FurnitureOptions = this.oldFurniture;
            planModel.plan.Rooms[roomIndex].FurnitureDesigner.PreferredFurnitureOption = this.oldPreferredFurnitureOptionIndex;
        }

        public void Redo(PlanModel planModel) {
            // Redo leaves furniture to ReplaceRoomFunction; only Undo uses the saved furniture.
            planModel.plan.ReplaceRoomFunction(this.roomIndex, this.newFunction);
        }
    }
}
