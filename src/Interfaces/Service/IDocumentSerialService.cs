/*
 * Contract for producing a document serial; the date is passed by ref, so an implementation may
 * change the caller's value.
 */
using Dallanix.Data;
using System;

namespace Dallanix.Logic.Interfaces.Service
{
    public interface IDocumentSerialService<T>
    {
        string GetDocumentSerial(IDocumentLogic _documentLogic, ref DateTime DocumentDate, DocumentSerialMode _mode = DocumentSerialMode.Auto);
    }
}
