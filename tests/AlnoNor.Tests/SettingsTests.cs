/*
 * Checks that AppSettingsService writes settings.json and reads it back the way startup does, by
 * calling its private static Load through reflection. Tests change the shared Current object or
 * the file, then restore them in finally by saving Current. The Settings collection keeps these
 * tests from running alongside CurrencyTests, which use the same object.
 */
using System.Reflection;
using System.Text.Json;
using AlnoNor.Services;

namespace AlnoNor.Tests;

[Collection("Settings")]
public class SettingsTests
{
    private static string SettingsFile => Path.Combine(AppSettingsService.SettingsDirectoryPath, "settings.json");

    /// <summary>
    /// Reads settings.json the way the program does on its first start.
    /// </summary>
    private static AppSettingsState LoadFromDisk() =>
        (AppSettingsState)typeof(AppSettingsService).GetMethod("Load", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, null)!;

    [Fact]
    public void SavedSettingsAreLoadedBack()
    {
        var current = AppSettingsService.Current;
        var (threshold, address, currency) = (current.LowStockThreshold, current.StoreAddress, current.Currency);
        try
        {
            current.LowStockThreshold = 9;
            current.StoreAddress = "Tashkent, Test street 1";
            current.Currency = "GBP";
            // Save writes Current to disk, and LoadFromDisk then builds a new state from the file,
            // so the check proves a full round trip.
            AppSettingsService.Save();

            var loaded = LoadFromDisk();

            Assert.Equal((9, "Tashkent, Test street 1", "GBP"), (loaded.LowStockThreshold, loaded.StoreAddress, loaded.Currency));
        }
        finally
        {
            (current.LowStockThreshold, current.StoreAddress, current.Currency) = (threshold, address, currency);
            // Saving the restored values puts the file back as well as the object.
            AppSettingsService.Save();
        }
    }

    [Fact]
    public void ManagedStoreIsRepairedOnLoadAndKeepsItsSecret()
    {
        // A stored state with cloud sync on and a store code, but a different endpoint and key.
        var stored = new AppSettingsState
        {
            CloudSyncEnabled = true,
            CloudStoreCode = "tashkent-main",
            CloudSyncEndpoint = "https://old.example/functions/v1/shop-sync",
            CloudApiKey = "stale-key",
            CloudSyncSecret = "preserve-me"
        };
        try
        {
            File.WriteAllText(SettingsFile, JsonSerializer.Serialize(stored));

            // Loading switches on multi-terminal mode, replaces the endpoint, resets the key to
            // its default, keeps the sync secret and writes the repaired endpoint back to the
            // file.
            var loaded = LoadFromDisk();

            Assert.True(loaded.MultiTerminalEnabled);
            Assert.Equal("https://pos-sync.example/functions/v1/shop-sync", loaded.CloudSyncEndpoint);
            Assert.Equal(new AppSettingsState().CloudApiKey, loaded.CloudApiKey);
            Assert.Equal("preserve-me", loaded.CloudSyncSecret);
            Assert.Contains("https://pos-sync.example/functions/v1/shop-sync", File.ReadAllText(SettingsFile));
        }
        finally
        {
            // Saving Current overwrites the planted file with the settings held in memory.
            AppSettingsService.Save();
        }
    }

    [Fact]
    public void FavouritesStopAtSixAndAreSaved()
    {
        var current = AppSettingsService.Current;
        var previous = current.FavoriteProductIds.ToList();
        try
        {
            current.FavoriteProductIds = new List<int>();
            // Fills the list up to MaxFavoriteProducts. After that the next id is refused, and so
            // is id 0.
            for (int id = 1; id <= AppSettingsService.MaxFavoriteProducts; id++)
                Assert.True(AppSettingsService.TrySetFavoriteProduct(id, true));

            Assert.False(AppSettingsService.TrySetFavoriteProduct(100, true));
            Assert.False(AppSettingsService.TrySetFavoriteProduct(0, true));
            Assert.True(AppSettingsService.TrySetFavoriteProduct(3, false));
            // Removing 3 leaves 1, 2, 4, 5, 6 on disk without an explicit Save, so
            // TrySetFavoriteProduct saves on every change.
            Assert.Equal(new[] { 1, 2, 4, 5, 6 }, LoadFromDisk().FavoriteProductIds);
        }
        finally
        {
            current.FavoriteProductIds = previous;
            AppSettingsService.Save();
        }
    }
}
