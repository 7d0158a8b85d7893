/*
 * Helpers for the tests that write real input files and return the path they wrote. WriteModule
 * builds module XML with a fixed vendor and always writes the language file that the XML
 * references. WriteAssembly emits an empty assembly that carries only the given attributes, and
 * WritePlugin builds on it by adding identification and reference metadata. Attribute turns string
 * arguments into attribute builders for both. Zip packs existing files under chosen entry names.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.RegularExpressions;

namespace JaldeMex.SmartTemplate.Installation.Tests
{
    // Writes the parts of a package that the tests install: module descriptions, emitted assemblies, archives.
    internal static class Package
    {
        public static string WriteModule(string directory, string title, string version = "1.0.0", string moduleInfo = "", string omit = null)
        {
            // The vendor is always Acme. moduleInfo is pasted in unescaped, so it must be a
            // well-formed XML fragment.
            var xml = "<ModuleDescription xmlns=\"urn:jaldemex:module\"><Module><ModuleIdentification><Vendor>Acme</Vendor>"
                      + $"<Title>{title}</Title><Version>{version}</Version></ModuleIdentification><ModuleInfo>{moduleInfo}</ModuleInfo></Module>"
                      + "<Files><Language><File><LocalFile>lang/de.xml</LocalFile></File></Language></Files></ModuleDescription>";
            var path = Path.Combine(directory, title + ".module");
            // The XML always references lang/de.xml, so the file is written too; the reference can
            // then be installed.
            Directory.CreateDirectory(Path.Combine(directory, "lang"));
            File.WriteAllText(Path.Combine(directory, "lang", "de.xml"), "<Texts/>");
            // The pattern removes one element with text-only content, for example omit "Version"
            // turns "<Version>1.0.0</Version>" into nothing.
            File.WriteAllText(path, omit == null ? xml : Regex.Replace(xml, $"<{omit}>[^<]*</{omit}>", ""));
            return path;
        }

        public static string WriteAssembly(string directory, string fileName, params CustomAttributeBuilder[] attributes)
        {
            var name = new AssemblyName(Guid.NewGuid().ToString("N")) { Version = new Version(3, 1, 0, 0) };
            // AssemblyBuilderAccess.Save with a directory makes Save write the assembly into that
            // directory.
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, directory);
            foreach (var attribute in attributes)
            {
                assembly.SetCustomAttribute(attribute);
            }
            // The module file name equals the file name given to Save, so Save writes one file
            // that holds both manifest and module.
            assembly.DefineDynamicModule(fileName, fileName);
            assembly.Save(fileName);
            return Path.Combine(directory, fileName);
        }

        public static string WritePlugin(string directory, string fileName, params string[] referencedFiles)
        {
            // "Motor.plugin" gives the title "Motor", which is used both as the identification
            // title and as the plugin name.
            var title = Path.GetFileNameWithoutExtension(fileName);
            var metadata = new[] { Attribute<AssemblyMetadataAttribute>("PluginIdentification:Vendor", "Acme"), Attribute<AssemblyMetadataAttribute>("PluginIdentification:Title", title), Attribute<AssemblyMetadataAttribute>("PluginInfo:Name", title) };
            return WriteAssembly(directory, fileName, metadata.Concat(referencedFiles.Select(f => Attribute<AssemblyMetadataAttribute>("ReferencedFiles:File", f))).ToArray());
        }

        public static CustomAttributeBuilder Attribute<T>(params string[] values)
        {
            // The constructor is looked up with one string parameter per value. Two values select
            // AssemblyMetadataAttribute(string, string), and one selects a single-string attribute
            // such as AssemblyTitleAttribute.
            return new CustomAttributeBuilder(typeof(T).GetConstructor(values.Select(v => typeof(string)).ToArray()), values);
        }

        // entries are named relative to directory, in the given order; a name ending in '/' is a folder
        public static string Zip(string zipPath, string directory, params string[] entryNames)
        {
            // Entry names are stored exactly as given, so a name such as "../evil.txt" keeps its
            // "..".
            using (var archive = new ZipArchive(File.Create(zipPath), ZipArchiveMode.Create))
            {
                foreach (var entryName in entryNames)
                {
                    // A folder entry is opened and closed without data, leaving it empty.
                    using (var entry = archive.CreateEntry(entryName).Open())
                    {
                        if (!entryName.EndsWith("/"))
                        {
                            // The source file is directory joined with the entry name, so
                            // "../evil.txt" reads from the parent of directory.
                            var bytes = File.ReadAllBytes(Path.Combine(directory, entryName));
                            entry.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
            }
            return zipPath;
        }
    }
}
