/*
 * Report handed to the after-install callback for one source file, carrying either the installed
 * description or the failure's exception.
 */
namespace JaldeMex.SmartTemplate.Installation
{
    using System;

    using JaldeMex.SmartTemplate.Installation.FileRepository;

    public class InstallReporter
    {
        /// <summary>
        /// Failure form: both description and exception may be null; the installer passes a null
        /// description with the caught exception.
        /// </summary>
        public InstallReporter(string sourceFilename, RepositoryFileDescription description, Exception exception)
        {
            this.SourceFilename = sourceFilename;
            this.Description = description;
            this.Exception = exception;
        }

        /// <summary>
        /// Success form: the description is required, and Exception stays null.
        /// </summary>
        public InstallReporter(string sourceFilename, RepositoryFileDescription description)
        {
            this.SourceFilename = sourceFilename;
            this.Description = description ?? throw new ArgumentNullException("description");
        }

        public string SourceFilename { get; }

        public RepositoryFileDescription Description { get; }

        public Exception Exception { get; }
    }
}
