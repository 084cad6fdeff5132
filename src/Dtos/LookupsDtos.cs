/*
 * Declares DTOs for reference and setup data: accounts, addresses, causes, colours, companies,
 * countries and VAT, currencies, features, fidelity, product attributes and families, security
 * users and roles, stores and clusters, translations and more. Each class is a set of
 * auto-properties with no methods. Most hold just an id, and some add Name, Code or a timestamp.
 * Ids are int, Guid or string depending on the class. Several key properties do not follow the
 * class-name-plus-Id pattern, so name matching must use the exact spelling shown.
 */
#nullable disable
namespace Dtos;

public class AccountTypeDto
{
    public int AccountTypeId { get; set; }
}

public class AccountantKeyDto
{
    public int AccountantKeyId { get; set; }
}

/// <summary>
/// Key is AccountantKeyCategoryId in the singular, though the class name is plural.
/// </summary>
public class AccountantKeysCategoryDto
{
    public int AccountantKeyCategoryId { get; set; }
}

public class AlternativeAddressDto
{
    public int AlternativeAddressId { get; set; }
}

public class AttachmentTypeDto
{
    public int AttachmentTypeId { get; set; }
}

public class BankDto
{
    public int BankId { get; set; }
}

public class BarcodeTypeDto
{
    public int BarcodeTypeId { get; set; }
}

public class CarrierDto
{
    public int CarrierId { get; set; }
}

public class CauseDto
{
    public int CauseId { get; set; }
    public string Name { get; set; }
}

public class CauseGroupDto
{
    public int CauseGroupId { get; set; }
    public string Name { get; set; }
}

public class CityDto
{
    public int CityId { get; set; }
}

public class ClinicalParameterDto
{
    public int ClinicalParameterId { get; set; }
}

public class ClinicalStatusDto
{
    public Guid ClinicalStatusId { get; set; }
    /// <summary>
    /// Uses a Guid key, unlike most lookups here, and its ModifyTime stays null until set.
    /// </summary>
    public DateTime? ModifyTime { get; set; }
}

public class ClusterCategoryDto
{
    public int ClusterCategoryId { get; set; }
    public string Name { get; set; }
    public string Code { get; set; }
}

public class ColorDto
{
    public int ColorId { get; set; }
}

public class ColorGroupDto
{
    public int ColorGroupId { get; set; }
}

public class CompanyDto
{
    public int CompanyId { get; set; }
}

public class CompanyTypeDto
{
    /// <summary>
    /// Has no numeric id; Code is its sole property.
    /// </summary>
    public string Code { get; set; }
}

public class CompositionDto
{
    public int CompositionId { get; set; }
}

public class ContactClusterDto
{
    public int ContactClusterId { get; set; }
}

public class ContactClusterDetailDto
{
    public int ContactClusterDetailId { get; set; }
    /// <summary>
    /// Uses LastUpdateTime where most timestamped classes use ModifyTime. The matching entity
    /// implements ILastUpdateTime, not IModifyTime.
    /// </summary>
    public DateTime? LastUpdateTime { get; set; }
}

public class CountryDto
{
    public int CountryId { get; set; }
}

public class CountryVatDto
{
    public int CountryVatId { get; set; }
}

public class CountryVatRuleDto
{
    public int CountryVatRuleId { get; set; }
}

public class CurrenciesRateDto
{
    public string CurrencyId { get; set; }
    /// <summary>
    /// Holds two currency ids as strings, CurrencyId and RefCurrencyId, and no rate value.
    /// </summary>
    public string RefCurrencyId { get; set; }
}

public class CurrencyDto
{
    public string CurrencyId { get; set; }
}

public class CurrencyDivisionDto
{
    public int CurrencyDivisionId { get; set; }
}

public class CustomResourceDto
{
    /// <summary>
    /// Key is named plain Id, not CustomResourceId.
    /// </summary>
    public int Id { get; set; }
}

public class CustomsCodeDto
{
    /// <summary>
    /// String key, so customs codes are matched as text, and leading zeros are kept where an int
    /// would drop them.
    /// </summary>
    public string CustomsCodeId { get; set; }
}

public class DefaultCauseDto
{
    public int DefaultCauseId { get; set; }
}

public class DiscountCauseDto
{
    public int DiscountCauseId { get; set; }
    public string Name { get; set; }
}

public class EventDto
{
    public int EventId { get; set; }
}

public class FeatureDto
{
    public int FeatureId { get; set; }
    public string Name { get; set; }
}

public class FeatureValueDto
{
    public int FeatureValueId { get; set; }
    public string Value { get; set; }
}

public class FidelityCardTypeDto
{
    public Guid FidelityCardTypeId { get; set; }
    /// <summary>
    /// Guid-keyed, while the other fidelity lookups here use int keys.
    /// </summary>
    public string Name { get; set; }
}

public class FidelityRedemptionRuleDto
{
    public int FidelityRedemptionRuleId { get; set; }
}

public class FidelityRedemptionTypeDto
{
    public int FidelityRedemptionTypeId { get; set; }
    public string Name { get; set; }
}

public class FiscalExpenseTypeDto
{
    public int FiscalExpenseTypeId { get; set; }
}

public class GoodsAppearanceDto
{
    /// <summary>
    /// Key is spelled GoodAppearanceId, without the s in the class name.
    /// </summary>
    public int GoodAppearanceId { get; set; }
    public string Name { get; set; }
}

public class LabelTypeDto
{
    /// <summary>
    /// Key is IdLabelType, with Id as a prefix instead of a suffix.
    /// </summary>
    public int IdLabelType { get; set; }
}

public class LanguageDto
{
    /// <summary>
    /// LanguageId is a string, so language lookups compare text rather than numbers.
    /// </summary>
    public string LanguageId { get; set; }
}

public class LayoutDto
{
    public int LayoutId { get; set; }
    public DateTime? LastUpdateTime { get; set; }
}

public class LinkageDto
{
    public int LinkageId { get; set; }
}

public class MaterialDto
{
    public int MaterialId { get; set; }
    public string Name { get; set; }
}

public class MoneyMovementTypeDto
{
    public int MoneyMovementTypeId { get; set; }
}

public class OrderTypeDto
{
    public int OrderTypeId { get; set; }
}

public class OriginCountryDto
{
    public int OriginCountryId { get; set; }
}

public class PaymentTypeDto
{
    public int PaymentTypeId { get; set; }
    public string Name { get; set; }
}

public class PosPaymentTypeDto
{
    public int PosPaymentTypeId { get; set; }
    public string Name { get; set; }
}

public class PrescriberDto
{
    public Guid PrescriberId { get; set; }
}

public class ProducerDto
{
    public int ProducerId { get; set; }
}

public class ProducerLineDto
{
    public int ProducerLineId { get; set; }
}

public class ProducerTypeDto
{
    public int ProducerTypeId { get; set; }
}

public class ProductAttributes0Dto
{
    /// <summary>
    /// ProductAttributes0Dto to ProductAttributes9Dto share one shape: an int key named
    /// ProductAttributeNId (singular Attribute) plus a Name, where N is the digit in the class
    /// name.
    /// </summary>
    public int ProductAttribute0Id { get; set; }
    public string Name { get; set; }
}

public class ProductAttributes1Dto
{
    public int ProductAttribute1Id { get; set; }
    public string Name { get; set; }
}

public class ProductAttributes2Dto
{
    public int ProductAttribute2Id { get; set; }
    public string Name { get; set; }
}

public class ProductAttributes3Dto
{
    public int ProductAttribute3Id { get; set; }
    public string Name { get; set; }
}

public class ProductAttributes4Dto
{
    public int ProductAttribute4Id { get; set; }
    public string Name { get; set; }
}

public class ProductAttributes5Dto
{
    public int ProductAttribute5Id { get; set; }
    public string Name { get; set; }
}

public class ProductAttributes6Dto
{
    public int ProductAttribute6Id { get; set; }
    public string Name { get; set; }
}

public class ProductAttributes7Dto
{
    public int ProductAttribute7Id { get; set; }
    public string Name { get; set; }
}

public class ProductAttributes8Dto
{
    public int ProductAttribute8Id { get; set; }
    public string Name { get; set; }
}

public class ProductAttributes9Dto
{
    public int ProductAttribute9Id { get; set; }
    public string Name { get; set; }
}

public class ProductContainerTypeDto
{
    public int ProductContainerTypeId { get; set; }
    public string Name { get; set; }
    public string Code { get; set; }
    /// <summary>
    /// Nullable bool with three states. A check such as IsSyncEnabled == true treats null the same
    /// as false.
    /// </summary>
    public bool? IsSyncEnabled { get; set; }
}

public class ProductFamilyDto
{
    public int ProductFamilyId { get; set; }
    public string Name { get; set; }
}

public class ProductGroupDto
{
    public int ProductGroupId { get; set; }
}

public class ProductSubfamilyDto
{
    public int ProductSubfamilyId { get; set; }
    public string Name { get; set; }
}

public class ProductTypeDto
{
    public int ProductTypeId { get; set; }
}

public class PromotionTypeDto
{
    public int PromotionTypeId { get; set; }
    public string Name { get; set; }
}

public class PurchaseOrderStateDto
{
    public int PurchaseOrderStateId { get; set; }
}

public class PurchaseOrderTypeDto
{
    public int PurchaseOrderTypeId { get; set; }
}

public class ReorderPointDto
{
    public int ReorderPointId { get; set; }
    /// <summary>
    /// Mirrors its entity's ModifyTime. The entity implements IModifyTime, so code working through
    /// that interface reaches it.
    /// </summary>
    public DateTime? ModifyTime { get; set; }
}

public class ReportDto
{
    public int ReportId { get; set; }
}

public class ReportParameterDto
{
    public int ReportParameterId { get; set; }
}

public class ReturnProductReasonDto
{
    public int ReturnProductReasonId { get; set; }
    public string Name { get; set; }
}

public class SaleTargetDto
{
    /// <summary>
    /// Key is spelled SaleTargetsId, plural, while the class name is singular.
    /// </summary>
    public int SaleTargetsId { get; set; }
}

public class SeasonDto
{
    public int SeasonId { get; set; }
    public string Name { get; set; }
}

public class SeasonalityDto
{
    public int SeasonalityId { get; set; }
}

public class SecuritySystemPermissionDto
{
    /// <summary>
    /// The security classes are keyed by a Guid named Oid, except
    /// SecuritySystemPermissionsCategoryDto, which uses CategoryId.
    /// </summary>
    public Guid Oid { get; set; }
}

public class SecuritySystemPermissionsCategoryDto
{
    public Guid CategoryId { get; set; }
}

public class SecuritySystemRoleDto
{
    public Guid Oid { get; set; }
}

public class SecuritySystemRolePermissionDto
{
    public Guid Oid { get; set; }
}

public class SecuritySystemUserDto
{
    public Guid Oid { get; set; }
}

public class SecuritySystemUserUsersSecuritySystemRoleRoleDto
{
    public Guid Oid { get; set; }
}

public class SecuritySystemUserUsersStoreDto
{
    public Guid Oid { get; set; }
}

public class SizeDto
{
    public int SizeId { get; set; }
}

public class SizeClassDto
{
    public int SizeClassId { get; set; }
}

public class StoreDto
{
    public int StoreId { get; set; }
    /// <summary>
    /// CompanyId is non-nullable, so an unset value is 0, not null, and 0 cannot be told apart from
    /// a missing company.
    /// </summary>
    public int CompanyId { get; set; }
}

public class StoreClusterDto
{
    public int StoreClusterId { get; set; }
    /// <summary>
    /// ClusterCategoryId is non-nullable. StoreClusterDetailDto holds a StoreClusterId and a
    /// StoreId, and its StoreId is nullable, so a detail may name no store.
    /// </summary>
    public int ClusterCategoryId { get; set; }
}

public class StoreClusterDetailDto
{
    public int StoreClusterDetailId { get; set; }
    public int StoreClusterId { get; set; }
    public int? StoreId { get; set; }
}

public class StoreLayoutDto
{
    public int StoreLayoutId { get; set; }
}

/// <summary>
/// Has no StoreSetupId, so it carries setting values without the entity's row id. CashRegister is
/// nullable, and IsSystemSetting is false when never set.
/// </summary>
public class StoreSetupDto
{
    public int StoreId { get; set; }
    public string ParameterName { get; set; }
    public string ParameterAttribute { get; set; }
    public int? CashRegister { get; set; }
    public bool IsSystemSetting { get; set; }
}

public class StoreVisitorDto
{
    public int StoreVisitorId { get; set; }
    public DateTime? ModifyTime { get; set; }
}

public class StyleAttributeDto
{
    public int AttributeId { get; set; }
}

public class TableUpdateDto
{
    public string TableName { get; set; }
    /// <summary>
    /// Pairs a table name with a nullable timestamp and has no numeric id.
    /// </summary>
    public DateTime? LastUpdateTime { get; set; }
}

public class ThemeDto
{
    public int ThemeId { get; set; }
}

public class TileMenuCategoryDto
{
    public int TileMenuCategoryId { get; set; }
}

public class TileMenuStyleDto
{
    public int TileMenuStyleId { get; set; }
}

public class TranslationDto
{
    public int TranslationId { get; set; }
    /// <summary>
    /// Category, Key and Name are three independent strings beside the int TranslationId.
    /// </summary>
    public string Category { get; set; }
    public string Key { get; set; }
    public string Name { get; set; }
}

public class UnitsOfMeasureDto
{
    /// <summary>
    /// Key is spelled UnitOfMeasureId, singular, against the plural class name.
    /// </summary>
    public int UnitOfMeasureId { get; set; }
}

public class VatDto
{
    public int VatId { get; set; }
}

public class VoucherGeneratorDto
{
    public int VoucherGeneratorId { get; set; }
    public string Name { get; set; }
}

public class ZoneDto
{
    public int ZoneId { get; set; }
}

public class TimeDto
{
}
