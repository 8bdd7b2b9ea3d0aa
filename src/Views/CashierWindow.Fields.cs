using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using AlnoNor.Infrastructure;

namespace AlnoNor.Views;

/// <summary>
/// What the markup compiler would generate for CashierWindow.xaml, written by hand because
/// CashierWindow.Sale.cs implements both connectors itself: the named elements, in the
/// connection-id order of ConnectionNames, and InitializeComponent. The build keeps the
/// generated CashierWindow.g.cs out of the compile (AlnoNor.csproj).
/// </summary>
public sealed partial class CashierWindow
{
    private bool contentLoaded;

    // Set by IComponentConnector.Connect while the markup loads, one field per connection id.
    internal StackPanel HeaderBrandPanel = null!;
    internal ContentControl LogoEllipse = null!;
    internal TextBlock BrandNameText = null!, SubtitleText = null!, HeaderLicenseStatusText = null!, HeaderCloudStatusText = null!;
    internal Button SettingsButton = null!;
    internal Border ScannerBorder = null!;
    internal TextBox BarcodeTextBox = null!;
    internal TextBlock BarcodePlaceholderText = null!;
    internal Popup ProductSearchPopup = null!;
    internal TextBlock SearchResultsHeaderText = null!, SearchResultsHintText = null!, SearchNameHeaderText = null!, SearchPriceHeaderText = null!, SearchStockHeaderText = null!;
    // Not readonly: CreateModernSearchPopup replaces the list box from the markup.
    internal ListBox ProductSearchListBox = null!;
    internal DataGrid CartDataGrid = null!;
    internal Border EmptyCartPanel = null!;
    internal TextBlock EmptyCartTitleText = null!, EmptyCartText = null!, TotalTextBlock = null!, DiscountInlineLabelText = null!;
    internal TextBox DiscountTextBox = null!;
    internal Button DeleteOneButton = null!, ClearCartButton = null!, CashPaymentButton = null!, CardPaymentButton = null!, ProductsNavButton = null!, SalesNavButton = null!;
    internal TextBlock TodaySummaryTitleText = null!, CashStatTitleText = null!, CashTodayText = null!, CardStatTitleText = null!, CardTodayText = null!, RevenueStatTitleText = null!, RevenueTodayText = null!;
    internal TextBlock WeeklyAmountTitleText = null!, WeeklyAmountSubtitleText = null!, WeeklyAmountText = null!;
    internal Button CashierNavButton = null!;
    internal TextBlock ProductsTitleText = null!, ProductsCountText = null!, LowStockText = null!, BarcodeHintText = null!, QuickActionsText = null!;
    internal Button QuickAddProductButton = null!, RefreshStockButton = null!, LowStockButton = null!;
    internal TextBlock SelectToCartText = null!, CartTitleText = null!, CartStatusText = null!, DiscountLabelText = null!, DiscountHintText = null!, SubtotalLabelText = null!;
    internal TextBlock SubtotalTextBlock = null!, DiscountAmountLabelText = null!, DiscountAmountTextBlock = null!, TotalLabelText = null!;
    internal DataGrid ProductsDataGrid = null!;
    internal StackPanel FooterStatusPanel = null!;
    internal TextBlock DateTextBlock = null!, TimeTextBlock = null!, WelcomeText = null!, VersionTextBlock = null!;

    // Built in code by the Create* methods; null until they run, or if the layout they expect is
    // missing.
    private Button? CustomersNavButton, SuspendCartButton, SuspendedCartsButton, CalculatorButton, ModernCheckoutButton, DirectorButton, ShiftButton;
    private Grid? ModernQuickActionsGrid;
    private Border? ModernCheckoutCard, ModernRightRail, PremiumEditionBadge, FavoriteProductsCard, ProductSearchPopupShell, DiscountEditorCard, ScannerStatusBadge;
    private TextBlock? ModernCheckoutStatusText, ModernCheckoutItemsText, ModernCheckoutTotalText, FavoriteProductsTitleText, FavoriteProductsEmptyText;
    private TextBlock? ProductSearchTitleText, ProductSearchHintText, ProductSearchFooterText, PayableLabelText, DiscountCaptionText, DiscountAppliedText, DiscountCurrencyText, ScannerStatusText;
    private UniformGrid? FavoriteProductsGrid;

    /// <summary>
    /// Loads the compiled markup once; the fields above are set while it loads.
    /// </summary>
    public void InitializeComponent()
    {
        if (contentLoaded)
        {
            return;
        }

        contentLoaded = true;
        BamlConnector.Load(this, "/AlnoNor;component/src/views/cashierwindow.xaml");
    }

    /// <summary>
    /// The nearest logical parent of type T, or null. Static, because the static
    /// StyleHeaderStatusBadge uses it too.
    /// </summary>
    private static T? FindLogicalAncestor<T>(DependencyObject element) where T : DependencyObject
    {
        for (DependencyObject? parent = LogicalTreeHelper.GetParent(element); parent != null; parent = LogicalTreeHelper.GetParent(parent))
        {
            if (parent is T match)
            {
                return match;
            }
        }

        return null;
    }
}
