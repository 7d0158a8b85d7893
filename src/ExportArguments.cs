/*
 * Immutable bundle of what an export needs to find one installed object: the file type and root
 * directory pick the repository folder, and vendor, title and version pick the subfolder under it.
 * Every string is required and a null throws ArgumentNullException, while the enum file type is
 * taken as given.
 */
namespace JaldeMex.SmartTemplate.Installation
{
    using System;

    using JaldeMex.SmartTemplate.Installation.FileRepository;

    public class ExportArguments
    {
        public ExportArguments(FileTypes fileType, string sourceLocationRootDirectory, string name, string vendor, string title, string version)
        {
            this.FileType = fileType;
            this.Name = name ?? throw new ArgumentNullException("name");
            this.SourceLocationRootDirectory = sourceLocationRootDirectory ?? throw new ArgumentNullException("sourceLocationRootDirectory");
            this.Vendor = vendor ?? throw new ArgumentNullException("vendor");
            this.Title = title ?? throw new ArgumentNullException("title");
            this.Version = version ?? throw new ArgumentNullException("version");
        }

        public FileTypes FileType { get; }

        public string Name { get; }

        public string SourceLocationRootDirectory { get; }

        public string Vendor { get; }

        public string Title { get; }

        public string Version { get; }
    }
}
