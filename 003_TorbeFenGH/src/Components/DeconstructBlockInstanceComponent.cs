/*
 * Splits a `BlockInstance`, such as those output by Deconstruct Plan and Deconstruct Room, into
 * its definition name and placement transform. Missing input makes it stop silently, while a null
 * instance raises an error message.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;
using System.Security.Policy;
using Dorvomex;

namespace TorbeFenGH.Components
{
    public class DeconstructBlockInstanceComponent : GH_Component
    {
        public DeconstructBlockInstanceComponent() : base("Deconstruct Block Instance", "DeBlock", "Deconstruct a TorbeFen block instance", "TorbeFen", "Plan") { }
        public override Guid ComponentGuid => new Guid("77D85DB4-179F-4B6A-BBDA-E9F63FC4CD93");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // A generic parameter is used so that `BlockInstance` objects from other TorbeFen
            // components can be passed in directly.
            pManager.AddGenericParameter("Block Instance", "B", "TorbeFen block instance", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Block definition name", GH_ParamAccess.item);
            pManager.AddTransformParameter("Transform", "T", "Block instance placement transform", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            BlockInstance instance = null;
            // When `GetData` fails, the component returns without a message and both outputs stay
            // empty.
            if (!DA.GetData(0, ref instance)) { return; }
            if (instance == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Block instance is not valid");
                return;
            }

            // Output indices 0 and 1 follow the registration order of Name and Transform.
            DA.SetData(0, instance.Name);
            DA.SetData(1, instance.Transform);
        }

        protected override System.Drawing.Bitmap Icon => PluginUtils.Properties.Resources.deconstruct_block_instance_ultimate_final;
    }
}
