/*
 * Pulls reference data from the web API set in SyncWebApiEndpoint into a local SQL Server database
 * through Entity Framework, and maps each downloaded DTO onto an entity with AutoMapper. The
 * constructor builds the HTTP client and reads the store and cash register ids from database
 * extended properties. Most requests then send those ids as query parameters. SyncTableUpdates
 * must run before SyncUpdatedTable, because it fills the shared updatedTableNames dictionary, and
 * outside one specific endpoint value only the tables listed there are downloaded and then
 * re-marked. Large tables are paged in blocks of top rows, starting from the newest local
 * timestamp, and most failures clear the shared change tracker.
 */
using AutoMapper;
using Dtos;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Configuration;
using System.Net.Http.Json;
using Models;
using Microsoft.Extensions.Logging;
using Entities.Entities;
using Microsoft.EntityFrameworkCore;

namespace SyncClient;

public partial class SyncClient
{
    /// <summary>
    /// One client is built in the constructor with the configured base address, so every request
    /// path below is relative to that endpoint.
    /// </summary>
    private readonly HttpClient client;
    private readonly AppDbContext _context;
    private readonly IConfiguration _configuration;
    private readonly IMapper _mapper;
    private readonly ILogger _logger;
    /// <summary>
    /// Page size for the paged downloads: a page with exactly this many rows makes the loop ask for
    /// another page.
    /// </summary>
    private const int top = 1000;
    private JsonSerializerOptions _jsonOptions = new JsonSerializerOptions
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        WriteIndented = true
    };

    //Lista tabelle aggiornate costruita da sync web server
    private Dictionary<string, DateTime?> updatedTableNames = new Dictionary<string, DateTime?>();

    /// <summary>
    /// Read from the database in GetStoreAndCashRegister and interpolated into request query
    /// strings; a null value is rendered as an empty parameter.
    /// </summary>
    public int? storeId;
    public int? cashRegister;

    public SyncClient(

     AppDbContext context,
     IConfiguration configuration
     , IMapper mapper
     , ILogger<SyncClient> logger
     )
    {
        _context = context;
        _configuration = configuration;
        _mapper = mapper;
        _logger = logger;

        // The callback accepts a server certificate only when the policy check reports no errors.
        var handler = new HttpClientHandler()
        {
            ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return errors == System.Net.Security.SslPolicyErrors.None; }
        };

        var baseAddress = _configuration["SyncWebApiEndpoint"];
        if (baseAddress is null)
        {
            // A missing endpoint stops construction here; a value that is not a valid absolute URI
            // makes new Uri throw just below.
            throw new Exception("SyncWebApiEndpoint not configured in appsettings.json");
        }

        // Requests may run up to one hour before the client cancels them, which leaves room for
        // large table downloads.
        client = new HttpClient(handler)
        {
            BaseAddress = new Uri(baseAddress),
            Timeout = TimeSpan.FromHours(1)
         };

        _logger.LogDebug("Using Server Endpoint " + baseAddress);

        // Runs synchronously during construction; database errors are logged inside it, not
        // thrown, so the instance can exist with both ids null.
        GetStoreAndCashRegister();

    }
    public void GetStoreAndCashRegister()
    {
        // The connection is opened by hand so both queries use it, and the finally block closes it
        // even when a query or a conversion throws.
        _context.Database.OpenConnection();
        try
        {
            //Usa Id Store e Cash Register da database
            var storeIdString = _context.Database
                   .SqlQueryRaw<string>("select Convert(varchar(10),value) from sys.extended_properties where name = 'StoreId'")
                   .ToList().FirstOrDefault();

            if (storeIdString != null)
            {
                // Convert.ToInt16 throws on non-numeric text or values above 32767; the catch logs
                // it and leaves this id, and the cash register id read after it, null.
                storeId = Convert.ToInt16(storeIdString);
            }


            var cashRegisterString = _context.Database
                   .SqlQueryRaw<string>("select Convert(varchar(10),value) from sys.extended_properties where name = 'CashRegister'")
                   .ToList().FirstOrDefault();

            if (cashRegisterString != null)
            {
                cashRegister = Convert.ToInt16(cashRegisterString);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError($"Error with exception: {ex}");
        }
        finally
        {
            _context.Database.CloseConnection();
        }
    }

    public async Task SyncTableUpdates()
    {
        _logger.LogInformation("Start Loading Update Tables");
        try
        {
            // A non-success status throws and is logged by the catch; a JSON null body gives null,
            // handled as nothing to update.
            List<TableUpdateDto> serverUpdatedTableNames = await client.GetFromJsonAsync<List<TableUpdateDto>>("TableUpdates");

            if (serverUpdatedTableNames is null)
            {
                _logger.LogInformation("All small tables are up to date");
                return;
            }

            //Tabelle precedentemente salvate da sync webapi client
            List<TableUpdate> tableUpdates = _context.TableUpdates.ToList();

            foreach (TableUpdateDto serverTableUpdateDto in serverUpdatedTableNames)
            {
                // Matched ignoring case, so a local row "items" pairs with a server name "Items".
                TableUpdate? tableUpdate = tableUpdates.FirstOrDefault(c => c.TableName.Equals(serverTableUpdateDto.TableName, StringComparison.CurrentCultureIgnoreCase));

                //Se la tabella richiesta è in quelle salvate
                if (tableUpdate is not null)
                {
                    //e l'ultimo update non è variato salta
                    if (!(tableUpdate.LastUpdateTime < serverTableUpdateDto.LastUpdateTime))
                    {
                        continue;
                    }
                }
                //Si inserisce in lista tabelle da modificare
                updatedTableNames.Add(serverTableUpdateDto.TableName.ToLower(), serverTableUpdateDto.LastUpdateTime);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError($"Error with exception: {ex}");
        }
    }

    public async Task SyncInPromotionStores()
    {
        try
        {
            _logger.LogInformation("Getting PromotionStores");
            // Does not pass through SyncUpdatedTable, so this table is downloaded on every call
            // whatever its update time.
            var dtos = await client.GetFromJsonAsync<List<PromotionStoreDto>>($"PromotionStores?storeId={storeId}&cashregisterId={cashRegister}");
            // Throws when the body was null, so the loop below never sees a null list; an empty
            // list only saves nothing.
            CheckDtos(dtos, "PromotionStores");

            foreach (var dto in dtos)
            {
                var isNew = false;
                PromotionStore? promotionStore = await _context.Set<PromotionStore>()
                        .FirstOrDefaultAsync(od => od.PromotionId == dto.PromotionId && od.StoreId == dto.StoreId);
                if (promotionStore is null)
                {
                    promotionStore = new PromotionStore();
                    isNew = true;
                }

                //Map on Entity
                _mapper.Map(dto, promotionStore);
                if (isNew)
                {
                    _context.Set<PromotionStore>().Add(promotionStore);
                }
            }

            // Counted before SaveChangesAsync because saving turns Added and Modified entries into
            // Unchanged; a row counts as Modified only when the mapping changed one of its values.
            var addedCount = _context.ChangeTracker.Entries<PromotionStore>().Count(e => e.State == EntityState.Added);
            var updatedCount = _context.ChangeTracker.Entries<PromotionStore>().Count(e => e.State == EntityState.Modified);

            await _context.SaveChangesAsync();
            _logger.LogInformation("Saved changes for {Url}: {AddedCount} added, {UpdatedCount} updated", "PromotionStores", addedCount, updatedCount);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error downloading PromotionStores");
        }
    }

    public async Task SyncUpdatedTable<TDto, TEntity>(string tableName, Func<TDto, object[]>? keySelector, bool useIdentityInsert = false) where TEntity : class
    {
        try
        {
            // When the configured endpoint equals this exact string, the table is downloaded on
            // every call and no update time is written; any other endpoint uses the list built by
            // SyncTableUpdates.
            if (_configuration["SyncWebApiEndpoint"] == "https://203.0.113.24:5001/api/")
            {//Nelle sedi presenta problemi di sicurezza dei web server -> lettura data ultimo aggiornamenti tabelle 
                await SyncIn<TDto, TEntity>(tableName, keySelector, useIdentityInsert);
            }
            else if (IsTableUpdated(tableName.ToLower()))
            {
                // The table is marked only after a successful download and save, so a failed table
                // stays queued for the next run.
                if (await SyncIn<TDto, TEntity>(tableName, keySelector, useIdentityInsert))
                {
                    await MarkTableAsUpdated(tableName.ToLower());
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError($"Error with exception: {ex}");
        }
    }

    //Table updated from Sync Web Api
    public bool IsTableUpdated(string tableName)
    {
        // The name must already be lowercased, as SyncUpdatedTable passes it, because the keys
        // were stored in lowercase.
        if (updatedTableNames.ContainsKey(tableName))
        {
            return true;
        }
        return false;
    }

    // Mark the table as updated (if not already marked)
    public async Task MarkTableAsUpdated(string tableName)
    {
        // Exact comparison: rows created here are lowercased, but a stored row in other casing
        // would not be found and a second row would be added.
        TableUpdate? tableUpdate = _context.TableUpdates
                .FirstOrDefault(x => x.TableName == tableName);

        if (tableUpdate == null)
        {
            tableUpdate = _context.Add(
                new TableUpdate
                {
                    TableName = tableName.ToLower()
                }).Entity;
        }
        // The dictionary indexer throws if the name was never queued; callers reach this only
        // after IsTableUpdated returned true.
        tableUpdate.LastUpdateTime = updatedTableNames[tableName];
        await _context.SaveChangesAsync();
    }

    public void CheckDtos<TDto>(List<TDto> dtos, string tableName)
    {
        if (dtos is null)
        {
            // A null list is an error and lets callers iterate without a null check; an empty list
            // is only logged, and callers go on to save nothing.
            throw new Exception("Cannot deserialize the api response");
        }
        if (dtos.Count == 0)
        {
            _logger.LogInformation("No data returned");
            return;
        }
        _logger.LogDebug("Retrieved {Count} DTOs for {Url}", dtos.Count, tableName);
    }

    public async Task<bool> SyncIn<TDto, TEntity>(string tableName, Func<TDto, object[]>? keySelector, bool useIdentityInsert = false) where TEntity : class
    {
        try
        {
            _logger.LogInformation("Getting " + tableName);

            List<TDto> dtos;
            if (tableName == "Causes")
            {
                // Causes is the only table requested by language instead of by store and cash
                // register.
                dtos = await client.GetFromJsonAsync<List<TDto>>($"{tableName}?storeCountryLanguageId=ITA");
            }
            else
            {
                dtos = await client.GetFromJsonAsync<List<TDto>>($"{tableName}?storeId={storeId}&cashregisterId={cashRegister}");
            }

            CheckDtos(dtos, tableName);

            await UpsertDtos<TDto, TEntity>(tableName, keySelector, useIdentityInsert, dtos);
            return true;
        }
        catch (Exception ex)
        {
            //azzero le entità se si è verificato un errore
            _context.ChangeTracker.Clear();

            _logger.LogError(ex, "Error downloading " + tableName);
            return false;
        }
    }

    public async Task UpsertDtos<TDto, TEntity>(string tableName, Func<TDto, object[]>? keySelector, bool useIdentityInsert, List<TDto> dtos) where TEntity : class
    {

        foreach (var dto in dtos)
        {
            var isNew = false;

            //Find entità sul database
            TEntity? db = default(TEntity);
            // FindAsync looks first at entities already tracked and then at the database; the key
            // values must follow the entity's key order.
            if (keySelector is not null)
            {
                var keys = keySelector(dto);
                db = await _context.Set<TEntity>().FindAsync(keys);
            }

            //Non trovato -> new
            if (db is null)
            {
                // With no key selector nothing is looked up, so every DTO becomes a new row to
                // insert.
                db = Activator.CreateInstance<TEntity>();
                isNew = true;
            }

            //Map on Entity
            _mapper.Map(dto, db);

            //insert nuovo
            if (isNew)
            {
                _context.Set<TEntity>().Add(db);
            }

        }
        var addedCount = 0;
        var updatedCount = 0;

        // Counts are only taken when rows were looked up by key; otherwise the log reports 0 added
        // and 0 updated.
        if (keySelector is not null)
        {
            addedCount = _context.ChangeTracker.Entries<TEntity>().Count(e => e.State == EntityState.Added);
            updatedCount = _context.ChangeTracker.Entries<TEntity>().Count(e => e.State == EntityState.Modified);
        }

        if (useIdentityInsert)
        {

            // IDENTITY_INSERT applies per session, so the connection is held open to keep SET and
            // SaveChanges on the same session.
            await _context.Database.OpenConnectionAsync();
            try
            {
                await _context.Database.ExecuteSqlRawAsync($"SET IDENTITY_INSERT dbo.{tableName} ON");
                await _context.SaveChangesAsync();
            }
            finally
            {
                // Runs even when the save throws, so the session never keeps identity insert on.
                // The tracker is cleared here, but it is not cleared in the else branch.
                await _context.Database.ExecuteSqlRawAsync($"SET IDENTITY_INSERT dbo.{tableName} OFF");
                await _context.Database.CloseConnectionAsync();
                //azzero le entità
                _context.ChangeTracker.Clear();
            }
        }
        else
        {
            await _context.SaveChangesAsync();
        }

        _logger.LogInformation("Saved changes for {Url}: {AddedCount} added, {UpdatedCount} updated", tableName, addedCount, updatedCount);
    }

    /// <summary>
    ///  Query Left Join that returns only StoreClusterId for cc.Code == 'DST'
    /// </summary>
    /// <param name="storeId"></param>
    /// <returns></returns>
    public int? GetDistributionStoreClusterId(int? storeId)
    {
        // Joins each cluster to its store details and its category, then keeps rows whose category
        // code is DST and whose detail belongs to the given store. The first match is taken with
        // no ordering; null means no such cluster.
        var clusterRow = (from sc in _context.StoreClusters
                          join sdc in _context.StoreClusterDetails on sc.StoreClusterId equals sdc.StoreClusterId
                          select new { sc, sdc })
                          .Join(_context.ClusterCategories, x => x.sc.ClusterCategoryId, cc => cc.ClusterCategoryId, (x, cc) => new
                          {
                              x.sc,
                              x.sdc,
                              cc
                          }).Where(x => x.cc.Code == "DST" && x.sdc.StoreId == storeId).FirstOrDefault();

        return clusterRow?.sc.StoreClusterId;
    }

    /// <summary>
    /// Estrae tutto a blocchi se è superata la data attesa della sincronizzazione
    /// </summary>
    /// <typeparam name="TDto"></typeparam>
    /// <typeparam name="TEntity"></typeparam>
    /// <returns></returns>
    public async Task SyncInBigModifyTime<TDto, TEntity>(string tableName, Func<TDto, object[]>? keySelector, bool useIdentityInsert = false) where TEntity : class, IModifyTime
    {
        try
        {
            List<TDto> dtos;
            // Starts from the newest local ModifyTime; when the table is empty or every value is
            // null, it falls back to 1900-01-01 and downloads everything.
            var maxDate = _context.Set<TEntity>().Max(x => x.ModifyTime) ?? new DateTime(1900, 1, 1);

            int skip = 0;
            do
            {
                dtos = await client.GetFromJsonAsync<List<TDto>>($"{tableName}?modifytime={maxDate.ToString("o")}&skip={skip}&top={top}");
                // skip advances by rows received: 2500 rows give pages of 1000, 1000 and 500, and
                // the loop stops after the short page, while exactly 2000 rows need a third, empty
                // request.
                skip += dtos.Count;
                CheckDtos(dtos, tableName);
                // Each page is saved separately, so pages saved before a failure stay in the
                // database.
                await UpsertDtos<TDto, TEntity>(tableName, keySelector, useIdentityInsert, dtos);
            }
            while (dtos.Count == top);

        }
        catch (Exception ex)
        {
            //azzero le entità se si è verificato un errore
            _context.ChangeTracker.Clear();

            _logger.LogError(ex, "Error downloading " + tableName);
        }

    }

    public async Task SyncInBigLastUpdateTime<TDto, TEntity>(string tableName, Func<TDto, object[]>? keySelector, bool useIdentityInsert = false) where TEntity : class, ILastUpdateTime
    {

        try
        {
            List<TDto> dtos;
            // Same paging as SyncInBigModifyTime, but it starts from the newest LastUpdateTime and
            // still sends it as the modifytime parameter.
            var maxDate = _context.Set<TEntity>().Max(x => x.LastUpdateTime) ?? new DateTime(1900, 1, 1);

            int skip = 0;
            do
            {
                dtos = await client.GetFromJsonAsync<List<TDto>>($"{tableName}?modifytime={maxDate.ToString("o")}&skip={skip}&top={top}");
                skip += dtos.Count;
                CheckDtos(dtos, tableName);
                await UpsertDtos<TDto, TEntity>(tableName, keySelector, useIdentityInsert, dtos);
            }
            while (dtos.Count == top);

        }
        catch (Exception ex)
        {
            //azzero le entità se si è verificato un errore
            _context.ChangeTracker.Clear();

            _logger.LogError(ex, "Error downloading " + tableName);
        }
    }

    /// <summary>
    /// Synchronize layouts with web api
    /// </summary>
    /// <returns></returns>
    public async Task SyncLayouts()
    {
        var tableName = "";

        try
        {
            // The newest local layout time is used as the lower bound for both Layouts and
            // StoreLayouts.
            var lastUpdateTime = _context.Layouts.Max(x => x.LastUpdateTime) ?? new DateTime(1900, 1, 1);
            // The round-trip "o" format contains colons and may contain a plus sign, so it is
            // escaped before going into the query string.
            var lastUpdateTimeUri = Uri.EscapeDataString(lastUpdateTime.ToString("o"));
            tableName = "Layouts";

            _logger.LogInformation("Getting " + tableName);
            List<LayoutDto> dtos = await GetBigDtos<LayoutDto, Layout>(tableName + "?lastUpdateTime=" + lastUpdateTimeUri);
            CheckDtos<LayoutDto>(dtos, tableName);

            // Identity insert is on so server key values are kept, and the key selector lets
            // existing layouts be updated instead of inserted.
            await UpsertDtos<LayoutDto, Layout>(tableName, (dto) => new object[] { dto.LayoutId! }, true, dtos);

            // tableName tracks the current stage so the error log names the step that failed;
            // Layouts are already saved if StoreLayouts then fails.
            tableName = "StoreLayouts";

            _logger.LogInformation("Getting " + tableName);
            List<StoreLayoutDto> storeLayoutDtos = await GetBigDtos<StoreLayoutDto, StoreLayout>(tableName + "?lastUpdateTime=" + lastUpdateTimeUri);
            CheckDtos<StoreLayoutDto>(storeLayoutDtos, tableName);

            await UpsertDtos<StoreLayoutDto, StoreLayout>(tableName, (dto) => new object[] { dto.StoreLayoutId! }, true, storeLayoutDtos);
        }
        catch (Exception ex)
        {
            //azzero le entità se si è verificato un errore
            _context.ChangeTracker.Clear();

            _logger.LogError(ex, "Error downloading "+ tableName, ex);
        }
    }
}
