/*
 * Pairs an asset with the reference that places it, and moves both together.
 */
namespace Dorvomex.RevitAsset.Asset
{
    using Geometry.Float;

    public class AssetPlan
    {
        public Asset Asset { get; set; }
        public AssetReference AssetReference { get; set; }

        public AssetPlan(Asset asset, AssetReference assetReference)
        {
            Asset = asset;
            AssetReference = assetReference;
        }

        /// <summary>
        /// The asset geometry and the reference's Transform receive the same anchor and angle, so
        /// the stored transform stays in step with the moved geometry.
        /// </summary>
        internal void Rotate(Point2D point2D, double angle)
        {
            Asset.Rotate(point2D, angle);
            AssetReference.Transform.Rotate(point2D, angle);
        }

        public void Translate(Point2D point2D)
        {
            Asset.Translate(point2D);
            AssetReference.Transform.Translate(point2D);
        }
    }
}
