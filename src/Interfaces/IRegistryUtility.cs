/*
 * Registry helpers for entropy, registration flags and values. RetrieveEncryptedRegistryValue
 * takes a SecureByteArray entropy, the same type that GetOrGenerateEntropy returns.
 */
using Torritix.Client.Framework.Security;
using System;

namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface IRegistryUtility
    {
        SecureByteArray GetOrGenerateEntropy(String path);

        void SaveDeviceRegisteredInRegistry(string key, string value, string path);

        string RetrieveEncryptedRegistryValue(string key, string value, string path, SecureByteArray entropy);

        string RetrieveRegistryValue(string key, string value, string path);

        void DeleteRegistryKeys(string path, string key);
    }
}
