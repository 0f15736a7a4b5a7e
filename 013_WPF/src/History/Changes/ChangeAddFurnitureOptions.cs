/*
 * Undoable step that adds furniture options to one room. Redo asks FurniturePlacer for additional
 * options and selects index 1, and Undo caps the option list with Common.Cap at 1 and selects
 * index 0.
 */
namespace WPF.History.Changes {
    using ClipperLib;

    using global::Utils;

    using WPF.Model;

    using Dorvomex.Entities;

    internal class ChangeAddFurnitureOptions : IChange {
        private readonly int roomIndex;

        public ChangeAddFurnitureOptions(int roomIndex) {
            this.roomIndex = roomIndex;
        }

        public void Undo(PlanModel planModel) {
            Common.Cap(planModel.plan.Rooms[roomIndex].FurnitureDesigner.FurnitureOptions, 1);
            planModel.plan.Rooms[roomIndex].FurnitureDesigner.PreferredFurnitureOption = 0;

        }

        public void Redo(PlanModel planModel) {
            Dorvomex.FurniturePlacing.FurniturePlacer.ComputeAdditionalFurnishOptions(planModel.plan, roomIndex);
            // With three options this selects index 1; with a single option Count-1 is 0, so index
            // 0 is selected.
            planModel.plan.Rooms[roomIndex].FurnitureDesigner.PreferredFurnitureOption = System.Math.Min(1, planModel.plan.Rooms[roomIndex].FurnitureDesigner.FurnitureOptions.Count-1);
        }
    }
}
