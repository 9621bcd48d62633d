/*
 * Wraps downloaded rules with a success flag and message text.
 */
namespace Torritix.Remediation.Agent.Common.DataModels
{
    public class DownloadRulesResponse
    {
        public RulesData Data { get; set; }

        public bool IsSuccess { get; set; }

        public string Message { get; set; }
    }
}
