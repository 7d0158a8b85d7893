/*
 * Reads a module description XML file into the identification, info and referenced-file list of
 * its base description. The constructor loads the document and qualifies every element lookup with
 * the root's default namespace. It requires non-blank Vendor, Title and Version under
 * ModuleDescription/Module/ModuleIdentification, and throws InstallationException otherwise.
 * CreateCategory turns each ModuleInfo Category element into an InfoCategory. GetFileReferences
 * gathers the file paths named in the description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using JaldeMex.SmartTemplate.Installation.FileRepository;

namespace JaldeMex.SmartTemplate.Installation.Module
{
    public class ModuleDescription : RepositoryFileDescription
    {
        public ModuleDescription(string filename) : base(filename)
        {
            if (filename == null) {
                throw new ArgumentNullException(nameof(filename));
            }

            var xDoc = XDocument.Load(filename);

            // Qualifying every lookup with this namespace lets a file whose root declares a
            // default namespace still match the element names below.
            var ns = xDoc.Root?.GetDefaultNamespace();
            var moduleIdentification = xDoc.Element(ns + "ModuleDescription")?.Element(ns + "Module")?.Element(ns + "ModuleIdentification");

            var identificationVendor  = moduleIdentification?.Element(ns + "Vendor")?.Value;
            var identificationTitle   = moduleIdentification?.Element(ns + "Title")?.Value;
            var identificationVersion = moduleIdentification?.Element(ns + "Version")?.Value;

            var moduleInfo = xDoc.Element(ns + "ModuleDescription")?.Element(ns + "Module")?.Element(ns + "ModuleInfo");
            // This is deferred LINQ. CreateCategory, and any exception it throws, runs each time
            // Categories is enumerated rather than in this constructor, so a malformed category
            // still passes construction.
            var infoCategories = xDoc.Element(ns + "ModuleDescription")?.Element(ns + "Module")?.Element(ns + "ModuleInfo")?.Elements(ns + "Category").Select(o => CreateCategory(ns, o));

            // Only these three identification values are required; the Info fields may be missing
            // and are then null.
            if (string.IsNullOrWhiteSpace(identificationVendor) || string.IsNullOrWhiteSpace(identificationTitle) || string.IsNullOrWhiteSpace(identificationVersion))
            {
                throw new InstallationException("Invalid module description file.");
            }

            Identification = new RepositoryFileIdentification(identificationVendor, identificationTitle, identificationVersion);

            Info = new RepositoryFileInfo {
                                              Name = moduleInfo?.Element(ns + "Name")?.Value,
                                              Description = moduleInfo?.Element(ns + "Description")?.Value,
                                              Categories = infoCategories
                                          };

            ReferencedFiles = GetFileReferences(xDoc, ns);
        }

        /// <summary>
        /// Needs a Name child and an 'id' attribute. The id must parse as a Guid, otherwise the
        /// Guid constructor throws a FormatException.
        /// </summary>
        private InfoCategory CreateCategory(XNamespace ns, XElement o)
        {
            if (ns == null) {
                throw new ArgumentNullException(nameof(ns));
            }
            if (o == null) {
                throw new ArgumentNullException(nameof(o));
            }

            var name = o.Element(ns + "Name")?.Value;
            var id = o.Attribute("id")?.Value;

            if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(id)) {
                throw new InstallationException("Invalid category in module description file.");
            }
            return new InfoCategory(new Guid(id), name);
        }

        /// <summary>
        /// Collects, in this order: the LocalFile of every File of every Language, the Icon of the
        /// first Category only, the ModuleInfo Image, SmallIcon and LargeIcon, and every
        /// AdditionalFiles File. Exact duplicates are then removed, and missing elements contribute
        /// nothing.
        /// </summary>
        private static string[] GetFileReferences(XDocument xDoc, XNamespace ns)
        {
            var files = new List<string>();
            // The null-conditional covers the whole chain, so the result is null only when
            // ModuleDescription or Files is missing. A Files element with no Language children
            // gives an empty sequence.
            var languageFiles = xDoc.Element(ns + "ModuleDescription")?.Element(ns + "Files")?.Elements(ns + "Language").Elements(ns + "File").Elements(ns + "LocalFile").Select(o => o.Value).Distinct();
            if (languageFiles != null) {
                files.AddRange(languageFiles);
            }
            var moduleInfoIcon = xDoc.Element(ns + "ModuleDescription")?.Element(ns + "Module")?.Element(ns + "ModuleInfo")?.Element(ns + "Category")?.Element(ns + "Icon")?.Value;
            if (moduleInfoIcon != null) {
                files.Add(moduleInfoIcon);
            }
            var moduleInfoImage = xDoc.Element(ns + "ModuleDescription")?.Element(ns + "Module")?.Element(ns + "ModuleInfo")?.Element(ns + "Image")?.Value;
            if (moduleInfoImage != null) {
                files.Add(moduleInfoImage);
            }
            var moduleInfoSmallIcon = xDoc.Element(ns + "ModuleDescription")?.Element(ns + "Module")?.Element(ns + "ModuleInfo")?.Element(ns + "SmallIcon")?.Value;
            if (moduleInfoSmallIcon != null) {
                files.Add(moduleInfoSmallIcon);
            }
            var moduleInfoLargeIcon = xDoc.Element(ns + "ModuleDescription")?.Element(ns + "Module")?.Element(ns + "ModuleInfo")?.Element(ns + "LargeIcon")?.Value;
            if (moduleInfoLargeIcon != null) {
                files.Add(moduleInfoLargeIcon);
            }
            var  predefinedFiles = xDoc.Element(ns + "ModuleDescription")?.Element(ns + "Module")?.Element(ns + "ModuleInfo")?.Elements(ns + "AdditionalFiles").Elements(ns + "File").Select(o => o.Value).Distinct();
            if (predefinedFiles != null) {
                files.AddRange(predefinedFiles);
            }
            // Duplicates are compared as case-sensitive strings, so 'a.png' and 'A.png' both stay.
            return files.Distinct().ToArray();
        }
    }
}
