/*
 * These tests check FileSystemRepository and the FileSystem and BufferedFileAction helpers. Every
 * GetInstallationDirectory overload must give the same root/Plugins/vendor/title/version path with
 * the vendor escaped. Escaping must round-trip. Installed files must compare equal to their source
 * until one is changed or deleted. The checksum must be the standard CRC-32.
 */
using System.IO;
using JaldeMex.SmartTemplate.Installation.FileRepository;
using Xunit;

namespace JaldeMex.SmartTemplate.Installation.Tests
{
    public class RepositoryTests
    {
        [Fact]
        public void InstallationDirectoryOverloadsAgreeAndEscapeNames()
        {
            // Only paths are computed from this root; nothing is written there.
            var root = Path.Combine(Path.GetTempPath(), "repository");
            // The '/' in the vendor becomes "%2F" so it cannot split into folders, while the space
            // in the title is kept.
            var expected = Path.Combine(root, "Plugins", "Ac%2Fme", "Motor drive", "1.0");

            // This overload takes the type folder itself, so only vendor, title and version are
            // added.
            Assert.Equal(expected, FileSystemRepository.GetInstallationDirectory(Path.Combine(root, "Plugins"), "Ac/me", "Motor drive", "1.0"));
            // The type comes from the ".plugin" extension alone; the file need not exist.
            Assert.Equal(expected, FileSystemRepository.GetInstallationDirectory("package/Motor.plugin", root, "Ac/me", "Motor drive", "1.0"));
            Assert.Equal(expected, FileSystemRepository.GetInstallationDirectory(FileTypes.Plugin, root, "Ac/me", "Motor drive", "1.0"));
            Assert.Equal(expected, FileSystemRepository.GetInstallationDirectory(new UninstallArguments(FileTypes.Plugin, root, "Ac/me", "Motor drive", "1.0")));
            Assert.Equal(expected, FileSystemRepository.GetInstallationDirectory(new ExportArguments(FileTypes.Plugin, root, "Motor", "Ac/me", "Motor drive", "1.0")));
            // ".dll" is not a recognised extension, so no type folder can be chosen and the call
            // throws.
            Assert.Throws<InstallationException>(() => FileSystemRepository.GetInstallationDirectory("package/Motor.dll", root, "Acme", "Motor", "1.0"));
        }

        [Fact]
        public void EscapedNamesRoundTrip()
        {
            var escaped = FileSystem.EscapeString("Zürich/Öl 2.0");

            // Non-ASCII letters become their UTF-8 bytes in percent form, ü as %C3%BC. '/' becomes
            // %2F, while spaces and dots stay.
            Assert.Equal("Z%C3%BCrich%2F%C3%96l 2.0", escaped);
            Assert.Equal("Zürich/Öl 2.0", FileSystem.UnEscapeString(escaped));
        }

        [Fact]
        public void InstalledFilesCompareEqualToTheirSourceUntilChanged()
        {
            using (var temp = new TemporaryDirectory())
            {
                var source = Directory.CreateDirectory(Path.Combine(temp.Path, "source")).FullName;
                var repository = Path.Combine(temp.Path, "repository");
                // These are the module file and the language file it references, both of which
                // installation copies.
                var sourceFiles = new[] { Package.WriteModule(source, "Conveyor"), Path.Combine(source, "lang", "de.xml") };
                var installed = Path.Combine(repository, "Modules", "Acme", "Conveyor", "1.0.0");
                // A 4-byte buffer makes each comparison take several reads; the 8-byte language
                // file needs two.
                var action = new BufferedFileAction(new byte[4]);
                InstallationFascade.InstallObjects(sourceFiles[0], repository);

                Assert.True(action.AllFilesAreEqual(sourceFiles, source, installed));
                // A trailing separator on the source root must not change the relative paths being
                // compared.
                Assert.True(action.AllFilesAreEqual(sourceFiles, source + Path.DirectorySeparatorChar, installed));
                Assert.Equal("Conveyor.module", FileSystem.GetRelativePath("", "Conveyor.module"));
                // "<texts/>" has the same length as "<Texts/>", so the mismatch has to be found by
                // content, not by size.
                File.WriteAllText(Path.Combine(installed, "lang", "de.xml"), "<texts/>");
                Assert.False(action.AllFilesAreEqual(sourceFiles, source, installed));
                File.Delete(Path.Combine(installed, "lang", "de.xml"));
                // A missing installed file makes the comparison false instead of throwing.
                Assert.False(action.AllFilesAreEqual(sourceFiles, source, installed));

                File.WriteAllText(Path.Combine(temp.Path, "check.txt"), "123456789");
                // "123456789" is the standard CRC-32 check input, and 0xCBF43926 is its standard
                // check value.
                Assert.Equal(0xCBF43926, action.GetFileChecksum(Path.Combine(temp.Path, "check.txt")));
            }
        }
    }
}
