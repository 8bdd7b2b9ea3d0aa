/*
 * Drives PosCalculatorEngine through strings of key presses and checks the shown value and the
 * error flag after the last key.
 */
using AlnoNor.Services;

namespace AlnoNor.Tests;

public class CalculatorEngineTests
{
    /// <summary>
    /// Presses the keys in order: digits, '.', the four operators, '=', '%', '±' for the sign,
    /// '&lt;' for backspace and 'C' for clear.
    /// </summary>
    private static PosCalculatorEngine Press(string keys)
    {
        var engine = new PosCalculatorEngine();
        foreach (char key in keys)
        {
            switch (key)
            {
                // Subtracting '0' turns the key into its digit, for example '7' - '0' = 7.
                case >= '0' and <= '9': engine.InputDigit(key - '0'); break;
                case '.': engine.InputDecimal(); break;
                case '=': engine.Calculate(); break;
                case '%': engine.Percent(); break;
                case '±': engine.ToggleSign(); break;
                case '<': engine.Backspace(); break;
                case 'C': engine.Clear(); break;
                // Any other key, such as + - * /, goes to ApplyOperator as a one-character string.
                default: engine.ApplyOperator(key.ToString()); break;
            }
        }
        return engine;
    }

    /// <summary>
    /// Operators run left to right with no precedence: in 2+3*4 the sum 5 is ready when * is
    /// pressed, then 5*4 = 20. Percent turns 10 into 0.1, so 500*10% is 50. A second operator in a
    /// row replaces the first, so 7-*2 is 14. Backspace on -5 leaves 0, not a lone sign. After 9/0
    /// fails, the digit 4 starts a new number and clears the error.
    /// </summary>
    [Theory]
    [InlineData("125+75=", "200")]
    [InlineData("500*10%=", "50")]
    [InlineData("1000/4=", "250")]
    [InlineData("12.5+0.5=", "13")]
    [InlineData("2+3*4=", "20")]
    [InlineData("2+3+", "5")]
    [InlineData("7-*2=", "14")]
    [InlineData("8±", "-8")]
    [InlineData("123<", "12")]
    [InlineData("5±<", "0")]
    [InlineData("9/0=4", "4")]
    public void KeysGiveTheValue(string keys, string expected)
    {
        var engine = Press(keys);

        Assert.False(engine.HasError);
        Assert.Equal(decimal.Parse(expected, System.Globalization.CultureInfo.InvariantCulture), engine.Value);
    }

    [Fact]
    public void DivisionByZeroIsAnError()
    {
        var engine = Press("9/0=");

        Assert.True(engine.HasError);
        // After a division by zero the engine shows 0 with HasError set.
        Assert.Equal(0m, engine.Value);
    }
}
