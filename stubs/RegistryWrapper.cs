// Stand-in for the agent framework's registry access (Torritix.Client.Framework.Common):
// RegistryWrapper.LocalMachine keeps values in one process-wide store that stands in for the
// registry, by key path and value name, both compared without regard to case.
using System;
using System.Collections.Generic;

namespace Torritix.Client.Framework.Common
{
    public interface IRegistryWrapper
    {
        string GetRegKeyString(string path, string name);

        string GetRegKeyString(string path, string name, string defaultValue);

        void SetRegKeyString(string path, string name, string value);

        void DeleteValue(string path, string name, bool throwOnMissingValue);

        int GetRegKeyInt(string path, string name, int defaultValue);
    }

    public class RegistryWrapper : IRegistryWrapper
    {
        private static readonly Dictionary<string, string> Store = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static IRegistryWrapper LocalMachine { get; } = new RegistryWrapper();

        private RegistryWrapper()
        {
        }

        public string GetRegKeyString(string path, string name)
        {
            return GetRegKeyString(path, name, null);
        }

        public string GetRegKeyString(string path, string name, string defaultValue)
        {
            lock (Store) return Store.TryGetValue(Key(path, name), out var value) ? value : defaultValue;
        }

        public void SetRegKeyString(string path, string name, string value)
        {
            lock (Store) Store[Key(path, name)] = value;
        }

        public void DeleteValue(string path, string name, bool throwOnMissingValue)
        {
            lock (Store)
            {
                if (!Store.Remove(Key(path, name)) && throwOnMissingValue)
                {
                    throw new ArgumentException($"No value {name} under {path}");
                }
            }
        }

        public int GetRegKeyInt(string path, string name, int defaultValue)
        {
            return int.TryParse(GetRegKeyString(path, name), out int value) ? value : defaultValue;
        }

        private static string Key(string path, string name)
        {
            // Here '/' counts as a separator like '\' and a trailing separator is dropped, so
            // "A/B\" and "A\B" reach one value; the Windows registry treats '/' as an ordinary
            // character of a key name.
            return path.Replace('/', '\\').TrimEnd('\\') + "|" + name;
        }
    }
}
