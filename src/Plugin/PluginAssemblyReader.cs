/*
 * Reads identification and descriptive metadata from a plugin assembly's attributes. For an
 * Assembly that is already loaded, the attributes are read in place. For a file path, a temporary
 * AppDomain is created, where a proxy of the nested reader loads the file and returns an
 * AssemblyInfoResult; the domain is then unloaded so the plugin is not left loaded in the calling
 * domain. Initialize maps AssemblyMetadata key/value pairs onto the public properties and fills
 * gaps from the standard company, title, description and version attributes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;

namespace JaldeMex.SmartTemplate.Installation.Plugin
{
    [Serializable]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public class PluginAssemblyReader
    {
        #region Nested Types

        /// <summary>
        /// Being serializable lets the result be copied by value back across the AppDomain
        /// boundary.
        /// </summary>
        [Serializable]
        private class AssemblyInfoResult
        {
            public System.Collections.Generic.KeyValuePair<string, string>[] AssemblyMetaDataAttributes;
            public string AssemblyCompany;
            public string AssemblyTitle;
            public string AssemblyDescription;
            public string AssemblyVersion;
        }

        /// <summary>
        /// Deriving from MarshalByRefObject makes CreateInstanceAndUnwrap return a proxy, so
        /// instance calls execute inside the temporary domain.
        /// </summary>
        [Serializable]
        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
        private class TemporaryAssemblyReader : MarshalByRefObject
        {
            /// <summary>
            /// A missing company, description or title attribute leaves that field null. The
            /// version always comes from the assembly name.
            /// </summary>
            public static AssemblyInfoResult GetAssemblyInfo(Assembly assembly)
            {
                if (assembly == null) {
                    throw new ArgumentNullException(nameof(assembly));
                }

                return new AssemblyInfoResult {
                                                  AssemblyMetaDataAttributes = GetAssemblyMetaDataAttributes(assembly),
                                                  AssemblyCompany = assembly.GetCustomAttributes(typeof (AssemblyCompanyAttribute), false).OfType<AssemblyCompanyAttribute>().FirstOrDefault()?.Company,
                                                  AssemblyDescription = assembly.GetCustomAttributes(typeof (AssemblyDescriptionAttribute), false).OfType<AssemblyDescriptionAttribute>().FirstOrDefault()?.Description,
                                                  AssemblyVersion =  assembly.GetName().Version.ToString(),
                                                  AssemblyTitle = assembly.GetCustomAttributes(typeof (AssemblyTitleAttribute), false).OfType<AssemblyTitleAttribute>().FirstOrDefault()?.Title
                                              };
            }

            public static AssemblyInfoResult GetAssemblyInfoUsingTemporaryDomain(string assemblyPath)
            {
                // Pointing the new domain's base at this assembly's folder lets it resolve the
                // assembly that defines TemporaryAssemblyReader.
                var appDomainSetup = new AppDomainSetup { ApplicationBase = GetAssemblyDirectory(typeof(PluginAssemblyReader).Assembly) };
                var evidence = AppDomain.CurrentDomain.Evidence;

                var appDomain = AppDomain.CreateDomain("TempDomain", evidence, appDomainSetup);
                var type = typeof(TemporaryAssemblyReader);

                // The instance overload taking a path runs on the proxy, so Assembly.LoadFrom
                // happens inside the temporary domain and only the serialised result comes back.
                var result = ((TemporaryAssemblyReader) appDomain.CreateInstanceAndUnwrap(type.Assembly.FullName, type.FullName ?? throw new InvalidOperationException())).GetAssemblyInfo(assemblyPath);
                AppDomain.Unload(appDomain);

                return result;
            }

            private static string GetAssemblyDirectory(Assembly assembly)
            {
                // CodeBase is a file URI. Taking its path and unescaping it turns sequences such
                // as '%20' back into spaces before the folder name is extracted.
                var uriBuilder = new UriBuilder(assembly.CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uriBuilder.Path));
            }

            private AssemblyInfoResult GetAssemblyInfo(string assemblyPath)
            {
                if (assemblyPath == null) {
                    throw new ArgumentNullException(nameof(assemblyPath));
                }

                return GetAssemblyInfo(Assembly.LoadFrom(assemblyPath));
            }

            private static System.Collections.Generic.KeyValuePair<string, string>[] GetAssemblyMetaDataAttributes(Assembly assembly)
            {
                if (assembly == null) {
                    throw new ArgumentNullException(nameof(assembly));
                }

                // Several attributes with the same key each yield their own pair, which Initialize
                // relies on for repeated keys such as categories.
                return assembly.GetCustomAttributes(typeof(AssemblyMetadataAttribute), false)
                               .OfType<AssemblyMetadataAttribute>()
                               .Select(o => new System.Collections.Generic.KeyValuePair<string, string>(o.Key, o.Value))
                               .ToArray();
            }
        }

        #endregion

        #region Constructors

        public PluginAssemblyReader(Assembly plugin)
        {
            if (plugin == null) {
                throw new ArgumentNullException(nameof(plugin));
            }

            Initialize(TemporaryAssemblyReader.GetAssemblyInfo(plugin));
        }

        public PluginAssemblyReader(string filename)
        {
            if (filename == null) {
                throw new ArgumentNullException(nameof(filename));
            }

            Initialize(TemporaryAssemblyReader.GetAssemblyInfoUsingTemporaryDomain(filename));
        }

        /// <summary>
        /// Keys are matched ignoring case, and for single-valued properties the first matching pair
        /// wins. For example, [assembly: AssemblyMetadata("PluginInfo:Name", "Mixer")] sets
        /// InfoName to 'Mixer'.
        /// </summary>
        private void Initialize(AssemblyInfoResult assemblyInfoResult)
        {
            if (assemblyInfoResult == null) {
                throw new ArgumentNullException(nameof(assemblyInfoResult));
            }

            var assemblyMetaDataAttributes = assemblyInfoResult.AssemblyMetaDataAttributes;

            InfoName            = assemblyMetaDataAttributes.Where(o => o.Key.Equals("PluginInfo:Name", StringComparison.CurrentCultureIgnoreCase)).Select(o => o.Value).FirstOrDefault();
            InfoDescription     = assemblyMetaDataAttributes.Where(o => o.Key.Equals("PluginInfo:Description", StringComparison.CurrentCultureIgnoreCase)).Select(o => o.Value).FirstOrDefault();
            // Distinct compares whole key/value pairs before the values are taken, so repeated
            // identical attributes give one category.
            InfoCategories      = assemblyMetaDataAttributes.Where(o => o.Key.Equals("PluginInfo:Category", StringComparison.CurrentCultureIgnoreCase)).Distinct().Select(o => o.Value).ToArray();
            Vendor              = assemblyMetaDataAttributes.Where(o => o.Key.Equals("PluginIdentification:Vendor", StringComparison.CurrentCultureIgnoreCase)).Select(o => o.Value).FirstOrDefault();
            Title               = assemblyMetaDataAttributes.Where(o => o.Key.Equals("PluginIdentification:Title", StringComparison.CurrentCultureIgnoreCase)).Select(o => o.Value).FirstOrDefault();
            Version             = assemblyMetaDataAttributes.Where(o => o.Key.Equals("PluginIdentification:Version", StringComparison.CurrentCultureIgnoreCase)).Select(o => o.Value).FirstOrDefault();
            ReferencedFiles     = assemblyMetaDataAttributes.Where(o => o.Key.Equals("ReferencedFiles:File", StringComparison.CurrentCultureIgnoreCase)).Select(o => o.Value).Distinct().ToArray();

            // These fallbacks apply only when no metadata pair was found. InfoName, the categories
            // and ReferencedFiles have no fallback, so they stay null or empty.
            Vendor = Vendor ?? assemblyInfoResult.AssemblyCompany;
            Title = Title ?? assemblyInfoResult.AssemblyTitle;
            InfoDescription = InfoDescription ?? assemblyInfoResult.AssemblyDescription;
            Version = Version ?? assemblyInfoResult.AssemblyVersion;
        }

        #endregion

        #region Public Methods and Operators

        public string Vendor { get; private set; }

        public string Title { get; private set; }

        public string Version { get; private set; }

        public string[] ReferencedFiles { get; private set; }

        public string InfoName { get; private set; }

        public string InfoDescription { get; private set; }

        public string[] InfoCategories { get; private set; }

        #endregion
    }
}
