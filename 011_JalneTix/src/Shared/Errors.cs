/*
 * Holds shared error text, a naming interface and two mode enums. The message tells the user
 * TorbeFen needs an English Revit and explains how to set the /language switch in the shortcut.
 * IFullName exposes a name-and-number pair as a tuple.
 */
namespace JalneTix.Shared
{
    static class Errors
    {
        internal const string errorUnsupportedLanguage = "Error: For now, TorbeFen only works with English versions of Revit.\n\nTo run Revit with English language, follow the following steps:\n\n1. On the desktop or in the Start menu, right-click the Revit launch icon and click Properties.\n\n2. On the Shortcut tab, in the Target field, modify the command to change the 3-letter language code specified for the /language switch. Example: \n\n\"C:\\Program Files\\Autodesk\\Revit 2022\\Revit.exe\" / language ENG\n\n3. Click OK.";
    }

    // interfaces
    public interface IFullName
    {
        System.Tuple<string, int> ToTuple();
    }

    // enums
    public enum GetPolygonMode { ModelLine, Room, Point, RoomSet }
    public enum GetEntranceMode { Circle, Point, Wall }
}
