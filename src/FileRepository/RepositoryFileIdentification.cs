/*
 * Holds the vendor, title and version that name a repository file. A null value for any of them
 * throws ArgumentNullException, while empty strings are accepted.
 */
namespace JaldeMex.SmartTemplate.Installation.FileRepository
{
    using System;

    public class RepositoryFileIdentification
    {
        /// <param name="vendor">Object vendor</param>
        /// <param name="title">Object name</param>
        /// <param name="version">Object version</param>
        public RepositoryFileIdentification(string vendor, string title, string version)
        {
            this.Vendor = vendor ?? throw new ArgumentNullException(nameof(vendor));
            this.Title = title ?? throw new ArgumentNullException(nameof(title));
            this.Version = version ?? throw new ArgumentNullException(nameof(version));
        }

        /// <summary>
        /// The properties have no setters, so the values are fixed once constructed.
        /// </summary>
        public string Title { get; }

        public string Version { get; }

        public string Vendor { get; }
    }
}
