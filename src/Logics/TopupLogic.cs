/*
 * Records a top-up as a BankTransfer and then applies its balance effects. The DTO is mapped to an
 * entity and stamped with the company, type and timestamps, then saved so it gets an Id.
 * BankTransferService then reduces the source balance and credits the petty cash side. Finally,
 * the rules compiler is notified of the new document and the company's banking-channel cache in
 * Redis is cleared.
 */
using Dallanix.Data;
using Dallanix.Data.Handlers;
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
    public class TopupLogic
    {
        private ICurrentProfile _currentProfile;
        private IDataHandler<BankTransfer> _bankTransferHandler;
        private BankTransferService _bankTransferService;
        private IDataHandler<PettyCash> _pettyCashHandler;
        private IRulesComplierService<BankTransfer, MongoDocument> _rulesComplierService;
        private IRedisBankingChannelsService _redisBankingChannelsService;

        public TopupLogic(
            IDataHandler<BankTransfer> bankTransferHandler,
            ICurrentProfile currentProfile,
            BankTransferService bankTransferService, IDataHandler<PettyCash> pettyCashHandler, IRulesComplierService<BankTransfer, MongoDocument> rulesComplierService, IRedisBankingChannelsService redisBankingChannelsService)
        {
            _bankTransferHandler = bankTransferHandler;
            _currentProfile = currentProfile;
            _bankTransferService = bankTransferService;
            _pettyCashHandler = pettyCashHandler;
            _rulesComplierService = rulesComplierService;
            _redisBankingChannelsService = redisBankingChannelsService;

        }

        public BankTransferResult Topup(BankTransferResult bankTransfer)
        {
            // The enum assignment sets Topup on both the entity and the incoming DTO, so the
            // returned object carries the type as well.
            var model = MappingEntitiesHelper.MappingData(bankTransfer, new BankTransfer());
            model.MethodPayment = bankTransfer.MethodPayment;
            model.BankTransferType = bankTransfer.BankTransferType = BankTransferType.Topup;
            model.CompanyId = _currentProfile.Company.Id;
            model.IsDelete = false;
            model.ModifiedOn = DateTime.Now;
            // CreatedOn is copied from ModifiedOn, so both hold the same instant.
            model.CreatedOn = model.ModifiedOn;

            _bankTransferHandler.Save(CreateUpdateMode.Add, model);

            // The generated Id is copied back after the save, so ReduceBalance and
            // TransferToPettyCash receive a DTO that refers to the stored transfer.
            bankTransfer.Id = model.Id;
            _bankTransferService.ReduceBalance(bankTransfer);
            _bankTransferService.TransferToPettyCash(bankTransfer);

            var documentModel = new DocumentModel<BankTransfer, MongoDocument>()
            {
                Current = model,
                CurrentJson = new MongoDocument(),
            };

            // The notification carries the saved entity with an empty MongoDocument as its JSON
            // payload.
            _rulesComplierService.Notify(documentModel, CreateUpdateMode.Add, DocumentTypes.BankTransfer);
            _redisBankingChannelsService.Remove(_currentProfile.Company.Id);

            return bankTransfer;
        }
    }
}
