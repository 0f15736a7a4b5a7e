/*
 * Maps room-function names to fixed fill colors for drawing a plan view, and turns hex strings
 * into WPF colors and brushes. Each color field is parsed once from a six-digit hex string through
 * FromHex. RoomColors keys the function names to those fields, and ColorFromRoomFunction looks a
 * name up there, falling back to UnknownColor.
 */
namespace WPF.Drawing {
    using System.Collections.Generic;
    using System.Windows.Media;

    /// <summary>
    /// Collects colors for planview.
    /// </summary>
    internal static class PlanColors {
        internal static Color CirculationColor = FromHex("F1F1EF");
        internal static Color LivingColor = FromHex("D0E3C9");

        internal static Color BedColor = FromHex("E4C8E7");
        internal static Color BathColor = FromHex("B3DDE0");

        internal static Color ToiletColor = FromHex("F9F2F5");
        internal static Color StorageColor = FromHex("F8E9B7");
        internal static Color KitchenColor = FromHex("FAD5B4");
        internal static Color WalkInClosetColor = FromHex("F3EEEE");
        internal static Color FuseBoxColor = FromHex("F5F5EF");
        internal static Color ShaftColor = FromHex("F5F5EF");
        internal static Color VerticalCirculationColor = FromHex("F5F5EF");
        internal static Color SolidColor = FromHex("F5F5EF");

        internal static Color UnknownColor = FromHex("FAFAEF");

        /// <summary>
        /// The lookup is exact and case-sensitive, so any name that is not a dictionary key, such
        /// as "bed", gets UnknownColor; a null name throws from ContainsKey.
        /// </summary>
        internal static Color ColorFromRoomFunction(string roomFunction) {
            return RoomColors.ContainsKey(roomFunction) ? RoomColors[roomFunction] : UnknownColor;
        }

        /// <summary>
        /// Static initializers run in textual order, so this dictionary must stay below the color
        /// fields; declared above them it would capture default Color values.
        /// </summary>
        private static Dictionary<string, Color> RoomColors = new Dictionary<string, Color>() {
            { "Circulation", CirculationColor },
            { "Living", LivingColor },
            { "Bed", BedColor },
            { "Bath", BathColor },
            { "WC", ToiletColor },
            { "Storage", StorageColor },
            { "Kitchen", KitchenColor },
            { "WalkInCloset", WalkInClosetColor },
            { "FuseBox", FuseBoxColor },
            { "Shaft", ShaftColor },
            { "VerticalCirculation", VerticalCirculationColor },
            { "Solid", SolidColor },
        };

        /// <summary>
        /// Prepends '#' so ColorConverter reads the digits in #RRGGBB form; a malformed string
        /// makes the conversion throw.
        /// </summary>
        private static Color FromHex(string hexCode) {
            return (Color)ColorConverter.ConvertFromString("#" + hexCode);
        }
        
        internal static Brush BrushFromHex(string hexcode) {
            return new SolidColorBrush(FromHex(hexcode));
        }
    }
}
