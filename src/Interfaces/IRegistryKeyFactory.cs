/*
 * Creates an IRegistryKey for a subkey, defaulting to null and the 64-bit view.
 */
namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface IRegistryKeyFactory
    {
        IRegistryKey OpenKey(string subKey = null, Microsoft.Win32.RegistryView view = Microsoft.Win32.RegistryView.Registry64);
    }
}
