/*
 * Public entry points that each build one worker object, run its Execute and, for installs, return
 * what it produced. Listing and installing both go through ObjectInstaller; listing only differs
 * in the callback it passes.
 */
namespace JaldeMex.SmartTemplate.Installation
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using JaldeMex.SmartTemplate.Installation.FileRepository;
    using JaldeMex.SmartTemplate.Installation.Module;
    using JaldeMex.SmartTemplate.Installation.Plugin;

    public static class InstallationFascade
    {
        public static IReadOnlyList<RepositoryFileDescription> GetInstallableObjects(string sourceFilename)
        {
            var result = new List<RepositoryFileDescription>();

            using (var tempDirectory = new TemporaryDirectory())
            {
                // The callback records each description and returns false, so InstallObject stops
                // before copying anything; the temporary directory serves only as a throwaway
                // destination root.
                var objectInstaller = new ObjectInstaller(sourceFilename, tempDirectory.Path, description => { result.Add(description); return false; }, null);
                objectInstaller.Execute();
            }

            return result;
        }

        public static IEnumerable<RepositoryFileDescription> InstallObjects(string sourceFilename, string destinationLocationRootDirectory, Func<RepositoryFileDescription, bool> beforeInstall = null, Func<InstallReporter, bool> afterInstalled = null)
        {
            var installer = new ObjectInstaller(sourceFilename, destinationLocationRootDirectory, beforeInstall, afterInstalled);
            installer.Execute();
            // Results is set by Execute. For a single-file source it holds one entry, which is
            // null when that install failed or was declined.
            return installer.Results;
        }

        public static void UninstallObject(UninstallArguments arguments)
        {
            var uninstaller = new ObjectUninstaller(arguments);
            uninstaller.Execute();
        }

        public static void ExportObjects(string destinationFilename, IEnumerable<ExportArguments> arguments)
        {
            var exporter = new ObjectExporter(destinationFilename, arguments);
            exporter.Execute();
        }
    }
}
