/*
 * Asks the implementer to reinitialize its database, reporting success as a bool.
 */
namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface INotifyInstallKeyChange
    {
        bool ReinitializeDatabase();
    }
}
