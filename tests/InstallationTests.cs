/*
 * These tests run InstallationFascade end to end. WritePackage builds one archive with a module, a
 * plugin and a common assembly plus their referenced files. Each test then installs, lists,
 * uninstalls or exports into folders under a TemporaryDirectory and checks the result on disk. The
 * repository layout they expect is Modules, Plugins or Common, then vendor, title and version,
 * with referenced files kept at their relative paths. The callbacks passed to InstallObjects are a
 * filter asked before each object and a reporter called after each one. A true result from the
 * reporter stops the run.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using JaldeMex.SmartTemplate.Installation.FileRepository;
using Xunit;

namespace JaldeMex.SmartTemplate.Installation.Tests
{
    public class InstallationTests
    {
        // Conveyor.module (with docs/manual.txt, lang/de.xml), Motor.plugin (with Motor.Helper.dll) and Tools.common, zipped in that order
        private static string WritePackage(string directory)
        {
            // Every file of the package goes under a "package" subfolder, so the archive written
            // next to it is not among the files it packs.
            var source = Directory.CreateDirectory(Path.Combine(directory, "package")).FullName;
            Directory.CreateDirectory(Path.Combine(source, "docs"));
            File.WriteAllText(Path.Combine(source, "docs", "manual.txt"), "manual");
            File.WriteAllText(Path.Combine(source, "Motor.Helper.dll"), "helper");
            // WriteModule also writes lang/de.xml into source, which the archive lists below.
            Package.WriteModule(source, "Conveyor", moduleInfo: "<AdditionalFiles><File>docs/manual.txt</File></AdditionalFiles>");
            // The helper dll is named as ReferencedFiles:File metadata, so it has to be installed
            // next to the plugin.
            Package.WritePlugin(source, "Motor.plugin", "Motor.Helper.dll");
            // Tools.common carries the same plugin metadata as Motor.plugin; only its extension
            // sets it apart, and it is installed under Common.
            Package.WritePlugin(source, "Tools.common");
            // "docs/" ends in '/', so Package.Zip stores it as an empty folder entry; the objects
            // come out in the order Conveyor, Motor, Tools.
            return Package.Zip(Path.Combine(directory, "package.zip"), source, "Conveyor.module", "docs/", "docs/manual.txt", "lang/de.xml", "Motor.plugin", "Motor.Helper.dll", "Tools.common");
        }

        [Fact]
        public void InstallPutsEachObjectWithItsFilesIntoTheRepository()
        {
            using (var temp = new TemporaryDirectory())
            {
                var repository = Path.Combine(temp.Path, "repository");
                var reports = new List<InstallReporter>();

                // A null filter installs every object. The reporter records each report and
                // returns false, so installation never stops early.
                var installed = InstallationFascade.InstallObjects(WritePackage(temp.Path), repository, null, r => { reports.Add(r); return false; }).ToList();

                // The installed descriptions come back in the order of the archive entries.
                Assert.Equal(new[] { "Module", "Plugin", "Common" }, installed.Select(d => d.FileType.ToString()));
                Assert.All(reports, r => Assert.Null(r.Exception));
                // One report per installed object, three here, and none of them carries an
                // exception.
                Assert.Equal(3, reports.Count);
                // Referenced files keep their path relative to the described file, so
                // docs/manual.txt lands under the module's version folder.
                foreach (var file in new[] { "Modules/Acme/Conveyor/1.0.0/Conveyor.module", "Modules/Acme/Conveyor/1.0.0/docs/manual.txt", "Modules/Acme/Conveyor/1.0.0/lang/de.xml",
                                             "Plugins/Acme/Motor/3.1.0.0/Motor.plugin", "Plugins/Acme/Motor/3.1.0.0/Motor.Helper.dll", "Common/Acme/Tools/3.1.0.0/Tools.common" })
                {
                    Assert.True(File.Exists(Path.Combine(repository, file)), file);
                }
            }
        }

        [Fact]
        public void InstallableObjectsOfSingleFileAndNestedArchive()
        {
            using (var temp = new TemporaryDirectory())
            {
                WritePackage(temp.Path);
                // outer.zip holds only package.zip, so listing it has to look inside the inner
                // archive.
                var nested = Package.Zip(Path.Combine(temp.Path, "outer.zip"), temp.Path, "package.zip");

                Assert.Equal(new[] { "Conveyor", "Motor", "Tools" }, InstallationFascade.GetInstallableObjects(nested).Select(d => d.Identification.Title));
                // A single described file, not inside an archive, is listed on its own.
                Assert.Equal("Conveyor", Assert.Single(InstallationFascade.GetInstallableObjects(Path.Combine(temp.Path, "package", "Conveyor.module"))).Identification.Title);
                // Listing must not install anything; no Modules folder appears next to the listed
                // module.
                Assert.False(Directory.Exists(Path.Combine(temp.Path, "package", "Modules")));
            }
        }

        [Fact]
        public void BeforeInstallSkipsAndAfterInstalledStops()
        {
            using (var temp = new TemporaryDirectory())
            {
                var package = WritePackage(temp.Path);
                var skipping = Path.Combine(temp.Path, "skipping");
                var stopping = Path.Combine(temp.Path, "stopping");
                var reports = new List<InstallReporter>();

                // The filter returns false for the plugin, so Motor is skipped. The reporter is
                // then not called for it, which is why only Conveyor and Tools appear in the
                // reports.
                InstallationFascade.InstallObjects(package, skipping, d => d.FileType != FileTypes.Plugin, r => { reports.Add(r); return false; });
                // The reporter returns true after the first object, so installation stops after
                // the module.
                InstallationFascade.InstallObjects(package, stopping, null, r => true);

                // The results of these calls are never enumerated, yet the folders are expected to
                // exist, so installation must take place during the calls.
                Assert.Equal(new[] { "Common", "Modules" }, Directory.GetDirectories(skipping).Select(Path.GetFileName).OrderBy(n => n));
                Assert.Equal(new[] { "Conveyor", "Tools" }, reports.Select(r => r.Description?.Identification.Title));
                Assert.Equal(new[] { "Modules" }, Directory.GetDirectories(stopping).Select(Path.GetFileName));
            }
        }

        [Fact]
        public void InstallRefusesUnsupportedFilesAndArchiveEntriesOutsideTheTarget()
        {
            using (var temp = new TemporaryDirectory())
            {
                var source = Directory.CreateDirectory(Path.Combine(temp.Path, "source")).FullName;
                File.WriteAllText(Path.Combine(temp.Path, "evil.txt"), "evil");
                // The entry name is stored as "../evil.txt" and its bytes come from temp/evil.txt.
                // Extracting it would write one folder above the target.
                var archive = Package.Zip(Path.Combine(temp.Path, "evil.zip"), source, "../evil.txt");

                // A plain text file has no supported type, so installing it throws instead of
                // returning nothing.
                Assert.Throws<InstallationException>(() => InstallationFascade.InstallObjects(Path.Combine(temp.Path, "evil.txt"), temp.Path));
                // The escaping entry must be refused with an exception rather than written outside
                // source.
                Assert.Throws<InstallationException>(() => InstallationFascade.InstallObjects(archive, source));
            }
        }

        [Theory]
        [InlineData("missing.txt")]
        [InlineData("../outside.txt")]
        public void InstallReportsReferencedFileMissingOrOutsideThePackage(string referencedFile)
        {
            using (var temp = new TemporaryDirectory())
            {
                var source = Directory.CreateDirectory(Path.Combine(temp.Path, "source")).FullName;
                File.WriteAllText(Path.Combine(temp.Path, "outside.txt"), "outside");
                // "missing.txt" does not exist in source, and "../outside.txt" exists but lies one
                // folder above the package.
                var module = Package.WriteModule(source, "Conveyor", moduleInfo: $"<AdditionalFiles><File>{referencedFile}</File></AdditionalFiles>");
                InstallReporter report = null;

                // A bad referenced file does not throw here; the failure is handed to the
                // reporter.
                var installed = InstallationFascade.InstallObjects(module, Path.Combine(temp.Path, "repository"), null, r => { report = r; return false; });

                Assert.IsType<InstallationException>(report.Exception);
                // The failed object still yields one result, and that result is null.
                Assert.Null(Assert.Single(installed));
            }
        }

        [Fact]
        public void UninstallRemovesOneVersionThenEmptyParentFolders()
        {
            using (var temp = new TemporaryDirectory())
            {
                var repository = Path.Combine(temp.Path, "repository");
                foreach (var version in new[] { "1.0.0", "2.0.0" })
                {
                    // Each version is written into its own folder, and both are installed into the
                    // same repository under Modules/Acme/Conveyor.
                    InstallationFascade.InstallObjects(Package.WriteModule(Directory.CreateDirectory(Path.Combine(temp.Path, version)).FullName, "Conveyor", version), repository);
                }

                InstallationFascade.UninstallObject(new UninstallArguments(FileTypes.Module, repository, "Acme", "Conveyor", "1.0.0"));
                // Removing one version leaves its sibling version folder in place.
                Assert.Equal(new[] { "2.0.0" }, Directory.GetDirectories(Path.Combine(repository, "Modules", "Acme", "Conveyor")).Select(Path.GetFileName));

                InstallationFascade.UninstallObject(new UninstallArguments(FileTypes.Module, repository, "Acme", "Conveyor", "2.0.0"));
                // Removing the last version also removes the emptied Conveyor and Acme folders;
                // the Modules folder itself stays, now empty.
                Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(repository, "Modules")));
            }
        }

        [Fact]
        public void ExportedArchiveInstallsAgainFileForFile()
        {
            using (var temp = new TemporaryDirectory())
            {
                var repository = Path.Combine(temp.Path, "repository");
                var copy = Path.Combine(temp.Path, "copy");
                var export = Path.Combine(temp.Path, "export.seco");
                var installed = InstallationFascade.InstallObjects(WritePackage(temp.Path), repository).ToList();

                // Only the first two installed objects, the module and the plugin, are exported.
                // The file name is passed without its extension.
                InstallationFascade.ExportObjects(export, installed.Take(2).Select(d => new ExportArguments(d.FileType, repository, Path.GetFileNameWithoutExtension(d.FileName), d.Identification.Vendor, d.Identification.Title, d.Identification.Version)));
                InstallationFascade.InstallObjects(export, copy);

                using (var archive = ZipFile.OpenRead(export))
                {
                    // Export entries are Type/Vendor/Title/Version/FileName.zip, with the singular
                    // type name, unlike the repository's Modules and Plugins folders.
                    Assert.Equal(new[] { "Module/Acme/Conveyor/1.0.0/Conveyor.zip", "Plugin/Acme/Motor/3.1.0.0/Motor.zip" }, archive.Entries.Select(e => e.FullName).OrderBy(n => n));
                }
                // Common is left out because Tools.common was not exported.
                var exported = Directory.GetFiles(Path.Combine(repository, "Modules"), "*", SearchOption.AllDirectories).Concat(Directory.GetFiles(Path.Combine(repository, "Plugins"), "*", SearchOption.AllDirectories)).ToList();
                Assert.Equal(exported.Count, Directory.GetFiles(copy, "*", SearchOption.AllDirectories).Length);
                // Each repository file is compared with the file at the same path relative to
                // copy, reading 1024 bytes at a time.
                Assert.True(new BufferedFileAction(new byte[1024]).AllFilesAreEqual(exported, repository, copy));
            }
        }
    }
}
