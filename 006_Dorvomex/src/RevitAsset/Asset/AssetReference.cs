/*
 * A scored reference to an asset by index. The mirror flag, rotation and translation are packed
 * into one Transform object at construction.
 */
using Geometry.Float;

namespace Dorvomex.RevitAsset.Asset
{
    public class AssetReference
    {
        public double Score { get; set; }
        public Transform Transform { get; set; }
        public int AssetIndex { get; set; }

        public AssetReference(double score, bool mirror, double rotation, Point2D translation, int assetIndex)
        {
            Score = score;
            Transform = new Transform(mirror, rotation, translation);
            AssetIndex = assetIndex;
        }
    }
}
