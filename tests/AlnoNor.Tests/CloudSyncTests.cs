using System.Text.Json;
using AlnoNor.Database;
using AlnoNor.Models;
using AlnoNor.Services;
using CloudStandIn;

// A cloud pull replaces every local product (and, on a full pull, every sale) of the one data
// folder that all tests of this process share, so no other test may run while one pulls.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlnoNor.Tests;

/// <summary>
/// Starts the cloud stand-in (stubs/CloudStandIn) in the test host on a free loopback port. Its
/// certificate goes to the file that SSL_CERT_FILE names (set by test.runsettings when the host
/// starts), before the first https call of the process.
/// </summary>
public sealed class CloudStandInFixture : IAsyncLifetime
{
    public const string ApiKey = "tests-api-key";
    public StandInStore SharedStore { get; } = new("shared-tills", "shared-tills-sync-secret-0001", "shared@owner.test", "shared-owner-pass");
    public StandInStore SingleStore { get; } = new("single-till", "single-till-sync-secret-00001", "single@owner.test", "single-owner-pass");
    public CloudStandInServer Server { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        var certificatePath = Environment.GetEnvironmentVariable("SSL_CERT_FILE")
            ?? throw new InvalidOperationException("SSL_CERT_FILE is not set: run the tests through tests/AlnoNor.Tests/test.runsettings.");
        Server = await CloudStandInServer.StartAsync(0, Path.GetFullPath(certificatePath), ApiKey, [SharedStore, SingleStore]);
    }

    public async Task DisposeAsync() => await Server.DisposeAsync();
}

/// <summary>
/// One process holds one till's data folder (the services fix it per process), so "till A" and
/// "till B" are played one after the other in this process against the stand-in's state: till A
/// sends through its queues, then the same data folder, as till B, pulls what the cloud holds.
/// </summary>
[Collection("Settings")]
public sealed class CloudSyncTests : IClassFixture<CloudStandInFixture>, IDisposable
{
    private static int nextId = 700_000 + Random.Shared.Next(1_000) * 100;
    private readonly CloudStandInFixture cloud;

    public CloudSyncTests(CloudStandInFixture cloud) => this.cloud = cloud;

    public void Dispose()
    {
        var settings = AppSettingsService.Current;
        settings.CloudSyncEnabled = false;
        settings.MultiTerminalEnabled = false;
        settings.WorkstationMode = "Cashier";
    }

    [Fact]
    public async Task InventoryChangeIsFlushedAndComesBackInThePull()
    {
        UseStore(cloud.SharedStore, multiTerminal: true);
        var product = NewProduct(7);
        OfflineInventoryQueueService.EnqueueUpsert(product);
        var finished = WaitForSyncEnd();

        CloudSyncService.RequestSync(true);

        Assert.Equal(CloudSyncStatus.Synced, await finished);
        Assert.Equal(0, OfflineInventoryQueueService.PendingCount);
        // The product was never saved here: it can only have come back from the cloud.
        Assert.Equal(7, new ShopRepository().GetProductById(product.Id)?.Quantity);
    }

    [Fact]
    public async Task StockEditSurvivesAnEditRefusedByALockedQueue()
    {
        UseStore(cloud.SharedStore, multiTerminal: true);
        var product = NewProduct(6);
        OfflineInventoryQueueService.EnqueueUpsert(product);
        // The queue file held open elsewhere: the next edit fails instead of replacing the queue.
        using (File.Open(Path.Combine(DataStorageService.DataDirectory, "pending-inventory-changes.json"), FileMode.Open, FileAccess.Read, FileShare.None))
            Assert.ThrowsAny<IOException>(() => OfflineInventoryQueueService.EnqueueDelete(NextId()));

        Assert.True(await CloudSyncService.SyncNowAsync(false));
        Assert.Equal(6, new ShopRepository().GetProductById(product.Id)?.Quantity);
    }

    [Fact]
    public async Task SaleOnOneTillLowersStockOnTheSecondTill()
    {
        UseStore(cloud.SharedStore, multiTerminal: true);
        var product = await SeedCloudProductAsync(5);
        // Till A: the cashier's sale of 2 is queued and flushed.
        OfflineSaleQueueService.Enqueue(NextId(), [Line(product, 2)], "Cash", DateTime.Now);
        Assert.True(await OfflineSaleQueueService.FlushAsync());

        // Till B: a shared cashier that has not seen the sale pulls.
        AppSettingsService.Current.WorkstationMode = "SharedCashier";
        Assert.True(await CloudSyncService.SyncNowAsync(false));

        var repository = new ShopRepository();
        Assert.Equal(3, repository.GetProductById(product.Id)?.Quantity);
        Assert.Contains(repository.GetSales(DateTime.Today), sale => sale.ProductName == product.Name);
    }

    [Fact]
    public async Task ReturnPutsTheStockBackInTheCloud()
    {
        UseStore(cloud.SharedStore, multiTerminal: true);
        var product = await SeedCloudProductAsync(4);

        await SharedPosService.ReturnSaleAsync(new SaleReceipt { Id = NextId(), PaymentType = "Cash" },
            [new SaleReceiptItem { ProductId = product.Id, ProductName = product.Name, Quantity = 1, LineTotal = product.Price }], DateTime.Now);

        Assert.True(await CloudSyncService.SyncNowAsync(false));
        Assert.Equal(5, new ShopRepository().GetProductById(product.Id)?.Quantity);
    }

    [Fact]
    public async Task SingleTillUploadIsReadBackByTheOwnerMirror()
    {
        UseStore(cloud.SingleStore, multiTerminal: false);
        var repository = new ShopRepository();
        var barcode = "UPLOAD-" + Guid.NewGuid().ToString("N");
        repository.SaveProduct(new Product { Name = "Upload " + barcode, Barcode = barcode, Price = 2500m, Quantity = 9 });
        var product = repository.GetProductByBarcode(barcode)!;
        repository.SaveSale([Line(product, 1)], "Card", DateTime.Now);
        Assert.True(await CloudSyncService.SyncNowAsync(true));

        // The owner's computer: the product is not here until the mirror brings it from the cloud.
        repository.DeleteProduct(product.Id);
        var settings = AppSettingsService.Current;
        settings.WorkstationMode = "OwnerMirror";
        settings.CloudMirrorSupabaseUrl = cloud.Server.BaseAddress;
        settings.CloudMirrorAnonKey = CloudStandInFixture.ApiKey;
        settings.CloudMirrorEmail = cloud.SingleStore.OwnerEmail;
        settings.CloudMirrorPassword = cloud.SingleStore.OwnerPassword;
        Assert.True(await CloudMirrorService.SyncNowAsync(true));

        // 9 in stock, 1 sold on the till.
        Assert.Equal(8, repository.GetProductByBarcode(barcode)?.Quantity);
        Assert.Contains(repository.GetSales(DateTime.Today), sale => sale.ProductName == product.Name && sale.PaymentType == "Card");
    }

    [Fact]
    public async Task ImportedConnectionFileConnectsTheTill()
    {
        AppSettingsService.Current.CloudSyncEnabled = false;
        var path = Path.Combine(TestEnvironment.Root, "store.svcloud");
        File.WriteAllText(path, JsonSerializer.Serialize(new
        {
            format = "welnovan-cloud", version = 1, storeName = "Imported shop", storeCode = cloud.SingleStore.Code.ToUpperInvariant(),
            syncEndpoint = cloud.Server.BaseAddress + CloudStandInServer.UploadPath + "/", syncSecret = cloud.SingleStore.Secret,
            apiKey = CloudStandInFixture.ApiKey, multiTerminal = false
        }));

        CloudConnectionService.Import(path);

        var settings = AppSettingsService.Current;
        Assert.True(settings.CloudSyncEnabled);
        Assert.Equal(cloud.SingleStore.Code, settings.CloudStoreCode);
        // The settings window's first sync after an import.
        Assert.True(await CloudSyncService.SyncNowAsync(true));
    }

    [Fact]
    public async Task StoppedCloudLeavesTheSaleQueuedAndTheTillOffline()
    {
        UseStore(cloud.SharedStore, multiTerminal: true);
        var product = await SeedCloudProductAsync(3);
        OfflineSaleQueueService.Enqueue(NextId(), [Line(product, 1)], "Cash", DateTime.Now);
        var pending = OfflineSaleQueueService.PendingCount;
        string stoppedAddress;
        await using (var stopped = await CloudStandInServer.StartAsync(0, Path.Combine(TestEnvironment.Root, "stopped.pem"), CloudStandInFixture.ApiKey, []))
            stoppedAddress = stopped.BaseAddress;
        AppSettingsService.Current.CloudSyncEndpoint = stoppedAddress + CloudStandInServer.UploadPath;

        Assert.False(await CloudSyncService.SyncNowAsync(false));
        Assert.Equal(CloudSyncStatus.Offline, CloudSyncService.Status);
        Assert.Equal(pending, OfflineSaleQueueService.PendingCount);

        // Back online, the queued sale goes out.
        UseStore(cloud.SharedStore, multiTerminal: true);
        Assert.True(await CloudSyncService.SyncNowAsync(false));
        Assert.Equal(0, OfflineSaleQueueService.PendingCount);
    }

    [Fact]
    public void AutomaticRetryBatchAndSnapshotPolicyHolds() => Assert.True(CloudSyncService.AutomaticRetryValidForTest);

    private void UseStore(StandInStore store, bool multiTerminal)
    {
        var settings = AppSettingsService.Current;
        settings.CloudSyncEnabled = true;
        settings.MultiTerminalEnabled = multiTerminal;
        settings.WorkstationMode = "Cashier";
        settings.CloudSyncEndpoint = cloud.Server.BaseAddress + CloudStandInServer.UploadPath;
        settings.CloudStoreCode = store.Code;
        settings.CloudSyncSecret = store.Secret;
        settings.CloudApiKey = CloudStandInFixture.ApiKey;
    }

    /// <summary>A product that exists only in the cloud, put there through the stock queue.</summary>
    private static async Task<Product> SeedCloudProductAsync(int quantity)
    {
        var product = NewProduct(quantity);
        OfflineInventoryQueueService.EnqueueUpsert(product);
        Assert.True(await OfflineInventoryQueueService.FlushAsync());
        return product;
    }

    private static Product NewProduct(int quantity)
    {
        var id = NextId();
        return new Product { Id = id, Name = "Cloud item " + id, Barcode = "CLOUD-" + Guid.NewGuid().ToString("N"), Price = 1000m, Quantity = quantity };
    }

    private static SaleLine Line(Product product, int quantity) => new()
    {
        ProductId = product.Id, ProductName = product.Name, Quantity = quantity, UnitPrice = product.Price, TotalPrice = product.Price * quantity
    };

    private static int NextId() => Interlocked.Increment(ref nextId);

    /// <summary>The status that ends the next background sync (Synced or Offline), or a timeout.</summary>
    private static async Task<CloudSyncStatus?> WaitForSyncEnd()
    {
        var ended = new TaskCompletionSource<CloudSyncStatus>(TaskCreationOptions.RunContinuationsAsynchronously);
        EventHandler handler = (_, _) =>
        {
            if (CloudSyncService.Status is CloudSyncStatus.Synced or CloudSyncStatus.Offline) ended.TrySetResult(CloudSyncService.Status);
        };
        CloudSyncService.StatusChanged += handler;
        try
        {
            return await Task.WhenAny(ended.Task, Task.Delay(TimeSpan.FromSeconds(30))) == ended.Task ? ended.Task.Result : null;
        }
        finally { CloudSyncService.StatusChanged -= handler; }
    }
}
