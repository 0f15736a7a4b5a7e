using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Geometry;
using PluginUtils;
using Dorvomex.Entities;
using Dorvomex.RevitAsset.Asset;
using Dorvomex.RevitAsset.Filter;

namespace WPF.Model
{
    /// <summary>
    /// Fits library plans into the picked input through Planning.FindPlans, as PlanModelGenerate
    /// generates them. The plans stay in the turned frame of the fit and Rotation holds that turn,
    /// so the drawer turns them back onto the input.
    /// </summary>
    public class PlanModelFit : PlanModel
    {
        /// <summary>
        /// The Revit asset library of the asset fit, from which the window builds its room filters.
        /// </summary>
        public Library AssetLibrary { get; set; }
        public FilterManager AssetFilterManager { get; set; }

        public PlanModelFit(PFPolygon boundary, List<PFPolyline> facades, IEnumerable<PFPoint> entrancePoints, IEnumerable<PFLine> entranceLines, bool revit, Library assetLibrary = null) : base(revit)
        {
            inputGeometry = new InputGeometry(boundary, facades, entrancePoints, entranceLines);
            AssetLibrary = assetLibrary;
            Plans = new ObservableCollection<Plan>();
        }

        /// <summary>
        /// Fits the plan library next to the plug-in (Assets) into the input with the current
        /// settings and shows the first plan found.
        /// </summary>
        internal override Tuple<bool, string> FindPlans()
        {
            var findPlans = new Planning.FindPlans(inputGeometry.boundary, inputGeometry.entrancePoints, inputGeometry.entranceLines,
                inputGeometry.facades, Utilities.GetAssetsPath(), inputGeometry.boundary.ToPolygon2D());
            var result = findPlans.Compute();

            Rotation = findPlans.Input.Rotation;
            PlanIndex = 0;
            Plans = new ObservableCollection<Plan>(result.Plans);
            plan = Plans.FirstOrDefault();
            return Tuple.Create(Plans.Any(), result.Feedback);
        }

        internal override Tuple<bool, string> MakePlan() => FindPlans();
    }
}
