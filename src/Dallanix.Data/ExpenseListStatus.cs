namespace Dallanix.Data
{
    /// <summary>
    /// Expense statuses as stored in ExpenseList.Status.
    /// </summary>
    public enum ExpenseListStatus
    {
        Payment = ExpenseStatus.Paid
    }
}
