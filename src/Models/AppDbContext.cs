/*
 * Maps the store database for Entity Framework Core. Each DbSet property becomes a table named
 * after the property, and OnModelCreating adds what the naming conventions cannot find: keys whose
 * names are not Id or type name plus Id, composite keys, keys the database must not generate,
 * three table names and two foreign keys. The provider and connection arrive through the options,
 * so the same model serves SQL Server or the SQLite database whose interceptor builds its whole
 * schema from this model with GenerateCreateScript. A change to a key or name here therefore
 * changes both the SQL EF writes and the tables that SQLite schema gets.
 */
using Entities.Entities;
using Microsoft.EntityFrameworkCore;

namespace Models;

public class AppDbContext : DbContext
{
    /// <summary>
    /// Nothing here picks a database. The options carry the provider and connection string, so
    /// whoever registers the context decides whether it talks to SQL Server or SQLite.
    /// </summary>
    public AppDbContext(DbContextOptions<AppDbContext> options) : base(options)
    {
    }

    /// <summary>
    /// Without a ToTable call, EF names each table after its DbSet property, so these names are the
    /// table names that raw SQL and the tests use, such as Causes or Products.
    /// </summary>
    public DbSet<AccountType> AccountTypes { get; set; }
    public DbSet<AccountantKey> AccountantKeys { get; set; }
    public DbSet<AccountantKeysCategory> AccountantKeysCategories { get; set; }
    public DbSet<AlternativeAddress> AlternativeAddresses { get; set; }
    public DbSet<AttachmentType> AttachmentTypes { get; set; }
    public DbSet<B2bpriceList> B2bpriceLists { get; set; }
    public DbSet<B2bpriceListDetail> B2bpriceListDetails { get; set; }
    public DbSet<B2cpriceList> B2cpriceLists { get; set; }
    public DbSet<Bank> Banks { get; set; }
    public DbSet<BarcodeType> BarcodeTypes { get; set; }
    public DbSet<BuyerPlan> BuyerPlans { get; set; }
    public DbSet<Carrier> Carriers { get; set; }
    public DbSet<Cause> Causes { get; set; }
    public DbSet<CauseGroup> CauseGroups { get; set; }
    public DbSet<City> Cities { get; set; }
    public DbSet<ClinicalParameter> ClinicalParameters { get; set; }
    /// <summary>
    /// This property repeats its type name without a plural, so the table is called ClinicalStatus;
    /// renaming the property renames the table.
    /// </summary>
    public DbSet<ClinicalStatus> ClinicalStatus { get; set; }
    public DbSet<ClusterCategory> ClusterCategories { get; set; }
    public DbSet<Color> Colors { get; set; }
    public DbSet<ColorGroup> ColorGroups { get; set; }
    public DbSet<Company> Companies { get; set; }
    public DbSet<CompanyType> CompanyTypes { get; set; }
    public DbSet<Composition> Compositions { get; set; }
    public DbSet<Contact> Contacts { get; set; }
    public DbSet<ContactCluster> ContactClusters { get; set; }
    public DbSet<ContactClusterDetail> ContactClusterDetails { get; set; }
    public DbSet<Country> Countries { get; set; }
    public DbSet<CountryVat> CountryVats { get; set; }
    public DbSet<CountryVatRule> CountryVatRules { get; set; }
    public DbSet<CurrenciesRate> CurrenciesRates { get; set; }
    public DbSet<Currency> Currencies { get; set; }
    public DbSet<CurrencyDivision> CurrencyDivisions { get; set; }
    public DbSet<CustomResource> CustomResources { get; set; }
    public DbSet<CustomsCode> CustomsCodes { get; set; }
    public DbSet<DefaultCause> DefaultCauses { get; set; }
    public DbSet<DeliveryDocument> DeliveryDocuments { get; set; }
    public DbSet<DeliveryDocumentDetail> DeliveryDocumentDetails { get; set; }
    public DbSet<DeliveryDocumentSn> DeliveryDocumentSns { get; set; }
    public DbSet<DiscountCause> DiscountCauses { get; set; }
    public DbSet<EntranceGood> EntranceGoods { get; set; }
    public DbSet<Event> Events { get; set; }
    public DbSet<Feature> Features { get; set; }
    public DbSet<FeatureValue> FeatureValues { get; set; }
    public DbSet<FidelityCard> FidelityCards { get; set; }
    public DbSet<FidelityCardType> FidelityCardTypes { get; set; }
    public DbSet<FidelityRedemptionRule> FidelityRedemptionRules { get; set; }
    public DbSet<FidelityRedemptionType> FidelityRedemptionTypes { get; set; }
    public DbSet<FiscalExpenseType> FiscalExpenseTypes { get; set; }
    public DbSet<GoodsAppearance> GoodsAppearances { get; set; }
    public DbSet<IntegrationTimestamp> IntegrationTimestamps { get; set; }
    public DbSet<Inventory> Inventories { get; set; }
    public DbSet<InventoryContainer> InventoryContainers { get; set; }
    public DbSet<InventoryDetail> InventoryDetails { get; set; }
    public DbSet<Invoice> Invoices { get; set; }
    public DbSet<InvoiceDetail> InvoiceDetails { get; set; }
    public DbSet<ItemTemplate> ItemTemplates { get; set; }
    public DbSet<ItemTemplateDetail> ItemTemplateDetails { get; set; }
    public DbSet<ItemTemplateRowType> ItemTemplateRowTypes { get; set; }
    public DbSet<LabelType> LabelTypes { get; set; }
    public DbSet<Language> Languages { get; set; }
    public DbSet<Layout> Layouts { get; set; }
    public DbSet<Linkage> Linkages { get; set; }
    public DbSet<Material> Materials { get; set; }
    public DbSet<MoneyMovement> MoneyMovements { get; set; }
    public DbSet<MoneyMovementType> MoneyMovementTypes { get; set; }
    public DbSet<Movement> Movements { get; set; }
    public DbSet<MovementDiscount> MovementDiscounts { get; set; }
    public DbSet<MovementSn> MovementSns { get; set; }
    public DbSet<MovementType> MovementTypes { get; set; }
    public DbSet<MovementsToDownload> MovementsToDownloads { get; set; }
    public DbSet<Order> Orders { get; set; }
    public DbSet<OrderAction> OrderActions { get; set; }
    public DbSet<OrderDetail> OrderDetails { get; set; }
    public DbSet<OrderType> OrderTypes { get; set; }
    public DbSet<OriginCountry> OriginCountries { get; set; }
    public DbSet<PaymentType> PaymentTypes { get; set; }
    public DbSet<PosPaymentType> PosPaymentTypes { get; set; }
    public DbSet<Prescriber> Prescribers { get; set; }
    public DbSet<PriceList> PriceLists { get; set; }
    public DbSet<PriceListsDetail> PriceListsDetails { get; set; }
    public DbSet<Producer> Producers { get; set; }
    public DbSet<ProducerLine> ProducerLines { get; set; }
    public DbSet<ProducerType> ProducerTypes { get; set; }
    public DbSet<Product> Products { get; set; }
    /// <summary>
    /// These ten parallel attribute tables, ProductAttributes0 to ProductAttributes9, are each
    /// keyed in OnModelCreating by their own numbered id property.
    /// </summary>
    public DbSet<ProductAttributes0> ProductAttributes0 { get; set; }
    public DbSet<ProductAttributes1> ProductAttributes1 { get; set; }
    public DbSet<ProductAttributes2> ProductAttributes2 { get; set; }
    public DbSet<ProductAttributes3> ProductAttributes3 { get; set; }
    public DbSet<ProductAttributes4> ProductAttributes4 { get; set; }
    public DbSet<ProductAttributes5> ProductAttributes5 { get; set; }
    public DbSet<ProductAttributes6> ProductAttributes6 { get; set; }
    public DbSet<ProductAttributes7> ProductAttributes7 { get; set; }
    public DbSet<ProductAttributes8> ProductAttributes8 { get; set; }
    public DbSet<ProductAttributes9> ProductAttributes9 { get; set; }
    public DbSet<ProductContainer> ProductContainers { get; set; }
    public DbSet<ProductContainerDetail> ProductContainerDetails { get; set; }
    public DbSet<ProductContainerType> ProductContainerTypes { get; set; }
    public DbSet<ProductFamily> ProductFamilies { get; set; }
    public DbSet<ProductFeature> ProductFeatures { get; set; }
    public DbSet<ProductGroup> ProductGroups { get; set; }
    public DbSet<ProductImage> ProductImages { get; set; }
    public DbSet<ProductSubfamily> ProductSubfamilies { get; set; }
    public DbSet<ProductSupplier> ProductSuppliers { get; set; }
    public DbSet<ProductType> ProductTypes { get; set; }
    public DbSet<Promotion> Promotions { get; set; }
    public DbSet<PromotionDetail> PromotionDetails { get; set; }
    public DbSet<PromotionDetailsExcluded> PromotionDetailsExcluded { get; set; }
    public DbSet<PromotionStore> PromotionStores { get; set; }
    public DbSet<PromotionType> PromotionTypes { get; set; }
    public DbSet<PurchaseOrder> PurchaseOrders { get; set; }
    public DbSet<PurchaseOrderProduct> PurchaseOrderProducts { get; set; }
    public DbSet<PurchaseOrderState> PurchaseOrderStates { get; set; }
    public DbSet<PurchaseOrderStyle> PurchaseOrderStyles { get; set; }
    public DbSet<PurchaseOrderType> PurchaseOrderTypes { get; set; }
    public DbSet<Receipt> Receipts { get; set; }
    public DbSet<ReceiptDiscount> ReceiptDiscounts { get; set; }
    public DbSet<ReceiptPayment> ReceiptPayments { get; set; }
    public DbSet<ReorderPoint> ReorderPoints { get; set; }
    public DbSet<Report> Reports { get; set; }
    public DbSet<ReportParameter> ReportParameters { get; set; }
    public DbSet<ReturnProductReason> ReturnProductReasons { get; set; }
    public DbSet<SaleTarget> SaleTargets { get; set; }
    public DbSet<Season> Seasons { get; set; }
    public DbSet<Seasonality> Seasonalities { get; set; }
    public DbSet<SecuritySystemPermission> SecuritySystemPermissions { get; set; }
    public DbSet<SecuritySystemPermissionsCategory> SecuritySystemPermissionsCategories { get; set; }
    /// <summary>
    /// SecuritySystemRole and, two lines down, SecuritySystemUser are singular, unlike their
    /// neighbours, and their tables take those singular names.
    /// </summary>
    public DbSet<SecuritySystemRole> SecuritySystemRole { get; set; }
    public DbSet<SecuritySystemRolePermission> SecuritySystemRolePermissions { get; set; }
    public DbSet<SecuritySystemUser> SecuritySystemUser { get; set; }
    public DbSet<SecuritySystemUserUsersSecuritySystemRoleRole> SecuritySystemUserUsersSecuritySystemRoleRoles { get; set; }
    public DbSet<SecuritySystemUserUsersStore> SecuritySystemUserUsersStores { get; set; }
    public DbSet<Session> Sessions { get; set; }
    public DbSet<Size> Sizes { get; set; }
    public DbSet<SizeClass> SizeClasses { get; set; }
    public DbSet<Store> Stores { get; set; }
    public DbSet<StoreCluster> StoreClusters { get; set; }
    public DbSet<StoreClusterDetail> StoreClusterDetails { get; set; }
    public DbSet<StoreDayClose> StoreDayCloses { get; set; }
    public DbSet<StoreDayCloseVat> StoreDayCloseVats { get; set; }
    public DbSet<StoreLayout> StoreLayouts { get; set; }
    public DbSet<StoreOrder> StoreOrders { get; set; }
    /// <summary>
    /// StoreSetup and, further down, UnitsOfMeasure are named exactly as their types, so those are
    /// their table names.
    /// </summary>
    public DbSet<StoreSetup> StoreSetup { get; set; }
    public DbSet<StoreVisitor> StoreVisitors { get; set; }
    public DbSet<Style> Styles { get; set; }
    public DbSet<StyleAttribute> StyleAttributes { get; set; }
    public DbSet<StyleBarcode> StyleBarcodes { get; set; }
    public DbSet<TableUpdate> TableUpdates { get; set; }
    public DbSet<Theme> Themes { get; set; }
    public DbSet<TileMenuCategory> TileMenuCategories { get; set; }
    public DbSet<TileMenuStyle> TileMenuStyles { get; set; }
    public DbSet<TransactionsSignature> TransactionsSignatures { get; set; }
    public DbSet<Translation> Translations { get; set; }
    public DbSet<UnitsOfMeasure> UnitsOfMeasure { get; set; }
    public DbSet<Vat> Vats { get; set; }
    public DbSet<VoucherGenerator> VoucherGenerators { get; set; }
    public DbSet<Zone> Zones { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // EF finds a key on its own only when the property is called Id or type name plus Id.
        // AccountantKeyCategoryId lacks the s of AccountantKeysCategory, so it has to be named
        // here, and most of the single keys below are named for the same kind of reason.
        modelBuilder.Entity<AccountantKeysCategory>().HasKey(x => x.AccountantKeyCategoryId);
        // CompanyType is keyed by its Code, so there is one row per code, and saving a second row
        // with the same code fails.
        modelBuilder.Entity<CompanyType>().HasKey(x => x.Code);
        // Conventions never discover composite keys, so the pair is declared here. CurrencyId 1
        // with RefCurrencyId 2 and CurrencyId 2 with RefCurrencyId 1 are two separate rows, while
        // a second rate for 1 and 2 collides with the first.
        modelBuilder.Entity<CurrenciesRate>().HasKey(x => new { x.CurrencyId, x.RefCurrencyId });
        modelBuilder.Entity<EntranceGood>().HasKey(x => x.EntranceGoodsId);
        modelBuilder.Entity<GoodsAppearance>().HasKey(x => x.GoodAppearanceId);
        // There is one row per partner and entity name, so each partner keeps its own timestamp
        // for each entity.
        modelBuilder.Entity<IntegrationTimestamp>().HasKey(x => new { x.Partner, x.EntityName });
        modelBuilder.Entity<ItemTemplateRowType>().HasKey(x => x.RowType);
        // IdLabelType puts Id in front, which the convention does not recognise; further down,
        // value generation is also switched off for it.
        modelBuilder.Entity<LabelType>().HasKey(x => x.IdLabelType);
        // Keyed by MovementId, so each movement can be listed here at most once.
        modelBuilder.Entity<MovementsToDownload>().HasKey(x => x.MovementId);
        modelBuilder.Entity<PriceListsDetail>().HasKey(x => x.PriceListDetailId);
        modelBuilder.Entity<ProductAttributes0>().HasKey(x => x.ProductAttribute0Id);
        modelBuilder.Entity<ProductAttributes1>().HasKey(x => x.ProductAttribute1Id);
        modelBuilder.Entity<ProductAttributes2>().HasKey(x => x.ProductAttribute2Id);
        modelBuilder.Entity<ProductAttributes3>().HasKey(x => x.ProductAttribute3Id);
        modelBuilder.Entity<ProductAttributes4>().HasKey(x => x.ProductAttribute4Id);
        modelBuilder.Entity<ProductAttributes5>().HasKey(x => x.ProductAttribute5Id);
        modelBuilder.Entity<ProductAttributes6>().HasKey(x => x.ProductAttribute6Id);
        modelBuilder.Entity<ProductAttributes7>().HasKey(x => x.ProductAttribute7Id);
        modelBuilder.Entity<ProductAttributes8>().HasKey(x => x.ProductAttribute8Id);
        modelBuilder.Entity<ProductAttributes9>().HasKey(x => x.ProductAttribute9Id);
        modelBuilder.Entity<PromotionDetailsExcluded>().HasKey(x => x.PromotionDetailExcludedId);
        // A promotion is tied to a store once per pair, for example PromotionId 1 with StoreId 2;
        // the same promotion with another store is a new row.
        modelBuilder.Entity<PromotionStore>().HasKey(x => new { x.PromotionId, x.StoreId });
        // The purchase order tables are keyed by properties ending in Guid rather than Id, a name
        // the convention does not look for.
        modelBuilder.Entity<PurchaseOrder>().HasKey(x => x.PurchaseOrderGuid);
        modelBuilder.Entity<PurchaseOrderProduct>().HasKey(x => x.PurchaseOrderProductGuid);
        modelBuilder.Entity<PurchaseOrderStyle>().HasKey(x => x.PurchaseOrderStyleGuid);
        modelBuilder.Entity<SaleTarget>().HasKey(x => x.SaleTargetsId);
        // The security tables declared here with Oid need it named explicitly, because Oid is
        // neither Id nor type name plus Id.
        modelBuilder.Entity<SecuritySystemPermission>().HasKey(x => x.Oid);
        modelBuilder.Entity<SecuritySystemPermissionsCategory>().HasKey(x => x.CategoryId);
        modelBuilder.Entity<SecuritySystemRole>().HasKey(x => x.Oid);
        modelBuilder.Entity<SecuritySystemRolePermission>().HasKey(x => x.Oid);
        modelBuilder.Entity<SecuritySystemUser>().HasKey(x => x.Oid);
        modelBuilder.Entity<SecuritySystemUserUsersSecuritySystemRoleRole>().HasKey(x => x.Oid);
        modelBuilder.Entity<SecuritySystemUserUsersStore>().HasKey(x => x.Oid);
        modelBuilder.Entity<StyleAttribute>().HasKey(x => x.AttributeId);
        // StyleBarcode is keyed by the barcode text itself, so a barcode can belong to only one
        // row.
        modelBuilder.Entity<StyleBarcode>().HasKey(x => x.Barcode);
        // There is one row per TableName, and inserting the same name twice collides on the key.
        modelBuilder.Entity<TableUpdate>().HasKey(x => x.TableName);
        modelBuilder.Entity<TransactionsSignature>().HasKey(x => x.TransactionSignatureId);
        modelBuilder.Entity<UnitsOfMeasure>().HasKey(x => x.UnitOfMeasureId);
        // Left to convention, an integer key is filled by the database on insert.
        // ValueGeneratedNever makes EF send the PromotionId the entity already holds, so an id
        // taken from elsewhere, such as HQ's PromotionId 1, is stored as given.
        modelBuilder.Entity<Promotion>().Property(x => x.PromotionId).ValueGeneratedNever();
        // The same applies to IdLabelType: the value set on the entity is the value stored.
        modelBuilder.Entity<LabelType>().Property(x => x.IdLabelType).ValueGeneratedNever();
        // The default table name would be the DbSet name B2bpriceLists. This call and the next two
        // give B2B and B2C in capitals instead.
        modelBuilder.Entity<B2bpriceList>().ToTable("B2BPriceLists");
        modelBuilder.Entity<B2bpriceListDetail>().ToTable("B2BPriceListDetails");
        modelBuilder.Entity<B2cpriceList>().ToTable("B2CPriceLists");
        // DeliveryDocumentDetail has two collections that point back to it through different
        // foreign keys. Each is wired to its own property here, with no navigation on the other
        // side, because neither DeliveryDocumentDetailsId nor EntranceGoodsDeliveryDetailId is
        // formed from this type's name the way conventions expect.
        modelBuilder.Entity<DeliveryDocumentDetail>().HasMany(x => x.MovementDeliveryDocumentDetails).WithOne().HasForeignKey(x => x.DeliveryDocumentDetailsId);
        modelBuilder.Entity<DeliveryDocumentDetail>().HasMany(x => x.MovementEntranceGoodsDeliveryDetails).WithOne().HasForeignKey(x => x.EntranceGoodsDeliveryDetailId);
    }
}
