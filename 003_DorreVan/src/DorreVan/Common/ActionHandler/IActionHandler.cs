namespace DorreVan.Common.ActionHandler
{
    /// <summary>
    /// Handles one type of action: runs it with the parameter the action was given.
    /// </summary>
    public interface IActionHandler
    {
        /// <summary>
        /// Gets the type of the action.
        /// </summary>
        /// <value>The type of the action it handles.</value>
        string ActionType { get; }

        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <param name="parameter">The parameter of the action.</param>
        void Execute(object parameter);
    }
}
