namespace WPF.History {
    using global::Utils;
    using WPF.Model;
    using System.Collections.Generic;

    /// <summary>
    /// Linear undo/redo list. location points at the last applied change, and -1 means nothing is
    /// applied.
    /// </summary>
    public class History {
        internal readonly List<IChange> changes;
        internal int location;

        private const int startIndex = -1;

        internal History() {
            this.changes = new List<IChange>();
            this.location = startIndex;
        }

        internal void AddChange(IChange change) {
            // Adding a change after one or more undos drops the undone changes, so redo is no
            // longer possible.
            if (!AtEnd()) {
                if (location == startIndex) {
                    // At -1 every change has been undone, so the whole list is discarded.
                    this.changes.Clear();
                } else {
                    // Keeps changes 0 to location, which means location+1 items.
                    Common.Cap(this.changes, location + 1);
                }
            }

            this.changes.Add(change);
            location += 1;
        }

        /// <summary>
        /// Determines whether the change list is currently at end of history.
        /// </summary>
        /// <returns>Whether the history index currently points to the last change.</returns>
        internal bool AtEnd() {
            return location == changes.Count - 1;
        }

        internal bool UndoPossible() {
            // At -1 there is nothing left to undo.
            return location >= 0;
        }
    }
}
