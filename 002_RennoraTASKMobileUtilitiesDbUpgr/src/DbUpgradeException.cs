/*
 * The exception type these tools throw for their own failures, such as a missing .dacpac in
 * DatabaseConfiguration.GetSourceFilePath; each constructor just passes its arguments to
 * Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Rennora.TASKMobile.Utilities.DbUpgradeTools
{
    public class DbUpgradeException : Exception
    {
        public DbUpgradeException()
        {
        }

        public DbUpgradeException(string message) : base(message)
        {
        }

        public DbUpgradeException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public DbUpgradeException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
