/*
 * Copies bytes between zip entries, files and streams through one caller-supplied byte array, and
 * compares directory trees by CRC-32. ExtractAllFiles opens an archive and hands each entry to
 * ExtractFile. ExtractFile uses IsInsideDirectory to reject entries that resolve outside the
 * destination, creates folders through FileSystem and streams the data out. AllFilesAreEqual maps
 * each source file to its counterpart under the destination and compares checksums from
 * GetFileChecksum. Every copy and checksum loop fills the same buffer field, so calls on one
 * instance must not overlap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using _3S.CoDeSys.Compression.Checksums;
using _3S.CoDeSys.Compression.Zip;
using _3S.CoDeSys.Utilities;

namespace JaldeMex.SmartTemplate.Installation.FileRepository
{
    public class BufferedFileAction
    {
        /// <summary>
        /// Its length sets the chunk size of every read. An empty array makes each loop read zero
        /// bytes and stop at once, so nothing is copied.
        /// </summary>
        private readonly byte[] buffer;

        public BufferedFileAction(byte[] buffer)
        {
            this.buffer = buffer ?? throw new ArgumentNullException(nameof(buffer));
        }

        public IEnumerable<string> ExtractAllFiles(string zipFilePath, string destinationDirectory)
        {
            ZipFile zipFile = null;

            var extractedFilePaths = new List<string>();
            // The finally block closes the archive even when an entry throws partway through; the
            // exception then propagates, and the paths gathered so far are not returned.
            try
            {
                zipFile = new ZipFile(zipFilePath);
                foreach (ZipEntry zipEntry in zipFile)
                {
                    var filepath = ExtractFile(destinationDirectory, zipFile, zipEntry);
                    // Null marks a directory entry, or an entry whose destination stream came back
                    // null. Neither appears in the returned list.
                    if (filepath != null)
                    {
                        extractedFilePaths.Add(filepath);
                    }
                }
                
                return extractedFilePaths;
            }
            finally
            {
                if (zipFile != null)
                {
                    zipFile.Close();
                }
            }
        }

        private string ExtractFile(string destinationDirectory, ZipFile zipFile, ZipEntry entry)
        {
            if (destinationDirectory == null) {
                throw new ArgumentNullException(nameof(destinationDirectory));
            }
            if (zipFile == null) {
                throw new ArgumentNullException(nameof(zipFile));
            }
            if (entry == null) {
                throw new ArgumentNullException(nameof(entry));
            }

            using (var zipStream = zipFile.GetInputStream(entry))
            {
                // Entry names may contain sub-folders or '..' segments, so the combined path is
                // checked before anything is written.
                var fullFilePath = Path.Combine(destinationDirectory, entry.Name);

                // For example, an entry named '../x.txt' under destination 'out' resolves beside
                // 'out'. It fails this check, and the whole extraction aborts.
                if (!IsInsideDirectory(destinationDirectory, fullFilePath))
                {
                    throw new InstallationException($"Invalid archive entry '{entry.Name}'");
                }

                // This runs for directory entries too. A name such as 'sub/' gives 'dest/sub/',
                // whose directory name is 'dest/sub', so the folder is created before the early
                // return.
                FileSystem.CreateDirectoryIfNotExisting(Path.GetDirectoryName(fullFilePath));

                if (entry.IsDirectory)
                {
                    // no need to continue if it's only a folder
                    return null;
                }

                using (var destinationStream = AuthFile.Create(fullFilePath))
                {
                    // A null stream from AuthFile.Create skips the entry, and the method falls
                    // through to return null.
                    if (destinationStream != null)
                    {
                        int size;
                        while ((size = zipStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            destinationStream.Write(buffer, 0, size);
                        }
                        return fullFilePath;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Compares full, normalised paths as text, so '..' segments are resolved before the test.
        /// Matching ignores case, and a null or empty base means the current directory.
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string path)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            // The trailing separator keeps a sibling that shares the prefix from passing. With
            // base 'C:\out', the path 'C:\output\a.txt' would otherwise match.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns false on the first source file that has no counterpart or whose CRC-32 differs,
        /// and true for an empty sequence. Equal checksums count as equal contents; the bytes
        /// themselves are not compared.
        /// </summary>
        public bool AllFilesAreEqual(IEnumerable<string> sourcePaths, string sourceDirectory, string destinationDirectory)
        {
            foreach (var sourcePath in sourcePaths)
            {
                // For example, sourceDirectory 'src' and sourcePath 'src/a/b.txt' give 'a/b.txt',
                // which is then looked up as 'dest/a/b.txt'.
                var relativePath = FileSystem.GetRelativePath(sourceDirectory, sourcePath);
                var destinationPath = Path.Combine(destinationDirectory, relativePath);

                if (!File.Exists(destinationPath))
                {
                    return false;
                }

                if (GetFileChecksum(sourcePath) != GetFileChecksum(destinationPath))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the whole file through the shared buffer and feeds each chunk to the CRC. The
        /// 32-bit result is returned widened to long.
        /// </summary>
        public long GetFileChecksum(string path)
        {
            var crc = new Crc32();
            using (var file = FileSystem.OpenRead(path))
            {
                int size;
                while ((size = file.Read(buffer, 0, buffer.Length)) > 0)
                {
                    crc.Update(buffer, 0, size);
                }
            }
            return crc.Value;
        }

        /// <summary>
        /// Copies from the stream's current position to its end and replaces any existing file. The
        /// source stream stays open and remains the caller's to dispose.
        /// </summary>
        public void CopyStreamToFile(Stream sourceStream, string destinationPath)
        {
            using (var file = FileSystem.OpenWrite(destinationPath))
            {
                int size;
                while ((size = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    file.Write(buffer, 0, size);
                }
            }
        }

        /// <summary>
        /// Writes the whole file at the destination stream's current position. The destination is
        /// neither flushed nor closed here.
        /// </summary>
        public void CopyFileToStream(string sourcePath, Stream destinationStream)
        {
            using (var file = FileSystem.OpenRead(sourcePath))
            {
                int size;
                while ((size = file.Read(buffer, 0, buffer.Length)) > 0)
                {
                    destinationStream.Write(buffer, 0, size);
                }
            }
        }
    }
}
