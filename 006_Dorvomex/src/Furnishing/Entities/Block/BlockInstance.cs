/*
 * Pairs a block identifier with the transform that places one occurrence of that block.
 */
using Geometry;

namespace Dorvomex.Furnishing.Entities.Block
{
    public class BlockInstance
    {
        public BlockIdentifier Identifier { get; set; }
        public Transform Transform { get; set; }

        public BlockInstance(BlockIdentifier identifier, Transform transform)
        {
            Identifier = identifier;
            Transform = transform;
        }
    }
    
}
