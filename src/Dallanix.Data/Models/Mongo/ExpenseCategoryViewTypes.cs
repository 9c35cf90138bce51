/*
 * Flags for showing an expense category; Expense | DebitCredit gives 3.
 */
using System;

namespace Dallanix.Data.Models.Mongo
{
    [Flags]
    public enum ExpenseCategoryViewTypes
    {
        None = 0,
        Expense = 1,
        DebitCredit = 2
    }
}
