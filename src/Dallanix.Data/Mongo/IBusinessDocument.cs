using System.Collections.Generic;
using Dallanix.Data.Models.Mongo;

namespace Dallanix.Data.Mongo
{
    /// <summary>
    /// A document body that carries product lines.
    /// </summary>
    public interface IBusinessDocument : IMongoDocument
    {
        List<ProductItem> ProductItems { get; set; }
    }
}
