/*
 * Keeps a fixed catalogue of currency definitions and a case-insensitive lookup by code built from
 * it, and every other member reads through that lookup. FormatMoney clones the culture's number
 * format and swaps in the currency's symbol and fraction digits, so the culture's separators and
 * pattern stay as they are. GetDisplayName and Matches take Russian or English names from the same
 * definition. Unknown codes fall back instead of throwing: the code itself stands in as symbol or
 * name, and two fraction digits are used.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace AlnoNor.Services;

/// <summary>
/// One catalogue entry. The code is the identity, because symbols repeat across entries ("kr",
/// "¥").
/// </summary>
public sealed class CurrencyDefinition
{
    /// <summary>
    /// Nothing is checked here. FractionDigits later becomes
    /// NumberFormatInfo.CurrencyDecimalDigits, which throws for values outside 0 to 99.
    /// </summary>
    public CurrencyDefinition(string code, string symbol, int fractionDigits, string englishName, string russianName)
    {
        Code = code;
        Symbol = symbol;
        FractionDigits = fractionDigits;
        EnglishName = englishName;
        RussianName = russianName;
    }

    /// <summary>
    /// The private setters leave the constructor as the only place these values are set.
    /// </summary>
    public string Code { get; private set; }
    public string Symbol { get; private set; }
    public int FractionDigits { get; private set; }
    public string EnglishName { get; private set; }
    public string RussianName { get; private set; }
}

/// <summary>
/// The currencies the till can show amounts in. Amounts are written with the interface
/// culture's separators and the currency's own symbol and number of fraction digits.
/// </summary>
public static class CurrencyCatalogService
{
    /// <summary>
    /// Codes must stay unique, case-insensitively: ByCode is built with ToDictionary, which throws
    /// on a duplicate key and would fail the static initialisation of the whole class.
    /// </summary>
    public static IReadOnlyList<CurrencyDefinition> All { get; } = new List<CurrencyDefinition>
    {
        new("UZS", "UZS", 0, "Uzbekistani som", "Узбекский сум"),
        new("RUB", "₽", 2, "Russian ruble", "Российский рубль"),
        new("USD", "$", 2, "US dollar", "Доллар США"),
        new("EUR", "€", 2, "Euro", "Евро"),
        new("GBP", "£", 2, "Pound sterling", "Фунт стерлингов"),
        new("TRY", "₺", 2, "Turkish lira", "Турецкая лира"),
        new("AZN", "₼", 2, "Azerbaijani manat", "Азербайджанский манат"),
        new("KZT", "₸", 2, "Kazakhstani tenge", "Казахстанский тенге"),
        new("KGS", "som", 2, "Kyrgyzstani som", "Киргизский сом"),
        new("TJS", "SM", 2, "Tajikistani somoni", "Таджикский сомони"),
        new("TMT", "m", 2, "Turkmenistani manat", "Туркменский манат"),
        new("BYN", "Br", 2, "Belarusian ruble", "Белорусский рубль"),
        new("UAH", "₴", 2, "Ukrainian hryvnia", "Украинская гривна"),
        new("GEL", "₾", 2, "Georgian lari", "Грузинский лари"),
        new("AMD", "֏", 2, "Armenian dram", "Армянский драм"),
        new("MDL", "L", 2, "Moldovan leu", "Молдавский лей"),
        new("CNY", "¥", 2, "Chinese yuan", "Китайский юань"),
        new("JPY", "¥", 0, "Japanese yen", "Японская иена"),
        new("KRW", "₩", 0, "South Korean won", "Южнокорейская вона"),
        new("INR", "₹", 2, "Indian rupee", "Индийская рупия"),
        new("PKR", "Rs", 2, "Pakistani rupee", "Пакистанская рупия"),
        new("AFN", "؋", 2, "Afghan afghani", "Афганский афгани"),
        new("IRR", "﷼", 2, "Iranian rial", "Иранский риал"),
        new("AED", "AED", 2, "UAE dirham", "Дирхам ОАЭ"),
        new("SAR", "SAR", 2, "Saudi riyal", "Саудовский риял"),
        new("QAR", "QAR", 2, "Qatari riyal", "Катарский риал"),
        new("KWD", "KD", 3, "Kuwaiti dinar", "Кувейтский динар"),
        new("ILS", "₪", 2, "Israeli new shekel", "Израильский шекель"),
        new("EGP", "E£", 2, "Egyptian pound", "Египетский фунт"),
        new("CHF", "CHF", 2, "Swiss franc", "Швейцарский франк"),
        new("PLN", "zł", 2, "Polish zloty", "Польский злотый"),
        new("CZK", "Kč", 2, "Czech koruna", "Чешская крона"),
        new("HUF", "Ft", 2, "Hungarian forint", "Венгерский форинт"),
        new("RON", "lei", 2, "Romanian leu", "Румынский лей"),
        new("BGN", "lv", 2, "Bulgarian lev", "Болгарский лев"),
        new("RSD", "din", 2, "Serbian dinar", "Сербский динар"),
        new("SEK", "kr", 2, "Swedish krona", "Шведская крона"),
        new("NOK", "kr", 2, "Norwegian krone", "Норвежская крона"),
        new("DKK", "kr", 2, "Danish krone", "Датская крона"),
        new("ISK", "kr", 0, "Icelandic krona", "Исландская крона"),
        new("CAD", "CA$", 2, "Canadian dollar", "Канадский доллар"),
        new("AUD", "A$", 2, "Australian dollar", "Австралийский доллар"),
        new("NZD", "NZ$", 2, "New Zealand dollar", "Новозеландский доллар"),
        new("HKD", "HK$", 2, "Hong Kong dollar", "Гонконгский доллар"),
        new("SGD", "S$", 2, "Singapore dollar", "Сингапурский доллар"),
        new("MYR", "RM", 2, "Malaysian ringgit", "Малайзийский ринггит"),
        new("THB", "฿", 2, "Thai baht", "Тайский бат"),
        new("VND", "₫", 0, "Vietnamese dong", "Вьетнамский донг"),
        new("IDR", "Rp", 2, "Indonesian rupiah", "Индонезийская рупия"),
        new("PHP", "₱", 2, "Philippine peso", "Филиппинское песо"),
        new("MNT", "₮", 2, "Mongolian tugrik", "Монгольский тугрик"),
        new("BRL", "R$", 2, "Brazilian real", "Бразильский реал"),
        new("MXN", "MX$", 2, "Mexican peso", "Мексиканское песо"),
        new("ARS", "AR$", 2, "Argentine peso", "Аргентинское песо"),
        new("ZAR", "R", 2, "South African rand", "Южноафриканский рэнд"),
        new("NGN", "₦", 2, "Nigerian naira", "Нигерийская найра")
    };

    /// <summary>
    /// Static initialisers run in textual order, so this must stay below All, or it would read a
    /// list that is not built yet.
    /// </summary>
    private static readonly Dictionary<string, CurrencyDefinition> ByCode = All.ToDictionary(item => item.Code, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Blank input is refused before the lookup, and the code is trimmed, so " usd " counts as
    /// supported.
    /// </summary>
    public static bool IsSupported(string code) => !string.IsNullOrWhiteSpace(code) && ByCode.ContainsKey(code.Trim());

    /// <summary>An empty code is UZS, as in the settings; an unknown one is shown with two fraction digits.</summary>
    public static int GetFractionDigits(string code) =>
        ByCode.TryGetValue(string.IsNullOrWhiteSpace(code) ? "UZS" : code.Trim(), out var definition) ? definition.FractionDigits : 2;

    /// <summary>
    /// The culture's own currency pattern with this currency's symbol: "£1,234.56" in en-US,
    /// "1 234,56 £" in ru-RU. An unknown code stands in for its own symbol.
    /// </summary>
    public static string FormatMoney(decimal value, string code, CultureInfo culture)
    {
        // Setting properties on the culture's own NumberFormatInfo would change it for every user
        // or throw on a read-only culture. Setting them on the clone does neither.
        var format = (NumberFormatInfo)culture.NumberFormat.Clone();
        // A null code gives an empty symbol. An unknown code such as "XYZ" is used as its own
        // symbol.
        format.CurrencySymbol = ByCode.TryGetValue(code ?? string.Empty, out var definition) ? definition.Symbol : code ?? string.Empty;
        // With an empty code, the symbol above is empty but the digits come from UZS. For example,
        // 5000 prints with no symbol and no fraction.
        format.CurrencyDecimalDigits = GetFractionDigits(code ?? string.Empty);
        // "C" with no precision uses CurrencyDecimalDigits. For example, 1234.56 with JPY in en-US
        // gives 0 digits and prints "¥1,235".
        return value.ToString("C", format);
    }

    /// <summary>
    /// Codes that the interface has no translation for are named in Russian for the Russian
    /// interface and in English for the others, as "symbol  name (code)" like the translated ones.
    /// </summary>
    public static string GetDisplayName(string code, string language)
    {
        // Null, blank and unknown codes all take this branch.
        if (string.IsNullOrWhiteSpace(code) || !ByCode.TryGetValue(code.Trim(), out var definition))
        {
            // The code is returned as given, not trimmed, and null becomes empty.
            return code ?? string.Empty;
        }

        // "ru" in any case selects Russian. Every other value, including null, selects English.
        var name = string.Equals(language, "Ru", StringComparison.OrdinalIgnoreCase) ? definition.RussianName : definition.EnglishName;
        // The code comes from the definition, so "usd" shows as "$  US dollar (USD)", with two
        // spaces after the symbol.
        return definition.Symbol + "  " + name + " (" + definition.Code + ")";
    }

    /// <summary>
    /// A blank query matches every currency; otherwise the code, the shown name, or the currency's
    /// Russian or English name must contain it, so "фунт" finds the pound in any interface language.
    /// </summary>
    public static bool Matches(string code, string query, string displayName)
    {
        // The query is trimmed, but the code lookup below is not.
        var text = (query ?? string.Empty).Trim();
        // The result is ignored. A miss leaves definition null, so an unknown code is matched only
        // on its code and shown name.
        ByCode.TryGetValue(code ?? string.Empty, out var definition);
        // A blank query short-circuits to true. The Russian-name test is what lets "фунт" find
        // both GBP ("Фунт стерлингов") and EGP ("Египетский фунт") under an English interface.
        return text.Length == 0 ||
               (code ?? string.Empty).Contains(text, StringComparison.OrdinalIgnoreCase) ||
               (displayName ?? string.Empty).Contains(text, StringComparison.OrdinalIgnoreCase) ||
               (definition is not null && (definition.RussianName.Contains(text, StringComparison.OrdinalIgnoreCase) ||
                                           definition.EnglishName.Contains(text, StringComparison.OrdinalIgnoreCase)));
    }
}
