/*
 * Holds the condition list and the operator strings of a rule expression.
 */
using System.Collections.Generic;

namespace Torritix.Remediation.Agent.Common.DataModels
{
    public class Expression
    {
        /// <summary>
        /// Both lists start empty, so a new Expression never has null lists unless a caller or a
        /// deserializer assigns null.
        /// </summary>
        public List<Condition> Conditions { get; set; } = new List<Condition>();

        public List<string> Operators { get; set; } = new List<string>();
    }

    public class Condition
    {
        public string Field { get; set; }
 
        public string Operator { get; set; }
 
        public string Value { get; set; }

        public string Type { get; set; }

        public Dictionary<string, object> Input { get; set; }
     }
}
