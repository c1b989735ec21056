namespace DorreVan.Common.ActionHandler
{
    /// <summary>
    /// Base of the action handlers.
    /// </summary>
    public abstract class ActionHandlerBase : IActionHandler
    {
        /// <summary>
        /// Gets the type of the action.
        /// </summary>
        /// <value>The type of the action it handles.</value>
        public abstract string ActionType { get; }

        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <param name="parameter">The parameter of the action.</param>
        public abstract void Execute(object parameter);
    }
}
