/*
 * Checks DiscountCalculatorService.CalculateAmount on a 100000 subtotal. The input is read as an
 * amount, with spaces between digits allowed. The result reports the discount, the total and
 * whether the discount was capped.
 */
using AlnoNor.Services;

namespace AlnoNor.Tests;

public class DiscountTests
{
    /// <summary>
    /// 250000 exceeds the subtotal, so the discount is cut to 100000, the total falls to 0 and
    /// WasLimited is set. Empty input means no discount.
    /// </summary>
    [Theory]
    [InlineData("15000", 15000, 85000, false)]
    [InlineData("15 000", 15000, 85000, false)]
    [InlineData("", 0, 100000, false)]
    [InlineData("250000", 100000, 0, true)]
    public void DiscountIsAnAmountCappedAtTheSubtotal(string input, int expectedDiscount, int expectedTotal, bool limited)
    {
        var result = DiscountCalculatorService.CalculateAmount(100000m, input);

        Assert.True(result.IsValid);
        Assert.Equal((expectedDiscount, expectedTotal, limited), ((int)result.DiscountAmount, (int)result.Total, result.WasLimited));
    }

    [Theory]
    [InlineData("-5")]
    [InlineData("abc")]
    public void UnreadableOrNegativeDiscountIsInvalid(string input)
    {
        var result = DiscountCalculatorService.CalculateAmount(100000m, input);

        // Invalid input leaves the discount at 0 and the subtotal unchanged.
        Assert.False(result.IsValid);
        Assert.Equal((0m, 100000m), (result.DiscountAmount, result.Total));
    }
}
