using System.Runtime.CompilerServices;

namespace AlnoNor.Tests;

/// <summary>
/// Points the data, settings and licence folders at a fresh temporary folder before any service
/// of the program is touched: the services fix their folders on first use.
/// </summary>
internal static class TestEnvironment
{
    public static string Root { get; } = Path.Combine(Path.GetTempPath(), "alnonor-tests-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void Initialize()
    {
        Directory.CreateDirectory(Root);
        Environment.SetEnvironmentVariable("WELNOVAN_DATA_DIR", Path.Combine(Root, "Data"));
        Environment.SetEnvironmentVariable("WELNOVAN_SETTINGS_DIR", Path.Combine(Root, "Settings"));
        Environment.SetEnvironmentVariable("WELNOVAN_LICENSE_DIR", Path.Combine(Root, "License"));
    }
}
