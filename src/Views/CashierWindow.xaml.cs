/*
 * Code-behind for a point-of-sale cashier window. The constructor creates the repository and the
 * cart collection, builds the controls that are made in code, wires every event, starts the clock
 * and loads data. Each change to the cart's membership recalculates totals. Toolbar buttons open
 * modal dialogs and refresh the affected data once the dialog closes. An update banner is built in
 * code and stays collapsed until a startup check finds a newer manifest. On close, the window
 * stops its timers and detaches from static service events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using AlnoNor.Database;
using AlnoNor.Models;
using AlnoNor.Services;

namespace AlnoNor.Views;

public sealed partial class CashierWindow
{
    private readonly ShopRepository repository;
    private readonly ProductSearchIndex productSearchIndex = new();
    /// <summary>
    /// Bound to CartDataGrid in the constructor. Adding, removing or clearing lines triggers
    /// RefreshCartTotals, but a property change inside an existing CartLine does not.
    /// </summary>
    private readonly ObservableCollection<CartLine> cart;
    private readonly DispatcherTimer clock;
    /// <summary>
    /// Runs ProductSearchDelayTick at an 85 ms interval. It is created stopped, and nothing in this
    /// constructor starts it.
    /// </summary>
    private readonly DispatcherTimer productSearchDelay;
    private List<Product> searchableProducts = [];
    private string completedSearchQuery = string.Empty;
    private bool showLowStock;
    /// <summary>
    /// Set true when the barcode box gains focus and false when it loses focus. A focus gain is
    /// ignored while initialScannerFocusPending is set.
    /// </summary>
    private bool scannerEntryActive;
    private bool initialScannerFocusPending;
    private bool firstLaunchScannerPrepared;
    private bool saleInProgress;
    private bool suppressReceiptWindowForTest;
    private bool receiptWindowRequestedForTest;
    internal string ReceiptTestDiagnostic { get; private set; } = string.Empty;
    /// <summary>
    /// The four banner fields stay null until CreateUpdateBanner runs, and they remain null if the
    /// window content is not a Grid.
    /// </summary>
    private Border? UpdateBanner;
    private TextBlock? UpdateBannerText;
    private Button? UpdateBannerButton;
    private Button? UpdateBannerDismissButton;
    /// <summary>
    /// Set only when the startup check returns a manifest that OnlineUpdateService reports as
    /// newer. ShowUpdateBanner does nothing while this is null. Dismissing the banner does not
    /// clear it.
    /// </summary>
    private OnlineUpdateManifest? availableUpdate;
    private bool updateInstallInProgress;
    /// <summary>
    /// Captured straight after InitializeComponent, before ApplyBranding runs, so these hold the
    /// logo as the XAML defined it. Both stay null if LogoEllipse is absent.
    /// </summary>
    private DataTemplate? DefaultLogoTemplate;
    private object? DefaultLogoContent;

    public CashierWindow()
    {
        repository = new ShopRepository();
        cart = [];
        // Subscribed while the cart is still empty, so the first RefreshCartTotals call comes from
        // a later change rather than from construction.
        cart.CollectionChanged += (_, _) => RefreshCartTotals();
        // Must run before any named element is used. Every later Create* call and the event wiring
        // read controls that the XAML defines.
        InitializeComponent();
        WorkspaceWindowService.Apply(this);
        CreateUpdateBanner();

        DefaultLogoTemplate = LogoEllipse?.ContentTemplate;
        DefaultLogoContent = LogoEllipse?.Content;

        CreateShiftButton();
        CreateDirectorButton();
        CreateCustomersButton();
        CreateSuspendedCartToolbar();
        CreateModernCheckoutRail();
        CreateFavoriteProductsBar();
        CreateModernSearchPopup();
        CreateMinimalCheckoutBar();
        ConfigureMoneyBindings();
        // Created after the Create* calls but before AttachEvents, so the field is already
        // assigned when the Closed handler stops it.
        productSearchDelay = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(85) };
        productSearchDelay.Tick += ProductSearchDelayTick;
        AttachEvents();
        CartDataGrid.ItemsSource = cart;
        HeaderLicenseStatusText.Text = "OFFLINE";
        HeaderCloudStatusText.Text = "LOCAL";
        VersionTextBlock.Text = "POS  •  " + OnlineUpdateService.CurrentVersion;
        ApplyPremiumDesign();
        ApplyBranding();
        UiLocalizationService.RegisterLanguageRefresh(this, RefreshFavoriteProducts);
        UiLocalizationService.RegisterLanguageRefresh(this, RefreshUpdateBannerLocalization);
        // An owner-mirror workstation listens to the mirror service. Any other workstation listens
        // to the cloud sync service and, in the second block, to shared POS snapshots.
        if (WorkstationService.IsOwnerMirror)
        {
            CloudMirrorService.StatusChanged += CloudMirrorStatusChanged;
            CloudMirrorService.SnapshotUpdated += CloudMirrorSnapshotUpdated;
        }
        else
        {
            CloudSyncService.StatusChanged += CloudSyncStatusChanged;
        }

        if (!WorkstationService.IsOwnerMirror)
        {
            SharedPosService.SnapshotUpdated += SharedPosSnapshotUpdated;
        }
        UpdateSystemStatus();

        // The second tick drives UpdateClock. The direct call that follows fills the display
        // immediately instead of leaving it blank for the first second.
        clock = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        clock.Tick += (_, _) => UpdateClock();
        clock.Start();
        UpdateClock();
        RefreshAll();
    }

    /// <summary>
    /// Replaces the XAML bindings with the formatted PriceText and TotalText properties: cart
    /// columns 2 and 4, and product column 2. The column-count and type checks mean a grid with
    /// fewer columns or non-bound columns keeps its original bindings. For example, a four-column
    /// cart grid is left untouched.
    /// </summary>
    private void ConfigureMoneyBindings()
    {
        if (CartDataGrid != null && CartDataGrid.Columns.Count >= 5)
        {
            if (CartDataGrid.Columns[2] is DataGridBoundColumn priceColumn) priceColumn.Binding = new Binding("PriceText");
            if (CartDataGrid.Columns[4] is DataGridBoundColumn totalColumn) totalColumn.Binding = new Binding("TotalText");
        }

        if (ProductsDataGrid != null && ProductsDataGrid.Columns.Count >= 3 && ProductsDataGrid.Columns[2] is DataGridBoundColumn productPriceColumn)
        {
            productPriceColumn.Binding = new Binding("PriceText");
        }
    }

    /// <summary>
    /// Items.Refresh rebuilds each view, so rows re-read their money text. The Settings handler
    /// calls this after the dialog closes.
    /// </summary>
    private void RefreshMoneyDisplays()
    {
        CartDataGrid?.Items.Refresh();
        ProductsDataGrid?.Items.Refresh();
        ProductSearchListBox?.Items.Refresh();
    }

    private void AttachEvents()
    {
        BarcodeTextBox.TextChanged += BarcodeTextChanged;
        BarcodeTextBox.KeyDown += BarcodeKeyDown;
        // While initialScannerFocusPending is set, a focus gain neither shows the caret nor marks
        // scanner entry active.
        BarcodeTextBox.GotKeyboardFocus += (_, _) =>
        {
            if (initialScannerFocusPending)
            {
                return;
            }

            ShowScannerCaret();
            scannerEntryActive = true;
            UpdateScannerPlaceholder();
        };
        ScannerBorder.PreviewMouseLeftButtonDown += ScannerFieldMouseDown;
        BarcodeTextBox.LostKeyboardFocus += (_, _) =>
        {
            scannerEntryActive = false;
            UpdateScannerPlaceholder();
        };
        ProductSearchListBox.MouseDoubleClick += (_, _) => AddSelectedSearchProduct();
        ProductSearchListBox.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter)
            {
                AddSelectedSearchProduct();
            }
        };
        // Handled at window level in the preview phase, so these handlers see keys and text before
        // the focused control does.
        PreviewKeyDown += CashierPreviewKeyDown;
        PreviewTextInput += CashierPreviewTextInput;
        ProductsDataGrid.MouseDoubleClick += (_, _) => AddProduct(ProductsDataGrid.SelectedItem as Product);
        CartDataGrid.SelectionChanged += (_, _) => UpdateCartActionState();
        DiscountTextBox.TextChanged += (_, _) => RefreshCartTotals();
        DiscountTextBox.GotKeyboardFocus += (_, _) => DiscountTextBox.SelectAll();
        // Fires on leaving the box, so a partly typed discount is normalized even if Enter was
        // never pressed.
        DiscountTextBox.LostKeyboardFocus += (_, _) => NormalizeDiscountInput();
        DiscountTextBox.KeyDown += DiscountKeyDown;

        // ShowDialog blocks until Settings closes. Afterwards branding, owner-mirror mode,
        // localization, data and money text are all reapplied so any changed setting shows at
        // once.
        SettingsButton.Click += (_, _) =>
        {
            new SettingsWindow { Owner = this }.ShowDialog();
            ApplyBranding();
            if (WorkstationService.IsOwnerMirror) ConfigureOwnerMirrorMode();
            UiLocalizationService.ApplyOpenWindows();
            RefreshAll();
            RefreshMoneyDisplays();
        };
        DeleteOneButton.Click += (_, _) => RemoveSelectedLine();
        ClearCartButton.Click += (_, _) => ConfirmClearCart();
        CashPaymentButton.Click += (_, _) => BeginPayment("Cash");
        CardPaymentButton.Click += (_, _) => BeginPayment("Card");
        SuspendCartButton.Click += (_, _) => SuspendCurrentCart();
        SuspendedCartsButton.Click += (_, _) => OpenSuspendedCarts();
        // The modern checkout button always starts a cash payment.
        ModernCheckoutButton.Click += (_, _) => BeginPayment("Cash");
        if (CalculatorButton != null) CalculatorButton.Click += (_, _) => OpenCalculator();
        ProductsNavButton.Click += (_, _) =>
        {
            new ProductsWindow { Owner = this }.ShowDialog();
            RefreshAll();
        };
        SalesNavButton.Click += (_, _) =>
        {
            new SalesWindow { Owner = this }.ShowDialog();
            RefreshStatistics();
        };
        CustomersNavButton.Click += (_, _) => new CustomersWindow { Owner = this }.ShowDialog();
        if (ShiftButton != null)
        {
            ShiftButton.Click += (_, _) =>
            {
                new ShiftsWindow { Owner = this }.ShowDialog();
                RefreshAll();
            };
        }
        if (DirectorButton != null) DirectorButton.Click += (_, _) => new DashboardWindow { Owner = this }.ShowDialog();
        QuickAddProductButton.Click += (_, _) =>
        {
            if (new AddProductWindow(null) { Owner = this }.ShowDialog() == true)
            {
                RefreshAll();
            }
        };
        // Clears the low-stock filter first. It then asks the mirror or cloud sync for new data,
        // and only when shared POS is enabled on a non-mirror workstation. RefreshProducts runs
        // right after the request in the same handler.
        RefreshStockButton.Click += (_, _) =>
        {
            showLowStock = false;
            if (WorkstationService.IsOwnerMirror)
            {
                CloudMirrorService.RequestSync();
            }
            else if (SharedPosService.IsEnabled)
            {
                CloudSyncService.RequestSync(true);
            }
            RefreshProducts();
        };
        LowStockButton.Click += (_, _) =>
        {
            showLowStock = !showLowStock;
            RefreshProducts();
        };
        Closing += CashierClosing;
        // Static service events hold a reference to their handlers. Detaching here keeps those
        // services from calling into, or holding on to, a closed window.
        Closed += (_, _) =>
        {
            clock.Stop();
            productSearchDelay.Stop();
            CloudSyncService.StatusChanged -= CloudSyncStatusChanged;
            CloudMirrorService.StatusChanged -= CloudMirrorStatusChanged;
            CloudMirrorService.SnapshotUpdated -= CloudMirrorSnapshotUpdated;
            SharedPosService.SnapshotUpdated -= SharedPosSnapshotUpdated;
        };
        // Loaded has three handlers, which run in subscription order: scanner preparation, the
        // deferred design pass, then the update check.
        Loaded += (_, _) => PrepareScannerOnFirstLaunch();
        PremiumThemeService.RegisterThemeRefresh(this, () => ApplyBranding());
        BarcodeTextBox.ToolTip = UiLocalizationService.T("ScannerShortcutHelp");
        CartDataGrid.ToolTip = UiLocalizationService.T("CartKeyboardHelp");
        DeleteOneButton.ToolTip = UiLocalizationService.T("RemoveShortcutHelp");
        ClearCartButton.ToolTip = UiLocalizationService.T("ClearShortcutHelp");
        CashPaymentButton.ToolTip = UiLocalizationService.T("CashShortcutHelp");
        CardPaymentButton.ToolTip = UiLocalizationService.T("CardShortcutHelp");
        SuspendCartButton.ToolTip = UiLocalizationService.T("SuspendCartShortcutHelp");
        SuspendedCartsButton.ToolTip = UiLocalizationService.T("SuspendCartShortcutHelp");
        ModernCheckoutButton.ToolTip = UiLocalizationService.T("ModernCheckoutShortcutHelp");
        if (CalculatorButton != null) CalculatorButton.ToolTip = UiLocalizationService.T("CalculatorShortcutHelp");
        // ApplicationIdle priority delays ApplyModernPosDesign until the dispatcher has finished
        // its pending layout and input work after loading.
        Loaded += (_, _) => Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(ApplyModernPosDesign));
        Loaded += async (_, _) => await CheckForUpdateOnStartupAsync();
    }

    private void CreateUpdateBanner()
    {
        // Returns without effect when the root is not a Grid or the banner already exists, so a
        // repeat call adds no second banner.
        if (Content is not Grid root || UpdateBanner != null) return;

        UpdateBannerText = new TextBlock
        {
            FontSize = 14,
            FontWeight = FontWeights.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        // SetResourceReference keeps these brushes and styles dynamic, so a theme refresh recolors
        // the banner without rebuilding it.
        UpdateBannerText.SetResourceReference(TextBlock.ForegroundProperty, "InkBrush");

        UpdateBannerButton = new Button
        {
            MinWidth = 132,
            Height = 38,
            Margin = new Thickness(16, 0, 10, 0),
            Padding = new Thickness(16, 0, 16, 0),
            FontSize = 13,
            FontWeight = FontWeights.Bold,
            Cursor = Cursors.Hand
        };
        UpdateBannerButton.SetResourceReference(FrameworkElement.StyleProperty, "Ultra3DButton");
        UpdateBannerButton.SetResourceReference(Control.BackgroundProperty, "BrandButtonBrush");
        UpdateBannerButton.Foreground = Brushes.White;
        UpdateBannerButton.Click += InstallAvailableUpdate;

        UpdateBannerDismissButton = new Button
        {
            Content = "×",
            Width = 34,
            Height = 34,
            Padding = new Thickness(0),
            FontSize = 20,
            FontWeight = FontWeights.SemiBold,
            Cursor = Cursors.Hand,
            ToolTip = UiLocalizationService.T("UpdateDismiss")
        };
        UpdateBannerDismissButton.SetResourceReference(Control.BackgroundProperty, "PanelBrush");
        UpdateBannerDismissButton.SetResourceReference(Control.ForegroundProperty, "InkBrush");
        UpdateBannerDismissButton.SetResourceReference(Control.BorderBrushProperty, "LineBrush");
        UpdateBannerDismissButton.Click += (_, _) => HideUpdateBanner();

        // Four columns: the icon sits in auto column 0, the text fills star column 1 and trims
        // with an ellipsis, and the install and dismiss buttons take auto columns 2 and 3.
        var content = new Grid();
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var icon = new TextBlock { Text = "↻", FontSize = 23, FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 12, 0) };
        icon.SetResourceReference(TextBlock.ForegroundProperty, "WarningBrush");
        Grid.SetColumn(UpdateBannerText, 1);
        Grid.SetColumn(UpdateBannerButton, 2);
        Grid.SetColumn(UpdateBannerDismissButton, 3);
        content.Children.Add(icon);
        content.Children.Add(UpdateBannerText);
        content.Children.Add(UpdateBannerButton);
        content.Children.Add(UpdateBannerDismissButton);

        UpdateBanner = new Border
        {
            Height = 54,
            Margin = new Thickness(20, 10, 20, 0),
            Padding = new Thickness(16, 7, 10, 7),
            CornerRadius = new CornerRadius(12),
            BorderThickness = new Thickness(1),
            VerticalAlignment = VerticalAlignment.Top,
            Visibility = Visibility.Collapsed,
            Child = content,
            Effect = Shadow(0.12, 16, 2)
        };
        UpdateBanner.SetResourceReference(Border.BackgroundProperty, "PanelBrush");
        UpdateBanner.SetResourceReference(Border.BorderBrushProperty, "WarningBrush");
        // Placed in row 1 of the root grid with Z-index 50, so it draws over the other children of
        // that row. It starts collapsed.
        Grid.SetRow(UpdateBanner, 1);
        Panel.SetZIndex(UpdateBanner, 50);
        root.Children.Add(UpdateBanner);
        // Sets the banner text once at creation. The language-refresh registration in the
        // constructor updates it afterwards.
        RefreshUpdateBannerLocalization();
    }

    /// <summary>
    /// Any exception from the check or the version comparison is swallowed. A failed check
    /// therefore leaves the banner hidden and never interrupts loading.
    /// </summary>
    private async Task CheckForUpdateOnStartupAsync()
    {
        try
        {
            var manifest = await OnlineUpdateService.CheckForNotificationAsync();
            if (manifest is not null && OnlineUpdateService.IsNewer(manifest))
            {
                availableUpdate = manifest;
                ShowUpdateBanner();
            }
        }
        catch { }
    }

    private void ShowUpdateBanner()
    {
        if (UpdateBanner == null || availableUpdate == null) return;
        // Refreshes the text before showing the banner, so it matches the current language even if
        // the language changed since creation.
        RefreshUpdateBannerLocalization();
        UpdateBanner.Visibility = Visibility.Visible;
        ReserveUpdateBannerSpace(true);
    }

    private void HideUpdateBanner()
    {
        if (UpdateBanner != null) UpdateBanner.Visibility = Visibility.Collapsed;
        // Releases the reserved space even when the banner was never created, because this line is
        // outside the null check.
        ReserveUpdateBannerSpace(false);
    }
}
