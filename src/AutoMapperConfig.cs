using AutoMapper;
using Dallanix.Data;
using Dallanix.Data.Models.Mongo;
using Dallanix.Logic.MigrateProject.Models;

namespace Dallanix.Logic
{
    /// <summary>
    /// AutoMapper's static configuration, set up once when the application starts: the maps that
    /// the static Mapper.Map calls need (BaseDocumentLogic's bill tax amounts, MigrateStockCardLogic's
    /// stock cards).
    /// </summary>
    public static class AutoMapperConfig
    {
        public static void Initialize()
        {
            Mapper.Initialize(cfg =>
            {
                cfg.CreateMap<TaxIvAmount, InvoiceTaxAmount>();
                // The stock row's Id is Mongo's own; its Type is the card's inventory type.
                cfg.CreateMap<InventoryStockCard, MongoProductInventory>()
                    .ForMember(d => d.Type, o => o.MapFrom(s => s.InventoryType))
                    .ForMember(d => d.Id, o => o.Ignore());
            });
        }
    }
}
