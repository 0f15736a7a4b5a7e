/*
 * Revit entry point that builds the TorbeFen ribbon through AppUtils at startup and does no work
 * at shutdown; both methods report success.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using JalneTix;

namespace TalviNo
{
    public class App : IExternalApplication
    {
        public Result OnStartup(UIControlledApplication a)
        {

            AppUtils.GenerateTorbeFenRibbon(a);
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication a)
        {

            return Result.Succeeded;
        }
    }
}
