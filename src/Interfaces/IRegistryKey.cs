/*
 * Disposable registry key wrapper. Open defaults subKey to null and the view to the 64-bit
 * registry.
 */
using Microsoft.Win32;
using System;

namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface IRegistryKey : IDisposable
    {
        void Open(RegistryHive hive, string subKey = null, RegistryView view = RegistryView.Registry64);

        void DeleteValue(string valueName);

        void Close();
    }
}
