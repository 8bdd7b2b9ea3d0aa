/*
 * Checks ProductSearchIndex on three fixed products. Update loads them, and Search ranks matches
 * for free text or barcode pieces, returning at most the given count. FindExactBarcode looks up a
 * single barcode.
 */
using AlnoNor.Models;
using AlnoNor.Services;

namespace AlnoNor.Tests;

public class ProductSearchIndexTests
{
    private static readonly Product Milk = new() { Id = 1, Name = "Молоко Домик", Barcode = "4780000000012", Quantity = 8 };
    private static readonly Product Cola = new() { Id = 2, Name = "Coca Cola Zero", Barcode = "4780000000029", Quantity = 5 };
    private static readonly Product Chips = new() { Id = 3, Name = "Чипсы Lays", Barcode = "4780000000036", Quantity = 10 };

    private static ProductSearchIndex Index()
    {
        var index = new ProductSearchIndex();
        // Out of order, so the results depend on the ranking and not on the order added.
        index.Update(new[] { Chips, Milk, Cola });
        return index;
    }

    /// <summary>
    /// Each form of query must rank the expected product first: transliterated, Cyrillic, split or
    /// joined words, changed case, a full barcode or its last digits.
    /// </summary>
    [Theory]
    [InlineData("moloko", 1)]
    [InlineData("vjkjrj", 1)]
    [InlineData("молоко", 1)]
    [InlineData("кока кола", 2)]
    [InlineData("cocacola", 2)]
    [InlineData("CHIPS lays", 3)]
    [InlineData("4780000000029", 2)]
    [InlineData("0000036", 3)]
    public void QueryFindsTheProductFirst(string query, int expectedId)
    {
        Assert.Equal(expectedId, Index().Search(query, 10).First().Id);
    }

    [Fact]
    public void BarcodePrefixListsEveryMatchAndLimitCuts()
    {
        var index = Index();

        // All three barcodes start with 4780, so the limit alone decides the count. A limit of
        // zero, or a query of only punctuation, returns nothing.
        Assert.Equal(3, index.Search("4780", 10).Count);
        Assert.Equal(2, index.Search("4780", 2).Count);
        Assert.Empty(index.Search("4780", 0));
        Assert.Empty(index.Search(" - !", 10));
    }

    [Fact]
    public void ExactBarcodeIgnoresSpacesAndHyphens()
    {
        var index = Index();

        Assert.Same(Milk, index.FindExactBarcode(" 4780-0000-00012 "));
        // A barcode one digit short is not an exact match.
        Assert.Null(index.FindExactBarcode("478000000001"));
    }
}
