/*
 * Fetches a JSON update manifest from a fixed address and checks it: its version must parse, its
 * package address must be HTTPS under one host and path prefix, and its checksum must be 64 hex
 * digits. Automatic notification checks go through a JSON cache file in the settings folder, so
 * the network is asked at most once per 24 hours, and a one-permit semaphore lets only one such
 * check run at a time. DownloadAsync hashes the package, checks its entries, and keeps it in a
 * temp folder keyed by version and hash. LaunchUpdater takes the path that DownloadAsync returned,
 * pulls the updater out of that package and starts it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace AlnoNor.Services;

public static class OnlineUpdateService
{
    /// <summary>
    /// IsNewer compares manifests against this value and it is sent in the User-Agent header, so it
    /// must stay parseable by Version.TryParse, or no update ever counts as newer.
    /// </summary>
    public const string CurrentVersion = "2.6.21";
    public const string ManifestUrl = "https://updates.example/storage/v1/object/public/welnovan-updates/latest.json";
    /// <summary>
    /// ShouldUseNotificationCache reuses a cached result younger than this, and
    /// AutomaticNotificationPolicyValidForTest expects exactly 24 hours.
    /// </summary>
    private static readonly TimeSpan AutomaticNotificationInterval = TimeSpan.FromHours(24);
    /// <summary>
    /// Holds one permit, and it is taken with a zero wait, so a second caller gets the cached
    /// answer instead of queueing behind a running check.
    /// </summary>
    private static readonly SemaphoreSlim NotificationCheckLock = new(1, 1);
    /// <summary>
    /// ValidateManifest compares the host without regard to case, but compares the path prefix
    /// case-sensitively.
    /// </summary>
    private const string TrustedHost = "updates.example";
    private const string TrustedPathPrefix = "/storage/v1/object/public/welnovan-updates/";

    /// <summary>
    /// ValidatePackage matches these against whole normalized entry paths, ignoring case, so each
    /// one must sit at the archive root; a copy in a subfolder does not count.
    /// </summary>
    private static readonly string[] RequiredPackageFiles =
    {
        "AlnoNor.exe",
        "AlnoNor.dll",
        "AlnoNorUpdater.exe",
        "AlnoNor.deps.json",
        "AlnoNor.runtimeconfig.json",
        "Microsoft.Data.Sqlite.dll",
        "SQLitePCLRaw.batteries_v2.dll",
        "SQLitePCLRaw.core.dll",
        "SQLitePCLRaw.provider.e_sqlite3.dll",
        "e_sqlite3.dll"
    };

    /// <summary>
    /// Throws on HTTP errors, on the client's 35-second timeout and on an invalid manifest; because
    /// ValidateManifest throws on null, any value that is returned is non-null.
    /// </summary>
    public static async Task<OnlineUpdateManifest?> CheckAsync()
    {
        using var client = CreateClient();
        using var request = new HttpRequestMessage(HttpMethod.Get, ManifestUrl);
        // The no-cache header asks caches along the way for a fresh copy of the manifest.
        request.Headers.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
        using var response = await client.SendAsync(request);
        response.EnsureSuccessStatusCode();
        var json = await response.Content.ReadAsStringAsync();
        var manifest = JsonSerializer.Deserialize<OnlineUpdateManifest>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        ValidateManifest(manifest!);
        return manifest;
    }

    /// <summary>
    /// Returns the manifest only when it is newer than CurrentVersion, and null otherwise; network
    /// and validation failures are swallowed so the caller gets only a newer manifest or null.
    /// </summary>
    public static async Task<OnlineUpdateManifest?> CheckForNotificationAsync()
    {
        var cached = ReadNotificationCache();
        var nowUtc = DateTime.UtcNow;
        // Lock-free fast path: a fresh cache answers without touching the semaphore.
        if (ShouldUseNotificationCache(cached.LastCheckedUtc, nowUtc))
            return IsNewer(cached.Manifest) ? cached.Manifest : null;
        if (!await NotificationCheckLock.WaitAsync(0))
            return IsNewer(cached.Manifest) ? cached.Manifest : null;

        try
        {
            // Read again after taking the lock, because another caller may have finished a check
            // and written the cache between the first read and now.
            cached = ReadNotificationCache();
            nowUtc = DateTime.UtcNow;
            if (ShouldUseNotificationCache(cached.LastCheckedUtc, nowUtc))
                return IsNewer(cached.Manifest) ? cached.Manifest : null;
            try
            {
                var manifest = await CheckAsync();
                // The check time is stored even when the manifest is not newer, so the next 24
                // hours reuse this answer without asking the server.
                WriteNotificationCache(new UpdateNotificationCache
                {
                    LastCheckedUtc = nowUtc,
                    Manifest = manifest
                });
                return IsNewer(manifest) ? manifest : null;
            }
            catch
            {
                // On failure the old manifest is kept but the timestamp moves forward, so a
                // failing server is asked again only after the interval, not on every call.
                cached.LastCheckedUtc = nowUtc;
                WriteNotificationCache(cached);
                return IsNewer(cached.Manifest) ? cached.Manifest : null;
            }
        }
        finally
        {
            NotificationCheckLock.Release();
        }
    }

    /// <summary>
    /// Versions compare component by component as numbers, not as text: "2.6.22" is newer than
    /// "2.6.21", but "2.6.3" is not, because 3 &lt; 21. A null manifest or an unparseable version
    /// gives false.
    /// </summary>
    public static bool IsNewer(OnlineUpdateManifest? manifest)
    {
        return manifest != null
            && Version.TryParse(manifest.Version, out var remote)
            && Version.TryParse(CurrentVersion, out var current)
            && remote > current;
    }

    /// <summary>
    /// Checks the policy: the interval is 24 hours, a check 1 hour old is reused, one 25 hours old
    /// is not, and a never-set time is never reused.
    /// </summary>
    internal static bool AutomaticNotificationPolicyValidForTest
    {
        get
        {
            var now = DateTime.UtcNow;
            return AutomaticNotificationInterval == TimeSpan.FromHours(24)
                && ShouldUseNotificationCache(now.AddHours(-1), now)
                && !ShouldUseNotificationCache(now.AddHours(-25), now)
                && !ShouldUseNotificationCache(default, now);
        }
    }

    private static string NotificationCachePath
        => Path.Combine(AppSettingsService.SettingsDirectoryPath, "update-notification.json");

    private static bool ShouldUseNotificationCache(DateTime lastCheckedUtc, DateTime nowUtc)
    {
        // A default timestamp means no check was ever stored, so the network must be asked.
        if (lastCheckedUtc == default) return false;
        // A timestamp that is not marked UTC is converted with ToUniversalTime, which treats
        // Unspecified as local time.
        var checkedUtc = lastCheckedUtc.Kind == DateTimeKind.Utc
            ? lastCheckedUtc
            : lastCheckedUtc.ToUniversalTime();
        var elapsed = nowUtc - checkedUtc;
        // A negative elapsed time, from a clock moved back or a stored time in the future, rejects
        // the cache, so a bad timestamp cannot hold off checks.
        return elapsed >= TimeSpan.Zero && elapsed < AutomaticNotificationInterval;
    }

    /// <summary>
    /// A missing, unreadable or malformed file gives an empty cache, whose default timestamp forces
    /// a network check.
    /// </summary>
    private static UpdateNotificationCache ReadNotificationCache()
    {
        try
        {
            if (!File.Exists(NotificationCachePath)) return new UpdateNotificationCache();
            return JsonSerializer.Deserialize<UpdateNotificationCache>(File.ReadAllText(NotificationCachePath))
                ?? new UpdateNotificationCache();
        }
        catch
        {
            return new UpdateNotificationCache();
        }
    }

    private static void WriteNotificationCache(UpdateNotificationCache state)
    {
        try
        {
            Directory.CreateDirectory(AppSettingsService.SettingsDirectoryPath);
            // Writes to a .tmp file and then moves it over the real file, so a reader never sees a
            // half-written cache.
            var temp = NotificationCachePath + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(state ?? new UpdateNotificationCache()));
            File.Move(temp, NotificationCachePath, true);
        }
        catch
        {
            // A cache write must never block the cashier or draw runtime errors.
        }
    }

    /// <summary>
    /// Returns the path of a package whose hash and contents have been checked; throws on a bad
    /// manifest, an empty download, a hash mismatch or a bad package.
    /// </summary>
    public static async Task<string> DownloadAsync(OnlineUpdateManifest manifest)
    {
        ValidateManifest(manifest);
        var normalizedHash = NormalizeHash(manifest.Sha256);
        // ValidateManifest has already made sure the hash is 64 characters, so taking its first 12
        // cannot fail; the folder name looks like "2.6.22_" followed by 12 hex digits.
        var updateRoot = Path.Combine(Path.GetTempPath(), "AlnoNorUpdate", manifest.Version + "_" + normalizedHash[..12]);
        Directory.CreateDirectory(updateRoot);
        var packagePath = Path.Combine(updateRoot, "update.zip");
        // A package left by an earlier run is hashed and checked again before reuse, which avoids
        // downloading it a second time.
        if (IsCachedPackageValid(packagePath, normalizedHash)) return packagePath;

        var temporaryPath = packagePath + ".download";
        byte[] bytes;
        using (var client = CreateClient())
        {
            // GetByteArrayAsync buffers the whole body, so a large package could outlast the
            // 35-second default.
            client.Timeout = Timeout.InfiniteTimeSpan;
            bytes = await client.GetByteArrayAsync(manifest.PackageUrl);
        }
        if (bytes == null || bytes.Length == 0) throw new InvalidDataException("Downloaded update package is empty.");
        // The file first lands as update.zip.download and is renamed only after the hash and
        // content checks pass.
        File.WriteAllBytes(temporaryPath, bytes);
        string actualHash;
        // ToHex gives lowercase hex while the manifest may use uppercase, so the comparison
        // ignores case.
        using (var sha = SHA256.Create()) actualHash = ToHex(sha.ComputeHash(bytes));
        if (!string.Equals(actualHash, normalizedHash, StringComparison.OrdinalIgnoreCase))
        {
            try { File.Delete(temporaryPath); }
            catch { }
            throw new InvalidDataException(UiLocalizationService.T("UpdateIntegrityFailed"));
        }
        ValidatePackage(temporaryPath);
        File.Move(temporaryPath, packagePath, true);
        return packagePath;
    }

    /// <summary>
    /// Returns false instead of throwing on any failure, so DownloadAsync falls back to a fresh
    /// download.
    /// </summary>
    private static bool IsCachedPackageValid(string packagePath, string expectedHash)
    {
        try
        {
            if (!File.Exists(packagePath) || new FileInfo(packagePath).Length == 0) return false;
            string actualHash;
            using (var sha = SHA256.Create())
            using (var input = File.OpenRead(packagePath))
                actualHash = ToHex(sha.ComputeHash(input));
            if (!string.Equals(actualHash, expectedHash, StringComparison.OrdinalIgnoreCase)) return false;
            ValidatePackage(packagePath);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Returns only the path from BackupService; the zip of the settings folder, with a local-time
    /// name to the second, is written beside it and is not returned.
    /// </summary>
    public static string CreateSafetyBackup()
    {
        var backupPath = BackupService.CreateAutomaticBackup();
        var settingsDirectory = AppSettingsService.SettingsDirectoryPath;
        if (Directory.Exists(settingsDirectory))
        {
            var settingsBackup = Path.Combine(DataStorageService.BackupDirectory,
                "settings_before_update_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".zip");
            // ZipFile.CreateFromDirectory throws if the target exists, so a backup made in the
            // same second is replaced.
            if (File.Exists(settingsBackup)) File.Delete(settingsBackup);
            ZipFile.CreateFromDirectory(settingsDirectory, settingsBackup, CompressionLevel.Optimal, false);
        }
        return backupPath;
    }

    public static void LaunchUpdater(string packagePath)
    {
        if (string.IsNullOrWhiteSpace(packagePath) || !File.Exists(packagePath))
            throw new FileNotFoundException("Update package was not found.", packagePath);

        // The install folder goes to the updater with trailing separators removed, so "C:\App\" is
        // passed as "C:\App".
        var baseDirectory = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
        var mainExe = Path.Combine(baseDirectory, "AlnoNor.exe");
        if (!File.Exists(mainExe)) throw new FileNotFoundException("AlnoNor.exe was not found.", mainExe);

        // The updater is extracted into an installer folder next to the package in the temp update
        // folder, not taken from the install folder.
        var installerDirectory = Path.Combine(Path.GetDirectoryName(packagePath)!, "installer");
        Directory.CreateDirectory(installerDirectory);
        var updaterPath = Path.Combine(installerDirectory, "AlnoNorUpdater.exe");
        ExtractVerifiedUpdater(packagePath, updaterPath);

        var startInfo = new ProcessStartInfo
        {
            FileName = updaterPath,
            WorkingDirectory = installerDirectory
        };
        // Argument order is --apply, package path, install folder, main exe, this process id; the
        // updater must read them in this order.
        startInfo.ArgumentList.Add("--apply");
        startInfo.ArgumentList.Add(packagePath);
        startInfo.ArgumentList.Add(baseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        startInfo.ArgumentList.Add(mainExe);
        startInfo.ArgumentList.Add(Environment.ProcessId.ToString(System.Globalization.CultureInfo.InvariantCulture));

        // With a writable install folder the updater runs directly with no window; otherwise the
        // "runas" verb asks for elevation, which needs UseShellExecute.
        if (CanWriteToDirectory(baseDirectory))
        {
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
        }
        else
        {
            startInfo.UseShellExecute = true;
            startInfo.Verb = "runas";
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
        }

        // Process.Start can return null without throwing, so that case is turned into an
        // exception.
        if (Process.Start(startInfo) == null)
            throw new InvalidOperationException("Could not start the update installer.");
    }

    /// <summary>
    /// Only an entry at the archive root named exactly AlnoNorUpdater.exe matches. Copies in
    /// subfolders are ignored.
    /// </summary>
    private static void ExtractVerifiedUpdater(string packagePath, string destination)
    {
        // NormalizeEntry throws on an unsafe path while scanning, and the first root entry that
        // matches wins.
        using (var archive = ZipFile.OpenRead(packagePath))
        {
            ZipArchiveEntry? updaterEntry = null;
            foreach (var candidate in archive.Entries)
            {
                if (string.Equals(NormalizeEntry(candidate.FullName), "AlnoNorUpdater.exe", StringComparison.OrdinalIgnoreCase))
                {
                    updaterEntry = candidate;
                    break;
                }
            }
            // A zero-length entry is rejected, and the extracted file is checked again for
            // existence and size.
            if (updaterEntry == null || updaterEntry.Length == 0)
                throw new InvalidDataException(UiLocalizationService.T("UpdaterMissing"));
            updaterEntry.ExtractToFile(destination, true);
        }
        if (!File.Exists(destination) || new FileInfo(destination).Length == 0)
            throw new InvalidDataException(UiLocalizationService.T("UpdaterMissing"));
    }

    /// <summary>
    /// Writes and deletes a randomly named probe file; any exception, such as access denied, counts
    /// as not writable.
    /// </summary>
    private static bool CanWriteToDirectory(string directory)
    {
        var probe = Path.Combine(directory, ".welnovan-update-" + Guid.NewGuid().ToString("N") + ".tmp");
        try
        {
            File.WriteAllText(probe, "ok");
            File.Delete(probe);
            return true;
        }
        catch
        {
            try { if (File.Exists(probe)) File.Delete(probe); } catch { }
            return false;
        }
    }

    /// <summary>
    /// Every entry is normalized, which throws on rooted or "..\" paths, and checked against
    /// protected shop data; entries whose name normalizes to empty are skipped. Then each required
    /// file must be present.
    /// </summary>
    public static void ValidatePackage(string packagePath)
    {
        if (string.IsNullOrWhiteSpace(packagePath) || !File.Exists(packagePath))
            throw new FileNotFoundException("Update package was not found.", packagePath);

        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        using (var archive = ZipFile.OpenRead(packagePath))
        {
            foreach (var entry in archive.Entries)
            {
                var normalized = NormalizeEntry(entry.FullName);
                if (string.IsNullOrEmpty(normalized)) continue;
                RejectProtectedPath(normalized);
                seen.Add(normalized);
            }
        }

        foreach (var required in RequiredPackageFiles)
            if (!seen.Contains(required))
                throw new InvalidDataException("The update package is incomplete: " + required + ".");
    }

    private static HttpClient CreateClient()
    {
        // DownloadAsync lifts this timeout for the package, because GetByteArrayAsync buffers
        // the full body.
        var client = new HttpClient { Timeout = TimeSpan.FromSeconds(35) };
        // The User-Agent header carries CurrentVersion.
        client.DefaultRequestHeaders.UserAgent.ParseAdd("AlnoNor/" + CurrentVersion);
        return client;
    }

    private static void ValidateManifest(OnlineUpdateManifest manifest)
    {
        if (manifest == null) throw new InvalidDataException("The update manifest is invalid.");
        if (!Version.TryParse(manifest.Version, out _)) throw new InvalidDataException("The update version is invalid.");
        // The package address must be absolute HTTPS on TrustedHost, with a path under
        // TrustedPathPrefix.
        if (!Uri.TryCreate(manifest.PackageUrl, UriKind.Absolute, out var uri)
            || !string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)
            || !string.Equals(uri.Host, TrustedHost, StringComparison.OrdinalIgnoreCase)
            || !uri.AbsolutePath.StartsWith(TrustedPathPrefix, StringComparison.Ordinal))
        {
            throw new InvalidDataException("The update package address is not trusted.");
        }
        // After spaces and dashes are removed the checksum must be exactly 64 hex characters, the
        // 32 bytes of a SHA-256 digest.
        var normalized = NormalizeHash(manifest.Sha256);
        if (normalized.Length != 64) throw new InvalidDataException("The update checksum is invalid.");
        foreach (var c in normalized)
            if (!Uri.IsHexDigit(c)) throw new InvalidDataException("The update checksum is invalid.");
    }

    /// <summary>
    /// Turns forward slashes into the platform separator and strips leading ones, so on Windows
    /// "/lib/a.dll" becomes "lib\a.dll". It throws for rooted paths such as "C:\x", for any "..\"
    /// part, and for a bare "..".
    /// </summary>
    private static string NormalizeEntry(string? value)
    {
        var normalized = (value ?? string.Empty).Replace('/', Path.DirectorySeparatorChar)
            .TrimStart(Path.DirectorySeparatorChar);
        if (Path.IsPathRooted(normalized)
            || normalized.Contains(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal)
            || normalized == "..")
            throw new InvalidDataException("Unsafe path in the update package.");
        return normalized;
    }

    /// <summary>
    /// Rejects a first folder named Data or Backups, and rejects welnovan.db, settings.json or a
    /// name starting with "brand-logo" in any folder, so "sub\settings.json" also fails; all
    /// comparisons ignore case.
    /// </summary>
    private static void RejectProtectedPath(string relative)
    {
        var normalized = relative.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
        var firstComponent = normalized.Split(Path.DirectorySeparatorChar)[0];
        var fileName = Path.GetFileName(normalized);
        if (string.Equals(firstComponent, "Data", StringComparison.OrdinalIgnoreCase)
            || string.Equals(firstComponent, "Backups", StringComparison.OrdinalIgnoreCase)
            || string.Equals(fileName, "welnovan.db", StringComparison.OrdinalIgnoreCase)
            || string.Equals(fileName, "settings.json", StringComparison.OrdinalIgnoreCase)
            || fileName.StartsWith("brand-logo", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidDataException("The update package contains protected shop data.");
        }
    }

    /// <summary>
    /// Removes spaces and dashes, so "AB-CD EF" becomes "ABCDEF"; case is left unchanged.
    /// </summary>
    private static string NormalizeHash(string? value) => (value ?? string.Empty).Replace(" ", string.Empty).Replace("-", string.Empty).Trim();
    /// <summary>
    /// Two lowercase hex digits per byte, so a 32-byte digest gives 64 characters.
    /// </summary>
    private static string ToHex(byte[] value)
    {
        var builder = new StringBuilder(value.Length * 2);
        foreach (var b in value) builder.Append(b.ToString("x2"));
        return builder.ToString();
    }


    private static string Quote(string? value) => "\"" + (value ?? string.Empty).Replace("\"", "\\\"") + "\"";

    /// <summary>
    /// Serialized as JSON to update-notification.json; a missing Manifest means no manifest was
    /// ever fetched.
    /// </summary>
    private sealed class UpdateNotificationCache
    {
        public DateTime LastCheckedUtc { get; set; }
        public OnlineUpdateManifest? Manifest { get; set; }
    }
}
