/*
 * Immutable identification of one installed object to uninstall: file type and root directory pick
 * the repository folder, and vendor, title and version pick the subfolder. Every string is
 * required and a null throws ArgumentNullException. The enum is not checked here, so an
 * unsupported type only fails later, when the path is built.
 */
namespace JaldeMex.SmartTemplate.Installation
{
    using System;

    using JaldeMex.SmartTemplate.Installation.FileRepository;

    public class UninstallArguments
    {
        public UninstallArguments(FileTypes fileType, string locationRootDirectory, string vendor, string title, string version)
        {
            this.FileType = fileType;
            this.LocationRootDirectory = locationRootDirectory ?? throw new ArgumentNullException("locationRootDirectory");
            this.Vendor = vendor ?? throw new ArgumentNullException("vendor");
            this.Title = title ?? throw new ArgumentNullException("title");
            this.Version = version ?? throw new ArgumentNullException("version");
        }

        public FileTypes FileType { get; }

        public string LocationRootDirectory { get; }

        public string Vendor { get; }

        public string Title { get; }

        public string Version { get; }
    }
}
