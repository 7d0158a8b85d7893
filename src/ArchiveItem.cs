/*
 * Holds the type, name, vendor, title and version of one item in an exported archive, builds the
 * item's path inside the archive from them, and maps repository file types onto archive item
 * types.
 */
namespace JaldeMex.SmartTemplate.Installation
{
    using System;

    using JaldeMex.SmartTemplate.Installation.FileRepository;

    public class ArchiveItem
    {
        private readonly ArchiveItemType type;
        private readonly string name;
        private readonly string vendor;
        private readonly string title;
        private readonly string version;

        /// <summary>
        /// Every string must be non-null or an ArgumentNullException names the missing one; the
        /// type is stored unchecked.
        /// </summary>
        public ArchiveItem(ArchiveItemType type, string name, string vendor, string title, string version)
        {
            this.type = type;
            this.name = name ?? throw new ArgumentNullException("name");
            this.vendor = vendor ?? throw new ArgumentNullException("vendor");
            this.title = title ?? throw new ArgumentNullException("title");
            this.version = version ?? throw new ArgumentNullException("version");
        }

        /// <summary>
        /// Path of the item inside an exported archive: type/vendor/title/version/name.zip
        /// </summary>
        public string ItemId => string.Join("/", this.type, FileSystem.EscapeString(this.vendor), FileSystem.EscapeString(this.title), FileSystem.EscapeString(this.version), FileSystem.EscapeString(this.name) + ".zip");

        /// <summary>
        /// Maps each of the four FileTypes members None, Module, Plugin and Common to the
        /// same-named ArchiveItemType, so FileTypes.Module becomes ArchiveItemType.Module.
        /// </summary>
        public static ArchiveItemType ConvertToArchiveItemType(FileTypes fileType)
        {
            switch (fileType)
            {
                case FileTypes.None:
                    return ArchiveItemType.None;
                case FileTypes.Module:
                    return ArchiveItemType.Module;
                case FileTypes.Plugin:
                    return ArchiveItemType.Plugin;
                case FileTypes.Common:
                    return ArchiveItemType.Common;
                // Any other FileTypes value throws ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException("fileType");
            }
        }
    }
}
