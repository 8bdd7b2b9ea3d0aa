/*
 * Checks a JSON connection file and, when it passes, copies its cloud sync values into the shared
 * settings. It then saves the settings and resets the upload cursor through CloudSyncService.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace AlnoNor.Services
{
    /// <summary>
    /// The caller receives the whole parsed object, including the portal and support fields that
    /// Import does not check.
    /// </summary>
    public sealed class CloudConnectionPackage
    {
        public string Format { get; set; }
        public int Version { get; set; }
        public string StoreName { get; set; }
        public string StoreCode { get; set; }
        public string SyncEndpoint { get; set; }
        public string SyncSecret { get; set; }
        public string OwnerPortalUrl { get; set; }
        public string SupportWhatsApp { get; set; }
        public string ApiKey { get; set; }
        public bool MultiTerminal { get; set; }
    }

    public static class CloudConnectionService
    {
        /// <summary>
        /// Allows 3 to 64 characters: a lowercase letter or digit first, then lowercase letters,
        /// digits or hyphens. It is matched after lowercasing, so "Shop-01" passes as "shop-01",
        /// while "ab" is too short.
        /// </summary>
        private static readonly Regex StoreCodePattern = new Regex("^[a-z0-9][a-z0-9-]{2,63}$", RegexOptions.CultureInvariant);

        /// <summary>
        /// Throws InvalidOperationException with a user-facing message for every rejected file.
        /// Only version 1 of the "welnovan-cloud" format is accepted, and property names match
        /// case-insensitively.
        /// </summary>
        public static CloudConnectionPackage Import(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                throw new InvalidOperationException("Файл подключения не найден.");
            }

            CloudConnectionPackage package;
            try
            {
                package = JsonSerializer.Deserialize<CloudConnectionPackage>(File.ReadAllText(path), new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });
            }
            catch
            {
                throw new InvalidOperationException("Это не файл подключения WELNOVAN.");
            }

            if (package == null || !string.Equals(package.Format, "welnovan-cloud", StringComparison.OrdinalIgnoreCase) || package.Version != 1)
            {
                throw new InvalidOperationException("Формат файла подключения не поддерживается.");
            }

            // Only absolute https addresses pass. The stored value is AbsoluteUri without a
            // trailing slash, so a bare host, which AbsoluteUri gives a slash, is stored without
            // one.
            if (!Uri.TryCreate((package.SyncEndpoint ?? String.Empty).Trim(), UriKind.Absolute, out var endpoint) || endpoint.Scheme != Uri.UriSchemeHttps)
            {
                throw new InvalidOperationException("В файле указан неправильный адрес облака.");
            }

            var storeCode = (package.StoreCode ?? String.Empty).Trim().ToLowerInvariant();
            if (!StoreCodePattern.IsMatch(storeCode))
            {
                throw new InvalidOperationException("В файле указан неправильный код магазина.");
            }

            var syncSecret = (package.SyncSecret ?? String.Empty).Trim();
            // After trimming, the secret must be 24 to 160 characters long.
            if (syncSecret.Length < 24 || syncSecret.Length > 160)
            {
                throw new InvalidOperationException("Ключ синхронизации повреждён.");
            }

            // Every check comes before this point, so a rejected file leaves the settings
            // unchanged. The shared instance is changed in place, and Save persists it.
            var settings = AppSettingsService.Current;
            settings.CloudSyncEnabled = true;
            settings.CloudSyncEndpoint = endpoint.AbsoluteUri.TrimEnd('/');
            settings.CloudStoreCode = storeCode;
            settings.CloudSyncSecret = syncSecret;
            settings.MultiTerminalEnabled = package.MultiTerminal;
            // A blank ApiKey or StoreName keeps the existing value. MultiTerminal always
            // overwrites, and a file without it sets false.
            if (!String.IsNullOrWhiteSpace(package.ApiKey))
                settings.CloudApiKey = package.ApiKey.Trim();
            if (!String.IsNullOrWhiteSpace(package.StoreName))
                settings.StoreName = package.StoreName.Trim();
            AppSettingsService.Save();
            // Runs only after the new connection has been saved.
            CloudSyncService.ResetUploadCursor();
            return package;
        }
    }
}
