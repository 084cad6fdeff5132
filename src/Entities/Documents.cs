/*
 * Declares the store-document entities: contacts and fidelity cards, delivery documents and
 * entrance goods, inventories, invoices, money and stock movements, orders, product containers,
 * receipts, sessions and day closes. Many carry nullable timestamps such as TransferTime,
 * ReceiveTime, CertifyTime and DeleteTime beside a StoreId, and the DTOs mostly leave these out.
 * Movement holds optional Guid ids for a delivery-document detail, two entrance-goods ids, an
 * inventory, a receipt and a related client. Movement is the only class here that implements a
 * timestamp interface.
 */
#nullable disable
namespace Entities.Entities;

public class Contact
{
    public Guid ContactId { get; set; }
    public DateTime? ModifyTime { get; set; }
    public DateTime? TransferTime { get; set; }
    public Guid? FidelityCardId { get; set; }
    /// <summary>
    /// Kept beside FidelityCardId, and this class does not keep the two in step.
    /// </summary>
    public FidelityCard FidelityCard { get; set; }
}

public class FidelityCard
{
    public Guid FidelityCardId { get; set; }
}

public class DeliveryDocument
{
    public Guid DeliveryDocumentId { get; set; }
    public DateTime? LastUpdateTime { get; set; }
    public DateTime? TransferTime { get; set; }
    public DateTime? ReceiveTime { get; set; }
    public DateTime? CertifyTime { get; set; }
    public DateTime? DeleteTime { get; set; }
    public int? StoreId { get; set; }
    public ICollection<DeliveryDocumentDetail> DeliveryDocumentDetails { get; set; }
    /// <summary>
    /// DeliveryDocument lists its EntranceGoods, and EntranceGood points back at its
    /// DeliveryDocument. A recursive walk over both directions loops forever unless it tracks
    /// visited objects.
    /// </summary>
    public ICollection<EntranceGood> EntranceGoods { get; set; }
}

public class DeliveryDocumentDetail
{
    public Guid DeliveryDocumentDetailId { get; set; }
    public ICollection<DeliveryDocumentSn> DeliveryDocumentSns { get; set; }
    /// <summary>
    /// Two separate Movement collections, matching Movement's two ids DeliveryDocumentDetailsId and
    /// EntranceGoodsDeliveryDetailId. This class does not add a movement in one list to the other.
    /// </summary>
    public ICollection<Movement> MovementDeliveryDocumentDetails { get; set; }
    public ICollection<Movement> MovementEntranceGoodsDeliveryDetails { get; set; }
}

public class DeliveryDocumentSn
{
    public int DeliveryDocumentSnId { get; set; }
}

public class EntranceGood
{
    public Guid EntranceGoodsId { get; set; }
    public DateTime? CertifyTime { get; set; }
    public int? StoreId { get; set; }
    public DateTime? ReceiveTime { get; set; }
    public DeliveryDocument DeliveryDocument { get; set; }
}

public class IntegrationTimestamp
{
    public string Partner { get; set; }
    public string EntityName { get; set; }
    /// <summary>
    /// Non-nullable DateTime, so an unset Timestamp is DateTime.MinValue rather than null, and it
    /// sorts before any real time.
    /// </summary>
    public DateTime Timestamp { get; set; }
}

public class Inventory
{
    public Guid InventoryId { get; set; }
    public DateTime? TransferTime { get; set; }
    public ICollection<InventoryDetail> InventoryDetails { get; set; }
    public ICollection<InventoryContainer> InventoryContainers { get; set; }
}

public class InventoryContainer
{
    public int InventoryContainerId { get; set; }
}

public class InventoryDetail
{
    public int InventoryDetailId { get; set; }
}

public class Invoice
{
    public Guid InvoiceId { get; set; }
    public DateTime? TransferTime { get; set; }
    public Guid? ContactId { get; set; }
    public ICollection<InvoiceDetail> InvoiceDetails { get; set; }
}

public class InvoiceDetail
{
    public int InvoiceDetailId { get; set; }
}

public class MoneyMovement
{
    public Guid MoneyMovementId { get; set; }
    public int? StoreId { get; set; }
    public DateTime? TransferTime { get; set; }
}

public class Movement : IModifyTime
{
    public Guid MovementId { get; set; }
    public DateTime? ModifyTime { get; set; }
    /// <summary>
    /// TransferredTime and TransferTime are distinct properties, and setting one leaves the other
    /// unchanged. Receipt has only TransferredTime.
    /// </summary>
    public DateTime? TransferredTime { get; set; }
    public DateTime? TransferTime { get; set; }
    public DateTime? CloseTime { get; set; }
    public DateTime? DeleteTime { get; set; }
    public int? StoreId { get; set; }
    public Guid? RelatedClientId { get; set; }
    /// <summary>
    /// Each of these Guid? links is independent and may be null, so a movement can refer to none,
    /// one or several of them at the same time.
    /// </summary>
    public Guid? DeliveryDocumentDetailsId { get; set; }
    public Guid? EntranceGoodsDeliveryDetailId { get; set; }
    public Guid? EntranceGoodsOrderDetailId { get; set; }
    public Guid? InventoryId { get; set; }
    public Guid? ReceiptId { get; set; }
    public MovementType MovementType { get; set; }
    public ICollection<MovementSn> MovementSns { get; set; }
    public ICollection<MovementDiscount> MovementDiscounts { get; set; }
}

public class MovementDiscount
{
    public int MovementDiscountId { get; set; }
}

public class MovementSn
{
    public int MovementSnId { get; set; }
}

public class MovementType
{
    public int MovementTypeId { get; set; }
}

public class MovementsToDownload
{
    public Guid MovementId { get; set; }
    public DateTime? TransferTime { get; set; }
}

public class Order
{
    public Guid OrderId { get; set; }
    public DateTime? ModifyTime { get; set; }
    public DateTime? TransferTime { get; set; }
    public int? ReceivedState { get; set; }
    /// <summary>
    /// CreateStoreId and DeliveryStoreId are separate optional store ids, so an order can name
    /// different stores for creation and delivery.
    /// </summary>
    public int? CreateStoreId { get; set; }
    public int? DeliveryStoreId { get; set; }
    public Guid? CreateContactId { get; set; }
    /// <summary>
    /// A navigation property beside CreateContactId. The two can disagree unless whoever sets one
    /// also sets the other.
    /// </summary>
    public Contact CreateContact { get; set; }
    public ICollection<OrderAction> OrderActions { get; set; }
    public ICollection<OrderDetail> OrderDetails { get; set; }
}

public class OrderAction
{
    public Guid OrderActionId { get; set; }
    public Guid OrderId { get; set; }
}

public class OrderDetail
{
    public Guid OrderDetailId { get; set; }
    public Guid OrderId { get; set; }
}

public class OrderDetailDiscount
{
}

public class OrderDetailGlass
{
}

public class ProductContainer
{
    public Guid ProductContainerId { get; set; }
    public DateTime? ModifyTime { get; set; }
    public DateTime? TransferTime { get; set; }
    public int? StoreId { get; set; }
    /// <summary>
    /// Holds the whole ProductContainerType object rather than an id, so its Code, Name and
    /// IsSyncEnabled can be reached from the container.
    /// </summary>
    public ProductContainerType ProductContainerType { get; set; }
    public ICollection<ProductContainerDetail> ProductContainerDetails { get; set; }
}

public class ProductContainerDetail
{
    public int ProductContainerDetailId { get; set; }
}

public class ProductContainersSn
{
}

public class Receipt
{
    public Guid ReceiptId { get; set; }
    public int? StoreId { get; set; }
    /// <summary>
    /// Receipt uses TransferredTime, not the TransferTime used by most document entities here.
    /// </summary>
    public DateTime? TransferredTime { get; set; }
    public ICollection<ReceiptDiscount> ReceiptDiscounts { get; set; }
    public ICollection<ReceiptPayment> ReceiptPayments { get; set; }
    public ICollection<Movement> Movements { get; set; }
}

public class ReceiptDiscount
{
    public int ReceiptDiscountId { get; set; }
}

public class ReceiptPayment
{
    public int ReceiptPaymentId { get; set; }
}

public class Session
{
    public Guid SessionId { get; set; }
    public DateTime? TransferTime { get; set; }
}

public class StoreDayClose
{
    public Guid StoreDayCloseId { get; set; }
    public int? StoreId { get; set; }
    public DateTime? TransferTime { get; set; }
    /// <summary>
    /// Both child collections are null until assigned on a new StoreDayClose.
    /// </summary>
    public ICollection<MoneyMovement> MoneyMovements { get; set; }
    public ICollection<StoreDayCloseVat> StoreDayCloseVats { get; set; }
}

public class StoreDayCloseVat
{
    public int StoreDayCloseVatId { get; set; }
}

public class TransactionsSignature
{
    /// <summary>
    /// Has a Guid key and a TransferTime, and the matching DTO carries neither.
    /// </summary>
    public Guid TransactionSignatureId { get; set; }
    public DateTime? TransferTime { get; set; }
}
