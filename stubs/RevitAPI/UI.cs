// Stand-in for the Revit API user interface (Autodesk.Revit.UI, .UI.Selection): the command and
// application interfaces, the UI application and document, task dialogs, the ribbon and picking, as
// 011_JalneTix calls them. Written from 011's callers; not Autodesk's code. Nothing is shown: task
// dialogs are recorded, the ribbon records what was created, and picks come from a queue the host
// example or test fills beforehand.
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1,
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public class ExternalCommandData
    {
        /// <summary>Stand-in set-up: what Revit hands a command.</summary>
        public ExternalCommandData(UIApplication application)
        {
            Application = application;
        }

        public UIApplication Application { get; }
    }

    public class UIApplication
    {
        private readonly List<UIDocument> uiDocuments = new List<UIDocument>();
        private UIDocument active;

        /// <summary>Stand-in set-up: the UI of a running application.</summary>
        public UIApplication(Application application)
        {
            Application = application;
        }

        public Application Application { get; }

        /// <summary>The document in front; setting it (stand-in set-up) also opens its document in the application.</summary>
        public UIDocument ActiveUIDocument
        {
            get => active;
            set
            {
                active = value;
                if (value == null)
                    return;
                Application.Documents.Insert(value.Document);
                if (!uiDocuments.Contains(value))
                    uiDocuments.Add(value);
            }
        }

        /// <summary>Brings the open document of that path to the front (no file is read: the host opens documents beforehand).</summary>
        public UIDocument OpenAndActivateDocument(string fileName)
        {
            var document = Application.Documents.FirstOrDefault(d => d.PathName == fileName)
                ?? throw new InvalidOperationException($"The file \"{fileName}\" is not open in the stand-in application.");
            ActiveUIDocument = uiDocuments.FirstOrDefault(u => u.Document == document) ?? new UIDocument(document);
            return ActiveUIDocument;
        }

        /// <summary>Revit runs a posted command after the current one returns; the stand-in runs none.</summary>
        public void PostCommand(RevitCommandId commandId)
        {
        }
    }

    public class UIDocument
    {
        /// <summary>Stand-in set-up: the UI of a document.</summary>
        public UIDocument(Document document)
        {
            Document = document;
            Selection = new Selection.Selection(document);
        }

        public Document Document { get; }
        public Selection.Selection Selection { get; }

        public View ActiveView
        {
            get => Document.ActiveView;
            set => Document.ActiveView = value;
        }

        /// <summary>No view window is open on screen here.</summary>
        public IList<UIView> GetOpenUIViews() => new List<UIView>();

        public void RefreshActiveView()
        {
        }
    }

    /// <summary>A view window on screen (none is open here).</summary>
    public class UIView
    {
        private UIView()
        {
        }

        public ElementId ViewId { get; }
        public Rectangle GetWindowRectangle() => null;
        public IList<XYZ> GetZoomCorners() => new List<XYZ>();
    }

    public enum PostableCommand
    {
    }

    public class RevitCommandId
    {
        private RevitCommandId() { }

        public static RevitCommandId LookupPostableCommandId(PostableCommand postableCommand) => new RevitCommandId();
    }

    public enum TaskDialogResult
    {
        Close,
    }

    public class TaskDialog
    {
        /// <summary>Stand-in record: every dialog shown, as (title, text), in order.</summary>
        public static List<(string Title, string Text)> Shown { get; } = new List<(string, string)>();

        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            Shown.Add((title, mainInstruction));
            return TaskDialogResult.Close;
        }
    }

    /// <summary>What an application's start-up gets: it records the ribbon tabs, panels and buttons made.</summary>
    public class UIControlledApplication
    {
        private readonly Dictionary<string, List<RibbonPanel>> tabs = new Dictionary<string, List<RibbonPanel>>();

        public void CreateRibbonTab(string tabName)
        {
            if (!tabs.TryAdd(tabName, new List<RibbonPanel>()))
                throw new ArgumentException($"A tab named \"{tabName}\" already exists.");
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (!tabs.TryGetValue(tabName, out var panels))
                throw new ArgumentException($"No tab named \"{tabName}\".");
            var panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) => tabs[tabName].ToList();

        /// <summary>Stand-in record: the tabs made, in order.</summary>
        public IList<string> TabNames => tabs.Keys.ToList();
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> items = new List<RibbonItem>();

        internal RibbonPanel(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            var data = (PushButtonData)itemData;
            var button = new PushButton { Name = data.Name, ItemText = data.Text, ToolTip = data.ToolTip, AssemblyName = data.AssemblyName, ClassName = data.ClassName };
            items.Add(button);
            return button;
        }

        public IList<RibbonItem> GetItems() => items.ToList();
    }

    public abstract class RibbonItemData
    {
        public string Name { get; protected set; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
    }

    /// <summary>A button that runs the IExternalCommand class className of the assembly at assemblyName (a path).</summary>
    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className)
        {
            Name = name;
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; }
        public string ClassName { get; }
    }

    public class RibbonItem
    {
        public string Name { get; internal set; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
    }

    public class PushButton : RibbonItem
    {
        public string AssemblyName { get; internal set; }
        public string ClassName { get; internal set; }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType
    {
        Element,
    }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    /// <summary>
    /// Picks come from a queue filled beforehand (AddPick, AddPicks); an empty queue is the user
    /// cancelling, which throws "The user aborted the pick operation." as Revit does. A filter keeps
    /// the elements it allows; a single pick it refuses counts as cancelled.
    /// </summary>
    public class Selection
    {
        private readonly Document document;
        private readonly Queue<object> picks = new Queue<object>();

        internal Selection(Document document)
        {
            this.document = document;
        }

        /// <summary>Stand-in set-up: the next PickPoint gives this point.</summary>
        public void AddPick(XYZ point) => picks.Enqueue(point);

        /// <summary>Stand-in set-up: the next PickObjects gives these elements.</summary>
        public void AddPicks(params Element[] elements) => picks.Enqueue(elements.Select(e => new Reference(e)).ToList());

        private T Next<T>()
        {
            if (picks.Count == 0)
                throw new OperationCanceledException("The user aborted the pick operation.");
            return picks.Dequeue() is T next ? next : throw new InvalidOperationException($"The next stand-in pick is not a {typeof(T).Name}.");
        }

        private bool Allowed(ISelectionFilter filter, Reference reference) => filter == null || filter.AllowElement(document.GetElement(reference));

        public XYZ PickPoint(string statusPrompt) => Next<XYZ>();

        public Reference PickObject(ObjectType objectType, string statusPrompt) => PickObject(objectType, null, statusPrompt);

        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            var reference = Next<Reference>();
            return Allowed(selectionFilter, reference) ? reference : throw new OperationCanceledException("The user aborted the pick operation.");
        }

        public IList<Reference> PickObjects(ObjectType objectType, string statusPrompt) => PickObjects(objectType, null, statusPrompt);

        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
            => Next<List<Reference>>().Where(r => Allowed(selectionFilter, r)).ToList();

        /// <summary>Selects the elements (nothing shows a selection here); null throws, as in Revit.</summary>
        public void SetElementIds(ICollection<ElementId> elementIds)
        {
            ArgumentNullException.ThrowIfNull(elementIds);
        }
    }
}
