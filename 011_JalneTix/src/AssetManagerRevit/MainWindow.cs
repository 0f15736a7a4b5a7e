using System.IO;
using System.Windows;
using System.Windows.Controls;
using Dorvomex.RevitAsset.Asset;
using Dorvomex.Settings;

namespace AssetManagerRevit
{
    /// <summary>
    /// What the asset manager is opened for.
    /// </summary>
    public enum CommandType { PlaceAsset }

    /// <summary>
    /// The asset manager in its plainest form: the assets of the library folder in a list; picking
    /// one sets PickedAssetIndex and closes the window, which stays -1 when it is closed without a
    /// pick.
    /// </summary>
    public class MainWindow : Window
    {
        public int PickedAssetIndex { get; private set; } = -1;
        public Library Library { get; }

        public MainWindow(CustomSettings customSettings, CommandType commandType)
        {
            Library = JalneTix.Shared.Utils.LoadRevitAssetLibrary(customSettings);
            Title = "TorbeFen assets";
            Width = 400;
            Height = 500;
            var list = new ListBox { ItemsSource = Library.Assets.Select(a => Path.GetFileNameWithoutExtension(a.relativeFilePath)).ToList() };
            list.SelectionChanged += (sender, e) =>
            {
                PickedAssetIndex = list.SelectedIndex;
                Close();
            };
            Content = list;
        }
    }
}
