/*
 * Holds the program's settings as one shared state object. It is loaded once from settings.json
 * when the class is first used and written back by Save. Load reads the settings file, or bundled
 * brand.json defaults when no file exists yet. When the state has no cloud values it borrows them
 * from older settings files or backup archives. It then forces the cloud fields for one hard-coded
 * store code and writes back what it changed. The remaining properties derive display values from
 * the state with fallbacks, and every favorites call normalizes the list first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;

namespace AlnoNor.Services
{
    public static class AppSettingsService
    {
        /// <summary>
        /// Endpoint written into the settings by Load whenever the store code matches the managed
        /// store.
        /// </summary>
        private const string ManagedSupabaseEndpoint = "https://pos-sync.example/functions/v1/shop-sync";
        /// <summary>
        /// Cap on FavoriteProductIds. NormalizeFavoriteProducts truncates to it, and
        /// TrySetFavoriteProduct refuses to add past it.
        /// </summary>
        public const int MaxFavoriteProducts = 6;

        /// <summary>
        /// Static initializers run in textual order, so SettingsDirectory and SettingsPath are set
        /// before current calls Load, which reads both. Moving current above them would make Load
        /// run with null paths.
        /// </summary>
        private static readonly string SettingsDirectory = ResolveSettingsDirectory();
        private static readonly string SettingsPath = Path.Combine(SettingsDirectory, "settings.json");
        /// <summary>
        /// Current returns this same instance, so edits made through it are written out by the next
        /// Save or by any favorites change that saves.
        /// </summary>
        private static AppSettingsState current = Load();

        public static AppSettingsState Current => current;
        /// <summary>
        /// A blank or missing program name falls back to "ALNONOR"; otherwise the trimmed value is
        /// used.
        /// </summary>
        public static string ProgramName => string.IsNullOrWhiteSpace(current.ProgramName) ? "ALNONOR" : current.ProgramName.Trim();
        /// <summary>
        /// The placeholder store names count as unset only when the program has been renamed. With
        /// store "Мой магазин" and program "SHOPX" the receipt shows "SHOPX". With program
        /// "ALNONOR" the store name is printed as saved.
        /// </summary>
        public static string ReceiptBrandName
        {
            get
            {
                var storeName = string.IsNullOrWhiteSpace(current.StoreName) ? string.Empty : current.StoreName.Trim();
                var programName = ProgramName;
                // && binds tighter than ||, so a blank store name always yields the program name,
                // while the two placeholder names yield it only under the rename condition.
                if (string.IsNullOrWhiteSpace(storeName) ||
                    (string.Equals(storeName, "ALNONOR", StringComparison.OrdinalIgnoreCase) ||
                     string.Equals(storeName, "МОЙ МАГАЗИН", StringComparison.OrdinalIgnoreCase)) &&
                    !string.Equals(programName, "ALNONOR", StringComparison.OrdinalIgnoreCase))
                {
                    return programName;
                }

                return storeName;
            }
        }
        /// <summary>
        /// Empty when no address is set, so the receipt can leave the line out.
        /// </summary>
        public static string ReceiptStoreAddress => string.IsNullOrWhiteSpace(current.StoreAddress)
            ? string.Empty
            : current.StoreAddress.Trim();

        /// <summary>
        /// Uses the built-in tagline when none is set, otherwise the trimmed value.
        /// </summary>
        public static string BrandTagline => string.IsNullOrWhiteSpace(current.BrandTagline) ? "КАССА • СКЛАД • АНАЛИТИКА" : current.BrandTagline.Trim();
        public static string LogoPath
        {
            get
            {
                // The result is either a full path to an existing file or an empty string, never a
                // path that does not exist.
                if (string.IsNullOrWhiteSpace(current.LogoPath))
                {
                    return string.Empty;
                }

                var path = current.LogoPath.Trim();
                // Relative paths, such as the "brand-logo.png" written into client packages, are
                // resolved against the application base directory.
                if (!Path.IsPathRooted(path))
                {
                    path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
                }

                // GetFullPath collapses segments such as "..", so callers receive an absolute,
                // canonical path.
                return File.Exists(path) ? Path.GetFullPath(path) : string.Empty;
            }
        }

        public static string SettingsDirectoryPath => SettingsDirectory;

        /// <summary>
        /// Favorites are normalized before serializing, so the file never holds ids that are not
        /// positive, duplicates, or more than the cap. The directory is created on every call
        /// because the first save may come before it exists.
        /// </summary>
        public static void Save()
        {
            NormalizeFavoriteProducts(current);
            Directory.CreateDirectory(SettingsDirectory);
            File.WriteAllText(SettingsPath, JsonSerializer.Serialize(current, new JsonSerializerOptions { WriteIndented = true }));
        }

        public static bool IsFavoriteProduct(int productId)
        {
            // Normalizing here also repairs a list that callers changed directly through Current.
            NormalizeFavoriteProducts(current);
            return current.FavoriteProductIds.Contains(productId);
        }

        /// <summary>
        /// Returns false only for a non-positive id or for an add that would exceed the cap. For
        /// example, with six favorites, adding a seventh returns false and does not save. Adding an
        /// id that is already listed returns true without saving. Unfavoriting an id that is not
        /// listed still reaches Save and returns true.
        /// </summary>
        public static bool TrySetFavoriteProduct(int productId, bool favorite)
        {
            NormalizeFavoriteProducts(current);
            if (productId <= 0)
            {
                return false;
            }

            var alreadyFavorite = current.FavoriteProductIds.Contains(productId);
            if (favorite)
            {
                if (alreadyFavorite)
                {
                    return true;
                }

                if (current.FavoriteProductIds.Count >= MaxFavoriteProducts)
                {
                    return false;
                }

                current.FavoriteProductIds.Add(productId);
            }
            else if (alreadyFavorite)
            {
                current.FavoriteProductIds.Remove(productId);
            }

            Save();
            return true;
        }

        public static void RemoveFavoriteProduct(int productId)
        {
            NormalizeFavoriteProducts(current);
            // Saves only when an id was actually removed; a missing id leaves the file untouched.
            if (!current.FavoriteProductIds.Remove(productId))
            {
                return;
            }

            Save();
        }

        /// <summary>
        /// Copies the image into the settings directory as "brand-logo" plus its lowercase
        /// extension and returns that destination. A blank or missing source returns an empty
        /// string, and an unsupported extension throws.
        /// </summary>
        public static string ImportLogo(string sourcePath)
        {
            if (string.IsNullOrWhiteSpace(sourcePath) || !File.Exists(sourcePath))
            {
                return string.Empty;
            }

            var extension = Path.GetExtension(sourcePath).ToLowerInvariant();
            if (extension is not ".png" and not ".jpg" and not ".jpeg" and not ".bmp")
            {
                throw new InvalidOperationException("Поддерживаются логотипы PNG, JPG, JPEG и BMP.");
            }

            Directory.CreateDirectory(SettingsDirectory);
            var destination = Path.Combine(SettingsDirectory, "brand-logo" + extension);
            // The copy is skipped when the source already is the destination file, for example
            // when the imported logo is picked again.
            if (!string.Equals(Path.GetFullPath(sourcePath), Path.GetFullPath(destination), StringComparison.OrdinalIgnoreCase))
            {
                File.Copy(sourcePath, destination, true);
            }
            return destination;
        }

        /// <summary>
        /// UZS, which is also used when no currency is set, is formatted here with no decimals and
        /// a label chosen by language. For example, 12500 with language Ru gives 12500 grouped by
        /// the UI culture, followed by " сум". Other currency codes go to CurrencyCatalogService.
        /// </summary>
        public static string FormatMoney(decimal value)
        {
            var code = string.IsNullOrWhiteSpace(current.Currency) ? "UZS" : current.Currency.ToUpperInvariant();
            var culture = UiLocalizationService.CurrentCulture;
            if (code == "UZS")
            {
                var label = string.Equals(current.Language, "Uz", StringComparison.OrdinalIgnoreCase) ? "so'm"
                    : string.Equals(current.Language, "Ru", StringComparison.OrdinalIgnoreCase) ? "сум" : "UZS";
                return value.ToString("N0", culture) + " " + label;
            }

            return CurrencyCatalogService.FormatMoney(value, code, culture);
        }

        /// <summary>
        /// Any read failure yields default settings rather than an exception; a failed write-back
        /// keeps the loaded settings. The legacy cloud values are pulled in only when the current
        /// file has none of its own.
        /// </summary>
        private static AppSettingsState Load()
        {
            try
            {
                // An existing settings.json always wins. The bundled brand.json is used only
                // before the first save. A JSON document that holds only null deserializes to null
                // and is replaced by defaults.
                var state = File.Exists(SettingsPath)
                    ? JsonSerializer.Deserialize<AppSettingsState>(File.ReadAllText(SettingsPath)) ?? new AppSettingsState()
                    : LoadBundledDefaults();

                if (!HasCloudConfiguration(state))
                {
                    // Values borrowed from the legacy source are trimmed; the endpoint loses its
                    // trailing slash and the store code is lowercased. They are then written
                    // straight back, so the next start finds them in the settings file itself.
                    var legacy = FindLegacyCloudSettings();
                    if (HasCloudConfiguration(legacy))
                    {
                        state.CloudSyncEnabled = legacy.CloudSyncEnabled;
                        state.CloudSyncEndpoint = NormalizeCloudValue(legacy.CloudSyncEndpoint).TrimEnd('/');
                        state.CloudStoreCode = NormalizeCloudValue(legacy.CloudStoreCode).ToLowerInvariant();
                        state.CloudSyncSecret = NormalizeCloudValue(legacy.CloudSyncSecret);
                        try { WriteState(state); } catch { }
                    }
                }

                var changed = false;
                // A fresh state supplies the default CloudApiKey that the checks below compare
                // against.
                var defaults = new AppSettingsState();
                // For the managed store code, multi-terminal mode, the endpoint and the API key
                // are forced to fixed values on every load. Any other store only receives the
                // default API key when its own is blank.
                var isManagedSupabaseStore = string.Equals(
                    NormalizeCloudValue(state.CloudStoreCode),
                    "tashkent-main",
                    StringComparison.OrdinalIgnoreCase);
                if (isManagedSupabaseStore)
                {
                    if (!state.MultiTerminalEnabled)
                    {
                        state.MultiTerminalEnabled = true;
                        changed = true;
                    }

                    // The stored endpoint is trimmed and stripped of a trailing slash before
                    // comparing, so the same address with a slash does not count as a change.
                    if (!string.Equals(NormalizeCloudValue(state.CloudSyncEndpoint).TrimEnd('/'), ManagedSupabaseEndpoint, StringComparison.OrdinalIgnoreCase))
                    {
                        state.CloudSyncEndpoint = ManagedSupabaseEndpoint;
                        changed = true;
                    }

                    if (!string.Equals(NormalizeCloudValue(state.CloudApiKey), defaults.CloudApiKey, StringComparison.Ordinal))
                    {
                        state.CloudApiKey = defaults.CloudApiKey;
                        changed = true;
                    }
                }
                else if (string.IsNullOrWhiteSpace(state.CloudApiKey))
                {
                    state.CloudApiKey = defaults.CloudApiKey;
                    changed = true;
                }

                // Writes only when a value was corrected, so an unchanged file is not rewritten on
                // each start. A failed write is ignored and the corrected state is still used.
                if (changed)
                {
                    try { WriteState(state); } catch { }
                }

                // Whatever was written back, the returned state always carries a normalized
                // favorites list.
                NormalizeFavoriteProducts(state);
                return state;
            }
            catch
            {
                return new AppSettingsState();
            }
        }

        /// <summary>
        /// Reads brand.json beside the executable, which ClientPackageService writes into exported
        /// packages. A missing file or any read or parse failure gives plain defaults.
        /// </summary>
        private static AppSettingsState LoadBundledDefaults()
        {
            try
            {
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "brand.json");
                return File.Exists(path)
                    ? JsonSerializer.Deserialize<AppSettingsState>(File.ReadAllText(path)) ?? new AppSettingsState()
                    : new AppSettingsState();
            }
            catch
            {
                return new AppSettingsState();
            }
        }

        private static void NormalizeFavoriteProducts(AppSettingsState value)
        {
            if (value == null)
            {
                return;
            }

            // A null list becomes empty. Non-positive ids and later duplicates are dropped, and
            // the first occurrences are kept up to the cap. For example,
            // [3,0,3,7,-1,9,10,11,12,13] becomes [3,7,9,10,11,12].
            value.FavoriteProductIds = (value.FavoriteProductIds ?? new List<int>())
                .Where(id => id > 0)
                .Distinct()
                .Take(MaxFavoriteProducts)
                .ToList();
        }

        private static string ResolveSettingsDirectory()
        {
            // Lookup order: the environment override, which the client launcher sets; then
            // Data\Settings in the parent of an executable folder named "App"; then AlnoNor under
            // the user's application data folder.
            var overridePath = Environment.GetEnvironmentVariable("WELNOVAN_SETTINGS_DIR");
            if (!string.IsNullOrWhiteSpace(overridePath))
            {
                return Path.GetFullPath(overridePath);
            }

            try
            {
                var app = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                if (string.Equals(app.Name, "App", StringComparison.OrdinalIgnoreCase) && app.Parent != null)
                {
                    return Path.Combine(app.Parent.FullName, "Data", "Settings");
                }
            }
            catch
            {
            }

            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AlnoNor");
        }

        /// <summary>
        /// Any one of the three fields being non-blank counts; the enabled flag and the API key are
        /// ignored.
        /// </summary>
        private static bool HasCloudConfiguration(AppSettingsState value) =>
            value != null && (!string.IsNullOrWhiteSpace(value.CloudSyncEndpoint) ||
                              !string.IsNullOrWhiteSpace(value.CloudStoreCode) ||
                              !string.IsNullOrWhiteSpace(value.CloudSyncSecret));

        private static string NormalizeCloudValue(string value) => value?.Trim() ?? string.Empty;

        /// <summary>
        /// A backup archive in the parent's Backups folder is checked first and wins over every
        /// file candidate. After that come the environment-configured path, settings.json in the
        /// base directory and settings.json in its parent. Returns null when none carries cloud
        /// values.
        /// </summary>
        private static AppSettingsState FindLegacyCloudSettings()
        {
            var candidates = new List<string>();
            var configuredPath = Environment.GetEnvironmentVariable("WELNOVAN_LEGACY_SETTINGS_PATH");
            if (!string.IsNullOrWhiteSpace(configuredPath))
            {
                candidates.Add(configuredPath);
            }

            try
            {
                var app = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                candidates.Add(Path.Combine(app.FullName, "settings.json"));
                if (app.Parent != null)
                {
                    candidates.Add(Path.Combine(app.Parent.FullName, "settings.json"));
                    var backupState = ReadNewestSettingsBackup(Path.Combine(app.Parent.FullName, "Backups"));
                    if (HasCloudConfiguration(backupState))
                    {
                        return backupState;
                    }
                }
            }
            catch
            {
            }

            // Paths are compared case-insensitively, so a path named by the environment variable
            // that equals a default location is read only once.
            foreach (var candidate in candidates.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                var state = ReadStateFile(candidate);
                if (HasCloudConfiguration(state))
                {
                    return state;
                }
            }

            return null;
        }

        private static AppSettingsState ReadNewestSettingsBackup(string backupDirectory)
        {
            try
            {
                if (!Directory.Exists(backupDirectory))
                {
                    return null;
                }

                // Archives are tried newest first by last write time. In each, the first entry
                // named settings.json at any depth is used, and an archive without cloud values
                // falls through to the next older one. Any exception, such as from an unreadable
                // archive, ends the whole search with null.
                foreach (var archivePath in Directory.GetFiles(backupDirectory, "settings_before_*.zip")
                             .OrderByDescending(File.GetLastWriteTimeUtc)
                             .ToArray())
                {
                    using var archive = ZipFile.OpenRead(archivePath);
                    var entry = archive.Entries.FirstOrDefault(item =>
                        string.Equals(Path.GetFileName(item.FullName), "settings.json", StringComparison.OrdinalIgnoreCase));
                    if (entry == null)
                    {
                        continue;
                    }

                    using var reader = new StreamReader(entry.Open());
                    var state = JsonSerializer.Deserialize<AppSettingsState>(reader.ReadToEnd());
                    if (HasCloudConfiguration(state))
                    {
                        return state;
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Returns null for a blank path, a missing file or unparsable JSON, so callers only have
        /// to test the result.
        /// </summary>
        private static AppSettingsState ReadStateFile(string path)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                {
                    return null;
                }

                return JsonSerializer.Deserialize<AppSettingsState>(File.ReadAllText(path));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Does the same write as Save, but does not normalize favorites or touch current. This
        /// lets Load persist a state before current is assigned.
        /// </summary>
        private static void WriteState(AppSettingsState value)
        {
            Directory.CreateDirectory(SettingsDirectory);
            File.WriteAllText(SettingsPath, JsonSerializer.Serialize(value, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
