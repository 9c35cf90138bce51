namespace Dallanix.Logic.GeneralLedger
{
    /// <summary>
    /// Names of the document members that rule paths are built from, e.g. $"{RuleParam.Current}.{RuleParam.Status}"
    /// gives "Current.Status".
    /// </summary>
    public enum RuleParam
    {
        Current,
        CurrentJson,
        DepositDocumentType,
        IsBatchDocument,
        IsDelete,
        MethodPayment,
        Status,
        Value
    }
}
