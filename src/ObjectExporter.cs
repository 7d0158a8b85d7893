/*
 * Exports installed objects as one outer zip of inner zips. For each argument, the object's
 * repository folder is packed into its own zip inside a temporary directory, at a path given by
 * the archive item's ItemId. Then every file of that temporary tree is packed into the destination
 * file, with names relative to the temporary root. The arguments are enumerated once, and any
 * failing argument stops the export before the outer zip is written.
 */
namespace JaldeMex.SmartTemplate.Installation
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using _3S.CoDeSys.Utilities;

    using JaldeMex.SmartTemplate.Installation.FileRepository;

    internal class ObjectExporter : System.Windows.Forms.ICommandExecutor
    {
        private readonly string destinationFilename;
        private readonly IEnumerable<ExportArguments> arguments;

        public ObjectExporter(string destinationFilename, IEnumerable<ExportArguments> arguments)
        {
            this.destinationFilename = destinationFilename ?? throw new ArgumentNullException("destinationFilename");
            this.arguments = arguments ?? throw new ArgumentNullException("arguments");
        }

        public void Execute()
        {
            using (var tempDirectory = new TemporaryDirectory())
            {
                foreach (var argument in arguments)
                {
                    ExportObject(tempDirectory.Path, argument);
                }

                var rootDirectory = tempDirectory.Path;
                // Runs after every object has been written, so the listing picks up all inner
                // zips.
                var sourceFilenames = Directory.GetFiles(rootDirectory, "*.*", SearchOption.AllDirectories);
                var destinationFilenames = sourceFilenames.Select(f => FileSystem.GetRelativePath(rootDirectory, f)).ToArray();

                AuthFile.PackIntoZip(destinationFilename, sourceFilenames, destinationFilenames);
            }
        }

        private void ExportObject(string tempDirectoryPath, ExportArguments argument)
        {
            if (tempDirectoryPath == null)
            {
                throw new ArgumentNullException("tempDirectoryPath");
            }

            if (argument == null)
            {
                throw new ArgumentNullException("argument");
            }

            var rootDirectory = FileSystemRepository.GetInstallationDirectory(argument);
            // Every file below the object's folder is included, named relative to that folder.
            var sourceFilenames = Directory.GetFiles(rootDirectory, "*.*", SearchOption.AllDirectories);
            var destinationFilenames = sourceFilenames.Select(f => FileSystem.GetRelativePath(rootDirectory, f)).ToArray();
            var archiveItem = new ArchiveItem(ArchiveItem.ConvertToArchiveItemType(argument.FileType), argument.Name, argument.Vendor, argument.Title, argument.Version);
            // Turning ItemId's slashes into backslashes makes each segment a nested folder under
            // the temporary directory; its parent folder is created before packing.
            var destinationPath = Path.Combine(tempDirectoryPath, archiveItem.ItemId.Replace("/", "\\"));

            FileSystem.CreateDirectoryIfNotExisting(Path.GetDirectoryName(destinationPath));

            AuthFile.PackIntoZip(destinationPath, sourceFilenames, destinationFilenames);
        }
    }
}
