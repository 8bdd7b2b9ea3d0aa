using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace AlnoNor.Services;

public sealed record CurrencyDefinition(string Code, string Symbol, int FractionDigits, string EnglishName);

/// <summary>
/// The currencies the till can show amounts in. Amounts are written with the interface
/// culture's separators and the currency's own symbol and number of fraction digits.
/// </summary>
public static class CurrencyCatalogService
{
    public static IReadOnlyList<CurrencyDefinition> All { get; } = new List<CurrencyDefinition>
    {
        new("UZS", "UZS", 0, "Uzbekistani som"),
        new("RUB", "₽", 2, "Russian ruble"),
        new("USD", "$", 2, "US dollar"),
        new("EUR", "€", 2, "Euro"),
        new("GBP", "£", 2, "Pound sterling"),
        new("TRY", "₺", 2, "Turkish lira"),
        new("AZN", "₼", 2, "Azerbaijani manat"),
        new("KZT", "₸", 2, "Kazakhstani tenge"),
        new("KGS", "сом", 2, "Kyrgyzstani som"),
        new("TJS", "SM", 2, "Tajikistani somoni"),
        new("TMT", "m", 2, "Turkmenistani manat"),
        new("BYN", "Br", 2, "Belarusian ruble"),
        new("UAH", "₴", 2, "Ukrainian hryvnia"),
        new("GEL", "₾", 2, "Georgian lari"),
        new("AMD", "֏", 2, "Armenian dram"),
        new("MDL", "L", 2, "Moldovan leu"),
        new("CNY", "¥", 2, "Chinese yuan"),
        new("JPY", "¥", 0, "Japanese yen"),
        new("KRW", "₩", 0, "South Korean won"),
        new("INR", "₹", 2, "Indian rupee"),
        new("PKR", "Rs", 2, "Pakistani rupee"),
        new("AFN", "؋", 2, "Afghan afghani"),
        new("IRR", "﷼", 2, "Iranian rial"),
        new("AED", "AED", 2, "UAE dirham"),
        new("SAR", "SAR", 2, "Saudi riyal"),
        new("QAR", "QAR", 2, "Qatari riyal"),
        new("KWD", "KD", 3, "Kuwaiti dinar"),
        new("ILS", "₪", 2, "Israeli new shekel"),
        new("EGP", "E£", 2, "Egyptian pound"),
        new("CHF", "CHF", 2, "Swiss franc"),
        new("PLN", "zł", 2, "Polish zloty"),
        new("CZK", "Kč", 2, "Czech koruna"),
        new("HUF", "Ft", 2, "Hungarian forint"),
        new("RON", "lei", 2, "Romanian leu"),
        new("BGN", "лв", 2, "Bulgarian lev"),
        new("RSD", "дин", 2, "Serbian dinar"),
        new("SEK", "kr", 2, "Swedish krona"),
        new("NOK", "kr", 2, "Norwegian krone"),
        new("DKK", "kr", 2, "Danish krone"),
        new("ISK", "kr", 0, "Icelandic krona"),
        new("CAD", "CA$", 2, "Canadian dollar"),
        new("AUD", "A$", 2, "Australian dollar"),
        new("NZD", "NZ$", 2, "New Zealand dollar"),
        new("HKD", "HK$", 2, "Hong Kong dollar"),
        new("SGD", "S$", 2, "Singapore dollar"),
        new("MYR", "RM", 2, "Malaysian ringgit"),
        new("THB", "฿", 2, "Thai baht"),
        new("VND", "₫", 0, "Vietnamese dong"),
        new("IDR", "Rp", 2, "Indonesian rupiah"),
        new("PHP", "₱", 2, "Philippine peso"),
        new("MNT", "₮", 2, "Mongolian tugrik"),
        new("BRL", "R$", 2, "Brazilian real"),
        new("MXN", "MX$", 2, "Mexican peso"),
        new("ARS", "AR$", 2, "Argentine peso"),
        new("ZAR", "R", 2, "South African rand"),
        new("NGN", "₦", 2, "Nigerian naira")
    };

    private static readonly Dictionary<string, CurrencyDefinition> ByCode = All.ToDictionary(item => item.Code, StringComparer.OrdinalIgnoreCase);

    public static bool IsSupported(string code) => !string.IsNullOrWhiteSpace(code) && ByCode.ContainsKey(code.Trim());

    /// <summary>An unknown code is shown with two fraction digits.</summary>
    public static int GetFractionDigits(string code) =>
        !string.IsNullOrWhiteSpace(code) && ByCode.TryGetValue(code.Trim(), out var definition) ? definition.FractionDigits : 2;

    /// <summary>
    /// The culture's own currency pattern with this currency's symbol: "£1,234.56" in en-US,
    /// "1 234,56 £" in ru-RU. An unknown code stands in for its own symbol.
    /// </summary>
    public static string FormatMoney(decimal value, string code, CultureInfo culture)
    {
        var format = (NumberFormatInfo)culture.NumberFormat.Clone();
        format.CurrencySymbol = ByCode.TryGetValue(code ?? string.Empty, out var definition) ? definition.Symbol : code ?? string.Empty;
        format.CurrencyDecimalDigits = GetFractionDigits(code ?? string.Empty);
        return value.ToString("C", format);
    }

    /// <summary>
    /// Codes that the interface has no translation for are named in English, as
    /// "symbol  name (code)" like the translated ones.
    /// </summary>
    public static string GetDisplayName(string code, string language)
    {
        if (string.IsNullOrWhiteSpace(code) || !ByCode.TryGetValue(code.Trim(), out var definition))
        {
            return code ?? string.Empty;
        }

        return definition.Symbol + "  " + definition.EnglishName + " (" + definition.Code + ")";
    }

    /// <summary>A blank query matches every currency; otherwise the code or the shown name must contain it.</summary>
    public static bool Matches(string code, string query, string displayName)
    {
        var text = (query ?? string.Empty).Trim();
        return text.Length == 0 ||
               (code ?? string.Empty).Contains(text, StringComparison.OrdinalIgnoreCase) ||
               (displayName ?? string.Empty).Contains(text, StringComparison.OrdinalIgnoreCase);
    }
}
