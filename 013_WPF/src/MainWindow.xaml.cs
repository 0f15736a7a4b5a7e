/*
 * Backs a plan viewer window whose behaviour depends on a CommandType. It exposes bindable flags,
 * draws the current plan on MainCanvas through drawerMain, fills a grid of plan thumbnails, and
 * lets the user step between plans, accept or cancel. Settings edits reach
 * Settings_PropertyChanged, which takes notifications in pairs: the first records the old value
 * and the second acts on it, either refitting the plans or handing the change to the model. While
 * a slider is being dragged, notifications for its setting are skipped. Room polygons on the
 * canvas carry menus for changing doors and room functions, and clicking a room cycles its
 * furniture; in asset fitting, filter rows feed a FilterManager and start a new search on each
 * change. Subclasses set Model before calling InitAll and supply DrawAll.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ClipperLib;
using Geometry;
using Geometry.Float;
using PluginUtils;
using Planning.Generate.Input;
using WPF.Annotations;
using WPF.Drawing;
using WPF.Model;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using Utilities = PluginUtils.Utilities;
using WPF.InputFeedback;
using Dorvomex;
using Dorvomex.Analysis;
using Dorvomex.DoorPlacing;
using Dorvomex.Entities;
using Dorvomex.Furnishing.Entities;
using Dorvomex.PlanLibrary;
using Dorvomex.RevitAsset;
using Dorvomex.RevitAsset.Asset;
using Dorvomex.RevitAsset.Filter;
using Dorvomex.Settings;
using NormalSettings = Dorvomex.Settings.CustomSettings;
using Dorvomex.Utils;
using Polygon = System.Windows.Shapes.Polygon;
using System.IO;
using Utils;

namespace WPF
{
    public abstract partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts true; within this class only EndsWithError sets it to false, and it also appends
        /// the message to ErrorMessages, so both can be read together after setup.
        /// </summary>
        public bool ParsedCorrectly { get; set; } = true;
        public List<string> ErrorMessages { get; set; } = new List<string>();
        /// <summary>
        /// Backing field for MenuColumnCount; InitAll replaces this default with 4, 3 or 2
        /// depending on the command type.
        /// </summary>
        private int menuColumnCount = 4;

        /// <summary>
        /// Set by SetCommandTypeBindingProperties; false only for the asset-fitting command, true
        /// for every other command.
        /// </summary>
        private bool torbeFenBased;
        public bool TorbeFenBased
        {
            get => torbeFenBased;
            set
            {
                torbeFenBased = value;
                OnPropertyChanged(nameof(TorbeFenBased));
            }
        }

        private bool rhino = false;
        public bool Rhino
        {
            get => rhino;
            set
            {
                rhino = value;
                OnPropertyChanged(nameof(Rhino));
            }
        }

        /// <summary>
        /// Computed from the backing field of the property above, whose setter notifies only its
        /// own name, so a binding to this property picks up a change only when it re-evaluates for
        /// some other reason.
        /// </summary>
        public bool Revit => !rhino;

        /// <summary>
        /// Driven by UpdateNavigationButtons and the refit helpers; it is false whenever the plan
        /// list is empty.
        /// </summary>
        private bool nextEnabled = false;
        public bool NextEnabled
        {
            get => nextEnabled;
            set
            {
                nextEnabled = value;
                OnPropertyChanged(nameof(NextEnabled));
            }
        }

        /// <summary>
        /// Set from PlanIndex by UpdateNavigationButtons, and forced to false when a refit leaves
        /// no plans.
        /// </summary>
        private bool prevEnabled = false;
        public bool PrevEnabled
        {
            get => prevEnabled;
            set
            {
                prevEnabled = value;
                OnPropertyChanged(nameof(PrevEnabled));
            }
        }

        /// <summary>
        /// The backing field is also read directly in FillBorderWithPlan and
        /// RoomBoundary_MouseLeftButtonUp, which see the same value without going through the
        /// property.
        /// </summary>
        private bool fit = false;
        public bool Fit
        {
            get => fit;
            set
            {
                fit = value;
                OnPropertyChanged(nameof(Fit));
            }
        }

        /// <summary>
        /// True for both fit commands, the plain one and the asset one.
        /// </summary>
        private bool anyFit = false;
        public bool AnyFit
        {
            get => anyFit;
            set
            {
                anyFit = value;
                OnPropertyChanged(nameof(AnyFit));
            }
        }

        private bool generate = false;

        public bool Generate
        {
            get => generate;
            set
            {
                generate = value;
                OnPropertyChanged(nameof(Generate));
            }
        }

        /// <summary>
        /// Window_KeyDown tests this field in its case guards, so arrow-key navigation only works
        /// in Fit, Generate and FitRevitAsset.
        /// </summary>
        private bool fitOrGenerate = false;
        public bool FitOrGenerate
        {
            get => fitOrGenerate;
            set
            {
                fitOrGenerate = value;
                OnPropertyChanged(nameof(FitOrGenerate));
            }
        }

        /// <summary>
        /// Like FitOrGenerate but without the asset-fitting command, so it is true only for Fit and
        /// Generate.
        /// </summary>
        private bool fitOrGenerateTorbeFen = false;
        public bool FitOrGenerateTorbeFen
        {
            get => fitOrGenerateTorbeFen;
            set
            {
                fitOrGenerateTorbeFen = value;
                OnPropertyChanged(nameof(FitOrGenerateTorbeFen));
            }
        }

        /// <summary>
        /// InitAll starts it false for Generate and true otherwise; in Generate, UpdateOKButton
        /// turns it on once the plan list holds at least one plan.
        /// </summary>
        private bool enabledOKButton = false;
        public bool EnableOKButton
        {
            get => enabledOKButton;
            set
            {
                enabledOKButton = value;
                OnPropertyChanged(nameof(EnableOKButton));
            }
        }

        public int MenuColumnCount
        {
            get => menuColumnCount;
            set
            {
                menuColumnCount = value;
                OnPropertyChanged(nameof(MenuColumnCount));
            }
        }

        /// <summary>
        /// Set in InitAll: true only when the command is not in CommandGroups.FitCommands.
        /// </summary>
        private bool showFurnishOptions = false;
        public bool ShowFurnishOptions
        {
            get => showFurnishOptions;
            set
            {
                showFurnishOptions = value;
                OnPropertyChanged(nameof(ShowFurnishOptions));
            }
        }

        /// <summary>
        /// Flipped by ToggleGridViews; while true, incoming plans in Plans_CollectionChanged do not
        /// turn the plan count back on.
        /// </summary>
        private bool gridView = false;
        public bool GridView
        {
            get => gridView;
            set
            {
                gridView = value;
                OnPropertyChanged(nameof(GridView));
            }
        }

        /// <summary>
        /// Starts equal to FitOrGenerate and is then flipped by ToggleGridViews on each toggle
        /// rather than being derived from GridView.
        /// </summary>
        private bool showNavigationButtons = false;
        public bool ShowNavigationButtons
        {
            get => showNavigationButtons;
            set
            {
                showNavigationButtons = value;
                OnPropertyChanged(nameof(ShowNavigationButtons));
            }
        }

        /// <summary>
        /// Shown when a custom library path exists, either at InitAll or right after a JSON library
        /// file has been picked.
        /// </summary>
        private bool showFilterOnPrivatePlansButton = false;
        public bool ShowFilterOnPrivatePlansButton
        {
            get => showFilterOnPrivatePlansButton; set
            {
                showFilterOnPrivatePlansButton = value;
                OnPropertyChanged(nameof(ShowFilterOnPrivatePlansButton));
            }
        }


        private string licenseTypeString;

        public string LicenseTypeString
        {
            get => licenseTypeString;
            set
            {
                licenseTypeString = value;
                OnPropertyChanged(nameof(LicenseTypeString));
            }
        }

        /// <summary>
        /// Maps the numeric license type in settings to a label: 0 gives Trial, 1 Pro and 2
        /// Enterprise; any other number leaves the label unchanged, which is null on the first
        /// call.
        /// </summary>
        private void SetLicenseTypeString()
        {
            int licenseType = this.Model.PlanModel.Settings.LicenseType;
            switch (licenseType)
            {
                case 0:
                    LicenseTypeString = "Trial";
                    break;
                case 1:
                    LicenseTypeString = "Pro";
                    break;
                case 2:
                    LicenseTypeString = "Enterprise";
                    break;
            }
        }

        /// <summary>
        /// Selects the menu tab that belongs to the command: both fit commands select index 2,
        /// F_BuildingMassing index 3 and Generate index 1; any other command leaves the selection
        /// as the markup set it.
        /// </summary>
        private void SetSelectedIndexMenu(CommandType commandType)
        {
            switch (commandType)
            {
                case CommandType.Fit:
                case CommandType.FitRevitAsset:
                    Menu.SelectedIndex = 2;
                    break;
                case CommandType.F_BuildingMassing:
                    Menu.SelectedIndex = 3;
                    break;
                case CommandType.Generate:
                    Menu.SelectedIndex = 1;
                    break;
            }
        }

        /// <summary>
        /// FS counts as a fit command and shows the results list, but it is the one mode not based
        /// on the torbefen.
        /// </summary>
        private protected void SetCommandTypeBindingProperties(CommandType commandType)
        {
            Fit = commandType == CommandType.Fit;
            Generate = commandType == CommandType.Generate;
            // Worked case: FitRevitAsset gives Fit false, Generate false, FitOrGenerate true,
            // TorbeFenBased false, AnyFit true and FitOrGenerateTorbeFen false.
            FitOrGenerate = commandType == CommandType.Fit || commandType == CommandType.Generate || commandType == CommandType.FitRevitAsset;
            // Navigation buttons start visible only in the modes that keep a list of plans to step
            // through.
            ShowNavigationButtons = FitOrGenerate;
            TorbeFenBased = commandType != CommandType.FitRevitAsset;
            AnyFit = commandType == CommandType.Fit || commandType == CommandType.FitRevitAsset;
            FitOrGenerateTorbeFen = commandType == CommandType.Fit || commandType == CommandType.Generate;
        }

        /// <summary>
        /// Called once from InitAll after drawPlan has been set, so the first handled settings
        /// change can already redraw.
        /// </summary>
        private void StartListeningToChanges()
        {
            CustomSettingsPresenter.CustomSettings.PropertyChanged += Settings_PropertyChanged;
        }

        /// <summary>
        /// Static, so shared by every MainWindow instance: true means the next settings
        /// notification is the first of a pair and only records the old value.
        /// </summary>
        private static bool _beforeSettingsChange = true;
        /// <summary>
        /// Turned off around Undo and Redo in Window_KeyDown, so the settings notifications those
        /// calls raise are ignored by Settings_PropertyChanged.
        /// </summary>
        private static bool _listenToPropertyChanged = true;


        /// <summary>
        /// Settings whose change triggers ReFitAfterFitPreferenceChange on the fit model; every
        /// other handled setting goes through Model.ChangeSettings instead.
        /// </summary>
        private static readonly HashSet<string> _refitProperties = new HashSet<string>()
        {
            nameof(NormalSettings.MinimalAreaLivingRoom),
            nameof(NormalSettings.MinimalAreaBedroom),
            nameof(NormalSettings.MinimalAreaBathroom),
            nameof(NormalSettings.MinimalAreaWC),
            nameof(NormalSettings.MinimalAreaStorage),
            nameof(NormalSettings.MinimalDimensionLivingRoom),
            nameof(NormalSettings.MinimalDimensionBedroom),
            nameof(NormalSettings.MinimalDimensionBathroom),
            nameof(NormalSettings.MinimalDimensionWC),
            nameof(NormalSettings.MinimalDimensionStorage),
            nameof(NormalSettings.MinimalScalingFit),
            nameof(NormalSettings.MaximalScalingFit),
            nameof(NormalSettings.AmountPlansFit),
            nameof(NormalSettings.SelectedBedStudio),
            nameof(NormalSettings.SelectedBedOne),
            nameof(NormalSettings.SelectedBedTwo),
            nameof(NormalSettings.SelectedBedThree),
            nameof(NormalSettings.SelectedBathOne),
            nameof(NormalSettings.SelectedBathTwo),
            nameof(NormalSettings.SelectedBathThree),
            nameof(NormalSettings.SelectedCountryNL),
            nameof(NormalSettings.SelectedCountryDE),
            nameof(NormalSettings.SelectedCountryUK),
            nameof(NormalSettings.SelectedCountryOther),
            nameof(NormalSettings.FilterOnPrivateLibrary)
        };

        /// <summary>
        /// Settings edited by sliders with drag start and end handlers; their notifications are
        /// dropped while draggingEndSlider is true, so one drag produces one change at release
        /// instead of one per step.
        /// </summary>
        private static readonly HashSet<string> _endSliderSettings = new HashSet<string>()
        {
            nameof(NormalSettings.MinimalAreaLivingRoom),
            nameof(NormalSettings.MinimalAreaBedroom),
            nameof(NormalSettings.MinimalAreaBathroom),
            nameof(NormalSettings.MinimalAreaWC),
            nameof(NormalSettings.MinimalAreaStorage),
            nameof(NormalSettings.MinimalDimensionLivingRoom),
            nameof(NormalSettings.MinimalDimensionBedroom),
            nameof(NormalSettings.MinimalDimensionBathroom),
            nameof(NormalSettings.MinimalDimensionWC),
            nameof(NormalSettings.MinimalDimensionStorage),
            nameof(NormalSettings.MinimalScalingFit),
            nameof(NormalSettings.MaximalScalingFit),
            nameof(NormalSettings.AmountPlansFit)
        };

        /// <summary>
        /// Takes notifications in pairs: the first of a pair records the property's current value
        /// through SetOldValue and returns, the second acts using that recorded value and name, and
        /// the pair flag is reset at the end.
        /// </summary>
        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            // A change of the custom library path is ignored here; the import button sets
            // FilterOnPrivateLibrary right after it, and that property is in the refit set.
            if (e.PropertyName == nameof(NormalSettings.FilePathCustomLibrary))
                return;

            if (!_listenToPropertyChanged)
                return;

            // While a slider is dragged its setting's notifications are skipped entirely, so
            // pairing only begins once the drag-completed handler assigns the final value.
            if (_endSliderSettings.Contains(e.PropertyName) && draggingEndSlider)
                return;

            // Because the flag is static, a first notification raised in one window can be
            // completed by a second one handled in another window.
            if (_beforeSettingsChange)
            {
                SetOldValue(sender, e);
                return;
            }

            // The cast to ModelFit makes this branch throw InvalidCastException for a model of any
            // other type.
            if (_refitProperties.Contains(e.PropertyName))
            {

                ((ModelFit)model).ReFitAfterFitPreferenceChange(_oldValue, _currentPropertyName);
                // Redraws only when the refit left at least one plan and drawing is enabled for
                // this window.
                if (UpdateUIAfterRefit() && drawPlan) DrawAll();
            }
            else
            {
                // When ChangeSettings returns true, navigation, scale and thumbnails are refreshed
                // as after a refit; the plan is redrawn whenever drawPlan is set.
                if (this.Model.ChangeSettings(_oldValue, _currentPropertyName))
                    UpdateUIAfterRefit();
                if (drawPlan) DrawAll();
            }

            // Resetting the flag makes the next notification the first of a new pair; if the refit
            // throws, this line is not reached and the flag stays false.
            _beforeSettingsChange = true;
        }

        /// <summary>
        /// Reads the named property's current value from the sender by reflection; for this to be
        /// the old value, the first notification of a pair has to arrive before the new value is
        /// stored. A name that is not a public property of the sender makes GetProperty return null
        /// and the call throw.
        /// </summary>
        private static void SetOldValue(object sender, PropertyChangedEventArgs e)
        {
            _oldValue = sender.GetType().GetProperty(e.PropertyName).GetValue(sender, null);
            _currentPropertyName = e.PropertyName;
            _beforeSettingsChange = false;
        }

        /// <summary>
        /// Static, so shared by all windows; holds the value captured by SetOldValue until the
        /// second notification of the pair uses it.
        /// </summary>
        private static object _oldValue;
        private WPF.Model.Model model;
        private static string _currentPropertyName;
        public WPF.Model.Model Model
        {
            get => model;
            set
            {
                model = value;
                OnPropertyChanged(nameof(Model));
            }
        }
        /// <summary>
        /// Draws the large plan on MainCanvas and converts between canvas points and library
        /// points; created in InitAll for the input boundary and rotation.
        /// </summary>
        private protected PlanDrawer drawerMain;
        /// <summary>
        /// Set true in InitAll; the settings and filter handlers redraw only while it is true.
        /// </summary>
        private bool drawPlan;
        private CommandType commandType;
        private bool _isMoved;
        /// <summary>
        /// True from choosing Change Door until a click on the marker, a right click or Escape;
        /// while true, mouse moves draw the door marker and leaving a room does not remove the
        /// Function elements.
        /// </summary>
        private bool currentlyPlacingDoors = false;
        /// <summary>
        /// True until the first mouse move of a placing session, so that move skips removing
        /// markers that do not exist yet.
        /// </summary>
        private bool startedPlacingDoors = true;
        /// <summary>
        /// Element names used to find and remove the cursor marker, snap dot and guide line
        /// (doorPlacingGroup) and the highlighted candidate door lines (doorLinesGroup).
        /// </summary>
        private const String doorPlacingGroup = "doorPlacingGroup";
        private const String doorLinesGroup = "doorLinesGroup";
        /// <summary>
        /// Room chosen through Change Door; Canvas_MouseMove and the marker click read it for the
        /// rest of the session.
        /// </summary>
        private int roomIndexToReplaceDoors;
        /// <summary>
        /// Set during a slider drag by StartDraggingEndSlider and cleared by EndDraggingEndSlider.
        /// </summary>
        private bool draggingEndSlider = false;

        /// <summary>
        /// Set by CloseViewer: true only when the user accepted and, in Fit mode, at least one plan
        /// exists.
        /// </summary>
        public bool Bake { get; set; }

        /// <summary>
        /// The menu item is named 'roomIndex_N' and the part after the underscore is the room
        /// index; if it does not parse, TryParse leaves 0 and room 0 is used.
        /// </summary>
        private void MenuItemChangeDoor_Click(object sender, RoutedEventArgs e)
        {
            int roomIndex;
            int.TryParse(((MenuItem)sender).Name.Split('_')[1], out roomIndex);
            this.roomIndexToReplaceDoors = roomIndex;

            // Highlights every candidate door line of the room in blue so the allowed positions
            // are visible; they stay on the canvas until StopDoorPlacing removes them by name.
            foreach (var doorLine in model.PlanModel.plan.Rooms[roomIndex].DoorDesigner.DoorOptions)
            {
                PFLine line = doorLine.Line;

                Polyline fatPart = drawerMain.MultiPointToDrawPolyline(line.ToPolyline());
                fatPart.Name = doorLinesGroup;
                fatPart.Stroke = Brushes.DodgerBlue;
                MainCanvas.Children.Add(fatPart);
            }
            currentlyPlacingDoors = true;
        }

        /// <summary>
        /// During door placing each mouse move redraws three elements: a small marker under the
        /// cursor that takes the clicks, a larger dot on the nearest candidate door point, and a
        /// dashed line joining them.
        /// </summary>
        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (currentlyPlacingDoors)
            {
                Point point = e.GetPosition((Canvas)sender);

                // The first move of a session has nothing to remove; every later move clears the
                // previous marker, dot and line by their group name before drawing new ones.
                if (startedPlacingDoors)
                {
                    startedPlacingDoors = false;
                }
                else
                {
                    CanvasUtils.RemoveFrameworkElements(MainCanvas, doorPlacingGroup, false);
                }

                // The 5-unit marker carries the click handlers, so the door is chosen by clicking
                // it; its z-index keeps it above the room hover polygons at 200.
                Ellipse markerEllipse = DefaultEllipse(point, 5, doorPlacingGroup);
                markerEllipse.MouseLeftButtonUp += new MouseButtonEventHandler(MyEllipse_MouseLeftButtonUp);
                markerEllipse.MouseRightButtonUp += new MouseButtonEventHandler(MyEllipse_MouseRightButtonUp);
                MainCanvas.Children.Add(markerEllipse);
                Panel.SetZIndex(markerEllipse, 100000);


                // get all the possible doors
                List<DoorLine> doorLines = model.PlanModel.plan.Rooms[roomIndexToReplaceDoors].DoorDesigner.DoorOptions;

                // convert all the doors to polylines
                List<Polyline> doors = new List<Polyline>();
                // The door lines are converted to canvas polylines and then back into PFLines, so
                // the closest-point search runs in canvas coordinates, the same space as the mouse
                // position.
                foreach (var doorLine in doorLines)
                {
                    doors.Add(drawerMain.MultiPointToDrawPolyline(doorLine.Line.ToPolyline()));
                }

                // convert to PFLines
                List<PFLine> doorLinesPF = new List<PFLine>();
                foreach (Polyline doorPolyline in doors)
                {
                    PFLine pfLine = CommonUtils.ToPFLine(doorPolyline);
                    doorLinesPF.Add(pfLine);
                }

                // find the point which is closest to the mouse
                IntPoint closestPoint = Geo.CPLines(doorLinesPF, CommonUtils.PointToIntPoint(point));
                Ellipse smallEllipse = DefaultEllipse(new Point(closestPoint.X, closestPoint.Y), 10, doorPlacingGroup);
                MainCanvas.Children.Add(smallEllipse);

                // draw a line from the mouse to the door point
                Line line = CommonUtils.LineFromPoints(point, CommonUtils.IntPointToPoint(closestPoint));
                line.Name = doorPlacingGroup;
                line.Stroke = Brushes.DodgerBlue;
                line.StrokeDashArray = new DoubleCollection(new List<double>() { 4, 4 });
                MainCanvas.Children.Add(line);
                // The guide line sits at z-index 1000, below the marker at 100000, so the marker
                // remains the element hit by clicks; its dash pattern is 4 units drawn, 4 units
                // gap.
                Panel.SetZIndex(line, 1000);
            }
        }

        /// <summary>
        /// A right click on the marker cancels placing and leaves the room's door as it was.
        /// </summary>
        private void MyEllipse_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            StopDoorPlacing();
        }

        /// <summary>
        /// Recovers the marker's centre from its canvas position by adding half of the 5-unit
        /// diameter that DefaultEllipse subtracted, then maps it to library coordinates; e.g. a
        /// marker at left 97.5, top 197.5 gives the centre (100, 200). The offset holds only for
        /// that 5-unit marker.
        /// </summary>
        private IntPoint EllipseCenterToRemappedIntPoint(Ellipse ellipse)
        {
            double top = Canvas.GetTop(ellipse) + 2.5;
            double left = Canvas.GetLeft(ellipse) + 2.5;

            Point point = new System.Windows.Point(left, top);
            return drawerMain.DrawPointToLibPoint(point);
        }

        /// <summary>
        /// Sends the marker's centre in library coordinates, together with the room picked in the
        /// Change Door menu, to ReplaceDoor, then ends placing and redraws so the new door appears.
        /// </summary>
        private void MyEllipse_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            Ellipse ellipse = (Ellipse)sender;

            IntPoint intPointRemapped = EllipseCenterToRemappedIntPoint(ellipse);

            this.Model.ReplaceDoor(intPointRemapped, roomIndexToReplaceDoors);
            StopDoorPlacing();
            DrawAll();
        }

        /// <summary>
        /// Resets both flags so the next session starts from its first move again, and removes the
        /// candidate lines and the marker group from the canvas.
        /// </summary>
        private void StopDoorPlacing()
        {
            currentlyPlacingDoors = false;
            startedPlacingDoors = true;
            CanvasUtils.RemoveFrameworkElements(MainCanvas, doorLinesGroup, false);
            CanvasUtils.RemoveFrameworkElements(MainCanvas, doorPlacingGroup, false);
        }

        /// <summary>
        /// Sets draggingEndSlider so Settings_PropertyChanged ignores the slider's setting during
        /// the drag, and returns the value before the drag so the caller can store it in the
        /// matching Old property.
        /// </summary>
        private double StartDraggingEndSlider(object sender)
        {
            draggingEndSlider = true;
            return ((Slider)sender).Value;
        }

        /// <summary>
        /// Clears the flag before returning, so the assignment the caller makes with the returned
        /// value is handled as an ordinary settings change.
        /// </summary>
        private double EndDraggingEndSlider(object sender)
        {
            draggingEndSlider = false;
            return ((Slider)sender).Value;
        }

        /// <summary>
        /// Each pair of handlers below follows one pattern: on drag start the slider's value is
        /// stored in the setting's Old property, and on drag completion the final value is written
        /// to the setting itself, which starts the notification pair in Settings_PropertyChanged.
        /// </summary>
        private void MinimalAreaLivingSlider_OnDragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            this.Model.PlanModel.Settings.OldMinimalAreaLivingRoom = StartDraggingEndSlider(sender);
        }

        private void MinimalAreaLivingSlider_OnDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            this.Model.PlanModel.Settings.MinimalAreaLivingRoom = EndDraggingEndSlider(sender);
        }

        private void MinimalAreaBedSlider_OnDragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            this.Model.PlanModel.Settings.OldMinimalAreaBedroom = StartDraggingEndSlider(sender);
        }

        private void MinimalAreaBedSlider_OnDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            this.Model.PlanModel.Settings.MinimalAreaBedroom = EndDraggingEndSlider(sender);
        }

        private void MinimalAreaBathSlider_OnDragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            this.Model.PlanModel.Settings.OldMinimalAreaBathroom = StartDraggingEndSlider(sender);
        }

        private void MinimalAreaBathSlider_OnDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            this.Model.PlanModel.Settings.MinimalAreaBathroom = EndDraggingEndSlider(sender);
        }

        private void MinimalAreaWCSlider_OnDragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            this.Model.PlanModel.Settings.OldMinimalAreaWC = StartDraggingEndSlider(sender);
        }

        private void MinimalAreaWCSlider_OnDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            this.Model.PlanModel.Settings.MinimalAreaWC = EndDraggingEndSlider(sender);
        }

        private void MinimalAreaStorageSlider_OnDragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            this.Model.PlanModel.Settings.OldMinimalAreaStorage = StartDraggingEndSlider(sender);
        }

        private void MinimalAreaStorageSlider_OnDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            this.Model.PlanModel.Settings.MinimalAreaStorage = EndDraggingEndSlider(sender);
        }

        private void MinimalWidthLivingSlider_OnDragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            this.Model.PlanModel.Settings.OldMinimalDimensionLivingRoom = StartDraggingEndSlider(sender);
        }

        private void MinimalWidthLivingSlider_OnDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            this.Model.PlanModel.Settings.MinimalDimensionLivingRoom = EndDraggingEndSlider(sender);
        }

        private void MinimalWidthBedSlider_OnDragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            this.Model.PlanModel.Settings.OldMinimalDimensionBedroom = StartDraggingEndSlider(sender);
        }

        private void MinimalWidthBedSlider_OnDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            this.Model.PlanModel.Settings.MinimalDimensionBedroom = EndDraggingEndSlider(sender);
        }

        private void MinimalWidthBathSlider_OnDragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            this.Model.PlanModel.Settings.OldMinimalDimensionBathroom = StartDraggingEndSlider(sender);
        }

        private void MinimalWidthBathSlider_OnDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            this.Model.PlanModel.Settings.MinimalDimensionBathroom = EndDraggingEndSlider(sender);
        }

        private void MinimalWidthWCSlider_OnDragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            this.Model.PlanModel.Settings.OldMinimalDimensionWC = StartDraggingEndSlider(sender);
        }

        private void MinimalWidthWCSlider_OnDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            this.Model.PlanModel.Settings.MinimalDimensionWC = EndDraggingEndSlider(sender);
        }

        private void MinimalWidthStorageSlider_OnDragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            this.Model.PlanModel.Settings.OldMinimalDimensionStorage = StartDraggingEndSlider(sender);
        }

        private void MinimalWidthStorageSlider_OnDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            this.Model.PlanModel.Settings.MinimalDimensionStorage = EndDraggingEndSlider(sender);
        }

        /// <summary>
        /// The scaling limits follow the same pattern; both names are in the refit set, so
        /// releasing either slider refits the plans.
        /// </summary>
        private void MinimalScalingFitSlider_OnDragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            this.Model.PlanModel.Settings.OldMinimalScalingFit = StartDraggingEndSlider(sender);
        }

        private void MinimalScalingFitSlider_OnDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            this.Model.PlanModel.Settings.MinimalScalingFit = EndDraggingEndSlider(sender);
        }

        private void MaximalScalingFitSlider_OnDragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            this.Model.PlanModel.Settings.OldMaximalScalingFit = StartDraggingEndSlider(sender);
        }

        private void MaximalScalingFitSlider_OnDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            this.Model.PlanModel.Settings.MaximalScalingFit = EndDraggingEndSlider(sender);
        }

        /// <summary>
        /// The amount of plans is an integer setting, so both values are rounded with ToRoundedInt;
        /// e.g. a slider at 7.6 stores 8.
        /// </summary>
        private void AmountPlansSlider_OnDragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            this.Model.PlanModel.Settings.OldAmountPlansFit = StartDraggingEndSlider(sender).ToRoundedInt();
        }

        private void AmountPlansSlider_OnDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            this.Model.PlanModel.Settings.AmountPlansFit = EndDraggingEndSlider(sender).ToRoundedInt();
        }

        /// <summary>
        /// Lets the user pick one JSON file as a custom plan library. On confirmation it stores the
        /// path, shows the filter button and turns on FilterOnPrivateLibrary, which is in the refit
        /// set; cancelling changes nothing.
        /// </summary>
        private void Button_Click_Import_Custom_Plan_Library(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "json|*.json";
            openFileDialog.Multiselect = false;
            
            // ShowDialog returns a nullable bool, and only an explicit true counts as
            // confirmation.
            bool? userClickedOK = openFileDialog.ShowDialog(this);

            if (userClickedOK == true)
            {
                this.Model.PlanModel.Settings.FilePathCustomLibrary = openFileDialog.FileName;
                this.ShowFilterOnPrivatePlansButton = true;
                this.Model.PlanModel.Settings.FilterOnPrivateLibrary = true;
            }
        }

        /// <summary>
        /// Next-plan button; the previous-plan button below calls the same method with false.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            JumpToNewPlan(true);
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            JumpToNewPlan(false);
        }

        /// <summary>
        /// Steps forward when next is true and backward otherwise through the model cast to
        /// ModelFit, then sets the navigation buttons from the new PlanIndex before redrawing.
        /// </summary>
        private void JumpToNewPlan(bool next)
        {
            ((ModelFit)this.Model).JumpToNewPlan(next);
            UpdateNavigationButtons();
            DrawAll();
        }

        /// <summary>
        /// Refreshes the view after plans were found again: when any plan remains it rescales and
        /// redraws, and in every case it rebuilds the thumbnail grid. Returns whether drawing was
        /// needed, so callers can decide on further drawing.
        /// </summary>
        private bool UpdateUIAfterRefit()
        {
            bool drawingNeeded = UpdateUIElementsAfterRefit();
            if (drawingNeeded)
                DrawAll();
            UpdateGrid();
            return drawingNeeded;
        }

        /// <summary>
        /// Same steps as UpdateUIAfterRefit, except that the scale comes from the asset bounding
        /// boxes instead of plan boundaries.
        /// </summary>
        private bool UpdateUIAfterRefitAsset()
        {
            bool drawingNeeded = UpdateUIElementsAfterRefitAsset();
            if (drawingNeeded) DrawAll();

            UpdateGrid();

            return drawingNeeded;
        }

        /// <summary>
        /// Rebuilds every thumbnail from scratch; ClearPlansGrid also detaches the border handlers
        /// before the new borders get theirs.
        /// </summary>
        private void UpdateGrid()
        {
            ClearPlansGrid();
            FillPlanGrid();
        }

        /// <summary>
        /// With no plans it disables both navigation buttons, empties the canvas and returns false
        /// so nothing is drawn; otherwise it enables Next and passes every plan boundary to the
        /// drawer's scale.
        /// </summary>
        private bool UpdateUIElementsAfterRefit()
        {
            if (this.Model.PlanModel.Plans.Count == 0)
            {
                NextEnabled = false;
                PrevEnabled = false;
                MainCanvas.Children.Clear();
                return false;
            }

            // PrevEnabled is left as it was in this branch; UpdateNavigationButtons sets both
            // buttons from PlanIndex.
            NextEnabled = true;

            drawerMain.SetScaleFactor(this.Model.PlanModel.Plans.Select(x => x.Boundary).ToList());

            return true;
        }

        private bool UpdateUIElementsAfterRefitAsset()
        {
            if (this.Model.PlanModel.Plans.Count == 0)
            {
                NextEnabled = false;
                PrevEnabled = false;
                MainCanvas.Children.Clear();
                return false;
            }

            NextEnabled = true;
            // Each asset plan contributes the bounding box of its drawing, turned into a
            // PFPolygon, instead of a plan boundary.
            var boundaries = model.PlanModel.Plans.Select(p => p.AssetPlan.Asset.Drawing.GetBoundingBox().ToPolygon().ToPFPolygon()).ToList();

            drawerMain.SetScaleFactor(boundaries);

            return true;
        }            

        /// <summary>
        /// Clears the canvas and thumbnail grid and scrolls the grid to the top before a new
        /// generation run; results arrive through Plans_CollectionChanged, which InitAll subscribed
        /// for Generate.
        /// </summary>
        private void GenerateButton_OnClick(object sender, RoutedEventArgs e)
        {
            MainCanvas.Children.Clear();
            ClearPlansGrid();
            ValidateOverrides();
            PlanGridScrollViewer.ScrollToTop();
            UpdateNavigationButtons();
            this.Model.PlanModel.FindPlans();
        }

        private void ValidateOverrides()
        {
            var planModelGenerate = (PlanModelGenerate)this.Model.PlanModel;
            planModelGenerate.GetGenerateProgram();
            bool overlapping = true;
            foreach (Override o in planModelGenerate.Overrides)
            {
            }
            if (!overlapping) {
                planModelGenerate.Overrides.Clear();
            }   
        }
        
        /// <summary>
        /// Records which geometry and entity the user wants to supply, then closes the window as
        /// cancelled, so Bake is false while the request stays readable through InputFeedBack.
        /// </summary>
        private void SetInputFeedback(InputGeometryType inputGeometryType, InputEntityType inputEntityType)
        {
            InputFeedBack = new InputFeedback.InputFeedback(inputGeometryType, inputEntityType);
            CloseViewer(false);
        }

        /// <summary>
        /// The three input buttons request an entrance as a point, an entrance as a wall, and a
        /// facade as Multis.
        /// </summary>
        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            SetInputFeedback(InputGeometryType.Point, InputEntityType.Entrance);
        }

        private void Button_Click_6(object sender, RoutedEventArgs e)
        {
            SetInputFeedback(InputGeometryType.Wall, InputEntityType.Entrance);
        }

        private void Button_Click_7(object sender, RoutedEventArgs e)
        {
            SetInputFeedback(InputGeometryType.Multis, InputEntityType.Facade);
        }

        /// <summary>
        /// The menu header is the function name and the item name carries the room index after the
        /// underscore. Choosing the current function does nothing; otherwise ReplaceRoomFunction is
        /// tried, a warning appears when it returns false, and the plan is redrawn either way.
        /// </summary>
        private void FunctionItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            string newFunction = menuItem.Header.ToString();
            int roomIndex;
            int.TryParse(menuItem.Name.Split('_')[1], out roomIndex);

            if (newFunction == this.Model.PlanModel.plan.Rooms[roomIndex].RoomFunction)
                return;

            if (!this.Model.ReplaceRoomFunction(roomIndex, newFunction))
            {
                ShowWarning("Can't change function, because the new room cannot connect to any other room. Try changing the connecting room functions, so a door is allowed");
            }
            DrawAll();
        }

        private readonly Brush inputColor = Brushes.DodgerBlue;
        public InputFeedback.InputFeedback InputFeedBack { get; set; }

        /// <summary>
        /// Padding used by the rectangle size helpers below.
        /// </summary>
        protected readonly short paddingForm = 20;

        /// <summary>
        /// Worked example: a window 900 wide gives 900 / 3.6 * 2.6 - 20 - 22 = 608.
        /// </summary>
        protected double RectangleWidth()
        {
            return this.Width / 3.6 * 2.6 - paddingForm - 22;
        }

        /// <summary>
        /// Worked example: a window 700 high gives 700 - 2 * 20 - 50 = 610.
        /// </summary>
        protected double RectangleHeight()
        {
            return this.Height - 2 * paddingForm - 50;
        }

        private void AddPlanFitInput()
        {
            drawerMain.DrawFitInput(model.PlanModel, MainCanvas);
        }

        /// <summary>
        /// For each room of the current plan, builds a context menu and attaches it to an invisible
        /// hover polygon over the room's internal space; the same polygon handles clicks for
        /// furniture. The loop counts RoomPolygons but indexes plan.Rooms, so both must list the
        /// rooms in the same order and number.
        /// </summary>
        protected void AddRoomMenus()
        {
            List<Polygon> roomPolygons = drawerMain.RoomPolygons(this.Model.PlanModel.plan).ToList();
            for (int roomIndex = 0; roomIndex < roomPolygons.Count; roomIndex++)
            {
                ContextMenu contextMenu = new ContextMenu();
                var room = this.Model.PlanModel.plan.Rooms[roomIndex];

                // Change Door is offered only for rooms other than the entrance room that have an
                // entrance and at least one door option.
                if (roomIndex != this.Model.PlanModel.plan.EntranceRoomIndex && room.Entrance != null && room.DoorDesigner.DoorOptions.Count > 0)
                {
                    MenuItem changeDoorItem = new MenuItem();
                    changeDoorItem.Header = "Change Door";
                    changeDoorItem.Name = "roomIndex_" + roomIndex;
                    changeDoorItem.Click += MenuItemChangeDoor_Click;
                    contextMenu.Items.Add(changeDoorItem);
                }

                MenuItem changeFunctionItem = new MenuItem();
                changeFunctionItem.Header = "Change Function";
                // Only functions with implemented furnishing are offered; each item's name carries
                // the room index for FunctionItem_Click.
                foreach (string roomFunction in RoomFunctions.Known)
                {
                    if (Furnish.implementedFurnishing.Contains(roomFunction))
                    {
                        MenuItem functionItem = new MenuItem();
                        functionItem.Header = roomFunction;
                        functionItem.Name = "roomIndex_" + roomIndex;
                        functionItem.Click += FunctionItem_Click;
                        changeFunctionItem.Items.Add(functionItem);
                    }
                }
                contextMenu.Items.Add(changeFunctionItem);

                // A room whose simple internal space comes back null gets no hover polygon, so its
                // context menu is never attached and it cannot be clicked.
                PFPolygon internalSpace = room.GetInternalSpacePolygonSimple(this.Model.PlanModel.plan.Boundary);
                if (internalSpace != null)
                {
                    Polygon roomBoundary = drawerMain.PolygonToDrawPolygon(internalSpace);
                    roomBoundary.Stroke = Brushes.DodgerBlue;
                    roomBoundary.StrokeThickness = 2;
                    roomBoundary.Fill = Brushes.Transparent;
                    // The transparent fill, not a null one, makes the whole interior take mouse
                    // hits, while Opacity 0 keeps the polygon invisible.
                    roomBoundary.Opacity = 0;
                    // The 'Room_N' name is how RoomBoundary_MouseLeftButtonUp recovers the room
                    // index.
                    roomBoundary.Name = "Room_" + roomIndex;
                    roomBoundary.MouseEnter += RoomBoundary_MouseEnter;
                    roomBoundary.MouseLeave += RoomBoundary_MouseLeave;
                    roomBoundary.MouseLeftButtonUp += RoomBoundary_MouseLeftButtonUp;
                    roomBoundary.IsHitTestVisible = true;
                    roomBoundary.ContextMenu = contextMenu;
                    MainCanvas.Children.Add(roomBoundary);
                    Panel.SetZIndex(roomBoundary, 200);
                }
            }
        }

        /// <summary>
        /// Places a filled circle centred on pos by setting its top-left to pos minus half the
        /// diameter; e.g. pos (100, 200) with diameter 10 gives left 95 and top 195. The name lets
        /// CanvasUtils remove it with its group.
        /// </summary>
        private Ellipse DefaultEllipse(Point pos, double diameter, string name)
        {
            Ellipse ellipse = new Ellipse() { Name = name, Fill = Brushes.DodgerBlue, Width = diameter, Height = diameter };
            Canvas.SetTop(ellipse, pos.Y - diameter / 2);
            Canvas.SetLeft(ellipse, pos.X - diameter / 2);
            return ellipse;
        }

        /// <summary>
        /// Marks typed text as handled, which rejects it, when it contains any character other than
        /// 0 to 9; e.g. '12' passes while '1.5' and '-3' are blocked.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        
        /// <summary>
        /// Sets the window up for one command type. Model must already be set, since the license
        /// label, library path and drawer all read Model.PlanModel, and InitializeComponent has to
        /// run before the named elements such as Menu and PlanGrid are used.
        /// </summary>
        protected void InitAll(CommandType commandType)
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            InitializeComponent();
            this.commandType = commandType;
            SetLicenseTypeString();
            ShowFilterOnPrivatePlansButton = !String.IsNullOrEmpty(this.Model.PlanModel.Settings.FilePathCustomLibrary);
            SetSelectedIndexMenu(commandType);
            // Menu columns: 4 for Generate, 2 for F_BuildingMassing and 3 for every other command.
            MenuColumnCount = commandType == CommandType.Generate ? 4 :
                commandType == CommandType.F_BuildingMassing ? 2 : 3;

            // The title is the enum member's name, e.g. 'Generate'.
            Title = Enum.GetName(typeof(CommandType), commandType);

            drawerMain = new PlanDrawer(this.Model.PlanModel.inputGeometry.boundary, this.Model.PlanModel.Rotation, 50, 770, 867);
            // The scale is set from existing plans right away; in Generate there are usually none
            // yet, and Plans_CollectionChanged scales to the first plan later.
            SetScaleFactorDrawer(commandType);

            drawPlan = true;
            StartListeningToChanges();
            EnableOKButton = !(commandType == CommandType.Generate);    // So StartPlan button won't be enabled after generation without plans
            if (commandType == CommandType.Generate)
            {
                // In Generate, results arrive as changes to Plans; this subscription keeps the
                // grid, the buttons and the first drawn plan in step with them.
                this.Model.PlanModel.Plans.CollectionChanged += Plans_CollectionChanged;

                var generateModel = (PlanModelGenerate)this.Model.PlanModel;
                drawerMain.Overrides = generateModel.Overrides;
            }
            
            ShowFurnishOptions = !CommandGroups.FitCommands.Contains(commandType);
            // FitOrGenerate is read here but not set by InitAll, so
            // SetCommandTypeBindingProperties has to run before it for the grid to be filled at
            // start.
            if (FitOrGenerate)
                FillPlanGrid();

            // Filters exist only for asset fitting and are built after the grid has been filled.
            if (this.commandType == CommandType.FitRevitAsset)
                CreateFilters();
        }     

        /// <summary>
        /// Gives the main drawer a scale covering all existing plans; skipped for F_BuildingMassing
        /// and when the plan list is empty.
        /// </summary>
        private void SetScaleFactorDrawer(CommandType commandType)
        {
            if (commandType != CommandType.F_BuildingMassing
                && this.Model.PlanModel.Plans.Count > 0)
            {
                List<PFPolygon> boundaries;
                // Asset plans use the bounding box of their drawing; these boxes are rotated back
                // by the same angle as the plan boundaries below.
                if (commandType == CommandType.FitRevitAsset)
                { 
                    boundaries = model.PlanModel.Plans
                                .Select(p => p.AssetPlan.Asset.Drawing.GetBoundingBox().ToPolygon().ToPFPolygon())
                                .ToList();
                }
                else
                {
                    // copy boundaries from model
                    boundaries = this.Model.PlanModel.Plans
                                .Select(x => x.Boundary.DeepCopy()).ToList();
                }

                // rotate these plans (model plans are already rotated, so can't inherit this part from constructor)
                boundaries.ForEach(x => x.Rotate(Geo.origin, -this.Model.PlanModel.Rotation));
                drawerMain.SetScaleFactor(boundaries);
            }
        }

        /// <summary>
        /// Centres the window on its first layout pass only; _isMoved stops later passes from
        /// moving it back after the user has dragged it.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (!_isMoved)
            {
                _isMoved = true;
                WindowHelper.MoveToCenter(this);
            }

            return base.ArrangeOverride(arrangeBounds);
        }

        private void FillPlanGrid()
        {
            for (int i = 0; i < this.Model.PlanModel.Plans.Count; i++)
            {
                AddPlanToGrid(i);
            }
        }

        /// <summary>
        /// Places plan i at row i / columns and column i % columns; e.g. with 3 columns plan 7 goes
        /// to row 2, column 1. Rows of height 400 are added until that row exists, an existing
        /// border at the cell is reused, and the cell is then refilled.
        /// </summary>
        private void AddPlanToGrid(int planIndex)
        {
            // Indexes at or past the end of the plan list are ignored.
            if(planIndex >= model.PlanModel.Plans.Count) return;
            int columnCount = PlanGrid.ColumnDefinitions.Count;
            int row = planIndex / columnCount;
            int column = planIndex % columnCount;

            while (PlanGrid.RowDefinitions.Count <= row)
            {
                PlanGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(400) });
            }

            Border border = GetPlanGridBorder(planIndex);

            if(border == null)
            {
                border = new Border() { Margin = new Thickness(5), CornerRadius = new CornerRadius(12), Background = Brushes.White };

                PlanGrid.Children.Add(border);
                Panel.SetZIndex(border, -100000);
                Grid.SetRow(border, row);
                Grid.SetColumn(border, column);
            }
            FillBorderWithPlan(border, planIndex);
        }
        
        /// <summary>
        /// Finds the border at an index's cell with the same row and column arithmetic as
        /// AddPlanToGrid; Cast&lt;Border&gt; throws if PlanGrid ever holds a child that is not a
        /// Border.
        /// </summary>
        private Border GetPlanGridBorder(int borderIndex)
        {
            var row = borderIndex / PlanGrid.ColumnDefinitions.Count;
            var column = borderIndex % PlanGrid.ColumnDefinitions.Count;
            return PlanGrid.Children.Cast<Border>().FirstOrDefault(x => Grid.GetRow(x) == row && Grid.GetColumn(x) == column);
        }

        /// <summary>
        /// Builds one thumbnail: a two-row grid split 3 to 1, with the plan drawing on top and, in
        /// Fit mode only, a statistics table below.
        /// </summary>
        private void FillBorderWithPlan(Border border, int planIndex)
        {
            // Handlers are removed before being added, so a reused border never holds duplicate
            // subscriptions; removing a handler that is not attached has no effect.
            border.MouseUp -= PlanGridBorder_MouseUp;
            border.MouseEnter -= Border_MouseEnter;
            border.MouseLeave -= Border_MouseLeave;
            border.MouseUp += PlanGridBorder_MouseUp;
            border.MouseEnter += Border_MouseEnter;
            border.MouseLeave += Border_MouseLeave;

            Grid grid = new Grid();
            grid.RowDefinitions.Add(
                new RowDefinition() { Height = new GridLength(3, GridUnitType.Star) });
            grid.RowDefinitions.Add(
                new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            // Each thumbnail gets its own 269 by 269 canvas and its own drawer, independent of
            // drawerMain.
            Canvas canvasInGrid = new Canvas() { Width = 269, Height = 269 };
            Grid gridInGrid = new Grid()
            {
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            gridInGrid.Children.Add(canvasInGrid);

            Plan plan = model.PlanModel.Plans[planIndex];

            PlanDrawer drawer = new PlanDrawer(this.Model.PlanModel.inputGeometry.boundary, this.Model.PlanModel.Rotation, 10, 269, 269);

            // In Fit mode the thumbnail drawer is scaled from all plan boundaries, and the fit
            // input is drawn over each thumbnail further down.
            if (fit)
            {
                drawer.SetScaleFactor(model.PlanModel.Plans.Select(p => p.Boundary).ToList());
            }

            if (commandType == CommandType.FitRevitAsset)
                drawer.DrawSchematicAsset(canvasInGrid, plan);
            else
                drawer.DrawSchematicPlan(canvasInGrid, plan);

            if (fit)
                drawer.DrawFitInput(model.PlanModel, canvasInGrid);

            Grid.SetRow(gridInGrid, 0);
            grid.Children.Add(gridInGrid);

            border.Child = grid;

            // Only the Fit command shows statistics; every other mode stops after the drawing.
            if (commandType != CommandType.Fit)
                return;

            // add the statistics

            PlanStatistics stats = new PlanStatistics(plan);
            // Worked example with a dot separator: efficiency 0.834 shows '83 %', a wall length of
            // 12.34 m shows '12.3 m' and exactly 12 m shows '12 m' because of the format 0.#, and
            // a daylight index of 0.5 shows '50 %'.
            string efficiencyString = ((int)Math.Round(stats.Efficiency*100)).ToString() + " %";
            string wallLengthString = (stats.WallLength/GeometryUnits.PerMetre).ToString("0.#")+ " m";
            string dayLightPenetrationString = ((int)Math.Round(stats.DayLightPenetrationIndex * 100)).ToString() + " %";

            // Three equal rows, one per statistic, and two columns: labels on the left at twice
            // the width of the right-aligned values.
            Grid textGrid = new Grid()
            {

            };
            textGrid.RowDefinitions.Add(
                new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            textGrid.RowDefinitions.Add(
                new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            textGrid.RowDefinitions.Add(
                new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            textGrid.ColumnDefinitions.Add(
                new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
            textGrid.ColumnDefinitions.Add(
                new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            textGrid.Margin = new Thickness(30, 0, 30, 28);

            // labels

            FontFamily font = new FontFamily("Franklin Gothic Book");
            int fontSize = 12;
            FontWeight fontWeight = FontWeights.Light;
            SolidColorBrush grey = Brushes.Gray;
            SolidColorBrush textColor = Brushes.DimGray;

            System.Windows.Controls.Label effText = new System.Windows.Controls.Label() { FontFamily = font,
                FontSize = fontSize, FontWeight = fontWeight, Foreground = grey, Content = "Efficiency"
            };
            Grid.SetRow(effText, 0);
            Grid.SetColumn(effText, 0);
            textGrid.Children.Add(effText);

            System.Windows.Controls.Label effData = new System.Windows.Controls.Label() { FontFamily = font,
                FontSize = fontSize, FontWeight = fontWeight, Foreground = textColor, Content = efficiencyString ,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            Grid.SetRow(effData, 0);
            Grid.SetColumn(effData, 1);
            textGrid.Children.Add(effData);

            System.Windows.Controls.Label dayText = new System.Windows.Controls.Label() { FontFamily = font,
                FontSize = fontSize, FontWeight = fontWeight, Foreground = grey, Content = "Daylight Penetration"};
            Grid.SetRow(dayText, 1);
            Grid.SetColumn(dayText, 0);
            textGrid.Children.Add(dayText);

            System.Windows.Controls.Label dayData = new System.Windows.Controls.Label() { FontFamily = font,
                FontSize = fontSize, FontWeight = fontWeight, Foreground = textColor, Content = dayLightPenetrationString,
                HorizontalContentAlignment = HorizontalAlignment.Right };
            Grid.SetRow(dayData, 1);
            Grid.SetColumn(dayData, 1);
            textGrid.Children.Add(dayData);

            System.Windows.Controls.Label wallText = new System.Windows.Controls.Label() { FontFamily = font,
                FontSize = fontSize, FontWeight = fontWeight, Foreground = grey, Content = "Wall Length"  };
            Grid.SetRow(wallText, 2);
            Grid.SetColumn(wallText, 0);
            textGrid.Children.Add(wallText);

            System.Windows.Controls.Label wallData = new System.Windows.Controls.Label() { FontFamily = font,
                FontSize = fontSize, FontWeight = fontWeight, Foreground = textColor, Content = wallLengthString,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            Grid.SetRow(wallData, 2);
            Grid.SetColumn(wallData, 1);
            textGrid.Children.Add(wallData);

            Grid.SetRow(textGrid, 1);
            grid.Children.Add(textGrid);
        }

        /// <summary>
        /// Hover outline: entering sets a 1-unit grey border, and leaving makes the brush
        /// transparent but keeps the thickness.
        /// </summary>
        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!(sender is Border border))
                return;

            border.BorderBrush = Brushes.Gray;
            border.BorderThickness = new Thickness(1);
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!(sender is Border border))
                return;

            border.BorderBrush = Brushes.Transparent;
        }

        /// <summary>
        /// A left click on a thumbnail turns its cell back into a plan index as row * columns +
        /// column (row 2, column 1 with 3 columns is plan 7), makes that plan current, redraws and
        /// toggles the grid view.
        /// </summary>
        void PlanGridBorder_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
                return;

            Border border = (Border)sender;
            int row = Grid.GetRow(border);
            int column = Grid.GetColumn(border);
            int planIndex = row * PlanGrid.ColumnDefinitions.Count + column;
            // Clicks on a cell that holds no plan are ignored.
            if(planIndex >= model.PlanModel.Plans.Count) return;

            // Both PlanIndex and plan are set, because navigation reads the index and drawing
            // reads the plan.
            this.Model.PlanModel.PlanIndex = planIndex;
            this.Model.PlanModel.plan = model.PlanModel.Plans[planIndex];
            DrawAll();
            ToggleGridViews();
            UpdateNavigationButtons();
        }

        /// <summary>
        /// Runs for every change to Plans once InitAll has subscribed in Generate. It sets the
        /// arrow cursor, updates the thumbnails, and when the first plan arrives at index 0 it
        /// makes that plan current, scales the main drawer to its boundary alone and draws it.
        /// </summary>
        private void Plans_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
            UpdatePlanGrid(e);

            // In the single view, incoming results turn the plan count on; in the grid view it
            // stays hidden.
            if (!GridView)
                this.Model.PlanModel.ShowPlanCount = true;

            // NewStartingIndex is 0 when items are added at the start of the list and -1 for a
            // Reset, so clearing the list selects nothing.
            if (e.NewStartingIndex == 0)
            {
                this.Model.PlanModel.PlanIndex = 0;
                this.Model.PlanModel.plan = model.PlanModel.Plans[this.Model.PlanModel.PlanIndex];
                drawerMain.SetScaleFactor(new List<PFPolygon>(){model.PlanModel.plan.Boundary});
                DrawAll();
            }
            UpdateOKButton();
            UpdateNavigationButtons();
        }

        /// <summary>
        /// A Reset clears the grid. An Add that ends exactly at the end of the list appends only
        /// the new thumbnails; e.g. adding 2 plans at index 5 to a list now holding 7 fills cells 5
        /// and 6. Any other change rebuilds every thumbnail.
        /// </summary>
        private void UpdatePlanGrid(NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                ClearPlansGrid();
                return;
            }

            // The || stops NewItems from being read unless the action is Add, since other actions
            // can leave it null.
            if (e.Action != NotifyCollectionChangedAction.Add || e.NewStartingIndex + e.NewItems.Count != this.Model.PlanModel.Plans.Count)
            {
                ClearPlansGrid();
                FillPlanGrid();
                return;
            }

            for (int i = e.NewStartingIndex; i < e.NewStartingIndex + e.NewItems.Count; i++)
            {
                AddPlanToGrid(i);
            }
        }   

        /// <summary>
        /// Detaches each border's child and handlers before removing all children, then drops the
        /// row definitions so AddPlanToGrid recreates rows from zero.
        /// </summary>
        private void ClearPlansGrid()
        {
            foreach (var child in PlanGrid.Children)
            {
                if(child is Border border)
                {
                    border.Child = null;
                    border.MouseUp -= PlanGridBorder_MouseUp;
                    border.MouseEnter -= Border_MouseEnter;
                    border.MouseLeave -= Border_MouseLeave;
                }
            }

            PlanGrid.Children.Clear();
            PlanGrid.RowDefinitions.Clear();
        }
        
        protected void EndsWithError(string errorMessage)
        {
            ParsedCorrectly = false;

            ErrorMessages.Add(errorMessage);
        }

        /// <summary>
        /// Default drawing available to DrawAll in subclasses. On an empty canvas in a fit command
        /// it updates navigation and draws the fit input; otherwise it clears the canvas and, in a
        /// fit command, draws the fit input again. The current plan, if any, then goes on top, as
        /// an asset for FitRevitAsset or as a plan with room menus otherwise.
        /// </summary>
        protected void DrawAllDefault()
        {

            if (MainCanvas.Children.Count == 0)
            {
                if (CommandGroups.FitCommands.Contains(commandType))
                {
                    DrawAdditionalFitUI();
                }
            }
            else
            {
                // Clearing also removes door-placing elements and the room hover polygons, which
                // AddRoomMenus adds back below for non-asset plans.
                MainCanvas.Children.Clear();

                if (CommandGroups.FitCommands.Contains(commandType)) AddPlanFitInput();
            }

            if (this.Model.PlanModel.plan != null)
            {
                if (commandType == CommandType.FitRevitAsset)
                {
                    drawerMain.DrawAsset(MainCanvas, this.Model.PlanModel.plan.AssetPlan.Asset, false);
                }
                else
                {
                    drawerMain.DrawPlan(MainCanvas, this.Model.PlanModel.plan);
                    AddRoomMenus();

                }

                // Only the current plan's thumbnail is refreshed, not the whole grid.
                if (this.FitOrGenerate) AddPlanToGrid(this.Model.PlanModel.PlanIndex);
            }
        }
        /// <summary>
        /// Every redraw in this class goes through this method, and subclasses decide what it
        /// draws.
        /// </summary>
        protected abstract void DrawAll();

        private void DrawAdditionalFitUI()
        {
            UpdateNavigationButtons();
            AddPlanFitInput();
        }

        /// <summary>
        /// Next is enabled unless the current plan is the last or the list is empty, and Previous
        /// unless the current plan is the first; e.g. with 5 plans and PlanIndex 4, Next is off and
        /// Previous on.
        /// </summary>
        private void UpdateNavigationButtons()
        {
            NextEnabled = (this.Model.PlanModel.PlanIndex != this.Model.PlanModel.Plans.Count - 1) && this.Model.PlanModel.Plans.Any();
            PrevEnabled = this.Model.PlanModel.PlanIndex != 0;
        }

        private void UpdateOKButton()
        {
            EnableOKButton = this.Model.PlanModel.Plans.Count > 0;
        }        

        /// <summary>
        /// Left mouse down starts moving the window with the pointer; DragMove requires the left
        /// button to be pressed, which the check ensures.
        /// </summary>
        private void UIElement_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            CloseViewer(true);
        }

        private void GridButton_Click(object sender, RoutedEventArgs e)
        {
            ToggleGridViews();
        }

        /// <summary>
        /// Switches between the grid and single views. Entering the grid hides the plan count,
        /// leaving it shows the count only when plans exist, and the navigation buttons flip on
        /// every toggle.
        /// </summary>
        private void ToggleGridViews()
        {
            GridView = !GridView;

            if (GridView)
                this.Model.PlanModel.ShowPlanCount = false;
            else if (this.Model.PlanModel.Plans.Any())
                this.Model.PlanModel.ShowPlanCount = true;

            ShowNavigationButtons = !ShowNavigationButtons;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            CloseViewer(false);
        }

        /// <summary>
        /// Saves the custom settings to the 'TorbeFen' settings path on every close, accepted or
        /// not, then sets Bake and closes.
        /// </summary>
        private void CloseViewer(bool accepted)
        {
            CustomSettingsPresenter.Save(PluginUtils.Utilities.GetCustomSettingsPath("TorbeFen"));
            // Worked cases: accepting in Fit mode with no plans gives false, accepting in Generate
            // with no plans gives true, and cancelling always gives false.
            Bake = accepted && (!Fit || this.Model.PlanModel.Plans.Any());
            Close();
        }

        /// <summary>
        /// Clicking a room cycles its furniture; the room index comes from the polygon name
        /// 'Room_N'. In Fit mode with exactly one option, AddFurnitureOptions runs instead of a
        /// jump; with more options, or outside Fit, the next option is chosen. Rooms with no
        /// options are left alone and not redrawn.
        /// </summary>
        private void RoomBoundary_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            int roomIndex;
            int.TryParse(((Polygon)sender).Name.Split('_')[1], out roomIndex);

            if (model.PlanModel.plan.Rooms[roomIndex].FurnitureDesigner.FurnitureOptions.Count > 0)
            {
                if (fit && model.PlanModel.plan.Rooms[roomIndex].FurnitureDesigner.FurnitureOptions.Count == 1)
                {
                    model.AddFurnitureOptions(roomIndex);
                }
                else
                {
                    model.JumpToNextFurnitureOption(roomIndex);
                }
                DrawAll();
            }
        }

        /// <summary>
        /// Hides the hover outline and, outside door placing, removes elements named 'Function'
        /// from the canvas.
        /// </summary>
        private void RoomBoundary_MouseLeave(object sender, MouseEventArgs e)
        {
            ((Polygon)sender).Opacity = 0;
            if (!currentlyPlacingDoors)
            {
                CanvasUtils.RemoveFrameworkElements(MainCanvas, "Function", false);
            }
        }

        private void RoomBoundary_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!currentlyPlacingDoors)
            {
                ((Polygon)sender).Opacity = 0;
            }
        }

        private void ShowWarning(string message)
        {
            MessageBox.Show(message);
        }

        /// <summary>
        /// Keyboard shortcuts: arrows step through plans, Return accepts, Escape cancels door
        /// placing or else the window, and Ctrl+Z and Ctrl+Y undo and redo. The paired cases catch
        /// each shortcut whichever of the two keys goes down second.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // The guards read fitOrGenerate, so in other modes arrow keys fall through to
                // default and do nothing.
                case Key.Up when fitOrGenerate:
                case Key.Right when fitOrGenerate:
                    JumpToNewPlan(true);
                    break;
                case Key.Left when fitOrGenerate:
                case Key.Down when fitOrGenerate:
                    JumpToNewPlan(false);
                    break;
                case Key.Return:
                    CloseViewer(true);
                    break;
                case Key.Escape:
                    if (currentlyPlacingDoors)
                    {
                        StopDoorPlacing();
                    }
                    else
                    {
                        CloseViewer(false);
                    }
                    break;
                case Key.Z when Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl):
                case Key.LeftCtrl when Keyboard.IsKeyDown(Key.Z):
                case Key.RightCtrl when Keyboard.IsKeyDown(Key.Z):
                    // Settings notifications are muted while Undo runs, so restoring a setting
                    // does not start another refit through Settings_PropertyChanged; they are
                    // unmuted right after the redraw decision.
                    _listenToPropertyChanged = false;
                    bool useUndo = this.Model.Undo();
                    DecideWhatToDrawAfterChange(useUndo);
                    _listenToPropertyChanged = true;
                    break;
                case Key.LeftCtrl when Keyboard.IsKeyDown(Key.Y):
                case Key.RightCtrl when Keyboard.IsKeyDown(Key.Y):
                case Key.Y when Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl):
                    _listenToPropertyChanged = false;
                    bool useRedo = this.Model.Redo();
                    DecideWhatToDrawAfterChange(useRedo);
                    _listenToPropertyChanged = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// When undo or redo reports a change that needs new input drawing, navigation and scale
        /// are refreshed first and the plan is redrawn only if plans remain; otherwise the plan is
        /// redrawn at once.
        /// </summary>
        private void DecideWhatToDrawAfterChange(bool needsNewInputDrawing)
        {
            bool drawNeeded = true;
            if (needsNewInputDrawing)
            { 
                drawNeeded = UpdateUIElementsAfterRefit();
            }

            if (drawNeeded) DrawAll();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Created by CreateFilters for asset fitting and handed to the fit plan model as
        /// AssetFilterManager before each search.
        /// </summary>
        private FilterManager filterManager;

        public FilterManager FilterManager
        {
            get => filterManager;
            set
            {
                filterManager = value;
                OnPropertyChanged(nameof(FilterManager));
            }
        }
        /// <summary>
        /// Maps a room filter name to its row in AreaFilterGrid and is filled by
        /// AddRoomAreaFilters; Add throws on a duplicate name. UpdateVisibilityFilters uses the
        /// same index for MinWidthFilterGrid, so both grids must add one row per filter in the same
        /// order.
        /// </summary>
        private Dictionary<string, int> filterIndexes = new Dictionary<string, int>();
        /// <summary>
        /// Builds the filter panel for asset fitting: room filters from the asset library, then
        /// amount checkboxes, area sliders and minimum width sliders, and finally passes the
        /// manager to the plan model. The area rows must exist before UpdateVisibilityFilters runs,
        /// since it reads filterIndexes.
        /// </summary>
        private void CreateFilters()
        {
            var planModelFit = (PlanModelFit)model.PlanModel;
            this.FilterManager = new FilterManager();
            FilterManager.GenerateRoomFilters(planModelFit.AssetLibrary);
            AddRoomAmountFilters();

            AddRoomAreaFilters(planModelFit.AssetLibrary);
            AddRoomMinWidthFilters();
            planModelFit.AssetFilterManager = FilterManager;
        }

        /// <summary>
        /// One row per room filter with a name label, a slider from 0 to 10 in steps of 0.1, and a
        /// value label; the drag handler multiplies the slider value by GeometryUnits.PerMetre, so
        /// the slider reads in metres.
        /// </summary>
        private void AddRoomMinWidthFilters()
        {
            foreach (var roomFilter in filterManager.RoomFilters)
            {
                MinWidthFilterGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30) });
                var roomName = new Label();
                roomName.Margin = new Thickness(5, 2, 2, 2);
                roomName.Content = roomFilter.Name;
                roomName.Style = (Style)this.Resources["LabelStyle"];
                MinWidthFilterGrid.Children.Add(roomName);
                Panel.SetZIndex(roomName, 99999999);
                Grid.SetRow(roomName, MinWidthFilterGrid.RowDefinitions.Count - 1);
                Grid.SetColumn(roomName, 0);


                var filterSlider = new Slider();
                // The name 'slider_width_<room>' is what CreateThumbDragCompletedHandler splits to
                // find the dimension and the room; a WPF Name must be a valid identifier, so a
                // room name with spaces makes this assignment throw.
                filterSlider.Name = "slider_width_" + roomFilter.Name;
                filterSlider.Style = (Style)this.Resources["Horizontal_Slider"];
                filterSlider.TickFrequency = .1;
                filterSlider.Minimum = 0;
                filterSlider.Maximum = 10;
                // The thumb's drag-completed event bubbles up to the slider, so the filter changes
                // only when a drag ends, not on every value change.
                filterSlider.AddHandler(System.Windows.Controls.Primitives.Thumb.DragCompletedEvent, CreateThumbDragCompletedHandler(filterSlider));

                MinWidthFilterGrid.Children.Add(filterSlider);
                Panel.SetZIndex(filterSlider, 99999999);
                Grid.SetRow(filterSlider, MinWidthFilterGrid.RowDefinitions.Count - 1);
                Grid.SetColumn(filterSlider, 1);


                var amountLabel = new Label();
                amountLabel.Margin = new Thickness(3);
                amountLabel.Style = (Style)this.Resources["LabelStyle"];
                amountLabel.Width = 50;
                amountLabel.PreviewTextInput += NumberValidationTextBox;

                var valueBinding = new Binding("slider_" + roomFilter.Name);
                valueBinding.Path = new PropertyPath("Value");
                valueBinding.Mode = BindingMode.TwoWay;
                valueBinding.Source = filterSlider;
                amountLabel.SetBinding(ContentProperty, valueBinding);

                MinWidthFilterGrid.Children.Add(amountLabel);
                Panel.SetZIndex(amountLabel, 99999999);
                Grid.SetRow(amountLabel, MinWidthFilterGrid.RowDefinitions.Count - 1);
                Grid.SetColumn(amountLabel, 2);

                // Shows the value with one decimal; e.g. 2.46 shows as '2.5'.
                filterSlider.ValueChanged += (sender, e) =>
                {
                    amountLabel.Content = ((Slider)sender).Value.ToString("F1");
                };
            }
        }

        /// <summary>
        /// Area sliders run from 0 to the largest area in square metres found for that room name
        /// across all assets, rounded to one decimal; e.g. rooms of 9.2, 11.47 and 14.06 give a
        /// maximum of 14.1.
        /// </summary>
        private void AddRoomAreaFilters(Library assetLibrary)
        {
            // Groups every room of every asset by name; each filter name must occur among these
            // rooms, or the dictionary lookup for the slider maximum throws.
            var roomAreas = assetLibrary.Assets
                .SelectMany(a => a.RevitRooms).GroupBy(r => r.Name)
                .ToDictionary(g => g.Key, g => new Domain1D(g.Select(r => r.Shape.Area()/GeometryUnits.PerSquareMetre)));

            foreach (var roomFilter in filterManager.RoomFilters)
            {
                // Records the row this filter is about to get, before the row definition is added.
                filterIndexes.Add(roomFilter.Name, AreaFilterGrid.RowDefinitions.Count);
                AreaFilterGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30) });
                var roomName = new Label();
                roomName.Margin = new Thickness(5, 2, 2, 2);
                roomName.Content = roomFilter.Name;
                roomName.Style = (Style)this.Resources["LabelStyle"];
                AreaFilterGrid.Children.Add(roomName);
                Panel.SetZIndex(roomName, 99999999);
                Grid.SetRow(roomName, AreaFilterGrid.RowDefinitions.Count - 1);
                Grid.SetColumn(roomName, 0);

                var filterSlider = new Slider();
                filterSlider.Name = "slider_area_" + roomFilter.Name;
                filterSlider.Style = (Style)this.Resources["Horizontal_Slider"];
                filterSlider.TickFrequency = .1;
                filterSlider.Minimum = 0;
                filterSlider.Maximum = Math.Round(roomAreas[roomFilter.Name].Max, 1);
                filterSlider.AddHandler(System.Windows.Controls.Primitives.Thumb.DragCompletedEvent, CreateThumbDragCompletedHandler(filterSlider));
                AreaFilterGrid.Children.Add(filterSlider);
                Panel.SetZIndex(filterSlider, 99999999);
                Grid.SetRow(filterSlider, AreaFilterGrid.RowDefinitions.Count - 1);
                Grid.SetColumn(filterSlider, 1);

                var amountLabel = new Label();
                amountLabel.Margin = new Thickness(3);
                amountLabel.Style = (Style)this.Resources["LabelStyle"];
                amountLabel.Width = 50;
                amountLabel.PreviewTextInput += NumberValidationTextBox;

                var valueBinding = new Binding("slider_" + roomFilter.Name);
                valueBinding.Path = new PropertyPath("Value");
                valueBinding.Mode = BindingMode.TwoWay;
                valueBinding.Source = filterSlider;
                amountLabel.SetBinding(ContentProperty, valueBinding);

                AreaFilterGrid.Children.Add(amountLabel);
                Panel.SetZIndex(amountLabel, 99999999);
                Grid.SetRow(amountLabel, AreaFilterGrid.RowDefinitions.Count - 1);
                Grid.SetColumn(amountLabel, 2);

                filterSlider.ValueChanged += (sender, e) =>
                {
                    amountLabel.Content = ((Slider)sender).Value.ToString("F1");
                };
            }
        }

        /// <summary>
        /// The returned handler reads the slider name back: 'slider_area_Living_Room' gives the
        /// dimension 'area' and the room 'Living_Room', since the remaining parts are joined again.
        /// It sets the minimum of the matching filter's area or width domain in geometry units and
        /// then searches again.
        /// </summary>
        private System.Windows.Controls.Primitives.DragCompletedEventHandler CreateThumbDragCompletedHandler(Slider filterSlider)
        {
            return (sender, e) =>
            {
                var parsedName = filterSlider.Name.Split('_');
                string parsedDimension = parsedName[1];
                string parsedRoomName = string.Join("_", parsedName.Skip(2));
                foreach (var f in filterManager.RoomFilters.Where(r => r.Name == parsedRoomName))
                {
                    if (parsedDimension == "area")
                    {
                        f.AreaFilter.AreaDomain.Min = filterSlider.Value * GeometryUnits.PerSquareMetre;
                    }
                    else if (parsedDimension == "width")
                    {
                        f.WidthFilter.Domain.Min = filterSlider.Value * GeometryUnits.PerMetre;
                    }
                }

                ReFitAfterFilterChange();
            };
        }

        /// <summary>
        /// One checkbox per amount option of each room filter, named '&lt;room&gt;_&lt;amount&gt;'
        /// so RoomFilterClick can recover both; e.g. 'Bedroom_2' is labelled '2 Bedroom'.
        /// </summary>
        private void AddRoomAmountFilters()
        {
            foreach (var roomFilter in filterManager.RoomFilters)
            {
                foreach (AmountFilter amountFilter in roomFilter.AmountFilters)
                {
                    AmountFilterGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(22) });
                    string filterName = roomFilter.Name + "_" + amountFilter.Amount;
                    var checkbox = new CheckBox();
                    checkbox.Name = filterName;
                    checkbox.Content = amountFilter.Amount.ToString() + " " + roomFilter.Name;
                    checkbox.Style = (Style)this.Resources["FilterCheckBoxStyle"];
                    checkbox.Click += new RoutedEventHandler(RoomFilterClick);
                    AmountFilterGrid.Children.Add(checkbox);
                    Panel.SetZIndex(checkbox, 99999999);
                    Grid.SetRow(checkbox, AmountFilterGrid.RowDefinitions.Count - 1);
                    Grid.SetColumn(checkbox, 0);
                }
            }
        }

        /// <summary>
        /// Splits the checkbox name at the last underscore: the final part is the amount and the
        /// rest the room name, so 'Living_Room_1' gives room 'Living_Room' and amount 1. Every
        /// matching amount filter is toggled, plans are searched again, and the filter rows are
        /// shown or hidden.
        /// </summary>
        private void RoomFilterClick(object sender, RoutedEventArgs e)
        {
            string name = ((CheckBox)sender).Name;
            int roomCount = int.Parse(name.Split('_').Last());
            var roomName = String.Join("_", name.Split('_').TakeAllButLast());
            foreach (var amountFilter in filterManager.RoomFilters
                .Where(r => r.Name == roomName)
                .SelectMany(r => r.AmountFilters
                    .Where(f => f.Amount == roomCount)))
            {
                // The filter state is flipped on each click, mirroring the checkbox's own toggle
                // rather than reading IsChecked.
                amountFilter.On = !amountFilter.On;
            }

            ReFitAfterFilterChange();
            UpdateVisibilityFilters();
        }

        /// <summary>
        /// Collapses the area and width rows to height 0 for room filters whose name occurs in no
        /// found plan's asset, and restores them to 30 otherwise; the amount checkbox rows are not
        /// changed.
        /// </summary>
        private void UpdateVisibilityFilters()
        {
            // set the visibility of the filters to show only the ones that are in the assets
            var allAssetRoomNames = ((PlanModelFit)this.Model.PlanModel).Plans.SelectMany(p => p.AssetPlan.Asset.RevitRooms).Select(r => r.Name).Distinct();
            for (var i = 0; i < filterManager.RoomFilters.Count; i++)
            {
                var roomFilter = filterManager.RoomFilters[i];
                bool visible = allAssetRoomNames.Contains(roomFilter.Name);
                AreaFilterGrid.RowDefinitions[filterIndexes[roomFilter.Name]].Height = visible ? new GridLength(30) : new GridLength(0);
                MinWidthFilterGrid.RowDefinitions[filterIndexes[roomFilter.Name]].Height = visible ? new GridLength(30) : new GridLength(0);
            }

        }
        /// <summary>
        /// Hands the current manager to the fit model, runs a new search, refreshes the asset view
        /// and thumbnails, and draws again when plans remain and drawing is enabled.
        /// </summary>
        private void ReFitAfterFilterChange()
        {
            var planModelFit = (PlanModelFit)model.PlanModel;
            planModelFit.AssetFilterManager = this.FilterManager;
            planModelFit.FindPlans();
            if (UpdateUIAfterRefitAsset() && drawPlan) DrawAll();
        }
    }
}
