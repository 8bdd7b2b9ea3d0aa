/*
 * A four-function calculator. The number being typed is kept as an invariant-culture string, the
 * left operand as a decimal, and a flag says whether the next digit starts a new number. Operators
 * chain left to right with no precedence: 2 + 3 * 4 evaluates 2+3 when * is pressed, then gives 20
 * on Calculate. Dividing by zero or a decimal overflow resets everything and sets HasError, and
 * the next input clears it. DisplayText and ExpressionText format numbers in the UI culture.
 */
using System;
using System.Globalization;

namespace AlnoNor.Services;

public sealed class PosCalculatorEngine
{
    /// <summary>
    /// The current entry or result, always with "." as the separator, as Value parses it.
    /// </summary>
    private string input = "0";
    private decimal accumulator;
    /// <summary>
    /// Null when no operator is waiting; Calculate then does nothing.
    /// </summary>
    private string? pendingOperator;
    /// <summary>
    /// True after an operator or a result, so the next digit replaces input instead of appending to
    /// it.
    /// </summary>
    private bool startNewInput = true;

    public bool HasError { get; private set; }
    public string ExpressionText { get; private set; } = string.Empty;

    /// <summary>
    /// An input ending in ".", such as "12.", still parses as 12.
    /// </summary>
    public decimal Value =>
        decimal.TryParse(input, NumberStyles.Number, CultureInfo.InvariantCulture, out var value)
            ? value
            : 0m;

    public string DisplayText
    {
        get
        {
            if (HasError) return UiLocalizationService.T("CalculatorError");
            var trailingSeparator = input.EndsWith(".", StringComparison.Ordinal);
            // Formatting drops a trailing ".", so it is added back and "12." still shows the
            // separator while typing.
            // Typed fraction digits keep their count, so "1.0" still shows its trailing zero.
            var separatorIndex = input.IndexOf('.');
            // The number of typed fraction digits sets the "F" precision: "1.50" has a separator
            // at index 1 and length 4, so it formats as F2 and shows "1.50".
            var text = separatorIndex >= 0 && !trailingSeparator
                ? Value.ToString("F" + (input.Length - separatorIndex - 1).ToString(CultureInfo.InvariantCulture), UiLocalizationService.CurrentCulture)
                : Value.ToString("0.################", UiLocalizationService.CurrentCulture);
            if (trailingSeparator) text += UiLocalizationService.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            return text;
        }
    }

    /// <summary>
    /// Typing replaces a lone "0", so no leading zeros appear; once input reaches 20 characters,
    /// further digits are ignored.
    /// </summary>
    public void InputDigit(int digit)
    {
        if (digit < 0 || digit > 9) return;
        RecoverForInput();
        if (startNewInput || input == "0") input = digit.ToString(CultureInfo.InvariantCulture);
        else if (input.Length < 20) input += digit.ToString(CultureInfo.InvariantCulture);
        startNewInput = false;
    }

    public void InputDecimal()
    {
        RecoverForInput();
        if (startNewInput) input = "0";
        // A second separator is ignored; after an operator or result, typing the separator starts
        // "0.".
        if (!input.Contains(".", StringComparison.Ordinal) && input.Length < 20) input += ".";
        startNewInput = false;
    }

    /// <summary>
    /// Pressing another operator before typing a new number only replaces the pending one; the else
    /// branch just reloads accumulator from the current input. If Evaluate fails, the engine stays
    /// in its error state.
    /// </summary>
    public void ApplyOperator(string operation)
    {
        if (operation != "+" && operation != "-" && operation != "*" && operation != "/") return;
        if (HasError) Clear();
        if (!string.IsNullOrEmpty(pendingOperator) && !startNewInput)
        {
            if (!Evaluate(Value)) return;
        }
        else
        {
            accumulator = Value;
        }
        pendingOperator = operation;
        ExpressionText = Format(accumulator) + "  " + OperatorText(operation);
        startNewInput = true;
    }

    public void Calculate()
    {
        if (HasError || string.IsNullOrEmpty(pendingOperator)) return;
        var right = Value;
        // The expression is built before Evaluate, because Evaluate overwrites accumulator with
        // the result.
        var expression = Format(accumulator) + "  " + OperatorText(pendingOperator) + "  " + Format(right) + "  =";
        if (!Evaluate(right)) return;
        pendingOperator = null;
        ExpressionText = expression;
        startNewInput = true;
    }

    /// <summary>
    /// Works on the current entry: 500 * 10 % turns 10 into 0.1, and Calculate then gives 50.
    /// </summary>
    public void Percent()
    {
        if (HasError) Clear();
        SetInput(Value / 100m);
        startNewInput = false;
    }

    public void ToggleSign()
    {
        if (HasError) Clear();
        SetInput(-Value);
        startNewInput = false;
    }

    /// <summary>
    /// Does nothing right after an operator or result; a single digit or a lone sign with a digit,
    /// such as "-5", becomes "0".
    /// </summary>
    public void Backspace()
    {
        if (HasError) { Clear(); return; }
        if (startNewInput) return;
        if (input.Length <= 1 || (input.Length == 2 && input.StartsWith("-", StringComparison.Ordinal)))
            input = "0";
        else
            input = input[..^1];
    }

    /// <summary>
    /// Loads the value as a finished result with no pending operation, so the next digit replaces
    /// it.
    /// </summary>
    public void SetValue(decimal value)
    {
        HasError = false;
        ExpressionText = string.Empty;
        pendingOperator = null;
        accumulator = 0m;
        SetInput(value);
        startNewInput = true;
    }

    public void Clear()
    {
        input = "0";
        accumulator = 0m;
        pendingOperator = null;
        startNewInput = true;
        HasError = false;
        ExpressionText = string.Empty;
    }

    /// <summary>
    /// Returns false after setting the error state; decimal overflow in any operation is caught
    /// here.
    /// </summary>
    private bool Evaluate(decimal operand)
    {
        try
        {
            decimal result;
            switch (pendingOperator)
            {
                case "+": result = accumulator + operand; break;
                case "-": result = accumulator - operand; break;
                case "*": result = accumulator * operand; break;
                case "/":
                    if (operand == 0m) { SetError(); return false; }
                    result = accumulator / operand; break;
                // With no pending operator the operand itself becomes the result.
                default: result = operand; break;
            }
            accumulator = result;
            SetInput(result);
            return true;
        }
        catch (OverflowException)
        {
            SetError();
            return false;
        }
    }

    private void RecoverForInput()
    {
        if (HasError) Clear();
    }

    private void SetError()
    {
        HasError = true;
        input = "0";
        accumulator = 0m;
        pendingOperator = null;
        startNewInput = true;
        ExpressionText = string.Empty;
    }

    /// <summary>
    /// Keeps at most 16 fraction digits, so 1/3 is stored as "0.3333333333333333".
    /// </summary>
    private void SetInput(decimal value)
    {
        input = value.ToString("0.################", CultureInfo.InvariantCulture);
    }

    private static string Format(decimal value)
        => value.ToString("0.################", UiLocalizationService.CurrentCulture);

    /// <summary>
    /// Maps operators to the display symbols ×, ÷ and the minus sign; "+" stays as it is.
    /// </summary>
    private static string OperatorText(string operation)
        => operation switch { "*" => "×", "/" => "÷", "-" => "−", _ => operation };

    /// <summary>
    /// Runs 125+75=200, 500*10%=50, 1000/4=250, 12.5+0.5=13, then checks that 9/0 sets the error
    /// and that 8 with its sign toggled is -8.
    /// </summary>
    public static bool ValidateForTest()
    {
        var engine = new PosCalculatorEngine();
        engine.InputDigit(1); engine.InputDigit(2); engine.InputDigit(5);
        engine.ApplyOperator("+"); engine.InputDigit(7); engine.InputDigit(5);
        engine.Calculate();
        var additionWorks = engine.Value == 200m;

        engine.SetValue(500m); engine.ApplyOperator("*"); engine.InputDigit(1); engine.InputDigit(0);
        engine.Percent(); engine.Calculate();
        var percentWorks = engine.Value == 50m;

        engine.SetValue(1000m); engine.ApplyOperator("/"); engine.InputDigit(4); engine.Calculate();
        var divisionWorks = engine.Value == 250m;

        engine.Clear(); engine.InputDigit(1); engine.InputDigit(2); engine.InputDecimal(); engine.InputDigit(5);
        engine.ApplyOperator("+"); engine.InputDigit(0); engine.InputDecimal(); engine.InputDigit(5);
        engine.Calculate();
        var decimalWorks = engine.Value == 13m;

        engine.SetValue(9m); engine.ApplyOperator("/"); engine.InputDigit(0); engine.Calculate();
        var divideByZeroRejected = engine.HasError;

        engine.Clear(); engine.InputDigit(8); engine.ToggleSign();
        var signWorks = engine.Value == -8m && !engine.HasError;

        return additionWorks && percentWorks && divisionWorks && decimalWorks && divideByZeroRejected && signWorks;
    }
}
