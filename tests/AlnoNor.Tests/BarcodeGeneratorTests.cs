/*
 * Checks GenerateUniqueNumericCode, which takes a digit count and a test for codes already in use:
 * the code must be numeric, of that length, not start with 0 and not be in use, and the call must
 * fail when every code is taken or the length is unsupported.
 */
using AlnoNor.Services;

namespace AlnoNor.Tests;

public class BarcodeGeneratorTests
{
    [Theory]
    [InlineData(4, "1000")]
    [InlineData(6, "100000")]
    public void GeneratedCodeIsNumericOfTheLengthAndUnused(int digits, string used)
    {
        string code = BarcodeGeneratorService.GenerateUniqueNumericCode(digits, value => value == used);

        Assert.True(BarcodeGeneratorService.IsNumericCode(code, digits));
        Assert.NotEqual(used, code);
        Assert.NotEqual('0', code[0]);
    }

    [Fact]
    public void LastFreeCodeIsFound()
    {
        // Every 4-digit code except 5555 counts as used, so 5555 is the only answer the generator
        // may give.
        Assert.Equal("5555", BarcodeGeneratorService.GenerateUniqueNumericCode(4, value => value != "5555"));
    }

    [Fact]
    public void FullRangeAndUnsupportedLengthAreRefused()
    {
        Assert.Throws<InvalidOperationException>(() => BarcodeGeneratorService.GenerateUniqueNumericCode(4, _ => true));
        // Length 5 is refused even with no code in use, while 4 and 6 are accepted in the theory
        // above.
        Assert.Throws<ArgumentOutOfRangeException>(() => BarcodeGeneratorService.GenerateUniqueNumericCode(5, _ => false));
    }
}
