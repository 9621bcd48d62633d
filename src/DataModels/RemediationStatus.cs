/*
 * Remediation outcomes, numbered from 0 for Ready to 8 for Complete.
 */
using System.Runtime.Serialization;

namespace Torritix.Remediation.Agent.Common.DataModels
{
    public enum RemediationStatus
    {
        /// <summary>
        /// Each EnumMember value equals the member name, so name-based and EnumMember-based
        /// serialization give the same text. Renaming a member without its value would split them.
        /// </summary>
        [EnumMember(Value = "Ready")]
        Ready,

        [EnumMember(Value = "Processing")]
        Processing,

        [EnumMember(Value = "Failed")]
        Failed,

        [EnumMember(Value = "Success")]
        Success,

        [EnumMember(Value = "Error")]
        Error,

        [EnumMember(Value = "NoRemediation")]
        NoRemediation,

        [EnumMember(Value = "InvalidSchema")]
        InvalidSchema,

        [EnumMember(Value = "Started")]
        Started,

        [EnumMember(Value = "Complete")]
        Complete
    }
}
