using System.Collections.Generic;

namespace DorreVan.Common.Content
{
    /// <summary>
    /// One item of a content category, with the actions it offers.
    /// </summary>
    public class Content
    {
        public Content(List<ActionBundle> actions)
        {
            Actions = actions;
        }

        public List<ActionBundle> Actions { get; private set; }
    }
}
