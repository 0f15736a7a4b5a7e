/*
 * Holds the Revit application, the active document, the assets path and the document helper that
 * the external commands share, and gates a command before it runs. Check returns Cancelled when
 * the Revit language is not in the supported list or the license check fails, and it sets
 * assetsPath only after the language check passes. CreateDocUtils builds DocUtils and returns
 * Failed, with a dialog, when the active view is unusable. WarnWhenNecessary turns exceptions into
 * user dialogs.
 */
using System;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using PluginUtils;
using PluginUtils.ErrorLogging;


namespace JalneTix.Shared
{
    public class CommandShared
    {
        internal UIApplication uiApp { get; set; }
        internal Document doc { get; set; }
        internal string assetsPath { get; set; }
        internal DocUtils docUtils { get; set; }

        /// <summary>
        /// The document is taken from the active UI document at construction, so if the user later
        /// switches documents, doc still points to the original one.
        /// </summary>
        public CommandShared(ExternalCommandData commandData)
        {
            uiApp = commandData.Application;
            doc = uiApp.ActiveUIDocument.Document;
        }

        internal void Init(string appName)
        {
            Utilities.EnsureAppDataFolderExistence(appName);
        }

        public Result Check()
        {
            // abort if the language type is not supported 
            LanguageType rsLanguageType = uiApp.Application.Language;
            if (!Utils.supportedLanguageTypes.Contains(rsLanguageType))
            {
                TaskDialog.Show("Oops", "Error: For now, TorbeFen only works with English versions of Revit.\n\nTo run Revit with English language, follow the following steps:\n\n1. On the desktop or in the Start menu, right-click the Revit launch icon and click Properties.\n\n2. On the Shortcut tab, in the Target field, modify the command to change the 3-letter language code specified for the /language switch. Example: \n\n\"C:\\Program Files\\Autodesk\\Revit 2022\\Revit.exe\" / language ENG\n\n3. Click OK.");
                return Result.Cancelled;
            }

            // Reached only when the language is supported, so on that Cancelled path assetsPath
            // stays unset.
            assetsPath = Utilities.GetAssetsPath();

            // abort if the license is not valid 
            if (!Utils.CheckLic())
                return Result.Cancelled;

            return Result.Succeeded;
        }

        internal Result CreateDocUtils()
        {
            // Fetch document utils for document
            docUtils = new DocUtils(doc, uiApp);

            // Abort if utils not valid 
            string errorMessage;
            // Valid reports only the first failing condition, in this order: floor plan view, then
            // sketch plane, then wall and door families.
            if (!docUtils.Valid(true, out errorMessage))
            {
                TaskDialog.Show("Oops", errorMessage);
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        internal static void WarnWhenNecessary(Exception e)
        {
            // Inform user on errors
            if (e.Message == "The user aborted the pick operation by attempting to switch active document.")
            {
                TaskDialog.Show("Oops", "Error: When selecting geometry as input, please stay in the same document");
            }
            else if (e.Message != "The user aborted the pick operation.")
            {
                // Log exception
                Logger.LogError(e, "TorbeFen", PluginInfo.version);
                TaskDialog.Show("Oops", "Error: " + e.Message);
            }
        }
    }
}
