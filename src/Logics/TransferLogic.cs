/*
 * Records a transfer between banking channels as a BankTransfer and applies its effects, following
 * the same steps as TopupLogic but with type Transfer. The entity is saved first to obtain an Id.
 * BankTransferService then reduces the source balance and runs its petty cash step. The rules
 * compiler is notified, and the company's Redis banking-channel cache is cleared.
 */
using Dallanix.Data;
using Dallanix.Data.Models;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.GeneralLedger;
using Dallanix.Logic.Helpers;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Models;
using Dallanix.Logic.Services;
using System;
using System.Collections.Generic;

namespace Dallanix.Logic.Logics
{
    public class TransferLogic
    {
        private ICurrentProfile _currentProfile;
        private IDataHandler<BankTransfer> _bankTransferHandler;
        private BankTransferService _bankTransferService;
        
        private IRulesComplierService<BankTransfer, MongoDocument> _rulesComplierService;
        protected IRedisBankingChannelsService _redisBankingChannelsService;
        public TransferLogic(
            IDataHandler<BankTransfer> bankTransferHandler,
            ICurrentProfile currentProfile,
            BankTransferService bankTransferService, IRulesComplierService<BankTransfer,MongoDocument> rulesComplierService, IRedisBankingChannelsService redisBankingChannelsService)
        {
            _bankTransferHandler = bankTransferHandler;
            _currentProfile = currentProfile;
            _bankTransferService = bankTransferService;
            _rulesComplierService = rulesComplierService;
            _redisBankingChannelsService = redisBankingChannelsService;
         
        }

        public BankTransferResult Transfer(BankTransferResult bankTransfer)
        {
            var model = MappingEntitiesHelper.MappingData(bankTransfer, new BankTransfer());
            model.MethodPayment = bankTransfer.MethodPayment;
            // The chained assignment marks both the entity and the returned DTO as a Transfer.
            model.BankTransferType = bankTransfer.BankTransferType = BankTransferType.Transfer;
            model.CompanyId = _currentProfile.Company.Id;
            model.IsDelete = false;
            model.ModifiedOn = DateTime.Now;
            model.CreatedOn = model.ModifiedOn;
            _bankTransferHandler.Save(CreateUpdateMode.Add, model);
            // ReduceBalance and TransferToPettyCash both receive the DTO, so it must carry the
            // stored Id before they run.
            bankTransfer.Id = model.Id;
            _bankTransferService.ReduceBalance(bankTransfer);
            _bankTransferService.TransferToPettyCash(bankTransfer);

            var documentModel = new DocumentModel<BankTransfer,MongoDocument>()
            {
                Current = model,
                CurrentJson = new MongoDocument(),
            };

            // The rules compiler receives the saved entity with an empty MongoDocument as the
            // current JSON.
            _rulesComplierService.Notify(documentModel,CreateUpdateMode.Add, DocumentTypes.BankTransfer);
            // The cache is cleared last, after the balances have changed, so later reads rebuild
            // it from stored data.
            _redisBankingChannelsService.Remove(_currentProfile.Company.Id);

            return bankTransfer;
        }

    }
}
