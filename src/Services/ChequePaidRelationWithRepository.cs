using System.Collections.Generic;
using System.Linq;
using Dallanix.Data;
using Dallanix.Logic.Models;

namespace Dallanix.Logic.Services
{
    /// <summary>
    /// The links between cheque payments and the cheques they pay, with the payment each link
    /// comes from.
    /// </summary>
    public class ChequePaidRelationWithRepository
    {
        private InvoicingEntities _context;
        private ChequePaymentService _chequePaymentService;

        public ChequePaidRelationWithRepository(InvoicingEntities context, ChequePaymentService chequePaymentService)
        {
            _context = context;
            _chequePaymentService = chequePaymentService;
        }

        /// <summary>
        /// The given links, each with the cheque payment that makes it and the amount paid through
        /// it.
        /// </summary>
        public IEnumerable<ChequePaidRelationWith> FindByChequePaidRelationId(long[] chequePaidRelationIds)
        {
            var relations = _context.DocumentReference.Where(c => chequePaidRelationIds.Contains(c.Id) && !c.IsDelete).ToList();
            var payments = _chequePaymentService.Find(relations.Select(c => c.DocumentId).ToArray()).ToList();
            return relations.Select(c => new ChequePaidRelationWith
            {
                ChequePaidRelation = c,
                ChequePayment = payments.FirstOrDefault(p => p.NumericalId == c.DocumentId),
                ChequePaymentId = payments.Any(p => p.NumericalId == c.DocumentId) ? c.DocumentId : (long?)null,
                Amount = c.PartialPaymentTotalAmount
            }).ToList();
        }
    }
}
