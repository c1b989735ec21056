using System.Collections.Generic;

namespace DorreVan.Common.Content
{
    /// <summary>
    /// One action as the content file states it: the action type, the name of its handler, and the handler's parameters.
    /// </summary>
    public class ActionBundle
    {
        public ActionBundle(string actionType, List<string> parameters)
        {
            ActionType = actionType;
            Parameters = parameters;
        }

        public string ActionType { get; private set; }

        public List<string> Parameters { get; private set; }
    }
}
