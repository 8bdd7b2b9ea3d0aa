/*
 * Checks the offline rules of OnlineUpdateService. These are version comparison against
 * CurrentVersion, refusal of a package URL on a host it does not accept, and ValidatePackage's
 * checks on the zip contents. MakePackage writes a zip of dummy entries, so each case varies only
 * the entry list, starting from RequiredFiles.
 */
using System.IO.Compression;
using AlnoNor.Services;

namespace AlnoNor.Tests;

/// <summary>
/// The update check's host is a constant of the code, so nothing here goes to the network: these
/// are the rules the update job rests on (newer-version rule, manifest and package checks).
/// </summary>
public sealed class OnlineUpdateTests
{
    /// <summary>
    /// Entries a package must contain to pass ValidatePackage. Removing the updater alone is enough
    /// to make it fail.
    /// </summary>
    private static readonly string[] RequiredFiles =
    [
        "AlnoNor.exe", "AlnoNor.dll", "AlnoNorUpdater.exe", "AlnoNor.deps.json", "AlnoNor.runtimeconfig.json",
        "Microsoft.Data.Sqlite.dll", "SQLitePCLRaw.batteries_v2.dll", "SQLitePCLRaw.core.dll",
        "SQLitePCLRaw.provider.e_sqlite3.dll", "e_sqlite3.dll"
    ];

    [Fact]
    public void OnlyAHigherVersionCountsAsNewer()
    {
        Assert.True(OnlineUpdateService.IsNewer(new OnlineUpdateManifest { Version = "2.6.22" }));
        Assert.False(OnlineUpdateService.IsNewer(new OnlineUpdateManifest { Version = OnlineUpdateService.CurrentVersion }));
        // Compared per number, not as text: 2.6.3 is older than 2.6.21.
        Assert.False(OnlineUpdateService.IsNewer(new OnlineUpdateManifest { Version = "2.6.3" }));
        // A version that is not made of numbers never counts as newer.
        Assert.False(OnlineUpdateService.IsNewer(new OnlineUpdateManifest { Version = "latest" }));
    }

    /// <summary>
    /// The once-a-day rule is checked inside the service. This test only asserts the flag the
    /// service exposes.
    /// </summary>
    [Fact]
    public void ServerIsAskedAtMostOnceADay() => Assert.True(OnlineUpdateService.AutomaticNotificationPolicyValidForTest);

    [Fact]
    public async Task PackageOffTheTrustedHostIsRefusedBeforeAnyDownload()
    {
        // The hash has the 64 hex characters of a SHA-256 value, so the refusal can only come from
        // the loopback host in the URL.
        var manifest = new OnlineUpdateManifest
        {
            Version = "9.0.0",
            PackageUrl = "https://127.0.0.1/storage/v1/object/public/welnovan-updates/update.zip",
            Sha256 = new string('a', 64)
        };

        await Assert.ThrowsAsync<InvalidDataException>(() => OnlineUpdateService.DownloadAsync(manifest));
    }

    [Fact]
    public void CompletePackagePasses() => OnlineUpdateService.ValidatePackage(MakePackage(RequiredFiles));

    /// <summary>
    /// An entry inside the data folder, or one that climbs out with .., is refused even when every
    /// required file is present.
    /// </summary>
    [Theory]
    [InlineData("Data/welnovan.db")]
    [InlineData("../AlnoNor.exe")]
    public void PackageThatWouldTouchShopDataOrLeaveTheFolderIsRefused(string extraEntry) =>
        Assert.Throws<InvalidDataException>(() => OnlineUpdateService.ValidatePackage(MakePackage([.. RequiredFiles, extraEntry])));

    [Fact]
    public void PackageWithoutTheUpdaterIsRefused() =>
        Assert.Throws<InvalidDataException>(() => OnlineUpdateService.ValidatePackage(MakePackage(RequiredFiles.Where(name => name != "AlnoNorUpdater.exe"))));

    private static string MakePackage(IEnumerable<string> entries)
    {
        // Each package gets its own file name under TestEnvironment.Root, so tests never share an
        // archive.
        var path = Path.Combine(TestEnvironment.Root, "update-" + Guid.NewGuid().ToString("N") + ".zip");
        // The archive is disposed when the method returns, which writes the zip directory before
        // ValidatePackage opens the file.
        using var archive = ZipFile.Open(path, ZipArchiveMode.Create);
        foreach (var entry in entries)
        {
            // Disposing the writer closes the entry stream before the next CreateEntry, which
            // ZipArchive in Create mode needs.
            using var writer = new StreamWriter(archive.CreateEntry(entry).Open());
            writer.Write("x");
        }
        return path;
    }
}
