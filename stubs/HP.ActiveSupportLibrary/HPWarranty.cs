// Stand-in for HP.ActiveSupportLibrary.Warranty.HPWarranty of HP's Active Support Library, the
// service side that keeps the warranty start date files. Only the members the suite calls.
using System.IO;

namespace HP.ActiveSupportLibrary.Warranty
{
    public class HPWarranty
    {
        public HPWarranty()
        {
        }

        /// <summary>
        /// Writes the date into each of the files, creating their folders.
        /// </summary>
        public void saveWarrantyDate(string date, string[] files)
        {
            foreach (string file in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, date);
            }
        }
    }
}
