/*
 * Builds the repository folder for an installed object as root, then an optional type folder
 * ("Modules", "Plugins" or "Common"), then the escaped vendor, title and version. The overloads
 * differ only in where the type comes from: none at all, a source file path, an enum value, or the
 * fields of export or uninstall arguments. An unsupported type throws InstallationException, so a
 * path is only returned for a known type.
 */
namespace JaldeMex.SmartTemplate.Installation
{
    using System;
    using System.IO;

    using JaldeMex.SmartTemplate.Installation.FileRepository;

    public static class FileSystemRepository
    {
        /// <summary>
        /// No type folder is inserted here; the three name parts go straight under the given
        /// parent.
        /// </summary>
        public static string GetInstallationDirectory(string parentDirectoryPath, string vendor, string title, string version)
        {
            return Path.Combine(parentDirectoryPath, FileSystem.EscapeString(vendor), FileSystem.EscapeString(title), FileSystem.EscapeString(version));
        }

        public static string GetInstallationDirectory(string sourcePath, string rootRepositoryLocationDirectoryPath, string vendor, string title, string version)
        {
            return Path.Combine(rootRepositoryLocationDirectoryPath, GetMiddlePath(sourcePath), FileSystem.EscapeString(vendor), FileSystem.EscapeString(title), FileSystem.EscapeString(version));
        }

        /// <summary>
        /// Export arguments supply their root as SourceLocationRootDirectory, so this path is where
        /// the object's files are read from for packing.
        /// </summary>
        internal static string GetInstallationDirectory(ExportArguments arguments)
        {
            return Path.Combine(arguments.SourceLocationRootDirectory, GetMiddlePath(arguments.FileType), FileSystem.EscapeString(arguments.Vendor), FileSystem.EscapeString(arguments.Title), FileSystem.EscapeString(arguments.Version));
        }

        public static string GetInstallationDirectory(UninstallArguments arguments)
        {
            return GetInstallationDirectory(arguments.FileType, arguments.LocationRootDirectory, arguments.Vendor, arguments.Title, arguments.Version);
        }

        public static string GetInstallationDirectory(FileTypes fileType, string rootRepositoryLocationDirectoryPath, string vendor, string title, string version)
        {
            return Path.Combine(rootRepositoryLocationDirectoryPath, GetMiddlePath(fileType), FileSystem.EscapeString(vendor), FileSystem.EscapeString(title), FileSystem.EscapeString(version));
        }

        /// <summary>
        /// Parses the type from the path and rejects None here, so the error message names the
        /// offending file instead of only the type.
        /// </summary>
        private static string GetMiddlePath(string sourcePath)
        {
            if (sourcePath == null)
            {
                throw new ArgumentNullException("sourcePath");
            }

            var fileType = FileType.Parse(sourcePath);

            if (fileType == FileTypes.None)
            {
                throw new InstallationException(string.Format("'{0}' has not supported filetype '{1}'", sourcePath, fileType));
            }

            return GetMiddlePath(fileType);
        }

        /// <summary>
        /// Example: Module gives "Modules", so root R, vendor V, title T and version 1 combine to
        /// R, Modules, V, T, 1 joined with the platform separator, if escaping leaves those parts
        /// unchanged. Any other value, None included, throws.
        /// </summary>
        private static string GetMiddlePath(FileTypes fileType)
        {
            if (fileType == FileTypes.Module)
            {
                return "Modules";
            }

            if (fileType == FileTypes.Plugin)
            {
                return "Plugins";
            }

            if (fileType == FileTypes.Common)
            {
                return "Common";
            }

            throw new InstallationException(string.Format("Not supported filetype '{0}'", fileType));
        }
    }
}
