/*
 * One file of a ZipFile. FileName starts as the path stored in the archive; a changed FileName
 * is the path, under the target folder, that Extract writes to.
 */
using System.IO;
using System.IO.Compression;

namespace Pelrovan.Common.Compression
{
    public sealed class ZipEntry
    {
        private ZipArchiveEntry m_entry;

        public string FileName { get; set; }

        internal ZipEntry(ZipArchiveEntry entry)
        {
            m_entry = entry;
            FileName = entry.FullName;
        }

        /// <summary>
        /// Writes the entry to FileName under baseDirectory; an existing file is replaced only when
        /// overwrite is true, else an IOException is thrown.
        /// </summary>
        public void Extract(string baseDirectory, bool overwrite)
        {
            // Callers pass folders ending in a separator and join names to them the same way.
            string path = baseDirectory.EndsWith("\\") || baseDirectory.EndsWith("/")
                ? baseDirectory + FileName
                : Path.Combine(baseDirectory, FileName);
            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            m_entry.ExtractToFile(path, overwrite);
        }
    }
}
