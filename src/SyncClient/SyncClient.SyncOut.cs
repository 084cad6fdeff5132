/*
 * Pushes records created at this store from the local database to the HQ web API and marks each
 * one as sent. SyncOutPos and SyncOutSS each run a fixed sequence of steps. Every shown step
 * queries rows whose TransferTime is null, maps them with AutoMapper to DTOs, posts each DTO as
 * JSON, and stamps TransferTime when the response is a success, so later runs skip that row. The
 * steps share the class's EF context, mapper, HTTP client and storeId. A rejected post leaves
 * TransferTime null, so the row is picked up again on the next run.
 */
using AutoMapper;
using Dtos;
using Entities.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Models;
using NLog.Extensions.Logging;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SyncClient
{
    public partial class SyncClient
    {
        /// <summary>
        /// Runs the POS steps one after another. The try encloses the whole sequence, so an
        /// exception that escapes one step skips every later step in this run. The exception is
        /// logged and not rethrown, so callers never see it.
        /// </summary>
        public async Task SyncOutPos()
        {
            try
            {
                _logger.LogInformation("Starting SyncOutPos");

                //store day close must be before reciepts and money mvmts, because store day close changes their tansferTime
                await SyncOutStoreDayClose();
                await SyncOutReceipts();
                await SyncOutMovementsHQR();
                await SyncOutSessionsHQR();
                await SyncOutTransactionSignatures();

                _logger.LogInformation("Ended SyncOutPos");
            }
            catch (Exception e)
            {
                _logger.LogError($"Error with exception: {e}");
            }
        }

        /// <summary>
        /// Runs the store-side steps in order, with the same catch-all logging as SyncOutPos.
        /// Unlike SyncOutPos, it logs no end message.
        /// </summary>
        public async Task SyncOutSS()
        {
            try
            {
                _logger.LogInformation("Starting SyncOutSS");
                // Contacts go first because SyncOutWorkOrders only picks orders whose
                // CreateContact is null or already transferred. Sending the contacts earlier in
                // the same run lets their orders go out in this pass rather than the next one.
                await SyncOutContacts();
                await SyncOutDeliveryDocuments();
                await SyncOutInvoicesHQR();
                await SyncOutMoneyMovementsHQR();
                await SyncOutEntranceGoods();
                await SyncOutProductContainers();
                await SyncOutWorkOrders();
                await SyncOutInventoriesProductContainers();
                await SyncOutInventories();
            }
            catch (Exception e)
            {
                _logger.LogError($"Error with exception: {e}");
            }
        }


        /// <summary>
        /// Sends untransferred work orders with their actions and details. Each accepted order is
        /// saved right away, so HQ acceptances already made are not lost if a later post throws.
        /// The try encloses the whole loop, so a throw abandons the remaining orders until the next
        /// run.
        /// </summary>
        private async Task SyncOutWorkOrders()
        {
            try
            {
                _logger.LogInformation($"Starting SyncOut WorkOrders");

                // Keeps only orders that have not been sent, whose ReceivedState is null or 1, and
                // that were created at or are delivered to this store. For example, an order with
                // ReceivedState 2 is never sent by this step.
                var orders = await _context.Orders
                    .Where(x => x.TransferTime == null)
                    .Where(x => x.ReceivedState == null || x.ReceivedState == 1)
                    .Where(x => x.CreateStoreId == storeId || x.DeliveryStoreId == storeId)
                    .Where(x => x.CreateContact == null || x.CreateContact.TransferTime != null)
                    .Include(x => x.OrderActions)
                    .Include(x => x.OrderDetails)
                    .ToListAsync();

                var orderDtos = new List<OrderDto>();
                // Maps the whole entity list in one call into the empty DTO list. DTOs are then
                // matched back to their entities by OrderId rather than by position.
                _mapper.Map(orders, orderDtos);

                foreach (var order in orderDtos)
                {
                    if ((await client.PostAsJsonAsync("Orders", order)).IsSuccessStatusCode)
                    {
                        _logger.LogInformation($"Order with ID {order.OrderId} synced out");
                        // If no tracked entity has the DTO's OrderId, nothing is stamped, and the
                        // order is sent again on the next run.
                        var entity = orders.Where(o => o.OrderId == order.OrderId).FirstOrDefault();
                        if (entity != null)
                        {
                            entity.TransferTime = DateTime.UtcNow;
                            // Saving inside the loop persists this stamp on its own. It also
                            // flushes any other pending changes in the shared context.
                            await _context.SaveChangesAsync();
                        }
                    }
                    else
                    {
                        _logger.LogInformation($"Something went wrong with syncing Order {order.OrderId}");
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Something went wrong when inserting WorkOrders into HQ DB");
            }
        }

        /// <summary>
        /// Sends this store's untransferred containers whose type code is IB or AR, or whose type
        /// has IsSyncEnabled set, together with their details. They go to a separate inventory
        /// endpoint. Each container is saved as soon as it is stamped.
        /// </summary>
        private async Task SyncOutInventoriesProductContainers()
        {
            try
            {
                _logger.LogInformation("Starting SyncOut InventoriesProductContainers");
                var productContainers = await _context.ProductContainers
                                        .Where(pc => pc.TransferTime == null)
                                        .Where(pc => pc.StoreId == storeId)
                                        .Where(pc => pc.ProductContainerType.Code == "IB" 
                                                ||  pc.ProductContainerType.Code == "AR"
                                                ||  pc.ProductContainerType.IsSyncEnabled == true)
                                        .Include(pc => pc.ProductContainerDetails)
                                        .ToListAsync();

                var productContainerDtos = new List<ProductContainerDto>();
                _mapper.Map(productContainers, productContainerDtos);

                foreach (var productContainer in productContainerDtos)
                {
                    var response = await client.PostAsJsonAsync("ProductContainers/InventoryProductContainers", productContainer);
                    if (response.IsSuccessStatusCode)
                    {
                        _logger.LogInformation($"ProductContainer with ID {productContainer.ProductContainerId} synced out");
                        var entity = productContainers.Where(pc => pc.ProductContainerId == productContainer.ProductContainerId).FirstOrDefault();
                        if (entity != null)
                        {
                            entity.TransferTime = DateTime.UtcNow;
                            await _context.SaveChangesAsync();
                        }
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        _logger.LogInformation($"ProductContainer with ID {productContainer.ProductContainerId} not found in HQ DB");
                    }
                    else
                    {
                        _logger.LogInformation($"Something went wrong with syncing ProductContainer {productContainer.ProductContainerId}");
                    }
                }
                _logger.LogInformation("Ended SyncOutProductContainers");

            }
            catch (Exception e)
            {
                _logger.LogError(e, "Something went wrong when inserting ProductContainers into HQ DB");
            }
        }


        /// <summary>
        /// Sends every untransferred inventory with its details and containers; the query has no
        /// store filter. The query sits outside any try, so a query failure propagates to the
        /// caller. A post failure is caught per inventory, and the loop moves on to the next one.
        /// </summary>
        private async Task SyncOutInventories()
        {
            _logger.LogInformation("Starting SyncOutInventories");

            var inventories = await _context.Inventories
                .Where(x => x.TransferTime == null)
                .Include(x => x.InventoryDetails)
                .Include(x => x.InventoryContainers)
                .ToListAsync();
            foreach (var entity in inventories)
            {
                try
                {
                    var dto = _mapper.Map<InventoryDto>(entity);
                    // The serialized text is only written to the debug log. It uses the same
                    // options as the post, so the log shows the payload actually sent.
                    var json = JsonSerializer.Serialize(dto, _jsonOptions);

                    _logger.LogDebug(json);

                    var response = await client.PostAsJsonAsync("Inventories", dto, _jsonOptions);
                    if (response.IsSuccessStatusCode)
                    {
                        _logger.LogInformation($"Inventory with ID {entity.InventoryId} synced out");
                        entity.TransferTime = DateTime.Now;
                    }
                    else
                    {
                        // Logs HQ's response body as the error text. The inventory stays unstamped
                        // and is retried next run.
                        _logger.LogError(response.Content.ReadAsStringAsync().Result);
                    }
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Something went wrong when inserting Inventories into HQ DB");
                }
            }

            // One save after the loop persists every stamp set above. If this call fails, HQ keeps
            // the inventories it accepted, but they are all sent again next run.
            await _context.SaveChangesAsync();
            _logger.LogInformation("Ended SyncOutInventories");

        }

        /// <summary>
        /// Sends this store's untransferred money movements one by one. Movements already stamped
        /// by SyncOutStoreDayClose as part of a sent day close fail the TransferTime filter here,
        /// so they are not posted twice.
        /// </summary>
        private async Task SyncOutMoneyMovementsHQR()
        {
            _logger.LogInformation("Starting SyncOutMoneyMovements");

            var moneyMovements = await _context.MoneyMovements
                .Where(x => x.StoreId == storeId)
                .Where(x => x.TransferTime == null)
                .ToListAsync();
            foreach (var entity in moneyMovements)
            {
                try
                {
                    var dto = _mapper.Map<MoneyMovementDto>(entity);
                    var json = JsonSerializer.Serialize(dto, _jsonOptions);

                    _logger.LogDebug(json);

                    var response = await client.PostAsJsonAsync("MoneyMovements", dto, _jsonOptions);
                    if (response.IsSuccessStatusCode)
                    {
                        _logger.LogInformation($"MoneyMovement with ID {dto.MoneyMovementId} synced out");
                        entity.TransferTime = DateTime.Now;
                    }
                    else
                    {
                        _logger.LogError(response.Content.ReadAsStringAsync().Result);
                    }
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Something went wrong when inserting ProductContainers into HQ DB");
                }
            }

            await _context.SaveChangesAsync();
            _logger.LogInformation("Ended SyncOutMoneyMovements");

        }


        /// <summary>
        /// Sends every untransferred contact, with its fidelity card, regardless of store. This
        /// store's id travels in the query string rather than in the DTO.
        /// </summary>
        public async Task SyncOutContacts()
        {
            _logger.LogInformation("Starting SyncOutContacts");

            var contacts = await _context.Contacts
                .Where(x => x.TransferTime == null)
                .Include(x => x.FidelityCard)
                .ToListAsync();
            foreach (var entity in contacts)
            {
                try
                {
                    var dto = _mapper.Map<ContactDto>(entity);
                    var json = JsonSerializer.Serialize(dto, _jsonOptions);
                    _logger.LogDebug(json);

                    // The store id is interpolated into the relative URL, which the client
                    // resolves against its base address.
                    var response = await client.PostAsJsonAsync($"Contacts?storeId={storeId}", dto, _jsonOptions);
                    if (response.IsSuccessStatusCode)
                    {
                        _logger.LogInformation($"Contact with ID {dto.ContactId} synced out");
                        entity.TransferTime = DateTime.Now;
                    }
                    else
                    {
                        _logger.LogError(response.Content.ReadAsStringAsync().Result);
                    }
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Something went wrong when inserting Contacts into HQ DB");
                }
            }

            await _context.SaveChangesAsync();
            _logger.LogInformation("Ended SyncOutContacts");
        }

        /// <summary>
        /// Sends this store's untransferred containers whose type code is PIL to the general
        /// ProductContainers endpoint. Only the container rows are loaded; no related data is
        /// included. A 404 logs HQ's response body, while other failures log a generic message.
        /// Either way, the container stays unstamped.
        /// </summary>
        private async Task SyncOutProductContainers()
        {
            _logger.LogInformation("Starting SyncOutProductContainers");

            var productContainers = await _context.ProductContainers
                .Where(x => x.StoreId == storeId)
                .Where(x => x.ProductContainerType.Code == "PIL")
                .Where(x => x.TransferTime == null)
                .ToListAsync();
            foreach (var entity in productContainers)
            {
                try
                {
                    var dto = _mapper.Map<ProductContainerDto>(entity);
                    var json = JsonSerializer.Serialize(dto, _jsonOptions);

                    _logger.LogDebug(json);

                    var response = await client.PostAsJsonAsync("ProductContainers", dto, _jsonOptions);
                    if (response.IsSuccessStatusCode)
                    {
                        _logger.LogInformation($"ProductContainer with ID {dto.ProductContainerId} synced out");
                        // This step stamps with UTC time, as SyncOutWorkOrders does. The
                        // inventory, contact, money movement and day close steps use local time.
                        entity.TransferTime = DateTime.UtcNow;
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        _logger.LogError(response.Content.ReadAsStringAsync().Result);
                    }
                    else
                    {
                        _logger.LogInformation($"Something went wrong with syncing ProductContainer {dto.ProductContainerId}");

                    }
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Something went wrong when inserting ProductContainers into HQ DB");
                }
            }

            // Saves all stamps together after the loop, so an exception escaping before this point
            // loses them for this run.
            await _context.SaveChangesAsync();
            _logger.LogInformation("Ended SyncOutProductContainers");
        }

        /// <summary>
        /// Sends this store's untransferred day closes with their money movements and VAT rows.
        /// SyncOutPos must run it before the receipt and movement steps, as its caller's comment
        /// states.
        /// </summary>
        private async Task SyncOutStoreDayClose()
        {
            _logger.LogInformation("Starting SyncOutStoreDayClose");
            var storeDayCloses = await _context.StoreDayCloses
                .Include(x => x.MoneyMovements)
                .Include(x => x.StoreDayCloseVats)
                .Where(x => x.TransferTime == null && x.StoreId == storeId)
                .ToListAsync();
            // The counts are summed over all closes found. For example, two closes holding 3 and 1
            // money movements and 2 VAT rows each log 2 closes, 4 movements and 4 VAT rows.
            _logger.LogInformation($"Found {storeDayCloses.Count} store day closes with {storeDayCloses.Sum(x => x.MoneyMovements.Count)} money movements and {storeDayCloses.Sum(x => x.StoreDayCloseVats.Count)} store day close vats to be synced out.");
            foreach (var entity in storeDayCloses)
            {
                try
                {
                    var dto = _mapper.Map<StoreDayCloseDto>(entity);
                    var json = JsonSerializer.Serialize(dto, _jsonOptions);

                    _logger.LogDebug(json);

                    var response = await client.PostAsJsonAsync("StoreDayCloses", dto, _jsonOptions);
                    if (response.IsSuccessStatusCode)
                    {
                        _logger.LogInformation($"StoreDayCloses with id:{dto.StoreDayCloseId} synced successfully, with {dto.StoreDayCloseVats.Count} vats and {dto.MoneyMovements.Count} money movements");
                        entity.TransferTime = DateTime.Now;

                        // The included movements travel inside the day close DTO. Stamping them
                        // here keeps the separate money movement step from sending them again.
                        // Movements are stamped only when HQ accepted the close.
                        foreach (var mm in entity.MoneyMovements)
                        {
                            mm.TransferTime = DateTime.Now;
                        }
                    }
                    else
                    {
                        _logger.LogError(response.Content.ReadAsStringAsync().Result);
                    }
                }
                catch (Exception e)
                {
                    _logger.LogError(e.ToString());
                }
            }

            // A single save persists both the close stamps and the movement stamps for all
            // accepted closes.
            await _context.SaveChangesAsync();
            _logger.LogInformation("Ended SyncOutStoreDayClose");
        }

    }
}
