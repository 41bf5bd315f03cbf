namespace Nordetra.ServiceModel.Query
{
    /// <summary>
    /// Kinds of node in a parsed $filter expression.
    /// </summary>
    public enum FilterNodeType
    {
        Root,
        OperatorLogical,
        OperatorComparison,
        Property,
        Literal
    }
}
