/*
 * Small carriers used by migration. One pairs a task with its type, logic and order; one tags a
 * journal entry with a record number; one holds a company's generated SQL text.
 */
using Dallanix.Data;
using Dallanix.Logic.MigrateProject.Logics;
using Dallanix.Logic.MigrateProject.Models;
using Dallanix.Logic.Models;
using System;
using System.Threading.Tasks;

namespace Dallanix.Logic.MigrateProject.Models
{
    public class MigrationTask
    {
        /// <summary>
        /// The sequence argument is stored as Priority. IsAsync is not set here and stays false
        /// until assigned.
        /// </summary>
        public MigrationTask(MigrationTypes type, BaseMigrateLogic logic, Action task, int sequence)
        {
            this.Type = type;
            this.Task = task;
            this.Priority = sequence;
            this.Logic = logic;
        }
        public MigrationTypes Type { get; set; }
        public BaseMigrateLogic Logic { get; set; }
        public Action Task { get; set; }
        public int Priority { get; set; }
        public bool IsAsync { get; set; }
    }

    public class RecordJournalEntry
    {
        public RecordJournalEntry(int record, JournalEntry journalEntry)
        {
            this.Record = record;
            this.JournalEntry = journalEntry;
        }

        public int Record { get; set; }
        public JournalEntry JournalEntry { get; set; }
    }

    public class ResultMigrate
    {
        public long CompanyId { get; set; }
        public string SqlString { get; set; }
    }
}
