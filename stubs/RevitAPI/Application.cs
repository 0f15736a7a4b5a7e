// Stand-in for the Revit API attributes and application services (Autodesk.Revit.Attributes,
// Autodesk.Revit.ApplicationServices) that 011_JalneTix uses. Written from 011's callers; not
// Autodesk's code.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Manual,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
        }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public enum LanguageType
    {
        English_USA,
        English_GB,
    }

    /// <summary>The running Revit: its UI language, version ("2025") and open documents (set by the host).</summary>
    public class Application
    {
        public LanguageType Language { get; set; } = LanguageType.English_USA;
        public string VersionNumber { get; set; } = "2025";
        public DocumentSet Documents { get; } = new DocumentSet();
    }
}
