using System.Collections.Generic;
using System.Security.AccessControl;

namespace Torritix.Remediation.Agent.Common.PathIntegrity
{
    /// <summary>
    /// Class for comparing safe file access rules
    /// </summary>
    public sealed class FileSystemAccessRuleComparer : IEqualityComparer<FileSystemAccessRule>
    {
        /// <summary>
        /// Comparer equals
        /// </summary>
        /// <param name="x">rule x</param>
        /// <param name="y">rule y</param>
        /// <returns>equality</returns>
        public bool Equals(FileSystemAccessRule x, FileSystemAccessRule y)
        {
            if (x == null && y == null)
                return true;

            if (x == null || y == null)
                return false;

            return x.IdentityReference == y.IdentityReference 
                && x.FileSystemRights == y.FileSystemRights 
                && x.AccessControlType == y.AccessControlType;
        }

        /// <summary>
        /// Get the hash code
        /// </summary>
        /// <param name="obj">rule</param>
        /// <returns>hash code</returns>
        public int GetHashCode(FileSystemAccessRule obj)
        {
            return 0 ^ obj.IdentityReference.GetHashCode() ^ 
                    obj.FileSystemRights.GetHashCode() ^ 
                    obj.AccessControlType.GetHashCode();
        }
    }
}
