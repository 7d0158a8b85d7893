/*
 * Each test writes its input into a TemporaryDirectory that the using block disposes: a module
 * description file through Package.WriteModule, or an emitted assembly through
 * Package.WriteAssembly or WritePlugin. It then reads that input through ModuleDescription,
 * PluginDescription or DescriptionFactory and checks the identification, info and referenced
 * files. Refused input must surface as InstallationException. For module categories that happens
 * only when they are enumerated; for plugins it already happens in the constructor. The last test
 * checks that an identification's text form parses back to the same text.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using JaldeMex.SmartTemplate.Installation.FileRepository;
using JaldeMex.SmartTemplate.Installation.Module;
using JaldeMex.SmartTemplate.Installation.Plugin;
using Xunit;

namespace JaldeMex.SmartTemplate.Installation.Tests
{
    public class DescriptionTests
    {
        [Fact]
        public void ModuleDescriptionReadsIdentificationInfoAndReferencedFiles()
        {
            using (var temp = new TemporaryDirectory())
            {
                // Package.WriteModule always sets the vendor to "Acme" and always adds a language
                // file entry, so this call only chooses the title, the version and the raw XML
                // that goes inside ModuleInfo.
                var path = Package.WriteModule(temp.Path, "Conveyor", "1.2.0",
                    "<Name>Conveyor belt</Name><Description>Moves boxes</Description>"
                    + "<Category id=\"3f2504e0-4f89-11d3-9a0c-0305e82c3301\"><Name>Motion</Name><Icon>icon.png</Icon></Category>"
                    + "<Image>image.png</Image><SmallIcon>small.png</SmallIcon><LargeIcon>large.png</LargeIcon>"
                    + "<AdditionalFiles><File>docs/manual.txt</File></AdditionalFiles>");

                var description = new ModuleDescription(path);

                Assert.Equal(FileTypes.Module, description.FileType);
                // "Acme" is not passed in here; it is the vendor that Package.WriteModule fixes in
                // every module it writes.
                Assert.Equal(new[] { "Acme", "Conveyor", "1.2.0" }, new[] { description.Identification.Vendor, description.Identification.Title, description.Identification.Version });
                Assert.Equal("Conveyor belt", description.Info.Name);
                Assert.Equal("Moves boxes", description.Info.Description);
                var category = Assert.Single(description.Info.Categories);
                Assert.Equal(new Guid("3f2504e0-4f89-11d3-9a0c-0305e82c3301"), category.Id);
                Assert.Equal("Motion", category.Name);
                // The expected order is the language file that WriteModule always declares, then
                // the category icon, then Image, SmallIcon and LargeIcon as written, and last the
                // AdditionalFiles entries. Paths are kept as written, with '/'.
                Assert.Equal(new[] { "lang/de.xml", "icon.png", "image.png", "small.png", "large.png", "docs/manual.txt" }, description.ReferencedFiles);
            }
        }

        [Theory]
        [InlineData("Vendor")]
        [InlineData("Title")]
        [InlineData("Version")]
        public void ModuleDescriptionWithoutIdentificationIsRefused(string missing)
        {
            using (var temp = new TemporaryDirectory())
            {
                // The omit argument strips the whole element, for example
                // "<Title>Conveyor</Title>", so the identification lacks exactly one of its three
                // parts.
                var path = Package.WriteModule(temp.Path, "Conveyor", omit: missing);

                // The refusal must come from the constructor itself, so a missing vendor, title or
                // version is checked when the file is read.
                Assert.Throws<InstallationException>(() => new ModuleDescription(path));
            }
        }

        [Fact]
        public void ModuleCategoryWithoutIdIsRefusedWhenRead()
        {
            using (var temp = new TemporaryDirectory())
            {
                // A category without an id attribute does not stop the constructor; the
                // description is created first.
                var description = new ModuleDescription(Package.WriteModule(temp.Path, "Conveyor", moduleInfo: "<Category><Name>Motion</Name></Category>"));

                // The exception is expected only once the categories are enumerated, which ToList
                // forces.
                Assert.Throws<InstallationException>(() => description.Info.Categories.ToList());
            }
        }

        [Fact]
        public void PluginDescriptionReadsAssemblyMetadata()
        {
            using (var temp = new TemporaryDirectory())
            {
                // Plugin data comes from AssemblyMetadata key/value pairs. A category value is
                // "id,name", and each ReferencedFiles:File attribute names one file.
                var path = Package.WriteAssembly(temp.Path, "Motor.plugin",
                    Package.Attribute<AssemblyMetadataAttribute>("PluginIdentification:Vendor", "Acme"),
                    Package.Attribute<AssemblyMetadataAttribute>("PluginIdentification:Title", "Motor"),
                    Package.Attribute<AssemblyMetadataAttribute>("PluginIdentification:Version", "2.0.0"),
                    Package.Attribute<AssemblyMetadataAttribute>("PluginInfo:Name", "Motor drive"),
                    Package.Attribute<AssemblyMetadataAttribute>("PluginInfo:Description", "Drives motors"),
                    Package.Attribute<AssemblyMetadataAttribute>("PluginInfo:Category", "3f2504e0-4f89-11d3-9a0c-0305e82c3301,Motion"),
                    Package.Attribute<AssemblyMetadataAttribute>("ReferencedFiles:File", "Motor.Helper.dll"));

                // Going by the assertions, a ".plugin" file must produce a PluginDescription with
                // FileType Plugin.
                var description = DescriptionFactory.CreateDescriptionFactoryFromFile(path);

                Assert.IsType<PluginDescription>(description);
                Assert.Equal(FileTypes.Plugin, description.FileType);
                Assert.Equal(new[] { "Acme", "Motor", "2.0.0" }, new[] { description.Identification.Vendor, description.Identification.Title, description.Identification.Version });
                // No PluginInfo:Vendor is given, so Info.Vendor is expected to equal the
                // identification vendor "Acme".
                Assert.Equal(new[] { "Motor drive", "Drives motors", "Acme" }, new[] { description.Info.Name, description.Info.Description, description.Info.Vendor });
                Assert.Equal("Motion", Assert.Single(description.Info.Categories).Name);
                Assert.Equal(new[] { "Motor.Helper.dll" }, description.ReferencedFiles);
            }
        }

        [Fact]
        public void CommonAssemblyFallsBackToAssemblyAttributes()
        {
            using (var temp = new TemporaryDirectory())
            {
                // No PluginIdentification metadata is given. The vendor, title and description
                // must come from the standard assembly attributes. PluginInfo:Name is still set
                // because a plugin without it is refused.
                var path = Package.WriteAssembly(temp.Path, "Tools.common",
                    Package.Attribute<AssemblyCompanyAttribute>("Acme"),
                    Package.Attribute<AssemblyTitleAttribute>("Tools"),
                    Package.Attribute<AssemblyDescriptionAttribute>("Shared tools"),
                    Package.Attribute<AssemblyMetadataAttribute>("PluginInfo:Name", "Tools"));

                var description = DescriptionFactory.CreateDescriptionFactoryFromFile(path);

                Assert.Equal(FileTypes.Common, description.FileType);
                Assert.Equal(new[] { "Acme", "Tools", "3.1.0.0", "Shared tools" }, new[] { description.Identification.Vendor, description.Identification.Title, description.Identification.Version, description.Info.Description });
            }
        }

        [Fact]
        public void PluginWithoutNameOrWithMalformedCategoryIsRefused()
        {
            using (var temp = new TemporaryDirectory())
            {
                // This assembly has a vendor and title but no PluginInfo:Name.
                var withoutName = Package.WriteAssembly(temp.Path, "NoName.plugin", Package.Attribute<AssemblyCompanyAttribute>("Acme"), Package.Attribute<AssemblyTitleAttribute>("NoName"));
                // Here the name is present, but the category "Motion" has no "id," part before the
                // name.
                var badCategory = Package.WriteAssembly(temp.Path, "BadCategory.plugin", Package.Attribute<AssemblyCompanyAttribute>("Acme"), Package.Attribute<AssemblyTitleAttribute>("BadCategory"),
                    Package.Attribute<AssemblyMetadataAttribute>("PluginInfo:Name", "Bad"), Package.Attribute<AssemblyMetadataAttribute>("PluginInfo:Category", "Motion"));

                Assert.Throws<InstallationException>(() => new PluginDescription(withoutName));
                // Unlike a module's missing category id, a malformed plugin category is refused in
                // the constructor.
                Assert.Throws<InstallationException>(() => new PluginDescription(badCategory));
            }
        }

        [Fact]
        public void DescriptionIsFoundInFolderPastOtherFiles()
        {
            using (var temp = new TemporaryDirectory())
            {
                File.WriteAllText(Path.Combine(temp.Path, "readme.txt"), "text");
                // A folder holding only a file of no known type yields null, not an exception.
                Assert.Null(DescriptionFactory.CreateDescriptionFactoryFromDirectory(temp.Path));

                // The folder now also holds readme.txt and the lang folder, so the search must
                // skip those to find Conveyor.module.
                Package.WriteModule(temp.Path, "Conveyor");

                Assert.Equal("Conveyor", DescriptionFactory.CreateDescriptionFactoryFromDirectory(temp.Path).Identification.Title);
            }
        }

        [Fact]
        public void IdentificationRoundTripsThroughItsText()
        {
            using (var temp = new TemporaryDirectory())
            {
                // WritePlugin sets no version, so the identification carries the emitted assembly
                // version 3.1.0.0.
                var identification = new FileObjectIdentification(Package.WritePlugin(temp.Path, "Motor.plugin"));

                // The text form is "Title, Version (Vendor) [Type]".
                Assert.Equal("Motor, 3.1.0.0 (Acme) [Plugin]", identification.ToString());
                Assert.True(FileObjectIdentification.TryParseId(identification.ToString(), out var parsed));
                Assert.Equal(identification.ToString(), parsed.ToString());
                // Text without the comma, the parentheses and the bracketed type does not parse,
                // and TryParseId returns false instead of throwing.
                Assert.False(FileObjectIdentification.TryParseId("Motor 3.1.0.0 Acme", out parsed));
                // Spaces inside the vendor and the title must survive the round trip, so parsing
                // has to split on the punctuation, not on spaces.
                Assert.True(FileObjectIdentification.TryParseId(new FileObjectIdentification(FileTypes.Module, "Acme Corp", "Conveyor belt", "1.0.0").ToString(), out parsed));
                Assert.Equal("Conveyor belt, 1.0.0 (Acme Corp) [Module]", parsed.ToString());
            }
        }
    }
}
