using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace DorreVan.Common.Content
{
    /// <summary>
    /// The categories of a content file:
    /// &lt;Categories&gt;&lt;Category name="" title=""&gt;&lt;Content&gt;&lt;Action type=""&gt;&lt;Param&gt;...&lt;/Param&gt;&lt;/Action&gt;&lt;/Content&gt;&lt;/Category&gt;&lt;/Categories&gt;
    /// </summary>
    public class CategoryCollection
    {
        public CategoryCollection()
        {
            Categories = new List<ContentCategory>();
        }

        public List<ContentCategory> Categories { get; private set; }

        /// <summary>
        /// Loads a content file; a relative path is taken from the application's folder.
        /// </summary>
        /// <param name="file">the content file.</param>
        /// <returns>its categories.</returns>
        public static CategoryCollection Load(string file)
        {
            XmlDocument document = new XmlDocument();
            document.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file));

            CategoryCollection collection = new CategoryCollection();
            foreach (XmlElement category in document.DocumentElement.SelectNodes("Category"))
            {
                List<Content> items = new List<Content>();
                foreach (XmlElement content in category.SelectNodes("Content"))
                {
                    List<ActionBundle> actions = new List<ActionBundle>();
                    foreach (XmlElement action in content.SelectNodes("Action"))
                    {
                        List<string> parameters = new List<string>();
                        foreach (XmlElement param in action.SelectNodes("Param"))
                        {
                            parameters.Add(param.InnerText);
                        }
                        actions.Add(new ActionBundle(action.GetAttribute("type"), parameters));
                    }
                    items.Add(new Content(actions));
                }
                collection.Categories.Add(new ContentCategory(category.GetAttribute("name"), category.GetAttribute("title"), items));
            }
            return collection;
        }

        /// <summary>
        /// Gets the category of the given name.
        /// </summary>
        /// <returns>the category, or null when there is none of that name.</returns>
        public static ContentCategory GetCategoryFromColl(CategoryCollection collection, string name)
        {
            return collection.Categories.Find(category => category.Name == name);
        }

        /// <summary>
        /// Gets the category at the given position.
        /// </summary>
        /// <returns>the category, or null when there is none at that position.</returns>
        public static ContentCategory GetCategoryFromColl(CategoryCollection collection, int index)
        {
            return index >= 0 && index < collection.Categories.Count ? collection.Categories[index] : null;
        }
    }
}
