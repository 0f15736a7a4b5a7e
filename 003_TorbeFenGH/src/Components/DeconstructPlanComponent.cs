/*
 * Unpacks a `GHPlan` into ten outputs: wall, door, glass, window-frame and furniture geometry
 * lists, the fit score, the rooms, and two block-instance lists. A null plan raises an error
 * message and stops the solve. Every `SetData` index matches the order in which the outputs are
 * registered, so inserting or reordering an output means renumbering all later calls. The Rooms
 * output carries the room objects that Deconstruct Room takes as input.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;
using System.Linq;
using System.Security.Policy;
using Utils;
using System.Runtime.CompilerServices;
using Dorvomex;

namespace TorbeFenGH.Components
{
    public class DeconstructPlanComponent : GH_Component
    {

        public DeconstructPlanComponent() : base("Deconstruct Plan", "DePlan", "Deconstruct a Plan", "TorbeFen", "Plan") { }
        public override Guid ComponentGuid => new Guid("9E43276A-3902-4008-8D07-93A52A8A8EE9");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Plan", "P", "Plan to deconstruct", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Interior Walls", "IW", "Interior Wall curves", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Exterior Walls", "EW", "Exterior Wall curves", GH_ParamAccess.list);
            // This output has an empty description, unlike the other outputs.
            pManager.AddGeometryParameter("Door curves", "D", "", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Glass", "G", "Glass curves", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Window Frames", "W", "Window Frame curves", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Furniture", "F", "Furniture curves", GH_ParamAccess.list);
            // Score is the only single-item output; all the others are lists.
            pManager.AddNumberParameter("Score", "S", "Score of fit", GH_ParamAccess.item);
            pManager.AddGenericParameter("Rooms", "R", "Rooms", GH_ParamAccess.list);
            pManager.AddGenericParameter("Door Block Instances", "DB", "Door block instances", GH_ParamAccess.list);
            pManager.AddGenericParameter("Point-based Furniture Block Instances", "FB", "Block instances generated from point-based furniture; excludes polyline-based furniture such as closets and kitchens", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GHPlan plan = null;
            // The return value of `GetData` is not checked; a failed read leaves `plan` null,
            // which the next check catches.
            DA.GetData(0, ref plan);
            if (plan == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Plan is not valid");
                return;
            }
            DA.SetDataList(0, plan.InteriorWalls);
            DA.SetDataList(1, plan.ExteriorWalls);
            DA.SetDataList(2, plan.Doors);
            DA.SetDataList(3, plan.Glass);
            DA.SetDataList(4, plan.WindowFrames);
            DA.SetDataList(5, plan.Furniture);
            DA.SetData(6, plan.Score);
            DA.SetDataList(7, plan.Rooms);
            // Either block-instance list may be null on a plan, so an empty array is substituted;
            // the output then carries an empty list.
            DA.SetDataList(8, plan.DoorBlockInstances ?? Array.Empty<BlockInstance>());
            DA.SetDataList(9, plan.FurnitureBlockInstances ?? Array.Empty<BlockInstance>());
        }

        protected override System.Drawing.Bitmap Icon => PluginUtils.Properties.Resources.deconstruct_plan_ultimate_final;
    }
}
