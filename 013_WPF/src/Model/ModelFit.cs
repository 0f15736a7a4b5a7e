/*
 * History-backed editing model for fitting, which records settings changes, fit-preference refits
 * and plan jumps as IChange objects. Only a ChangeSettings with needsRefit set counts as
 * non-atomic, so undoing it also calls RedoAfterNonAtomic and makes Undo return true.
 */
using ClipperLib;

using Geometry;

using WPF.Model;

using System;
using System.Linq;

using Utils;

using WPF.History;
using WPF.History.Changes;
using Dorvomex;
using Dorvomex.Entities;
using Dorvomex.FurniturePlacing;

namespace WPF.Model {
    public class ModelFit : Model {
        public ModelFit(PlanModel planModel) : base(planModel) {
        
        }
        internal override bool Undo() {
            if (!history.UndoPossible()) {
                return false;
            }

            IChange change = history.changes[history.location];
            change.Undo(this.PlanModel);
            // RedoAfterNonAtomic runs while history.location still points at the change just
            // undone, before the decrement.
            bool needsRefit = !AtomicChange(change);
            if (needsRefit) {
                RedoAfterNonAtomic();
            }
            history.location -= 1;
            return needsRefit;
        }

        internal override bool AtomicChange(IChange change) {
            // This is an exact type comparison, so a subclass of ChangeSettings would count as
            // atomic.
            if (change.GetType() == typeof(ChangeSettings)) {
                ChangeSettings changeSettings = change as ChangeSettings;
                if (changeSettings != null && changeSettings.needsRefit) {
                    return false;
                }
            }
            return true;
        }
        internal override bool ChangeSettings(object oldPropertyValue, string propertyName) {

            int oldPlanIndex = PlanModel.PlanIndex;
            bool needsRefit = false;

            // The new value is read back from CustomSettings, so the caller must already have
            // written the setting. The change is recorded with needsRefit false, so undoing it
            // stays atomic.
            object newValue = Common.GetValueProperty(Dorvomex.Settings.CustomSettingsPresenter.CustomSettings, propertyName);
            ChangeSettings change = new ChangeSettings(oldPropertyValue: oldPropertyValue, propertyName: propertyName, oldPlanIndex: oldPlanIndex, needsRefit: needsRefit, newPropertyValue: newValue);
            
            PlanModel.UpdateAfterSettingsUpdate(change.DoorsChanged(), change.BathroomFurnishingChanged(), change.BedroomFurnishingChanged());
            history.AddChange(change);
            return needsRefit;
        }

        /// <summary>
        /// Refilters or refinds the plans after a fit preference change and records the change.
        /// </summary>
        /// <param name="oldValue">Previous value of the changed setting</param>
        /// <param name="currentPropertyName">Name of the changed setting</param>
        public void ReFitAfterFitPreferenceChange(object oldValue, string currentPropertyName) {
            // Captured before filtering or finding, because both reset PlanIndex to 0 in the
            // generate model; undoing the recorded change restores this index.
            int oldPlanIndex = PlanModel.PlanIndex;

            // A generate model refilters the plans it has already generated; any other model
            // reruns FindPlans.
            if (this.PlanModel is PlanModelGenerate generatePlanModel) {
                generatePlanModel.FilterPlans();
            } else {
                PlanModel.FindPlans();
            }

            object propertySettings = Common.GetValueProperty(this.PlanModel.Settings, currentPropertyName);
            history.AddChange(new ChangeSettings(oldValue, currentPropertyName, oldPlanIndex, needsRefit: true, propertySettings));
        }

        internal void JumpToNewPlan(bool next) {
            int oldPlanIndex = PlanModel.PlanIndex;
            // The index is clamped to the list: with 5 plans at index 4, next stays at 4, and
            // previous from index 0 stays at 0. A change is recorded even when the index does not
            // move.
            int newIndex = next ? Math.Min(PlanModel.PlanIndex + 1, PlanModel.Plans.Count - 1) : Math.Max(PlanModel.PlanIndex - 1, 0);
            PlanModel.PlanIndex = newIndex;
            PlanModel.plan = PlanModel.Plans[PlanModel.PlanIndex];
            history.AddChange(new ChangePlanIndex(oldPlanIndex, newIndex));
        }
    }
}
