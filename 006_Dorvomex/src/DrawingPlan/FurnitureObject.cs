using ClipperLib;
using Geometry;
using Dorvomex.Entities;
using Dorvomex.Furnishing;
using Dorvomex.Furnishing.Entities.Block;
using Dorvomex.Settings;

namespace Dorvomex.DrawingPlan
{
    /// <summary>
    /// FurnitureObject is a class that represents an object that is part of a room.
    /// </summary>
    public class FurnitureObject
    {
        /// <summary>
        /// Gets or sets the name of the furniture item.
        /// </summary>
        /// <value>
        /// The name of the furniture item.
        /// </value>
        public FurnitureType Name { get; set; }

        /// <summary>
        /// Gets or sets the geometry of the furniture object.
        /// </summary>
        public List<PFPolyline> Polylines { get; set; }

        /// <summary>
        /// Gets or sets the base point of the furniture item.
        /// </summary>
        public PFPoint BasePoint { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the furniture item is mirrored.
        /// </summary>
        /// <value>
        /// <c>true</c> if the furniture item is mirrored; otherwise, <c>false</c>.
        /// </value>
        public bool Mirror { get; set; }

        /// <summary>
        /// Gets or sets the rotation angle of the furniture item in degrees.
        /// </summary>
        /// <value>
        /// The rotation angle in degrees.
        /// </value>
        public double Rotation { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the furniture item.
        /// </summary>
        /// <value>The identifier of the furniture item.</value>
        public BlockIdentifier Identifier { get; set; }

        /// <summary>
        /// Index in plan.Rooms of the room the item was drawn for (the room a door belongs to).
        /// </summary>
        public int RoomIndex { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FurnitureObject"/> class.
        /// </summary>
        /// <param name="name">The name of the furniture type.</param>
        /// <param name="geometry">The geometry of the furniture object.</param>
        /// <param name="basePoint">The base point of the furniture object.</param>
        public FurnitureObject(FurnitureType name, List<PFPolyline> geometry, PFPoint basePoint)
        {
            // The lists and the point are stored by reference, so later transforms change the
            // caller's objects as well.
            Name = name;
            Polylines = geometry;
            BasePoint = basePoint;
        }

        /// <summary>
        /// Translates the furniture object by the specified vector.
        /// </summary>
        /// <param name="vector">The vector to translate the furniture object by.</param>
        public void Translate(IntPoint vector)
        {
            // The base point moves with the geometry, so that later rotation about it and wall
            // snapping still refer to the same place on the piece.
            BasePoint.Translate(vector);
            foreach (var polyline in Polylines)
            {
                polyline.Translate(vector);
            }
        }

        /// <summary>
        /// Rotates the furniture object around the specified anchor point by the specified angle.
        /// </summary>
        /// <param name="anchor">The anchor point to rotate around.</param>
        /// <param name="angle">The angle to rotate by, in degrees.</param>
        public void Rotate(IntPoint anchor, double angle)
        {
            // Geometry and base point turn about the same anchor; when the anchor is the base
            // point itself, the base point stays where it is.
            foreach (var polyline in Polylines)
            {
                polyline.Rotate(anchor, angle);
            }

            BasePoint.Rotate(anchor, angle);

            // Rotation accumulates across calls and is not normalised, so two turns of 270 degrees
            // leave 540.
            Rotation += angle;
        }

        /// <summary>
        /// Mirror YZ and set the Mirror property to true.
        /// </summary>
        public void MirrorYZ()
        {
            // Mirror only ever becomes true; a second call flips the geometry back but leaves the
            // flag set. The base point is not mirrored.
            Mirror = true;
            foreach (var polyline in Polylines)
            {
                polyline.MirrorYZ();
            }
        }

        /// <summary>
        /// Snaps the furniture object to the nearest the wall.
        /// </summary>
        /// <param name="room">The room to snap to.</param>
        /// <param name="boundaryRepresentation">The boundary representation of the furniture object.</param>
        /// <param name="rotation">The rotation of the furniture object.</param>
        internal void SnapToWall(Room room, PFPolygon boundaryRepresentation, double rotation)
        {
            var furnitureTestPoints = new List<PFPoint>();
            // A stove or sink is tested at both ends along the nearest boundary segment, half its
            // width either side of the base point, because either end may meet a wall that the
            // centre does not.
            if (Name == FurnitureType.KitchenStove || Name == FurnitureType.KitchenSink)
            {
                var vector = boundaryRepresentation.ClosestSegment(BasePoint.ToIntPoint()).ToVector().ScaleVectorToAbsoluteLength(FurnitureLibrary.GetFurnitureWidth(Name) / 2)
                    .ToPFPoint();
                furnitureTestPoints.Add(BasePoint + vector);
                furnitureTestPoints.Add(BasePoint - vector);
            }
            else
            {
                furnitureTestPoints.Add(BasePoint);
            }

            // Stays zero when no test point touches any wall, so the piece is then not moved.
            var halfWallWidth = 0L;

            foreach (var testPoint in furnitureTestPoints)
            {
                // Back wall and facade count as exterior. When points touch both kinds, the larger
                // half width wins through Math.Max.
                if (room.BackWall.Any(w => w.Touches(testPoint.ToIntPoint())) || room.Facade.Any(w => w.Touches(testPoint.ToIntPoint())))
                    halfWallWidth = Math.Max(halfWallWidth, CustomSettingsPresenter.CustomSettings.HalfWallWidthExterior());
                else if (room.InternalWall.Any(w => w.Touches(testPoint.ToIntPoint())) || room.NonRoomWall.Any(w => w.Touches(testPoint.ToIntPoint())))
                    halfWallWidth = Math.Max(halfWallWidth, CustomSettingsPresenter.CustomSettings.HalfWallWidthInterior());
            }

            // The unit direction (0, 10) turned by rotation gives the pull direction. For example,
            // with rotation 0 and a half width of 150 the vector is (0, 150).
            var adjustmentVector = Geo.RotatePoint(Geo.origin, new IntPoint(0, 10), rotation).ScaleVectorToAbsoluteLength(halfWallWidth);
            Translate(adjustmentVector);
        }

        /// <summary>
        /// Transforms the furniture object by mirroring, rotating, and translating it.
        /// </summary>
        /// <param name="mirror">A value indicating whether to mirror the furniture object.</param>
        /// <param name="rotation">The rotation angle.</param>
        /// <param name="vector">The vector representing the translation.</param>
        internal void Transform(bool mirror, double rotation, IntPoint vector)
        {
            // Mirroring comes before rotation so that it acts on the unrotated shape. Rotation
            // turns about the base point, then everything is moved by vector.
            if (mirror)
                MirrorYZ();
            Rotate(BasePoint.ToIntPoint(), rotation);
            Translate(vector);
        }
    }
}
