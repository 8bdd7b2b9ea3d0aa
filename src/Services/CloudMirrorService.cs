/*
 * Copies one store's products, sales and settings from a Supabase backend into the local database
 * on an owner-mirror workstation. Start restores the last snapshot time from a JSON state file and
 * arms an hourly timer. Each timer tick runs an unforced sync, which downloads only when 24 hours
 * have passed since the last snapshot; the public RequestSync and SyncNowAsync overloads force a
 * download. A sync logs in, finds the owner's store, pages all products and the sales newer than
 * the saved sale id, hands them to ShopRepository, updates app settings and rewrites the state
 * file. A single-slot semaphore lets one sync run at a time, and results are exposed through
 * static properties and two events.
 */
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using AlnoNor.Database;
using AlnoNor.Models;

namespace AlnoNor.Services;

public static class CloudMirrorService
{
    /// <summary>
    /// One client serves every request. The 35-second timeout applies per request, and a timeout
    /// surfaces as an exception that SyncNowAsync turns into Offline.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(35) };
    /// <summary>
    /// Count 1 with max 1 makes this a mutex. SyncNowAsync waits on it with a zero timeout, so a
    /// concurrent caller gets false at once instead of queuing.
    /// </summary>
    private static readonly SemaphoreSlim SyncLock = new(1, 1);
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };
    /// <summary>
    /// The timer wakes hourly, but an unforced tick downloads only once FullSnapshotInterval has
    /// elapsed, so an idle app downloads about once a day.
    /// </summary>
    private static readonly TimeSpan ScheduledCheckInterval = TimeSpan.FromHours(1);
    private static readonly TimeSpan FullSnapshotInterval = TimeSpan.FromHours(24);
    private static Timer? timer;
    /// <summary>
    /// Makes Start idempotent: a second call returns before creating another timer.
    /// </summary>
    private static bool started;

    public static CloudMirrorStatus Status { get; private set; } = CloudMirrorStatus.Disabled;
    public static string LastError { get; private set; } = string.Empty;
    public static DateTime? LastSuccessfulSync { get; private set; }
    private static string StatePath => Path.Combine(DataStorageService.DataDirectory, "cloud-mirror-state.json");
    public static event EventHandler? StatusChanged;
    public static event EventHandler? SnapshotUpdated;

    /// <summary>
    /// Requires an owner-mirror workstation, an absolute https URL and non-blank anon key, email
    /// and password. For example, an http URL makes this return false.
    /// </summary>
    public static bool HasCompleteConfiguration()
    {
        var settings = AppSettingsService.Current;
        return WorkstationService.IsOwnerMirror
               && Uri.TryCreate(settings.CloudMirrorSupabaseUrl, UriKind.Absolute, out var uri)
               && uri.Scheme == Uri.UriSchemeHttps
               && !string.IsNullOrWhiteSpace(settings.CloudMirrorAnonKey)
               && !string.IsNullOrWhiteSpace(settings.CloudMirrorEmail)
               && !string.IsNullOrWhiteSpace(settings.CloudMirrorPassword);
    }

    public static void Start()
    {
        if (started) return;
        started = true;
        var state = ReadState();
        if (state.LastFullSnapshotUtc is { } completedUtc)
            LastSuccessfulSync = completedUtc.ToLocalTime();
        SetInitialStatus();
        // The first tick fires one hour after Start; Start itself never syncs.
        timer = new Timer(_ => RequestSync(false), null, ScheduledCheckInterval, ScheduledCheckInterval);
    }

    public static void RequestSync() => RequestSync(true);

    /// <summary>
    /// The task is discarded, so callers see the outcome only through Status, LastError and the
    /// events.
    /// </summary>
    private static void RequestSync(bool force) => _ = Task.Run(() => SyncNowAsync(force));

    public static Task<bool> SyncNowAsync() => SyncNowAsync(true);

    public static async Task<bool> SyncNowAsync(bool force)
    {
        // Runs before the lock is taken, so incomplete settings reset the status without any
        // network call.
        if (!HasCompleteConfiguration()) { SetInitialStatus(); return false; }
        // The try/finally begins only after the lock is acquired, so a caller that was turned away
        // never releases it.
        if (!await SyncLock.WaitAsync(0)) return false;
        try
        {
            var state = ReadState();
            var nowUtc = DateTime.UtcNow;
            // Example: last snapshot at 10:00 UTC, now 23:00 UTC the same day. That is 13h, under
            // 24h, so the call reports Synced and returns true without a download.
            if (!force && !ShouldPullFullSnapshot(state.LastFullSnapshotUtc, nowUtc))
            { SetStatus(CloudMirrorStatus.Synced); return true; }
            SetStatus(CloudMirrorStatus.Syncing);
            var settings = AppSettingsService.Current;
            var baseUrl = settings.CloudMirrorSupabaseUrl.TrimEnd('/');
            var anon = settings.CloudMirrorAnonKey.Trim();
            var login = await LoginAsync(baseUrl, anon, settings.CloudMirrorEmail, settings.CloudMirrorPassword);
            // A missing token or user id is thrown here, so it ends in the catch as Offline.
            if (login == null || string.IsNullOrWhiteSpace(login.AccessToken) || login.User == null || string.IsNullOrWhiteSpace(login.User.Id))
                throw new InvalidOperationException("Облако не вернуло данные учётной записи владельца.");
            var token = login.AccessToken;
            var access = await GetAsync<List<OwnerAccess>>(
                $"{baseUrl}/rest/v1/owner_store_access?owner_id=eq.{Uri.EscapeDataString(login.User.Id)}&select=store_id&limit=1", anon, token);
            if (access == null || access.Count == 0 || string.IsNullOrWhiteSpace(access[0].StoreId))
                throw new InvalidOperationException("Для этой учётной записи магазин не подключён.");
            var storeId = access[0].StoreId!;
            // Example: state holds store "A" with last id 120 and the cloud returns "a". The
            // ordinal case-insensitive match means only sales with local_id > 120 are fetched.
            // Store "B", or a saved id of 0, gives afterSaleId 0 and a full sales reload.
            var replaceSales = !string.Equals(state.StoreId ?? string.Empty, storeId, StringComparison.OrdinalIgnoreCase) || state.LastDownloadedSaleId <= 0;
            var afterSaleId = replaceSales ? 0 : state.LastDownloadedSaleId;
            var stores = await GetAsync<List<MirrorStore>>(
                $"{baseUrl}/rest/v1/stores?id=eq.{Uri.EscapeDataString(storeId)}&select=name,code,currency,low_stock_threshold&limit=1", anon, token);
            if (stores == null || stores.Count == 0) throw new InvalidOperationException("Магазин не найден в облаке.");
            // Products are downloaded in full on every sync; only sales are incremental.
            var cloudProducts = await GetAllAsync<MirrorProduct>(baseUrl,
                "synced_products", $"store_id=eq.{Uri.EscapeDataString(storeId)}&select=local_id,name,barcode,price,quantity&order=local_id.asc", anon, token);
            var saleRows = await GetAllAsync<MirrorSale>(baseUrl,
                "synced_sales", $"store_id=eq.{Uri.EscapeDataString(storeId)}&local_id=gt.{afterSaleId.ToString(CultureInfo.InvariantCulture)}&select=local_id,product_name,total_price,payment_type,sale_date&order=local_id.asc", anon, token);
            var products = cloudProducts.Select(item => new Product {
                    Id = item.LocalId, Name = item.Name ?? string.Empty, Barcode = item.Barcode ?? string.Empty,
                    Price = item.Price, Quantity = item.Quantity
                }).ToList();
            // Null text becomes empty, and a missing payment type becomes "Cash".
            var sales = saleRows.Select(item => new Sale {
                    Id = item.LocalId, ProductName = item.ProductName ?? string.Empty, TotalPrice = item.TotalPrice,
                    PaymentType = item.PaymentType ?? "Cash", SaleDate = item.SaleDate
                }).ToList();
            // replaceSales is passed through so the repository knows whether this is a full sales
            // download or only newer rows.
            new ShopRepository().ApplyMirrorDelta(products, sales, replaceSales);
            var store = stores[0];
            if (!string.IsNullOrWhiteSpace(store.Name)) settings.StoreName = store.Name;
            if (!string.IsNullOrWhiteSpace(store.Currency)) settings.Currency = store.Currency!;
            // A row without low_stock_threshold deserializes to 0, which passes this check and
            // sets the threshold to 0.
            if (store.LowStockThreshold >= 0) settings.LowStockThreshold = store.LowStockThreshold;
            AppSettingsService.Save();
            LastSuccessfulSync = DateTime.Now;
            // State is written only after the database and settings updates succeed. An earlier
            // exception keeps the old state, so the next run starts again from the same sale id.
            state.LastFullSnapshotUtc = nowUtc;
            state.StoreId = storeId;
            // The saved id changes only when sales arrived. Example: saved 120 and new ids 121 to
            // 150 give 150.
            if (sales.Count > 0) state.LastDownloadedSaleId = Math.Max(state.LastDownloadedSaleId, sales.Max(item => item.Id));
            WriteState(state);
            LastError = string.Empty;
            SetStatus(CloudMirrorStatus.Synced);
            SnapshotUpdated?.Invoke(null, EventArgs.Empty);
            return true;
        }
        catch (Exception ex)
        {
            // Any failure (HTTP, missing store, repository) sets Offline and keeps the message.
            // LastSuccessfulSync and the state file stay unchanged.
            LastError = ex.Message; SetStatus(CloudMirrorStatus.Offline); return false;
        }
        finally { SyncLock.Release(); }
    }

    private static async Task<AuthResponse?> LoginAsync(string baseUrl, string anon, string? email, string? password)
    {
        // The email is trimmed and the password is sent as given. Null values become empty
        // strings.
        var payload = JsonSerializer.Serialize(new { email = (email ?? string.Empty).Trim(), password = password ?? string.Empty });
        using var request = new HttpRequestMessage(HttpMethod.Post, $"{baseUrl}/auth/v1/token?grant_type=password");
        // Login sends only the anon key; the bearer token exists only after this call.
        request.Headers.TryAddWithoutValidation("apikey", anon);
        request.Content = new StringContent(payload, Encoding.UTF8, "application/json");
        using var response = await Http.SendAsync(request);
        var body = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode) throw new InvalidOperationException("Не удалось войти в облако владельца.");
        return JsonSerializer.Deserialize<AuthResponse>(body, JsonOptions);
    }

    /// <summary>
    /// Pages with limit/offset in steps of 1,000 and stops on a short page. Example: 2,350 rows
    /// take three requests (1000, 1000, 350). Exactly 2,000 rows take a third request that returns
    /// none. The caller's order clause keeps the pages consistent.
    /// </summary>
    private static async Task<List<T>> GetAllAsync<T>(string baseUrl, string table, string query, string anon, string token)
    {
        var result = new List<T>();
        const int pageSize = 1_000;
        for (var offset = 0; ; offset += pageSize)
        {
            var page = await GetAsync<List<T>>($"{baseUrl}/rest/v1/{table}?{query}&limit={pageSize}&offset={offset}", anon, token)
                       ?? new List<T>();
            result.AddRange(page);
            if (page.Count < pageSize) break;
        }
        return result;
    }

    private static async Task<T?> GetAsync<T>(string url, string anon, string token)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.TryAddWithoutValidation("apikey", anon);
        request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + token);
        using var response = await Http.SendAsync(request);
        var body = await response.Content.ReadAsStringAsync();
        // Any non-success status throws, which aborts the whole sync; the body is not included in
        // the message.
        if (!response.IsSuccessStatusCode) throw new InvalidOperationException("Не удалось получить данные магазина из облака.");
        return JsonSerializer.Deserialize<T>(body, JsonOptions);
    }

    /// <summary>
    /// LastFullSnapshotUtc is when the last successful download finished. LastDownloadedSaleId is
    /// the highest cloud sale local_id stored so far.
    /// </summary>
    private sealed class MirrorSyncState
    {
        public DateTime? LastFullSnapshotUtc { get; set; }
        public string? StoreId { get; set; }
        public int LastDownloadedSaleId { get; set; }
    }

    private sealed class AuthResponse
    {
        [JsonPropertyName("access_token")] public string? AccessToken { get; set; }
        [JsonPropertyName("user")] public AuthUser? User { get; set; }
    }
    private sealed class AuthUser { [JsonPropertyName("id")] public string? Id { get; set; } }
    private sealed class OwnerAccess { [JsonPropertyName("store_id")] public string? StoreId { get; set; } }
    private sealed class MirrorStore
    {
        [JsonPropertyName("name")] public string? Name { get; set; }
        [JsonPropertyName("code")] public string? Code { get; set; }
        [JsonPropertyName("currency")] public string? Currency { get; set; }
        [JsonPropertyName("low_stock_threshold")] public int LowStockThreshold { get; set; }
    }
    private sealed class MirrorProduct
    {
        [JsonPropertyName("local_id")] public int LocalId { get; set; }
        [JsonPropertyName("name")] public string? Name { get; set; }
        [JsonPropertyName("barcode")] public string? Barcode { get; set; }
        [JsonPropertyName("price")] public decimal Price { get; set; }
        [JsonPropertyName("quantity")] public int Quantity { get; set; }
    }
    private sealed class MirrorSale
    {
        [JsonPropertyName("local_id")] public int LocalId { get; set; }
        [JsonPropertyName("product_name")] public string? ProductName { get; set; }
        [JsonPropertyName("total_price")] public decimal TotalPrice { get; set; }
        [JsonPropertyName("payment_type")] public string? PaymentType { get; set; }
        [JsonPropertyName("sale_date")] public DateTime SaleDate { get; set; }
    }

    /// <summary>
    /// Not an owner mirror gives Disabled; an owner mirror with complete settings gives Synced,
    /// otherwise Offline.
    /// </summary>
    private static void SetInitialStatus() => SetStatus(!WorkstationService.IsOwnerMirror ? CloudMirrorStatus.Disabled : HasCompleteConfiguration() ? CloudMirrorStatus.Synced : CloudMirrorStatus.Offline);

    /// <summary>
    /// Checks both constants, plus one sample on each side of the threshold: 1h ago means no pull,
    /// and 25h ago means pull.
    /// </summary>
    internal static bool BandwidthPolicyValidForTest =>
        ScheduledCheckInterval == TimeSpan.FromHours(1) &&
        FullSnapshotInterval == TimeSpan.FromHours(24) &&
        !ShouldPullFullSnapshot(DateTime.UtcNow.AddHours(-1), DateTime.UtcNow) &&
        ShouldPullFullSnapshot(DateTime.UtcNow.AddHours(-25), DateTime.UtcNow);

    internal static bool ShouldPullFullSnapshot(DateTime? lastSnapshotUtc, DateTime nowUtc)
    {
        // No snapshot recorded means a download is due.
        if (lastSnapshotUtc is not { } last) return true;
        // A Local or Unspecified kind is converted to UTC before subtracting. Because of >=,
        // exactly 24h counts as due.
        var normalized = last.Kind == DateTimeKind.Utc ? last : last.ToUniversalTime();
        return nowUtc - normalized >= FullSnapshotInterval;
    }

    private static MirrorSyncState ReadState()
    {
        // A missing file, a read error, malformed JSON or a literal null all give a fresh state.
        // That forces a download and a full sales reload.
        try { return File.Exists(StatePath) ? JsonSerializer.Deserialize<MirrorSyncState>(File.ReadAllText(StatePath)) ?? new() : new(); }
        catch { return new(); }
    }

    private static void WriteState(MirrorSyncState state)
    {
        Directory.CreateDirectory(DataStorageService.DataDirectory);
        // Replaces the whole file each time.
        File.WriteAllText(StatePath, JsonSerializer.Serialize(state, new JsonSerializerOptions { WriteIndented = true }));
    }

    private static void SetStatus(CloudMirrorStatus status)
    { Status = status; StatusChanged?.Invoke(null, EventArgs.Empty); }
}
