// Stand-in for the Revit API document (Autodesk.Revit.DB): an in-memory element store with
// transactions, collectors and the copy/move utilities 011_JalneTix calls. Written from 011's
// callers; not Autodesk's code. Changes made by the add-in's code need an open transaction, as in
// Revit; the set-up member Add does not.
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB
{
    public class Document
    {
        private List<Element> elements = new List<Element>();
        private long nextId = 1;
        internal Transaction OpenTransaction;
        internal DocumentSet Owner;

        /// <summary>Stand-in set-up: an empty document; an empty path means never saved.</summary>
        public Document(string pathName = "")
        {
            PathName = pathName;
            Title = pathName.Length == 0 ? "Project1" : Path.GetFileName(pathName);
            Create = new Creation.Document(this);
        }

        public Creation.Document Create { get; }
        public View ActiveView { get; set; }
        public string PathName { get; private set; }
        public string Title { get; private set; }

        internal IEnumerable<Element> Elements => elements;

        /// <summary>Stand-in set-up: puts an element into the document (no transaction needed) and gives it an id.</summary>
        public T Add<T>(T element) where T : Element
        {
            element.Id = new ElementId(nextId++);
            element.Document = this;
            elements.Add(element);
            if (element is FamilySymbol symbol && GetElement(symbol.FamilyId) is Family family)
                family.SymbolIds.Add(symbol.Id);
            return element;
        }

        /// <summary>Adds an element on behalf of the add-in's code: needs an open transaction.</summary>
        internal T AddModified<T>(T element) where T : Element
        {
            EnsureModifiable();
            return Add(element);
        }

        internal void EnsureModifiable()
        {
            if (OpenTransaction == null)
                throw new InvalidOperationException("Attempt to modify the model outside of transaction.");
        }

        public Element GetElement(ElementId id) => id == null ? null : elements.FirstOrDefault(e => e.Id == id);
        public Element GetElement(Reference reference) => GetElement(reference.ElementId);

        public ICollection<ElementId> Delete(ElementId elementId) => Delete(new List<ElementId> { elementId });

        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
        {
            EnsureModifiable();
            var deleted = elements.Where(e => elementIds.Contains(e.Id)).ToList();
            elements.RemoveAll(deleted.Contains);
            return deleted.Select(e => e.Id).ToList();
        }

        /// <summary>Loads a family file as a family named after the file (up to its first dot) with one type of that name.</summary>
        public bool LoadFamily(string filename, out Family family)
        {
            EnsureModifiable();
            family = null;
            if (!File.Exists(filename))
                return false;
            string name = Path.GetFileName(filename).Split('.')[0];
            family = Add(new Family { Name = name });
            Add(new FamilySymbol(family, name));
            return true;
        }

        public PlanTopology get_PlanTopology(Level level) => new PlanTopology(this, level);

        public bool SaveAs(string filepath)
        {
            PathName = filepath;
            Title = Path.GetFileName(filepath);
            return true;
        }

        public bool Close()
        {
            Owner?.Remove(this);
            return true;
        }

        internal (List<Element>, long) Snapshot() => (elements.ToList(), nextId);
        internal void Restore((List<Element> elements, long nextId) snapshot) => (elements, nextId) = snapshot;
    }

    /// <summary>The documents open in the application.</summary>
    public class DocumentSet : IEnumerable<Document>
    {
        private readonly List<Document> documents = new List<Document>();

        public bool Insert(Document document)
        {
            if (documents.Contains(document))
                return false;
            documents.Add(document);
            document.Owner = this;
            return true;
        }

        internal void Remove(Document document) => documents.Remove(document);

        /// <summary>Opening a linked file: an open document of that path, or a new empty one.</summary>
        internal void OpenLinked(string path)
        {
            if (!documents.Any(d => d.PathName == path))
                Insert(new Document(path));
        }

        public IEnumerator<Document> GetEnumerator() => documents.ToList().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A picked element.</summary>
    public class Reference
    {
        internal readonly ElementId ElementId;

        /// <summary>Stand-in set-up: a reference to an element (what a pick returns).</summary>
        public Reference(Element element)
        {
            ElementId = element.Id;
        }
    }

    public class ElementSet
    {
    }

    public enum TransactionStatus
    {
        Uninitialized,
        Started,
        Committed,
        RolledBack,
    }

    /// <summary>
    /// One open transaction per document. RollBack (or disposing without Commit) restores the
    /// document's element list as it was at Start; parameter values set meanwhile are not restored.
    /// </summary>
    public class Transaction : IDisposable
    {
        private readonly Document document;
        private string name;
        private (List<Element>, long) snapshot;

        public Transaction(Document document) : this(document, "") { }

        public Transaction(Document document, string name)
        {
            this.document = document;
            this.name = name;
        }

        private TransactionStatus status = TransactionStatus.Uninitialized;

        public TransactionStatus Start(string transactionName)
        {
            name = transactionName;
            return Start();
        }

        public TransactionStatus Start()
        {
            if (document.OpenTransaction != null)
                throw new InvalidOperationException("Starting a new transaction is not permitted: another transaction is open.");
            snapshot = document.Snapshot();
            document.OpenTransaction = this;
            return status = TransactionStatus.Started;
        }

        public TransactionStatus Commit()
        {
            EnsureStarted();
            document.OpenTransaction = null;
            return status = TransactionStatus.Committed;
        }

        private TransactionStatus RollBack()
        {
            EnsureStarted();
            document.Restore(snapshot);
            document.OpenTransaction = null;
            return status = TransactionStatus.RolledBack;
        }

        private void EnsureStarted()
        {
            if (status != TransactionStatus.Started)
                throw new InvalidOperationException($"Transaction \"{name}\" has not been started.");
        }

        public void Dispose()
        {
            if (status == TransactionStatus.Started)
                RollBack();
        }
    }

    /// <summary>Filters are applied when the collector is enumerated, over the document's elements in id order.</summary>
    public class FilteredElementCollector : IEnumerable<Element>, IDisposable
    {
        private readonly Document document;
        private readonly List<Func<Element, bool>> filters = new List<Func<Element, bool>>();

        public FilteredElementCollector(Document document)
        {
            this.document = document;
        }

        public FilteredElementCollector OfClass(Type type)
        {
            filters.Add(type.IsInstanceOfType);
            return this;
        }

        public FilteredElementCollector OfCategory(BuiltInCategory category)
        {
            filters.Add(e => e.Category != null && e.Category.Id.Value == (long)category);
            return this;
        }

        public IList<Element> ToElements() => this.ToList();

        public IEnumerator<Element> GetEnumerator() => document.Elements.Where(e => filters.All(f => f(e))).ToList().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose() { }
    }

    public enum DuplicateTypeAction
    {
        Abort,
        UseDestinationTypes,
    }

    public class DuplicateTypeNamesHandlerArgs
    {
    }

    public interface IDuplicateTypeNamesHandler
    {
        DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args);
    }

    public class CopyPasteOptions
    {
        internal IDuplicateTypeNamesHandler Handler;

        public void SetDuplicateTypeNamesHandler(IDuplicateTypeNamesHandler handler) => Handler = handler;
    }

    public static class ElementTransformUtils
    {
        /// <summary>
        /// Copies the elements into the destination document, moved by the transform, and returns the
        /// new ids. Types and families the copies use come along (their ids are not returned). A type
        /// or family whose name the destination already has is not copied (the copies use the
        /// destination's one), unless the handler answers otherwise: then the copy is aborted.
        /// </summary>
        public static ICollection<ElementId> CopyElements(Document sourceDocument, ICollection<ElementId> elementsToCopy,
            Document destinationDocument, Transform transform, CopyPasteOptions options)
        {
            destinationDocument.EnsureModifiable();
            var inputs = elementsToCopy.Select(sourceDocument.GetElement).ToList();
            var types = inputs.Select(e => sourceDocument.GetElement(e.TypeId)).Where(t => t != null).ToList();
            var families = inputs.Concat(types).OfType<FamilySymbol>().Select(s => sourceDocument.GetElement(s.FamilyId)).Where(f => f != null);
            var map = new Dictionary<ElementId, ElementId>();
            var copied = new List<ElementId>();
            foreach (var source in families.Concat(types).Concat(inputs).Distinct().OrderBy(e => e is Family ? 0 : e is ElementType ? 1 : 2).ToList())
            {
                if ((source is ElementType || source is Family) && destinationDocument.Elements.FirstOrDefault(e => e.GetType() == source.GetType() && e.Name == source.Name) is Element existing)
                {
                    if (options?.Handler != null && options.Handler.OnDuplicateTypeNamesFound(new DuplicateTypeNamesHandlerArgs()) != DuplicateTypeAction.UseDestinationTypes)
                        throw new InvalidOperationException("The copy was cancelled: duplicate type names.");
                    map[source.Id] = existing.Id;
                    continue;
                }
                var copy = source.Copy();
                copy.Location.Apply(transform);
                copy.TypeId = map.GetValueOrDefault(copy.TypeId, copy.TypeId);
                if (copy is FamilySymbol symbol)
                    symbol.FamilyId = map.GetValueOrDefault(symbol.FamilyId, symbol.FamilyId);
                map[source.Id] = destinationDocument.Add(copy).Id;
                if (inputs.Contains(source))
                    copied.Add(copy.Id);
            }
            return copied;
        }

        public static ICollection<ElementId> CopyElements(View sourceView, ICollection<ElementId> elementsToCopy,
            View destinationView, Transform additionalTransform, CopyPasteOptions options)
            => CopyElements(sourceView.Document, elementsToCopy, destinationView.Document, additionalTransform, options);

        /// <summary>Mirrors the elements in the plane; with mirrorCopies the originals stay and the ids of the mirrored copies are returned.</summary>
        public static IList<ElementId> MirrorElements(Document document, ICollection<ElementId> elementsToMirror, Plane plane, bool mirrorCopies)
        {
            document.EnsureModifiable();
            var reflection = Transform.CreateReflection(plane);
            var result = new List<ElementId>();
            foreach (var element in elementsToMirror.Select(document.GetElement).ToList())
            {
                var target = mirrorCopies ? document.Add(element.Copy()) : element;
                target.Location.Apply(reflection);
                if (mirrorCopies)
                    result.Add(target.Id);
            }
            return result;
        }

        /// <summary>Turns the element by angle (radians) about the axis line.</summary>
        public static void RotateElement(Document document, ElementId elementId, Line axis, double angle)
        {
            document.EnsureModifiable();
            XYZ p = axis.GetEndPoint(0);
            var rotation = Transform.CreateTranslation(p)
                .Multiply(Transform.CreateRotation(axis.GetEndPoint(1) - p, angle))
                .Multiply(Transform.CreateTranslation(new XYZ(-p.X, -p.Y, -p.Z)));
            document.GetElement(elementId).Location.Apply(rotation);
        }
    }
}
