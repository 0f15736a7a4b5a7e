/*
 * Builds a `DimensionalFilter` from a required room-function string and three optional bounds:
 * minimum area, maximum area and minimum short-side dimension. Each bound goes through a helper
 * that returns a success flag together with an optional value, so an input left empty becomes null
 * while an invalid number stops the solve. All three bounds are read before any failure is acted
 * on, so each bad input posts its own error. Finally, a minimum area larger than the maximum is
 * rejected before the filter is output.
 */
using Grasshopper.Kernel;
using System;
using Dorvomex.PlanFiltering;

namespace TorbeFenGH.Components
{
    public class DimensionalFilterComponent : GH_Component
    {
        public DimensionalFilterComponent() : base("Dimensional Filter", "DimFilter",
            "Create a post-filter for Plan Fit and Plan Generate room dimensions. Area is measured on the internal room polygon. Min Dimension checks the short side of the largest fitting internal rectangle, chosen to maximize that short side.",
            "TorbeFen", "Filter") { }

        public override Guid ComponentGuid => new Guid("AF2D0D21-B82E-45E3-86DC-FF673A94E90D");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Room Function", "R", "Room function string to match after trim/lowercase, for example Living, Bed, Bath, WC or Storage.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Min Area", "MinA", "Optional minimum room area in square meters, measured on the internal room polygon after thickened walls are excluded.", GH_ParamAccess.item);
            // Each input is marked optional right after it is added, so the index being set always
            // matches the parameter just registered.
            Params.Input[1].Optional = true;
            pManager.AddNumberParameter("Max Area", "MaxA", "Optional maximum room area in square meters, measured on the internal room polygon after thickened walls are excluded.", GH_ParamAccess.item);
            Params.Input[2].Optional = true;
            pManager.AddNumberParameter("Min Dimension", "MinD", "Optional minimum short-side dimension in millimeters. Uses the largest fitting rectangle inside the internal room polygon, chosen to maximize its short side.", GH_ParamAccess.item);
            Params.Input[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Dimensional Filter", "D", "Post-filter for Plan Fit and Plan Generate candidate plans.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string roomFunction = "";
            // A missing, empty or whitespace-only function is an error; otherwise the string is
            // passed on untrimmed.
            if (!DA.GetData(0, ref roomFunction) || string.IsNullOrWhiteSpace(roomFunction))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Provide a room function.");
                return;
            }

            var minArea = ReadOptionalNonNegativeNumber(DA, 1, "Min Area");
            var maxArea = ReadOptionalNonNegativeNumber(DA, 2, "Max Area");
            var minDimension = ReadOptionalNonNegativeNumber(DA, 3, "Min Dimension");
            // Any invalid bound ends the solve without output; the error messages have already
            // been posted by the helper.
            if (!minArea.Item1 || !maxArea.Item1 || !minDimension.Item1)
                return;

            // This check runs only when both areas are given: 12 and 10 is rejected, while 10 and
            // 10 passes, because equal values are allowed.
            if (minArea.Item2.HasValue && maxArea.Item2.HasValue && minArea.Item2.Value > maxArea.Item2.Value)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Min Area cannot be larger than Max Area.");
                return;
            }

            // Bounds that were not supplied reach the filter as null.
            var filter = new DimensionalFilter(roomFunction, minArea.Item2, maxArea.Item2, minDimension.Item2);
            DA.SetData(0, filter);
        }

        /// <summary>
        /// Returns (true, null) for an input that is not supplied, (false, null) after posting an
        /// error for an invalid number, and (true, value) otherwise.
        /// </summary>
        private Tuple<bool, double?> ReadOptionalNonNegativeNumber(IGH_DataAccess DA, int index, string name)
        {
            double value = 0.0;
            if (!DA.GetData(index, ref value))
                return Tuple.Create(true, (double?)null);

            // NaN, infinities and negative numbers are rejected, while zero is accepted; for
            // example, -1 yields (false, null).
            if (double.IsNaN(value) || double.IsInfinity(value) || value < 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, name + " must be a non-negative number.");
                return Tuple.Create(false, (double?)null);
            }

            return Tuple.Create(true, (double?)value);
        }

        protected override System.Drawing.Bitmap Icon => PluginUtils.Properties.Resources.dimensional_filter_ultimate_final;
    }
}
