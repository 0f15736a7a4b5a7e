/*
 * Copies the model elements of a selection from the active document into a document opened from a
 * template, saves that document to a given path and returns to the original document.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;

namespace JalneTix.Shared
{
   static class AssetExporter
   {
      internal static ICollection<ElementId> Export(UIApplication uiApp, IList<Element> elementsToExport, string templatePath, string filePath)
      {
         // View-specific elements are dropped, so only model elements are copied.
         var elementsInModel = elementsToExport.Where(e => !e.ViewSpecific);

         Document docInitially = uiApp.ActiveUIDocument.Document;
         string pathFileInitially = uiApp.ActiveUIDocument.Document.PathName;
         Document toExportDoc = uiApp.OpenAndActivateDocument(templatePath).Document;
         Transaction toExportTransaction = new(toExportDoc);
         toExportTransaction.Start("TorbeFenTransaction");

         CopyPasteOptions copyOptions = new();
         RevitCopyHandler revitCopyHandler = new();
         copyOptions.SetDuplicateTypeNamesHandler(revitCopyHandler);

         // Duplicate type names are resolved by the copy handler; the returned ids belong to the
         // export document.
         var ids = ElementTransformUtils.CopyElements(docInitially, elementsInModel.Select(e => e.Id).ToList(), toExportDoc, Transform.Identity, copyOptions);
         toExportTransaction.Commit();
         toExportDoc.SaveAs(filePath);

         // The original document is reopened and activated before the export document is closed,
         // since Revit cannot close the active document.
         uiApp.OpenAndActivateDocument(pathFileInitially);
         toExportDoc.Close();

         return ids;
      }
   }
}
