/*
 * One step of an execution tree, with a parent link, execution target, input, output, traverse
 * condition, and flags for execution and approval.
 */
namespace Torritix.Remediation.Agent.Common.DataModels
{
    public class Node
    {
        public string Name { get; set; }

        public int Id { get; set; }

        /// <summary>
        /// Nullable, unlike Id, so a node can carry no parent id.
        /// </summary>
        public int? ParentId { get; set; }

        public int? Path { get; set; }

        public string TypeOfNode { get; set; }

        public string ExecutionUnit { get; set; }

        public string ExecutionTarget { get; set; }

        public string Input { get; set; }

        public string Output { get; set; }

        public string TraverseCondition { get; set; }

        public bool IsExecuted { get; set; }

        public bool RequiresApproval { get; set; }

        public bool IsApproved { get; set; }
    }
}
