/*
 * Renders floor-plan geometry held in integer library coordinates onto WPF canvases, and lets the
 * user drag room labels to new positions. SetScaleFactor or SetTranslations must run first: they
 * fix the bounding box, scale and centring offsets that LibToDrawPoint and DrawPointToLibPoint use
 * for every shape. The drawing methods turn polygons, polylines and lines into WPF shapes through
 * those conversions and stack them with Z-indices. Room labels are grouped canvases whose drag
 * handlers read and write the shared Overrides list, and RefreshLabels rebuilds all labels from
 * that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ClipperLib;
using Geometry;
using Geometry.Float;
using Planning.Generate.Input;
using Utils;
using WPF.Model;
using Dorvomex;
using Dorvomex.DrawingPlan;
using Dorvomex.Drawing;
using Dorvomex.Entities;
using Dorvomex.Furnishing.Entities;
using Dorvomex.PlanLibrary;
using Dorvomex.RevitAsset.Asset;
using Dorvomex.Settings;

namespace WPF.Drawing;

/// <summary>
/// Holds one canvas mapping: a rotation about the library origin, a bounding-box origin (minX,
/// minY), a uniform scale and pixel offsets that centre the box, with the Y axis flipped so library
/// Y grows upward on screen.
/// </summary>
public class PlanDrawer
{
    /// <summary>
    /// Pixels per library unit, floored to three decimals by SetScaleFactor and reused unchanged by
    /// SetTranslations.
    /// </summary>
    public double ScaleFactor { get; set; } 

    /// <summary>
    /// Margin in library units added on every side of the bounding box; it also sets how far capped
    /// grid lines reach past the geometry.
    /// </summary>
    private readonly int expansionBoundingBoxForGridLines;
    private readonly int canvasHeight;
    private readonly int canvasWidth;
    /// <summary>
    /// Library coordinates that map to the box's lower-left corner; SetScaleFactor and
    /// SetTranslations replace whatever the constructors set.
    /// </summary>
    private long minX, minY;
    private readonly short padding;
    private readonly PFPolygon inputBoundary;
    private readonly double rotation;
    /// <summary>
    /// Last combined bounding box, kept so CapGridLines can clip grid lines to the drawn area.
    /// </summary>
    private PFBoundingBox bb;
    /// <summary>
    /// Pixel offsets that centre the scaled box on the canvas; see the worked numbers in
    /// SetScaleFactor.
    /// </summary>
    private double xTranslation, yTranslation;
    /// <summary>
    /// Drag state shared by every room label on this drawer; MouseMove reads it and updates it
    /// after each step.
    /// </summary>
    private Point _dragStartPoint;
    private bool _isDragging;
    /// <summary>
    /// Label position overrides keyed by room function; when null, labels keep computed positions
    /// and cannot be dragged.
    /// </summary>
    public List<Override> Overrides { get; set; }

    /// <summary>
    /// Builds a drawer for a rotated input boundary; the bounding box fitted here covers only that
    /// boundary, because the list passed in is empty.
    /// </summary>
    internal PlanDrawer(PFPolygon inputBoundary, double rotation, short canvasPadding, int canvasHeight, int canvasWidth)
    {
        this.canvasHeight = canvasHeight;
        this.canvasWidth = canvasWidth;
        var boundingBox = new PFBoundingBox(inputBoundary);
        minX = boundingBox.X.Va;
        minY = boundingBox.Y.Va;
        this.inputBoundary = inputBoundary;
        padding = canvasPadding;
        SetScaleFactor([]);

        this.rotation = rotation;
        expansionBoundingBoxForGridLines = 1000;
    }
    
    /// <summary>
    /// Builds a drawer from a domain and its polygon; rotation stays at its default of zero, and
    /// the grid-line margin is zero.
    /// </summary>
    public PlanDrawer(Domain2D boundingBox, PFPolygon polygonBoundingBox, short canvasPadding, int canvasHeight, int canvasWidth)
    {
        this.canvasHeight = canvasHeight;
        this.canvasWidth = canvasWidth;

        minX = boundingBox.X.Min.ToRoundedLong();
        minY = boundingBox.Y.Min.ToRoundedLong();
        padding = canvasPadding;
        inputBoundary = polygonBoundingBox;
        SetScaleFactor([]);
        
        expansionBoundingBoxForGridLines = 0;
    }

    /// <summary>
    /// Fits the union of the given polygons and the input boundary, plus the margin, into the
    /// canvas minus padding on each side. The input boundary is appended to the caller's list.
    /// </summary>
    public void SetScaleFactor(List<PFPolygon> polygons)
    {
        polygons.Add(inputBoundary);
        var combinedBoundingBox = new PFBoundingBox(polygons);
        combinedBoundingBox.ExtendAllDirections(expansionBoundingBoxForGridLines);
        bb = combinedBoundingBox;
        var diffX = bb.DiffX();
        var diffY = bb.DiffY();
        // Takes the tighter of the two axis ratios and floors it to three decimals. Example: an
        // 800x600 canvas with padding 20 and a box 20000 by 10000 gives min(560/10000, 760/20000)
        // = min(0.056, 0.038) = 0.038.
        var scaleFactor = Math.Floor(Math.Min((canvasHeight - 2 * padding) / (double) diffY, (canvasWidth - 2 * padding) / (double) diffX) * 1000) / 1000;
        ScaleFactor = scaleFactor;
        minX = bb.X.Va;
        minY = bb.Y.Va;

        // Centring offset is half the canvas minus half the scaled box; with the numbers above
        // xTranslation = 400 - 380 = 20 and yTranslation = 300 - 190 = 110.
        var polygonWidthInPixels = diffX * 0.5 * scaleFactor;
        var canvasMidPointX = canvasWidth * 0.5;
        xTranslation = canvasMidPointX - polygonWidthInPixels;

        var polygonHeightInPixels = diffY * 0.5 * scaleFactor;
        var canvasMidPointY = canvasHeight * 0.5;
        yTranslation = canvasMidPointY - polygonHeightInPixels;
    }

    /// <summary>
    /// Recomputes the bounding box and centring offsets like SetScaleFactor but keeps the current
    /// ScaleFactor, so the box is re-centred at the present scale.
    /// </summary>
    public void SetTranslations(List<PFPolygon> polygons)
    {
        polygons.Add(inputBoundary);
        var combinedBoundingBox = new PFBoundingBox(polygons);
        combinedBoundingBox.ExtendAllDirections(expansionBoundingBoxForGridLines);
        bb = combinedBoundingBox;
        var diffX = bb.DiffX();
        var diffY = bb.DiffY();
        minX = bb.X.Va;
        minY = bb.Y.Va;

        var polygonWidthInPixels = diffX * 0.5 * ScaleFactor;
        var canvasMidPointX = canvasWidth * 0.5;
        xTranslation = canvasMidPointX - polygonWidthInPixels;

        var polygonHeightInPixels = diffY * 0.5 * ScaleFactor;
        var canvasMidPointY = canvasHeight * 0.5;
        yTranslation = canvasMidPointY - polygonHeightInPixels;
    }

    /// <summary>
    /// Builds the plan's drawing and stacks its layers by Z-index: the white outer boundary at -10,
    /// furniture at -6 and -5, doors at -5 and -2, windows, glass and walls at -1, and room labels
    /// at 201.
    /// </summary>
    internal void DrawPlan(Canvas canvas, Plan plan)
    {
        plan.MakeDrawing();
        var drawing = plan.Drawing;
        foreach (var furnitureObject in drawing.FurniturePoints)
        {
            // Strokes every furniture outline; a second white-filled copy one layer below is added
            // only for items whose name is not in Furniture.doors.
            AddPolylinesToCanvas(canvas, furnitureObject.Polylines, true, Brushes.LightGray, false, Brushes.White, -5);
            if(!Furniture.doors.Contains(furnitureObject.Name))
            {
                AddPolylinesToCanvas(canvas, furnitureObject.Polylines, false, new SolidColorBrush(), true, Brushes.White, -6);
            }
        }
        AddPolylinesToCanvas(canvas, drawing.Doors, true, Brushes.LightGray, false, new SolidColorBrush(), -5);
        AddPolylinesToCanvas(canvas, drawing.Doors, true, Brushes.LightGray, false, new SolidColorBrush(), -2);
        AddPolygonsToCanvas(canvas, drawing.FurniturePolygons.Select(fp => fp.Polygon), true, Brushes.LightGray, true, Brushes.White, -6);
        
        AddPolygonsToCanvas(canvas, drawing.WindowFrames, true, Brushes.LightGray, false, new SolidColorBrush(), -1);
        AddPolygonsToCanvas(canvas, drawing.Glass, true, Brushes.LightGray, false, new SolidColorBrush(), -1);
        
        AddPolygonsToCanvas(canvas, drawing.Walls, true,
            new SolidColorBrush(Color.FromArgb(255, 170, 170, 160)), true, new SolidColorBrush(Color.FromArgb(255, 200, 200, 200)), -1);
       
        
        //outer design boundary
        var offsetPolys = plan.Boundary.Offset(CustomSettingsPresenter.CustomSettings.SelectedWallWidthExterior / 2);
        // The boundary offset by half the exterior wall width is filled white at -10, so it lies
        // under every other layer as the plan's background.
        AddPolygonsToCanvas(canvas, offsetPolys, false, new SolidColorBrush(), true, new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)), -10);
        
        AddTextLabelsRooms(canvas, plan);
    }

    /// <summary>
    /// Draws an asset's polygons and polylines in light grey; the fit geometry is added in dim grey
    /// only when showFitGeometry is true.
    /// </summary>
    internal void DrawAsset(Canvas canvas, Asset revitAsset, bool showFitGeometry)
    {
        AddPolygonsToCanvas(canvas, revitAsset.Drawing.Polygons.Select(p => p.ToPFPolygon()), true, Brushes.LightGray, false, new SolidColorBrush(), 1);
        AddPolylinesToCanvas(canvas, revitAsset.Drawing.Polylines.Select(p => p.ToPFPolyline()), true, Brushes.LightGray, false, new SolidColorBrush(), 1);

        if (!showFitGeometry)
        {
            return;
        }

        AddPolygonsToCanvas(canvas, revitAsset.Drawing.FitPolygons.Select(p => p.ToPFPolygon()), true, Brushes.DimGray, false, new SolidColorBrush(), 1);
        AddPolylinesToCanvas(canvas, revitAsset.Drawing.FitPolylines.Select(p => p.ToPFPolyline()), true,
            Brushes.DimGray, false, new SolidColorBrush(), 1);
    }

    /// <summary>
    /// Shared colour for all fit-input markers.
    /// </summary>
    private static Brush inputColor = Brushes.DodgerBlue;
    
    /// <summary>
    /// Overlays the input geometry in blue: boundary edges at Z 10, and entrance points, entrance
    /// lines and facade lines at Z 11. Boundary, entrance points and entrance lines are deep-copied
    /// before being rotated by the model's rotation, so the model's own geometry is not rotated
    /// here.
    /// </summary>
    internal void DrawFitInput(PlanModel planModel, Canvas canvas)
    {
        var inputBoundaryRotation = planModel.inputGeometry.boundary.DeepCopy();
        inputBoundaryRotation.Rotate(Geo.origin, planModel.Rotation);
        
        var inputBoundaryPolygon = PolygonToDrawPolygon(inputBoundaryRotation);
        var points = inputBoundaryPolygon.Points.ToList();
            
        // Draws each boundary edge as its own Line; NextIndexWrap joins the last point back to the
        // first, so the outline is closed.
        for (var i = 0; i < points.Count; i++)
        {
            var line = CommonUtils.LineFromPoints(inputBoundaryPolygon.Points[i], inputBoundaryPolygon.Points[i.NextIndexWrap(inputBoundaryPolygon.Points.Count)]);
            line.Stroke = inputColor;
            line.StrokeThickness = 2;
            canvas.Children.Add(line);
            Panel.SetZIndex(line, 10);
        }

        foreach (var ep in planModel.inputGeometry.entrancePoints)
        {
            var entrancePoint = ep.DeepCopy();
            entrancePoint.Rotate(Geo.origin, planModel.Rotation);
            var topLeftPoint = LibToDrawPoint(entrancePoint.ToIntPoint());

            var rectangle = new System.Windows.Shapes.Rectangle();
            rectangle.Fill = inputColor;
            rectangle.Width = 8;
            rectangle.Height = 8;
            
            // Shifting top and left by half of the 8-pixel size centres each square on its
            // entrance point.
            Canvas.SetTop(rectangle, topLeftPoint.Y - 4);
            Canvas.SetLeft(rectangle, topLeftPoint.X - 4);
            
            canvas.Children.Add(rectangle);
            Panel.SetZIndex(rectangle, 11);
        }
        
        foreach (var el in planModel.inputGeometry.entranceLines)
        {
            var entranceLine = el.DeepCopy();
            entranceLine.Rotate(Geo.origin, planModel.Rotation);
            var drawPolyline = MultiPointToDrawPolyline(entranceLine);
            drawPolyline.Stroke = inputColor;
            drawPolyline.StrokeThickness = 5;
            
            canvas.Children.Add(drawPolyline);
            Panel.SetZIndex(drawPolyline, 11);
        }

        foreach (var facade in planModel.inputGeometry.facades)
        {
            // Facades are aligned to the unrotated boundary before being split into lines, and
            // each line is rotated only after it is offset.
            facade.AlignWithPolygon(planModel.inputGeometry.boundary);
            var lines = facade.ExplodeToLines();
            foreach (var l in lines)
            {
                // Each facade line is offset by -200 library units, so it is drawn apart from the
                // boundary edge it belongs to.
                var line = l.Offset(-200);
                line.Rotate(Geo.origin, planModel.Rotation);
                var drawPolyline = MultiPointToDrawPolyline(line);
                drawPolyline.Stroke = inputColor;
                drawPolyline.StrokeThickness = 1;

                canvas.Children.Add(drawPolyline);
                Panel.SetZIndex(drawPolyline, 11);
            }
        }
    }

    /// <summary>
    /// Fills each room with the colour for its function and outlines it in white, 2 pixels wide, at
    /// Z 3.
    /// </summary>
    internal void DrawSchematicPlan(Canvas canvas, Plan plan)
    {
        foreach (var room in plan.Rooms) 
        {
            var roomColor = PlanColors.ColorFromRoomFunction(room.RoomFunction);
            AddPolygonsToCanvas(canvas, [room.Boundary], true, Brushes.White, true, new SolidColorBrush(roomColor), 3, 2);
        }
    }

    internal void DrawSchematicAsset(Canvas canvas, Plan plan)
    {
        DrawAsset(canvas, plan.AssetPlan.Asset, false);
    }

    /// <summary>
    /// Adds one draggable label canvas per room, showing its function and internal area, at Z 201.
    /// A label sits at the centroid of the room's largest rectangle unless an override places it
    /// elsewhere.
    /// </summary>
    private void AddTextLabelsRooms(Canvas canvas, Plan plan)
    {
        // Only the first polygon of the inward offset is used; labels dropped outside it are
        // rejected on mouse up.
        var internalPlanPolygon = plan.Boundary.Offset(-CustomSettingsPresenter.CustomSettings.SelectedWallWidthExterior / 2).First();
        for (int i = 0; i < plan.Rooms.Length; i++)
        {
            var room = plan.Rooms[i];
            var groupCanvas = new Canvas();
            var border = new Border
            {
                BorderBrush = Brushes.Transparent,
                BorderThickness = new Thickness(2)
            };
            
            groupCanvas.Children.Add(border);
            
            var tb = new TextBlock();
            var roomFunction = room.RoomFunction;
            // Internal area in library units squared is divided by GeometryUnits.PerSquareMetre
            // and shown with two decimals.
            var area = room.GetInternalSpaceArea(plan.Boundary) / GeometryUnits.PerSquareMetre;
            var areaString = area.ToString("0.00");
            tb.Text = roomFunction + "\n" + areaString;
            tb.FontSize = 11;
            tb.Foreground = new SolidColorBrush(Color.FromArgb(255, 170, 170, 170));
            tb.TextAlignment = TextAlignment.Left;
            
            var drawPolygon = PolygonToDrawPolygon(room.Boundary);
            var centroid = CommonUtils.CentroidLargestRectanglePath(drawPolygon);

            var internalSpacePolygon = room.GetInternalSpacePolygonSimple(plan.Boundary);
            // The first override for this room whose location falls inside the room's internal
            // space sets the label position instead of the computed centroid.
            var overridesInRoom = Overrides?.Where(o => o.RoomFunction == room.RoomFunction && internalSpacePolygon.Contains(o.Location));
            if (overridesInRoom != null && overridesInRoom.Any())
            {
                var labelOverride = overridesInRoom.First();
                var location = labelOverride.Location;
                centroid = LibToDrawPoint(location.ToIntPoint());
            }

            // Measures the text in Segoe UI at the current DPI, so the background rectangle is 20
            // pixels wider than the widest line.
            var formattedText = new FormattedText(
                tb.Text,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(new FontFamily("Segoe UI"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                tb.FontSize,
                Brushes.Black,
                VisualTreeHelper.GetDpi(tb).PixelsPerDip);
            
            var rect = new System.Windows.Shapes.Rectangle();
            rect.Width = formattedText.Width + 20;
            rect.Height = 40;
            rect.RadiusX = 5;
            rect.RadiusY = 5;
            rect.Fill = new SolidColorBrush(Color.FromArgb(20, 200, 200, 200));
            rect.Stroke = Brushes.DodgerBlue;
            rect.StrokeThickness = 0;
            Canvas.SetTop(rect, 0);
            Canvas.SetLeft(rect, 0);
            groupCanvas.Children.Add(rect); 
    
            // The override query runs again here; a label placed by an override gets a 1-pixel
            // outline and a close button at its top-right, 2 pixels in from the edge.
            if (Overrides != null && overridesInRoom.Any())
            {
                rect.StrokeThickness = 1;
                var closeButton = CreateCloseButton();
                Canvas.SetLeft(closeButton, rect.Width - closeButton.Width - 2);
                Canvas.SetTop(closeButton, 2);
                groupCanvas.Children.Add(closeButton);
                closeButton.Click += (sender, eventArgs) =>
                {
                    RefreshLabels(canvas, plan, room, groupCanvas);
                };
            }
            
            // The 6-pixel dot at (5,5) has its centre at (8,8) in the group, which is why the
            // group is placed at the anchor minus 8 and the handlers add 8 back.
            var circle = new Ellipse();
            circle.Width = 6;
            circle.Height = 6;
            circle.Fill = new SolidColorBrush(Color.FromArgb(255, 200, 200, 200)); 
            Canvas.SetTop(circle, 5);
            Canvas.SetLeft(circle, 5);
            groupCanvas.Children.Add(circle);
            
            Canvas.SetTop(tb, 13);
            Canvas.SetLeft(tb, 5);
            groupCanvas.Children.Add(tb);

            Canvas.SetTop(groupCanvas, centroid.Y - 8);
            Canvas.SetLeft(groupCanvas, centroid.X - 8);
                
            canvas.Children.Add(groupCanvas);
            // Z-index 201 also marks label canvases, so RefreshLabels can find and remove them.
            Panel.SetZIndex(groupCanvas, 201);
    
            // Drag handlers are wired only when Overrides exists, because press and drop both edit
            // that list.
            if (Overrides != null)
            {
                groupCanvas.MouseLeftButtonDown += (s, e) =>
                {
                    _dragStartPoint = e.GetPosition(canvas);
                    _isDragging = true;
                    // Capturing the mouse keeps move and up events coming to this label when the
                    // cursor leaves it during a drag.
                    groupCanvas.CaptureMouse();
                    double centroidX = Canvas.GetLeft(groupCanvas) + 8;
                    double centroidY = Canvas.GetTop(groupCanvas) + 8;
                    Point startPoint = new Point(centroidX, centroidY);
                    var startPfPoint = new PFPoint(DrawPointToLibPoint(startPoint));
                    // Removes this function's overrides within 100 library units of the label's
                    // anchor, so the label being dragged no longer counts as placed.
                    Overrides.RemoveAll(o => o.RoomFunction == room.RoomFunction && o.Location.Distance(startPfPoint) <= 100);
                    tb.Text = roomFunction;
                    formattedText = new FormattedText(
                        tb.Text,
                        System.Globalization.CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        new Typeface(new FontFamily("Segoe UI"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                        tb.FontSize,
                        Brushes.Black,
                        VisualTreeHelper.GetDpi(tb).PixelsPerDip);
    
                    rect.Width = formattedText.Width + 20;
                    rect.Height = 28;
                    rect.Stroke = Brushes.DodgerBlue;
                    rect.StrokeThickness = 2;
                };
            
                // Moves the label by the distance since the last move event and then resets the
                // reference point, so steps are not added twice.
                groupCanvas.MouseMove += (s, e) =>
                {
                    if (_isDragging)
                    {
                        Point currentPosition = e.GetPosition(canvas);
                        double offsetX = currentPosition.X - _dragStartPoint.X;
                        double offsetY = currentPosition.Y - _dragStartPoint.Y;
                        
                        Canvas.SetLeft(groupCanvas, Canvas.GetLeft(groupCanvas) + offsetX);
                        Canvas.SetTop(groupCanvas, Canvas.GetTop(groupCanvas) + offsetY);
                        
                        _dragStartPoint = currentPosition;
                    }
                };
    
                // On drop, a label whose anchor lies outside the inner plan polygon is removed and
                // all labels are rebuilt; otherwise the drop point is saved as this function's
                // override.
                groupCanvas.MouseLeftButtonUp += (s, e) =>
                {
                    _isDragging = false;
                    groupCanvas.ReleaseMouseCapture();
                    tb.Text = roomFunction;
                    rect.StrokeThickness = 1;
                    // offset plus centroid comes out as the group's left and top plus 8, the dot's
                    // centre. Example: centroid X 100 and left 122 give offset 30 and new X 130.
                    var offsetX = Canvas.GetLeft(groupCanvas) - centroid.X + 8;
                    var offsetY = Canvas.GetTop(groupCanvas) - centroid.Y + 8;
                    var newCentroid = new Point(centroid.X + offsetX, centroid.Y + offsetY);
                    var newPfPoint = new PFPoint(DrawPointToLibPoint(newCentroid));
                    if (!internalPlanPolygon.Contains(newPfPoint))
                    {
                        canvas.Children.Remove(groupCanvas);
                        RefreshLabels(canvas, plan, room, groupCanvas);
                        return;
                    }
                    
                    // Clearing overrides within 100 units first means a drop close to an existing
                    // override replaces it rather than adding a second entry.
                    Overrides.RemoveAll(o => o.RoomFunction == room.RoomFunction && o.Location.Distance(newPfPoint) <= 100);
                    Overrides.Add(new Override(room.RoomFunction, newPfPoint));
    
                    // A new close button is added on each successful drop; clicking it removes the
                    // label and rebuilds labels without the nearby override.
                    var newCloseButton = CreateCloseButton();
                    Canvas.SetLeft(newCloseButton, rect.Width - newCloseButton.Width - 2);
                    Canvas.SetTop(newCloseButton, 2);
                    groupCanvas.Children.Add(newCloseButton);
                    newCloseButton.Click += (sender, eventArgs) =>
                    {
                        canvas.Children.Remove(groupCanvas);
                        RefreshLabels(canvas, plan, room, groupCanvas);
                    };
                };
    
                // The dot darkens while the pointer is over the label, as a cue that it can be
                // dragged.
                groupCanvas.MouseEnter += (s, e) =>
                {
                    circle.Fill = new SolidColorBrush(Color.FromArgb(255, 150, 150, 150));
                };
                groupCanvas.MouseLeave += (s, e) =>
                {
                    circle.Fill = new SolidColorBrush(Color.FromArgb(255, 200, 200, 200));
                };
            }
        }
    }
    
    /// <summary>
    /// Removes the room's overrides within 100 library units of the given label's anchor, removes
    /// every Canvas child at Z 201, and redraws all labels from the remaining overrides. The
    /// group's left and top are read after it may already have been removed from the canvas.
    /// </summary>
    private void RefreshLabels(Canvas canvas, Plan plan, Room room, Canvas groupCanvas)
    {
        double centroidX = Canvas.GetLeft(groupCanvas) + 8;
        double centroidY = Canvas.GetTop(groupCanvas) + 8;
        Point startPoint = new Point(centroidX, centroidY);
        var currentPosition = new PFPoint(DrawPointToLibPoint(startPoint));
        Overrides.RemoveAll(o => o.RoomFunction == room.RoomFunction && o.Location.Distance(currentPosition) <= 100);


        // Children are copied to a list before removal, because canvas.Children cannot be changed
        // while it is being enumerated.
        var children = canvas.Children.OfType<Canvas>().Where(c => Panel.GetZIndex(c) == 201).ToList();
        foreach (var child in children)
        {
            canvas.Children.Remove(child);
        }
            
        AddTextLabelsRooms(canvas, plan);
    }

    /// <summary>
    /// Builds a 10-pixel "X" button with its default look removed; only its text colour changes on
    /// hover.
    /// </summary>
    private static Button CreateCloseButton()
    {
        var closeButton = new Button();
        closeButton.Content = "X";
        closeButton.Width = 10;
        closeButton.Height = 10;
        closeButton.Foreground = new SolidColorBrush(Color.FromArgb(255, 200, 200, 200));
        closeButton.FontSize = 9;

        // Remove the border and hover decorations
        closeButton.Background = Brushes.Transparent;
        closeButton.BorderThickness = new Thickness(0);

        // Modify the button's style to disable default hover behavior
        var style = new Style(typeof(Button));
        // OverridesDefaultStyle together with a template that is just a centred ContentPresenter
        // removes the standard button chrome, including its hover background.
        style.Setters.Add(new Setter(Button.OverridesDefaultStyleProperty, true));
        style.Setters.Add(new Setter(Button.BackgroundProperty, Brushes.Transparent));
        style.Setters.Add(new Setter(Button.BorderBrushProperty, Brushes.Transparent));

        var template = new ControlTemplate(typeof(Button));
        var contentPresenter = new FrameworkElementFactory(typeof(ContentPresenter));
        contentPresenter.SetValue(FrameworkElement.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Center);
        contentPresenter.SetValue(FrameworkElement.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);
        template.VisualTree = contentPresenter;
        style.Setters.Add(new Setter(Control.TemplateProperty, template));

        closeButton.Style = style;

        closeButton.MouseEnter += (sender, eventArgs) =>
        {
            closeButton.Foreground = new SolidColorBrush(Color.FromArgb(255, 50, 50, 50));
        };
        closeButton.MouseLeave += (sender, eventArgs) =>
        {
            closeButton.Foreground = new SolidColorBrush(Color.FromArgb(255, 200, 200, 200));
        };

        return closeButton;
    }
    
    /// <summary>
    /// Each polyline becomes its own Polyline shape, so each one gets its own Z-index entry on the
    /// canvas.
    /// </summary>
    public void AddPolylinesToCanvas(Canvas canvas, IEnumerable<PFPolyline> polylines, bool stroke, SolidColorBrush colorStroke, bool fill, SolidColorBrush colorFill, int zIndex)
    {
        foreach (var polyline in polylines)
        {
            var drawPolyline = MultiPointToDrawPolyline(polyline);
            AddShapeToCanvas(canvas, drawPolyline, stroke, colorStroke, fill, colorFill, zIndex);
        }
    }

    /// <summary>
    /// All polygons go into a single Path, so they share one stroke, fill and Z-index.
    /// </summary>
    public void AddPolygonsToCanvas(Canvas canvas, IEnumerable<PFPolygon> polys, bool stroke, SolidColorBrush colorStroke, bool fill, SolidColorBrush colorFill, int zIndex, int strokeThickness = 1)
    {
        var path = PolygonsToPath(polys);
        AddShapeToCanvas(canvas, path, stroke, colorStroke, fill, colorFill, zIndex, strokeThickness);
    }

    /// <summary>
    /// Each polygon becomes one closed figure. The EvenOdd fill rule leaves areas covered by nested
    /// polygons, such as holes, unfilled. A polygon with no points makes First throw.
    /// </summary>
    private Path PolygonsToPath(IEnumerable<PFPolygon> polys)
    {
        List<PathFigure> pathFigures = [];
        foreach (var poly in polys)
        {
            var drawPoints = PointsToDrawPoints(poly.Points);
            var pathSegments = drawPoints.Skip(1).Select(p => new LineSegment(p, true)).ToList();
            
            var figure = new PathFigure(drawPoints.First(), pathSegments, true);
            pathFigures.Add(figure);
        }

        return new Path()
        {
            Data = new PathGeometry(pathFigures, FillRule.EvenOdd, new MatrixTransform())
        };
    }

    /// <summary>
    /// Stroke and fill brushes are assigned only when their flags are true, so a shape with a false
    /// flag keeps its default brush. The thickness is always applied.
    /// </summary>
    private void AddShapeToCanvas(Canvas canvas, Shape shape, bool stroke, SolidColorBrush colorStroke, bool fill, SolidColorBrush colorFill, int zIndex, int strokeThickness = 1)
    {
        if (stroke)
        {
            shape.Stroke = colorStroke;
        }

        if (fill)
        {
            shape.Fill = colorFill;
        }
        shape.StrokeThickness = strokeThickness;

        canvas.Children.Add(shape);
        Panel.SetZIndex(shape, zIndex);
    }

    /// <summary>
    /// Rotates by the negative of the drawer's rotation, subtracts the box origin, scales, rounds
    /// to whole pixels, adds the centring offset, and flips Y against the canvas height. Example:
    /// point (minX, minY) with the numbers from SetScaleFactor on a 600-pixel-high canvas gives
    /// (20, 490).
    /// </summary>
    internal Point LibToDrawPoint(IntPoint libPoint)
    {
        libPoint = Geo.RotatePoint(Geo.origin, libPoint, -rotation);
        
        var x = (int) Math.Round((libPoint.X - minX) * ScaleFactor) + xTranslation;
        var y = canvasHeight - (int) Math.Round((libPoint.Y - minY) * ScaleFactor) - yTranslation;

        return new Point(x, y);
    }

    /// <summary>
    /// Inverse of LibToDrawPoint without its pixel rounding, so a round trip can move a point by up
    /// to half a pixel's worth of library units.
    /// </summary>
    internal IntPoint DrawPointToLibPoint(Point point)
    {
        var libPointX = ((point.X - xTranslation) / ScaleFactor + minX).ToRoundedLong();
        var libPointY = ((canvasHeight-point.Y - yTranslation) / ScaleFactor + minY).ToRoundedLong();
        var libPoint = new IntPoint(libPointX, libPointY);
        return Geo.RotatePoint(Geo.origin, libPoint, rotation);
    }

    /// <summary>
    /// Polygon whose points are mapped to canvas space by LibToDrawPoint.
    /// </summary>
    internal Polygon PolygonToDrawPolygon(PFPolygon pfPolygon)
    {
        return new Polygon
        {
            StrokeThickness = 1,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            Points = PointsToDrawPoints(pfPolygon.Points)
        };
    }
    
    
    internal Polyline MultiPointToDrawPolyline(PFMultiPoint nonClosedMultiPoint)
    {
        return new Polyline
        {
            StrokeThickness = 1,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            Points = PointsToDrawPoints(nonClosedMultiPoint.Points)
        };
    }

    /// <summary>
    /// Maps both endpoints through LibToDrawPoint to build a canvas Line.
    /// </summary>
    private Line PFLineToDrawLine(PFLine line)
    {
        var drawLine = new Line()
        {
            StrokeThickness = 1,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
            VerticalAlignment = System.Windows.VerticalAlignment.Center
        };

        var startPoint = LibToDrawPoint(line.Start());
        var endPoint = LibToDrawPoint(line.End());
        drawLine.X1 = startPoint.X;
        drawLine.Y1 = startPoint.Y;
        drawLine.X2 = endPoint.X;
        drawLine.Y2 = endPoint.Y;
        
        return drawLine;
    }

    private PointCollection PointsToDrawPoints(IntPoint[] points)
    {
        var drawPoints = new List<Point>();
        foreach (var p in points)
        {
            drawPoints.Add(LibToDrawPoint(p));
        }
        return new PointCollection(drawPoints);
    }
    
    /// <summary>
    /// Yields each room's internal space polygon lazily, so nothing is computed until the result is
    /// enumerated.
    /// </summary>
    internal IEnumerable<Polygon> RoomPolygons(Plan plan)
    {
        foreach (var room in plan.Rooms)
        {
            yield return PolygonToDrawPolygon(room.GetInternalSpacePolygon(plan.Boundary));
        }
    }

    /// <summary>
    /// Draws the capped grid lines in black with a dash-dot pattern at Z 106.
    /// </summary>
    internal void DrawGridLines(Canvas mainCanvas, List<PFLine> revitGridLines)
    {
        var gridLinesCapped = CapGridLines(revitGridLines);
        foreach (var line in gridLinesCapped)
        {
            mainCanvas.Children.Add(line);
            line.Stroke = Brushes.Black;
            // The dash pattern is 8 on, 2 off, 3 on, 2 off, in multiples of the stroke thickness.
            line.StrokeDashArray = new DoubleCollection { 8, 2, 3, 2 };
            Panel.SetZIndex(line, 106);
        }
    }

    /// <summary>
    /// Clips each grid line to the last bounding box, margin included; a line can yield several
    /// pieces or none.
    /// </summary>
    private IEnumerable<Line> CapGridLines(List<PFLine> revitGridLines)
    {
        var drawingBoundingBox = bb.ToPolygon();
        // The box is in the unrotated drawing frame, so it is rotated by +rotation into library
        // space, matching the -rotation in LibToDrawPoint.
        drawingBoundingBox.Rotate(Geo.origin, rotation);
        foreach (var revitGridLine in revitGridLines)
        {
            var cappedGridLines = drawingBoundingBox.ClipIntersection(revitGridLine);
            foreach (var cappedGridLine in cappedGridLines)
            {
                yield return PFLineToDrawLine(cappedGridLine);
            }
        }
    }
}
