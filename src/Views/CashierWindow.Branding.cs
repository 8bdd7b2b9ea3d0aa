/*
 * Applies the program name, localized labels, logo, theme colours and workstation-mode limits to
 * the cashier window's existing controls, and adds a status badge to the scanner row.
 * ApplyBranding drives it: it sets texts, calls ApplyThemeDetails (which ends in
 * ClarifyClickableAreas), refreshes the shift and suspended-cart buttons, chooses between logo and
 * brand-name display, and then applies owner-mirror or shared-cashier settings, whose title and
 * subtitle replace the generic ones. Most steps check a control for null and skip it when absent.
 * SetButtonText and SetShiftButtonContent replace button content with newly built TextBlocks and
 * clear Tag. Shift state is read from ShiftRepository on every refresh.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AlnoNor.Database;
using AlnoNor.Models;
using AlnoNor.Services;

namespace AlnoNor.Views;

public sealed partial class CashierWindow : Window
{
    /// <summary>
    /// Settings are read again on every call, so calling this after a settings change applies the
    /// new name, theme and mode. The workstation-mode step runs last so its title and subtitle
    /// replace the ones set above.
    /// </summary>
    private void ApplyBranding()
    {
        var programName = AppSettingsService.ProgramName;
        // The comparison ignores case, so any casing of ALNONOR counts as the generic brand.
        var genericBrand = string.Equals(programName, "ALNONOR", StringComparison.OrdinalIgnoreCase);
        // A null logo selects the default template branch below, and with it the brand-name panel
        // logic.
        var logo = BrandVisualService.LoadLogo();

        Title = programName + " — " + UiLocalizationService.T("CashierWindowTitle");
        if (WelcomeText != null)
            WelcomeText.Text = UiLocalizationService.T("WelcomeMessage").Replace("{0}", programName);
        if (VersionTextBlock != null)
            VersionTextBlock.Text = "POS  •  " + OnlineUpdateService.CurrentVersion;
        if (BarcodePlaceholderText != null)
            BarcodePlaceholderText.Text = UiLocalizationService.T("SmartScannerPlaceholder");
        if (BarcodeTextBox != null)
            BarcodeTextBox.ToolTip = UiLocalizationService.T("ScannerShortcutHelp");
        if (ProductSearchTitleText != null)
            ProductSearchTitleText.Text = UiLocalizationService.T("SmartSearchTitle");
        if (ProductSearchHintText != null)
            ProductSearchHintText.Text = UiLocalizationService.T("SmartSearchHint");
        if (ProductSearchFooterText != null)
            ProductSearchFooterText.Text = UiLocalizationService.T("SmartSearchKeyboardHint");
        if (PayableLabelText != null)
            PayableLabelText.Text = UiLocalizationService.T("AmountDueCaps");
        if (DiscountCurrencyText != null)
            DiscountCurrencyText.Text = DiscountCurrencySuffix();
        if (ProductSearchListBox != null)
        {
            ProductSearchListBox.ItemTemplate = CreateSearchResultTemplate();
            ProductSearchListBox.ItemContainerStyle = CreateSearchResultItemStyle();
        }
        // The ready status is reset only when the box is blank and no scanner entry is in
        // progress, so a partly read barcode keeps its current status.
        if (string.IsNullOrWhiteSpace(BarcodeTextBox?.Text) && !scannerEntryActive)
            SetScannerStatus(UiLocalizationService.T("ScannerReadyCaps"), false, false);
        ApplyThemeDetails();
        RefreshShiftButton();
        RefreshSuspendedCartButtons();

        if (LogoEllipse != null)
        {
            if (logo != null)
            {
                // The template is cleared so the Border set as Content is shown directly rather
                // than through DefaultLogoTemplate.
                LogoEllipse.ContentTemplate = null;
                LogoEllipse.Content = new Border
                {
                    Background = System.Windows.Media.Brushes.White,
                    CornerRadius = new CornerRadius(10),
                    Padding = new Thickness(9, 5, 9, 5),
                    Child = new Image { Source = logo, Stretch = System.Windows.Media.Stretch.Uniform }
                };
                LogoEllipse.Visibility = Visibility.Visible;
            }
            else
            {
                LogoEllipse.ContentTemplate = DefaultLogoTemplate;
                LogoEllipse.Content = DefaultLogoContent;
                // Without a logo, the default mark is shown only for the generic brand; a custom
                // name with no logo hides it and shows the brand-name panel instead.
                LogoEllipse.Visibility = genericBrand ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        if (BrandNameText != null)
        {
            BrandNameText.Text = programName.ToUpperInvariant();
            // Names longer than 24 characters drop to 14 pt: a 25-character name gets 14,
            // "ALNONOR" (7) gets 18.
            BrandNameText.FontSize = programName.Length > 24 ? 14 : 18;
            if (BrandNameText.Parent is Panel panel)
            {
                // The panel shows only for a custom name with no logo. Generic brand with no logo
                // shows the default mark, any logo shows the image, and a custom name with no logo
                // shows this panel, so only one of the two is visible at a time.
                panel.Visibility = genericBrand || logo != null ? Visibility.Collapsed : Visibility.Visible;
                // The tagline is set only when the panel's second child is a TextBlock; other
                // layouts are left untouched.
                if (panel.Children.Count > 1 && panel.Children[1] is TextBlock tagline)
                    tagline.Text = AppSettingsService.BrandTagline;
            }
        }

        if (SubtitleText != null)
            SubtitleText.Text = AppSettingsService.BrandTagline;

        var palette = PremiumThemeService.GetPalette();
        if (PremiumEditionBadge != null)
            PremiumEditionBadge.Background = Brush(palette.Accent);
        // Any theme value other than "Dark" in any casing, including null, gets the light colours.
        var darkTheme = string.Equals(AppSettingsService.Current.Theme, "Dark", StringComparison.OrdinalIgnoreCase);
        if (HeaderLicenseStatusText != null)
            HeaderLicenseStatusText.Foreground = darkTheme ? Brush(134, 239, 172) : Brush(21, 128, 61);
        if (HeaderCloudStatusText != null)
            HeaderCloudStatusText.Foreground = darkTheme ? Brush(203, 213, 225) : Brush(71, 85, 105);

        ApplyModernPosDesign();

        // Owner mirror is checked first, so if both flags are set only the mirror configuration
        // applies.
        if (WorkstationService.IsOwnerMirror)
            ConfigureOwnerMirrorMode();
        else if (WorkstationService.IsSharedCashier)
            ConfigureSharedCashierMode();
    }

    /// <summary>
    /// Keeps sales enabled; it only replaces the title and subtitle set earlier and relabels the
    /// refresh button.
    /// </summary>
    private void ConfigureSharedCashierMode()
    {
        Title = AppSettingsService.ProgramName + " — Вторая касса";
        if (SubtitleText != null) SubtitleText.Text = "ОБЩИЙ СКЛАД • ПРОДАЖИ ВКЛЮЧЕНЫ";
        if (RefreshStockButton != null)
        {
            SetButtonText(RefreshStockButton, "СИНХРОНИЗИРОВАТЬ", System.Windows.Media.Brushes.White);
            RefreshStockButton.ToolTip = "Получить свежие остатки и продажи из облака";
        }
    }

    /// <summary>
    /// Turns the window into a view-only screen: scanner and discount input become read-only, cart
    /// and shift controls are hidden, and payment buttons are disabled. These buttons are hidden
    /// after RefreshShiftButton has run, and that method does not change Visibility, so the hidden
    /// state stays until something else changes it.
    /// </summary>
    private void ConfigureOwnerMirrorMode()
    {
        Title = AppSettingsService.ProgramName + " — Зеркало владельца";
        if (SubtitleText != null) SubtitleText.Text = "ОБЛАЧНОЕ ЗЕРКАЛО • ПРОДАЖИ ОТКЛЮЧЕНЫ";
        if (BarcodePlaceholderText != null) BarcodePlaceholderText.Text = "Режим владельца — сканирование отключено";
        if (BarcodeTextBox != null)
        {
            // IsTabStop is cleared as well, so keyboard navigation skips the read-only field.
            BarcodeTextBox.IsReadOnly = true;
            BarcodeTextBox.IsTabStop = false;
        }
        if (ScannerBorder != null)
        {
            ScannerBorder.IsEnabled = false;
            ScannerBorder.Opacity = 0.72;
        }
        if (DiscountTextBox != null)
        {
            DiscountTextBox.IsReadOnly = true;
            DiscountTextBox.IsTabStop = false;
        }
        if (DeleteOneButton != null) DeleteOneButton.Visibility = Visibility.Collapsed;
        if (ClearCartButton != null) ClearCartButton.Visibility = Visibility.Collapsed;
        if (SuspendCartButton != null) SuspendCartButton.Visibility = Visibility.Collapsed;
        if (SuspendedCartsButton != null) SuspendedCartsButton.Visibility = Visibility.Collapsed;
        if (QuickAddProductButton != null) QuickAddProductButton.Visibility = Visibility.Collapsed;
        if (CustomersNavButton != null) CustomersNavButton.Visibility = Visibility.Collapsed;
        if (ShiftButton != null) ShiftButton.Visibility = Visibility.Collapsed;
        if (CashPaymentButton != null)
        {
            CashPaymentButton.IsEnabled = false;
            SetButtonText(CashPaymentButton, "ТОЛЬКО ПРОСМОТР", System.Windows.Media.Brushes.White);
        }
        if (CardPaymentButton != null)
        {
            CardPaymentButton.IsEnabled = false;
            SetButtonText(CardPaymentButton, "ПРОДАЖИ ОТКЛЮЧЕНЫ", System.Windows.Media.Brushes.White);
        }
        if (ModernCheckoutButton != null)
            ModernCheckoutButton.IsEnabled = false;
        if (RefreshStockButton != null)
        {
            SetButtonText(RefreshStockButton, "СИНХРОНИЗИРОВАТЬ", System.Windows.Media.Brushes.White);
            RefreshStockButton.ToolTip = "Получить свежие продажи и остатки с основной кассы";
        }
        UpdateSystemStatus();
    }

    /// <summary>
    /// Builds new header and cell styles on every call, replacing any set before. Backgrounds set
    /// through SetResourceReference follow the named brush resource, so they update if that
    /// resource changes without this method running again.
    /// </summary>
    private void ApplyThemeDetails()
    {
        bool darkTheme = string.Equals(AppSettingsService.Current.Theme, "Dark", StringComparison.OrdinalIgnoreCase);
        var controlLabelBrush = darkTheme ? System.Windows.Media.Brushes.White : Brush(15, 23, 42);
        SetButtonText(SettingsButton, "Настройки", controlLabelBrush);
        SettingsButton.SetResourceReference(Control.BackgroundProperty, "SlateButtonBrush");
        SettingsButton.Foreground = controlLabelBrush;
        SetButtonText(ProductsNavButton, "Склад", System.Windows.Media.Brushes.White);
        SetButtonText(SalesNavButton, "Отчёты", System.Windows.Media.Brushes.White);
        SetButtonText(CustomersNavButton, "Клиенты", System.Windows.Media.Brushes.White);
        ProductsNavButton.SetResourceReference(Control.BackgroundProperty, "BrandButtonBrush");
        SalesNavButton.SetResourceReference(Control.BackgroundProperty, "BrandButtonBrush");
        CustomersNavButton.SetResourceReference(Control.BackgroundProperty, "BrandButtonBrush");
        SetButtonText(ClearCartButton, "Очистить", darkTheme ? System.Windows.Media.Brushes.White : Brush(17, 24, 39));

        if (SuspendCartButton != null)
            SuspendCartButton.SetResourceReference(Control.BackgroundProperty, "VioletButtonBrush");
        if (SuspendedCartsButton != null)
            SuspendedCartsButton.SetResourceReference(Control.BackgroundProperty, "BrandButtonBrush");
        if (BarcodeTextBox != null)
        {
            BarcodeTextBox.Background = System.Windows.Media.Brushes.Transparent;
            BarcodeTextBox.BorderThickness = new Thickness(0);
            // The replacement template drops the default TextBox chrome so the surrounding scanner
            // border shows through.
            BarcodeTextBox.Template = TransparentTextBoxTemplate();
        }
        if (CartDataGrid != null)
        {
            var cartSurface = darkTheme ? Brush(17, 24, 39) : System.Windows.Media.Brushes.White;
            var headerSurface = darkTheme ? Brush(30, 41, 59) : Brush(248, 250, 252);
            var primaryText = darkTheme ? Brush(248, 250, 252) : Brush(15, 23, 42);
            var mutedText = darkTheme ? Brush(203, 213, 225) : Brush(100, 116, 139);
            var line = darkTheme ? Brush(71, 85, 105) : Brush(226, 232, 240);

            CartDataGrid.Background = cartSurface;
            CartDataGrid.Foreground = primaryText;
            CartDataGrid.RowBackground = cartSurface;
            // Alternate rows differ only slightly from cartSurface, so striping stays subtle in
            // both themes.
            CartDataGrid.AlternatingRowBackground = darkTheme ? Brush(23, 32, 51) : Brush(250, 252, 255);
            CartDataGrid.HorizontalGridLinesBrush = line;
            CartDataGrid.VerticalGridLinesBrush = System.Windows.Media.Brushes.Transparent;

            // The header style uses the muted text colour and a bottom-only 1 px line, matching
            // the row separators set above.
            var headerStyle = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
            headerStyle.Setters.Add(new Setter(Control.BackgroundProperty, headerSurface));
            headerStyle.Setters.Add(new Setter(Control.ForegroundProperty, mutedText));
            headerStyle.Setters.Add(new Setter(Control.BorderBrushProperty, line));
            headerStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 0, 1)));
            headerStyle.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.Bold));
            headerStyle.Setters.Add(new Setter(HeightProperty, 38d));
            headerStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(10, 0, 10, 0)));
            CartDataGrid.ColumnHeaderStyle = headerStyle;

            var cellStyle = new Style(typeof(DataGridCell));
            // Cells are transparent so the grid's RowBackground and AlternatingRowBackground show
            // through.
            cellStyle.Setters.Add(new Setter(Control.BackgroundProperty, System.Windows.Media.Brushes.Transparent));
            cellStyle.Setters.Add(new Setter(Control.ForegroundProperty, primaryText));
            cellStyle.Setters.Add(new Setter(Control.BorderBrushProperty, line));
            cellStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 0, 1)));
            cellStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(12, 0, 12, 0)));
            CartDataGrid.CellStyle = cellStyle;
        }

        ClarifyClickableAreas();
    }

    /// <summary>
    /// Gives each listed button a hand cursor, a 1 px border and a light shadow so it reads as
    /// clickable. Neutral buttons share the theme-dependent border, while shift, delete, payment
    /// and suspend buttons get their own colours.
    /// </summary>
    private void ClarifyClickableAreas()
    {
        var defaultBorder = string.Equals(AppSettingsService.Current.Theme, "Dark", StringComparison.OrdinalIgnoreCase)
            ? Brush(100, 116, 139)
            : Brush(148, 163, 184);

        FrameButton(SettingsButton, defaultBorder);
        FrameButton(ShiftButton, Brush(194, 101, 0));
        FrameButton(ProductsNavButton, defaultBorder);
        FrameButton(SalesNavButton, defaultBorder);
        FrameButton(CustomersNavButton, defaultBorder);
        FrameButton(DeleteOneButton, Brush(220, 38, 38));
        FrameButton(ClearCartButton, defaultBorder);
        FrameButton(CashPaymentButton, Brush(29, 78, 216));
        FrameButton(CardPaymentButton, Brush(29, 78, 216));
        FrameButton(SuspendCartButton, Brush(109, 40, 217));
        FrameButton(SuspendedCartsButton, Brush(29, 78, 216));

        if (DiscountTextBox != null)
        {
            DiscountTextBox.BorderBrush = defaultBorder;
            DiscountTextBox.BorderThickness = new Thickness(1);
        }
    }

    /// <summary>
    /// Null buttons are ignored, so controls absent from the layout are skipped. The shadow
    /// replaces any existing Effect on the button.
    /// </summary>
    private static void FrameButton(Button button, System.Windows.Media.Brush border)
    {
        if (button == null) return;
        button.Cursor = Cursors.Hand;
        button.BorderBrush = border;
        button.BorderThickness = new Thickness(1);
        button.Effect = Shadow(0.10, 8, 2);
    }

    /// <summary>
    /// Three states are shown: no open shift, an open shift without a seller, and an open shift
    /// with a seller whose name becomes the subtitle. Any exception while reading the shift falls
    /// back to a slate button with a plain label instead of propagating.
    /// </summary>
    private void RefreshShiftButton()
    {
        if (ShiftButton == null) return;
        try
        {
            var shift = new ShiftRepository().GetOpenShift();
            // The success brush is used only when a shift is open and has a seller; both other
            // states get the warning brush.
            ShiftButton.SetResourceReference(Control.BackgroundProperty,
                shift != null && shift.HasSeller ? "SuccessButtonBrush" : "WarningButtonBrush");

            if (shift == null)
            {
                SetShiftButtonContent(UiLocalizationService.T("EnterShiftCaps"), UiLocalizationService.T("SellerRequiredShort"));
            }
            else if (!shift.HasSeller)
            {
                SetShiftButtonContent(UiLocalizationService.T("ShiftOpen"), UiLocalizationService.T("SellerRequiredShort"));
            }
            else
            {
                SetShiftButtonContent(UiLocalizationService.T("ShiftOpen"), shift.SellerName);
            }
        }
        catch
        {
            ShiftButton.SetResourceReference(Control.BackgroundProperty, "SlateButtonBrush");
            SetButtonText(ShiftButton, "СМЕНА", System.Windows.Media.Brushes.White);
        }
    }

    private void SetShiftButtonContent(string title, string subtitle)
    {
        if (ShiftButton == null) return;
        // Clearing Tag removes any marker a previous styling helper set, such as the quick-action
        // tag.
        ShiftButton.Tag = null;
        // Content is two centred white lines: a bold title and a semibold subtitle capped at 166
        // px with an ellipsis, so a long seller name does not widen the button.
        ShiftButton.Content = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Children =
            {
                new TextBlock
                {
                    Text = title,
                    Foreground = System.Windows.Media.Brushes.White,
                    FontSize = 10,
                    FontWeight = FontWeights.Bold,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    TextAlignment = TextAlignment.Center
                },
                new TextBlock
                {
                    Text = subtitle,
                    Foreground = System.Windows.Media.Brushes.White,
                    FontSize = 10,
                    FontWeight = FontWeights.SemiBold,
                    MaxWidth = 166,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    TextAlignment = TextAlignment.Center
                }
            }
        };
    }

    /// <summary>
    /// Public so callers can run it once the window exists. It opens a modal ShiftsWindow owned by
    /// this window when there is no open shift or no seller. Errors are shown as a warning box
    /// instead of propagating, and the button is refreshed in every case, after the dialog closes,
    /// so it reflects whatever the dialog changed.
    /// </summary>
    public void EnsureShiftAtStartup()
    {
        try
        {
            var shift = new ShiftRepository().GetOpenShift();
            if (shift == null || !shift.HasSeller)
            {
                var window = new ShiftsWindow { Owner = this };
                window.ShowDialog();
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, AppSettingsService.ProgramName, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        RefreshShiftButton();
    }

    /// <summary>
    /// Builds a minimal TextBox template: a transparent Border holding a ScrollViewer named
    /// PART_ContentHost, the part WPF's TextBox needs in order to show and edit its text.
    /// </summary>
    private static ControlTemplate TransparentTextBoxTemplate()
    {
        var template = new ControlTemplate(typeof(TextBox));
        var border = new FrameworkElementFactory(typeof(Border));
        border.SetValue(Border.BackgroundProperty, System.Windows.Media.Brushes.Transparent);
        var host = new FrameworkElementFactory(typeof(ScrollViewer));
        host.Name = "PART_ContentHost";
        border.AppendChild(host);
        template.VisualTree = border;
        return template;
    }

    /// <summary>
    /// Gives a button a fixed 40 px height, bold 13 pt text, left-aligned content and an 8 px
    /// bottom gap for stacking in a vertical list.
    /// </summary>
    private static void StyleNavigationButton(Button button)
    {
        if (button == null) return;
        button.Height = 40;
        button.FontSize = 13;
        button.FontWeight = FontWeights.Bold;
        button.Margin = new Thickness(0, 0, 0, 8);
        button.HorizontalContentAlignment = HorizontalAlignment.Left;
        button.Padding = new Thickness(18, 0, 18, 0);
    }

    /// <summary>
    /// Null buttons are ignored. Foreground is set on both the button and the TextBlock; the
    /// TextBlock's own value is the one used for the label. Wrapping with a 14 px line height lets
    /// long labels take several lines instead of being cut.
    /// </summary>
    private static void SetButtonText(Button button, string text, System.Windows.Media.Brush foreground)
    {
        if (button == null) return;
        button.Tag = null;
        button.Foreground = foreground;
        button.Content = new TextBlock
        {
            Text = text,
            Foreground = foreground,
            FontWeight = FontWeights.Bold,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
            TextAlignment = TextAlignment.Left,
            TextWrapping = TextWrapping.Wrap,
            TextTrimming = TextTrimming.None,
            LineHeight = 14
        };
    }

    /// <summary>
    /// When the scanner grid's first child sits in column 0, it is replaced with a plate from
    /// ScannerInputVisual.CreatePlate(42), and column 0 is narrowed to 54 px. Only the first child
    /// is checked, and a repeat call swaps in a new plate again.
    /// </summary>
    private void CleanScanner()
    {
        if (ScannerBorder?.Child is not Grid grid || grid.Children.Count == 0)
            return;
        if (grid.ColumnDefinitions.Count > 0)
            grid.ColumnDefinitions[0].Width = new GridLength(54);

        if (Grid.GetColumn(grid.Children[0]) == 0)
        {
            grid.Children.RemoveAt(0);
            var plate = AlnoNor.Controls.ScannerInputVisual.CreatePlate(42);
            Grid.SetColumn(plate, 0);
            grid.Children.Insert(0, plate);
        }
    }

    /// <summary>
    /// Adds the badge only once, since an existing ScannerStatusBadge returns early. The grid is
    /// padded to at least two columns, column 1 becomes star-sized, and an auto column is appended
    /// for the badge. For example, a grid with 2 columns gets a third, and the badge goes to column
    /// 2; with 3 columns, it goes to the new column 3.
    /// </summary>
    private void EnsureScannerStatusBadge()
    {
        if (ScannerStatusBadge != null || ScannerBorder?.Child is not Grid gridContainer)
            return;

        while (gridContainer.ColumnDefinitions.Count < 2)
            gridContainer.ColumnDefinitions.Add(new ColumnDefinition());
        gridContainer.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
        gridContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        ScannerStatusText = new TextBlock
        {
            FontSize = 10,
            FontWeight = FontWeights.Bold,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        ScannerStatusBadge = new Border
        {
            MinWidth = 128,
            MaxWidth = 170,
            Height = 32,
            Margin = new Thickness(10, 0, 0, 0),
            Padding = new Thickness(11, 0, 11, 0),
            CornerRadius = new CornerRadius(10),
            VerticalAlignment = VerticalAlignment.Center,
            Child = ScannerStatusText
        };
        Grid.SetColumn(ScannerStatusBadge, gridContainer.ColumnDefinitions.Count - 1);
        gridContainer.Children.Add(ScannerStatusBadge);
        // The new badge starts in the ready state, the same status ApplyBranding uses for an empty
        // scanner box.
        SetScannerStatus(UiLocalizationService.T("ScannerReadyCaps"), false, false);
    }
}
