// Stand-in for RulesEngineLib, the COM interop of HP Software Update's rules engine: the collection
// of the update packages HP Software Update lists in its Contents.dat. Only the members the suite
// calls. Contents.dat here is a plain text file, one package a line, four fields separated by tabs:
// PackageID, ID, Title, Description (empty lines are skipped).
using System.Collections.Generic;
using System.IO;

namespace RulesEngineLib
{
    public interface IHPContentCollection
    {
        /// <summary>
        /// Number of packages loaded.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// The package at a 1-based index.
        /// </summary>
        Content this[int index] { get; }

        /// <summary>
        /// Loads the packages of a contents file.
        /// </summary>
        void LoadFromFile(string fileName, int flags);
    }

    public interface ContentCollection : IHPContentCollection
    {
    }

    public class ContentCollectionClass : ContentCollection
    {
        private List<Content> contents = new List<Content>();

        public int Count
        {
            get { return contents.Count; }
        }

        public Content this[int index]
        {
            get { return contents[index - 1]; }
        }

        /// <summary>
        /// Reads the packages of the file in place of those loaded before; a file that exists but
        /// cannot be read (being written) gives a FileLoadException, a missing one a FileNotFoundException.
        /// </summary>
        public void LoadFromFile(string fileName, int flags)
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(fileName);
            }
            catch (IOException ex) when (File.Exists(fileName))
            {
                throw new FileLoadException(ex.Message, fileName, ex);
            }

            contents.Clear();
            foreach (string line in lines)
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                string[] fields = line.Split('\t');
                Content content = new Content();
                content.PackageID = fields[0];
                content.ID = fields.Length > 1 ? fields[1] : string.Empty;
                content.Title = fields.Length > 2 ? fields[2] : string.Empty;
                content.Description = fields.Length > 3 ? fields[3] : string.Empty;
                contents.Add(content);
            }
        }
    }

    public class Content
    {
        public string PackageID { get; set; }
        public string ID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
    }
}
