/*
 * Revit command that runs the shared fit routine in its plain Fit mode after the base class has
 * set up and checked the command context.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using JalneTix.Shared;
using PluginUtils;

namespace JalneTix
{
    [Autodesk.Revit.Attributes.Transaction(TransactionMode.Manual)]
    public class PlanFitCommand : RevitBaseCommand, IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return RunTorbeFenCommand(commandData, CommandLogic);
        }

        public override Result CommandLogic(ExternalCommandData commandData, CommandShared commandShared)
        {
            // Unlike the asset fit command, no settings update or saved-file check happens here.
            return FitCommands.RunFitCommand(commandData, commandShared, Utils.CommandType.Fit);
        }
    }
}
