using System.Security;

namespace Torritix.Remediation.Agent.Common.Interfaces
{
    /// <summary>
    /// This interface is used to notify registration plugin of remediation events. 
    /// </summary>
    public interface INotifyRemediation
    {
        void StartRemediation(SecureString saRegistrationId);
    }
}
