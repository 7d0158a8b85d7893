/*
 * Installs objects from a single module or plugin file, or from a zip or .seco archive whose
 * entries may themselves be zips. Execute dispatches by extension. Archives are extracted to a
 * temporary directory, and each extracted file is either recursed into or installed. Installing
 * copies the file and its referenced files into the repository folder for its type, vendor, title
 * and version. beforeInstall can skip an object, and afterInstalled gets a report per attempt;
 * returning true stops the remaining entries of the archive being walked.
 */
namespace JaldeMex.SmartTemplate.Installation
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using _3S.CoDeSys.Utilities;

    using JaldeMex.SmartTemplate.Installation.FileRepository;
    using JaldeMex.SmartTemplate.Installation.Module;
    using JaldeMex.SmartTemplate.Installation.Plugin;

    internal class ObjectInstaller : System.Windows.Forms.ICommandExecutor
    {
        private readonly Func<RepositoryFileDescription, bool> beforeInstall;
        private readonly Func<InstallReporter, bool> afterInstalled;
        private readonly string destinationLocationRootDirectory;
        private readonly string sourceFilename;
        /// <summary>
        /// Handed to BufferedFileAction for each archive this instance extracts.
        /// </summary>
        private readonly byte[] buffer = new byte[65536]; // 64KB

        public ObjectInstaller(string sourceFilename, string installationLocationRootDirectory, Func<RepositoryFileDescription, bool> beforeInstall, Func<InstallReporter, bool> afterInstalled)
        {
            this.beforeInstall = beforeInstall;
            this.afterInstalled = afterInstalled;
            this.destinationLocationRootDirectory = installationLocationRootDirectory ?? throw new ArgumentNullException("installationLocationRootDirectory");
            this.sourceFilename = sourceFilename ?? throw new ArgumentNullException("sourceFilename");
        }

        /// <summary>
        /// Null until Execute runs; afterwards a list. For a single-file source it has one entry,
        /// which is null when the install failed or was declined.
        /// </summary>
        public IEnumerable<RepositoryFileDescription> Results { get; private set; }

        public void Execute()
        {
            // Extensions are compared case-insensitively, so ".ZIP" and ".Seco" count as archives;
            // any other file must parse to a known type.
            var extension = Path.GetExtension(sourceFilename);

            if (extension == null)
            {
                throw new InstallationException(string.Format("Missing file extension on '{0}'.", sourceFilename));
            }

            if (extension.Equals(".seco", StringComparison.OrdinalIgnoreCase))
            {
                Results = this.InstallSecoObjects(sourceFilename, destinationLocationRootDirectory).ToList();
            }
            else if (extension.Equals(".zip", StringComparison.OrdinalIgnoreCase))
            {
                Results = InstallZipObjects(sourceFilename, destinationLocationRootDirectory).ToList();
            }
            else if (FileType.Parse(sourceFilename) != FileTypes.None)
            {
                // With a single file there is nothing left to cancel, so the flag is discarded.
                var result = TryInstallObjectOrNull(sourceFilename, this.destinationLocationRootDirectory, out _);
                Results = new List<RepositoryFileDescription>() { result };
            }
            else
            {
                throw new InstallationException(string.Format("Not supported file type on '{0}'.", sourceFilename));
            }
        }

        /// <summary>
        /// .seco files are handled exactly like zip archives.
        /// </summary>
        private IEnumerable<RepositoryFileDescription> InstallSecoObjects(string sourceFilename, string destinationLocationRootDirectory)
        {
            return InstallZipObjects(sourceFilename, destinationLocationRootDirectory);
        }

        private ICollection<RepositoryFileDescription> InstallZipObjects(string sourceFilename, string destinationLocationRootDirectory)
        {
            var results = new List<RepositoryFileDescription>();

            using (var tempDirectory = new TemporaryDirectory())
            {
                var bufferedFile = new BufferedFileAction(buffer);
                // A true cancel breaks the loop, so later entries of this archive are not
                // installed; the temporary directory is disposed either way.
                foreach (var extractedFile in bufferedFile.ExtractAllFiles(sourceFilename, tempDirectory.Path))
                {
                    bool cancel;

                    results.AddRange(InstallExtractedFile(destinationLocationRootDirectory, extractedFile, out cancel));
                    if (cancel)
                    {
                        break;
                    }
                }
            }

            return results;
        }

        private ICollection<RepositoryFileDescription> InstallExtractedFile(string destinationLocationRootDirectory, string extractedFile, out bool cancel)
        {
            if (extractedFile == null)
            {
                throw new ArgumentNullException("extractedFile");
            }

            cancel = false;
            var results = new List<RepositoryFileDescription>();

            // Nested zips are installed recursively into the same root with their own temporary
            // directory. cancel stays false in this branch, so a cancel inside a nested archive
            // ends only that nested walk.
            if (extractedFile.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                results.AddRange(InstallZipObjects(extractedFile, destinationLocationRootDirectory));
            }
            else if (FileType.Parse(extractedFile) != FileTypes.None)
            {
                var result = TryInstallObjectOrNull(extractedFile, destinationLocationRootDirectory, out cancel);

                if (result != null)
                {
                    results.Add(result);
                }
            }

            // Entries that are neither zips nor a known type add nothing.
            return results;
        }

        /// <summary>
        /// Exceptions from InstallObject are not passed on. They are printed to the console and
        /// reported with a null description, and null is returned. A declined install also returns
        /// null without calling afterInstalled, so cancel stays false.
        /// </summary>
        private RepositoryFileDescription TryInstallObjectOrNull(string sourceFilename, string destinationLocationRootDirectory, out bool cancel)
        {
            try
            {
                var description = InstallObject(sourceFilename, destinationLocationRootDirectory);

                cancel = description != null && this.afterInstalled != null && afterInstalled(new InstallReporter(sourceFilename, description));
                return description;
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.ToString());

                cancel = this.afterInstalled != null && afterInstalled(new InstallReporter(sourceFilename, null, exception));
            }

            return null;
        }

        private RepositoryFileDescription InstallObject(string sourceFilename, string destinationLocationRootDirectory)
        {
            string identityFilename = Path.GetFileName(sourceFilename);
            string sourceDirectory = Path.GetDirectoryName(sourceFilename);
            // The source description's FileType and Identification pick the target folder.
            // Example: a module with vendor V, title T and version 2 under root R lands in R,
            // Modules, V, T, 2, with the names escaped.
            var description = DescriptionFactory.CreateDescriptionFactoryFromFile(sourceFilename);

            // value check
            if (identityFilename == null || sourceDirectory == null || description == null)
            {
                throw new InstallationException(string.Format("Source file '{0}' is no valid Smart Template module or plugin.", sourceFilename));
            }

            // beforeInstall notification
            if (this.beforeInstall != null && !this.beforeInstall(description))
            {
                return null;
            }

            // value check
            if (destinationLocationRootDirectory == null)
            {
                throw new ArgumentNullException("destinationLocationRootDirectory");
            }

            // copy files
            var destinationDirectory = FileSystemRepository.GetInstallationDirectory(description.FileType, destinationLocationRootDirectory, description.Identification.Vendor, description.Identification.Title, description.Identification.Version);

            // Referenced names resolve against the source file's directory, and the source file is
            // appended so it is copied too. Each file must exist and lie under the source
            // directory, and its target must lie under the destination folder, or
            // InstallationException is thrown. Existing files are overwritten, and files copied
            // before a failure stay in place.
            var filenames = description.ReferencedFiles.Select(f => Path.Combine(sourceDirectory, f)).ToList();

            filenames.Add(sourceFilename);

            foreach (var filename in filenames)
            {
                if (!IsInsideDirectory(sourceDirectory, filename))
                {
                    throw new InstallationException(string.Format("Referenced file '{0}' lies outside of '{1}'.", filename, sourceDirectory));
                }

                if (!File.Exists(filename))
                {
                    throw new InstallationException(string.Format("Missing referenced file '{0}'.", filename));
                }

                var relativeFilename = FileSystem.GetRelativePath(sourceDirectory, filename);
                var destination = Path.Combine(destinationDirectory, relativeFilename);

                if (!IsInsideDirectory(destinationDirectory, destination))
                {
                    throw new InstallationException(string.Format("Destination file '{0}' lies outside of '{1}'.", destination, destinationDirectory));
                }

                FileSystem.CreateDirectoryIfNotExisting(Path.GetDirectoryName(destination));
                File.Copy(filename, destination, true);
            }

            // return result
            var destinationFilename = Path.Combine(destinationDirectory, identityFilename);

            // The result is rebuilt from the copied file so it describes the installed location;
            // only module and plugin descriptions are accepted.
            if (description is ModuleDescription)
            {
                return new ModuleDescription(destinationFilename);
            }

            if (description is PluginDescription)
            {
                return new PluginDescription(destinationFilename);
            }

            throw new InstallationException(string.Format("Destination file '{0}' is no valid Smart Template module or plugin.", destinationFilename));
        }

        /// <summary>
        /// Compares full paths case-insensitively against the directory plus a trailing separator,
        /// so a sibling such as "C:\a\bc" is not inside "C:\a\b". An empty directory means the
        /// current one. Example: "C:\src\..\x.dll" resolves to "C:\x.dll", which does not start
        /// with "C:\src\", so the result is false.
        /// </summary>
        private static bool IsInsideDirectory(string directory, string path)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
