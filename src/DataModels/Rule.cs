/*
 * Rule definition with an integer id, name, type, text, problem type and enabled flag.
 */
namespace Torritix.Remediation.Agent.Common.DataModels
{
    public class Rule
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public string Text { get; set; }

        public string ProblemType { get; set; }

        public bool Enabled { get; set; }
    }
}
