/*
 * Joins a shift with its sales, deposits and withdrawals, and derives the cash that should be in
 * the drawer and how far the closing count is from it.
 */
using AlnoNor.Services;

namespace AlnoNor.Models;

/// <summary>
/// A shift with its cash and card sales, deposits and withdrawals; also a row of the shift history.
/// </summary>
public class CashShiftSnapshot
{
    public CashShift Shift { get; set; } = new();
    public decimal CashSales { get; set; }
    public decimal CardSales { get; set; }
    public int Operations { get; set; }
    public decimal Deposits { get; set; }
    public decimal Withdrawals { get; set; }

    /// <summary>
    /// Card sales never reach the drawer: opening 1,000 + cash sales 500 + deposits 200 −
    /// withdrawals 100 gives 1,600.
    /// </summary>
    public decimal ExpectedCash => Shift.OpeningCash + CashSales + Deposits - Withdrawals;
    /// <summary>
    /// While the shift has no closing count, that count is taken as zero, so this value comes out
    /// negative; DifferenceText shows a dash instead.
    /// </summary>
    public decimal Difference => (Shift.ClosingCash ?? 0) - ExpectedCash;

    public string SellerName => Shift.SellerName;
    public string OpenedText => Shift.OpenedAt.ToString("dd.MM.yyyy HH:mm");
    public string ClosedText => Shift.ClosedAt?.ToString("dd.MM.yyyy HH:mm") ?? "—";
    public string OpeningText => AppSettingsService.FormatMoney(Shift.OpeningCash);
    public string SalesText => AppSettingsService.FormatMoney(CashSales + CardSales);
    public string ExpectedText => AppSettingsService.FormatMoney(ExpectedCash);
    public string ClosingText => Shift.ClosingCash is decimal closing ? AppSettingsService.FormatMoney(closing) : "—";
    public string DifferenceText => Shift.ClosingCash is null ? "—" : AppSettingsService.FormatMoney(Difference);
    public string StatusText => UiLocalizationService.T(Shift.Status == "Open" ? "OpenedCaps" : "ClosedCaps");
}
