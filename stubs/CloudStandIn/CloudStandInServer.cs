// Stand-in for the store's cloud service, which cannot be had here. Written from the program's
// callers (SharedPosService, CloudSyncService, CloudMirrorService); it keeps its stores in memory
// and does the real work behind each call:
//   POST /rest/v1/rpc/pos_*            the seven shared-till functions (sale, stock, return, pulls)
//   POST /functions/v1/shop-sync       the single-till upload of sales and stock
//   POST /auth/v1/token?grant_type=password and GET /rest/v1/{owner_store_access, stores,
//        synced_products, synced_sales} with eq./gt. filters, order, select, limit and offset,
//        for the owner mirror.
// It serves https on 127.0.0.1 only, with a self-signed certificate (SAN localhost, 127.0.0.1)
// made at start and written as PEM to the path it is given.
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace CloudStandIn;

/// <summary>One store of the stand-in, with its sync secret and its owner's login.</summary>
public sealed class StandInStore(string code, string secret, string ownerEmail, string ownerPassword)
{
    public string Code { get; } = code;
    public string Secret { get; } = secret;
    public string OwnerEmail { get; } = ownerEmail;
    public string OwnerPassword { get; } = ownerPassword;
    public string Name { get; set; } = code;
    public string Currency { get; set; } = "UZS";
    public int LowStockThreshold { get; set; } = 3;
    internal string Id { get; } = Guid.NewGuid().ToString();
    internal string OwnerId { get; } = Guid.NewGuid().ToString();
    internal SortedDictionary<int, Dictionary<string, object?>> Products { get; } = new();
    internal SortedDictionary<int, Dictionary<string, object?>> Sales { get; } = new();
    internal HashSet<string> RequestIds { get; } = new(StringComparer.Ordinal);
}

public sealed class CloudStandInServer : IAsyncDisposable
{
    public const string UploadPath = "/functions/v1/shop-sync";
    private static readonly JsonSerializerOptions Plain = new();
    private readonly WebApplication app;
    private readonly string apiKey;
    private readonly List<StandInStore> stores;
    private readonly Dictionary<string, string> tokens = new(StringComparer.Ordinal);
    private readonly object gate = new();

    private CloudStandInServer(WebApplication app, string apiKey, List<StandInStore> stores)
    {
        this.app = app;
        this.apiKey = apiKey;
        this.stores = stores;
    }

    /// <summary>https://127.0.0.1:port, without a trailing slash.</summary>
    public string BaseAddress { get; private set; } = string.Empty;

    /// <summary>Port 0 picks a free port; BaseAddress tells which.</summary>
    public static async Task<CloudStandInServer> StartAsync(int port, string certificatePath, string apiKey, IEnumerable<StandInStore> stores)
    {
        var certificate = CreateCertificate(certificatePath);
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port, listen => listen.UseHttps(certificate)));
        var server = new CloudStandInServer(builder.Build(), apiKey, stores.ToList());
        server.app.MapPost("/rest/v1/rpc/{function}", (string function, HttpRequest request) => server.Handle(request, body => server.Rpc(function, body)));
        server.app.MapPost(UploadPath, (HttpRequest request) => server.Handle(request, server.Upload));
        server.app.MapPost("/auth/v1/token", (HttpRequest request) => request.Query["grant_type"] == "password"
            ? server.Handle(request, server.Login)
            : Task.FromResult(Error(400, "Unsupported grant type")));
        server.app.MapGet("/rest/v1/{table}", (string table, HttpRequest request) => server.Handle(request, _ => server.Read(table, request)));
        await server.app.StartAsync();
        server.BaseAddress = server.app.Urls.First().TrimEnd('/');
        return server;
    }

    public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();

    public async ValueTask DisposeAsync()
    {
        await app.StopAsync();
        await app.DisposeAsync();
    }

    /// <summary>
    /// Checks the apikey header, reads the JSON body (if any) and runs the call under one lock.
    /// </summary>
    private async Task<IResult> Handle(HttpRequest request, Func<JsonElement, IResult> call)
    {
        if (request.Headers["apikey"] != apiKey) return Error(401, "Invalid API key");
        var body = default(JsonElement);
        if (request.ContentLength is > 0 || request.Headers.TransferEncoding.Count > 0)
        {
            try { body = (await JsonDocument.ParseAsync(request.Body)).RootElement; }
            catch (JsonException) { return Error(400, "Invalid JSON body"); }
        }
        lock (gate) return call(body);
    }

    private IResult Rpc(string function, JsonElement body)
    {
        var store = FindStore(Text(body, "p_store_code"), Text(body, "p_sync_secret"));
        if (store == null) return Error(400, "Invalid store code or sync secret");
        switch (function)
        {
            case "pos_get_snapshot":
                return Snapshot(store, 0);
            case "pos_get_delta":
                return Snapshot(store, body.GetProperty("p_after_sale_id").GetInt32());
            case "pos_complete_sale":
            {
                var requestId = Text(body, "p_request_id");
                // A repeated request id is the same sale sent again: it is confirmed, not kept twice.
                if (store.RequestIds.Contains(requestId)) return Ok(new { ok = true, request_id = requestId });
                var items = body.GetProperty("p_items").EnumerateArray().ToList();
                foreach (var wanted in items.GroupBy(item => item.GetProperty("product_id").GetInt32()))
                {
                    var needed = wanted.Sum(item => item.GetProperty("quantity").GetInt32());
                    if (!store.Products.TryGetValue(wanted.Key, out var product) || (int)product["quantity"]! < needed)
                        return Error(400, "Insufficient stock for product " + wanted.Key);
                }
                foreach (var item in items)
                {
                    var product = store.Products[item.GetProperty("product_id").GetInt32()];
                    product["quantity"] = (int)product["quantity"]! - item.GetProperty("quantity").GetInt32();
                    AddSale(store, store.Sales.Count == 0 ? 1 : store.Sales.Keys.Max() + 1, Text(item, "product_name"),
                        item.GetProperty("total_price").GetDecimal(), Text(body, "p_payment_type"), Text(body, "p_sale_date"));
                }
                store.RequestIds.Add(requestId);
                return Ok(new { ok = true, request_id = requestId });
            }
            case "pos_save_product":
            {
                var id = body.GetProperty("p_local_id").GetInt32();
                var delta = body.GetProperty("p_quantity_delta").GetInt32();
                var previous = !body.GetProperty("p_is_new").GetBoolean() && store.Products.TryGetValue(id, out var existing) ? (int)existing["quantity"]! : 0;
                PutProduct(store, id, Text(body, "p_name"), Text(body, "p_barcode"), body.GetProperty("p_price").GetDecimal(), previous + delta);
                return Ok(new { ok = true });
            }
            case "pos_apply_inventory_change":
            {
                var requestId = Text(body, "p_request_id");
                if (!store.RequestIds.Add(requestId)) return Ok(new { ok = true });
                var id = body.GetProperty("p_local_id").GetInt32();
                if (Text(body, "p_operation") == "Delete") store.Products.Remove(id);
                else PutProduct(store, id, Text(body, "p_name"), Text(body, "p_barcode"), body.GetProperty("p_price").GetDecimal(), body.GetProperty("p_quantity").GetInt32());
                return Ok(new { ok = true });
            }
            case "pos_delete_product":
                store.Products.Remove(body.GetProperty("p_local_id").GetInt32());
                return Ok(new { ok = true });
            case "pos_return_sale":
            {
                // A return puts the stock back once per return request id. It is not a sales row.
                if (!store.RequestIds.Add(Text(body, "p_return_request_id"))) return Ok(new { ok = true });
                foreach (var item in body.GetProperty("p_items").EnumerateArray())
                    if (store.Products.TryGetValue(item.GetProperty("product_id").GetInt32(), out var product))
                        product["quantity"] = (int)product["quantity"]! + item.GetProperty("quantity").GetInt32();
                return Ok(new { ok = true });
            }
            default:
                return Error(404, "Could not find the function " + function);
        }
    }

    /// <summary>Every product, and the sales after the cursor.</summary>
    private static IResult Snapshot(StandInStore store, int afterSaleId) => Ok(new
    {
        ok = true,
        store = new { name = store.Name, currency = store.Currency, low_stock_threshold = store.LowStockThreshold },
        products = store.Products.Values.Select(Columns("local_id", "name", "barcode", "price", "quantity")),
        sales = store.Sales.Where(pair => pair.Key > afterSaleId).Select(pair => pair.Value).Select(Columns("local_id", "product_name", "total_price", "payment_type", "sale_date")),
        max_sale_id = store.Sales.Count == 0 ? 0 : store.Sales.Keys.Max()
    });

    /// <summary>
    /// The single-till upload: a products list replaces the store's stock, sales are kept by their
    /// local id (a repeated row replaces itself), and the store object renames the store.
    /// </summary>
    private IResult Upload(JsonElement body)
    {
        var store = FindStore(Text(body, "store_code"), Text(body, "sync_secret"));
        if (store == null) return Error(400, "Invalid store code or sync secret");
        if (body.TryGetProperty("store", out var info) && info.ValueKind == JsonValueKind.Object)
        {
            if (Text(info, "name") is { Length: > 0 } name) store.Name = name;
            if (Text(info, "currency") is { Length: > 0 } currency) store.Currency = currency;
            if (info.TryGetProperty("low_stock_threshold", out var threshold)) store.LowStockThreshold = threshold.GetInt32();
        }
        if (body.TryGetProperty("products", out var products) && products.ValueKind == JsonValueKind.Array)
        {
            store.Products.Clear();
            foreach (var item in products.EnumerateArray())
                PutProduct(store, item.GetProperty("local_id").GetInt32(), Text(item, "name"), Text(item, "barcode"), item.GetProperty("price").GetDecimal(), item.GetProperty("quantity").GetInt32());
        }
        if (body.TryGetProperty("sales", out var sales) && sales.ValueKind == JsonValueKind.Array)
            foreach (var item in sales.EnumerateArray())
                AddSale(store, item.GetProperty("local_id").GetInt32(), Text(item, "product_name"), item.GetProperty("total_price").GetDecimal(), Text(item, "payment_type"), Text(item, "sale_date"));
        return Ok(new { ok = true });
    }

    private IResult Login(JsonElement body)
    {
        var email = Text(body, "email");
        var store = stores.FirstOrDefault(item => string.Equals(item.OwnerEmail, email, StringComparison.OrdinalIgnoreCase) && item.OwnerPassword == Text(body, "password"));
        if (store == null) return Error(400, "Invalid login credentials");
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
        tokens[token] = store.OwnerId;
        // The token is kept in memory with no expiry and stays valid until the server stops,
        // although expires_in tells the client 3600 seconds; under OAuth 2.0 that field is the
        // token's lifetime, after which a server that keeps to it stops accepting the token.
        return Ok(new { access_token = token, token_type = "bearer", expires_in = 3600, user = new { id = store.OwnerId, email = store.OwnerEmail } });
    }

    /// <summary>
    /// The four tables the owner mirror reads, limited to the stores of the signed-in owner, with
    /// column=eq.value / column=gt.number filters, order=column.asc|desc, select, limit and offset.
    /// </summary>
    private IResult Read(string table, HttpRequest request)
    {
        var bearer = request.Headers.Authorization.ToString();
        // The scheme must be written exactly as "Bearer " with that case and one space; HTTP
        // treats the authentication scheme name as case-insensitive, so a header such as "bearer
        // abc" that a standard server accepts gets 401 here.
        if (!bearer.StartsWith("Bearer ", StringComparison.Ordinal) || !tokens.TryGetValue(bearer[7..], out var ownerId))
            return Error(401, "JWT expired or invalid");
        var owned = stores.Where(store => store.OwnerId == ownerId).ToList();
        IEnumerable<Dictionary<string, object?>> rows = table switch
        {
            "owner_store_access" => owned.Select(store => new Dictionary<string, object?> { ["owner_id"] = ownerId, ["store_id"] = store.Id }),
            "stores" => owned.Select(store => new Dictionary<string, object?>
            {
                ["id"] = store.Id, ["name"] = store.Name, ["code"] = store.Code, ["currency"] = store.Currency, ["low_stock_threshold"] = store.LowStockThreshold
            }),
            "synced_products" => owned.SelectMany(store => store.Products.Values.Select(row => new Dictionary<string, object?>(row) { ["store_id"] = store.Id })),
            "synced_sales" => owned.SelectMany(store => store.Sales.Values.Select(row => new Dictionary<string, object?>(row) { ["store_id"] = store.Id })),
            _ => null!
        };
        if (rows == null) return Error(404, "relation public." + table + " does not exist");
        foreach (var (column, value) in request.Query.Where(pair => pair.Key is not ("select" or "order" or "limit" or "offset")).Select(pair => (pair.Key, pair.Value.ToString())))
        {
            if (value.StartsWith("eq.", StringComparison.Ordinal))
                rows = rows.Where(row => string.Equals(Convert.ToString(row.GetValueOrDefault(column), CultureInfo.InvariantCulture), value[3..], StringComparison.Ordinal));
            else if (value.StartsWith("gt.", StringComparison.Ordinal) && decimal.TryParse(value[3..], NumberStyles.Number, CultureInfo.InvariantCulture, out var bound))
                rows = rows.Where(row => Convert.ToDecimal(row.GetValueOrDefault(column), CultureInfo.InvariantCulture) > bound);
            else
                return Error(400, "Unsupported filter " + column + "=" + value);
        }
        if (request.Query["order"].ToString() is { Length: > 0 } order)
        {
            var parts = order.Split('.');
            rows = parts.Length > 1 && parts[1] == "desc"
                ? rows.OrderByDescending(row => row.GetValueOrDefault(parts[0]))
                : rows.OrderBy(row => row.GetValueOrDefault(parts[0]));
        }
        if (int.TryParse(request.Query["offset"], out var offset)) rows = rows.Skip(offset);
        if (int.TryParse(request.Query["limit"], out var limit)) rows = rows.Take(limit);
        var select = request.Query["select"].ToString();
        var columns = string.IsNullOrEmpty(select) || select == "*" ? null : select.Split(',');
        return Ok(rows.Select(row => columns == null ? row : Columns(columns)(row)).ToList());
    }

    private StandInStore? FindStore(string code, string secret) =>
        stores.FirstOrDefault(store => store.Code == code && store.Secret == secret);

    private static void PutProduct(StandInStore store, int id, string name, string barcode, decimal price, int quantity) =>
        store.Products[id] = new Dictionary<string, object?> { ["local_id"] = id, ["name"] = name, ["barcode"] = barcode, ["price"] = price, ["quantity"] = quantity };

    private static void AddSale(StandInStore store, int id, string productName, decimal total, string paymentType, string saleDate) =>
        store.Sales[id] = new Dictionary<string, object?> { ["local_id"] = id, ["product_name"] = productName, ["total_price"] = total, ["payment_type"] = paymentType, ["sale_date"] = saleDate };

    private static Func<Dictionary<string, object?>, Dictionary<string, object?>> Columns(params string[] names) =>
        row => names.ToDictionary(name => name, name => row.GetValueOrDefault(name));

    private static string Text(JsonElement body, string name) =>
        body.ValueKind == JsonValueKind.Object && body.TryGetProperty(name, out var value) && value.ValueKind != JsonValueKind.Null
            ? (value.ValueKind == JsonValueKind.String ? value.GetString()! : value.GetRawText())
            : string.Empty;

    private static IResult Ok(object value) => Results.Json(value, Plain);

    private static IResult Error(int status, string message) => Results.Json(new { message }, Plain, statusCode: status);

    private static X509Certificate2 CreateCertificate(string pemPath)
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("localhost");
        names.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new System.Security.Cryptography.Oid("1.3.6.1.5.5.7.3.1")], false));
        // Windows and Wine trust a self-signed certificate as its own root only as a CA that may sign.
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.KeyCertSign, true));
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddDays(30));
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(pemPath))!);
        File.WriteAllText(pemPath, certificate.ExportCertificatePem());
        // Kestrel takes the certificate with its key from a PKCS#12 copy.
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pkcs12), null);
    }
}
