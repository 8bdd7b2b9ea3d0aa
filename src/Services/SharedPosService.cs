/*
 * Mirrors a shared multi-terminal store through remote RPC functions. PullSnapshotAsync downloads
 * products and sales newer than a sale-id cursor and applies them to the local repository, while
 * the other public methods push sales, returns and product changes. Every call goes through
 * PostAsync, which turns a non-success response into an InvalidOperationException carrying a
 * user-facing message from ReadFriendlyError. Settings are read from AppSettingsService.Current on
 * each call and IsEnabled gates every operation. Callers should pass the cursor returned by one
 * pull into the next one.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using AlnoNor.Database;
using AlnoNor.Models;

namespace AlnoNor.Services;

public static class SharedPosService
{
    /// <summary>
    /// Shared client for all calls. When the 8-second timeout expires, HttpClient throws
    /// TaskCanceledException rather than InvalidOperationException, so a timed-out delta request
    /// does not fall back to the full snapshot in PullSnapshotAsync.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(8) };
    /// <summary>
    /// Lets only one pull run at a time, so two overlapping pulls cannot both apply data to the
    /// local repository or save settings at the same time.
    /// </summary>
    private static readonly SemaphoreSlim PullLock = new(1, 1);
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    /// <summary>
    /// Raised with a null sender after a pull has applied its data and saved any store settings, so
    /// handlers already see the updated repository.
    /// </summary>
    public static event EventHandler? SnapshotUpdated;

    /// <summary>
    /// All conditions must hold: the endpoint must parse as an absolute https URI, and the store
    /// code, secret and API key must not be blank. When it is false, the write methods return
    /// without doing anything, CompleteSaleAsync throws, and PullSnapshotAsync hands back its
    /// cursor unchanged.
    /// </summary>
    public static bool IsEnabled
    {
        get
        {
            var settings = AppSettingsService.Current;
            return settings.MultiTerminalEnabled &&
                   settings.CloudSyncEnabled &&
                   Uri.TryCreate(settings.CloudSyncEndpoint, UriKind.Absolute, out var endpoint) &&
                   endpoint.Scheme == Uri.UriSchemeHttps &&
                   !string.IsNullOrWhiteSpace(settings.CloudStoreCode) &&
                   !string.IsNullOrWhiteSpace(settings.CloudSyncSecret) &&
                   !string.IsNullOrWhiteSpace(settings.CloudApiKey);
        }
    }

    /// <summary>
    /// Returns the new sale-id cursor. The lock is taken before the try block, so Release in
    /// finally only runs once the lock is actually held.
    /// </summary>
    public static async Task<int> PullSnapshotAsync(int afterSaleId)
    {
        if (!IsEnabled)
            return afterSaleId;

        await PullLock.WaitAsync();
        try
        {
            var settings = AppSettingsService.Current;
            string responseJson;
            var usedLegacySnapshot = false;

            try
            {
                // A negative cursor is clamped to 0 before it is sent, so the server always
                // receives an id of 0 or more.
                responseJson = await PostAsync("pos_get_delta", new
                {
                    p_store_code = settings.CloudStoreCode,
                    p_sync_secret = settings.CloudSyncSecret,
                    p_after_sale_id = Math.Max(0, afterSaleId)
                });
            }
            catch (InvalidOperationException)
            {
                // Обратная совместимость до применения SQL-миграции инкрементальной синхронизации.
                usedLegacySnapshot = true;
                // Any non-success status reaches this branch, not only a missing delta function.
                // If this fallback call also fails, its exception propagates to the caller.
                responseJson = await PostAsync("pos_get_snapshot", new
                {
                    p_store_code = settings.CloudStoreCode,
                    p_sync_secret = settings.CloudSyncSecret
                });
            }

            // A body of JSON null, or one with ok false or missing, ends the pull with an
            // exception. In that case nothing has been applied locally and the event is not
            // raised.
            var snapshot = JsonSerializer.Deserialize<SnapshotResponse>(responseJson, JsonOptions);
            if (snapshot?.Ok != true)
                throw new InvalidOperationException("Облако не вернуло данные магазина.");

            // Missing arrays become empty lists. The remote local_id becomes the local Id, so rows
            // are matched on the ids the terminals assigned.
            var products = (snapshot.Products ?? []).Select(item => new Product
            {
                Id = item.LocalId,
                Name = item.Name ?? string.Empty,
                Barcode = item.Barcode ?? string.Empty,
                Price = item.Price,
                Quantity = item.Quantity
            }).ToList();

            // A sale without a payment type is treated as "Cash".
            var sales = (snapshot.Sales ?? []).Select(item => new Sale
            {
                Id = item.LocalId,
                ProductName = item.ProductName ?? string.Empty,
                TotalPrice = item.TotalPrice,
                PaymentType = item.PaymentType ?? "Cash",
                SaleDate = item.SaleDate
            }).ToList();

            // Passes true when the response came from the full legacy snapshot or when this is the
            // first pull (cursor 0 or below). Later delta pulls pass false, so ApplyMirrorDelta is
            // asked to add new receipts rather than replace the sale history.
            new ShopRepository().ApplyMirrorDelta(products, sales, usedLegacySnapshot || ShouldReplaceSales(afterSaleId));

            if (snapshot.Store is { } store)
            {
                // Store name and currency are overwritten only by non-blank values. A response
                // with no low_stock_threshold deserializes to 0, which passes the check and sets
                // the threshold to 0.
                if (!string.IsNullOrWhiteSpace(store.Name)) settings.StoreName = store.Name;
                if (!string.IsNullOrWhiteSpace(store.Currency)) settings.Currency = store.Currency;
                if (store.LowStockThreshold >= 0) settings.LowStockThreshold = store.LowStockThreshold;
                AppSettingsService.Save();
            }

            SnapshotUpdated?.Invoke(null, EventArgs.Empty);
            // Uses the sales of this batch, mapped above, together with max_sale_id from the
            // server.
            return AdvanceDownloadCursor(afterSaleId, snapshot.MaxSaleId, sales);
        }
        finally
        {
            PullLock.Release();
        }
    }

    /// <summary>
    /// Проверка стратегии синхронизации без сетевых операций: первый pull
    /// заменяет историю, последующий delta-pull только добавляет новые чеки.
    /// </summary>
    internal static bool DeltaDownloadPolicyValidForTest =>
        ShouldReplaceSales(0) &&
        !ShouldReplaceSales(25) &&
        AdvanceDownloadCursor(25, 30, []) == 30 &&
        AdvanceDownloadCursor(30, 30, [new Sale { Id = 31 }]) == 31;

    /// <summary>
    /// A cursor of 0 or below means this terminal has never pulled before.
    /// </summary>
    private static bool ShouldReplaceSales(int afterSaleId) =>
        afterSaleId <= 0;

    /// <summary>
    /// The cursor never moves backward. For example, (25, 30, no sales) gives max(max(25, 25), 30)
    /// = 30, and (30, 30, sale 31) gives max(max(30, 31), 30) = 31. A missing max_sale_id reads as
    /// 0 and so never lowers the result.
    /// </summary>
    private static int AdvanceDownloadCursor(int afterSaleId, int responseMaxSaleId, IList<Sale> sales)
    {
        var maxSaleInBatch = sales == null || sales.Count == 0 ? afterSaleId : sales.Max(item => item.Id);
        return Math.Max(Math.Max(afterSaleId, maxSaleInBatch), responseMaxSaleId);
    }

    public static async Task<string> CompleteSaleAsync(IList<SaleLine> lines, string paymentType, DateTime saleDate)
    {
        // A fresh 32-hex-digit id is generated on every call. A retry should therefore use the
        // overload below with the stored id, so that it is not treated as a new sale.
        return await CompleteSaleAsync(lines, paymentType, saleDate, Guid.NewGuid().ToString("N"));
    }

    /// <summary>
    /// Выполняет продажу в общем облаке с заранее зарезервированным requestId.
    /// Локальная SQLite-очередь использует этот же идентификатор, чтобы повтор
    /// операции после потери интернета не создал вторую продажу.
    /// </summary>
    public static async Task<string> CompleteSaleAsync(IList<SaleLine> lines, string paymentType, DateTime saleDate, string requestId)
    {
        // The checks run in this order: disabled, then an empty cart, then a blank request id.
        // Each one throws before any network call is made.
        if (!IsEnabled)
            throw new InvalidOperationException("Общая касса не подключена к облаку.");
        if (lines == null || lines.Count == 0)
            throw new InvalidOperationException("Корзина пуста.");
        if (string.IsNullOrWhiteSpace(requestId))
            throw new InvalidOperationException("Не указан номер операции синхронизации.");

        var saleItems = lines.Select(line => new SharedSaleItem
        {
            ProductId = line.ProductId,
            ProductName = line.ProductName ?? string.Empty,
            Quantity = line.Quantity,
            TotalPrice = line.TotalPrice
        }).ToList();

        var settings = AppSettingsService.Current;
        // The machine code identifies the terminal. System.Text.Json writes saleDate as an ISO
        // 8601 string.
        var responseJson = await PostAsync("pos_complete_sale", new
        {
            p_store_code = settings.CloudStoreCode,
            p_sync_secret = settings.CloudSyncSecret,
            p_request_id = requestId,
            p_terminal_id = LicenseService.MachineCode,
            p_payment_type = paymentType,
            p_sale_date = saleDate,
            p_items = saleItems
        });
        var response = JsonSerializer.Deserialize<SharedSaleResponse>(responseJson, JsonOptions);
        if (response?.Ok != true)
            throw new InvalidOperationException("Облако не подтвердило продажу.");
        // The server's echoed id takes precedence. The id that was sent is returned only when the
        // response leaves request_id null.
        return response.RequestId ?? requestId;
    }

    public static async Task SaveProductAsync(Product product, int previousQuantity, bool isNew)
    {
        if (!IsEnabled) return;
        // The null check comes after the IsEnabled check, so a null product is silently ignored
        // when sharing is off.
        if (product == null) throw new ArgumentNullException(nameof(product));

        var settings = AppSettingsService.Current;
        await PostAsync("pos_save_product", new
        {
            p_store_code = settings.CloudStoreCode,
            p_sync_secret = settings.CloudSyncSecret,
            p_local_id = product.Id,
            p_name = product.Name,
            p_barcode = product.Barcode,
            p_price = product.Price,
            p_quantity_delta = isNew ? product.Quantity : product.Quantity - previousQuantity,
            p_is_new = isNew
        });
    }

    /// <summary>
    /// Применяет складскую операцию к общей базе атомарно, с той же идемпотентностью,
    /// что и у продажи. Это защищает синхронизацию, если две кассы одновременно откроют
    /// карточку одного товара или по сети дойдёт повтор старой операции.
    /// </summary>
    public static async Task ApplyInventoryChangeAsync(
        string requestId,
        string operation,
        int localId,
        string name,
        string barcode,
        decimal price,
        int quantity)
    {
        // The arguments are forwarded unchecked; any validation of the operation or the quantity
        // is left to the server function.
        if (!IsEnabled) return;

        var settings = AppSettingsService.Current;
        await PostAsync("pos_apply_inventory_change", new
        {
            p_store_code = settings.CloudStoreCode,
            p_sync_secret = settings.CloudSyncSecret,
            p_request_id = requestId,
            p_operation = operation,
            p_local_id = localId,
            p_name = name,
            p_barcode = barcode,
            p_price = price,
            p_quantity = quantity
        });
    }

    public static async Task DeleteProductAsync(int productId)
    {
        // The product is identified only by its local id within the configured store.
        if (!IsEnabled) return;
        var settings = AppSettingsService.Current;
        await PostAsync("pos_delete_product", new
        {
            p_store_code = settings.CloudStoreCode,
            p_sync_secret = settings.CloudSyncSecret,
            p_local_id = productId
        });
    }

    /// <summary>
    /// Отправляет возврат в общую облачную базу. Это не обычная строка в sales:
    /// старые версии приложения не выводят её в список действующих продаж и не
    /// считают выручку, а остатки в SQLite и Supabase корректно возвращаются в
    /// одной транзакции.
    /// </summary>
    public static async Task ReturnSaleAsync(SaleReceipt receipt, IList<SaleReceiptItem> receiptItems, DateTime returnDate)
    {
        // When sharing is off, the method returns before validation, so an empty receipt does not
        // throw in that case.
        if (!IsEnabled) return;
        if (receipt == null || receiptItems == null || receiptItems.Count == 0)
            throw new InvalidOperationException("В чеке нет товаров для возврата.");

        var settings = AppSettingsService.Current;
        var items = receiptItems.Select(item => new SharedSaleItem
        {
            ProductId = item.ProductId,
            ProductName = item.ProductName ?? string.Empty,
            Quantity = item.Quantity,
            TotalPrice = item.LineTotal
        }).ToList();
        // The id is derived from the machine code with hyphens removed and the receipt id. Sending
        // the return for the same receipt again from the same terminal therefore repeats the same
        // request id.
        var requestId = "return-" + LicenseService.MachineCode.Replace("-", "") + "-" + receipt.Id;

        await PostAsync("pos_return_sale", new
        {
            p_store_code = settings.CloudStoreCode,
            p_sync_secret = settings.CloudSyncSecret,
            p_return_request_id = requestId,
            p_terminal_id = LicenseService.MachineCode,
            p_payment_type = receipt.PaymentType,
            p_return_date = returnDate,
            p_items = items
        });
    }

    /// <summary>
    /// Only the scheme and authority of the configured endpoint are kept; any path or query in it
    /// is discarded and replaced by /rest/v1/rpc/ plus the function name.
    /// </summary>
    private static async Task<string> PostAsync(string functionName, object payload)
    {
        var settings = AppSettingsService.Current;
        var endpoint = new Uri(settings.CloudSyncEndpoint);
        var rpcUrl = $"{endpoint.Scheme}://{endpoint.Authority}/rest/v1/rpc/{functionName}";
        // No naming policy is set, so the anonymous objects' p_-prefixed property names are sent
        // exactly as written.
        var json = JsonSerializer.Serialize(payload, JsonOptions);

        using var request = new HttpRequestMessage(HttpMethod.Post, rpcUrl);
        // The same trimmed API key is sent both as the apikey header and as the bearer token.
        request.Headers.TryAddWithoutValidation("apikey", settings.CloudApiKey.Trim());
        request.Headers.TryAddWithoutValidation("Authorization", $"Bearer {settings.CloudApiKey.Trim()}");
        request.Content = new StringContent(json, Encoding.UTF8, "application/json");

        using var response = await Http.SendAsync(request);
        // The body is read before the status check so that the error text is available to
        // ReadFriendlyError.
        var body = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException(ReadFriendlyError(body));
        return body;
    }

    /// <summary>
    /// Takes the message either from a JSON string root or from a "message" property. If parsing
    /// fails, or the root is neither a string nor an object, the exception is swallowed and the
    /// whole raw body is used instead.
    /// </summary>
    private static string ReadFriendlyError(string json)
    {
        var raw = string.Empty;
        try
        {
            using var document = JsonDocument.Parse(json);
            if (document.RootElement.ValueKind == JsonValueKind.String)
                raw = document.RootElement.GetString() ?? string.Empty;
            else if (document.RootElement.TryGetProperty("message", out var msg))
                raw = msg.GetString() ?? string.Empty;
        }
        catch { }
        if (string.IsNullOrWhiteSpace(raw)) raw = json ?? string.Empty;

        // The checks are case-insensitive and the first match wins. Any text that matches none of
        // them, including an empty body, gets the generic no-connection message.
        if (raw.IndexOf("Insufficient stock", StringComparison.OrdinalIgnoreCase) >= 0)
            return "На общем складе недостаточно товара. Обновите склад и проверьте корзину.";
        if (raw.IndexOf("Invalid store", StringComparison.OrdinalIgnoreCase) >= 0)
            return "Не удалось подтвердить доступ к общему магазину.";
        if (raw.IndexOf("exceed_egress_quota", StringComparison.OrdinalIgnoreCase) >= 0 ||
            raw.IndexOf("restricted", StringComparison.OrdinalIgnoreCase) >= 0)
            return "Облако Supabase временно ограничено: превышен месячный лимит трафика. " +
                   "Продажа сохранена на компьютере и будет отправлена автоматически после восстановления облака.";
        return "Нет связи с общей кассой. Продажа не проведена — проверьте интернет и повторите.";
    }

    /// <summary>
    /// Maps the snake_case JSON of the pull response. A field missing from the response keeps its
    /// CLR default: false, null or 0.
    /// </summary>
    private sealed class SnapshotResponse
    {
        [System.Text.Json.Serialization.JsonPropertyName("ok")]
        public bool Ok { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("store")]
        public SnapshotStore? Store { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("products")]
        public List<SnapshotProduct>? Products { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("sales")]
        public List<SnapshotSale>? Sales { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("max_sale_id")]
        public int MaxSaleId { get; set; }
    }

    private sealed class SnapshotStore
    {
        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public string? Name { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("currency")]
        public string? Currency { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("low_stock_threshold")]
        public int LowStockThreshold { get; set; }
    }

    private sealed class SnapshotProduct
    {
        [System.Text.Json.Serialization.JsonPropertyName("local_id")]
        public int LocalId { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public string? Name { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("barcode")]
        public string? Barcode { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("price")]
        public decimal Price { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("quantity")]
        public int Quantity { get; set; }
    }

    private sealed class SnapshotSale
    {
        [System.Text.Json.Serialization.JsonPropertyName("local_id")]
        public int LocalId { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("product_name")]
        public string? ProductName { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("total_price")]
        public decimal TotalPrice { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("payment_type")]
        public string? PaymentType { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("sale_date")]
        public DateTime SaleDate { get; set; }
    }

    /// <summary>
    /// Serves as the item shape both for completed sales and for returns. For returns, TotalPrice
    /// carries the receipt line total.
    /// </summary>
    private sealed class SharedSaleItem
    {
        [System.Text.Json.Serialization.JsonPropertyName("product_id")]
        public int ProductId { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("product_name")]
        public string? ProductName { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("quantity")]
        public int Quantity { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("total_price")]
        public decimal TotalPrice { get; set; }
    }

    /// <summary>
    /// RequestId may be null; CompleteSaleAsync then falls back to the id it sent.
    /// </summary>
    private sealed class SharedSaleResponse
    {
        [System.Text.Json.Serialization.JsonPropertyName("ok")]
        public bool Ok { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("request_id")]
        public string? RequestId { get; set; }
    }
}
