/*
 * Checks how money is formatted and how currencies are found. Each test sets the language and
 * currency on the shared AppSettingsService.Current through WithLanguageAndCurrency. It then calls
 * AppSettingsService.FormatMoney or CurrencyCatalogService.Matches and puts the previous values
 * back. The Settings collection keeps these tests from running alongside other tests that change
 * the same settings object.
 */
using AlnoNor.Services;

namespace AlnoNor.Tests;

[Collection("Settings")]
public class CurrencyTests
{
    /// <summary>
    /// Language and currency are restored in finally, so a failed assertion or an exception inside
    /// action still leaves the shared settings as they were.
    /// </summary>
    private static T WithLanguageAndCurrency<T>(string language, string currency, Func<T> action)
    {
        var current = AppSettingsService.Current;
        var (previousLanguage, previousCurrency) = (current.Language, current.Currency);
        try
        {
            (current.Language, current.Currency) = (language, currency);
            return action();
        }
        finally
        {
            (current.Language, current.Currency) = (previousLanguage, previousCurrency);
        }
    }

    /// <summary>
    /// Fraction digits follow the currency. UZS shows none, so 1234.56 rounds to 1,235. KWD shows
    /// three, so 1.2345 becomes 1.235. Russian groups thousands with a space and uses a comma for
    /// decimals.
    /// </summary>
    [Theory]
    [InlineData("En", "GBP", "49.99", "£49.99")]
    [InlineData("En", "UZS", "1234.56", "1,235 UZS")]
    [InlineData("En", "KWD", "1.2345", "KD1.235")]
    [InlineData("Ru", "EUR", "1234.5", "1 234,50 €")]
    public void MoneyIsFormattedInTheLanguageWithTheCurrencyDigits(string language, string currency, string value, string expected)
    {
        string text = WithLanguageAndCurrency(language, currency, () => AppSettingsService.FormatMoney(decimal.Parse(value, System.Globalization.CultureInfo.InvariantCulture)));

        // Culture data may separate groups with a no-break or a narrow no-break space, so both
        // become plain spaces before the comparison.
        Assert.Equal(expected, text.Replace('\u00A0', ' ').Replace('\u202F', ' '));
    }

    [Fact]
    public void EveryCurrencyIsShownWithItsOwnSymbol()
    {
        Assert.True(CurrencyCatalogService.All.Count >= 50);
        // An empty code gets zero fraction digits rather than failing.
        Assert.Equal(0, CurrencyCatalogService.GetFractionDigits(""));
        // Codes must be unique when case is ignored, so the distinct upper-cased count must equal
        // the full count.
        Assert.Equal(CurrencyCatalogService.All.Count, CurrencyCatalogService.All.Select(item => item.Code.ToUpperInvariant()).Distinct().Count());
        foreach (var definition in CurrencyCatalogService.All)
        {
            string text = WithLanguageAndCurrency("En", definition.Code, () => AppSettingsService.FormatMoney(1234.56m));
            Assert.Contains(definition.Symbol, text, StringComparison.OrdinalIgnoreCase);
        }
    }

    [Theory]
    [InlineData("Ru", "GBP", new[] { "GBP" })]
    [InlineData("Ru", "лира", new[] { "TRY" })]
    [InlineData("En", "фунт", new[] { "GBP", "EGP" })]
    public void SearchMatchesTheCodeOrTheShownName(string language, string query, string[] expected)
    {
        // Expected codes are in catalog order, because found keeps the order of All. With English
        // chosen, the Cyrillic query still finds both GBP and EGP.
        var found = WithLanguageAndCurrency(language, "UZS", () => CurrencyCatalogService.All
            .Where(item => CurrencyCatalogService.Matches(item.Code, query, UiLocalizationService.CurrencyDisplayName(item.Code)))
            .Select(item => item.Code)
            .ToArray());

        Assert.Equal(expected, found);
        // A blank query matches every currency, even when the shown name is empty.
        Assert.True(CurrencyCatalogService.All.All(item => CurrencyCatalogService.Matches(item.Code, " ", "")));
    }
}
