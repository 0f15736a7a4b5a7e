/*
 * Identifies a block by name plus Rhino and two-dimensional flags. Equals compares all three, but
 * it is an overload, not an override of object.Equals, so == and hash-based collections still
 * compare references.
 */
namespace Dorvomex.Furnishing.Entities.Block
{
    public class BlockIdentifier
    {
        public string Name { get; set; }
        public bool Rhino { get; set; }
        public bool TwoDimensional { get; set; }

        public BlockIdentifier(string name, bool rhino, bool twoDimensional)
        {
            Name = name;
            Rhino = rhino;
            TwoDimensional = twoDimensional;
        }

        public bool Equals(BlockIdentifier other)
        {
            return this.Name == other.Name
                && this.Rhino == other.Rhino
                && this.TwoDimensional == other.TwoDimensional;
        }
    }
    
}
