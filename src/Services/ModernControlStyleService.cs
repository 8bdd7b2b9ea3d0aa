using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace AlnoNor.Services;

/// <summary>
/// Sets the implicit styles of the standard input controls so that they follow the theme brushes,
/// and, in the dark theme, the system colour keys that the stock templates (combo box drop-downs,
/// calendars, menus) read. PremiumThemeService.Apply calls it after it has set every brush key.
/// </summary>
public static class ModernControlStyleService
{
    /// <summary>
    /// The system colour keys that are replaced in the dark theme, each with the theme brush that
    /// stands in for it. The light theme removes them again so the stock system look returns.
    /// </summary>
    private static readonly (ResourceKey Key, string Brush)[] SystemColorKeys =
    {
        (SystemColors.WindowBrushKey, "PanelBrush"),
        (SystemColors.ControlBrushKey, "InputBrush"),
        (SystemColors.WindowTextBrushKey, "InkBrush"),
        (SystemColors.ControlTextBrushKey, "InkBrush"),
        (SystemColors.GrayTextBrushKey, "MutedBrush"),
        (SystemColors.HighlightBrushKey, "SelectionBrush"),
        (SystemColors.HighlightTextBrushKey, "InkBrush"),
        (SystemColors.InactiveSelectionHighlightBrushKey, "SelectionBrush"),
        (SystemColors.InactiveSelectionHighlightTextBrushKey, "InkBrush"),
        (SystemColors.MenuBrushKey, "PanelBrush"),
        (SystemColors.MenuTextBrushKey, "InkBrush"),
        (SystemColors.ActiveBorderBrushKey, "LineBrush")
    };

    public static void Apply(ResourceDictionary resources, bool darkTheme)
    {
        if (resources is null)
        {
            return;
        }

        Set(resources, typeof(TextBox), InputStyle(typeof(TextBox)));
        Set(resources, typeof(PasswordBox), InputStyle(typeof(PasswordBox)));

        var selector = new Style(typeof(ComboBox));
        AddBrushes(selector, "InputBrush", "InkBrush", "LineBrush");
        Set(resources, typeof(ComboBox), selector);

        var picker = new Style(typeof(DatePicker));
        AddBrushes(picker, "InputBrush", "InkBrush", "LineBrush");
        Set(resources, typeof(DatePicker), picker);

        foreach (Type type in new[] { typeof(CheckBox), typeof(RadioButton) })
        {
            var choice = new Style(type);
            choice.Setters.Add(new Setter(Control.ForegroundProperty, new DynamicResourceExtension("InkBrush")));
            Set(resources, type, choice);
        }

        var grid = new Style(typeof(DataGrid));
        AddBrushes(grid, "PanelBrush", "InkBrush", "LineBrush");
        grid.Setters.Add(new Setter(DataGrid.RowBackgroundProperty, Brushes.Transparent));
        grid.Setters.Add(new Setter(DataGrid.HorizontalGridLinesBrushProperty, new DynamicResourceExtension("LineBrush")));
        Set(resources, typeof(DataGrid), grid);

        var tip = new Style(typeof(ToolTip));
        AddBrushes(tip, "PanelBrush", "InkBrush", "LineBrush");
        tip.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(10, 6, 10, 6)));
        Set(resources, typeof(ToolTip), tip);

        foreach ((ResourceKey key, string brush) in SystemColorKeys)
        {
            // The brush objects themselves are stored, not references: the stock templates look
            // these keys up by DynamicResource, so replacing them here is what updates them.
            if (darkTheme && resources[brush] is Brush value)
            {
                resources[key] = value;
            }
            else
            {
                resources.Remove(key);
            }
        }
    }

    private static Style InputStyle(Type type)
    {
        var style = new Style(type);
        AddBrushes(style, "InputBrush", "InkBrush", "LineBrush");
        // The caret follows the text colour, so it stays visible on the dark input background.
        style.Setters.Add(new Setter(
            type == typeof(TextBox) ? TextBoxBase.CaretBrushProperty : PasswordBox.CaretBrushProperty,
            new DynamicResourceExtension("InkBrush")));
        style.Setters.Add(new Setter(
            type == typeof(TextBox) ? TextBoxBase.SelectionBrushProperty : PasswordBox.SelectionBrushProperty,
            new DynamicResourceExtension("BrandBrush")));
        return style;
    }

    private static void AddBrushes(Style style, string background, string foreground, string border)
    {
        style.Setters.Add(new Setter(Control.BackgroundProperty, new DynamicResourceExtension(background)));
        style.Setters.Add(new Setter(Control.ForegroundProperty, new DynamicResourceExtension(foreground)));
        style.Setters.Add(new Setter(Control.BorderBrushProperty, new DynamicResourceExtension(border)));
    }

    /// <summary>
    /// Replacing an implicit style in the application resources restyles the open controls too.
    /// </summary>
    private static void Set(ResourceDictionary resources, object key, Style style)
    {
        style.Seal();
        resources[key] = style;
    }
}
