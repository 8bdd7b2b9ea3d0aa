/*
 * The licence state as reported to the interface.
 */
using System;

namespace AlnoNor.Services;

public sealed class LicenseInfo
{
    public LicenseState State { get; set; }
    public int TrialDaysRemaining { get; set; }
    public DateTime? ExpiresAtUtc { get; set; }
    public string MachineCode { get; set; } = "";
    public string Customer { get; set; } = "";

    /// <summary>
    /// Selling is refused only once the licence has expired; a trial can still sell.
    /// </summary>
    public bool CanSell => State != LicenseState.Expired;
}
