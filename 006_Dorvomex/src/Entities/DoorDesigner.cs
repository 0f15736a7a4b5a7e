/*
 * Holds candidate door lines and the index of the preferred one, and applies a rotation or
 * translation to every candidate alike. PreferredDoorOption indexes the list directly, so it
 * relies on KeepPreferredDoorOptionInRange having clamped the index after the list shrinks.
 */
using System.Collections.Generic;
using ClipperLib;
using Dorvomex.DoorPlacing;
using Geometry;

namespace Dorvomex.Entities
{
    public class DoorDesigner
    {
        /// <summary>
        /// Can only be set from outside; it is read back through PreferredDoorOption.
        /// </summary>
        public int PreferredDoorOptionIndex { private get; set; }
        public List<DoorLine> DoorOptions { get; set; } = new();

        public void KeepPreferredDoorOptionInRange()
        {
            // Only clamps an index that is too high; for example, index 4 with 3 options becomes
            // 2. A null or empty list leaves the index unchanged.
            if (DoorOptions != null && DoorOptions.Count > 0 && PreferredDoorOptionIndex >= DoorOptions.Count)
                PreferredDoorOptionIndex = DoorOptions.Count - 1;
        }

        public DoorLine PreferredDoorOption()
        {
            return DoorOptions[PreferredDoorOptionIndex];
        }

        public void Rotate(IntPoint anchor, double angle)
        {
            for (int i = 0; i < DoorOptions.Count; i++)
                DoorOptions[i].Rotate(anchor, angle);
        }

        public void Translate(IntPoint vector)
        {
            for (int i = 0; i < DoorOptions.Count; i++)
                DoorOptions[i].Translate(vector);
        }
    }
}
