/*
 * Serves as the base for descriptions of repository files. The constructor rejects a null or blank
 * file name and derives FileType from that name. Subclasses fill Info, ReferencedFiles and
 * Identification through protected setters.
 */
namespace JaldeMex.SmartTemplate.Installation.FileRepository
{
    using System;

    [Serializable]
    public abstract class RepositoryFileDescription
    {
        public RepositoryFileDescription(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentException("message", nameof(fileName));
            }

            this.FileName = fileName;
            this.FileType = FileRepository.FileType.Parse(FileName);
        }

        /// <summary>
        /// File information
        /// </summary>
        public RepositoryFileInfo Info { get; protected set; }

        /// <summary>
        /// Like Info and Identification, this stays null unless a subclass assigns it.
        /// </summary>
        public string[] ReferencedFiles { get; protected set; }

        public RepositoryFileIdentification Identification { get; protected set; }

        /// <summary>
        /// File name (with extension but without path)
        /// </summary>
        public string FileName { get; protected set; }

        /// <summary>
        /// FileType
        /// </summary>
        public FileTypes FileType { get; protected set; }
    }
}
