/*
 * Exception raised for install, export and uninstall failures in this code, such as unsupported
 * file types, missing or out-of-place files, or a folder that could not be removed. It has the
 * standard constructors plus the serialization one.
 */
namespace JaldeMex.SmartTemplate.Installation
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    internal class InstallationException : Exception
    {
        public InstallationException()
        {
        }

        public InstallationException(string message)
            : base(message)
        {
        }

        public InstallationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected InstallationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
