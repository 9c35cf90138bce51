/*
 * A paged result: a non-generic base with total and current page, and a generic form that adds the
 * typed list.
 */
using System.Collections.Generic;

namespace Dallanix.Logic.Interfaces
{

    public interface ISimpleListResult
    {
        int Total { get; set; }
        int CurrentPage { get; set; }
    }

    public interface ISimpleListResult<T> : ISimpleListResult
    {
        IEnumerable<T> List { get; set; }
    }
}
