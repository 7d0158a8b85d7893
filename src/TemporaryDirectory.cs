/*
 * Creates a directory on construction, using a new GUID-named folder under the system temp path
 * when none is given, and on Dispose deletes it recursively with retries, ignoring failure.
 */
using System;
using System.IO;
using JaldeMex.SmartTemplate.Installation.FileRepository;

namespace JaldeMex.SmartTemplate.Installation
{
    public class TemporaryDirectory : IDisposable
    {
        public TemporaryDirectory(string path = null)
        {
            Path = path ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString());
            FileSystem.CreateDirectoryIfNotExisting(Path);
        }

        public string Path { get; }

        public void Dispose()
        {
            FileSystem.TryDeleteDirectory(Path);
        }
    }
}
