/*
 * Declares catalog entities: price lists, item templates, products and images, promotions with
 * their stores and details, purchase orders with products and styles, store orders and styles.
 * They are plain property bags. Relations between them are mostly carried as id properties, and
 * Promotion is the only class in this file with navigation collections. ProductImage and Promotion
 * also implement the timestamp interfaces, so code can read and set their ModifyTime or
 * LastUpdateTime without knowing the concrete type.
 */
#nullable disable
namespace Entities.Entities;

public class B2bpriceList
{
    public int B2bpriceListId { get; set; }
}

public class B2bpriceListDetail
{
    public int B2bpriceListDetailId { get; set; }
    public int B2bpriceListId { get; set; }
}

public class B2cpriceList
{
    public int B2cpriceListId { get; set; }
}

public class BuyerPlan
{
    public int BuyerPlanId { get; set; }
}

public class ItemTemplate
{
    public int ItemTemplateId { get; set; }
    public DateTime? ModifyTime { get; set; }
    public string Name { get; set; }
}

public class ItemTemplateDetail
{
    public int ItemTemplateDetailId { get; set; }
    public int ItemTemplateId { get; set; }
}

public class ItemTemplateRowType
{
    public string RowType { get; set; }
}

public class PriceList
{
    public int PriceListId { get; set; }
}

public class PriceListsDetail
{
    public int PriceListDetailId { get; set; }
    public int PriceListId { get; set; }
    public string ProductId { get; set; }
}

public class Product
{
    public string ProductId { get; set; }
    /// <summary>
    /// Product has a ModifyTime but does not implement IModifyTime, so code that handles
    /// IModifyTime objects does not see products. ItemTemplate, PurchaseOrder, Style and
    /// StyleBarcode are in the same position.
    /// </summary>
    public DateTime? ModifyTime { get; set; }
    public int? DistributionStoreClusterId { get; set; }
    public int? CreateCompanyId { get; set; }
    /// <summary>
    /// A byte[] reference that is null until assigned; an empty array and null are different
    /// values.
    /// </summary>
    public byte[] ImageIcon { get; set; }
    public string Name { get; set; }
}

public class ProductFeature
{
    public int ProductFeatureId { get; set; }
}

public class ProductImage : IModifyTime
{
    public int ProductImageId { get; set; }
    public DateTime? ModifyTime { get; set; }
    public string ProductId { get; set; }
    public byte[] ProductImageIcon { get; set; }
}

public class ProductSupplier
{
    public int ProductSupplierId { get; set; }
}

public class Progressive
{
}

public class Promotion : ILastUpdateTime
{
    public int PromotionId { get; set; }
    public DateTime? LastUpdateTime { get; set; }
    /// <summary>
    /// Both collections are null on a Promotion created with new, so assign a list before adding
    /// stores or details.
    /// </summary>
    public ICollection<PromotionStore> PromotionStores { get; set; }
    public ICollection<PromotionDetail> PromotionDetails { get; set; }
}

public class PromotionDetail
{
    public int PromotionDetailId { get; set; }
    public int PromotionId { get; set; }
}

public class PromotionDetailsExcluded
{
    public int PromotionDetailExcludedId { get; set; }
    public int PromotionId { get; set; }
}

public class PromotionStore
{
    /// <summary>
    /// Links a promotion to a store through these two ids and has no id of its own.
    /// </summary>
    public int PromotionId { get; set; }
    public int StoreId { get; set; }
}

public class PurchaseOrder
{
    public Guid PurchaseOrderGuid { get; set; }
    public DateTime? ModifyTime { get; set; }
    public int? BuyerPlanId { get; set; }
}

public class PurchaseOrderProduct
{
    public Guid PurchaseOrderProductGuid { get; set; }
    public Guid PurchaseOrderGuid { get; set; }
}

public class PurchaseOrderStyle
{
    public Guid PurchaseOrderStyleGuid { get; set; }
    public Guid PurchaseOrderProductGuid { get; set; }
}

public class StoreOrder
{
    public Guid StoreOrderId { get; set; }
    public DateTime? ReceivedTime { get; set; }
}

public class StoreOrderDetail
{
}

public class Style
{
    public int StyleId { get; set; }
    public DateTime? ModifyTime { get; set; }
}

public class StyleBarcode
{
    public string Barcode { get; set; }
    public DateTime? ModifyTime { get; set; }
}
