/*
 * Opens registry keys under HKEY_LOCAL_MACHINE through a new RegistryKey wrapper for each call,
 * handed back as IRegistryKey.
 */
using Torritix.Remediation.Agent.Common.Interfaces;
using Microsoft.Win32;

namespace Torritix.Remediation.Agent.Common.Utilities
{
    /// <summary>
    /// Registry key factory helps to open the registry key in a specified location
    /// </summary>
    public class RegistryKeyFactory : IRegistryKeyFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryKeyFactory"/> class
        /// </summary>
        public RegistryKeyFactory()
        {
        }

        /// <summary>
        /// Open the registry value from the specified registry
        /// </summary>
        /// <param name="subKey">Specifies the full path of the registry key</param>
        /// <param name="view">Specifies the registry hive view to access</param>
        /// <returns>IRegistryKey instance</returns>
        public IRegistryKey OpenKey(string subKey = null, RegistryView view = RegistryView.Registry64)
        {
            // Each call opens a new wrapper, so the caller may dispose it without affecting later calls.
            var registryKey = new RegistryKey();
            registryKey.Open(RegistryHive.LocalMachine, subKey, view);

            return registryKey;
        }

    }
}
