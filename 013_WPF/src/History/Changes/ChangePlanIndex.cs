/*
 * Undoable jump between plans in PlanModel.Plans. Undo and Redo set PlanIndex and then reload plan
 * from Plans at that index, which keeps the two in step.
 */
using WPF.Model;

namespace WPF.History.Changes {
    class ChangePlanIndex : IChange {
        private readonly int oldIndex;
        private readonly int newIndex;

        internal ChangePlanIndex(int oldIndex, int newIndex) {
            this.oldIndex = oldIndex;
            this.newIndex = newIndex;
        }
        public void Undo(PlanModel planModel) {
            planModel.PlanIndex = this.oldIndex;
            planModel.plan = planModel.Plans[planModel.PlanIndex];
        }

        public void Redo(PlanModel planModel) {
            planModel.PlanIndex = this.newIndex;
            planModel.plan = planModel.Plans[planModel.PlanIndex];
        }
    }
}
