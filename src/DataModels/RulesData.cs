/*
 * Rules list with a separate Count that is not checked against it here.
 */
using System.Collections.Generic;

namespace Torritix.Remediation.Agent.Common.DataModels
{
    public class RulesData
    {
        public List<RemediationRule> Rules { get; set; }

        public int Count { get; set; }
    }
}
