/*
 * History-backed editing model for furnishing. It follows ModelFit's Undo pattern with the
 * opposite atomic test: a ChangeSettings is atomic, and every other change type makes Undo call
 * RedoAfterNonAtomic. Undo and ChangeSettings always return false, so no refit is ever reported.
 */
using ClipperLib;

using Geometry;

using System.Windows;


using Utils;

using WPF.History;
using WPF.History.Changes;
using Dorvomex;
using Dorvomex.Entities;
using Dorvomex.FurniturePlacing;

namespace WPF.Model {
    public class ModelFurnish : Model {
        public ModelFurnish(PlanModel planModel) : base(planModel) {
        
        }
        internal override bool Undo() {
            if (!history.UndoPossible()) {
                return false;
            }

            IChange change = history.changes[history.location];
            change.Undo(this.PlanModel);
            if (!AtomicChange(change:change)) {
                RedoAfterNonAtomic();
            }
            history.location -= 1;
            return false;
        }

        internal override bool AtomicChange(IChange change) {
            return change.GetType() == typeof(ChangeSettings);
        }

        internal override bool ChangeSettings(object oldPropertyValue, string propertyName) {
            int oldPlanIndex = PlanModel.PlanIndex;

            object newValue = Common.GetValueProperty(Dorvomex.Settings.CustomSettingsPresenter.CustomSettings, propertyName);
            // needsRefit is false, so undoing this change never reruns FindPlans. The new value is
            // read back from CustomSettings, so the setting must already be written.
            ChangeSettings change = new ChangeSettings(oldPropertyValue: oldPropertyValue, propertyName: propertyName, oldPlanIndex: oldPlanIndex, needsRefit: false, newPropertyValue: newValue);

            PlanModel.UpdateAfterSettingsUpdate(change.DoorsChanged(), change.BathroomFurnishingChanged(), change.BedroomFurnishingChanged());
            history.AddChange(change);
            return false;
        }
    }
}
