/*
 * Defines the room function names as constants, a Known array listing them, and a map from each
 * name to an integer index.
 */
using System.Collections.Generic;

namespace Dorvomex.Utils
{
    public static class RoomFunctions
    {
        public const string Circulation = "Circulation";
        public const string Living = "Living";
        public const string Bed = "Bed";
        public const string Bath = "Bath";
        public const string WC = "WC";
        public const string Storage = "Storage";
        public const string Kitchen = "Kitchen";
        public const string WalkInCloset = "WalkInCloset";
        public const string FuseBox = "FuseBox";
        public const string Shaft = "Shaft";
        public const string VerticalCirculation = "VerticalCirculation";
        public const string Solid = "Solid";

        public static string[] Known = new[]
        {
            Circulation,
            Living,
            Bed,
            Bath,
            WC,
            Storage,
            Kitchen,
            WalkInCloset,
            FuseBox,
            Shaft,
            VerticalCirculation,
            Solid
        };

        /// <summary>
        /// Each index equals the name's position in Known, so a function added or reordered in one
        /// must be changed in the other too.
        /// </summary>
        public static Dictionary<string, int> KnownIndexes = new Dictionary<string, int>
        {
            { Circulation, 0 },
            { Living, 1 },
            { Bed, 2 },
            { Bath, 3 },
            { WC, 4 },
            { Storage, 5 },
            { Kitchen, 6 },
            { WalkInCloset, 7 },
            { FuseBox, 8  },
            { Shaft, 9 },
            { VerticalCirculation, 10 },
            { Solid, 11 }
        }; 
    }
}
