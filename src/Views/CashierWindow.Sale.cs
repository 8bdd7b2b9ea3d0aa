/*
 * Runs the cashier window's sale flow and keeps the window's product, statistics and status
 * displays current. CompleteSale checks the workstation role, the re-entry flag, the licence, the
 * cart and the payment. It then spreads the discount over the cart lines, saves the sale, queues
 * it for other terminals when that is enabled, and clears the cart. Last it refreshes the views,
 * shows a receipt and asks for a cloud sync. Cloud and shared-POS events come back onto the
 * dispatcher thread before they touch controls. CartLine feeds the cart grid through change
 * notification, and ProductSearchResultRow lays out one search hit from its data context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.ComponentModel;
using System.Data;
using System.Windows.Documents;
using System.Windows.Media;
using AlnoNor.Database;
using AlnoNor.Infrastructure;
using AlnoNor.Models;
using AlnoNor.Services;
using System.Windows.Data;

namespace AlnoNor.Views
{
    /// <summary>
    /// One row of the product search list: name and barcode stacked in a flexible left column,
    /// price in a fixed 150-unit column, stock in a fixed 90-unit column. All text is bound to
    /// properties of the row's data context, so one instance is reused for any item shown.
    /// </summary>
    public sealed class ProductSearchResultRow : Grid
    {
        public ProductSearchResultRow()
        {
            Margin = new Thickness(12, 8, 12, 8);
            ColumnDefinitions.Add(new ColumnDefinition());
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(150) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });

            var left = new StackPanel();
            var name = new TextBlock { FontSize = 14, FontWeight = FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis };
            name.SetBinding(TextBlock.TextProperty, new Binding("Name"));
            // A resource reference rather than a fixed brush, so the colour follows the "InkBrush"
            // resource if it is replaced at run time.
            name.SetResourceReference(TextBlock.ForegroundProperty, "InkBrush");
            var barcode = new TextBlock { FontSize = 11, Margin = new Thickness(0, 3, 0, 0) };
            // The format pattern is fetched from UiLocalizationService once, when the row is
            // built. A later language change does not alter rows that already exist.
            barcode.SetBinding(TextBlock.TextProperty, new Binding("Barcode") { StringFormat = UiLocalizationService.T("BarcodePattern") });
            barcode.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
            left.Children.Add(name);
            left.Children.Add(barcode);
            Children.Add(left);

            var price = new TextBlock { VerticalAlignment = VerticalAlignment.Center, FontSize = 14, FontWeight = FontWeights.Bold };
            price.SetBinding(TextBlock.TextProperty, new Binding("PriceText"));
            price.SetResourceReference(TextBlock.ForegroundProperty, "InkBrush");
            Grid.SetColumn(price, 1);
            Children.Add(price);

            var stock = new TextBlock { VerticalAlignment = VerticalAlignment.Center, TextAlignment = TextAlignment.Right, FontSize = 12, FontWeight = FontWeights.SemiBold };
            stock.SetBinding(TextBlock.TextProperty, new Binding("Quantity") { StringFormat = UiLocalizationService.T("StockPattern") });
            stock.SetResourceReference(TextBlock.ForegroundProperty, "SuccessBrush");
            Grid.SetColumn(stock, 2);
            Children.Add(stock);
        }
    }

    /// <summary>
    /// A cart entry that copies the product's id, name, barcode and stock when it is built. Later
    /// changes to the Product do not reach it. Only Quantity can change afterwards, and it raises
    /// change events for itself and for the values derived from it.
    /// </summary>
    public sealed class CartLine : INotifyPropertyChanged
    {
        private int quantity;

        /// <summary>
        /// Passes 0 as the price for a null product so that the check in the main constructor
        /// raises ArgumentNullException before anything dereferences the product.
        /// </summary>
        public CartLine(Product product)
            : this(product, product == null ? 0 : product.Price, 1)
        {
        }

        public CartLine(Product product, decimal price, int initialQuantity)
        {
            if (product == null) throw new ArgumentNullException("product");
            ProductId = product.Id;
            Name = product.Name;
            Barcode = product.Barcode;
            Price = price;
            Stock = product.Quantity;
            // Clamps the starting quantity to the stock with a floor of 1. For example, a request
            // of 5 with stock 3 gives 3, and a request of 1 with stock 0 gives 1. The Quantity
            // setter applies no such clamp.
            quantity = Math.Max(1, Math.Min(initialQuantity, Stock));
        }

        public int ProductId { get; private set; }
        public string Name { get; private set; }
        public string Barcode { get; private set; }
        public decimal Price { get; private set; }
        public string PriceText { get { return AppSettingsService.FormatMoney(Price); } }
        public int Stock { get; private set; }

        public int Quantity
        {
            get { return quantity; }
            set
            {
                // Setting the same value raises no events.
                if (quantity == value) return;
                quantity = value;
                OnPropertyChanged("Quantity");
                // Total and TotalText are computed from Quantity, so bindings to them are told to
                // re-read as well.
                OnPropertyChanged("Total");
                OnPropertyChanged("TotalText");
            }
        }

        public decimal Total { get { return Price * Quantity; } }
        public string TotalText { get { return AppSettingsService.FormatMoney(Total); } }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            // Copies the handler to a local first, so a subscriber removed between the null check
            // and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(name));
        }
    }

    public sealed partial class CashierWindow : Window, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Maps a connection id to the field it fills, by array position. Positions 0, 19 and 20
        /// hold null. Ids 19 and 20 are the quantity buttons wired in IStyleConnector.Connect.
        /// </summary>
        private static readonly string[] ConnectionNames = new string[]
        {
            null, "HeaderBrandPanel", "LogoEllipse", "BrandNameText", "SubtitleText", "HeaderLicenseStatusText",
            "HeaderCloudStatusText", "SettingsButton", "ScannerBorder", "BarcodeTextBox", "BarcodePlaceholderText",
            "ProductSearchPopup", "SearchResultsHeaderText", "SearchResultsHintText", "SearchNameHeaderText",
            "SearchPriceHeaderText", "SearchStockHeaderText", "ProductSearchListBox", "CartDataGrid", null, null,
            "EmptyCartPanel", "EmptyCartTitleText", "EmptyCartText", "TotalTextBlock", "DiscountInlineLabelText",
            "DiscountTextBox", "DeleteOneButton", "ClearCartButton", "CashPaymentButton", "CardPaymentButton",
            "ProductsNavButton", "SalesNavButton", "TodaySummaryTitleText", "CashStatTitleText", "CashTodayText",
            "CardStatTitleText", "CardTodayText", "RevenueStatTitleText", "RevenueTodayText", "WeeklyAmountTitleText",
            "WeeklyAmountSubtitleText", "WeeklyAmountText", "CashierNavButton", "ProductsTitleText", "ProductsCountText",
            "LowStockText", "BarcodeHintText", "QuickActionsText", "QuickAddProductButton", "RefreshStockButton",
            "LowStockButton", "SelectToCartText", "CartTitleText", "CartStatusText", "DiscountLabelText",
            "DiscountHintText", "SubtotalLabelText", "SubtotalTextBlock", "DiscountAmountLabelText",
            "DiscountAmountTextBlock", "TotalLabelText", "ProductsDataGrid", "FooterStatusPanel", "DateTextBlock",
            "TimeTextBlock", "WelcomeText", "VersionTextBlock"
        };

        private void CompleteSale(CheckoutPaymentResult payment)
        {
            // Mirror workstations never record sales, and saleInProgress stops a second click from
            // starting a sale while one is already running.
            if (WorkstationService.IsOwnerMirror) return;
            if (saleInProgress) return;
            // A shared second cashier may sell whatever the licence state is. This check runs
            // before the empty-cart test, so a blocked licence shows the warning even with an
            // empty cart.
            if (!LicenseService.CanSell() && !WorkstationService.IsSharedCashier)
            {
                MessageBox.Show(this, UiLocalizationService.T("LicenseSaleBlocked"), AppSettingsService.ProgramName, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (cart.Count == 0 || payment == null) return;

            decimal subtotal = cart.Sum(delegate(CartLine line) { return line.Total; });
            DiscountCalculation calculation = CalculateDiscount(subtotal);
            decimal discount = calculation.DiscountAmount;
            decimal total = calculation.Total;
            // Scales each line by the ratio of the discounted total to the subtotal. For example,
            // subtotal 200 and total 180 give a factor of 0.9, so a 50.00 line is stored as 45.00.
            // A zero subtotal uses 1, which avoids dividing by zero.
            decimal discountFactor = subtotal == 0 ? 1 : total / subtotal;
            List<SaleLine> saleLines = cart.Select(delegate(CartLine line)
            {
                return new SaleLine
                {
                    ProductId = line.ProductId,
                    ProductName = line.Name,
                    Quantity = line.Quantity,
                    UnitPrice = line.Price,
                    TotalPrice = Math.Round(line.Total * discountFactor, CurrencyCatalogService.GetFractionDigits(AppSettingsService.Current.Currency), MidpointRounding.AwayFromZero)
                };
            }).ToList();
            // One timestamp is used for the saved sale, the offline queue entry and the receipt,
            // so all three agree.
            DateTime saleDate = DateTime.Now;
            try
            {
                // The flag is set before the two refresh calls, so they run while the sale is
                // marked as in progress.
                saleInProgress = true;
                UpdateCartActionState();
                RefreshModernCheckoutPanel();
                // A blank PaymentType is rebuilt from the cash and card amounts. Otherwise the
                // caller's value is used as given.
                string paymentType = string.IsNullOrWhiteSpace(payment.PaymentType)
                    ? PaymentTypeService.Encode(payment.CashAmount, payment.CardAmount)
                    : payment.PaymentType;
                SaleReceipt savedSale = repository.SaveSale(saleLines, paymentType, saleDate, subtotal, discount, total);
                if (AppSettingsService.Current.MultiTerminalEnabled)
                    OfflineSaleQueueService.Enqueue(savedSale.Id, saleLines, paymentType, saleDate);
                ReceiptData receipt = new ReceiptData
                {
                    Number = savedSale.ReceiptNumber,
                    Date = saleDate,
                    PaymentType = paymentType,
                    Subtotal = subtotal,
                    Discount = discount,
                    Total = total,
                    CashReceived = payment.ReceivedAmount,
                    Change = payment.ChangeAmount,
                    Items = cart.Select(delegate(CartLine line)
                    {
                        return new ReceiptItem
                        {
                            Name = line.Name,
                            Quantity = line.Quantity,
                            Price = line.Price,
                            Amount = line.Total
                        };
                    }).ToList()
                };

                // The receipt is built from the cart before this clear. Reversing the two steps
                // would produce an empty item list.
                cart.Clear();
                DiscountTextBox.Text = "0";
                RefreshAll();
                ShowReceiptAfterSale(receipt);
                CloudSyncService.RequestSync();
            }
            catch (Exception ex)
            {
                // On any failure the error text is shown and the cart is left as it was, so the
                // cashier can try again.
                MessageBox.Show(this, ex.Message, AppSettingsService.ProgramName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs on success and on failure, so the window never stays locked in the
                // in-progress state.
                saleInProgress = false;
                RefreshCartTotals();
            }
        }

        /// <summary>
        /// Status events may arrive from other threads. The update runs inline on the UI thread;
        /// otherwise it is queued asynchronously, and the event source does not wait for it.
        /// </summary>
        private void CloudSyncStatusChanged(object sender, EventArgs e)
        {
            if (Dispatcher.CheckAccess()) UpdateSystemStatus();
            else Dispatcher.BeginInvoke(new Action(UpdateSystemStatus));
        }

        private void CloudMirrorStatusChanged(object sender, EventArgs e)
        {
            if (Dispatcher.CheckAccess()) UpdateSystemStatus();
            else Dispatcher.BeginInvoke(new Action(UpdateSystemStatus));
        }

        private void CloudMirrorSnapshotUpdated(object sender, EventArgs e)
        {
            // Reloads products, statistics, cart totals and the shift button after the mirror data
            // changes, using the same thread hand-off as the status handlers.
            if (Dispatcher.CheckAccess()) RefreshAll(); else Dispatcher.BeginInvoke(new Action(RefreshAll));
        }

        private void SharedPosSnapshotUpdated(object sender, EventArgs e)
        {
            if (Dispatcher.CheckAccess()) RefreshAll(); else Dispatcher.BeginInvoke(new Action(RefreshAll));
        }

        private void UpdateSystemStatus()
        {
            // The header blocks can be null before the layout is connected. Events that arrive
            // that early are ignored.
            if (HeaderLicenseStatusText == null || HeaderCloudStatusText == null) return;

            // An owner mirror shows fixed Russian text that is not looked up through
            // UiLocalizationService. Its cloud line reflects CloudMirrorService instead of
            // CloudSyncService, and it returns before the licence and sync logic below.
            if (WorkstationService.IsOwnerMirror)
            {
                HeaderLicenseStatusText.Text = "●  ВЛАДЕЛЕЦ • ТОЛЬКО ПРОСМОТР";
                HeaderLicenseStatusText.Foreground = Brush(29, 78, 216);
                if (CloudMirrorService.Status == CloudMirrorStatus.Synced)
                {
                    HeaderCloudStatusText.Text = "Облачное зеркало обновлено";
                    HeaderCloudStatusText.Foreground = Brush(5, 128, 75);
                }
                else if (CloudMirrorService.Status == CloudMirrorStatus.Syncing)
                {
                    HeaderCloudStatusText.Text = "Получаем данные кассы…";
                    HeaderCloudStatusText.Foreground = Brush(29, 78, 216);
                }
                else if (CloudMirrorService.Status == CloudMirrorStatus.Offline)
                {
                    HeaderCloudStatusText.Text = "Нет связи • показана сохранённая копия";
                    HeaderCloudStatusText.Foreground = Brush(190, 18, 60);
                }
                else
                {
                    HeaderCloudStatusText.Text = "Облачное зеркало готово";
                    HeaderCloudStatusText.Foreground = Brush(71, 85, 105);
                }
                return;
            }

            // A shared cashier gets its own licence label here. Each licence branch below excludes
            // shared cashiers, so this label stays in place.
            if (WorkstationService.IsSharedCashier)
            {
                HeaderLicenseStatusText.Text = "●  ВТОРАЯ КАССА • ПРОДАЖИ ВКЛЮЧЕНЫ";
                HeaderLicenseStatusText.Foreground = Brush(5, 128, 75);
            }

            LicenseInfo license = LicenseService.GetInfo();
            if (!WorkstationService.IsSharedCashier && license.State == LicenseState.Active)
            {
                HeaderLicenseStatusText.Text = "●  " + UiLocalizationService.T("LicenseActive");
                HeaderLicenseStatusText.Foreground = Brush(5, 128, 75);
            }
            else if (!WorkstationService.IsSharedCashier && license.State == LicenseState.Trial)
            {
                HeaderLicenseStatusText.Text = "●  " + UiLocalizationService.T("LicenseTrial") + " " + license.TrialDaysRemaining;
                HeaderLicenseStatusText.Foreground = Brush(180, 83, 9);
            }
            else if (!WorkstationService.IsSharedCashier)
            {
                HeaderLicenseStatusText.Text = "●  " + UiLocalizationService.T("LicenseExpired");
                HeaderLicenseStatusText.Foreground = Brush(190, 18, 60);
            }

            if (CloudSyncService.Status == CloudSyncStatus.Synced)
            {
                HeaderCloudStatusText.Text = UiLocalizationService.T("CloudSynced");
                HeaderCloudStatusText.Foreground = Brush(5, 128, 75);
            }
            else if (CloudSyncService.Status == CloudSyncStatus.Syncing)
            {
                HeaderCloudStatusText.Text = UiLocalizationService.T("CloudSyncing");
                HeaderCloudStatusText.Foreground = Brush(29, 78, 216);
            }
            else if (CloudSyncService.Status == CloudSyncStatus.Ready)
            {
                HeaderCloudStatusText.Text = UiLocalizationService.T("CloudReady");
                HeaderCloudStatusText.Foreground = Brush(5, 128, 75);
            }
            else if (CloudSyncService.Status == CloudSyncStatus.Offline)
            {
                // When offline, the count of queued sales is appended. For example, 3 pending
                // gives the offline text, " • 3 " and the queued-sales text; a count of 0 shows
                // the offline text alone.
                int queued = OfflineSaleQueueService.PendingCount;
                HeaderCloudStatusText.Text = queued > 0
                    ? UiLocalizationService.T("CloudOffline") + " • " + queued + " " + UiLocalizationService.T("SalesQueued")
                    : UiLocalizationService.T("CloudOffline");
                HeaderCloudStatusText.Foreground = Brush(190, 18, 60);
            }
            else
            {
                // Every status not matched above shows "disabled" text, except NotConfigured,
                // which has its own.
                HeaderCloudStatusText.Text = CloudSyncService.Status == CloudSyncStatus.NotConfigured
                    ? UiLocalizationService.T("CloudNotConfigured")
                    : UiLocalizationService.T("CloudDisabled");
                HeaderCloudStatusText.Foreground = Brush(71, 85, 105);
            }
        }

        private void ShowReceiptAfterSale(ReceiptData receipt)
        {
            // The test flag is cleared on every call and set only when receipts are enabled. It is
            // set before the suppression check, so a test can see that a receipt was requested
            // without a modal window opening.
            receiptWindowRequestedForTest = false;
            if (!AppSettingsService.Current.ShowReceiptAfterSale) return;
            receiptWindowRequestedForTest = true;
            if (suppressReceiptWindowForTest) return;
            ReceiptWindow receiptWindow = new ReceiptWindow(receipt);
            receiptWindow.Owner = this;
            receiptWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // ShowDialog blocks until the receipt window closes. The cloud sync request in
            // CompleteSale comes after this call, so it waits for the window too.
            receiptWindow.ShowDialog();
        }

        /// <summary>
        /// End-to-end self-check of one cash sale. It returns true only if a receipt was requested,
        /// the cart ended empty and exactly one receipt was added. Details go into
        /// ReceiptTestDiagnostic either way.
        /// </summary>
        internal bool CompleteSaleAndConfirmReceiptForTest()
        {
            bool previousReceiptSetting = AppSettingsService.Current.ShowReceiptAfterSale;
            try
            {
                // Only a product with stock above zero is picked, so AddProduct has something to
                // sell.
                Product product = repository.GetProducts(null, false).FirstOrDefault(
                    delegate(Product value) { return value.Quantity > 0; });
                if (product == null)
                {
                    ReceiptTestDiagnostic = "no_product";
                    return false;
                }
                int receiptsBefore = repository.CountReceipts();
                suppressReceiptWindowForTest = true;
                receiptWindowRequestedForTest = false;
                // Forces receipts on for this run. The finally block restores the earlier setting
                // and lifts the suppression, even if the sale throws.
                AppSettingsService.Current.ShowReceiptAfterSale = true;
                AddProduct(product);
                CompleteSale("Cash");
                DateTime startedUtc = DateTime.UtcNow;
                // Pumps the dispatcher for up to 3 seconds, checking every 10 ms. The empty
                // Background-priority invoke lets queued work of higher priority run before the
                // flag is checked again.
                while (!receiptWindowRequestedForTest && DateTime.UtcNow < startedUtc.AddSeconds(3))
                {
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate { }));
                    System.Threading.Thread.Sleep(10);
                }
                int receiptsAfter = repository.CountReceipts();
                ReceiptTestDiagnostic =
                    "license=" + LicenseService.GetInfo().State + ";" +
                    "shared=" + SharedPosService.IsEnabled + ";" +
                    "requested=" + receiptWindowRequestedForTest + ";" +
                    "cart=" + cart.Count + ";" +
                    "before=" + receiptsBefore + ";" +
                    "after=" + receiptsAfter;
                // The receipt count must rise by exactly one, so a failed save or a double save
                // both fail the check.
                return receiptWindowRequestedForTest && cart.Count == 0 && receiptsAfter == receiptsBefore + 1;
            }
            finally
            {
                suppressReceiptWindowForTest = false;
                AppSettingsService.Current.ShowReceiptAfterSale = previousReceiptSetting;
            }
        }

        /// <summary>
        /// Products are reloaded first, so the statistics, cart totals and shift button refresh
        /// after the product data is current.
        /// </summary>
        private void RefreshAll()
        {
            RefreshProducts();
            RefreshStatistics();
            RefreshCartTotals();
            RefreshShiftButton();
        }

        private void RefreshProducts()
        {
            // The search index and the product grid both use this one fresh list.
            searchableProducts = repository.GetProducts(null, false);
            productSearchIndex.Update(searchableProducts);
            // The low-stock filter includes the threshold itself: with a threshold of 5, a product
            // with 5 in stock is listed. Without the filter, the grid receives the same list
            // object as searchableProducts.
            List<Product> items = showLowStock
                ? searchableProducts.Where(delegate(Product product)
                    {
                        return product.Quantity <= AppSettingsService.Current.LowStockThreshold;
                    }).ToList()
                : searchableProducts;
            ProductsDataGrid.ItemsSource = items;
            // Both counts cover all products, whether or not the low-stock filter is active.
            ProductsCountText.Text = searchableProducts.Count.ToString();
            int lowStockCount = searchableProducts.Count(delegate(Product product)
            {
                return product.Quantity <= AppSettingsService.Current.LowStockThreshold;
            });
            LowStockText.Text = lowStockCount.ToString();
            RefreshFavoriteProducts();
        }

        private void RefreshStatistics()
        {
            // The three day tiles come from one summary for today. The weekly total comes from a
            // separate query keyed on the same date.
            SalesSummary summary = repository.GetSummary(DateTime.Today);
            CashTodayText.Text = AppSettingsService.FormatMoney(summary.Cash);
            CardTodayText.Text = AppSettingsService.FormatMoney(summary.Card);
            RevenueTodayText.Text = AppSettingsService.FormatMoney(summary.Total);
            WeeklyAmountText.Text = AppSettingsService.FormatMoney(repository.GetWeeklyTotal(DateTime.Today));
        }

        private void UpdateClock()
        {
            DateTime now = DateTime.Now;
            // The date uses the UI culture, so the month name follows the selected language. The
            // time uses the fixed 24-hour "HH:mm:ss" pattern with the thread's current culture.
            DateTextBlock.Text = now.ToString("dd MMMM yyyy", UiLocalizationService.CurrentCulture);
            TimeTextBlock.Text = now.ToString("HH:mm:ss");
        }

        void IComponentConnector.Connect(int connectionId, object target)
        {
            // Resolves the connection id to a name through ConnectionNames.
            BamlConnector.Assign(this, connectionId, target, ConnectionNames);
        }

        void IStyleConnector.Connect(int connectionId, object target)
        {
            Button button = target as Button;
            if (button == null) return;
            // Ids 19 and 20 are the minus and plus buttons inside cart rows, changing the quantity
            // by -1 and +1. Any other target, or any non-Button, is ignored.
            if (connectionId == 19)
            {
                button.Click += delegate(object sender, RoutedEventArgs e) { ChangeQuantity(sender, -1); };
            }
            if (connectionId == 20)
            {
                button.Click += delegate(object sender, RoutedEventArgs e) { ChangeQuantity(sender, 1); };
            }
        }
    }
}
