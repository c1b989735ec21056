/*
 * Copies a directory tree recursively. The target gets a trailing separator and is created if
 * missing. Subdirectories are copied by recursion, and files are copied with overwrite, so
 * existing target files are replaced.
 */
using System.IO;
using DorreVan.Common.Utility.Logging;

namespace DorreVan.Common.Utility
{
    public class Folder
    {
        public Folder()
        { 
        
        }

        public void CopyFolder(string sourceFolder, string targetFolder)
        {
            // For example, "C:\out" becomes "C:\out\", so file names can be appended directly.
            if (targetFolder[targetFolder.Length - 1] != Path.DirectorySeparatorChar)
            {
                targetFolder += System.IO.Path.DirectorySeparatorChar;
            }
            if (!Directory.Exists(targetFolder))
            {
                Directory.CreateDirectory(targetFolder);
            }

            string[] files = Directory.GetFileSystemEntries(sourceFolder);
            foreach (string file in files)
            {
                if (Directory.Exists(file))
                {
                    CopyFolder(file, targetFolder + Path.GetFileName(file));
                }
                else
                {
                    File.Copy(file, targetFolder + Path.GetFileName(file), true);
                }
            }
        }
    }
}
