using System;

namespace Torritix.Remediation.Agent.Common.Exceptions
{
    /// <summary>
    /// Thrown by a work unit whose processing failed for good, so that it is not retried.
    /// </summary>
    public class AbortWorkUnitException : Exception
    {
        public AbortWorkUnitException(string message) : base(message)
        {
        }
    }
}
