// Stand-in for the store's SQL Server database: SQLite through EF Core, with this interceptor
// turning the T-SQL that SyncClient sends into SQLite, and creating the schema from AppDbContext's
// model when the database file is empty. Used when appsettings.json has "DatabaseProvider": "Sqlite".
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Stubs;

public class SqlServerStandIn : DbCommandInterceptor, IDbConnectionInterceptor
{
    private static readonly Regex Batch = new(@"\s+(?=(DELETE|COMMIT)\b)", RegexOptions.IgnoreCase);
    private bool schemaChecked;

    public void ConnectionOpened(DbConnection connection, ConnectionEndEventData eventData)
    {
        if (schemaChecked)
        {
            return;
        }
        schemaChecked = true;
        using var count = connection.CreateCommand();
        count.CommandText = "SELECT count(*) FROM sqlite_master WHERE type = 'table'";
        if (Convert.ToInt32(count.ExecuteScalar()) > 0)
        {
            return;
        }
        using var create = connection.CreateCommand();
        create.CommandText = eventData.Context!.Database.GenerateCreateScript()
            + "\nCREATE TABLE extended_properties (name TEXT NOT NULL PRIMARY KEY, value TEXT);";
        create.ExecuteNonQuery();
    }

    public Task ConnectionOpenedAsync(DbConnection connection, ConnectionEndEventData eventData, CancellationToken cancellationToken = default)
    {
        ConnectionOpened(connection, eventData);
        return Task.CompletedTask;
    }

    public static string Translate(string sql)
    {
        // Here SET IDENTITY_INSERT becomes a no-op query, so its ON or OFF changes nothing. On SQL
        // Server it decides whether explicit values may go into an identity column.
        if (Regex.IsMatch(sql, @"^\s*SET IDENTITY_INSERT ", RegexOptions.IgnoreCase))
        {
            // SQLite takes explicit values for its integer keys as they are.
            return "SELECT 1";
        }
        var exec = Regex.Match(sql, @"^\s*exec DeliveryDocumentsVoidDocument @DeliveryDocumentId = (@\w+)\s*$", RegexOptions.IgnoreCase);
        if (exec.Success)
        {
            return $"UPDATE DeliveryDocuments SET DeleteTime = strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime') WHERE DeliveryDocumentId = {exec.Groups[1].Value}";
        }
        sql = Regex.Replace(sql, @"\bdbo\.", "");
        sql = Regex.Replace(sql, @"\bsys\.extended_properties\b", "extended_properties", RegexOptions.IgnoreCase);
        // The n of varchar(n) is dropped, so longer strings are not cut to n characters as SQL
        // Server's CONVERT would cut them.
        sql = Regex.Replace(sql, @"\bConvert\(\s*varchar\(\d+\)\s*,\s*(\w+)\s*\)", "CAST($1 AS TEXT)", RegexOptions.IgnoreCase);
        // Raw batches name their tables unquoted and separate statements with blanks only.
        if (Regex.IsMatch(sql, @"^\s*(BEGIN TRANSACTION|DELETE FROM \w)", RegexOptions.IgnoreCase))
        {
            sql = Batch.Replace(sql, "; ");
        }
        return sql;
    }

    public override InterceptionResult<DbDataReader> ReaderExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result)
    {
        command.CommandText = Translate(command.CommandText);
        return result;
    }

    public override ValueTask<InterceptionResult<DbDataReader>> ReaderExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result, CancellationToken cancellationToken = default)
    {
        command.CommandText = Translate(command.CommandText);
        return ValueTask.FromResult(result);
    }

    public override InterceptionResult<int> NonQueryExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<int> result)
    {
        command.CommandText = Translate(command.CommandText);
        return result;
    }

    public override ValueTask<InterceptionResult<int>> NonQueryExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<int> result, CancellationToken cancellationToken = default)
    {
        command.CommandText = Translate(command.CommandText);
        return ValueTask.FromResult(result);
    }
}
