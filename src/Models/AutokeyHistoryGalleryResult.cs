/*
 * Shapes for history gallery entries: an entry with a list of child entries, a merge request
 * naming one parent id and several child ids, and a delete request holding an array of ids.
 */
using Dallanix.Data.Models;
using System.Collections.Generic;

namespace Dallanix.Logic.Models
{
    public class AutokeyHistoryGalleryResult : AutoKeyHistoryGallery
    {
        public List<AutoKeyHistoryGallery> Children { get; set; }
    }

    public class HistoryGalleryMerge
    {
        public long[] ChildrenIds { get; set; }
        public long ParentId { get; set; }
    }

    public class HistoryGalleryDelete
    {
        public long[] id { get; set; }
    }
}
