using System;

namespace AlnoNor.Services;

/// <summary>
/// The role of this workstation, read live from the settings: "Cashier" (the main till),
/// "SharedCashier" (a till that sells from the shared cloud stock) or "OwnerMirror" (the
/// owner's read-only copy of the store).
/// </summary>
public static class WorkstationService
{
    public static bool IsOwnerMirror => IsMode("OwnerMirror");

    public static bool IsSharedCashier => IsMode("SharedCashier");

    private static bool IsMode(string mode) =>
        string.Equals(AppSettingsService.Current.WorkstationMode?.Trim(), mode, StringComparison.OrdinalIgnoreCase);
}
