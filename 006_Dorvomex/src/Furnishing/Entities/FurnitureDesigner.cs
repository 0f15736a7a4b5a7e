/*
 * Holds alternative furniture sets for one space and the index of the preferred one. Current
 * returns that set, SetPreferredFurnitureSetToClosest picks it by distance to another set, and
 * Rotate and Translate move every option together so the options stay aligned.
 */
using System.Collections.Generic;
using ClipperLib;
using Utils;
using Dorvomex.Entities;
using Dorvomex.FurniturePlacing;

namespace Dorvomex.Furnishing.Entities
{
    public class FurnitureDesigner
    {
        public int PreferredFurnitureOption { get; set; }
        public Estimator Estimator { get; set; }
        public FurnitureSet Current()
        {
            return FurnitureOptions[PreferredFurnitureOption];
        }
        
        public List<FurnitureSet> FurnitureOptions { get; set; } = new List<FurnitureSet>();

        /// <summary>
        /// Linear search for the smallest Distance; ties keep the earlier index, and an empty list
        /// leaves index 0, which Current cannot index.
        /// </summary>
        public void SetPreferredFurnitureSetToClosest(FurnitureSet other)
        {
            double minDistance = double.MaxValue;
            int bestIndex = 0;
            for (int i = 0; i < FurnitureOptions.Count; i++)
            {
                double dist = FurnitureOptions[i].Distance(other);
                if (dist < minDistance)
                {
                    minDistance = dist;
                    bestIndex = i;
                }
            }
            PreferredFurnitureOption = bestIndex;
        }

        public void Rotate(IntPoint anchor, double angle)
        {
            for (int i = 0; i < FurnitureOptions.Count; i++)
                FurnitureOptions[i].Rotate(anchor, angle);
        }

        public void Translate(IntPoint vector)
        {
            for (int i = 0; i < FurnitureOptions.Count; i++)
                    FurnitureOptions[i].Translate(vector);
        }
    }
}
