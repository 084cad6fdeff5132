/*
 * End-to-end tests of the SyncInPos command. Each test seeds HQ's JSON files and sometimes the
 * local database, runs the program once or twice, then checks the log and the store tables. They
 * cover nested rows arriving with their parents, runs limited by modify times and TableUpdates,
 * paging, translations, removal of promotions HQ no longer lists, and one failing table not
 * stopping the rest. Every test first calls InitStore so that store 2's database exists.
 */
namespace SyncClient.Tests;

public class SyncInTests
{
    /// <summary>
    /// Builds a Guid from a number's decimal digits, so G(13) is
    /// 00000000-0000-0000-0000-000000000013, which matches the literal text used in raw SQL.
    /// </summary>
    private static Guid G(int n) => new($"00000000-0000-0000-0000-{n:D12}");

    /// <summary>
    /// The rows carry CreateCompanyId rather than CompanyId, so a companyId filter on HQ keeps
    /// them; the ids run P00000, P00001 and so on.
    /// </summary>
    private static object[] Products(int count, string time) =>
        Enumerable.Range(0, count).Select(i => (object)new { ProductId = $"P{i:D5}", ModifyTime = time, CreateCompanyId = 1, Name = $"Product {i}" }).ToArray();

    [Fact]
    public void SyncInPosBringsHqTablesIntoTheStore()
    {
        using var harness = new Harness();
        harness.InitStore();
        harness.Exec("INSERT INTO DeliveryDocuments (DeliveryDocumentId) VALUES ('00000000-0000-0000-0000-000000000008')");
        harness.Exec("INSERT INTO ProductContainers (ProductContainerId, ModifyTime) VALUES ('00000000-0000-0000-0000-000000000012', '2026-01-01 00:00:00'); INSERT INTO ProductContainerDetails VALUES (1, '00000000-0000-0000-0000-000000000012')");
        harness.Hq("Stores", new[] { new { StoreId = 2, CompanyId = 1 } });
        harness.Hq("Causes", new[] { new { CauseId = 1, Name = "Damaged" } });
        // The extra row carries CompanyId 7 while store 2 belongs to company 1, and the test
        // expects only the three P rows to arrive.
        harness.Hq("Products", Products(3, "2026-12-01T10:00:00").Append(new { ProductId = "OTHER", ModifyTime = "2026-12-01T10:00:00", CompanyId = 7 }));
        harness.Hq("ProductContainers", new[] { new { ProductContainerId = G(13), ModifyTime = "2026-12-01T10:00:00" } });
        // System.Text.Json sends the three icon bytes as base64, and the test then expects a
        // three-byte ImageIcon on product P00001.
        harness.Hq("ProductImages", new[] { new { ProductImageId = 1, ModifyTime = "2026-12-01T10:00:00", ProductId = "P00001", ProductImageIcon = new byte[] { 1, 2, 3 } } });
        harness.Hq("Contacts", new[] { new { ContactId = G(1), ModifyTime = "2026-12-01T10:00:00", TransferTime = "2026-12-01T10:00:00", FidelityCardId = G(2), FidelityCard = new { FidelityCardId = G(2) } } });
        harness.Hq("Orders", new[] { new { OrderId = G(3), ModifyTime = "2026-12-01T10:00:00", OrderDetails = new[] { new { OrderDetailId = G(4), OrderId = G(3) } }, OrderActions = new[] { new { OrderActionId = G(5), OrderId = G(3) } } } });
        harness.Hq("DeliveryDocuments", new object[]
        {
            new { DeliveryDocumentId = G(6), LastUpdateTime = DateTime.Now, DeliveryDocumentDetails = new[] { new { DeliveryDocumentDetailId = G(7), DeliveryDocumentSns = new[] { new { DeliveryDocumentSnId = 1 } } } } },
            new { DeliveryDocumentId = G(8), LastUpdateTime = DateTime.Now, DeleteTime = DateTime.Now },
        });
        harness.Hq("ItemTemplates", new[] { new { ItemTemplateId = 1, ModifyTime = "2026-12-01T10:00:00", ItemTemplateDetails = new[] { new { ItemTemplateDetailId = 1, ItemTemplateId = 1 } } } });
        harness.Hq("PurchaseOrders", new[] { new { PurchaseOrderGuid = G(9), BuyerPlanId = 1, BuyerPlan = new { BuyerPlanId = 1 }, PurchaseOrderProducts = new[] { new { PurchaseOrderProductGuid = G(10), PurchaseOrderGuid = G(9), PurchaseOrderStyles = new[] { new { PurchaseOrderStyleGuid = G(11), PurchaseOrderProductGuid = G(10) } } } } } });

        var log = harness.Run("SyncInPos");

        Assert.Contains("Sync Ended.", log);
        Assert.DoesNotContain("ERROR", log);
        Assert.Equal("Damaged", harness.Scalar("SELECT Name FROM Causes WHERE CauseId = 1"));
        Assert.Equal(3, harness.Count("Products"));
        Assert.Equal(3, harness.Count("SELECT length(ImageIcon) FROM Products WHERE ProductId = 'P00001'"));
        // The expected value is in upper case because EF Core's SQLite provider stores Guids as
        // upper-case text.
        Assert.Equal(G(2).ToString().ToUpper(), harness.Scalar("SELECT FidelityCardId FROM Contacts"));
        Assert.Equal(1, harness.Count("FidelityCards"));
        Assert.Equal(1, harness.Count("OrderDetails WHERE OrderId IS NOT NULL"));
        Assert.Equal(1, harness.Count("OrderActions"));
        Assert.Equal(1, harness.Count("DeliveryDocuments WHERE DeleteTime IS NULL"));
        // Document G(8) already exists locally, and HQ sends it with a DeleteTime, so it must
        // remain but be marked deleted, while G(6) arrives without one.
        Assert.Equal(1, harness.Count("DeliveryDocuments WHERE DeliveryDocumentId = '00000000-0000-0000-0000-000000000008' AND DeleteTime IS NOT NULL"));
        Assert.Equal(1, harness.Count("DeliveryDocumentSns"));
        Assert.Equal(1, harness.Count("ItemTemplateDetails"));
        Assert.Equal(1, harness.Count("PurchaseOrderStyles"));
        Assert.Equal(1, harness.Count("ProductContainerDetails"));

        // A day-later ModifyTime on four products gives P00000 to P00002 as updates and P00003 as
        // the one addition, matching the "1 added, 3 updated" log line.
        harness.Hq("Products", Products(4, "2026-12-02T10:00:00"));
        log = harness.Run("SyncInPos");

        Assert.Contains("Saved changes for Products: 1 added, 3 updated", log);
        Assert.DoesNotContain("ERROR", log);
        Assert.Equal(1, harness.Count("DeliveryDocumentDetails"));
        Assert.Equal(4, harness.Count("Products"));
    }

    [Fact]
    public void OnlyTablesThatTableUpdatesShowsNewerAreFetchedAndThenMarked()
    {
        using var harness = new Harness();
        harness.InitStore();
        // A far-future time for banks makes HQ's Banks file look older, so that table is skipped.
        // The test also expects table names stored in lower case.
        harness.Exec("INSERT INTO TableUpdates VALUES ('banks', '2999-01-01 00:00:00')");
        harness.Hq("Banks", new[] { new { BankId = 1 } });
        harness.Hq("Vats", new[] { new { VatId = 1 }, new { VatId = 2 } });

        var log = harness.Run("SyncInPos");

        Assert.DoesNotContain("Getting Banks", log);
        Assert.Equal(0, harness.Count("Banks"));
        Assert.Equal(2, harness.Count("Vats"));
        Assert.Equal(1, harness.Count("TableUpdates WHERE TableName = 'vats' AND LastUpdateTime IS NOT NULL"));

        // The first run recorded vats and HQ's file was not rewritten, so the second run must not
        // fetch Vats again.
        log = harness.Run("SyncInPos");

        Assert.DoesNotContain("Getting Vats", log);
    }

    [Fact]
    public void ProductsArePagedPastAThousandRows()
    {
        using var harness = new Harness();
        harness.InitStore();
        harness.Hq("Stores", new[] { new { StoreId = 2, CompanyId = 1 } });
        // One row more than a thousand, so the run must go past the first thousand rows, which the
        // HQ program serves through its skip and top parameters.
        harness.Hq("Products", Products(1001, "2026-12-01T10:00:00"));

        var log = harness.Run("SyncInPos");

        Assert.Contains("Saved changes for Products: 1001 added, 0 updated", log);
        Assert.Equal(1001, harness.Count("Products"));
    }

    [Fact]
    public void ATranslationRenamesTheRowItPointsTo()
    {
        using var harness = new Harness();
        harness.InitStore();
        harness.Hq("Stores", new[] { new { StoreId = 2, CompanyId = 1 } });
        harness.Hq("Causes", new[] { new { CauseId = 1, Name = "Damaged" } });
        harness.Hq("FidelityCardTypes", new[] { new { FidelityCardTypeId = G(7), Name = "Gold" } });
        harness.Hq("FeatureValues", new[] { new { FeatureValueId = 1, Value = "red" } });
        harness.Hq("Products", Products(1, "2026-12-01T10:00:00"));
        // Each Category names a table and each Key is the target row's key as text. The Guid key
        // uses the lower-case form of ToString.
        harness.Hq("Translations", new[]
        {
            new { TranslationId = 1, Category = "Causes", Key = "1", Name = "Danneggiato" },
            new { TranslationId = 2, Category = "FidelityCardTypes", Key = G(7).ToString(), Name = "Oro" },
            new { TranslationId = 3, Category = "FeatureValues", Key = "1", Name = "rosso" },
            new { TranslationId = 4, Category = "Products", Key = "P00000", Name = "Prodotto" },
        });

        harness.Run("SyncInPos");

        Assert.Equal("Danneggiato", harness.Scalar("SELECT Name FROM Causes"));
        Assert.Equal("Oro", harness.Scalar("SELECT Name FROM FidelityCardTypes"));
        Assert.Equal("rosso", harness.Scalar("SELECT Value FROM FeatureValues"));
        Assert.Equal("Prodotto", harness.Scalar("SELECT Name FROM Products"));
    }

    [Fact]
    public void APromotionHqNoLongerListsIsRemovedWithItsDetails()
    {
        using var harness = new Harness();
        harness.InitStore();
        // Promotion 99 exists only locally, and HQ lists only promotion 1, so after the run each
        // of the three tables must hold id 1 alone.
        harness.Exec("INSERT INTO Promotions (PromotionId) VALUES (99); INSERT INTO PromotionDetails VALUES (99, 99); INSERT INTO PromotionStores VALUES (99, 2)");
        harness.Hq("Promotions", new[] { new { PromotionId = 1, LastUpdateTime = "2026-12-01T10:00:00" } });
        harness.Hq("PromotionDetails", new[] { new { PromotionDetailId = 1, PromotionId = 1 } });
        harness.Hq("PromotionStores", new[] { new { PromotionId = 1, StoreId = 2 } });

        harness.Run("SyncInPos");

        Assert.Equal("1", harness.Scalar("SELECT group_concat(PromotionId) FROM Promotions"));
        Assert.Equal("1", harness.Scalar("SELECT group_concat(PromotionId) FROM PromotionDetails"));
        Assert.Equal("1", harness.Scalar("SELECT group_concat(PromotionId) FROM PromotionStores"));
    }

    [Fact]
    public void AnHqErrorOnOneTableIsLoggedAndTheLaterTablesStillSync()
    {
        using var harness = new Harness();
        harness.InitStore();
        // HQ's parse of this file fails, so the Causes request errors. The test expects no
        // TableUpdates mark for causes, while Vats still arrives.
        File.WriteAllText(Path.Combine(harness.HqData, "Causes.json"), "not json");
        harness.Hq("Vats", new[] { new { VatId = 1 } });

        var log = harness.Run("SyncInPos");

        Assert.Contains("Error downloading Causes", log);
        Assert.Equal(0, harness.Count("TableUpdates WHERE TableName = 'causes'"));
        Assert.Equal(1, harness.Count("Vats"));
        Assert.Contains("Sync Ended.", log);
    }
}
