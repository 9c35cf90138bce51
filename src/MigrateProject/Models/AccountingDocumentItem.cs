namespace Dallanix.Logic.MigrateProject.Models
{
    /// <summary>
    /// One line of an AccountingDocument read for migration.
    /// </summary>
    public class AccountingDocumentItem
    {
    }
}
