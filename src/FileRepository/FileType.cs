namespace JaldeMex.SmartTemplate.Installation.FileRepository
{
    public enum FileTypes
    {
        None,
        Module,
        Plugin,
        Common
    }
}
