/*
 * An observable list of assets. Adding only appends, while removing by index also deletes the
 * asset's file and its matching fitting geometry file from the library folder set in the custom
 * settings.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Utils;

namespace Dorvomex.RevitAsset.Asset
{
    using Dorvomex.Settings;

    public class Library : INotifyPropertyChanged
    {
        public ObservableCollection<Asset> Assets { get; set; } = new();

        public Library(ObservableCollection<Asset> assets)
        {
            Assets = assets;
        }

        public Library()
        {
        } // needed for deserialization

        public event PropertyChangedEventHandler PropertyChanged;


        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void RemoveAsset(int assetIndexToRemove)
        {
            // The asset is read before RemoveAt because its relative path is needed for the file
            // deletion. An index out of range throws here, before anything changes.
            var assetToRemove = Assets[assetIndexToRemove];
            Assets.RemoveAt(assetIndexToRemove);
            RemoveFilesAsset(assetToRemove);
        }

        private static void RemoveFilesAsset(Asset assetToRemove)
        {
            var filePath = CustomSettingsPresenter.CustomSettings.FolderPathRevitLibrary + IO.directorySeparator + assetToRemove.relativeFilePath;

            IO.RemoveFileIfExists(filePath);

            var filePathWithoutDirectory = System.IO.Path.GetFileName(filePath);

            // Expecting exactly two parts separated by an underscore and inserting "fitting_geometry" in the middle
            var parts = filePathWithoutDirectory.Split('_');

            // Only a file name with exactly one underscore gets a fitting geometry name. With no
            // underscore or several, only the main file is deleted.
            if (parts.Length != 2)
            {
                return;
            }

            // For example, "plan_01.json" splits into "plan" and "01.json" and yields
            // "plan_fitting_geometry_01.json". That file is looked up directly in the library
            // folder, not in a subfolder of the relative path.
            string fitGeometryFileName = parts[0] + "_fitting_geometry_" + parts[1];

            IO.RemoveFileIfExists(CustomSettingsPresenter.CustomSettings.FolderPathRevitLibrary + IO.directorySeparator + fitGeometryFileName); // the fitgeo
        }

        public void AddAsset(Asset asset)
        {
            Assets.Add(asset);
        }
    }
}
