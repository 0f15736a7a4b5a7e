/*
 * Holds the block definitions loaded for external furniture and builds furniture objects from them
 * by identifier. GetBlockGeometry returns null when no definition matches; otherwise it uses the
 * first match. Definitions must be assigned before any lookup.
 */
using System.Collections.Generic;
using System.Linq;
using Geometry;
using Dorvomex.DrawingPlan;
using Dorvomex.Furnishing;
using Dorvomex.Furnishing.Entities.Block;
using Utils;

namespace Dorvomex.Drawing;

public static class ExternalFurnitureLibrary
{
    public static List<BlockDefinition> Definitions { get; set; }

    internal static FurnitureObject GetBlockGeometry(BlockIdentifier identifier)
    {
        var matchingDefinitions = Definitions.Where(d => d.BlockIdentifier.Equals(identifier));
        if (matchingDefinitions.None())
        {
            return null;
        }
        var matchingDefinition = matchingDefinitions.First();
        // The shape comes from DeepCopy of each point in the definition's flat representation,
        // tagged with the requested identifier.
        var block = new FurnitureObject(FurnitureType.External, matchingDefinition.FlatRepresentation.Select(p => p.DeepCopy()).ToList(), new PFPoint()) {Identifier = identifier};
        return block;
    }
}
