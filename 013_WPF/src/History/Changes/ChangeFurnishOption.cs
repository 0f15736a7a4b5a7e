/*
 * Undoable switch of one room's preferred furniture option from oldIndex to newIndex. Undo and
 * Redo only write the matching index, so the room's option list must not change between them for
 * the indexes to keep pointing at the same options.
 */
using WPF.Model;
using Dorvomex.Entities;

namespace WPF.History.Changes {
    class ChangeFurnishOption : IChange {
        private readonly int roomIndex;
        private readonly int oldIndex;
        private readonly int newIndex;

        internal ChangeFurnishOption(int roomIndex, int oldIndex, int newIndex) {
            this.roomIndex = roomIndex;
            this.oldIndex = oldIndex;
            this.newIndex = newIndex;
        }
        public void Undo(PlanModel planModel) {
            planModel.plan.Rooms[this.roomIndex].FurnitureDesigner.PreferredFurnitureOption = this.oldIndex;
        }

        public void Redo(PlanModel planModel) {
            planModel.plan.Rooms[this.roomIndex].FurnitureDesigner.PreferredFurnitureOption = this.newIndex;
        }
    }
}
