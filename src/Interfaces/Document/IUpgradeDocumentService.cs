/*
 * Upgrades one document kind from a reference document kind, each kind paired with its Mongo type.
 * CreateUpgrade and CreateBatchUpgrade take the same pair of arguments: the logic object for the
 * upgradable document and the document itself. Both report success as a bool. ProcessRules needs
 * only the document.
 */
using Dallanix.Data;
using Dallanix.Data.Models.DocumentModels;
using Dallanix.Data.Models.Mongo;
using Dallanix.Data.Mongo;

namespace Dallanix.Logic.Interfaces.Document
{
    public interface IUpgradeDocumentService
        <TUpgradeDocument, TReferenceDocument, TUpgradeMongo, TReferenceMongo>
        where TUpgradeDocument : IDocument
        where TReferenceDocument : IDocument
        where TUpgradeMongo : class, IMongoDocument
        where TReferenceMongo : class, IMongoDocument
    {
        bool CreateUpgrade(
            IDocumentLogic<IDocumentModel<TUpgradeDocument, TUpgradeMongo>> upgradableLogic,
            IDocumentModel<TUpgradeDocument, TUpgradeMongo> upgradableDocument);

        bool CreateBatchUpgrade(
            IDocumentLogic<IDocumentModel<TUpgradeDocument, TUpgradeMongo>> upgradableLogic,
            IDocumentModel<TUpgradeDocument, TUpgradeMongo> upgradableDocument);
        bool ProcessRules(IDocumentModel<TUpgradeDocument, TUpgradeMongo> upgradableDocument);
    }
}
