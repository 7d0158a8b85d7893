/*
 * Identifies a repository file object by its type, vendor, title and version. The values come
 * either from explicit arguments or from the description that DescriptionFactory builds from a
 * file path. TryParseId reads the same text layout that ToString writes, so an identification can
 * be stored as a string and rebuilt later.
 */
namespace JaldeMex.SmartTemplate.Installation.FileRepository
{
	using System;
	using System.Text.RegularExpressions;

	public class FileObjectIdentification
	{
        public FileObjectIdentification(FileTypes fileType, string vendor, string title, string version)
        {
            FileType = fileType;
            this.Vendor = vendor ?? throw new ArgumentNullException(nameof(vendor));
            this.Title = title ?? throw new ArgumentNullException(nameof(title));
            this.Version = version ?? throw new ArgumentNullException(nameof(version));
        }

        /// <summary>
        /// Copies the file type and the vendor, title and version from the description's
        /// Identification.
        /// </summary>
        public FileObjectIdentification(string path)
        {
            var description = DescriptionFactory.CreateDescriptionFactoryFromFile(path);
            FileType = description.FileType;
            Vendor = description.Identification.Vendor;
            Title = description.Identification.Title;
            Version =description.Identification.Version;
        }

        public FileTypes FileType { get; }

        public string Vendor { get; }

		public string Title { get; }

		public string Version { get; }

        public static bool TryParseId(string objectIdString, out FileObjectIdentification objectId)
        {
            // A null string throws instead of returning false; any other string that does not
            // match returns false with a null objectId.
            if(objectIdString == null)
            {
                throw new ArgumentNullException(nameof(objectIdString));
            }

            // Title is taken lazily up to a comma, Version is one run without spaces, Vendor is
            // everything between the opening parenthesis and the last closing one before the
            // bracket, and FileType is the bracketed token; for example "Tool, 1.2 (V) [Module]"
            // gives Title "Tool", Version "1.2", Vendor "V" and type text "Module".
            var regex = new Regex(@"^\s*(?<Title>.+?)\s*,\s*(?<Version>\S+)\s*\((?<Vendor>.+)\)\s*\[(?<FileType>\S+)\]\s*$");
            var parse = regex.Match(objectIdString);
            if(parse.Success)
            {
                objectId = new FileObjectIdentification(FileRepository.FileType.Parse(parse.Groups["FileType"].Value), parse.Groups["Vendor"].Value, parse.Groups["Title"].Value, parse.Groups["Version"].Value);
                return true;
            }

            objectId = null;
            return false;
        }

		public override string ToString() => $"{Title}, {Version} ({Vendor}) [{this.FileType}]";
	}
}
