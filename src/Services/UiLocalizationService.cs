/*
 * Builds an in-memory catalog that maps program text keys to ten-language arrays, then rewrites
 * the fixed text of WPF windows into the selected language. The static constructor fills Values
 * from the data classes and from AddCurrentTexts, then inverts it into ReverseKeys, so any catalog
 * text in any language leads back to its key. Translate tries that reverse map first, then "{0}"
 * templates, then a split on " — ". ApplyObject walks a window's visual tree and feeds unbound
 * labels, contents, headers, tooltips and grid column headers through Translate.
 * RegisterWindowHandler hooks every window's Loaded event, while ApplyOpenWindows re-runs the pass
 * over open windows after a language change and then raises LanguageChanged for per-window
 * callbacks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace AlnoNor.Services;

/// <summary>
/// Applies the selected interface language to XAML-created windows. Known program
/// texts in any language map back to their lookup keys; internal business data remains untouched.
/// </summary>
public static class UiLocalizationService
{
    /// <summary>
    /// The order of this array is the slot order of every ten-element array in Values and of
    /// CurrencyText's parameters: 0 Russian, 1 Uzbek, 2 English, 3 Turkish, and so on up to 9
    /// Kazakh. T and CurrencyText look up the current language's position here, ignoring case. T's
    /// fallbacks hard-code slots 2 and 0. Inserting or reordering a code would therefore shift
    /// every stored translation to the wrong language.
    /// </summary>
    private static readonly string[] LanguageCodes = { "Ru", "Uz", "En", "Tr", "De", "Fr", "Es", "It", "Az", "Kk" };
    /// <summary>
    /// Catalog from key to translations, with keys compared ignoring case, so "Close" and "close"
    /// name one entry. It is written only during static construction and nothing here removes
    /// entries. Arrays are normally ten long, but T guards each read with a Length check, so a
    /// shorter array from the data classes yields a fallback text instead of an
    /// IndexOutOfRangeException.
    /// </summary>
    private static readonly Dictionary<string, string[]> Values = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Inverse of Values: each non-blank text of every language points to the key it came from. The
    /// ignore-case comparer lets an all-caps label such as "CLOSE" find an entry whose text is
    /// "Close". PreserveUppercase then puts the capitals back into the translated result.
    /// </summary>
    private static readonly Dictionary<string, string> ReverseKeys = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Guards RegisterWindowHandler so the class handler is added at most once per process; each
    /// extra registration would run the whole translation pass again on every window load.
    /// </summary>
    private static bool registered;
    /// <summary>
    /// Holds the callbacks passed to RegisterLanguageRefresh. ApplyOpenWindows raises it after all
    /// open windows have been retranslated. Because the event is private, the only way to subscribe
    /// is through RegisterLanguageRefresh, and the only way to unsubscribe is the Closed handler
    /// that method attaches.
    /// </summary>
    private static event Action? LanguageChanged;

    /// <summary>
    /// Type initializer, run once before the first member of the class is used. If any of the data
    /// sources throws here, that use and every later use of the class fail with
    /// TypeInitializationException. So a bad entry in the data classes disables localization as a
    /// whole rather than affecting a single text.
    /// </summary>
    static UiLocalizationService()
    {
        // Seeding comes first so that Add, called from AddCurrentTexts, finds the seeded arrays
        // and keeps their Turkish-to-Kazakh slots while replacing Russian, Uzbek and English.
        UiLocalizationData.Populate(Values);
        // Runs before the two Apply calls below. Anything those calls write to Values for a key
        // defined in AddCurrentTexts is what T and ReverseKeys finally see.
        AddCurrentTexts();
        UiLocalizationExtraData.Apply(Values);
        UiLocalizationReceiptData.Apply(Values);
        // ReverseKeys is built only after all four sources have written to Values, so it reflects
        // the final texts. When two keys share one text, compared ignoring case, the first key
        // enumerated keeps it; later ones are skipped by the ContainsKey test instead of throwing
        // from Add. Example: English "CUSTOMERS" belongs to both CustomersCaps and
        // CustomersCountCaps, so only one of them can be reached from that text.
        foreach (var item in Values)
        {
            foreach (var text in item.Value)
            {
                // Blank slots are left out, so no empty or whitespace string becomes a lookup key.
                // Translate returns such input before consulting the map anyway.
                if (!string.IsNullOrWhiteSpace(text) && !ReverseKeys.ContainsKey(text))
                    ReverseKeys.Add(text, item.Key);
            }
        }
    }

    /// <summary>
    /// The setting is read on every access rather than cached, so a language change stored in
    /// AppSettingsService.Current affects the very next call. A null, empty or whitespace setting
    /// gives "Ru". Any other value is returned exactly as stored, so callers either compare it
    /// ignoring case (T, CurrencyText) or upper-case it first (the Format methods and
    /// CurrentCulture).
    /// </summary>
    public static string CurrentLanguage => string.IsNullOrWhiteSpace(AppSettingsService.Current.Language)
        ? "Ru"
        : AppSettingsService.Current.Language;

    /// <summary>
    /// Maps the language code to a specific culture, used for window formatting in Apply. The code
    /// is upper-cased first, so "de" and "DE" both give de-DE. "RU" and every code without an arm
    /// here, for example "Pl", fall to ru-RU. CultureInfo.GetCultureInfo hands back a cached
    /// read-only instance, so repeated calls do not build new cultures.
    /// </summary>
    public static CultureInfo CurrentCulture => CultureInfo.GetCultureInfo(CurrentLanguage.ToUpperInvariant() switch {
        "UZ" => "uz-Latn-UZ",
        "EN" => "en-US",
        "TR" => "tr-TR",
        "DE" => "de-DE",
        "FR" => "fr-FR",
        "ES" => "es-ES",
        "IT" => "it-IT",
        "AZ" => "az-Latn-AZ",
        "KK" => "kk-KZ",
        _ => "ru-RU"
    });

    /// <summary>Returns program text in the selected language. Business data and
    /// database content are intentionally not translated by this service.</summary>
    public static string T(string key)
    {
        // An unknown key comes back unchanged, so a missing catalog entry shows its key text on
        // screen instead of failing. Example: T("NoSuchKey") returns "NoSuchKey".
        if (!Values.TryGetValue(key, out var texts)) return key;
        // Fall back to English, then Russian, for strings that are not yet
        // present in the active translation table.
        var index = Array.FindIndex(LanguageCodes, code => string.Equals(code, CurrentLanguage, StringComparison.OrdinalIgnoreCase));
        // A stored language that is not in LanguageCodes, say "Pl", reads the Russian slot. This
        // matches the ru-RU default in CurrentCulture and CurrencyText's choice of its first
        // argument.
        if (index < 0) index = 0;
        // Trace for German (index 4) on an entry whose German slot is empty: texts[4] is blank, so
        // English texts[2] is taken; if that is blank too, Russian texts[0] is used. An array
        // shorter than the language's index skips straight to these fallbacks.
        var value = index < texts.Length ? texts[index] : null;
        if (string.IsNullOrWhiteSpace(value) && texts.Length > 2) value = texts[2];
        if (string.IsNullOrWhiteSpace(value) && texts.Length > 0) value = texts[0];
        // The ?? operator only catches null. If every checked slot is empty or whitespace but not
        // null, that blank text is returned, not the key.
        return value ?? key;
    }

    /// <summary>Localizes the receipt banner, including Slavic grammatical agreement.</summary>
    public static string FormatReceiptSummary(int count, string total)
    {
        // Each branch keeps the layout "count noun  •  total", with two spaces around the bullet,
        // and inserts total as the caller formatted it. Russian picks the noun through
        // RussianPlural (1 чек, 3 чека, 5 чеков, 21 чек). German, French, Spanish and Italian use
        // the singular only for exactly 1, so 0 gets the plural. Uzbek, Turkish, Azerbaijani and
        // Kazakh use one fixed form. The ReceiptsCount catalog entry is not used here.
        var language = CurrentLanguage.ToUpperInvariant();
        if (language == "RU") return $"{count} {RussianPlural(count, "чек", "чека", "чеков")}  •  {total}";
        if (language == "UZ") return $"{count} ta chek  •  {total}";
        if (language == "TR") return $"{count} fiş  •  {total}";
        if (language == "DE") return $"{count} {(count == 1 ? "Beleg" : "Belege")}  •  {total}";
        if (language == "FR") return $"{count} {(count == 1 ? "reçu" : "reçus")}  •  {total}";
        if (language == "ES") return $"{count} {(count == 1 ? "recibo" : "recibos")}  •  {total}";
        if (language == "IT") return $"{count} {(count == 1 ? "ricevuta" : "ricevute")}  •  {total}";
        if (language == "AZ") return $"{count} qəbz  •  {total}";
        if (language == "KK") return $"{count} чек  •  {total}";
        // Reached for "EN" and for every code without a branch above. An unsupported language
        // therefore gets English from the Format methods, while T, CurrencyText and CurrentCulture
        // fall back to Russian.
        return $"{count} {(count == 1 ? "receipt" : "receipts")}  •  {total}";
    }

    /// <summary>Localizes the small sales-today counter at the bottom of the window.</summary>
    public static string FormatSalesToday(int count)
    {
        // The language switch is the same as in FormatReceiptSummary, but the word order differs.
        // Uzbek, Turkish, Azerbaijani and Kazakh put the day word first ("Bugün 3 satış"); the
        // others put the count first. Example for Russian with count 22: RussianPlural returns
        // "продажи", giving "22 продажи сегодня". The German-to-Italian branches carry the leading
        // space inside the chosen noun, so their spacing matches the other branches.
        var language = CurrentLanguage.ToUpperInvariant();
        if (language == "RU") return $"{count} {RussianPlural(count, "продажа", "продажи", "продаж")} сегодня";
        if (language == "UZ") return $"Bugun {count} ta savdo";
        if (language == "TR") return $"Bugün {count} satış";
        if (language == "DE") return $"{count}{(count == 1 ? " Verkauf" : " Verkäufe")} heute";
        if (language == "FR") return $"{count}{(count == 1 ? " vente" : " ventes")} aujourd'hui";
        if (language == "ES") return $"{count}{(count == 1 ? " venta" : " ventas")} hoy";
        if (language == "IT") return $"{count}{(count == 1 ? " vendita" : " vendite")} oggi";
        if (language == "AZ") return $"Bu gün {count} satış";
        if (language == "KK") return $"Бүгін {count} сатылым";
        return $"{count} {(count == 1 ? "sale" : "sales")} today";
    }

    /// <summary>Localizes the number of held carts shown beside the query field.</summary>
    public static string FormatSuspendedCartsCount(int count)
    {
        // Count label for held carts. German with 0 gives "0 Warenkörbe", because only exactly 1
        // selects the singular. Russian with 14 gives "14 корзин", because 11 to 19 take the
        // "many" form.
        var language = CurrentLanguage.ToUpperInvariant();
        if (language == "RU") return $"{count} {RussianPlural(count, "корзина", "корзины", "корзин")}";
        if (language == "UZ") return $"{count} ta savat";
        if (language == "TR") return $"{count} sepet";
        if (language == "DE") return $"{count} {(count == 1 ? "Warenkorb" : "Warenkörbe")}";
        if (language == "FR") return $"{count} {(count == 1 ? "panier" : "paniers")}";
        if (language == "ES") return $"{count} {(count == 1 ? "cesta" : "cestas")}";
        if (language == "IT") return $"{count} {(count == 1 ? "carrello" : "carrelli")}";
        if (language == "AZ") return $"{count} səbət";
        if (language == "KK") return $"{count} себет";
        return $"{count} {(count == 1 ? "cart" : "carts")}";
    }

    /// <summary>
    /// Ties a window's refresh action to LanguageChanged for that window's lifetime. The Closed
    /// handler removes the same delegate instance, so the static event stops calling and holding
    /// the action once the window is gone. A null window or action is ignored. Registering one
    /// action twice subscribes it twice and adds two Closed handlers, each removing one copy.
    /// </summary>
    public static void RegisterLanguageRefresh(Window window, Action refresh)
    {
        if (window is null || refresh is null) return;
        LanguageChanged += refresh;
        window.Closed += (_, _) => LanguageChanged -= refresh;
    }

    /// <summary>
    /// Chooses among three noun forms supplied by the caller. Only the Russian branches of the
    /// three Format methods use it.
    /// </summary>
    private static string RussianPlural(int count, string one, string few, string many)
    {
        // Use Russian agreement for positive and negative totals without affecting
        // languages that do not vary nouns by the final digit.
        var number = Math.Abs(count) % 100;
        // Trace: the last two digits are checked first, so 112 becomes 12 and falls in the range
        // 11 to 19, giving "many". Otherwise the last digit decides: 1 gives "one" (21, 101), 2 to
        // 4 give "few" (3, 42), and 0 or 5 to 9 give "many" (0, 25).
        if (number >= 11 && number <= 19) return many;
        number %= 10;
        if (number == 1) return one;
        if (number >= 2 && number <= 4) return few;
        return many;
    }

    /// <summary>Returns a translation for exact UI text already shown by XAML or code.</summary>
    public static string Translate(string source)
    {
        // Null, empty and whitespace input is returned exactly as passed, so a null argument also
        // comes back as null.
        if (string.IsNullOrWhiteSpace(source)) return source;
        // Check buttons keep their mark outside the reusable translation catalog.
        var prefix = string.Empty;
        var text = source;
        // The mark is recognised only as the check character followed by exactly two spaces at the
        // very start, and text[3..] depends on that three-character length. Example: "✓  Show paid
        // debts" is looked up as "Show paid debts", and the mark is put back in front of whatever
        // this method returns.
        if (text.StartsWith("✓  ", StringComparison.Ordinal)) { prefix = "✓  "; text = text[3..]; }
        // First pass: the exact text in any of the ten languages, ignoring case. Because the map
        // holds all languages, text that is already translated can be translated again. "Корзина
        // пуста." resolves to CartIsEmpty and becomes "Der Warenkorb ist leer." once German is
        // selected. This is what makes a language switch on open windows work.
        if (ReverseKeys.TryGetValue(text, out var key)) return prefix + PreserveUppercase(text, T(key));
        // Reports reuse program-owned status labels. Localize the exact label while
        // preserving counts, amounts and cashier data, which remain user data.
        foreach (var item in Values)
        {
            // Second pass, reached only when no exact match exists. Every language text of every
            // key is tried as a template, and the first whose fixed parts surround the input wins.
            // Trace with German: "Version 2.1 is available" fits English "Version {0} is
            // available" of UpdateAvailablePattern, the argument is "2.1", and the result is
            // "Version 2.1 ist verfügbar". PreserveUppercase is not applied on this path.
            foreach (var template in item.Value)
            {
                if (!TryReadTemplate(text, template, out var argument)) continue;
                // Only the literal "{0}" in the target text is replaced, and the argument is
                // copied verbatim without being translated itself. Each label that reaches this
                // loop scans the whole catalog, so the cost grows with catalog size times the
                // number of unmatched labels in a window.
                return prefix + T(item.Key).Replace("{0}", argument);
            }
        }
        // Report list statuses append localized program words to detail strings.
        // A programmer-owned part can therefore be translated without copying data.
        var separator = text.LastIndexOf(" — ", StringComparison.Ordinal);
        // Third pass, for strings that join two parts with " — " (space, em dash, space, which is
        // why the code adds 3). The last occurrence is used, so a left part that itself contains
        // the separator stays intact. The left part is tried before the right, and the unmatched
        // part is kept as is. Example with Russian, if the reverse map resolves "Shift is open" to
        // ShiftOpenValue: "Shift is open — 3" becomes "Смена открыта — 3".
        if (separator >= 0)
        {
            var prefixText = text[..separator];
            if (ReverseKeys.TryGetValue(prefixText, out var prefixKey)) return prefix + T(prefixKey) + text[separator..];
            var suffixText = text[(separator + 3)..];
            if (ReverseKeys.TryGetValue(suffixText, out var suffixKey)) return prefix + text[..(separator + 3)] + T(suffixKey);
        }
        // Text that none of the three passes recognises comes back exactly as given, mark
        // included. User text is left alone only as long as it does not coincide with a catalog
        // text, template or separator part.
        return source;
    }

    /// <summary>Applies localization to every window as soon as it is loaded.</summary>
    public static void RegisterWindowHandler()
    {
        // The flag is set before the handler is registered. The registration itself cannot be
        // undone, because WPF class handlers have no removal API.
        if (registered) return;
        registered = true;
        // RegisterClassHandler attaches to the Window type itself, so every window of any derived
        // class is covered, including windows created after this call, without changes in those
        // windows' code. The handler is registered with handledEventsToo left false.
        EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.LoadedEvent, new RoutedEventHandler((sender, _) => {
            if (sender is not Window window) return;
            // This is the immediate pass while the window loads. Running Apply a second time at
            // idle priority does not change labels that are already translated, because their text
            // resolves back to the same key.
            Apply(window);
            // Data templates may populate a few labels after Loaded; reapply
            // once at ApplicationIdle priority while still preserving source bindings.
            window.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() => Apply(window)));
        }));
    }

    /// <summary>Applies the selected language to windows that were already opened.</summary>
    public static void ApplyOpenWindows()
    {
        // Without a WPF Application object there are no windows to walk, and the LanguageChanged
        // callbacks are not raised either.
        if (Application.Current is null) return;
        foreach (Window window in Application.Current.Windows)
        {
            // Steps for each window: retranslate static text, refresh item lists so their
            // templates and converters render again under the new language, then hand the window
            // to UiConsistencyService for its own pass.
            Apply(window);
            RefreshLocalizedItems(window);
            UiConsistencyService.Apply(window);
        }
        // Raised once, after every open window has been processed. As with any multicast delegate,
        // an exception in one callback stops the subscribers after it from running.
        LanguageChanged?.Invoke();
    }

    public static void Apply(Window window)
    {
        // Null is ignored. The Language property is inherited down the element tree, so every
        // binding with a StringFormat or converter in the window picks up the tag, for example
        // "de-DE" when German is selected.
        if (window is null) return;
        // Formats dates/numbers in the selected language without changing stored data.
        window.Language = XmlLanguage.GetLanguage(CurrentCulture.IetfLanguageTag);
        // Title is a window property rather than a visual child, so the tree walk below would not
        // reach it.
        window.Title = Translate(window.Title);
        ApplyObject(window);
    }

    public static string CurrencyDisplayName(string code)
    {
        // Eight currency codes have built-in names in all ten languages, matched after
        // upper-casing, so "usd" works too. Any other code, including null, goes to
        // CurrencyCatalogService with the original argument and the raw CurrentLanguage value.
        // Null is turned into an empty string only for the switch.
        return (code ?? string.Empty).ToUpperInvariant() switch {
        "UZS" => CurrencyText("Узбекский сум (UZS)", "O'zbek so'mi (UZS)", "Uzbekistani som (UZS)", "Özbekistan somu (UZS)", "Usbekischer Soʻm (UZS)", "Soum ouzbek (UZS)", "Som uzbeko (UZS)", "Som uzbeko (UZS)", "Özbəkistan somu (UZS)", "Өзбек сомы (UZS)"),
        "RUB" => CurrencyText("₽  Российский рубль (RUB)", "Rossiya rubli (RUB)", "₽  Russian ruble (RUB)", "₽  Rus rublesi (RUB)", "₽  Russischer Rubel (RUB)", "₽  Rouble russe (RUB)", "₽  Rublo ruso (RUB)", "₽  Rublo russo (RUB)", "₽  Rusiya rublu (RUB)", "₽  Ресей рублі (RUB)"),
        "USD" => CurrencyText("$  Доллар США (USD)", "AQSH dollari (USD)", "$  US dollar (USD)", "$  ABD doları (USD)", "$  US-Dollar (USD)", "$  Dollar américain (USD)", "$  Dólar estadounidense (USD)", "$  Dollaro statunitense (USD)", "$  ABŞ dolları (USD)", "$  АҚШ доллары (USD)"),
        "GBP" => CurrencyText("£  Фунт стерлингов (GBP)", "£  Britaniya funt sterlingi (GBP)", "£  Pound sterling (GBP)", "£  İngiliz sterlini (GBP)", "£  Britisches Pfund (GBP)", "£  Livre sterling (GBP)", "£  Libra esterlina (GBP)", "£  Sterlina britannica (GBP)", "£  Britaniya funt sterlinqi (GBP)", "£  Британ фунты (GBP)"),
        "EUR" => CurrencyText("€  Евро (EUR)", "Yevro (EUR)", "€  Euro (EUR)", "€  Euro (EUR)", "€  Euro (EUR)", "€  Euro (EUR)", "€  Euro (EUR)", "€  Euro (EUR)", "€  Avro (EUR)", "€  Еуро (EUR)"),
        "TRY" => CurrencyText("₺  Турецкая лира (TRY)", "Turk lirasi (TRY)", "₺  Turkish lira (TRY)", "₺  Türk lirası (TRY)", "₺  Türkische Lira (TRY)", "₺  Livre turque (TRY)", "₺  Lira turca (TRY)", "₺  Lira turca (TRY)", "₺  Türkiyə lirəsi (TRY)", "₺  Түрік лирасы (TRY)"),
        "AZN" => CurrencyText("₼  Азербайджанский манат (AZN)", "Ozarbayjon manati (AZN)", "₼  Azerbaijani manat (AZN)", "₼  Azerbaycan manatı (AZN)", "₼  Aserbaidschan-Manat (AZN)", "₼  Manat azerbaïdjanais (AZN)", "₼  Manat azerbaiyano (AZN)", "₼  Manat azero (AZN)", "₼  Azərbaycan manatı (AZN)", "₼  Әзербайжан манаты (AZN)"),
        "KZT" => CurrencyText("₸  Казахстанский тенге (KZT)", "Qozog'iston tengesi (KZT)", "₸  Kazakhstani tenge (KZT)", "₸  Kazakistan tengesi (KZT)", "₸  Kasachischer Tenge (KZT)", "₸  Tenge kazakh (KZT)", "₸  Tenge kazajo (KZT)", "₸  Tenge kazako (KZT)", "₸  Qazaxıstan tengəsi (KZT)", "₸  Қазақстан теңгесі (KZT)"),
        _ => CurrencyCatalogService.GetDisplayName(code, CurrentLanguage) };
    }

    private static string CurrencyText(string ru, string uz, string en, string tr, string de, string fr, string es, string it, string az, string kk)
    {
        // The parameters follow LanguageCodes order, so the current language's position in that
        // array selects the argument; an unknown language selects the first (Russian) argument.
        // Unlike T, there is no fallback for a blank argument, so whatever is passed for a
        // language is shown as is.
        var values = new[] { ru, uz, en, tr, de, fr, es, it, az, kk };
        var index = Array.FindIndex(LanguageCodes, language => string.Equals(language, CurrentLanguage, StringComparison.OrdinalIgnoreCase));
        return values[index < 0 ? 0 : index];
    }

    private static void ApplyObject(DependencyObject item)
    {
        // Localize fixed labels only. Fields with TextBlock data bindings can
        // receive overwritten text later, so bound controls are intentionally preserved.
        if (item is TextBlock text && !BindingOperations.IsDataBound(text, TextBlock.TextProperty))
            text.Text = Translate(text.Text);
        // Only string Content is translated. For a Button whose content is a panel, the TextBlocks
        // inside are translated when the recursion reaches them.
        if (item is ContentControl content && content.Content is string value && !BindingOperations.IsDataBound(content, ContentControl.ContentProperty))
            content.Content = Translate(value);
        // HeaderedContentControl derives from ContentControl, so a GroupBox, Expander or TabItem
        // can have both its string Content (above) and its string Header translated in one visit.
        if (item is HeaderedContentControl header && header.Header is string caption && !BindingOperations.IsDataBound(header, HeaderedContentControl.HeaderProperty))
            header.Header = Translate(caption);
        // This check applies to every FrameworkElement, including those already handled above. A
        // ToolTip holding a ToolTip object or other element is not a string and is left as is.
        if (item is FrameworkElement element && element.ToolTip is string tip && !BindingOperations.IsDataBound(element, FrameworkElement.ToolTipProperty))
            element.ToolTip = Translate(tip);
        // DataGrid columns are not visual children, so the walk would never meet them; their
        // string headers are translated here directly. There is no binding check for column
        // headers.
        if (item is DataGrid grid)
        {
            foreach (var column in grid.Columns)
                if (column.Header is string columnHeader) column.Header = Translate(columnHeader);
        }
        // Only elements already present in the visual tree are visited. Items that a virtualizing
        // list has not generated yet are not reached by this pass.
        var count = VisualTreeHelper.GetChildrenCount(item);
        for (var i = 0; i < count; i++) ApplyObject(VisualTreeHelper.GetChild(item, i));
    }

    /// <summary>Refreshes already-rendered option lists without changing saved values.</summary>
    private static void RefreshLocalizedItems(DependencyObject item)
    {
        // Walks the same visual tree as ApplyObject, but changes no text itself. Refreshing
        // rebuilds the displayed items, so item templates and converters run again and any text
        // they compute from the current language is rebuilt.
        if (item is ItemsControl itemsControl)
        {
            // ItemCollection inherits Refresh from CollectionView, so no cast is needed for any
            // ItemsControl. Refresh throws InvalidOperationException while an add or edit
            // transaction is open or a refresh is deferred. That control then keeps its old text
            // until its next refresh. The items themselves are not changed.
            try { itemsControl.Items.Refresh(); } catch (InvalidOperationException) { }
        }
        var count = VisualTreeHelper.GetChildrenCount(item);
        // The recursion continues into the children of an ItemsControl too, so a list nested
        // inside another list's item template is refreshed as well.
        for (var i = 0; i < count; i++) RefreshLocalizedItems(VisualTreeHelper.GetChild(item, i));
    }

    private static bool TryReadTemplate(string value, string template, out string? argument)
    {
        // Returns false for a null or empty template and for one without "{0}", so plain catalog
        // texts never act as patterns.
        argument = null;
        if (string.IsNullOrEmpty(template)) return false;
        // Only the first "{0}" counts. The prefix is everything before it, and the suffix is
        // everything after it, including any later placeholder characters.
        var marker = template.IndexOf("{0}", StringComparison.Ordinal);
        if (marker < 0) return false;
        var prefix = template[..marker];
        // The suffix is compared literally. A template such as "Install version {0} now?\n\n{1}"
        // therefore matches only input that still ends with the characters "{1}", so a fully
        // filled-in message of that shape is not recognised here.
        var suffix = template[(marker + 3)..];
        // Both ends are compared ignoring case, so "VERSION 2.1 IS AVAILABLE" also fits the
        // English pattern "Version {0} is available".
        if (!value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ||
            !value.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)) return false;
        // This check is needed because the prefix and suffix can overlap in a short input.
        // Template "ab{0}ba" against "aba" passes both tests above, yet 3 < 2 + 2, and slicing
        // [2..^2] would throw. Equal length is allowed and gives an empty argument.
        if (value.Length < prefix.Length + suffix.Length) return false;
        argument = value[prefix.Length..^suffix.Length];
        return true;
    }

    private static string PreserveUppercase(string source, string translation)
    {
        // The source counts as all caps only if it has at least one letter and every letter passes
        // char.IsUpper. Digits, spaces and symbols are ignored, so "30 DAYS" counts as all caps,
        // while a string with no letters keeps the translation unchanged.
        var hasLetter = false;
        foreach (var letter in source)
        {
            if (!char.IsLetter(letter)) continue;
            hasLetter = true;
            if (!char.IsUpper(letter)) return translation;
        }
        // Turkish casing rules are used only when CurrentLanguage is exactly "Tr"
        // (case-sensitive), which turns "i" into dotted "İ". Every other language is upper-cased
        // with en-US rules, which also handle Cyrillic. A new CultureInfo is created on each call.
        return hasLetter ? translation.ToUpper(new CultureInfo(CurrentLanguage == "Tr" ? "tr-TR" : "en-US")) : translation;
    }

    private static void AddCurrentTexts()
    {
        // Toolbar and section captions.
        Add("ReceiptSearchPlaceholder", "Поиск по чеку или товару", "Chek yoki tovar bo'yicha qidirish", "Search receipt or product");
        // A three-language Add takes its Turkish-to-Kazakh slots from a seeded entry, then from
        // UiLocalizationExtraData.TryGet, and otherwise copies the English text. So with German
        // selected, T shows English for a key that neither source knows.
        Add("ScanOrSearch", "Сканируйте штрихкод или введите название товара", "Shtrixkodni skanerlang yoki tovar nomini kiriting", "Scan a barcode or enter a product name");
        Add("ScanToAdd", "Отсканируйте товар для добавления", "Qo'shish uchun tovarni skanerlang", "Scan a product to add it");
        Add("InventoryCaps", "СКЛАД", "OMBOR", "INVENTORY");
        Add("ReportsCaps", "ОТЧЁТЫ", "HISOBOTLAR", "REPORTS");
        Add("CustomersCaps", "КЛИЕНТЫ", "MIJOZLAR", "CUSTOMERS");
        Add("SettingsCaps", "НАСТРОЙКИ", "SOZLAMALAR", "SETTINGS");
        Add("ShiftCaps", "СМЕНА", "SMENA", "SHIFT");
        // AddAll replaces any seeded entry for this key with these ten texts. Russian and Kazakh
        // share one spelling here, which ReverseKeys stores only once.
        AddAll("Director", "Директор", "Direktor", "Director", "Müdür", "Direktor", "Directeur", "Director", "Direttore", "Direktor", "Директор");
        // Top bar and empty-cart prompt are generated in code rather than in XAML.
        Add("ShiftOpen", "СМЕНА ОТКРЫТА", "SMENA OCHIQ", "SHIFT OPEN");
        Add("OpenShift", "ОТКРЫТЬ СМЕНУ", "SMENANI OCHISH", "OPEN SHIFT");
        // The bullet is part of the text. This key differs from SystemReadyDouble only by one
        // space after the bullet; because Translate's first pass matches whole strings, each
        // spelling in use needs its own entry.
        Add("SystemReady", "● СИСТЕМА ГОТОВА", "● TIZIM TAYYOR", "● SYSTEM READY");
        Add("LocalDatabase", "ЛОКАЛЬНАЯ БАЗА", "MAHALLIY BAZA", "LOCAL DATABASE");
        // Cart, toggle, period and payment controls generated outside XAML.
        Add("TodayCaps", "СЕГОДНЯ", "BUGUN", "TODAY");
        Add("ForWeek", "за неделю", "hafta uchun", "this week");
        // AmountCaps is added again in the reports group with identical texts. That second Add
        // keeps slots 3 to 9 from the array built here, so the final entry is the same.
        Add("AmountCaps", "СУММА", "SUMMA", "AMOUNT");
        Add("RemoveCaps", "УБРАТЬ", "OLIB TASHLA", "REMOVE");
        Add("ClearCaps", "ОЧИСТИТЬ", "TOZALASH", "CLEAR");
        Add("CashCaps", "НАЛИЧНЫЕ", "NAQD", "CASH");
        Add("CardCaps", "КАРТА", "KARTA", "CARD");
        Add("LightCaps", "СВЕТЛАЯ", "YORUG'", "LIGHT");
        Add("DarkCaps", "ТЁМНАЯ", "QORONG'I", "DARK");
        // Settings panels and status badges are also generated in code.
        Add("BrandProgram", "Бренд программы", "Dastur brendi", "Program branding");
        Add("BrandHelp", "Название и логотип этой кассы", "Ushbu kassaning nomi va logotipi", "Name and logo of this POS");
        Add("ProgramName", "Название программы", "Dastur nomi", "Program name");
        Add("ShortTagline", "Короткая подпись", "Qisqa yozuv", "Short tagline");
        Add("ProgramLogo", "Логотип программы", "Dastur logotipi", "Program logo");
        Add("DefaultLogo", "Стандартный логотип или название текстом", "Standart logotip yoki matnli nom", "Default logo or text name");
        Add("ChooseLogo", "Выбрать логотип", "Logotipni tanlash", "Choose logo");
        Add("Remove", "Удалить", "O'chirish", "Remove");
        Add("StoreNameHelpCurrent", "Отображается в кассе и на чеке", "Kassa va chekda ko'rsatiladi", "Shown at checkout and on receipts");
        Add("ProReadiness", "Состояние системы", "Tizim holati", "System status");
        Add("ProHelp", "Версия, резервные копии и состояние системы", "Versiya, zaxira nusxalari va tizim holati", "Version, backups, and system status");
        Add("Version", "Версия", "Versiya", "Version");
        Add("Backup", "Резерв", "Zaxira", "Backup");
        Add("Ready", "Готов", "Tayyor", "Ready");
        Add("Disabled", "Выключен", "O'chirilgan", "Disabled");
        Add("Log", "Журнал", "Jurnal", "Log");
        Add("Active", "Активен", "Faol", "Active");
        Add("Updates", "Обновления", "Yangilanishlar", "Updates");
        Add("UpdatesHelpCurrent", "Безопасная установка новой версии", "Yangi versiyani xavfsiz o'rnatish", "Safely install a new version");
        Add("Check", "Проверить", "Tekshirish", "Check");
        // Customers and debts window.
        Add("CustomersAndDebts", "Клиенты и долги", "Mijozlar va qarzlar", "Customers and debts");
        Add("CustomersHelp", "Карточки клиентов, частичные платежи и история", "Mijoz kartalari, qisman to'lovlar va tarix", "Customer cards, partial payments, and history");
        // Its Uzbek and English texts equal those of CustomersCaps. A label reading "CUSTOMERS"
        // therefore maps to whichever of the two keys ReverseKeys kept, and Russian then shows
        // either "КЛИЕНТЫ" or "КЛИЕНТОВ".
        Add("CustomersCountCaps", "КЛИЕНТОВ", "MIJOZLAR", "CUSTOMERS");
        Add("OpenDebtsCaps", "ОТКРЫТЫХ ДОЛГОВ", "OCHIQ QARZLAR", "OPEN DEBTS");
        Add("TotalAmountCaps", "ОБЩАЯ СУММА", "UMUMIY SUMMA", "TOTAL AMOUNT");
        Add("Customers", "Клиенты", "Mijozlar", "Customers");
        Add("SelectedCustomerDebts", "Долги выбранного клиента", "Tanlangan mijoz qarzlari", "Selected customer's debts");
        Add("ShowPaid", "Показать погашенные", "To'langanlarni ko'rsatish", "Show paid debts");
        Add("NameCaps", "ИМЯ", "ISM", "NAME");
        Add("PhoneCaps", "ТЕЛЕФОН", "TELEFON", "PHONE");
        Add("DebtCaps", "ДОЛГ", "QARZ", "DEBT");
        Add("DateCaps", "ДАТА", "SANA", "DATE");
        Add("DescriptionCaps", "ОПИСАНИЕ", "TAVSIF", "DESCRIPTION");
        Add("PaidCaps", "ОПЛАЧЕНО", "TO'LANGAN", "PAID");
        Add("BalanceCaps", "ОСТАТОК", "QOLDIQ", "BALANCE");
        Add("StatusCaps", "СТАТУС", "HOLAT", "STATUS");
        Add("AddCustomer", "+ Клиент", "+ Mijoz", "+ Customer");
        Add("Edit", "Изменить", "O'zgartirish", "Edit");
        Add("Archive", "Архив", "Arxiv", "Archive");
        Add("AddDebt", "Добавить долг", "Qarz qo'shish", "Add debt");
        Add("NewDebt", "Новый долг", "Yangi qarz", "New debt");
        Add("MakePayment", "Внести оплату", "To'lov kiritish", "Make payment");
        Add("History", "История", "Tarix", "History");
        Add("Close", "Закрыть", "Yopish", "Close");
        Add("DebtAmount", "Сумма долга", "Qarz summasi", "Debt amount");
        Add("DebtFor", "За что долг", "Qarz nimaga", "What the debt is for");
        Add("DebtDate", "Дата долга", "Qarz sanasi", "Debt date");
        Add("AmountExample", "Например: 150 000", "Masalan: 150 000", "For example: 150,000");
        Add("DebtForExample", "Например: телефон или товар", "Masalan: telefon yoki tovar", "For example: a phone or product");
        Add("AddDebtButton", "ДОБАВИТЬ ДОЛГ", "QARZ QO'SHISH", "ADD DEBT");
        Add("EnterDebtDescription", "Введите, за что клиент должен.", "Mijoz nimaga qarzdorligini kiriting.", "Enter what the customer owes for.");
        Add("CheckAmount", "Проверьте сумму.", "Summani tekshiring.", "Check the amount.");
        // Sale screen secondary actions and guidance.
        Add("DefaultTagline", "КАССА • СКЛАД • АНАЛИТИКА", "KASSA • OMBOR • TAHLIL", "CASHIER • INVENTORY • ANALYTICS");
        Add("SystemReadyDouble", "●  СИСТЕМА ГОТОВА", "●  TIZIM TAYYOR", "●  SYSTEM READY");
        Add("QuantityShort", "КОЛ-ВО", "SONI", "QTY");
        Add("DiscountShort", "Скидка", "Chegirma", "Discount");
        Add("CashShort", "Наличные", "Naqd", "Cash");
        // Shortcut help texts contain " — ", the separator of Translate's third pass. When the
        // whole string matches exactly, the first pass returns before any split is tried.
        Add("ScannerShortcutHelp", "F2 — очистить поле и перейти к сканеру", "F2 — maydonni tozalab skanerga o'tish", "F2 — clear the field and focus the scanner");
        Add("CartKeyboardHelp", "+ / − — изменить количество выбранного товара", "+ / − — tanlangan tovar sonini o'zgartirish", "+ / − — change the selected item's quantity");
        Add("RemoveShortcutHelp", "Delete — убрать выбранный товар", "Delete — tanlangan tovarni olib tashlash", "Delete — remove the selected item");
        Add("ClearShortcutHelp", "Ctrl+Delete — очистить всю корзину", "Ctrl+Delete — savatni tozalash", "Ctrl+Delete — clear the entire cart");
        Add("CashShortcutHelp", "Alt+1 — оплата наличными", "Alt+1 — naqd to'lov", "Alt+1 — cash payment");
        Add("CardShortcutHelp", "Alt+2 — оплата картой", "Alt+2 — karta orqali to'lov", "Alt+2 — card payment");
        // Main cashier window (SaleWindow).
        Add("ConfirmationTitle", "Подтверждение", "Tasdiqlash", "Confirmation");
        Add("ClearCartQuestion", "Очистить корзину? Все добавленные товары будут удалены из неё.", "Savat tozalansinmi? Undagi barcha tovarlar olib tashlanadi.", "Clear the cart? All added items will be removed from it.");
        Add("CloseWithCartQuestion", "В корзине есть товары. Закрыть кассу и удалить их из корзины?", "Savatda tovarlar bor. Kassani yopib, ularni savatdan olib tashlaysizmi?", "There are items in the cart. Close the cashier and remove them from the cart?");
        Add("CashierSystemBadge", "КАССОВАЯ СИСТЕМА", "KASSA TIZIMI", "POS SYSTEM");
        Add("CashierWindowTitle", "Касса", "Kassa", "Cashier");
        // Cash-shift window.
        Add("CashShiftsTitle", "Кассовые смены", "Kassa smenalari", "Cash shifts");
        Add("CurrentLocalVersion", "Установлена актуальная локальная версия {0}", "Mahalliy versiyaning so'nggi {0} talqini o'rnatilgan", "The current local version {0} is installed");
        Add("LiveStatusCaps", "АКТУАЛЬНО", "DOLZARB", "CURRENT");
        Add("ShiftControlBadge", "КОНТРОЛЬ СМЕНЫ", "SMENA NAZORATI", "SHIFT CONTROL");
        Add("CloudNotConnected", "Не подключено", "Ulanmagan", "Not connected");
        // Other user-visible status text generated in code.
        Add("WelcomeTo", "Добро пожаловать в", "Xush kelibsiz", "Welcome to");
        // WelcomeTo above has no placeholder and is matched exactly, while this key is a template.
        // In its Uzbek text the placeholder comes first, so the prefix is empty and only the
        // suffix " dasturiga xush kelibsiz" has to match.
        Add("WelcomeMessage", "Добро пожаловать в {0}", "{0} dasturiga xush kelibsiz", "Welcome to {0}");
        Add("EnterText", "<Введите текст>", "<Matn kiriting>", "<Enter text>");
        Add("ShowCalendar", "Показать календарь", "Taqvimni ko'rsatish", "Show calendar");
        Add("ReceiptsReturns", "Чеки / возвраты", "Cheklar / qaytarishlar", "Receipts / returns");
        Add("Cloud", "Облако", "Bulut", "Cloud");
        Add("LocalUpdate", "Локальное обновление с сохранением базы", "Bazani saqlagan holda mahalliy yangilash", "Local update that preserves the database");
        // Update, license and cloud texts with full translations.
        AddAll("OnlineUpdateStatus", "Онлайн-обновление сохраняет базу и настройки", "Onlayn yangilash baza va sozlamalarni saqlaydi", "Online update preserves the database and settings", "Çevrimiçi güncelleme veritabanını ve ayarları korur", "Online-Update erhält Datenbank und Einstellungen", "La mise à jour en ligne conserve la base et les réglages", "La actualización en línea conserva la base y los ajustes", "L'aggiornamento online conserva database e impostazioni", "Onlayn yeniləmə bazanı və parametrləri qoruyur", "Онлайн жаңарту база мен баптауларды сақтайды");
        AddAll("CheckingUpdates", "Проверка...", "Tekshirilmoqda...", "Checking...", "Kontrol ediliyor...", "Prüfen...", "Vérification...", "Comprobando...", "Controllo...", "Yoxlanılır...", "Тексерілуде...");
        AddAll("CheckingUpdatesStatus", "Проверяем новую версию в интернете...", "Internetda yangi versiya tekshirilmoqda...", "Checking online for a new version...", "Yeni sürüm çevrimiçi kontrol ediliyor...", "Neue Version wird online geprüft...", "Recherche d'une nouvelle version en ligne...", "Buscando una nueva versión en línea...", "Ricerca online di una nuova versione...", "İnternetdə yeni versiya yoxlanılır...", "Жаңа нұсқа интернеттен тексерілуде...");
        AddAll("UpdateAvailablePattern", "Доступна версия {0}", "{0} versiyasi mavjud", "Version {0} is available", "{0} sürümü mevcut", "Version {0} ist verfügbar", "La version {0} est disponible", "La versión {0} está disponible", "È disponibile la versione {0}", "{0} versiyası mövcuddur", "{0} нұсқасы қолжетімді");
        AddAll("UpdateAvailableTitle", "Доступно обновление", "Yangilanish mavjud", "Update available", "Güncelleme mevcut", "Update verfügbar", "Mise à jour disponible", "Actualización disponible", "Aggiornamento disponibile", "Yeniləmə mövcuddur", "Жаңарту қолжетімді");
        // Two placeholders: T returns the pattern with "{0}" and "{1}" still in it, so the caller
        // must fill both. Once filled, the text cannot pass TryReadTemplate's literal suffix test.
        AddAll("InstallUpdateQuestionPattern", "Установить версию {0} сейчас?\n\n{1}", "{0} versiyasini hozir o'rnatasizmi?\n\n{1}", "Install version {0} now?\n\n{1}", "{0} sürümü şimdi yüklensin mi?\n\n{1}", "Version {0} jetzt installieren?\n\n{1}", "Installer la version {0} maintenant ?\n\n{1}", "¿Instalar ahora la versión {0}?\n\n{1}", "Installare ora la versione {0}?\n\n{1}", "{0} versiyası indi quraşdırılsın?\n\n{1}", "{0} нұсқасын қазір орнату керек пе?\n\n{1}");
        AddAll("UpdateDataSafetyNote", "База, настройки, логотип и параметры принтера будут сохранены.", "Baza, sozlamalar, logotip va printer parametrlari saqlanadi.", "The database, settings, logo and printer configuration will be preserved.", "Veritabanı, ayarlar, logo ve yazıcı yapılandırması korunur.", "Datenbank, Einstellungen, Logo und Druckerkonfiguration bleiben erhalten.", "La base, les réglages, le logo et la configuration d'imprimante seront conservés.", "La base, los ajustes, el logotipo y la configuración de impresora se conservarán.", "Database, impostazioni, logo e configurazione della stampante saranno conservati.", "Baza, parametrlər, loqo və printer sazlamaları qorunacaq.", "База, баптаулар, логотип және принтер параметрлері сақталады.");
        AddAll("UpdateDefaultNotes", "Улучшения стабильности и интерфейса.", "Barqarorlik va interfeys yaxshilanishlari.", "Stability and interface improvements.", "Kararlılık ve arayüz iyileştirmeleri.", "Verbesserungen bei Stabilität und Oberfläche.", "Améliorations de la stabilité et de l'interface.", "Mejoras de estabilidad e interfaz.", "Miglioramenti di stabilità e interfaccia.", "Sabitlik və interfeys təkmilləşdirmələri.", "Тұрақтылық пен интерфейс жақсартулары.");
        AddAll("DownloadingUpdate", "Загружаем защищённый пакет обновления...", "Himoyalangan yangilanish paketi yuklanmoqda...", "Downloading the protected update package...", "Güvenli güncelleme paketi indiriliyor...", "Geschütztes Update-Paket wird geladen...", "Téléchargement du paquet de mise à jour sécurisé...", "Descargando el paquete de actualización protegido...", "Download del pacchetto di aggiornamento protetto...", "Qorunan yeniləmə paketi endirilir...", "Қорғалған жаңарту пакеті жүктелуде...");
        AddAll("CreatingUpdateBackup", "Создаём резерв базы и настроек...", "Baza va sozlamalar zaxirasi yaratilmoqda...", "Backing up the database and settings...", "Veritabanı ve ayarlar yedekleniyor...", "Datenbank und Einstellungen werden gesichert...", "Sauvegarde de la base et des réglages...", "Creando copia de la base y los ajustes...", "Backup di database e impostazioni...", "Baza və parametrlərin ehtiyat nüsxəsi yaradılır...", "База мен баптаулардың сақтық көшірмесі жасалуда...");
        AddAll("PreparingUpdateRestart", "Обновление готово. Перезапускаем программу...", "Yangilanish tayyor. Dastur qayta ishga tushirilmoqda...", "Update ready. Restarting the program...", "Güncelleme hazır. Program yeniden başlatılıyor...", "Update bereit. Programm wird neu gestartet...", "Mise à jour prête. Redémarrage du programme...", "Actualización lista. Reiniciando el programa...", "Aggiornamento pronto. Riavvio del programma...", "Yeniləmə hazırdır. Proqram yenidən başladılır...", "Жаңарту дайын. Бағдарлама қайта іске қосылуда...");
        AddAll("UpdateCheckFailed", "Не удалось проверить обновление", "Yangilanishni tekshirib bo'lmadi", "Could not check for updates", "Güncelleme kontrol edilemedi", "Update konnte nicht geprüft werden", "Impossible de vérifier la mise à jour", "No se pudo comprobar la actualización", "Impossibile controllare l'aggiornamento", "Yeniləməni yoxlamaq mümkün olmadı", "Жаңартуды тексеру мүмкін болмады");
        AddAll("UpdateCheckFailedInternet", "Проверьте подключение к интернету и попробуйте ещё раз.", "Internet ulanishini tekshirib, qayta urinib ko'ring.", "Check the internet connection and try again.", "İnternet bağlantısını kontrol edip tekrar deneyin.", "Internetverbindung prüfen und erneut versuchen.", "Vérifiez la connexion Internet et réessayez.", "Compruebe la conexión a Internet e inténtelo de nuevo.", "Controllare la connessione Internet e riprovare.", "İnternet bağlantısını yoxlayıb yenidən cəhd edin.", "Интернет байланысын тексеріп, қайталап көріңіз.");
        AddAll("UpdateIntegrityFailed", "Пакет обновления повреждён или не прошёл проверку безопасности.", "Yangilanish paketi buzilgan yoki xavfsizlik tekshiruvidan o'tmagan.", "The update package is damaged or failed the security check.", "Güncelleme paketi bozuk veya güvenlik kontrolünden geçemedi.", "Das Update-Paket ist beschädigt oder hat die Sicherheitsprüfung nicht bestanden.", "Le paquet est endommagé ou n'a pas passé le contrôle de sécurité.", "El paquete está dañado o no superó la comprobación de seguridad.", "Il pacchetto è danneggiato o non ha superato il controllo di sicurezza.", "Yeniləmə paketi zədələnib və ya təhlükəsizlik yoxlamasından keçməyib.", "Жаңарту пакеті зақымдалған немесе қауіпсіздік тексерісінен өтпеді.");
        AddAll("UpdaterMissing", "Не найден безопасный установщик обновлений.", "Xavfsiz yangilanish o'rnatuvchisi topilmadi.", "The secure update installer was not found.", "Güvenli güncelleme yükleyicisi bulunamadı.", "Der sichere Update-Installer wurde nicht gefunden.", "Le programme d'installation sécurisé est introuvable.", "No se encontró el instalador seguro.", "Il programma di installazione sicuro non è stato trovato.", "Təhlükəsiz yeniləmə quraşdırıcısı tapılmadı.", "Қауіпсіз жаңарту орнатқышы табылмады.");
        // The text holds both "{0}" and the " — " separator. When a shown banner fits the template
        // pass, that pass returns before the separator split is tried.
        AddAll("UpdateBannerPattern", "Вышло новое обновление — версия {0}", "Yangi yangilanish chiqdi — {0} versiyasi", "A new update is available — version {0}", "Yeni bir güncelleme çıktı — sürüm {0}", "Ein neues Update ist verfügbar — Version {0}", "Une nouvelle mise à jour est disponible — version {0}", "Hay una nueva actualización — versión {0}", "È disponibile un nuovo aggiornamento — versione {0}", "Yeni yeniləmə mövcuddur — versiya {0}", "Жаңа жаңарту шықты — {0} нұсқасы");
        AddAll("UpdateNow", "Обновить", "Yangilash", "Update now", "Şimdi güncelle", "Jetzt aktualisieren", "Mettre à jour", "Actualizar ahora", "Aggiorna ora", "İndi yenilə", "Қазір жаңарту");
        AddAll("UpdateDismiss", "Напомнить при следующем запуске", "Keyingi ishga tushirishda eslatish", "Remind me next time", "Bir sonraki açılışta hatırlat", "Beim nächsten Start erinnern", "Me le rappeler au prochain démarrage", "Recordar en el próximo inicio", "Ricordamelo al prossimo avvio", "Növbəti açılışda xatırlat", "Келесі іске қосқанда еске салу");
        AddAll("UpdateFinishCartFirst", "Перед обновлением завершите продажу или отложите текущую корзину.", "Yangilashdan oldin savdoni yakunlang yoki joriy savatni saqlab qo'ying.", "Complete the sale or suspend the current cart before updating.", "Güncellemeden önce satışı tamamlayın veya mevcut sepeti bekletin.", "Schließen Sie den Verkauf ab oder parken Sie den aktuellen Warenkorb vor dem Update.", "Terminez la vente ou mettez le panier actuel en attente avant la mise à jour.", "Complete la venta o suspenda la cesta actual antes de actualizar.", "Completa la vendita o sospendi il carrello corrente prima dell'aggiornamento.", "Yeniləmədən əvvəl satışı tamamlayın və ya cari səbəti gözləməyə alın.", "Жаңарту алдында сатуды аяқтаңыз немесе ағымдағы себетті кейінге қалдырыңыз.");
        AddAll("ProductSavedLocallyCloudPending", "Товар сохранён на этом компьютере. Облако синхронизируется автоматически после восстановления связи.", "Tovar ushbu kompyuterda saqlandi. Aloqa tiklangach, bulut avtomatik sinxronlanadi.", "The product was saved on this computer. Cloud sync will retry automatically when the connection returns.", "Ürün bu bilgisayara kaydedildi. Bağlantı geri geldiğinde bulut eşitlemesi otomatik olarak yeniden denenecek.", "Das Produkt wurde auf diesem Computer gespeichert. Die Cloud-Synchronisierung wird nach Wiederherstellung der Verbindung automatisch wiederholt.", "Le produit a été enregistré sur cet ordinateur. La synchronisation cloud reprendra automatiquement au retour de la connexion.", "El producto se guardó en este equipo. La sincronización con la nube se reintentará automáticamente cuando vuelva la conexión.", "Il prodotto è stato salvato su questo computer. La sincronizzazione cloud riproverà automaticamente al ritorno della connessione.", "Məhsul bu kompüterdə saxlanıldı. Bağlantı bərpa olunanda bulud sinxronizasiyası avtomatik təkrarlanacaq.", "Тауар осы компьютерде сақталды. Байланыс қалпына келгенде бұлтпен синхрондау автоматты түрде қайталанады.");
        Add("AdminProtection", "Защита склада, отчётов и настроек", "Ombor, hisobotlar va sozlamalarni himoyalash", "Protect inventory, reports, and settings");
        Add("NotSet", "Не установлен", "O'rnatilmagan", "Not set");
        Add("NewPin", "Новый PIN", "Yangi PIN", "New PIN");
        Add("RepeatPin", "Повторите PIN", "PIN-ni takrorlang", "Repeat PIN");
        Add("SavePin", "Сохранить PIN", "PIN-ni saqlash", "Save PIN");
        Add("DisablePin", "Отключить PIN", "PIN-ni o'chirish", "Disable PIN");
        Add("LocalLicenseHelp", "Локальная автономная версия для этого компьютера", "Ushbu kompyuter uchun mahalliy mustaqil versiya", "Local standalone version for this computer");
        Add("ActiveCaps", "АКТИВНА", "FAOL", "ACTIVE");
        Add("OwnerCloudPanel", "Облачная панель владельца", "Egasi uchun bulut paneli", "Owner cloud dashboard");
        Add("CloudSalesHelp", "Отправка продаж и остатков в удалённую панель", "Savdo va qoldiqlarni masofaviy panelga yuborish", "Send sales and stock to the remote dashboard");
        Add("SyncAddress", "Адрес синхронизации", "Sinxronlash manzili", "Sync address");
        Add("StoreCode", "Код магазина", "Do'kon kodi", "Store code");
        Add("CashierSecret", "Секрет кассира", "Kassir siri", "Cashier secret");
        Add("Synchronize", "Синхронизировать", "Sinxronlash", "Synchronize");
        Add("CloudDisabled", "Облачная синхронизация выключена", "Bulutli sinxronlash o'chirilgan", "Cloud sync is disabled");
        AddAll("LicenseActive", "ЛИЦЕНЗИЯ АКТИВНА", "LITSENZIYA FAOL", "LICENSE ACTIVE", "LİSANS AKTİF", "LIZENZ AKTIV", "LICENCE ACTIVE", "LICENCIA ACTIVA", "LICENZA ATTIVA", "LİSENZİYA AKTİVDİR", "ЛИЦЕНЗИЯ БЕЛСЕНДІ");
        AddAll("LicenseTrial", "ПРОБНЫХ ДНЕЙ:", "SINOV KUNLARI:", "TRIAL DAYS:", "DENEME GÜNLERİ:", "TESTTAGE:", "JOURS D’ESSAI :", "DÍAS DE PRUEBA:", "GIORNI DI PROVA:", "SINAQ GÜNLƏRİ:", "СЫНАҚ КҮНДЕРІ:");
        AddAll("LicenseExpired", "СРОК ЛИЦЕНЗИИ ИСТЁК", "LITSENZIYA MUDDATI TUGAGAN", "LICENSE EXPIRED", "LİSANS SÜRESİ DOLDU", "LIZENZ ABGELAUFEN", "LICENCE EXPIRÉE", "LICENCIA CADUCADA", "LICENZA SCADUTA", "LİSENZİYANIN MÜDDƏTİ BİTİB", "ЛИЦЕНЗИЯ МЕРЗІМІ ӨТТІ");
        AddAll("LicenseErrorInvalid", "Ключ активации неверный.", "Faollashtirish kaliti noto'g'ri.", "The activation key is invalid.", "Etkinleştirme anahtarı geçersiz.", "Der Aktivierungsschlüssel ist ungültig.", "La clé d’activation n’est pas valide.", "La clave de activación no es válida.", "La chiave di attivazione non è valida.", "Aktivasiya açarı yanlışdır.", "Белсендіру кілті жарамсыз.");
        AddAll("LicenseErrorOtherComputer", "Этот ключ создан для другого компьютера.", "Bu kalit boshqa kompyuter uchun yaratilgan.", "This key was created for another computer.", "Bu anahtar başka bir bilgisayar için oluşturuldu.", "Dieser Schlüssel wurde für einen anderen Computer erstellt.", "Cette clé a été créée pour un autre ordinateur.", "Esta clave fue creada para otro equipo.", "Questa chiave è stata creata per un altro computer.", "Bu açar başqa kompüter üçün yaradılıb.", "Бұл кілт басқа компьютерге жасалған.");
        AddAll("LicenseErrorExpired", "Срок этой лицензии истёк.", "Bu litsenziyaning muddati tugagan.", "This license has expired.", "Bu lisansın süresi doldu.", "Diese Lizenz ist abgelaufen.", "Cette licence a expiré.", "Esta licencia ha caducado.", "Questa licenza è scaduta.", "Bu lisenziyanın müddəti bitib.", "Бұл лицензияның мерзімі өтті.");
        AddAll("LicenseActivated", "Лицензия активирована.", "Litsenziya faollashtirildi.", "License activated.", "Lisans etkinleştirildi.", "Lizenz aktiviert.", "Licence activée.", "Licencia activada.", "Licenza attivata.", "Lisenziya aktivləşdirildi.", "Лицензия белсендірілді.");
        AddAll("LicenseSaleBlocked", "Продажа недоступна: активируйте лицензию в настройках.", "Savdo mavjud emas: sozlamalarda litsenziyani faollashtiring.", "Sales are unavailable: activate the license in Settings.", "Satış kullanılamıyor: Ayarlar'da lisansı etkinleştirin.", "Verkauf nicht verfügbar: Aktivieren Sie die Lizenz in den Einstellungen.", "Vente indisponible : activez la licence dans les paramètres.", "Venta no disponible: active la licencia en Ajustes.", "Vendita non disponibile: attiva la licenza nelle Impostazioni.", "Satış mümkün deyil: ayarlarda lisenziyanı aktivləşdirin.", "Сату қолжетімсіз: баптауларда лицензияны белсендіріңіз.");
        AddAll("CloudNotConfigured", "Заполните настройки облака.", "Bulut sozlamalarini to'ldiring.", "Complete the cloud settings.", "Bulut ayarlarını tamamlayın.", "Vervollständigen Sie die Cloud-Einstellungen.", "Renseignez les paramètres du cloud.", "Complete los ajustes de la nube.", "Completa le impostazioni cloud.", "Bulud ayarlarını doldurun.", "Бұлт баптауларын толтырыңыз.");
        AddAll("CloudReady", "Облачная синхронизация готова.", "Bulutli sinxronlash tayyor.", "Cloud sync is ready.", "Bulut eşitleme hazır.", "Cloud-Synchronisierung ist bereit.", "La synchronisation cloud est prête.", "La sincronización en la nube está lista.", "La sincronizzazione cloud è pronta.", "Bulud sinxronizasiyası hazırdır.", "Бұлтты синхрондау дайын.");
        AddAll("CloudSyncing", "Данные отправляются...", "Ma'lumotlar yuborilmoqda...", "Uploading data...", "Veriler gönderiliyor...", "Daten werden übertragen...", "Envoi des données...", "Enviando datos...", "Invio dei dati...", "Məlumatlar göndərilir...", "Деректер жіберілуде...");
        AddAll("CloudSynced", "Последняя успешная отправка:", "Oxirgi muvaffaqiyatli yuborish:", "Last successful upload:", "Son başarılı gönderim:", "Letzte erfolgreiche Übertragung:", "Dernier envoi réussi :", "Último envío correcto:", "Ultimo invio riuscito:", "Son uğurlu göndəriş:", "Соңғы сәтті жіберу:");
        AddAll("CloudOffline", "Нет связи с интернетом или сервером. Повторим позже.", "Internet yoki server bilan aloqa yo'q. Keyinroq qayta uriniladi.", "Internet or server unavailable. We will retry later.", "İnternet veya sunucu kullanılamıyor. Daha sonra tekrar denenecek.", "Internet oder Server nicht verfügbar. Später wird erneut versucht.", "Internet ou serveur indisponible. Une nouvelle tentative aura lieu plus tard.", "Internet o servidor no disponible. Se intentará de nuevo más tarde.", "Internet o server non disponibile. Verrà effettuato un nuovo tentativo più tardi.", "İnternet və ya server əlçatan deyil. Sonra yenidən cəhd ediləcək.", "Интернет немесе сервер қолжетімсіз. Кейін қайта әрекет жасалады.");
        AddAll("SalesQueued", "продаж сохранено для отправки", "savdo yuborish uchun saqlandi", "sales saved for upload", "satış gönderilmek üzere kaydedildi", "Verkäufe zum Hochladen gespeichert", "ventes enregistrées pour envoi", "ventas guardadas para enviar", "vendite salvate per l'invio", "satış göndərilmək üçün saxlanılıb", "сатылым жіберу үшін сақталды");
        // Remaining settings subtitles.
        Add("LowStockHelpCurrent", "Уровень предупреждения для товаров", "Tovarlar uchun ogohlantirish darajasi", "Product warning level");
        Add("DiscountHelpCurrent", "Ограничение скидки для кассира", "Kassir uchun chegirma cheklovi", "Cashier discount limit");
        Add("BackupHelpCurrent", "Ежедневная защитная копия базы магазина", "Do'kon bazasining kundalik himoya nusxasi", "Daily safety copy of the store database");
        Add("ReceiptHelpCurrent", "Показать готовый чек после оплаты", "To'lovdan keyin tayyor chekni ko'rsatish", "Show the completed receipt after payment");
        Add("ScannerHelpCurrent", "Возвращаться к полю штрихкода после действий", "Amallardan keyin shtrixkod maydoniga qaytish", "Return to the barcode field after actions");
        // Receipts and return module (assembled programmatically)
        Add("ReceiptsReturnsTitle", "Чеки и возвраты", "Cheklar va qaytarishlar", "Receipts and returns");
        Add("ReceiptsHelp", "Новые продажи хранятся как полноценные чеки", "Yangi savdolar to'liq chek sifatida saqlanadi", "New sales are stored as complete receipts");
        Add("FromShort", "С", "Dan", "From");
        Add("ToShort", "По", "Gacha", "To");
        Add("HistoricReceiptsHelp", "Продажи из старой базы доступны в разделе «Отчёты». Возврат можно оформить только для чеков, созданных после обновления системы.", "Eski bazadagi savdolar «Hisobotlar» bo'limida mavjud. Qaytarish faqat tizim yangilangandan keyin yaratilgan cheklar uchun rasmiylashtiriladi.", "Sales from the old database are available in Reports. Returns can be issued only for receipts created after the system update.");
        // Inventory screen
        Add("ProductsCapsCount", "ТОВАРОВ", "TOVARLAR", "PRODUCTS");
        Add("InventoryTitleCaps", "СКЛАД", "OMBOR", "INVENTORY");
        Add("InventoryHelp", "Товары, остатки и штрихкоды", "Tovarlar, qoldiqlar va shtrixkodlar", "Products, stock and barcodes");
        Add("RefreshCaps", "ОБНОВИТЬ", "YANGILASH", "REFRESH");
        Add("AddCaps", "ДОБАВИТЬ", "QO'SHISH", "ADD");
        Add("BackupCaps", "РЕЗЕРВ", "ZAXIRA", "BACKUP");
        Add("RestoreCaps", "ВОССТАНОВИТЬ", "TIKLASH", "RESTORE");
        Add("DataProtectionTitle", "Резервная копия и восстановление", "Zaxira nusxa va tiklash", "Backup and restore");
        Add("DataProtectionHelp", "Сохраните всю базу магазина в ZIP или восстановите её из ранее созданной копии", "Do'kon bazasini ZIP faylga saqlang yoki oldingi nusxadan tiklang", "Save the entire store database to ZIP or restore it from an earlier backup");
        Add("BackupStatusReady", "База защищена: можно создать или восстановить копию", "Baza himoyalangan: nusxa yaratish yoki tiklash mumkin", "Database protection is ready: create or restore a backup");
        Add("RestoreCompletedRestart", "База восстановлена. Закройте и снова откройте программу.", "Baza tiklandi. Dasturni yoping va qayta oching.", "Database restored. Close and reopen the app.");
        Add("ProductPositionsCaps", "ТОВАРНЫХ ПОЗИЦИЙ", "TOVAR POZITSIYALARI", "PRODUCT POSITIONS");
        Add("StockUnitsCaps", "ЕДИНИЦ НА СКЛАДЕ", "OMBORDAGI DONALAR", "UNITS IN STOCK");
        Add("LowStockCaps", "НИЗКИЙ ОСТАТОК", "KAM QOLDIQ", "LOW STOCK");
        Add("LowStockLabel", "Низкий остаток", "Kam qoldiq", "Low stock");
        Add("InventoryValueCaps", "СТОИМОСТЬ ОСТАТКОВ", "QOLDIQ QIYMATI", "INVENTORY VALUE");
        Add("ProductsNotFound", "Товары не найдены", "Tovarlar topilmadi", "Products not found");
        Add("ProductSearchHelp", "Измените поиск или добавьте новый товар", "Qidiruvni o'zgartiring yoki yangi tovar qo'shing", "Change the search or add a new product");
        Add("ProductSearchTooltip", "Поиск по названию или штрихкоду", "Nomi yoki shtrixkod bo'yicha qidirish", "Search by name or barcode");
        Add("ProductCaps", "ТОВАР", "TOVAR", "PRODUCT");
        Add("BarcodeCaps", "ШТРИХКОД", "SHTRIXKOD", "BARCODE");
        Add("PriceCaps", "ЦЕНА", "NARX", "PRICE");
        Add("ProductSearchPlaceholder", "Введите название или штрихкод", "Nom yoki shtrixkodni kiriting", "Enter a name or barcode");
        Add("AllCaps", "ВСЕ", "BARCHASI", "ALL");
        Add("LowCaps", "МАЛО", "KAM", "LOW");
        Add("OutOfStockCaps", "НЕТ В НАЛИЧИИ", "MAVJUD EMAS", "OUT OF STOCK");
        Add("NoOutOfStockProducts", "Нет отсутствующих товаров", "Mavjud bo'lmagan tovarlar yo'q", "No out-of-stock products");
        Add("NoLowStockProducts", "Нет товаров с малым остатком", "Kam qoldiqli tovarlar yo'q", "No low-stock products");
        Add("ChangeSearchText", "Измените текст поиска", "Qidiruv matnini o'zgartiring", "Change the search text");
        Add("ChooseFilterOrAddProduct", "Выберите другой фильтр или добавьте товар", "Boshqa filtrni tanlang yoki tovar qo'shing", "Choose another filter or add a product");
        // Reports screen
        Add("ReportsTitleCaps", "ОТЧЁТЫ", "HISOBOTLAR", "REPORTS");
        Add("ReportsHelp", "Выручка, способы оплаты и история продаж", "Tushum, to'lov usullari va savdo tarixi", "Revenue, payment methods and sales history");
        Add("SalesReportTitleCaps", "ОТЧЁТ О ПРОДАЖАХ", "SAVDO HISOBOTI", "SALES REPORT");
        Add("SalesReportHelp", "Выручка и история продаж за выбранный период", "Tanlangan davr uchun tushum va savdo tarixi", "Revenue and sales history for the selected period");
        Add("SalesEmptyHelp", "Выберите другой период или измените текст поиска", "Boshqa davrni tanlang yoki qidiruv matnini o'zgartiring", "Choose another period or change the search text");
        Add("ReceiptsReturnsCaps", "ЧЕКИ И ВОЗВРАТЫ", "CHEKLAR VA QAYTARISHLAR", "RECEIPTS AND RETURNS");
        Add("ReceiptsWindowHelp", "Найдите чек, проверьте его состав и при необходимости оформите возврат", "Chekni toping, tarkibini tekshiring va kerak bo'lsa qaytarishni rasmiylashtiring", "Find a receipt, review its items, and issue a return if needed");
        Add("ShowResultsCaps", "ПОКАЗАТЬ", "KO'RSATISH", "SHOW");
        Add("ReturnWorkflowTitleCaps", "КАК ОФОРМИТЬ ВОЗВРАТ", "QAYTARISHNI QANDAY RASMIYLASHTIRISH", "HOW TO ISSUE A RETURN");
        Add("ReturnWorkflowSteps", "1. Выберите чек в таблице   2. Нажмите «Показать состав»   3. Нажмите «Оформить возврат»", "1. Jadvaldan chekni tanlang   2. «Tarkibini ko'rsatish»ni bosing   3. «Qaytarishni rasmiylashtirish»ni bosing", "1. Select a receipt in the table   2. Click “Show items”   3. Click “Issue return”");
        Add("ReceiptsLegacySimpleHelp", "Возврат доступен для новых чеков. Старые продажи без состава чека остаются в отчёте о продажах.", "Qaytarish yangi cheklar uchun mavjud. Tarkibsiz eski savdolar savdo hisobotida qoladi.", "Returns are available for new receipts. Older sales without receipt items remain in the sales report.");
        Add("ShowReceiptContentsCaps", "ПОКАЗАТЬ СОСТАВ", "TARKIBINI KO'RSATISH", "SHOW ITEMS");
        Add("SaveCsvCaps", "СОХРАНИТЬ CSV", "CSV SAQLASH", "SAVE CSV");
        Add("IssueReturnCaps", "ОФОРМИТЬ ВОЗВРАТ", "QAYTARISHNI RASMIYLASHTIRISH", "ISSUE RETURN");
        Add("RevenueTotalCaps", "ОБЩАЯ ВЫРУЧКА", "UMUMIY TUSHUM", "TOTAL REVENUE");
        Add("SalesCountCaps", "КОЛИЧЕСТВО ПРОДАЖ", "SAVDOLAR SONI", "SALES COUNT");
        Add("ReportDateTooltip", "Дата отчёта", "Hisobot sanasi", "Report date");
        Add("SalesSearchTooltip", "Поиск товара в продажах", "Savdolarda tovar qidirish", "Search products in sales");
        Add("SalesSearchPlaceholder", "Поиск товара", "Tovar qidirish", "Search products");
        Add("AmountCaps", "СУММА", "SUMMA", "AMOUNT");
        Add("PaymentCaps", "ОПЛАТА", "TO'LOV", "PAYMENT");
        Add("DateTimeHeaderCaps", "ДАТА И ВРЕМЯ", "SANA VA VAQT", "DATE AND TIME");
        Add("NoSalesSelectedDay", "Продаж за выбранный день нет", "Tanlangan kunda savdo yo'q", "No sales for the selected day");
        Add("SalesSearchEmpty", "По вашему поиску продаж не найдено", "Qidiruvingiz bo'yicha savdo topilmadi", "No sales match your search");
        Add("Last7Days", "7 ДНЕЙ", "7 KUN", "7 DAYS");
        Add("Last30Days", "30 ДНЕЙ", "30 KUN", "30 DAYS");
        Add("ExportCsvCaps", "ЭКСПОРТ CSV", "CSV EKSPORT", "EXPORT CSV");
        Add("SalesOperationsCaps", "ОПЕРАЦИИ", "OPERATSIYALAR", "OPERATIONS");
        Add("AverageAmountCaps", "СРЕДНЯЯ СУММА", "O'RTACHA SUMMA", "AVERAGE AMOUNT");
        Add("NoSalesSelectedPeriod", "Продаж за выбранный период нет", "Tanlangan davrda savdo yo'q", "No sales for the selected period");
        Add("ReceiptContents", "Состав чека", "Chek tarkibi", "Receipt contents");
        Add("ReturnReceipt", "Вернуть чек", "Chekni qaytarish", "Return receipt");
        Add("CompletedSale", "Продан", "Sotilgan", "Sold");
        Add("ReturnedSale", "Возвращён", "Qaytarilgan", "Returned");
        Add("Status", "Статус", "Holat", "Status");
        Add("DepositMovement", "Внесение", "Kiritish", "Deposit");
        Add("WithdrawMovement", "Изъятие", "Olish", "Withdrawal");
        Add("ShiftOpenValue", "Смена открыта", "Smena ochiq", "Shift is open");
        Add("ReceiptAlreadyReturned", "Этот чек уже возвращён.", "Bu chek allaqachon qaytarilgan.", "This receipt has already been returned.");
        Add("ReturnQuestionPattern", "Вернуть чек {0} на сумму {1}?", "{0} chekini {1} summaga qaytarilsinmi?", "Return receipt {0} for {1}?");
        Add("ReturnStockHelp", "Все товары будут возвращены на склад, а возврат появится в отчёте сегодняшнего дня.", "Barcha tovarlar omborga qaytariladi va qaytarish bugungi hisobotda ko'rinadi.", "All items will be returned to inventory and the return will appear in today's report.");
        Add("ReturnConfirmation", "Подтверждение возврата", "Qaytarishni tasdiqlash", "Confirm return");
        Add("ReturnCompleted", "Возврат выполнен. Остатки восстановлены.", "Qaytarish bajarildi. Qoldiqlar tiklandi.", "Return completed. Inventory has been restored.");
        // Fixed plural for every count. FormatReceiptSummary builds the same count-and-total line
        // with grammatical agreement instead of reading this entry.
        Add("ReceiptsCount", "{0} чеков  •  {1}", "{0} ta chek  •  {1}", "{0} receipts  •  {1}");
        Add("CashShiftCaps", "КАССОВАЯ СМЕНА", "KASSA SMENASI", "CASH SHIFT");
        Add("CashControlTagline", "ALNONOR • наличные под полным контролем", "ALNONOR • naqd pul to'liq nazoratda", "ALNONOR • cash fully under control");
        Add("ShiftClosedStatus", "○  СМЕНА ЗАКРЫТА", "○  SMENA YOPIQ", "○  SHIFT CLOSED");
        Add("OpenNewShift", "ОТКРОЙТЕ НОВУЮ СМЕНУ", "YANGI SMENANI OCHING", "OPEN A NEW SHIFT");
        Add("OpenShiftHelp", "Укажите наличные в кассе на начало работы. Система посчитает всё остальное автоматически.", "Ish boshidagi kassadagi naqd pulni kiriting. Tizim qolganini avtomatik hisoblaydi.", "Enter the cash in the drawer at the start. The system will calculate everything else automatically.");
        Add("EnterNewShift", "ВСТУПИТЕ В НОВУЮ СМЕНУ", "YANGI SMENAGA KIRING", "JOIN A NEW SHIFT");
        Add("EnterOpenShift", "ВСТУПИТЕ В ОТКРЫТУЮ СМЕНУ", "OCHIQ SMENAGA KIRING", "JOIN THE OPEN SHIFT");
        Add("EnterShiftHelp", "Укажите имя и фамилию продавца. Время начала смены запишется автоматически.", "Sotuvchining ismi va familiyasini kiriting. Smena boshlanish vaqti avtomatik yoziladi.", "Enter the seller's first and last name. The shift start time is recorded automatically.");
        Add("ExistingShiftNeedsSeller", "Смена уже открыта. Укажите имя и фамилию продавца, который сейчас работает.", "Smena allaqachon ochiq. Hozir ishlayotgan sotuvchining ismi va familiyasini kiriting.", "The shift is already open. Enter the first and last name of the seller working now.");
        Add("EnterShiftCaps", "ВСТУПИТЬ В СМЕНУ", "SMENAGA KIRISH", "JOIN SHIFT");
        Add("SellerFirstNameCaps", "ИМЯ ПРОДАВЦА", "SOTUVCHI ISMI", "SELLER FIRST NAME");
        Add("SellerLastNameCaps", "ФАМИЛИЯ ПРОДАВЦА", "SOTUVCHI FAMILIYASI", "SELLER LAST NAME");
        Add("OptionalCommentCaps", "КОММЕНТАРИЙ (НЕОБЯЗАТЕЛЬНО)", "IZOH (IXTIYORIY)", "COMMENT (OPTIONAL)");
        Add("SellerCaps", "ПРОДАВЕЦ", "SOTUVCHI", "SELLER");
        Add("OpeningTimeCaps", "ВРЕМЯ ОТКРЫТИЯ", "OCHILISH VAQTI", "OPENING TIME");
        Add("ClosingTimeCaps", "ВРЕМЯ ЗАКРЫТИЯ", "YOPILISH VAQTI", "CLOSING TIME");
        Add("SellerLabel", "Продавец", "Sotuvchi", "Seller");
        Add("SellerNotSpecified", "Продавец не указан", "Sotuvchi ko'rsatilmagan", "Seller not specified");
        Add("SellerRequiredShort", "НУЖЕН ПРОДАВЕЦ", "SOTUVCHI KERAK", "SELLER REQUIRED");
        Add("EnterSellerFirstName", "Введите имя продавца.", "Sotuvchining ismini kiriting.", "Enter the seller's first name.");
        Add("EnterSellerLastName", "Введите фамилию продавца.", "Sotuvchining familiyasini kiriting.", "Enter the seller's last name.");
        Add("OpeningCashCaps", "НАЛИЧНЫЕ НА НАЧАЛО", "BOSHLANG'ICH NAQD PUL", "OPENING CASH");
        Add("CommentCaps", "КОММЕНТАРИЙ", "IZOH", "COMMENT");
        Add("ShiftStartCaps", "НАЧАЛО СМЕНЫ", "SMENA BOSHLANISHI", "SHIFT START");
        Add("OpeningCash", "Наличные при открытии", "Ochilishdagi naqd pul", "Cash at opening");
        Add("ShiftSales", "Продажи за смену", "Smenadagi savdolar", "Sales during shift");
        Add("CashlessSales", "Безналичные продажи", "Naqdsiz savdolar", "Cashless sales");
        Add("ExpectedCashCaps", "В КАССЕ ПО РАСЧЁТУ", "HISOB BO'YICHA KASSADA", "EXPECTED CASH");
        Add("IncludingMovements", "С учётом движений", "Harakatlarni hisobga olgan holda", "Including cash movements");
        Add("CashMovementsCaps", "ДВИЖЕНИЕ НАЛИЧНЫХ", "NAQD PUL HARAKATI", "CASH MOVEMENTS");
        Add("NoOperations", "Нет операций", "Operatsiyalar yo'q", "No operations");
        Add("TimeCaps", "ВРЕМЯ", "VAQT", "TIME");
        Add("OperationCaps", "ОПЕРАЦИЯ", "OPERATSIYA", "OPERATION");
        Add("ShiftManagementCaps", "УПРАВЛЕНИЕ СМЕНОЙ", "SMENANI BOSHQARISH", "SHIFT MANAGEMENT");
        Add("OperationAmountCaps", "СУММА ОПЕРАЦИИ", "OPERATSIYA SUMMASI", "OPERATION AMOUNT");
        Add("DepositCaps", "ВНЕСТИ", "KIRITISH", "DEPOSIT");
        Add("WithdrawCaps", "ИЗЪЯТЬ", "OLISH", "WITHDRAW");
        Add("ActualCashCaps", "ФАКТИЧЕСКИ В КАССЕ", "KASSADAGI HAQIQIY SUMMA", "ACTUAL CASH");
        Add("CloseShiftCaps", "ЗАКРЫТЬ СМЕНУ", "SMENANI YOPISH", "CLOSE SHIFT");
        Add("ShiftHistoryCaps", "ИСТОРИЯ СМЕН", "SMENALAR TARIXI", "SHIFT HISTORY");
        Add("LastShiftsHelp", "Последние 30 смен • контроль кассы", "So'nggi 30 smena • kassa nazorati", "Last 30 shifts • cash control");
        Add("OpenedCaps", "ОТКРЫТА", "OCHIQ", "OPEN");
        Add("ClosedCaps", "ЗАКРЫТА", "YOPIQ", "CLOSED");
        Add("StartCaps", "НАЧАЛО", "BOSHLANISH", "START");
        Add("ExpectedCaps", "ПО РАСЧЁТУ", "HISOB BO'YICHA", "EXPECTED");
        Add("ActualCaps", "ФАКТИЧЕСКИ", "HAQIQIY", "ACTUAL");
        Add("DifferenceCaps", "РАЗНИЦА", "FARQ", "DIFFERENCE");
        // Inventory product editing generated outside XAML windows.
        Add("NewProduct", "Новый товар", "Yangi tovar", "New product");
        // EditProduct is set for all ten languages, while NewProduct just above is three-language
        // and gets slots 3 to 9 by Add's rules.
        AddAll("EditProduct", "Изменить товар", "Tovarni tahrirlash", "Edit product", "Ürünü düzenle", "Produkt bearbeiten", "Modifier le produit", "Editar producto", "Modifica prodotto", "Məhsulu redaktə et", "Тауарды өзгерту");
        AddAll("ProductName", "Название товара", "Tovar nomi", "Product name", "Ürün adı", "Produktname", "Nom du produit", "Nombre del producto", "Nome prodotto", "Məhsulun adı", "Тауар атауы");
        AddAll("Barcode", "Штрихкод", "Shtrix-kod", "Barcode", "Barkod", "Barcode", "Code-barres", "Código de barras", "Codice a barre", "Ştrix-kod", "Штрихкод");
        AddAll("ProductPrice", "Цена", "Narx", "Price", "Fiyat", "Preis", "Prix", "Precio", "Prezzo", "Qiymət", "Бағасы");
        AddAll("Quantity", "Количество", "Miqdor", "Quantity", "Miktar", "Menge", "Quantité", "Cantidad", "Quantità", "Miqdar", "Саны");
        AddAll("BarcodeManualHelp", "Введите любой код вручную или создайте свободный код автоматически", "Kodni qo'lda kiriting yoki bo'sh kodni avtomatik yarating", "Enter any code manually or generate an available code automatically", "Kodu elle girin veya uygun bir kodu otomatik oluşturun", "Code manuell eingeben oder automatisch einen freien Code erstellen", "Saisissez un code ou générez automatiquement un code disponible", "Introduzca un código o genere automáticamente uno disponible", "Inserisci un codice o generane automaticamente uno disponibile", "Kodu əl ilə daxil edin və ya boş kodu avtomatik yaradın", "Кодты қолмен енгізіңіз немесе бос кодты автоматты түрде жасаңыз");
        AddAll("Generate4Digits", "Создать 4 цифры", "4 raqam yaratish", "Generate 4 digits", "4 hane oluştur", "4 Ziffern erzeugen", "Générer 4 chiffres", "Generar 4 dígitos", "Genera 4 cifre", "4 rəqəm yarat", "4 сан жасау");
        AddAll("Generate6Digits", "Создать 6 цифр", "6 raqam yaratish", "Generate 6 digits", "6 hane oluştur", "6 Ziffern erzeugen", "Générer 6 chiffres", "Generar 6 dígitos", "Genera 6 cifre", "6 rəqəm yarat", "6 сан жасау");
        AddAll("BarcodeAvailable", "Код свободен", "Kod bo'sh", "Code is available", "Kod kullanılabilir", "Code ist verfügbar", "Code disponible", "Código disponible", "Codice disponibile", "Kod boşdur", "Код бос");
        AddAll("BarcodeAlreadyUsed", "Этот код уже используется", "Bu kod allaqachon ishlatilgan", "This code is already in use", "Bu kod zaten kullanılıyor", "Dieser Code wird bereits verwendet", "Ce code est déjà utilisé", "Este código ya está en uso", "Questo codice è già in uso", "Bu kod artıq istifadə olunur", "Бұл код бұрыннан қолданылуда");
        AddAll("NoFreeBarcode", "Свободный код не найден. Выберите другую длину или введите код вручную.", "Bo'sh kod topilmadi. Boshqa uzunlikni tanlang yoki kodni qo'lda kiriting.", "No available code was found. Choose another length or enter a code manually.", "Uygun kod bulunamadı. Başka bir uzunluk seçin veya kodu elle girin.", "Kein freier Code gefunden. Andere Länge wählen oder Code manuell eingeben.", "Aucun code disponible. Choisissez une autre longueur ou saisissez un code.", "No se encontró un código disponible. Elija otra longitud o introdúzcalo manualmente.", "Nessun codice disponibile. Scegli un'altra lunghezza o inseriscilo manualmente.", "Boş kod tapılmadı. Başqa uzunluq seçin və ya kodu əl ilə daxil edin.", "Бос код табылмады. Басқа ұзындықты таңдаңыз немесе кодты қолмен енгізіңіз.");
        // Customer and debt screen generated outside XAML windows.
        Add("ClientName", "Имя клиента", "Mijoz ismi", "Customer name");
        Add("CustomersAndDebtsCaps", "КЛИЕНТЫ И ДОЛГИ", "MIJOZLAR VA QARZLAR", "CUSTOMERS AND DEBTS");
        Add("CustomerWorkspaceHelp", "Клиенты, долги и все поступившие платежи в одном месте", "Mijozlar, qarzlar va barcha kelib tushgan to'lovlar bir joyda", "Customers, debts and all received payments in one place");
        Add("CustomerSearchCaps", "ПОИСК КЛИЕНТА", "MIJOZNI QIDIRISH", "CUSTOMER SEARCH");
        Add("CustomerSearchPlaceholder", "Введите имя или номер телефона", "Ism yoki telefon raqamini kiriting", "Enter a name or phone number");
        Add("TotalDebtCaps", "ОБЩАЯ СУММА ДОЛГА", "UMUMIY QARZ SUMMASI", "TOTAL DEBT");
        Add("ChooseRow", "выберите строку", "qatorni tanlang", "select a row");
        // CustomersCaps is also added near the top of this method with the same three texts. The
        // second Add reuses the first array's slots 3 to 9, so the entry does not change.
        Add("CustomersCaps", "КЛИЕНТЫ", "MIJOZLAR", "CUSTOMERS");
        Add("CustomerDebtsCaps", "ДОЛГИ КЛИЕНТА", "MIJOZ QARZLARI", "CUSTOMER DEBTS");
        Add("CustomersEmpty", "Клиентов пока нет", "Hozircha mijozlar yo'q", "No customers yet");
        Add("CustomerNotSelected", "Клиент не выбран", "Mijoz tanlanmagan", "No customer selected");
        Add("SelectedCustomer", "Выбран клиент", "Tanlangan mijoz", "Selected customer");
        Add("SelectCustomerLeft", "Выберите клиента слева", "Chap tomondan mijozni tanlang", "Select a customer on the left");
        Add("NoCustomerDebts", "У клиента пока нет долгов", "Mijozning hozircha qarzi yo'q", "This customer has no debts yet");
        Add("SelectOrAddDebt", "Выберите клиента или добавьте ему долг", "Mijozni tanlang yoki unga qarz qo'shing", "Select a customer or add a debt");
        Add("SelectedDebtPaymentsCaps", "ПЛАТЕЖИ ПО ВЫБРАННОМУ ДОЛГУ", "TANLANGAN QARZ BO'YICHA TO'LOVLAR", "PAYMENTS FOR SELECTED DEBT");
        Add("NoDebtPayments", "Платежей по этому долгу пока нет", "Bu qarz bo'yicha hozircha to'lov yo'q", "No payments for this debt yet");
        Add("PaymentsCountShort", "Платежей", "To'lovlar", "Payments");
        Add("CustomerActionsCaps", "ДЕЙСТВИЯ С КЛИЕНТОМ", "MIJOZ AMALLARI", "CUSTOMER ACTIONS");
        Add("DebtActionsCaps", "ДЕЙСТВИЯ С ДОЛГОМ", "QARZ AMALLARI", "DEBT ACTIONS");
        Add("NewCustomerCaps", "НОВЫЙ КЛИЕНТ", "YANGI MIJOZ", "NEW CUSTOMER");
        Add("EditCaps", "ИЗМЕНИТЬ", "O'ZGARTIRISH", "EDIT");
        Add("DeleteCaps", "УДАЛИТЬ", "O'CHIRISH", "DELETE");
        Add("AddDebtCaps", "ДОБАВИТЬ ДОЛГ", "QARZ QO'SHISH", "ADD DEBT");
        Add("RecordPaymentCaps", "ВНЕСТИ ОПЛАТУ", "TO'LOV KIRITISH", "RECORD PAYMENT");
        Add("CancelCaps", "ОТМЕНИТЬ", "BEKOR QILISH", "CANCEL");
        Add("HistoryCaps", "ИСТОРИЯ", "TARIX", "HISTORY");
        Add("CloseCaps", "ЗАКРЫТЬ", "YOPISH", "CLOSE");
        // Its Uzbek and English texts equal those of CancelCaps, while the Russian differs
        // ("ОТМЕНА" and "ОТМЕНИТЬ"). A label reading "CANCEL" resolves to only one of the two
        // keys, so Russian shows that key's form.
        Add("CancelButtonCaps", "ОТМЕНА", "BEKOR QILISH", "CANCEL");
        Add("SaveCaps", "СОХРАНИТЬ", "SAQLASH", "SAVE");
        Add("PhoneNumber", "Номер телефона", "Telefon raqami", "Phone number");
        // Its English text "Product name" is also the English of ProductName, with a different
        // Russian text. The reverse map sends that English text to only one of the two keys, so
        // the Russian result depends on which key it kept.
        Add("ProductNameDebt", "Наименование товара", "Tovar nomi", "Product name");
        Add("ProductDebtExample", "Например: телефон Samsung A55", "Masalan: Samsung A55 telefoni", "For example: Samsung A55 phone");
        Add("AutomaticDebtDate", "Дата и время записываются автоматически", "Sana va vaqt avtomatik yoziladi", "Date and time are recorded automatically");
        Add("SelectCustomerFirst", "Сначала выберите клиента.", "Avval mijozni tanlang.", "Select a customer first.");
        Add("PaymentHistory", "История платежей", "To'lovlar tarixi", "Payment history");
        Add("PaymentAmount", "Сумма оплаты", "To'lov summasi", "Payment amount");
        Add("PaymentMethod", "Способ оплаты", "To'lov usuli", "Payment method");
        Add("PaymentDate", "Дата поступления", "To'lov sanasi", "Payment date");
        Add("RecordedAutomatically", "автоматически", "avtomatik", "automatically");
        Add("MakePaymentCaps", "ВНЕСТИ ОПЛАТУ", "TO'LOV KIRITISH", "RECORD PAYMENT");
        // Trace with Russian selected: a shown "Debt balance: 1 500" misses the exact pass, fits
        // this English template with argument "1 500", and becomes "Остаток долга: 1 500".
        Add("DebtBalancePattern", "Остаток долга: {0}", "Qarz qoldig'i: {0}", "Debt balance: {0}");
        Add("DebtTotalCaps", "СУММА ДОЛГА", "QARZ SUMMASI", "DEBT AMOUNT");
        Add("PaidTotalCaps", "ВНЕСЕНО", "TO'LANGAN", "PAID");
        Add("BalanceTotalCaps", "ОСТАТОК", "QOLDIQ", "BALANCE");
        Add("DateTimeCaps", "ДАТА И ВРЕМЯ", "SANA VA VAQT", "DATE AND TIME");
        Add("PaymentMethodCaps", "СПОСОБ ОПЛАТЫ", "TO'LOV USULI", "PAYMENT METHOD");
        Add("NoPaymentsYet", "Платежей пока нет", "Hozircha to'lovlar yo'q", "No payments yet");
        Add("PaymentsCountPattern", "Поступлений: {0}", "To'lovlar: {0}", "Payments: {0}");
        Add("EnterProductName", "Введите наименование товара.", "Tovar nomini kiriting.", "Enter the product name.");
        Add("ShiftMetaPattern", "Открыта {0}  •  операций: {1}", "Ochildi {0}  •  operatsiyalar: {1}", "Opened {0}  •  operations: {1}");
        Add("MovementSummaryPattern", "Внесено {0}  •  изъято {1}", "Kiritildi {0}  •  olindi {1}", "Deposited {0}  •  withdrawn {1}");
        Add("ShowClosed", "Показать закрытые", "Yopilganlarni ko'rsatish", "Show closed debts");
        Add("CancelDebt", "Отменить долг", "Qarzni bekor qilish", "Cancel debt");
        Add("Delete", "Удалить", "O'chirish", "Delete");
        Add("Cancelled", "Отменён", "Bekor qilingan", "Cancelled");
        Add("PaidOff", "Погашен", "To'langan", "Paid");
        Add("Open", "Открыт", "Ochiq", "Open");
        Add("DebtAlreadyClosed", "Этот долг уже закрыт.", "Bu qarz allaqachon yopilgan.", "This debt is already closed.");
        Add("DeleteClosedOnly", "Удалять можно только погашенный или отменённый долг.", "Faqat to'langan yoki bekor qilingan qarzni o'chirish mumkin.", "Only a paid or cancelled debt can be deleted.");
        Add("DeleteCustomer", "Удалить клиента", "Mijozni o'chirish", "Delete customer");
        Add("CannotDeleteCustomerWithDebt", "Нельзя удалить клиента с действующим долгом.", "Amaldagi qarzi bor mijozni o'chirib bo'lmaydi.", "A customer with an active debt cannot be deleted.");
        Add("PaymentCapsShort", "ОПЛАТА", "TO'LOV", "PAYMENT");
        Add("PaymentRecorded", "Оплата записана.", "To'lov yozildi.", "Payment recorded.");
        Add("MethodLabel", "Способ", "Usul", "Method");
        Add("BalanceLabel", "Остаток", "Qoldiq", "Balance");
        Add("PaymentDebtTitle", "Оплата долга", "Qarz to'lovi", "Debt payment");
        Add("AllDebtPaymentsCaps", "ВСЕ ПЛАТЕЖИ ПО ВЫБРАННОМУ ДОЛГУ", "TANLANGAN QARZ BO'YICHA BARCHA TO'LOVLAR", "ALL PAYMENTS FOR THE SELECTED DEBT");
        Add("CashCardCaps", "НАЛИЧНЫЕ / КАРТА", "NAQD / KARTA", "CASH / CARD");
        // Repeats NoDebtPayments from earlier in this method with the same texts; Add keeps the
        // earlier slots 3 to 9, so the entry stays as it was.
        Add("NoDebtPayments", "Платежей по этому долгу пока нет", "Bu qarz bo'yicha hozircha to'lov yo'q", "No payments for this debt yet");
        Add("MethodCaps", "СПОСОБ", "USUL", "METHOD");
        // Checkout payment panel rebuilt outside XAML.
        AddAll("CheckoutPaymentTitle", "ОПЛАТА ПОКУПКИ", "XARID TO'LOVI", "CHECKOUT PAYMENT", "SATIŞ ÖDEMESİ", "KAUFBEZAHLUNG", "PAIEMENT DE L'ACHAT", "PAGO DE LA COMPRA", "PAGAMENTO ACQUISTO", "ALIŞ ÖDƏNİŞİ", "САТЫП АЛУ ТӨЛЕМІ");
        AddAll("CheckoutPaymentHelp", "Проверьте сумму и завершите расчёт", "Summani tekshiring va to'lovni yakunlang", "Check the amount and complete payment", "Tutarı kontrol edin ve ödemeyi tamamlayın", "Betrag prüfen und Zahlung abschließen", "Vérifiez le montant et terminez le paiement", "Compruebe el importe y complete el pago", "Controlla l'importo e completa il pagamento", "Məbləği yoxlayın və ödənişi tamamlayın", "Соманы тексеріп, төлемді аяқтаңыз");
        AddAll("AmountDueCaps", "К ОПЛАТЕ", "TO'LOV UCHUN", "AMOUNT DUE", "ÖDENECEK", "ZAHLBETRAG", "À PAYER", "A PAGAR", "DA PAGARE", "ÖDƏNİLƏCƏK", "ТӨЛЕУГЕ");
        AddAll("MixedPayment", "Смешанная", "Aralash", "Mixed", "Karma", "Gemischt", "Mixte", "Mixto", "Misto", "Qarışıq", "Аралас");
        AddAll("CashReceived", "Получено наличными", "Naqd qabul qilindi", "Cash received", "Alınan nakit", "Erhaltener Barbetrag", "Espèces reçues", "Efectivo recibido", "Contanti ricevuti", "Alınan nağd", "Алынған қолма-қол ақша");
        AddAll("CashPart", "Часть наличными", "Naqd qismi", "Cash part", "Nakit kısmı", "Baranteil", "Part en espèces", "Parte en efectivo", "Parte in contanti", "Nağd hissə", "Қолма-қол бөлігі");
        AddAll("CardPaymentReady", "Оплата картой", "Karta orqali to'lov", "Card payment", "Kartla ödeme", "Kartenzahlung", "Paiement par carte", "Pago con tarjeta", "Pagamento con carta", "Kartla ödəniş", "Картамен төлем");
        AddAll("ExactAmount", "Без сдачи", "Qaytimsiz", "Exact amount", "Tam tutar", "Passender Betrag", "Montant exact", "Importe exacto", "Importo esatto", "Dəqiq məbləğ", "Дәл сома");
        AddAll("PaymentSummary", "Расчёт оплаты", "To'lov hisobi", "Payment summary", "Ödeme özeti", "Zahlungsübersicht", "Récapitulatif", "Resumen del pago", "Riepilogo pagamento", "Ödəniş xülasəsi", "Төлем қорытындысы");
        AddAll("ChangeAmount", "Сдача", "Qaytim", "Change", "Para üstü", "Rückgeld", "Monnaie", "Cambio", "Resto", "Qaytarılacaq", "Қайтарым");
        AddAll("CardRemainder", "Остаток картой", "Qolgani karta", "Remainder by card", "Kalan kartla", "Rest per Karte", "Solde par carte", "Resto con tarjeta", "Resto con carta", "Qalanı kartla", "Қалғаны картамен");
        AddAll("CompletePaymentCaps", "ЗАВЕРШИТЬ ОПЛАТУ", "TO'LOVNI YAKUNLASH", "COMPLETE PAYMENT", "ÖDEMEYİ TAMAMLA", "ZAHLUNG ABSCHLIESSEN", "TERMINER LE PAIEMENT", "COMPLETAR PAGO", "COMPLETA PAGAMENTO", "ÖDƏNİŞİ TAMAMLA", "ТӨЛЕМДІ АЯҚТАУ");
        AddAll("CardPaymentReadyHelp", "Терминал готов к оплате всей суммы картой", "Terminal barcha summani karta orqali to'lashga tayyor", "The terminal is ready to charge the full amount", "Terminal tutarın tamamını çekmeye hazır", "Das Terminal ist für den Gesamtbetrag bereit", "Le terminal est prêt pour le montant total", "El terminal está listo para cobrar el total", "Il terminale è pronto per l'intero importo", "Terminal tam məbləğ üçün hazırdır", "Терминал толық соманы төлеуге дайын");
        AddAll("MixedPaymentReadyHelp", "Наличная и карточная части рассчитаны", "Naqd va karta qismlari hisoblandi", "Cash and card portions are calculated", "Nakit ve kart tutarları hesaplandı", "Bar- und Kartenanteil sind berechnet", "Les parts espèces et carte sont calculées", "Las partes en efectivo y tarjeta están calculadas", "Le parti contanti e carta sono calcolate", "Nağd və kart hissələri hesablandı", "Қолма-қол және карта бөліктері есептелді");
        AddAll("EnterCashPartHelp", "Введите часть, которую покупатель оплатит наличными", "Xaridor naqd to'laydigan qismini kiriting", "Enter the part the customer will pay in cash", "Müşterinin nakit ödeyeceği kısmı girin", "Geben Sie den bar bezahlten Anteil ein", "Saisissez la part payée en espèces", "Introduzca la parte pagada en efectivo", "Inserisci la parte pagata in contanti", "Müştərinin nağd ödəyəcəyi hissəni daxil edin", "Сатып алушы қолма-қол төлейтін бөлікті енгізіңіз");
        AddAll("PaymentReadyHelp", "Сумма принята — можно завершить продажу", "Summa qabul qilindi — savdoni yakunlash mumkin", "Amount received — the sale can be completed", "Tutar alındı — satış tamamlanabilir", "Betrag erhalten — Verkauf kann abgeschlossen werden", "Montant reçu — la vente peut être terminée", "Importe recibido — puede completar la venta", "Importo ricevuto — puoi completare la vendita", "Məbləğ alındı — satışı tamamlamaq olar", "Сома алынды — сатуды аяқтауға болады");
        AddAll("CashMissingPattern", "Не хватает: {0}", "Yetishmaydi: {0}", "Still needed: {0}", "Eksik: {0}", "Fehlbetrag: {0}", "Montant manquant : {0}", "Falta: {0}", "Manca: {0}", "Çatışmır: {0}", "Жетпейді: {0}");
        // Saved carts / held bills without external image or icon files.
        AddAll("SuspendCart", "Отложить", "Saqlab turish", "Hold cart", "Sepeti beklet", "Warenkorb parken", "Mettre en attente", "Pausar cesta", "Sospendi carrello", "Səbəti saxla", "Себетті сақтау");
        AddAll("CurrentCartTitle", "ТЕКУЩАЯ КОРЗИНА", "JORIY SAVAT", "CURRENT CART", "MEVCUT SEPET", "AKTUELLER WARENKORB", "PANIER ACTUEL", "CESTA ACTUAL", "CARRELLO ATTUALE", "CARİ SƏBƏT", "АҒЫМДАҒЫ СЕБЕТ");
        AddAll("SuspendedCarts", "Отложенные", "Saqlanganlar", "Held carts", "Bekleyenler", "Geparkte", "En attente", "Cestas pausadas", "Carrelli sospesi", "Saxlanılanlar", "Сақталғандар");
        AddAll("SuspendedCartsTitle", "ОТЛОЖЕННЫЕ КОРЗИНЫ", "SAQLANGAN SAVATLAR", "HELD CARTS", "BEKLEYEN SEPETLER", "GEPARKTE WARENKÖRBE", "PANIERS EN ATTENTE", "CESTAS PAUSADAS", "CARRELLI SOSPESI", "SAXLANILAN SƏBƏTLƏR", "САҚТАЛҒАН СЕБЕТТЕР");
        AddAll("SuspendedCartsHelp", "Верните покупку без повторного сканирования", "Xaridni qayta skanerlashsiz tiklang", "Restore a purchase without scanning again", "Alışverişi tekrar taramadan geri yükleyin", "Einkauf ohne erneutes Scannen fortsetzen", "Reprenez l’achat sans rescanner", "Recupere la compra sin volver a escanear", "Ripristina l'acquisto senza nuova scansione", "Alışı yenidən skan etmədən bərpa edin", "Сатып алуды қайта сканерлемей қайтарыңыз");
        AddAll("SuspendedCartsNotice", "Отложенная корзина не считается продажей и не меняет остатки, пока вы не завершите оплату.", "Saqlangan savat savdo hisoblanmaydi va to'lov tugamaguncha qoldiqni o'zgartirmaydi.", "A held cart is not a sale and does not change stock until payment is completed.", "Bekleyen sepet satış sayılmaz ve ödeme tamamlanana kadar stoğu değiştirmez.", "Ein geparkter Warenkorb ist kein Verkauf und ändert den Bestand erst nach der Zahlung.", "Un panier en attente n’est pas une vente et ne modifie pas le stock avant le paiement.", "Una cesta pausada no es una venta ni cambia el stock hasta completar el pago.", "Un carrello sospeso non è una vendita e non modifica le scorte fino al pagamento.", "Saxlanılan səbət satış sayılmır və ödəniş bitənədək qalığı dəyişmir.", "Сақталған себет сатылым емес және төлем аяқталғанша қалдықты өзгертпейді.");
        // FormatSuspendedCartsCount composes its own count label with agreement and does not read
        // this fixed plural word.
        AddAll("SuspendedCartsShort", "корзин", "savat", "carts", "sepet", "Warenkörbe", "paniers", "cestas", "carrelli", "səbət", "себет");
        AddAll("SuspendedCartNumber", "№", "№", "No.", "No.", "Nr.", "N°", "N.º", "N.", "№", "№");
        AddAll("SuspendedCartTime", "ВРЕМЯ", "VAQT", "TIME", "SAAT", "ZEIT", "HEURE", "HORA", "ORA", "VAXT", "УАҚЫТ");
        AddAll("SuspendedCartReference", "ПОМЕТКА", "IZOH", "REFERENCE", "NOT", "HINWEIS", "REPÈRE", "NOTA", "NOTA", "QEYD", "БЕЛГІ");
        AddAll("SuspendedCartItems", "ПОЗИЦИЙ / ШТ.", "TUR / DONA", "LINES / UNITS", "SATIR / ADET", "POSITIONEN / STK.", "LIGNES / UNITÉS", "LÍNEAS / UDS.", "RIGHE / PEZZI", "MÖVQE / ƏDƏD", "ПОЗИЦИЯ / ДАНА");
        AddAll("SuspendedCartTotal", "СУММА", "SUMMA", "TOTAL", "TOPLAM", "SUMME", "TOTAL", "TOTAL", "TOTALE", "MƏBLƏĞ", "СОМА");
        AddAll("SuspendedCartDefaultNote", "Обычная корзина", "Oddiy savat", "Regular cart", "Normal sepet", "Normaler Warenkorb", "Panier standard", "Cesta normal", "Carrello normale", "Adi səbət", "Қалыпты себет");
        AddAll("RestoreSuspendedCart", "Продолжить покупку", "Xaridni davom ettirish", "Continue checkout", "Alışverişe devam et", "Einkauf fortsetzen", "Continuer l’achat", "Continuar compra", "Continua acquisto", "Alışa davam et", "Сатып алуды жалғастыру");
        AddAll("DeleteSuspendedCart", "Удалить", "O'chirish", "Delete", "Sil", "Löschen", "Supprimer", "Eliminar", "Elimina", "Sil", "Жою");
        AddAll("DeleteSuspendedCartQuestion", "Удалить отложенную корзину {0}?", "{0} saqlangan savat o'chirilsinmi?", "Delete held cart {0}?", "Bekleyen sepet {0} silinsin mi?", "Geparkten Warenkorb {0} löschen?", "Supprimer le panier en attente {0} ?", "¿Eliminar la cesta pausada {0}?", "Eliminare il carrello sospeso {0}?", "Saxlanılan {0} səbəti silinsin?", "Сақталған {0} себетін жою керек пе?");
        AddAll("SuspendedCartSavedPattern", "Корзина {0} отложена. Можно обслуживать следующего покупателя.", "{0} savat saqlandi. Keyingi xaridorga xizmat ko'rsatish mumkin.", "Cart {0} is on hold. You can serve the next customer.", "Sepet {0} beklemeye alındı. Sıradaki müşteriye geçebilirsiniz.", "Warenkorb {0} wurde geparkt. Der nächste Kunde kann bedient werden.", "Le panier {0} est en attente. Vous pouvez servir le client suivant.", "La cesta {0} está pausada. Puede atender al siguiente cliente.", "Il carrello {0} è sospeso. Puoi servire il cliente successivo.", "{0} səbəti saxlanıldı. Növbəti müştəriyə xidmət edə bilərsiniz.", "{0} себеті сақталды. Келесі сатып алушыға қызмет көрсетуге болады.");
        AddAll("SuspendedCartRestoredPattern", "Корзина {0} возвращена на кассу.", "{0} savat kassaga tiklandi.", "Cart {0} was restored to checkout.", "Sepet {0} kasaya geri yüklendi.", "Warenkorb {0} wurde an die Kasse geladen.", "Le panier {0} a été repris à la caisse.", "La cesta {0} se recuperó en caja.", "Il carrello {0} è stato ripristinato alla cassa.", "{0} səbəti kassaya bərpa edildi.", "{0} себеті кассаға қайтарылды.");
        AddAll("CurrentCartMustBeEmpty", "Сначала завершите или отложите текущую корзину.", "Avval joriy savatni yakunlang yoki saqlang.", "Complete or hold the current cart first.", "Önce mevcut sepeti tamamlayın veya bekletin.", "Zuerst den aktuellen Warenkorb abschließen oder parken.", "Terminez ou mettez d’abord le panier actuel en attente.", "Complete o pause primero la cesta actual.", "Completa o sospendi prima il carrello attuale.", "Əvvəlcə cari səbəti tamamlayın və ya saxlayın.", "Алдымен ағымдағы себетті аяқтаңыз немесе сақтаңыз.");
        AddAll("NoSuspendedCarts", "Отложенных корзин пока нет.", "Hozircha saqlangan savatlar yo'q.", "There are no held carts yet.", "Henüz bekleyen sepet yok.", "Es gibt noch keine geparkten Warenkörbe.", "Il n’y a pas encore de panier en attente.", "Todavía no hay cestas pausadas.", "Non ci sono ancora carrelli sospesi.", "Hələ saxlanılan səbət yoxdur.", "Әзірге сақталған себеттер жоқ.");
        AddAll("SuspendedCartStockProblemPattern", "Нельзя вернуть корзину: для товара «{0}» недостаточно остатка или товар удалён.", "Savatni tiklab bo'lmaydi: «{0}» tovari yetarli emas yoki o'chirilgan.", "Cannot restore the cart: “{0}” has insufficient stock or was deleted.", "Sepet geri yüklenemiyor: “{0}” stokta yetersiz veya silinmiş.", "Warenkorb kann nicht geladen werden: „{0}“ ist nicht ausreichend verfügbar oder wurde gelöscht.", "Impossible de reprendre le panier : stock insuffisant ou article « {0} » supprimé.", "No se puede recuperar la cesta: no hay existencias suficientes de «{0}» o se eliminó.", "Impossibile ripristinare il carrello: scorte insufficienti o articolo “{0}” eliminato.", "Səbət bərpa edilmir: «{0}» qalığı çatmır və ya məhsul silinib.", "Себетті қайтару мүмкін емес: «{0}» қалдығы жеткіліксіз немесе тауар жойылған.");
        AddAll("CartIsEmpty", "Корзина пуста.", "Savat bo'sh.", "The cart is empty.", "Sepet boş.", "Der Warenkorb ist leer.", "Le panier est vide.", "La cesta está vacía.", "Il carrello è vuoto.", "Səbət boşdur.", "Себет бос.");
        AddAll("SuspendCartShortcutHelp", "F6 — отложить корзину • F7 — открыть отложенные", "F6 — savatni saqlash • F7 — saqlanganlarni ochish", "F6 — hold cart • F7 — open held carts", "F6 — sepeti beklet • F7 — bekleyenleri aç", "F6 — Warenkorb parken • F7 — geparkte öffnen", "F6 — mettre en attente • F7 — ouvrir les paniers", "F6 — pausar cesta • F7 — abrir pausadas", "F6 — sospendi • F7 — apri sospesi", "F6 — səbəti saxla • F7 — saxlanılanları aç", "F6 — себетті сақтау • F7 — сақталғандарды ашу");
        // Dedicated checkout modal.
        AddAll("ModernCheckoutTitle", "ИТОГ ЗАКАЗА", "BUYURTMA YAKUNI", "ORDER TOTAL", "SİPARİŞ TOPLAMI", "BESTELLSUMME", "TOTAL DE LA COMMANDE", "TOTAL DEL PEDIDO", "TOTALE ORDINE", "SİFARİŞ YEKUNU", "ТАПСЫРЫС ҚОРЫТЫНДЫСЫ");
        AddAll("ModernCartSummaryPattern", "Позиций: {0}  •  Штук: {1}", "Turlar: {0}  •  Dona: {1}", "Lines: {0}  •  Units: {1}", "Satır: {0}  •  Adet: {1}", "Positionen: {0}  •  Stück: {1}", "Lignes : {0}  •  Unités : {1}", "Líneas: {0}  •  Unidades: {1}", "Righe: {0}  •  Pezzi: {1}", "Mövqe: {0}  •  Ədəd: {1}", "Позиция: {0}  •  Дана: {1}");
        AddAll("ModernCartEmptyCaps", "ПУСТО", "BO'SH", "EMPTY", "BOŞ", "LEER", "VIDE", "VACÍO", "VUOTO", "BOŞ", "БОС");
        AddAll("ModernCartReadyCaps", "ГОТОВО", "TAYYOR", "READY", "HAZIR", "BEREIT", "PRÊT", "LISTO", "PRONTO", "HAZIR", "ДАЙЫН");
        AddAll("ModernCheckoutAction", "ОПЛАТИТЬ", "TO'LASH", "CHECKOUT", "ÖDEME", "BEZAHLEN", "PAYER", "COBRAR", "PAGA", "ÖDƏ", "ТӨЛЕУ");
        // Cashier discount, scanner and calculator details.
        AddAll("DiscountNone", "Без скидки", "Chegirmasiz", "No discount", "İndirim yok", "Kein Rabatt", "Sans remise", "Sin descuento", "Nessuno sconto", "Endirimsiz", "Жеңілдіксіз");
        AddAll("DiscountCaptionPattern", "Скидка • {0}", "Chegirma • {0}", "Discount • {0}", "İndirim • {0}", "Rabatt • {0}", "Remise • {0}", "Descuento • {0}", "Sconto • {0}", "Endirim • {0}", "Жеңілдік • {0}");
        AddAll("DiscountLimitPattern", "Лимит: {0}", "Chegara: {0}", "Limit: {0}", "Sınır: {0}", "Limit: {0}", "Limite : {0}", "Límite: {0}", "Limite: {0}", "Limit: {0}", "Шек: {0}");
        AddAll("DiscountInvalid", "Проверьте %", "Foizni tekshiring", "Check percent", "Yüzdeyi kontrol et", "Prozent prüfen", "Vérifiez le %", "Compruebe el %", "Controlla la %", "Faizi yoxlayın", "Пайызды тексеріңіз");
        AddAll("DiscountInvalidHelp", "Введите число от 0 до 100. Точка и запятая поддерживаются.", "0 dan 100 gacha son kiriting. Nuqta va vergul ishlaydi.", "Enter a number from 0 to 100. Dot and comma are supported.", "0 ile 100 arasında bir sayı girin. Nokta ve virgül desteklenir.", "Geben Sie eine Zahl von 0 bis 100 ein. Punkt und Komma werden unterstützt.", "Saisissez un nombre de 0 à 100. Le point et la virgule sont acceptés.", "Introduzca un número de 0 a 100. Se admiten punto y coma.", "Inserisci un numero da 0 a 100. Sono supportati punto e virgola.", "0-dan 100-ə qədər rəqəm daxil edin. Nöqtə və vergül dəstəklənir.", "0-ден 100-ге дейін сан енгізіңіз. Нүкте мен үтір қолданылады.");
        AddAll("DiscountLimitTooltipPattern", "Введено {0}, разрешено максимум {1}. Применено {1}.", "{0} kiritildi, eng ko'pi {1}. {1} qo'llandi.", "Entered {0}; the maximum is {1}. Applied {1}.", "{0} girildi; en fazla {1}. {1} uygulandı.", "Eingegeben: {0}; maximal {1}. Angewendet: {1}.", "Saisi : {0} ; maximum {1}. {1} appliqué.", "Introducido: {0}; máximo {1}. Se aplicó {1}.", "Inserito: {0}; massimo {1}. Applicato {1}.", "{0} daxil edildi; maksimum {1}. {1} tətbiq edildi.", "{0} енгізілді; ең көбі {1}. {1} қолданылды.");
        AddAll("DiscountAmountTitle", "Скидка суммой", "Chegirma summasi", "Fixed discount", "Sabit indirim", "Fester Rabatt", "Remise fixe", "Descuento fijo", "Sconto fisso", "Sabit endirim", "Тұрақты жеңілдік");
        AddAll("DiscountAmountInvalid", "Проверьте сумму", "Summani tekshiring", "Check amount", "Tutarı kontrol et", "Betrag prüfen", "Vérifiez le montant", "Compruebe el importe", "Controlla l'importo", "Məbləği yoxlayın", "Соманы тексеріңіз");
        AddAll("DiscountAmountInvalidHelp", "Введите сумму скидки цифрами, например 15 000.", "Chegirma summasini raqam bilan kiriting, masalan 15 000.", "Enter the discount amount in numbers, for example 15,000.", "İndirim tutarını rakamla girin, örneğin 15.000.", "Geben Sie den Rabattbetrag als Zahl ein, zum Beispiel 15.000.", "Saisissez le montant de la remise en chiffres, par exemple 15 000.", "Introduzca el importe del descuento en números, por ejemplo 15.000.", "Inserisci l'importo dello sconto in cifre, ad esempio 15.000.", "Endirim məbləğini rəqəmlə daxil edin, məsələn 15 000.", "Жеңілдік сомасын санмен енгізіңіз, мысалы 15 000.");
        AddAll("DiscountAmountLimit", "Не больше итога", "Jami summadan oshmasin", "Not above total", "Toplamı aşamaz", "Nicht über Gesamt", "Pas au-dessus du total", "No supera el total", "Non oltre il totale", "Yekundan çox deyil", "Қорытындыдан аспайды");
        AddAll("DiscountAmountLimitTooltipPattern", "Введено {0}. Скидка не может быть больше суммы корзины, поэтому применено {1}.", "{0} kiritildi. Chegirma savat summasidan oshmaydi, shuning uchun {1} qo'llandi.", "Entered {0}. The discount cannot exceed the cart total, so {1} was applied.", "{0} girildi. İndirim sepet toplamını aşamaz; {1} uygulandı.", "Eingegeben: {0}. Der Rabatt darf die Warenkorbsumme nicht überschreiten; angewendet wurden {1}.", "Saisi : {0}. La remise ne peut pas dépasser le total du panier ; {1} a été appliqué.", "Introducido: {0}. El descuento no puede superar el total de la cesta; se aplicó {1}.", "Inserito: {0}. Lo sconto non può superare il totale del carrello; applicato {1}.", "{0} daxil edildi. Endirim səbətin yekunundan çox ola bilməz; {1} tətbiq edildi.", "{0} енгізілді. Жеңілдік себет қорытындысынан аспайды; {1} қолданылды.");
        AddAll("SmartScannerPlaceholder", "Штрих-код или название — русский / English", "Shtrixkod yoki nom — O'zbek / English", "Barcode or product name — English / Cyrillic", "Barkod veya ürün adı", "Barcode oder Produktname", "Code-barres ou nom du produit", "Código o nombre del producto", "Codice o nome del prodotto", "Ştrixkod və ya məhsul adı", "Штрихкод немесе тауар атауы");
        AddAll("ScannerReadyCaps", "СКАНЕР ГОТОВ", "SKANER TAYYOR", "SCANNER READY", "TARAYICI HAZIR", "SCANNER BEREIT", "SCANNER PRÊT", "ESCÁNER LISTO", "SCANNER PRONTO", "SKANER HAZIR", "СКАНЕР ДАЙЫН");
        AddAll("ScannerSearchingCaps", "ПОИСК...", "QIDIRILMOQDA...", "SEARCHING...", "ARANIYOR...", "SUCHE...", "RECHERCHE...", "BUSCANDO...", "RICERCA...", "AXTARILIR...", "ІЗДЕУ...");
        AddAll("ScannerFoundPattern", "НАЙДЕНО: {0}", "TOPILDI: {0}", "FOUND: {0}", "BULUNDU: {0}", "GEFUNDEN: {0}", "TROUVÉ : {0}", "ENCONTRADOS: {0}", "TROVATI: {0}", "TAPILDI: {0}", "ТАБЫЛДЫ: {0}");
        AddAll("ScannerNothingFoundCaps", "НЕ НАЙДЕНО", "TOPILMADI", "NOT FOUND", "BULUNAMADI", "NICHT GEFUNDEN", "INTROUVABLE", "NO ENCONTRADO", "NON TROVATO", "TAPILMADI", "ТАБЫЛМАДЫ");
        AddAll("ScannerSearchCaps", "ПОИСК ТОВАРА", "TOVAR QIDIRISH", "PRODUCT SEARCH", "ÜRÜN ARAMA", "PRODUKTSUCHE", "RECHERCHE PRODUIT", "BUSCAR PRODUCTO", "CERCA PRODOTTO", "MƏHSUL AXTARIŞI", "ТАУАР ІЗДЕУ");
        AddAll("SmartSearchTitle", "УМНЫЙ ПОИСК ТОВАРА", "AQILLI TOVAR QIDIRUVI", "SMART PRODUCT SEARCH", "AKILLI ÜRÜN ARAMA", "INTELLIGENTE PRODUKTSUCHE", "RECHERCHE INTELLIGENTE", "BÚSQUEDA INTELIGENTE", "RICERCA INTELLIGENTE", "AĞILLI MƏHSUL AXTARIŞI", "АҚЫЛДЫ ТАУАР ІЗДЕУ");
        AddAll("SmartSearchHint", "Штрих-код, кириллица, латиница и неправильная раскладка", "Shtrixkod, kirill, lotin va noto'g'ri klaviatura", "Barcode, Cyrillic, Latin and wrong keyboard layout", "Barkod, Kiril, Latin ve yanlış klavye", "Barcode, Kyrillisch, Latein und falsches Tastaturlayout", "Code-barres, cyrillique, latin et mauvaise disposition", "Código, cirílico, latino y distribución incorrecta", "Codice, cirillico, latino e layout errato", "Ştrixkod, kiril, latın və səhv klaviatura", "Штрихкод, кирилл, латын және қате пернетақта");
        // Contains arrows and bullets but no " — ", so only Translate's exact first pass can match
        // it.
        AddAll("SmartSearchKeyboardHint", "↑ ↓ выбрать  •  Enter добавить  •  Esc закрыть  •  F2 очистить", "↑ ↓ tanlash  •  Enter qo'shish  •  Esc yopish  •  F2 tozalash", "↑ ↓ select  •  Enter add  •  Esc close  •  F2 clear", "↑ ↓ seç  •  Enter ekle  •  Esc kapat  •  F2 temizle", "↑ ↓ wählen  •  Enter hinzufügen  •  Esc schließen  •  F2 leeren", "↑ ↓ choisir  •  Entrée ajouter  •  Échap fermer  •  F2 effacer", "↑ ↓ elegir  •  Enter añadir  •  Esc cerrar  •  F2 limpiar", "↑ ↓ seleziona  •  Invio aggiungi  •  Esc chiudi  •  F2 pulisci", "↑ ↓ seç  •  Enter əlavə et  •  Esc bağla  •  F2 təmizlə", "↑ ↓ таңдау  •  Enter қосу  •  Esc жабу  •  F2 тазалау");
        AddAll("BarcodePattern", "Штрих-код: {0}", "Shtrixkod: {0}", "Barcode: {0}", "Barkod: {0}", "Barcode: {0}", "Code-barres : {0}", "Código: {0}", "Codice: {0}", "Ştrixkod: {0}", "Штрихкод: {0}");
        AddAll("StockPattern", "Остаток: {0}", "Qoldiq: {0}", "Stock: {0}", "Stok: {0}", "Bestand: {0}", "Stock : {0}", "Stock: {0}", "Scorte: {0}", "Qalıq: {0}", "Қалдық: {0}");
        AddAll("FavoriteProductsTitle", "ИЗБРАННЫЕ ТОВАРЫ", "SEVIMLI MAHSULOTLAR", "FAVORITE PRODUCTS", "FAVORİ ÜRÜNLER", "FAVORITEN", "PRODUITS FAVORIS", "PRODUCTOS FAVORITOS", "PRODOTTI PREFERITI", "SEÇİLMİŞ MƏHSULLAR", "ТАҢДАУЛЫ ТАУАРЛАР");
        // The limit 6 is literal text in all ten languages of these favorite entries; nothing here
        // derives it from a setting or constant.
        AddAll("FavoriteProductsEmpty", "Выберите до 6 товаров на складе кнопкой «В избранное».", "Omborda «Sevimlilarga» tugmasi bilan 6 tagacha mahsulot tanlang.", "Choose up to 6 products in Inventory with the Favorite button.", "Stok bölümünde Favori düğmesiyle en fazla 6 ürün seçin.", "Wählen Sie im Lager mit „Favorit“ bis zu 6 Produkte aus.", "Choisissez jusqu’à 6 articles dans le stock avec le bouton Favori.", "Elija hasta 6 productos en el inventario con el botón Favorito.", "Scegli fino a 6 prodotti nel magazzino con il pulsante Preferito.", "Anbarda Seçilmiş düyməsi ilə 6-dək məhsul seçin.", "Қоймада Таңдаулы түймесімен 6 тауарға дейін таңдаңыз.");
        AddAll("FavoriteProductsHelp", "Выбранные товары появятся на главном экране кассы.", "Tanlangan mahsulotlar kassaning bosh ekranida ko‘rinadi.", "Selected products appear on the main checkout screen.", "Seçilen ürünler ana kasa ekranında görünür.", "Ausgewählte Produkte erscheinen auf dem Kassen-Hauptbildschirm.", "Les articles choisis apparaissent sur l’écran principal de caisse.", "Los productos elegidos aparecen en la pantalla principal de caja.", "I prodotti scelti appaiono nella schermata principale della cassa.", "Seçilən məhsullar kassanın əsas ekranında görünür.", "Таңдалған тауарлар кассаның негізгі экранында көрінеді.");
        AddAll("AddToFavorites", "В избранное", "Sevimlilarga", "Add favorite", "Favoriye ekle", "Als Favorit", "Ajouter favori", "Añadir favorito", "Aggiungi preferito", "Seçilmişlərə", "Таңдаулыға");
        AddAll("RemoveFromFavorites", "Убрать", "Olib tashla", "Remove", "Kaldır", "Entfernen", "Retirer", "Quitar", "Rimuovi", "Sil", "Алып тастау");
        AddAll("FavoritesLimit", "Можно выбрать не больше 6 избранных товаров.", "Ko‘pi bilan 6 ta sevimli mahsulot tanlash mumkin.", "You can select up to 6 favorite products.", "En fazla 6 favori ürün seçebilirsiniz.", "Sie können höchstens 6 Favoriten auswählen.", "Vous pouvez choisir jusqu’à 6 produits favoris.", "Puede elegir hasta 6 productos favoritos.", "Puoi scegliere fino a 6 prodotti preferiti.", "Ən çox 6 seçilmiş məhsul seçmək olar.", "Ең көбі 6 таңдаулы тауар таңдауға болады.");
        AddAll("FavoriteStockShort", "Ост.: {0}", "Qold.: {0}", "Stock: {0}", "Stok: {0}", "Best.: {0}", "Stock : {0}", "Stock: {0}", "Scorte: {0}", "Qalıq: {0}", "Қалд.: {0}");
        AddAll("CalculatorTitle", "КАЛЬКУЛЯТОР", "KALKULYATOR", "CALCULATOR", "HESAP MAKİNESİ", "RECHNER", "CALCULATRICE", "CALCULADORA", "CALCOLATRICE", "KALKULYATOR", "КАЛЬКУЛЯТОР");
        AddAll("CalculatorHelp", "Быстрые расчёты прямо на кассе", "Kassada tez hisob-kitob", "Quick calculations at checkout", "Kasada hızlı hesaplama", "Schnelle Berechnungen an der Kasse", "Calculs rapides à la caisse", "Cálculos rápidos en caja", "Calcoli rapidi alla cassa", "Kassada sürətli hesablamalar", "Кассадағы жылдам есеп");
        AddAll("CalculatorCartTotal", "СУММА ТЕКУЩЕЙ КОРЗИНЫ", "JORIY SAVAT SUMMASI", "CURRENT CART TOTAL", "MEVCUT SEPET TOPLAMI", "AKTUELLER WARENKORBWERT", "TOTAL DU PANIER ACTUEL", "TOTAL DE LA CESTA", "TOTALE CARRELLO", "CARİ SƏBƏT MƏBLƏĞİ", "АҒЫМДАҒЫ СЕБЕТ СОМАСЫ");
        AddAll("CalculatorUseCartTotal", "ВСТАВИТЬ", "QO'YISH", "USE TOTAL", "TOPLAMI KULLAN", "ÜBERNEHMEN", "UTILISER", "USAR TOTAL", "USA TOTALE", "İSTİFADƏ ET", "ҚОЮ");
        AddAll("CalculatorError", "Ошибка", "Xato", "Error", "Hata", "Fehler", "Erreur", "Error", "Errore", "Xəta", "Қате");
        AddAll("CalculatorShortcutHelp", "F8 — открыть встроенный калькулятор", "F8 — ichki kalkulyatorni ochish", "F8 — open the built-in calculator", "F8 — hesap makinesini aç", "F8 — Rechner öffnen", "F8 — ouvrir la calculatrice", "F8 — abrir la calculadora", "F8 — apri la calcolatrice", "F8 — kalkulyatoru aç", "F8 — калькуляторды ашу");
        AddAll("ModernCheckoutShortcutHelp", "F9 — открыть оплату наличными, картой или смешанно", "F9 — naqd, karta yoki aralash to'lovni ochish", "F9 — open cash, card, or mixed payment", "F9 — nakit, kart veya karma ödemeyi aç", "F9 — Bar-, Karten- oder Mischzahlung öffnen", "F9 — ouvrir le paiement espèces, carte ou mixte", "F9 — abrir pago en efectivo, tarjeta o mixto", "F9 — apri pagamento contanti, carta o misto", "F9 — nağd, kart və ya qarışıq ödənişi aç", "F9 — қолма-қол, карта немесе аралас төлемді ашу");
        // Tooltips of the stock window (ProductsWindow.ConfigureModernTooltips and its search box).
        AddAll("StockSearchTooltip", "Поиск по названию или штрихкоду (Ctrl+F)", "Nomi yoki shtrix-kodi bo'yicha qidirish (Ctrl+F)", "Search by name or barcode (Ctrl+F)", "Ada veya barkoda göre ara (Ctrl+F)", "Nach Name oder Barcode suchen (Strg+F)", "Rechercher par nom ou code-barres (Ctrl+F)", "Buscar por nombre o código de barras (Ctrl+F)", "Cerca per nome o codice a barre (Ctrl+F)", "Ad və ya barkoda görə axtar (Ctrl+F)", "Атауы немесе штрихкоды бойынша іздеу (Ctrl+F)");
        AddAll("StockRefreshTooltip", "Обновить склад (F5)", "Omborni yangilash (F5)", "Refresh stock (F5)", "Stoku yenile (F5)", "Lager aktualisieren (F5)", "Actualiser le stock (F5)", "Actualizar inventario (F5)", "Aggiorna magazzino (F5)", "Anbarı yenilə (F5)", "Қойманы жаңарту (F5)");
        AddAll("StockAddTooltip", "Добавить товар (Insert)", "Tovar qo'shish (Insert)", "Add product (Insert)", "Ürün ekle (Insert)", "Produkt hinzufügen (Einfg)", "Ajouter un produit (Inser)", "Añadir producto (Insert)", "Aggiungi prodotto (Ins)", "Məhsul əlavə et (Insert)", "Тауар қосу (Insert)");
        AddAll("StockEditTooltip", "Изменить выбранный товар (Enter)", "Tanlangan tovarni tahrirlash (Enter)", "Edit the selected product (Enter)", "Seçili ürünü düzenle (Enter)", "Ausgewähltes Produkt bearbeiten (Enter)", "Modifier le produit sélectionné (Entrée)", "Editar el producto seleccionado (Enter)", "Modifica il prodotto selezionato (Invio)", "Seçilmiş məhsulu redaktə et (Enter)", "Таңдалған тауарды өзгерту (Enter)");
        AddAll("StockDeleteTooltip", "Удалить выбранный товар (Delete)", "Tanlangan tovarni o'chirish (Delete)", "Delete the selected product (Delete)", "Seçili ürünü sil (Delete)", "Ausgewähltes Produkt löschen (Entf)", "Supprimer le produit sélectionné (Suppr)", "Eliminar el producto seleccionado (Supr)", "Elimina il prodotto selezionato (Canc)", "Seçilmiş məhsulu sil (Delete)", "Таңдалған тауарды жою (Delete)");
        AddAll("ClearSearchTooltip", "Очистить поиск", "Qidiruvni tozalash", "Clear search", "Aramayı temizle", "Suche leeren", "Effacer la recherche", "Borrar búsqueda", "Cancella ricerca", "Axtarışı təmizlə", "Іздеуді тазарту");
    }

    /// <summary>
    /// An existing array shorter than ten counts as absent. Extra data must hold at least seven
    /// texts, read in order as the Turkish-to-Kazakh slots 3 to 9. With fewer, or none, the English
    /// text fills all seven. A later Add for the same key finds this call's ten-slot array and
    /// keeps its slots 3 to 9.
    /// </summary>
    private static void Add(string key, string russian, string uzbek, string english)
    {
        // Keep existing translations for the other languages when they are present.
        if (Values.TryGetValue(key, out var existing) && existing is not null && existing.Length >= LanguageCodes.Length)
            Values[key] = new[] { russian, uzbek, english, existing[3], existing[4], existing[5], existing[6], existing[7], existing[8], existing[9] };
        else if (UiLocalizationExtraData.TryGet(key, out var extra) && extra is not null && extra.Length >= 7)
            Values[key] = new[] { russian, uzbek, english, extra[0], extra[1], extra[2], extra[3], extra[4], extra[5], extra[6] };
        else Values[key] = new[] { russian, uzbek, english, english, english, english, english, english, english, english };
    }

    /// <summary>
    /// Overwrites the entry unconditionally, whatever was seeded. The ten arguments must follow
    /// LanguageCodes order, because T, CurrencyText and the fallbacks read positions, not names.
    /// </summary>
    private static void AddAll(string key, string russian, string uzbek, string english, string turkish, string german, string french, string spanish, string italian, string azerbaijani, string kazakh)
    {
        Values[key] = new[] { russian, uzbek, english, turkish, german, french, spanish, italian, azerbaijani, kazakh };
    }
}
