/*
 * Links documents to a batch tax filing, and unlinks them, by issuing raw UPDATE statements
 * through the Entity Framework context taken from the data handler. The Add and Remove methods
 * take explicit id lists, split them into chunks of at most LIMIT_ITEM_PER_BATCH and build one
 * parameterized IN list per chunk. The ByBatchTaxFillingId methods clear every row pointing at a
 * given batch in one statement. Every statement is limited to the given company and to rows whose
 * IsDelete is 0. Buy methods also set SupplierInvoiceStatus, while Sell methods touch only
 * BatchTaxFilingId.
 */
using Dallanix.Data;
using Dallanix.Data.Interfaces;
using System;
using System.Collections.Generic;
using SqlParameter = System.Data.SQLite.SQLiteParameter;
using System.Linq;

namespace Dallanix.Logic.Extensions
{
    public static class BatchTaxFilingExtensions
    {
        /// <summary>
        /// Sets BatchTaxFilingId on the listed buy documents and marks their SupplierInvoiceStatus
        /// as Hilight. T is used only for its constraints and to reach the context. The handler's
        /// context must be an InvoicingEntities, or the cast throws.
        /// </summary>
        public static void AddBuyDocumentItem<T>(long batchTaxFillingId, List<long> docIds, IDataHandler<T> dataHandler, DocumentTypes documentType, long companyId)
            where T : class, IDocument, IHasSupplierInvoice, IBatchTaxFilingItem
        {
            var context = (InvoicingEntities)dataHandler.Context();

            // An empty id list yields no chunks, so no command is executed. A null list makes the
            // LINQ Select inside GetChrunks throw ArgumentNullException.
            var chrunks = GetChrunks(docIds);

            var dataBaseName = GetDataBaseName(documentType);

            foreach (var chrunk in chrunks)
            {
                var parameterList = new List<SqlParameter>();

                // Each id gets its own positional parameter (@id0, @id1, and so on), so values
                // never enter the SQL text. Names restart at @id0 for every chunk, since each
                // chunk is a separate command.
                for (int i = 0; i < chrunk.Length; i++)
                {
                    parameterList.Add(new SqlParameter($"@id{i}", chrunk[i]));
                }

                // The IN list is built before the shared parameters are appended, so it holds only
                // the id parameter names. Adding @batchTaxFilingId and the others first would put
                // them into the IN clause.
                var lhs_s = string.Join(",", parameterList.Select(s => s.ParameterName));
                var sql = $@"UPDATE {dataBaseName} SET [BatchTaxFilingId] = @batchTaxFilingId ,[SupplierInvoiceStatus] = @supplierInvoiceStatus WHERE [CompanyId] = @companyId and [IsDelete] = 0 and [Id] IN({lhs_s});";

                parameterList.Add(new SqlParameter("@batchTaxFilingId", batchTaxFillingId));
                parameterList.Add(new SqlParameter("@supplierInvoiceStatus", SupplierInvoiceStatus.Hilight));
                parameterList.Add(new SqlParameter("@companyId", companyId));

                // Runs once per chunk, so 2500 ids produce three UPDATE commands of 1000, 1000 and
                // 500 ids.
                context.Database.ExecuteSqlCommand(sql, parameterList.ToArray());
            }
        }

        /// <summary>
        /// Same as AddBuyDocumentItem but for sell tables. SupplierInvoiceStatus is not touched, so
        /// T need not implement IHasSupplierInvoice.
        /// </summary>
        public static void AddSellDocumentItem<T>(long batchTaxFillingId, List<long> docIds, IDataHandler<T> dataHandler, DocumentTypes documentType, long companyId)
            where T : class, IDocument, IBatchTaxFilingItem
        {
            var context = (InvoicingEntities)dataHandler.Context();

            var chrunks = GetChrunks(docIds);

            var dataBaseName = GetDataBaseName(documentType);

            foreach (var chrunk in chrunks)
            {
                var parameterList = new List<SqlParameter>();

                for (int i = 0; i < chrunk.Length; i++)
                {
                    parameterList.Add(new SqlParameter($"@id{i}", chrunk[i]));
                }

                var lhs_s = string.Join(",", parameterList.Select(s => s.ParameterName));

                var sql = $@"UPDATE {dataBaseName} SET [BatchTaxFilingId] = @batchTaxFilingId WHERE [CompanyId] = @companyId and [IsDelete] = 0 and [Id] IN({lhs_s})";

                parameterList.Add(new SqlParameter("@batchTaxFilingId", batchTaxFillingId));
                parameterList.Add(new SqlParameter("@companyId", companyId));

                context.Database.ExecuteSqlCommand(sql, parameterList.ToArray());
            }
        }

        /// <summary>
        /// Detaches the listed documents from whatever batch they are on by setting
        /// BatchTaxFilingId to null, and resets SupplierInvoiceStatus to None. Rows that are
        /// deleted or belong to another company are left as they are.
        /// </summary>
        public static void RemoveBuyDocumentItem<T>(List<long> removeIds, IDataHandler<T> dataHandler, DocumentTypes documentType, long companyId)
            where T : class, IDocument, IHasSupplierInvoice, IBatchTaxFilingItem
        {
            var context = (InvoicingEntities)dataHandler.Context();

            var chrunks = GetChrunks(removeIds);

            var dataBaseName = GetDataBaseName(documentType);

            foreach (var chrunk in chrunks)
            {
                var parameterList = new List<SqlParameter>();

                for (int i = 0; i < chrunk.Length; i++)
                {
                    parameterList.Add(new SqlParameter($"@id{i}", chrunk[i]));
                }

                var lhs_s = string.Join(",", parameterList.Select(s => s.ParameterName));

                var sql = $@"UPDATE {dataBaseName} SET [BatchTaxFilingId] = null " +
                                                    $",[SupplierInvoiceStatus] = @supplierInvoiceStatus " +
                                                    $"WHERE [CompanyId] = @companyId and [IsDelete] = 0 and [Id] IN({lhs_s});";

                parameterList.Add(new SqlParameter("@supplierInvoiceStatus", SupplierInvoiceStatus.None));
                parameterList.Add(new SqlParameter("@companyId", companyId));

                context.Database.ExecuteSqlCommand(sql, parameterList.ToArray());
            }
        }

        /// <summary>
        /// Counterpart of RemoveBuyDocumentItem for sell documents; only BatchTaxFilingId is
        /// cleared.
        /// </summary>
        public static void RemoveSellDocumentItem<T>(List<long> removeIds, IDataHandler<T> dataHandler, DocumentTypes documentType, long companyId)
            where T : class, IDocument, IBatchTaxFilingItem
        {
            var context = (InvoicingEntities)dataHandler.Context();

            var chrunks = GetChrunks(removeIds);

            var dataBaseName = GetDataBaseName(documentType);

            foreach (var chrunk in chrunks)
            {
                var parameterList = new List<SqlParameter>();

                for (int i = 0; i < chrunk.Length; i++)
                {
                    parameterList.Add(new SqlParameter($"@id{i}", chrunk[i]));
                }

                var lhs_s = string.Join(",", parameterList.Select(s => s.ParameterName));

                var sql = $@"UPDATE {dataBaseName} " +
                                        $"SET [BatchTaxFilingId] = null " +
                                        $"WHERE [CompanyId] = @companyId and [IsDelete] = 0 and [Id] IN({lhs_s});";

                parameterList.Add(new SqlParameter("@companyId", companyId));

                context.Database.ExecuteSqlCommand(sql, parameterList.ToArray());
            }
        }

        /// <summary>
        /// Clears the link for every non-deleted row of the company that points at
        /// batchTaxFillingId, however many there are. It does this in a single statement without
        /// chunking and resets SupplierInvoiceStatus to None.
        /// </summary>
        public static void RemoveBuyDocumentItemByBatchTaxFillingId<T>(long batchTaxFillingId, IDataHandler<T> dataHandler, DocumentTypes documentType, long companyId)
            where T : class, IDocument, IHasSupplierInvoice, IBatchTaxFilingItem
        {
            var context = (InvoicingEntities)dataHandler.Context();

            var dataBaseName = GetDataBaseName(documentType);

            var sql = $@"UPDATE {dataBaseName} SET [BatchTaxFilingId] = null " +
                                                $",[SupplierInvoiceStatus] = @supplierInvoiceStatus " +
                                                $"WHERE [CompanyId] = @companyId and [IsDelete] = 0 and [BatchTaxFilingId] = @batchTaxFilingId;";

            var parameterList = new List<SqlParameter>();

            parameterList.Add(new SqlParameter("@supplierInvoiceStatus", SupplierInvoiceStatus.None));
            parameterList.Add(new SqlParameter("@companyId", companyId));
            parameterList.Add(new SqlParameter("@batchTaxFilingId", batchTaxFillingId));

            context.Database.ExecuteSqlCommand(sql, parameterList.ToArray());
        }

        /// <summary>
        /// Sell counterpart of RemoveBuyDocumentItemByBatchTaxFillingId, clearing only
        /// BatchTaxFilingId.
        /// </summary>
        public static void RemoveSellDocumentItemByBatchTaxFillingId<T>(long batchTaxFillingId, IDataHandler<T> dataHandler, DocumentTypes documentType, long companyId)
            where T : class, IDocument, IBatchTaxFilingItem
        {
            var context = (InvoicingEntities)dataHandler.Context();

            var dataBaseName = GetDataBaseName(documentType);

            var sql = $@"UPDATE {dataBaseName} SET [BatchTaxFilingId] = null " +
                                    $"WHERE [CompanyId] = @companyId and [IsDelete] = 0 and [BatchTaxFilingId] = @batchTaxFilingId;";

            var parameterList = new List<SqlParameter>();

            parameterList.Add(new SqlParameter("@companyId", companyId));
            parameterList.Add(new SqlParameter("@batchTaxFilingId", batchTaxFillingId));

            context.Database.ExecuteSqlCommand(sql, parameterList.ToArray());
        }

        private static readonly int LIMIT_ITEM_PER_BATCH = 1000;

        /// <summary>
        /// Maps a document type to its bracketed table name. The name is interpolated into the SQL
        /// text because identifiers cannot be passed as parameters. Types not listed return null.
        /// </summary>
        private static string GetDataBaseName(DocumentTypes documentType)
        {
            switch (documentType)
            {
                case DocumentTypes.ReceiveBill: return "[dbo].[Purchase]";
                case DocumentTypes.Expense: return "[dbo].[ExpenseList]";
                case DocumentTypes.Invoice: return "[dbo].[Invoice]";
                case DocumentTypes.CashInvoice: return "[dbo].[CashInvoice]";
                case DocumentTypes.CreditNote: return "[dbo].[CreditNote]";
                case DocumentTypes.DebitNote: return "[dbo].[DebitNote]";
                default: return null;
            }
        }

        /// <summary>
        /// Splits the list into arrays of consecutive items by dividing each index by
        /// LIMIT_ITEM_PER_BATCH with integer division. Indexes 0 to 999 go to chunk 0, 1000 to 1999
        /// to chunk 1, and so on, with order kept within and across chunks.
        /// </summary>
        private static T[][] GetChrunks<T>(List<T> ids)
        {
            var chrunksList = ids.Select((s, i) => new { Value = s, Index = i })
                                 .GroupBy(x => x.Index / LIMIT_ITEM_PER_BATCH)
                                 .Select(grp => grp.Select(x => x.Value).ToArray())
                                 .ToArray();

            return chrunksList;
        }
    }
}
