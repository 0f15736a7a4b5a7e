/*
 * Abstract base for a view-facing model that edits a PlanModel and records each edit in a History
 * so it can be replayed. The edit methods change a room's furniture option, door, function or
 * furniture options, then add a matching change object to the history. Redo replays the change
 * after the current location and advances it. Subclasses supply Undo, ChangeSettings and the
 * AtomicChange test that both Redo and RedoAfterNonAtomic rely on. Assigning PlanModel raises
 * PropertyChanged so bound views refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ClipperLib;
using WPF.Annotations;
using WPF.History;
using WPF.History.Changes;
using Dorvomex;
using Dorvomex.Entities;
using Dorvomex.FurniturePlacing;
using Dorvomex.PlanLibrary;
using static Utils.Common;

namespace WPF.Model
{
    public abstract class Model : INotifyPropertyChanged
    {
        private PlanModel planModel;
        /// <summary>
        /// Shared by every edit method and by Redo; its location indexes into changes, and Redo
        /// treats location + 1 as the next change to replay.
        /// </summary>
        protected History.History history;

        public PlanModel PlanModel
        {
            get => planModel;
            set
            {
                planModel = value;
                // With no argument, CallerMemberName passes "PlanModel" as the property name.
                OnPropertyChanged();
            }
        }

        protected Model(PlanModel planModel)
        {
            PlanModel = planModel;
            history = new History.History();
        }

        /// <summary>
        /// Replays the changes that follow the latest non-atomic change, up to and including
        /// the one at location - 1. With location 5 and the only non-atomic change at index 2,
        /// indexes 3 and 4 are redone. A non-atomic change at index 0 is treated the same as none being
        /// found.
        /// </summary>
        protected void RedoAfterNonAtomic()
        {
            int firstNonAtomic = 0;
            // The loop stops as soon as firstNonAtomic is set to a nonzero index, so only the
            // latest non-atomic change before location counts.
            for (int i = history.location - 1; i >= 0 && firstNonAtomic == 0; i--)
            {
                if (!AtomicChange(history.changes[i]))
                {
                    firstNonAtomic = i;
                }
            }

            for (int i = firstNonAtomic + 1; i <= history.location - 1; i++)
            {
                history.changes[i].Redo(PlanModel);
            }
        }

        internal abstract bool Undo();
        internal abstract bool AtomicChange(IChange change);
        internal abstract bool ChangeSettings(object oldPropertyValue, string propertyName);

        internal bool Redo()
        {
            // Returns false without touching the plan or location.
            if (history.AtEnd())
                return false;

            IChange toRedo = history.changes[history.location + 1];
            toRedo.Redo(PlanModel);
            history.location++;

            // Returns true only when the replayed change is non-atomic, as judged by the subclass.
            return !AtomicChange(toRedo);
        }

        internal void JumpToNextFurnitureOption(int roomIndex)
        {
            int oldPref = PlanModel.plan.Rooms[roomIndex].FurnitureDesigner.PreferredFurnitureOption;
            // The new index comes from NextIndexWrap, given the room's current option count.
            int newPref = oldPref.NextIndexWrap(
                PlanModel.plan.Rooms[roomIndex].FurnitureDesigner.FurnitureOptions.Count);

            PlanModel.plan.Rooms[roomIndex].FurnitureDesigner.PreferredFurnitureOption = newPref;

            // change history to remember this action
            history.AddChange(new ChangeFurnishOption(roomIndex, oldPref, newPref));
        }

        internal void ReplaceDoor(IntPoint newDoorPoint, int roomIndexToReplaceDoors)
        {
            // remember old door endpoint for next use
            IntPoint oldDoorPoint = PlanModel.plan.Rooms[roomIndexToReplaceDoors].Entrance.Point.ToIntPoint();

            // remember preferred furniture options to set them for the connecting room
            List<FurnitureSet> currentRoomFurnitureOptions =
                PlanModel.plan.Rooms[roomIndexToReplaceDoors].FurnitureDesigner.FurnitureOptions;
            // These values are all read before PlaceNewDoor runs, so the change holds the state
            // from before the door moved.
            int currentRoomPrefFurnishOption =
                PlanModel.plan.Rooms[roomIndexToReplaceDoors].FurnitureDesigner.PreferredFurnitureOption;

            // The connecting room is found through the old preferred door option, before
            // PlaceNewDoor changes it.
            int connectingRoomIndex =
                PlanModel.plan.Rooms[roomIndexToReplaceDoors].DoorDesigner.PreferredDoorOption().IndexConnectingRoom;
            List<FurnitureSet> connectingRoomFurnitureOptions =
                PlanModel.plan.Rooms[connectingRoomIndex].FurnitureDesigner.FurnitureOptions;
            int connectingRoomPrefFurnishOption =
                PlanModel.plan.Rooms[connectingRoomIndex].FurnitureDesigner.PreferredFurnitureOption;

            // assign new door endpoint
            PlanModel.PlaceNewDoor(newDoorPoint, roomIndexToReplaceDoors);

            // change history to remember this action
            history.AddChange(
                new ChangeDoor(roomIndexToReplaceDoors, connectingRoomIndex,
                    currentRoomFurnitureOptions,
                    currentRoomPrefFurnishOption, connectingRoomFurnitureOptions, connectingRoomPrefFurnishOption,
                    oldDoorPoint, PlanModel.plan.Rooms[roomIndexToReplaceDoors].Entrance.Point.ToIntPoint()));
        }

        internal bool ReplaceRoomFunction(int roomIndex, string newFunction)
        {
            // update history list
            history.AddChange(new ChangeFunction(roomIndex,
                PlanModel.plan.Rooms[roomIndex].FurnitureDesigner.FurnitureOptions,
                PlanModel.plan.Rooms[roomIndex].FurnitureDesigner.PreferredFurnitureOption,
                ((RoomBase)PlanModel.plan.Rooms[roomIndex]).RoomFunction, newFunction));

            // update function
            return PlanModel.plan.ReplaceRoomFunction(roomIndex, newFunction);
        }

        internal void AddFurnitureOptions(int roomIndex)
        {
            FurniturePlacer.ComputeAdditionalFurnishOptions(planModel.plan, roomIndex);
            // The preference becomes the second option when one exists. With 3 options,
            // Math.Min(1, 2) gives 1; with 1 option it gives 0; with 0 options it gives -1.
            planModel.plan.Rooms[roomIndex].FurnitureDesigner.PreferredFurnitureOption =
                Math.Min(1, planModel.plan.Rooms[roomIndex].FurnitureDesigner.FurnitureOptions.Count -
                            1);
            history.AddChange(new ChangeAddFurnitureOptions(roomIndex));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call skips raising the event when nothing is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
