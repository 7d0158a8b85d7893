// Stand-in for CODESYS's _3S.CoDeSys.Compression.Zip (ZipFile, ZipEntry): reads archives through SharpZipLib.
namespace _3S.CoDeSys.Compression.Zip
{
    using System.Collections;
    using System.IO;

    public class ZipFile : IEnumerable
    {
        private readonly ICSharpCode.SharpZipLib.Zip.ZipFile zipFile;

        public ZipFile(string name)
        {
            this.zipFile = new ICSharpCode.SharpZipLib.Zip.ZipFile(name);
        }

        public IEnumerator GetEnumerator()
        {
            foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry entry in this.zipFile)
            {
                yield return new ZipEntry(entry);
            }
        }

        public Stream GetInputStream(ZipEntry entry)
        {
            return this.zipFile.GetInputStream(entry.Entry);
        }

        public void Close()
        {
            this.zipFile.Close();
        }
    }

    public class ZipEntry
    {
        internal ZipEntry(ICSharpCode.SharpZipLib.Zip.ZipEntry entry)
        {
            this.Entry = entry;
        }

        internal ICSharpCode.SharpZipLib.Zip.ZipEntry Entry { get; }

        public string Name => this.Entry.Name;

        public bool IsDirectory => this.Entry.IsDirectory;
    }
}
