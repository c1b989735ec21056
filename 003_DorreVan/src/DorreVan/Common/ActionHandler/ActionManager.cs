using System.Collections.Generic;

namespace DorreVan.Common.ActionHandler
{
    /// <summary>
    /// Keeps the action handler of each action type: "exe", "windowsautoupdate" and "symantec" from the
    /// start, and those the clients register.
    /// </summary>
    public static class ActionManager
    {
        private static Dictionary<string, IActionHandler> handlers = new Dictionary<string, IActionHandler>();

        static ActionManager()
        {
            RegisterActionHandler("exe", new ExeActionHandler());
            RegisterActionHandler("windowsautoupdate", new WindowsAutoUpdateActionHandler());
            RegisterActionHandler("symantec", new SymantecActionHandler());
        }

        /// <summary>
        /// Registers the handler of an action type, in place of the one registered before.
        /// </summary>
        /// <param name="actionType">The type of the action.</param>
        /// <param name="handler">The handler of the action.</param>
        public static void RegisterActionHandler(string actionType, IActionHandler handler)
        {
            handlers[actionType] = handler;
        }

        /// <summary>
        /// Gets the handler of an action type.
        /// </summary>
        /// <param name="actionType">The type of the action.</param>
        /// <returns>The handler, or null when none is registered.</returns>
        public static IActionHandler GetActionHandler(string actionType)
        {
            IActionHandler handler;
            handlers.TryGetValue(actionType, out handler);
            return handler;
        }
    }
}
