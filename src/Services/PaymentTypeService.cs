/*
 * Stores a sale's payment as text: "Cash", "Card", or "Mixed|Cash=x|Card=y" with invariant-culture
 * amounts. Split and DisplayName read that text back. Any text that is not mixed and contains
 * "card", "karta" or "карт" counts as card; everything else counts as cash.
 */
using System;
using System.Globalization;

namespace AlnoNor.Services;

public static class PaymentTypeService
{
    private const string MixedPrefix = "Mixed|";

    /// <summary>
    /// Negative amounts are clamped to zero, and cash is checked first, so Encode(0, 0) gives
    /// "Card".
    /// </summary>
    public static string Encode(decimal cashAmount, decimal cardAmount)
    {
        cashAmount = Math.Max(0m, cashAmount);
        cardAmount = Math.Max(0m, cardAmount);
        if (cashAmount <= 0m) return "Card";
        if (cardAmount <= 0m) return "Cash";
        return MixedPrefix + "Cash=" + cashAmount.ToString(CultureInfo.InvariantCulture)
            + "|Card=" + cardAmount.ToString(CultureInfo.InvariantCulture);
    }

    public static bool IsMixed(string? paymentType)
        => !string.IsNullOrWhiteSpace(paymentType) && paymentType.StartsWith(MixedPrefix, StringComparison.OrdinalIgnoreCase);

    public static bool IsCardOnly(string? paymentType)
    {
        if (IsMixed(paymentType)) return false;
        var raw = (paymentType ?? string.Empty).ToLowerInvariant();
        return raw.Contains("card") || raw.Contains("karta") || raw.Contains("карт");
    }

    /// <summary>
    /// A mixed value splits the total by its stored ratio, rounding cash to whole units away from
    /// zero and giving card the rest, so the two parts always sum to total. For example,
    /// 40000/60000 with total 25000 gives 10000 and 15000. If both stored amounts are zero, the
    /// value is neither card-only nor mixed-resolved, so all of it counts as cash.
    /// </summary>
    public static void Split(string? paymentType, decimal total, out decimal cashAmount, out decimal cardAmount)
    {
        if (IsMixed(paymentType))
        {
            ReadMixed(paymentType, out var cash, out var card);
            var denominator = cash + card;
            if (denominator > 0m)
            {
                cashAmount = Math.Round(total * cash / denominator, 0, MidpointRounding.AwayFromZero);
                cardAmount = total - cashAmount;
                return;
            }
        }
        if (IsCardOnly(paymentType))
        {
            cashAmount = 0m;
            cardAmount = total;
            return;
        }
        cashAmount = total;
        cardAmount = 0m;
    }

    public static string DisplayName(string? paymentType)
    {
        if (IsMixed(paymentType)) return UiLocalizationService.T("MixedPayment");
        return IsCardOnly(paymentType) ? UiLocalizationService.T("Card") : UiLocalizationService.T("Cash");
    }

    /// <summary>
    /// Skips parts with no '=', an empty key, an empty value or an unparseable number, so the
    /// leading "Mixed" part is ignored; if a key appears twice, the later one wins.
    /// </summary>
    private static void ReadMixed(string? paymentType, out decimal cashAmount, out decimal cardAmount)
    {
        cashAmount = 0m; cardAmount = 0m;
        foreach (var part in (paymentType ?? string.Empty).Split('|'))
        {
            var index = part.IndexOf('=');
            if (index <= 0 || index >= part.Length - 1) continue;
            var key = part[..index];
            if (!decimal.TryParse(part[(index + 1)..], NumberStyles.Any, CultureInfo.InvariantCulture, out var value)) continue;
            if (string.Equals(key, "Cash", StringComparison.OrdinalIgnoreCase)) cashAmount = Math.Max(0m, value);
            if (string.Equals(key, "Card", StringComparison.OrdinalIgnoreCase)) cardAmount = Math.Max(0m, value);
        }
    }

    internal static bool ValidateForTest()
    {
        var mixed = Encode(40000m, 60000m);
        Split(mixed, 25000m, out var cash, out var card);
        return IsMixed(mixed) && cash == 10000m && card == 15000m
            && Encode(100m, 0m) == "Cash" && Encode(0m, 100m) == "Card";
    }
}
