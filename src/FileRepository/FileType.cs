namespace JaldeMex.SmartTemplate.Installation.FileRepository
{
    using System;
    using System.IO;

    public enum FileTypes
    {
        None,
        Module,
        Plugin,
        Common
    }

    public static class FileType
    {
        public static FileTypes Parse(string value)
        {
            var extension = Path.GetExtension(value ?? throw new ArgumentNullException(nameof(value)));
            // Without an extension the whole value is matched, so "plugin" and "x.Plugin" both
            // give Plugin.
            var name = string.IsNullOrEmpty(extension) ? value : extension.Substring(1);

            foreach (FileTypes fileType in Enum.GetValues(typeof(FileTypes)))
            {
                // None is skipped, so "none" or any unknown name ends in the fallback; case is
                // ignored.
                if (fileType != FileTypes.None && fileType.ToString().Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return fileType;
                }
            }

            return FileTypes.None;
        }
    }
}
