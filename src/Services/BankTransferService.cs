/*
 * Adjusts petty cash balances for the current company when impress transfers and petty cash
 * payments happen. Each balance method looks up a petty cash record through
 * FindBankingChannelById, changes RemainingBalance and saves the record in Modify mode through the
 * shared data handler. If the transfer does not match one of the expected cases, or no record is
 * found, nothing is saved. The two payment methods also drop the company's cached channel lists,
 * so the next listing is rebuilt with the new balance.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using System.Collections.Generic;

namespace Dallanix.Logic.Services
{
    public class BankTransferService: IBankTransferService
    {
        private IDataHandler<PettyCash> _pettyCashHandler;
        private ICurrentProfile _currentProfile;
        private IRedisBankingChannelsService _redisBankingChannelsService;

        public BankTransferService(
            ICurrentProfile currentProfile,
            IDataHandler<PettyCash> pettyCashHandler,
            IRedisBankingChannelsService redisBankingChannelsService)
        {
            _currentProfile = currentProfile;
            _pettyCashHandler = pettyCashHandler;
            _redisBankingChannelsService = redisBankingChannelsService;
        }

        public PettyCash FindBankingChannelById(long id)
        {
            // The lookup matches on the company as well as the id, so an id that belongs to
            // another company finds no record, and every caller in this class treats that as
            // nothing to update.
            return _pettyCashHandler.Find(b => b.CompanyId == _currentProfile.Company.Id && b.Id == id);
        }

        public void TransferToPettyCash(BankTransferResult bankTransfer)
        {
            decimal balance = bankTransfer.Amount; //impress amount value
            PettyCash pettyCash = null;

            // Only two cases credit anything: a get-impress with a destination, or a
            // return-impress paid by petty cash with a destination; any other combination leaves
            // balances untouched and saves nothing.
            if ((bankTransfer.BankTransferType == BankTransferType.GetImpress && bankTransfer.ToBankingChannelId != null) 
                || (bankTransfer.BankTransferType == BankTransferType.ReturnImpress && bankTransfer.MethodPayment == PaymentMethod.PettyCash && bankTransfer.ToBankingChannelId != null))
            {
                pettyCash = FindBankingChannelById((long)bankTransfer.ToBankingChannelId);
                if(pettyCash != null)
                {
                    decimal? remainingBalance = pettyCash.RemainingBalance + balance;
                    // The limit is raised only for a get-impress with UpdateCashLitmit set, and
                    // only up to the new balance: a balance of 300 plus 500 gives 800, which
                    // replaces a limit of 700 but leaves a limit of 1000 unchanged.
                    if (bankTransfer.UpdateCashLitmit && (remainingBalance > pettyCash.CashLimit) && (bankTransfer.BankTransferType == BankTransferType.GetImpress))
                    {
                        pettyCash.CashLimit = (decimal)remainingBalance;
                    }
                    pettyCash.RemainingBalance = (decimal)remainingBalance;

                    _pettyCashHandler.Save(Data.CreateUpdateMode.Modify, pettyCash);
                }
            }
        }

        /// <summary>
        /// Takes the amount from the source petty cash for a return-impress transfer, or for a
        /// get-impress paid from petty cash (another source names a bank account or cash), with no
        /// floor at zero.
        /// </summary>
        public void ReduceBalance(BankTransferResult bankTransfer)
        {
            PettyCash pettyCash = new PettyCash();
            // The payment-method check here is on the get-impress branch, the mirror image of
            // TransferToPettyCash, where it is on the return-impress branch.
            if ((bankTransfer.BankTransferType == BankTransferType.GetImpress && bankTransfer.MethodPayment == PaymentMethod.PettyCash && bankTransfer.FromBankingChannelId != null)
                || (bankTransfer.BankTransferType == BankTransferType.ReturnImpress && bankTransfer.FromBankingChannelId != null))
            {
                pettyCash = FindBankingChannelById((long)bankTransfer.FromBankingChannelId);
                if(pettyCash != null)
                {
                    pettyCash.RemainingBalance = pettyCash.RemainingBalance - bankTransfer.Amount;
                    _pettyCashHandler.Save(Data.CreateUpdateMode.Modify, pettyCash);
                }
            }
        }

        public void DeductionPaymentPettyCash(long pettyCashId, decimal amount)
        {
            var pettyCash = FindBankingChannelById(pettyCashId);
            if (pettyCash != null)
            {
                // Nothing stops a deduction larger than the balance: a balance of 100 less 150
                // becomes -50.
                pettyCash.RemainingBalance = (decimal)pettyCash.RemainingBalance - amount;
                _pettyCashHandler.Save(Data.CreateUpdateMode.Modify, pettyCash);
                // The cache is dropped after the save, so a listing rebuilt afterwards reads the
                // updated balance.
                _redisBankingChannelsService.Remove(_currentProfile.Company.Id);
            }
        }

        public void ReceivePaymentPettyCash(long pettyCashId, decimal amount)
        {
            var pettyCash = FindBankingChannelById(pettyCashId);
            if (pettyCash != null)
            {
                pettyCash.RemainingBalance = (decimal)pettyCash.RemainingBalance + amount;
                _pettyCashHandler.Save(Data.CreateUpdateMode.Modify, pettyCash);
                _redisBankingChannelsService.Remove(_currentProfile.Company.Id);
            }
        }
    }
}
