/*
 * Builds two parts of the cashier window in code: a strip of favorite product buttons inserted
 * above the scanner row, and the contents of the product search popup. CreateFavoriteProductsBar
 * shifts the existing root grid down by one row, adds the card and then calls
 * RefreshFavoriteProducts. That refresh rebuilds one button per saved favorite id matched in
 * searchableProducts, and each button calls AddProduct. The refresh uses fields that only the bar
 * builder sets, and it returns early while they are null. CreateModernSearchPopup swaps in a
 * styled result list, frames it with a header and footer, anchors the popup under ScannerBorder
 * and resizes it whenever it opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using AlnoNor.Models;
using AlnoNor.Services;
using System.Windows.Media.Effects;

namespace AlnoNor.Views;

public sealed partial class CashierWindow : Window
{
    private void CreateFavoriteProductsBar()
    {
        // The scanner must sit directly in a Grid with at least three rows; otherwise nothing is
        // inserted and this method sets none of the favorite fields.
        if (ScannerBorder?.Parent is not Grid root || root.RowDefinitions.Count < 3)
        {
            return;
        }

        // The card gets a new auto-height row at index 1, so every existing row from index 1
        // onward moves down by one and the children placed there must be reassigned below.
        root.RowDefinitions.Insert(1, new RowDefinition { Height = GridLength.Auto });

        // ToList takes a snapshot of the children before the loop; the card itself is added only
        // after the loop, so it is never shifted.
        foreach (UIElement child in root.Children.Cast<UIElement>().ToList())
        {
            // The right rail keeps its starting row and grows its span by one, so it still covers
            // everything it did plus the new row; for example row 0 with span 3 becomes span 4,
            // covering rows 0 to 3.
            if (child == ModernRightRail)
            {
                Grid.SetRowSpan(child, Math.Max(1, Grid.GetRowSpan(child) + 1));
                continue;
            }

            // Other children in column 2 stay where they are. Children in other columns at row 1
            // or below move down one row, which frees row 1 for the card, while row 0 stays above
            // it.
            if (Grid.GetColumn(child) != 2 && Grid.GetRow(child) >= 1)
            {
                Grid.SetRow(child, Grid.GetRow(child) + 1);
            }
        }

        FavoriteProductsCard = new Border
        {
            Height = 68,
            Margin = new Thickness(0, 8, 0, 0),
            Padding = new Thickness(8, 7, 8, 7),
            CornerRadius = new CornerRadius(10),
            BorderThickness = new Thickness(1)
        };
        // Resource references instead of fixed brushes let the card follow the PanelBrush and
        // LineBrush resources if they are replaced while the window is open.
        FavoriteProductsCard.SetResourceReference(Border.BackgroundProperty, "PanelBrush");
        FavoriteProductsCard.SetResourceReference(Border.BorderBrushProperty, "LineBrush");

        Grid inner = new();
        // The title column is a fixed 132 pixels wide and the product buttons share the remaining
        // width.
        inner.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(132) });
        inner.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        Border titleHost = new()
        {
            Margin = new Thickness(0, 0, 8, 0),
            Padding = new Thickness(8, 0, 8, 0),
            CornerRadius = new CornerRadius(8),
            VerticalAlignment = VerticalAlignment.Stretch
        };
        titleHost.SetResourceReference(Border.BackgroundProperty, "SelectionBrush");
        FavoriteProductsTitleText = new TextBlock
        {
            FontSize = 11,
            FontWeight = FontWeights.Bold,
            TextWrapping = TextWrapping.Wrap,
            LineHeight = 13,
            TextAlignment = TextAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        FavoriteProductsTitleText.SetResourceReference(TextBlock.ForegroundProperty, "InkBrush");
        titleHost.Child = FavoriteProductsTitleText;
        inner.Children.Add(titleHost);

        Grid productArea = new();
        FavoriteProductsGrid = new UniformGrid { Rows = 1 };
        FavoriteProductsEmptyText = new TextBlock
        {
            FontSize = 11,
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = TextAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            MaxWidth = 560
        };
        FavoriteProductsEmptyText.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
        // The button grid and the empty-state text share one cell, and RefreshFavoriteProducts
        // makes exactly one of them visible.
        productArea.Children.Add(FavoriteProductsGrid);
        productArea.Children.Add(FavoriteProductsEmptyText);
        Grid.SetColumn(productArea, 1);
        inner.Children.Add(productArea);

        FavoriteProductsCard.Child = inner;
        // On an owner mirror the card is still built and filled, only collapsed.
        FavoriteProductsCard.Visibility = WorkstationService.IsOwnerMirror ? Visibility.Collapsed : Visibility.Visible;
        Grid.SetRow(FavoriteProductsCard, 1);
        Grid.SetColumn(FavoriteProductsCard, 0);
        root.Children.Add(FavoriteProductsCard);

        // Fills the title, empty text and buttons straight away, because the TextBlocks are
        // created without text.
        RefreshFavoriteProducts();
    }

    private void RefreshFavoriteProducts()
    {
        // Nothing happens until CreateFavoriteProductsBar has built the card.
        if (FavoriteProductsGrid is null || FavoriteProductsEmptyText is null)
        {
            return;
        }

        // The title is assumed to exist whenever the grid does, since both are created together.
        // The texts are re-read from localization on every call, so a refresh also picks up a
        // changed language.
        FavoriteProductsTitleText!.Text = "★  " + UiLocalizationService.T("FavoriteProductsTitle");
        FavoriteProductsEmptyText.Text = UiLocalizationService.T("FavoriteProductsEmpty");
        // The buttons are rebuilt from scratch on each call, and the old buttons and their click
        // handlers are dropped.
        FavoriteProductsGrid.Children.Clear();

        // Keeps the saved id order. A null id list counts as empty, and ids with no match in
        // searchableProducts are dropped. Take runs after the filter, so missing ids do not use
        // up slots. A repeated id gives a repeated button.
        List<Product> favorites = (AppSettingsService.Current.FavoriteProductIds ?? [])
            .Select(id => searchableProducts?.FirstOrDefault(product => product.Id == id))
            .OfType<Product>()
            .Take(AppSettingsService.MaxFavoriteProducts)
            .ToList();

        // One column per favorite splits the single row evenly; for example 4 favorites give 4
        // equal columns. Math.Max keeps Columns at 1 for an empty list, where the grid is
        // collapsed anyway.
        FavoriteProductsGrid.Columns = Math.Max(1, favorites.Count);
        FavoriteProductsEmptyText.Visibility = favorites.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        FavoriteProductsGrid.Visibility = favorites.Count == 0 ? Visibility.Collapsed : Visibility.Visible;

        foreach (Product product in favorites)
        {
            Product selectedProduct = product;
            // The button borrows ClearCartButton's style, so that button must already exist. A
            // product with quantity 0 or less gets a disabled button.
            Button button = new()
            {
                Height = 50,
                Margin = new Thickness(3, 0, 3, 0),
                Padding = new Thickness(7, 4, 7, 4),
                Style = ClearCartButton!.Style,
                FontWeight = FontWeights.SemiBold,
                Cursor = System.Windows.Input.Cursors.Hand,
                IsEnabled = product.Quantity > 0,
                ToolTip = string.IsNullOrWhiteSpace(product.Barcode) ? product.Name : $"{product.Name} • {product.Barcode}"
            };
            button.SetResourceReference(Control.BackgroundProperty, "InputBrush");
            button.SetResourceReference(Control.ForegroundProperty, "InkBrush");
            button.SetResourceReference(Control.BorderBrushProperty, "LineBrush");
            button.BorderThickness = new Thickness(1);

            Grid content = new();
            content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // MaxHeight 26 allows about two lines at a line height of 12.5, and with trimming off,
            // longer names are cut without an ellipsis.
            TextBlock name = new()
            {
                Text = product.Name,
                FontSize = 11,
                FontWeight = FontWeights.Bold,
                TextWrapping = TextWrapping.Wrap,
                TextTrimming = TextTrimming.None,
                LineHeight = 12.5,
                MaxHeight = 26,
                VerticalAlignment = VerticalAlignment.Center,
                TextAlignment = TextAlignment.Center
            };
            name.SetResourceReference(TextBlock.ForegroundProperty, "InkBrush");
            content.Children.Add(name);

            Grid meta = new() { Margin = new Thickness(0, 1, 0, 0) };
            meta.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            meta.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // The price is formatted by AppSettingsService.FormatMoney and ends in an ellipsis if
            // the button is too narrow; the stock count in the auto column keeps its full width.
            TextBlock price = new()
            {
                Text = AppSettingsService.FormatMoney(product.Price),
                FontSize = 9.5,
                FontWeight = FontWeights.Bold,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            price.SetResourceReference(TextBlock.ForegroundProperty, "BrandBrush");
            meta.Children.Add(price);

            TextBlock stock = new()
            {
                Text = "×" + product.Quantity,
                FontSize = 10,
                Margin = new Thickness(4, 0, 0, 0),
                ToolTip = UiLocalizationService.T("StockPattern").Replace("{0}", product.Quantity.ToString())
            };
            stock.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
            Grid.SetColumn(stock, 1);
            meta.Children.Add(stock);
            Grid.SetRow(meta, 1);
            content.Children.Add(meta);

            button.Content = content;
            // The handler captures the Product from this refresh. The stock label and the enabled
            // state show the quantity as it was at refresh time and change only when
            // RefreshFavoriteProducts runs again.
            button.Click += (_, _) => AddProduct(selectedProduct);
            FavoriteProductsGrid.Children.Add(button);
        }
    }

    /// <summary>
    /// Places a button in a grid cell with half of a 10-pixel gutter on each inner side: column 0
    /// gets a right margin of 5 and other columns a left margin of 5, while row 0 gets a bottom
    /// margin of 5 and other rows a top margin of 5. For example, row 1, column 1 gives a margin of
    /// (5,5,0,0).
    /// </summary>
    private static void AddQuickAction(Grid grid, Button button, int row, int column)
    {
        if (grid is null || button is null)
        {
            return;
        }

        button.Height = 44;
        button.HorizontalAlignment = HorizontalAlignment.Stretch;
        button.Margin = new Thickness(column == 0 ? 0 : 5, row == 0 ? 0 : 5, column == 0 ? 5 : 0, row == 0 ? 5 : 0);
        Grid.SetRow(button, row);
        Grid.SetColumn(button, column);
        grid.Children.Add(button);
    }

    private void CreateModernSearchPopup()
    {
        // Without the popup element from the window markup there is nothing to fill.
        if (ProductSearchPopup is null)
        {
            return;
        }

        // The previous list box is kept only long enough to copy its font family and size; none of
        // its other settings reach the new list.
        ListBox? oldListBox = ProductSearchListBox;
        ProductSearchListBox = new ListBox
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(8, 6, 8, 6),
            MaxHeight = 300,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            ItemTemplate = CreateSearchResultTemplate()
        };

        if (oldListBox is not null)
        {
            ProductSearchListBox.FontFamily = oldListBox.FontFamily;
            ProductSearchListBox.FontSize = oldListBox.FontSize;
        }
        // With MaxHeight 300 and an automatic vertical scroll bar, longer result lists scroll
        // inside the popup instead of growing it.
        ScrollViewer.SetVerticalScrollBarVisibility(ProductSearchListBox, ScrollBarVisibility.Auto);
        ProductSearchListBox.ItemContainerStyle = CreateSearchResultItemStyle();

        // The rows hold the header (auto height), the result list (remaining height) and the
        // footer (auto height).
        Grid grid = new();
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition());
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        Border header = new()
        {
            Padding = new Thickness(16, 12, 12, 11),
            BorderThickness = new Thickness(0, 0, 0, 1)
        };
        header.SetResourceReference(Border.BackgroundProperty, "InputBrush");
        header.SetResourceReference(Border.BorderBrushProperty, "LineBrush");

        Grid headerGrid = new();
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition());
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        StackPanel titleStack = new();
        ProductSearchTitleText = new TextBlock
        {
            Text = UiLocalizationService.T("SmartSearchTitle"),
            FontSize = 13,
            FontWeight = FontWeights.Bold
        };
        ProductSearchTitleText.SetResourceReference(TextBlock.ForegroundProperty, "InkBrush");
        ProductSearchHintText = new TextBlock
        {
            Text = UiLocalizationService.T("SmartSearchHint"),
            FontSize = 11,
            Margin = new Thickness(0, 3, 0, 0)
        };
        ProductSearchHintText.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
        titleStack.Children.Add(ProductSearchTitleText);
        titleStack.Children.Add(ProductSearchHintText);
        headerGrid.Children.Add(titleStack);

        Border languageBadge = new()
        {
            Padding = new Thickness(10, 6, 10, 6),
            CornerRadius = new CornerRadius(9),
            VerticalAlignment = VerticalAlignment.Center
        };
        languageBadge.SetResourceReference(Border.BackgroundProperty, "PanelBrush");
        TextBlock languageText = new()
        {
            Text = "RU  +  EN",
            FontSize = 11,
            FontWeight = FontWeights.Bold
        };
        languageText.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
        languageBadge.Child = languageText;
        Grid.SetColumn(languageBadge, 1);
        headerGrid.Children.Add(languageBadge);
        header.Child = headerGrid;
        grid.Children.Add(header);

        Grid.SetRow(ProductSearchListBox, 1);
        grid.Children.Add(ProductSearchListBox);

        Border footer = new()
        {
            Padding = new Thickness(16, 9, 16, 10),
            BorderThickness = new Thickness(0, 1, 0, 0)
        };
        footer.SetResourceReference(Border.BackgroundProperty, "InputBrush");
        footer.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        ProductSearchFooterText = new TextBlock
        {
            Text = UiLocalizationService.T("SmartSearchKeyboardHint"),
            FontSize = 11
        };
        ProductSearchFooterText.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
        footer.Child = ProductSearchFooterText;
        Grid.SetRow(footer, 2);
        grid.Children.Add(footer);

        // The shell has a preferred width of 760 and a cap of 820, and ClipToBounds keeps the
        // header and footer backgrounds inside its bounds.
        ProductSearchPopupShell = new Border
        {
            Width = 760,
            MaxWidth = 820,
            CornerRadius = new CornerRadius(16),
            BorderThickness = new Thickness(1),
            ClipToBounds = true,
            Child = grid,
            Effect = Shadow(0.18, 24, 5)
        };
        ProductSearchPopupShell.SetResourceReference(Border.BackgroundProperty, "PanelBrush");
        ProductSearchPopupShell.SetResourceReference(Border.BorderBrushProperty, "LineBrush");

        ProductSearchPopup.Child = ProductSearchPopupShell;
        ProductSearchPopup.PlacementTarget = ScannerBorder;
        ProductSearchPopup.Placement = PlacementMode.Bottom;
        ProductSearchPopup.VerticalOffset = 8;
        ProductSearchPopup.HorizontalOffset = 0;
        // WPF shows the fade animation only when AllowsTransparency is true, and the same setting
        // lets the rounded corners and the shadow show without an opaque rectangle behind the
        // popup.
        ProductSearchPopup.AllowsTransparency = true;
        // With StaysOpen false, a click outside the popup closes it.
        ProductSearchPopup.StaysOpen = false;
        ProductSearchPopup.PopupAnimation = PopupAnimation.Fade;
        // The size is recalculated each time the popup opens, after the list has its current
        // results.
        ProductSearchPopup.Opened += (_, _) => ResizeSearchPopup();
    }
}
