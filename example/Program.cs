/*
 * Lists the installable objects in a package given as the first argument and installs them into
 * the repository folder given as the second. It then exports what was installed into one archive
 * in that folder and uninstalls each installed object again. The installed descriptions are
 * collected once into a list, which drives both the export and the uninstall loop, so the export
 * runs while the objects are still in the repository.
 */
namespace JaldeMex.SmartTemplate.Installation.Example
{
    using System;
    using System.IO;
    using System.Linq;

    using JaldeMex.SmartTemplate.Installation.FileRepository;

    // Usage: Example.exe <package (.module, .plugin, .common, .zip or .seco)> <repository folder>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // With fewer than two arguments this indexing throws IndexOutOfRangeException.
            var packageFilename = args[0];
            var repositoryDirectory = args[1];

            foreach (var description in InstallationFascade.GetInstallableObjects(packageFilename))
            {
                Console.WriteLine(new FileObjectIdentification(description.FileType, description.Identification.Vendor, description.Identification.Title, description.Identification.Version));
            }

            // The callback writes one line per report, whether installed or failed, and answers
            // false in every case; ToList runs the installation once and the filter drops null
            // results.
            var installed = InstallationFascade.InstallObjects(packageFilename, repositoryDirectory, null, report =>
            {
                Console.WriteLine(report.Exception == null
                    ? $"installed: {report.Description.Info.Name} into {Path.GetDirectoryName(report.Description.FileName)}"
                    : $"not installed: {report.SourceFilename}: {report.Exception.Message}");
                return false;
            }).Where(description => description != null).ToList();

            var exportFilename = Path.Combine(repositoryDirectory, "export.seco");
            InstallationFascade.ExportObjects(exportFilename, installed.Select(d => new ExportArguments(d.FileType, repositoryDirectory, Path.GetFileNameWithoutExtension(d.FileName), d.Identification.Vendor, d.Identification.Title, d.Identification.Version)));
            Console.WriteLine($"exported: {exportFilename}");

            foreach (var d in installed)
            {
                InstallationFascade.UninstallObject(new UninstallArguments(d.FileType, repositoryDirectory, d.Identification.Vendor, d.Identification.Title, d.Identification.Version));
                Console.WriteLine($"uninstalled: {d.Identification.Title}, {d.Identification.Version}");
            }
        }
    }
}
