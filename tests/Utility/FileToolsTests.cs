/*
 * Tests three file helpers, each inside a throwaway folder. xUnit builds a new class instance per
 * test, so the constructor creates the folder and Dispose deletes it. XMLEdit is driven by
 * XPath-style paths relative to the document root. CRC32 is checked against one expected value
 * over a byte array, a file path and a stream. Folder.CopyFolder is checked for a recursive copy
 * that replaces existing files.
 */
using System;
using System.IO;
using System.Text;
using DorreVan.Common.Utility;
using Xunit;

namespace DorreVan.Tests.Utility
{
    public class FileToolsTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form (32 hex digits, no dashes) gives every instance its own folder, so
        /// repeated or parallel runs do not collide.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "dvfiles-" + Guid.NewGuid().ToString("N"));

        public FileToolsTests()
        {
            Directory.CreateDirectory(dir);
        }

        /// <summary>
        /// xUnit calls this after each test, and the recursive delete removes whatever that test
        /// left behind.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void XMLEditAppendsFindsAndRemovesNodes()
        {
            string file = Path.Combine(dir, "a.xml");
            File.WriteAllText(file, "<Root><Items><Item id=\"1\" /></Items></Root>");
            XMLEdit edit = new XMLEdit();
            // Adds the fragment as a child of the node at "Items" and leaves item 1 in place.
            edit.AppendNode(file, "Items", "<Item id=\"2\"><Name>two</Name></Item>");
            Assert.True(edit.FindNode(file, "Items/Item[@id='2']/Name"));
            edit.RemoveNode(file, "Items/Item[@id='1']");
            // No item 9 exists, so this checks that removing a path that matches nothing does not
            // throw.
            edit.RemoveNode(file, "Items/Item[@id='9']");
            Assert.False(edit.FindNode(file, "Items/Item[@id='1']"));
        }

        [Fact]
        public void CRC32OfBytesFileAndStreamIsTheStandardCheckValue()
        {
            byte[] data = Encoding.ASCII.GetBytes("123456789");
            string file = Path.Combine(dir, "crc.bin");
            File.WriteAllBytes(file, data);
            CRC32 crc = new CRC32();
            // 0xCBF43926 is the well-known CRC-32 check value for the ASCII text "123456789". The
            // L suffix makes the expected value a long.
            Assert.Equal(0xCBF43926L, crc.getCRC32(data));
            Assert.Equal(0xCBF43926L, crc.getCRC32(file));
            // The using block closes the file before Dispose deletes the folder.
            using (BufferedStream stream = new BufferedStream(File.OpenRead(file)))
            {
                Assert.Equal(0xCBF43926L, crc.getCRC32(stream));
            }
        }

        [Fact]
        public void FolderCopiesTheTreeOverwritingFiles()
        {
            string source = Path.Combine(dir, "src");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "a");
            File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "b");
            string target = Path.Combine(dir, "dst");
            Directory.CreateDirectory(target);
            // Target content that differs from the source proves that CopyFolder overwrites files
            // rather than skipping them.
            File.WriteAllText(Path.Combine(target, "a.txt"), "old");

            new Folder().CopyFolder(source, target);

            Assert.Equal("a", File.ReadAllText(Path.Combine(target, "a.txt")));
            // "dst/sub" was never created, so this read also proves that subfolders are created
            // during the copy.
            Assert.Equal("b", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));
        }
    }
}
