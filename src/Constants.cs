using System;

namespace Torritix.Remediation.Agent.Common
{
    public static class Constants
    {
        public const string RemediationAgentGuid = "{DF8A6A6B-A0A1-4B52-AA34-6AA501B205FA}";

        public const string RemediationUserProcessMutexGuid = "{EFDE7149-5963-43C7-89F5-20D70D75173C}";



        /// <summary>
        /// Maximum retry attempt time for server operations
        /// </summary>
        public const int MaxRetryMinutes = 720;

        /// <summary>
        /// Maximum number of communication retry to server
        /// </summary>
        public const uint MaxRetryCount = 10;

        public const int PolicyDownloadInterval = 24 * 60 * 60; // One day 

        /// <summary>
        /// In seconds 
        /// </summary>
        public const int PipeCloseInterval = 60 * 60; // 1 Hour 

        /// <summary>
        /// In seconds 
        /// </summary>
        public const int RemediationTreeDownloadInterval = 30 * 60; // Half an Hour 


        public const uint BytesPerKilobyte = 1024;

        public const uint KilobytesPerMegabyte = 1024;

        public const uint GetTenantFromSAWaitMinutes = 5;
    }
}
