/*
 * Empty result type with only a parameterless constructor and no members.
 */
namespace JaldeMex.SmartTemplate.Installation
{
    public class ImportResult
    {
        public ImportResult()
        {
        }
    }
}
