using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using System;
using System.Security.Cryptography.X509Certificates;

namespace Torritix.Remediation.Agent.Common.Interfaces
{
    /// <summary>
    /// This interface defines the methods that are required by the Device Registration Plugin from DCF
    /// </summary>
    public interface IDcfStore
    {
        bool StoreCertificate(IAgent agent, ILog log, string name, Tuple<byte[], byte[]> cert);

        X509Certificate2 RetrieveCertificate(IAgent agent, ILog log, string name);

        string GetServiceTag(IAgent agent, ILog log);
    }
}
