/*
 * Gallery holding a collection of Media; ExpenseList links to one by GalleryId.
 */
using System.Collections.Generic;

namespace Dallanix.Data
{
    public partial class Gallery
    {
        public long Id { get; set; }

        public virtual ICollection<Media> Media { get; set; }
    }
}
