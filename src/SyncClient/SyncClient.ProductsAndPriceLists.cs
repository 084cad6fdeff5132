/*
 * Pulls product, style and price list data from a remote HTTP service into the local EF Core
 * database, fetching only rows changed since a watermark taken from local data. SyncProducts
 * builds a filtered query URL for each table, fetches pages through GetBigDtos, checks them with
 * CheckDtos and writes them with UpsertDtos. SyncPriceLists runs store price lists first, then B2B
 * and B2C lists, then B2B details filtered against the B2B lists already stored locally, so that
 * order matters. This part of the class shares _context, client, _logger, storeId, cashRegister
 * and top with the rest of the class.
 */
using System.Net.Http.Json;
using Dtos;
using Entities.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Models;

namespace SyncClient
{
    public partial class SyncClient
    {
        public async Task SyncProducts()
        {
            // Declared outside the try so the catch can log which table was being fetched when the
            // failure happened.
            string tableName = "";
            try
            {
                // The watermark is the newest ModifyTime among local products; with no products or
                // only null times, Max yields null and the 1900 default requests everything.
                var lastUpdateTime = _context.Products
                     .Max(x => x.ModifyTime) ?? new DateTime(1900, 1, 1);
                string lastUpdateTimeUri = Uri.EscapeDataString(lastUpdateTime.ToString("o")); // Format the DateTime in a suitable way and encode it for URI
                int? distributionStoreClusterId = GetDistributionStoreClusterId(storeId);

                // First throws when no Store row matches storeId, which sends control to the catch
                // and skips every table below; a companyId of 0 leaves the company filter off.
                int companyId = _context.Set<Store>().Where(s => s.StoreId == storeId).Select(s => s.CompanyId).First();

                tableName = "Products";

                var url = $"{tableName}?lastUpdateTime={lastUpdateTimeUri}";
                if (distributionStoreClusterId != null)
                {
                    url += $"&distributionStoreClusterId={distributionStoreClusterId}";
                }
                if (companyId != 0)
                {
                    url += $"&companyId={companyId}";
                }
                _logger.LogInformation("Getting " + tableName);
                var dtos = await GetBigDtos<ProductDto, Product>(url);
                CheckDtos(dtos, tableName);
                // The key selector returns the key values UpsertDtos uses to match rows; products
                // are keyed by ProductId.
                await UpsertDtos<ProductDto, Product>(tableName, dto => [dto.ProductId],  false, dtos);

                // ProductFeatures and ProductSuppliers reuse the products watermark rather than
                // computing their own.
                tableName = "ProductFeatures";
                url = $"{tableName}?lastUpdateTime={lastUpdateTimeUri}";
                if (distributionStoreClusterId != null)
                {
                    url += $"&distributionStoreClusterId={distributionStoreClusterId}";
                }
                if (companyId != 0)
                {
                    url += $"&companyId={companyId}";
                }
                _logger.LogInformation("Getting " + tableName);
                var productFeatureDtos = await GetBigDtos<ProductFeatureDto, ProductFeature>(url);
                CheckDtos(productFeatureDtos, tableName);
                await UpsertDtos<ProductFeatureDto, ProductFeature>(tableName, dto => [dto.ProductFeatureId], true, productFeatureDtos);

                tableName = "ProductSuppliers";
                url = $"{tableName}?lastUpdateTime={lastUpdateTimeUri}";
                if (distributionStoreClusterId != null)
                {
                    url += $"&distributionStoreClusterId={distributionStoreClusterId}";
                }
                if (companyId != 0)
                {
                    url += $"&companyId={companyId}";
                }
                _logger.LogInformation("Getting " + tableName);
                var productSupplierDtos = await GetBigDtos<ProductSupplierDto, ProductSupplier>(url);
                CheckDtos(productSupplierDtos, tableName);
                await UpsertDtos<ProductSupplierDto, ProductSupplier>(tableName, dto => [dto.ProductSupplierId], true, productSupplierDtos);

                tableName = "Styles";
                // Styles recompute the watermark from the local Styles table, so they are fetched
                // independently of product changes.
                lastUpdateTime = _context.Styles
                   .Max(x => x.ModifyTime) ?? new DateTime(1900, 1, 1);
                lastUpdateTimeUri = Uri.EscapeDataString(lastUpdateTime.ToString("o")); // Format the DateTime in a suitable way and encode it for URI

                url = $"{tableName}?lastUpdateTime={lastUpdateTimeUri}";
                if (distributionStoreClusterId != null)
                {
                    url += $"&distributionStoreClusterId={distributionStoreClusterId}";
                }
                if (companyId != 0)
                {
                    url += $"&companyId={companyId}";
                }
                _logger.LogInformation("Getting " + tableName);
                var styleDtos = await GetBigDtos<StyleDto, Style>(url);
                CheckDtos(styleDtos, tableName);
                await UpsertDtos<StyleDto, Style>(tableName, dto => [dto.StyleId], true, styleDtos);


                tableName = "StyleBarcodes";
                lastUpdateTime = _context.StyleBarcodes
                   .Max(x => x.ModifyTime) ?? new DateTime(1900, 1, 1);
                lastUpdateTimeUri = Uri.EscapeDataString(lastUpdateTime.ToString("o")); // Format the DateTime in a suitable way and encode it for URI

                url = $"{tableName}?lastUpdateTime={lastUpdateTimeUri}";
                // StyleBarcodes is the only table here that also passes storeId in its own filter.
                if (storeId != null)
                {
                    url += $"&storeId={storeId}";
                }
                if (distributionStoreClusterId != null)
                {
                    url += $"&distributionStoreClusterId={distributionStoreClusterId}";
                }
                if (companyId != 0)
                {
                    url += $"&companyId={companyId}";
                }

                _logger.LogInformation("Getting " + tableName);
                var styleBarcodeDtos = await GetBigDtos<StyleBarcodeDto, StyleBarcode>(url);
                CheckDtos(styleBarcodeDtos, tableName);
                // Barcodes are matched on the barcode value itself rather than a numeric id.
                await UpsertDtos<StyleBarcodeDto, StyleBarcode>(tableName, dto => [dto.Barcode], false, styleBarcodeDtos);


            }
            catch (Exception e)
            {
                // A failure stops the remaining tables, but tables already upserted keep their new
                // rows.
                _logger.LogError(e, "Error downloading " + tableName, e);
            }
        }

        public async Task SyncPriceLists()
        {
            try
            {
                await SyncInPriceLists();
                await SyncIn<B2bpriceListDto, B2bpriceList>("B2BPriceLists", dto => [dto.B2bpriceListId], true);
                await SyncIn<B2cpriceListDto, B2cpriceList>("B2CPriceLists", dto => [dto.B2cpriceListId], true);

                // Sync B2b pricelists automatically to dbo.B2bPriceListDetails

                await SyncInB2BPriceListDetails();

                _logger.LogInformation("Finished executing procedure PosSyncInPriceLists");
            }
            catch (Exception e)
            {
                // Clearing the change tracker discards entities left pending by the failed step,
                // so later saves on the shared context do not pick them up.
                _context.ChangeTracker.Clear();

                _logger.LogError($"Error with exception: {e}");
            }
        }

        private async Task SyncInB2BPriceListDetails()
        {
            // All B2B price list details come in one request, without the paging GetBigDtos does.
            var dtos = await client.GetFromJsonAsync<List<B2bpriceListDetailDto>>("B2BPriceListDetails");
            var currentB2bPriceListsIds = _context.B2bpriceLists.Select(x => x.B2bpriceListId);
            // Details are kept only if their B2B price list exists locally; for example, a detail
            // for list 7 is dropped when there is no local list 7.
            var b2BPriceListDetailDtos = dtos.Where(x => currentB2bPriceListsIds.Contains(x.B2bpriceListId)).ToList();
            await UpsertDtos<B2bpriceListDetailDto, B2bpriceListDetail>("B2BPriceListDetails", dto => [dto.B2bpriceListDetailId], true, b2BPriceListDetailDtos);
        }

        /// <summary>
        /// Has its own try/catch, so a failure here is logged and SyncPriceLists still goes on to
        /// the B2B and B2C lists.
        /// </summary>
        private async Task SyncInPriceLists()
        {
            try
            {
                var (distributionStoreClusterId, companyId, priceListDtos) = await GetPriceListsDtos();

                // Products allowed for this store: those in its distribution cluster or in none,
                // and created by its company or by no company.
                var productIds = _context.Products.Where(p =>
                    (p.DistributionStoreClusterId == distributionStoreClusterId || p.DistributionStoreClusterId == null) &&
                    (p.CreateCompanyId == null || p.CreateCompanyId == companyId)).Select(x => x.ProductId);

                foreach (var priceList in priceListDtos)
                {
                    // Price list details use the products watermark, not one taken from price list
                    // data.
                    var lastUpdateTime = _context.Products
                        .Max(x => x.ModifyTime) ?? new DateTime(1900, 1, 1);
                    var lastUpdateTimeUri = Uri.EscapeDataString(lastUpdateTime.ToString("o")); // Format the DateTime in a suitable way and encode it for URI

                    string url = $"PriceListDetails/{priceList.PriceListId}?lastUpdateTime={lastUpdateTimeUri}";
                    _logger.LogInformation("Getting PriceListDetails");
                    var dtoDetail = await GetBigDtos<PriceListsDetailDto, PriceListsDetail>(url);

                    if (dtoDetail.Count() > 0)
                    {
                        // Throws only when none of the fetched details refer to an allowed
                        // product; one known product is enough to pass. The throw skips all
                        // remaining price lists because the catch is outside the loop.
                        var checkUnknownProducts = !dtoDetail.Any(x => productIds.Contains(x.ProductId));

                        if (checkUnknownProducts)
                            throw new Exception("Unknown product found, exiting");
                    }

                    // Each price list is upserted on its own, just before its details, so the
                    // parent row is written before the detail rows that belong to it.
                    List<PriceListDto> priceListList = new List<PriceListDto> { priceList };

                    await UpsertDtos<PriceListDto, PriceList>("PriceLists", dto => [dto.PriceListId], true, priceListList);
                    await UpsertDtos<PriceListsDetailDto, PriceListsDetail>("PriceListsDetails", dto => [dto.PriceListDetailId], true, dtoDetail);
                }
            }
            catch (Exception e)
            {
                _logger.LogError($"Error with exception: {e}");
            }
        }

        private async Task<(int? distributionStoreClusterId, int companyId, List<PriceListDto> priceListList)> GetPriceListsDtos()
        {
            int? distributionStoreClusterId = GetDistributionStoreClusterId(storeId);
            // Same store lookup as in SyncProducts; First throws when the store row is missing.
            int companyId = _context.Set<Store>().Where(s => s.StoreId == storeId).Select(s => s.CompanyId).First();


            _logger.LogInformation("Getting PriceLists");
            // The price list headers come in one request filtered by store.
            var priceListList = await client.GetFromJsonAsync<List<PriceListDto>>($"PriceLists?storeId={storeId}");
            return (distributionStoreClusterId, companyId, priceListList);
        }

        /// <summary>
        /// Pages through an endpoint with top and skip until a page comes back shorter than top.
        /// With top 1000 and 2500 rows: skip 0 and skip 1000 return 1000 each, and skip 2000
        /// returns 500, which ends the loop. The URL must already have a query string, since the
        /// parameters are added with an ampersand.
        /// </summary>
        public async Task<List<TDto>> GetBigDtos<TDto, TEntity>(string url) where TEntity : class
        {
            List<TDto> dtos = new List<TDto>();
            int skipCount = 0;

            url += $"&top={top}&skip={skipCount}&storeId={storeId}";
            if (cashRegister != null)
            {
                url += $"&cashRegister={cashRegister}";
            }

            while (true)
            {
                try
                {
                    var dtoList = await client.GetFromJsonAsync<List<TDto>>(url);
                    dtos.AddRange(dtoList);

                    // When the row count is an exact multiple of top, one more request returns an
                    // empty page and ends the loop.
                    if (dtoList.Count < top)
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // A 404 is taken as no more data, and the rows gathered so far are returned.
                    if (ex is HttpRequestException && ex.Message.Contains("404 (Not Found)"))
                    {
                        break;
                    }

                    _logger.LogError($"Failed to get DTOs for object {typeof(TEntity)}", ex);
                    throw;
                }

                // Rewrites the skip value in place for the next page, so skip has to stay in step
                // with skipCount.
                url = url.Replace($"skip={skipCount}", $"skip={skipCount + top}");
                skipCount += top;
            }

            return dtos;
        }
    }
}
