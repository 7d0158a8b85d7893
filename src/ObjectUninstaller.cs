/*
 * Deletes one installed object's repository folder and then tidies its parent folders. The folder
 * is found from the uninstall arguments. Deletion goes through FileSystem.TryDeleteDirectory with
 * 10, 250 and true; a false result becomes an InstallationException naming the folder. Only after
 * a successful delete are the parents passed to TryRemoveParentFoldersIfEmpty with 2.
 */
namespace JaldeMex.SmartTemplate.Installation
{
    using System;

    using JaldeMex.SmartTemplate.Installation.FileRepository;

    internal class ObjectUninstaller : System.Windows.Forms.ICommandExecutor
    {
        private readonly UninstallArguments arguments;

        public ObjectUninstaller(UninstallArguments arguments)
        {
            this.arguments = arguments ?? throw new ArgumentNullException("arguments");
        }

        public void Execute()
        {
            var destinationDirectory = FileSystemRepository.GetInstallationDirectory(arguments);

            if (!FileSystem.TryDeleteDirectory(destinationDirectory, 10, 250, true))
            {
                throw new InstallationException(string.Format("Could not remove plugin from '{0}'", destinationDirectory));
            }

            FileSystem.TryRemoveParentFoldersIfEmpty(destinationDirectory, 2);
        }
    }
}
