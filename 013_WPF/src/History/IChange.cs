namespace WPF.History {
    using WPF.Model;

    /// <summary>
    /// One recorded edit of the plan model that the history can take back (Undo) and apply again
    /// (Redo).
    /// </summary>
    public interface IChange {
        void Undo(PlanModel planModel);
        void Redo(PlanModel planModel);
    }
}
