using System;

namespace AlnoNor.Services;

public sealed class LicenseInfo
{
    public LicenseState State { get; init; }
    public int TrialDaysRemaining { get; init; }
    public DateTime? ExpiresAtUtc { get; init; }
    public string MachineCode { get; init; } = "";
    public string Customer { get; init; } = "";

    public bool CanSell => State != LicenseState.Expired;
}
