/*
 * Turns a file path into a repository description chosen by its parsed file type, and picks the
 * first recognised file in a directory. The directory method runs every top-level file through the
 * per-file method and keeps the first non-null result. Files whose type parses as None yield null
 * and are skipped.
 */
namespace JaldeMex.SmartTemplate.Installation
{
    using System;
    using System.IO;
    using System.Linq;

    using JaldeMex.SmartTemplate.Installation.FileRepository;
    using JaldeMex.SmartTemplate.Installation.Module;
    using JaldeMex.SmartTemplate.Installation.Plugin;

    public static class DescriptionFactory
    {
        public static RepositoryFileDescription CreateDescriptionFactoryFromDirectory(string directoryName)
        {
            // Select is lazy, so files are parsed only until one gives a description. If no file
            // does, the result is null. Subdirectories are not searched.
            return Directory.GetFiles(directoryName, "*.*", SearchOption.TopDirectoryOnly).Select(fileName => CreateDescriptionFactoryFromFile(fileName)).Where(description => description != null).FirstOrDefault();
        }

        public static RepositoryFileDescription CreateDescriptionFactoryFromFile(string fileName)
        {
            var fileType = FileType.Parse(fileName);

            switch (fileType)
            {
                case FileTypes.None:
                    return null;
                case FileTypes.Module:
                    return new ModuleDescription(fileName);
                case FileTypes.Plugin:
                    return new PluginDescription(fileName);
                case FileTypes.Common:
                    return new PluginDescription(fileName);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
