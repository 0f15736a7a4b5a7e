/*
 * Revit command that lets the user pick an asset in the asset manager window and places it at the
 * centre of the active view. After saving the default library folder into the settings, it shows
 * the window modally and reads the picked index. It then computes an XY offset from the asset's
 * stored location to the view centre, and links or bakes the asset depending on the
 * LinkAssetInFutureProject setting. Placed elements are selected and a follow-up Revit command is
 * posted.
 */
using System;
using System.Collections.Generic;
using System.Windows.Interop;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using JalneTix.Shared;
using PluginUtils;
using Dorvomex;
using Dorvomex.RevitAsset.Asset;
using Dorvomex.Settings;
using Rectangle = Autodesk.Revit.DB.Rectangle;
using Cursor = System.Windows.Forms.Cursor;
using Point = System.Drawing.Point;
namespace JalneTix
{
   [Autodesk.Revit.Attributes.Transaction(TransactionMode.Manual)]
   public class PlaceRevitAssetCommand : RevitBaseCommand, IExternalCommand
   {
      public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
      {
         return RunTorbeFenCommand(commandData, CommandLogic);
      }

      public override Result CommandLogic(ExternalCommandData commandData, CommandShared commandShared)
      {
         CustomSettingsPresenter.Load(PluginUtils.Utilities.GetCustomSettingsPath("TorbeFen"));
         CustomSettings customSettings = CustomSettingsPresenter.CustomSettings;
         Shared.Utils.SetDefaultRevitAssetLibraryFolder(customSettings);
         CustomSettingsPresenter.Save(PluginUtils.Utilities.GetCustomSettingsPath("TorbeFen"));

         // The window is owned by the handle returned from Shared.Utils.GetHandle before it is
         // shown as a modal dialog.
         AssetManagerRevit.MainWindow mainWindow = new AssetManagerRevit.MainWindow(customSettings, AssetManagerRevit.CommandType.PlaceAsset);
         new WindowInteropHelper(mainWindow).Owner = Shared.Utils.GetHandle();
         mainWindow.WindowState = System.Windows.WindowState.Maximized;
         mainWindow.WindowState = System.Windows.WindowState.Normal;
         mainWindow.ShowDialog();

         // An index of -1 means the window closed without a pick, so nothing is placed.
         if (mainWindow.PickedAssetIndex == -1)
         {
            return Result.Cancelled;
         }
         Asset asset = mainWindow.Library.Assets[mainWindow.PickedAssetIndex];
         RevitAssetBakery bakery = new RevitAssetBakery();
         ICollection<ElementId> placedAssets = null;
         double verticalMovement = RevitAssetBakery.GetVerticalMovement(commandShared.uiApp, asset);
         var center = GetCenterView(commandData.Application.ActiveUIDocument);
         // Only X and Y of the offset are used: with a view centre of (10, 20, 5) and an asset
         // location of (3, 4), the offset is (7, 16, 5) and the translation is (7, 16, 0).
         var offset = center - new XYZ(asset.LocationX, asset.LocationY, 0);
         Transform translation = Transform.CreateTranslation(new XYZ(offset.X, offset.Y, 0));
         if (CustomSettingsPresenter.CustomSettings.LinkAssetInFutureProject)
         {
            // Linking takes the vertical movement as a separate argument, while baking below folds
            // it into the Z of its translation.
            placedAssets = bakery.Link(commandShared.uiApp, asset, translation, verticalMovement);
         }
         else
         {
            View activeView = commandShared.doc.ActiveView;
            Transform bakeTranslation = Transform.CreateTranslation(new XYZ(offset.X, offset.Y, verticalMovement));
            placedAssets = bakery.Bake(commandShared.uiApp, asset, bakeTranslation);
            // Restores the view that was active before baking.
            commandData.Application.ActiveUIDocument.ActiveView = activeView;
         }

         // Either placement path signals failure with null.
         if (placedAssets == null)
         {
            TaskDialog.Show("Oops", "Couldn't add asset to Revit file");
            return Result.Cancelled;
         }
         commandData.Application.ActiveUIDocument.Selection.SetElementIds(placedAssets);
         commandData.Application.ActiveUIDocument.RefreshActiveView();

         const int commandId = 33127;
         RevitCommandId lookupPostableCommandId = RevitCommandId.LookupPostableCommandId((PostableCommand)commandId);
         // Revit runs a posted command only after this external command returns; the id comes from
         // the fixed PostableCommand value above.
         commandData.Application.PostCommand(lookupPostableCommandId);

         return Result.Succeeded;
      }

      /// <summary>
      /// Returns the midpoint of the active view's two zoom corners in model coordinates; for
      /// corners (0, 0, 0) and (10, 6, 0) that is (5, 3, 0).
      /// </summary>
      private XYZ GetCenterView(UIDocument uidoc)
      {
         UIView uiview = this.GetActiveUiView(uidoc);
         Rectangle windowRectangle = uiview.GetWindowRectangle();
         Point position = Cursor.Position;
         Cursor.Position = new Point(position.X, position.Y);
         double relX = (position.X - windowRectangle.Left) / (double)(windowRectangle.Right - windowRectangle.Left);
         double relY = (position.Y - windowRectangle.Bottom) / (double)(windowRectangle.Top - windowRectangle.Bottom);
         IList<XYZ> zoomCorners = uiview.GetZoomCorners();
         XYZ firstCorner = zoomCorners[0];
         XYZ secondCorner = zoomCorners[1];
         XYZ diagonal = secondCorner - firstCorner;
#pragma warning disable CS0219 // Variable is assigned but its value is never used
         XYZ cursorPoint = firstCorner + relX * diagonal.X * XYZ.BasisX + relY * diagonal.Y * XYZ.BasisY;
#pragma warning restore CS0219 // Variable is assigned but its value is never used
         return (firstCorner + secondCorner) / 2;
      }

      /// <summary>
      /// Finds the open UI view whose view id matches the document's active view, returning null if
      /// none of the open views does.
      /// </summary>
      private UIView GetActiveUiView(UIDocument uidoc)
      {
         View activeView = uidoc.Document.ActiveView;
         IList<UIView> openUIViews = uidoc.GetOpenUIViews();
         UIView result = null;
         foreach (UIView item in openUIViews)
         {
            if (item.ViewId.Equals(activeView.Id))
            {
               result = item;
               break;
            }
         }
         return result;
      }
   }
}
