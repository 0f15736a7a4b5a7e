using System.Collections.Generic;
using System.Windows.Interop;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dorvomex.Entities;
using Dorvomex.RevitAsset.Asset;
using Dorvomex.Settings;
using JalneTix.Shared;

namespace JalneTix
{
    /// <summary>
    /// The fit shared by Plan Fit and Fit Revit Asset: the input is picked, the fit window opens on
    /// it (again after every repick it asks for), and the plan chosen there is baked. Only
    /// ChoosePlan touches WPF.
    /// </summary>
    public static class FitCommands
    {
        public static Result RunFitCommand(ExternalCommandData commandData, CommandShared commandShared, Utils.CommandType commandType)
        {
            Result result = commandShared.CreateDocUtils();
            if (result != Result.Succeeded)
                return result;
            InputUserFit input = FetchInput(commandShared.docUtils);
            if (input == null)
                return Result.Cancelled;
            Library assetLibrary = commandType == Utils.CommandType.FitRevitAsset
                ? Shared.Utils.LoadRevitAssetLibrary(CustomSettingsPresenter.CustomSettings)
                : null;
            Plan plan = ChoosePlan(input, commandType, assetLibrary);
            if (plan == null)
                return Result.Cancelled;
            return BakePlan(commandShared.uiApp, input, plan, commandType);
        }

        /// <summary>
        /// The boundary by a point inside a room and the entrance by a point (the settings hold no
        /// pick modes), then the settings prepared from that input; null when no room was picked.
        /// </summary>
        internal static InputUserFit FetchInput(DocUtils docUtils)
        {
            var input = new InputUserFit(docUtils, GetPolygonMode.Point, GetEntranceMode.Point, false);
            if (!input.FetchInput())
                return null;
            SettingUtils.PrepareSettings(input, docUtils);
            return input;
        }

        /// <summary>
        /// Opens the fit window until it closes without asking for a repick; returns the chosen plan
        /// turned back onto the input, or null when none was accepted (the asset fit's OK sets Bake
        /// even when it found no asset).
        /// </summary>
        private static Plan ChoosePlan(InputUser input, Utils.CommandType commandType, Library assetLibrary)
        {
            while (true)
            {
                var window = new WPF.PlanFitWindow(input.Boundary, input.Facade, input.EntrancePoints, input.EntranceLines,
                    commandType, true, assetLibrary);
                new WindowInteropHelper(window).Owner = Shared.Utils.GetHandle();
                window.ShowDialog();
                if (window.InputFeedBack == null)
                    return window.Bake && window.Model.PlanModel.plan != null ? window.Model.PlanModel.GetRotatedPlan() : null;
                input.RepickInput(window.InputFeedBack);
                SettingUtils.PrepareSettings(input, input.DocUtils);
            }
        }

        /// <summary>
        /// Bakes the chosen plan where the input was picked (the input lies at the origin, moved by
        /// Vector): a library plan as walls, doors, rooms and furniture; an asset by copying or
        /// linking its elements.
        /// </summary>
        internal static Result BakePlan(UIApplication uiApp, InputUser input, Plan plan, Utils.CommandType commandType)
        {
            if (commandType == Utils.CommandType.FitRevitAsset)
                return BakeAsset(uiApp, input, plan.AssetPlan) == null ? Result.Failed : Result.Succeeded;
            plan.Translate(input.Vector);
            new Bake(input.DocUtils, input).Run(input, plan, commandType);
            return Result.Succeeded;
        }

        /// <summary>
        /// As Place Revit Asset does: linking takes the level offset apart, baking folds it into the
        /// transform. Null when linking failed.
        /// </summary>
        private static ICollection<ElementId> BakeAsset(UIApplication uiApp, InputUser input, AssetPlan assetPlan)
        {
            var bakery = new RevitAssetBakery();
            Asset asset = assetPlan.Asset;
            var transform = assetPlan.AssetReference.Transform;
            if (CustomSettingsPresenter.CustomSettings.LinkAssetInFutureProject)
                return bakery.Link(uiApp, asset, RevitAssetBakery.CreateAssetTransform(uiApp, asset, transform, 0, input.Vector, false),
                    RevitAssetBakery.GetVerticalMovement(uiApp, asset));
            return bakery.Bake(uiApp, asset, RevitAssetBakery.CreateAssetTransform(uiApp, asset, transform, 0, input.Vector, true));
        }
    }
}
