/*
 * Pairs a block identifier with the polylines of its flat representation, both set by the
 * constructor and publicly settable.
 */
using Geometry;
using System.Collections.Generic;

namespace Dorvomex.Furnishing.Entities.Block
{
    public class BlockDefinition
    {
        public BlockIdentifier BlockIdentifier { get; set; }
        public IEnumerable<PFPolyline> FlatRepresentation { get; set; }

        public BlockDefinition(BlockIdentifier identifier, IEnumerable<PFPolyline> flatRepresentation )
        {
            BlockIdentifier = identifier;
            FlatRepresentation = flatRepresentation;
        }
    }
}
