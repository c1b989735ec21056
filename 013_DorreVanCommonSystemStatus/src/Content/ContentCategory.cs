/*
 * Holds one category as CategoryCollection.Load builds it from a Category element: its name and
 * title attributes and its Content items, all set once at construction.
 */
using System.Collections.Generic;

namespace DorreVan.Common.Content
{
    /// <summary>
    /// A named category of content items.
    /// </summary>
    public class ContentCategory
    {
        public ContentCategory(string name, string title, List<Content> items)
        {
            Name = name;
            Title = title;
            Items = items;
        }

        public string Name { get; private set; }

        public string Title { get; private set; }

        public List<Content> Items { get; private set; }
    }
}
