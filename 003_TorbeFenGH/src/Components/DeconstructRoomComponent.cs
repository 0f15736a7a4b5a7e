/*
 * Unpacks a `RhinoRoom` into its boundary curve, interior curve, function text and point-based
 * furniture block instances. Only a room that is actually a `GHRoom` can supply furniture block
 * instances; any other `RhinoRoom` yields an empty list for that output. A null room raises an
 * error message and stops the solve.
 */
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using RhinoUtils;
using System;
using System.Drawing;
using Dorvomex;
using Point3d = Rhino.Geometry.Point3d;

namespace TorbeFenGH.Components
{
    public class DeconstructRoomComponent : GH_Component
    {
        public DeconstructRoomComponent() : base("Deconstruct Room", "DeRoom", "Deconstruct a Room", "TorbeFen", "Plan") { }

        public override Guid ComponentGuid => new Guid("1AE66720-0091-4F3D-8919-95672BF35143");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Room", "R", "Room to deconstruct", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Boundary", "B", "Room Boundary", GH_ParamAccess.item);
            pManager.AddGeometryParameter("Interior Boundary", "IB", "Internal Room Boundary", GH_ParamAccess.item);
            pManager.AddTextParameter("Function", "F", "Room Function", GH_ParamAccess.item);
            pManager.AddGenericParameter("Point-based Furniture Block Instances", "FB", "Block instances generated from point-based furniture in this room; excludes polyline-based furniture such as closets and kitchens", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            RhinoRoom room = null;
            // The result of `GetData` is not checked; a failed read leaves `room` null, which the
            // following check catches.
            DA.GetData(0, ref room);
            if (room == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Room is not valid");
                return;
            }

            DA.SetData(0, room.Curve);
            DA.SetData(1, room.InteriorCurve);
            DA.SetData(2, room.Function);
            // The `as` cast gives null for a room that is not a `GHRoom`, and the same happens
            // when its list is null; in both cases an empty array is output instead.
            DA.SetDataList(3, (room as GHRoom)?.FurnitureBlockInstances ?? Array.Empty<BlockInstance>());
        }

        protected override System.Drawing.Bitmap Icon => PluginUtils.Properties.Resources.deconstruct_room_ultimate_final;
    }
}
