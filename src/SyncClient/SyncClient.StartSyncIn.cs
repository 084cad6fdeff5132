/*
 * Pulls reference and transactional data from the server into the local database in one fixed,
 * serial order. StartSyncIn awaits each step in turn. Most tables go through the generic
 * SyncUpdatedTable or the SyncInBig variants, which take the table name, a lambda that turns a DTO
 * into its key values, and a flag. Tables that need extra handling get their own method. The two
 * methods shown here share one pattern: find the newest local ModifyTime, send it as an escaped
 * lastUpdateTime query value, fetch the changed DTOs with GetBigDtos and hand them to UpsertDtos.
 * Product containers also clear their local detail rows before the upsert.
 */
using AutoMapper;
using Dtos;
using Entities.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Models;

namespace SyncClient
{
    public partial class SyncClient
    {
        /// <summary>
        /// Every step is awaited before the next starts, so nothing runs in parallel and the order
        /// of this list is the order of the run. An exception that escapes any step ends
        /// StartSyncIn at that point and skips all later tables and the closing log line. "Sync
        /// Ended." is therefore logged only when every step returned normally.
        /// </summary>
        public async Task StartSyncIn()
        {
            // Runs before any of the table steps below.
            await SyncTableUpdates();
            // Each key lambda returns the DTO's key values as an object array, and a single-column
            // key gives a one-element array. The last argument differs from table to table and is
            // passed through unchanged.
            await SyncUpdatedTable<BarcodeTypeDto, BarcodeType>("BarcodeTypes", dto => new object[] { dto.BarcodeTypeId }, true);
            await SyncUpdatedTable<AccountTypeDto, AccountType>("AccountTypes", dto => new object[] { dto.AccountTypeId }, true);
            // Group tables sit above their member tables throughout the list: CauseGroups before
            // Causes here, and later SizeClasses before Sizes and ColorGroups before Colors. As
            // with the user-store and product-container steps, keep a table below the tables it
            // groups under when inserting or moving a call.
            await SyncUpdatedTable<CauseGroupDto,CauseGroup>("CauseGroups", dto => new object[] { dto.CauseGroupId }, true);
            await SyncUpdatedTable<CauseDto,Cause>("Causes", dto => new object[] { dto.CauseId }, true);
            await SyncUpdatedTable<CurrencyDto, Currency>("Currencies", dto => new object[] { dto.CurrencyId }, false);
            // A composite key gives a longer array: here CurrencyId and then RefCurrencyId, in
            // that order.
            await SyncUpdatedTable<CurrenciesRateDto, CurrenciesRate>("CurrenciesRates", dto => new object[] { dto.CurrencyId, dto.RefCurrencyId  }, false);
            await SyncUpdatedTable<LanguageDto, Language>("Languages", dto => new object[] { dto.LanguageId }, false);
            await SyncUpdatedTable<CountryDto, Country>("Countries", dto => new object[] { dto.CountryId }, true);
            await SyncUpdatedTable<PaymentTypeDto, PaymentType>("PaymentTypes", dto => new object[] { dto.PaymentTypeId }, true); 
            await SyncUpdatedTable<VatDto, Vat>("Vats", dto => new object[] { dto.VatId }, true);
            // CompanyTypes is keyed by its Code value, not by an Id field.
            await SyncUpdatedTable<CompanyTypeDto, CompanyType>("CompanyTypes", dto => new object[] { dto.Code }, false);
            await SyncUpdatedTable<BankDto, Bank>("Banks", dto => new object[] { dto.BankId }, true);
            await SyncUpdatedTable<CompanyDto, Company>("Companies", dto => new object[] { dto.CompanyId }, true);
            await SyncUpdatedTable<CurrencyDivisionDto, CurrencyDivision>("CurrencyDivisions", dto => new object[] { dto.CurrencyDivisionId }, true);
            await SyncUpdatedTable<DiscountCauseDto, DiscountCause>("DiscountCauses", dto => new object[] { dto.DiscountCauseId }, true);
            await SyncUpdatedTable<ReturnProductReasonDto, ReturnProductReason>("ReturnProductReasons", dto => new object[] { dto.ReturnProductReasonId }, true);
            await SyncUpdatedTable<ProducerTypeDto, ProducerType>("ProducerTypes", dto => new object[] { dto.ProducerTypeId }, true);
            await SyncUpdatedTable<ProducerDto, Producer>("Producers", dto => new object[] { dto.ProducerId }, true);
            await SyncUpdatedTable<ProducerLineDto, ProducerLine>("ProducerLines", dto => new object[] { dto.ProducerLineId }, true);
            await SyncUpdatedTable<CountryVatDto, CountryVat>("CountryVats", dto => new object[] { dto.CountryVatId }, true);
            await SyncUpdatedTable<SizeClassDto, SizeClass>("SizeClasses", dto => new object[] { dto.SizeClassId }, true);
            await SyncUpdatedTable<SizeDto, Size>("Sizes", dto => new object[] { dto.SizeId }, true);
            await SyncUpdatedTable<ProductFamilyDto, ProductFamily>("ProductFamilies", dto => new object[] { dto.ProductFamilyId }, true);
            await SyncUpdatedTable<FiscalExpenseTypeDto, FiscalExpenseType>("FiscalExpenseTypes", dto => new object[] { dto.FiscalExpenseTypeId }, true);
            await SyncUpdatedTable<ProductSubfamilyDto,ProductSubfamily>("ProductSubfamilies", dto => new object[] { dto.ProductSubfamilyId }, true);
            await SyncUpdatedTable<ProductTypeDto,ProductType>("ProductTypes", dto => new object[] { dto.ProductTypeId }, true);
            await SyncUpdatedTable<SeasonalityDto,Seasonality>("Seasonalities", dto => new object[] { dto.SeasonalityId }, true);
            await SyncUpdatedTable<SeasonDto,Season>("Seasons", dto => new object[] { dto.SeasonId }, true);
            await SyncUpdatedTable<StoreDto,Store>("Stores", dto => new object[] { dto.StoreId }, true);
            await SyncUpdatedTable<ColorGroupDto,ColorGroup>("ColorGroups", dto => new object[] { dto.ColorGroupId }, true);
            await SyncUpdatedTable<ColorDto,Color>("Colors", dto => new object[] { dto.ColorId }, true);
            await SyncUpdatedTable<StyleAttributeDto, StyleAttribute>("StyleAttributes", dto => new object[] { dto.AttributeId }, true);
            await SyncUpdatedTable<ProductContainerTypeDto, ProductContainerType>("ProductContainerTypes", dto => new object[] { dto.ProductContainerTypeId }, true);
            await SyncUpdatedTable<PosPaymentTypeDto, PosPaymentType>("PosPaymentTypes", dto => new object[] { dto.PosPaymentTypeId }, true);
            await SyncUpdatedTable<PromotionTypeDto, PromotionType>("PromotionTypes", dto => new object[] { dto.PromotionTypeId }, true);
            await SyncUpdatedTable<CityDto, City>("Cities", dto => new object[] { dto.CityId }, true);
            await SyncUpdatedTable<SecuritySystemUserDto, SecuritySystemUser>("SecuritySystemUser", dto => new object[] { dto.Oid }, false);
            await SyncUpdatedTable<SaleTargetDto, SaleTarget>("SaleTargets", dto => new object[] { dto.SaleTargetsId }, true);
            await SyncUpdatedTable<SecuritySystemRoleDto, SecuritySystemRole>("SecuritySystemRole", dto => new object[] { dto.Oid }, false);
            // Placed after both SecuritySystemUser and SecuritySystemRole have been synced, the
            // two tables this link sync is named after.
            await SyncSecuritySystemUserUsers_SecuritySystemRoleRoles();
            await SyncUpdatedTable<LinkageDto, Linkage>("Linkages", dto => new object[] { dto.LinkageId }, true);
            await SyncUpdatedTable<ProductGroupDto, ProductGroup>("ProductGroups", dto => new object[] { dto.ProductGroupId }, true);
            await SyncUpdatedTable<MaterialDto, Material>("Materials", dto => new object[] { dto.MaterialId }, true);
            await SyncUpdatedTable<ThemeDto, Theme>("Themes", dto => new object[] { dto.ThemeId }, true);
            await SyncUpdatedTable<EventDto, Event>("Events", dto => new object[] { dto.EventId }, true);
            await SyncUpdatedTable<CompositionDto, Composition>("Compositions", dto => new object[] { dto.CompositionId }, true);
            await SyncUpdatedTable<OriginCountryDto, OriginCountry>("OriginCountries", dto => new object[] { dto.OriginCountryId }, true);
            // Comes after Stores, which is synced further up the list.
            await SyncStoreSetup();
            await SyncUpdatedTable<CustomsCodeDto, CustomsCode>("CustomsCodes", dto => new object[] { dto.CustomsCodeId }, false);
            // User-store links come after users and stores.
            await SyncSecuritySystemUserUsers_Store();
            await SyncUpdatedTable<AccountantKeysCategoryDto, AccountantKeysCategory>("AccountantKeysCategories", dto => new object[] { dto.AccountantKeyCategoryId }, true);
            await SyncUpdatedTable<AccountantKeyDto, AccountantKey>("AccountantKeys", dto => new object[] { dto.AccountantKeyId }, true);
            await SyncUpdatedTable<SecuritySystemPermissionsCategoryDto, SecuritySystemPermissionsCategory>("SecuritySystemPermissionsCategories", dto => new object[] { dto.CategoryId }, false);
            // Runs after SecuritySystemPermissionsCategories on the line above.
            await SyncSecuritySystemPermission();
            await SyncUpdatedTable<MoneyMovementTypeDto, MoneyMovementType>("MoneyMovementTypes", dto => new object[] { dto.MoneyMovementTypeId }, true);
            await SyncUpdatedTable<ZoneDto, Zone>("Zones", dto => new object[] { dto.ZoneId }, true);
            await SyncUpdatedTable<UnitsOfMeasureDto, UnitsOfMeasure>("UnitsOfMeasure", dto => new object[] { dto.UnitOfMeasureId }, true);
            await SyncUpdatedTable<CustomResourceDto, CustomResource>("CustomResources", dto => new object[] { dto.Id }, true);
            await SyncUpdatedTable<AttachmentTypeDto, AttachmentType>("AttachmentTypes", dto => new object[] { dto.AttachmentTypeId }, true);
            await SyncUpdatedTable<ClinicalParameterDto, ClinicalParameter>("ClinicalParameters", dto => new object[] { dto.ClinicalParameterId }, true);
            await SyncUpdatedTable<CountryVatRuleDto, CountryVatRule>("CountryVatRules", dto => new object[] { dto.CountryVatRuleId }, true);
            await SyncUpdatedTable<PurchaseOrderTypeDto, PurchaseOrderType>("PurchaseOrderTypes", dto => new object[] { dto.PurchaseOrderTypeId }, true);
            await SyncUpdatedTable<OrderTypeDto, OrderType>("OrderTypes", dto => new object[] { dto.OrderTypeId }, true);
            await SyncUpdatedTable<FidelityRedemptionTypeDto, FidelityRedemptionType>("FidelityRedemptionTypes", dto => new object[] { dto.FidelityRedemptionTypeId }, true);
            await SyncUpdatedTable<FidelityRedemptionRuleDto, FidelityRedemptionRule>("FidelityRedemptionRules", dto => new object[] { dto.FidelityRedemptionRuleId }, true);
            await SyncUpdatedTable<FidelityCardTypeDto, FidelityCardType>("FidelityCardTypes", dto => new object[] { dto.FidelityCardTypeId }, true);
            await SyncUpdatedTable<PurchaseOrderStateDto, PurchaseOrderState>("PurchaseOrderStates", dto => new object[] { dto.PurchaseOrderStateId }, true); 
            await SyncUpdatedTable<FeatureDto, Feature>("Features", dto => new object[] { dto.FeatureId }, true);
            await SyncUpdatedTable<FeatureValueDto, FeatureValue>("FeatureValues", dto => new object[] { dto.FeatureValueId }, true);
            // Runs after Causes and CauseGroups have been synced.
            await SyncInDefaultCause();
            await SyncUpdatedTable<LabelTypeDto, LabelType>("LabelTypes", dto => new object[] { dto.IdLabelType }, false);
            await SyncUpdatedTable<GoodsAppearanceDto, GoodsAppearance>("GoodsAppearances", dto => new object[] { dto.GoodAppearanceId }, true);
            await SyncUpdatedTable<ClusterCategoryDto, ClusterCategory>("ClusterCategories", dto => new object[] { dto.ClusterCategoryId }, true);
            await SyncUpdatedTable<StoreClusterDto, StoreCluster>("StoreClusters", dto => new object[] { dto.StoreClusterId }, true);
            // Store cluster details follow both ClusterCategories and StoreClusters.
            await SyncStoreClusterDetail();
            await SyncUpdatedTable<ContactClusterDto, ContactCluster>("ContactClusters", dto => new object[] { dto.ContactClusterId }, true);
            await SyncUpdatedTable<CarrierDto, Carrier>("Carriers", dto => new object[] { dto.CarrierId }, true);
            await SyncUpdatedTable<ReportDto, Report>("Reports", dto => new object[] { dto.ReportId }, true);
            await SyncUpdatedTable<ReportParameterDto, ReportParameter>("ReportParameters", dto => new object[] { dto.ReportParameterId }, true);
            await SyncUpdatedTable<ProductAttributes0Dto, ProductAttributes0>("ProductAttributes0", dto => new object[] { dto.ProductAttribute0Id }, true);
            await SyncUpdatedTable<ProductAttributes1Dto, ProductAttributes1>("ProductAttributes1", dto => new object[] { dto.ProductAttribute1Id }, true);
            await SyncUpdatedTable<ProductAttributes2Dto, ProductAttributes2>("ProductAttributes2", dto => new object[] { dto.ProductAttribute2Id }, true);
            await SyncUpdatedTable<ProductAttributes3Dto, ProductAttributes3>("ProductAttributes3", dto => new object[] { dto.ProductAttribute3Id }, true);
            await SyncUpdatedTable<ProductAttributes4Dto, ProductAttributes4>("ProductAttributes4", dto => new object[] { dto.ProductAttribute4Id }, true);
            await SyncUpdatedTable<ProductAttributes5Dto, ProductAttributes5>("ProductAttributes5", dto => new object[] { dto.ProductAttribute5Id }, true);
            await SyncUpdatedTable<ProductAttributes6Dto, ProductAttributes6>("ProductAttributes6", dto => new object[] { dto.ProductAttribute6Id }, true);
            await SyncUpdatedTable<ProductAttributes7Dto, ProductAttributes7>("ProductAttributes7", dto => new object[] { dto.ProductAttribute7Id }, true);
            await SyncUpdatedTable<ProductAttributes8Dto, ProductAttributes8>("ProductAttributes8", dto => new object[] { dto.ProductAttribute8Id }, true);
            await SyncUpdatedTable<ProductAttributes9Dto, ProductAttributes9>("ProductAttributes9", dto => new object[] { dto.ProductAttribute9Id }, true);
            await SyncLayouts();
            await SyncUpdatedTable<PrescriberDto, Prescriber>("Prescribers", dto => new object[] { dto.PrescriberId }, false);
            // A SyncInBig variant is used here in place of SyncUpdatedTable, with the same name,
            // key lambda and flag arguments.
            await SyncInBigModifyTime<ClinicalStatusDto, ClinicalStatus>("ClinicalStatus", dto => new object[] { dto.ClinicalStatusId }, false);
            // Products are synced only after the families, subfamilies, types, sizes, colors and
            // the ten ProductAttributes tables above.
            await SyncProducts();
            await SyncInProductImagesPOS();
            await SyncPriceLists();
            await SyncTileMenuCategory();
            await SyncTileMenuStyle();
            await SyncUpdatedTable<VoucherGeneratorDto, VoucherGenerator>("VoucherGenerators", dto => new object[] { dto.VoucherGeneratorId }, true);
            await SyncInPromotionsPOS();
            await SyncInTranslations();
            await SyncInBigModifyTime<ReorderPointDto, ReorderPoint>("ReorderPoints", dto => new object[] { dto.ReorderPointId }, true);
            // Contacts, addresses, work orders, goods entrances and orders are synced after
            // products and price lists.
            await SyncContactsAndFidelityCards();
            await SyncAlternativeAddresses();
            await SyncInWorkOrders();
            await SyncInEntranceGoods();
            await SyncInStoreOrders();
            await SyncInPurchaseOrders();
            await SyncInTranslations();
            await SyncInStoreOrders();            
            // This table uses the LastUpdateTime variant. ClinicalStatus, ReorderPoints and
            // StoreVisitors use the ModifyTime variant.
            await SyncInBigLastUpdateTime<ContactClusterDetailDto, ContactClusterDetail>("ContactClusterDetails", dto => new object[] { dto.ContactClusterDetailId }, true);
            await SyncInItemTemplates();
            // Product containers come after ProductContainerTypes and products.
            await SyncInProductContainers();
            await SyncInBigModifyTime<StoreVisitorDto, StoreVisitor>("StoreVisitors", dto => new object[] { dto.StoreVisitorId }, true);
            await SyncInExternalMovements(); 
            _logger.LogInformation("Sync Ended.");
        }

        /// <summary>
        /// Fetches movements changed since the newest local Movements.ModifyTime and upserts them
        /// keyed by MovementId alone.
        /// </summary>
        private async Task SyncInExternalMovements()
        {
            string url = "Movements\\ExternalMovements";
            // Max runs synchronously against the database. On an empty table, or one where every
            // ModifyTime is null, the nullable Max gives null, and the 1900-01-01 fallback below
            // then asks for all rows.
            DateTime? lastUpdateTime = _context.Movements.Max(x => x.ModifyTime);
            var lastUpdateTimeDefaultIfNull = lastUpdateTime ?? new DateTime(1900, 01, 01);
            // The "o" round-trip format keeps fractional seconds, and EscapeDataString
            // percent-encodes the colons. For the fallback date the query becomes
            // ?lastUpdateTime=1900-01-01T00%3A00%3A00.0000000, with no offset because that
            // DateTime has unspecified kind.
            url = url + "?lastUpdateTime=" + Uri.EscapeDataString(lastUpdateTimeDefaultIfNull.ToString("o"));
            var dtos = await GetBigDtos<MovementDto, Movement>(url);
            await UpsertDtos<MovementDto, Movement>("Movements", dto => new object[] { dto.MovementId }, false, dtos);
        }

        /// <summary>
        /// Same timestamp pattern as SyncInExternalMovements, but over
        /// ProductContainers.ModifyTime, with a local detail cleanup added before the upsert.
        /// </summary>
        private async Task SyncInProductContainers()
        {
            string url = "ProductContainers";
            // An empty table yields null and falls back to 1900-01-01, so the first run fetches
            // every container.
            DateTime? lastUpdateTime = _context.ProductContainers.Max(x => x.ModifyTime); 
            var lastUpdateTimeDefaultIfNull = lastUpdateTime ?? new DateTime(1900, 01, 01);
            url = url + "?lastUpdateTime=" + Uri.EscapeDataString(lastUpdateTimeDefaultIfNull.ToString("o"));
            var dtos = await GetBigDtos<ProductContainerDto, ProductContainer>(url);
            // Checks the fetched list under the ProductContainers name before anything local is
            // changed.
            CheckDtos(dtos!, "ProductContainers");
            //action in friendly way: first delete details and then upsert main Product Containers
            await DeleteProductContainerDetails(dtos.Select(x => x.ProductContainerId).ToList());
            await UpsertDtos<ProductContainerDto, ProductContainer>("ProductContainers", dto => new object[] { dto.ProductContainerId }, false, dtos);
        }

        /// <summary>
        /// Delete localy the ProductContainerDetails of the containers fetched from HQ. This is because currently there is no way to determine id deletions or modifications
        /// </summary>
        private async Task DeleteProductContainerDetails(List<Guid> productContainerIds)
        {
            // ToList loads and tracks every such row so RemoveRange can mark each one. No fetched
            // container gives an empty list and the save below writes nothing.
            var productContainerDetails = _context.ProductContainers.Where(x => productContainerIds.Contains(x.ProductContainerId)).SelectMany(x => x.ProductContainerDetails).ToList();
            // RemoveRange only marks the tracked rows as deleted; nothing reaches the database
            // until the save on the next line.
            _context.RemoveRange(productContainerDetails);
            await _context.SaveChangesAsync();  // Confirmar el cambio en la base de datos

        }
    }
}
