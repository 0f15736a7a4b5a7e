using System.Collections.Generic;
using Geometry;
using Utils;
using WPF.Model;
using Dorvomex.RevitAsset.Asset;

namespace WPF
{
    /// <summary>
    /// The plan window of the fit commands (Fit, and FitRevitAsset with its asset library): fits
    /// library plans into the picked input and opens on the first one. The host shows it with
    /// ShowDialog and afterwards reads Bake and InputFeedBack.
    /// </summary>
    public class PlanFitWindow : MainWindow
    {
        public PlanFitWindow(PFPolygon boundary, List<PFPolyline> facades, List<PFPoint> entrancePoints, List<PFLine> entranceLines,
            CommandType commandType, bool revit, Library assetLibrary = null)
        {
            Rhino = !revit;
            Model = new ModelFit(new PlanModelFit(boundary, facades, entrancePoints, entranceLines, revit, assetLibrary));
            Model.PlanModel.FindPlans();
            SetCommandTypeBindingProperties(commandType);
            InitAll(commandType);
            DrawAll();
        }

        protected override void DrawAll()
        {
            DrawAllDefault();
        }
    }
}
