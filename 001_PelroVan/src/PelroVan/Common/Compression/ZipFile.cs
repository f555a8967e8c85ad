/*
 * A zip archive opened for reading, on top of System.IO.Compression. Enumerating it yields one
 * ZipEntry per file in the archive; disposing it closes the archive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;

namespace Pelrovan.Common.Compression
{
    public sealed class ZipFile : IEnumerable<ZipEntry>, IDisposable
    {
        private ZipArchive m_archive;

        private ZipFile(ZipArchive archive)
        {
            m_archive = archive;
        }

        /// <summary>
        /// Opens the zip file at the given path for reading.
        /// </summary>
        public static ZipFile Read(string fileName)
        {
            return new ZipFile(System.IO.Compression.ZipFile.OpenRead(fileName));
        }

        public IEnumerator<ZipEntry> GetEnumerator()
        {
            foreach (ZipArchiveEntry entry in m_archive.Entries)
            {
                // Folder entries have no name and nothing to extract.
                if (!string.IsNullOrEmpty(entry.Name))
                {
                    yield return new ZipEntry(entry);
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            m_archive.Dispose();
        }
    }
}
