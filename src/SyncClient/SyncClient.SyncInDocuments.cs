/*
 * Pulls records from the HQ HTTP API into the local EF Core database for this store and cash
 * register. Most sync methods set a watermark from the newest local ModifyTime or ReceivedTime,
 * fetch records changed since then through GetBigDtos, and split nested child collections off the
 * parent DTOs. They then upsert parents before children with UpsertDtos, one table per call.
 * Reference tables flagged by IsTableUpdated are emptied and fully reloaded through
 * SyncUpdatedTable. Delivery documents are paged by hand with top/skip, then voided through a
 * stored procedure or mapped with AutoMapper and saved in a single SaveChangesAsync.
 */
using AutoMapper;
using Entities.Entities;
using Dtos;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System.Net.Http.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Models;
using Microsoft.Extensions.Logging.Abstractions;
using NLog.Extensions.Logging;
using NLog;
using System.Text.Json;
namespace SyncClient
{
	public partial class SyncClient
	{
        /// <summary>
        /// Item templates arrive with their details nested, and both are written after the local
        /// set has been trimmed to the IDs HQ still holds.
        /// </summary>
        private async Task SyncInItemTemplates()
        {
            string url = "ItemTemplates";

            // Max over an empty table yields null, so the fixed fallback date is used and HQ
            // returns every template. The "o" format gives a round-trip ISO 8601 string, escaped
            // because it contains ':' and may contain '+'.
            DateTime lastUpdateTime = _context.ItemTemplates.Max(x => x.ModifyTime) ?? new DateTime(1900, 1, 1);
            url = string.Concat(url, "?", "lastUpdateTime=", Uri.EscapeDataString(lastUpdateTime.ToString("o")));

            List<ItemTemplateDto> dtos = await GetBigDtos<ItemTemplateDto, ItemTemplate>(url);
            CheckDtos(dtos, "ItemTemplates");

            // Details are captured before the parent navigation is nulled, so the template upsert
            // writes only template rows and the details go in a separate call afterwards.
            List<ItemTemplateDetailDto> itemTemplateDetails= dtos.SelectMany(x => x.ItemTemplateDetails).ToList();
            foreach (var dto in dtos)
            {
                dto.ItemTemplateDetails = null;
            }
            // Runs before any upsert, so templates deleted at HQ are removed locally first and the
            // new rows are then written on top of the trimmed table.
            await DeleteItemTemplatesNotFoundInHQ(); // find the needed ItemTemplatesIds
            // The order is row types, then templates, then details; the template and detail lists
            // were fetched above, before any of these writes.
            await SyncIn<ItemTemplateRowTypeDto, ItemTemplateRowType>("ItemTemplateRowTypes", x => { return new[] { x.RowType }; }, false);
            // Unlike SyncInItemTemplates itself, this method has no try/catch, so an exception
            // from a fetch or upsert here leaves the method.
            await UpsertDtos<ItemTemplateDto, ItemTemplate>("ItemTemplates", x => { return new object[] { x.ItemTemplateId }; }, true, dtos);
            await UpsertDtos<ItemTemplateDetailDto, ItemTemplateDetail>("ItemTemplateDetails", x => { return new object[] { x.ItemTemplateDetailId }; }, true, itemTemplateDetails);
        }

        private async Task DeleteItemTemplatesNotFoundInHQ()
        {
            try
            {
                // Returns the full set of template IDs that exist at HQ. A null or empty list
                // skips the delete, so an empty answer never empties the local tables.
                List<int> itemTemplateIds = await client.GetFromJsonAsync<List<int>>("ItemTemplates\\Ids");
                if (itemTemplateIds != null && itemTemplateIds.Count > 0)
                {
                    // The IDs are joined into a literal IN list. With IDs 3 and 7 the batch reads
                    // "DELETE ... NOT IN(3,7) DELETE ... NOT IN(3,7)". Details go first in the
                    // batch because they hang off the templates they name.
                    string sql = "DELETE FROM ItemTemplateDetails where ItemTemplateId NOT IN(" + string.Join(",", itemTemplateIds) + ") ";
                    sql += "DELETE FROM ItemTemplates where ItemTemplateId NOT IN(" + string.Join(",", itemTemplateIds) + ")";
                    _context.Database.ExecuteSqlRaw(sql, "Inactive");
                }
            }
            catch (Exception ex)
            {
                // The error is only logged, so the caller still goes on to sync row types,
                // templates and details.
                _logger.LogError($"Error with exception: {ex}");
            }
        }

        /// <summary>
        /// Purchase orders come as a three-level graph (order, its buyer plan and products, each
        /// product's styles), which is flattened into one list per table.
        /// </summary>
        private async Task SyncInPurchaseOrders()
        {
            try
            {
                string url = "PurchaseOrders";

                DateTime lastUpdateTime = _context.PurchaseOrders.Max(x => x.ModifyTime) ?? new DateTime(1900, 1, 1);
                url = string.Concat(url, "?", "lastUpdateTime=", Uri.EscapeDataString(lastUpdateTime.ToString("o")));

                List<PurchaseOrderDto> dtos = await GetBigDtos<PurchaseOrderDto, PurchaseOrder>(url);
                CheckDtos(dtos, "PurchaseOrders");


                // One entry per order, so a buyer plan shared by several orders appears once for
                // each of them in this list.
                List<BuyerPlanDto> buyerPlanDtos = dtos.Select(x => x.BuyerPlan).ToList();
                List<PurchaseOrderProductDto> purchaseOrderProducts = dtos.SelectMany(x => x.PurchaseOrderProducts).ToList();
                List<PurchaseOrderStyleDto> purchaseOrderStyles = purchaseOrderProducts.SelectMany(x => x.PurchaseOrderStyles).ToList();

                // Buyer plans are written before the orders that point at them, and before the
                // loop below clears the navigation.
                await UpsertDtos<BuyerPlanDto, BuyerPlan>("BuyerPlans", x => { return new object[] { x.BuyerPlanId }; }, true, buyerPlanDtos);

                // With the children already copied into their own lists, clearing the navigations
                // keeps each following upsert to a single table.
                foreach (var dto in dtos)
                {
                    dto.BuyerPlan = null;
                    dto.PurchaseOrderProducts = null;
                }
                foreach (var dto in purchaseOrderProducts)
                {
                    dto.PurchaseOrderStyles = null;
                }

                // Orders, products and styles are keyed by their Guid columns, and are written
                // top-down so each level's parent rows exist first.
                await UpsertDtos<PurchaseOrderDto, PurchaseOrder>("PurchaseOrders", x => { return new object[] { x.PurchaseOrderGuid }; }, true, dtos);
                await UpsertDtos<PurchaseOrderProductDto, PurchaseOrderProduct>("PurchaseOrderProducts", x => { return new object[] { x.PurchaseOrderProductGuid }; }, true, purchaseOrderProducts);
                await UpsertDtos<PurchaseOrderStyleDto, PurchaseOrderStyle>("PurchaseOrderStyles", x => { return new object[] { x.PurchaseOrderStyleGuid }; }, true, purchaseOrderStyles);

            }
            catch (Exception ex)
            {
                _logger.LogError($"Error with exception: {ex}");
            }
        }


        /// <summary>
        /// The watermark here is ReceivedTime rather than ModifyTime. There is no CheckDtos call,
        /// and false is passed where the item template upsert passes true.
        /// </summary>
        private async Task SyncInStoreOrders()
        {
            try
            {
                string url = "StoreOrders";

                DateTime lastUpdateTime = _context.StoreOrders.Max(x => x.ReceivedTime) ?? new DateTime(1900, 1, 1);
                url = string.Concat(url, "?", "lastUpdateTime=", Uri.EscapeDataString(lastUpdateTime.ToString("o")));

                List<StoreOrderDto> dtos = await GetBigDtos<StoreOrderDto, StoreOrder>(url);
                await UpsertDtos<StoreOrderDto, StoreOrder>("StoreOrders", x => { return new object[] { x.StoreOrderId }; }, false, dtos);

            }
            catch (Exception ex)
            {
                _logger.LogError($"Error with exception: {ex}");
            }
        }
        /// <summary>
        /// Runs only when HQ flags the table as updated, and then issues one request per contact
        /// stored locally.
        /// </summary>
        private async Task SyncAlternativeAddresses()
        {
            try
            {
                if (IsTableUpdated("AlternativeAddresses".ToLower()))
                {
                    // Only contacts already in the local database get their addresses fetched.
                    List<Guid> contactIds = await _context.Set<Contact>().Select(x => x.ContactId).ToListAsync();
                    _logger.LogInformation($"Getting AlternativeAddresses");
                    List<AlternativeAddressDto> alternativeAddressDtos = new List<AlternativeAddressDto>();
                    foreach (var id in contactIds)
                    {
                        // Each request also carries storeId and cashRegister, so a store with N
                        // contacts makes N calls in one run.
                        var alternativeAddresses = await client.GetFromJsonAsync<List<AlternativeAddressDto>>($"AlternativeAddresses?storeId={storeId}&cashregisterId={cashRegister}&contactId={id}");
                        alternativeAddressDtos.AddRange(alternativeAddresses);

                    }
                    CheckDtos(alternativeAddressDtos, "AlternativeAdresses");
                    await UpsertDtos<AlternativeAddressDto, AlternativeAddress>("AlternativeAddresses", x => new object[] { x.AlternativeAddressId }, true, alternativeAddressDtos);
                    // The flag is cleared only after the upsert succeeds. An exception skips this
                    // line, so the next run tries again.
                    await MarkTableAsUpdated("AlternativeAddresses".ToLower());
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error with exception: {ex}");
            }
        }

        private async Task SyncContactsAndFidelityCards()
        {
            try
            {
                string url = "Contacts";

                // Same watermark scheme as the other syncs: newest local ModifyTime, or the
                // fallback date when the table is empty.
                DateTime lastUpdateTime = _context.Contacts.Max(x => x.ModifyTime) ?? new DateTime(1900, 1, 1);
                url = string.Concat(url, "?", "lastUpdateTime=", Uri.EscapeDataString(lastUpdateTime.ToString("o")));

                List<ContactDto> dtos = await GetBigDtos<ContactDto, Contact>(url);
                CheckDtos(dtos, "Contacts");

                // Cards are written before the contacts that refer to them.
                List<FidelityCardDto> fidelityCardDtos = dtos.Where(x => x.FidelityCard != null).Select(x => x.FidelityCard).ToList();
                // Clearing the card keeps the contact upsert to Contacts rows only; the cards were
                // already copied into their own list.
                foreach (var dto in dtos)
                {
                    dto.FidelityCard = null;
                }
                await UpsertDtos<FidelityCardDto, FidelityCard>("FidelityCards", x => { return new object[] { x.FidelityCardId }; }, false, fidelityCardDtos);
                await UpsertDtos<ContactDto, Contact>("Contacts", x => { return new object[] { x.ContactId }; }, false, dtos);
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error with exception: {ex}");
            }
        }

        /// <summary>
        /// Work orders carry details and actions. Those are flattened and written after their
        /// orders, and the movements tied to orders are then synced on their own.
        /// </summary>
        private async Task SyncInWorkOrders()
        {
            try
            {
                string url = "Orders";

                DateTime lastUpdateTime = _context.Set<Order>().Max(x => x.ModifyTime) ?? new DateTime(1900, 1, 1);
                url = string.Concat(url, "?", "lastUpdateTime=", Uri.EscapeDataString(lastUpdateTime.ToString("o")));

                List<OrderDto> dtos = await GetBigDtos<OrderDto, Order>(url);

                var orderDetailsDtos = dtos.SelectMany(x => x.OrderDetails).ToList();
                var orderActionsDtos = dtos.SelectMany(x => x.OrderActions).ToList();
                foreach (var orderDto in dtos)
                {
                    orderDto.OrderDetails = null;
                    orderDto.OrderActions = null;
                }
                await UpsertDtos<OrderDto, Order>("Orders", x => { return new object[] { x.OrderId }; }, false, dtos);
                await UpsertDtos<OrderDetailDto, OrderDetail>("OrderDetails", x => { return new object[] { x.OrderDetailId }; }, false, orderDetailsDtos);
                await UpsertDtos<OrderActionDto, OrderAction>("OrderActions", x => { return new object[] { x.OrderActionId }; }, false, orderActionsDtos);

                // Runs after orders, details and actions are written, using its own modify-time
                // paging against the OrderMovements endpoint.
                await SyncInBigModifyTime<MovementDto, Movement>("Movements/OrderMovements", x => { return new object[] { x.MovementId }; }, false);

            }
            catch (Exception ex)
            {
                _logger.LogError($"Error with exception: {ex}");
            }
        }

        /// <summary>
        /// Delivery documents use the IntegrationTimestamps row for partner IPOS and entity
        /// EntranceGoods as their watermark instead of the table's own data. If that row is
        /// missing, the window starts 300 days before the current UTC time.
        /// </summary>
        private async Task SyncInEntranceGoods()
        {
            try
            {
                // Determine the “lastUpdateTime” from IntegrationTimestamps
                var lastIntegrationTimestamp = await _context.IntegrationTimestamps
                    .FirstOrDefaultAsync(x => x.Partner == "IPOS" && x.EntityName == "EntranceGoods");

                DateTime lastUpdateTime = lastIntegrationTimestamp == null
                    ? DateTime.UtcNow.AddDays(-300)
                    : lastIntegrationTimestamp.Timestamp;

                // Base URL
                string url = "DeliveryDocuments?lastUpdateTime=" + Uri.EscapeDataString(lastUpdateTime.ToString("o"));

                // Create local lists for incremental batch insertion.
                var deliveryDocumentDtos = new List<DeliveryDocumentDto>();

                // Paging offset. The page size comes from the top field, and this counter moves
                // forward by top after each full page.
                int skipCount = 0;

                // The store filter is always sent, while the cash register filter is added only
                // when one is set.
                url = $"{url}&top={top}&skip={skipCount}&storeId={storeId}";
                if (cashRegister != null)
                {
                    url = $"{url}&cashRegister={cashRegister}";
                }
                while (true)
                {
                    // Call the API using try-catch to skip 404 errors
                    try
                    {
                        // Every page is kept in memory; nothing is written until all pages have
                        // been read.
                        var dtos = await client.GetFromJsonAsync<List<DeliveryDocumentDto>>(url);

                        // Accumulate all returned records
                        deliveryDocumentDtos.AddRange(dtos);

                        // If fewer than “top” were returned, we’ve reached the end
                        if (dtos.Count < top)
                        {
                            // With top 100 and 250 matching documents the pages hold 100, 100 and
                            // 50, and the third stops the loop. If the total is an exact multiple
                            // of top, one more request is made, ending on a short page or a 404.
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // HQ may answer a page past the end with 404, which is treated as the end
                        // of the data. Any other failure is logged and rethrown to the outer
                        // catch.
                        if (ex is HttpRequestException && ex.Message.Contains("404 (Not Found)"))
                        {
                            break;
                        }
                        _logger.LogError($"Failed to get DTOs for object {typeof(DeliveryDocument)}", ex);
                        throw;
                    }

                    // Rewrites the offset inside the existing URL, e.g. skip=0 becomes skip=100
                    // when top is 100.
                    url = url.Replace($"skip={skipCount}", $"skip={skipCount + top}");
                    skipCount = skipCount + top;
                }

                // For each DTO, check the DeleteTime logic only now
                foreach (var deliveryDocumentDto in deliveryDocumentDtos)
                {
                    // If it's deleted => Execute an immediate SQL command to void the doc
                    if (deliveryDocumentDto.DeleteTime != null)
                    {
                        // The stored procedure runs at once, outside the SaveChangesAsync batch
                        // below, so voids are applied even if that final save fails.
                        _context.Database.ExecuteSql($"exec DeliveryDocumentsVoidDocument @DeliveryDocumentId = {deliveryDocumentDto.DeliveryDocumentId}");
                    }
                    else
                    {
                        // Try to find or create the entity, then map from DTO
                        var deliveryDocument = _context.DeliveryDocuments
                            .FirstOrDefault(x => x.DeliveryDocumentId == deliveryDocumentDto.DeliveryDocumentId
                                              && x.LastUpdateTime == lastUpdateTime);
                        // A document stored with a LastUpdateTime equal to the watermark is
                        // skipped. Otherwise FindAsync looks for the key among tracked entities
                        // first and then in the database.
                        if (deliveryDocument == null)
                        {
                            deliveryDocument = await _context.DeliveryDocuments.FindAsync(deliveryDocumentDto.DeliveryDocumentId);
                            bool exists = true;
                            if (deliveryDocument == null)
                            {
                                deliveryDocument = new DeliveryDocument();
                                exists = false;
                            }
                            // Mapping onto a found entity marks it Modified. A new entity is
                            // mapped first and only then added, so it is tracked as Added.
                            _mapper.Map(deliveryDocumentDto, deliveryDocument);
                            if (!exists)
                            {
                                _context.DeliveryDocuments.Add(deliveryDocument);
                            }
                        }
                    }
                }

                // Track the actual changes made after building all documents
                int addedCount = _context.ChangeTracker
                    .Entries<DeliveryDocument>()
                    .Count(e => e.State == EntityState.Added);

                // Both counts are taken before SaveChangesAsync, because a successful save resets
                // the entries to Unchanged and the counts would then read zero.
                int updatedCount = _context.ChangeTracker
                    .Entries<DeliveryDocument>()
                    .Count(e => e.State == EntityState.Modified);

                // Save all changes at once
                await _context.SaveChangesAsync();

                // The counts cover only mapped documents; voided ones were handled by the stored
                // procedure and are not included.
                _logger.LogInformation(
                    "Saved changes for DeliveryDocuments: {AddedCount} added, {UpdatedCount} updated",
                    addedCount, updatedCount);
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error with exception: {ex}");
            }
        }
        #region TileMenuStyle & TileMenuCategory & StoreClusterDetails & DefaultCauses

        /// <summary>
        /// ExecuteDeleteAsync sends one DELETE statement straight to the database without loading
        /// or tracking the rows.
        /// </summary>
        private async Task SyncTileMenuStyle()
        {
            // When HQ shows the table changed, it is emptied and then fully reloaded, so it stays empty until the reload
            // finishes.
            if (IsTableUpdated("TileMenuStyles".ToLower())) await _context.TileMenuStyles.ExecuteDeleteAsync();
            await SyncUpdatedTable<TileMenuStyleDto, TileMenuStyle>("TileMenuStyles", dto => new object[] { dto.TileMenuStyleId }, true);

        }
        /// <summary>
        /// Same empty-then-reload pattern as the tile menu styles, keyed by TileMenuCategoryId.
        /// </summary>
        private async Task SyncTileMenuCategory()
        {
            if (IsTableUpdated("TileMenuCategories".ToLower())) await _context.TileMenuCategories.ExecuteDeleteAsync();
            await SyncUpdatedTable<TileMenuCategoryDto, TileMenuCategory>("TileMenuCategories", dto => new object[] { dto.TileMenuCategoryId }, true);

        }
        /// <summary>
        /// Same pattern for store cluster details, keyed by StoreClusterDetailId.
        /// </summary>
        private async Task SyncStoreClusterDetail()
        {
            if (IsTableUpdated("StoreClusterDetails".ToLower())) await _context.StoreClusterDetails.ExecuteDeleteAsync();
            await SyncUpdatedTable < StoreClusterDetailDto, StoreClusterDetail>("StoreClusterDetails", dto => new object[] { dto.StoreClusterDetailId }, true);

        }

        /// <summary>
        /// Same pattern for default causes, keyed by DefaultCauseId.
        /// </summary>
        private async Task SyncInDefaultCause()
        {
              if (IsTableUpdated("DefaultCauses".ToLower())) await _context.DefaultCauses.ExecuteDeleteAsync();
            await SyncUpdatedTable<DefaultCauseDto, DefaultCause>("DefaultCauses", dto => new object[] { dto.DefaultCauseId }, true);
        }
        #endregion
        #region SecuritySystemPermission
        /// <summary>
        /// Role-permission links are deleted before permissions, and permissions are reloaded
        /// before the links, so links are cleared first and written last.
        /// </summary>
        private async Task SyncSecuritySystemPermission()
        {
            if (IsTableUpdated("SecuritySystemRole_Permissions".ToLower())) await _context.SecuritySystemRolePermissions.ExecuteDeleteAsync();
            if (IsTableUpdated("SecuritySystemPermissions".ToLower())) await _context.SecuritySystemPermissions.ExecuteDeleteAsync();
            await SyncUpdatedTable<SecuritySystemPermissionDto, SecuritySystemPermission>("SecuritySystemPermissions", (dto) => new object[] { dto.Oid }, false);
            await SyncUpdatedTable<SecuritySystemRolePermissionDto, SecuritySystemRolePermission>("SecuritySystemRole_Permissions", (dto) => new object[] { dto.Oid }, false);
        }
        /// <summary>
        /// Each security link table is reloaded on its own flag and keyed by Oid, with false passed
        /// to SyncUpdatedTable, unlike the tile menu tables.
        /// </summary>
        private async Task SyncSecuritySystemUserUsers_Store()
        {
            if (IsTableUpdated("SecuritySystemUserUsers_Stores".ToLower())) await _context.SecuritySystemUserUsersStores.ExecuteDeleteAsync();
            await SyncUpdatedTable<SecuritySystemUserUsersStoreDto, SecuritySystemUserUsersStore>("SecuritySystemUserUsers_Stores", (dto) => new object[] { dto.Oid }, false);

        }
        /// <summary>
        /// Same reload pattern for the links between users and roles.
        /// </summary>
        private async Task SyncSecuritySystemUserUsers_SecuritySystemRoleRoles()
        {
            if (IsTableUpdated("SecuritySystemUserUsers_SecuritySystemRoleRoles".ToLower())) await _context.SecuritySystemUserUsersSecuritySystemRoleRoles.ExecuteDeleteAsync();
            await SyncUpdatedTable<SecuritySystemUserUsersSecuritySystemRoleRoleDto, SecuritySystemUserUsersSecuritySystemRoleRole>("SecuritySystemUserUsers_SecuritySystemRoleRoles", (dto) => new object[] { dto.Oid }, false);

        }

        #endregion
    }
}
