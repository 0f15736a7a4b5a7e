/*
 * Builds a ribbon tab at start-up holding one "Plans" panel of three push buttons, each tied to a
 * command class by full name and to this assembly's file path so the host loads the command from
 * it when clicked. The tab is created before its panel, and buttons are added through AddButton.
 */
using System;
using System.Reflection;
using Autodesk.Revit.UI;

namespace JalneTix
{
    /// <summary>
    /// Builds the TorbeFen ribbon tab at start-up: one panel with a button per command, each
    /// running its command class from this assembly.
    /// </summary>
    public static class AppUtils
    {
        private const string tabName = "TorbeFen";

        public static void GenerateTorbeFenRibbon(UIControlledApplication a)
        {
            // The tab has to exist before CreateRibbonPanel can name it.
            a.CreateRibbonTab(tabName);
            RibbonPanel panel = a.CreateRibbonPanel(tabName, "Plans");
            string assemblyPath = Assembly.GetExecutingAssembly().Location;
            AddButton(panel, assemblyPath, typeof(PlanFitCommand), "Plan Fit", "Fits library plans into a picked room and bakes the chosen plan");
            AddButton(panel, assemblyPath, typeof(FitRevitAssetCommand), "Fit Revit Asset", "Fits assets of the Revit asset library into a picked room and bakes the chosen asset");
            AddButton(panel, assemblyPath, typeof(PlaceRevitAssetCommand), "Place Revit Asset", "Places an asset of the Revit asset library at the centre of the view");
        }

        private static void AddButton(RibbonPanel panel, string assemblyPath, Type command, string text, string toolTip)
        {
            // The button's internal name is the command's short class name, and FullName is the
            // class the host creates from assemblyPath.
            panel.AddItem(new PushButtonData(command.Name, text, assemblyPath, command.FullName) { ToolTip = toolTip });
        }
    }
}
