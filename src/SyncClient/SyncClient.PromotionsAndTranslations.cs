/*
 * Pulls store setup, promotions, product images and translations from the HQ service over HTTP and
 * mirrors them into the local database through the shared EF context, logging rather than
 * rethrowing most failures. Each sync reads from the shared HTTP client, removes local rows the HQ
 * no longer lists, then upserts the rest, partly through helper methods defined elsewhere in the
 * class. Promotion syncing runs in a fixed order: stale promotions are deleted, promotions are
 * upserted, and then their details, stores and excluded details are rebuilt. The shared change
 * tracker is cleared after failures so that half-applied entities are not saved by a later step.
 */
using AutoMapper;
using Dtos;
using Entities.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace SyncClient
{
    public partial class SyncClient
    {
        /// <summary>
        /// Mirrors the HQ store setup rows for this store and cash register. Rows are matched on a
        /// four-part key, and inserts run with identity insert enabled inside one opened
        /// connection.
        /// </summary>
        private async Task SyncStoreSetup()
        {
            try
            {
                // Runs only when IsTableUpdated reports a change for the lowercase table name;
                // otherwise the method does nothing.
                if (IsTableUpdated("StoreSetup".ToLower()))
                {
                    _logger.LogInformation("Getting StoreSetup");

                    var dtos = await client.GetFromJsonAsync<List<StoreSetupDto>>($"StoreSetup?storeId={storeId}&cashregisterId={cashRegister}");


                    CheckDtos(dtos, "StoreSetup");

                    //Process for InActive Store Setup don't came from the  HQ. 
                    if (dtos != null)
                    {
                        Console.WriteLine();
                        var parameterNames = dtos.Select(x => (object)(x.ParameterName ?? string.Empty)).ToList();
                        // Keeps the IN list non-empty so the SQL stays valid when HQ returns no
                        // rows. In that case every system-setting row whose name differs from the
                        // empty string is deleted.
                        if (parameterNames.Count == 0) parameterNames.Add(string.Empty);
                        string cQuery = "BEGIN TRANSACTION ";
                        // Builds numbered placeholders that ExecuteSqlRawAsync turns into
                        // parameters. For example, names "A" and "B" give "NOT IN ({0},{1})", with
                        // the values supplied on the next call. Only rows with IsSystemSetting=1
                        // are removed.
                        cQuery += "DELETE FROM StoreSetup WHERE ParameterName NOT IN (" + string.Join(",", parameterNames.Select((x, i) => "{" + i + "}")) + ") AND IsSystemSetting=1  ";
                        cQuery += "COMMIT TRANSACTION";
                        await _context.Database.ExecuteSqlRawAsync(cQuery, parameterNames.ToArray());
                        await _context.SaveChangesAsync();
                    }

                    foreach (var dto in dtos)
                    {
                        // Matches on StoreId, ParameterName, ParameterAttribute and CashRegister
                        // together. Because the query goes to the database, a second DTO with the
                        // same key in one payload is not matched against an entity added earlier
                        // in this loop, and it is added again.
                        var entity = await _context.Set<StoreSetup>().FirstOrDefaultAsync(x => x.StoreId == dto.StoreId && x.ParameterName == dto.ParameterName && x.ParameterAttribute == dto.ParameterAttribute && x.CashRegister == dto.CashRegister);


                        var isNew = false;

                        if (entity is null)
                        {
                            entity = new StoreSetup();
                            isNew = true;
                        }

                        // Copies the DTO onto the entity. For a tracked existing row, EF marks the
                        // changed properties as Modified, so no explicit Update call is needed.
                        _mapper.Map(dto, entity);

                        if (isNew)
                        {
                            _context.Set<StoreSetup>().Add(entity);
                        }


                    }

                    // The counts are taken before saving, because SaveChanges turns Added and
                    // Modified entries into Unchanged and the tracker is cleared afterwards.
                    int addedCount = _context.ChangeTracker.Entries<StoreSetup>().Count(e => e.State == EntityState.Added);
                    int updatedCount = _context.ChangeTracker.Entries<StoreSetup>().Count(e => e.State == EntityState.Modified);


                    // Opening the connection explicitly keeps the SET IDENTITY_INSERT session
                    // setting and SaveChanges on the same connection. Without this, EF could run
                    // them on separate openings, and the setting would not apply to the inserts.
                    await _context.Database.OpenConnectionAsync();

                    try
                    {
                        // Lets the inserted rows carry explicit values for the table's identity
                        // column.
                        await _context.Database.ExecuteSqlRawAsync($"SET IDENTITY_INSERT dbo.StoreSetup ON");

                        await _context.SaveChangesAsync();
                    }
                    finally
                    {
                        // Runs in finally so the setting is switched off even when saving throws;
                        // SQL Server allows it on only one table per session.
                        await _context.Database.ExecuteSqlRawAsync($"SET IDENTITY_INSERT dbo.StoreSetup OFF");

                        await _context.Database.CloseConnectionAsync();
                        // Detaches every tracked entity so later sync steps start with an empty
                        // change tracker.
                        _context.ChangeTracker.Clear();
                    }
                    _logger.LogInformation("Saved changes for StoreSetup: {AddedCount} added, {UpdatedCount} updated", addedCount, updatedCount);

                }
            
        }
        catch (Exception ex)
            {
                // Drops whatever this step left tracked so a later SaveChanges elsewhere does not
                // persist it.
                _context.ChangeTracker.Clear();

                _logger.LogError($"Error with exception: {ex}");
            }
        }

        /// <summary>
        /// Order matters here. Stale promotions and their children are deleted first, then
        /// promotions are upserted, then each local promotion's details and stores are rebuilt, and
        /// finally the excluded details.
        /// </summary>
        public async Task SyncInPromotionsPOS()
        {
            try
            {


                _logger.LogInformation("Getting Promotions ids");

                var promotionIds = await client.GetFromJsonAsync<List<int>>("Promotions\\Ids");

                _logger.LogInformation("Deleting Promotions not present in HQ");

                // A null id list skips deletion; an empty one is skipped inside the delete method,
                // so neither case wipes local promotions.
                if (promotionIds != null)
                {
                    DeletePromotionsNotPresentInHQ(promotionIds);
                }
                await SyncInBigLastUpdateTime<PromotionDto, Promotion>("Promotions", dto => new object[] { dto.PromotionId }, false);

                // Loaded after the upsert so that newly inserted promotions also get their details
                // synced below.
                List<Promotion> promotionsList = _context.Promotions.ToList();

                var promotionsIds = promotionsList.Select(p => p.PromotionId).ToList();

                _logger.LogInformation("Getting Promotions Details");

                await SyncInPromotionDetails(promotionsList);

                await SyncInPromotionStores();

                await SyncPromotionDetailsExcluded(promotionsIds);

            }
            catch (Exception ex)
            {
                _context.ChangeTracker.Clear();
                _logger.LogError($"Error in SyncPromotions: {ex}", ex);
            }

        }

        /// <summary>
        /// For each promotion, this removes its local stores and details, saves, then fetches that
        /// promotion's details for this store and register and upserts them. Details dropped at HQ
        /// therefore disappear locally. Each promotion costs one save and one HTTP request, so 10
        /// promotions make 10 requests.
        /// </summary>
        private async Task SyncInPromotionDetails(List<Promotion> promotionsList)
        {
            foreach (var promotion in promotionsList)
            {
                // Loading the collections puts the existing child rows in the tracker so
                // RemoveRange can mark them Deleted.
                _context.Entry(promotion).Collection(p => p.PromotionStores).Load();
                _context.RemoveRange(promotion.PromotionStores);

                _context.Entry(promotion).Collection(p => p.PromotionDetails).Load();
                _context.RemoveRange(promotion.PromotionDetails);

                await _context.SaveChangesAsync();

                var promotionDetailsDto = await client.GetFromJsonAsync<List<PromotionDetailDto>>($"PromotionDetails\\{promotion.PromotionId}\\" +
                    $"?storeId={storeId}&cashregisterId={cashRegister}");

                await UpsertDtos<PromotionDetailDto, PromotionDetail>("PromotionDetails", dto => new object[] { dto.PromotionDetailId }, true, promotionDetailsDto);

            }
        }

        /// <summary>
        /// Replaces the excluded-detail rows of the given promotions. It deletes all of them,
        /// fetches the full HQ list and upserts only rows whose PromotionId is in the list. For
        /// example, with local ids [3,7] and HQ rows for promotions 3 and 5, the row for 5 is
        /// dropped.
        /// </summary>
        public async Task SyncPromotionDetailsExcluded(List<int> promotionsIds)
        {
            try
            {

                _logger.LogInformation("Deleting Promotions details excluded already present in HQ");

                // An empty id list would make "IN()" invalid SQL, so deletion is skipped; the
                // filter below then leaves nothing to upsert.
                if (promotionsIds.Count != 0)
                {
                    // The integer ids are joined directly into the text, so ids [3,7] give
                    // "IN(3,7)".
                    string query = "DELETE FROM dbo.PromotionDetailsExcluded WHERE PromotionId IN("+string.Join(",", promotionsIds)+")";
                    _context.Database.ExecuteSqlRaw(query, "Inactive");
                }

                _logger.LogInformation("Getting Promotions details excluded");

                var promotionDetailsExcDto = await client.GetFromJsonAsync<List<PromotionDetailsExcludedDto>>("PromotionDetailsExcluded");

                // A null or empty HQ response leaves the table with the rows for these promotions
                // already deleted above.
                if(promotionDetailsExcDto != null && promotionDetailsExcDto.Count > 0)
                {
                    await UpsertDtos<PromotionDetailsExcludedDto, PromotionDetailsExcluded>("PromotionDetailsExcluded", 
                        dto => new object[] { dto.PromotionDetailExcludedId }, true, 
                        promotionDetailsExcDto.Where(dE=> promotionsIds.Contains(dE.PromotionId)).ToList());  
                }

            }
            catch (Exception ex)
            {
                _logger.LogError($"Error with exception: {ex}");
            }
        }

        /// <summary>
        /// Removes local promotions missing from the HQ id list, together with their details and
        /// store links, in one transaction. An empty list deletes nothing.
        /// </summary>
        public void DeletePromotionsNotPresentInHQ(List<int> promotionIds)
        {
            try
            {
                if (promotionIds.Count != 0)
                {
                    string query = "BEGIN TRANSACTION ";

                    // Child rows are deleted before the promotions they reference, so the final
                    // promotion delete finds no dependent details or store links left.
                    query += $"DELETE FROM PromotionDetails WHERE PromotionId NOT IN ({string.Join(",", promotionIds)}) ";
                    query += $"DELETE FROM PromotionStores WHERE PromotionId NOT IN ({string.Join(",", promotionIds)}) ";
                    query += $"DELETE FROM Promotions WHERE PromotionId NOT IN ({string.Join(",", promotionIds)}) ";
                    query += $"COMMIT TRANSACTION";

                    _context.Database.ExecuteSqlRaw(query, "Inactive");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error with exception: {ex}");
            }
        }

        /// <summary>
        /// Syncs images, copies icons onto products, then deletes images the HQ no longer lists.
        /// Because icons are copied before stale images are deleted, images removed at HQ can still
        /// supply an icon in this pass.
        /// </summary>
        public async Task SyncInProductImagesPOS()
        {
            try
            {
                await SyncInBigModifyTime<ProductImageDto, ProductImage>("ProductImages", dto => new object[] { dto.ProductImageId }, true);

                SetProductsImageIcons();

                await DeleteProductImagesNotFoundInHQ();
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error with exception: {ex}");
            }
        }

        /// <summary>
        /// Exceptions here are not caught locally; when called from SyncInProductImagesPOS they end
        /// in its catch block. A null or empty id list deletes nothing.
        /// </summary>
        public async Task DeleteProductImagesNotFoundInHQ()
        {
            var productImagesIds = await client.GetFromJsonAsync<List<int>>("ProductImages\\Ids");

            if (productImagesIds != null && productImagesIds.Count != 0)
            {
                string query = "DELETE FROM ProductImages where ProductImageId NOT IN(" + string.Join(",", productImagesIds) + ")";
                _context.Database.ExecuteSqlRaw(query, "Inactive");
            }
        }

        public void SetProductsImageIcons()
        {
            try
            {

                // An inner join, so products without any local image keep their current icon. When
                // a product has several images, the last pair in the list sets the icon.
                var productsImages = _context.Products.Join(_context.ProductImages,
                product => product.ProductId,
                productImage => productImage.ProductId,
                (product, productImage) => new { product, productImage }).ToList();

                foreach (var item in productsImages) item.product.ImageIcon = item.productImage.ProductImageIcon;

                // A single save covers every product changed by the loop.
                _context.SaveChanges();

            }
            catch (Exception ex)
            {
                _logger.LogError($"Error with exception: {ex}");
            }
        }

        /// <summary>
        /// After syncing the translation table, this applies every stored translation to the named
        /// entity it points at. A key that fails to convert throws, and the catch below stops the
        /// remaining translations from being applied.
        /// </summary>
        public async Task SyncInTranslations()
        {
            try
            {
                await SyncIn<TranslationDto, Translation>("Translations", dto => new object[] { dto.TranslationId }, true);

                var translationsIn = _context.Translations.ToList();

                foreach (var translation in translationsIn) UpdateObjectName(translation);
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error with exception: {ex}");
            }
        }

        /// <summary>
        /// Picks the entity type from Category and the key type from the case. Most keys go through
        /// Convert.ToInt32, FidelityCardTypes parse a Guid, and Products use the key string as is.
        /// Find checks the change tracker before querying the database.
        /// </summary>
        public void UpdateObjectName(Translation translation)
        {
            switch (translation.Category)
            {
                case "CauseGroups":
                    var causeGroup = _context.Find<CauseGroup>(Convert.ToInt32(translation.Key));
                    if (causeGroup != null)
                        causeGroup.Name = translation.Name;
                    break;
                case "Causes":
                    var cause = _context.Find<Cause>(Convert.ToInt32(translation.Key));
                    if (cause != null)
                        cause.Name = translation.Name;
                    break;
                case "ClusterCategories":
                    var clusterCategory = _context.Find<ClusterCategory>(Convert.ToInt32(translation.Key));
                    if (clusterCategory != null)
                        clusterCategory.Name = translation.Name;
                    break;
                case "DiscountCauses":
                    var discountCause = _context.Find<DiscountCause>(Convert.ToInt32(translation.Key));
                    if (discountCause != null)
                        discountCause.Name = translation.Name;
                    break;
                case "Features":
                    var feature = _context.Find<Feature>(Convert.ToInt32(translation.Key));
                    if (feature != null)
                        feature.Name = translation.Name;
                    break;
                // Feature values store their text in Value rather than Name.
                case "FeatureValues":
                    var featureValue = _context.Find<FeatureValue>(Convert.ToInt32(translation.Key));
                    if (featureValue != null)
                        featureValue.Value = translation.Name;
                    break;
                case "FidelityCardTypes":
                    var fidelityCardType = _context.Find<FidelityCardType>(new Guid(translation.Key));
                    if (fidelityCardType != null)
                        fidelityCardType.Name = translation.Name;
                    break;
                case "FidelityRedemptionTypes":
                    var fidelityRedemptionType = _context.Find<FidelityRedemptionType>(Convert.ToInt32(translation.Key));
                    if (fidelityRedemptionType != null)
                        fidelityRedemptionType.Name = translation.Name;
                    break;
                case "GoodsAppearances":
                    var goodsAppearance = _context.Find<GoodsAppearance>(Convert.ToInt32(translation.Key));
                    if (goodsAppearance != null)
                        goodsAppearance.Name = translation.Name;
                    break;
                case "ItemTemplates":
                    var itemTemplate = _context.Find<ItemTemplate>(Convert.ToInt32(translation.Key));
                    if (itemTemplate != null)
                        itemTemplate.Name = translation.Name;
                    break;
                case "Materials":
                    var material = _context.Find<Material>(Convert.ToInt32(translation.Key));
                    if (material != null)
                        material.Name = translation.Name;
                    break;
                case "PaymentTypes":
                    var paymentType = _context.Find<PaymentType>(Convert.ToInt32(translation.Key));
                    if (paymentType != null)
                        paymentType.Name = translation.Name;
                    break;
                case "PosPaymentTypes":
                    var posPaymentType = _context.Find<PosPaymentType>(Convert.ToInt32(translation.Key));
                    if (posPaymentType != null)
                        posPaymentType.Name = translation.Name;
                    break;
                case "ProductAttributes0":
                    var productAttributes0 = _context.Find<ProductAttributes0>(Convert.ToInt32(translation.Key));
                    if (productAttributes0 != null)
                        productAttributes0.Name = translation.Name;
                    break;
                case "ProductAttributes1":
                    var productAttributes1 = _context.Find<ProductAttributes1>(Convert.ToInt32(translation.Key));
                    if (productAttributes1 != null)
                        productAttributes1.Name = translation.Name;
                    break;
                case "ProductAttributes2":
                    var productAttributes2 = _context.Find<ProductAttributes2>(Convert.ToInt32(translation.Key));
                    if (productAttributes2 != null)
                        productAttributes2.Name = translation.Name;
                    break;
                case "ProductAttributes3":
                    var productAttributes3 = _context.Find<ProductAttributes3>(Convert.ToInt32(translation.Key));
                    if (productAttributes3 != null)
                        productAttributes3.Name = translation.Name;
                    break;
                case "ProductAttributes4":
                    var productAttributes4 = _context.Find<ProductAttributes4>(Convert.ToInt32(translation.Key));
                    if (productAttributes4 != null)
                        productAttributes4.Name = translation.Name;
                    break;
                case "ProductAttributes5":
                    var productAttributes5 = _context.Find<ProductAttributes5>(Convert.ToInt32(translation.Key));
                    if (productAttributes5 != null)
                        productAttributes5.Name = translation.Name;
                    break;
                case "ProductAttributes6":
                    var productAttributes6 = _context.Find<ProductAttributes6>(Convert.ToInt32(translation.Key));
                    if (productAttributes6 != null)
                        productAttributes6.Name = translation.Name;
                    break;
                case "ProductAttributes7":
                    var productAttributes7 = _context.Find<ProductAttributes7>(Convert.ToInt32(translation.Key));
                    if (productAttributes7 != null)
                        productAttributes7.Name = translation.Name;
                    break;
                case "ProductAttributes8":
                    var productAttributes8 = _context.Find<ProductAttributes8>(Convert.ToInt32(translation.Key));
                    if (productAttributes8 != null)
                        productAttributes8.Name = translation.Name;
                    break;
                case "ProductAttributes9":
                    var productAttributes9 = _context.Find<ProductAttributes9>(Convert.ToInt32(translation.Key));
                    if (productAttributes9 != null)
                        productAttributes9.Name = translation.Name;
                    break;
                case "ProductContainerTypes":
                    var productContainerTypes = _context.Find<ProductContainerType>(Convert.ToInt32(translation.Key));
                    if (productContainerTypes != null)
                        productContainerTypes.Name = translation.Name;
                    break;
                case "ProductFamilies":
                    var productFamily = _context.Find<ProductFamily>(Convert.ToInt32(translation.Key));
                    if (productFamily != null)
                        productFamily.Name = translation.Name;
                    break;
                case "ProductSubfamilies":
                    var productSubfamily = _context.Find<ProductSubfamily>(Convert.ToInt32(translation.Key));
                    if (productSubfamily != null)
                        productSubfamily.Name = translation.Name;
                    break;
                case "Products":
                    var product = _context.Find<Product>(translation.Key);
                    if (product != null)
                        product.Name = translation.Name;
                    break;
                case "PromotionTypes":
                    var promotionType = _context.Find<PromotionType>(Convert.ToInt32(translation.Key));
                    if (promotionType != null)
                        promotionType.Name = translation.Name;
                    break;
                case "ReturnProductReasons":
                    var returnProductReason = _context.Find<ReturnProductReason>(Convert.ToInt32(translation.Key));
                    if (returnProductReason != null)
                        returnProductReason.Name = translation.Name;
                    break;
                case "Seasons":
                    var season = _context.Find<Season>(Convert.ToInt32(translation.Key));
                    if (season != null)
                        season.Name = translation.Name;
                    break;
                case "VoucherGenerators":
                    var voucherGenerator = _context.Find<VoucherGenerator>(Convert.ToInt32(translation.Key));
                    if (voucherGenerator != null)
                        voucherGenerator.Name = translation.Name;
                    break;
                // Unknown categories change nothing, though SaveChanges below still runs.
                default: break;
            }

            // Saving per call means one database round trip per translation when called from the
            // loop in SyncInTranslations.
            _context.SaveChanges();
        }
    }
}
