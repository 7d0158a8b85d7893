// Stand-in for CODESYS's _3S.CoDeSys.Compression.Checksums (Crc32): the CRC-32 of SharpZipLib.
namespace _3S.CoDeSys.Compression.Checksums
{
    using System;

    public class Crc32
    {
        private readonly ICSharpCode.SharpZipLib.Checksum.Crc32 crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();

        public long Value => this.crc.Value;

        public void Update(byte[] buffer, int offset, int count)
        {
            this.crc.Update(new ArraySegment<byte>(buffer, offset, count));
        }
    }
}
