/*
 * Restyles the cashier window in code after it loads, using a dark or light palette chosen by
 * comparing the settings theme to "Dark" while ignoring case. ApplyPremiumDesign sets the title,
 * fonts, captions and sizes, then reaches into the window's root Grid by child index (header,
 * body, footer) before handing off to ApplyModernPosDesign. That second pass overrides many of the
 * first pass's values, including footer row height, body margins and columns, button captions,
 * colours and badge visibility, so the final look is mostly its result. Brushes bound with
 * SetResourceReference follow later resource changes, while brushes built with Brush(...) are
 * fixed when the methods run. The pass ends by refreshing the suspended-cart buttons, the checkout
 * panel and the discount feedback from the current cart total.
 */
using System;
using System.Linq;
using System.Media;
using System.Text.Json;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using AlnoNor.Models;
using AlnoNor.Services;

namespace AlnoNor.Views;

public sealed partial class CashierWindow : Window
{
    /// <summary>
    /// Runs the first styling pass. Several values set here are later replaced by
    /// ApplyModernPosDesign, which this method calls last but only when the window content is a
    /// Grid.
    /// </summary>
    private void ApplyPremiumDesign()
    {
        Title = AppSettingsService.ProgramName + " — " + UiLocalizationService.T("CashierWindowTitle");
        FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI");
        TextOptions.SetTextRenderingMode(this, TextRenderingMode.ClearType);
        TextOptions.SetTextFormattingMode(this, TextFormattingMode.Ideal);
        HeaderLicenseStatusText.Text = "●  Система готова";
        // A null or missing Theme compares unequal to "Dark", so it falls back to the light
        // colours.
        bool darkTheme = string.Equals(AppSettingsService.Current.Theme, "Dark", StringComparison.OrdinalIgnoreCase);
        HeaderLicenseStatusText.Foreground = darkTheme ? Brush(134, 239, 172) : Brush(21, 128, 61);
        HeaderCloudStatusText.Text = "Локальная база";
        HeaderCloudStatusText.Foreground = darkTheme ? Brush(209, 250, 229) : Brush(71, 85, 105);
        ApplyThemeDetails();
        SetButtonText(ShiftButton, "Смена", Brushes.White);

        BarcodePlaceholderText.Text = UiLocalizationService.T("SmartScannerPlaceholder");
        BarcodePlaceholderText.FontSize = 15;
        BarcodeTextBox.FontSize = 15;
        ScannerBorder.Height = 64;
        ScannerBorder.CornerRadius = new CornerRadius(16);
        ScannerBorder.BorderThickness = new Thickness(1);
        ScannerBorder.Padding = new Thickness(10, 0, 10, 0);
        ScannerBorder.Effect = Shadow(0.06, 14, 2);
        CleanScanner();
        // Called again in ApplyModernPosDesign after the scanner border has been restyled there.
        EnsureScannerStatusBadge();
        CleanEmptyCart();
        CleanFooter();
        var buttonText = darkTheme ? Brushes.White : Brush(17, 24, 39);
        SetButtonText(ProductsNavButton, "Склад", buttonText);
        SetButtonText(SalesNavButton, "Отчёты", buttonText);
        SetButtonText(CustomersNavButton, "Клиенты", buttonText);
        StyleNavigationButton(ProductsNavButton);
        StyleNavigationButton(SalesNavButton);
        StyleNavigationButton(CustomersNavButton);

        SetButtonText(DeleteOneButton, "Убрать", Brushes.White);
        SetButtonText(ClearCartButton, "Очистить", darkTheme ? Brushes.White : Brush(17, 24, 39));
        SetButtonText(CashPaymentButton, "Наличные", Brushes.White);
        SetButtonText(CardPaymentButton, "Карта", Brushes.White);
        // Resource references keep these backgrounds in step with the "BrandButtonBrush" and
        // related keys if the resource dictionary changes. A plain brush assignment would not do
        // that.
        ProductsNavButton.SetResourceReference(Control.BackgroundProperty, "BrandButtonBrush");
        SalesNavButton.SetResourceReference(Control.BackgroundProperty, "BrandButtonBrush");
        CustomersNavButton.SetResourceReference(Control.BackgroundProperty, "BrandButtonBrush");
        CashPaymentButton.SetResourceReference(Control.BackgroundProperty, "SuccessButtonBrush");
        CardPaymentButton.SetResourceReference(Control.BackgroundProperty, "BrandButtonBrush");
        SuspendCartButton.SetResourceReference(Control.BackgroundProperty, "VioletButtonBrush");
        SuspendedCartsButton.SetResourceReference(Control.BackgroundProperty, "BrandButtonBrush");
        // These white captions replace the theme-dependent ones set a few lines above, so only
        // this later call decides the nav button text colour in this pass.
        SetButtonText(ProductsNavButton, "Склад", Brushes.White);
        SetButtonText(SalesNavButton, "Отчёты", Brushes.White);
        SetButtonText(CustomersNavButton, "Клиенты", Brushes.White);
        CashPaymentButton.FontWeight = FontWeights.Bold;
        CardPaymentButton.FontWeight = FontWeights.Bold;

        SettingsButton.Width = 140;
        SettingsButton.Height = 40;
        SettingsButton.FontSize = 13;
        if (ShiftButton != null) { ShiftButton.Width = 184; ShiftButton.Height = 44; ShiftButton.FontSize = 11; }
        DeleteOneButton.Height = 48;
        ClearCartButton.Height = 48;
        CashPaymentButton.Height = 48;
        CardPaymentButton.Height = 48;
        DeleteOneButton.FontSize = 14;
        ClearCartButton.FontSize = 14;
        CashPaymentButton.FontSize = 14;
        CardPaymentButton.FontSize = 14;
        TotalTextBlock.FontSize = 24;
        CartDataGrid.RowHeight = 44;

        // Each summary element is null-checked separately, so any subset of them can be missing
        // without stopping the rest of the styling.
        if (TodaySummaryTitleText != null) TodaySummaryTitleText.FontSize = 13;
        if (TodaySummaryTitleText != null) TodaySummaryTitleText.Text = "Сегодня";
        if (CashStatTitleText != null) { CashStatTitleText.Text = "Наличные"; CashStatTitleText.FontSize = 15; }
        if (CashTodayText != null) CashTodayText.FontSize = 15;
        if (CardStatTitleText != null) CardStatTitleText.FontSize = 15;
        if (CardTodayText != null) CardTodayText.FontSize = 15;
        if (RevenueStatTitleText != null) RevenueStatTitleText.FontSize = 22;
        if (RevenueTodayText != null) RevenueTodayText.FontSize = 22;
        if (WeeklyAmountTitleText != null)
        {
            WeeklyAmountTitleText.FontSize = 13;
            WeeklyAmountTitleText.Text = UiConsistencyService.SentenceCase(UiLocalizationService.T("RevenueTotalCaps"));
        }

        if (WeeklyAmountSubtitleText != null) WeeklyAmountSubtitleText.FontSize = 12;
        if (WeeklyAmountText != null) WeeklyAmountText.FontSize = 22;

        // Everything below assumes the root is a Grid whose children 0, 1 and 2 are the header
        // Border, body Grid and footer Border. Any other root type skips the layout tweaks and the
        // modern pass entirely.
        if (Content is not Grid shell)
            return;
        // Sets header row to 70 and footer row to 44. The modern pass later sets the footer row to
        // 42.
        if (shell.RowDefinitions.Count >= 3)
        {
            shell.RowDefinitions[0].Height = new GridLength(70);
            shell.RowDefinitions[2].Height = new GridLength(44);
        }
        // The "as" casts yield null when a child has an unexpected type, so header, body and
        // footer are each skipped independently.
        var header = shell.Children.Count > 0 ? shell.Children[0] as Border : null;
        var body = shell.Children.Count > 1 ? shell.Children[1] as Grid : null;
        var footer = shell.Children.Count > 2 ? shell.Children[2] as Border : null;
        if (header != null)
        {
            header.BorderThickness = new Thickness(0);
            header.Effect = Shadow(0.09, 20, 3);
            if (header.Child is Grid headerGrid)
            {
                headerGrid.Margin = new Thickness(22, 0, 22, 0);
                if (headerGrid.Children.Count > 0 && headerGrid.Children[0] is StackPanel brandPanel)
                {
                    if (LogoEllipse != null)
                    {
                        LogoEllipse.Width = 190;
                        LogoEllipse.Height = 40;
                        LogoEllipse.Margin = new Thickness(0, 0, 10, 0);
                    }
                    // A new badge is created and appended on every call. The field keeps only the
                    // most recent one, and ApplyModernPosDesign collapses that one.
                    PremiumEditionBadge = new Border { Background = Brush(PremiumThemeService.GetPalette().Accent), CornerRadius = new CornerRadius(8), Padding = new Thickness(10, 5, 10, 5), Margin = new Thickness(0, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center, Child = new TextBlock { Text = "КАССОВАЯ СИСТЕМА", Foreground = Brushes.White, FontSize = 10, FontWeight = FontWeights.Bold } };
                    brandPanel.Children.Add(PremiumEditionBadge);
                }
                if (headerGrid.Children.Count > 1 && headerGrid.Children[1] is StackPanel statusPanel)
                    foreach (UIElement child in statusPanel.Children)
                    {
                        // Only Border children of the status panel are resized; other elements in
                        // it keep their layout.
                        if (child is Border badge)
                        {
                            badge.Height = 30; badge.MinWidth = 132; badge.Padding = new Thickness(10, 0, 10, 0);
                            if (badge.Child is TextBlock badgeText) badgeText.FontSize = 10;
                        }
                    }
            }
        }
        if (body != null)
        {
            body.Margin = new Thickness(22, 16, 22, 16);
            // Column 1 is the 16 px gap and column 2 the right rail, here 280 px. The modern pass
            // widens the rail to 288.
            if (body.ColumnDefinitions.Count >= 3) { body.ColumnDefinitions[1].Width = new GridLength(16); body.ColumnDefinitions[2].Width = new GridLength(280); }
            // The index ^1 targets the last row (the total bar), sized 92 here and 102 in the
            // modern pass.
            if (body.RowDefinitions.Count >= 3) body.RowDefinitions[^1].Height = new GridLength(92);
            // Left and right panels and the total bar are found by fixed child positions 2, 3 and
            // 5 in the body grid. A reordered layout leaves them null and unstyled.
            var leftPanel = body.Children.Count > 2 ? body.Children[2] as Border : null;
            var rightPanel = body.Children.Count > 3 ? body.Children[3] as Border : null;
            var totalBar = body.Children.Count > 5 ? body.Children[5] as StackPanel : null;
            if (leftPanel != null) leftPanel.Padding = new Thickness(14);
            if (rightPanel != null) rightPanel.Padding = new Thickness(12);
            StyleCard(leftPanel, 14, 0.12); StyleCard(rightPanel, 14, 0.12);
            // Padding is applied only when the child is a Border. StyleCard receives the same cast
            // result, which is null for non-Border children.
            if (totalBar != null) foreach (UIElement child in totalBar.Children) { if (child is Border bar) bar.Padding = new Thickness(16); StyleCard(child as Border, 13, 0.10); }
        }
        // The footer gets only a 1 px top separator drawn with the "LineBrush" resource.
        if (footer != null) { footer.BorderThickness = new Thickness(0, 1, 0, 0); footer.SetResourceReference(Border.BorderBrushProperty, "LineBrush"); }
        ApplyModernPosDesign();
    }

    /// <summary>
    /// Second styling pass that sets the final palette. It re-reads the theme rather than sharing
    /// the first pass's flag, so it also works when called alone.
    /// </summary>
    private void ApplyModernPosDesign()
    {
        if (Content is not Grid shell)
        {
            return;
        }

        // Each brush below is a fixed dark/light colour pair picked once per call. A theme change
        // needs this method to run again to update them.
        bool darkTheme = string.Equals(AppSettingsService.Current.Theme, "Dark", StringComparison.OrdinalIgnoreCase);
        Brush accent = darkTheme ? Brush(96, 165, 250) : Brush(47, 111, 216);
        Brush primaryText = darkTheme ? Brush(248, 250, 252) : Brush(17, 24, 39);
        Brush mutedText = darkTheme ? Brush(193, 204, 218) : Brush(96, 108, 121);
        Brush softLine = darkTheme ? Brush(64, 79, 97) : Brush(200, 212, 206);
        Brush panelLine = darkTheme ? Brush(58, 118, 91) : Brush(151, 190, 171);
        Brush success = darkTheme ? Brush(45, 174, 112) : Brush(22, 126, 79);

        shell.SetResourceReference(Panel.BackgroundProperty, "AppBackgroundBrush");
        if (shell.RowDefinitions.Count >= 3)
        {
            // Header stays 70, while the footer row becomes 42, replacing the 44 from
            // ApplyPremiumDesign.
            shell.RowDefinitions[0].Height = new GridLength(70);
            shell.RowDefinitions[2].Height = new GridLength(42);
        }

        var header = shell.Children.Count > 0 ? shell.Children[0] as Border : null;
        if (header != null)
        {
            header.SetResourceReference(Border.BackgroundProperty, "HeaderGradientBrush");
            header.BorderBrush = darkTheme ? Brush(45, 72, 94) : Brush(7, 69, 48);
            header.BorderThickness = new Thickness(0, 0, 0, 1);
            header.Effect = Shadow(0.12, 18, 3);
        }

        // Hides the badge that ApplyPremiumDesign added, so it stays in the tree but takes no
        // space.
        if (PremiumEditionBadge != null)
        {
            PremiumEditionBadge.Visibility = Visibility.Collapsed;
        }

        if (HeaderLicenseStatusText != null)
        {
            // Both header status badges get fixed amber and green colours regardless of theme,
            // replacing the theme-dependent foregrounds set in the first pass.
            HeaderLicenseStatusText.Foreground = Brush(161, 98, 7);
            StyleHeaderStatusBadge(HeaderLicenseStatusText, Brush(255, 251, 235), Brush(252, 211, 77));
        }

        if (HeaderCloudStatusText != null)
        {
            HeaderCloudStatusText.Foreground = Brush(30, 64, 49);
            StyleHeaderStatusBadge(HeaderCloudStatusText, Brush(240, 253, 244), Brush(134, 239, 172));
        }

        Brush settingsText = darkTheme ? Brushes.White : Brush(15, 76, 52);
        // The caption comes from a localization key and is converted to sentence case, replacing
        // any text set earlier.
        SetButtonText(SettingsButton, UiConsistencyService.SentenceCase(UiLocalizationService.T("SettingsCaps")), settingsText);
        SettingsButton.SetResourceReference(Control.BackgroundProperty, "SlateButtonBrush");
        SettingsButton.BorderBrush = darkTheme ? Brush(125, 157, 181) : Brush(167, 243, 208);
        SettingsButton.BorderThickness = new Thickness(1);
        SettingsButton.Effect = null;

        var body = shell.Children.Count > 1 ? shell.Children[1] as Grid : null;
        if (body != null)
        {
            // The top margin makes room for the update banner only when it is visible at the time
            // of this call: visible gives a 76 px top margin, hidden gives 14. Showing or hiding
            // the banner later does not move the body unless this runs again.
            body.Margin = UpdateBanner != null && UpdateBanner.Visibility == Visibility.Visible
                ? new Thickness(20, 76, 20, 14)
                : new Thickness(20, 14, 20, 14);
            if (body.ColumnDefinitions.Count >= 3)
            {
                body.ColumnDefinitions[1].Width = new GridLength(16);
                body.ColumnDefinitions[2].Width = new GridLength(288);
            }
            if (body.RowDefinitions.Count >= 3)
            {
                // Same last row as the ^1 index in the first pass, now 102 px tall.
                body.RowDefinitions[body.RowDefinitions.Count - 1].Height = new GridLength(102);
            }
        }

        if (ScannerBorder != null)
        {
            ScannerBorder.Height = 60;
            ScannerBorder.CornerRadius = new CornerRadius(12);
            ScannerBorder.BorderThickness = new Thickness(1);
            ScannerBorder.SetResourceReference(Border.BackgroundProperty, "PanelBrush");
            ScannerBorder.BorderBrush = panelLine;
            ScannerBorder.Effect = null;
        }

        EnsureScannerStatusBadge();

        // The table and total cards are found as the enclosing Border of the controls they hold,
        // not by child index as in the first pass.
        var tableBorder = FindLogicalAncestor<Border>(CartDataGrid);
        var totalBorder = FindLogicalAncestor<Border>(TotalTextBlock);
        // The card styling is applied before the padding assignments below.
        StyleCard(tableBorder, 14, 0.08);
        StyleCard(totalBorder, 14, 0.08);
        if (tableBorder != null)
        {
            tableBorder.Padding = new Thickness(14);
        }
        if (totalBorder != null)
        {
            totalBorder.Padding = new Thickness(14, 10, 14, 10);
        }

        if (ModernRightRail != null)
        {
            ModernRightRail.CornerRadius = new CornerRadius(13);
            ModernRightRail.Padding = new Thickness(12);
            ModernRightRail.SetResourceReference(Border.BackgroundProperty, "PanelBrush");
            ModernRightRail.BorderBrush = softLine;
            ModernRightRail.BorderThickness = new Thickness(1);
            ModernRightRail.Effect = Shadow(0.06, 14, 2);
        }

        if (ModernCheckoutCard != null)
        {
            ModernCheckoutCard.CornerRadius = new CornerRadius(12);
            ModernCheckoutCard.SetResourceReference(Border.BackgroundProperty, "SelectionBrush");
            ModernCheckoutCard.BorderBrush = darkTheme ? Brush(37, 128, 91) : Brush(126, 216, 158);
            ModernCheckoutCard.BorderThickness = new Thickness(1);
        }
        if (FavoriteProductsCard != null)
        {
            FavoriteProductsCard.BorderBrush = softLine;
            FavoriteProductsCard.Effect = Shadow(0.04, 9, 1);
        }

        // Quick actions share one text colour, a top-to-bottom gradient background and one border
        // colour per theme.
        Brush actionText = darkTheme ? Brush(214, 238, 226) : Brush(22, 92, 61);
        Brush actionBackground = darkTheme
            ? VerticalBrush(Color.FromRgb(38, 55, 49), Color.FromRgb(29, 43, 39))
            : VerticalBrush(Color.FromRgb(255, 255, 255), Color.FromRgb(238, 246, 242));
        Brush actionBorder = darkTheme ? Brush(73, 98, 88) : Brush(187, 208, 198);

        StyleModernQuickActionButton(ProductsNavButton, UiConsistencyService.SentenceCase(UiLocalizationService.T("InventoryCaps")), actionText, actionBackground, actionBorder);
        StyleModernQuickActionButton(SalesNavButton, UiConsistencyService.SentenceCase(UiLocalizationService.T("ReportsCaps")), actionText, actionBackground, actionBorder);
        StyleModernQuickActionButton(CustomersNavButton, UiConsistencyService.SentenceCase(UiLocalizationService.T("CustomersCaps")), actionText, actionBackground, actionBorder);
        StyleModernQuickActionButton(CalculatorButton, UiConsistencyService.SentenceCase(UiLocalizationService.T("CalculatorTitle")), actionText, actionBackground, actionBorder);

        // Remove uses a transparent background with red text and border. The exact red shades
        // differ between dark and light themes.
        StyleCheckoutButton(DeleteOneButton, UiConsistencyService.SentenceCase(UiLocalizationService.T("RemoveCaps")), Brushes.Transparent, darkTheme ? Brush(252, 165, 165) : Brush(185, 28, 28), darkTheme ? Brush(153, 27, 27) : Brush(239, 68, 68));
        StyleCheckoutButton(ClearCartButton, UiConsistencyService.SentenceCase(UiLocalizationService.T("ClearCaps")), darkTheme ? Brush(30, 41, 59) : Brush(248, 250, 252), primaryText, softLine);
        // This resource reference replaces the local background that StyleCheckoutButton just
        // assigned, so the clear button follows "SlateButtonBrush".
        ClearCartButton.SetResourceReference(Control.BackgroundProperty, "SlateButtonBrush");
        StyleCheckoutButton(CashPaymentButton, UiConsistencyService.SentenceCase(UiLocalizationService.T("CashCaps")), success, Brushes.White, success);
        StyleCheckoutButton(CardPaymentButton, UiConsistencyService.SentenceCase(UiLocalizationService.T("CardCaps")), accent, Brushes.White, accent);

        if (DiscountEditorCard != null)
        {
            DiscountEditorCard.SetResourceReference(Border.BackgroundProperty, "InputBrush");
            // The discount is evaluated for a zero base twice. The border is softened only when
            // that result is valid and not limited; otherwise the card keeps its current border.
            if (CalculateDiscount(0m).IsValid && !CalculateDiscount(0m).WasLimited)
            {
                DiscountEditorCard.BorderBrush = softLine;
            }
        }

        if (DiscountTextBox != null)
        {
            DiscountTextBox.SetResourceReference(Control.BackgroundProperty, "PanelBrush");
            DiscountTextBox.Foreground = primaryText;
            DiscountTextBox.BorderBrush = softLine;
            DiscountTextBox.BorderThickness = new Thickness(1);
        }

        if (SuspendCartButton != null)
        {
            // Both suspend buttons get the same "PosSecondaryAction" tag and identical slate
            // styling, setting them apart from the "PosCheckoutAction" buttons.
            SuspendCartButton.Tag = "PosSecondaryAction";
            SuspendCartButton.SetResourceReference(Control.BackgroundProperty, "SlateButtonBrush");
            SuspendCartButton.Foreground = primaryText;
            SuspendCartButton.BorderBrush = softLine;
            SuspendCartButton.BorderThickness = new Thickness(1);
            SuspendCartButton.Effect = null;
        }

        if (SuspendedCartsButton != null)
        {
            SuspendedCartsButton.Tag = "PosSecondaryAction";
            SuspendedCartsButton.SetResourceReference(Control.BackgroundProperty, "SlateButtonBrush");
            SuspendedCartsButton.Foreground = primaryText;
            SuspendedCartsButton.BorderBrush = softLine;
            SuspendedCartsButton.BorderThickness = new Thickness(1);
            SuspendedCartsButton.Effect = null;
        }

        if (ModernCheckoutButton != null)
        {
            // Setting Height, MinHeight and MaxHeight to 40 pins the button height so that layout
            // cannot stretch or shrink it.
            ModernCheckoutButton.Height = 40;
            ModernCheckoutButton.MinHeight = 40;
            ModernCheckoutButton.MaxHeight = 40;
            ModernCheckoutButton.Background = success;
            ModernCheckoutButton.Foreground = Brushes.White;
            ModernCheckoutButton.BorderBrush = success;
            ModernCheckoutButton.BorderThickness = new Thickness(1);
            ModernCheckoutButton.Effect = null;
            ModernCheckoutButton.FocusVisualStyle = null;
        }

        if (ProductSearchPopupShell != null)
        {
            ProductSearchPopupShell.BorderBrush = softLine;
            // The popup shadow is much stronger in dark theme (opacity 0.28 against 0.12) so it
            // still shows on dark backgrounds.
            ProductSearchPopupShell.Effect = Shadow(darkTheme ? 0.28 : 0.12, 20, 4);
        }

        // These refreshes run after all brushes are assigned, so any state-based styling they
        // apply is not overwritten by this method.
        RefreshSuspendedCartButtons();
        RefreshModernCheckoutPanel();
        // The discount is recomputed from the sum of item totals. An empty cart sums to 0, the
        // same base as the check above.
        UpdateDiscountFeedback(CalculateDiscount(cart.Sum(item => item.Total)));
    }

    /// <summary>
    /// Gives a checkout button a fixed 40 px height, the "PosCheckoutAction" tag, no effect or
    /// focus visual, a hand cursor and centred content. A null button is ignored.
    /// </summary>
    private static void StyleCheckoutButton(Button button, string text, Brush background, Brush foreground, Brush border)
    {
        if (button == null)
        {
            return;
        }

        // SetButtonText is passed the foreground first, and the button's own Foreground is then
        // set to the same brush two lines below.
        SetButtonText(button, text, foreground);
        button.Tag = "PosCheckoutAction";
        button.Height = 40;
        button.MinHeight = 40;
        button.MaxHeight = 40;
        button.Background = background;
        button.Foreground = foreground;
        button.BorderBrush = border;
        button.BorderThickness = new Thickness(1);
        button.Effect = null;
        button.FocusVisualStyle = null;
        button.Cursor = Cursors.Hand;
        button.HorizontalContentAlignment = HorizontalAlignment.Center;
        // The label is centred and set to 12 pt only when the content is a TextBlock. Other
        // content types keep their own alignment and size.
        if (button.Content is TextBlock label)
        {
            label.HorizontalAlignment = HorizontalAlignment.Center;
            label.TextAlignment = TextAlignment.Center;
            label.FontSize = 12;
        }
    }
}
