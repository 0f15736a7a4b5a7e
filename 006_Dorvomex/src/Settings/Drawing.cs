/*
 * Holds the user-editable options for room filtering, baking to Revit, plan generation and plan
 * fitting in one CustomSettings object, which raises PropertyChanged so a bound view can follow
 * edits. Most setters fire the event both before and after writing the backing field. The reset
 * methods write fields directly and raise nothing until ClearRoomFilters signals a full refresh. A
 * few setters keep pairs of options consistent, or pull wall and door data from the attached
 * SettingSupportRevit, but only while the Revit flag is set. CustomSettingsPresenter keeps one
 * shared instance: it is created lazily, replaced by Load and written by Save. Drawing collects
 * fixed drawing dimensions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Utils;

namespace Dorvomex.Settings
{
    /// <summary>
    /// Apart from Revit, SettingSupportRevit, the Old* values, RoomFiltersKeptSinceVersion,
    /// EmailAddress and LicenseType, which are plain properties with no event, the public setters
    /// report their changes through OnPropertyChanged under their own property name.
    /// </summary>
    public class CustomSettings : System.ComponentModel.INotifyPropertyChanged
    {
        #region Navigation
        /// <summary>
        /// Supplies the wall and door name lists that the index setters read. The constructor
        /// creates one, and the index setters' ?. checks make a null value skip the lookups instead
        /// of throwing.
        /// </summary>
        public SettingSupportRevit SettingSupportRevit { get; set; }
        #endregion Navigation

        #region RoomFilters

        // DimensionalFilters
        private PlanFiltering.FacadeRequirement facadeLivingRoom;
        public PlanFiltering.FacadeRequirement FacadeLivingRoom
        {
            get => facadeLivingRoom;
            set => SetFacadeRequirement(ref facadeLivingRoom, value);
        }
        private PlanFiltering.FacadeRequirement facadeBedroom;
        public PlanFiltering.FacadeRequirement FacadeBedroom
        {
            get => facadeBedroom;
            set => SetFacadeRequirement(ref facadeBedroom, value);
        }
        private PlanFiltering.FacadeRequirement facadeBathroom;
        public PlanFiltering.FacadeRequirement FacadeBathroom
        {
            get => facadeBathroom;
            set => SetFacadeRequirement(ref facadeBathroom, value);
        }
        private PlanFiltering.FacadeRequirement facadeWC;
        public PlanFiltering.FacadeRequirement FacadeWC
        {
            get => facadeWC;
            set => SetFacadeRequirement(ref facadeWC, value);
        }
        private PlanFiltering.FacadeRequirement facadeStorage;
        public PlanFiltering.FacadeRequirement FacadeStorage
        {
            get => facadeStorage;
            set => SetFacadeRequirement(ref facadeStorage, value);
        }
        /// <summary>
        /// Shared setter for the facade properties. CallerMemberName fills propertyName with the
        /// calling property's name, so each property reports itself. An equal value returns early
        /// with no event. Otherwise the event fires once before and once after the write, matching
        /// the before-and-after pattern of the other setters.
        /// </summary>
        private void SetFacadeRequirement(
            ref PlanFiltering.FacadeRequirement field,
            PlanFiltering.FacadeRequirement value,
            [System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            if (field == value)
            {
                return;
            }

            OnPropertyChanged(propertyName);
            field = value;
            OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Builds a new array on each call, with one DimensionalFilter per room function in the
        /// order Living, Bed, Bath, WC, Storage. Each filter carries only the current facade
        /// requirement, with its three other arguments null. FilterOnDimensions asks these filters
        /// whether any has constraints.
        /// </summary>
        public IEnumerable<PlanFiltering.DimensionalFilter> GetFacadeFilters()
        {
            return new PlanFiltering.DimensionalFilter[]
            {
                new(
                    "Living",
                    null, null, null,
                    FacadeLivingRoom
                ),
                new(
                    "Bed",
                    null, null, null,
                    FacadeBedroom
                ),
                new(
                    "Bath",
                    null, null, null,
                    FacadeBathroom
                ),
                new(
                    "WC",
                    null, null, null,
                    FacadeWC
                ),
                new(
                    "Storage",
                    null, null, null,
                    FacadeStorage
                ),
            };
        }

        #endregion RoomFilters

        #region Bake
        /// <summary>
        /// Plain flag with no change event. The wall and door index setters copy names and widths
        /// from SettingSupportRevit only while it is true, so when restoring settings it has to be
        /// set before the indexes for those copies to happen.
        /// </summary>
        public bool Revit
        {
            get => revit;
            set => revit = value;
        }

        public bool RefurnishConnectingRoom
        {
            get => refurnishConnectingRoom;
            set
            {
                // Raising the event both before and after the write is the pattern most setters
                // here follow. A listener handling the first call still reads the old value, and
                // there is no equality check, so assigning an unchanged value still fires both
                // events.
                OnPropertyChanged(nameof(RefurnishConnectingRoom));
                refurnishConnectingRoom = value;
                OnPropertyChanged(nameof(RefurnishConnectingRoom));
            }
        }
        public bool Bake3D
        {
            get => bake3D;
            set
            {
                OnPropertyChanged(nameof(Bake3D));
                bake3D = value;
                OnPropertyChanged(nameof(Bake3D));
            }
        }
        /// <summary>
        /// Coupled with BakeRooms: switching walls off also switches BakeRooms off, and BakeRooms
        /// in turn forces walls on. The calls cannot loop, because BakeRooms writes back here only
        /// when it becomes true.
        /// </summary>
        public bool RoomBoundingWallsRevit
        {
            get => roomBoundingWallsRevit;
            set
            {
                OnPropertyChanged(nameof(RoomBoundingWallsRevit));
                roomBoundingWallsRevit = value;
                // Example: with BakeRooms true, setting this to false stores false and then sets
                // BakeRooms to false. BakeRooms' own check (bakeRooms && !RoomBoundingWallsRevit)
                // is then false, so control returns here and the second event fires.
                if (!roomBoundingWallsRevit && BakeRooms)
                {
                    BakeRooms = false;
                }
                OnPropertyChanged(nameof(RoomBoundingWallsRevit));
            }
        }
        public bool OverrideDoorDirectionsFit
        {
            get => overrideDoorDirectionsFit;
            set
            {
                OnPropertyChanged(nameof(OverrideDoorDirectionsFit));
                overrideDoorDirectionsFit = value;
                OnPropertyChanged(nameof(OverrideDoorDirectionsFit));
            }
        }

        /// <summary>
        /// Decides whether a door opens into the room, using an exact, case-sensitive match on the
        /// room-function string. Six functions follow their settings, with WC reading
        /// DoorOpensInsideToilet. Kitchen and WalkInCloset always give true and FuseBox always
        /// gives false. Any other string, and null, falls to the discard arm and gives true.
        /// </summary>
        public bool InwardFacingDoor(string roomFunction)
        {
            return roomFunction switch
            {
                "Circulation" => DoorOpensInsideCirculation,
                "Living" => DoorOpensInsideLiving,
                "Bed" => DoorOpensInsideBed,
                "Bath" => DoorOpensInsideBath,
                "WC" => DoorOpensInsideToilet,
                "Storage" => DoorOpensInsideStorage,
                "Kitchen" => true,
                "WalkInCloset" => true,
                "FuseBox" => false,
                _ => true
            };
        }

        public bool DoorOpensInsideCirculation
        {
            get => doorOpensInsideCirculation;
            set
            {
                OnPropertyChanged(nameof(DoorOpensInsideCirculation));
                doorOpensInsideCirculation = value;
                OnPropertyChanged(nameof(DoorOpensInsideCirculation));
            }
        }

        public bool DoorOpensInsideLiving
        {
            get => doorOpensInsideLiving;
            set
            {
                OnPropertyChanged(nameof(DoorOpensInsideLiving));
                doorOpensInsideLiving = value;
                OnPropertyChanged(nameof(DoorOpensInsideLiving));
            }
        }

        public bool DoorOpensInsideBed
        {
            get => doorOpensInsideBed;
            set
            {
                OnPropertyChanged(nameof(DoorOpensInsideBed));
                doorOpensInsideBed = value;
                OnPropertyChanged(nameof(DoorOpensInsideBed));
            }
        }

        public bool DoorOpensInsideBath
        {
            get => doorOpensInsideBath;
            set
            {
                OnPropertyChanged(nameof(DoorOpensInsideBath));
                doorOpensInsideBath = value;
                OnPropertyChanged(nameof(DoorOpensInsideBath));
            }
        }

        public bool DoorOpensInsideToilet
        {
            get => doorOpensInsideToilet;
            set
            {
                OnPropertyChanged(nameof(DoorOpensInsideToilet));
                doorOpensInsideToilet = value;
                OnPropertyChanged(nameof(DoorOpensInsideToilet));
            }
        }

        public bool DoorOpensInsideStorage
        {
            get => doorOpensInsideStorage;
            set
            {
                OnPropertyChanged(nameof(DoorOpensInsideStorage));
                doorOpensInsideStorage = value;
                OnPropertyChanged(nameof(DoorOpensInsideStorage));
            }
        }

        /// <summary>
        /// Turning BakeRooms on forces RoomBoundingWallsRevit on; the reverse direction is handled
        /// in that setter. Example: with walls false, setting this to true stores true and then
        /// sets walls to true. The walls setter's check (!roomBoundingWallsRevit &amp;&amp;
        /// BakeRooms) is then false, so nothing recurses.
        /// </summary>
        public bool BakeRooms
        {
            get => bakeRooms;
            set
            {
                OnPropertyChanged(nameof(BakeRooms));
                bakeRooms = value;
                if (bakeRooms && !RoomBoundingWallsRevit)
                {
                    RoomBoundingWallsRevit = true;
                }
                OnPropertyChanged(nameof(BakeRooms));
            }
        }

        public bool BakeFurniture
        {
            get => bakeFurniture;
            set
            {
                OnPropertyChanged(nameof(BakeFurniture));
                bakeFurniture = value;
                OnPropertyChanged(nameof(BakeFurniture));
            }
        }

        public bool LinkAssetInFutureProject
        {
            get => linkAssetInFutureProject;
            set
            {
                OnPropertyChanged(nameof(LinkAssetInFutureProject));
                linkAssetInFutureProject = value;
                OnPropertyChanged(nameof(LinkAssetInFutureProject));
            }
        }
        public bool JoinInteriorWallsToExterior
        {
            get => joinInteriorWallsToExterior;
            set
            {
                OnPropertyChanged(nameof(JoinInteriorWallsToExterior));
                joinInteriorWallsToExterior = value;
                OnPropertyChanged(nameof(JoinInteriorWallsToExterior));
            }
        }
        public int SelectedWallInteriorIndex
        {
            get => selectedWallInteriorIndex;
            set
            {
                // select index is out of range when falling back to English after temporarily using
                // a different language
                OnPropertyChanged(nameof(SelectedWallInteriorIndex));
                // The index is stored even when it is out of range, so the getter can return an
                // index that the lists do not have. The name and width follow only when Revit is
                // on and the index is valid in both WallNames and RevitWallNames.
                selectedWallInteriorIndex = value;
                // The ?. on the first check makes a null SettingSupportRevit give false, and &&
                // stops before the second check can dereference it.
                if (revit
                    && InRange(SettingSupportRevit?.WallNames, value)
                    && InRange(SettingSupportRevit.RevitWallNames, value))
                {
                    SettingSupportRevit.RevitInteriorWallName = SettingSupportRevit.WallNames[value];
                    // Writes the backing field directly, so the width taken from the matching
                    // RevitWallNames tuple skips the CapValue limits and raises no
                    // SelectedWallWidthInterior event. Only the index events tell a view to
                    // refresh.
                    selectedWallWidthInterior = SettingSupportRevit.RevitWallNames[value].Item2;
                }
                OnPropertyChanged(nameof(SelectedWallInteriorIndex));
            }
        }
        public int SelectedWallExteriorIndex
        {
            get => selectedWallExteriorIndex;
            set
            {
                // select index is out of range when falling back to English after temporarily using
                // a different language
                OnPropertyChanged(nameof(SelectedWallExteriorIndex));
                selectedWallExteriorIndex = value;
                // Unlike the interior index, this checks only RevitWallNames and copies no wall
                // name; only the exterior width follows the selection.
                if (revit && InRange(SettingSupportRevit?.RevitWallNames, value))
                {
                    selectedWallWidthExterior = SettingSupportRevit.RevitWallNames[value].Item2;
                }
                OnPropertyChanged(nameof(SelectedWallExteriorIndex));
            }
        }

        public int SelectedInteriorDoorIndex
        {
            get => selectedInteriorDoorIndex;
            set
            {
                OnPropertyChanged(nameof(SelectedInteriorDoorIndex));
                selectedInteriorDoorIndex = value;
                // Checks both DoorNames and doorNames, because the name comes from the first list
                // and the width from the Item2 of the second.
                if (revit
                    && InRange(SettingSupportRevit?.DoorNames, value)
                    && InRange(SettingSupportRevit.doorNames, value))
                {
                    SettingSupportRevit.RevitInteriorDoorName = SettingSupportRevit.DoorNames[value];
                    // Furniture.doorWidth is static state outside this object, so changing the
                    // interior door index changes what every later reader of that field sees, and
                    // no event is raised for it.
                    Furniture.doorWidth = SettingSupportRevit.doorNames[value].Item2;
                }
                OnPropertyChanged(nameof(SelectedInteriorDoorIndex));
            }
        }

        /// <summary>
        /// Index guard shared by the selection setters. It returns false for a null list, a
        /// negative index, or an index at or past Count; for example, with three names, indexes 0
        /// to 2 pass and 3 fails.
        /// </summary>
        static bool InRange<T>(List<T>? list, int index)
        {
            return list is not null
                && index >= 0
                && index < list.Count;
        }

        /// <summary>
        /// Only stores the index; unlike the interior door, nothing is read from
        /// SettingSupportRevit here.
        /// </summary>
        public int SelectedExteriorDoorIndex
        {
            get => selectedExteriorDoorIndex;
            set
            {
                OnPropertyChanged(nameof(SelectedExteriorDoorIndex));
                selectedExteriorDoorIndex = value;
                OnPropertyChanged(nameof(SelectedExteriorDoorIndex));
            }
        }

        /// <summary>
        /// Runs the value through Common.CapValue with limits 10 and 500, then raises events only
        /// when that result differs from the stored width, so reassigning the same width is silent.
        /// </summary>
        public int SelectedWallWidthInterior
        {
            get => selectedWallWidthInterior;
            set
            {
                int updateValue = Common.CapValue(value, 10, 500);

                if (selectedWallWidthInterior != updateValue)
                {
                    OnPropertyChanged(nameof(SelectedWallWidthInterior));
                    selectedWallWidthInterior = updateValue;
                    OnPropertyChanged(nameof(SelectedWallWidthInterior));
                }
            }
        }
        /// <summary>
        /// Integer division truncates: a width of 100 gives 50, while 75 gives 37, so odd widths
        /// lose half a unit.
        /// </summary>
        public int HalfWallWidthInterior()
        {
            return SelectedWallWidthInterior / 2;
        }
        /// <summary>
        /// Same CapValue limits of 10 and 500 and the same change-only events as the interior
        /// width; the field starts at 200.
        /// </summary>
        public int SelectedWallWidthExterior
        {
            get => selectedWallWidthExterior;
            set
            {
                int updateValue = Common.CapValue(value, 10, 500);

                if (selectedWallWidthExterior != updateValue)
                {
                    OnPropertyChanged(nameof(SelectedWallWidthExterior));
                    selectedWallWidthExterior = updateValue;
                    OnPropertyChanged(nameof(SelectedWallWidthExterior));
                }
            }
        }
        public int HalfWallWidthExterior()
        {
            return SelectedWallWidthExterior / 2;
        }

        /// <summary>
        /// Uses CapValue limits of 100 and 6000 with change-only events; the field starts at 3000.
        /// </summary>
        public int SelectedWallHeight
        {
            get => selectedWallHeight;
            set
            {
                int updateValue = Common.CapValue(value, 100, 6000);

                if (selectedWallHeight != updateValue)
                {
                    OnPropertyChanged(nameof(SelectedWallHeight));
                    selectedWallHeight = updateValue;
                    OnPropertyChanged(nameof(SelectedWallHeight));
                }
            }
        }
        #endregion Bake

        #region Generate
        /// <summary>
        /// The Generate options are plain ints with no range check, and the meaning of each value
        /// is left to the code that reads them.
        /// </summary>
        public int ClosetStyle
        {
            get => closetStyle;
            set
            {
                OnPropertyChanged(nameof(ClosetStyle));
                closetStyle = value;
                OnPropertyChanged(nameof(ClosetStyle));
            }
        }

        public int WcInBathRoom
        {
            get => wcInBathRoom;
            set
            {
                OnPropertyChanged(nameof(WcInBathRoom));
                wcInBathRoom = value;
                OnPropertyChanged(nameof(WcInBathRoom));
            }
        }

        public int MaximizeDoubleBeds
        {
            get => maximizeDoubleBeds;
            set
            {
                OnPropertyChanged(nameof(MaximizeDoubleBeds));
                maximizeDoubleBeds = value;
                OnPropertyChanged(nameof(MaximizeDoubleBeds));
            }
        }

        #endregion Generate

        #region Fit

        /// <summary>
        /// The two path setters fire the event only after the write, unlike most setters here, so
        /// listeners never see the old path during a change.
        /// </summary>
        public string FilePathCustomLibrary
        {
            get => filePathCustomLibrary;
            set
            {
                filePathCustomLibrary = value;
                OnPropertyChanged(nameof(FilePathCustomLibrary));
            }
        }

        public string FolderPathRevitLibrary
        {
            get => folderPathRevitLibrary;
            set
            {
                folderPathRevitLibrary = value;
                OnPropertyChanged(nameof(FolderPathRevitLibrary));
            }
        }

        /// <summary>
        /// The Old* values are plain properties with no event. The matching setter below briefly
        /// puts this value into the field before storing the new one, and nothing in this class
        /// writes the Old* values.
        /// </summary>
        public double OldMinimalAreaLivingRoom { get; set; }
        public double MinimalAreaLivingRoom
        {
            get => minimalAreaLivingRoom;
            set
            {
                // The field first takes OldMinimalAreaLivingRoom and the first event fires with
                // that value visible; then the new value is stored and the second event fires.
                // Example: with Old at 12 and the current value 15, setting 20 lets listeners see
                // 12 on the first event and 20 on the second.
                minimalAreaLivingRoom = OldMinimalAreaLivingRoom;
                OnPropertyChanged(nameof(MinimalAreaLivingRoom));
                minimalAreaLivingRoom = value;
                OnPropertyChanged(nameof(MinimalAreaLivingRoom));
            }
        }

        public double OldMinimalAreaBedroom { get; set; }

        public double MinimalAreaBedroom
        {
            get => minimalAreaBedroom;
            set
            {
                // Same Old-then-new sequence as MinimalAreaLivingRoom, and the same for the other
                // minimal areas and dimensions below.
                minimalAreaBedroom = OldMinimalAreaBedroom;
                OnPropertyChanged(nameof(MinimalAreaBedroom));
                minimalAreaBedroom = value;
                OnPropertyChanged(nameof(MinimalAreaBedroom));
            }
        }

        public double OldMinimalAreaBathroom { get; set; }

        public double MinimalAreaBathroom
        {
            get => minimalAreaBathroom;
            set
            {
                minimalAreaBathroom = OldMinimalAreaBathroom;
                OnPropertyChanged(nameof(MinimalAreaBathroom));
                minimalAreaBathroom = value;
                OnPropertyChanged(nameof(MinimalAreaBathroom));
            }
        }

        public double OldMinimalAreaWC { get; set; }
        public double MinimalAreaWC
        {
            get => minimalAreaWC;
            set
            {
                minimalAreaWC = OldMinimalAreaWC;
                OnPropertyChanged(nameof(MinimalAreaWC));
                minimalAreaWC = value;
                OnPropertyChanged(nameof(MinimalAreaWC));
            }
        }

        public double OldMinimalAreaStorage { get; set; }
        public double MinimalAreaStorage
        {
            get => minimalAreaStorage;
            set
            {
                minimalAreaStorage = OldMinimalAreaStorage;
                OnPropertyChanged(nameof(MinimalAreaStorage));
                minimalAreaStorage = value;
                OnPropertyChanged(nameof(MinimalAreaStorage));
            }
        }

        public double OldMinimalDimensionLivingRoom { get; set; }
        public double MinimalDimensionLivingRoom
        {
            get => minimalDimensionLivingRoom;
            set
            {
                minimalDimensionLivingRoom = OldMinimalDimensionLivingRoom;
                OnPropertyChanged(nameof(MinimalDimensionLivingRoom));
                minimalDimensionLivingRoom = value;
                OnPropertyChanged(nameof(MinimalDimensionLivingRoom));
            }
        }

        public double OldMinimalDimensionBedroom { get; set; }

        public double MinimalDimensionBedroom
        {
            get => minimalDimensionBedroom;
            set
            {
                minimalDimensionBedroom = OldMinimalDimensionBedroom;
                OnPropertyChanged(nameof(MinimalDimensionBedroom));
                minimalDimensionBedroom = value;
                OnPropertyChanged(nameof(MinimalDimensionBedroom));
            }
        }

        public double OldMinimalDimensionBathroom { get; set; }

        public double MinimalDimensionBathroom
        {
            get => minimalDimensionBathroom;
            set
            {
                minimalDimensionBathroom = OldMinimalDimensionBathroom;
                OnPropertyChanged(nameof(MinimalDimensionBathroom));
                minimalDimensionBathroom = value;
                OnPropertyChanged(nameof(MinimalDimensionBathroom));
            }
        }
        public double OldMinimalDimensionWC { get; set; }
        public double MinimalDimensionWC
        {
            get => minimalDimensionWC;
            set
            {
                minimalDimensionWC = OldMinimalDimensionWC;
                OnPropertyChanged(nameof(MinimalDimensionWC));
                minimalDimensionWC = value;
                OnPropertyChanged(nameof(MinimalDimensionWC));
            }
        }
        public double OldMinimalDimensionStorage { get; set; }
        public double MinimalDimensionStorage
        {
            get => minimalDimensionStorage;
            set
            {
                minimalDimensionStorage = OldMinimalDimensionStorage;
                OnPropertyChanged(nameof(MinimalDimensionStorage));
                minimalDimensionStorage = value;
                OnPropertyChanged(nameof(MinimalDimensionStorage));
            }
        }

        public double MinimalScalingFit
        {
            get => minimalScalingFit;
            set
            {
                // The Old and current values both start at HP.minimalScalingFit, so until
                // OldMinimalScalingFit is changed, the first event shows that starting value.
                minimalScalingFit = OldMinimalScalingFit;
                OnPropertyChanged(nameof(MinimalScalingFit));
                minimalScalingFit = value;
                OnPropertyChanged(nameof(MinimalScalingFit));
            }
        }
        public double MaximalScalingFit
        {
            get => maximalScalingFit;
            set
            {
                maximalScalingFit = OldMaximalScalingFit;
                OnPropertyChanged(nameof(MaximalScalingFit));
                maximalScalingFit = value;
                OnPropertyChanged(nameof(MaximalScalingFit));
            }
        }

        public int AmountPlansFit
        {
            get => amountPlansFit;
            set
            {
                // The plan count follows the same Old-then-new sequence as the scaling values,
                // with no check on its range.
                amountPlansFit = OldAmountPlansFit;
                OnPropertyChanged(nameof(AmountPlansFit));
                amountPlansFit = value;
                OnPropertyChanged(nameof(AmountPlansFit));
            }
        }

        /// <summary>
        /// Cleared by ResetFitSelections together with the bed, bath and country flags.
        /// </summary>
        public bool FilterOnPrivateLibrary
        {
            get => filterOnPrivateLibrary;
            set
            {
                OnPropertyChanged(nameof(FilterOnPrivateLibrary));
                filterOnPrivateLibrary = value;
                OnPropertyChanged(nameof(FilterOnPrivateLibrary));
            }
        }
        /// <summary>
        /// The four bed flags are read in order by AllowBeds and set one at a time by SetBeds,
        /// which bypasses these setters.
        /// </summary>
        public bool SelectedBedStudio
        {
            get => selectedBedStudio;
            set
            {
                OnPropertyChanged(nameof(SelectedBedStudio));
                selectedBedStudio = value;
                OnPropertyChanged(nameof(SelectedBedStudio));
            }
        }
        public bool SelectedBedOne
        {
            get => selectedBedOne;
            set
            {
                OnPropertyChanged(nameof(SelectedBedOne));
                selectedBedOne = value;
                OnPropertyChanged(nameof(SelectedBedOne));
            }
        }
        public bool SelectedBedTwo
        {
            get => selectedBedTwo;
            set
            {
                OnPropertyChanged(nameof(SelectedBedTwo));
                selectedBedTwo = value;
                OnPropertyChanged(nameof(SelectedBedTwo));
            }
        }
        public bool SelectedBedThree
        {
            get => selectedBedThree;
            set
            {
                OnPropertyChanged(nameof(SelectedBedThree));
                selectedBedThree = value;
                OnPropertyChanged(nameof(SelectedBedThree));
            }
        }
        /// <summary>
        /// The three bath flags are read in order by AllowBaths and set by SetBaths without events.
        /// </summary>
        public bool SelectedBathOne
        {
            get => selectedBathOne;
            set
            {
                OnPropertyChanged(nameof(SelectedBathOne));
                selectedBathOne = value;
                OnPropertyChanged(nameof(SelectedBathOne));
            }
        }
        public bool SelectedBathTwo
        {
            get => selectedBathTwo;
            set
            {
                OnPropertyChanged(nameof(SelectedBathTwo));
                selectedBathTwo = value;
                OnPropertyChanged(nameof(SelectedBathTwo));
            }
        }
        public bool SelectedBathThree
        {
            get => selectedBathThree;
            set
            {
                OnPropertyChanged(nameof(SelectedBathThree));
                selectedBathThree = value;
                OnPropertyChanged(nameof(SelectedBathThree));
            }
        }
        /// <summary>
        /// SetCountry sets the NL, DE and UK flags through these setters; none of its branches sets
        /// SelectedCountryOther.
        /// </summary>
        public bool SelectedCountryNL
        {
            get => selectedCountryNL;
            set
            {
                OnPropertyChanged(nameof(SelectedCountryNL));
                selectedCountryNL = value;
                OnPropertyChanged(nameof(SelectedCountryNL));
            }
        }
        public bool SelectedCountryDE
        {
            get => selectedCountryDE;
            set
            {
                OnPropertyChanged(nameof(SelectedCountryDE));
                selectedCountryDE = value;
                OnPropertyChanged(nameof(SelectedCountryDE));
            }
        }
        public bool SelectedCountryUK
        {
            get => selectedCountryUK;
            set
            {
                OnPropertyChanged(nameof(SelectedCountryUK));
                selectedCountryUK = value;
                OnPropertyChanged(nameof(SelectedCountryUK));
            }
        }
        public bool SelectedCountryOther
        {
            get => selectedCountryOther;
            set
            {
                OnPropertyChanged(nameof(SelectedCountryOther));
                selectedCountryOther = value;
                OnPropertyChanged(nameof(SelectedCountryOther));
            }
        }
        public bool BakeRevitAssetAsGroup
        {
            get => bakeRevitAssetAsGroup;
            set
            {
                OnPropertyChanged(nameof(BakeRevitAssetAsGroup));
                bakeRevitAssetAsGroup = value;
                OnPropertyChanged(nameof(BakeRevitAssetAsGroup));
            }
        }

        #endregion Fit

        #region Fields

        /// <summary>
        /// Field defaults give a new instance its starting state: rooms, furniture, linking and
        /// interior-to-exterior wall joins are on, and doors open inward except for toilet and
        /// storage.
        /// </summary>
        bool revit;
        bool bake3D;
        bool refurnishConnectingRoom = true;
        bool roomBoundingWallsRevit = true;
        bool overrideDoorDirectionsFit;
        bool doorOpensInsideCirculation = true;
        bool doorOpensInsideLiving = true;
        bool doorOpensInsideBed = true;
        bool doorOpensInsideBath = true;
        bool doorOpensInsideToilet;
        bool doorOpensInsideStorage;
        bool bakeRooms = true;
        bool bakeFurniture = true;
        bool linkAssetInFutureProject = true;
        bool joinInteriorWallsToExterior = true;
        int selectedWallInteriorIndex;
        int selectedWallExteriorIndex;
        int selectedInteriorDoorIndex;
        int selectedExteriorDoorIndex;
        /// <summary>
        /// These literals equal Drawing.defaultWallWidthInterior and defaultWallWidthExterior but
        /// are written separately, so changing one does not change the other.
        /// </summary>
        int selectedWallWidthInterior = 100;
        int selectedWallWidthExterior = 200;
        int selectedWallHeight = 3000;
        int closetStyle;
        int wcInBathRoom;
        int maximizeDoubleBeds;
        string filePathCustomLibrary;
        string folderPathRevitLibrary;
        double minimalAreaLivingRoom;
        double minimalAreaBedroom;
        double minimalAreaBathroom;
        double minimalAreaWC;
        double minimalAreaStorage;
        double minimalDimensionLivingRoom;
        double minimalDimensionBedroom;
        double minimalDimensionBathroom;
        double minimalDimensionWC;
        double minimalDimensionStorage;
        /// <summary>
        /// The fit scaling and plan-count pairs start from HP, so their Old and current values are
        /// equal until one of them is changed.
        /// </summary>
        public double OldMinimalScalingFit { get; set; } = HP.minimalScalingFit;
        double minimalScalingFit = HP.minimalScalingFit;
        public double OldMaximalScalingFit { get; set; } = HP.maximalScalingFit;
        double maximalScalingFit = HP.maximalScalingFit;
        public int OldAmountPlansFit { get; set; } = HP.AmountPlansFit;
        int amountPlansFit = HP.AmountPlansFit;
        bool filterOnPrivateLibrary;
        bool selectedBedStudio;
        bool selectedBedOne;
        bool selectedBedTwo;
        bool selectedBedThree;
        bool selectedBathOne;
        bool selectedBathTwo;
        bool selectedBathThree;
        /// <summary>
        /// Starts at 1 and is left untouched by every reset and clear method in this class.
        /// </summary>
        int selectedCountryIndexGenerate = 1;
        bool selectedCountryNL;
        bool selectedCountryDE;
        bool selectedCountryUK;
        bool selectedCountryOther;
        bool bakeRevitAssetAsGroup;

        #endregion Fields
        /// <summary>
        /// Creates the SettingSupportRevit that the index setters consult, so those lookups can run
        /// as soon as Revit is switched on.
        /// </summary>
        public CustomSettings()
        {
            // Navigation

            SettingSupportRevit = new SettingSupportRevit();
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Copies the delegate to a local before invoking it, so a subscriber removed on another
        /// thread between the check and the call cannot cause a null dereference. With no
        /// subscribers, nothing happens.
        /// </summary>
        protected virtual void OnPropertyChanged
        (
                [System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null
        )
        {
            PropertyChangedEventHandler? handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged Members

        /// <summary>
        /// Clears both the dimensional filters and the fit selections by writing fields directly,
        /// so no PropertyChanged events fire. A bound view needs a separate refresh, such as the
        /// one ClearRoomFilters sends.
        /// </summary>
        public void ResetFitFilters()
        {
            ResetDimensionalFilters();
            ResetFitSelections();
        }

        /// <summary>
        /// Sets every facade requirement to Any and every minimal area and dimension to 0. The Old*
        /// values, the scaling values and the plan count are left as they are.
        /// </summary>
        void ResetDimensionalFilters()
        {
            facadeLivingRoom = PlanFiltering.FacadeRequirement.Any;
            facadeBedroom = PlanFiltering.FacadeRequirement.Any;
            facadeBathroom = PlanFiltering.FacadeRequirement.Any;
            facadeWC = PlanFiltering.FacadeRequirement.Any;
            facadeStorage = PlanFiltering.FacadeRequirement.Any;

            minimalAreaLivingRoom = 0;
            minimalAreaBedroom = 0;
            minimalAreaBathroom = 0;
            minimalAreaWC = 0;
            minimalAreaStorage = 0;

            minimalDimensionLivingRoom = 0;
            minimalDimensionBedroom = 0;
            minimalDimensionBathroom = 0;
            minimalDimensionWC = 0;
            minimalDimensionStorage = 0;
        }

        /// <summary>
        /// Generate filtering resets only the dimensional values; fit selections such as beds,
        /// baths and countries stay as they are.
        /// </summary>
        public void ResetGenerateFilters()
        {
            ResetDimensionalFilters();
        }

        /// <summary>
        /// Clears the bed, bath, country and private-library flags without events. SetBeds,
        /// SetBaths and SetCountry only ever set flags to true, so calling this first makes a new
        /// selection replace the old one.
        /// </summary>
        public void ResetFitSelections()
        {
            selectedBedStudio = false;
            selectedBedOne = false;
            selectedBedTwo = false;
            selectedBedThree = false;

            selectedBathOne = false;
            selectedBathTwo = false;
            selectedBathThree = false;

            selectedCountryNL = false;
            selectedCountryDE = false;
            selectedCountryUK = false;
            selectedCountryOther = false;

            filterOnPrivateLibrary = false;
        }

        /// <summary>
        /// Marker checked by ClearRoomFiltersSavedBeforeTheyWereKept; any value below 1 makes that
        /// method reset the dimensional filters.
        /// </summary>
        public int RoomFiltersKeptSinceVersion { get; set; }

        /// <summary>
        /// With a marker below 1, this clears the dimensional filters and sets the marker to 1, so
        /// every later call returns straight away. It raises no events.
        /// </summary>
        public void ClearRoomFiltersSavedBeforeTheyWereKept()
        {
            if (RoomFiltersKeptSinceVersion >= 1)
            {
                return;
            }
            ResetDimensionalFilters();
            RoomFiltersKeptSinceVersion = 1;
        }
        /// <summary>
        /// Passing string.Empty to PropertyChanged is the INotifyPropertyChanged convention for a
        /// change to all properties, so one event refreshes every binding after the silent reset.
        /// </summary>
        public void ClearRoomFilters()
        {
            ResetDimensionalFilters();
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Returns true when any facade filter reports HasConstraints, or when any minimal area or
        /// dimension is not almost zero by Common.AlmostEqualsZero. It reads the backing fields, so
        /// the Old* values play no part. Example: with every area 0 and only
        /// MinimalDimensionBedroom at 2.7, the result is true.
        /// </summary>
        public bool FilterOnDimensions()
        {
            return
                GetFacadeFilters().Any(filter => filter.HasConstraints)
                || !Common.AlmostEqualsZero(minimalAreaLivingRoom) || !Common.AlmostEqualsZero(minimalAreaBedroom) || !Common.AlmostEqualsZero(minimalAreaBathroom) || !Common.AlmostEqualsZero(minimalAreaWC) || !Common.AlmostEqualsZero(minimalAreaStorage)
                || !Common.AlmostEqualsZero(minimalDimensionLivingRoom) || !Common.AlmostEqualsZero(minimalDimensionBedroom) || !Common.AlmostEqualsZero(minimalDimensionBathroom) || !Common.AlmostEqualsZero(minimalDimensionWC) || !Common.AlmostEqualsZero(minimalDimensionStorage);
        }

        /// <summary>
        /// Element i is the flag for i + 1 bathrooms, matching SetBaths; for example, SetBaths(2)
        /// sets element 1.
        /// </summary>
        public bool[] AllowBaths()
        {
            return new[]
            {
                selectedBathOne,
                selectedBathTwo,
                selectedBathThree
            };
        }

        /// <summary>
        /// Element i is the flag for i bedrooms, with element 0 the studio, matching SetBeds.
        /// </summary>
        public bool[] AllowBeds()
        {
            return new[]
            {
                selectedBedStudio,
                selectedBedOne,
                selectedBedTwo,
                selectedBedThree
            };
        }

        /// <summary>
        /// Only adds to the selection: counts 0 to 3 set one flag to true without events and leave
        /// the others alone, and any other count, whether negative or above 3, changes nothing.
        /// </summary>
        public void SetBeds(int beds)
        {
            if (beds == 0)
            {
                selectedBedStudio = true;
                return;
            }
            if (beds == 1)
            {
                selectedBedOne = true;
                return;
            }
            if (beds == 2)
            {
                selectedBedTwo = true;
                return;
            }
            if (beds == 3)
            {
                selectedBedThree = true;
            }
        }

        /// <summary>
        /// Accepts 1 to 3. Zero and any other count leave every bath flag unchanged, because there
        /// is no flag for zero bathrooms.
        /// </summary>
        public void SetBaths(int baths)
        {
            if (baths == 1)
            {
                selectedBathOne = true;
                return;
            }
            if (baths == 2)
            {
                selectedBathTwo = true;
                return;
            }
            if (baths == 3)
            {
                selectedBathThree = true;
            }
        }

        /// <summary>
        /// Unlike SetBeds and SetBaths, this writes through the properties of the shared instance
        /// in CustomSettingsPresenter, so events fire and the flag is set on that instance. Any
        /// country value other than NL, DE and UK sets nothing.
        /// </summary>
        public void SetCountry(PlanLibrary.Meta.Country country)
        {
            if (country == PlanLibrary.Meta.Country.NL)
            {
                CustomSettingsPresenter.CustomSettings.SelectedCountryNL = true;
                return;
            }
            if (country == PlanLibrary.Meta.Country.DE)
            {
                CustomSettingsPresenter.CustomSettings.SelectedCountryDE = true;
                return;
            }
            if (country == PlanLibrary.Meta.Country.UK)
            {
                CustomSettingsPresenter.CustomSettings.SelectedCountryUK = true;
                return;
            }
        }

        public int SelectedCountryIndexGenerate
        {
            get => selectedCountryIndexGenerate;
            set
            {
                OnPropertyChanged(nameof(SelectedCountryIndexGenerate));
                selectedCountryIndexGenerate = value;
                OnPropertyChanged(nameof(SelectedCountryIndexGenerate));
            }
        }

        public string EmailAddress { get; set; } = null!;

        public int LicenseType { get; set; }
    }

    /// <summary>
    /// Holds one CustomSettings shared through the static property; Load replaces it and Save
    /// writes it to a file.
    /// </summary>
    public static class CustomSettingsPresenter
    {
        static CustomSettings? _customSettings;
        public static CustomSettings CustomSettings
        {
            get
            {
                // ??= creates a default instance on the first read, or whenever the field has been
                // set to null, so this getter never returns null.
                return _customSettings ??= new CustomSettings();
            }
            set
            {
                _customSettings = value;
            }
        }

        /// <summary>
        /// Replaces the shared instance with whatever the deserializer returns. Subscribers stay
        /// attached to the previous object. If the result is null, the next read of CustomSettings
        /// creates a default instance.
        /// </summary>
        public static void Load(string filePath)
        {
            _customSettings = global::Utils.IO.DeserializedObjectFromFilePath<CustomSettings>(filePath, false);
        }

        /// <summary>
        /// Reads the field rather than the property, so no instance is created here. Any exception
        /// from writing is caught and discarded, leaving the caller no sign that the save failed.
        /// </summary>
        public static void Save(
            string filePath
        )
        {
            try
            {
                global::Utils.IO.SaveSerialized(_customSettings, filePath, false);
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Shared drawing sizes: the const values are fixed at compile time, while the static ints can
    /// be changed at run time.
    /// </summary>
    public static class Drawing
    {
        public const int glassWidth = 60;
        public const int defaultWallWidthInterior = 100;
        public const int defaultWallWidthExterior = 200;
        public static int facadeExtension = 300;
        public static int minWindowWidth = 300;
        /// <summary>
        /// Computed once, when the class is initialised, from the starting values: 300 * 2 + 300 =
        /// 900. Static initialisers run in declaration order, so both inputs are set first, but
        /// later changes to facadeExtension or minWindowWidth do not update this value.
        /// </summary>
        public static int minFacadeLengthForWindow = (facadeExtension * 2) + minWindowWidth;
        public static int kitchenHeight = 920;
        public static int closetHeight = 1800;
    }
}
