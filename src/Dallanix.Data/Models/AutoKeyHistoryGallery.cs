/*
 * Holds one gallery row of a company: an optional auto key history link, a parent id with a parent
 * flag, an optional number, name, description, tags, a guid string, an integer status, a platform,
 * a deletion flag and audit stamps.
 */
using System;

namespace Dallanix.Data.Models
{
    public partial class AutoKeyHistoryGallery
    {
        public long Id { get; set; }
        public long CompanyId { get; set; }
        /// <summary>
        /// Nullable, unlike ParentId, so a row may belong to no auto key history.
        /// </summary>
        public long? AutoKeyHistoryId { get; set; }
        public long ParentId { get; set; }
        public bool IsParent { get; set; }
        public int? No { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Tags { get; set; }
        public string Guid { get; set; }
        public int Status { get; set; }
        public Platform PlatformId { get; set; }
        public bool IsDeleted { get; set; }
        public long CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }
    }
}
