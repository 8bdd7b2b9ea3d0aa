/*
 * Builds a zip of the running program for handing to a new client. Program files, without data,
 * settings, license, log and debug files, are copied into a temporary folder named after the
 * program. A brand.json carrying only branding and preferences, a .cmd launcher and a readme are
 * added before zipping. The launcher points the data, settings and license folders at Data beside
 * the executable; with no settings.json there, AppSettingsService falls back to the packaged
 * brand.json. The temporary folder is removed whether or not the export succeeds.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.Json;

namespace AlnoNor.Services
{
    public static class ClientPackageService
    {
        public static void Export(string zipPath)
        {
            if (string.IsNullOrWhiteSpace(zipPath))
            {
                throw new ArgumentException("Не указан путь клиентской версии.");
            }

            var destination = Path.GetFullPath(zipPath);
            var temporary = Path.Combine(Path.GetTempPath(), "AlnoNor_Client_" + Guid.NewGuid().ToString("N"));
            // Passing true to CreateFromDirectory keeps this program-named folder as the top level
            // inside the zip.
            var root = Path.Combine(temporary, SafeName(AppSettingsService.ProgramName));
            Directory.CreateDirectory(root);

            try
            {
                CopyProgramFiles(AppDomain.CurrentDomain.BaseDirectory, root);
                Directory.CreateDirectory(Path.Combine(root, "Data", "Settings"));

                // Works on a copy, so store-specific and cloud values are blanked in the package
                // without touching the shared settings.
                var settings = CopySettings(AppSettingsService.Current);
                var sourceLogo = AppSettingsService.LogoPath;
                if (!string.IsNullOrWhiteSpace(sourceLogo) && File.Exists(sourceLogo))
                {
                    // The logo is placed in the package root and LogoPath is made relative.
                    // AppSettingsService.LogoPath resolves relative paths against the base
                    // directory, so the packaged program finds it.
                    var logoName = "brand-logo" + Path.GetExtension(sourceLogo).ToLowerInvariant();
                    File.Copy(sourceLogo, Path.Combine(root, logoName), true);
                    settings.LogoPath = logoName;
                }
                else
                {
                    settings.LogoPath = string.Empty;
                }

                File.WriteAllText(Path.Combine(root, "brand.json"), JsonSerializer.Serialize(settings, new JsonSerializerOptions { WriteIndented = true }));

                var launcherName = "ОТКРЫТЬ_" + SafeName(AppSettingsService.ProgramName) + ".cmd";
                // %~dp0 expands to the launcher's own folder with a trailing backslash, so the
                // paths work wherever the zip is extracted. setlocal keeps the variables out of
                // the calling console.
                var launcher = "@echo off\r\n" +
                               "setlocal\r\n" +
                               "set \"WELNOVAN_DATA_DIR=%~dp0Data\"\r\n" +
                               "set \"WELNOVAN_SETTINGS_DIR=%~dp0Data\\Settings\"\r\n" +
                               "set \"WELNOVAN_LICENSE_DIR=%~dp0Data\\License\"\r\n" +
                               "start \"\" \"%~dp0AlnoNor.exe\"\r\n" + "endlocal\r\n";
                File.WriteAllText(Path.Combine(root, launcherName), launcher, Encoding.UTF8);

                var readme = AppSettingsService.ProgramName + "\r\n\r\n" +
                             "Для запуска откройте файл «" + launcherName + "».\r\n\r\n" +
                             "Это чистая клиентская версия: товары, продажи, клиенты и долги из магазина продавца не включены.\r\n" +
                             "Рабочая база будет создана автоматически при первом запуске в папке Data.\r\n";
                File.WriteAllText(Path.Combine(root, "КАК ЗАПУСТИТЬ.txt"), readme, Encoding.UTF8);

                Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
                // CreateFromDirectory refuses to write over an existing file, so any earlier
                // archive is deleted first.
                if (File.Exists(destination))
                {
                    File.Delete(destination);
                }

                ZipFile.CreateFromDirectory(root, destination, CompressionLevel.Optimal, true);
            }
            finally
            {
                if (Directory.Exists(temporary))
                {
                    Directory.Delete(temporary, true);
                }
            }
        }

        private static void CopyProgramFiles(string source, string destination)
        {
            // Exactly one trailing separator makes Substring return paths without a leading
            // separator. For example, base C:\Shop\App\ and file C:\Shop\App\Data\x.db give
            // Data\x.db, which IsPrivateDirectory rejects.
            var sourceRoot = Path.GetFullPath(source).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            foreach (var directory in Directory.GetDirectories(sourceRoot, "*", SearchOption.AllDirectories))
            {
                var relative = directory.Substring(sourceRoot.Length);
                if (IsPrivateDirectory(relative))
                {
                    continue;
                }
                Directory.CreateDirectory(Path.Combine(destination, relative));
            }

            // Files are filtered again because the recursive listing includes those inside the
            // skipped private directories.
            foreach (var file in Directory.GetFiles(sourceRoot, "*", SearchOption.AllDirectories))
            {
                var relative = file.Substring(sourceRoot.Length);
                var name = Path.GetFileName(file);
                if (IsPrivateDirectory(relative) || IsPrivateFile(name))
                {
                    continue;
                }

                var target = Path.Combine(destination, relative);
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                File.Copy(file, target, true);
            }
        }

        /// <summary>
        /// Keeps interface, branding and sales preferences. It blanks the store address and every
        /// cloud field, turns multi-terminal off, forces Cashier mode and empties favorites. Export
        /// replaces LogoPath afterwards.
        /// </summary>
        private static AppSettingsState CopySettings(AppSettingsState source) => new AppSettingsState
        {
            Language = source.Language,
            Theme = source.Theme,
            Currency = source.Currency,
            ShowReceiptAfterSale = source.ShowReceiptAfterSale,
            UseChangeCalculator = source.UseChangeCalculator,
            AutoBackupEnabled = source.AutoBackupEnabled,
            ScannerAutoFocus = source.ScannerAutoFocus,
            LowStockThreshold = source.LowStockThreshold,
            MaxDiscountPercent = source.MaxDiscountPercent,
            StoreName = source.StoreName,
            StoreAddress = string.Empty,
            ProgramName = source.ProgramName,
            BrandTagline = source.BrandTagline,
            ColorScheme = source.ColorScheme,
            CustomAccentColor = source.CustomAccentColor,
            LogoPath = source.LogoPath,
            CloudSyncEnabled = false,
            CloudSyncEndpoint = string.Empty,
            CloudStoreCode = string.Empty,
            CloudSyncSecret = string.Empty,
            MultiTerminalEnabled = false,
            CloudApiKey = string.Empty,
            WorkstationMode = "Cashier",
            CloudMirrorSupabaseUrl = string.Empty,
            CloudMirrorAnonKey = string.Empty,
            CloudMirrorEmail = string.Empty,
            CloudMirrorPassword = string.Empty,
            FavoriteProductIds = new System.Collections.Generic.List<int>()
        };

        private static bool IsPrivateDirectory(string relativePath)
        {
            var normalized = relativePath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            foreach (var name in new[] { "Data", "Backup", "Backups", "Settings", "License", "Logs", "TestOutput" })
            {
                // Matches a listed name only as a whole path segment, case-insensitively, at the
                // start or in the middle. "Data\Settings" and "Lib\Logs\a.txt" match, while
                // "DataTools\a.dll" does not.
                if (string.Equals(normalized, name, StringComparison.OrdinalIgnoreCase) || normalized.StartsWith(name + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) || normalized.IndexOf(Path.DirectorySeparatorChar + name + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsPrivateFile(string name)
        {
            // brand.json is excluded here because Export writes a fresh one from the copied
            // settings.
            foreach (var exact in new[] { "welnovan.db", "settings.json", "license.json", "cloud-sync-state.json", "brand.json" })
            {
                if (string.Equals(name, exact, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return name.EndsWith(".pdb", StringComparison.OrdinalIgnoreCase) ||
                   name.EndsWith(".log", StringComparison.OrdinalIgnoreCase) ||
                   name.EndsWith(".bak", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Blank names become CLIENT_POS. Invalid file-name characters become underscores and the
        /// result is cut to 48 characters; for example, "Shop: A/B" becomes "Shop_ A_B".
        /// </summary>
        private static string SafeName(string value)
        {
            var result = string.IsNullOrWhiteSpace(value) ? "CLIENT_POS" : value.Trim();
            foreach (var invalid in Path.GetInvalidFileNameChars())
            {
                result = result.Replace(invalid, '_');
            }
            return result.Length > 48 ? result.Substring(0, 48) : result;
        }
    }
}
