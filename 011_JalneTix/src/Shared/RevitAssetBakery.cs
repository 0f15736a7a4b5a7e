/*
 * Brings walls and other elements from a separate Revit library file into the active model, either
 * by copying them ("bake") or by placing them as a Revit link. Both paths build the library file
 * path from the library folder setting and the asset's relative path. Both then apply a Transform
 * made by CreateAssetTransform, which combines the asset's stored placement with an extra rotation
 * and an offset given in millimetres. Copies use a handler that keeps the receiving document's
 * types when type names clash.
 */
using Dorvomex.RevitAsset.Asset;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Dorvomex.Settings;
using Utils;
using ClipperLib;
using System.Collections.Generic;
using System.Linq;

namespace JalneTix.Shared
{
    internal class RevitAssetBakery
    {
        internal RevitAssetBakery()
        {
        }

        /// <summary>
        /// Returns the ids of the copied elements, or an empty list after showing an error dialog
        /// when the asset's Revit version is newer, its file is already linked, or any stored
        /// element id is missing from the file. The order matters: the asset file is opened and
        /// becomes active, its ids are checked, and the receiver is re-activated before copying.
        /// The asset document is closed only after that, because an active document cannot be
        /// closed.
        /// </summary>
        internal ICollection<ElementId> Bake(UIApplication uiApp, Asset asset, Transform transform)
        {
            int appRevitVersionNumber = DocUtils.RevitVersion(uiApp);
            if (asset.RevitVersion > appRevitVersionNumber)
            {
                TaskDialog.Show("Error", "You can't import this asset since it's added from a newer Revit version");
                return new List<ElementId>();
            }
            var loadedRevitLinks = DocUtils.GetLoadedRevitLinks(uiApp);
            string directorySeparator = IO.directorySeparator;
            string pathToRevitFileAsset = CustomSettingsPresenter.CustomSettings.FolderPathRevitLibrary + directorySeparator + asset.relativeFilePath;
            if (loadedRevitLinks.Any(l => l.Item2 == pathToRevitFileAsset))
            {
                TaskDialog.Show("Error", "This asset is already linked in the file. To bake it unlinked, please remove the link from the file.");
                return new List<ElementId>();
            }
            string pathToReceiverDocument = uiApp.ActiveUIDocument.Document.PathName;
            Document assetDoc = uiApp.OpenAndActivateDocument(pathToRevitFileAsset).Document;
            var assetElementIds = asset.ElementIds.Select(elementInt => new ElementId((int)elementInt)).ToList();
            bool elementNotFoundInRevitFile = assetElementIds.Any(id => assetDoc.GetElement(new ElementId(id.Value)) == null);
            if (elementNotFoundInRevitFile)
            {
                TaskDialog.Show("Error", "The file from which the asset is imported has been changed. Try to add the asset again in the asset manager.");
                // The receiver is re-activated before closing the asset document so that the
                // document being closed is not the active one.
                uiApp.OpenAndActivateDocument(pathToReceiverDocument);
                assetDoc.Close();
                return new List<ElementId>();
            }
            UIDocument mainDocUI = uiApp.OpenAndActivateDocument(pathToReceiverDocument);
            Transaction tr = new Transaction(uiApp.ActiveUIDocument.Document);
            tr.Start("TorbeFenTransaction");
            CopyPasteOptions copyPasteOptions = CreateDefaultCopyPasteOptions();
            // The transform is applied during the copy, so the elements land already positioned;
            // clashing type names are resolved by RevitCopyHandler.
            var copiedElements = ElementTransformUtils.CopyElements(assetDoc, assetElementIds,
                uiApp.ActiveUIDocument.Document, transform, copyPasteOptions);
            if (CustomSettingsPresenter.CustomSettings.BakeRevitAssetAsGroup)
            {
                var group = mainDocUI.Document.Create.NewGroup(copiedElements);
                assetElementIds = new List<ElementId> { group.Id };
            }
            tr.Commit();
            assetDoc.Close();
            // Deletes the side file that Revit leaves next to the library file once the asset
            // document is closed.
            RemoveRevitCopy(pathToRevitFileAsset);
            return copiedElements;
        }

        private void RemoveRevitCopy(string sourceDocumentPath)
        { // If we use ClipBoard paste technique, revit modifies the document and adds a postfix like ".0001.rvt"
            // For "C:\lib\room.rvt" the cut falls before ".rvt", so the file removed is
            // "C:\lib\room" followed by Utils.revitNextVersionString and ".rvt". A path with no
            // dot removes nothing.
            int extensionIndex = sourceDocumentPath.LastIndexOf('.');
            if (extensionIndex >= 0)
            {
                string path = sourceDocumentPath.Substring(0, extensionIndex) + Utils.revitNextVersionString + ".rvt";
                IO.RemoveFileIfExists(path);
            }
        }

        internal static Transform CreateAssetTransform(UIApplication uiApp, Asset asset, Dorvomex.RevitAsset.Transform transform, double additionalRotation, IntPoint vector, bool moveVertical)
        {
            // With moveVertical false the asset keeps its stored height.
            double verticalMovement = moveVertical ? GetVerticalMovement(uiApp, asset) : 0;
            return CreateRevitTransform(transform, verticalMovement, additionalRotation, vector);
        }

        internal static double GetVerticalMovement(UIApplication uiApp, Asset asset)
        {
            DocUtils docUtils = new DocUtils(uiApp.ActiveUIDocument.Document);
            // A positive result lifts the asset; for example, a level at 10 and an asset stored at
            // 4 give 6. Both elevations are taken to be in the same units.
            return docUtils.CurrentLevel.Elevation - asset.Elevation;
        }

        /// <summary>
        /// Each Multiply puts the new transform on the right, so a point goes through the steps
        /// from the bottom up. It is first mirrored, then turned by the asset rotation, then moved
        /// by the asset translation and the vertical shift, then turned about the Z axis through
        /// the origin by additionalRotation, and finally moved by the vector. For example, with the
        /// mirror on and a quarter-turn rotation, (2,0,0) becomes (-2,0,0) and then (0,-2,0).
        /// </summary>
        private static Transform CreateRevitTransform(Dorvomex.RevitAsset.Transform transform, double verticalMovement, double additionalRotation, IntPoint vector)
        {
            Transform trans = Transform.Identity;
            trans = trans.Multiply(Transform.CreateTranslation(new XYZ(Utils.MMToFeet(vector.X), Utils.MMToFeet(vector.Y), 0)));
            trans = trans.Multiply(Transform.CreateRotation(new XYZ(0, 0, 1), additionalRotation));
            trans = trans.Multiply(Transform.CreateTranslation(new XYZ(Utils.MMToFeet(transform.Translation.X), Utils.MMToFeet(transform.Translation.Y), verticalMovement)));
            trans = trans.Multiply(Transform.CreateRotation(new XYZ(0, 0, 1), transform.Rotation));
            if(transform.MirrorYZ)
            {
                // Mirrors across the YZ plane through the origin, which negates X before any
                // rotation or translation.
                trans = trans.Multiply(Transform.CreateReflection(Plane.CreateByNormalAndOrigin(new XYZ(1, 0, 0), new XYZ(0, 0, 0))));
            }
            return trans;
        }

        /// <summary>
        /// Returns the ids of the placed link instance copy. The result stays null if anything
        /// throws, since the exception is caught here; disposing the Transaction then rolls back
        /// any uncommitted changes.
        /// </summary>
        internal ICollection<ElementId> Link(UIApplication uiApp, Asset asset, Transform transform, double verticalMovement)
        {
            Document doc = uiApp.ActiveUIDocument.Document;
            ICollection<ElementId> copied = null;
            try
            {
                using (Transaction transaction = new Transaction(doc))
                {
                    copied = LinkAssetTransaction(uiApp, asset, transform, verticalMovement, doc, transaction);
                }
            }
            catch
            {
            }
            return copied;
        }

        private static ICollection<ElementId> LinkAssetTransaction(UIApplication uiApp, Asset asset, Transform transform, double verticalMovement, Document doc, Transaction transaction)
        {
            transaction.Start("Link files");
            var copied = LinkFileOperation(uiApp, asset, transform, verticalMovement, doc);
            transaction.Commit();
            return copied;
        }

        /// <summary>
        /// A link type already loaded from the same path is reused, so linking the same asset twice
        /// adds a second instance rather than a second type. The instance is placed, shifted
        /// vertically, and copied with the transform inside the active view. The original instance
        /// is then deleted, so only the transformed copy remains.
        /// </summary>
        private static ICollection<ElementId> LinkFileOperation(UIApplication uiApp, Asset asset, Transform transform, double verticalMovement, Document doc)
        {
            string directorySeparator = IO.directorySeparator;
            string pathToRevitFileAsset = CustomSettingsPresenter.CustomSettings.FolderPathRevitLibrary + directorySeparator + asset.relativeFilePath;
            var loadedLinks = GetRevitLinkTypesOfPath(uiApp, pathToRevitFileAsset);
            ElementId revitLinkTypeId;
            if (loadedLinks.Any())
                revitLinkTypeId = loadedLinks.First();
            else
            {
                ModelPath modelPathAsset = ModelPathUtils.ConvertUserVisiblePathToModelPath(pathToRevitFileAsset);
                // The link stores the path as given, not relative to the host file.
                RevitLinkOptions linkOptions = new RevitLinkOptions(false);
                revitLinkTypeId = RevitLinkType.Create(doc, modelPathAsset, linkOptions).ElementId;
            }
            var linkInstance = RevitLinkInstance.Create(doc, revitLinkTypeId);
            linkInstance.Location.Move(new XYZ(0, 0, verticalMovement));
            View activeView = uiApp.ActiveUIDocument.ActiveView;
            List<ElementId> assetIdsToMove = new List<ElementId> { linkInstance.Id };
            CopyPasteOptions copyPasteOptions = CreateDefaultCopyPasteOptions();
            var copied = ElementTransformUtils.CopyElements(activeView, assetIdsToMove, activeView, transform, copyPasteOptions);
            doc.Delete(assetIdsToMove);
            return copied;
        }

        /// <summary>
        /// Matches on the exact full path string, so the same file reached through a different
        /// spelling of the path is not found.
        /// </summary>
        private static IEnumerable<ElementId> GetRevitLinkTypesOfPath(UIApplication uiApp, string linkPath)
        {
            return DocUtils.GetLoadedRevitLinks(uiApp).Where(l => l.Item2 == linkPath).Select(l => l.Item1.Id);
        }

        private static CopyPasteOptions CreateDefaultCopyPasteOptions()
        {
            CopyPasteOptions copyPasteOptions = new CopyPasteOptions();
            var copyHandler = new RevitCopyHandler();
            copyPasteOptions.SetDuplicateTypeNamesHandler(copyHandler);
            return copyPasteOptions;
        }
    }

    internal class RevitCopyHandler : IDuplicateTypeNamesHandler
    {
        public DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args)
        {
            // When a copied type shares a name with an existing one, the receiving document's
            // version is used and no renamed duplicate is created.
            return DuplicateTypeAction.UseDestinationTypes;
        }
    }
}
