/*
 * Abstract WPF view-model that holds the options for generating floor plans and the plan currently
 * on display. Each bindable property raises PropertyChanged so the UI updates. Changing the
 * bedroom count, bathroom count or any optional room marks the regenerate button as clickable. The
 * constructor loads the custom settings and sets the model directory, so it runs before anything
 * reads Settings. Subclasses build plans through MakePlan and FindPlans, while PlaceNewDoor and
 * UpdateAfterSettingsUpdate edit the public plan field, which must be assigned before either is
 * called.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using WPF.Annotations;
using ClipperLib;
using System.Collections.ObjectModel;
using Dorvomex.DoorPlacing.PlacePoint;
using Planning.Filters;
using Dorvomex.Entities;
using Dorvomex.Settings;
using Dorvomex.PlanLibrary;
using Dorvomex.PlanLibrary.Meta;
using Dorvomex.Furnishing;
using System;
using System.Collections.Generic;
using Utils;
using Dorvomex;
using Geometry;
using PluginUtils;

namespace WPF.Model
{
    public abstract class PlanModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Order matters: countriesGenerate is built from this array position by position, so an
        /// index chosen in the UI maps to the same entry here.
        /// </summary>
        public static readonly Country[] countries = new Country[]
        {
            Country.DE,
            Country.NL,
            Country.ES,
            Country.DK,
            Country.US,
            Country.GB,
            Country.IT,
            Country.PT,
            Country.SE,
            Country.PL,
            Country.BE,
            Country.Other
        };

        /// <summary>
        /// Static initializers run in textual order, so countries is already filled when this
        /// Select runs; moving this line above countries would make Select run on null and throw.
        /// </summary>
        private static readonly string[] countriesGenerate = countries.Select(c => c.ToString()).ToArray();
        /// <summary>
        /// Index into CountriesGenerate; the default 0 selects the first entry, DE.
        /// </summary>
        private int selectedCountryGenerateIndex = 0;

        /// <summary>
        /// Index 0 is "Studio", so any index above 0 selects that many bedrooms.
        /// </summary>
        private static readonly List<string> bedNamesGenerate =
            new List<string>
            {
                "Studio",
                "1",
                "2",
                "3",
                "4"
            };

        /// <summary>
        /// Unlike the bedroom list there is no zero entry, so index 0 means one bathroom.
        /// </summary>
        private static readonly List<string> bathNamesGenerate =
            new List<string>
            {
                "1",
                "2",
                "3",
                "4"
            };

        /// <summary>
        /// The default 1 selects "1" in bedNamesGenerate, not "Studio".
        /// </summary>
        private int selectedBedGenerateIndex = 1;
        private int selectedBathGenerateIndex = 0;
        private bool generateWC = false;
        private bool generateStorage = false;
        private bool generateKitchen = false;
        private bool generateWalkInCloset = false;
        private bool generateMeterbox = false;
        /// <summary>
        /// Set to true by each generation-option setter below; nothing in this class sets it back
        /// to false.
        /// </summary>
        private bool reGenerateButtonClickable = false;
        private bool loadingResultsGenerate = false;
        private int generateResultCount = 0;
        private int planIndex = 0;

        public Plan plan;

        private ObservableCollection<Plan> plans = null;

        public string[] CountriesGenerate => countriesGenerate;

        public int SelectedCountryGenerateIndex
        {
            get => selectedCountryGenerateIndex;
            // Besides notifying, the setter copies the index into the shared custom settings so it
            // is stored with them; it does not mark the regenerate button clickable.
            set
            {
                OnPropertyChanged("SelectedCountryGenerateIndex");
                selectedCountryGenerateIndex = value;
                CustomSettingsPresenter.CustomSettings.SelectedCountryIndexGenerate = value;

            }
        }

        public List<string> BedNamesGenerate => bedNamesGenerate;

        /// <summary>
        /// Same pattern as the other option setters: store, notify, then enable regeneration, so
        /// the UI can offer to regenerate after any option change.
        /// </summary>
        public int SelectedBedGenerateIndex
        {
            get => selectedBedGenerateIndex;
            set
            {
                selectedBedGenerateIndex = value;
                OnPropertyChanged("SelectedBedGenerateIndex");
                ReGenerateButtonClickable = true;
            }
        }

        public List<string> BathNamesGenerate => bathNamesGenerate;

        public int SelectedBathGenerateIndex
        {
            get => selectedBathGenerateIndex;
            set
            {
                selectedBathGenerateIndex = value;
                OnPropertyChanged("SelectedBathGenerateIndex");
                ReGenerateButtonClickable = true;
            }
        }

        public bool GenerateWC
        {
            get => generateWC;
            set
            {
                generateWC = value;
                OnPropertyChanged("GenerateWC");
                ReGenerateButtonClickable = true;
            }
        }

        public bool GenerateStorage
        {
            get => generateStorage;
            set
            {
                generateStorage = value;
                OnPropertyChanged("GenerateStorage");
                ReGenerateButtonClickable = true;
            }
        }

        public bool GenerateKitchen
        {
            get => generateKitchen;
            set
            {
                generateKitchen = value;
                OnPropertyChanged("GenerateKitchen");
                ReGenerateButtonClickable = true;
            }
        }

        public bool GenerateWalkInCloset
        {
            get => generateWalkInCloset;
            set
            {
                generateWalkInCloset = value;
                OnPropertyChanged("GenerateWalkInCloset");
                ReGenerateButtonClickable = true;
            }
        }

        public bool GenerateMeterbox
        {
            get => generateMeterbox;
            set
            {
                generateMeterbox = value;
                OnPropertyChanged("GenerateMeterbox");
                ReGenerateButtonClickable = true;
            }
        }

        public bool ReGenerateButtonClickable
        {
            get => reGenerateButtonClickable;
            set
            {
                reGenerateButtonClickable = value;
                OnPropertyChanged("ReGenerateButtonClickable");
            }
        }

        /// <summary>
        /// Furnish is passed to every plan update in UpdateAfterSettingsUpdate; Rotation is negated
        /// in GetRotatedPlan.
        /// </summary>
        public bool Furnish { get; set; }
        public double Rotation { get; set; }

        /// <summary>
        /// Defaults to 8; this class only stores it and notifies.
        /// </summary>
        private int generateTries = 8;
        public int GenerateTries
        {
            get => generateTries;
            set
            {
                generateTries = value;
                OnPropertyChanged("GenerateTries");
            }
        }

        public bool LoadingResultsGenerate
        {
            get => loadingResultsGenerate;
            set
            {
                loadingResultsGenerate = value;
                OnPropertyChanged("LoadingResultsGenerate");
            }
        }

        public int GenerateResultCount
        {
            get => generateResultCount;
            set
            {
                generateResultCount = value;
                OnPropertyChanged("GenerateResultCount");
            }
        }
        
        /// <summary>
        /// Backed by showPlanCount, which is declared further down and defaults to true.
        /// </summary>
        public bool ShowPlanCount
        {
            get => showPlanCount;
            set
            {
                showPlanCount = value;
                OnPropertyChanged("ShowPlanCount");
            }
        }
        
        public int PlanIndex
        {
            get => planIndex;
            set
            {
                planIndex = value;
                OnPropertyChanged("PlanIndex");
            }
        }

        /// <summary>
        /// Notifies only when the whole collection is replaced; adding or removing items is
        /// reported by the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<Plan> Plans
        {
            get => plans;
            set
            {
                plans = value;
                OnPropertyChanged("Plans");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the Settings setter can call
        /// OnPropertyChanged() with no argument and raise "Settings".
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Loads the custom settings before setting the Revit flag on them, since the flag is
        /// written onto the object that Load provides.
        /// </summary>
        protected PlanModel(bool revit)
        {
            filter = new PlanFilter();
            CustomSettingsPresenter.Load(Utilities.GetCustomSettingsPath("TorbeFen"));
            CustomSettingsPresenter.CustomSettings.Revit = revit;
            HP.modelDirectory = Utilities.GetModelsPath();
        }

        /// <summary>
        /// Calls Rotate on the stored plan about Geo.origin by minus Rotation and returns that same
        /// plan object, so a Rotation of 90 passes -90.
        /// </summary>
        public Plan GetRotatedPlan()
        {
            plan.Rotate(Geo.origin, -Rotation);
            return plan;
        }

        /// <summary>
        /// The result pairs a success flag with a message for the caller.
        /// </summary>
        internal abstract Tuple<bool, string> MakePlan();
        
        /// <summary>
        /// The default reports success with an empty message, so subclasses that do not search for
        /// plans need not override it.
        /// </summary>
        internal virtual Tuple<bool, string> FindPlans() => new Tuple<bool, string>(true, "");
        /// <summary>
        /// Used in the drag door handling.
        /// </summary>
        public void PlaceNewDoor(IntPoint mouseToPlanPoint, int roomIndexToReplaceDoors)
        {
            var roomToReplaceDoorsIn = this.plan.Rooms[roomIndexToReplaceDoors];
            var options = roomToReplaceDoorsIn.DoorDesigner.DoorOptions;
            var closestPoint = new IntPoint();
            // Nearest-option search: each option's line is projected onto by CPPoint, and the
            // option whose projected point lies closest to the mouse wins; the strict < keeps the
            // first option on a tie. The code expects at least one door option, because index 0 is
            // used after the loop.
            double minDist = double.MaxValue;
            int indexMinDistance = 0;
            for (int i = 0; i < options.Count; i++)
            {
                IntPoint cpOnLine = options[i].Line.CPPoint(mouseToPlanPoint);
                double distToOption = Geo.Distance(cpOnLine, mouseToPlanPoint);
                if (distToOption < minDist)
                {
                    minDist = distToOption;
                    indexMinDistance = i;
                    closestPoint = cpOnLine;
                }
            }

            // The guiding boundary depends on both this room and the room that the chosen option
            // connects to.
            var p = plan.GetBoundaryForDoorGuiding(roomIndexToReplaceDoors,
                roomToReplaceDoorsIn.DoorDesigner.DoorOptions[indexMinDistance].IndexConnectingRoom);
            
            // The new entrance sits on the projected point, not the raw mouse point, and faces
            // inward or outward as the settings give for this room's function.
            roomToReplaceDoorsIn.Entrance =
                    new DoorPoint(closestPoint, p,
                        CustomSettingsPresenter.CustomSettings.InwardFacingDoor(roomToReplaceDoorsIn.RoomFunction),
                        FurnitureType.Door);
            
            // Runs after the new entrance is assigned, so the best option index is worked out from
            // the new door.
            roomToReplaceDoorsIn.UpdateBestDoorOptionIndex();
            
            // The room that received the door is always refurnished; the connecting room is
            // handled only under the setting below.
            plan.ReFurnishRoom(roomIndexToReplaceDoors);
            
            // The connecting room is refurnished only when this setting is on and the new door
            // point affects its furniture.
            if (CustomSettingsPresenter.CustomSettings.RefurnishConnectingRoom)
            {
                // Recorded before refurnishing, because ReFurnishRoom replaces the options this
                // count is read from.
                bool connectingRoomHadFurniture =
                    plan.Rooms[roomToReplaceDoorsIn.DoorDesigner.DoorOptions[indexMinDistance].IndexConnectingRoom]
                        .FurnitureDesigner.FurnitureOptions.Count > 0;
                bool refurnish = plan.Rooms[roomToReplaceDoorsIn.DoorDesigner.DoorOptions[indexMinDistance].IndexConnectingRoom].DoesConnectingDoorInfluenceFurniture(roomToReplaceDoorsIn.Entrance.Point.ToIntPoint());
                
                if (refurnish)
                {
                    if (connectingRoomHadFurniture)
                    {
                        // The current set is kept so that, after refurnishing, the option closest
                        // to it becomes preferred and the layout changes as little as possible;
                        // this is skipped when refurnishing yields no options.
                        var previous = plan.Rooms[roomToReplaceDoorsIn.DoorDesigner.DoorOptions[indexMinDistance].IndexConnectingRoom].FurnitureDesigner.Current();
                        plan.ReFurnishRoom(roomToReplaceDoorsIn.DoorDesigner.DoorOptions[indexMinDistance]
                            .IndexConnectingRoom);
                        if (plan.Rooms[roomToReplaceDoorsIn.DoorDesigner.DoorOptions[indexMinDistance].IndexConnectingRoom]
                                .FurnitureDesigner.FurnitureOptions.Count > 0)
                        {
                            plan.Rooms[roomToReplaceDoorsIn.DoorDesigner.DoorOptions[indexMinDistance].IndexConnectingRoom]
                                .FurnitureDesigner.SetPreferredFurnitureSetToClosest(previous);
                        }
                    }
                    else
                    {
                        // With no earlier furniture there is nothing to match, so the room is
                        // simply refurnished.
                        plan.ReFurnishRoom(roomToReplaceDoorsIn.DoorDesigner.DoorOptions[indexMinDistance]
                            .IndexConnectingRoom);
                    }
                }
            }
        }

        private bool showPlanCount = true;

        /// <summary>
        /// Reads and writes the static CustomSettingsPresenter.CustomSettings, so every PlanModel
        /// instance shares the same settings object.
        /// </summary>
        public CustomSettings Settings
        {
            get => CustomSettingsPresenter.CustomSettings;
            set
            {
                CustomSettingsPresenter.CustomSettings = value;
                OnPropertyChanged();
            }
        }

        public PlanFilter filter;

        public InputGeometry inputGeometry;

        /// <summary>
        /// Each flag works on its own and they run in a fixed order, doors first, then bathrooms,
        /// then bedrooms; each update receives the current Furnish value.
        /// </summary>
        public void UpdateAfterSettingsUpdate(bool updateDoorDirections, bool updateBathrooms, bool updateBedrooms)
        {
            if (updateDoorDirections)
            {
                plan.UpdateDoorDirections(Furnish);
            }

            if (updateBathrooms)
            {
                plan.UpdateBathrooms(Furnish);
            }

            if (updateBedrooms)
            {
                plan.UpdateBedroomFurnishing(Furnish);
            }
        }
    }
}
