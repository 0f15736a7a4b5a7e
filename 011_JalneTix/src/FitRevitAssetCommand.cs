/*
 * Revit command that refreshes the stored default asset library folder in the TorbeFen settings,
 * refuses to run on a document that has never been saved, and otherwise hands off to the shared
 * fit routine in its FitRevitAsset mode.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using JalneTix.Shared;
using PluginUtils;
using Dorvomex;
using Dorvomex.Settings;

namespace JalneTix
{
    [Autodesk.Revit.Attributes.Transaction(TransactionMode.Manual)]
    public class FitRevitAssetCommand : RevitBaseCommand, IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return RunTorbeFenCommand(commandData, CommandLogic);
        }

        public override Result CommandLogic(ExternalCommandData commandData, CommandShared commandShared)
        {
            // Settings are loaded, adjusted and written back in that order, so the default folder
            // is saved before fitting starts.
            CustomSettingsPresenter.Load(PluginUtils.Utilities.GetCustomSettingsPath("TorbeFen"));
            Shared.Utils.SetDefaultRevitAssetLibraryFolder(CustomSettingsPresenter.CustomSettings);
            CustomSettingsPresenter.Save(PluginUtils.Utilities.GetCustomSettingsPath("TorbeFen"));

            if (commandData.Application.ActiveUIDocument.Document.PathName.Length == 0)
            {
                TaskDialog.Show("Error", "Please save the file before fitting assets");
                return Result.Cancelled;
            }
            return FitCommands.RunFitCommand(commandData, commandShared, Utils.CommandType.FitRevitAsset);
        }
    }
}
