/*
 * Keeps an in-memory list of products with precomputed search keys and answers barcode and fuzzy
 * name queries from it. Update rebuilds that list, so it must run before any lookup, and both
 * lookups then scan every entry. Names and queries go through the same variant builder, which
 * normalizes text, swaps Latin and Russian keyboard layouts, transliterates both ways and adds
 * copies without spaces, so both sides can be compared with plain ordinal string tests. Search
 * ranks each hit with a numeric score, where lower is better.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using AlnoNor.Models;

namespace AlnoNor.Services;

public sealed class ProductSearchIndex
{
    /// <summary>
    /// Filled only by Update, in the order the products were given; the lookups read it and never
    /// change it.
    /// </summary>
    private readonly List<IndexedProduct> items = new();

    public void Update(IEnumerable<Product> products)
    {
        // The index is replaced wholesale, so products left out of a later call disappear from
        // results.
        items.Clear();
        // A null sequence clears the index, and null entries are skipped rather than stored.
        foreach (var product in products ?? Enumerable.Empty<Product>())
        {
            if (product == null) continue;
            items.Add(new IndexedProduct
            {
                Product = product,
                Barcode = NormalizeBarcode(product.Barcode),
                NameVariants = BuildVariants(product.Name).ToArray()
            });
        }
    }

    /// <summary>
    /// Barcode lookup without building fuzzy name variants.
    /// </summary>
    public Product? FindExactBarcode(string barcode)
    {
        string normalized = NormalizeBarcode(barcode);
        if (normalized.Length == 0) return null;
        // On duplicate barcodes the product given first to Update wins.
        return items.FirstOrDefault(item => string.Equals(item.Barcode, normalized, StringComparison.Ordinal))?.Product;
    }

    /// <summary>
    /// Searches by barcode prefix/contains and by keyboard-layout/transliteration tolerant name matching.
    /// Examples: "молоко" finds "moloko"; "vjkjrj" finds "молоко"; "кока" finds "Coca Cola".
    /// </summary>
    public List<Product> Search(string query, int limit)
    {
        // A zero or negative limit returns an empty list without scanning anything.
        if (limit <= 0) return new List<Product>();

        // The same raw query is tried both as a barcode and as a name, so "4780-0000" can match a
        // barcode while "moloko" can match a name.
        string barcodeQuery = NormalizeBarcode(query);
        var queryVariants = BuildVariants(query).ToArray();
        // A query made only of spaces, hyphens or punctuation reduces to nothing on both paths and
        // returns no results.
        if (barcodeQuery.Length == 0 && queryVariants.Length == 0) return new List<Product>();

        // Every item is scored; int.MaxValue means no match. Ties on score are ordered by name,
        // ignoring case under the current culture.
        return items
            .Select(item => new { Item = item, Score = Score(item, barcodeQuery, queryVariants) })
            .Where(match => match.Score < int.MaxValue)
            .OrderBy(match => match.Score)
            .ThenBy(match => match.Item.Product.Name, StringComparer.CurrentCultureIgnoreCase)
            .Take(limit)
            .Select(match => match.Item.Product)
            .ToList();
    }

    /// <summary>
    /// Returns the best rank across all tests: 0 exact barcode, 8 barcode prefix, 16 barcode
    /// substring, 20 exact name variant, 28 name prefix, 34 all query words present, 42 name
    /// substring.
    /// </summary>
    private static int Score(IndexedProduct item, string barcodeQuery, string[] queryVariants)
    {
        int best = int.MaxValue;
        if (barcodeQuery.Length > 0 && item.Barcode.Length > 0)
        {
            // An exact barcode hit cannot be beaten, so the name checks are skipped.
            if (string.Equals(item.Barcode, barcodeQuery, StringComparison.Ordinal)) return 0;
            // The substring test below needs at least three characters, so a one- or two-digit
            // query does not match almost every barcode.
            if (item.Barcode.StartsWith(barcodeQuery, StringComparison.Ordinal)) best = 8;
            else if (barcodeQuery.Length >= 3 && item.Barcode.Contains(barcodeQuery, StringComparison.Ordinal)) best = 16;
        }

        foreach (var queryVariant in queryVariants)
        {
            if (queryVariant.Length == 0) continue;
            string[] queryTerms = queryVariant.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string name in item.NameVariants)
            {
                // Each query variant is compared with each stored name variant, so "moloko"
                // against "moloko domik" (the transliteration of "Молоко Домик") gives 28.
                if (string.Equals(name, queryVariant, StringComparison.Ordinal)) best = Math.Min(best, 20);
                else if (name.StartsWith(queryVariant, StringComparison.Ordinal)) best = Math.Min(best, 28);
                else if (queryVariant.Length >= 2 && name.Contains(queryVariant, StringComparison.Ordinal)) best = Math.Min(best, 42);

                // Handles words that match out of order or with extra letters: "chips lays" is not
                // a prefix of "chipsy lays", but both words occur in it, so it scores 34.
                if (queryTerms.Length > 1 && queryTerms.All(term => name.Contains(term, StringComparison.Ordinal)))
                    best = Math.Min(best, 34);
            }
        }
        return best;
    }

    /// <summary>
    /// Normalizes the text, adds its keyboard-swapped form, then transliterates each of those both
    /// ways. Finally it adds a copy of every variant with the spaces removed. Each loop iterates
    /// over a ToArray snapshot because it adds to the set it reads.
    /// </summary>
    private static IEnumerable<string> BuildVariants(string? value)
    {
        var variants = new HashSet<string>(StringComparer.Ordinal);
        AddVariant(variants, NormalizeText(value));
        string normalized = NormalizeText(value);
        AddVariant(variants, SwapKeyboardLayout(normalized));
        foreach (string variant in variants.ToArray())
        {
            AddVariant(variants, CyrillicToLatin(variant));
            AddVariant(variants, LatinToCyrillic(variant));
        }
        foreach (string variant in variants.ToArray()) AddVariant(variants, variant.Replace(" ", string.Empty));
        return variants;
    }

    /// <summary>
    /// Normalizes each candidate again, which turns punctuation left by the keyboard swap into
    /// spaces and drops results that end up empty.
    /// </summary>
    private static void AddVariant(HashSet<string> variants, string? value)
    {
        string normalized = NormalizeText(value);
        if (normalized.Length > 0) variants.Add(normalized);
    }

    /// <summary>
    /// Strips whitespace and hyphens and upper-cases the rest, so "4780-0000-00012" becomes
    /// "4780000000012".
    /// </summary>
    private static string NormalizeBarcode(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return string.Empty;
        var sb = new StringBuilder();
        foreach (char ch in value.Trim())
        {
            if (char.IsWhiteSpace(ch) || ch == '-') continue;
            sb.Append(char.ToUpperInvariant(ch));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Returns lower-case letters and digits, with each run of other characters collapsed into a
    /// single inner space.
    /// </summary>
    private static string NormalizeText(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return string.Empty;
        string lower = value.Trim().ToLowerInvariant().Replace('ё', 'е');
        // FormD splits accented letters so the marks can be dropped below: "café" becomes "cafe",
        // and й also becomes и.
        string normalized = lower.Normalize(NormalizationForm.FormD);
        var sb = new StringBuilder();
        bool previousSpace = false;
        foreach (char ch in normalized)
        {
            if (CharUnicodeInfo.GetUnicodeCategory(ch) == UnicodeCategory.NonSpacingMark) continue;
            if (char.IsLetterOrDigit(ch))
            {
                sb.Append(ch);
                previousSpace = false;
                continue;
            }
            if (!previousSpace && sb.Length > 0)
            {
                sb.Append(' ');
                previousSpace = true;
            }
        }
        return sb.ToString().Trim();
    }

    /// <summary>
    /// Maps each key between the Latin and Russian layouts, so "vjkjrj" typed in the wrong layout
    /// becomes "молоко". Punctuation keys never arrive here because the input is already
    /// normalized.
    /// </summary>
    private static string SwapKeyboardLayout(string value)
    {
        const string latin = "qwertyuiop[]asdfghjkl;'zxcvbnm,.`";
        const string russian = "йцукенгшщзхъфывапролджэячсмитьбюе";
        var sb = new StringBuilder(value.Length);
        foreach (char ch in value)
        {
            int latinIndex = latin.IndexOf(ch);
            if (latinIndex >= 0) { sb.Append(russian[latinIndex]); continue; }
            int russianIndex = russian.IndexOf(ch);
            sb.Append(russianIndex >= 0 ? latin[russianIndex] : ch);
        }
        return sb.ToString();
    }

    /// <summary>
    /// ъ and ь are dropped, and characters with no case, including Latin letters and digits, pass
    /// through unchanged.
    /// </summary>
    private static string CyrillicToLatin(string value)
    {
        var sb = new StringBuilder(value.Length * 2);
        foreach (char ch in value)
        {
            switch (ch)
            {
                case 'ъ': case 'ь': break;
                case 'а': sb.Append('a'); break;
                case 'б': sb.Append('b'); break;
                case 'в': sb.Append('v'); break;
                case 'г': sb.Append('g'); break;
                case 'д': sb.Append('d'); break;
                case 'е': sb.Append('e'); break;
                case 'ж': sb.Append("zh"); break;
                case 'з': sb.Append('z'); break;
                case 'и': sb.Append('i'); break;
                case 'й': sb.Append('y'); break;
                case 'к': sb.Append('k'); break;
                case 'л': sb.Append('l'); break;
                case 'м': sb.Append('m'); break;
                case 'н': sb.Append('n'); break;
                case 'о': sb.Append('o'); break;
                case 'п': sb.Append('p'); break;
                case 'р': sb.Append('r'); break;
                case 'с': sb.Append('s'); break;
                case 'т': sb.Append('t'); break;
                case 'у': sb.Append('u'); break;
                case 'ф': sb.Append('f'); break;
                case 'х': sb.Append("kh"); break;
                case 'ц': sb.Append("ts"); break;
                case 'ч': sb.Append("ch"); break;
                case 'ш': sb.Append("sh"); break;
                case 'щ': sb.Append("shch"); break;
                case 'ы': sb.Append('y'); break;
                case 'э': sb.Append('e'); break;
                case 'ю': sb.Append("yu"); break;
                case 'я': sb.Append("ya"); break;
                case 'ў': sb.Append('u'); break;
                case 'қ': sb.Append('q'); break;
                case 'ғ': sb.Append("gh"); break;
                case 'ҳ': sb.Append('h'); break;
                default: sb.Append(ch); break;
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Longer letter groups are tested first so that "shch" is not read as "sh" followed by "ch".
    /// Each skip adds one less than the group length because the loop adds the last one.
    /// </summary>
    private static string LatinToCyrillic(string value)
    {
        var sb = new StringBuilder(value.Length);
        for (int i = 0; i < value.Length; i++)
        {
            string rest = value[i..];
            if (rest.StartsWith("shch", StringComparison.Ordinal)) { sb.Append('щ'); i += 3; continue; }
            if (rest.StartsWith("sch", StringComparison.Ordinal)) { sb.Append('щ'); i += 2; continue; }
            if (rest.StartsWith("zh", StringComparison.Ordinal)) { sb.Append('ж'); i += 1; continue; }
            if (rest.StartsWith("kh", StringComparison.Ordinal)) { sb.Append('х'); i += 1; continue; }
            if (rest.StartsWith("ts", StringComparison.Ordinal)) { sb.Append('ц'); i += 1; continue; }
            if (rest.StartsWith("ch", StringComparison.Ordinal)) { sb.Append('ч'); i += 1; continue; }
            if (rest.StartsWith("sh", StringComparison.Ordinal)) { sb.Append('ш'); i += 1; continue; }
            if (rest.StartsWith("yu", StringComparison.Ordinal)) { sb.Append('ю'); i += 1; continue; }
            if (rest.StartsWith("ya", StringComparison.Ordinal)) { sb.Append('я'); i += 1; continue; }
            if (rest.StartsWith("yo", StringComparison.Ordinal)) { sb.Append('е'); i += 1; continue; }
            char ch = value[i];
            switch (ch)
            {
                case 'a': sb.Append('а'); break;
                case 'b': sb.Append('б'); break;
                // A c before a, o or u becomes к, otherwise с, so "coca cola" becomes "кока кола"
                // and the query "кока кола" is a prefix of that name.
                case 'c': sb.Append(i + 1 < value.Length && (value[i + 1] == 'a' || value[i + 1] == 'o' || value[i + 1] == 'u') ? 'к' : 'с'); break;
                case 'd': sb.Append('д'); break;
                case 'e': sb.Append('е'); break;
                case 'f': sb.Append('ф'); break;
                case 'g': sb.Append('г'); break;
                case 'h': sb.Append('х'); break;
                case 'i': sb.Append('и'); break;
                case 'j': sb.Append('й'); break;
                case 'k': sb.Append('к'); break;
                case 'l': sb.Append('л'); break;
                case 'm': sb.Append('м'); break;
                case 'n': sb.Append('н'); break;
                case 'o': sb.Append('о'); break;
                case 'p': sb.Append('п'); break;
                case 'q': sb.Append('к'); break;
                case 'r': sb.Append('р'); break;
                case 's': sb.Append('с'); break;
                case 't': sb.Append('т'); break;
                case 'u': sb.Append('у'); break;
                case 'v': sb.Append('в'); break;
                case 'w': sb.Append('в'); break;
                case 'x': sb.Append("кс"); break;
                case 'y': sb.Append('ы'); break;
                case 'z': sb.Append('з'); break;
                default: sb.Append(ch); break;
            }
        }
        return sb.ToString();
    }

    /// <summary>Small offline self-test.</summary>
    public static bool ValidateForTest()
    {
        // Checks barcode lookup with hyphens, transliteration, wrong keyboard layout,
        // Cyrillic-to-Latin matching, mixed case and multi-word matching, and exact barcode
        // search.
        var index = new ProductSearchIndex();
        var milk = new Product { Id = 1, Name = "Молоко Домик", Barcode = "4780000000012", Quantity = 8 };
        var cola = new Product { Id = 2, Name = "Coca Cola Zero", Barcode = "4780000000029", Quantity = 5 };
        var chips = new Product { Id = 3, Name = "Чипсы Lays", Barcode = "4780000000036", Quantity = 10 };
        index.Update(new[] { chips, milk, cola });
        return ReferenceEquals(index.FindExactBarcode("4780-0000-00012"), milk)
            && ReferenceEquals(index.Search("moloko", 10).FirstOrDefault(), milk)
            && ReferenceEquals(index.Search("vjkjrj", 10).FirstOrDefault(), milk)
            && ReferenceEquals(index.Search("кока кола", 10).FirstOrDefault(), cola)
            && ReferenceEquals(index.Search("CHIPS lays", 10).FirstOrDefault(), chips)
            && ReferenceEquals(index.Search("4780000000029", 10).FirstOrDefault(), cola);
    }

    /// <summary>
    /// Holds a product together with its normalized barcode and name variants, so a search does no
    /// per-item normalization.
    /// </summary>
    private sealed class IndexedProduct
    {
        public Product Product { get; set; }
        public string Barcode { get; set; }
        public string[] NameVariants { get; set; }
    }
}
