namespace Dorvomex.Furnishing
{
    /// <summary>
    /// Represents different types of furniture.
    /// </summary>
    public enum FurnitureType
    {
        /// <summary>
        /// Represents a chair.
        /// </summary>
        Chair,
        /// <summary>
        /// Represents a small sofa.
        /// </summary>
        SofaSmall,
        /// <summary>
        /// Represents a large sofa.
        /// </summary>
        SofaLarge,
        /// <summary>
        /// Represents a small coffee table.
        /// </summary>
        CoffeeSmall,
        /// <summary>
        /// Represents a large coffee table.
        /// </summary>
        CoffeeLarge,
        /// <summary>
        /// Represents a television.
        /// </summary>
        TV,
        /// <summary>
        /// Represents a dining table for two.
        /// </summary>
        DiningTwo,
        /// <summary>
        /// Represents a dining table for four.
        /// </summary>
        DiningFour,
        /// <summary>
        /// Represents a dining table for six.
        /// </summary>
        DiningSix,
        /// <summary>
        /// Represents a study desk.
        /// </summary>
        Study,
        /// <summary>
        /// Represents a bed.
        /// </summary>
        Bed,
        /// <summary>
        /// Represents a single bed.
        /// </summary>
        BedSingle,
        /// <summary>
        /// Represents a kitchen sink.
        /// </summary>
        KitchenSink,
        /// <summary>
        /// Represents a kitchen stove.
        /// </summary>
        KitchenStove,
        /// <summary>
        /// Represents a kitchen fridge.
        /// </summary>
        KitchenFridge,
        /// <summary>
        /// Represents a shower.
        /// </summary>
        Shower,
        /// <summary>
        /// Represents a sink.
        /// </summary>
        Sink,
        /// <summary>
        /// Represents a double sink.
        /// </summary>
        DoubleSink,
        /// <summary>
        /// Represents a toilet.
        /// </summary>
        Toilet,
        /// <summary>
        /// Represents a bath.
        /// </summary>
        Bath,
        /// <summary>
        /// Represents a door.
        /// </summary>
        Door,
        /// <summary>
        /// Represents a door entrance.
        /// </summary>
        DoorEntrance,
        /// <summary>
        /// Represents a dining table for three.
        /// </summary>
        DiningThree,
        /// <summary>
        /// Represents a sofa corner.
        /// </summary>
        SofaCorner,
        /// <summary>
        /// Represents a sofa bed.
        /// </summary>
        SofaBed,
        /// <summary>
        /// Represents a square coffee table.
        /// </summary>
        SquareCoffeeTable,
        /// <summary>
        /// Represents a dining table with a round shape.
        /// </summary>
        DiningRound,
        /// <summary>
        /// Represents a bed without sides.
        /// </summary>
        BedWithoutSides,
        /// <summary>
        /// Represents a sink with a toilet.
        /// </summary>
        SinkToilet,
        /// <summary>
        /// Represents a seating arrangement with extra small size.
        /// </summary>
        SeatingXS,
        /// <summary>
        /// Represents a seating arrangement with small size.
        /// </summary>
        SeatingS,
        /// <summary>
        /// Represents a seating arrangement with wide small size.
        /// </summary>
        SeatingSWide,
        /// <summary>
        /// Represents a seating arrangement with medium size.
        /// </summary>
        SeatingM,
        /// <summary>
        /// Represents a seating arrangement with medium deep size.
        /// </summary>
        SeatingMDeep,
        /// <summary>
        /// Represents a seating arrangement with medium deepest size.
        /// </summary>
        SeatingMDeepest,
        /// <summary>
        /// Represents a seating arrangement with large size.
        /// </summary>
        SeatingL,
        /// <summary>
        /// Represents a seating arrangement with large size, but without a TV.
        /// </summary>
        SeatingLWithoutTV,
        /// <summary>
        /// Represents a mini door.
        /// </summary>
        MiniDoor,
        /// <summary>
        /// Represents a sliding door.
        /// </summary>
        SlidingDoor,
        /// <summary>
        /// Represents a double door.
        /// </summary>
        DoubleDoor,
        /// <summary>
        /// Represents a small door.
        /// </summary>
        SmallDoor,
        /// <summary>
        /// Represents a dining table for eight.
        /// </summary>
        DiningEight,
        /// <summary>
        /// Represents a laundry.
        /// </summary>
        Laundry,
        /// <summary>
        /// Represents a piano.
        /// </summary>
        Piano,
        /// <summary>
        /// Represents a seating arrangement with extra small size, but wider.
        /// </summary>
        SeatingXSWide,
        /// <summary>
        /// Represents a seating arrangement with extra large size.
        /// </summary>
        SeatingXL,
        /// <summary>
        /// Represents a dining table for six, but smaller.
        /// </summary>
        DiningSixB,
        /// <summary>
        /// Represents a kitchen.
        /// </summary>
        Kitchen,
        /// <summary>
        /// Represents a kitchen, but thicker.
        /// </summary>
        KitchenThicc,
        /// <summary>
        /// Represents a closet
        /// </summary>
        Closet,
        /// <summary>
        /// Values are implicit and numbered by position, so inserting or reordering members changes
        /// the number of every later member, including any number already stored.
        /// </summary>
        External
    }
}
