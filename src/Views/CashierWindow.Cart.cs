/*
 * Cart handling for the cashier window, from quantity edits through the discount box to handing
 * the sale off for payment. Every cart change ends in RefreshCartTotals, which sums the lines,
 * runs the discount text through DiscountCalculatorService, and then updates the totals, the
 * discount feedback, the checkout panel and which buttons are enabled. Suspending saves the cart
 * lines and the computed discount through the repository and empties the cart. Restoring checks
 * stock for every saved item before it replaces the cart, and deletes the saved record only after
 * that. The `ForTest` members read or drive the same state so the window can be checked without
 * clicking.
 */
using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;
using Microsoft.Win32;
using AlnoNor.Database;
using AlnoNor.Models;
using AlnoNor.Services;

namespace AlnoNor.Views;

public sealed partial class CashierWindow : Window
{
    /// <summary>
    /// True only in owner-mirror mode with scanning and payment locked; an optional control that is
    /// null counts as locked.
    /// </summary>
    internal bool OwnerMirrorControlsLockedForTest =>
        WorkstationService.IsOwnerMirror &&
        BarcodeTextBox is not null && BarcodeTextBox.IsReadOnly && !BarcodeTextBox.IsTabStop &&
        CashPaymentButton is not null && !CashPaymentButton.IsEnabled &&
        CardPaymentButton is not null && !CardPaymentButton.IsEnabled &&
        (ModernCheckoutButton is null || !ModernCheckoutButton.IsEnabled) &&
        (DeleteOneButton is null || DeleteOneButton.Visibility == Visibility.Collapsed) &&
        (ClearCartButton is null || ClearCartButton.Visibility == Visibility.Collapsed) &&
        (QuickAddProductButton is null || QuickAddProductButton.Visibility == Visibility.Collapsed) &&
        (CustomersNavButton is null || CustomersNavButton.Visibility == Visibility.Collapsed) &&
        (ShiftButton is null || ShiftButton.Visibility == Visibility.Collapsed);

    /// <summary>
    /// True only when shared-cashier mode and shared POS are both on and the scanner and both
    /// payment buttons are usable.
    /// </summary>
    internal bool SharedCashierReadyForTest =>
        WorkstationService.IsSharedCashier &&
        SharedPosService.IsEnabled &&
        BarcodeTextBox is not null && !BarcodeTextBox.IsReadOnly && BarcodeTextBox.IsTabStop &&
        ScannerBorder is not null && ScannerBorder.IsEnabled &&
        CashPaymentButton is not null && CashPaymentButton.Visibility == Visibility.Visible &&
        CardPaymentButton is not null && CardPaymentButton.Visibility == Visibility.Visible;

    /// <summary>
    /// A row button passes its bound CartLine. An increase is refused once quantity reaches stock,
    /// and a line that drops to zero or below is removed. For example, Quantity 1 with delta -1
    /// gives 0, so the line leaves the cart.
    /// </summary>
    private void ChangeQuantity(object sender, int delta)
    {
        if (sender is not Button { DataContext: CartLine line }) return;
        if (delta > 0 && line.Quantity >= line.Stock) return;
        line.Quantity += delta;
        if (line.Quantity <= 0) cart.Remove(line);
        RefreshCartTotals();
    }

    /// <summary>
    /// Same rules as ChangeQuantity, but it acts on the grid's selected line, so keyboard commands
    /// can use it without a row button.
    /// </summary>
    private void ChangeSelectedQuantity(int delta)
    {
        if (CartDataGrid.SelectedItem is not CartLine line) return;
        if (delta > 0 && line.Quantity >= line.Stock) return;
        line.Quantity += delta;
        if (line.Quantity <= 0) cart.Remove(line);
        RefreshCartTotals();
    }

    private void RemoveSelectedLine()
    {
        if (CartDataGrid.SelectedItem is CartLine line) cart.Remove(line);
    }

    /// <summary>
    /// Asks for confirmation, then empties the cart and resets the discount to zero so it can't
    /// carry over to the next customer.
    /// </summary>
    private void ConfirmClearCart()
    {
        if (cart.Count == 0) return;
        if (MessageBox.Show(this, UiLocalizationService.T("ClearCartQuestion"), UiLocalizationService.T("ConfirmationTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
        cart.Clear();
        DiscountTextBox.Text = "0";
        FocusScanner(false);
    }

    /// <summary>
    /// Snapshots each line's price and quantity and stores the discount as an amount computed from
    /// the current subtotal. The cart is cleared only after SaveSuspendedCart returns, so a failed
    /// save keeps the cart and shows the exception message.
    /// </summary>
    private void SuspendCurrentCart()
    {
        if (cart.Count == 0) return;

        try
        {
            var items = cart.Select(line => new SuspendedCartItem
            {
                ProductId = line.ProductId,
                ProductName = line.Name,
                Barcode = line.Barcode,
                UnitPrice = line.Price,
                Quantity = line.Quantity
            }).ToList();
            var subtotal = cart.Sum(line => line.Total);
            var discount = CalculateDiscount(subtotal).DiscountAmount;
            var cartId = repository.SaveSuspendedCart(items, discount, string.Empty);

            cart.Clear();
            DiscountTextBox.Text = "0";
            RefreshSuspendedCartButtons();
            FocusScanner(false);
            // D4 pads the id to four digits, so id 7 shows as "#0007".
            var label = "#" + cartId.ToString("D4");
            MessageBox.Show(this, UiLocalizationService.T("SuspendedCartSavedPattern").Replace("{0}", label), AppSettingsService.ProgramName, MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception exception)
        {
            MessageBox.Show(this, exception.Message, AppSettingsService.ProgramName, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Restoring replaces the cart, so this refuses while the cart holds items and skips the dialog
    /// when nothing is saved.
    /// </summary>
    private void OpenSuspendedCarts()
    {
        if (cart.Count > 0)
        {
            MessageBox.Show(this, UiLocalizationService.T("CurrentCartMustBeEmpty"), AppSettingsService.ProgramName, MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        if (repository.CountSuspendedCarts() == 0)
        {
            MessageBox.Show(this, UiLocalizationService.T("NoSuspendedCarts"), AppSettingsService.ProgramName, MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        var window = new SuspendedCartsWindow(repository) { Owner = this };
        // A restore happens only when the dialog is confirmed and returns a positive id. The
        // buttons are refreshed either way because the dialog may have changed the saved carts.
        if (window.ShowDialog() == true && window.SelectedCartId > 0)
            RestoreSuspendedCart(window.SelectedCartId);

        RefreshSuspendedCartButtons();
        FocusScanner(false);
    }

    /// <summary>
    /// Returns false and leaves the current cart untouched if the id is gone or any item can't be
    /// restored.
    /// </summary>
    private bool RestoreSuspendedCart(long cartId)
    {
        var suspendedCart = repository.GetSuspendedCarts().FirstOrDefault(value => value.Id == cartId);
        if (suspendedCart is null) return false;

        var restoredItems = new List<Tuple<SuspendedCartItem, Product>>();
        // Every item is resolved before the cart is touched, so one bad item stops the restore
        // without leaving a partial cart.
        foreach (var item in suspendedCart.Items)
        {
            // Looks up by id first and falls back to the barcode when the id no longer matches a
            // product.
            var product = repository.GetProductById(item.ProductId);
            if (product is null && !string.IsNullOrWhiteSpace(item.Barcode))
                product = repository.GetProductByBarcode(item.Barcode);

            // Fails when the stock on hand is below the saved quantity.
            if (product is null || product.Quantity < item.Quantity)
            {
                MessageBox.Show(this, UiLocalizationService.T("SuspendedCartStockProblemPattern").Replace("{0}", item.ProductName), AppSettingsService.ProgramName, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            restoredItems.Add(Tuple.Create(item, product));
        }

        cart.Clear();
        foreach (var restored in restoredItems)
            cart.Add(new CartLine(restored.Item2, restored.Item1.UnitPrice, restored.Item1.Quantity));

        var restoredDiscount = suspendedCart.DiscountAmount;
        // Saved carts that carry only a percentage get their amount from the restored subtotal,
        // rounded to the currency's fraction digits with midpoints away from zero. For example, a
        // subtotal of 125.25 at 10% with 2 digits gives 12.525, which becomes 12.53.
        if (restoredDiscount <= 0 && suspendedCart.DiscountPercent > 0)
            restoredDiscount = Math.Round(cart.Sum(line => line.Total) * suspendedCart.DiscountPercent / 100m, CurrencyCatalogService.GetFractionDigits(AppSettingsService.Current.Currency), MidpointRounding.AwayFromZero);
        DiscountTextBox.Text = restoredDiscount.ToString("N" + CurrencyCatalogService.GetFractionDigits(AppSettingsService.Current.Currency), UiLocalizationService.CurrentCulture);
        // The saved record is deleted only after the cart and discount are rebuilt, so a failure
        // above keeps it.
        repository.DeleteSuspendedCart(cartId);
        RefreshCartTotals();
        if (cart.Count > 0) CartDataGrid.SelectedIndex = 0;

        var label = "#" + cartId.ToString("D4");
        MessageBox.Show(this, UiLocalizationService.T("SuspendedCartRestoredPattern").Replace("{0}", label), AppSettingsService.ProgramName, MessageBoxButton.OK, MessageBoxImage.Information);
        return true;
    }

    /// <summary>
    /// Closing with items in the cart needs an explicit Yes; any other answer cancels the close.
    /// </summary>
    private void CashierClosing(object? sender, CancelEventArgs e)
    {
        if (cart.Count == 0) return;
        if (MessageBox.Show(this, UiLocalizationService.T("CloseWithCartQuestion"), UiLocalizationService.T("ConfirmationTitle"), MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
            e.Cancel = true;
    }

    internal bool ApplyShortcutForTest(Key key, ModifierKeys modifiers) => HandleCashierShortcut(key, modifiers, textInputFocused: false);

    internal void SelectFirstCartLineForTest()
    {
        if (cart.Count > 0) CartDataGrid.SelectedIndex = 0;
    }

    internal int CartQuantityForTest => cart.Sum(line => line.Quantity);

    internal void DiscardCartForTest() => cart.Clear();

    /// <summary>
    /// Exercises the discount box: a plain amount, a digit-grouped amount, an over-limit amount and
    /// normalization. The finally block empties the cart and resets the discount even if a step
    /// throws.
    /// </summary>
    internal bool DiscountBehaviorValidForTest()
    {
        try
        {
            cart.Clear();
            AddPreviewProduct();

            var subtotal = cart.Sum(line => line.Total);
            // Picks an amount that fits within the subtotal: 10 below 1000, otherwise 15000.
            var validDiscount = subtotal < 1000m ? 10m : 15_000m;
            var fractionDigits = CurrencyCatalogService.GetFractionDigits(AppSettingsService.Current.Currency);
            DiscountTextBox.Text = validDiscount.ToString(CultureInfo.InvariantCulture);
            var applied = CalculateDiscount(subtotal);
            var appliedIsClear = applied.IsValid && applied.DiscountAmount == validDiscount && applied.Total == subtotal - validDiscount &&
                                 DiscountAppliedText is not null && DiscountAppliedText.Text == "−" + AppSettingsService.FormatMoney(validDiscount);

            // Enters the same amount with a space as the group separator to check that grouped
            // input parses to the same value.
            DiscountTextBox.Text = validDiscount == 15_000m ? "15 000" : "10";
            var grouped = CalculateDiscount(subtotal);
            var groupedIsClear = grouped.IsValid && grouped.DiscountAmount == validDiscount && grouped.Total == subtotal - validDiscount;

            // Asking for 100 more than the subtotal must be capped at the subtotal. For example, a
            // subtotal of 500 gives a request of 600, an applied discount of 500 and a total of 0,
            // with the limit caption and tooltip set.
            DiscountTextBox.Text = (subtotal + 100m).ToString(CultureInfo.InvariantCulture);
            var capped = CalculateDiscount(subtotal);
            var limitIsEducational = capped.WasLimited && capped.DiscountAmount == subtotal && capped.Total == 0m &&
                                     DiscountCaptionText is not null && DiscountCaptionText.Text == UiLocalizationService.T("DiscountAmountLimit") &&
                                     DiscountEditorCard is not null && DiscountEditorCard.ToolTip is not null;

            NormalizeDiscountInput();
            var normalizedIsClear = DiscountTextBox.Text == subtotal.ToString("N" + fractionDigits, UiLocalizationService.CurrentCulture);

            // Uses non-short-circuit & so every check runs even after an earlier one fails.
            return DiscountCalculatorService.ValidateAmountForTest() &
                   appliedIsClear & groupedIsClear & limitIsEducational & normalizedIsClear;
        }
        finally
        {
            cart.Clear();
            DiscountTextBox.Text = "0";
        }
    }

    internal bool HasCashierShortcutTooltips =>
        BarcodeTextBox.ToolTip is string &&
        DeleteOneButton.ToolTip is string &&
        ClearCartButton.ToolTip is string &&
        CashPaymentButton.ToolTip is string &&
        CardPaymentButton.ToolTip is string &&
        CalculatorButton.ToolTip is string;

    /// <summary>
    /// Uses an empty string when the discount box doesn't exist yet, so totals can be computed
    /// before the layout is built.
    /// </summary>
    private DiscountCalculation CalculateDiscount(decimal subtotal) => DiscountCalculatorService.CalculateAmount(subtotal, DiscountTextBox is null ? string.Empty : DiscountTextBox.Text);

    private static string DiscountCurrencySuffix()
    {
        // A blank currency is treated as UZS. Any other currency is returned upper-cased, and UZS
        // gets a localized word for Ru or Uz, otherwise the code itself.
        var currency = string.IsNullOrWhiteSpace(AppSettingsService.Current.Currency) ? "UZS" : AppSettingsService.Current.Currency.ToUpperInvariant();
        if (!string.Equals(currency, "UZS", StringComparison.OrdinalIgnoreCase)) return currency;
        if (string.Equals(AppSettingsService.Current.Language, "Ru", StringComparison.OrdinalIgnoreCase)) return "сум";
        if (string.Equals(AppSettingsService.Current.Language, "Uz", StringComparison.OrdinalIgnoreCase)) return "so'm";
        return "UZS";
    }

    /// <summary>
    /// Rewrites the box as the discount actually applied, formatted with the currency's fraction
    /// digits in the UI culture. Invalid input becomes zero and an over-limit amount becomes the
    /// capped amount. The text is assigned only when it differs from the formatted value.
    /// </summary>
    private void NormalizeDiscountInput()
    {
        if (DiscountTextBox is null)
            return;
        var calculation = CalculateDiscount(cart.Sum(line => line.Total));
        var discount = calculation.IsValid ? calculation.DiscountAmount : 0m;
        var normalized = discount.ToString("N" + CurrencyCatalogService.GetFractionDigits(AppSettingsService.Current.Currency), UiLocalizationService.CurrentCulture);
        if (!string.Equals(DiscountTextBox.Text, normalized, StringComparison.Ordinal))
            DiscountTextBox.Text = normalized;
    }

    /// <summary>
    /// Enter commits the discount by normalizing it and returning focus to the scanner. Handled
    /// stops the key from reaching other handlers.
    /// </summary>
    private void DiscountKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter) return;
        NormalizeDiscountInput();
        FocusScanner(false);
        e.Handled = true;
    }
    /// <summary>
    /// Shows one of three states: invalid input in danger colours, a capped amount in warning
    /// colours with a requested-versus-applied tooltip, or normal with no tooltip. The applied
    /// amount is written before the branches, so it is current in every state.
    /// </summary>
    private void UpdateDiscountFeedback(DiscountCalculation? calculation)
    {
        if (calculation is null || DiscountCaptionText is null || DiscountAppliedText is null) return;
        DiscountAppliedText.Text = "−" + AppSettingsService.FormatMoney(calculation.DiscountAmount);
        DiscountAppliedText.SetResourceReference(TextBlock.ForegroundProperty, calculation.DiscountAmount > 0 ? "SuccessBrush" : "MutedBrush");
        if (!calculation.IsValid)
        {
            DiscountCaptionText.Text = UiLocalizationService.T("DiscountAmountInvalid");
            DiscountCaptionText.SetResourceReference(TextBlock.ForegroundProperty, "DangerBrush");
            if (DiscountEditorCard is not null)
            {
                DiscountEditorCard.SetResourceReference(Border.BorderBrushProperty, "DangerBrush");
                DiscountEditorCard.ToolTip = UiLocalizationService.T("DiscountAmountInvalidHelp");
            }
            return;
        }

        if (calculation.WasLimited)
        {
            var applied = AppSettingsService.FormatMoney(calculation.DiscountAmount);
            var requested = AppSettingsService.FormatMoney(calculation.RequestedAmount);
            DiscountCaptionText.Text = UiLocalizationService.T("DiscountAmountLimit");
            DiscountCaptionText.SetResourceReference(TextBlock.ForegroundProperty, "WarningBrush");
            if (DiscountEditorCard is not null)
            {
                DiscountEditorCard.SetResourceReference(Border.BorderBrushProperty, "WarningBrush");
                DiscountEditorCard.ToolTip = UiLocalizationService.T("DiscountAmountLimitTooltipPattern")
                    .Replace("{0}", requested)
                    .Replace("{1}", applied);
            }
            return;
        }

        DiscountCaptionText.Text = calculation.DiscountAmount == 0 ? UiLocalizationService.T("DiscountNone") : UiLocalizationService.T("DiscountAmountTitle");
        DiscountCaptionText.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
        if (DiscountEditorCard is not null)
        {
            DiscountEditorCard.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            DiscountEditorCard.ToolTip = null;
        }
    }

    /// <summary>
    /// Runs after every cart change. It returns early while the grid isn't built yet, and it calls
    /// the panel and button refreshes last so they see the final totals.
    /// </summary>
    private void RefreshCartTotals()
    {
        if (CartDataGrid is null) return;
        var subtotal = cart.Sum(line => line.Total);
        var discountCalculation = CalculateDiscount(subtotal);
        var discount = discountCalculation.DiscountAmount;
        var total = discountCalculation.Total;
        SubtotalTextBlock.Text = AppSettingsService.FormatMoney(subtotal);
        DiscountAmountTextBlock.Text = "-" + AppSettingsService.FormatMoney(discount);
        TotalTextBlock.Text = AppSettingsService.FormatMoney(total);
        UpdateDiscountFeedback(discountCalculation);
        EmptyCartPanel.Visibility = cart.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        // Shows the total unit count rather than the number of lines.
        CartStatusText.Text = cart.Count == 0 ? "0" : cart.Sum(x => x.Quantity).ToString();
        // Redraws the rows so edited quantities and line totals show.
        CartDataGrid.Items.Refresh();
        RefreshModernCheckoutPanel();
        UpdateCartActionState();
    }

    /// <summary>
    /// Only runs when every checkout-panel control exists. The total here goes through the same
    /// discount calculation as the main totals.
    /// </summary>
    private void RefreshModernCheckoutPanel()
    {
        if (ModernCheckoutButton is null || ModernCheckoutItemsText is null || ModernCheckoutTotalText is null || ModernCheckoutStatusText is null)
            return;

        var quantity = cart.Sum(line => line.Quantity);
        var lineTotal = cart.Sum(line => line.Total);
        var total = CalculateDiscount(lineTotal).Total;
        ModernCheckoutItemsText.Text = UiLocalizationService.T("ModernCartSummaryPattern")
            .Replace("{0}", cart.Count.ToString())
            .Replace("{1}", quantity.ToString());
        ModernCheckoutTotalText.Text = AppSettingsService.FormatMoney(total);
        ModernCheckoutStatusText.Text = cart.Count == 0
            ? UiLocalizationService.T("ModernCartEmptyCaps")
            : UiLocalizationService.T("ModernCartReadyCaps");
        ModernCheckoutStatusText.SetResourceReference(TextBlock.ForegroundProperty, cart.Count == 0 ? "MutedBrush" : "SuccessBrush");
        // Checkout is allowed only with items in the cart and no sale in progress.
        ModernCheckoutButton.IsEnabled = cart.Count > 0 && !saleInProgress;
        SetCompactButtonText(ModernCheckoutButton, UiLocalizationService.T("ModernCheckoutAction") + "  •  F9");
    }

    /// <summary>
    /// A running sale disables every cart action even when items are present. Deleting one line
    /// also needs a selected row.
    /// </summary>
    private void UpdateCartActionState()
    {
        var hasItems = cart.Count > 0;
        var actionsEnabled = hasItems && !saleInProgress;
        ClearCartButton.IsEnabled = actionsEnabled;
        CashPaymentButton.IsEnabled = actionsEnabled;
        CardPaymentButton.IsEnabled = actionsEnabled;
        DiscountTextBox.IsEnabled = actionsEnabled;
        DeleteOneButton.IsEnabled = actionsEnabled && CartDataGrid.SelectedItem is not null;
        RefreshSuspendedCartButtons();
    }

    private void RefreshSuspendedCartButtons()
    {
        if (SuspendCartButton is null || SuspendedCartsButton is null) return;

        var suspendedCount = 0;
        // A failed count is treated as zero, so refreshing the buttons never throws and only
        // disables the list button.
        try { suspendedCount = repository.CountSuspendedCarts(); }
        catch { suspendedCount = 0; }

        SuspendCartButton.IsEnabled = cart.Count > 0;
        SuspendedCartsButton.IsEnabled = suspendedCount > 0;
        SetCompactButtonText(SuspendCartButton, UiLocalizationService.T("SuspendCart") + "  F6");
        // The label includes the current number of saved carts.
        SetCompactButtonText(SuspendedCartsButton, UiLocalizationService.T("SuspendedCarts") + "  " + suspendedCount + "  •  F7");
    }

    /// <summary>
    /// Replaces the button content with a new bold, centered label. Buttons tagged
    /// "PosSecondaryAction" take the theme's ink brush; all other buttons get white text.
    /// </summary>
    private static void SetCompactButtonText(Button button, string text)
    {
        if (button is null) return;
        var label = new TextBlock
        {
            Text = text,
            FontSize = 12d,
            FontWeight = FontWeights.Bold,
            TextAlignment = TextAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        if (string.Equals(button.Tag as string, "PosSecondaryAction", StringComparison.Ordinal))
            label.SetResourceReference(TextBlock.ForegroundProperty, "InkBrush");
        else
            label.Foreground = Brushes.White;
        button.Content = label;
    }

    /// <summary>
    /// The guards run in order: owner-mirror mode shows a notice, a running sale is ignored, the
    /// sale licence is required unless this is a shared cashier, and an empty cart does nothing.
    /// </summary>
    private void BeginPayment(string preferredMode)
    {
        if (WorkstationService.IsOwnerMirror)
        {
            MessageBox.Show(this, "На этом компьютере включён режим владельца. Продажи принимаются только на основной кассе.", AppSettingsService.ProgramName, MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        if (saleInProgress)
            return;
        if (!LicenseService.CanSell() && !WorkstationService.IsSharedCashier)
        {
            MessageBox.Show(this, UiLocalizationService.T("LicenseSaleBlocked"), AppSettingsService.ProgramName, MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        if (cart.Count == 0)
            return;

        var subtotal = cart.Sum(line => line.Total);
        var discountCalculation = CalculateDiscount(subtotal);
        // Plain cash without the change calculator skips the dialog and records the full total as
        // cash.
        if (!ShouldOpenPaymentWindow(preferredMode, AppSettingsService.Current.UseChangeCalculator))
        {
            CompleteSale("Cash");
            FocusScanner(false);
            return;
        }

        // The dialog gets the discounted total. A sale is completed only when the dialog is
        // confirmed and returns a payment.
        var paymentWindow = new CheckoutPaymentWindow(discountCalculation.Total, preferredMode) { Owner = this };
        if (paymentWindow.ShowDialog() == true && paymentWindow.Payment is not null)
            CompleteSale(paymentWindow.Payment);
        FocusScanner(false);
    }

    /// <summary>
    /// ("Cash", false) gives false, so there is no dialog. ("card", false) and ("Cash", true) both
    /// give true. The mode comparison ignores case.
    /// </summary>
    internal static bool ShouldOpenPaymentWindow(string preferredMode, bool useChangeCalculator) =>
        useChangeCalculator || !string.Equals(preferredMode, "Cash", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Turns a payment type into a full-amount result for the overload that takes a
    /// CheckoutPaymentResult. Card-only types put the whole total on card; anything else puts it
    /// all on cash, received in full with no change.
    /// </summary>
    private void CompleteSale(string paymentType)
    {
        var subtotal = cart.Sum(line => line.Total);
        var discount = CalculateDiscount(subtotal);
        var total = discount.Total;
        var isCardSale = PaymentTypeService.IsCardOnly(paymentType);
        CompleteSale(new CheckoutPaymentResult
        {
            PaymentType = isCardSale ? "Card" : "Cash",
            CashAmount = isCardSale ? 0m : total,
            CardAmount = isCardSale ? total : 0m,
            ReceivedAmount = isCardSale ? 0m : total,
            ChangeAmount = 0m
        });
    }
}
