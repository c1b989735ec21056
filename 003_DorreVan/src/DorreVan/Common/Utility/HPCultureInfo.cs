using System;
using System.IO;

namespace DorreVan.Common.Utility
{
    /// <summary>
    /// Folders of the application's content
    /// </summary>
    public static class HPCultureInfo
    {
        /// <summary>
        /// Root that mirrors the application folder for content files: the entry application's folder.
        /// </summary>
        public static string DynamicContentFolder
        {
            get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/'); }
        }

        /// <summary>
        /// The user's DorreVan data folder.
        /// </summary>
        public static string appDataFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Velvito-Calmelix\\DorreVan"); }
        }
    }
}
