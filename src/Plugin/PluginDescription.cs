/*
 * Builds a repository description from a plugin assembly file using PluginAssemblyReader. The
 * plugin is rejected with InstallationException unless Vendor, Title, Version and InfoName are
 * non-blank after the reader's attribute fallbacks. Categories are parsed eagerly with ToArray, so
 * a malformed category fails construction.
 */
using System;
using System.Linq;
using JaldeMex.SmartTemplate.Installation.FileRepository;

namespace JaldeMex.SmartTemplate.Installation.Plugin
{
    [Serializable]
    public class PluginDescription : RepositoryFileDescription
    {
        public PluginDescription(string filename) : base(filename)
        {
            var pluginAssemblyReader = new PluginAssemblyReader(filename);

            if (string.IsNullOrWhiteSpace(pluginAssemblyReader.Vendor)
                || string.IsNullOrWhiteSpace(pluginAssemblyReader.Title)
                || string.IsNullOrWhiteSpace(pluginAssemblyReader.Version)
                || string.IsNullOrWhiteSpace(pluginAssemblyReader.InfoName))
            {
                throw new InstallationException("Invalid Smart Template plugin.");
            }

            Identification = new RepositoryFileIdentification(pluginAssemblyReader.Vendor, pluginAssemblyReader.Title, pluginAssemblyReader.Version);
            Info = new RepositoryFileInfo {
                                              Name = pluginAssemblyReader.InfoName,
                                              Description = pluginAssemblyReader.InfoDescription,
                                              Vendor = pluginAssemblyReader.Vendor,
                                              Categories = pluginAssemblyReader.InfoCategories.Select(o => CreateCategory(o)).ToArray()
                                          };
            ReferencedFiles = pluginAssemblyReader.ReferencedFiles;
        }

        /// <summary>
        /// Expects exactly one comma, so '&lt;guid&gt;,Name' splits into a Guid and a name. A name
        /// that itself contains a comma is rejected, and a first part that is not a Guid makes the
        /// Guid constructor throw.
        /// </summary>
        private InfoCategory CreateCategory(string combinedCategoryString)
        {
            if (combinedCategoryString == null) {
                throw new ArgumentNullException(nameof(combinedCategoryString));
            }

            var split = combinedCategoryString.Split(',');
            if (split.Length != 2) {
                throw new InstallationException($"Invalid category '{combinedCategoryString}'");
            }
            return new InfoCategory(new Guid(split[0]), split[1]);
        }
    }
}
