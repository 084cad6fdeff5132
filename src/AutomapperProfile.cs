/*
 * Registers AutoMapper configuration that converts between entity classes and their DTO
 * counterparts, nearly always in both directions. The constructor is the only member. Each
 * CreateMap call adds one type pair whose members are matched by name. A few pairs depart from the
 * plain pattern: Movement and Contact are declared as two one-way maps instead of using
 * ReverseMap, and EntranceGood, PurchaseOrder and ProductContainer each leave one member unmapped
 * in a single direction.
 */
using AutoMapper;
using Dtos;
using Entities.Entities;

// This profile defines how objects of type A are mapped to objects of type B.
public class AutomapperProfile : Profile
{
    /// <summary>
    /// Runs when the profile is loaded into the mapper configuration. Every type pair the sync code
    /// maps must be registered in a loaded profile before the first Map call for that pair.
    /// </summary>
    public AutomapperProfile()
    {
        // ReverseMap adds the DTO-to-entity map with the same convention. Members are copied when
        // their names match, or when they flatten (a member named CountryName would be read from
        // Country.Name). Destination members with no match are left at their defaults.
        CreateMap<TableUpdate, TableUpdateDto>().ReverseMap();
        CreateMap<BarcodeType, BarcodeTypeDto>().ReverseMap();
        CreateMap<AccountType, AccountTypeDto>().ReverseMap();
        CreateMap<CauseGroup, CauseGroupDto>().ReverseMap();
        CreateMap<Cause, CauseDto>().ReverseMap();
        CreateMap<Currency, CurrencyDto>().ReverseMap();
        CreateMap<CurrenciesRate, CurrenciesRateDto>().ReverseMap();
        CreateMap<Language, LanguageDto>().ReverseMap();
        CreateMap<Country, CountryDto>().ReverseMap();
        CreateMap<CompanyType, CompanyTypeDto>().ReverseMap();
        CreateMap<Bank, BankDto>().ReverseMap();
        CreateMap<Company, CompanyDto>().ReverseMap();
        CreateMap<CurrencyDivision, CurrencyDivisionDto>().ReverseMap();
        CreateMap<DiscountCause, DiscountCauseDto>().ReverseMap();
        CreateMap<ReturnProductReason, ReturnProductReasonDto>().ReverseMap();
        CreateMap<ProducerType, ProducerTypeDto>().ReverseMap();
        CreateMap<Producer, ProducerDto>().ReverseMap();
        CreateMap<ProducerLine, ProducerLineDto>().ReverseMap();
        CreateMap<Vat, VatDto>().ReverseMap();
        CreateMap<CountryVat, CountryVatDto>().ReverseMap();
        CreateMap<SizeClass, SizeClassDto>().ReverseMap();
        CreateMap<Size, SizeDto>().ReverseMap();
        CreateMap<ProductFamily, ProductFamilyDto>().ReverseMap();
        CreateMap<FiscalExpenseType, FiscalExpenseTypeDto>().ReverseMap();
        CreateMap<ProductSubfamily, ProductSubfamilyDto>().ReverseMap();
        CreateMap<ProductType, ProductTypeDto>().ReverseMap();
        CreateMap<Season, SeasonDto>().ReverseMap();
        CreateMap<Store, StoreDto>().ReverseMap();
        CreateMap<ColorGroup, ColorGroupDto>().ReverseMap();
        CreateMap<Color, ColorDto>().ReverseMap();
        CreateMap<StyleAttribute, StyleAttributeDto>().ReverseMap();
        CreateMap<ProductContainerType, ProductContainerTypeDto>().ReverseMap();
        CreateMap<PosPaymentType, PosPaymentTypeDto>().ReverseMap();
        CreateMap<PromotionType, PromotionTypeDto>().ReverseMap();
        CreateMap<City, CityDto>().ReverseMap();
        // User, role and permission pairs are plain name-matched maps with no excluded members, so
        // every member the entity and DTO share is copied in both directions.
        CreateMap<SecuritySystemUser, SecuritySystemUserDto>().ReverseMap();
        CreateMap<SaleTarget, SaleTargetDto>().ReverseMap();
        CreateMap<SecuritySystemRole, SecuritySystemRoleDto>().ReverseMap();
        CreateMap<SecuritySystemUserUsersSecuritySystemRoleRole, SecuritySystemUserUsersSecuritySystemRoleRoleDto>().ReverseMap();
        CreateMap<Linkage, LinkageDto>().ReverseMap();
        CreateMap<ProductGroup, ProductGroupDto>().ReverseMap();
        CreateMap<Material, MaterialDto>().ReverseMap();
        CreateMap<Theme, ThemeDto>().ReverseMap();
        CreateMap<Event, EventDto>().ReverseMap();
        CreateMap<Seasonality, SeasonalityDto>().ReverseMap();
        CreateMap<Composition, CompositionDto>().ReverseMap();
        CreateMap<OriginCountry, OriginCountryDto>().ReverseMap();
        CreateMap<StoreSetup, StoreSetupDto>().ReverseMap();
        CreateMap<CustomsCode, CustomsCodeDto>().ReverseMap();
        CreateMap<SecuritySystemUserUsersStore, SecuritySystemUserUsersStoreDto>().ReverseMap();
        CreateMap<AccountantKeysCategory, AccountantKeysCategoryDto>().ReverseMap();
        CreateMap<AccountantKey, AccountantKeyDto>().ReverseMap();
        CreateMap<AlternativeAddress, AlternativeAddressDto>().ReverseMap();
        CreateMap<SecuritySystemPermissionsCategory, SecuritySystemPermissionsCategoryDto>().ReverseMap();
        CreateMap<SecuritySystemPermission, SecuritySystemPermissionDto>().ReverseMap();
        CreateMap<SecuritySystemRolePermission, SecuritySystemRolePermissionDto>().ReverseMap();
        CreateMap<MoneyMovementType, MoneyMovementTypeDto>().ReverseMap();
        CreateMap<Zone, ZoneDto>().ReverseMap();
        CreateMap<UnitsOfMeasure, UnitsOfMeasureDto>().ReverseMap();
        CreateMap<CustomResource, CustomResourceDto>().ReverseMap();
        CreateMap<AttachmentType, AttachmentTypeDto>().ReverseMap();
        CreateMap<ClinicalParameter, ClinicalParameterDto>().ReverseMap();
        CreateMap<CountryVatRule, CountryVatRuleDto>().ReverseMap();
        CreateMap<PurchaseOrderType, PurchaseOrderTypeDto>().ReverseMap();
        CreateMap<OrderType, OrderTypeDto>().ReverseMap();
        CreateMap<FidelityRedemptionType, FidelityRedemptionTypeDto>().ReverseMap();
        CreateMap<FidelityRedemptionRule, FidelityRedemptionRuleDto>().ReverseMap();
        CreateMap<FidelityCardType, FidelityCardTypeDto>().ReverseMap();
        CreateMap<PurchaseOrderState, PurchaseOrderStateDto>().ReverseMap();
        CreateMap<PaymentType, PaymentTypeDto>().ReverseMap();
        CreateMap<Feature, FeatureDto>().ReverseMap();
        CreateMap<FeatureValue, FeatureValueDto>().ReverseMap();
        CreateMap<DefaultCause, DefaultCauseDto>().ReverseMap();
        CreateMap<LabelType, LabelTypeDto>().ReverseMap();
        CreateMap<GoodsAppearance, GoodsAppearanceDto>().ReverseMap();
        CreateMap<ClusterCategory, ClusterCategoryDto>().ReverseMap();
        CreateMap<StoreCluster, StoreClusterDto>().ReverseMap();
        CreateMap<StoreClusterDetail, StoreClusterDetailDto>().ReverseMap();
        CreateMap<ContactCluster, ContactClusterDto>().ReverseMap();
        CreateMap<Carrier, CarrierDto>().ReverseMap();
        CreateMap<Report, ReportDto>().ReverseMap();
        CreateMap<ReportParameter, ReportParameterDto>().ReverseMap();
        CreateMap<Time, TimeDto>().ReverseMap();
        // There are ten numbered attribute pairs, 0 to 9, each registered separately because
        // AutoMapper keys maps by exact type pair rather than by a name pattern.
        CreateMap<ProductAttributes0, ProductAttributes0Dto>().ReverseMap();
        CreateMap<ProductAttributes1, ProductAttributes1Dto>().ReverseMap();
        CreateMap<ProductAttributes2, ProductAttributes2Dto>().ReverseMap();
        CreateMap<ProductAttributes3, ProductAttributes3Dto>().ReverseMap();
        CreateMap<ProductAttributes4, ProductAttributes4Dto>().ReverseMap();
        CreateMap<ProductAttributes5, ProductAttributes5Dto>().ReverseMap();
        CreateMap<ProductAttributes6, ProductAttributes6Dto>().ReverseMap();
        CreateMap<ProductAttributes7, ProductAttributes7Dto>().ReverseMap();
        CreateMap<ProductAttributes8, ProductAttributes8Dto>().ReverseMap();
        CreateMap<ProductAttributes9, ProductAttributes9Dto>().ReverseMap();
        CreateMap<Layout, LayoutDto>().ReverseMap();
        CreateMap<StoreLayout, StoreLayoutDto>().ReverseMap();
        CreateMap<Prescriber, PrescriberDto>().ReverseMap();
        CreateMap<ClinicalStatus, ClinicalStatusDto>().ReverseMap();
        // A mapped type may have a member whose type is another pair in this list, such as a
        // collection of detail entities. AutoMapper maps that member through the other pair's map.
        // If the nested pair is not registered, mapping fails with an error.
        CreateMap<Product, ProductDto>().ReverseMap();
        CreateMap<Style, StyleDto>().ReverseMap();
        CreateMap<StyleBarcode, StyleBarcodeDto>().ReverseMap();
        CreateMap<ProductFeature, ProductFeatureDto>().ReverseMap();
        CreateMap<ProductSupplier, ProductSupplierDto>().ReverseMap();
        CreateMap<PriceList, PriceListDto>().ReverseMap();
        CreateMap<PriceListsDetail, PriceListsDetailDto>().ReverseMap();
        CreateMap<B2cpriceList, B2cpriceListDto>().ReverseMap();
        CreateMap<B2bpriceList, B2bpriceListDto>().ReverseMap();
        CreateMap<B2bpriceListDetail, B2bpriceListDetailDto>().ReverseMap();
        CreateMap<ProductImage, ProductImageDto>().ReverseMap();
        CreateMap<Progressive, ProgressiveDto>().ReverseMap();
        CreateMap<Translation, TranslationDto>().ReverseMap();
        CreateMap<PromotionDetail, PromotionDetailDto>().ReverseMap();
        CreateMap<PromotionStore, PromotionStoreDto>().ReverseMap();
        CreateMap<Promotion, PromotionDto>().ReverseMap();
        CreateMap<PromotionDetailsExcluded, PromotionDetailsExcludedDto>().ReverseMap();
        CreateMap<TileMenuCategory, TileMenuCategoryDto>().ReverseMap();
        CreateMap<TileMenuStyle, TileMenuStyleDto>().ReverseMap();
        CreateMap<VoucherGenerator, VoucherGeneratorDto>().ReverseMap();
        CreateMap<ReorderPoint, ReorderPointDto>().ReverseMap();
        CreateMap<Order, OrderDto>().ReverseMap();
        CreateMap<OrderDetail, OrderDetailDto>().ReverseMap();
        CreateMap<OrderAction, OrderActionDto>().ReverseMap();
        CreateMap<OrderDetailGlass, OrderDetailGlassDto>().ReverseMap();
        CreateMap<OrderDetailDiscount, OrderDetailDiscountDto>().ReverseMap();
        // Movement is registered as two separate one-way maps. With no member options on either,
        // this behaves like the ReverseMap lines. However, options later added to one line do not
        // apply to the other direction.
        CreateMap<MovementDto, Movement>();
        CreateMap<Movement, MovementDto>();
        CreateMap<MovementSn, MovementSnDto>().ReverseMap();
        CreateMap<MovementDiscount, MovementDiscountDto>().ReverseMap();
        CreateMap<Receipt, ReceiptDto>().ReverseMap();
        CreateMap<ReceiptPayment, ReceiptPaymentDto>().ReverseMap();
        CreateMap<ReceiptDiscount, ReceiptDiscountDto>().ReverseMap();
        // Contact uses the same two-map layout as Movement, so any ForMember setting must be
        // repeated on each direction that needs it.
        CreateMap<ContactDto, Contact>();
        CreateMap<Contact, ContactDto>();
        CreateMap<FidelityCard, FidelityCardDto>().ReverseMap();
        CreateMap<DeliveryDocument, DeliveryDocumentDto>().ReverseMap();
        CreateMap<DeliveryDocumentDetail, DeliveryDocumentDetailDto>().ReverseMap();
        CreateMap<DeliveryDocumentSn, DeliveryDocumentSnDto>().ReverseMap();
        // When an entity is mapped to a DTO, the DTO's DeliveryDocument member is skipped and
        // keeps whatever value it has after construction. The lambda parameter is named src, but
        // it selects a destination member.
        CreateMap<EntranceGood, EntranceGoodDto>().ForMember(src => src.DeliveryDocument, opt => opt.Ignore());
        // This DTO-to-entity direction has no Ignore, so DeliveryDocument is still mapped by name
        // convention whenever both types carry that member.
        CreateMap<EntranceGoodDto, EntranceGood>();
        CreateMap<StoreDayClose, StoreDayCloseDto>().ReverseMap();
        CreateMap<StoreDayCloseVat, StoreDayCloseVatDto>().ReverseMap();
        CreateMap<MoneyMovement, MoneyMovementDto>().ReverseMap();
        CreateMap<Session, SessionDto>().ReverseMap();
        CreateMap<TransactionsSignature, TransactionsSignatureDto>().ReverseMap();
        CreateMap<MovementsToDownload, MovementsToDownloadDto>().ReverseMap();
        CreateMap<StoreOrder, StoreOrderDto>().ReverseMap();
        CreateMap<StoreOrderDetail, StoreOrderDetailDto>().ReverseMap();
        CreateMap<BuyerPlan, BuyerPlanDto>().ReverseMap();
        // ForMember comes before ReverseMap, so the Ignore is set on the entity-to-DTO map:
        // PurchaseOrderDto.BuyerPlan is not filled from the entity.
        CreateMap<PurchaseOrder, PurchaseOrderDto>().ForMember(src => src.BuyerPlan, opt => opt.Ignore()).ReverseMap();
        CreateMap<PurchaseOrderProduct, PurchaseOrderProductDto>().ReverseMap();
        CreateMap<PurchaseOrderStyle, PurchaseOrderStyleDto>().ReverseMap();
        CreateMap<StoreVisitor, StoreVisitorDto>().ReverseMap();
        CreateMap<ItemTemplate, ItemTemplateDto>().ReverseMap();
        CreateMap<ItemTemplateDetail, ItemTemplateDetailDto>().ReverseMap();
        CreateMap<ItemTemplateRowType, ItemTemplateRowTypeDto>().ReverseMap();
        CreateMap<ContactClusterDetail, ContactClusterDetailDto>().ReverseMap();
        // Here ForMember follows ReverseMap, so it configures the reverse map. When a
        // ProductContainerDto is mapped to a ProductContainer, the entity's
        // ProductContainerDetails is not set from the DTO. The entity-to-DTO direction still maps
        // that member by name.
        CreateMap<ProductContainer, ProductContainerDto>().ReverseMap()
             .ForMember(dest => dest.ProductContainerDetails, opt => opt.Ignore());
        CreateMap<ProductContainerDetail, ProductContainerDetailDto>().ReverseMap();
        CreateMap<ProductContainersSn, ProductContainersSnDto>().ReverseMap();
        CreateMap<Inventory, InventoryDto>().ReverseMap();
        CreateMap<InventoryDetail, InventoryDetailDto>().ReverseMap();
        CreateMap<InventoryContainer, InventoryContainerDto>().ReverseMap();
        // Maps are looked up by type pair, not by registration order, so new pairs can be added
        // anywhere in the constructor.
        CreateMap<Invoice, InvoiceDto>().ReverseMap();
        CreateMap<InvoiceDetail, InvoiceDetailDto>().ReverseMap();
    }
}
