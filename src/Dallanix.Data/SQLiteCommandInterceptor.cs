using System.Data.Common;
using System.Data.Entity.Infrastructure.Interception;
using System.Data.SQLite;
using System.Text.RegularExpressions;

namespace Dallanix.Data
{
    /// <summary>
    /// Stands in on SQLite for the SQL Server objects that the code calls by name: the procedures
    /// GenerateChartOfAccount and GenerateSystemChartOfAccount, the function
    /// ufnGetBusinessCategoryView_V2, and the T-SQL of the nested-set queries on ChartOfAccount
    /// (SELECT TOP n, [gl]. and [dbo]. schema prefixes).
    /// </summary>
    public class SQLiteCommandInterceptor : DbCommandInterceptor
    {
        private static readonly Regex ProcedureCall = new Regex(@"^\s*exec\s+(\w+)\s+(@\w+)\s*;?\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex BusinessCategoryViewCall = new Regex(@"\bufnGetBusinessCategoryView_V2\s*\(\s*(@\w+)\s*\)", RegexOptions.IgnoreCase);
        private static readonly Regex SchemaPrefix = new Regex(@"\[(gl|dbo)\]\.", RegexOptions.IgnoreCase);
        private static readonly Regex SelectTop = new Regex(@"^\s*SELECT\s+TOP\s+(\d+)\s", RegexOptions.IgnoreCase);

        /// <summary>
        /// Copies ChartOfAccountTemplate (seed.sql) into a company that has no accounts yet; each
        /// account's parent is the account with the nearest enclosing Left/Right.
        /// </summary>
        private const string GenerateChartOfAccount = @"
INSERT INTO ""ChartOfAccount"" (""CompanyId"", ""ParentId"", ""Code"", ""NameLocal"", ""NameForeign"", ""DescriptionLocal"", ""DescriptionForeign"",
    ""Category"", ""Left"", ""Right"", ""Value"", ""IsFolder"", ""IsBank"", ""IsReceivable"", ""IsLock"", ""IsDefault"", ""IsDelete"", ""Createdon"", ""Modifiedon"", ""Modifiedby"")
SELECT @companyId, NULL, t.""Code"", t.""NameLocal"", t.""NameForeign"", NULL, NULL,
    t.""Category"", t.""Left"", t.""Right"", 0, t.""IsFolder"", t.""IsBank"", t.""IsReceivable"", 0, 0, 0, datetime('now', 'localtime'), datetime('now', 'localtime'), 0
FROM ""ChartOfAccountTemplate"" t
WHERE NOT EXISTS (SELECT 1 FROM ""ChartOfAccount"" c WHERE c.""CompanyId"" = @companyId)
ORDER BY t.""Left"";
UPDATE ""ChartOfAccount"" SET ""ParentId"" = (
    SELECT p.""Id"" FROM ""ChartOfAccount"" p
    WHERE p.""CompanyId"" = @companyId AND p.""IsDelete"" = 0
    AND p.""Left"" < ""ChartOfAccount"".""Left"" AND p.""Right"" > ""ChartOfAccount"".""Right""
    ORDER BY p.""Left"" DESC LIMIT 1)
WHERE ""CompanyId"" = @companyId AND ""IsDelete"" = 0;";

        /// <summary>
        /// Links every system code of ChartOfAccountTemplate to the company's account of the same
        /// code, with the account named by CreditCode as the credit-side account.
        /// </summary>
        private const string GenerateSystemChartOfAccount = @"
INSERT INTO ""SystemChartOfAccount"" (""ChartOfAccountId"", ""CompanyId"", ""SystemCode"", ""ChartOfAccountIdCredit"")
SELECT c.""Id"", @companyId, t.""SystemCode"", cc.""Id""
FROM ""ChartOfAccountTemplate"" t
INNER JOIN ""ChartOfAccount"" c ON c.""CompanyId"" = @companyId AND c.""Code"" = t.""Code"" AND c.""IsDelete"" = 0
LEFT JOIN ""ChartOfAccount"" cc ON cc.""CompanyId"" = @companyId AND cc.""Code"" = t.""CreditCode"" AND cc.""IsDelete"" = 0
WHERE t.""SystemCode"" IS NOT NULL;";

        /// <summary>
        /// The expense categories of the company (its own and the shared system ones) that have a
        /// system account, with the debit and credit accounts of that system code.
        /// </summary>
        private const string BusinessCategoryView = @"(
SELECT e.""Id"" AS ""Id"", e.""Id"" AS ""CategoryId"", e.""Name"" AS ""CategoryNameLocal"", e.""NameForeign"" AS ""CategoryNameForeign"", e.""SystemCode"" AS ""SystemCode"",
    d.""Id"" AS ""DebitId"", d.""Code"" AS ""DebitCode"", d.""NameLocal"" AS ""DebitNameLocal"", d.""NameForeign"" AS ""DebitNameForeign"", d.""Category"" AS ""DebitCategory"",
    COALESCE(cr.""Id"", 0) AS ""CreditId"", cr.""Code"" AS ""CreditCode"", cr.""NameLocal"" AS ""CreditNameLocal"", cr.""NameForeign"" AS ""CreditNameForeign"", cr.""Category"" AS ""CreditCategory""
FROM ""ExpenseCategory"" e
INNER JOIN ""SystemChartOfAccount"" s ON s.""CompanyId"" = @companyId AND s.""SystemCode"" = e.""SystemCode""
INNER JOIN ""ChartOfAccount"" d ON d.""Id"" = s.""ChartOfAccountId""
LEFT JOIN ""ChartOfAccount"" cr ON cr.""Id"" = s.""ChartOfAccountIdCredit""
WHERE e.""IsDelete"" = 0
AND ((e.""IsShare"" = 1 AND e.""IsGLSystem"" = 1)
    OR EXISTS (SELECT 1 FROM ""CompanyExpenseCategory"" ce WHERE ce.""CompanyId"" = @companyId AND ce.""ExpenseCategoryId"" = e.""Id"")))";

        public override void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
        {
            Translate(command);
        }

        public override void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
        {
            Translate(command);
        }

        public override void ScalarExecuting(DbCommand command, DbCommandInterceptionContext<object> interceptionContext)
        {
            Translate(command);
        }

        private static void Translate(DbCommand command)
        {
            if (!(command is SQLiteCommand))
            {
                return;
            }
            string sql = command.CommandText;
            var procedure = ProcedureCall.Match(sql);
            if (procedure.Success)
            {
                string name = procedure.Groups[1].Value;
                if (string.Equals(name, "GenerateChartOfAccount", System.StringComparison.OrdinalIgnoreCase))
                {
                    command.CommandText = GenerateChartOfAccount.Replace("@companyId", procedure.Groups[2].Value);
                }
                else if (string.Equals(name, "GenerateSystemChartOfAccount", System.StringComparison.OrdinalIgnoreCase))
                {
                    command.CommandText = GenerateSystemChartOfAccount.Replace("@companyId", procedure.Groups[2].Value);
                }
                return;
            }
            if (BusinessCategoryViewCall.IsMatch(sql))
            {
                command.CommandText = BusinessCategoryViewCall.Replace(sql, m => BusinessCategoryView.Replace("@companyId", m.Groups[1].Value));
                return;
            }
            if (SchemaPrefix.IsMatch(sql))
            {
                sql = SchemaPrefix.Replace(sql, string.Empty);
                var top = SelectTop.Match(sql);
                if (top.Success)
                {
                    sql = "SELECT " + sql.Substring(top.Length).TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups[1].Value;
                }
                command.CommandText = sql;
            }
        }
    }
}
