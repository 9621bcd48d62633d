/*
 * Wraps a Microsoft.Win32.RegistryKey so it can be opened once at a hive and optional sub-key,
 * used, and then disposed for good. Open calls OpenHive, which sets _key to the base key; a
 * sub-key then replaces _key with a writable handle. Every other member checks the disposed flag
 * and that _key is set before acting, so the order is Open, then use, then Dispose or Close;
 * reopening after dispose throws.
 */
using Torritix.Remediation.Agent.Common.Interfaces;
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace Torritix.Remediation.Agent.Common.Utilities
{
    /// <summary>
    /// This class accesses registry keys from a specified location
    /// </summary>
    public sealed class RegistryKey : IRegistryKey, IDisposable
    {
        // Stores the registry key object
        private Microsoft.Win32.RegistryKey _key;

        // Prevent multiple dispose
        private bool disposedValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryKey"/> class
        /// </summary>
        public RegistryKey()
        {
        }

        /// <summary>
        /// Finalizer to close the registry key and release the resources
        /// </summary>
        ~RegistryKey()
        {
            Close();
        }

        /// <summary>
        /// Open the registry value from the specified registry
        /// </summary>
        /// <param name="hive">Specifies the registry hive</param>
        /// <param name="subKey">Specifies the registry key path</param>
        /// <param name="view">Specifies the registry hive view to access</param>
        public void Open(RegistryHive hive, string subKey = null, RegistryView view = RegistryView.Registry64)
        {
            // Open base registry key
            Microsoft.Win32.RegistryKey key = OpenHive(hive, view);

            // Open registry sub-key
            if (subKey != null)
            {
                try
                {
                    // The sub-key is opened writable, so callers may delete values through it; a
                    // missing sub-key returns null.
                    _key = _key.OpenSubKey(subKey, true);

                    if (_key == null)
                    {
                        // _key is null after this throw, so the check against reopening no longer
                        // blocks a later Open on this instance.
                        throw new KeyNotFoundException("OpenSubKey " + subKey + " failed");
                    }
                }
                finally
                {
                    // OpenHive returns a handle only for the PerformanceData hive, so for other
                    // hives nothing is disposed here.
                    key?.Dispose();
                }
            }
        }

        /// <summary>
        /// Close the registry key
        /// </summary>
        public void Close()
        {
            Dispose();
        }

        /// <summary>
        /// Deletes a value in the registry key path
        /// </summary>
        /// <param name="valueName">Represents the reg key name to be deleted</param>
        public void DeleteValue(string valueName)
        {
            CheckInitialized();
           
            try
            {
                // Exceptions from the delete, such as the value not existing, are ignored, so once
                // the key is open this method never fails.
                _key.DeleteValue(valueName);
            }
            catch
            {

            }

        }

        /// <summary>
        /// Open the containing hive
        /// </summary>
        /// <remarks>Registry key hive is not tracked by class</remarks>
        /// <param name="hive">Specifies the registry hive</param>
        /// <param name="view">Specifies the registry view to access</param>
        /// <returns>Opaque handle to the root key for the operating system database storing the performance data</returns>
        private Microsoft.Win32.RegistryKey OpenHive(RegistryHive hive, RegistryView view)
        {
            // If the registry key is disposed, dont move forward
            if (disposedValue)
            {
                throw new InvalidOperationException("RegistryKey cannot be reused");
            }

            // If the registry is already opened for a hive, throw an error
            if (_key != null)
            {
                // _key is non-null only after a successful Open, so a second Open on the same
                // instance fails here.
                throw new InvalidOperationException("RegistryKey already initialized");
            }

            // Open the registry key
            _key = Microsoft.Win32.RegistryKey.OpenBaseKey(hive, view);

            // Eventually the below method will be used if the registry handled is needed to be passed for other method
            return hive == RegistryHive.PerformanceData ? _key : null;
        }

        /// <summary>
        /// Checks if the registry key is available or not, else throws an exception
        /// </summary>
        private void CheckInitialized()
        {
            // Guards every use of _key: a disposed instance and one never opened fail with
            // different messages.
            if (disposedValue)
            {
                throw new InvalidOperationException("RegistryKey cannot be reused");
            }
            if (_key == null)
            {
                throw new InvalidOperationException("RegistryKey not initialized");
            }
        }

        /// <summary>
        /// Dispose the registry key
        /// </summary>
        /// <param name="disposing">True if the class is explicitly disposed</param>
        private void Dispose(bool disposing)
        {
            // Only the first call does any work, so Close and Dispose may both be called without
            // error.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Cleanup runs only on an explicit Dispose or Close (disposing true);
                    // disposedValue is set either way, so the instance cannot be used again.
                    _key?.Close();
                    _key?.Dispose();
                }
                disposedValue = true;
            }
        }

        /// <summary>
        /// Dispose the registry key
        /// </summary>
        public void Dispose()
        {
            Dispose(true);          
            // The key is already released, so the finalizer does not need to run.
            GC.SuppressFinalize(this);
        }
    }
}
