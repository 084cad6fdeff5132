/*
 * Declares the catalog transfer shapes as plain auto-property classes with no logic, and their
 * property names match the classes in Entities.Entities. A few DTOs nest child DTO collections:
 * item templates hold details, and purchase orders hold products that in turn hold styles. One
 * object can therefore carry a small tree whose children keep the parent's id field. Nullable
 * reference warnings are off for the file, so string, byte[] and collection properties start as
 * null and nothing flags them when they are left unset.
 */
#nullable disable
namespace Dtos;

public class B2bpriceListDto
{
    public int B2bpriceListId { get; set; }
}

public class B2bpriceListDetailDto
{
    public int B2bpriceListDetailId { get; set; }
    public int B2bpriceListId { get; set; }
}

public class B2cpriceListDto
{
    public int B2cpriceListId { get; set; }
}

public class BuyerPlanDto
{
    public int BuyerPlanId { get; set; }
}

public class ItemTemplateDto
{
    public int ItemTemplateId { get; set; }
    public DateTime? ModifyTime { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Null until assigned. ItemTemplateDetailDto.ItemTemplateId is what ties a detail back to its
    /// template, and adding a detail to this collection does not set that id.
    /// </summary>
    public ICollection<ItemTemplateDetailDto> ItemTemplateDetails { get; set; }
}

public class ItemTemplateDetailDto
{
    public int ItemTemplateDetailId { get; set; }
    public int ItemTemplateId { get; set; }
}

public class ItemTemplateRowTypeDto
{
    public string RowType { get; set; }
}

public class PriceListDto
{
    public int PriceListId { get; set; }
}

public class PriceListsDetailDto
{
    public int PriceListDetailId { get; set; }
    public int PriceListId { get; set; }
    /// <summary>
    /// String key that matches ProductDto.ProductId. C# == on strings is ordinal and
    /// case-sensitive, so "a1" and "A1" do not match.
    /// </summary>
    public string ProductId { get; set; }
}

public class ProductDto
{
    public string ProductId { get; set; }
    public DateTime? ModifyTime { get; set; }
    public int? DistributionStoreClusterId { get; set; }
    public int? CreateCompanyId { get; set; }
    public byte[] ImageIcon { get; set; }
    public string Name { get; set; }
}

public class ProductFeatureDto
{
    public int ProductFeatureId { get; set; }
}

public class ProductImageDto
{
    public int ProductImageId { get; set; }
    public DateTime? ModifyTime { get; set; }
    public string ProductId { get; set; }
    public byte[] ProductImageIcon { get; set; }
}

public class ProductSupplierDto
{
    public int ProductSupplierId { get; set; }
}

public class ProgressiveDto
{
}

public class PromotionDto
{
    public int PromotionId { get; set; }
    public DateTime? LastUpdateTime { get; set; }
}

public class PromotionDetailDto
{
    public int PromotionDetailId { get; set; }
    public int PromotionId { get; set; }
}

public class PromotionDetailsExcludedDto
{
    public int PromotionDetailExcludedId { get; set; }
    public int PromotionId { get; set; }
}

/// <summary>
/// Holds just two ids, linking one promotion to one store, and has no id of its own.
/// </summary>
public class PromotionStoreDto
{
    public int PromotionId { get; set; }
    public int StoreId { get; set; }
}

public class PurchaseOrderDto
{
    public Guid PurchaseOrderGuid { get; set; }
    public DateTime? ModifyTime { get; set; }
    public int? BuyerPlanId { get; set; }
    /// <summary>
    /// BuyerPlan and BuyerPlanId are separate properties. Assigning one does not update the other,
    /// and BuyerPlan can be null while BuyerPlanId has a value.
    /// </summary>
    public BuyerPlanDto BuyerPlan { get; set; }
    public ICollection<PurchaseOrderProductDto> PurchaseOrderProducts { get; set; }
}

public class PurchaseOrderProductDto
{
    public Guid PurchaseOrderProductGuid { get; set; }
    public Guid PurchaseOrderGuid { get; set; }
    public ICollection<PurchaseOrderStyleDto> PurchaseOrderStyles { get; set; }
}

public class PurchaseOrderStyleDto
{
    public Guid PurchaseOrderStyleGuid { get; set; }
    public Guid PurchaseOrderProductGuid { get; set; }
}

public class StoreOrderDto
{
    public Guid StoreOrderId { get; set; }
    public DateTime? ReceivedTime { get; set; }
}

public class StoreOrderDetailDto
{
}

public class StyleDto
{
    public int StyleId { get; set; }
    public DateTime? ModifyTime { get; set; }
}

public class StyleBarcodeDto
{
    public string Barcode { get; set; }
    public DateTime? ModifyTime { get; set; }
}
