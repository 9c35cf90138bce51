namespace Dallanix.Logic.GeneralLedger
{
    public enum MergeClause
    {
        And
    }
}
