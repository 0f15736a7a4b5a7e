/*
 * Plan model that generates plans from a boundary, facades and an entrance point. The constructor
 * suggests a room program, wires the Results collection and sets the number of generation tries.
 * FindPlans clears the collections and runs Generate, which fills Plans and Results, while the
 * Results handler tracks progress and ends the loading state at the last try. FilterPlans later
 * checks the kept GeneratedUniquePlans against the current settings again without generating
 * anything.
 */
namespace WPF.Model {
    using ClipperLib;

    using Geometry;

    using global::Utils;

    using InputFeedback;

    using Planning.Generate;
    using Planning.Generate.Input;

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    using Dorvomex;
    using Dorvomex.Entities;
    using Dorvomex.Settings;

    using Cursors = System.Windows.Input.Cursors;

    internal class PlanModelGenerate : PlanModel {
        internal override Tuple<bool, string> FindPlans() {
            // PlanIndex and all three collections are reset before generating, so results from an
            // earlier run are dropped.
            PlanIndex = 0;
            
            Results.Clear();
            Plans.Clear();
            GeneratedUniquePlans.Clear();

            // Only the first entrance point is used, and First throws if inputGeometry has none.
            Planning.Generate.Input.Geometry geometry = new Planning.Generate.Input.Geometry(inputGeometry.boundary, inputGeometry.facades, inputGeometry.entrancePoints.First(), Overrides);
            string country = CountryEnumToString(countries[Settings.SelectedCountryIndexGenerate]);
            
            Preferences preferences = new Preferences(GetGenerateProgram(), country);
            Planning.Generate.Input.Input input = new Planning.Generate.Input.Input(geometry, preferences, new Planning.Generate.Input.Settings(true, 0), CustomSettingsPresenter.CustomSettings.EmailAddress);

            // Loading is switched on before the run; Results_CollectionChanged switches it off
            // when the last try's result arrives.
            LoadingResultsGenerate = true;
            ShowPlanCount = false;

            // Generate writes into this model's own Plans and Results, so each added result
            // reaches Results_CollectionChanged.
            Generate generate = new Generate(input, Plans, Results);
            generate.RunMultiple(GenerateTries);

            Mouse.OverrideCursor = Cursors.Wait;
            GeneratedUniquePlans = generate.GeneratedUniquePlans;
            return Tuple.Create(true, "ok");
        }

        /// <summary>
        /// Filters currently loaded plans according to hard settings constraints.
        /// </summary>
        internal void FilterPlans() {
            // Reset before the early return as well, so PlanIndex is 0 even when nothing is
            // filtered.
            PlanIndex = 0;

            // Filter previously generated unique plans
            if (GeneratedUniquePlans.Count == 0) {
                return;
            }

            ObservableCollection<Plan> FilteredPlans = new ObservableCollection<Plan>();
            foreach (Plan plan in GeneratedUniquePlans) {
                if (Generate.ValidatePlanAgainstSettings(plan)) {
                    // Each accepted plan is completed before it is added. Rejected plans stay in
                    // GeneratedUniquePlans, so a later, looser filter can bring them back.
                    ParseInput.CompletePlan(plan, false);
                    FilteredPlans.Add(plan);
                }
            }
            
            // Plans is cleared and refilled rather than replaced, so the same ObservableCollection
            // instance keeps its subscribers.
            Plans.Clear();
            foreach (Plan plan in FilteredPlans) {
                Plans.Add(plan);
            }
            
            ShowPlanCount = Plans.Count > 0;
        }
        
        private void SetSuggestedProgram(PFPolygon boundary, List<PFPolyline> facades, PFPoint entrancePoint) {
            Dictionary<string, int> program = PredictProgram.Run(boundary, facades, entrancePoint, countries[SelectedCountryGenerateIndex]);

            // The bed count maps straight to an index, while the bath index is one less: a
            // predicted 2 baths gives index 1, and GetGenerateProgram adds the 1 back. Every key
            // read here must be in the returned dictionary, or the indexer throws.
            SelectedBedGenerateIndex = program["Bed"];
            SelectedBathGenerateIndex = program["Bath"] - 1; // selectedIndex starts at 0
            GenerateWC = program["WC"] > 0;
            GenerateStorage = program["Storage"] > 0;
            GenerateKitchen = program["Kitchen"] > 0;
            GenerateWalkInCloset = program["WalkInCloset"] > 0;
            GenerateMeterbox = program["FuseBox"] > 0;
        }

        public PlanModelGenerate(PFPolygon boundary, List<PFPolyline> facades, PFPoint entrancePoint, bool revit) : base(revit) {
            CustomSettingsPresenter.CustomSettings.ResetGenerateFilters();
            inputGeometry = new InputGeometry(boundary, facades, entrancePoint);
            this.Furnish = false;
            
            // Set before SetSuggestedProgram, which reads it to pick the country for the
            // prediction.
            this.SelectedCountryGenerateIndex = CustomSettingsPresenter.CustomSettings.SelectedCountryIndexGenerate;
            SetSuggestedProgram(boundary, facades, entrancePoint);

            // The handler is attached before anything can add to Results, so progress counting
            // starts with the first result.
            Results = new ObservableCollection<bool>();
            Results.CollectionChanged += Results_CollectionChanged;
            Plans = new ObservableCollection<Plan>();

            int tries = GenerationTriesByLicense(CustomSettingsPresenter.CustomSettings.LicenseType);
            GenerateTries = tries;
            // Also written to the static Planning.Generate.Settings.maxTries, which the Results
            // handler compares against; because it is static, every instance shares it.
            Planning.Generate.Settings.maxTries = tries;
        }
        
        private static int GenerationTriesByLicense(int licenseType) {
            // License type 0 gets 16 tries, and any other value gets 24.
            return licenseType == 0 ? 16 : 24;
        }
        
        /// <summary>
        /// Listens to changes to Results collection and updates progressbar state accordingly.
        /// </summary>
        /// <param name="sender">Observable collection</param>
        /// <param name="e">Collection changed args</param>
        private void Results_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            // With 16 tries, the 16th result lands at index 15 and ends loading. A Clear raises a
            // reset whose NewStartingIndex is -1, so it never matches, and the count below drops
            // to 0.
            if (e.NewStartingIndex == Planning.Generate.Settings.maxTries-1) { 
                LoadingResultsGenerate = false;
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            GenerateResultCount = ((ObservableCollection<bool>)sender).Count;
        }
        
        internal Program GetGenerateProgram() {
            // The bath index gets back the 1 that SetSuggestedProgram took off, and the
            // optional-room flags go through Common.ToInt.
            return new Program(SelectedBedGenerateIndex, SelectedBathGenerateIndex+1, Common.ToInt(GenerateWC), Common.ToInt(GenerateStorage), Common.ToInt(GenerateKitchen), Common.ToInt(GenerateWalkInCloset), Common.ToInt(GenerateMeterbox), 0);
        }

        private static string CountryEnumToString(Dorvomex.PlanLibrary.Meta.Country country) {
            switch (country) {
                case Dorvomex.PlanLibrary.Meta.Country.NL:
                    return "Netherlands";
                case Dorvomex.PlanLibrary.Meta.Country.DE:
                    return "Germany";
                case Dorvomex.PlanLibrary.Meta.Country.GB:
                    return "United Kingdom";
                case Dorvomex.PlanLibrary.Meta.Country.SE:
                    return "Sweden";
                case Dorvomex.PlanLibrary.Meta.Country.AT:
                    return "Austria";
                case Dorvomex.PlanLibrary.Meta.Country.BE:
                    return "Belgium";
                case Dorvomex.PlanLibrary.Meta.Country.CH:
                    return "Switzerland";
                case Dorvomex.PlanLibrary.Meta.Country.DK:
                    return "Denmark";
                case Dorvomex.PlanLibrary.Meta.Country.NO:
                    return "Norway";
                case Dorvomex.PlanLibrary.Meta.Country.ES:
                    return "Spain";
                case Dorvomex.PlanLibrary.Meta.Country.FR:
                    return "France";
                default:
                    return "Other";
            }
        }
        internal override Tuple<bool, string> MakePlan() {
            // Discards the result of FindPlans and always returns (true, "").
            this.FindPlans();
            return Tuple.Create(true, "");
        }
        #region fields
        public List<Planning.Generate.Input.Override> Overrides { get; set; } = new List<Planning.Generate.Input.Override>();
        public ObservableCollection<bool> Results { get; set; }
        
        /// <summary>
        /// Source for FilterPlans; it is replaced with the generator's list after each FindPlans
        /// run.
        /// </summary>
        public List<Plan> GeneratedUniquePlans = new List<Plan>(); // previously generated plans
        #endregion
    }
}
