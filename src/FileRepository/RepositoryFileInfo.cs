/*
 * Carries descriptive metadata about a repository file. Categories starts as an empty sequence, so
 * it can be enumerated without a null check unless null is assigned later.
 */
namespace JaldeMex.SmartTemplate.Installation.FileRepository
{
    using System.Collections.Generic;
    using System.Linq;

    public class RepositoryFileInfo
	{
		public string Name { get; set; }

		public string Description { get; set; }

		public string Vendor { get; set; }

        public IEnumerable<InfoCategory> Categories { get; set; } = Enumerable.Empty<InfoCategory>();
    }
}
