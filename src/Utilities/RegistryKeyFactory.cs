/*
 * Opens registry keys under HKEY_LOCAL_MACHINE through one RegistryKey wrapper that the factory
 * creates and hands back as IRegistryKey.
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
        // Store registry key object
        private RegistryKey _registryKey;

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryKeyFactory"/> class
        /// </summary>
        public RegistryKeyFactory()
        {
            // One wrapper is created per factory, and OpenKey always opens and returns this same
            // instance.
            _registryKey = new RegistryKey();
        }

        /// <summary>
        /// Open the registry value from the specified registry
        /// </summary>
        /// <param name="subKey">Specifies the full path of the registry key</param>
        /// <param name="view">Specifies the registry hive view to access</param>
        /// <returns>IRegistryKey instance</returns>
        public IRegistryKey OpenKey(string subKey = null, RegistryView view = RegistryView.Registry64)
        {
            // Because the wrapper refuses a second Open while it already holds a key, and refuses
            // any use after it is disposed, OpenKey succeeds at most once per factory instance,
            // unless an Open failed on a missing sub-key.
            _registryKey.Open(RegistryHive.LocalMachine, subKey, view);

            return _registryKey;
        }

    }
}
