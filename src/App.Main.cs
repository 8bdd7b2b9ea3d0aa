/*
 * Main is the process entry point. It sets the thread culture, then compares the first
 * command-line argument with a long chain of switches. Each matching branch runs one check,
 * preview render or dump, writes a small key=value report, a PNG or an ".error.txt" file, and
 * returns. When nothing matches, the normal start-up runs: it ensures the shortcut, instruction
 * library and licence, starts cloud sync or the owner mirror, and runs the cashier window as the
 * main window. Many branches change the shared AppSettingsService.Current in memory, and a few
 * save it; the private helpers at the end walk window trees for text and build the sample receipt
 * shared by previews and checks.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Threading;
using AlnoNor.Database;
using AlnoNor.Services;
using AlnoNor.Infrastructure;
using AlnoNor.Controls;
using AlnoNor.Models;
using AlnoNor.Views;

namespace AlnoNor
{
    public sealed partial class App : Application
    {
        /// <summary>
        /// WPF windows and the dispatcher require a single-threaded apartment, which this attribute
        /// sets for the entry thread.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // The culture is set before any branch runs, so every self-test and preview formats
            // numbers and dates the ru-RU way (decimal comma) unless it passes InvariantCulture.
            // This affects only this thread. Thread-pool continuations of the async calls awaited
            // below keep the process default culture.
            var culture = CultureInfo.GetCultureInfo("ru-RU");
            Thread.CurrentThread.CurrentCulture = culture;
            // The UI culture is set to the same ru-RU culture. It governs which localized
            // resources are looked up on this thread, while CurrentCulture above governs number
            // and date formatting, so both agree for every branch below.
            Thread.CurrentThread.CurrentUICulture = culture;
            // Every switch is matched only against args[0], case-insensitively, and each branch
            // ends in return, so exactly one branch runs. Only plain or --show-* starts reach the
            // normal start-up at the end. Later arguments are positional and differ by switch:
            // most take the output path in args[1], but some take an input there and the output in
            // args[2].
            if (args.Length > 0 && string.Equals(args[0], "--dump-original-theme", StringComparison.OrdinalIgnoreCase))
            {
                // Without a second argument the dump goes to a fixed file in the program's base
                // directory. A path that is given is used as written, so a relative one resolves
                // against the process's current directory, not the base directory.
                string dumpPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "original-theme.txt");
                // The whole dump, including the final file write, sits inside the try. Any
                // failure, from loading the XAML to writing the list, is caught and turned into
                // the exception text written at the same path.
                try
                {
                    // WPF allows one Application object per AppDomain. Every branch creates at
                    // most one App and returns right away, so none of them collides with the App
                    // the normal start-up creates at the end.
                    var app = new App();
                    // This App is not passed through InitializeComponent. Its resources come only
                    // from this Load call, so the dump shows what that XAML alone defines.
                    BamlConnector.Load(app, "/AlnoNor;component/app.xaml");
                    // The key array fixes both which brushes appear in the dump and the order of
                    // the lines in the file. A brush that exists in the dictionary but is not
                    // named here is never written.
                    var keys = new[]
                    {
                        "AppBackgroundBrush", "BrandBrush", "BrandButtonBrush", "HeaderGradientBrush",
                        "HeaderTextBrush", "HeaderMutedBrush", "StatusSurfaceBrush", "StatusBorderBrush",
                        "InkBrush", "MutedBrush", "PanelBrush", "PanelGradientBrush", "PanelRimBrush",
                        "InputBrush", "LineBrush", "GlassBrush", "ScannerPlateBrush", "ScannerAccentBrush",
                        "SelectionBrush", "SuccessBrush", "WarningBrush", "DangerBrush",
                        "SuccessButtonBrush", "DangerButtonBrush", "SlateButtonBrush", "SlateButtonTextBrush",
                        "VioletButtonBrush"
                    };
                    // One line is collected per key, in the same order as the key array, and all
                    // lines are written together once the loop ends.
                    var lines = new List<string>();
                    foreach (var key in keys)
                    {
                        // A key the dictionary lacks is written as "missing" rather than throwing,
                        // so one absent brush does not stop the rest of the dump.
                        var resource = app.Resources.Contains(key) ? app.Resources[key] : null;
                        // A solid brush is written as a single colour in the hex form
                        // PremiumThemeService.ToHex produces, for example AppBackgroundBrush
                        // followed by one colour value after the equals sign.
                        if (resource is SolidColorBrush solid)
                            lines.Add(key + "=" + PremiumThemeService.ToHex(solid.Color));
                        else if (resource is LinearGradientBrush gradient)
                        {
                            // Only stop colours are collected, in the order of the GradientStops
                            // collection. Offsets and the gradient's direction are not written, so
                            // two gradients with the same colours at different positions dump the
                            // same line.
                            var stops = new List<string>();
                            foreach (var gradientStop in gradient.GradientStops)
                                stops.Add(PremiumThemeService.ToHex(gradientStop.Color));
                            // A gradient is written as its stop colours joined with "->", in stop
                            // order, for example #112233->#445566.
                            lines.Add(key + "=" + string.Join("->", stops.ToArray()));
                        }
                        else
                            lines.Add(key + "=" + (resource == null ? "missing" : resource.GetType().FullName));
                    }

                    // WriteAllLines creates the file or overwrites an existing one, so a dump from
                    // an earlier run at the same path is replaced rather than appended to.
                    File.WriteAllLines(dumpPath, lines.ToArray());
                }
                catch (Exception ex)
                {
                    // On failure the exception text replaces the dump at the same path, so the
                    // file always holds either the list or the error.
                    File.WriteAllText(dumpPath, ex.ToString());
                }
                // This return keeps the dump from reaching any other switch or the normal
                // start-up, which would otherwise create a second App.
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--self-test", StringComparison.OrdinalIgnoreCase))
            {
                // Like almost every branch below, the report path comes from args[1] and otherwise
                // falls back to a fixed file name inside the program's base directory.
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "self-test.txt");
                try
                {
                    // The repository is created inside the try, so any exception raised while
                    // constructing it or counting rows becomes a status=error report instead of
                    // ending the process with an unhandled exception.
                    var repository = new ShopRepository();
                    // The report holds exactly three CRLF-terminated lines: status=ok, then the
                    // product count and the sale count as plain integers. Status is ok whenever
                    // both counts were read, whatever their values.
                    File.WriteAllText(outputPath, "status=ok\r\nproducts=" + repository.CountProducts() + "\r\nsales=" + repository.CountSales() + "\r\n");
                }
                catch (Exception ex)
                {
                    // Concatenating the exception calls its ToString, so the report carries the
                    // exception type, message and stack trace after the status line.
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--desktop-shortcut-self-test", StringComparison.OrdinalIgnoreCase))
            {
                // This switch takes two paths: the report file in args[1] and the folder to treat
                // as the desktop in args[2].
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "desktop-shortcut-self-test.txt");
                // Without args[2] the desktop folder is a Desktop folder beside the report file.
                // For a report at C:\t\r.txt it becomes C:\t\Desktop; GetFullPath first makes a
                // relative report path absolute so GetDirectoryName has a folder to return.
                string desktopPath = args.Length > 2
                    ? args[2]
                    : Path.Combine(Path.GetDirectoryName(Path.GetFullPath(outputPath)), "Desktop");
                try
                {
                    // Ensure is given the folder explicitly and returns the icon path it used. The
                    // normal start-up calls the same method with null, so this branch exercises it
                    // against a chosen folder instead.
                    string icon = DesktopShortcutService.Ensure(desktopPath);
                    // The shortcut's file name is fixed, so the check looks for exactly this file
                    // inside the given desktop folder after Ensure has run.
                    string shortcut = Path.Combine(desktopPath, "ALNONOR.lnk");
                    // The run passes only when the shortcut file exists and the icon path is
                    // non-blank, exists and ends in .ico. A null icon fails at IsNullOrWhiteSpace,
                    // so File.Exists and EndsWith are never reached with null.
                    bool valid = File.Exists(shortcut) && !string.IsNullOrWhiteSpace(icon) &&
                                 File.Exists(icon) && icon.EndsWith(".ico", StringComparison.OrdinalIgnoreCase);
                    // The report lists the status, the full shortcut path and the icon path. A
                    // null icon path is written as the word missing rather than as an empty value.
                    File.WriteAllText(outputPath,
                        "status=" + (valid ? "ok" : "error") + "\r\n" +
                        "shortcut=" + shortcut + "\r\n" +
                        "icon=" + (icon ?? "missing") + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--barcode-self-test", StringComparison.OrdinalIgnoreCase))
            {
                // The report goes to args[1] or to a default file in the base directory; this
                // branch reads no other arguments.
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "barcode-self-test.txt");
                try
                {
                    // These are the smallest four-digit and six-digit numbers. Marking them as
                    // used forces the generator to produce something other than its lowest
                    // candidate of each length. Each check below compares against them.
                    var used = new HashSet<string>(StringComparer.Ordinal) { "1000", "100000" };
                    // The generator gets the wanted length and a predicate that says whether a
                    // candidate is already taken. Passing used.Contains as a method group lets it
                    // consult the live set, so later additions to the set are seen too.
                    string fourDigit = BarcodeGeneratorService.GenerateUniqueNumericCode(4, used.Contains);
                    // The four-digit result is added to the used set, so the six-digit call also
                    // receives it through the Contains callback.
                    used.Add(fourDigit);
                    // With "100000" and the new four-digit code both marked as used, the six-digit
                    // call has to avoid its lowest candidate as well.
                    string sixDigit = BarcodeGeneratorService.GenerateUniqueNumericCode(6, used.Contains);
                    // IsNumericCode is given the expected length with each code, so it checks the
                    // digit content and the size together; a five-digit result for the four-digit
                    // request fails here.
                    bool serviceValid = BarcodeGeneratorService.IsNumericCode(fourDigit, 4) &&
                        BarcodeGeneratorService.IsNumericCode(sixDigit, 6);
                    // When both codes have their requested lengths they cannot be equal, so the
                    // inequality test decides the outcome only if a generator call returned the
                    // wrong length.
                    bool unique = fourDigit != "1000" && sixDigit != "100000" &&
                        !string.Equals(fourDigit, sixDigit, StringComparison.Ordinal);

                    // InitializeComponent loads the application's resources before the add-product
                    // window is constructed, so the window's resource lookups resolve against
                    // them. The theme dump above deliberately skips this call.
                    var app = new App();
                    app.InitializeComponent();
                    // The add-product window is built around a new, empty Product and is never
                    // shown. The test members are called on it directly, and the window is closed
                    // before the report is written.
                    var window = new AddProductWindow(new AlnoNor.Models.Product()) { ShowInTaskbar = false };
                    // These two codes come from the window's own generation path, which does not
                    // receive the used set above, so they are checked only for length and digits,
                    // not for uniqueness against fourDigit or sixDigit.
                    string generatedFour = window.GenerateBarcodeForTest(4);
                    string generatedSix = window.GenerateBarcodeForTest(6);
                    // The window checks pass only when the add-product form exposes its barcode
                    // controls and both generated codes have the requested length and are numeric.
                    bool uiValid = window.BarcodeControlsReadyForTest &&
                        BarcodeGeneratorService.IsNumericCode(generatedFour, 4) &&
                        BarcodeGeneratorService.IsNumericCode(generatedSix, 6);
                    // Close is called on a window that was never shown, which releases it before
                    // the report is written.
                    window.Close();

                    // The status is ok only when the service codes, their uniqueness and the
                    // window checks all pass; each part is also written on its own line so a
                    // failure can be traced.
                    bool valid = serviceValid && unique && uiValid;
                    // unique is lower-cased through ToLowerInvariant, and manual_entry is always
                    // written as enabled, because no step in this branch checks it.
                    File.WriteAllText(outputPath, "status=" + (valid ? "ok" : "error") + "\r\n" +
                        "four_digits=" + fourDigit + "\r\n" +
                        "six_digits=" + sixDigit + "\r\n" +
                        "unique=" + unique.ToString().ToLowerInvariant() + "\r\n" +
                        "manual_entry=enabled\r\n" +
                        "ui_controls=" + (uiValid ? "ok" : "error") + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--currency-self-test", StringComparison.OrdinalIgnoreCase))
            {
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "currency-self-test.txt");
                try
                {
                    // Current is the shared in-memory settings object. Its currency and language
                    // are copied first, so the finally block can put both back once every row has
                    // been formatted.
                    var state = AppSettingsService.Current;
                    string savedCurrency = state.Currency;
                    string savedLanguage = state.Language;
                    // The report lines are collected in memory and written in one call at the end,
                    // after the header lines have been inserted in front of them.
                    var lines = new List<string>();
                    // Case-insensitive set of currency codes: Add returns false on a repeated
                    // code, which fails that row.
                    var symbols = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    // The catalogue must list at least 50 currencies before any row is checked.
                    bool valid = CurrencyCatalogService.All.Count >= 50;
                    try
                    {
                        // Language and currency are changed on the shared settings object itself.
                        // The finally block below restores both even when formatting throws, but
                        // it does not save them.
                        state.Language = "En";
                        // Every catalogue entry is formatted with the same amount, 1234.56, so the
                        // report shows all currencies side by side in the same language.
                        foreach (var definition in CurrencyCatalogService.All)
                        {
                            // The currency is switched on the shared object before formatting,
                            // because FormatMoney receives only the amount and takes the currency
                            // from the current settings.
                            state.Currency = definition.Code;
                            // FormatMoney receives only the amount, so the currency set on Current
                            // just above, together with the English language set before the loop,
                            // decides the text it returns.
                            var formatted = AppSettingsService.FormatMoney(1234.56m);
                            // A row passes only when its code is new, the formatted text is not
                            // blank, and the currency symbol appears somewhere in it
                            // (case-insensitive).
                            bool rowValid = symbols.Add(definition.Code) && !string.IsNullOrWhiteSpace(formatted) &&
                                formatted.IndexOf(definition.Symbol, StringComparison.OrdinalIgnoreCase) >= 0;
                            // The &= keeps valid false once any row fails, while the loop still
                            // formats and records every remaining currency so the report is
                            // complete.
                            valid &= rowValid;
                            // Each row line reads code=formatted text;ok or code=formatted
                            // text;error, so a failing currency can be found directly in the
                            // report.
                            lines.Add(definition.Code + "=" + formatted + ";" + (rowValid ? "ok" : "error"));
                        }

                        // The pound check runs after the loop, so whatever currency the last row
                        // left on Current is replaced with GBP before this amount is formatted.
                        state.Currency = "GBP";
                        string gbp = AppSettingsService.FormatMoney(49.99m);
                        // The pound amount must begin with the symbol and use a dot, as in
                        // "£49.99", even though the thread culture set at the top uses a comma.
                        valid = valid && gbp.StartsWith("£", StringComparison.Ordinal) && gbp.Contains("49.99");
                        // The gbp line goes to index 0 now. The count and status lines inserted
                        // later push it down to third place.
                        lines.Insert(0, "gbp=" + gbp);
                    }
                    finally
                    {
                        // Restoring happens inside this branch before the header lines are added
                        // and the file is written, so the report is produced with the original
                        // currency and language back in memory.
                        state.Currency = savedCurrency;
                        state.Language = savedLanguage;
                    }

                    // Header lines are inserted at index 0 in reverse order, so the file reads
                    // status, count, gbp, then one line per currency.
                    lines.Insert(0, "count=" + CurrencyCatalogService.All.Count);
                    lines.Insert(0, "status=" + (valid ? "ok" : "error"));
                    // WriteAllLines writes status, count, gbp and the per-currency rows, each
                    // ending in the platform line break.
                    File.WriteAllLines(outputPath, lines.ToArray());
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--instructions-layout-self-test", StringComparison.OrdinalIgnoreCase))
            {
                // The report path is args[1]; the folder that should hold the instructions layout
                // can be given in args[2].
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "instructions-layout-self-test.txt");
                // Directory.GetParent on a path that ends in a separator returns that same folder:
                // for "C:\Shop\bin\" it gives "C:\Shop\bin". Trimming the separator first makes it
                // return "C:\Shop", so the default root is the folder that holds the program
                // folder.
                string root = args.Length > 2
                    ? args[2]
                    : Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).FullName;
                try
                {
                    // The combined instruction layout is built and checked under the given root.
                    // The counts that follow only report what is on disk; the pass or fail result
                    // comes from this call alone.
                    bool valid = InstructionLibraryService.EnsureCombinedLayoutAt(root);
                    // The folder name is read from the service, so the counts below look in the
                    // same place where EnsureCombinedLayoutAt built the layout.
                    string directory = Path.Combine(root, InstructionLibraryService.CombinedFolderName);
                    // Each subfolder counts as one language; PDF and MP4 files are counted through
                    // all levels below the instructions folder.
                    int languages = Directory.Exists(directory) ? Directory.GetDirectories(directory).Length : 0;
                    int manuals = Directory.Exists(directory)
                        ? Directory.GetFiles(directory, "*.pdf", SearchOption.AllDirectories).Length
                        : 0;
                    int videos = Directory.Exists(directory)
                        ? Directory.GetFiles(directory, "*.mp4", SearchOption.AllDirectories).Length
                        : 0;
                    // paired repeats the same result as status, lower-cased, next to the three
                    // counts; none of the counts changes the status.
                    File.WriteAllText(outputPath, "status=" + (valid ? "ok" : "error") + "\r\n" +
                        "languages=" + languages + "\r\n" +
                        "manuals=" + manuals + "\r\n" +
                        "videos=" + videos + "\r\n" +
                        "paired=" + valid.ToString().ToLowerInvariant() + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--managed-cloud-repair-self-test", StringComparison.OrdinalIgnoreCase))
            {
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "managed-cloud-repair-self-test.txt");
                try
                {
                    // This branch writes no settings. It only checks the values
                    // AppSettingsService.Current holds once settings have loaded, so it passes
                    // only when that load left cloud sync and multi-terminal on, with the expected
                    // store code, endpoint and secret.
                    var state = AppSettingsService.Current;
                    // A freshly constructed state carries the built-in default API key, and the
                    // loaded key must equal it exactly (ordinal comparison).
                    string defaultApiKey = new AppSettingsState().CloudApiKey;
                    // The store code and endpoint compare case-insensitively, while the API key
                    // and secret compare ordinally, so any change of letter case in either of
                    // those two fails the run.
                    bool valid = state.CloudSyncEnabled &&
                        state.MultiTerminalEnabled &&
                        string.Equals(state.CloudStoreCode, "tashkent-main", StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(state.CloudSyncEndpoint, "https://pos-sync.example/functions/v1/shop-sync", StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(state.CloudApiKey, defaultApiKey, StringComparison.Ordinal) &&
                        string.Equals(state.CloudSyncSecret, "preserve-me", StringComparison.Ordinal);

                    // Each repaired or preserved line repeats one comparison from the pass
                    // condition, lower-cased, so a failed status shows which of the loaded values
                    // did not match.
                    File.WriteAllText(outputPath,
                        "status=" + (valid ? "ok" : "error") + "\r\n" +
                        "enabled=" + state.CloudSyncEnabled.ToString().ToLowerInvariant() + "\r\n" +
                        "multi_terminal=" + state.MultiTerminalEnabled.ToString().ToLowerInvariant() + "\r\n" +
                        "endpoint_repaired=" + string.Equals(state.CloudSyncEndpoint, "https://pos-sync.example/functions/v1/shop-sync", StringComparison.OrdinalIgnoreCase).ToString().ToLowerInvariant() + "\r\n" +
                        "api_key_repaired=" + string.Equals(state.CloudApiKey, defaultApiKey, StringComparison.Ordinal).ToString().ToLowerInvariant() + "\r\n" +
                        "private_secret_preserved=" + string.Equals(state.CloudSyncSecret, "preserve-me", StringComparison.Ordinal).ToString().ToLowerInvariant() + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--offline-first-self-test", StringComparison.OrdinalIgnoreCase))
            {
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "offline-first-self-test.txt");
                // The four flags are captured outside the try so the finally block can put them
                // back, whichever step fails. They are restored in memory only.
                var state = AppSettingsService.Current;
                bool previousMulti = state.MultiTerminalEnabled;
                bool previousCloud = state.CloudSyncEnabled;
                string previousMode = state.WorkstationMode;
                bool previousReceipt = state.ShowReceiptAfterSale;
                try
                {
                    // Both queue storage checks run first and do not stop the run when they fail;
                    // their results are only combined into the status at the end.
                    bool queueValid = OfflineSaleQueueService.ValidateStorageForTest();
                    bool inventoryQueueValid = OfflineInventoryQueueService.ValidateStorageForTest();
                    // A GUID-based barcode keeps repeated runs from hitting a product left behind
                    // by an earlier one.
                    string barcode = "OFFLINE-INVENTORY-" + Guid.NewGuid().ToString("N");
                    // The add-product window is built with null instead of a product and is never
                    // shown. SaveProductForTest drives its save path directly with the four text
                    // values that follow.
                    var addWindow = new AddProductWindow(null);
                    // Name, barcode, price and quantity go in as text, the way the form's fields
                    // hold them. The check below needs the saved product to come back with
                    // quantity 7.
                    bool inventorySaved = addWindow.SaveProductForTest("Offline inventory item",
                        barcode, "12500", "7");
                    // The product is looked up again by barcode through a new repository, so the
                    // check sees what was stored in the database rather than the form's own
                    // object.
                    var repository = new ShopRepository();
                    var product = repository.GetProductByBarcode(barcode);
                    // The &= keeps a failed save false even when the lookup finds a product; with
                    // a successful save it also requires that product to exist with quantity 7.
                    inventorySaved &= product != null && product.Quantity == 7;
                    // The inventory product is deleted right after the check so it does not stay
                    // in stock.
                    if (product != null)
                        repository.DeleteProduct(product.Id);
                    // These three flags are fixed policy checks exposed by each service. The
                    // report turns a true cloudPolicy into the constants 1800, 3 and 24; it does
                    // not read those values from the service.
                    bool cloudPolicy = CloudSyncService.AutomaticRetryValidForTest;
                    bool mirrorPolicy = CloudMirrorService.BandwidthPolicyValidForTest;
                    bool deltaPolicy = SharedPosService.DeltaDownloadPolicyValidForTest;
                    // The sale runs as a shared cashier with cloud sync off. The checks then
                    // expect the sale to land both in the local receipts and in the offline sale
                    // queue, each growing by exactly one.
                    state.MultiTerminalEnabled = true;
                    state.CloudSyncEnabled = false;
                    state.WorkstationMode = "SharedCashier";
                    state.ShowReceiptAfterSale = true;
                    repository = new ShopRepository();
                    // The sale flow needs at least one product in stock. A product with 5 units is
                    // seeded only when none has stock, so a stocked database is left unchanged.
                    if (!repository.GetProducts(null, false).Any(product => product.Quantity > 0))
                    {
                        repository.SaveProduct(new AlnoNor.Models.Product
                        {
                            Name = "Offline-first test",
                            Barcode = "OFFLINE-FIRST-TEST",
                            Price = 10m,
                            Quantity = 5
                        });
                    }

                    // The receipt count and the pending offline queue count are read just before
                    // the window is created and again right after the sale, so the two pairs
                    // bracket the window's sale call.
                    int beforeReceipts = repository.CountReceipts();
                    int beforePending = OfflineSaleQueueService.PendingCount;
                    // The App is created only at this point, after the storage and product-save
                    // checks that ran without it.
                    var app = new App();
                    app.InitializeComponent();
                    // The cashier window is created but never shown; the test member completes one
                    // sale and confirms its receipt on it directly.
                    var window = new CashierWindow();
                    // The stopwatch starts after the window has been constructed, so only the sale
                    // call itself counts toward the time limit.
                    var stopwatch = Stopwatch.StartNew();
                    bool localSale = window.CompleteSaleAndConfirmReceiptForTest();
                    stopwatch.Stop();
                    int afterReceipts = repository.CountReceipts();
                    int afterPending = OfflineSaleQueueService.PendingCount;
                    // The local sale, including the receipt confirmation, must finish within 1500
                    // ms.
                    bool fast = stopwatch.ElapsedMilliseconds < 1500;
                    // Every condition must hold for status=ok: both storage checks, the product
                    // save, the three policies, the local sale, exactly one more receipt, exactly
                    // one more queued sale, and the time limit.
                    bool valid = queueValid && inventoryQueueValid && inventorySaved && cloudPolicy && mirrorPolicy && deltaPolicy && localSale &&
                        afterReceipts == beforeReceipts + 1 &&
                        afterPending == beforePending + 1 && fast;
                    // elapsed_ms is written even when the sale was slow, so the report shows how
                    // far over 1500 ms the run went.
                    File.WriteAllText(outputPath,
                        "status=" + (valid ? "ok" : "error") + "\r\n" +
                        "local_sale=" + localSale.ToString().ToLowerInvariant() + "\r\n" +
                        "elapsed_ms=" + stopwatch.ElapsedMilliseconds + "\r\n" +
                        "receipt_saved=" + (afterReceipts == beforeReceipts + 1).ToString().ToLowerInvariant() + "\r\n" +
                        "queued=" + (afterPending == beforePending + 1).ToString().ToLowerInvariant() + "\r\n" +
                        "queue_storage=" + queueValid.ToString().ToLowerInvariant() + "\r\n" +
                        "inventory_queue_storage=" + inventoryQueueValid.ToString().ToLowerInvariant() + "\r\n" +
                        "inventory_product_save=" + inventorySaved.ToString().ToLowerInvariant() + "\r\n" +
                        "automatic_retry_seconds=" + (cloudPolicy ? "1800" : "error") + "\r\n" +
                        "sync_batch_minutes=" + (cloudPolicy ? "3" : "error") + "\r\n" +
                        "full_snapshot_hours=" + (cloudPolicy ? "24" : "error") + "\r\n" +
                        "owner_mirror_daily=" + mirrorPolicy.ToString().ToLowerInvariant() + "\r\n" +
                        "delta_download=" + deltaPolicy.ToString().ToLowerInvariant() + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                finally
                {
                    // Restoring in finally runs whether the checks passed, failed or threw, so the
                    // four flags are back to their earlier in-memory values before the branch
                    // returns.
                    state.MultiTerminalEnabled = previousMulti;
                    state.CloudSyncEnabled = previousCloud;
                    state.WorkstationMode = previousMode;
                    state.ShowReceiptAfterSale = previousReceipt;
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--cloud-connection-import-self-test", StringComparison.OrdinalIgnoreCase))
            {
                // The cloud connection code or file path comes first and the output path second,
                // unlike most switches. A missing argument is passed to Import as an empty string.
                string codeOrPath = args.Length > 1 ? args[1] : string.Empty;
                // Because the code or path occupies args[1], the report path moves to args[2]
                // here.
                string outputPath = args.Length > 2
                    ? args[2]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cloud-connection-import-self-test.txt");
                try
                {
                    // Import takes one string that may be either a connection code or a file path
                    // and returns the package it read. The checks then compare the settings on
                    // Current with that package's fields.
                    var package = CloudConnectionService.Import(codeOrPath);
                    var state = AppSettingsService.Current;
                    // Import must leave sync enabled, with the store code, endpoint and secret
                    // matching the imported package and a non-blank store name. Codes and
                    // endpoints compare case-insensitively; the secret compares exactly.
                    bool valid = state.CloudSyncEnabled &&
                        string.Equals(state.CloudStoreCode, package.StoreCode, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(state.CloudSyncEndpoint, package.SyncEndpoint, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(state.CloudSyncSecret, package.SyncSecret, StringComparison.Ordinal) &&
                        !string.IsNullOrWhiteSpace(state.StoreName);
                    File.WriteAllText(outputPath,
                        "status=" + (valid ? "ok" : "error") + "\r\n" +
                        "enabled=" + state.CloudSyncEnabled.ToString().ToLowerInvariant() + "\r\n" +
                        "store=" + state.CloudStoreCode + "\r\n" +
                        "endpoint_https=" + state.CloudSyncEndpoint.StartsWith("https://", StringComparison.OrdinalIgnoreCase).ToString().ToLowerInvariant() + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--payment-self-test", StringComparison.OrdinalIgnoreCase))
            {
                // The report path is args[1]; args[2] may hold the --database flag that enables
                // the database part below.
                string outputPath = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "payment-self-test.txt");
                try
                {
                    // The payment encoding rules are checked first without touching the database;
                    // this result alone decides the run unless the database part is requested.
                    bool protocolValid = PaymentTypeService.ValidateForTest();
                    bool databaseValid = true;
                    // The database part runs only when args[2] is "--database", because it writes
                    // a product and a sale into the real shop database.
                    if (args.Length > 2 && string.Equals(args[2], "--database", StringComparison.OrdinalIgnoreCase))
                    {
                        var repository = new ShopRepository();
                        var product = new Product
                        {
                            Name = "Hypermarket payment test",
                            Barcode = "PAYMENT-TEST-210",
                            Price = 100000,
                            Quantity = 3
                        };
                        // Saving the product gives it the Id that the sale line below refers to.
                        repository.SaveProduct(product);
                        // A 100000 sale split into 40000 cash and 60000 card. Today's summary must
                        // show those two amounts separately, and the product's stock must fall
                        // from 3 to 2.
                        string encoded = PaymentTypeService.Encode(40000, 60000);
                        // The sale is saved with the encoded cash-and-card split as its payment
                        // string and the current time as its date, for one unit of the test
                        // product.
                        repository.SaveSale(new[]
                        {
                            new SaleLine { ProductId = product.Id, ProductName = product.Name, Quantity = 1, UnitPrice = product.Price, TotalPrice = product.Price }
                        }, encoded, DateTime.Now, 100000, 0, 100000);
                        // The summary is read for today, the same day the sale was dated with
                        // DateTime.Now, so the split amounts appear in it unless midnight passes
                        // in between.
                        var summary = repository.GetSummary(DateTime.Today);
                        var saved = repository.GetProductByBarcode(product.Barcode);
                        databaseValid = summary.Cash == 40000 && summary.Card == 60000 && saved != null && saved.Quantity == 2;
                    }
                    bool valid = protocolValid && databaseValid;
                    // mixed_payment and database are written through bool.ToString, so they read
                    // True or False, unlike the lower-cased values in most other reports.
                    File.WriteAllText(outputPath, "status=" + (valid ? "ok" : "error") +
                        "\r\nmixed_payment=" + protocolValid +
                        "\r\ndatabase=" + databaseValid + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--render-payment-preview", StringComparison.OrdinalIgnoreCase))
            {
                // The PNG path is args[1]; optional currency and language codes may follow in
                // args[2] and args[3].
                string outputPath = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "payment-preview.png");
                try
                {
                    var app = new App();
                    app.InitializeComponent();
                    // The currency and language arguments change only the in-memory settings, and
                    // only when non-blank; they are applied after InitializeComponent and before
                    // the window is built.
                    if (args.Length > 2 && !string.IsNullOrWhiteSpace(args[2]))
                        AppSettingsService.Current.Currency = args[2];
                    if (args.Length > 3 && !string.IsNullOrWhiteSpace(args[3]))
                        AppSettingsService.Current.Language = args[3];
                    // The window is given 124990 as the amount due and Cash as the tender. The
                    // amount entered below is 125000, which is 10 more than that.
                    var window = new CheckoutPaymentWindow(124990m, "Cash");
                    // Manual placement at 0,0 with no taskbar entry fixes where the window appears
                    // while it is shown for the capture.
                    window.WindowStartupLocation = WindowStartupLocation.Manual;
                    window.Left = 0;
                    window.Top = 0;
                    window.ShowInTaskbar = false;
                    // Show creates the window's native handle and visual tree, which rendering
                    // into a bitmap needs; the entered amount is set only after this.
                    window.Show();
                    window.SetEnteredAmountForPreview(125000m);
                    // Invoke with an empty action at ApplicationIdle returns only after the
                    // dispatcher has run all queued work of higher priority: layout, data binding,
                    // rendering and Loaded handlers. After it, the window shows the entered amount
                    // before it is measured and captured.
                    window.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                    // The window is measured and arranged at the capture size so the bitmap gets
                    // the layout the PNG is meant to show, whatever size the window was shown at.
                    window.Measure(new Size(760, 690));
                    window.Arrange(new Rect(0, 0, 760, 690));
                    window.UpdateLayout();
                    // At 96 DPI one device-independent unit is one pixel, so the PNG is exactly
                    // 760 by 690 pixels.
                    var bitmap = new RenderTargetBitmap(760, 690, 96, 96, PixelFormats.Pbgra32);
                    bitmap.Render(window);
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    // File.Create creates or overwrites the PNG. The using block closes the
                    // stream, so the image is fully written before the window is closed.
                    using (var stream = File.Create(outputPath))
                        encoder.Save(stream);
                    // Closing the window on the normal path leaves nothing open when Main returns.
                    window.Close();
                }
                catch (Exception ex)
                {
                    // A failed render writes the exception next to the image path with
                    // ".error.txt" appended, so no text ever ends up under a .png name.
                    File.WriteAllText(outputPath + ".error.txt", ex.ToString());
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--calculator-self-test", StringComparison.OrdinalIgnoreCase))
            {
                // The report path is args[1]; this branch reads no other arguments.
                string outputPath = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "calculator-self-test.txt");
                // Declared outside the try so the finally block can close the window if a step
                // throws. It is set to null after a normal close so the finally block does not
                // close it a second time.
                AlnoNor.Views.CalculatorWindow window = null;
                try
                {
                    // The calculator engine's arithmetic is checked without any window, before the
                    // App is even created.
                    bool logicValid = PosCalculatorEngine.ValidateForTest();
                    var app = new App();
                    app.InitializeComponent();
                    // The window is built with 425000 as its constructor amount, the same value
                    // the calculator preview and the localization check pass.
                    window = new AlnoNor.Views.CalculatorWindow(425000m)
                    {
                        ShowInTaskbar = false
                    };
                    window.Show();
                    window.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                    // The layout flag is read after the idle wait, once layout has run on the
                    // shown window.
                    bool layoutValid = window.LayoutValidForTest;
                    window.Close();
                    window = null;
                    File.WriteAllText(outputPath,
                        "status=" + (logicValid && layoutValid ? "ok" : "error") +
                        "\r\ncalculator_logic=" + logicValid.ToString().ToLowerInvariant() +
                        "\r\ncalculator_layout=" + layoutValid.ToString().ToLowerInvariant() + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                finally
                {
                    if (window != null)
                        window.Close();
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--render-calculator-preview", StringComparison.OrdinalIgnoreCase))
            {
                // The PNG path is args[1]; the image is captured at 430 by 600 units.
                string outputPath = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "calculator-preview.png");
                try
                {
                    var app = new App();
                    app.InitializeComponent();
                    var window = new AlnoNor.Views.CalculatorWindow(425000m)
                    {
                        WindowStartupLocation = WindowStartupLocation.Manual,
                        Left = 0,
                        Top = 0,
                        ShowInTaskbar = false
                    };
                    window.Show();
                    // A sample calculation is set after Show and before the idle wait, so the
                    // captured calculator shows it.
                    window.PreparePreviewCalculation();
                    window.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                    // Measure and Arrange use the same 430 by 600 size as the bitmap below, so the
                    // captured calculator fills the image exactly.
                    window.Measure(new Size(430, 600));
                    window.Arrange(new Rect(0, 0, 430, 600));
                    window.UpdateLayout();
                    var bitmap = new RenderTargetBitmap(430, 600, 96, 96, PixelFormats.Pbgra32);
                    bitmap.Render(window);
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    using (var stream = File.Create(outputPath))
                        encoder.Save(stream);
                    window.Close();
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath + ".error.txt", ex.ToString());
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--suspended-cart-self-test", StringComparison.OrdinalIgnoreCase))
            {
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "suspended-cart-self-test.txt");
                try
                {
                    // The repository both saves the test product and reads the suspended carts, so
                    // every step of this branch works against the same shop database.
                    var repository = new ShopRepository();
                    var product = new AlnoNor.Models.Product
                    {
                        Name = "Suspended cart test",
                        Barcode = "HOLD-" + Guid.NewGuid().ToString("N"),
                        Price = 125000m,
                        Quantity = 7
                    };
                    // Saving the product gives it the Id that the stock reads and the cart item
                    // use; the barcode carries a GUID, so each run saves a new product.
                    repository.SaveProduct(product);
                    // Stock is read back from the database rather than from the product object, so
                    // this value and the read after suspending compare stored quantities.
                    int quantityBefore = repository.GetProductById(product.Id).Quantity;
                    // The cart count is taken before the cart is saved; after the cart is deleted
                    // the count must return to this number.
                    int countBefore = repository.CountSuspendedCarts();
                    // Two units at 125000 less 25000 gives a cart total of 2 × 125000 − 25000 =
                    // 225000, which the saved summary must report along with 1 line and 2 units.
                    long cartId = repository.SaveSuspendedCart(new List<SuspendedCartItem>
                    {
                        new SuspendedCartItem
                        {
                            ProductId = product.Id,
                            ProductName = product.Name,
                            Barcode = product.Barcode,
                            UnitPrice = product.Price,
                            Quantity = 2
                        }
                    }, 25000, "test");
                    // The new cart is found by the id that SaveSuspendedCart returned.
                    // FirstOrDefault gives null when no cart has that id, and a null cart fails
                    // savedValid.
                    var saved = repository.GetSuspendedCarts().FirstOrDefault(value => value.Id == cartId);
                    // Stock is read again after suspending: a suspended cart must leave the
                    // product quantity exactly where it was.
                    int quantityAfterSuspend = repository.GetProductById(product.Id).Quantity;
                    // The saved summary must report one line, two units and a total of 225000, as
                    // worked out above; all three are read from the stored cart.
                    bool savedValid = saved != null && saved.ItemsCount == 1 && saved.UnitsCount == 2 && saved.Total == 225000m;
                    // On the normal path the cart is deleted before the remaining checks, so it is
                    // removed even when savedValid already failed.
                    repository.DeleteSuspendedCart(cartId);
                    // The suspended-cart count must return to its starting value once the cart is
                    // deleted. A cart added by someone else in the meantime would fail this check.
                    bool deleted = repository.CountSuspendedCarts() == countBefore;
                    bool stockPreserved = quantityBefore == quantityAfterSuspend;
                    bool valid = savedValid && deleted && stockPreserved;
                    // saved, deleted and stock_unchanged are written through bool.ToString, so
                    // they read True or False.
                    File.WriteAllText(outputPath, "status=" + (valid ? "ok" : "error") +
                        "\r\nsaved=" + savedValid +
                        "\r\ndeleted=" + deleted +
                        "\r\nstock_unchanged=" + stockPreserved + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--render-suspended-carts-preview", StringComparison.OrdinalIgnoreCase))
            {
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "suspended-carts-preview.png");
                try
                {
                    // The repository is created first and later passed to the window, so the
                    // window shows the carts this same instance may have just seeded.
                    var repository = new ShopRepository();
                    // Sample carts are seeded only when none exist, so repeated previews do not
                    // pile up carts. Products are saved first so the cart items can carry their
                    // ids.
                    if (repository.CountSuspendedCarts() == 0)
                    {
                        var phone = new AlnoNor.Models.Product
                        {
                            Name = "Смартфон Galaxy A55 256 GB",
                            Barcode = "PREVIEW-HOLD-1",
                            Price = 4599000m,
                            Quantity = 12
                        };
                        var glass = new AlnoNor.Models.Product
                        {
                            Name = "Защитное стекло",
                            Barcode = "PREVIEW-HOLD-2",
                            Price = 85000m,
                            Quantity = 30
                        };
                        repository.SaveProduct(phone);
                        repository.SaveProduct(glass);
                        // The second argument is subtracted from the cart total, as the
                        // suspended-cart check's arithmetic shows. The first cart has no deduction
                        // and two lines; the second has one line and 5000 off.
                        repository.SaveSuspendedCart(new List<SuspendedCartItem>
                        {
                            new SuspendedCartItem { ProductId = phone.Id, ProductName = phone.Name, Barcode = phone.Barcode, UnitPrice = phone.Price, Quantity = 1 },
                            new SuspendedCartItem { ProductId = glass.Id, ProductName = glass.Name, Barcode = glass.Barcode, UnitPrice = glass.Price, Quantity = 2 }
                        }, 0, "Покупатель вернётся");
                        repository.SaveSuspendedCart(new List<SuspendedCartItem>
                        {
                            new SuspendedCartItem { ProductId = glass.Id, ProductName = glass.Name, Barcode = glass.Barcode, UnitPrice = glass.Price, Quantity = 1 }
                        }, 5000, "Касса 1");
                    }

                    var app = new App();
                    app.InitializeComponent();
                    // The window receives the same repository that counted and seeded the carts.
                    var window = new SuspendedCartsWindow(repository);
                    window.WindowStartupLocation = WindowStartupLocation.Manual;
                    window.Left = 0;
                    window.Top = 0;
                    window.ShowInTaskbar = false;
                    window.Show();
                    window.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                    // Measure, Arrange and the bitmap below all use 900 by 650, so the captured
                    // list fills the image.
                    window.Measure(new Size(900, 650));
                    window.Arrange(new Rect(0, 0, 900, 650));
                    window.UpdateLayout();
                    var bitmap = new RenderTargetBitmap(900, 650, 96, 96, PixelFormats.Pbgra32);
                    bitmap.Render(window);
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    using (var stream = File.Create(outputPath))
                        encoder.Save(stream);
                    window.Close();
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath + ".error.txt", ex.ToString());
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--online-update-self-test", StringComparison.OrdinalIgnoreCase))
            {
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "online-update-self-test.txt");
                // Without args[2] the package path is empty, and the package validation step below
                // is skipped.
                string packagePath = args.Length > 2 ? args[2] : string.Empty;
                try
                {
                    // A current version that does not parse falls back to 1.0.0. The bump below
                    // then gives 1.0.1, because Math.Max(0, 0) + 1 is 1.
                    if (!Version.TryParse(OnlineUpdateService.CurrentVersion, out var current))
                        current = new Version(1, 0, 0);
                    // Version.Build is -1 when the parsed string has only major and minor parts,
                    // so Math.Max keeps the bumped build at 1 or more. For example, 3.4 becomes
                    // 3.4.1 and 3.4.7 becomes 3.4.8. ToString(3) then writes exactly
                    // major.minor.build. The digest is 64 characters long, which is the hex length
                    // of a 32-byte SHA-256 value.
                    var newer = new OnlineUpdateManifest
                    {
                        Version = new Version(current.Major, current.Minor, Math.Max(0, current.Build) + 1).ToString(3),
                        PackageUrl = "https://pos-sync.example/storage/v1/object/public/welnovan-updates/test.zip",
                        Sha256 = new string('a', 64),
                        ReleaseNotes = "test"
                    };
                    // Only Version is set on this manifest; its other fields keep their default
                    // values.
                    var same = new OnlineUpdateManifest { Version = OnlineUpdateService.CurrentVersion };
                    // The bumped manifest must count as newer, and one carrying the current
                    // version number must not.
                    bool versionValid = OnlineUpdateService.IsNewer(newer) && !OnlineUpdateService.IsNewer(same);
                    // The automatic notification policy is a fixed flag the service exposes; the
                    // report maps a true flag to the constant 24.
                    bool autoPolicy = OnlineUpdateService.AutomaticNotificationPolicyValidForTest;
                    // The package is checked only when a path is given, and ValidatePackage
                    // signals trouble by throwing into the catch below.
                    if (!string.IsNullOrWhiteSpace(packagePath))
                        OnlineUpdateService.ValidatePackage(packagePath);
                    // newer is written through bool.ToString, so it reads True or False; package
                    // reports validated or not-supplied depending only on whether a path was
                    // given.
                    File.WriteAllText(outputPath, "status=" + (versionValid && autoPolicy ? "ok" : "error") +
                        "\r\ncurrent=" + OnlineUpdateService.CurrentVersion +
                        "\r\nnewer=" + versionValid +
                        "\r\nautomatic_check_hours=" + (autoPolicy ? "24" : "error") +
                        "\r\npackage=" + (!string.IsNullOrWhiteSpace(packagePath) ? "validated" : "not-supplied") + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--storage-layout-self-test", StringComparison.OrdinalIgnoreCase))
            {
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "storage-layout-self-test.txt");
                try
                {
                    // The base directory's parent is read without a null check, using the
                    // null-forgiving operator.
                    var baseDirectory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                    // Data is expected in a "Data" folder beside the program folder, one level
                    // above the base directory, with Settings and License folders inside it.
                    string expectedData = Path.Combine(baseDirectory.Parent!.FullName, "Data");
                    string expectedSettings = Path.Combine(expectedData, "Settings");
                    string expectedLicense = Path.Combine(expectedData, "License");
                    // Trailing backslashes are trimmed and case is ignored, so "C:\Shop\Data\" and
                    // "c:\shop\data" count as the same folder.
                    bool dataValid = string.Equals(Path.GetFullPath(DataStorageService.DataDirectory).TrimEnd('\\'),
                        Path.GetFullPath(expectedData).TrimEnd('\\'), StringComparison.OrdinalIgnoreCase);
                    bool settingsValid = string.Equals(Path.GetFullPath(AppSettingsService.SettingsDirectoryPath).TrimEnd('\\'),
                        Path.GetFullPath(expectedSettings).TrimEnd('\\'), StringComparison.OrdinalIgnoreCase);
                    // The licence check compares the folder that holds the licence file, not the
                    // full file path, with the expected License folder.
                    bool licenseValid = string.Equals(Path.GetDirectoryName(Path.GetFullPath(LicenseService.LicenseFilePath)).TrimEnd('\\'),
                        Path.GetFullPath(expectedLicense).TrimEnd('\\'), StringComparison.OrdinalIgnoreCase);
                    // These printer values are not set here. The check passes only when the loaded
                    // settings already hold this printer name and an 80 mm paper width.
                    bool savedValid = string.Equals(AppSettingsService.Current.ReceiptPrinterName, "QA Printer", StringComparison.Ordinal) &&
                        AppSettingsService.Current.ReceiptPaperWidthMm == 80;
                    bool valid = dataValid && settingsValid && licenseValid && savedValid;
                    // Each path check and the printer check are written on their own lines,
                    // lower-cased, so a failed status shows which part did not match.
                    File.WriteAllText(outputPath, "status=" + (valid ? "ok" : "error") +
                        "\r\ndata=" + dataValid.ToString().ToLowerInvariant() +
                        "\r\nsettings=" + settingsValid.ToString().ToLowerInvariant() +
                        "\r\nlicense=" + licenseValid.ToString().ToLowerInvariant() +
                        "\r\nprinter_settings=" + savedValid.ToString().ToLowerInvariant() + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--online-update-check-test", StringComparison.OrdinalIgnoreCase))
            {
                // The report path is args[1]; the check itself needs network access.
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "online-update-check-test.txt");
                try
                {
                    // This makes a live online check, so its result depends on network access and
                    // on what the update service returns at that moment.
                    var online = OnlineUpdateService.CheckAsync().GetAwaiter().GetResult();
                    // status is ok whenever the check returned, whatever the versions are. The
                    // online version and the IsNewer result are only reported, and any failure to
                    // reach the service lands in the catch.
                    File.WriteAllText(outputPath, "status=ok\r\ncurrent=" + OnlineUpdateService.CurrentVersion + "\r\nonline=" + online.Version +
                        "\r\nnewer=" + OnlineUpdateService.IsNewer(online) + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--license-state-self-test", StringComparison.OrdinalIgnoreCase))
            {
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "license-state-self-test.txt");
                try
                {
                    // GetInfo is read once, and its state, selling flag, machine code and customer
                    // all come from that single result.
                    var info = LicenseService.GetInfo();
                    // status is ok only when the licence state is Active and CanSell is true; the
                    // state is written with the enum's ToString and can_sell with bool.ToString.
                    File.WriteAllText(outputPath, "status=" + (info.State == LicenseState.Active && info.CanSell ? "ok" : "error") +
                        "\r\nstate=" + info.State +
                        "\r\ncan_sell=" + info.CanSell +
                        "\r\nmachine_code=" + info.MachineCode +
                        "\r\ncustomer=" + info.Customer + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--cloud-mirror-self-test", StringComparison.OrdinalIgnoreCase))
            {
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cloud-mirror-self-test.txt");
                try
                {
                    // Runs a real mirror sync and blocks until it finishes. The branch passes only
                    // on an owner-mirror workstation whose database then holds at least one
                    // product and one sale.
                    bool success = CloudMirrorService.SyncNowAsync().GetAwaiter().GetResult();
                    // Counts are read through a fresh repository after the sync has finished.
                    var repository = new ShopRepository();
                    int products = repository.CountProducts();
                    int sales = repository.CountSales();
                    // IsOwnerMirror is evaluated after the sync. It takes part in the status but
                    // does not prevent the sync from running on a workstation in another mode.
                    bool valid = WorkstationService.IsOwnerMirror && success && products > 0 && sales > 0;
                    // mode reads owner-mirror or cashier, and cloud is the mirror service's status
                    // text after the sync.
                    File.WriteAllText(outputPath, "status=" + (valid ? "ok" : "error") +
                        "\r\nmode=" + (WorkstationService.IsOwnerMirror ? "owner-mirror" : "cashier") +
                        "\r\ncloud=" + CloudMirrorService.Status +
                        "\r\nproducts=" + products +
                        "\r\nsales=" + sales + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--owner-mirror-ui-self-test", StringComparison.OrdinalIgnoreCase))
            {
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "owner-mirror-ui-self-test.txt");
                try
                {
                    var app = new App();
                    app.InitializeComponent();
                    // Both windows are constructed and never shown; the lock flags are read
                    // straight after construction.
                    var cashier = new CashierWindow { ShowInTaskbar = false };
                    var products = new ProductsWindow { ShowInTaskbar = false };
                    // Both the cashier and warehouse windows must report their editing controls
                    // locked for the owner-mirror workstation mode.
                    bool cashierLocked = cashier.OwnerMirrorControlsLockedForTest;
                    bool productsLocked = products.OwnerMirrorControlsLockedForTest;
                    // Both windows are closed before the report is written.
                    cashier.Close();
                    products.Close();
                    File.WriteAllText(outputPath, "status=" + (cashierLocked && productsLocked ? "ok" : "error") +
                        "\r\ncashier_locked=" + cashierLocked +
                        "\r\nwarehouse_locked=" + productsLocked + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--shared-pos-self-test", StringComparison.OrdinalIgnoreCase))
            {
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "shared-pos-self-test.txt");
                try
                {
                    // Runs a real shared sync before the windows are built, so they start from the
                    // synced data.
                    bool success = CloudSyncService.SyncNowAsync(false).GetAwaiter().GetResult();
                    // The repository is created after the sync has finished and is used for the
                    // counts further down.
                    var repository = new ShopRepository();
                    var app = new App();
                    app.InitializeComponent();
                    var cashier = new CashierWindow { ShowInTaskbar = false };
                    var products = new ProductsWindow { ShowInTaskbar = false };
                    // The two readiness flags are read from windows that were constructed but
                    // never shown.
                    bool cashierReady = cashier.SharedCashierReadyForTest;
                    bool inventorySafe = products.SharedCashierInventorySafeForTest;
                    cashier.Close();
                    products.Close();
                    // The product and sale counts are read again for the output, after the windows
                    // have closed.
                    bool valid = WorkstationService.IsSharedCashier && success && cashierReady && inventorySafe &&
                        repository.CountProducts() > 0 && repository.CountSales() > 0;
                    // The product and sale counts here are queried again instead of reused from
                    // the check, so the printed numbers come from separate calls.
                    File.WriteAllText(outputPath, "status=" + (valid ? "ok" : "error") +
                        "\r\nmode=" + (WorkstationService.IsSharedCashier ? "shared-cashier" : "other") +
                        "\r\ncashier_ready=" + cashierReady +
                        "\r\ninventory_safe=" + inventorySafe +
                        "\r\ncloud_status=" + CloudSyncService.Status +
                        "\r\nproducts=" + repository.CountProducts() +
                        "\r\nsales=" + repository.CountSales() + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--backup-self-test", StringComparison.OrdinalIgnoreCase))
            {
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "backup-self-test.txt");
                try
                {
                    // Every step of this branch goes through the real shop database, including the
                    // restore that replaces it.
                    var repository = new ShopRepository();
                    // before is the baseline both later counts are compared with.
                    int before = repository.CountProducts();
                    // The archive is written next to the output file, and a later run replaces it.
                    string backup = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(outputPath))!, "backup-self-test.zip");
                    // The backup is taken before the test product is added, so restoring it should
                    // remove that product again.
                    BackupService.CreateBackup(backup);
                    var changed = new AlnoNor.Models.Product
                    {
                        Name = "Backup restore test",
                        Barcode = "BACKUP-RESTORE-" + Guid.NewGuid().ToString("N"),
                        Price = 1m,
                        Quantity = 1
                    };
                    // The GUID in the barcode keeps this product distinct from products left by
                    // earlier runs.
                    repository.SaveProduct(changed);
                    int afterChange = repository.CountProducts();
                    // After the restore, counts are read through a new repository. They must match
                    // the count taken before the extra product was added, which shows the restore
                    // undid it.
                    BackupService.Restore(backup);
                    var restoredRepository = new ShopRepository();
                    int restored = restoredRepository.CountProducts();
                    // Besides the two counts, the archive file must still exist after the restore
                    // has used it.
                    bool valid = afterChange == before + 1 && restored == before && File.Exists(backup);
                    // The report shows the three counts and the full archive path, so a failed
                    // restore can be inspected.
                    File.WriteAllText(outputPath, "status=" + (valid ? "ok" : "error") +
                        "\r\nbefore=" + before +
                        "\r\nchanged=" + afterChange +
                        "\r\nrestored=" + restored +
                        "\r\narchive=" + backup + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--sales-report-self-test", StringComparison.OrdinalIgnoreCase))
            {
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sales-report-self-test.txt");
                try
                {
                    var repository = new ShopRepository();
                    // A span of ±100 years takes in every sale. The range result must match
                    // CountSales and must come back newest first.
                    var range = repository.GetSales(DateTime.Today.AddYears(-100), DateTime.Today.AddYears(100));
                    // Today is passed as both bounds here, and the check requires as many sales as
                    // the single-date overload returns for today.
                    var day = repository.GetSales(DateTime.Today, DateTime.Today);
                    // The total sums TotalPrice over every sale in the wide range.
                    decimal total = range.Sum(sale => sale.TotalPrice);
                    // The average is 0 when there are no sales, which avoids a division by zero.
                    decimal average = range.Count == 0 ? 0 : total / range.Count;
                    bool sorted = true;
                    // Each adjacent pair is compared, and any later date that follows an earlier
                    // one marks the list as not newest first. Equal dates are allowed: 10:00,
                    // 09:00, 09:00 stays sorted, while 09:00 followed by 10:00 does not.
                    for (int i = 1; i < range.Count; i++)
                        if (range[i - 1].SaleDate < range[i].SaleDate) sorted = false;
                    bool valid = range.Count == repository.CountSales() &&
                        day.Count == repository.GetSales(DateTime.Today).Count && sorted;
                    // Total and average are written with the invariant culture, so they print with
                    // a dot even though the thread culture uses a comma.
                    File.WriteAllText(outputPath, "status=" + (valid ? "ok" : "error") +
                        "\r\nrange_count=" + range.Count +
                        "\r\nday_count=" + day.Count +
                        "\r\ntotal=" + total.ToString(CultureInfo.InvariantCulture) +
                        "\r\naverage=" + average.ToString(CultureInfo.InvariantCulture) +
                        "\r\nordered=" + sorted.ToString().ToLowerInvariant() + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--ui-self-test", StringComparison.OrdinalIgnoreCase))
            {
                // The report path is args[1]; this branch reads no other arguments.
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ui-self-test.txt");
                try
                {
                    var app = new App();
                    app.InitializeComponent();
                    // Each window is constructed inside the list initializer, so a constructor
                    // that throws sends the whole branch to the error report before any check
                    // runs.
                    var windows = new List<Window>
                    {
                        new CashierWindow(),
                        new ProductsWindow(),
                        new SalesWindow(),
                        new ReceiptsWindow(),
                        new CustomersWindow(),
                        new DashboardWindow(),
                        new SettingsWindow(),
                        new ShiftsWindow(),
                        new AddProductWindow(null)
                    };
                    // The sample debt has 1000 owed and 250 paid; the same object is passed to
                    // both the payment window and the payment history window.
                    var debt = new CustomerDebt { Id = 1, CustomerId = 1, CustomerName = "Test customer", Description = "Test product", Amount = 1000, PaidAmount = 250, CreatedAt = DateTime.Now };
                    windows.Add(new DebtEditWindow(new Customer { Id = 1, Name = "Test customer", Phone = "+998 90 000 00 00" }));
                    windows.Add(new PaymentWindow(debt));
                    windows.Add(new PaymentHistoryWindow(debt, new List<DebtPayment>()));
                    // The sample receipt has a single item of 1, with subtotal and total both 1,
                    // and Cash as its payment type.
                    windows.Add(new ReceiptWindow(new ReceiptData { Number = "TEST", Date = DateTime.Now, PaymentType = "Cash", Items = new List<ReceiptItem> { new ReceiptItem { Name = "Test", Amount = 1m } }, Subtotal = 1m, Total = 1m }));
                    // The date selector must raise SelectedDateChanged when set from code, keep
                    // the exact date, and report its calendar open after the call.
                    var picker = new CompactDateSelector();
                    // The flag is set by the handler below; it starts false, so the check fails
                    // unless the event actually fires.
                    bool dateChanged = false;
                    // The anonymous delegate ignores the event arguments and only records that the
                    // event was raised.
                    picker.SelectedDateChanged += delegate { dateChanged = true; };
                    picker.SelectedDate = new DateTime(2026, 5, 31);
                    // The calendar is opened after the date has been set, so the open-state check
                    // runs with the date already in place.
                    picker.OpenCalendarForTest();
                    bool dateSelectorValid = dateChanged && picker.SelectedDate == new DateTime(2026, 5, 31) &&
                        picker.IsCalendarOpenForTest;
                    // The windows are only constructed and closed, never shown. This branch
                    // therefore catches constructor failures, and its result depends only on the
                    // date selector.
                    foreach (var window in windows)
                        window.Close();
                    // windows is the count of the thirteen constructed windows; it is reported but
                    // plays no part in the status.
                    File.WriteAllText(outputPath, "status=" + (dateSelectorValid ? "ok" : "error") +
                        "\r\nwindows=" + windows.Count +
                        "\r\ndate_selector=" + dateSelectorValid.ToString().ToLowerInvariant() + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--receipts-range-self-test", StringComparison.OrdinalIgnoreCase))
            {
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "receipts-range-self-test.txt");
                AlnoNor.Views.ReceiptsWindow window = null;
                try
                {
                    var app = new App();
                    app.InitializeComponent();
                    // A normal-state window of 1080 by 720 gives the date controls a fixed layout
                    // before they are read.
                    window = new AlnoNor.Views.ReceiptsWindow
                    {
                        ShowInTaskbar = false,
                        WindowState = WindowState.Normal,
                        Width = 1080,
                        Height = 720
                    };
                    window.Show();
                    window.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                    // The range is read only after the idle wait, once the window's start-up code
                    // has set both dates.
                    var from = window.FromDateForTest;
                    var to = window.ToDateForTest;
                    // The receipts window must open with a valid range at least 29 days long, for
                    // example from the 1st to the 30th of a month.
                    bool valid = from.HasValue && to.HasValue && from.Value <= to.Value && (to.Value - from.Value).TotalDays >= 29;
                    // Each date prints as yyyy-MM-dd, or as null when unset; the text lines show
                    // what the date controls themselves display.
                    File.WriteAllText(outputPath, "status=" + (valid ? "ok" : "error") +
                        "\r\nfrom=" + (from.HasValue ? from.Value.ToString("yyyy-MM-dd") : "null") +
                        "\r\nto=" + (to.HasValue ? to.Value.ToString("yyyy-MM-dd") : "null") +
                        "\r\nfrom_text=" + window.FromDateTextForTest +
                        "\r\nto_text=" + window.ToDateTextForTest + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                finally
                {
                    if (window != null)
                        window.Close();
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--cashier-interaction-self-test", StringComparison.OrdinalIgnoreCase))
            {
                // The report path is args[1]; this branch reads no other arguments.
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cashier-interaction-self-test.txt");
                try
                {
                    var app = new App();
                    app.InitializeComponent();
                    var window = new AlnoNor.Views.CashierWindow { ShowInTaskbar = false };
                    window.Show();
                    window.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                    // These three flags are read on the fresh window before anything is scanned or
                    // added, so they describe its empty starting state.
                    bool emptyStateVisible = window.EmptyCartStateVisible;
                    bool basketVisibleWhenEmpty = window.EmptyCartHasBasketIcon;
                    bool mainScannerVisualReady = window.ScannerVisualIsVisible;
                    // The scanner field starts holding "OLD-SCAN", and the check expects
                    // activation to clear it and leave it ready.
                    window.ActivateScannerForTest("OLD-SCAN");
                    bool scannerReady = window.ScannerIsClearAndReady;
                    // AddPreviewProduct puts one line into the cart, and the shortcut checks that
                    // follow work on that line.
                    window.AddPreviewProduct();
                    bool basketHiddenWithProduct = !window.EmptyCartStateVisible;
                    // The shortcuts run in a fixed order on the single line: plus takes the
                    // quantity from 1 to 2, minus back to 1, and Delete removes the line so the
                    // empty-basket state shows again.
                    window.SelectFirstCartLineForTest();
                    bool increaseShortcut = window.ApplyShortcutForTest(Key.Add, ModifierKeys.None) && window.CartQuantityForTest == 2;
                    bool decreaseShortcut = window.ApplyShortcutForTest(Key.Subtract, ModifierKeys.None) && window.CartQuantityForTest == 1;
                    bool deleteShortcut = window.ApplyShortcutForTest(Key.Delete, ModifierKeys.None) && window.CartQuantityForTest == 0 && window.EmptyCartStateVisible;
                    // Tooltips are checked after the cart has emptied again.
                    bool tooltipsVisible = window.HasCashierShortcutTooltips;
                    // F2 runs last, with the cart already empty, and must leave the scanner clear
                    // and ready.
                    bool f2ScannerShortcut = window.ApplyShortcutForTest(Key.F2, ModifierKeys.None) && window.ScannerIsClearAndReady;
                    window.Close();
                    // The warehouse window is created only after the cashier window has closed, so
                    // just one of the two is open while its scanner focus is checked.
                    var productsWindow = new AlnoNor.Views.ProductsWindow { ShowInTaskbar = false };
                    productsWindow.Show();
                    productsWindow.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                    // The scanner search is activated through the test member before its ready,
                    // focus and visual flags are read.
                    productsWindow.ActivateScannerSearchForTest();
                    bool warehouseScannerReady = productsWindow.ScannerSearchIsReady;
                    bool warehouseScannerFocused = productsWindow.ScannerSearchHasKeyboardFocus;
                    bool warehouseScannerVisualReady = productsWindow.ScannerVisualIsVisible;
                    productsWindow.Close();
                    // Every flag must hold for status=ok. The report merges some of them, for
                    // example basket_visible_when_empty combines the empty state with the basket
                    // icon.
                    bool valid = emptyStateVisible && basketVisibleWhenEmpty && mainScannerVisualReady &&
                        scannerReady && warehouseScannerReady && warehouseScannerFocused && warehouseScannerVisualReady &&
                        basketHiddenWithProduct && increaseShortcut && decreaseShortcut &&
                        deleteShortcut && tooltipsVisible && f2ScannerShortcut;
                    File.WriteAllText(outputPath, "status=" + (valid ? "ok" : "error") +
                        "\r\nscanner_clear=" + scannerReady.ToString().ToLowerInvariant() +
                        "\r\nmain_scanner_visual=" + mainScannerVisualReady.ToString().ToLowerInvariant() +
                        "\r\nwarehouse_scanner_clear=" + warehouseScannerReady.ToString().ToLowerInvariant() +
                        "\r\nwarehouse_scanner_focused=" + warehouseScannerFocused.ToString().ToLowerInvariant() +
                        "\r\nwarehouse_scanner_visual=" + warehouseScannerVisualReady.ToString().ToLowerInvariant() +
                        "\r\nbasket_visible_when_empty=" + (emptyStateVisible && basketVisibleWhenEmpty).ToString().ToLowerInvariant() +
                        "\r\nbasket_hidden_with_product=" + basketHiddenWithProduct.ToString().ToLowerInvariant() +
                        "\r\nquantity_shortcuts=" + (increaseShortcut && decreaseShortcut).ToString().ToLowerInvariant() +
                        "\r\ndelete_shortcut=" + deleteShortcut.ToString().ToLowerInvariant() +
                        "\r\nf2_scanner_shortcut=" + f2ScannerShortcut.ToString().ToLowerInvariant() +
                        "\r\nshortcut_tooltips=" + tooltipsVisible.ToString().ToLowerInvariant() + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--render-receipt-print-preview", StringComparison.OrdinalIgnoreCase))
            {
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "receipt-print-preview.png");
                try
                {
                    // 280 units is the default receipt width when no third argument is given.
                    double width = 280;
                    // On failure TryParse sets width to 0, not back to 280. An unreadable third
                    // argument therefore falls through to the clamp below and renders at 160.
                    if (args.Length > 2)
                        double.TryParse(args[2], NumberStyles.Float, CultureInfo.InvariantCulture, out width);
                    // Widths under 160 are raised to 160 so the receipt layout always has some
                    // room.
                    if (width < 160)
                        width = 160;

                    var app = new App();
                    app.InitializeComponent();
                    // A sample address is filled in only when the store has none, so a configured
                    // address is kept. The change is not saved.
                    if (string.IsNullOrWhiteSpace(AppSettingsService.Current.StoreAddress))
                        AppSettingsService.Current.StoreAddress = "Sample city, Sample district, Sample street 1";

                    // The shared sample receipt is used, so this preview shows the same three
                    // lines and discount as the other receipt previews.
                    var data = CreatePreviewReceipt();
                    // The document is built at the chosen width with 900 as the page height.
                    var document = AdaptiveReceiptPrintService.CreateDocument(data, width, 900);
                    // The document is paged through its IDocumentPaginatorSource paginator.
                    var paginator = ((IDocumentPaginatorSource)document).DocumentPaginator;
                    // The paginator is given the document's own page size, and only page 0 is
                    // captured. A receipt longer than the 900-unit page is cut at that height.
                    paginator.PageSize = new Size(document.PageWidth, document.PageHeight);
                    // ComputePageCount runs pagination, so GetPage(0) returns a page that has been
                    // laid out.
                    paginator.ComputePageCount();
                    var page = paginator.GetPage(0);
                    // RenderTargetBitmap rejects a zero pixel size, so each side is rounded up and
                    // kept at 1 or more.
                    int paintWidth = Math.Max(1, Convert.ToInt32(Math.Ceiling(document.PageWidth)));
                    int paintHeight = Math.Max(1, Convert.ToInt32(Math.Ceiling(document.PageHeight)));
                    var bitmap = new RenderTargetBitmap(paintWidth, paintHeight, 96, 96, PixelFormats.Pbgra32);
                    // The page's visual is rendered directly, so no window is shown in this
                    // branch.
                    bitmap.Render(page.Visual);
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    // File.Create overwrites an existing PNG at the path, and the using block
                    // closes the stream after encoding.
                    using (var stream = File.Create(outputPath))
                        encoder.Save(stream);
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath + ".error.txt", ex.ToString());
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--receipt-print-self-test", StringComparison.OrdinalIgnoreCase))
            {
                // The report path is args[1]; this branch reads no other arguments.
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "receipt-print-self-test.txt");
                try
                {
                    // Unlike the print preview, this branch always replaces the store address in
                    // memory, because the branding check that follows looks for an address on the
                    // receipt.
                    AppSettingsService.Current.StoreAddress = "Tashkent, Mirobod district, Test street 1";
                    // Converts paper width in millimetres to WPF device-independent units at 96
                    // per inch (25.4 mm). 58 mm becomes about 219.2 units and 80 mm about 302.4.
                    double fiftyEightMmWidth = 58.0 * 96.0 / 25.4;
                    // Each millimetre width is converted from the paper size at 96 units per 25.4
                    // mm before it is passed to ResolveProfile.
                    double eightyMmWidth = 80.0 * 96.0 / 25.4;
                    // The two thermal widths are resolved with page heights of 1200 and 1400, and
                    // the office profile with a 760 by 1050 page.
                    var fiftyEightMmProfile = AdaptiveReceiptPrintService.ResolveProfile(fiftyEightMmWidth, 1200);
                    var eightyMmProfile = AdaptiveReceiptPrintService.ResolveProfile(eightyMmWidth, 1400);
                    var officeProfile = AdaptiveReceiptPrintService.ResolveProfile(760, 1050);
                    // The branding check runs on the shared sample receipt, with the store address
                    // set just above.
                    bool brandingValid = AdaptiveReceiptPrintService.ValidateReceiptBrandingForTest(CreatePreviewReceipt());
                    // Each thermal profile must split its page exactly into content plus padding
                    // on both sides, within 0.01 unit. The 760-wide office page must keep the
                    // receipt column at 430 or less, with more than 100 units of padding on each
                    // side.
                    bool valid = ReceiptWindow.AdaptivePrintingValidForTest() &&
                        PrinterConfigurationService.ValidateForTest() &&
                        brandingValid &&
                        Math.Abs(fiftyEightMmProfile.ContentWidth + fiftyEightMmProfile.SidePadding * 2 - fiftyEightMmProfile.PageWidth) < 0.01 &&
                        Math.Abs(eightyMmProfile.ContentWidth + eightyMmProfile.SidePadding * 2 - eightyMmProfile.PageWidth) < 0.01 &&
                        officeProfile.ContentWidth <= 430 && officeProfile.SidePadding > 100;
                    // Widths are written with one decimal in the invariant culture. A profile that
                    // keeps the 58 mm width it was given prints 219.2, and the 80 mm one prints
                    // 302.4.
                    File.WriteAllText(outputPath, "status=" + (valid ? "ok" : "error") +
                        "\r\nprinter_58mm=" + fiftyEightMmProfile.PageWidth.ToString("0.0", CultureInfo.InvariantCulture) +
                        "\r\nprinter_80mm=" + eightyMmProfile.PageWidth.ToString("0.0", CultureInfo.InvariantCulture) +
                        "\r\noffice_page=" + officeProfile.PageWidth.ToString("0.0", CultureInfo.InvariantCulture) +
                        "\r\noffice_receipt_content=" + officeProfile.ContentWidth.ToString("0.0", CultureInfo.InvariantCulture) +
                        "\r\nbranding_address_and_dashed_lines=" + brandingValid.ToString().ToLowerInvariant() + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--discount-self-test", StringComparison.OrdinalIgnoreCase))
            {
                // The report path is args[1]; this branch reads no other arguments.
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "discount-self-test.txt");
                AlnoNor.Views.CashierWindow window = null;
                try
                {
                    var app = new App();
                    app.InitializeComponent();
                    // With explicit shutdown, closing the cashier window in the finally block is
                    // not treated as the moment to end the application.
                    app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                    // The cashier window is shown in normal state at 1280 by 760, so the discount
                    // behaviour is checked on a fixed layout.
                    window = new AlnoNor.Views.CashierWindow
                    {
                        ShowInTaskbar = false,
                        WindowState = WindowState.Normal,
                        Width = 1280,
                        Height = 760
                    };
                    window.Show();
                    window.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                    // The amount calculation is checked on its own, and the window's discount
                    // behaviour is then checked on the shown cashier window.
                    bool amountValid = DiscountCalculatorService.ValidateAmountForTest();
                    bool behaviorValid = window.DiscountBehaviorValidForTest();
                    bool valid = amountValid && behaviorValid;
                    // calculation and display_and_limit are written lower-cased, and the status
                    // needs both.
                    File.WriteAllText(outputPath, "status=" + (valid ? "ok" : "error") +
                        "\r\ncalculation=" + amountValid.ToString().ToLowerInvariant() +
                        "\r\ndisplay_and_limit=" + behaviorValid.ToString().ToLowerInvariant() + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                finally
                {
                    // The cart the check filled is discarded before the window closes, on both the
                    // success and the failure path.
                    if (window != null)
                    {
                        window.DiscardCartForTest();
                        window.Close();
                    }
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--modern-ui-self-test", StringComparison.OrdinalIgnoreCase))
            {
                // The report path is args[1]; this branch reads no other arguments.
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "modern-ui-self-test.txt");
                // Each window is set to null as soon as it closes normally. The finally block then
                // closes only the window still open when an exception struck.
                AlnoNor.Views.CashierWindow cashier = null;
                AlnoNor.Views.ProductsWindow products = null;
                AlnoNor.Views.SalesWindow sales = null;
                AlnoNor.Views.ReceiptsWindow receipts = null;
                AlnoNor.Views.SettingsWindow settings = null;
                try
                {
                    var app = new App();
                    app.InitializeComponent();
                    // Explicit shutdown matters here because five windows are opened and closed
                    // one after another.
                    app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                    cashier = new AlnoNor.Views.CashierWindow
                    {
                        ShowInTaskbar = false,
                        WindowState = WindowState.Normal,
                        Width = 1280,
                        Height = 760
                    };
                    cashier.Show();
                    cashier.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                    // The first-launch scanner flag is read right after the idle wait, before any
                    // interaction with the window.
                    bool firstLaunchScannerReady = cashier.FirstLaunchScannerReadyForTest;
                    bool cashierStartupCaretHidden = firstLaunchScannerReady;
                    bool clickRestoresCaret = cashier.ScannerCaretRestoresAfterClickForTest;
                    // The refined-button check is given the shown cashier window as the tree to
                    // inspect.
                    bool refinedButtons = UiConsistencyService.RefinedButtonsAreValidForTest(cashier);
                    bool emptyCartActions = cashier.ModernCartActionsValidForTest;
                    bool modernPosShell = cashier.ModernPosShellValidForTest;
                    bool consistentNavigation = cashier.ModernNavigationValidForTest;
                    bool favoriteProducts = cashier.FavoriteProductsUiValidForTest();
                    bool smartSearch = cashier.SmartSearchInteractionValidForTest();
                    bool discounts = cashier.DiscountBehaviorValidForTest();
                    // The cart checks run twice, first empty and then with one preview product,
                    // and the cart is discarded before the window closes.
                    cashier.AddPreviewProduct();
                    // The cart and shell checks are read again now that the cart holds one line,
                    // so both the empty and filled states are covered.
                    bool filledCartActions = cashier.ModernCartActionsValidForTest;
                    bool filledModernShell = cashier.ModernPosShellValidForTest;
                    cashier.DiscardCartForTest();
                    cashier.Close();
                    cashier = null;
                    // Each later window opens only after the one before has closed and been set to
                    // null, so on the normal path at most one of the five is open at a time.
                    products = new AlnoNor.Views.ProductsWindow
                    {
                        ShowInTaskbar = false,
                        WindowState = WindowState.Normal,
                        Width = 1180,
                        Height = 760
                    };
                    products.Show();
                    products.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                    // The warehouse window's action, favourite-selector and backup-control checks
                    // are all read before it closes.
                    bool warehouseActions = products.ValidateModernActionsForTest();
                    bool favoriteSelector = products.FavoriteSelectorValidForTest;
                    bool warehouseBackupRemoved = products.WarehouseBackupControlsRemovedForTest;
                    products.Close();
                    products = null;
                    sales = new AlnoNor.Views.SalesWindow
                    {
                        ShowInTaskbar = false,
                        WindowState = WindowState.Normal,
                        Width = 1180,
                        Height = 760
                    };
                    sales.Show();
                    sales.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                    // The sales window's layout is checked once, after its idle wait.
                    bool salesLayout = sales.ValidateModernLayoutForTest();
                    sales.Close();
                    sales = null;
                    receipts = new AlnoNor.Views.ReceiptsWindow
                    {
                        ShowInTaskbar = false,
                        WindowState = WindowState.Normal,
                        Width = 1080,
                        Height = 720
                    };
                    receipts.Show();
                    receipts.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                    // The receipt flow is checked on the shown receipts window before it is
                    // closed.
                    bool receiptFlow = receipts.ValidateModernReceiptFlowForTest();
                    receipts.Close();
                    receipts = null;
                    settings = new AlnoNor.Views.SettingsWindow
                    {
                        ShowInTaskbar = false,
                        WindowState = WindowState.Normal,
                        Width = 1080,
                        Height = 760
                    };
                    settings.Show();
                    settings.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                    // The settings checks mix property reads and method calls, and all of them are
                    // taken before the window closes.
                    bool backupAvailable = settings.BackupControlsAvailableForTest;
                    bool preferenceSearchStartsIdle = settings.PreferenceSearchStartsIdleForTest;
                    bool languageSearch = settings.LanguageSearchValidForTest();
                    bool currencySearch = settings.CurrencySearchValidForTest();
                    bool preferenceSearchInteraction = settings.PreferenceSearchInteractionValidForTest();
                    bool preferenceSearchDesign = settings.PreferenceSearchDesignValidForTest;
                    bool storeAddressSetting = settings.StoreAddressSettingValidForTest;
                    bool receiptBrandSettings = settings.ReceiptBrandSettingsValidForTest;
                    // The design details string is written verbatim into the report and is not
                    // part of the status.
                    string preferenceSearchDesignDetails = settings.PreferenceSearchDesignDetailsForTest;
                    settings.Close();
                    settings = null;
                    // Adaptive printing is checked through a static member after all five windows
                    // have closed.
                    bool adaptiveReceiptPrinting = ReceiptWindow.AdaptivePrintingValidForTest();
                    bool valid = firstLaunchScannerReady && cashierStartupCaretHidden && clickRestoresCaret && refinedButtons &&
                        emptyCartActions && filledCartActions && modernPosShell && filledModernShell &&
                        consistentNavigation && favoriteProducts && smartSearch && discounts &&
                        warehouseActions && favoriteSelector && warehouseBackupRemoved &&
                        backupAvailable && preferenceSearchStartsIdle &&
                        languageSearch && currencySearch && preferenceSearchInteraction && preferenceSearchDesign &&
                        storeAddressSetting && receiptBrandSettings && adaptiveReceiptPrinting && salesLayout && receiptFlow;
                    // Every flag gets its own lower-cased line, so a failed status can be traced
                    // to the single check that failed.
                    File.WriteAllText(outputPath, "status=" + (valid ? "ok" : "error") +
                        "\r\nfirst_launch_scanner=" + firstLaunchScannerReady.ToString().ToLowerInvariant() +
                        "\r\nstartup_caret_hidden=" + cashierStartupCaretHidden.ToString().ToLowerInvariant() +
                        "\r\nclick_restores_caret=" + clickRestoresCaret.ToString().ToLowerInvariant() +
                        "\r\nrefined_buttons=" + refinedButtons.ToString().ToLowerInvariant() +
                        "\r\nempty_cart_actions=" + emptyCartActions.ToString().ToLowerInvariant() +
                        "\r\nfilled_cart_actions=" + filledCartActions.ToString().ToLowerInvariant() +
                        "\r\nmodern_shell_empty=" + modernPosShell.ToString().ToLowerInvariant() +
                        "\r\nmodern_shell_filled=" + filledModernShell.ToString().ToLowerInvariant() +
                        "\r\nconsistent_navigation=" + consistentNavigation.ToString().ToLowerInvariant() +
                        "\r\nfavorite_products=" + favoriteProducts.ToString().ToLowerInvariant() +
                        "\r\nsmart_product_search=" + smartSearch.ToString().ToLowerInvariant() +
                        "\r\ndiscount_calculation=" + discounts.ToString().ToLowerInvariant() +
                        "\r\nwarehouse_actions=" + warehouseActions.ToString().ToLowerInvariant() +
                        "\r\nfavorite_selector=" + favoriteSelector.ToString().ToLowerInvariant() +
                        "\r\nwarehouse_backup_removed=" + warehouseBackupRemoved.ToString().ToLowerInvariant() +
                        "\r\nsettings_backup_available=" + backupAvailable.ToString().ToLowerInvariant() +
                        "\r\npreference_search_starts_idle=" + preferenceSearchStartsIdle.ToString().ToLowerInvariant() +
                        "\r\nlanguage_search=" + languageSearch.ToString().ToLowerInvariant() +
                        "\r\ncurrency_search=" + currencySearch.ToString().ToLowerInvariant() +
                        "\r\npreference_search_interaction=" + preferenceSearchInteraction.ToString().ToLowerInvariant() +
                        "\r\npreference_search_design=" + preferenceSearchDesign.ToString().ToLowerInvariant() +
                        "\r\nstore_address_setting=" + storeAddressSetting.ToString().ToLowerInvariant() +
                        "\r\nreceipt_brand_settings=" + receiptBrandSettings.ToString().ToLowerInvariant() +
                        "\r\npreference_search_details=" + preferenceSearchDesignDetails +
                        "\r\nadaptive_receipt_printing=" + adaptiveReceiptPrinting.ToString().ToLowerInvariant() +
                        "\r\nsales_layout=" + salesLayout.ToString().ToLowerInvariant() +
                        "\r\nreceipt_flow=" + receiptFlow.ToString().ToLowerInvariant() + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                finally
                {
                    if (cashier != null)
                    {
                        cashier.DiscardCartForTest();
                        cashier.Close();
                    }
                    if (products != null) products.Close();
                    if (sales != null) sales.Close();
                    if (receipts != null) receipts.Close();
                    if (settings != null) settings.Close();
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--receipt-after-sale-self-test", StringComparison.OrdinalIgnoreCase))
            {
                // The report path is args[1]; this branch reads no other arguments.
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "receipt-after-sale-self-test.txt");
                AlnoNor.Views.SettingsWindow settings = null;
                AlnoNor.Views.CashierWindow cashier = null;
                try
                {
                    var app = new App();
                    app.InitializeComponent();
                    // The settings window is shown at a fixed 1080 by 760 before its toggles are
                    // checked.
                    settings = new AlnoNor.Views.SettingsWindow
                    {
                        ShowInTaskbar = false,
                        WindowState = WindowState.Normal,
                        Width = 1080,
                        Height = 760
                    };
                    settings.Show();
                    settings.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                    // The compact toggle check is read before the receipt preference is changed.
                    bool compactControls = settings.CompactTogglesValidForTest;
                    // The toggle is set through the settings window. The check then reads the
                    // shared settings object to confirm the window wrote the preference there.
                    settings.EnableReceiptImmediatelyForTest();
                    // The flag is read from the shared settings object before the settings window
                    // closes.
                    bool preferenceSaved = AppSettingsService.Current.ShowReceiptAfterSale;
                    settings.Close();
                    settings = null;

                    // The cashier window is created after the preference has been set, so the
                    // setting is already in place when the window starts.
                    cashier = new AlnoNor.Views.CashierWindow
                    {
                        ShowInTaskbar = false,
                        WindowState = WindowState.Normal,
                        Width = 1280,
                        Height = 760
                    };
                    cashier.Show();
                    cashier.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                    // The diagnostic is written whatever the result, so a failed receipt step can
                    // be traced from the output file.
                    bool receiptAfterSale = cashier.CompleteSaleAndConfirmReceiptForTest();
                    // The diagnostic text is taken from the window before it closes, whatever the
                    // sale result was.
                    string diagnostic = cashier.ReceiptTestDiagnostic;
                    cashier.Close();
                    cashier = null;
                    bool valid = compactControls && preferenceSaved && receiptAfterSale;
                    // diagnostic is written verbatim as the last line, after the three lower-cased
                    // flags.
                    File.WriteAllText(outputPath, "status=" + (valid ? "ok" : "error") +
                        "\r\ncompact_toggles=" + compactControls.ToString().ToLowerInvariant() +
                        "\r\nreceipt_preference_saved=" + preferenceSaved.ToString().ToLowerInvariant() +
                        "\r\nreceipt_after_sale=" + receiptAfterSale.ToString().ToLowerInvariant() +
                        "\r\ndiagnostic=" + diagnostic + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                finally
                {
                    if (settings != null) settings.Close();
                    if (cashier != null) cashier.Close();
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--change-calculator-self-test", StringComparison.OrdinalIgnoreCase))
            {
                // The report path is args[1]; this branch reads no other arguments.
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "change-calculator-self-test.txt");
                AlnoNor.Views.SettingsWindow settings = null;
                try
                {
                    var app = new App();
                    app.InitializeComponent();
                    settings = new AlnoNor.Views.SettingsWindow
                    {
                        ShowInTaskbar = false,
                        WindowState = WindowState.Normal,
                        Width = 1080,
                        Height = 760
                    };
                    settings.Show();
                    settings.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                    // The compact toggle check is read before the change calculator setting is
                    // switched.
                    bool compactToggle = settings.CompactTogglesValidForTest;
                    // Cash must open the payment window only while the change calculator is on.
                    // Card must open it even after the calculator is turned off.
                    bool enabledSaved = settings.SetChangeCalculatorForTest(true);
                    // ShouldOpenPaymentWindow is static and takes the tender name and the flag;
                    // the flag is read from Current after each change made through the settings
                    // window.
                    bool enabledOpensPayment = CashierWindow.ShouldOpenPaymentWindow("Cash", AppSettingsService.Current.UseChangeCalculator);
                    bool disabledSaved = settings.SetChangeCalculatorForTest(false);
                    bool disabledSkipsPayment = !CashierWindow.ShouldOpenPaymentWindow("Cash", AppSettingsService.Current.UseChangeCalculator);
                    bool otherTenderUnchanged = CashierWindow.ShouldOpenPaymentWindow("Card", AppSettingsService.Current.UseChangeCalculator);
                    // persisted stays false when the settings file does not exist, which fails the
                    // run.
                    bool persisted = false;
                    // The settings file is looked for as settings.json inside the settings folder
                    // reported by the service.
                    string settingsPath = Path.Combine(AppSettingsService.SettingsDirectoryPath, "settings.json");
                    // This is a plain text search of the settings file. It matches only when the
                    // writer puts one space after the colon, as indented System.Text.Json output
                    // does. Compact output ("UseChangeCalculator":false) would read as not
                    // persisted even when the value is false.
                    if (File.Exists(settingsPath))
                        persisted = File.ReadAllText(settingsPath).IndexOf("\"UseChangeCalculator\": false", StringComparison.OrdinalIgnoreCase) >= 0;
                    bool valid = compactToggle && enabledSaved && enabledOpensPayment && disabledSaved &&
                        disabledSkipsPayment && otherTenderUnchanged && persisted;
                    File.WriteAllText(outputPath, "status=" + (valid ? "ok" : "error") +
                        "\r\ncompact_toggle=" + compactToggle.ToString().ToLowerInvariant() +
                        "\r\nenabled_cash_opens=" + enabledOpensPayment.ToString().ToLowerInvariant() +
                        "\r\ndisabled_cash_skips=" + disabledSkipsPayment.ToString().ToLowerInvariant() +
                        "\r\ncard_still_opens=" + otherTenderUnchanged.ToString().ToLowerInvariant() +
                        "\r\npreference_persisted=" + persisted.ToString().ToLowerInvariant() + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                finally
                {
                    if (settings != null) settings.Close();
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--window-size-self-test", StringComparison.OrdinalIgnoreCase))
            {
                // The report path is args[1]; this branch reads no other arguments.
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "window-size-self-test.txt");
                try
                {
                    var app = new App();
                    app.InitializeComponent();
                    // Eight main windows take part; the add-product window and the smaller dialogs
                    // are not included in this size check.
                    var windows = new List<Window>
                    {
                        new CashierWindow(),
                        new ProductsWindow(),
                        new SalesWindow(),
                        new ReceiptsWindow(),
                        new CustomersWindow(),
                        new DashboardWindow(),
                        new SettingsWindow(),
                        new ShiftsWindow()
                    };
                    // The first window with a non-zero width sets the reference size, and every
                    // window, that one included, must match it within 1 unit and pass
                    // IsStandardSize.
                    double expectedWidth = 0;
                    double expectedHeight = 0;
                    bool sizeValid = true;
                    var observed = new List<string>();
                    foreach (var window in windows)
                    {
                        // Each window is shown in turn with no taskbar entry and closed before the
                        // next one opens.
                        window.ShowInTaskbar = false;
                        window.Show();
                        window.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                        // UpdateLayout after the idle wait makes ActualWidth and ActualHeight
                        // current before they are read.
                        window.UpdateLayout();
                        // For example, if the first window opens at 1920 by 1040, every later
                        // window must be within 1 unit of that size.
                        if (expectedWidth <= 0)
                        {
                            expectedWidth = window.ActualWidth;
                            expectedHeight = window.ActualHeight;
                        }
                        bool matches = Math.Abs(window.ActualWidth - expectedWidth) < 1 &&
                            Math.Abs(window.ActualHeight - expectedHeight) < 1;
                        sizeValid = sizeValid && WorkspaceWindowService.IsStandardSize(window) && matches;
                        // Each entry is the type name followed by width x height as whole numbers,
                        // joined with " | " in the report.
                        observed.Add(window.GetType().Name + ":" +
                            window.ActualWidth.ToString("0", CultureInfo.InvariantCulture) + "x" +
                            window.ActualHeight.ToString("0", CultureInfo.InvariantCulture));
                        window.Close();
                    }
                    // mode=maximized is written as a constant; the size printed is the reference
                    // size taken from the first window.
                    File.WriteAllText(outputPath, "status=" + (sizeValid ? "ok" : "error") +
                        "\r\nwindows=" + windows.Count +
                        "\r\nmode=maximized\r\nsize=" +
                        expectedWidth.ToString("0", CultureInfo.InvariantCulture) + "x" +
                        expectedHeight.ToString("0", CultureInfo.InvariantCulture) +
                        "\r\ndetails=" + string.Join(" | ", observed.ToArray()) + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--consistency-self-test", StringComparison.OrdinalIgnoreCase))
            {
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "consistency-self-test.txt");
                // Without args[2], the language is whatever the settings already hold. It is set
                // before the App is created so the windows are built in it.
                string language = args.Length > 2 ? args[2] : AppSettingsService.Current.Language;
                try
                {
                    // The language is set on the shared settings object inside the try, before the
                    // App and windows are created.
                    AppSettingsService.Current.Language = language;
                    var app = new App();
                    app.InitializeComponent();
                    // The same set of main windows and dialogs as the UI check is audited, except
                    // that the shifts window is left out and the four dialogs are added below.
                    var windows = new List<Window>
                    {
                        new CashierWindow(),
                        new ProductsWindow(),
                        new SalesWindow(),
                        new ReceiptsWindow(),
                        new CustomersWindow(),
                        new DashboardWindow(),
                        new SettingsWindow(),
                        new AddProductWindow(null)
                    };
                    var debt = new CustomerDebt { Id = 1, CustomerId = 1, CustomerName = "Test customer", Description = "Test product", Amount = 1000, PaidAmount = 250, CreatedAt = DateTime.Now };
                    windows.Add(new DebtEditWindow(new Customer { Id = 1, Name = "Test customer", Phone = "+998 90 000 00 00" }));
                    windows.Add(new PaymentWindow(debt));
                    windows.Add(new PaymentHistoryWindow(debt, new List<DebtPayment>()));
                    windows.Add(new ReceiptWindow(new ReceiptData { Number = "TEST", Date = DateTime.Now, PaymentType = "Cash", Items = new List<ReceiptItem> { new ReceiptItem { Name = "Test", Amount = 1m } }, Subtotal = 1m, Total = 1m }));
                    // These counters are summed over all windows; only the overflow and violation
                    // counts decide the status.
                    int buttons = 0;
                    int inputs = 0;
                    int tables = 0;
                    int panels = 0;
                    int texts = 0;
                    int overflows = 0;
                    var overflowLabels = new List<string>();
                    int violations = 0;
                    foreach (var window in windows)
                    {
                        window.ShowInTaskbar = false;
                        window.Show();
                        window.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                        // The order matters. Styles are applied and layout is run before text
                        // fitting, because fitting works from laid-out sizes. Layout runs again
                        // before the audit so it measures the fitted result. The branch passes
                        // only with zero violations and zero overflows.
                        UiConsistencyService.Apply(window);
                        window.UpdateLayout();
                        UiConsistencyService.FitVisibleText(window);
                        window.UpdateLayout();
                        var audit = UiConsistencyService.Audit(window);
                        buttons += audit.Buttons;
                        inputs += audit.Inputs;
                        tables += audit.Tables;
                        panels += audit.Panels;
                        texts += audit.TextElements;
                        overflows += audit.TextOverflows;
                        // Overflow labels from every window are collected as they come, and
                        // duplicates are removed only when they are written.
                        overflowLabels.AddRange(audit.OverflowLabels);
                        violations += audit.Violations;
                        window.Close();
                    }
                    // The report lists the language, window count, every total and the distinct
                    // overflow labels joined with " | ".
                    File.WriteAllText(outputPath, "status=" + (violations == 0 && overflows == 0 ? "ok" : "error") +
                        "\r\nlanguage=" + language +
                        "\r\nwindows=" + windows.Count +
                        "\r\nbuttons=" + buttons +
                        "\r\ninputs=" + inputs +
                        "\r\ntables=" + tables +
                        "\r\npanels=" + panels +
                        "\r\ntext_elements=" + texts +
                        "\r\ntext_overflows=" + overflows +
                        "\r\noverflow_labels=" + string.Join(" | ", overflowLabels.Distinct().ToArray()) +
                        "\r\nviolations=" + violations + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--shift-self-test", StringComparison.OrdinalIgnoreCase))
            {
                // The report path is args[1]; this branch reads no other arguments.
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "shift-self-test.txt");
                try
                {
                    var repository = new ShiftRepository();
                    // A shift that is already open is first closed at its own expected cash, so
                    // its difference is zero and the test's own shift is the only one open during
                    // the run.
                    var existing = repository.GetOpenShift();
                    if (existing != null)
                        repository.CloseShift(existing.Id, repository.GetSnapshot(existing).ExpectedCash, "Подготовка теста", DateTime.Now);
                    var openedAt = DateTime.Now;
                    // The opening float is 100000, and the seller's first and last names are
                    // passed as separate arguments.
                    var shift = repository.OpenShift(100000m, "Автоматическая проверка", openedAt, "Анна", "Иванова");
                    var shopRepository = new ShopRepository();
                    var product = new AlnoNor.Models.Product
                    {
                        Name = "Тест смены",
                        Barcode = "SHIFT-" + DateTime.Now.Ticks,
                        Price = 10000m,
                        Quantity = 3
                    };
                    // Saving the product gives it the Id that both sale lines use.
                    shopRepository.SaveProduct(product);
                    // One cash sale of 10000 and one card sale of 20000, two units at 10000, made
                    // while the shift is open. The product starts with 3 units, so both sales have
                    // stock.
                    shopRepository.SaveSale(new[] {
                        new SaleLine { ProductId = product.Id, ProductName = product.Name, UnitPrice = 10000m, Quantity = 1, TotalPrice = 10000m }
                    }, "Cash", DateTime.Now);
                    shopRepository.SaveSale(new[] {
                        new SaleLine { ProductId = product.Id, ProductName = product.Name, UnitPrice = 10000m, Quantity = 2, TotalPrice = 20000m }
                    }, "Card", DateTime.Now);
                    // One deposit of 50000 and one withdrawal of 20000 are recorded against the
                    // new shift.
                    repository.AddMovement(shift.Id, "Deposit", 50000m, "Размен", DateTime.Now);
                    repository.AddMovement(shift.Id, "Withdrawal", 20000m, "Инкассация", DateTime.Now);
                    // The snapshot is taken before closing, so it holds the open shift's figures.
                    var snapshot = repository.GetSnapshot(shift);
                    // CloseShift returns the closed shift together with its difference, and both
                    // are checked below.
                    var closed = repository.CloseShift(shift.Id, 135000m, "Проверка закрытия", DateTime.Now);
                    // Expected cash counts the opening float, cash sales and deposits, minus
                    // withdrawals; card sales are left out: 100000 + 10000 + 50000 - 20000 =
                    // 140000. Closing with 135000 gives a difference of 135000 - 140000 = -5000.
                    // Operations is 2 because two sales were recorded, and the movements do not
                    // count toward it.
                    bool valid = shift.HasSeller && shift.SellerFirstName == "Анна" && shift.SellerLastName == "Иванова" &&
                        snapshot.CashSales == 10000m && snapshot.CardSales == 20000m &&
                        snapshot.Operations == 2 && snapshot.ExpectedCash == 140000m &&
                        closed.Difference == -5000m && closed.Shift.ClosedAt.HasValue &&
                        repository.GetOpenShift() == null && repository.GetMovements(shift.Id).Count == 2 &&
                        repository.GetHistory(10).Count > 0;
                    // Amounts are written through decimal ToString under the ru-RU culture, so a
                    // fractional amount would print with a comma; both dates print as yyyy-MM-dd
                    // HH:mm:ss.
                    File.WriteAllText(outputPath, "status=" + (valid ? "ok" : "error") +
                        "\r\nopening=" + shift.OpeningCash +
                        "\r\nseller=" + shift.SellerName +
                        "\r\nopened_at=" + shift.OpenedAt.ToString("yyyy-MM-dd HH:mm:ss") +
                        "\r\ndeposits=" + snapshot.Deposits +
                        "\r\nwithdrawals=" + snapshot.Withdrawals +
                        "\r\ncash_sales=" + snapshot.CashSales +
                        "\r\ncard_sales=" + snapshot.CardSales +
                        "\r\noperations=" + snapshot.Operations +
                        "\r\nexpected=" + snapshot.ExpectedCash +
                        "\r\nclosing=" + closed.Shift.ClosingCash +
                        "\r\nclosed_at=" + closed.Shift.ClosedAt.Value.ToString("yyyy-MM-dd HH:mm:ss") +
                        "\r\ndifference=" + closed.Difference +
                        "\r\nhistory=" + repository.GetHistory(10).Count + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--dashboard-self-test", StringComparison.OrdinalIgnoreCase))
            {
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dashboard-self-test.txt");
                try
                {
                    // Load takes the current moment as its reference point for the dashboard
                    // figures.
                    var snapshot = new DashboardRepository().Load(DateTime.Now);
                    // The dashboard must show at least one product and exactly seven daily points.
                    // The low-stock count must be at least the out-of-stock count, since items at
                    // zero are among those low on stock.
                    bool valid = snapshot.ProductsCount > 0 && snapshot.DailySales.Count == 7 &&
                        snapshot.LowStockCount >= snapshot.OutOfStockCount;
                    // All figures are reported, but only the product count, the seven daily points
                    // and the low-stock rule decide the status.
                    File.WriteAllText(outputPath, "status=" + (valid ? "ok" : "error") +
                        "\r\nproducts=" + snapshot.ProductsCount +
                        "\r\nstock_units=" + snapshot.StockUnits +
                        "\r\nlow_stock=" + snapshot.LowStockCount +
                        "\r\nout_of_stock=" + snapshot.OutOfStockCount +
                        "\r\ncustomers=" + snapshot.CustomersCount +
                        "\r\nopen_debts=" + snapshot.OpenDebtsCount +
                        "\r\ndaily_points=" + snapshot.DailySales.Count +
                        "\r\ntop_products=" + snapshot.TopProducts.Count + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--branding-self-test", StringComparison.OrdinalIgnoreCase))
            {
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "branding-self-test.txt");
                try
                {
                    // The branding values below are set on the shared settings object before Save
                    // writes them.
                    var state = AppSettingsService.Current;
                    state.ProgramName = "DEMO RETAIL POS";
                    state.StoreName = "DEMO RETAIL STORE";
                    state.BrandTagline = "SMART RETAIL SYSTEM";
                    state.Theme = "Dark";
                    state.ColorScheme = "ClassicBlue";
                    state.CustomAccentColor = "#2563EB";
                    // These branding values are saved to the settings file, so they stay after the
                    // run.
                    AppSettingsService.Save();
                    // The palette is read after Save, with the dark theme and the ClassicBlue
                    // scheme in place.
                    var palette = PremiumThemeService.GetPalette();
                    // The receipt brand follows StoreName when that is set to a real name.
                    bool receiptIndependent = AppSettingsService.ReceiptBrandName == "DEMO RETAIL STORE";
                    // When StoreName is this value, the receipt brand is expected to fall back to
                    // ProgramName. StoreName is put back before the output line reports it.
                    state.StoreName = "МОЙ МАГАЗИН";
                    bool receiptFollowsDefault = AppSettingsService.ReceiptBrandName == "DEMO RETAIL POS";
                    state.StoreName = "DEMO RETAIL STORE";
                    // The expected accent is a fixed colour, not CustomAccentColor. The check
                    // therefore expects the dark ClassicBlue palette to ignore the custom value.
                    bool valid = AppSettingsService.ProgramName == "DEMO RETAIL POS" &&
                        string.Equals(state.Theme, "Dark", StringComparison.OrdinalIgnoreCase) &&
                        PremiumThemeService.ToHex(palette.Accent) == "#52C98B" &&
                        receiptIndependent && receiptFollowsDefault;
                    // The report reads the program name back through the service and the rest from
                    // Current; the two receipt flags are lower-cased.
                    File.WriteAllText(outputPath, "status=" + (valid ? "ok" : "error") +
                        "\r\nprogram_name=" + AppSettingsService.ProgramName +
                        "\r\nstore_name=" + state.StoreName +
                        "\r\ntheme=" + state.Theme +
                        "\r\ncolor_scheme=" + state.ColorScheme +
                        "\r\naccent=" + PremiumThemeService.ToHex(palette.Accent) +
                        "\r\nreceipt_brand=" + receiptIndependent.ToString().ToLowerInvariant() +
                        "\r\ndefault_receipt_follows_company=" + receiptFollowsDefault.ToString().ToLowerInvariant() + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--client-package-self-test", StringComparison.OrdinalIgnoreCase))
            {
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "client-package-self-test.txt");
                string archivePath = args.Length > 2
                    ? args[2]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "client-package-test.zip");
                try
                {
                    // These branding values are set and saved before the export, so the package is
                    // built from them.
                    var state = AppSettingsService.Current;
                    state.ProgramName = "CLIENT TEST POS";
                    state.StoreName = "CLIENT TEST STORE";
                    state.BrandTagline = "READY FOR SALE";
                    state.ColorScheme = "ClassicBlue";
                    // LogoPath is emptied before saving, so the package is built without a logo.
                    state.LogoPath = string.Empty;
                    AppSettingsService.Save();

                    // The archive is read back entry by entry and matched by name suffix. It must
                    // contain the executable, a brand.json naming the program, and a .cmd launcher
                    // whose name contains "ОТКРЫТЬ". It must not contain any entry ending in the
                    // shop database file name.
                    ClientPackageService.Export(archivePath);
                    bool executable = false;
                    bool brandConfig = false;
                    bool launcher = false;
                    bool databaseFileIncluded = false;
                    string brandText = string.Empty;
                    // ZipFile.OpenRead opens the archive read-only, and the using block releases
                    // the file handle once the entries have been read.
                    using (var zip = ZipFile.OpenRead(archivePath))
                    {
                        foreach (var entry in zip.Entries)
                        {
                            // Suffix matching means each expected file may sit in any folder
                            // inside the archive.
                            if (entry.FullName.EndsWith("AlnoNor.exe", StringComparison.OrdinalIgnoreCase))
                                executable = true;
                            if (entry.FullName.EndsWith("brand.json", StringComparison.OrdinalIgnoreCase))
                            {
                                brandConfig = true;
                                // brand.json is read in full; if several entries match, the text
                                // of the last one read is kept.
                                using (var reader = new StreamReader(entry.Open()))
                                    brandText = reader.ReadToEnd();
                            }
                            if (entry.FullName.EndsWith(".cmd", StringComparison.OrdinalIgnoreCase) &&
                                entry.FullName.IndexOf("ОТКРЫТЬ", StringComparison.OrdinalIgnoreCase) >= 0)
                                launcher = true;
                            if (entry.FullName.EndsWith("welnovan.db", StringComparison.OrdinalIgnoreCase))
                                databaseFileIncluded = true;
                        }
                    }
                    // The brand text must contain the program name set above, compared ordinally,
                    // so a change of case fails.
                    bool valid = executable && brandConfig && launcher &&
                        !databaseFileIncluded && brandText.IndexOf("CLIENT TEST POS", StringComparison.Ordinal) >= 0;
                    // The four flags are written through bool.ToString, and the archive path is
                    // listed as given.
                    File.WriteAllText(outputPath, "status=" + (valid ? "ok" : "error") +
                        "\r\nexecutable=" + executable +
                        "\r\nbrand_config=" + brandConfig +
                        "\r\nlauncher=" + launcher +
                        "\r\ncontains_shop_database=" + databaseFileIncluded +
                        "\r\narchive=" + archivePath + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--theme-self-test", StringComparison.OrdinalIgnoreCase))
            {
                // Any theme argument other than "Dark" (case-insensitive) selects Light. The
                // output path is the third argument.
                string theme = args.Length > 1 && string.Equals(args[1], "Dark", StringComparison.OrdinalIgnoreCase) ? "Dark" : "Light";
                // Because the theme name occupies args[1], the report path moves to args[2].
                string outputPath = args.Length > 2
                    ? args[2]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "theme-self-test.txt");
                try
                {
                    var state = AppSettingsService.Current;
                    state.ProgramName = "ALNONOR";
                    state.StoreName = "WELNOVAN";
                    state.BrandTagline = "КАССА • СКЛАД • АНАЛИТИКА";
                    state.Theme = theme;
                    state.ColorScheme = "ClassicBlue";
                    state.CustomAccentColor = "#2563EB";
                    // The theme is saved before App.InitializeComponent so the brushes the App
                    // loads already reflect it.
                    AppSettingsService.Save();
                    var app = new App();
                    app.InitializeComponent();
                    // The ResourceDictionary indexer returns null for a missing key, and as gives
                    // null for a brush that is not solid; either case fails valid.
                    var background = app.Resources["AppBackgroundBrush"] as SolidColorBrush;
                    var panel = app.Resources["PanelBrush"] as SolidColorBrush;
                    bool expectedDark = string.Equals(theme, "Dark", StringComparison.OrdinalIgnoreCase);
                    var window = new CashierWindow
                    {
                        ShowInTaskbar = false
                    };
                    window.Show();
                    window.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                    window.UpdateLayout();
                    // The layout check runs on the shown cashier window after UpdateLayout.
                    bool layoutValid = window.ThemeLayoutValidForTest();
                    window.Close();
                    // Dark needs a background red channel under 25 and a panel red channel under
                    // 40. Light needs the background above 230 and the panel at exactly 255.
                    bool valid = background != null && panel != null &&
                        (expectedDark ? background.Color.R < 25 && panel.Color.R < 40 : background.Color.R > 230 && panel.Color.R == 255) &&
                        layoutValid;
                    // A null brush is written as the hex of Colors.Transparent, so the canvas and
                    // panel lines are always present.
                    File.WriteAllText(outputPath, "status=" + (valid ? "ok" : "error") +
                        "\r\ntheme=" + theme +
                        "\r\ncanvas=" + PremiumThemeService.ToHex(background == null ? Colors.Transparent : background.Color) +
                        "\r\npanel=" + PremiumThemeService.ToHex(panel == null ? Colors.Transparent : panel.Color) +
                        "\r\naccent=" + PremiumThemeService.ToHex(PremiumThemeService.GetPalette().Accent) +
                        "\r\nlayout_valid=" + layoutValid + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--logo-self-test", StringComparison.OrdinalIgnoreCase))
            {
                // The logo source is args[1] and the report path args[2]; a missing source is
                // passed to ImportLogo as an empty string.
                string source = args.Length > 1 ? args[1] : string.Empty;
                string outputPath = args.Length > 2
                    ? args[2]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logo-self-test.txt");
                try
                {
                    // The logo is imported from the given source, and the returned path is what
                    // gets saved. The check then expects LogoPath to point at an existing file
                    // that BrandVisualService can load.
                    string imported = AppSettingsService.ImportLogo(source);
                    AppSettingsService.Current.ProgramName = "LOGO TEST POS";
                    AppSettingsService.Current.StoreName = "LOGO TEST COMPANY";
                    AppSettingsService.Current.LogoPath = imported;
                    AppSettingsService.Save();
                    // LoadLogo runs after Save, and a null result fails the run.
                    var loaded = BrandVisualService.LoadLogo();
                    var app = new App();
                    app.InitializeComponent();
                    // The receipt window is built from the shared sample receipt and shown so its
                    // branding can be checked after the idle wait.
                    var receiptWindow = new ReceiptWindow(CreatePreviewReceipt())
                    {
                        ShowInTaskbar = false
                    };
                    receiptWindow.Show();
                    receiptWindow.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                    bool receiptWindowValid = receiptWindow.ReceiptBrandingValidForTest;
                    receiptWindow.Close();
                    // The printed-receipt branding is checked on a fresh sample receipt after the
                    // receipt window has closed.
                    bool printedReceiptValid = AdaptiveReceiptPrintService.ValidateReceiptBrandingForTest(CreatePreviewReceipt());
                    bool valid = loaded != null && File.Exists(AppSettingsService.LogoPath) && receiptWindowValid && printedReceiptValid;
                    File.WriteAllText(outputPath, "status=" + (valid ? "ok" : "error") +
                        "\r\nlogo_path=" + AppSettingsService.LogoPath +
                        "\r\nloaded=" + (loaded != null) +
                        "\r\nreceipt_window=" + receiptWindowValid.ToString().ToLowerInvariant() +
                        "\r\nprinted_receipt=" + printedReceiptValid.ToString().ToLowerInvariant() + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--customer-self-test", StringComparison.OrdinalIgnoreCase))
            {
                // The report path is args[1]; this branch reads no other arguments.
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "customer-self-test.txt");
                try
                {
                    var repository = new CustomerRepository();
                    // The customers already stored, and the debts counted for each of them, are
                    // reported only and take no part in the status.
                    var importedCustomers = repository.GetCustomers(null);
                    int importedDebts = 0;
                    foreach (var customer in importedCustomers)
                        importedDebts += repository.GetDebts(customer.Id, true).Count;
                    // SaveCustomer returns the saved customer, whose Id the debt, payment and
                    // deletion steps use.
                    var created = repository.SaveCustomer(new Customer
                    {
                        Name = "Test Customer",
                        Phone = "+998000000000",
                        Note = "Automated test",
                        CreatedAt = DateTime.Now
                    });
                    // The debt of 1000 is added to the new customer and returned with its Id.
                    var debt = repository.AddDebt(created.Id, "Test debt", 1000m, "Automated test", DateTime.Now);
                    bool activeDeletionBlocked = false;
                    // Deleting a customer with an active debt must throw
                    // InvalidOperationException. Any other exception type escapes to the outer
                    // catch and fails the whole run.
                    try { repository.DeleteCustomer(created.Id); }
                    catch (InvalidOperationException) { activeDeletionBlocked = true; }
                    // 1000 − 400 leaves a balance of 600. The second payment of 600 brings it to
                    // 0.
                    repository.AddPayment(debt.Id, 400m, "Cash", "Part 1", DateTime.Now);
                    decimal afterPartial = repository.GetDebt(debt.Id).Balance;
                    // The second payment is dated one second later, so it is the latest one and
                    // its method, Card, must be recorded as the last payment method.
                    repository.AddPayment(debt.Id, 600m, "Card", "Part 2", DateTime.Now.AddSeconds(1));
                    var afterFull = repository.GetDebt(debt.Id);
                    bool paymentMethodSaved = afterFull.LastPaymentMethod == "Card" && afterFull.LastPaymentAt.HasValue;
                    // The payment count and the payment list below come from two separate calls.
                    int paymentCount = repository.GetPayments(debt.Id).Count;
                    var payments = repository.GetPayments(debt.Id);
                    // A second debt of 500 is added only to be cancelled and deleted.
                    var cancelledDebt = repository.AddDebt(created.Id, "Cancelled test debt", 500m, "Automated test", DateTime.Now);
                    // A cancelled debt must read back as cancelled with balance 0. Only then can
                    // it be deleted like a paid one.
                    repository.CancelDebt(cancelledDebt.Id);
                    var cancelled = repository.GetDebt(cancelledDebt.Id);
                    bool cancellationSaved = cancelled != null && cancelled.IsCancelled && cancelled.Balance == 0;
                    repository.DeleteClosedDebt(cancelledDebt.Id);
                    bool cancelledRecordDeleted = repository.GetDebt(cancelledDebt.Id) == null;
                    repository.DeleteClosedDebt(debt.Id);
                    bool paidRecordDeleted = repository.GetDebt(debt.Id) == null;
                    // The customer is deleted only after both debts have been removed. The earlier
                    // attempt, made while a debt was active, had to fail.
                    repository.DeleteCustomer(created.Id);
                    // All returns true on an empty list, so deletion also passes when no customers
                    // remain at all.
                    bool deleted = repository.GetCustomers(null).All(value => value.Id != created.Id);
                    bool paymentMethods = payments.Count == 2 &&
                        payments.Exists(value => value.PaymentMethod == "Cash") &&
                        payments.Exists(value => value.PaymentMethod == "Card");
                    bool valid = afterPartial == 600m && afterFull.Balance == 0m &&
                        paymentCount == 2 &&
                        paymentMethods &&
                        paymentMethodSaved && cancellationSaved &&
                        cancelledRecordDeleted && paidRecordDeleted &&
                        activeDeletionBlocked && deleted;
                    // Balances print through decimal ToString under the ru-RU culture; the step
                    // results are written as ok or error.
                    File.WriteAllText(outputPath, "status=" + (valid ? "ok" : "error") +
                        "\r\nimported_customers=" + importedCustomers.Count +
                        "\r\nimported_debts=" + importedDebts +
                        "\r\nafter_partial=" + afterPartial +
                        "\r\nafter_full=" + afterFull.Balance +
                        "\r\npayments=" + paymentCount +
                        "\r\npayment_methods=" + (paymentMethods ? "ok" : "error") +
                        "\r\nlatest_payment=" + (paymentMethodSaved ? "Card" : "error") +
                        "\r\ncancel_debt=" + (cancellationSaved ? "ok" : "error") +
                        "\r\ndelete_cancelled=" + (cancelledRecordDeleted ? "ok" : "error") +
                        "\r\ndelete_paid=" + (paidRecordDeleted ? "ok" : "error") +
                        "\r\nprotect_active_customer=" + (activeDeletionBlocked ? "ok" : "error") +
                        "\r\ndelete_customer=" + (deleted ? "ok" : "error") + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--data-self-test", StringComparison.OrdinalIgnoreCase))
            {
                // The report path is args[1]; this branch reads no other arguments.
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data-self-test.txt");
                try
                {
                    var repository = new ShopRepository();
                    // The first product in stock is used; a product with 6 units is created only
                    // when none has stock.
                    var product = repository.GetProducts(null, false).FirstOrDefault(value => value.Quantity > 0);
                    if (product == null)
                    {
                        product = new AlnoNor.Models.Product
                        {
                            Name = "Automated sale test",
                            Barcode = "SALE-SELF-TEST-" + Guid.NewGuid().ToString("N"),
                            Price = 1000,
                            Quantity = 6
                        };
                        repository.SaveProduct(product);
                    }
                    // The sale and receipt counts are read before the sale, and the stock comes
                    // from the product object already loaded.
                    int salesBefore = repository.CountSales();
                    int receiptsBefore = repository.CountReceipts();
                    int quantityBefore = product.Quantity;
                    // The sale line is one unit at the product's own price.
                    var saleLine = new SaleLine { ProductId = product.Id, ProductName = product.Name, Quantity = 1, UnitPrice = product.Price, TotalPrice = product.Price };
                    // SaveSale returns the receipt, whose Id and number are used by the item,
                    // return and lookup steps.
                    var receipt = repository.SaveSale(new[] { saleLine }, "Cash", DateTime.Now);
                    var updated = repository.GetProductByBarcode(product.Barcode);
                    // The sale passes only when there is one more sale, one more receipt, one unit
                    // less in stock and exactly one receipt item.
                    bool saleValid = repository.CountSales() == salesBefore + 1 &&
                        repository.CountReceipts() == receiptsBefore + 1 &&
                        updated.Quantity == quantityBefore - 1 &&
                        repository.GetReceiptItems(receipt.Id).Count == 1;
                    // The return is dated one second after the sale. A return is expected to add
                    // its own sale row, so sales grow by 2 in total and stock goes back to where
                    // it started.
                    repository.ReturnReceipt(receipt.Id, DateTime.Now.AddSeconds(1));
                    var restored = repository.GetProductByBarcode(product.Barcode);
                    // The lookup spans yesterday to tomorrow, so a sale made just before midnight
                    // is still found after the date changes.
                    var returnedReceipt = repository.GetReceipts(DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1), receipt.ReceiptNumber).First();
                    bool returnValid = repository.CountSales() == salesBefore + 2 &&
                        restored.Quantity == quantityBefore &&
                        returnedReceipt.Status == "Returned";
                    // CreateAutomaticBackup returns the archive path, and the check only confirms
                    // that this file exists.
                    bool backupCreated = File.Exists(BackupService.CreateAutomaticBackup());
                    bool valid = saleValid && returnValid && backupCreated;
                    // The report lists the receipt number, the three results as True or False, and
                    // the before and after counts for sales, receipts and stock.
                    File.WriteAllText(outputPath, "status=" + (valid ? "ok" : "error") +
                        "\r\nreceipt=" + receipt.ReceiptNumber +
                        "\r\nsale_valid=" + saleValid +
                        "\r\nreturn_valid=" + returnValid +
                        "\r\nbackup_created=" + backupCreated +
                        "\r\nsales_before=" + salesBefore +
                        "\r\nsales_after=" + repository.CountSales() +
                        "\r\nreceipts_before=" + receiptsBefore +
                        "\r\nreceipts_after=" + repository.CountReceipts() +
                        "\r\nstock_before=" + quantityBefore +
                        "\r\nstock_after_sale=" + updated.Quantity +
                        "\r\nstock_after_return=" + restored.Quantity + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--localization-self-test", StringComparison.OrdinalIgnoreCase))
            {
                // The language comes first and the output path second. The default language is
                // "En".
                string language = args.Length > 1 ? args[1] : "En";
                string outputPath = args.Length > 2
                    ? args[2]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "localization-self-test.txt");
                try
                {
                    AppSettingsService.Current.Language = language;
                    var app = new App();
                    app.InitializeComponent();
                    // The settings window is kept in its own variable because its theme toggle is
                    // exercised below; it is also walked with the other windows.
                    var settingsWindow = new SettingsWindow();
                    var windows = new List<Window>
                    {
                        new CashierWindow(),
                        new ProductsWindow(),
                        new SalesWindow(),
                        new ReceiptsWindow(),
                        new CustomersWindow(),
                        new SuspendedCartsWindow(new ShopRepository()),
                        settingsWindow,
                        new ShiftsWindow(),
                        new AddProductWindow(null),
                        new AlnoNor.Views.CalculatorWindow(425000m)
                    };
                    windows.Add(new DebtEditWindow(new Customer { Id = 1, Name = "Test customer", Phone = "+998 90 000 00 00" }));
                    windows.Add(new PaymentWindow(new CustomerDebt { Id = 1, CustomerId = 1, CustomerName = "Test customer", Description = "Test product", Amount = 1000, PaidAmount = 250, CreatedAt = DateTime.Now }));
                    windows.Add(new PaymentHistoryWindow(new CustomerDebt { Id = 1, CustomerId = 1, CustomerName = "Test customer", Description = "Test product", Amount = 1000, PaidAmount = 250, CreatedAt = DateTime.Now }, new List<DebtPayment>()));
                    // The sample receipt item is named Test product, and its subtotal and total
                    // are 1.
                    windows.Add(new ReceiptWindow(new ReceiptData { Number = "TEST", Date = DateTime.Now, PaymentType = "Cash", Items = new List<ReceiptItem> { new ReceiptItem { Name = "Test product", Amount = 1m } }, Subtotal = 1m, Total = 1m }));
                    // The theme toggle on the settings window is exercised before the windows are
                    // walked. Its result is part of the pass condition.
                    bool toggled = settingsWindow.ToggleThemeForTest();
                    var untranslated = new List<string>();
                    foreach (var window in windows)
                    {
                        window.ShowInTaskbar = false;
                        window.Show();
                        window.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                        // Localization is applied after the idle wait, so text set by Loaded
                        // handlers is translated too. The tree is then searched for any text left
                        // in Cyrillic.
                        AlnoNor.Services.UiLocalizationService.Apply(window);
                        // CollectCyrillic walks the localized window's tree and adds each text
                        // that still contains Cyrillic.
                        CollectCyrillic(window, untranslated);
                        window.Close();
                    }
                    // T returns the text for a key in the current language; these three probes
                    // feed the pass condition.
                    string settings = AlnoNor.Services.UiLocalizationService.T("Settings");
                    string addDebt = AlnoNor.Services.UiLocalizationService.T("AddDebt");
                    string probe = AlnoNor.Services.UiLocalizationService.T("CustomersHelp");
                    string currency = AlnoNor.Services.UiLocalizationService.CurrencyDisplayName("TRY");
                    // A sample receipt with Card payment and Returned status checks how those
                    // texts read in the chosen language.
                    var receipt = new SaleReceipt { PaymentType = "Card", Status = "Returned" };
                    // Buttons and windows are ContentControls, so the same text can be collected
                    // twice; Distinct counts each string once.
                    int count = untranslated.Distinct().Count();
                    // Russian skips the translation checks. Kazakh is exempt from the payment,
                    // status and untranslated-text checks. English skips the customers-help probe
                    // and the currency-name check, because the English strings are the very texts
                    // those checks test against.
                    bool valid = (string.Equals(language, "Ru", StringComparison.OrdinalIgnoreCase) ||
                        (!string.Equals(settings, "Настройки", StringComparison.OrdinalIgnoreCase) && !string.Equals(addDebt, "Добавить долг", StringComparison.OrdinalIgnoreCase) && (string.Equals(language, "En", StringComparison.OrdinalIgnoreCase) || !string.Equals(probe, "Customer cards, partial payments, and history", StringComparison.OrdinalIgnoreCase)))) &&
                        (string.Equals(language, "Ru", StringComparison.OrdinalIgnoreCase) || string.Equals(language, "Kk", StringComparison.OrdinalIgnoreCase) || (!string.Equals(receipt.PaymentText, "Карта", StringComparison.OrdinalIgnoreCase) && !string.Equals(receipt.StatusText, "Возвращён", StringComparison.OrdinalIgnoreCase))) &&
                        (string.Equals(language, "Ru", StringComparison.OrdinalIgnoreCase) || string.Equals(language, "Kk", StringComparison.OrdinalIgnoreCase) || count == 0) && toggled &&
                        (string.Equals(language, "En", StringComparison.OrdinalIgnoreCase) || !string.Equals(currency, "₺  Turkish lira (TRY)", StringComparison.OrdinalIgnoreCase));
                    // Only the first 80 distinct untranslated strings are listed, while
                    // untranslated_count counts all distinct ones.
                    File.WriteAllText(outputPath, "status=" + (valid ? "ok" : "error") +
                        "\r\nlanguage=" + language +
                        "\r\nsettings=" + settings +
                        "\r\nadd_debt=" + addDebt +
                        "\r\nprobe=" + probe +
                        "\r\ncurrency=" + currency +
                        "\r\ntheme_buttons=" + toggled +
                        "\r\npayment=" + receipt.PaymentText +
                        "\r\nreceipt_status=" + receipt.StatusText +
                        "\r\nuntranslated_count=" + count +
                        "\r\nuntranslated=" + string.Join(" | ", untranslated.Distinct().Take(80).ToArray()) + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--label-quality-self-test", StringComparison.OrdinalIgnoreCase))
            {
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "label-quality-self-test.txt");
                try
                {
                    // The language is forced to Russian, so labels are checked in that language
                    // whatever the settings held.
                    AppSettingsService.Current.Language = "Ru";
                    var app = new App();
                    app.InitializeComponent();
                    // The nine windows are shown one at a time; the add-product window and the
                    // dialogs are not part of this label check.
                    var windows = new List<Window>
                    {
                        new CashierWindow(),
                        new ProductsWindow(),
                        new SalesWindow(),
                        new ReceiptsWindow(),
                        new CustomersWindow(),
                        new SettingsWindow(),
                        new ShiftsWindow(),
                        new DashboardWindow(),
                        new SuspendedCartsWindow(new ShopRepository())
                    };
                    var labels = new List<string>();
                    foreach (var window in windows)
                    {
                        window.ShowInTaskbar = false;
                        window.Show();
                        window.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                        AlnoNor.Services.UiLocalizationService.Apply(window);
                        window.UpdateLayout();
                        // CollectLabels gathers every non-empty text, so labels.Count includes
                        // duplicates, while the checks below use Distinct.
                        CollectLabels(window, labels);
                        window.Close();
                    }
                    // Each marker is a phrase that must not occur in any label, compared
                    // case-insensitively.
                    string[] foreign = new[]
                    {
                        "PREMIUM RETAIL", "WHITE LABEL", "SHIFT CONTROL",
                        "ОПЛАТЫ ПО", "Оплат по", "История оплат",
                        "МАЛО ОСТАТКА", "СОЗДАТЬ ВЕРСИЮ ДЛЯ КЛИЕНТА",
                        "Готовая версия для покупателя", "ДЛЯ ПРОДАЖИ"
                    };
                    var problems = new List<string>();
                    foreach (string label in labels.Distinct())
                    {
                        // The two exact labels are flagged only as whole labels. Each marker in
                        // the foreign list is flagged wherever it appears inside a label.
                        if (string.Equals(label, "Нал", StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(label, "ПРОДАЖ", StringComparison.OrdinalIgnoreCase))
                            problems.Add(label);
                        foreach (string marker in foreign)
                            if (label.IndexOf(marker, StringComparison.OrdinalIgnoreCase) >= 0)
                                problems.Add(label);
                    }
                    // Each formatter is called for 1, 2 and 5, and the results are matched by
                    // position against expectedCounts below.
                    string[] counts = new[]
                    {
                        AlnoNor.Services.UiLocalizationService.FormatReceiptSummary(1, "100 сум"),
                        AlnoNor.Services.UiLocalizationService.FormatReceiptSummary(2, "200 сум"),
                        AlnoNor.Services.UiLocalizationService.FormatReceiptSummary(5, "500 сум"),
                        AlnoNor.Services.UiLocalizationService.FormatSalesToday(1),
                        AlnoNor.Services.UiLocalizationService.FormatSalesToday(2),
                        AlnoNor.Services.UiLocalizationService.FormatSalesToday(5)
                    };
                    // These cover the three Russian plural forms: 1 takes the singular, 2 the
                    // "few" form and 5 the "many" form, as in 1 чек, 2 чека, 5 чеков.
                    string[] expectedCounts = new[]
                    {
                        "1 чек  •  100 сум", "2 чека  •  200 сум", "5 чеков  •  500 сум",
                        "1 продажа сегодня", "2 продажи сегодня", "5 продаж сегодня"
                    };
                    // A mismatch adds the produced text, not the expected one, to problems.
                    for (int i = 0; i < counts.Length; i++)
                        if (!string.Equals(counts[i], expectedCounts[i], StringComparison.Ordinal))
                            problems.Add(counts[i]);
                    bool valid = problems.Count == 0;
                    // labels is the total count before duplicates are removed; the count checks
                    // and the distinct problems are joined with " | ".
                    File.WriteAllText(outputPath, "status=" + (valid ? "ok" : "error") +
                        "\r\nwindows=" + windows.Count +
                        "\r\nlabels=" + labels.Count +
                        "\r\ncount_checks=" + string.Join(" | ", counts) +
                        "\r\nproblems=" + string.Join(" | ", problems.Distinct().ToArray()) + "\r\n");
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath, "status=error\r\n" + ex);
                }
                return;
            }
            // One branch serves five preview switches; the switch chooses the window and its size
            // below.
            if (args.Length > 0 && (string.Equals(args[0], "--render-products-preview", StringComparison.OrdinalIgnoreCase) || string.Equals(args[0], "--render-sales-preview", StringComparison.OrdinalIgnoreCase) || string.Equals(args[0], "--render-receipts-preview", StringComparison.OrdinalIgnoreCase) || string.Equals(args[0], "--render-add-product-preview", StringComparison.OrdinalIgnoreCase) || string.Equals(args[0], "--render-receipt-preview", StringComparison.OrdinalIgnoreCase)))
            {
                // All five switches share the same default file name, section-preview.png.
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "section-preview.png");
                try
                {
                    var app = new App();
                    app.InitializeComponent();
                    // The optional third and fourth arguments set the currency and language in
                    // memory before the window is built. They are not saved.
                    if (args.Length > 2 && !string.IsNullOrWhiteSpace(args[2]))
                        AppSettingsService.Current.Currency = args[2];
                    if (args.Length > 3 && !string.IsNullOrWhiteSpace(args[3]))
                        AppSettingsService.Current.Language = args[3];
                    // window, width and height are assigned in every arm, so the compiler accepts
                    // their use after the chain.
                    Window window;
                    double width;
                    double height;
                    if (string.Equals(args[0], "--render-products-preview", StringComparison.OrdinalIgnoreCase))
                    {
                        window = new ProductsWindow();
                        width = 1180;
                        height = 760;
                    }
                    else if (string.Equals(args[0], "--render-sales-preview", StringComparison.OrdinalIgnoreCase))
                    {
                        window = new SalesWindow();
                        width = 1180;
                        height = 760;
                    }
                    else if (string.Equals(args[0], "--render-receipts-preview", StringComparison.OrdinalIgnoreCase))
                    {
                        window = new ReceiptsWindow();
                        width = 1080;
                        height = 720;
                    }
                    else if (string.Equals(args[0], "--render-add-product-preview", StringComparison.OrdinalIgnoreCase))
                    {
                        window = new AddProductWindow(null);
                        width = 560;
                        height = 520;
                    }
                    else
                    {
                        // The receipt preview falls through to the final else and uses the shared
                        // sample receipt.
                        window = new ReceiptWindow(CreatePreviewReceipt());
                        width = 900;
                        height = 900;
                    }
                    // Size and position are fixed before Show so the window lays out at the
                    // capture size from the start. Each width and height is a whole number, so the
                    // pixel size below matches it exactly.
                    window.WindowState = WindowState.Normal;
                    window.Width = width;
                    window.Height = height;
                    window.Left = 0;
                    window.Top = 0;
                    window.ShowInTaskbar = false;
                    window.Show();
                    window.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                    window.Measure(new Size(width, height));
                    window.Arrange(new Rect(0, 0, width, height));
                    window.UpdateLayout();
                    // Convert.ToInt32 rounds a double, but every size here is a whole number, so
                    // the bitmap matches the layout size exactly.
                    var bitmap = new RenderTargetBitmap(Convert.ToInt32(width), Convert.ToInt32(height), 96, 96, PixelFormats.Pbgra32);
                    bitmap.Render(window);
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    using (var stream = File.Create(outputPath))
                        encoder.Save(stream);
                    window.Close();
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath + ".error.txt", ex.ToString());
                }
                return;
            }
            // These switches share the sample debt and pick their window and size below.
            if (args.Length > 0 && (string.Equals(args[0], "--render-debt-preview", StringComparison.OrdinalIgnoreCase) || string.Equals(args[0], "--render-payment-preview", StringComparison.OrdinalIgnoreCase) || string.Equals(args[0], "--render-payment-history-preview", StringComparison.OrdinalIgnoreCase) || string.Equals(args[0], "--render-customers-preview", StringComparison.OrdinalIgnoreCase)))
            {
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "debt-preview.png");
                try
                {
                    var app = new App();
                    app.InitializeComponent();
                    // Sample debt of 2500000 with 700000 paid, which leaves 1800000 outstanding.
                    // The payment history lists 300000 and 400000, which add up to the paid
                    // amount.
                    var debt = new CustomerDebt
                    {
                        Id = 1,
                        CustomerId = 1,
                        CustomerName = "Иван Петров",
                        Description = "Телефон Samsung A55",
                        Amount = 2500000,
                        PaidAmount = 700000,
                        CreatedAt = DateTime.Now.AddDays(-5)
                    };
                    Window window;
                    double width;
                    double height;
                    // The customers window needs no sample debt; the three other windows receive
                    // it.
                    if (string.Equals(args[0], "--render-customers-preview", StringComparison.OrdinalIgnoreCase))
                    {
                        window = new CustomersWindow();
                        width = 1180; height = 760;
                    }
                    else if (string.Equals(args[0], "--render-payment-preview", StringComparison.OrdinalIgnoreCase))
                    {
                        window = new PaymentWindow(debt);
                        width = 540; height = 505;
                    }
                    else if (string.Equals(args[0], "--render-payment-history-preview", StringComparison.OrdinalIgnoreCase))
                    {
                        // The payment history window is given two sample payments, newer first.
                        window = new PaymentHistoryWindow(debt, new List<DebtPayment>
                        {
                            new DebtPayment { Id = 2, DebtId = 1, Amount = 300000, PaidAt = DateTime.Now.AddDays(-1), PaymentMethod = "Card" },
                            new DebtPayment { Id = 1, DebtId = 1, Amount = 400000, PaidAt = DateTime.Now.AddDays(-3), PaymentMethod = "Cash" }
                        });
                        width = 760; height = 520;
                    }
                    else
                    {
                        window = new DebtEditWindow(new Customer { Id = 1, Name = "Иван Петров", Phone = "+998 90 123 45 67" });
                        width = 560; height = 575;
                    }
                    // The window gets its size and position before Show, so it lays out at the
                    // capture size from the start.
                    window.WindowState = WindowState.Normal;
                    window.Width = width;
                    window.Height = height;
                    window.Left = 0;
                    window.Top = 0;
                    window.ShowInTaskbar = false;
                    window.Show();
                    window.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                    window.Measure(new Size(width, height));
                    window.Arrange(new Rect(0, 0, width, height));
                    window.UpdateLayout();
                    var bitmap = new RenderTargetBitmap(Convert.ToInt32(width), Convert.ToInt32(height), 96, 96, PixelFormats.Pbgra32);
                    bitmap.Render(window);
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    using (var stream = File.Create(outputPath)) encoder.Save(stream);
                    window.Close();
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath + ".error.txt", ex.ToString());
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--render-controls-preview", StringComparison.OrdinalIgnoreCase))
            {
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "controls-preview.png");
                try
                {
                    var app = new App();
                    app.InitializeComponent();
                    // A plain Window is built in code here, with no XAML view behind it.
                    var window = new Window
                    {
                        Width = 760,
                        Height = 560,
                        WindowState = WindowState.Normal,
                        WindowStartupLocation = WindowStartupLocation.Manual,
                        Left = 0,
                        Top = 0,
                        ShowInTaskbar = false,
                        Title = "Controls preview"
                    };
                    // The brushes are set as resource references, so they pick up whatever theme
                    // the App loaded.
                    window.SetResourceReference(Control.BackgroundProperty, "AppBackgroundBrush");
                    var card = new Border
                    {
                        Width = 650,
                        Padding = new Thickness(28),
                        CornerRadius = new CornerRadius(14),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    card.SetResourceReference(Border.BackgroundProperty, "PanelBrush");
                    card.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
                    card.BorderThickness = new Thickness(1.5);
                    var panel = new StackPanel();
                    var title = new TextBlock { Text = "Поля выбора", FontSize = 24, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0,0,0,20) };
                    title.SetResourceReference(TextBlock.ForegroundProperty, "InkBrush");
                    panel.Children.Add(title);
                    panel.Children.Add(ControlLabel("Язык"));
                    // Ten language entries are listed, and index 0 is selected.
                    var language = new ComboBox
                    {
                        ItemsSource = new[] { "RU  Русский", "UZ  O'zbekcha", "EN  English",
                            "TR  Türkçe", "DE  Deutsch", "FR  Français", "ES  Español", "IT  Italiano", "AZ  Azərbaycanca", "KK  Қазақша" },
                        SelectedIndex = 0,
                        Margin = new Thickness(0, 6, 0, 18)
                    };
                    panel.Children.Add(language);
                    panel.Children.Add(ControlLabel("Валюта"));
                    // Seven currency entries are listed, and index 0 is selected.
                    var currency = new ComboBox
                    {
                        ItemsSource = new[] { "Узбекский сум (UZS)", "₽  Российский рубль (RUB)", "$  Доллар США (USD)",
                            "€  Евро (EUR)", "₺  Турецкая лира (TRY)",
                            "₼  Азербайджанский манат (AZN)", "₸  Казахстанский тенге (KZT)" },
                        SelectedIndex = 0,
                        Margin = new Thickness(0, 6, 0, 18)
                    };
                    panel.Children.Add(currency);
                    panel.Children.Add(ControlLabel("Дата отчёта"));
                    // The date picker starts on today's date.
                    var date = new DatePicker
                    {
                        SelectedDate = DateTime.Today,
                        Margin = new Thickness(0, 6, 0, 18)
                    };
                    panel.Children.Add(date);
                    // A Calendar placed inside the window shows the calendar look in the bitmap,
                    // since drop-down popups are not captured.
                    var pickerCalendar = new System.Windows.Controls.Calendar
                    {
                        SelectedDate = DateTime.Today,
                        HorizontalAlignment = HorizontalAlignment.Left
                    };
                    panel.Children.Add(pickerCalendar);
                    card.Child = panel;
                    // The card becomes the whole window content before Show.
                    window.Content = card;
                    window.Show();
                    // The combo box and date picker need to be loaded before their drop-downs can
                    // open. Each drop-down is opened, left until idle, then closed again.
                    // Drop-downs draw in their own popup windows, which the window bitmap does not
                    // include.
                    window.Dispatcher.Invoke(() => { }, DispatcherPriority.Loaded);
                    language.IsDropDownOpen = true;
                    window.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                    language.IsDropDownOpen = false;
                    date.IsDropDownOpen = true;
                    window.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                    date.IsDropDownOpen = false;
                    // Measure, Arrange and the bitmap all use 760 by 560.
                    window.Measure(new Size(760, 560));
                    window.Arrange(new Rect(0, 0, 760, 560));
                    window.UpdateLayout();
                    var bitmap = new RenderTargetBitmap(760, 560, 96, 96, PixelFormats.Pbgra32);
                    bitmap.Render(window);
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    using (var stream = File.Create(outputPath))
                        encoder.Save(stream);
                    window.Close();
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath + ".error.txt", ex.ToString());
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--render-settings-preview", StringComparison.OrdinalIgnoreCase))
            {
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings-preview.png");
                // The language defaults to "Ru". Any theme argument other than "Dark" means Light.
                string language = args.Length > 2 ? args[2] : "Ru";
                string theme = args.Length > 3 && string.Equals(args[3], "Dark", StringComparison.OrdinalIgnoreCase) ? "Dark" : "Light";
                try
                {
                    // The language and theme are set in memory before the App is created.
                    AppSettingsService.Current.Language = language;
                    AppSettingsService.Current.Theme = theme;
                    var app = new App();
                    app.InitializeComponent();
                    // Apply runs after InitializeComponent, so it acts on the resources that call
                    // has just loaded.
                    PremiumThemeService.Apply(app);
                    var window = new SettingsWindow();
                    window.WindowState = WindowState.Normal;
                    window.Width = 1080;
                    window.Height = 760;
                    window.WindowStartupLocation = WindowStartupLocation.Manual;
                    window.Left = 0;
                    window.Top = 0;
                    window.ShowInTaskbar = false;
                    window.Show();
                    // The wait at Loaded priority lets the window's Loaded work run before
                    // localization is applied to it.
                    window.Dispatcher.Invoke(() => { }, DispatcherPriority.Loaded);
                    AlnoNor.Services.UiLocalizationService.Apply(window);
                    // The idle wait after localization lets layout and rendering catch up with the
                    // translated text.
                    window.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                    window.Measure(new Size(1080, 760));
                    window.Arrange(new Rect(0, 0, 1080, 760));
                    window.UpdateLayout();
                    var bitmap = new RenderTargetBitmap(1080, 760, 96, 96, PixelFormats.Pbgra32);
                    bitmap.Render(window);
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    using (var stream = File.Create(outputPath))
                        encoder.Save(stream);
                    window.Close();
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath + ".error.txt", ex.ToString());
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--render-smart-search-preview", StringComparison.OrdinalIgnoreCase))
            {
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "smart-search-preview.png");
                try
                {
                    var app = new App();
                    app.InitializeComponent();
                    var window = new AlnoNor.Views.CashierWindow
                    {
                        WindowState = WindowState.Normal,
                        Width = 1280,
                        Height = 760,
                        ShowInTaskbar = false
                    };
                    window.Show();
                    window.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                    // The search popup is filled after the window has settled, and a second idle
                    // wait lets it lay out.
                    window.PrepareSmartSearchPreview();
                    window.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                    // Only the search popup's content is captured, not the window behind it.
                    var popup = window.SmartSearchPopupVisualForTest;
                    // Measure is given 820 by 500 as the available space, which bounds the
                    // DesiredSize used below.
                    popup.Measure(new Size(820, 500));
                    // Until the popup has been arranged its actual size is 0, so the size measured
                    // within 820 by 500 is used instead, never less than 1.
                    double popupWidth = Math.Max(1, popup.ActualWidth > 0 ? popup.ActualWidth : popup.DesiredSize.Width);
                    double popupHeight = Math.Max(1, popup.ActualHeight > 0 ? popup.ActualHeight : popup.DesiredSize.Height);
                    popup.Arrange(new Rect(0, 0, popupWidth, popupHeight));
                    popup.UpdateLayout();
                    // Both sides are rounded up, so the bitmap never cuts off a final partial
                    // pixel.
                    var bitmap = new RenderTargetBitmap(
                        Convert.ToInt32(Math.Ceiling(popupWidth)),
                        Convert.ToInt32(Math.Ceiling(popupHeight)),
                        96, 96, PixelFormats.Pbgra32);
                    bitmap.Render(popup);
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    using (var stream = File.Create(outputPath))
                        encoder.Save(stream);
                    window.Close();
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath + ".error.txt", ex.ToString());
                }
                return;
            }
            // Four cashier window variants share one branch, and all default to preview.png.
            if (args.Length > 0 && (string.Equals(args[0], "--render-preview", StringComparison.OrdinalIgnoreCase) || string.Equals(args[0], "--render-filled-cart-preview", StringComparison.OrdinalIgnoreCase) || string.Equals(args[0], "--render-favorites-preview", StringComparison.OrdinalIgnoreCase) || string.Equals(args[0], "--render-update-banner-preview", StringComparison.OrdinalIgnoreCase)))
            {
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "preview.png");
                try
                {
                    // The filled-cart flag is computed once and used both to add the product and
                    // to discard the cart after the capture.
                    bool filledCart = string.Equals(args[0], "--render-filled-cart-preview", StringComparison.OrdinalIgnoreCase);
                    var app = new App();
                    app.InitializeComponent();
                    // The fourth argument switches the theme only when it is "Dark" or "Light";
                    // any other value leaves the loaded theme in place.
                    if (args.Length > 3)
                    {
                        if (string.Equals(args[3], "Dark", StringComparison.OrdinalIgnoreCase) || string.Equals(args[3], "Light", StringComparison.OrdinalIgnoreCase))
                        {
                            AppSettingsService.Current.Theme = args[3];
                            // Apply runs only for a recognised theme argument and replaces the
                            // brushes the App loaded.
                            PremiumThemeService.Apply(app);
                        }
                    }
                    var window = new CashierWindow();
                    window.WindowState = WindowState.Normal;
                    window.Width = 1280;
                    window.Height = 760;
                    window.Left = 0;
                    window.Top = 0;
                    window.ShowInTaskbar = false;
                    window.Show();
                    // This branch waits at Loaded priority, not ApplicationIdle as most branches
                    // do.
                    window.Dispatcher.Invoke(() => { }, DispatcherPriority.Loaded);
                    if (string.Equals(args[0], "--render-favorites-preview", StringComparison.OrdinalIgnoreCase))
                        window.PrepareFavoriteProductsPreview();
                    if (string.Equals(args[0], "--render-update-banner-preview", StringComparison.OrdinalIgnoreCase))
                        window.PrepareUpdateNotificationPreview();
                    if (filledCart)
                    {
                        window.AddPreviewProduct();
                        // For the filled-cart preview, the third argument is passed on as the
                        // discount text. The other variants ignore it.
                        if (args.Length > 2)
                            window.SetDiscountForPreview(args[2]);
                    }
                    // No idle wait follows the variant steps; Measure, Arrange and UpdateLayout
                    // lay the window out synchronously before the capture.
                    window.Measure(new Size(1280, 760));
                    window.Arrange(new Rect(0, 0, 1280, 760));
                    window.UpdateLayout();
                    var bitmap = new RenderTargetBitmap(1280, 760, 96, 96, PixelFormats.Pbgra32);
                    bitmap.Render(window);
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    using (var stream = File.Create(outputPath))
                        encoder.Save(stream);
                    // The preview cart is discarded before closing, which leaves the product in
                    // the cart only for the capture.
                    if (filledCart)
                        window.DiscardCartForTest();
                    window.Close();
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath + ".error.txt", ex.ToString());
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--render-dashboard-preview", StringComparison.OrdinalIgnoreCase))
            {
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dashboard-preview.png");
                try
                {
                    var app = new App();
                    app.InitializeComponent();
                    // The dashboard is shown at a fixed 1220 by 780 in normal state.
                    var window = new DashboardWindow();
                    window.WindowState = WindowState.Normal;
                    window.Width = 1220;
                    window.Height = 780;
                    window.Left = 0;
                    window.Top = 0;
                    window.ShowInTaskbar = false;
                    window.Show();
                    // Only a Loaded-priority wait is made before the layout pass and capture.
                    window.Dispatcher.Invoke(() => { }, DispatcherPriority.Loaded);
                    window.Measure(new Size(1220, 780));
                    window.Arrange(new Rect(0, 0, 1220, 780));
                    window.UpdateLayout();
                    var bitmap = new RenderTargetBitmap(1220, 780, 96, 96, PixelFormats.Pbgra32);
                    bitmap.Render(window);
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    using (var stream = File.Create(outputPath)) encoder.Save(stream);
                    window.Close();
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath + ".error.txt", ex.ToString());
                }
                return;
            }
            if (args.Length > 0 && (string.Equals(args[0], "--render-settings-preview", StringComparison.OrdinalIgnoreCase) || string.Equals(args[0], "--render-settings-options-preview", StringComparison.OrdinalIgnoreCase) || string.Equals(args[0], "--render-settings-cloud-preview", StringComparison.OrdinalIgnoreCase)))
            {
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings-preview.png");
                try
                {
                    // The language is set only for a non-blank argument, and the currency only
                    // when the catalogue supports it.
                    if (args.Length > 2 && !string.IsNullOrWhiteSpace(args[2]))
                        AppSettingsService.Current.Language = args[2];
                    if (args.Length > 3 && CurrencyCatalogService.IsSupported(args[3]))
                        AppSettingsService.Current.Currency = args[3];
                    var app = new App();
                    app.InitializeComponent();
                    var window = new SettingsWindow();
                    window.WindowState = WindowState.Normal;
                    window.Width = 1080;
                    window.Height = 760;
                    window.Left = 0;
                    window.Top = 0;
                    window.ShowInTaskbar = false;
                    window.Show();
                    window.Dispatcher.Invoke(() => { }, DispatcherPriority.Loaded);
                    // The options and cloud variants scroll the window and wait until idle before
                    // the capture.
                    if (string.Equals(args[0], "--render-settings-options-preview", StringComparison.OrdinalIgnoreCase))
                    {
                        window.ScrollPreferencesToEndForTest();
                        window.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                    }
                    else if (string.Equals(args[0], "--render-settings-cloud-preview", StringComparison.OrdinalIgnoreCase))
                    {
                        window.ScrollCloudConnectionIntoViewForTest();
                        window.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
                    }
                    window.Measure(new Size(1080, 760));
                    window.Arrange(new Rect(0, 0, 1080, 760));
                    window.UpdateLayout();
                    var bitmap = new RenderTargetBitmap(1080, 760, 96, 96, PixelFormats.Pbgra32);
                    bitmap.Render(window);
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    using (var stream = File.Create(outputPath)) encoder.Save(stream);
                    window.Close();
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath + ".error.txt", ex.ToString());
                }
                return;
            }
            if (args.Length > 0 && (string.Equals(args[0], "--render-shifts-preview", StringComparison.OrdinalIgnoreCase) || string.Equals(args[0], "--render-shift-login-preview", StringComparison.OrdinalIgnoreCase)))
            {
                string outputPath = args.Length > 1
                    ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "shifts-preview.png");
                try
                {
                    // The shift repository reads the open shift first; both variants decide what
                    // to change from this value.
                    var repository = new ShiftRepository();
                    var openShift = repository.GetOpenShift();
                    bool loginPreview = string.Equals(args[0], "--render-shift-login-preview", StringComparison.OrdinalIgnoreCase);
                    // The login preview closes any open shift at its expected cash so the window
                    // shows the screen with no shift open. This writes to the shop database.
                    if (loginPreview && openShift != null)
                    {
                        repository.CloseShift(openShift.Id, repository.GetSnapshot(openShift).ExpectedCash, "Подготовка экрана входа", DateTime.Now);
                        openShift = null;
                    }
                    // The shift-list preview needs an open shift with a seller and at least one
                    // movement. It opens, completes or adds to one only where something is
                    // missing, so repeated runs add nothing further.
                    if (!loginPreview)
                    {
                        // Without an open shift, one is opened with a 250000 float, dated three
                        // hours back.
                        if (openShift == null)
                            openShift = repository.OpenShift(250000, "Утренняя смена", DateTime.Now.AddHours(-3), "Малика", "Каримова");
                        else if (!openShift.HasSeller)
                            openShift = repository.AssignSeller(openShift.Id, "Малика", "Каримова");
                        // A deposit of 50000, dated two hours back, is added only when the shift
                        // has no movements.
                        if (repository.GetMovements(openShift.Id).Count == 0)
                            repository.AddMovement(openShift.Id, "Deposit", 50000, "Добавлен размен", DateTime.Now.AddHours(-2));
                    }
                    var app = new App();
                    app.InitializeComponent();
                    // The shifts window is built after the shift data has been prepared, so it
                    // shows that state.
                    var window = new ShiftsWindow();
                    window.WindowState = WindowState.Normal;
                    window.Width = 1180;
                    window.Height = 820;
                    window.Left = 0;
                    window.Top = 0;
                    window.ShowInTaskbar = false;
                    window.Show();
                    window.Dispatcher.Invoke(() => { }, DispatcherPriority.Loaded);
                    window.Measure(new Size(1180, 820));
                    window.Arrange(new Rect(0, 0, 1180, 820));
                    window.UpdateLayout();
                    var bitmap = new RenderTargetBitmap(1180, 820, 96, 96, PixelFormats.Pbgra32);
                    bitmap.Render(window);
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    using (var stream = File.Create(outputPath)) encoder.Save(stream);
                    window.Close();
                }
                catch (Exception ex)
                {
                    File.WriteAllText(outputPath + ".error.txt", ex.ToString());
                }
                return;
            }
            if (args.Length > 0 && string.Equals(args[0], "--show-receipt-preview", StringComparison.OrdinalIgnoreCase))
            {
                var app = new App();
                app.InitializeComponent();
                // The receipt window is built from the shared sample receipt.
                var receipt = new ReceiptWindow(CreatePreviewReceipt());
                app.MainWindow = receipt;
                // The receipt window stands alone as the main window, and the process ends when it
                // closes.
                app.ShutdownMode = ShutdownMode.OnMainWindowClose;
                // Run starts the dispatcher loop and blocks until the application shuts down.
                app.Run(receipt);
                return;
            }
            // The real application object is created only when no test or preview switch has
            // matched.
            var mainApp = new App();
            mainApp.InitializeComponent();
            // Start-up steps run in order before any window exists: shortcut, instructions,
            // licence, then sync.
            DesktopShortcutService.Ensure(null);
            // The combined instruction layout is ensured under the default root.
            InstructionLibraryService.EnsureCombinedLayout();
            // The licence is initialised before any sync starts or any window exists.
            LicenseService.EnsureInitialized();
            // An owner mirror waits for one complete mirror sync before the cashier window is
            // created, so start-up blocks until it finishes; only then does the repeating mirror
            // start. Other workstations start cloud sync without waiting.
            if (WorkstationService.IsOwnerMirror)
            {
                CloudMirrorService.SyncNowAsync(false).GetAwaiter().GetResult();
                CloudMirrorService.Start();
            }
            else
            {
                CloudSyncService.Start();
            }
            // The cashier window is created after the sync set-up and becomes the main window in
            // every case.
            var mainWindow = new CashierWindow();
            // The shift dialog comes first, before any section a --show-* switch opens; an owner
            // mirror never sells, so it needs no shift.
            if (!WorkstationService.IsOwnerMirror)
                mainWindow.Loaded += (_, _) => mainWindow.EnsureShiftAtStartup();
            // Each flag compares args[0] case-insensitively with one --show-* switch.
            bool autoOpenDashboard = args.Length > 0 &&
                string.Equals(args[0], "--show-dashboard", StringComparison.OrdinalIgnoreCase);
            bool autoOpenSettings = args.Length > 0 &&
                string.Equals(args[0], "--show-settings", StringComparison.OrdinalIgnoreCase);
            bool autoOpenShifts = args.Length > 0 &&
                string.Equals(args[0], "--show-shifts", StringComparison.OrdinalIgnoreCase);
            bool autoOpenCustomers = args.Length > 0 &&
                string.Equals(args[0], "--show-customers", StringComparison.OrdinalIgnoreCase);
            bool autoOpenProducts = args.Length > 0 &&
                string.Equals(args[0], "--show-products", StringComparison.OrdinalIgnoreCase);
            bool autoOpenSales = args.Length > 0 && string.Equals(args[0], "--show-sales", StringComparison.OrdinalIgnoreCase);
            bool autoOpenReceipts = args.Length > 0 && string.Equals(args[0], "--show-receipts", StringComparison.OrdinalIgnoreCase);
            // The requested section opens only after the cashier window has loaded, queued at idle
            // priority. This way it opens as a modal dialog owned by a window that is already on
            // screen. Only one --show-* switch can match args[0], so at most one section opens.
            if (autoOpenProducts)
            {
                // The Loaded handler only queues the work; ShowDialog runs later at
                // ApplicationIdle priority.
                mainWindow.Loaded += (_, _) =>
                {
                    mainWindow.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var window = new ProductsWindow { Owner = mainWindow };
                        // ShowDialog blocks this callback in a nested message loop until the
                        // products window closes.
                        window.ShowDialog();
                    }), DispatcherPriority.ApplicationIdle);
                };
            }
            else if (autoOpenSales)
            {
                mainWindow.Loaded += (_, _) =>
                {
                    mainWindow.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The sales dialog is opened in the same way, owned by the cashier window.
                        var window = new SalesWindow { Owner = mainWindow };
                        window.ShowDialog();
                    }), DispatcherPriority.ApplicationIdle);
                };
            }
            else if (autoOpenReceipts)
            {
                mainWindow.Loaded += (_, _) =>
                {
                    mainWindow.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var window = new ReceiptsWindow { Owner = mainWindow };
                        window.ShowDialog();
                    }), DispatcherPriority.ApplicationIdle);
                };
            }
            else if (autoOpenCustomers)
            {
                mainWindow.Loaded += (_, _) =>
                {
                    mainWindow.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var window = new CustomersWindow { Owner = mainWindow };
                        window.ShowDialog();
                    }), DispatcherPriority.ApplicationIdle);
                };
            }
            else if (autoOpenShifts)
            {
                mainWindow.Loaded += (_, _) =>
                {
                    mainWindow.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var window = new ShiftsWindow { Owner = mainWindow };
                        window.ShowDialog();
                    }), DispatcherPriority.ApplicationIdle);
                };
            }
            else if (autoOpenDashboard)
            {
                mainWindow.Loaded += (_, _) =>
                {
                    mainWindow.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var window = new DashboardWindow { Owner = mainWindow };
                        window.ShowDialog();
                    }), DispatcherPriority.ApplicationIdle);
                };
            }
            else if (autoOpenSettings)
            {
                mainWindow.Loaded += (_, _) =>
                {
                    mainWindow.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var window = new SettingsWindow { Owner = mainWindow };
                        window.ShowDialog();
                    }), DispatcherPriority.ApplicationIdle);
                };
            }
            // MainWindow is set before Run, together with the shutdown mode below.
            mainApp.MainWindow = mainWindow;
            // Closing the cashier window ends the application, even while other windows are still
            // open.
            mainApp.ShutdownMode = ShutdownMode.OnMainWindowClose;
            // Run shows the cashier window and blocks until shutdown; Main returns after that.
            mainApp.Run(mainWindow);
        }

        /// <summary>
        /// Walks the whole tree, gathering every piece of visible or tooltip text that has Cyrillic
        /// in it: window titles, text blocks, text boxes, buttons, menu headers, content, tooltips,
        /// list items and the receipt window's text fields.
        /// </summary>
        private static void CollectCyrillic(System.Windows.DependencyObject node, List<string> values)
        {
            // A node can match several of these checks at once, so the same text may be added more
            // than once.
            var window = node as Window;
            if (window != null)
                CollectCyrillicText(window.Title, values);
            var textBlock = node as TextBlock;
            if (textBlock != null)
                CollectCyrillicText(textBlock.Text, values);
            var textBox = node as TextBox;
            if (textBox != null)
            {
                CollectCyrillicText(textBox.Text, values);
                // The tooltip is turned into text through ToString, so a non-string tooltip yields
                // whatever its ToString returns.
                CollectCyrillicText(textBox.ToolTip == null ? null : textBox.ToolTip.ToString(), values);
            }
            // A Button is also a ContentControl, so its content can be collected twice.
            var button = node as Button;
            if (button != null)
                CollectCyrillicText(button.Content == null ? null : button.Content.ToString(), values);
            var menuItem = node as MenuItem;
            if (menuItem != null)
                CollectCyrillicText(menuItem.Header == null ? null : menuItem.Header.ToString(), values);
            var contentControl = node as ContentControl;
            if (contentControl != null)
            {
                // String content is taken as it is. Other content is turned into text only when
                // the control has no tooltip, while the tooltip itself is taken in every case.
                if (contentControl.Content is string text)
                    CollectCyrillicText(text, values);
                else if (contentControl.ToolTip == null)
                    CollectCyrillicText(contentControl.Content == null ? null : contentControl.Content.ToString(), values);
            }
            if (contentControl != null)
                CollectCyrillicText(contentControl.ToolTip == null ? null : contentControl.ToolTip.ToString(), values);
            // ItemsControl also covers menus, so a MenuItem's child items are read here as well.
            var itemsControl = node as ItemsControl;
            if (itemsControl != null)
            {
                // Items are read through ToString. An item type with no override yields its type
                // name, which has no Cyrillic and is never flagged.
                foreach (var item in itemsControl.Items)
                    CollectCyrillicText(item == null ? null : item.ToString(), values);
            }
            // ReceiptWindow exposes its text fields as strings, which are read directly alongside
            // the tree walk.
            var receipt = node as ReceiptWindow;
            if (receipt != null)
            {
                CollectCyrillicText(receipt.ReceiptNumberText, values);
                CollectCyrillicText(receipt.DateText, values);
                CollectCyrillicText(receipt.PaymentTypeText, values);
                CollectCyrillicText(receipt.SubtotalText, values);
                CollectCyrillicText(receipt.DiscountText, values);
                CollectCyrillicText(receipt.TotalText, values);
            }
            // Recursion goes through the two helpers, which choose the visual or the logical child
            // list for each node.
            for (int index = 0; index < GetVisualChildrenCount(node); index++)
                CollectCyrillic(GetVisualChild(node, index), values);
        }

        /// <summary>
        /// Empty strings, and strings containing a NUL character, are skipped. \p{IsCyrillic} is
        /// the named block U+0400–U+04FF, so letters outside that block are not detected.
        /// </summary>
        private static void CollectCyrillicText(string value, List<string> values)
        {
            if (!string.IsNullOrEmpty(value) && value.IndexOf('\u0000', StringComparison.Ordinal) < 0 &&
                System.Text.RegularExpressions.Regex.IsMatch(value, @"\p{IsCyrillic}"))
                values.Add(value);
        }

        /// <summary>
        /// Same walk as CollectCyrillic, but it keeps every non-empty text whatever its alphabet.
        /// </summary>
        private static void CollectLabels(System.Windows.DependencyObject node, List<string> values)
        {
            // The window title is collected first, before the checks on the node's other types.
            var window = node as Window;
            if (window != null)
                CollectTextValue(window.Title, values);

            var textBlock = node as TextBlock;
            if (textBlock != null)
                CollectTextValue(textBlock.Text, values);

            var textBox = node as TextBox;
            if (textBox != null)
            {
                CollectTextValue(textBox.Text, values);
                CollectTextValue(textBox.ToolTip == null ? null : textBox.ToolTip.ToString(), values);
            }

            var button = node as Button;
            if (button != null)
                CollectTextValue(button.Content == null ? null : button.Content.ToString(), values);

            var menuItem = node as MenuItem;
            if (menuItem != null)
                CollectTextValue(menuItem.Header == null ? null : menuItem.Header.ToString(), values);

            var contentControl = node as ContentControl;
            if (contentControl != null)
            {
                if (contentControl.Content is string text)
                    CollectTextValue(text, values);
                else if (contentControl.ToolTip == null)
                    CollectTextValue(contentControl.Content == null ? null : contentControl.Content.ToString(), values);
            }

            if (contentControl != null)
                CollectTextValue(contentControl.ToolTip == null ? null : contentControl.ToolTip.ToString(), values);

            var itemsControl = node as ItemsControl;
            if (itemsControl != null)
            {
                foreach (var item in itemsControl.Items)
                    CollectTextValue(item == null ? null : item.ToString(), values);
            }

            var receipt = node as ReceiptWindow;
            if (receipt != null)
            {
                CollectTextValue(receipt.ReceiptNumberText, values);
                CollectTextValue(receipt.DateText, values);
                CollectTextValue(receipt.PaymentTypeText, values);
                CollectTextValue(receipt.SubtotalText, values);
                CollectTextValue(receipt.DiscountText, values);
                CollectTextValue(receipt.TotalText, values);
            }

            // Child lists come from the same helpers as in CollectCyrillic.
            for (int index = 0; index < GetVisualChildrenCount(node); index++)
                CollectLabels(GetVisualChild(node, index), values);
        }

        /// <summary>
        /// Only null and empty strings are skipped; whitespace-only text is kept.
        /// </summary>
        private static void CollectTextValue(string value, List<string> values)
        {
            if (!string.IsNullOrEmpty(value))
                values.Add(value);
        }

        /// <summary>
        /// VisualTreeHelper accepts only Visual and Visual3D nodes and throws for a ContentElement
        /// such as a Run or Paragraph. Those nodes are walked through their logical children
        /// instead. GetVisualChildrenCount below must make the same choice, or the index passed
        /// here would point into a different child list.
        /// </summary>
        private static System.Windows.DependencyObject GetVisualChild(System.Windows.DependencyObject node, int index)
        {
            // OfType keeps only DependencyObject children, so plain strings in the logical tree
            // are not visited.
            var contentElement = node as System.Windows.ContentElement;
            if (contentElement != null)
                return System.Windows.LogicalTreeHelper.GetChildren(node).OfType<System.Windows.DependencyObject>().Skip(index).FirstOrDefault();
            return System.Windows.Media.VisualTreeHelper.GetChild(node, index);
        }

        /// <summary>
        /// Must classify nodes exactly as GetVisualChild does, because CollectCyrillic and
        /// CollectLabels pair this count with that index lookup.
        /// </summary>
        private static int GetVisualChildrenCount(System.Windows.DependencyObject node)
        {
            var contentElement = node as System.Windows.ContentElement;
            if (contentElement != null)
                return System.Windows.LogicalTreeHelper.GetChildren(node).OfType<System.Windows.DependencyObject>().Count();
            // Every other node uses the visual child count.
            return System.Windows.Media.VisualTreeHelper.GetChildrenCount(node);
        }

        /// <summary>
        /// The label's colour is a resource reference, so it follows the active theme's muted
        /// brush.
        /// </summary>
        private static Label ControlLabel(string header)
        {
            // A bottom padding of 6 separates the label from the control below it.
            var label = new Label { Content = header, FontWeight = FontWeights.SemiBold, Padding = new Thickness(0, 0, 0, 6) };
            label.SetResourceReference(Label.ForegroundProperty, "MutedBrush");
            return label;
        }

        /// <summary>
        /// A fixed sample receipt with three lines and a discount. It is shared by the receipt
        /// previews, the print preview and the branding checks.
        /// </summary>
        private static ReceiptData CreatePreviewReceipt()
        {
            // Subtotal 4599000 + 255000 + 72000 = 4926000; less the 10000 discount this gives
            // 4916000, which matches Total.
            return new ReceiptData
            {
                Number = "RT260612001",
                Date = DateTime.Now,
                PaymentType = "Cash",
                Subtotal = 4926000m,
                Discount = 10000m,
                Total = 4916000m,
                Items = new List<ReceiptItem>
                {
                    new ReceiptItem { Name = "Смартфон Galaxy A55 256 GB", Price = 4599000m, Quantity = 1, Amount = 4599000m },
                    new ReceiptItem { Name = "Защитное стекло Full Glass", Price = 85000m, Quantity = 3, Amount = 255000m },
                    new ReceiptItem { Name = "Кабель Type-C", Price = 36000m, Quantity = 2, Amount = 72000m }
                }
            };
        }
    }
}
