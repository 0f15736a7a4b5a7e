/*
 * Revit selection filter that allows picking only elements in one of a fixed set of categories;
 * every reference is accepted.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace JalneTix.Shared.Filters
{
    public partial class FilterByCategory : ISelectionFilter
    {
        private readonly BuiltInCategory[] categories;

        public FilterByCategory(BuiltInCategory category)
        {
            this.categories = new BuiltInCategory[] { category };
        }

        public FilterByCategory(BuiltInCategory[] categories)
        {
            // The caller's array is kept as is, so later changes to it change the filter.
            this.categories = categories;
        }

        /// <summary>
        /// Accepts an element of any of the stored categories.
        /// </summary>
        public bool AllowElement(Element elem)
        {
            // An empty array rejects every element.
            return categories.Any(c => elem.IsOf(c));
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return true;
        }
    }
}
