/*
 * Declares a PettyCash lookup by id and void operations that take either a BankTransferResult or a
 * petty cash id with a decimal amount.
 */
using Dallanix.Data.Models;
using Dallanix.Logic.Models;

namespace Dallanix.Logic.Interfaces
{
    public interface IBankTransferService
    {
        PettyCash FindBankingChannelById(long id);
        void TransferToPettyCash(BankTransferResult bankTransfer);
        void ReduceBalance(BankTransferResult bankTransfer);
        void DeductionPaymentPettyCash(long pettyCashId, decimal amount);
        void ReceivePaymentPettyCash(long pettyCashId, decimal amount);
    }
}
