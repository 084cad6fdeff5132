/*
 * Declares transfer shapes for store documents such as contacts, delivery documents, inventories,
 * invoices, movements, orders, receipts and day closes, each a bag of auto-properties with no
 * behaviour. Headers nest their lines as child DTO collections. ReceiptDto nests whole MovementDto
 * objects, and those carry their own detail, discount and MovementSns collections. Compared with
 * the matching entities, most transfer-time, store and foreign-id fields are left out. Several
 * classes declare no properties at all.
 */
#nullable disable
namespace Dtos;

public class ContactDto
{
    public Guid ContactId { get; set; }
    public DateTime? ModifyTime { get; set; }
    public DateTime? TransferTime { get; set; }
    public Guid? FidelityCardId { get; set; }
    /// <summary>
    /// FidelityCard and FidelityCardId are independent properties, and nothing here keeps them
    /// consistent, so either can be set without the other.
    /// </summary>
    public FidelityCardDto FidelityCard { get; set; }
}

public class FidelityCardDto
{
    public Guid FidelityCardId { get; set; }
}

public class DeliveryDocumentDto
{
    public Guid DeliveryDocumentId { get; set; }
    public DateTime? LastUpdateTime { get; set; }
    public DateTime? DeleteTime { get; set; }
    public ICollection<DeliveryDocumentDetailDto> DeliveryDocumentDetails { get; set; }
}

public class DeliveryDocumentDetailDto
{
    public Guid DeliveryDocumentDetailId { get; set; }
    public ICollection<DeliveryDocumentSnDto> DeliveryDocumentSns { get; set; }
}

public class DeliveryDocumentSnDto
{
    public int DeliveryDocumentSnId { get; set; }
}

public class EntranceGoodDto
{
    public Guid EntranceGoodsId { get; set; }
    /// <summary>
    /// Nests a DeliveryDocumentDto, which has no reference back to entrance goods. This DTO graph
    /// therefore has no cycle, unlike the entity pair DeliveryDocument and EntranceGood.
    /// </summary>
    public DeliveryDocumentDto DeliveryDocument { get; set; }
}

public class InventoryDto
{
    public Guid InventoryId { get; set; }
    public ICollection<InventoryDetailDto> InventoryDetails { get; set; }
    public ICollection<InventoryContainerDto> InventoryContainers { get; set; }
}

public class InventoryContainerDto
{
    public int InventoryContainerId { get; set; }
}

public class InventoryDetailDto
{
    public int InventoryDetailId { get; set; }
}

public class InvoiceDto
{
    public Guid InvoiceId { get; set; }
    public ICollection<InvoiceDetailDto> InvoiceDetails { get; set; }
}

public class InvoiceDetailDto
{
    public int InvoiceDetailId { get; set; }
}

public class MoneyMovementDto
{
    public Guid MoneyMovementId { get; set; }
}

public class MovementDto
{
    public Guid MovementId { get; set; }
    public DateTime? ModifyTime { get; set; }
    public DateTime? DeleteTime { get; set; }
    /// <summary>
    /// The collections below start as null. Code that iterates MovementDetails, MovementDiscounts
    /// or MovementSns must handle a movement whose lists were never assigned.
    /// </summary>
    public ICollection<MovementDetailDto> MovementDetails { get; set; }
    public ICollection<MovementDiscountDto> MovementDiscounts { get; set; }
    public ICollection<MovementSnDto> MovementSns { get; set; }
}

public class MovementDetailDto
{
}

public class MovementDiscountDto
{
    public int MovementDiscountId { get; set; }
}

public class MovementSnDto
{
    public int MovementSnId { get; set; }
}

/// <summary>
/// Carries only the MovementId and leaves out the entity's TransferTime.
/// </summary>
public class MovementsToDownloadDto
{
    public Guid MovementId { get; set; }
}

public class OrderDto
{
    public Guid OrderId { get; set; }
    public DateTime? ModifyTime { get; set; }
    public ICollection<OrderDetailDto> OrderDetails { get; set; }
    public ICollection<OrderActionDto> OrderActions { get; set; }
}

public class OrderActionDto
{
    public Guid OrderActionId { get; set; }
    /// <summary>
    /// OrderId on actions and details links each line back to its OrderDto. It is a non-nullable
    /// Guid, so an unset value is Guid.Empty rather than null.
    /// </summary>
    public Guid OrderId { get; set; }
}

public class OrderDetailDto
{
    public Guid OrderDetailId { get; set; }
    public Guid OrderId { get; set; }
}

public class OrderDetailDiscountDto
{
}

public class OrderDetailGlassDto
{
}

public class ProductContainerDto
{
    public Guid ProductContainerId { get; set; }
    public DateTime? ModifyTime { get; set; }
    public ICollection<ProductContainerDetailDto> ProductContainerDetails { get; set; }
}

public class ProductContainerDetailDto
{
    public int ProductContainerDetailId { get; set; }
}

public class ProductContainersSnDto
{
}

public class ReceiptDto
{
    public Guid ReceiptId { get; set; }
    public ICollection<ReceiptPaymentDto> ReceiptPayments { get; set; }
    public ICollection<ReceiptDiscountDto> ReceiptDiscounts { get; set; }
    /// <summary>
    /// Embeds full MovementDto objects, each with its own child collections, so a receipt DTO can
    /// grow three levels deep.
    /// </summary>
    public ICollection<MovementDto> Movements { get; set; }
}

public class ReceiptDiscountDto
{
    public int ReceiptDiscountId { get; set; }
}

public class ReceiptPaymentDto
{
    public int ReceiptPaymentId { get; set; }
}

public class SessionDto
{
    public Guid SessionId { get; set; }
}

public class StoreDayCloseDto
{
    public Guid StoreDayCloseId { get; set; }
    public ICollection<StoreDayCloseVatDto> StoreDayCloseVats { get; set; }
    public ICollection<MoneyMovementDto> MoneyMovements { get; set; }
}

public class StoreDayCloseVatDto
{
    public int StoreDayCloseVatId { get; set; }
}

/// <summary>
/// Declares no properties, although the entity TransactionsSignature has an id and a TransferTime.
/// </summary>
public class TransactionsSignatureDto
{
}
