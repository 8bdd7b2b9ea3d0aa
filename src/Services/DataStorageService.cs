using System;
using System.IO;

namespace AlnoNor.Services;

/// <summary>
/// Where the till keeps its database and backups. WELNOVAN_DATA_DIR wins; otherwise the data
/// lives in a "Data" folder beside the program folder, the layout that --storage-layout-self-test
/// checks. Backups go to a "Backups" folder beside the data folder, where AppSettingsService
/// looks for settings archives. The folders are fixed for the life of the process.
/// </summary>
public static class DataStorageService
{
    public static string DataDirectory { get; } = ResolveDataDirectory();

    public static string DatabasePath => Path.Combine(DataDirectory, "welnovan.db");

    public static string BackupDirectory => Path.Combine(Path.GetDirectoryName(DataDirectory) ?? DataDirectory, "Backups");

    public static void EnsureReady()
    {
        Directory.CreateDirectory(DataDirectory);
        Directory.CreateDirectory(BackupDirectory);
    }

    private static string ResolveDataDirectory()
    {
        var overridePath = Environment.GetEnvironmentVariable("WELNOVAN_DATA_DIR");
        if (!string.IsNullOrWhiteSpace(overridePath))
        {
            return Path.GetFullPath(overridePath);
        }

        var program = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        return Path.Combine(program.Parent?.FullName ?? program.FullName, "Data");
    }
}
