/*
 * Declares listing a company's ContactBankAccount records and creating, updating or removing one.
 * Each change reports its outcome as a bool.
 */
using Dallanix.Data;
using System.Collections.Generic;

namespace Dallanix.Logic.Interfaces
{
    public interface IBankAccount
    {
        List<ContactBankAccount> GetBankAccountList(long companyId);

        bool CreateBankAccount(ContactBankAccount contactBankAccount);

        bool UpdateBankAccount(ContactBankAccount contactBankAccount);

        bool RemoveBankAccount(ContactBankAccount contactBankAccount);
    }
}
