// Starts the cloud stand-in (CloudStandInServer.cs) on https://127.0.0.1:<port> with one store,
// until Ctrl+C.
//   dotnet run --project stubs/CloudStandIn -- [--port 8443] [--cert /tmp/cloud-standin.pem]
// Clients trust it when started with SSL_CERT_FILE set to the --cert file.
using CloudStandIn;

var port = 8443;
var certificatePath = Path.Combine(Path.GetTempPath(), "cloud-standin.pem");
for (var i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
    else if (args[i] == "--cert") certificatePath = Path.GetFullPath(args[i + 1]);
    else throw new ArgumentException("Unknown option " + args[i]);
}

var store = new StandInStore("demo-shop", "stand-in-sync-secret-0123456789", "owner@demo.local", "owner-password") { Name = "Demo shop" };
await using var server = await CloudStandInServer.StartAsync(port, certificatePath, "stand-in-api-key", [store]);
// Wine matches the certificate's names only against DNS names, so the settings say localhost.
var address = $"https://localhost:{new Uri(server.BaseAddress).Port}";
Console.WriteLine($"""
    Cloud stand-in on {address} (certificate: {certificatePath})
      till:  CloudSyncEndpoint={address}{CloudStandInServer.UploadPath}  CloudStoreCode={store.Code}
             CloudSyncSecret={store.Secret}  CloudApiKey=stand-in-api-key
      owner: CloudMirrorSupabaseUrl={address}  CloudMirrorAnonKey=stand-in-api-key
             CloudMirrorEmail={store.OwnerEmail}  CloudMirrorPassword={store.OwnerPassword}
    """);
await server.WaitForShutdownAsync();
