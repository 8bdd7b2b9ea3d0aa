/*
 * Drives LicenseService through hand-written license files. WithLicenseFile saves the current
 * file, replaces it if asked, runs the check and then restores it. FirstStartDaysAgo builds each
 * record with the real machine code, so only the age of the first start varies between cases.
 */
using System.Text.Json;
using AlnoNor.Services;

namespace AlnoNor.Tests;

/// <summary>
/// The till ages through the first start recorded in license.json; each test writes the record it
/// needs and puts the original back.
/// </summary>
public class LicenseTests
{
    private static void WithLicenseFile(string? content, Action check)
    {
        // The file is read only after EnsureInitialized, because its original content is what
        // finally writes back.
        LicenseService.EnsureInitialized();
        string original = File.ReadAllText(LicenseService.LicenseFilePath);
        try
        {
            // A null content keeps the current file, for tests that change the file themselves.
            if (content != null) File.WriteAllText(LicenseService.LicenseFilePath, content);
            check();
        }
        finally
        {
            File.WriteAllText(LicenseService.LicenseFilePath, original);
        }
    }

    private static string FirstStartDaysAgo(double days) =>
        JsonSerializer.Serialize(new { LicenseService.MachineCode, FirstStartUtc = DateTime.UtcNow.AddDays(-days) });

    [Fact]
    public void FirstStartBeginsTheFullTrial()
    {
        WithLicenseFile(null, () =>
        {
            // With no file present, GetInfo creates one and starts a full trial.
            File.Delete(LicenseService.LicenseFilePath);

            var info = LicenseService.GetInfo();

            Assert.True(File.Exists(LicenseService.LicenseFilePath));
            Assert.Equal((LicenseState.Trial, LicenseService.TrialDays, true), (info.State, info.TrialDaysRemaining, info.CanSell));
            Assert.Equal(LicenseService.MachineCode, info.MachineCode);
        });
    }

    /// <summary>
    /// A record 13.5 days old still shows one day left, so a part day counts as a whole one. At
    /// 14.01 days the trial has expired with none left, and selling stops.
    /// </summary>
    [Theory]
    [InlineData(13.5, LicenseState.Trial, 1)]
    [InlineData(14.01, LicenseState.Expired, 0)]
    public void TrialRunsOutAfterItsDays(double daysAgo, LicenseState expectedState, int expectedRemaining)
    {
        WithLicenseFile(FirstStartDaysAgo(daysAgo), () =>
        {
            var info = LicenseService.GetInfo();

            Assert.Equal((expectedState, expectedRemaining), (info.State, info.TrialDaysRemaining));
            Assert.Equal(expectedState != LicenseState.Expired, LicenseService.CanSell());
        });
    }

    [Fact]
    public void DamagedFileDoesNotRestartTheTrial()
    {
        // An unreadable file blocks selling and is left untouched, so damaging the file cannot
        // restart the trial.
        WithLicenseFile("{ not json", () =>
        {
            Assert.False(LicenseService.CanSell());
            Assert.Equal("{ not json", File.ReadAllText(LicenseService.LicenseFilePath));
        });
    }

    [Fact]
    public void ActivationRefusesEveryKey()
    {
        // Even after the trial, a well-formed key is refused with the reason Invalid, and selling
        // stays blocked.
        WithLicenseFile(FirstStartDaysAgo(30), () =>
        {
            Assert.False(LicenseService.TryActivate("AAAA-BBBB-CCCC-DDDD", out string reason));
            Assert.Equal("Invalid", reason);
            Assert.False(LicenseService.CanSell());
        });
    }
}
