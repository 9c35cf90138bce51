/*
 * Runs a single search for a value and search type and returns raw BsonDocument results.
 */
using Dallanix.Logic.Models;
using MongoDB.Bson;
using System.Collections.Generic;

namespace Dallanix.Logic.Interfaces
{
    public interface IRDSearchTaxCompany
    {
        List<BsonDocument> RDSearchTaxCompany(string value, TaxSearchTypes TaxSearchType);
    }
}
