/*
 * Row that queues one migration request for a company: who asked, which kind (stored as an int),
 * its queue status and note, plus a soft-delete flag and timestamps.
 */
using System;

namespace Dallanix.Data.Models
{
    public partial class CompanyMigrations
    {
        public long Id { get; set; }
        public long CompanyId { get; set; }
        public long UserId { get; set; }
        /// <summary>
        /// A Dallanix.Logic.Models.MigrationTypes value.
        /// </summary>
        public int MigrationTypes { get; set; }
        public QueueStatus Status { get; set; }
        public string Note { get; set; }
        public bool IsDelete { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }
    }
}
