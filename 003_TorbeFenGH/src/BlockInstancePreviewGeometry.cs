/*
 * Turns a plan's furniture points into named block references for preview, split into doors and
 * all other furniture. Each call first asks Block to add the 2D block definitions to the active
 * Rhino document. It then walks the plan's points and keeps those whose type passes the door test
 * and the bath check. Each kept point is paired with a BlockInstance that holds a block name and
 * the point's transform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using RhinoUtils;
using Rhino.Geometry;
using Dorvomex;
using Dorvomex.Drawing;
using Dorvomex.Furnishing;
using Dorvomex.Furnishing.Entities.Block;

namespace TorbeFenGH {
    /// <summary>
    /// Immutable pair of a block name and the transform that places it.
    /// </summary>
    public sealed class BlockInstance {
        public BlockInstance(string name, Transform transform) {
            Name = name;
            Transform = transform;
        }

        public string Name { get; }

        public Transform Transform { get; }

        public override string ToString() {
            return "Block Instance (" + Name + ")";
        }
    }

    internal static class BlockInstancePreviewGeometry {
        /// <summary>
        /// Passed to both Block.AddBlockDefinitions and Block.BlockName, so the generated names
        /// match the definitions that were added.
        /// </summary>
        private const string Dimensions = "2D";

        internal static IEnumerable<BlockInstance> DoorBlockInstances(RhinoPlan2DGH plan) {
            return BlockInstances(plan, furnitureType => Dorvomex.Settings.Furniture.doors.Contains(furnitureType));
        }

        internal static IEnumerable<BlockInstance> FurnitureBlockInstances(RhinoPlan2DGH plan) {
            return FurnitureBlockInstancePlacements(plan)
                .Select(placement => placement.Item2);
        }

        /// <summary>
        /// Doors and furniture use opposite tests on the same doors set, so a point of a given type
        /// can appear in only one of the two outputs.
        /// </summary>
        internal static IEnumerable<Tuple<Point3d, BlockInstance>> FurnitureBlockInstancePlacements(RhinoPlan2DGH plan) {
            return BlockInstancePlacements(plan, furnitureType => !Dorvomex.Settings.Furniture.doors.Contains(furnitureType));
        }

        private static IEnumerable<BlockInstance> BlockInstances(RhinoPlan2DGH plan, Func<FurnitureType, bool> include) {
            return BlockInstancePlacements(plan, include)
                .Select(placement => placement.Item2);
        }

        private static IEnumerable<Tuple<Point3d, BlockInstance>> BlockInstancePlacements(RhinoPlan2DGH plan, Func<FurnitureType, bool> include) {
            // A null plan or a null point list yields an empty sequence, and no block definitions
            // are added.
            if (plan?.FurniturePoints == null)
                return Enumerable.Empty<Tuple<Point3d, BlockInstance>>();

            var doc = RhinoDoc.ActiveDoc;
            if (doc != null)
                TryEnsureBlockDefinitions(doc);

            var instances = new List<Tuple<Point3d, BlockInstance>>();
            // Each point tuple holds position, furniture type, block identifier and transform, in
            // that order.
            foreach (var point in plan.FurniturePoints) {
                var furnitureType = point.Item2;
                var identifier = point.Item3;
                if (!include(furnitureType) || !CanUseBlockDefinition(furnitureType, identifier))
                    continue;

                var blockInstance = new BlockInstance(
                    Block.BlockName(furnitureType, identifier, Dimensions),
                    point.Item4);
                instances.Add(Tuple.Create(point.Item1, blockInstance));
            }

            // The list is filled eagerly, so the result reflects the plan at the time of the call.
            return instances;
        }

        private static void TryEnsureBlockDefinitions(RhinoDoc doc) {
            try {
                // Any failure is swallowed, so instances are still produced and may name blocks
                // that the document does not define.
                Block.AddBlockDefinitions(doc, Dimensions, doc.ModelUnitSystem);
            }
            catch {
            }
        }

        /// <summary>
        /// Non-bath types always pass. A bath passes only if its identifier matches a definition in
        /// ExternalFurnitureLibrary whose identifier is marked two-dimensional.
        /// </summary>
        private static bool CanUseBlockDefinition(FurnitureType furnitureType, BlockIdentifier identifier) {
            if (furnitureType != FurnitureType.Bath)
                return true;

            if (identifier == null || ExternalFurnitureLibrary.Definitions == null)
                return false;

            var definition = ExternalFurnitureLibrary.Definitions
                .FirstOrDefault(block => identifier.Equals(block.BlockIdentifier));
            return definition != null && definition.BlockIdentifier.TwoDimensional;
        }
    }
}
