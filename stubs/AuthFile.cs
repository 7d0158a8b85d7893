// Stand-in for CODESYS's _3S.CoDeSys.Utilities (AuthFile): plain file access and zip packing through SharpZipLib.
namespace _3S.CoDeSys.Utilities
{
    using System.IO;

    using ICSharpCode.SharpZipLib.Zip;

    public static class AuthFile
    {
        public static Stream Create(string path)
        {
            return File.Create(path);
        }

        public static void PackIntoZip(string zipFilePath, string[] sourceFilenames, string[] entryNames)
        {
            using (var zipStream = new ZipOutputStream(File.Create(zipFilePath)))
            {
                for (var i = 0; i < sourceFilenames.Length; i++)
                {
                    // the stream's name transform stores '\' and the platform's separator as '/'
                    zipStream.PutNextEntry(new ZipEntry(entryNames[i]) { Size = new FileInfo(sourceFilenames[i]).Length });

                    using (var source = File.OpenRead(sourceFilenames[i]))
                    {
                        source.CopyTo(zipStream);
                    }
                }
            }
        }
    }
}
