/*
 * Immutable pair of a Guid id and a required name; a null name throws ArgumentNullException.
 */
namespace JaldeMex.SmartTemplate.Installation
{
    using System;

    public class InfoCategory
    {
        public InfoCategory(Guid id, string name)
        {
            this.Name = name ?? throw new ArgumentNullException("name");
            this.Id = id;
        }

        public string Name { get; }

        public Guid Id { get; }
    }
}
