/*
 * Lists the kinds of archive item; None comes first, so it is the enum's default value.
 */
namespace JaldeMex.SmartTemplate.Installation
{
    public enum ArchiveItemType
    {
        None,
        Module,
        Plugin,
        Common
    }

}
