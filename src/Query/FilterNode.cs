using System.Collections.Generic;

namespace Nordetra.ServiceModel.Query
{
    /// <summary>
    /// One node of a parsed $filter expression.
    /// </summary>
    public class FilterNode
    {
        //Initializes a new instance of the FilterNode class.
        public FilterNode(FilterNodeType type, string stringValue, params FilterNode[] children)
        {
            Type = type;
            StringValue = stringValue;
            Children = new List<FilterNode>(children);
        }

        //Gets the kind of the node.
        public FilterNodeType Type { get; private set; }

        //Gets the operator, property name or literal text of the node.
        public string StringValue { get; private set; }

        //Gets the operands of an operator, or the one expression under the root.
        public List<FilterNode> Children { get; private set; }
    }
}
