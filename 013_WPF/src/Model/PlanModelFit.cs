using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Geometry;
using Geometry.Float;
using PluginUtils;
using Dorvomex.Entities;
using Dorvomex.RevitAsset.Asset;
using Dorvomex.RevitAsset.Filter;
using Dorvomex.Settings;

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
        /// settings and shows the first plan found; with an asset library, fits its assets instead.
        /// </summary>
        internal override Tuple<bool, string> FindPlans()
        {
            if (AssetLibrary != null)
            {
                return FindAssetPlans();
            }

            var findPlans = new Planning.FindPlans(inputGeometry.boundary, inputGeometry.entrancePoints, inputGeometry.entranceLines,
                inputGeometry.facades, Utilities.GetAssetsPath(), inputGeometry.boundary.ToPolygon2D());
            var result = findPlans.Compute();

            Rotation = findPlans.Input.Rotation;
            PlanIndex = 0;
            Plans = new ObservableCollection<Plan>(result.Plans);
            plan = Plans.FirstOrDefault();
            return Tuple.Create(Plans.Any(), result.Feedback);
        }

        /// <summary>
        /// Assets are fitted whole (their Revit elements are copied as they are, so no scaling):
        /// each asset that passes the room filters is mirrored or not, turned by quarter turns about
        /// the origin and snapped corner by corner onto the input's bounding box, as the library fit
        /// does, and scored by the overlap (intersection over union) of its fit boundary with the
        /// input. The best placement per asset and mirror stays, best first, capped like the library
        /// fit. The fitted copies lie in the input's own frame, so Rotation is 0, and each
        /// AssetReference holds the mirror, turn (radians) and move (mm) that bring the asset from
        /// its file onto the input, in that order, as the bake's Revit transform applies them.
        /// </summary>
        private Tuple<bool, string> FindAssetPlans()
        {
            var input = inputGeometry.boundary.ToPolygon2D();
            var fits = Enumerable.Range(0, AssetLibrary.Assets.Count)
                .Where(a => AssetFilterManager == null || AssetFilterManager.Passes(AssetLibrary.Assets[a]))
                .SelectMany(a => new[] { false, true }.SelectMany(mirror => Enumerable.Range(0, 4).SelectMany(quarterTurns => SnapAsset(input, a, mirror, quarterTurns * Math.PI / 2))))
                .GroupBy(f => new { f.AssetIndex, f.Transform.MirrorYZ })
                .Select(group => group.OrderByDescending(f => f.Score).First())
                .Where(f => f.Score > 0)
                .OrderByDescending(f => f.Score)
                .Take(CustomSettingsPresenter.CustomSettings.AmountPlansFit);

            Rotation = 0;
            PlanIndex = 0;
            Plans = new ObservableCollection<Plan>(fits.Select(f =>
            {
                var asset = AssetLibrary.Assets[f.AssetIndex].DeepCopy();
                asset.Transform(f.Transform);
                return new Plan(new AssetPlan(asset, f));
            }));
            plan = Plans.FirstOrDefault();
            return Tuple.Create(Plans.Any(), Plans.Any() ? "Successful" : "No asset fits the input");
        }

        /// <summary>
        /// The four placements of one mirrored and turned asset, corner i of its boundary's box on
        /// corner i of the input's box.
        /// </summary>
        private IEnumerable<AssetReference> SnapAsset(Polygon2D input, int assetIndex, bool mirror, double rotation)
        {
            var fitGeometry = AssetLibrary.Assets[assetIndex].FitGeometry.DeepCopy();
            if (mirror)
                fitGeometry.MirrorYZ();
            fitGeometry.Rotate(rotation);

            var corners = fitGeometry.Boundary.MakeBoundingBox().Corners();
            var inputCorners = input.MakeBoundingBox().Corners();
            for (int i = 0; i < corners.Length; i++)
            {
                var translation = inputCorners[i] - corners[i];
                var boundary = fitGeometry.Boundary.DeepCopy();
                boundary.Translate(translation);
                yield return new AssetReference(GeoFloat.JI(input, boundary), mirror, rotation, translation, assetIndex);
            }
        }

        internal override Tuple<bool, string> MakePlan() => FindPlans();
    }
}
