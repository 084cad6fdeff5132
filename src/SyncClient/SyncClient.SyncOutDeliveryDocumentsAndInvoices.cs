/*
 * Pushes locally finished delivery documents, invoices and movements to a remote HTTP API and
 * stamps TransferTime on the rows that were accepted, so later runs no longer select them. Each
 * method follows the same steps: query the pending rows through EF Core, map each row to a DTO
 * with AutoMapper, log its JSON at debug level, then POST it with the shared client. A successful
 * response changes only the tracked entities. A single SaveChangesAsync after the loop writes
 * every stamp at once. The methods share _context, _mapper, client, _jsonOptions and storeId with
 * the rest of the partial class.
 */
using AutoMapper;
using Dtos;
using Entities.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security;
using System.Text.Json;
using System.Threading.Tasks;

namespace SyncClient
{
    public partial class SyncClient
    {
        /// <summary>
        /// Selects this store's documents that are certified and received but not yet transferred.
        /// The nested Includes load the details and their movement links, so the success path can
        /// stamp them without further queries.
        /// </summary>
        private async Task SyncOutDeliveryDocuments()
        {
            _logger.LogInformation("Starting SyncOutDeliveryDocuments");
            var deliveryDocuments = await _context.DeliveryDocuments
                .Include(x => x.DeliveryDocumentDetails).ThenInclude(d => d.DeliveryDocumentSns)
                .Include(x => x.DeliveryDocumentDetails).ThenInclude(d => d.MovementDeliveryDocumentDetails)
                .Include(x => x.DeliveryDocumentDetails).ThenInclude(d => d.MovementEntranceGoodsDeliveryDetails)
                .Include(x => x.EntranceGoods)
                .Where(x => x.StoreId == storeId && x.CertifyTime != null && x.ReceiveTime != null && x.TransferTime == null)
                .ToListAsync();

            _logger.LogInformation($"Found {deliveryDocuments.Count} delivery documents");

            // Each document has its own try block. A mapping, serialization or HTTP exception is
            // logged and the loop goes on, and that document keeps TransferTime null.
            foreach (var deliveryDocument in deliveryDocuments)
            {
                try
                {
                    var dto = _mapper.Map<DeliveryDocumentDto>(deliveryDocument);

                    var json = JsonSerializer.Serialize(dto, _jsonOptions);
                    _logger.LogDebug(json);

                    // Documents whose DTO carries a DeleteTime are neither posted nor stamped, so
                    // the pending query keeps returning them.
                    if (dto.DeleteTime == null)
                    {
                        var serverTime = await client.GetFromJsonAsync<DateTime>("Server\\Time");

                        var result = await client.PostAsJsonAsync<DeliveryDocumentDto>("DeliveryDocuments", dto, _jsonOptions);
                        if (result.IsSuccessStatusCode)
                        {
                            _logger.LogInformation($"DeliveryDocument with id:{dto.DeliveryDocumentId}");


                            // These stamps go only to tracked entities and reach the database with
                            // the SaveChangesAsync after the loop.
                            foreach (var detail in deliveryDocument.DeliveryDocumentDetails)
                            {
                                foreach (var movement in detail.MovementDeliveryDocumentDetails)
                                {
                                    movement.TransferredTime = DateTime.Now;
                                }
                                foreach (var movement in detail.MovementEntranceGoodsDeliveryDetails)
                                {
                                    movement.TransferredTime = DateTime.Now;
                                }
                            }

                            // Once TransferTime is non-null, the Where filter above no longer
                            // matches the document.
                            deliveryDocument.TransferTime = DateTime.Now;
                        }
                        else
                        {
                            _logger.LogError(result.Content.ReadAsStringAsync().Result);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex.ToString());
                }

            }

            // The whole batch is saved once. If this save throws, no stamps persist, including
            // those for documents the server already accepted.
            await _context.SaveChangesAsync();
            _logger.LogInformation("Ended SyncOutDeliveryDocuments");
        }

        /// <summary>
        /// Picks invoices not yet transferred, from any store, since there is no storeId filter.
        /// The GroupJoin works as a left join on ContactId. An invoice is kept when it has no
        /// matching contact or when its contact already has a TransferTime, so it waits until its
        /// contact has been synced.
        /// </summary>
        private async Task SyncOutInvoicesHQR()
        {
            _logger.LogInformation("Starting SyncOutInvoicesHQR");
            var invoices = await _context.Invoices
                .Include(x => x.InvoiceDetails)
                .Where(x => x.TransferTime == null)
                .GroupJoin(_context.Contacts,
                    i => i.ContactId,
                    c => c.ContactId,
                    (i, c) => new { Invoice = i, Contact = c.FirstOrDefault() })
                .Where(x => x.Contact == null || x.Contact.TransferTime != null)
                .Select(x => x.Invoice)
                .ToListAsync();

            _logger.LogInformation($"Found {invoices.Count} invoices.");

            // Per-invoice try block, as with delivery documents: a failure is logged and the
            // invoice stays pending for the next run.
            foreach (var item in invoices)
            {
                try
                {
                    var invoiceDto = _mapper.Map<InvoiceDto>(item);
                    var json = JsonSerializer.Serialize(invoiceDto, _jsonOptions);
                    _logger.LogDebug(json);


                    // Unlike the other two methods, this posts every selected invoice with no
                    // DeleteTime check.
                    var response = await client.PostAsJsonAsync("Invoices", invoiceDto, _jsonOptions);
                    if (response.IsSuccessStatusCode)
                    {
                        _logger.LogInformation($"Invoice with id:{invoiceDto.InvoiceId} with {invoiceDto.InvoiceDetails.Count} invoice details synced successfully.");
                        // An invoice is stamped only on a success status. On an error status the
                        // response body is logged and the invoice is retried on a later run.
                        item.TransferTime = DateTime.Now;
                    }
                    else
                    {
                        _logger.LogError(response.Content.ReadAsStringAsync().Result);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex.ToString());
                }
            }

            // Persists all invoice stamps set in the loop in one save.
            await _context.SaveChangesAsync();

            _logger.LogInformation("Ended SyncOutInvoicesHQR");
        }

        /// <summary>
        /// Selects this store's closed, untransferred movements. MovementType is included so it is
        /// loaded when the movement is mapped.
        /// </summary>
        private async Task SyncOutMovements()
        {
            _logger.LogInformation("Starting SyncOutMovements");

            var movements = await _context.Movements
                .Include(x => x.MovementType)
                .Where(x => x.StoreId == storeId && x.CloseTime != null && x.TransferTime == null)
                    .ToListAsync();

            _logger.LogInformation($"Found {movements.Count} movements.");

            foreach (var movement in movements)
            {
                try
                {
                    var movementDto = _mapper.Map<MovementDto>(movement);
                    var json = JsonSerializer.Serialize(movementDto, _jsonOptions);
                    _logger.LogDebug(json);

                    // Movements whose DTO has a DeleteTime are not posted. They are logged as a
                    // warning and left unstamped, so they stay pending.
                    if (movementDto.DeleteTime == null)
                    {
                        var response = await client.PostAsJsonAsync("Movements", movementDto, _jsonOptions);
                        if (response.IsSuccessStatusCode)
                        {
                            _logger.LogInformation($"Movement with id:{movementDto.MovementDetails.Count} with {movementDto.MovementDetails.Count} details synced successfully.");
                            movement.TransferTime = DateTime.Now;
                        }
                        else
                        {
                            _logger.LogError(response.Content.ReadAsStringAsync().Result);
                        }
                    }
                    else
                    {
                        _logger.LogWarning($"Movement with id:{movementDto.MovementDetails.Count} has not been certify.");
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex.ToString());
                }

            }

            // Writes the movement stamps in one save, so a failure here leaves every movement in
            // the batch pending.
            await _context.SaveChangesAsync();
            _logger.LogInformation("Ended SyncOutMovements");
        }
    }
}
