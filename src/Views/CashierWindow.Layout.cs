/*
 * Rebuilds parts of the cashier window's layout in code at runtime. CreateMinimalCheckoutBar takes
 * the total text, discount box and four checkout buttons out of their current parents with
 * DetachElement, then places them in one new grid that becomes the child of the Border found above
 * the total. PlaceCheckoutButton sizes and positions each button in that grid. Other helpers build
 * the template and item style for search results, keep the search popup's width in step with the
 * scanner area, and add director and shift buttons to the header. Helpers that depend on existing
 * elements or a set tree shape return without change when they cannot find them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AlnoNor.Services;

namespace AlnoNor.Views;

public sealed partial class CashierWindow
{
    private void CreateMinimalCheckoutBar()
    {
        if (TotalTextBlock is null || DiscountTextBox is null)
        {
            return;
        }

        // The Border found above TotalTextBlock hosts the new bar. Its Child is replaced at the
        // end, so whatever else sat in its old content stops being shown.
        if (FindLogicalAncestor<Border>(TotalTextBlock) is not Border parent)
        {
            return;
        }

        // Elements must leave their current parent before they are added to the new grid, because
        // WPF throws when an element that already has a logical parent is added to another panel.
        DetachElement(TotalTextBlock);
        DetachElement(DiscountTextBox);
        DetachElement(DeleteOneButton);
        DetachElement(ClearCartButton);
        DetachElement(CashPaymentButton);
        DetachElement(CardPaymentButton);

        // Columns are total (140), gap (12), discount card (212), a star column, then the delete
        // (90), clear (90), cash (128) and card (116) buttons with 8 px gaps between them. The
        // fixed widths add up to 812, and the star column takes whatever is left, which pushes the
        // buttons to the right edge.
        var grid = new Grid { VerticalAlignment = VerticalAlignment.Center };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(212) });
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(128) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(116) });

        var totalPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        PayableLabelText = new TextBlock
        {
            Text = UiLocalizationService.T("AmountDueCaps"),
            FontSize = 10,
            FontWeight = FontWeights.Bold
        };
        // A resource reference, not a fixed brush, so the foreground follows later changes to the
        // MutedBrush resource.
        PayableLabelText.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");

        TotalTextBlock.FontSize = 27;
        TotalTextBlock.FontWeight = FontWeights.Bold;
        TotalTextBlock.Margin = new Thickness(0, 2, 0, 0);
        TotalTextBlock.HorizontalAlignment = HorizontalAlignment.Left;
        TotalTextBlock.VerticalAlignment = VerticalAlignment.Center;

        totalPanel.Children.Add(PayableLabelText);
        totalPanel.Children.Add(TotalTextBlock);
        grid.Children.Add(totalPanel);

        // Row 0 holds the caption across all three columns. Row 1 is 30 px high and holds the
        // applied-discount text (star column), the input (92) and the currency suffix (34). The 88
        // px box is right-aligned in its 92 px column, which leaves a 4 px gap on its left.
        var discountPanel = new Grid();
        discountPanel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        discountPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
        discountPanel.ColumnDefinitions.Add(new ColumnDefinition());
        discountPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(92) });
        discountPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(34) });

        DiscountCaptionText = new TextBlock
        {
            Text = UiLocalizationService.T("DiscountAmountTitle"),
            FontSize = 10.5,
            FontWeight = FontWeights.SemiBold,
            VerticalAlignment = VerticalAlignment.Bottom,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        DiscountCaptionText.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
        Grid.SetColumnSpan(DiscountCaptionText, 3);
        discountPanel.Children.Add(DiscountCaptionText);

        // Starts as a zero amount. The leading sign is the Unicode minus character, not a hyphen.
        DiscountAppliedText = new TextBlock
        {
            Text = $"−{AppSettingsService.FormatMoney(0)}",
            FontSize = 11.5,
            FontWeight = FontWeights.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        DiscountAppliedText.SetResourceReference(TextBlock.ForegroundProperty, "SuccessBrush");
        Grid.SetRow(DiscountAppliedText, 1);
        discountPanel.Children.Add(DiscountAppliedText);

        DiscountTextBox.Width = 88;
        DiscountTextBox.Height = 30;
        DiscountTextBox.Margin = new Thickness(0);
        DiscountTextBox.Padding = new Thickness(5, 3, 5, 3);
        DiscountTextBox.FontSize = 13;
        DiscountTextBox.FontWeight = FontWeights.SemiBold;
        DiscountTextBox.TextAlignment = TextAlignment.Right;
        DiscountTextBox.VerticalContentAlignment = VerticalAlignment.Center;
        DiscountTextBox.HorizontalAlignment = HorizontalAlignment.Right;
        DiscountTextBox.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetColumn(DiscountTextBox, 1);
        Grid.SetRow(DiscountTextBox, 1);
        discountPanel.Children.Add(DiscountTextBox);

        DiscountCurrencyText = new TextBlock
        {
            Text = DiscountCurrencySuffix(),
            FontSize = 10.5,
            FontWeight = FontWeights.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        DiscountCurrencyText.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
        Grid.SetColumn(DiscountCurrencyText, 2);
        Grid.SetRow(DiscountCurrencyText, 1);
        discountPanel.Children.Add(DiscountCurrencyText);

        // The fixed height of 60, less 14 of vertical padding and 2 of border, leaves 44 for the
        // panel. Row 1 uses 30 of that, so the Auto caption row gets about 14.
        DiscountEditorCard = new Border
        {
            Child = discountPanel,
            CornerRadius = new CornerRadius(10),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(10, 7, 8, 7),
            Height = 60,
            VerticalAlignment = VerticalAlignment.Center
        };
        DiscountEditorCard.SetResourceReference(Border.BackgroundProperty, "InputBrush");
        DiscountEditorCard.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        Grid.SetColumn(DiscountEditorCard, 2);
        grid.Children.Add(DiscountEditorCard);

        // The buttons go in the even columns 4 to 10, and the odd columns 5, 7 and 9 are the 8 px
        // gaps. A null button leaves its column empty.
        PlaceCheckoutButton(grid, DeleteOneButton, 4);
        PlaceCheckoutButton(grid, ClearCartButton, 6);
        PlaceCheckoutButton(grid, CashPaymentButton, 8);
        PlaceCheckoutButton(grid, CardPaymentButton, 10);

        parent.Child = grid;
        parent.Padding = new Thickness(14, 10, 14, 10);
    }

    /// <summary>
    /// Width NaN means automatic width, so Stretch makes the button fill its fixed-width column.
    /// Setting Height, MinHeight and MaxHeight all to 40 pins the height whatever the button's
    /// style asks for.
    /// </summary>
    private static void PlaceCheckoutButton(Grid grid, Button? button, int column)
    {
        if (grid is null || button is null)
        {
            return;
        }

        button.Width = double.NaN;
        button.Height = 40;
        button.MinHeight = 40;
        button.MaxHeight = 40;
        button.Margin = new Thickness(0);
        button.Padding = new Thickness(9, 0, 9, 0);
        button.HorizontalAlignment = HorizontalAlignment.Stretch;
        button.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetColumn(button, column);
        grid.Children.Add(button);
    }

    /// <summary>
    /// Uses the logical parent first and the visual parent as a fallback. Only Panel, Decorator and
    /// ContentControl parents are handled. The ReferenceEquals checks stop a Decorator or
    /// ContentControl from clearing content that is a different element.
    /// </summary>
    private static void DetachElement(FrameworkElement? element)
    {
        if (element is null)
        {
            return;
        }

        var parent = LogicalTreeHelper.GetParent(element) ?? VisualTreeHelper.GetParent(element);
        if (parent is Panel panel)
        {
            panel.Children.Remove(element);
        }
        else if (parent is Decorator decorator && ReferenceEquals(decorator.Child, element))
        {
            decorator.Child = null;
        }
        else if (parent is ContentControl content && ReferenceEquals(content.Content, element))
        {
            content.Content = null;
        }
    }

    /// <summary>
    /// Each search result item gets a new ProductSearchResultRow, and WPF gives that row the item
    /// as its DataContext.
    /// </summary>
    private static DataTemplate CreateSearchResultTemplate()
    {
        var template = new DataTemplate();
        template.VisualTree = new FrameworkElementFactory(typeof(ProductSearchResultRow));
        return template;
    }

    /// <summary>
    /// The theme is read once, when the style is built, so the trigger colors reflect the theme at
    /// that moment and do not change with it afterwards.
    /// </summary>
    private static Style CreateSearchResultItemStyle()
    {
        var isDark = string.Equals(AppSettingsService.Current.Theme, "Dark", StringComparison.OrdinalIgnoreCase);
        var style = new Style(typeof(ListBoxItem));
        style.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(0)));
        style.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(0, 2, 0, 2)));
        style.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(1)));
        style.Setters.Add(new Setter(Control.BorderBrushProperty, Brushes.Transparent));
        style.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.Transparent));
        style.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
        // A null focus visual style removes the keyboard focus rectangle from result items.
        style.Setters.Add(new Setter(FrameworkElement.FocusVisualStyleProperty, null));

        var selectedTrigger = new Trigger { Property = ListBoxItem.IsSelectedProperty, Value = true };
        selectedTrigger.Setters.Add(new Setter(Control.BackgroundProperty,
            isDark ? Brush(31, 58, 48) : Brush(236, 253, 245)));
        selectedTrigger.Setters.Add(new Setter(Control.BorderBrushProperty,
            isDark ? Brush(34, 197, 94) : Brush(134, 239, 172)));
        style.Triggers.Add(selectedTrigger);

        // This trigger is added after the selection trigger, so when an item is both selected and
        // hovered, the hover border brush wins and the selected background stays.
        var hoverTrigger = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true };
        hoverTrigger.Setters.Add(new Setter(Control.BorderBrushProperty,
            isDark ? Brush(100, 116, 139) : Brush(148, 163, 184)));
        style.Triggers.Add(hoverTrigger);

        return style;
    }

    private void ResizeSearchPopup()
    {
        if (ProductSearchPopupShell is null || ScannerBorder is null)
        {
            return;
        }

        // The popup width follows the scanner area, clamped between 560 and 820. For example, a
        // scanner width of 400 gives 560, 700 gives 700 and 1000 gives 820.
        ProductSearchPopupShell.Width = Math.Min(820, Math.Max(560, ScannerBorder.ActualWidth));
    }

    /// <summary>
    /// Expects the window content to be a Grid whose first child is a Border, whose child is a Grid
    /// whose second child is a StackPanel. If any of these is missing, no button is added. Each
    /// call adds another button and replaces the DirectorButton field.
    /// </summary>
    private void CreateDirectorButton()
    {
        if (Content is not Grid root)
        {
            return;
        }

        Border? header = root.Children.Count > 0 ? root.Children[0] as Border : null;
        Grid? headerGrid = header?.Child as Grid;
        StackPanel? rightPanel = headerGrid is not null && headerGrid.Children.Count > 1
            ? headerGrid.Children[1] as StackPanel
            : null;
        if (rightPanel is null)
        {
            return;
        }

        // Tag carries a Geometry parsed from path markup. Geometry.Parse throws on malformed data.
        DirectorButton = new Button
        {
            Content = "Директор",
            Width = 142,
            Height = 46,
            Margin = new Thickness(10, 0, 0, 0),
            Style = SettingsButton.Style,
            Foreground = Brushes.White,
            FontSize = 13,
            FontWeight = FontWeights.Bold,
            Tag = Geometry.Parse("M3,3L21,3 21,21 3,21z M7,16L10,12 13,14 18,8 M15,8L18,8 18,11")
        };
        // As a local value, this background takes precedence over any background set by the style
        // copied from SettingsButton.
        DirectorButton.SetResourceReference(Control.BackgroundProperty, "BrandButtonBrush");
        rightPanel.Children.Add(DirectorButton);
    }

    /// <summary>
    /// Follows the same header path as CreateDirectorButton but accepts any Panel as the right-hand
    /// container, not only a StackPanel. Repeated calls add more buttons and leave ShiftButton
    /// pointing at the last one.
    /// </summary>
    private void CreateShiftButton()
    {
        if (Content is not Grid root)
        {
            return;
        }

        Border? header = root.Children.Count > 0 ? root.Children[0] as Border : null;
        Grid? headerGrid = header?.Child as Grid;
        Panel? rightPanel = headerGrid is not null && headerGrid.Children.Count > 1
            ? headerGrid.Children[1] as Panel
            : null;
        if (rightPanel is null)
        {
            return;
        }

        ShiftButton = new Button
        {
            Content = "СМЕНА",
            Width = 166,
            Height = 46,
            Margin = new Thickness(10, 0, 0, 0),
            Style = SettingsButton.Style,
            Foreground = Brushes.White,
            FontSize = 12,
            FontWeight = FontWeights.Bold,
            Tag = Geometry.Parse("M4,5L20,5 20,19 4,19z M8,2L8,8 M16,2L16,8 M7,12L17,12 M7,16L13,16")
        };
        // A local resource reference, so it overrides the copied style's background and follows
        // changes to SuccessButtonBrush.
        ShiftButton.SetResourceReference(Control.BackgroundProperty, "SuccessButtonBrush");
        rightPanel.Children.Add(ShiftButton);
    }
}
