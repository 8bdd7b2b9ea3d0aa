using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Data.Sqlite;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using AlnoNor.Database;

namespace AlnoNor.Services;

/// <summary>
/// Keeps this till and the store's cloud in step. With shared tills (SharedPosService.IsEnabled)
/// it sends the offline stock and sale queues and then pulls the shared stock and sales; a single
/// till with cloud sync on uploads its sales and stock to CloudSyncEndpoint for the owner's
/// dashboard. Only one sync runs at a time, and a failure keeps everything queued for the next.
/// </summary>
public static class CloudSyncService
{
    /// <summary>
    /// One client is shared by every upload; the shared-till calls go through SharedPosService and
    /// its own client.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(35) };
    private static readonly SemaphoreSlim SyncLock = new(1, 1);
    private static readonly object ScheduleLock = new();
    private static readonly object StateLock = new();
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };
    private static readonly TimeSpan AutomaticRetryInterval = TimeSpan.FromSeconds(1800);
    private static readonly TimeSpan SyncBatchWindow = TimeSpan.FromMinutes(3);
    private const int UploadBatchSize = 1_000;
    private static Timer? timer;
    private static bool started;
    private static DateTime nextRunUtc = DateTime.MaxValue;
    private static DateTime lastSyncStartedUtc = DateTime.MinValue;
    /// <summary>
    /// Raised by ResetUploadCursor, so a sync that was already running does not write its old
    /// cursors over the reset state.
    /// </summary>
    private static int resetGeneration;

    public static CloudSyncStatus Status { get; private set; } = CloudSyncStatus.Disabled;
    public static DateTime? LastSuccessfulSync { get; private set; }
    private static string StatePath => Path.Combine(DataStorageService.DataDirectory, "cloud-sync-state.json");
    public static event EventHandler? StatusChanged;

    public static void Start()
    {
        if (started) return;
        started = true;
        var state = ReadState();
        if (state.LastSuccessfulSyncUtc is { } completedUtc)
            LastSuccessfulSync = completedUtc.ToLocalTime();
        RefreshStatus();
        // The first run is at start-up, so sales queued while the program was closed go out at
        // once; after that the timer runs every AutomaticRetryInterval.
        Schedule(TimeSpan.Zero);
    }

    /// <summary>
    /// Returns at once. A forced request runs now in the background. Any other request runs now
    /// only when no sync started in the last SyncBatchWindow; otherwise it waits for the end of
    /// that window, so the sales of a busy few minutes go out together.
    /// </summary>
    public static void RequestSync(bool force = false)
    {
        if (force) { RunInBackground(true); return; }
        var delay = BatchDelay(lastSyncStartedUtc, DateTime.UtcNow);
        if (delay <= TimeSpan.Zero) RunInBackground(false);
        else Schedule(delay);
    }

    /// <summary>
    /// A forced sync sends the whole stock and, with shared tills, pulls the full snapshot; an
    /// unforced one does so only once every 24 hours and otherwise moves on from its cursors.
    /// Waits for a sync that is already running instead of skipping.
    /// </summary>
    public static async Task<bool> SyncNowAsync(bool force)
    {
        if (!HasCompleteConfiguration()) { RefreshStatus(); return false; }
        await SyncLock.WaitAsync();
        try
        {
            var generation = Volatile.Read(ref resetGeneration);
            var state = ReadState();
            var nowUtc = DateTime.UtcNow;
            lastSyncStartedUtc = nowUtc;
            SetStatus(CloudSyncStatus.Syncing);
            var full = force || CloudMirrorService.ShouldPullFullSnapshot(state.LastFullSnapshotUtc, nowUtc);
            if (SharedPosService.IsEnabled)
                await SyncSharedAsync(state, full, generation);
            else
                await UploadAsync(state, full, generation);
            if (full) state.LastFullSnapshotUtc = nowUtc;
            state.LastSuccessfulSyncUtc = nowUtc;
            WriteState(state, generation);
            LastSuccessfulSync = DateTime.Now;
            SetStatus(CloudSyncStatus.Synced);
            return true;
        }
        catch
        {
            // Network, server, file and database failures all end in Offline. The queues and
            // cursors stay as they were after the last step that succeeded.
            SetStatus(CloudSyncStatus.Offline);
            return false;
        }
        finally { SyncLock.Release(); }
    }

    /// <summary>
    /// Normalises the values as Load and the connection import do, and saves only when something
    /// changed, so calling it on every close of the settings window is harmless. A new endpoint or
    /// store code starts the cursors over, because the new store has none of this till's data.
    /// </summary>
    public static void SaveConfiguration(bool enabled, string endpoint, string storeCode, string secret)
    {
        var settings = AppSettingsService.Current;
        var normalizedEndpoint = (endpoint ?? string.Empty).Trim().TrimEnd('/');
        var normalizedCode = (storeCode ?? string.Empty).Trim().ToLowerInvariant();
        var normalizedSecret = (secret ?? string.Empty).Trim();
        var storeChanged = !string.Equals(settings.CloudSyncEndpoint ?? string.Empty, normalizedEndpoint, StringComparison.OrdinalIgnoreCase) ||
                           !string.Equals(settings.CloudStoreCode ?? string.Empty, normalizedCode, StringComparison.Ordinal);
        var changed = storeChanged || settings.CloudSyncEnabled != enabled ||
                      !string.Equals(settings.CloudSyncSecret ?? string.Empty, normalizedSecret, StringComparison.Ordinal);
        if (changed)
        {
            settings.CloudSyncEnabled = enabled;
            settings.CloudSyncEndpoint = normalizedEndpoint;
            settings.CloudStoreCode = normalizedCode;
            settings.CloudSyncSecret = normalizedSecret;
            AppSettingsService.Save();
            if (storeChanged) ResetUploadCursor();
            // The outcome of a sync with the old values no longer says anything.
            if (Status != CloudSyncStatus.Syncing) Status = CloudSyncStatus.Ready;
        }
        RefreshStatus();
    }

    /// <summary>
    /// Disabled and NotConfigured follow the settings. A configured service keeps the outcome of
    /// its last sync; Ready means none has run since the configuration was set.
    /// </summary>
    public static void RefreshStatus()
    {
        var status = !AppSettingsService.Current.CloudSyncEnabled ? CloudSyncStatus.Disabled
            : !HasCompleteConfiguration() ? CloudSyncStatus.NotConfigured
            : Status is CloudSyncStatus.Syncing or CloudSyncStatus.Synced or CloudSyncStatus.Offline ? Status
            : CloudSyncStatus.Ready;
        SetStatus(status);
    }

    /// <summary>
    /// Called after a new cloud connection is imported: the next sync sends every sale and the
    /// whole stock, and a shared till pulls the full snapshot of the new store.
    /// </summary>
    public static void ResetUploadCursor()
    {
        lock (StateLock)
        {
            Interlocked.Increment(ref resetGeneration);
            WriteStateUnsafe(new CloudSyncState());
        }
    }

    /// <summary>
    /// Test hook: retry every 1800 s, a 3-minute batch window (a request one minute after a sync
    /// waits two more minutes, one four minutes after runs at once) and a full snapshot every
    /// 24 hours.
    /// </summary>
    internal static bool AutomaticRetryValidForTest
    {
        get
        {
            var now = DateTime.UtcNow;
            return AutomaticRetryInterval == TimeSpan.FromSeconds(1800) &&
                   SyncBatchWindow == TimeSpan.FromMinutes(3) &&
                   BatchDelay(now.AddMinutes(-1), now) == TimeSpan.FromMinutes(2) &&
                   BatchDelay(now.AddMinutes(-4), now) == TimeSpan.Zero &&
                   !CloudMirrorService.ShouldPullFullSnapshot(now.AddHours(-23), now) &&
                   CloudMirrorService.ShouldPullFullSnapshot(now.AddHours(-24), now);
        }
    }

    /// <summary>
    /// Flush comes before the pull: a full pull replaces the local sales, and the stock it brings
    /// must already include this till's queued sales and edits.
    /// </summary>
    private static async Task SyncSharedAsync(CloudSyncState state, bool full, int generation)
    {
        if (!await OfflineInventoryQueueService.FlushAsync())
            throw new InvalidOperationException("Изменения склада не отправлены в облако.");
        if (!await OfflineSaleQueueService.FlushAsync())
            throw new InvalidOperationException("Продажи не отправлены в облако.");
        // Cursor 0 asks for the full snapshot and makes the pull replace the local sales.
        state.DownloadedSaleId = await SharedPosService.PullSnapshotAsync(full ? 0 : state.DownloadedSaleId);
        WriteState(state, generation);
    }

    /// <summary>
    /// Sends the sales above the upload cursor in batches of UploadBatchSize, and the stock when it
    /// differs from the stock last sent (or on a full sync). The local tables carry no change
    /// marks, so the stock always goes whole. The cursor is saved after every accepted batch.
    /// </summary>
    private static async Task UploadAsync(CloudSyncState state, bool full, int generation)
    {
        var settings = AppSettingsService.Current;
        var products = new ShopRepository().GetProducts(string.Empty, false)
            .OrderBy(item => item.Id)
            .Select(item => new UploadProduct { LocalId = item.Id, Name = item.Name, Barcode = item.Barcode, Price = item.Price, Quantity = item.Quantity })
            .ToList();
        var stockHash = Convert.ToHexString(SHA256.HashData(JsonSerializer.SerializeToUtf8Bytes(products)));
        var sendStock = full || !string.Equals(state.UploadedStockHash, stockHash, StringComparison.Ordinal);
        while (true)
        {
            var sales = ReadSalesAfter(state.UploadedSaleId, UploadBatchSize);
            if (!sendStock && sales.Count == 0) return;
            await PostUploadAsync(settings, new UploadRequest
            {
                StoreCode = settings.CloudStoreCode,
                SyncSecret = settings.CloudSyncSecret,
                TerminalId = LicenseService.MachineCode,
                Store = new UploadStore { Name = settings.StoreName, Currency = settings.Currency, LowStockThreshold = settings.LowStockThreshold },
                Products = sendStock ? products : null,
                Sales = sales
            });
            if (sendStock) state.UploadedStockHash = stockHash;
            if (sales.Count > 0) state.UploadedSaleId = sales.Max(item => item.LocalId);
            sendStock = false;
            WriteState(state, generation);
            if (sales.Count < UploadBatchSize) return;
        }
    }

    /// <summary>
    /// Sent to the full CloudSyncEndpoint, with the API key as apikey and bearer token like the
    /// shared-till calls; the body carries the store code and sync secret. The answer must be
    /// {"ok":true}.
    /// </summary>
    private static async Task PostUploadAsync(AppSettingsState settings, UploadRequest payload)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, settings.CloudSyncEndpoint.Trim());
        request.Headers.TryAddWithoutValidation("apikey", settings.CloudApiKey.Trim());
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", settings.CloudApiKey.Trim());
        request.Content = JsonContent.Create(payload);
        using var response = await Http.SendAsync(request);
        var body = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException("Облако не приняло продажи и остатки магазина.");
        if (JsonSerializer.Deserialize<UploadResponse>(body, JsonOptions)?.Ok != true)
            throw new InvalidOperationException("Облако не подтвердило приём данных.");
    }

    /// <summary>
    /// Reads the Sales rows straight from the database in Id order. Totals and dates are stored as
    /// invariant text, and dates without a zone are local.
    /// </summary>
    private static List<UploadSale> ReadSalesAfter(int afterSaleId, int limit)
    {
        var result = new List<UploadSale>();
        using var connection = new SqliteConnection("Data Source=" + DataStorageService.DatabasePath + ";Mode=ReadOnly");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT Id, ProductName, TotalPrice, PaymentType, SaleDate FROM Sales WHERE Id > $after ORDER BY Id LIMIT $limit";
        command.Parameters.AddWithValue("$after", afterSaleId);
        command.Parameters.AddWithValue("$limit", limit);
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            decimal.TryParse(Convert.ToString(reader.GetValue(2), CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out var total);
            DateTime.TryParse(Convert.ToString(reader.GetValue(4), CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var date);
            result.Add(new UploadSale
            {
                LocalId = Convert.ToInt32(reader.GetValue(0), CultureInfo.InvariantCulture),
                ProductName = Convert.ToString(reader.GetValue(1), CultureInfo.InvariantCulture) ?? string.Empty,
                TotalPrice = total,
                PaymentType = Convert.ToString(reader.GetValue(3), CultureInfo.InvariantCulture) ?? "Cash",
                SaleDate = date
            });
        }
        return result;
    }

    /// <summary>
    /// Same rule as the upload: CloudSyncEnabled with an absolute https endpoint, store code,
    /// secret and API key. Shared tills need MultiTerminalEnabled on top (SharedPosService).
    /// </summary>
    private static bool HasCompleteConfiguration()
    {
        var settings = AppSettingsService.Current;
        return settings.CloudSyncEnabled &&
               Uri.TryCreate(settings.CloudSyncEndpoint, UriKind.Absolute, out var endpoint) &&
               endpoint.Scheme == Uri.UriSchemeHttps &&
               !string.IsNullOrWhiteSpace(settings.CloudStoreCode) &&
               !string.IsNullOrWhiteSpace(settings.CloudSyncSecret) &&
               !string.IsNullOrWhiteSpace(settings.CloudApiKey);
    }

    /// <summary>
    /// Time left of the batch window that began with the last sync; zero once it has passed.
    /// </summary>
    private static TimeSpan BatchDelay(DateTime lastSyncUtc, DateTime nowUtc)
    {
        var wait = lastSyncUtc + SyncBatchWindow - nowUtc;
        return wait > TimeSpan.Zero ? wait : TimeSpan.Zero;
    }

    /// <summary>
    /// Moves the next timer run to now + due unless a run is already due sooner, and repeats every
    /// AutomaticRetryInterval from then on, which also retries a failed sync.
    /// </summary>
    private static void Schedule(TimeSpan due)
    {
        lock (ScheduleLock)
        {
            var runUtc = DateTime.UtcNow + due;
            if (timer != null && nextRunUtc <= runUtc) return;
            nextRunUtc = runUtc;
            timer ??= new Timer(_ =>
            {
                lock (ScheduleLock) nextRunUtc = DateTime.UtcNow + AutomaticRetryInterval;
                RunInBackground(false);
            });
            timer.Change(due, AutomaticRetryInterval);
        }
    }

    private static void RunInBackground(bool force) => _ = Task.Run(() => SyncNowAsync(force));

    private static CloudSyncState ReadState()
    {
        // A missing or unreadable state file gives a fresh state: everything is sent and pulled
        // again.
        lock (StateLock)
        {
            try { return File.Exists(StatePath) ? JsonSerializer.Deserialize<CloudSyncState>(File.ReadAllText(StatePath)) ?? new() : new(); }
            catch { return new(); }
        }
    }

    /// <summary>
    /// Skips the write when ResetUploadCursor ran since the sync began.
    /// </summary>
    private static void WriteState(CloudSyncState state, int generation)
    {
        lock (StateLock)
        {
            if (generation == Volatile.Read(ref resetGeneration)) WriteStateUnsafe(state);
        }
    }

    private static void WriteStateUnsafe(CloudSyncState state)
    {
        Directory.CreateDirectory(DataStorageService.DataDirectory);
        File.WriteAllText(StatePath, JsonSerializer.Serialize(state, new JsonSerializerOptions { WriteIndented = true }));
    }

    private static void SetStatus(CloudSyncStatus status)
    { Status = status; StatusChanged?.Invoke(null, EventArgs.Empty); }

    private sealed class CloudSyncState
    {
        public DateTime? LastFullSnapshotUtc { get; set; }
        public DateTime? LastSuccessfulSyncUtc { get; set; }
        public int DownloadedSaleId { get; set; }
        public int UploadedSaleId { get; set; }
        public string? UploadedStockHash { get; set; }
    }

    /// <summary>
    /// The upload body. Products and sales have the row shapes that the owner mirror reads back
    /// from synced_products and synced_sales; products is null when the stock is unchanged.
    /// </summary>
    private sealed class UploadRequest
    {
        [JsonPropertyName("store_code")] public string StoreCode { get; set; } = string.Empty;
        [JsonPropertyName("sync_secret")] public string SyncSecret { get; set; } = string.Empty;
        [JsonPropertyName("terminal_id")] public string TerminalId { get; set; } = string.Empty;
        [JsonPropertyName("store")] public UploadStore? Store { get; set; }
        [JsonPropertyName("products")] public List<UploadProduct>? Products { get; set; }
        [JsonPropertyName("sales")] public List<UploadSale> Sales { get; set; } = new();
    }
    private sealed class UploadStore
    {
        [JsonPropertyName("name")] public string? Name { get; set; }
        [JsonPropertyName("currency")] public string? Currency { get; set; }
        [JsonPropertyName("low_stock_threshold")] public int LowStockThreshold { get; set; }
    }
    private sealed class UploadProduct
    {
        [JsonPropertyName("local_id")] public int LocalId { get; set; }
        [JsonPropertyName("name")] public string Name { get; set; } = string.Empty;
        [JsonPropertyName("barcode")] public string Barcode { get; set; } = string.Empty;
        [JsonPropertyName("price")] public decimal Price { get; set; }
        [JsonPropertyName("quantity")] public int Quantity { get; set; }
    }
    private sealed class UploadSale
    {
        [JsonPropertyName("local_id")] public int LocalId { get; set; }
        [JsonPropertyName("product_name")] public string ProductName { get; set; } = string.Empty;
        [JsonPropertyName("total_price")] public decimal TotalPrice { get; set; }
        [JsonPropertyName("payment_type")] public string PaymentType { get; set; } = "Cash";
        [JsonPropertyName("sale_date")] public DateTime SaleDate { get; set; }
    }
    private sealed class UploadResponse { [JsonPropertyName("ok")] public bool Ok { get; set; } }
}

/// <summary>
/// Same members as CloudMirrorStatus, but the two types are separate and don't convert.
/// </summary>
public enum CloudSyncStatus
{
    Disabled,
    NotConfigured,
    Ready,
    Syncing,
    Synced,
    Offline
}

public enum CloudMirrorStatus
{
    Disabled,
    NotConfigured,
    Ready,
    Syncing,
    Synced,
    Offline
}
