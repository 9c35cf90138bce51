/*
 * Declares, for a document type T, a sheet of string keys paired with int values.
 */
using Dallanix.Data;
using System.Collections.Generic;

namespace Dallanix.Logic.Helpers
{
    public interface IDocumentActionSheetHelper<T>
        where T : class, IDocument
    {
        List<KeyValuePair<string, int>> GetSheet();
    }
}
