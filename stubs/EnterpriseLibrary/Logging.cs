// Stand-in for Microsoft.Practices.EnterpriseLibrary.Logging (Enterprise Library is not served by
// NuGet here). Only the members that DorreVan.Common.Utility.Logging.Log calls: entries go through
// System.Diagnostics.Trace, so the app config's trace listeners decide where they are written.
// The app config may deny categories with the appSettings key "LoggingDeniedCategories"
// (comma separated) and set the lowest priority written with "LoggingMinimumPriority".
using System;
using System.Configuration;
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Logging.Filters;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public static class Logger
    {
        static readonly PriorityFilter priorityFilter = new PriorityFilter();
        static readonly CategoryFilter categoryFilter = new CategoryFilter();

        public static T GetFilter<T>() where T : class
        {
            if (typeof(T) == typeof(PriorityFilter))
                return priorityFilter as T;
            if (typeof(T) == typeof(CategoryFilter))
                return categoryFilter as T;
            return null;
        }

        public static void Write(object message, string category, int priority, int eventId, TraceEventType severity)
        {
            if (priority < priorityFilter.MinimumPriority || !categoryFilter.ShouldLog(category))
                return;
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2} ({3}): {4}", DateTime.Now, category, severity, eventId, message));
            Trace.Flush();
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Filters
{
    public class PriorityFilter
    {
        int minimumPriority = -1;

        public int MinimumPriority
        {
            get
            {
                if (minimumPriority < 0)
                {
                    int configured;
                    minimumPriority = int.TryParse(ConfigurationManager.AppSettings["LoggingMinimumPriority"], out configured) ? configured : 0;
                }
                return minimumPriority;
            }
            set { minimumPriority = value; }
        }
    }

    public class CategoryFilter
    {
        public bool ShouldLog(string category)
        {
            string denied = ConfigurationManager.AppSettings["LoggingDeniedCategories"];
            if (string.IsNullOrEmpty(denied))
                return true;
            return Array.FindIndex(denied.Split(','), c => string.Equals(c.Trim(), category, StringComparison.OrdinalIgnoreCase)) < 0;
        }
    }
}
