/*
 * Sends this store's not-yet-transferred movements, with their serial numbers and discounts, to
 * the remote "MovementsHQR" endpoint one at a time. Each accepted movement is stamped as
 * transferred. It reads rows through the shared _context, maps them with _mapper and posts them
 * with client. All stamps are saved together at the end, so a movement whose post failed stays
 * eligible for the next run.
 */
using AutoMapper;
using Dtos;
using Entities.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;
using System.Text.Json;

namespace SyncClient;

public partial class SyncClient
{
    public async Task SyncOutMovementsHQR()
    {
        _logger.LogInformation("Starting SyncOutMovementsHQR");

        // A movement qualifies only if its related contact is absent or already transferred. Any
        // movement linked to a delivery, goods entrance, goods order, inventory or receipt is
        // excluded.
        var movements = await _context.Movements
            .Include(x => x.MovementSns)
            .Include(x => x.MovementDiscounts)
            .GroupJoin(
                _context.Contacts,
                m => m.RelatedClientId,
                c => c.ContactId,
                (m, c) => new { Movement = m, Contact = c.FirstOrDefault() }
            )
            .Where(x => x.Movement.TransferredTime == null)
            .Where(x => x.Contact == null || x.Contact.TransferTime != null)
            .Where(x =>
                x.Movement.DeliveryDocumentDetailsId == null
                && x.Movement.EntranceGoodsDeliveryDetailId == null
                && x.Movement.EntranceGoodsOrderDetailId == null
                && x.Movement.InventoryId == null
                && x.Movement.ReceiptId == null
            )
            .Where(x => x.Movement.StoreId == storeId)
            .Select(x => x.Movement)
            .ToListAsync();

        _logger.LogInformation(
            $"Found {movements.Count} movements with {movements.Sum(x => x.MovementSns.Count)} movementSns and {movements.Sum(x => x.MovementDiscounts.Count)} movement discounts"
        );

        // A failed post or an exception is logged for that movement alone and does not stop the
        // loop.
        foreach (Movement movement in movements)
        {
            try
            {
                MovementDto dto = _mapper.Map<MovementDto>(movement);

                var json = JsonSerializer.Serialize(dto, _jsonOptions);
                // This JSON is only for the debug log; PostAsJsonAsync below serializes dto again
                // with the same options.
                _logger.LogDebug(json);

                var response = await client.PostAsJsonAsync(
                    "MovementsHQR",
                    dto,
                    _jsonOptions
                );
                if (response.IsSuccessStatusCode)
                {
                    _logger.LogInformation(
                        $"Movement with id:{dto.MovementId} synced successfully with {dto.MovementDiscounts.Count} discounts and {dto.MovementSns.Count} serial numbers."
                    );
                    // Local time, held in the tracked entity until SaveChangesAsync after the
                    // loop.
                    movement.TransferredTime = DateTime.Now;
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

        await _context.SaveChangesAsync();
        _logger.LogInformation("Ended SyncOutMovementsHQR");
    }
}
