/*
 * Declares checks of whether a file path, by default with its children, runs through a symlink or
 * junction, giving one of three outcomes, plus sanity-check queries.
 */
using System.Security.Principal;

namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public enum PathSymlinkJunctionReturn
    {
        PathNormal,
        PathSymlinkJunction,
        SymLinkJunctionFailed
    }

    public interface ISymlinkJunctionUtility
    {
        bool IsSanityCheckRequired();

        bool CleanupSanityCheckRegistryKey();

        PathSymlinkJunctionReturn ValidateCorrectPathSymlinkJunction(string filePath, bool validateChildren = true);
    }
}
