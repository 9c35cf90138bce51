/*
 * Contract for pushing a bill to the bank API for a document and its Mongo record, given push
 * status, request id, account, bank code and amount; returns the bank's response model.
 */
using Dallanix.APIClient.KBank.Models;
using Dallanix.Data;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.Logics;

namespace Dallanix.Logic.Interfaces.Service
{
    public interface IBankPushPayService
    {
        KBankResponse PushBillRequest(IDocument document,
            MongoDocument mongo,
            KBankPushBillingStatus pushStatus,
            string requestId,
            string bankAccountNumber,
            string bankCode,
            decimal billAmount);
    }
}
