/*
 * Builds a fixed-size calculator window entirely in code, wrapped around one PosCalculatorEngine
 * that holds all calculation state. On-screen keys and the window-level key handler both call
 * engine methods and then call RefreshDisplay, which copies the engine's expression, display text
 * and error flag into the two display TextBlocks. A clamped cart total is shown and can be loaded
 * into the engine with one button. Colours are set as dynamic resource references, and every
 * button uses a template built in code.
 */
using AlnoNor.Services;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AlnoNor.Views;

public sealed class CalculatorWindow : Window
{
    /// <summary>
    /// Clamped to zero or more in the constructor; it decides whether the use-cart button is
    /// enabled and is what that button loads.
    /// </summary>
    private readonly decimal cartTotal;
    /// <summary>
    /// The engine keeps its own state and does not notify the window, so each caller must follow an
    /// engine call with RefreshDisplay.
    /// </summary>
    private readonly PosCalculatorEngine calculator = new();
    private readonly TextBlock expressionText;
    private readonly TextBlock resultText;
    /// <summary>
    /// Filled only by AddKey, so the use-cart button is not counted; the layout check expects 20
    /// keys: 4 top, three digit rows of 4, and 4 bottom.
    /// </summary>
    private readonly List<Button> keypadButtons = [];

    public CalculatorWindow(decimal cartTotal)
    {
        // A negative total becomes zero, e.g. -5m gives 0m, which later disables the use-cart
        // button.
        this.cartTotal = Math.Max(0m, cartTotal);
        Title = UiLocalizationService.T("CalculatorTitle");
        Width = 430;
        Height = 600;
        MinWidth = 430;
        MinHeight = 600;
        // Setting Min and Max equal to Width and Height, together with NoResize, pins the window
        // at 430 by 600.
        MaxWidth = 430;
        MaxHeight = 600;
        ResizeMode = ResizeMode.NoResize;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        UseLayoutRounding = true;
        SnapsToDevicePixels = true;
        TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
        TextOptions.SetTextRenderingMode(this, TextRenderingMode.ClearType);
        SetResourceReference(BackgroundProperty, "AppBackgroundBrush");

        // Rows are header, display, cart strip and keypad; only the last is star-sized, so the
        // keypad takes whatever height remains.
        var shell = new Grid();
        shell.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        shell.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        shell.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        shell.RowDefinitions.Add(new RowDefinition());

        var header = new Border
        {
            Padding = new Thickness(24, 18, 24, 16),
            BorderThickness = new Thickness(0, 0, 0, 1)
        };
        header.SetResourceReference(Border.BackgroundProperty, "PanelBrush");
        header.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        var headerStack = new StackPanel();
        var title = new TextBlock { Text = UiLocalizationService.T("CalculatorTitle"), FontSize = 22, FontWeight = FontWeights.Bold };
        title.SetResourceReference(TextBlock.ForegroundProperty, "InkBrush");
        var help = new TextBlock { Text = UiLocalizationService.T("CalculatorHelp"), FontSize = 12, Margin = new Thickness(0, 4, 0, 0) };
        help.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
        headerStack.Children.Add(title);
        headerStack.Children.Add(help);
        header.Child = headerStack;
        shell.Children.Add(header);

        var displayBorder = new Border
        {
            Margin = new Thickness(20, 16, 20, 10),
            Padding = new Thickness(18, 13, 18, 13),
            CornerRadius = new CornerRadius(14),
            BorderThickness = new Thickness(1)
        };
        displayBorder.SetResourceReference(Border.BackgroundProperty, "PanelBrush");
        displayBorder.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        var display = new StackPanel();
        // The fixed height keeps a line reserved for the expression even when it is empty.
        expressionText = new TextBlock { FontSize = 12, Height = 20, TextAlignment = TextAlignment.Right };
        expressionText.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
        resultText = new TextBlock { FontSize = 34, FontWeight = FontWeights.Bold, TextAlignment = TextAlignment.Right, TextTrimming = TextTrimming.CharacterEllipsis };
        resultText.SetResourceReference(TextBlock.ForegroundProperty, "InkBrush");
        display.Children.Add(expressionText);
        display.Children.Add(resultText);
        displayBorder.Child = display;
        Grid.SetRow(displayBorder, 1);
        shell.Children.Add(displayBorder);

        var cartBorder = new Border
        {
            Margin = new Thickness(20, 0, 20, 10),
            Padding = new Thickness(13, 9, 9, 9),
            CornerRadius = new CornerRadius(11),
            BorderThickness = new Thickness(1)
        };
        cartBorder.SetResourceReference(Border.BackgroundProperty, "InputBrush");
        cartBorder.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        var cartGrid = new Grid();
        cartGrid.ColumnDefinitions.Add(new ColumnDefinition());
        cartGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var cartText = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        var cartLabel = new TextBlock { Text = UiLocalizationService.T("CalculatorCartTotal"), FontSize = 11, FontWeight = FontWeights.Bold };
        cartLabel.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
        var cartValue = new TextBlock { Text = AppSettingsService.FormatMoney(this.cartTotal), FontSize = 15, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 2, 0, 0) };
        cartValue.SetResourceReference(TextBlock.ForegroundProperty, "InkBrush");
        cartText.Children.Add(cartLabel);
        cartText.Children.Add(cartValue);
        cartGrid.Children.Add(cartText);
        var useCartButton = CreateButton(UiLocalizationService.T("CalculatorUseCartTotal"), "BrandButtonBrush", Brushes.White);
        useCartButton.Width = 118;
        // Only a positive total enables the button; at zero the template's disabled trigger dims
        // it.
        useCartButton.IsEnabled = this.cartTotal > 0m;
        useCartButton.Click += (_, _) =>
        {
            // Replaces the engine's current value with the cart total; the refresh is needed
            // because the click does not go through AddKey.
            calculator.SetValue(this.cartTotal);
            RefreshDisplay();
        };
        Grid.SetColumn(useCartButton, 1);
        cartGrid.Children.Add(useCartButton);
        cartBorder.Child = cartGrid;
        Grid.SetRow(cartBorder, 2);
        shell.Children.Add(cartBorder);

        var keypad = new Grid { Margin = new Thickness(16, 0, 16, 16) };
        // A 5-by-4 grid of equal star cells holds the 20 keys.
        for (var index = 0; index < 5; index++)
            keypad.RowDefinitions.Add(new RowDefinition());
        for (var index = 0; index < 4; index++)
            keypad.ColumnDefinitions.Add(new ColumnDefinition());

        AddKey(keypad, 0, 0, "C", "PanelBrush", null, calculator.Clear);
        AddKey(keypad, 0, 1, "⌫", "SelectionBrush", null, calculator.Backspace);
        AddKey(keypad, 0, 2, "%", "PanelBrush", null, calculator.Percent);
        AddKey(keypad, 0, 3, "÷", "SelectionBrush", null, () => calculator.ApplyOperator("/"));
        AddDigitRow(keypad, 1, 7, 8, 9, "×", "*");
        AddDigitRow(keypad, 2, 4, 5, 6, "−", "-");
        AddDigitRow(keypad, 3, 1, 2, 3, "+", "+");
        AddKey(keypad, 4, 0, "±", "PanelBrush", null, calculator.ToggleSign);
        AddKey(keypad, 4, 1, "0", "PanelBrush", null, () => calculator.InputDigit(0));
        // The key label follows the current UI culture's separator, such as a comma in cultures
        // that use one, while the action is always InputDecimal.
        AddKey(keypad, 4, 2, UiLocalizationService.CurrentCulture.NumberFormat.NumberDecimalSeparator, "PanelBrush", null, calculator.InputDecimal);
        AddKey(keypad, 4, 3, "=", "BrandButtonBrush", Brushes.White, calculator.Calculate);

        Grid.SetRow(keypad, 3);
        shell.Children.Add(keypad);
        Content = shell;

        // PreviewKeyDown tunnels, so the window sees keys before the focused element; handled keys
        // are marked so the focused button does not also act on them.
        PreviewKeyDown += CalculatorKeyDown;
        // The display is filled once during construction and again on Loaded.
        Loaded += (_, _) => RefreshDisplay();
        RefreshDisplay();
    }

    /// <summary>
    /// Each lambda captures its own parameter, so every button sends its own digit and the fourth
    /// column sends the operator string, not the shown symbol.
    /// </summary>
    private void AddDigitRow(Grid grid, int row, int first, int second, int third, string operationText, string operation)
    {
        AddKey(grid, row, 0, first.ToString(), "PanelBrush", null, () => calculator.InputDigit(first));
        AddKey(grid, row, 1, second.ToString(), "PanelBrush", null, () => calculator.InputDigit(second));
        AddKey(grid, row, 2, third.ToString(), "PanelBrush", null, () => calculator.InputDigit(third));
        AddKey(grid, row, 3, operationText, "SelectionBrush", null, () => calculator.ApplyOperator(operation));
    }

    /// <summary>
    /// Every keypad button runs its engine action and then refreshes, so the display always matches
    /// the engine after a click.
    /// </summary>
    private void AddKey(Grid grid, int row, int column, string text, string backgroundResource, Brush? foreground, System.Action action)
    {
        var button = CreateButton(text, backgroundResource, foreground);
        button.Margin = new Thickness(4);
        button.Click += (_, _) =>
        {
            action();
            RefreshDisplay();
        };
        Grid.SetRow(button, row);
        Grid.SetColumn(button, column);
        grid.Children.Add(button);
        keypadButtons.Add(button);
    }

    /// <summary>
    /// The text Content set in the initializer is replaced at the end by a TextBlock, so the
    /// caption is drawn by that label.
    /// </summary>
    private static Button CreateButton(string text, string backgroundResource, Brush? foreground)
    {
        var button = new Button
        {
            Content = text,
            Height = 48,
            MinHeight = 48,
            FontSize = 16,
            FontWeight = FontWeights.Bold,
            BorderThickness = new Thickness(1),
            Cursor = Cursors.Hand,
            FocusVisualStyle = null,
            Effect = null,
            Template = CrispButtonTemplate()
        };
        button.SetResourceReference(Control.BackgroundProperty, backgroundResource);
        button.SetResourceReference(Control.BorderBrushProperty, "LineBrush");
        // With no foreground given, the themed InkBrush is used; a fixed brush such as white is
        // used for the brand-coloured keys.
        if (foreground is null)
            button.SetResourceReference(Control.ForegroundProperty, "InkBrush");
        else
            button.Foreground = foreground;

        var label = new TextBlock
        {
            Text = text,
            FontSize = button.FontSize,
            FontWeight = button.FontWeight,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = TextAlignment.Center
        };
        // The label gets the same foreground choice as the button.
        if (foreground is null)
            label.SetResourceReference(TextBlock.ForegroundProperty, "InkBrush");
        else
            label.Foreground = foreground;
        button.Content = label;

        return button;
    }

    /// <summary>
    /// A fresh template is built per button: a Border named Surface takes Background, BorderBrush
    /// and BorderThickness from the button, with a centred ContentPresenter inside.
    /// </summary>
    private static ControlTemplate CrispButtonTemplate()
    {
        var template = new ControlTemplate(typeof(Button));

        var surface = new FrameworkElementFactory(typeof(Border));
        surface.Name = "Surface";
        surface.SetValue(Border.CornerRadiusProperty, new CornerRadius(11));
        surface.SetValue(Border.BorderThicknessProperty,
            new TemplateBindingExtension(Control.BorderThicknessProperty));
        surface.SetValue(Border.BackgroundProperty,
            new TemplateBindingExtension(Control.BackgroundProperty));
        surface.SetValue(Border.BorderBrushProperty,
            new TemplateBindingExtension(Control.BorderBrushProperty));

        var content = new FrameworkElementFactory(typeof(ContentPresenter));
        content.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
        content.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        content.SetValue(ContentPresenter.RecognizesAccessKeyProperty, true);
        surface.AppendChild(content);
        template.VisualTree = surface;

        // The hover setter targets Surface by name and swaps its border to the BrandBrush
        // resource; the disabled trigger dims the whole button to 0.48 opacity.
        var hover = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true };
        hover.Setters.Add(new Setter(Border.BorderBrushProperty,
            new DynamicResourceExtension("BrandBrush"), "Surface"));
        template.Triggers.Add(hover);

        var disabled = new Trigger { Property = UIElement.IsEnabledProperty, Value = false };
        disabled.Setters.Add(new Setter(UIElement.OpacityProperty, 0.48));
        template.Triggers.Add(disabled);

        return template;
    }

    private void CalculatorKeyDown(object sender, KeyEventArgs e)
    {
        // Keys pressed with Alt arrive as Key.System, with the real key in SystemKey.
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        // Shift+8 is tested before the digit range and treated as multiply; otherwise it would
        // enter the digit 8.
        if (key == Key.D8 && Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
            calculator.ApplyOperator("*");
        else if (key >= Key.D0 && key <= Key.D9)
            calculator.InputDigit(key - Key.D0);
        else if (key >= Key.NumPad0 && key <= Key.NumPad9)
            calculator.InputDigit(key - Key.NumPad0);
        else if (key == Key.Add || key == Key.OemPlus && Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
            calculator.ApplyOperator("+");
        else if (key is Key.Subtract or Key.OemMinus)
            calculator.ApplyOperator("-");
        else if (key == Key.Multiply)
            calculator.ApplyOperator("*");
        else if (key is Key.Divide or Key.Oem2)
            calculator.ApplyOperator("/");
        else if (key is Key.Decimal or Key.OemComma or Key.OemPeriod)
            calculator.InputDecimal();
        else if (key is Key.Enter or Key.Return)
            calculator.Calculate();
        else if (key == Key.Back)
            calculator.Backspace();
        else if (key == Key.Delete)
            calculator.Clear();
        else if (key is Key.Escape or Key.F8)
        {
            // Escape or F8 closes the window and returns early, skipping the refresh.
            Close();
            e.Handled = true;
            return;
        }
        else
            return;

        // Reached only after an engine call, so the display is refreshed and the key consumed.
        RefreshDisplay();
        e.Handled = true;
    }

    private void RefreshDisplay()
    {
        // The expression line and the result line come straight from the engine's text properties.
        expressionText.Text = calculator.ExpressionText;
        resultText.Text = calculator.DisplayText;
        // The brush reference is reset on every refresh, so the result shows DangerBrush while
        // HasError is true and returns to InkBrush afterwards.
        resultText.SetResourceReference(TextBlock.ForegroundProperty,
            calculator.HasError ? "DangerBrush" : "InkBrush");
    }

    internal void PreparePreviewCalculation()
    {
        // Drives the same engine calls the keys use: sets 125000, applies plus, enters the digits
        // 7, 5, 0, 0, 0, then calculates, so the display shows whatever the engine produces for
        // that sequence.
        calculator.SetValue(125_000m);
        calculator.ApplyOperator("+");
        calculator.InputDigit(7);
        calculator.InputDigit(5);
        calculator.InputDigit(0);
        calculator.InputDigit(0);
        calculator.InputDigit(0);
        calculator.Calculate();
        RefreshDisplay();
    }

    /// <summary>
    /// True only when all 20 keypad buttons exist and the window kept its 430 by 600 size.
    /// </summary>
    internal bool LayoutValidForTest => keypadButtons.Count == 20
        && resultText is not null
        && expressionText is not null
        && Width == 430
        && Height == 600;
}
