/*
 * Supplies the device certificate, registration details, tenant, a JWT built from any payload
 * object, and proxy details. GetProxyDetailsFromSA returns nothing, and SAProxy is read as a
 * property.
 */
using System.Security.Cryptography.X509Certificates;
using Torritix.Remediation.Agent.Common.DataModels;
using Torritix.SupportAssist.Client.DomainModel;

namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface IProvideDeviceInformation
    {
        X509Certificate2 RetrieveDeviceCertificate();

        RegistrationDetails RetrieveRegistrationInformation();

        string CreateDeviceJwt(object payload);

        Tenant RetrieveTenantInformation();

        Proxy SAProxy { get; }

        void GetProxyDetailsFromSA();
    }
}
