/*
 * Static helpers over System.IO used by the installation code: directory creation, deletion with
 * retry loops, percent-style escaping of names, relative-path computation and pruning of empty
 * parent folders. Each delete attempt catches any exception and counts as a success only if the
 * item no longer exists afterwards. The public Try* wrappers repeat attempts with a fixed sleep
 * between them. EscapeString and UnEscapeString form a pair: anything other than ASCII letters,
 * digits, '_', '-', '.' and space becomes one %XX group per UTF-8 byte, and unescaping reassembles
 * those bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace JaldeMex.SmartTemplate.Installation.FileRepository
{
    public static class FileSystem
    {
        /// <summary>
        /// Blank or null input is ignored. Missing ancestors are created first by recursing up the
        /// parent chain, which stops at a root whose parent is null or empty.
        /// </summary>
        public static void CreateDirectoryIfNotExisting(string directory)
        {
            if (string.IsNullOrWhiteSpace(directory)) {
                return;
            }
            if (!Directory.Exists(directory))
            {
                var parent = Path.GetDirectoryName(directory);
                if (!string.IsNullOrEmpty(parent))
                {
                    CreateDirectoryIfNotExisting(parent);
                }
                Directory.CreateDirectory(directory);
            }
        }

        /// <summary>
        /// Makes up to numberOfRetries attempts, sleeping the given milliseconds after each failed
        /// one. Returns false once all attempts have failed.
        /// </summary>
        public static bool TryDeleteFile(string path, int numberOfRetries = 10, int waitTimeInMSecBetweenRetries = 250)
        {
            if (path == null) {
                throw new ArgumentNullException(nameof(path));
            }

            for (int i = 0; i < numberOfRetries; i++)
            {
                if (TryDeleteFileInternal(path)) {
                    return true;
                }

                Thread.Sleep(waitTimeInMSecBetweenRetries);
            }

            return false;
        }

        private static bool TryDeleteFileInternal(string path)
        {
            if (string.IsNullOrEmpty(path)) {
                return true;
            }

            try
            {
                if (File.Exists(path)) {
                    // Clearing the attributes first lets a read-only file be deleted, because
                    // File.Delete rejects read-only files.
                    File.SetAttributes(path, FileAttributes.Normal);
                    File.Delete(path);
                }
            } catch {
                return false;
            }
            // Success is judged by the file being gone, so a file that never existed counts as
            // deleted.
            return !File.Exists(path);
        }
        
        public static bool TryDeleteDirectory(string path, int numberOfRetries = 10, int waitTimeInMSecBetweenRetries = 250, bool recursive = true)
        {
            if (path == null) {
                throw new ArgumentNullException(nameof(path));
            }
            // The loop runs numberOfRetries + 1 times, so a value of 0 still gives one attempt.
            // TryRemoveParentFoldersIfEmpty uses exactly that, calling with (0, 0).
            for (int i = 0; i <= numberOfRetries; i++)
            {
                if (TryDeleteDirectoryInternal(path, recursive)) {
                    return true;
                }

                Thread.Sleep(waitTimeInMSecBetweenRetries);
            }

            return false;
        }

        private static bool TryDeleteDirectoryInternal(string path, bool recursive = true)
        {
            if (string.IsNullOrEmpty(path)) {
                return true;
            }

            try
            {
                if (Directory.Exists(path)) {
                    // With recursive true, the directory is removed along with its contents. With
                    // false, a non-empty directory throws, which counts as a failed attempt.
                    Directory.Delete(path, recursive);
                }
            } catch {
                return false;
            }
            return !Directory.Exists(path);
        }

        public static string UnEscapeString(string name)
        {
            if (name == null) {
                return null;
            }

            // Holds exactly the two hex digits that follow a '%'.
            var strHex = new StringBuilder(2, 2);

            var pendingBytes = new List<byte>();
            var result = new StringBuilder(name.Length);

            for (int i = 0; i < name.Length; i++)
            {
                char ch = name[i];
                // A '%' with fewer than two characters after it makes the index run past the end
                // and throw. Non-hex digits make Convert.ToByte throw.
                if (ch == '%')
                {
                    strHex.Clear();
                    strHex.Insert(0, name[++i]);
                    strHex.Insert(1, name[++i]);
                    // Bytes are collected rather than decoded at once, so a multi-byte UTF-8
                    // sequence is decoded whole. For example, '%C3%A9' adds two bytes, which
                    // become one 'é' when the next plain character or the end of input flushes
                    // them.
                    pendingBytes.Add(Convert.ToByte(strHex.ToString(), 16));
                }
                else
                {
                    result.Append(Encoding.UTF8.GetChars(pendingBytes.ToArray()));
                    pendingBytes.Clear();
                    result.Append(ch);
                }
            }
            // Flushes any bytes still pending from a trailing escape sequence.
            result.Append(Encoding.UTF8.GetChars(pendingBytes.ToArray()));

            return result.ToString();
        }

        public static string EscapeString(string name)
        {
            if (name == null) {
                return null;
            }

            var rgwchr = new char[1];

            var validCharacters = "_-. ";

            var result = new StringBuilder(name.Length * 2);

            foreach (char ch in name)
            {
                if (IsValidCharacter(ch))
                {
                    result.Append(ch);
                }
                else
                {
                    // Each UTF-8 byte becomes its own uppercase %XX group: '/' gives '%2F' and 'é'
                    // gives '%C3%A9'.
                    rgwchr[0] = ch;
                    byte[] data = Encoding.UTF8.GetBytes(rgwchr);
                    for (int j = 0; j < data.Length; j++)
                    {
                        // account for the possibility that some UTF-8 characters require more than one byte.
                        result.AppendFormat("%{0:X2}", data[j]);
                    }
                }
            }
            return result.ToString();

            bool IsValidCharacter(char ch)
            {
                return ch >= 'a' && ch <= 'z' || ch >= 'A' && ch <= 'Z' || ch >= '0' && ch <= '9' || validCharacters.IndexOf(ch) >= 0;
            }
        }

        public static FileStream OpenRead(string path)
        {
            return File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public static FileStream OpenWrite(string path)
        {
            return File.Open(path, FileMode.Create, FileAccess.ReadWrite);
        }

        /// <summary>
        /// Requires path to lie under rootDirectory, because only the root's length is cut off the
        /// front of the normalised path; the prefix itself is not compared. With root 'C:\data\'
        /// and path 'C:\data\sub\f.txt', the root trims to 'C:\data' and the result is 'sub\f.txt'.
        /// </summary>
        public static string GetRelativePath(string rootDirectory, string path)
        {
            if (rootDirectory == null) {
                throw new ArgumentNullException(nameof(rootDirectory));
            }
            if (path == null) {
                throw new ArgumentNullException(nameof(path));
            }

            var rootDirectoryPath = Path.GetFullPath(string.IsNullOrEmpty(rootDirectory) ? "." : rootDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return Path.GetFullPath(path).Substring(rootDirectoryPath.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        /// <summary>
        /// Walks up parentLevels ancestors of sourceDirectory and deletes each one that exists and
        /// holds no files anywhere beneath it. The walk stops at the first ancestor that is missing
        /// or still holds a file, including the null parent above a root. Empty subfolders go with
        /// their ancestor because deletion is recursive. A failed delete is not retried and does
        /// not stop the walk.
        /// </summary>
        public static void TryRemoveParentFoldersIfEmpty(string sourceDirectory, int parentLevels)
        {
            var parentPath = sourceDirectory;
            for (var i = 0; i < parentLevels; i++)
            {
                parentPath = Path.GetDirectoryName(parentPath);
                if (!Directory.Exists(parentPath) || Directory.GetFiles(parentPath, "*.*", SearchOption.AllDirectories).Length > 0)
                {
                    break;
                }
                TryDeleteDirectory(parentPath, 0, 0);
            }
        }
    }
}
