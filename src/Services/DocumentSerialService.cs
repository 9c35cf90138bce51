using System;
using Dallanix.Data;
using Dallanix.Logic.Interfaces;
using Dallanix.Logic.Interfaces.Service;

namespace Dallanix.Logic.Services
{
    /// <summary>
    /// Document numbers for the entity T, whose class name is its DocumentTypes member
    /// (Quotation, Invoice, ExpenseList...). The serial follows the company's running number
    /// settings; see DocumentSerialExtensions.
    /// </summary>
    public class DocumentSerialService<T> : IDocumentSerialService<T> where T : class
    {
        private readonly ICurrentProfile _currentProfile;
        private readonly IDataHandler<DocumentSerialTicket> _documentSerialTicketHandler;

        public DocumentSerialService(ICurrentProfile currentProfile, IDataHandler<DocumentSerialTicket> documentSerialTicketHandler)
        {
            _currentProfile = currentProfile;
            _documentSerialTicketHandler = documentSerialTicketHandler;
        }

        /// <summary>
        /// Auto takes the next number; Free only shows the serial the next document would get.
        /// </summary>
        public string GetDocumentSerial(IDocumentLogic _documentLogic, ref DateTime DocumentDate, DocumentSerialMode _mode = DocumentSerialMode.Auto)
        {
            var objName = typeof(T).Name;
            var documentType = (DocumentTypes)Enum.Parse(typeof(DocumentTypes), objName);
            return _currentProfile.Company.InitDocumentSerialTicket(_documentSerialTicketHandler.Context(), documentType, ref DocumentDate, objName, _mode);
        }
    }
}
