using System;
using System.Globalization;

namespace AlnoNor.Services;

/// <summary>
/// The cashier's discount is a fixed amount of money. It is capped at the subtotal, so the total
/// never goes below zero.
/// </summary>
public static class DiscountCalculatorService
{
    public static DiscountCalculation CalculateAmount(decimal subtotal, string input)
    {
        subtotal = Math.Max(0m, subtotal);
        if (!TryParseAmount(input, out var requested) || requested < 0m)
        {
            return new DiscountCalculation { IsValid = false, Total = subtotal };
        }

        var applied = Math.Min(requested, subtotal);
        return new DiscountCalculation
        {
            IsValid = true,
            WasLimited = requested > subtotal,
            RequestedAmount = requested,
            DiscountAmount = applied,
            Total = subtotal - applied
        };
    }

    public static bool ValidateAmountForTest()
    {
        var plain = CalculateAmount(100_000m, "15000");
        var grouped = CalculateAmount(100_000m, "15 000");
        var formatted = CalculateAmount(100_000m, 15_000m.ToString("N2", UiLocalizationService.CurrentCulture));
        var empty = CalculateAmount(0m, "");
        var capped = CalculateAmount(100_000m, "250000");
        var negative = CalculateAmount(100_000m, "-5");
        var text = CalculateAmount(100_000m, "abc");
        return plain.IsValid && plain.DiscountAmount == 15_000m && plain.Total == 85_000m && !plain.WasLimited &&
               grouped.IsValid && grouped.DiscountAmount == 15_000m &&
               formatted.IsValid && formatted.DiscountAmount == 15_000m &&
               empty.IsValid && !empty.WasLimited && empty.Total == 0m &&
               capped.IsValid && capped.WasLimited && capped.RequestedAmount == 250_000m && capped.DiscountAmount == 100_000m && capped.Total == 0m &&
               !negative.IsValid && !text.IsValid;
    }

    /// <summary>
    /// Blank means no discount. Group separators (spaces, including the no-break spaces of the
    /// "N" format) are dropped; the amount is read in the interface culture, then invariantly.
    /// </summary>
    private static bool TryParseAmount(string? input, out decimal amount)
    {
        amount = 0m;
        var text = (input ?? string.Empty).Replace(" ", string.Empty).Replace("\u00A0", string.Empty).Replace("\u202F", string.Empty);
        if (text.Length == 0)
        {
            return true;
        }

        return decimal.TryParse(text, NumberStyles.Number, UiLocalizationService.CurrentCulture, out amount) ||
               decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out amount);
    }
}
