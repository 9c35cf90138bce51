namespace Core.Helpers
{
    /// <summary>
    /// One column condition of a query. ObjectValue, when set, is used instead of the text in
    /// ColumnValue. Columns named "bracketstart" and "bracketend" enclose conditions that are
    /// joined with OR.
    /// </summary>
    public class FilterOptions
    {
        public string ColumnName { get; set; }

        public string ColumnValue { get; set; }

        public object ObjectValue { get; set; }

        public PredicateOperator ColumnPredicateOperator { get; set; }
    }
}
