using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace AlnoNor.Services;

/// <summary>
/// The till's licence: a trial counted from the first start recorded in license.json, then
/// expired, and no sale while expired. Activation keys are issued by the maker; neither their
/// format nor the key that verifies them is part of this project, so TryActivate refuses every key
/// as invalid and nothing here can turn the trial into an active licence.
/// </summary>
public static class LicenseService
{
    /// <summary>The length of the trial, in days from the first start.</summary>
    public const int TrialDays = 14;

    private static readonly object Sync = new();

    public static string MachineCode { get; } = ComputeMachineCode();

    public static string LicenseFilePath { get; } = ResolveLicenseFilePath();

    /// <summary>
    /// Records the first start once. A file that cannot be read keeps its place and is not
    /// rewritten, so a damaged file never restarts the trial.
    /// </summary>
    public static void EnsureInitialized()
    {
        lock (Sync)
        {
            if (File.Exists(LicenseFilePath))
            {
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(LicenseFilePath)!);
            var record = new LicenseRecord { MachineCode = MachineCode, FirstStartUtc = DateTime.UtcNow };
            File.WriteAllText(LicenseFilePath, JsonSerializer.Serialize(record, new JsonSerializerOptions { WriteIndented = true }));
        }
    }

    public static LicenseInfo GetInfo()
    {
        EnsureInitialized();
        var firstStart = ReadFirstStartUtc();
        var expiresAt = firstStart?.AddDays(TrialDays);
        var remaining = expiresAt is null ? 0 : (int)Math.Ceiling((expiresAt.Value - DateTime.UtcNow).TotalDays);
        return new LicenseInfo
        {
            State = remaining > 0 ? LicenseState.Trial : LicenseState.Expired,
            TrialDaysRemaining = Math.Max(0, remaining),
            ExpiresAtUtc = expiresAt,
            MachineCode = MachineCode
        };
    }

    public static bool CanSell() => GetInfo().CanSell;

    /// <summary>
    /// Always refuses with the reason "Invalid": no key can be checked here (see the class
    /// summary).
    /// </summary>
    public static bool TryActivate(string key, out string reason)
    {
        reason = "Invalid";
        return false;
    }

    private static DateTime? ReadFirstStartUtc()
    {
        try
        {
            var record = JsonSerializer.Deserialize<LicenseRecord>(File.ReadAllText(LicenseFilePath));
            return record?.FirstStartUtc is DateTime value ? DateTime.SpecifyKind(value, DateTimeKind.Utc) : null;
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    private static string ResolveLicenseFilePath()
    {
        var overridePath = Environment.GetEnvironmentVariable("WELNOVAN_LICENSE_DIR");
        var directory = string.IsNullOrWhiteSpace(overridePath)
            ? Path.Combine(DataStorageService.DataDirectory, "License")
            : Path.GetFullPath(overridePath);
        return Path.Combine(directory, "license.json");
    }

    /// <summary>
    /// Sixteen hex digits in four groups, from a hash of the machine and user names, so the code
    /// stays the same on every start of this machine.
    /// </summary>
    private static string ComputeMachineCode()
    {
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Environment.UserName + "|" + Environment.OSVersion.Platform));
        var hex = Convert.ToHexString(hash, 0, 8);
        return string.Join("-", hex[..4], hex[4..8], hex[8..12], hex[12..16]);
    }

    private sealed class LicenseRecord
    {
        public string MachineCode { get; set; } = "";
        public DateTime? FirstStartUtc { get; set; }
    }
}
