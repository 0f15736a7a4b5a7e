/*
 * Undoable change of one custom setting, addressed by property name and written with
 * Common.SetValueProperty on the shared CustomSettings. When needsRefit is set and the model is
 * not furnishing, Undo and Redo rerun FindPlans, and Undo then puts back the plan index saved at
 * creation. Both end by calling UpdateAfterSettingsUpdate with flags derived from the property
 * name; these flags are true only for the listed door settings and for MaximizeDoubleBeds.
 */
namespace WPF.History.Changes {
    using Utils;

    using WPF.Model;

    using Dorvomex;
    using Dorvomex.Settings;

    internal class ChangeSettings : IChange {
        internal ChangeSettings(object oldPropertyValue, string propertyName, int oldPlanIndex, bool needsRefit, object newPropertyValue) {
            this.oldValue = oldPropertyValue;
            this.propertyName = propertyName;
            this.needsRefit = needsRefit;
            this.oldPlanIndex = oldPlanIndex;
            this.newValue = newPropertyValue;
        }

        public void Undo(PlanModel planModel) {
            Common.SetValueProperty(CustomSettingsPresenter.CustomSettings, propertyName, oldValue);
            if (needsRefit && !planModel.Furnish) {
                planModel.FindPlans();
                // FindPlans can reset PlanIndex (the generate model sets it to 0), so the saved
                // index is written back afterwards; Redo keeps whatever index FindPlans leaves.
                planModel.PlanIndex = this.oldPlanIndex;
            }

            UpdatePlanModelAfterSettingChange(planModel);
        }

        public void Redo(PlanModel planModel) {
            Common.SetValueProperty(CustomSettingsPresenter.CustomSettings, propertyName, newValue);
            if (needsRefit && !planModel.Furnish) {
                planModel.FindPlans();
            }

            UpdatePlanModelAfterSettingChange(planModel);
        }

        private void UpdatePlanModelAfterSettingChange(PlanModel planModel) {
            planModel.UpdateAfterSettingsUpdate(DoorsChanged(), BathroomFurnishingChanged(), BedroomFurnishingChanged());
        }

        /// <summary>
        /// Checks whether an affected setting was changed that requires updates of placed doors.
        /// </summary>
        /// <returns>true if a door-relevant setting was changed, false otherwise.</returns>
        public bool DoorsChanged() {
            // These are plain ordinal comparisons, so the name must match exactly and must not be
            // null.
            return propertyName.Equals("DoorOpensInsideCirculation") ||
                propertyName.Equals("DoorOpensInsideLiving") ||
                propertyName.Equals("DoorOpensInsideBed") ||
                propertyName.Equals("DoorOpensInsideBath") ||
                propertyName.Equals("DoorOpensInsideToilet") ||
                propertyName.Equals("DoorOpensInsideStorage");
        }

        public bool BathroomFurnishingChanged() {
            // No property name makes this flag true.
            return false;
        }

        public bool BedroomFurnishingChanged() {
            return propertyName.Equals("MaximizeDoubleBeds");
        }

        private readonly object oldValue;
        private readonly object newValue;
        private readonly string propertyName;

        private readonly int oldPlanIndex;

        /// <summary>
        /// Read by ModelFit.AtomicChange, where a true value makes undoing this change non-atomic.
        /// </summary>
        public readonly bool needsRefit;
    }
}
