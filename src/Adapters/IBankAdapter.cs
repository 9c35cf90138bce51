/*
 * Generic contract for importing a bank input of type T, constrained to BaseModel, for a company
 * id and returning TResult.
 */
using Dallanix.APIClient.Models;
using Dallanix.Data.Handlers;
using MongoDB.Bson;
using System.Xml.Serialization;
using Dallanix.Data.Models;


using Dallanix.Data.Models.Mongo;

namespace Dallanix.Logic.Adapters
{
    public interface IBankAdapter<T, TResult> where T : BaseModel
    {
        TResult Import(T _model, long _companyId);
    }
}
