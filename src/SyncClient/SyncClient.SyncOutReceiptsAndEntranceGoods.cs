/*
 * Pushes locally recorded data to a remote server over HTTP: receipts, sessions, transaction
 * signatures, certified entrance goods with their delivery documents, and movements to download.
 * Each method loads the rows whose transfer time is still null from the shared EF context, maps
 * each one to a DTO with the shared mapper and posts it on its own with the shared HttpClient.
 * Transfer times are stamped only after a success status. A failed row is logged and left
 * unstamped, so the null filter picks it up again on the next run. Each method saves once at the
 * end, so its stamps persist only if that final save completes.
 */
using System.Net.Http.Json;
using Entities.Entities;
using Microsoft.EntityFrameworkCore;
using Models;
using AutoMapper;
using System.Text.Json;
using Dtos;
using System.Threading.Tasks;
using System.Net.WebSockets;
using NLog;
using NLog.Extensions.Logging;
using Microsoft.Extensions.Logging;
using NLog.LayoutRenderers;

namespace SyncClient
{
    public partial class SyncClient
    {
        /// <summary>
        /// Sends this store's untransferred receipts together with their discounts, payments and
        /// movements. A receipt and its movements are stamped with local time only after a success
        /// status.
        /// </summary>
        public async Task SyncOutReceipts()
        {
            _logger.LogInformation("Starting SyncOutReceipts");
            // The Includes load the child collections so the mapper can copy them into the DTO and
            // so the movements can be stamped below. The storeId filter limits the query to this
            // store.
            var entities = await _context.Receipts
                .Include(x => x.ReceiptDiscounts)
                .Include(x => x.ReceiptPayments)
                .Include(x => x.Movements)
                .Where(r => r.TransferredTime == null && r.StoreId == storeId)
                .ToListAsync();
            _logger.LogInformation($"Found {entities.Count} receipts with {entities.Sum(x => x.ReceiptDiscounts.Count)} receipt discounts, {entities.Sum(x => x.ReceiptPayments.Count)} receipt payments and {entities.Sum(x => x.Movements.Count)} movements.");
            foreach (var receipt in entities)
            {
                try
                {
                    var receiptDto = _mapper.Map<ReceiptDto>(receipt);

                    // This JSON is used only for debug logging, because PostAsJsonAsync serializes
                    // the DTO again with the same options.
                    var json = JsonSerializer.Serialize(receiptDto, _jsonOptions);

                    _logger.LogDebug(json);

                    var response = await client.PostAsJsonAsync("Receipts", receiptDto, _jsonOptions);
                    if (response.IsSuccessStatusCode)
                    {
                        _logger.LogInformation($"Receipt with id:{receiptDto.ReceiptId} synced successfully, with {receiptDto.ReceiptPayments.Count} payments, {receiptDto.ReceiptDiscounts.Count} discounts and {receiptDto.Movements.Count} movements.");
                        // DateTime.Now is read again for the receipt and for each movement, so
                        // their stamps can differ slightly.
                        receipt.TransferredTime = DateTime.Now;
                        foreach (var movement in receipt.Movements)
                        {
                            movement.TransferredTime = DateTime.Now;
                        }
                        // On success, continue skips the error log. A non-success response falls
                        // through, and its body is read by blocking on .Result.
                        continue;
                    }
                    _logger.LogError(response.Content.ReadAsStringAsync().Result);
                }
                catch (Exception e)
                {
                    // Errors from mapping, serialization or the request are logged, and the loop
                    // moves on to the next receipt instead of aborting the whole run.
                    _logger.LogError(e.ToString());
                }
            }
            // One save persists every stamp from this run. If it throws, no stamps are kept, and
            // every receipt already posted is selected and sent again next time.
            await _context.SaveChangesAsync();
            _logger.LogInformation("Ended SyncOutReceipts");
        }

        /// <summary>
        /// Same pattern as receipts, but for sessions. There is no store filter and no child
        /// collections, so only the session itself is stamped.
        /// </summary>
        private async Task SyncOutSessionsHQR()
        {
            _logger.LogInformation("Starting SyncOutSessionsHQR");

            var entities = await _context.Sessions
                .Where(x => x.TransferTime == null)
                .ToListAsync();

            _logger.LogInformation($"Found {entities.Count} sessions");
            foreach (var entity in entities)
            {
                try
                {
                    var dto = _mapper.Map<SessionDto>(entity);

                    var json = JsonSerializer.Serialize(dto, _jsonOptions);

                    _logger.LogDebug(json);

                    var response = await client.PostAsJsonAsync("SessionsHQR", dto, _jsonOptions);
                    if (response.IsSuccessStatusCode)
                    {
                        _logger.LogInformation($"Session with id:{dto.SessionId} synced successfully");
                        entity.TransferTime = DateTime.Now;
                        continue;
                    }
                    _logger.LogError(response.Content.ReadAsStringAsync().Result);
                }
                catch (Exception e)
                {
                    _logger.LogError(e.ToString());
                }
            }
            await _context.SaveChangesAsync();
            _logger.LogInformation("Ended SyncOutSessionsHQR");
        }

        /// <summary>
        /// Sends every transaction signature that has no transfer time, with no store filter, and
        /// stamps each one after a success status.
        /// </summary>
        private async Task SyncOutTransactionSignatures()
        {
            _logger.LogInformation("Starting SyncOutTransactionSignatures");

            var entities = await _context.TransactionsSignatures.Where(x => x.TransferTime == null).ToListAsync();
            _logger.LogInformation($"Found {entities.Count} transaction signatures");
            foreach (var entity in entities)
            {
                try
                {
                    var dto = _mapper.Map<TransactionsSignature>(entity);

                    var json = JsonSerializer.Serialize(dto, _jsonOptions);

                    _logger.LogDebug(json);

                    var response = await client.PostAsJsonAsync("TransactionSignatures", dto, _jsonOptions);
                    if (response.IsSuccessStatusCode)
                    {
                        _logger.LogInformation($"TransactionSignature with id:{dto.TransactionSignatureId} synced successfully.");
                        entity.TransferTime = DateTime.Now;
                        continue;
                    }
                    _logger.LogError(response.Content.ReadAsStringAsync().Result);
                }
                catch (Exception e)
                {
                    _logger.LogError(e.ToString());
                }
            }
            await _context.SaveChangesAsync();
            _logger.LogInformation("Ended SyncOutTransactionSignatures");
        }

        private async Task SyncOutEntranceGoods()
        {
            _logger.LogInformation("Starting SyncOutEntranceGoodsHQR");

            // Selects only entrance goods of this store that are certified (CertifyTime set) and
            // whose delivery document exists and is not yet transferred. The ThenInclude chain
            // loads the details and their movement links so they can be serialized and stamped.
            var entities = await _context.EntranceGoods
                .Include(x => x.DeliveryDocument)
                    .ThenInclude(ddt => ddt.DeliveryDocumentDetails)
                        .ThenInclude(m => m.MovementEntranceGoodsDeliveryDetails)
                .Where(x => x.CertifyTime != null)
                .Where(x => x.DeliveryDocument != null
                    && x.DeliveryDocument.TransferTime == null)
                .Where(x => x.StoreId == storeId)
                .ToListAsync();

            _logger.LogInformation($"Found {entities.Count} entrance goods to sync");

            foreach (var entity in entities)
            {
                try
                {

                    var dto = _mapper.Map<EntranceGoodDto>(entity);
                    // The delivery document is mapped on its own and assigned to the DTO,
                    // replacing whatever the first Map call put there.
                    dto.DeliveryDocument = _mapper.Map<DeliveryDocumentDto>(entity.DeliveryDocument);

                    var json = JsonSerializer.Serialize(dto, _jsonOptions);

                    _logger.LogDebug(json);

                    // Server time is fetched once per entity before posting. If this request
                    // throws, the catch below logs it and the entity is skipped without being
                    // posted.
                    var serverTime = await client.GetFromJsonAsync<DateTime>("Server\\Time");

                    var response = await client.PostAsJsonAsync("EntranceGoods", dto, _jsonOptions);
                    if (response.IsSuccessStatusCode)
                    {
                        _logger.LogInformation($"EntranceGood with id:{dto.EntranceGoodsId} with {dto.DeliveryDocument.DeliveryDocumentId} delivery document and {dto.DeliveryDocument.DeliveryDocumentDetails.Count} delivery document details synced successfully");

                        // Receive and last-update times come from the server clock, while
                        // TransferTime and the movement stamps below use the local clock.
                        entity.ReceiveTime = serverTime;
                        // For rows from this query the check always passes, because the filter
                        // already requires a delivery document.
                        if (entity.DeliveryDocument != null)
                        {
                            entity.DeliveryDocument.TransferTime = DateTime.Now;
                            entity.DeliveryDocument.ReceiveTime = serverTime;
                            entity.DeliveryDocument.LastUpdateTime = serverTime;
                            foreach (var ddt in entity.DeliveryDocument.DeliveryDocumentDetails)
                            {
                                foreach (var m in ddt.MovementEntranceGoodsDeliveryDetails)
                                {
                                    m.TransferredTime = DateTime.Now;
                                }
                            }
                            // On success, continue skips the catch. A failure status takes the
                            // else branch, which logs the response body.
                            continue;
                        }
                    }
                    else
                    {
                        _logger.LogError(response.Content.ReadAsStringAsync().Result);
                    }
                }
                catch (Exception e)
                {
                    _logger.LogError($"Exception syncing EntranceGood with id:{entity.EntranceGoodsId}: {e}");
                }
            }

            // Movements to download are sent in the same method whatever the outcome of the
            // entrance goods loop, and without a store filter.
            var movementsToDownload = await _context.MovementsToDownloads.Where(x => x.TransferTime == null)
                .ToListAsync();

            foreach (var entity in movementsToDownload)
            {
                try
                {
                    var dto = _mapper.Map<MovementsToDownloadDto>(entity);

                    var json = JsonSerializer.Serialize(dto, _jsonOptions);

                    _logger.LogDebug(json);

                    // Each movement is posted on its own to the MovementToDownload endpoint and
                    // stamped with local time only after a success status.
                    var response = await client.PostAsJsonAsync("MovementToDownload", dto, _jsonOptions);
                    if (response.IsSuccessStatusCode)
                    {
                        _logger.LogInformation($"MovementToDownload with id:{dto.MovementId} synced successfully ");
                        entity.TransferTime = DateTime.Now;

                        continue;
                    }
                    _logger.LogError(response.Content.ReadAsStringAsync().Result);
                }
                catch (Exception e)
                {
                    // The log includes the MovementId so the failed movement can be found. It
                    // stays unstamped and is retried on the next run.
                    _logger.LogError($"Exception syncing MovementToDownload with id:{entity.MovementId}: {e}");
                }
            }
            // A single save covers the stamps from both loops. If it fails, the entrance goods and
            // movements posted in this run are all selected again next time.
            await _context.SaveChangesAsync();
            _logger.LogInformation("Ended SyncOutEntranceGoodsHQR");
        }

    }
}
