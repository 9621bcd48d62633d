using System.Collections.Generic;
using System.Security.AccessControl;

namespace Torritix.Remediation.Agent.Common.PathIntegrity
{
    /// <summary>
    /// Access rule comparer for directories.
    /// </summary>
    public sealed class DirectoryAccessRuleComparer : IEqualityComparer<FileSystemAccessRule>
    {
        /// <summary>
        /// Defines the equals method between two FileSystemAccessRule
        /// </summary>
        /// <param name="x">file system rule x</param>
        /// <param name="y">file system rule y</param>
        /// <returns>equality</returns>
        public bool Equals(FileSystemAccessRule x, FileSystemAccessRule y)
        {
            if (x == null && y == null)
                return true;

            if (x == null || y == null)
                return false;

            return x.IdentityReference == y.IdentityReference
                && x.FileSystemRights == y.FileSystemRights
                && x.AccessControlType == y.AccessControlType
                && x.InheritanceFlags == y.InheritanceFlags
                && x.PropagationFlags == y.PropagationFlags;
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
                   obj.AccessControlType.GetHashCode() ^
                   obj.InheritanceFlags.GetHashCode() ^
                   obj.PropagationFlags.GetHashCode();
        }
    }
}
