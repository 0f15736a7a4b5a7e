/*
 * A stored asset: its source and relative file paths, element ids, elevation, location, version
 * number, creation time, rooms, and two geometry parts, FitGeometry and Drawing. Translate, Rotate
 * and Transform change only those two geometry parts in place. Elevation, LocationX and LocationY
 * stay as they were.
 */
using System;
using System.Collections.Generic;
using Geometry.Float;
using ClipperLib;

namespace Dorvomex.RevitAsset.Asset
{
    public class Asset
    {
        public List<long> ElementIds { get; set; }
        public string SourceFilePath { get; set; }
        public double Elevation { get; set; }
        public double LocationX { get; set; }
        public double LocationY { get; set; }
        public int RevitVersion { get; set; }
        public FitGeometry FitGeometry { get; set; }
        public AssetDrawing Drawing { get; set; }
        /// <summary>
        /// Library.RemoveFilesAsset joins this path to the library folder to find the files to
        /// delete.
        /// </summary>
        public string relativeFilePath { get; set; }
        public DateTime DateTimeCreated { get; set; }
        public List<RevitRoom> RevitRooms { get; set; }


        public Asset(string filePath, List<long> elementIds, double elevation, double revitX, double revitY, int revitVersion, FitGeometry fitGeometry, AssetDrawing drawing, string relativeFilePath, DateTime dateTimeCreated, List<RevitRoom> revitRooms)
        {
            SourceFilePath = filePath;
            ElementIds = elementIds;
            Elevation = elevation;
            LocationX = revitX;
            LocationY = revitY;
            RevitVersion = revitVersion;
            FitGeometry = fitGeometry;
            Drawing = drawing;
            this.relativeFilePath = relativeFilePath;
            DateTimeCreated = dateTimeCreated;
            RevitRooms = revitRooms;
        }

        public Asset()
        {
        } // needed for serialization

        internal void Translate(Point2D vector)
        {
            FitGeometry.Translate(vector);
            Drawing.Translate(vector);
        }

        /// <summary>
        /// FitGeometry and Drawing are deep-copied, but the ElementIds and RevitRooms lists are
        /// passed as the same instances, so both assets share them.
        /// </summary>
        public Asset DeepCopy()
        {
            return new Asset(SourceFilePath, ElementIds, Elevation, LocationX, LocationY, RevitVersion,
                FitGeometry.DeepCopy(), Drawing.DeepCopy(), relativeFilePath, DateTimeCreated, RevitRooms);
        }


        internal void Rotate(Point2D anchor, double angle)
        {
            FitGeometry.Rotate(anchor, angle);
            Drawing.Rotate(anchor, angle);
        }

        /// <summary>
        /// Both parts receive the same Transform object and apply it themselves, which keeps them
        /// aligned.
        /// </summary>
        public void Transform(Transform transform)
        {
            FitGeometry.Transform(transform);
            Drawing.Transform(transform);
        }
    }
}
