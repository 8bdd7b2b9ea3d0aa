/*
 * Handles keyboard and scanner input in the cashier window and restyles parts of its chrome.
 * Preview key and text handlers route shortcuts and send stray typing into the barcode box. Enter
 * resolves the typed text to a product through the search index, the repository or the search
 * list, then AddProduct merges it into the cart and returns the scanner to its idle ready state.
 * The code shares cart, productSearchIndex, searchableProducts, productSearchDelay and the scanner
 * flags across these steps. The internal members seed preview catalogs and check layout and
 * behaviour; one of them restores the settings and catalog it changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using AlnoNor.Database;
using AlnoNor.Models;
using AlnoNor.Services;

namespace AlnoNor.Views
{
    public partial class CashierWindow
    {
        /// <summary>
        /// Picks one of three badge looks. Danger wins over active. Danger and idle use fixed RGB
        /// brushes chosen by a case-insensitive "Dark" theme check. Active uses resource
        /// references, so it follows later theme resource changes. Every status gets a bullet
        /// prefix.
        /// </summary>
        private void SetScannerStatus(string text, bool danger, bool active)
        {
            EnsureScannerStatusBadge();
            // If either badge element is still null after the ensure call, the update is skipped,
            // so callers need no null checks.
            if (ScannerStatusBadge == null || ScannerStatusText == null) return;
            bool dark = string.Equals(AppSettingsService.Current.Theme, "Dark", StringComparison.OrdinalIgnoreCase);
            ScannerStatusText.Text = "●  " + text;
            if (danger)
            {
                // Assigning a brush directly replaces any resource reference set by an earlier
                // active state; the active branch sets the reference again when needed.
                ScannerStatusBadge.Background = dark ? Brush(69, 26, 32) : Brush(254, 242, 242);
                ScannerStatusText.SetResourceReference(TextBlock.ForegroundProperty, "DangerBrush");
            }
            else if (active)
            {
                ScannerStatusBadge.SetResourceReference(Border.BackgroundProperty, "SelectionBrush");
                ScannerStatusText.SetResourceReference(TextBlock.ForegroundProperty, "BrandBrush");
            }
            else
            {
                ScannerStatusBadge.Background = dark ? Brush(8, 57, 43) : Brush(236, 253, 245);
                ScannerStatusText.SetResourceReference(TextBlock.ForegroundProperty, "SuccessBrush");
            }
        }

        /// <summary>
        /// Swaps the panel's first child for the vector basket icon. Calling it again swaps the
        /// Viewbox for a fresh one, so the child count stays the same. Turning off hit testing lets
        /// mouse input fall through the panel to elements behind it.
        /// </summary>
        private void CleanEmptyCart()
        {
            var panel = EmptyCartPanel == null ? null : EmptyCartPanel.Child as StackPanel;
            if (panel == null || panel.Children.Count == 0) return;
            panel.Width = 270; panel.HorizontalAlignment = HorizontalAlignment.Center;
            panel.Children.RemoveAt(0);
            panel.Children.Insert(0, CreateEmptyBasketIcon());
            EmptyCartPanel.IsHitTestVisible = false;
            if (EmptyCartTitleText != null) { EmptyCartTitleText.FontSize = 16; EmptyCartTitleText.FontWeight = FontWeights.SemiBold; }
            if (EmptyCartText != null) { EmptyCartText.FontSize = 12; EmptyCartText.Margin = new Thickness(0,5,0,0); }
        }

        /// <summary>
        /// Uniform stretch inside a fixed 70x58 Viewbox scales the outline geometry to the box. The
        /// stroke comes from the MutedBrush resource and the fill stays transparent, so only the
        /// outline is drawn.
        /// </summary>
        private static UIElement CreateEmptyBasketIcon()
                {
                    var iconPath = new Path
                    {
                        Data = Geometry.Parse("M7,14 L11,35 H41 L45,14 Z M16,14 L20,6 M36,14 L32,6 M16,20 V29 M26,20 V29 M36,20 V29"),
                        Fill = Brushes.Transparent,
                        StrokeThickness = 2.2,
                        StrokeStartLineCap = PenLineCap.Round,
                        StrokeEndLineCap = PenLineCap.Round,
                        StrokeLineJoin = PenLineJoin.Round,
                        Stretch = Stretch.Uniform
                    };
                    iconPath.SetResourceReference(Path.StrokeProperty, "MutedBrush");
                    return new Viewbox { Width = 70, Height = 58, Margin = new Thickness(0,0,0,10), HorizontalAlignment = System.Windows.HorizontalAlignment.Center, Child = iconPath };
                }
        /// <summary>
        /// Needs at least four footer children, which prevents an index error when it collapses
        /// indices 0 and 2.
        /// </summary>
        private void CleanFooter()
        {
            if (FooterStatusPanel == null || FooterStatusPanel.Children.Count < 4) return;
            FooterStatusPanel.Children[0].Visibility = Visibility.Collapsed;
            FooterStatusPanel.Children[2].Visibility = Visibility.Collapsed;
            if (DateTextBlock != null) { DateTextBlock.FontSize = 14; DateTextBlock.Margin = new Thickness(0,0,20,0); }
            if (TimeTextBlock != null) TimeTextBlock.FontSize = 14;
            if (WelcomeText != null) WelcomeText.FontSize = 13;
            if (VersionTextBlock != null) VersionTextBlock.FontSize = 12;
        }

        /// <summary>
        /// Shadow opacity is capped: a requested 0.2 becomes 0.08, while 0.05 passes through. The
        /// border colour follows the LineBrush resource. A null border is ignored.
        /// </summary>
        private static void StyleCard(Border border, double radius, double opacity)
        {
            if (border == null) return;
            border.CornerRadius = new CornerRadius(radius);
            border.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            border.BorderThickness = new Thickness(1);
            border.Effect = Shadow(Math.Min(opacity, 0.08), 20, 3);
        }

        /// <summary>
        /// Builds a colour from byte channels and freezes it through the Color overload below.
        /// </summary>
        private static SolidColorBrush Brush(byte red, byte green, byte blue)
        {
            return Brush(Color.FromRgb(red, green, blue));
        }

        /// <summary>
        /// A frozen brush is immutable and can be shared between elements and threads; any later
        /// attempt to change it throws.
        /// </summary>
        private static SolidColorBrush Brush(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Relative end points (0.5,0) and (0.5,1) run the gradient from top centre to bottom
        /// centre. The brush is frozen like the solid ones.
        /// </summary>
        private static LinearGradientBrush VerticalBrush(Color top, Color bottom)
        {
            var brush = new LinearGradientBrush(top, bottom, new Point(.5, 0), new Point(.5, 1));
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Direction 270 casts the shadow straight down. Each call returns a new, unfrozen effect
        /// with a fixed dark colour, so every element gets its own instance.
        /// </summary>
        private static DropShadowEffect Shadow(double opacity, double blur, double depth)
        {
            return new DropShadowEffect
            {
                Color = Color.FromRgb(15, 23, 42),
                Opacity = opacity,
                BlurRadius = blur,
                ShadowDepth = depth,
                Direction = 270,
                RenderingBias = RenderingBias.Performance
            };
        }

        /// <summary>
        /// The discount box must be 29–31 units tall after layout, so an element that has not been
        /// measured fails. Light themes check only that size. Dark themes also check contrast on
        /// the cloud status pill, found as the nearest Border ancestor. For example, a
        /// (240,240,240) pill needs dark text such as (100,116,139). A darker pill needs every text
        /// channel at or above 180. A foreground that is not a SolidColorBrush fails.
        /// </summary>
        internal bool ThemeLayoutValidForTest()
        {
            bool sizeValid = DiscountTextBox != null && DiscountTextBox.ActualHeight >= 29 && DiscountTextBox.ActualHeight <= 31;
            if (!string.Equals(AppSettingsService.Current.Theme, "Dark", StringComparison.OrdinalIgnoreCase)) return sizeValid;
            var textColor = HeaderCloudStatusText == null ? null : HeaderCloudStatusText.Foreground as SolidColorBrush;
            var pillFill = FindLogicalAncestor<Border>(HeaderCloudStatusText);
            var fillColor = pillFill == null ? null : pillFill.Background as SolidColorBrush;
            bool lightPill = fillColor != null && fillColor.Color.R >= 230 && fillColor.Color.G >= 230 && fillColor.Color.B >= 230;
            bool readableDarkText = textColor != null
                && (lightPill
                    ? textColor.Color.R <= 130 && textColor.Color.G <= 145 && textColor.Color.B <= 160
                    : textColor.Color.R >= 180 && textColor.Color.G >= 180 && textColor.Color.B >= 180);
            return sizeValid && readableDarkText;
        }

        /// <summary>
        /// Up and Down wrap through the results. With three items, Down from index 2 goes to 0, and
        /// Up from 0 goes to 2. With nothing selected (-1), Down picks 0 and Up picks the last
        /// item.
        /// </summary>
        private void BarcodeKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                // Runs the search at once when the popup is closed, so the arrow keys work before
                // the debounced search would fire.
                if (!ProductSearchPopup.IsOpen) RefreshProductSearchResults();
                int count = ProductSearchListBox.Items.Count;
                if (count > 0)
                {
                    int next = ProductSearchListBox.SelectedIndex + (e.Key == Key.Down ? 1 : -1);
                    if (next < 0) next = count - 1;
                    if (next >= count) next = 0;
                    ProductSearchListBox.SelectedIndex = next;
                    ProductSearchListBox.ScrollIntoView(ProductSearchListBox.SelectedItem);
                }
                e.Handled = true; return;
            }
            if (e.Key == Key.Escape)
            {
                RestoreScannerReady(true);
                e.Handled = true; return;
            }
            if (e.Key != Key.Enter) return;
            e.Handled = true;
            // Stopping the debounce keeps a queued search from replacing the list while this Enter
            // is being resolved.
            productSearchDelay.Stop();
            string barcode = BarcodeTextBox.Text.Trim();
            // An exact barcode match in the in-memory index comes first; the repository is asked
            // only when the index has none.
            Product product = productSearchIndex.FindExactBarcode(barcode) ?? repository.GetProductByBarcode(barcode);
            // Searches again only when the last completed query differs from the trimmed text
            // (ordinal comparison), so the fallbacks below read results for this text.
            if (product == null && !string.Equals(completedSearchQuery, barcode, StringComparison.Ordinal))
                RefreshProductSearchResults();
            // Falls back to the highlighted result, then to a lone result. With two results and no
            // selection, the "nothing found" status is shown instead.
            if (product == null) product = ProductSearchListBox.SelectedItem as Product;
            if (product == null && ProductSearchListBox.Items.Count == 1)
                product = ProductSearchListBox.Items[0] as Product;
            if (product != null) AddProduct(product);
            else SetScannerStatus(UiLocalizationService.T("ScannerNothingFoundCaps"), true, false);
        }

        /// <summary>
        /// The preview handler sees keys before the focused control does. Alt combinations arrive
        /// as Key.System with the real key in SystemKey, so Alt+1 reaches the shortcut table as D1.
        /// </summary>
        private void CashierPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var actualKey = e.Key == Key.System ? e.SystemKey : e.Key;
            bool textInputFocused = Keyboard.FocusedElement is TextBox || Keyboard.FocusedElement is PasswordBox;
            if (HandleCashierShortcut(actualKey, Keyboard.Modifiers, textInputFocused)) e.Handled = true;
        }

        /// <summary>
        /// Sends typed characters to the barcode box when no text or password box has focus. It
        /// does nothing in owner-mirror mode, when auto-focus is off, or when the input is already
        /// handled or empty. One character outside letters, digits, whitespace, '-', '_' and '.'
        /// drops the whole input.
        /// </summary>
        private void CashierPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (WorkstationService.IsOwnerMirror || e == null || e.Handled || !AppSettingsService.Current.ScannerAutoFocus || string.IsNullOrEmpty(e.Text)) return;
            if (Keyboard.FocusedElement is TextBox || Keyboard.FocusedElement is PasswordBox) return;
            if (!e.Text.All(character => char.IsLetterOrDigit(character) || char.IsWhiteSpace(character) || character == '-' || character == '_' || character == '.')) return;
            // Passing false keeps any partly typed text, so the new characters are appended.
            // Marking the input handled stops the original target from getting it too.
            FocusScanner(false);
            BarcodeTextBox.AppendText(e.Text); BarcodeTextBox.CaretIndex = BarcodeTextBox.Text.Length; e.Handled = true;
        }

        /// <summary>
        /// Returns true when the key was consumed. Function keys and the Alt and Ctrl combinations
        /// work even while a text box has focus.
        /// </summary>
        private bool HandleCashierShortcut(Key key, ModifierKeys modifiers, bool textInputFocused)
        {
            if (key == Key.F2) { FocusScanner(true); return true; }
            if (key == Key.F6) { SuspendCurrentCart(); return true; }
            if (key == Key.F7) { OpenSuspendedCarts(); return true; }
            if (key == Key.F8) { OpenCalculator(); return true; }
            if (key == Key.F9) { BeginPayment("Cash"); return true; }
            // Alt+1 and Alt+2 start cash and card payment from either the top-row digits or the
            // numpad.
            if ((modifiers & ModifierKeys.Alt) != 0 && (key == Key.D1 || key == Key.NumPad1)) { BeginPayment("Cash"); return true; }
            if ((modifiers & ModifierKeys.Alt) != 0 && (key == Key.D2 || key == Key.NumPad2)) { BeginPayment("Card"); return true; }
            // Keep Escape as a search/panel dismissal convention only. The
            // destructive all-cart clear is deliberately bound to Ctrl+Delete
            // so an accidental Escape can never discard a customer's basket.
            if ((modifiers & ModifierKeys.Control) != 0 && key == Key.Delete) { ConfirmClearCart(); return true; }
            // Plain Delete, plus, minus and Escape below keep their normal editing meaning while a
            // text or password box has focus.
            if (textInputFocused) return false;
            if (key == Key.Delete) { RemoveSelectedLine(); return true; }
            // Both the numpad keys and the main-keyboard plus and minus keys change the selected
            // line by one unit.
            if (key == Key.Add || key == Key.OemPlus) { ChangeSelectedQuantity(1); return true; }
            if (key == Key.Subtract || key == Key.OemMinus) { ChangeSelectedQuantity(-1); return true; }
            if (key == Key.Escape) { ProductSearchPopup.IsOpen = false; FocusScanner(false); return true; }
            return false;
        }

        /// <summary>
        /// Gives the modal calculator the total after discount, computed from the summed line
        /// totals. ShowDialog blocks until it closes, then the scanner goes back to ready without
        /// clearing its text.
        /// </summary>
        private void OpenCalculator()
        {
            ProductSearchPopup.IsOpen = false;
            decimal subtotal = cart.Sum(line => line.Total);
            new CalculatorWindow(CalculateDiscount(subtotal).Total) { Owner = this }.ShowDialog();
            RestoreScannerReady(false);
        }

        /// <summary>
        /// Enters active entry mode: the caret is shown, the popup is closed and the status reads
        /// search. Focus is set both logically and for the keyboard so the box receives key input.
        /// </summary>
        private void FocusScanner(bool clear)
        {
            ShowScannerCaret();
            if (clear) BarcodeTextBox.Clear();
            ProductSearchPopup.IsOpen = false;
            scannerEntryActive = true;
            SetScannerStatus(UiLocalizationService.T("ScannerSearchCaps"), false, true);
            UpdateScannerPlaceholder();
            BarcodeTextBox.Focus();
            Keyboard.Focus(BarcodeTextBox);
        }

        /// <summary>
        /// Returns to the idle ready state. Keyboard focus stays on the barcode box with the caret
        /// hidden, so scanner keystrokes still land there. Text is cleared only when asked and only
        /// if there is any.
        /// </summary>
        private void RestoreScannerReady(bool clear)
        {
            productSearchDelay.Stop();
            ProductSearchPopup.IsOpen = false;
            // Replace any other keyboard owner before the hidden caret is moved.
            // This avoids drawing an arbitrary text insertion point inside the
            // product grid or header after the ready placeholder is restored.
            initialScannerFocusPending = true;
            scannerEntryActive = false;
            if (clear && BarcodeTextBox.Text.Length > 0) BarcodeTextBox.Clear();
            HideScannerCaret();
            BarcodeTextBox.Focus();
            Keyboard.Focus(BarcodeTextBox);
            // The pending flag stays set only while the two focus calls above run.
            initialScannerFocusPending = false;
            scannerEntryActive = false;
            HideScannerCaret();
            SetScannerStatus(UiLocalizationService.T("ScannerReadyCaps"), false, false);
            UpdateScannerPlaceholder();
        }

        /// <summary>
        /// A null selection passes through and is ignored by AddProduct.
        /// </summary>
        private void AddSelectedSearchProduct()
        {
            AddProduct(ProductSearchListBox.SelectedItem as Product);
        }

        /// <summary>
        /// Lines are matched by ProductId, so a repeat scan adds one unit to the existing line
        /// instead of adding a new line. Increments stop at the line's Stock: with Stock 5 and
        /// Quantity 5, a message appears and the quantity stays 5. In every case that reaches the
        /// cart, the line is selected, totals are refreshed and the scanner is reset with its text
        /// cleared.
        /// </summary>
        private void AddProduct(Product product)
        {
            if (WorkstationService.IsOwnerMirror) return;
            if (product == null) return;
            // Products with zero or negative stock are refused with an information message before
            // the cart is touched.
            if (product.Quantity <= 0) { MessageBox.Show(this, "Товар закончился.", AppSettingsService.ProgramName, MessageBoxButton.OK, MessageBoxImage.Information); return; }
            CartLine line = cart.FirstOrDefault(value => value.ProductId == product.Id);
            if (line == null) { line = new CartLine(product); cart.Add(line); }
            else if (line.Quantity < line.Stock) line.Quantity += 1;
            else MessageBox.Show(this, "На складе нет большего количества.", AppSettingsService.ProgramName, MessageBoxButton.OK, MessageBoxImage.Information);
            CartDataGrid.SelectedItem = line;
            RefreshCartTotals();
            RestoreScannerReady(true);
        }

        /// <summary>
        /// Adds a product with a negative Id. Its name and price depend on whether the currency
        /// setting is GBP (case-insensitive).
        /// </summary>
        internal void AddPreviewProduct()
        {
            bool pound = string.Equals(AppSettingsService.Current.Currency, "GBP", StringComparison.OrdinalIgnoreCase);
            AddProduct(new Product { Id = -1, Name = pound ? "Wireless charger" : "Демонстрационный товар", Barcode = "PREVIEW", Price = pound ? 49.99m : 125000m, Quantity = 5 });
        }

        /// <summary>
        /// Null text becomes "0" before totals are recalculated.
        /// </summary>
        internal void SetDiscountForPreview(string text)
        {
            DiscountTextBox.Text = text ?? "0";
            RefreshCartTotals();
        }

        /// <summary>
        /// Seeds only the search index, not searchableProducts. It stops the debounce and runs the
        /// search synchronously, so the results for the typed query show at once.
        /// </summary>
        internal void PrepareSmartSearchPreview()
        {
            var products = new List<Product>
            {
                new Product { Id = -11, Name = "Coca-Cola Zero 0,5 л", Barcode = "4780049001127", Price = 12500, Quantity = 18 },
                new Product { Id = -12, Name = "Кока-Кола Classic 1 л", Barcode = "4780049001134", Price = 16900, Quantity = 9 },
                new Product { Id = -13, Name = "Молоко Домик 3,2%", Barcode = "4780013084516", Price = 11400, Quantity = 24 },
                new Product { Id = -14, Name = "Чипсы Lays Сметана", Barcode = "4780035512989", Price = 14500, Quantity = 7 }
            };
            productSearchIndex.Update(products);
            BarcodeTextBox.Text = "кока кола";
            productSearchDelay.Stop();
            RefreshProductSearchResults();
        }

        /// <summary>
        /// Replaces the catalog, marks all six products as favourites in the live settings,
        /// reindexes and rebuilds the favourite chips. The settings change persists unless a caller
        /// restores it.
        /// </summary>
        internal void PrepareFavoriteProductsPreview()
        {
            searchableProducts = new List<Product>
            {
                new Product { Id = 901, Name = "Coca-Cola 0,5 л", Barcode = "4780049001127", Price = 12500, Quantity = 18 },
                new Product { Id = 902, Name = "Молоко 3,2%", Barcode = "4780013084516", Price = 11400, Quantity = 24 },
                new Product { Id = 903, Name = "Хлеб свежий", Barcode = "4780001000312", Price = 4500, Quantity = 31 },
                new Product { Id = 904, Name = "Вода 1 л", Barcode = "4780064012245", Price = 6000, Quantity = 15 },
                new Product { Id = 905, Name = "Чипсы", Barcode = "4780035512989", Price = 14500, Quantity = 7 },
                new Product { Id = 906, Name = "Шоколад", Barcode = "4780022184205", Price = 18000, Quantity = 12 }
            };
            AppSettingsService.Current.FavoriteProductIds = searchableProducts.Select(product => product.Id).ToList();
            productSearchIndex.Update(searchableProducts);
            RefreshFavoriteProducts();
        }

        /// <summary>
        /// Checks the favourites layout: a four-row root grid, the card in row 1, the right rail
        /// spanning all four rows, six chips and a collapsed empty message. It then raises Click on
        /// the first chip and expects the total cart quantity to grow by exactly one.
        /// </summary>
        internal bool FavoriteProductsUiValidForTest()
        {
            // The settings ids and the catalog are copied so the finally block can restore them.
            // That block also clears the whole cart, including lines that were there before the
            // check.
            var originalIds = (AppSettingsService.Current.FavoriteProductIds ?? new List<int>()).ToList();
            var originalCatalog = searchableProducts.ToList();
            try
            {
                PrepareFavoriteProductsPreview();
                var root = ScannerBorder == null ? null : ScannerBorder.Parent as Grid;
                bool placed = root != null && root.RowDefinitions.Count == 4
                    && Grid.GetRow(FavoriteProductsCard) == 1
                    && Grid.GetRowSpan(ModernRightRail) == 4
                    && FavoriteProductsCard.Visibility == Visibility.Visible;
                bool chipsVisible = FavoriteProductsGrid != null && FavoriteProductsGrid.Children.Count == 6
                    && FavoriteProductsEmptyText.Visibility == Visibility.Collapsed;
                var firstFavorite = chipsVisible ? FavoriteProductsGrid.Children[0] as Button : null;
                int before = cart.Sum(line => line.Quantity);
                if (firstFavorite != null) firstFavorite.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                bool added = cart.Sum(line => line.Quantity) == before + 1;
                return placed && chipsVisible && added;
            }
            finally
            {
                cart.Clear();
                AppSettingsService.Current.FavoriteProductIds = originalIds;
                searchableProducts = originalCatalog;
                productSearchIndex.Update(searchableProducts);
                RefreshFavoriteProducts();
            }
        }

        /// <summary>
        /// Runs three searches directly, each with the debounce stopped, and reads the list each
        /// one returns. The first needs at least two results and an open popup. The mistyped-layout
        /// query needs exactly one result. The barcode query needs that barcode ranked first.
        /// </summary>
        internal bool SmartSearchInteractionValidForTest()
        {
            PrepareSmartSearchPreview();
            bool initial = ProductSearchListBox.Items.Count >= 2 && ProductSearchListBox.Items[0] is Product && ProductSearchPopup.IsOpen;
            BarcodeTextBox.Text = "vjkjrj"; // Cyrillic-layout typing of "молоко"
            productSearchDelay.Stop();
            var translated = RefreshProductSearchResults();
            bool layoutCorrected = translated.Count == 1 && translated[0].Name.StartsWith("Молоко", StringComparison.OrdinalIgnoreCase);
            BarcodeTextBox.Text = "4780049001127";
            productSearchDelay.Stop();
            var barcode = RefreshProductSearchResults();
            bool exactBarcode = barcode.Count > 0 && barcode[0].Barcode == "4780049001127";
            return ProductSearchIndex.ValidateForTest() && initial && layoutCorrected && exactBarcode
                && ProductSearchPopupShell != null && ScannerStatusBadge != null;
        }

        internal FrameworkElement SmartSearchPopupVisualForTest { get { return ProductSearchPopupShell; } }

        /// <summary>
        /// Simulates a click on the scanner field with null event arguments; the previous text
        /// decides what the click handler finds.
        /// </summary>
        internal void ActivateScannerForTest(string previousText)
        {
            BarcodeTextBox.Text = previousText ?? string.Empty;
            ScannerFieldMouseDown(BarcodeTextBox, null);
        }

        /// <summary>
        /// Reports an empty field whose placeholder is collapsed.
        /// </summary>
        internal bool ScannerIsClearAndReady { get { return BarcodeTextBox.Text.Length == 0 && BarcodePlaceholderText.Visibility == Visibility.Collapsed; } }
        /// <summary>
        /// Passes automatically when auto-focus is off. Otherwise it requires the prepared, idle,
        /// empty state with the placeholder visible, the popup closed and the caret hidden.
        /// </summary>
        internal bool FirstLaunchScannerReadyForTest
        {
            get
            {
                return !AppSettingsService.Current.ScannerAutoFocus
                    || (firstLaunchScannerPrepared && !scannerEntryActive && BarcodeTextBox.Text.Length == 0
                    && BarcodePlaceholderText.Visibility == Visibility.Visible && !ProductSearchPopup.IsOpen && ScannerCaretIsHidden());
            }
        }
        /// <summary>
        /// Reading this property has a side effect: it simulates a click, then expects a visible
        /// caret and active entry mode.
        /// </summary>
        internal bool ScannerCaretRestoresAfterClickForTest
        {
            get
            {
                ScannerFieldMouseDown(BarcodeTextBox, null);
                return !ScannerCaretIsHidden() && scannerEntryActive;
            }
        }
        /// <summary>
        /// The scanner visual counts as shown when the inner grid's first child is a visible
        /// Border.
        /// </summary>
        internal bool ScannerVisualIsVisible
        {
            get
            {
                var root = ScannerBorder == null ? null : ScannerBorder.Child as Grid;
                return root != null && root.Children.Count > 0 && root.Children[0] is Border && root.Children[0].Visibility == Visibility.Visible;
            }
        }
        internal bool EmptyCartStateVisible { get { return EmptyCartPanel.Visibility == Visibility.Visible; } }
        /// <summary>
        /// True once CleanEmptyCart has put the Viewbox icon first in the panel.
        /// </summary>
        internal bool EmptyCartHasBasketIcon
        {
            get
            {
                var panel = EmptyCartPanel.Child as StackPanel;
                return panel != null && panel.Children.Count > 0 && panel.Children[0] is Viewbox;
            }
        }
        /// <summary>
        /// Every cart action is enabled exactly when the cart has lines; deleting one line also
        /// needs a selected row.
        /// </summary>
        internal bool ModernCartActionsValidForTest
        {
            get
            {
                bool hasCart = cart.Count > 0;
                return ClearCartButton.IsEnabled == hasCart && CashPaymentButton.IsEnabled == hasCart
                    && CardPaymentButton.IsEnabled == hasCart && DiscountTextBox.IsEnabled == hasCart
                    && DeleteOneButton.IsEnabled == (hasCart && CartDataGrid.SelectedItem != null);
            }
        }

        /// <summary>
        /// Needs every checkout element present and visible, the checkout button enabled only with
        /// a non-empty cart, and its height within 0.1 of 40.
        /// </summary>
        internal bool ModernPosShellValidForTest
        {
            get
            {
                bool hasCart = cart.Count > 0;
                return ModernRightRail != null && ModernCheckoutCard != null && ModernCheckoutButton != null
                    && ModernQuickActionsGrid != null && CalculatorButton != null && ModernCheckoutItemsText != null
                    && ModernCheckoutTotalText != null && ModernCheckoutStatusText != null
                    && ModernRightRail.Visibility == Visibility.Visible
                    && ModernCheckoutCard.Visibility == Visibility.Visible
                    && ModernCheckoutButton.IsEnabled == hasCart
                    && Math.Abs(ModernCheckoutButton.Height - 40) < .1;
            }
        }

        /// <summary>
        /// Compares backgrounds by their string form. Two distinct SolidColorBrush instances of the
        /// same colour give the same string, so they match.
        /// </summary>
        internal bool ModernNavigationValidForTest
        {
            get
            {
                var products = ProductsNavButton.Background;
                var sales = SalesNavButton.Background;
                var customers = CustomersNavButton.Background;
                var calculator = CalculatorButton == null ? null : CalculatorButton.Background;
                return products != null && sales != null && customers != null && calculator != null
                    && string.Equals(products.ToString(), sales.ToString(), StringComparison.Ordinal)
                    && string.Equals(sales.ToString(), customers.ToString(), StringComparison.Ordinal)
                    && string.Equals(customers.ToString(), calculator.ToString(), StringComparison.Ordinal);
            }
        }
    }
}
