/*
 * Integration tests that seed a store database with SQL fixtures, run the sync client in a given
 * mode through Harness, and then check two things: what HQ received on each endpoint and which
 * local rows got a transfer stamp. StoreWith builds a fresh, initialized store for each test. The
 * two fixture strings supply the documents for the POS and SS pushes, and the two assertion
 * helpers hold the expected end state that several tests share. Most tests run a mode twice, so
 * the single-post expectations also check that stamped rows are not sent again. The remaining
 * tests cover an unreachable HQ, waiting for a contact, and which rows may leave the store.
 */
namespace SyncClient.Tests;

public class SyncOutTests
{
    // Store 2 is this store; rows of store 3 belong to another one.
    private const string PosDocuments = """
        INSERT INTO StoreDayCloses VALUES ('D0000000-0000-0000-0000-000000000001', 2, NULL), ('D0000000-0000-0000-0000-000000000002', 3, NULL);
        INSERT INTO MoneyMovements VALUES ('A0000000-0000-0000-0000-000000000001', 2, NULL, 'D0000000-0000-0000-0000-000000000001');
        INSERT INTO StoreDayCloseVats VALUES (1, 'D0000000-0000-0000-0000-000000000001');
        INSERT INTO Receipts VALUES ('B0000000-0000-0000-0000-000000000001', 2, NULL), ('B0000000-0000-0000-0000-000000000002', 3, NULL);
        INSERT INTO ReceiptPayments VALUES (1, 'B0000000-0000-0000-0000-000000000001');
        INSERT INTO ReceiptDiscounts VALUES (1, 'B0000000-0000-0000-0000-000000000001');
        INSERT INTO Movements (MovementId, StoreId, ReceiptId) VALUES ('E0000000-0000-0000-0000-000000000001', 2, 'B0000000-0000-0000-0000-000000000001'),
            ('E0000000-0000-0000-0000-000000000002', 2, NULL), ('E0000000-0000-0000-0000-000000000003', 3, NULL);
        INSERT INTO MovementSns VALUES (1, 'E0000000-0000-0000-0000-000000000002');
        INSERT INTO Sessions VALUES ('5E000000-0000-0000-0000-000000000001', NULL);
        INSERT INTO TransactionsSignatures VALUES ('7A000000-0000-0000-0000-000000000001', NULL);
        """;

    /// <summary>
    /// DD...2 is the deleted delivery document, being the only one with its sixth value set. DD...3
    /// has no times and is the one the EntranceGoods row points at. Contact C...1 is referenced by
    /// invoice 1A...1 and order 0D...1, so both depend on it being sent.
    /// </summary>
    private const string SsDocuments = """
        INSERT INTO FidelityCards VALUES ('F0000000-0000-0000-0000-000000000001');
        INSERT INTO Contacts VALUES ('C0000000-0000-0000-0000-000000000001', '2026-12-01 10:00:00', NULL, 'F0000000-0000-0000-0000-000000000001');
        INSERT INTO DeliveryDocuments VALUES ('DD000000-0000-0000-0000-000000000001', NULL, NULL, '2026-12-02 10:00:00', '2026-12-02 09:00:00', NULL, 2),
            ('DD000000-0000-0000-0000-000000000002', NULL, NULL, '2026-12-02 10:00:00', '2026-12-02 09:00:00', '2026-12-02 11:00:00', 2),
            ('DD000000-0000-0000-0000-000000000003', NULL, NULL, NULL, NULL, NULL, 2);
        INSERT INTO DeliveryDocumentDetails VALUES ('DE000000-0000-0000-0000-000000000001', 'DD000000-0000-0000-0000-000000000001'), ('DE000000-0000-0000-0000-000000000003', 'DD000000-0000-0000-0000-000000000003');
        INSERT INTO DeliveryDocumentSns VALUES (1, 'DE000000-0000-0000-0000-000000000001');
        INSERT INTO Movements (MovementId, StoreId, DeliveryDocumentDetailsId, EntranceGoodsDeliveryDetailId) VALUES
            ('E0000000-0000-0000-0000-000000000006', 2, 'DE000000-0000-0000-0000-000000000001', NULL), ('E0000000-0000-0000-0000-000000000008', 2, NULL, 'DE000000-0000-0000-0000-000000000003');
        INSERT INTO Invoices VALUES ('1A000000-0000-0000-0000-000000000001', NULL, 'C0000000-0000-0000-0000-000000000001');
        INSERT INTO InvoiceDetails VALUES (1, '1A000000-0000-0000-0000-000000000001');
        INSERT INTO MoneyMovements VALUES ('A0000000-0000-0000-0000-000000000003', 2, NULL, NULL), ('A0000000-0000-0000-0000-000000000004', 3, NULL, NULL);
        INSERT INTO EntranceGoods VALUES ('EA000000-0000-0000-0000-000000000001', '2026-12-02 09:00:00', 2, NULL, 'DD000000-0000-0000-0000-000000000003');
        INSERT INTO MovementsToDownloads VALUES ('E0000000-0000-0000-0000-000000000009', NULL);
        INSERT INTO ProductContainerTypes VALUES (1, 'Pile', 'PIL', NULL), (2, 'Box', 'IB', NULL), (3, 'Return', 'AR', NULL), (5, 'Local', 'YY', 0);
        INSERT INTO ProductContainers VALUES ('BC000000-0000-0000-0000-000000000001', NULL, NULL, 2, 1), ('BC000000-0000-0000-0000-000000000002', NULL, NULL, 2, 2),
            ('BC000000-0000-0000-0000-000000000003', NULL, NULL, 2, 3), ('BC000000-0000-0000-0000-000000000004', NULL, NULL, 3, 2), ('BC000000-0000-0000-0000-000000000005', NULL, NULL, 2, 5);
        INSERT INTO ProductContainerDetails VALUES (1, 'BC000000-0000-0000-0000-000000000002');
        INSERT INTO Orders VALUES ('0D000000-0000-0000-0000-000000000001', NULL, NULL, NULL, 2, NULL, 'C0000000-0000-0000-0000-000000000001'), ('0D000000-0000-0000-0000-000000000002', NULL, NULL, NULL, 3, 3, NULL);
        INSERT INTO OrderDetails VALUES ('0E000000-0000-0000-0000-000000000001', '0D000000-0000-0000-0000-000000000001');
        INSERT INTO Inventories VALUES ('12000000-0000-0000-0000-000000000001', NULL);
        INSERT INTO InventoryDetails VALUES (1, '12000000-0000-0000-0000-000000000001');
        INSERT INTO InventoryContainers VALUES (1, '12000000-0000-0000-0000-000000000001');
        """;

    /// <summary>
    /// Each fragment may hold several statements, and the fragments run in argument order after
    /// InitStore. A later fragment can therefore reference rows of an earlier one, as the contact
    /// test's movement references the contact from SsDocuments.
    /// </summary>
    private static Harness StoreWith(params string[] sql)
    {
        var harness = new Harness();
        harness.InitStore();
        foreach (var statement in sql) harness.Exec(statement);
        return harness;
    }

    private static void AssertPosPushed(Harness harness)
    {
        // Store 3's day close and receipt must be filtered out, leaving one item per endpoint.
        // Money movement A...1 and movement E...1 travel nested inside their day close and receipt
        // rather than on their own.
        Assert.Single(harness.Posted("StoreDayCloses"));
        Assert.Single(harness.Posted("StoreDayCloses")[0]!["MoneyMovements"]!.AsArray());
        Assert.Single(harness.Posted("Receipts"));
        Assert.Single(harness.Posted("Receipts")[0]!["Movements"]!.AsArray());
        // E...2 is the only standalone store-2 movement, since E...1 went inside its receipt and
        // E...3 is store 3's. Ids come back lowercase in the posted JSON, so the expected strings
        // are lowercase.
        Assert.Equal("e0000000-0000-0000-0000-000000000002", harness.Posted("MovementsHQR").Single()!["MovementId"]!.ToString());
        Assert.Single(harness.Posted("MovementsHQR")[0]!["MovementSns"]!.AsArray());
        Assert.Single(harness.Posted("SessionsHQR"));
        Assert.Single(harness.Posted("TransactionSignatures"));
        // These counts check the stamp side: every pushed row must now carry its transfer time,
        // which is TransferTime in some tables and TransferredTime in others.
        Assert.Equal(0, harness.Count("StoreDayCloses WHERE StoreId = 2 AND TransferTime IS NULL"));
        // Only money movements tied to a day close belong to the POS push; A...3, which has none,
        // is checked in AssertSsPushed instead.
        Assert.Equal(0, harness.Count("MoneyMovements WHERE StoreDayCloseId IS NOT NULL AND TransferTime IS NULL"));
        Assert.Equal(0, harness.Count("Receipts WHERE StoreId = 2 AND TransferredTime IS NULL"));
        Assert.Equal(0, harness.Count("Movements WHERE StoreId = 2 AND TransferredTime IS NULL"));
        Assert.Equal(0, harness.Count("Sessions WHERE TransferTime IS NULL"));
    }

    private static void AssertSsPushed(Harness harness)
    {
        Assert.Single(harness.Posted("Contacts"));
        // Only DD...1 is posted, yet the DeliveryDocuments count below still requires DD...3 to
        // end up stamped, because its DeleteTime is null.
        Assert.Equal("dd000000-0000-0000-0000-000000000001", harness.Posted("DeliveryDocuments").Single()!["DeliveryDocumentId"]!.ToString());
        Assert.Single(harness.Posted("Invoices").Single()!["InvoiceDetails"]!.AsArray());
        // A...4 belongs to store 3, which leaves A...3 as the only posted money movement.
        Assert.Equal("a0000000-0000-0000-0000-000000000003", harness.Posted("MoneyMovements").Single()!["MoneyMovementId"]!.ToString());
        Assert.Single(harness.Posted("EntranceGoods"));
        Assert.Single(harness.Posted("MovementToDownload"));
        // The five inserted containers split into one post to ProductContainers, two to the
        // inventory containers endpoint and, by the final count, two rows left unstamped.
        Assert.Single(harness.Posted("ProductContainers"));
        Assert.Equal(2, harness.Posted("ProductContainers/InventoryProductContainers").Count);
        // The nested key here is lowercase orderDetails, unlike the other nested arrays.
        Assert.Single(harness.Posted("Orders").Single()!["orderDetails"]!.AsArray());
        Assert.Single(harness.Posted("Inventories").Single()!["InventoryContainers"]!.AsArray());
        // E...6 and E...8 hang off delivery detail rows, so the SS push alone must stamp them.
        Assert.Equal(0, harness.Count("Movements WHERE StoreId = 2 AND TransferredTime IS NULL"));
        Assert.Equal(0, harness.Count("DeliveryDocuments WHERE DeleteTime IS NULL AND TransferTime IS NULL"));
        Assert.Equal(0, harness.Count("MovementsToDownloads WHERE TransferTime IS NULL"));
        Assert.Equal(0, harness.Count("Inventories WHERE TransferTime IS NULL"));
        Assert.Equal(2, harness.Count("ProductContainers WHERE TransferTime IS NULL"));
    }

    [Fact]
    public void SyncOutPosPushesEachDocumentOnceAndStampsIt()
    {
        using var harness = StoreWith(PosDocuments);

        // Two runs followed by single-item expectations check that the second run finds nothing
        // unstamped to resend.
        harness.Run("SyncOutPos");
        harness.Run("SyncOutPos");

        AssertPosPushed(harness);
    }

    [Fact]
    public void SyncOutSsPushesEachDocumentOnceAndStampsIt()
    {
        using var harness = StoreWith(SsDocuments);

        // As with the POS test, the second run must find nothing left to send.
        harness.Run("SyncOutSS");
        harness.Run("SyncOutSS");

        AssertSsPushed(harness);
    }

    [Fact]
    public void SyncOutReceiptsPushesContactsAndThisStoresReceipts()
    {
        using var harness = StoreWith(PosDocuments, SsDocuments);

        // This mode sends the contacts plus store 2's receipt only, and no day close even though
        // D...1 is still unsent.
        harness.Run("SyncOutReceipts");

        Assert.Single(harness.Posted("Contacts"));
        Assert.Equal("b0000000-0000-0000-0000-000000000001", harness.Posted("Receipts").Single()!["ReceiptId"]!.ToString());
        Assert.Empty(harness.Posted("StoreDayCloses"));
    }

    [Fact]
    public void MasterSyncPullsThenPushesBoth()
    {
        using var harness = StoreWith(PosDocuments, SsDocuments);
        // Seeds one Causes row on HQ; only a pulling mode should copy it into the store.
        harness.Hq("Causes", new[] { new { CauseId = 1, Name = "Damaged" } });

        harness.Run("MasterSync");
        harness.Run("MasterSync");

        // Exactly one Causes row after two MasterSync runs shows that the second pull does not
        // duplicate it.
        Assert.Equal(1, harness.Count("Causes"));
        AssertPosPushed(harness);
        AssertSsPushed(harness);
    }

    [Fact]
    public void WithoutAModeBothPushesRunAndNothingIsPulled()
    {
        using var harness = StoreWith(PosDocuments, SsDocuments);
        harness.Hq("Causes", new[] { new { CauseId = 1, Name = "Damaged" } });

        // With no mode, both pushes run and the seeded HQ cause stays on HQ.
        harness.Run();
        harness.Run();

        Assert.Equal(0, harness.Count("Causes"));
        AssertPosPushed(harness);
        AssertSsPushed(harness);
    }

    [Fact]
    public void WithHqUnreachableNothingIsStampedAndTheNextRunSendsIt()
    {
        // HQ is not started, so every post fails at the connection.
        using var harness = new Harness(startHq: false);
        harness.InitStore();
        harness.Exec(PosDocuments);

        var log = harness.Run("SyncOutPos");

        Assert.Contains("Connection refused", log);
        // Failed posts must leave rows unstamped; a stamped row is skipped by later runs and would
        // never reach HQ.
        Assert.Equal(0, harness.Count("SELECT count(*) FROM Receipts WHERE TransferredTime IS NOT NULL"));
        Assert.Equal(0, harness.Count("SELECT count(*) FROM StoreDayCloses WHERE TransferTime IS NOT NULL"));

        // Once HQ is up, a single run must deliver everything, including the rows whose first
        // attempt failed.
        harness.StartHq();
        harness.Run("SyncOutPos");

        AssertPosPushed(harness);
    }

    [Fact]
    public void MovementsInvoicesAndWorkOrdersWaitForTheirContact()
    {
        // Movement E...5 refers to contact C...1 through RelatedClientId, adding a third document
        // that must wait for that contact.
        using var harness = StoreWith(SsDocuments, """
            INSERT INTO Movements (MovementId, StoreId, RelatedClientId) VALUES ('E0000000-0000-0000-0000-000000000005', 2, 'C0000000-0000-0000-0000-000000000001');
            """);
        // HQ fails on contacts while its contacts file can't be read.
        Directory.CreateDirectory(Path.Combine(harness.HqData, "Contacts.json"));

        harness.Run("SyncOutPos");
        harness.Run("SyncOutSS");

        // The contact was rejected, so the movement, invoice and order that refer to it are held
        // back. Order 0D...2 is absent because it belongs to store 3.
        Assert.Empty(harness.Posted("MovementsHQR"));
        Assert.Empty(harness.Posted("Invoices"));
        Assert.Empty(harness.Posted("Orders"));

        Directory.Delete(Path.Combine(harness.HqData, "Contacts.json"));
        // SS runs first here so that the contact reaches HQ before the POS run looks at E...5
        // again.
        harness.Run("SyncOutSS");
        harness.Run("SyncOutPos");

        Assert.Single(harness.Posted("MovementsHQR"));
        Assert.Single(harness.Posted("Invoices"));
        Assert.Single(harness.Posted("Orders"));
    }

    [Fact]
    public void OnlyThisStoresDocumentsLeaveAndADeletedDeliveryDocumentNever()
    {
        using var harness = StoreWith(PosDocuments, SsDocuments);

        // A single run with no mode; none of store 3's rows and not the deleted delivery document
        // may appear in any post.
        harness.Run();

        Assert.DoesNotContain("d0000000-0000-0000-0000-000000000002", harness.Posted("StoreDayCloses").ToJsonString());
        Assert.DoesNotContain("b0000000-0000-0000-0000-000000000002", harness.Posted("Receipts").ToJsonString());
        Assert.DoesNotContain("e0000000-0000-0000-0000-000000000003", harness.Posted("MovementsHQR").ToJsonString());
        Assert.DoesNotContain("a0000000-0000-0000-0000-000000000004", harness.Posted("MoneyMovements").ToJsonString());
        Assert.DoesNotContain("bc000000-0000-0000-0000-000000000004", harness.Posted("ProductContainers/InventoryProductContainers").ToJsonString());
        Assert.DoesNotContain("0d000000-0000-0000-0000-000000000002", harness.Posted("Orders").ToJsonString());
        Assert.DoesNotContain("dd000000-0000-0000-0000-000000000002", harness.Posted("DeliveryDocuments").ToJsonString());
        // Besides not being posted, the deleted delivery document keeps a null transfer time.
        Assert.Null(harness.Scalar("SELECT TransferTime FROM DeliveryDocuments WHERE DeliveryDocumentId = 'DD000000-0000-0000-0000-000000000002'"));
    }
}
