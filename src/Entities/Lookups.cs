/*
 * Declares the lookup and setup entities behind the matching DTOs, property for property, apart
 * from StoreSetup's extra StoreSetupId. Each is a set of auto-properties with no behaviour, and
 * most hold an int key, sometimes with a Name or Code. ClinicalStatus, ReorderPoint and
 * StoreVisitor implement IModifyTime, and ContactClusterDetail implements ILastUpdateTime, so
 * interface-based code can set their timestamps without the concrete type. Layout and TableUpdate
 * carry a LastUpdateTime without the interface.
 */
#nullable disable
namespace Entities.Entities;

public class AccountType
{
    public int AccountTypeId { get; set; }
}

public class AccountantKey
{
    public int AccountantKeyId { get; set; }
}

public class AccountantKeysCategory
{
    /// <summary>
    /// Key is spelled AccountantKeyCategoryId, though the class is AccountantKeysCategory.
    /// </summary>
    public int AccountantKeyCategoryId { get; set; }
}

public class AlternativeAddress
{
    public int AlternativeAddressId { get; set; }
}

public class AttachmentType
{
    public int AttachmentTypeId { get; set; }
}

public class Bank
{
    public int BankId { get; set; }
}

public class BarcodeType
{
    public int BarcodeTypeId { get; set; }
}

public class Carrier
{
    public int CarrierId { get; set; }
}

public class Cause
{
    public int CauseId { get; set; }
    public string Name { get; set; }
}

public class CauseGroup
{
    public int CauseGroupId { get; set; }
    public string Name { get; set; }
}

public class City
{
    public int CityId { get; set; }
}

public class ClinicalParameter
{
    public int ClinicalParameterId { get; set; }
}

public class ClinicalStatus : IModifyTime
{
    /// <summary>
    /// Guid-keyed and implements IModifyTime; ModifyTime stays null until set.
    /// </summary>
    public Guid ClinicalStatusId { get; set; }
    public DateTime? ModifyTime { get; set; }
}

public class ClusterCategory
{
    public int ClusterCategoryId { get; set; }
    /// <summary>
    /// Code and Name are both free strings, and this class puts no length or uniqueness rule on
    /// them.
    /// </summary>
    public string Name { get; set; }
    public string Code { get; set; }
}

public class Color
{
    public int ColorId { get; set; }
}

public class ColorGroup
{
    public int ColorGroupId { get; set; }
}

public class Company
{
    public int CompanyId { get; set; }
}

public class CompanyType
{
    /// <summary>
    /// Has just a string Code and no numeric id.
    /// </summary>
    public string Code { get; set; }
}

public class Composition
{
    public int CompositionId { get; set; }
}

public class ContactCluster
{
    public int ContactClusterId { get; set; }
}

public class ContactClusterDetail : ILastUpdateTime
{
    public int ContactClusterDetailId { get; set; }
    /// <summary>
    /// This property satisfies ILastUpdateTime, so renaming it would break the interface
    /// implementation.
    /// </summary>
    public DateTime? LastUpdateTime { get; set; }
}

public class Country
{
    public int CountryId { get; set; }
}

public class CountryVat
{
    public int CountryVatId { get; set; }
}

public class CountryVatRule
{
    public int CountryVatRuleId { get; set; }
}

public class CurrenciesRate
{
    /// <summary>
    /// Holds two string currency ids and nothing else.
    /// </summary>
    public string CurrencyId { get; set; }
    public string RefCurrencyId { get; set; }
}

public class Currency
{
    public string CurrencyId { get; set; }
}

public class CurrencyDivision
{
    public int CurrencyDivisionId { get; set; }
}

public class CustomResource
{
    /// <summary>
    /// The key property is named Id.
    /// </summary>
    public int Id { get; set; }
}

public class CustomsCode
{
    /// <summary>
    /// CustomsCodeId is a string key.
    /// </summary>
    public string CustomsCodeId { get; set; }
}

public class DefaultCause
{
    public int DefaultCauseId { get; set; }
}

public class DiscountCause
{
    public int DiscountCauseId { get; set; }
    public string Name { get; set; }
}

public class Event
{
    public int EventId { get; set; }
}

public class Feature
{
    public int FeatureId { get; set; }
    public string Name { get; set; }
}

public class FeatureValue
{
    public int FeatureValueId { get; set; }
    public string Value { get; set; }
}

public class FidelityCardType
{
    /// <summary>
    /// Guid key, while FidelityRedemptionRule and FidelityRedemptionType use int keys.
    /// </summary>
    public Guid FidelityCardTypeId { get; set; }
    public string Name { get; set; }
}

public class FidelityRedemptionRule
{
    public int FidelityRedemptionRuleId { get; set; }
}

public class FidelityRedemptionType
{
    public int FidelityRedemptionTypeId { get; set; }
    public string Name { get; set; }
}

public class FiscalExpenseType
{
    public int FiscalExpenseTypeId { get; set; }
}

public class GoodsAppearance
{
    /// <summary>
    /// Key is GoodAppearanceId, with Good in the singular.
    /// </summary>
    public int GoodAppearanceId { get; set; }
    public string Name { get; set; }
}

public class LabelType
{
    /// <summary>
    /// Key uses the Id-first form IdLabelType.
    /// </summary>
    public int IdLabelType { get; set; }
}

public class Language
{
    /// <summary>
    /// LanguageId is text, so == comparisons are ordinal and case-sensitive.
    /// </summary>
    public string LanguageId { get; set; }
}

public class Layout
{
    public int LayoutId { get; set; }
    /// <summary>
    /// Has a LastUpdateTime but does not implement ILastUpdateTime, so interface-based code skips
    /// layouts.
    /// </summary>
    public DateTime? LastUpdateTime { get; set; }
}

public class Linkage
{
    public int LinkageId { get; set; }
}

public class Material
{
    public int MaterialId { get; set; }
    public string Name { get; set; }
}

public class MoneyMovementType
{
    public int MoneyMovementTypeId { get; set; }
}

public class OrderType
{
    public int OrderTypeId { get; set; }
}

public class OriginCountry
{
    public int OriginCountryId { get; set; }
}

public class PaymentType
{
    public int PaymentTypeId { get; set; }
    public string Name { get; set; }
}

public class PosPaymentType
{
    public int PosPaymentTypeId { get; set; }
    public string Name { get; set; }
}

public class Prescriber
{
    public Guid PrescriberId { get; set; }
}

public class Producer
{
    public int ProducerId { get; set; }
}

public class ProducerLine
{
    public int ProducerLineId { get; set; }
}

public class ProducerType
{
    public int ProducerTypeId { get; set; }
}

public class ProductAttributes0
{
    /// <summary>
    /// ProductAttributes0 through ProductAttributes9 repeat one shape: an int ProductAttributeNId
    /// plus a Name, where N is the class's digit. A field added to one class is not present in the
    /// others unless it is added to each, and to their DTOs.
    /// </summary>
    public int ProductAttribute0Id { get; set; }
    public string Name { get; set; }
}

public class ProductAttributes1
{
    public int ProductAttribute1Id { get; set; }
    public string Name { get; set; }
}

public class ProductAttributes2
{
    public int ProductAttribute2Id { get; set; }
    public string Name { get; set; }
}

public class ProductAttributes3
{
    public int ProductAttribute3Id { get; set; }
    public string Name { get; set; }
}

public class ProductAttributes4
{
    public int ProductAttribute4Id { get; set; }
    public string Name { get; set; }
}

public class ProductAttributes5
{
    public int ProductAttribute5Id { get; set; }
    public string Name { get; set; }
}

public class ProductAttributes6
{
    public int ProductAttribute6Id { get; set; }
    public string Name { get; set; }
}

public class ProductAttributes7
{
    public int ProductAttribute7Id { get; set; }
    public string Name { get; set; }
}

public class ProductAttributes8
{
    public int ProductAttribute8Id { get; set; }
    public string Name { get; set; }
}

public class ProductAttributes9
{
    public int ProductAttribute9Id { get; set; }
    public string Name { get; set; }
}

public class ProductContainerType
{
    public int ProductContainerTypeId { get; set; }
    public string Name { get; set; }
    public string Code { get; set; }
    /// <summary>
    /// A bool? defaults to null, which is neither true nor false. Compare with == true or use
    /// GetValueOrDefault() to choose how null is treated.
    /// </summary>
    public bool? IsSyncEnabled { get; set; }
}

public class ProductFamily
{
    public int ProductFamilyId { get; set; }
    public string Name { get; set; }
}

public class ProductGroup
{
    public int ProductGroupId { get; set; }
}

public class ProductSubfamily
{
    public int ProductSubfamilyId { get; set; }
    public string Name { get; set; }
}

public class ProductType
{
    public int ProductTypeId { get; set; }
}

public class PromotionType
{
    public int PromotionTypeId { get; set; }
    public string Name { get; set; }
}

public class PurchaseOrderState
{
    public int PurchaseOrderStateId { get; set; }
}

public class PurchaseOrderType
{
    public int PurchaseOrderTypeId { get; set; }
}

public class ReorderPoint : IModifyTime
{
    public int ReorderPointId { get; set; }
    /// <summary>
    /// Because the class implements IModifyTime, this nullable ModifyTime can be read and set
    /// through the interface.
    /// </summary>
    public DateTime? ModifyTime { get; set; }
}

public class Report
{
    public int ReportId { get; set; }
}

public class ReportParameter
{
    public int ReportParameterId { get; set; }
}

public class ReturnProductReason
{
    public int ReturnProductReasonId { get; set; }
    public string Name { get; set; }
}

public class SaleTarget
{
    /// <summary>
    /// Key is spelled SaleTargetsId.
    /// </summary>
    public int SaleTargetsId { get; set; }
}

public class Season
{
    public int SeasonId { get; set; }
    public string Name { get; set; }
}

public class Seasonality
{
    public int SeasonalityId { get; set; }
}

public class SecuritySystemPermission
{
    /// <summary>
    /// Guid Oid is the key for the SecuritySystem classes here, except
    /// SecuritySystemPermissionsCategory, which uses CategoryId.
    /// </summary>
    public Guid Oid { get; set; }
}

public class SecuritySystemPermissionsCategory
{
    public Guid CategoryId { get; set; }
}

public class SecuritySystemRole
{
    public Guid Oid { get; set; }
}

public class SecuritySystemRolePermission
{
    public Guid Oid { get; set; }
}

public class SecuritySystemUser
{
    public Guid Oid { get; set; }
}

public class SecuritySystemUserUsersSecuritySystemRoleRole
{
    public Guid Oid { get; set; }
}

public class SecuritySystemUserUsersStore
{
    public Guid Oid { get; set; }
}

public class Size
{
    public int SizeId { get; set; }
}

public class SizeClass
{
    public int SizeClassId { get; set; }
}

public class Store
{
    public int StoreId { get; set; }
    /// <summary>
    /// A non-nullable int, so a Store always has some CompanyId, and an unassigned one reads as 0.
    /// </summary>
    public int CompanyId { get; set; }
}

public class StoreCluster
{
    public int StoreClusterId { get; set; }
    public int ClusterCategoryId { get; set; }
}

public class StoreClusterDetail
{
    public int StoreClusterDetailId { get; set; }
    public int StoreClusterId { get; set; }
    /// <summary>
    /// Nullable, unlike StoreClusterId, so a cluster detail can exist without a store.
    /// </summary>
    public int? StoreId { get; set; }
}

public class StoreLayout
{
    public int StoreLayoutId { get; set; }
}

public class StoreSetup
{
    /// <summary>
    /// StoreSetupId is the only field here that StoreSetupDto lacks, so a StoreSetup built from a
    /// DTO's values has StoreSetupId 0 until it is set.
    /// </summary>
    public int StoreSetupId { get; set; }
    public int StoreId { get; set; }
    public string ParameterName { get; set; }
    public string ParameterAttribute { get; set; }
    public int? CashRegister { get; set; }
    /// <summary>
    /// A plain bool, so a setting is either system or not, with no null state, unlike
    /// ProductContainerType.IsSyncEnabled.
    /// </summary>
    public bool IsSystemSetting { get; set; }
}

public class StoreVisitor : IModifyTime
{
    public int StoreVisitorId { get; set; }
    /// <summary>
    /// StoreVisitor is one of the three IModifyTime lookups in this file.
    /// </summary>
    public DateTime? ModifyTime { get; set; }
}

public class StyleAttribute
{
    public int AttributeId { get; set; }
}

public class TableUpdate
{
    public string TableName { get; set; }
    /// <summary>
    /// Has no numeric id, just TableName and a LastUpdateTime, and does not implement
    /// ILastUpdateTime.
    /// </summary>
    public DateTime? LastUpdateTime { get; set; }
}

public class Theme
{
    public int ThemeId { get; set; }
}

public class TileMenuCategory
{
    public int TileMenuCategoryId { get; set; }
}

public class TileMenuStyle
{
    public int TileMenuStyleId { get; set; }
}

public class Translation
{
    public int TranslationId { get; set; }
    public string Category { get; set; }
    /// <summary>
    /// Key is a string field of Translation beside Category and Name, separate from the int
    /// TranslationId.
    /// </summary>
    public string Key { get; set; }
    public string Name { get; set; }
}

public class UnitsOfMeasure
{
    /// <summary>
    /// Key is spelled UnitOfMeasureId, while the class is UnitsOfMeasure.
    /// </summary>
    public int UnitOfMeasureId { get; set; }
}

public class Vat
{
    public int VatId { get; set; }
}

public class VoucherGenerator
{
    public int VoucherGeneratorId { get; set; }
    public string Name { get; set; }
}

public class Zone
{
    public int ZoneId { get; set; }
}

/// <summary>
/// Declares no properties.
/// </summary>
public class Time
{
}
