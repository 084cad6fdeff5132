/*
 * Downloads only the rows changed since the newest timestamp held locally and merges them into the
 * local database. Each method reads the local maximum timestamp and sends it as a query parameter
 * to the endpoint named by the table. It then passes the fetched DTOs through CheckDtos and
 * UpsertDtos. The two methods differ only in which timestamp column sets the cutoff, and failures
 * are logged, not rethrown.
 */
using System.Text.Json;
using AutoMapper;
using Entities.Entities;
using Dtos;
using System.Net.Http.Headers;
using System.Transactions;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using static System.Net.Mime.MediaTypeNames;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using SecuritySystemRole = Entities.Entities.SecuritySystemRole;

namespace SyncClient
{
    public partial class SyncClient
    {
        private async Task SyncTable<TDto, TEntity>(string tableName, Func<TDto, object[]> keySelector, bool useIdentityInsert)
            where TEntity : class, ILastUpdateTime
        {
            try
            {
                var url = tableName;
                // An empty table gives a null maximum, so the cutoff falls back to 1900-01-01 and
                // the whole table is requested.
                var lastUpdateTime = _context.Set<TEntity>().Max(x => x.LastUpdateTime) ?? new DateTime(1900, 1, 1);
                // The round-trip "o" format keeps fractional seconds, and escaping protects its
                // colons and any offset sign in the URL.
                url = url + "?lastUpdateTime=" + Uri.EscapeDataString(lastUpdateTime.ToString("o"));
                _logger.LogInformation("Getting " + tableName);
                var dtos = await GetBigDtos<TDto, TEntity>(url);
                CheckDtos(dtos, tableName);
                await UpsertDtos<TDto, TEntity>(tableName, keySelector, useIdentityInsert, dtos);
            }
            catch (Exception ex)
            {
                // Drops entities tracked during the failed attempt so a later SaveChanges on the
                // shared context does not write them.
                _context.ChangeTracker.Clear();
                _logger.LogError(ex, "Error downloading " + tableName, ex);
            }
        }

        private async Task SyncTableModifyTime<TDto, TEntity>(string tableName, Func<TDto, object[]> keySelector, bool useIdentityInsert)
            where TEntity : class, IModifyTime
        {
            try
            {
                var url = tableName;
                var modifyTime = _context.Set<TEntity>().Max(x => x.ModifyTime) ?? new DateTime(1900, 1, 1);
                // The ModifyTime cutoff is still sent under the lastUpdateTime parameter name.
                url = url + "?lastUpdateTime=" + Uri.EscapeDataString(modifyTime.ToString("o"));
                _logger.LogInformation("Getting " + tableName);
                var dtos = await GetBigDtos<TDto, TEntity>(url);
                CheckDtos(dtos, tableName);
                await UpsertDtos<TDto, TEntity>(tableName, keySelector, useIdentityInsert, dtos);
            }
            catch (Exception ex)
            {
                _context.ChangeTracker.Clear();
                _logger.LogError(ex, "Error downloading " + tableName, ex);
            }
        }
    }
}
