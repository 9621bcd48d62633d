/*
 * Keeps agent certificates in a LocalMachine certificate store keyed only by FriendlyName, and
 * derives a device service tag from WMI data. StoreCertificate deletes every certificate with the
 * given name and then adds the new one, so RetrieveCertificate's exact-name lookup finds it. Store
 * writes are serialized by one static lock; reads take no lock. GetServiceTag uses the BIOS serial
 * directly for Torritix hardware and otherwise prefixes it with a three-letter manufacturer code.
 */
namespace Torritix.Remediation.Agent.Common
{
    using Torritix.Client.Framework.Common;
    using Torritix.Client.Framework.Helper;
    using Torritix.Client.Framework.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;
    using Torritix.Remediation.Agent.Common.Interfaces;
    using Torritix.Remediation.Agent.Common.Utilities;

    public class DcfStore: IDcfStore
    {
        #region Private Field(s)
        private static readonly string CERTSTORENAME = "Torritix Trusted Certificates";
        /// <summary>
        /// Static, so the lock is shared by every DcfStore instance in the process; both the
        /// removal and the add in StoreCertificate take it.
        /// </summary>
        private static readonly object SyncObject = new();


        /// <summary>
        /// Searched in list order by case-insensitive prefix match on the WMI manufacturer string,
        /// so the first matching entry decides the code; a manufacturer matching none gets MSC.
        /// </summary>
        private static readonly List<(string InitialName, string Prefix)> _manufacturerInitialNameToPrefix = new()
        {
            (InitialName: "Acer", Prefix: "ACE"),
            (InitialName: "ASUS", Prefix: "ASU"),
            (InitialName: "HP", Prefix: "HPQ"),
            (InitialName: "LENOVO", Prefix: "LEN"),
            (InitialName: "Microsoft", Prefix: "MRS"),
            (InitialName: "Panasonic", Prefix: "PAN"),
        };

        #endregion

        #region Public Method(s)
        /// <summary>
        /// This method stores the certificate in the CertificateStore
        /// </summary>
        /// <param name="agent">IAgent</param>
        /// <param name="log">ILog</param>
        /// <param name="name">Name of certificate</param>
        /// <param name="cert">Byte array of cert to be store</param>
        /// <returns>Returns true if successfully stored</returns>
        public bool StoreCertificate(IAgent agent, ILog log, string name, Tuple<byte[], byte[]> cert)
        {
            bool functionReturn = false;
            // Clears any certificate already holding this friendly name so only the new entry
            // carries it; this call takes and releases the lock before the add below takes it
            // again.
            RemoveCertFromStore(name);
            lock (SyncObject)
            {
                using (X509Store x509Store = new(CERTSTORENAME, StoreLocation.LocalMachine))
                {
                    x509Store.Open(OpenFlags.ReadWrite);
                     // The first tuple item holds the encoded certificate; the friendly name is
                     // set before Add so the store entry carries it.
                     X509Certificate2 certificate = new (cert.Item1);
                     certificate.FriendlyName = name;
                     x509Store.Add(certificate);
                     functionReturn = true;
                }
            }

            return functionReturn;
        }


        /// <summary>
        /// Method to Retrieve the Certificate from the certificate store
        /// </summary>
        /// <param name="agent">IAgent</param>
        /// <param name="log">ILog</param>
        /// <param name="name">System.String</param>
        /// <returns>X509Certificate2</returns>
        public X509Certificate2? RetrieveCertificate (IAgent agent, ILog log, string name)
        {
            X509Certificate2? certificate = null;
            using (X509Store x509Store = new (CERTSTORENAME, StoreLocation.LocalMachine))
            {
                x509Store.Open(OpenFlags.ReadOnly);
                // Exact, case-sensitive name match; returns null when no certificate has the name
                // or the store is empty.
                certificate = x509Store.Certificates.OfType<X509Certificate2>().FirstOrDefault(x => x.FriendlyName == name);
            }

            return certificate;
        }

        public string? GetServiceTag(IAgent agent, ILog log)
        {
            string? serviceTag = null;
            var biosData = WmiBiosInfo.Discover(".");
            if (biosData == null)
            {
                log.Error("DcfStoreGetServiceTag - Bios data is unavailable and cannot proceed further");
                return null;
            }

            var computerinfo = WmiCompSysInfo.Discover(".");
            // A null manufacturer makes this comparison false, so control falls to the other
            // branch and fails its checks. Example: "Torritix Inc." uppercases to a match and
            // returns the raw serial.
            if (computerinfo.Manufacturer?.ToUpper().StartsWith("TORRITIX") == true)
            {
                log.Trace("DcfStoreGetServiceTag: Manufacturer is Torritix");
                serviceTag = biosData.SerialNumber;
            }
            else
            {
                // Checked first so the log reports both missing values at once instead of naming
                // only the manufacturer.
                if (string.IsNullOrEmpty(biosData.SerialNumber) && string.IsNullOrEmpty(computerinfo.Manufacturer))
                {
                    log.Error("DcfStoreGetServiceTag: Both Manufacturer and Service tag is unavailable and cannot proceed further");
                    return null;
                }

                if (string.IsNullOrEmpty(computerinfo.Manufacturer))
                {
                    log.Error("DcfStoreGetServiceTag: Manufacturer is unavailable and cannot proceed further");
                    return null;
                }

                if (string.IsNullOrEmpty(biosData.SerialNumber))
                {
                    log.Error("DcfStoreGetServiceTag: Service tag is unavailable and cannot proceed further");
                    return null;
                }

                // Example: manufacturer "Lenovo" with serial "PF12AB" gives "LEN-PF12AB"; an
                // unlisted manufacturer with the same serial gives "MSC-PF12AB".
                serviceTag = $"{MapManufacturerCode(computerinfo.Manufacturer)}-{biosData.SerialNumber}";
                log.Trace($"DcfStoreGetServiceTag: Manufacturer is Non-Torritix and its service tag is {serviceTag}");
            }

            return serviceTag;
        }
        #endregion

        #region Private Methods
        private static string MapManufacturerCode (string manufacturer)
        {
            // When nothing matches, FirstOrDefault returns the default tuple whose Prefix is null,
            // which ?? turns into MSC. For example, "hp inc" matches HP case-insensitively and
            // gives HPQ.
            return _manufacturerInitialNameToPrefix.FirstOrDefault(item => manufacturer.StartsWith(item.InitialName, StringComparison.OrdinalIgnoreCase)).Prefix ?? "MSC";
        }

        private void RemoveCertFromStore(string friendlyName)
        {
            ValidationUtils.ThrowIfNullOrEmptyString(friendlyName, nameof(friendlyName));
            lock (SyncObject)
            {

                X509Store store = new(CERTSTORENAME, StoreLocation.LocalMachine);

                if (ValidationUtils.IsNotNull(store))
                {
                    store.Open(OpenFlags.ReadWrite);
                    X509Certificate2Collection collection = new ();
                    foreach (X509Certificate2 cert in store.Certificates)
                    {
                        if (string.Compare(cert.FriendlyName, friendlyName) == 0)
                        {
                            collection.Add(cert);
                        }
                    }
                    // Matches are gathered first and removed in one RemoveRange call; an empty
                    // collection leaves the store unchanged.
                    store.RemoveRange(collection);
                    store.Close();
                }
            }
        }
        #endregion
    }

}
