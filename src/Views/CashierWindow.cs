/*
 * Extends the cashier window with three areas of behavior: an update banner with its install flow,
 * the barcode and search field, and controls that are built in code and inserted into the XAML
 * layout. The update flow keeps availableUpdate and updateInstallInProgress between the banner
 * text, the install handler and its error path. The scanner code shares scannerEntryActive and
 * initialScannerFocusPending, and these decide whether typing counts as user entry and whether the
 * placeholder shows. The layout builders depend on call order: CreateModernCheckoutRail returns
 * early unless CreateCustomersButton has already created CustomersNavButton and placed it in a
 * StackPanel inside a Grid.
 */
using AlnoNor.Models;
using AlnoNor.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace AlnoNor.Views;

public partial class CashierWindow
{
    /// <summary>
    /// Moves the second child of the root grid down to make room for the banner: the top margin is
    /// 76 while the banner is visible and 14 otherwise. Nothing changes if the window content does
    /// not have that shape.
    /// </summary>
    private void ReserveUpdateBannerSpace(bool visible)
    {
        if (Content is Grid root &&
            root.Children.Count > 1 &&
            root.Children[1] is Grid content)
        {
            content.Margin = visible
                ? new Thickness(20, 76, 20, 14)
                : new Thickness(20, 14, 20, 14);
        }
    }

    private void RefreshUpdateBannerLocalization()
    {
        // Each control is null-checked separately, so this can run before the banner controls
        // exist. With no update the version becomes empty and the pattern's {0} is removed.
        if (UpdateBannerText is not null)
        {
            var version = availableUpdate?.Version ?? string.Empty;
            UpdateBannerText.Text = UiLocalizationService.T("UpdateBannerPattern").Replace("{0}", version);
        }

        if (UpdateBannerButton is not null)
        {
            UpdateBannerButton.Content = UiLocalizationService.T("UpdateNow");
        }

        if (UpdateBannerDismissButton is not null)
        {
            UpdateBannerDismissButton.ToolTip = UiLocalizationService.T("UpdateDismiss");
        }
    }

    internal void PrepareUpdateNotificationPreview()
    {
        // Assigns a fixed manifest so the banner and its localized text can be shown without an
        // online check.
        availableUpdate = new OnlineUpdateManifest
        {
            Version = "2.7.0",
            PackageUrl = "https://updates.example/storage/v1/object/public/welnovan-updates/latest.json",
            Sha256 = new string('a', 64),
            ReleaseNotes = "Preview"
        };
        ShowUpdateBanner();
    }

    private async void InstallAvailableUpdate(object sender, RoutedEventArgs e)
    {
        // Re-entry guard: a second click during the awaits below returns at once.
        if (updateInstallInProgress)
        {
            return;
        }

        // Installing shuts the application down, so an update is refused while the cart has items.
        if (cart.Count > 0)
        {
            MessageBox.Show(
                this,
                UiLocalizationService.T("UpdateFinishCartFirst"),
                UiLocalizationService.T("UpdateAvailableTitle"),
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
            return;
        }

        // Tells the finally block whether the process is about to exit, which decides whether the
        // button should be enabled again.
        var installerStarted = false;
        updateInstallInProgress = true;
        UpdateBannerButton.IsEnabled = false;
        try
        {
            UpdateBannerButton.Content = UiLocalizationService.T("CheckingUpdates");
            var manifest = await OnlineUpdateService.CheckAsync();
            // The manifest is checked again when the user clicks. If it is not newer, the banner
            // is hidden and the early return still runs the finally block, which restores the
            // button.
            if (!OnlineUpdateService.IsNewer(manifest))
            {
                availableUpdate = null;
                HideUpdateBanner();
                return;
            }

            availableUpdate = manifest;
            // Release notes fall back to a localized default when blank. In the question pattern
            // {0} becomes the version and {1} the notes, and the data safety note is added after a
            // blank line.
            var notes = string.IsNullOrWhiteSpace(manifest.ReleaseNotes)
                ? UiLocalizationService.T("UpdateDefaultNotes")
                : manifest.ReleaseNotes.Trim();
            var answer = MessageBox.Show(
                this,
                UiLocalizationService.T("InstallUpdateQuestionPattern")
                    .Replace("{0}", manifest.Version)
                    .Replace("{1}", notes) +
                Environment.NewLine + Environment.NewLine +
                UiLocalizationService.T("UpdateDataSafetyNote"),
                UiLocalizationService.T("UpdateAvailableTitle"),
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);
            if (answer != MessageBoxResult.Yes)
            {
                return;
            }

            // The steps run in this order: download, safety backup, start the updater. An
            // exception at any step jumps to the catch block before installerStarted is set.
            UpdateBannerButton.Content = UiLocalizationService.T("DownloadingUpdate");
            var installerPath = await OnlineUpdateService.DownloadAsync(manifest);
            UpdateBannerButton.Content = UiLocalizationService.T("CreatingUpdateBackup");
            OnlineUpdateService.CreateSafetyBackup();
            UpdateBannerButton.Content = UiLocalizationService.T("PreparingUpdateRestart");
            OnlineUpdateService.LaunchUpdater(installerPath);
            installerStarted = true;
            // Shutdown is followed by Environment.Exit(0), so the process ends here and does not
            // wait for the normal shutdown sequence.
            Application.Current.Shutdown();
            Environment.Exit(0);
        }
        catch (Exception exception)
        {
            // An InvalidDataException shows its own message. Every other failure gets the generic
            // internet-failure text.
            var message = exception is InvalidDataException
                ? exception.Message
                : UiLocalizationService.T("UpdateCheckFailedInternet");
            MessageBox.Show(
                this,
                UiLocalizationService.T("UpdateCheckFailed") + Environment.NewLine + Environment.NewLine + message,
                AppSettingsService.ProgramName,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
        finally
        {
            // The button state and label are reset only when no installer was launched. Otherwise
            // the window is closing and the labels are left as they are.
            if (!installerStarted)
            {
                updateInstallInProgress = false;
                UpdateBannerButton.IsEnabled = true;
                RefreshUpdateBannerLocalization();
            }
        }
    }
}


public partial class CashierWindow
{
    /// <summary>
    /// Debounces the search: each keystroke stops productSearchDelay, and the timer restarts only
    /// for queries of two or more characters, so the search runs once typing pauses.
    /// </summary>
    private void BarcodeTextChanged(object sender, TextChangedEventArgs e)
    {
        var text = BarcodeTextBox.Text.Trim();
        productSearchDelay.Stop();
        // Text that arrives while the initial focus is still pending does not mark the field as
        // actively used.
        if (text.Length > 0 && !initialScannerFocusPending)
        {
            scannerEntryActive = true;
            ShowScannerCaret();
        }
        UpdateScannerPlaceholder();

        // A single character closes the popup and shows the searching status without running a
        // search. An empty field shows the ready status instead.
        if (text.Length < 2)
        {
            ProductSearchPopup.IsOpen = false;
            SetScannerStatus(
                text.Length == 0 ? UiLocalizationService.T("ScannerReadyCaps") : UiLocalizationService.T("ScannerSearchingCaps"),
                false,
                text.Length > 0);
            return;
        }

        SetScannerStatus(UiLocalizationService.T("ScannerSearchingCaps"), false, true);
        productSearchDelay.Start();
    }

    /// <summary>
    /// The timer is stopped first so it fires once per pause and not again on each interval.
    /// </summary>
    private void ProductSearchDelayTick(object? sender, EventArgs e)
    {
        productSearchDelay.Stop();
        RefreshProductSearchResults();
    }

    /// <summary>
    /// The text is read again at tick time, so the latest input is searched. The list of results is
    /// also returned to the caller.
    /// </summary>
    private List<Product> RefreshProductSearchResults()
    {
        var query = BarcodeTextBox.Text.Trim();
        if (query.Length < 2)
        {
            ProductSearchPopup.IsOpen = false;
            return [];
        }

        // The index returns up to 20 matches, and items with zero or negative quantity are removed
        // afterwards. The popup can therefore show fewer than 20 entries even when more products
        // match.
        var results = productSearchIndex
            .Search(query, 20)
            .Where(product => product.Quantity > 0)
            .ToList();
        // Records which query produced the list now on screen.
        completedSearchQuery = query;
        ProductSearchListBox.ItemsSource = results;
        // The first match is preselected, and -1 clears the selection when there are no results.
        ProductSearchListBox.SelectedIndex = results.Count > 0 ? 0 : -1;
        ResizeSearchPopup();
        ProductSearchPopup.IsOpen = results.Count > 0;
        if (results.Count > 0)
        {
            SetScannerStatus(UiLocalizationService.T("ScannerFoundPattern").Replace("{0}", results.Count.ToString()), false, true);
        }
        else
        {
            SetScannerStatus(UiLocalizationService.T("ScannerNothingFoundCaps"), true, false);
        }
        return results;
    }

    /// <summary>
    /// A click makes the field active, clears any leftover text and closes the popup.
    /// </summary>
    private void ScannerFieldMouseDown(object sender, MouseButtonEventArgs e)
    {
        ShowScannerCaret();
        scannerEntryActive = true;
        if (!string.IsNullOrEmpty(BarcodeTextBox.Text))
        {
            // Clearing raises BarcodeTextChanged, which sets the ready status for empty text. The
            // search status set a few lines below then replaces it, so this order matters.
            BarcodeTextBox.Clear();
        }
        ProductSearchPopup.IsOpen = false;
        SetScannerStatus(UiLocalizationService.T("ScannerSearchCaps"), false, true);
        UpdateScannerPlaceholder();
        _ = BarcodeTextBox.Focus();
        _ = Keyboard.Focus(BarcodeTextBox);
        // Accepts a null argument so the method can be called directly and not only as an event
        // handler. Marking the event handled keeps the click from being processed further.
        if (e is not null)
        {
            e.Handled = true;
        }
    }

    /// <summary>
    /// The null guard covers calls that arrive before both named elements exist.
    /// </summary>
    private void UpdateScannerPlaceholder()
    {
        if (BarcodePlaceholderText is null || BarcodeTextBox is null)
        {
            return;
        }

        // The placeholder shows only when the field is blank and the user has not started entry,
        // so clicking into an empty field hides it.
        var visible = string.IsNullOrWhiteSpace(BarcodeTextBox.Text) && !scannerEntryActive;
        BarcodePlaceholderText.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// When auto-focus is off, the caret is visible and the field waits for a click. When it is on,
    /// focus is taken with the caret hidden, so a scanner can type into the field without it
    /// looking like an active text cursor.
    /// </summary>
    private void PrepareScannerOnFirstLaunch()
    {
        firstLaunchScannerPrepared = true;
        if (!AppSettingsService.Current.ScannerAutoFocus)
        {
            ShowScannerCaret();
            scannerEntryActive = false;
            SetScannerStatus(UiLocalizationService.T("ScannerSearchCaps"), false, true);
            UpdateScannerPlaceholder();
            return;
        }

        HideScannerCaret();
        scannerEntryActive = false;
        ProductSearchPopup.IsOpen = false;
        SetScannerStatus(UiLocalizationService.T("ScannerReadyCaps"), false, false);
        UpdateScannerPlaceholder();
        // The flag stays set until the queued callback runs. While it is set, BarcodeTextChanged
        // does not switch the field into active entry.
        initialScannerFocusPending = true;
        // Focus is queued at Input priority so it is applied after the dispatcher has handled the
        // work already ahead of it.
        _ = Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
        {
            HideScannerCaret();
            _ = BarcodeTextBox.Focus();
            _ = Keyboard.Focus(BarcodeTextBox);
            initialScannerFocusPending = false;
            SetScannerStatus(UiLocalizationService.T("ScannerReadyCaps"), false, false);
            UpdateScannerPlaceholder();
        }));
    }

    private void HideScannerCaret()
    {
        if (BarcodeTextBox is not null)
        {
            // A transparent brush hides the caret but keeps keyboard focus and input working.
            BarcodeTextBox.CaretBrush = Brushes.Transparent;
        }
    }

    private void ShowScannerCaret()
    {
        if (BarcodeTextBox is not null)
        {
            // Uses a dynamic resource reference, so the caret follows theme changes of InkBrush.
            BarcodeTextBox.SetResourceReference(TextBox.CaretBrushProperty, "InkBrush");
        }
    }

    private bool ScannerCaretIsHidden()
    {
        // Reports true for the transparent brush set by HideScannerCaret, since its alpha is 0. A
        // solid InkBrush with any visible alpha reports false, and so does a brush that is not a
        // SolidColorBrush.
        return BarcodeTextBox?.CaretBrush is SolidColorBrush brush && brush.Color.A == 0;
    }
}


public partial class CashierWindow
{
    private void CreateCustomersButton()
    {
        // The button is added only when the sales button sits in a Panel. Otherwise nothing
        // changes and CustomersNavButton stays unset.
        if (SalesNavButton.Parent is not Panel navigation)
        {
            return;
        }

        // The existing buttons get the same 46 height and 8 spacing as the new one. Only the last
        // button in the group has the wider bottom margin of 14.
        ProductsNavButton.Height = 46;
        ProductsNavButton.Margin = new Thickness(0, 0, 0, 8);
        SalesNavButton.Height = 46;
        SalesNavButton.Margin = new Thickness(0, 0, 0, 8);

        CustomersNavButton = new Button
        {
            Content = "Клиенты",
            Height = 46,
            Margin = new Thickness(0, 0, 0, 14),
            Style = SalesNavButton.Style,
            Foreground = Brushes.White,
            FontSize = 15,
            FontWeight = FontWeights.Bold,
            Tag = Geometry.Parse("M12,12A4,4,0,1,0,12,4A4,4,0,1,0,12,12 M5,21C5,16,8,14,12,14C16,14,19,16,19,21 M18,11A3,3,0,1,0,18,5 M19,14C22,14,24,16,24,20")
        };
        CustomersNavButton.SetResourceReference(BackgroundProperty, "BrandButtonBrush");

        // Inserting right after the sales button keeps the new button in the same navigation
        // group, whatever else that panel holds.
        var salesIndex = navigation.Children.IndexOf(SalesNavButton);
        navigation.Children.Insert(salesIndex + 1, CustomersNavButton);
    }

    private void CreateSuspendedCartToolbar()
    {
        // Needs the cart grid to sit directly inside a Grid. Otherwise no toolbar is created and
        // the two button fields stay unset.
        if (CartDataGrid?.Parent is not Grid content)
        {
            return;
        }

        // When the container has no rows yet, an auto-height row 0 is added for the toolbar and a
        // star row 1 for the cart. The grid and the empty-cart panel are then moved to row 1, and
        // the toolbar stays in the default row 0.
        if (content.RowDefinitions.Count == 0)
        {
            content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            content.RowDefinitions.Add(new RowDefinition());
        }

        Grid.SetRow(CartDataGrid, 1);
        Grid.SetRow(EmptyCartPanel, 1);

        var toolbar = new Grid
        {
            Margin = new Thickness(0, 0, 0, 10),
            MinHeight = 40
        };
        toolbar.ColumnDefinitions.Add(new ColumnDefinition());
        toolbar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var title = new TextBlock
        {
            Text = UiLocalizationService.T("CurrentCartTitle"),
            FontSize = 15,
            FontWeight = FontWeights.Bold,
            VerticalAlignment = VerticalAlignment.Center
        };
        title.SetResourceReference(TextBlock.ForegroundProperty, "InkBrush");
        toolbar.Children.Add(title);

        var actions = new StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Right
        };

        // Both buttons borrow the clear-cart button style and differ only in width and background
        // brush.
        SuspendCartButton = new Button
        {
            Width = 168,
            Height = 40,
            Margin = new Thickness(0, 0, 10, 0),
            Style = ClearCartButton.Style,
            Foreground = Brushes.White,
            FontSize = 13,
            FontWeight = FontWeights.Bold
        };
        SuspendCartButton.SetResourceReference(BackgroundProperty, "VioletButtonBrush");

        SuspendedCartsButton = new Button
        {
            Width = 178,
            Height = 40,
            Style = ClearCartButton.Style,
            Foreground = Brushes.White,
            FontSize = 13,
            FontWeight = FontWeights.Bold
        };
        SuspendedCartsButton.SetResourceReference(BackgroundProperty, "BrandButtonBrush");

        actions.Children.Add(SuspendCartButton);
        actions.Children.Add(SuspendedCartsButton);
        Grid.SetColumn(actions, 1);
        toolbar.Children.Add(actions);
        content.Children.Add(toolbar);

        // Called last, once both buttons exist, so it can set their state.
        RefreshSuspendedCartButtons();
    }
}


public partial class CashierWindow
{
    private void CreateModernCheckoutRail()
    {
        // Requires CustomersNavButton to be in a StackPanel whose parent is a Grid. Otherwise the
        // layout is left unchanged.
        if (CustomersNavButton?.Parent is not StackPanel leftColumn ||
            leftColumn.Parent is not Grid shopLayout)
        {
            return;
        }

        // The position of the products button is taken before removal, so the quick action grid
        // takes its place. Math.Max turns a missing button's -1 into index 0.
        var insertIndex = leftColumn.Children.IndexOf(ProductsNavButton);
        leftColumn.Children.Remove(ProductsNavButton);
        leftColumn.Children.Remove(SalesNavButton);
        leftColumn.Children.Remove(CustomersNavButton);

        ModernQuickActionsGrid = new Grid { Margin = new Thickness(0, 0, 0, 8) };
        ModernQuickActionsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        ModernQuickActionsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        ModernQuickActionsGrid.ColumnDefinitions.Add(new ColumnDefinition());
        ModernQuickActionsGrid.ColumnDefinitions.Add(new ColumnDefinition());

        CalculatorButton = new Button
        {
            Height = 44,
            Style = SalesNavButton.Style,
            FontSize = 12,
            FontWeight = FontWeights.SemiBold,
            Tag = Geometry.Parse("M7,3L17,3 20,6 20,21 4,21 4,6z M7,7L17,7 17,11 7,11z M7,14L9,14 9,16 7,16z M11,14L13,14 13,16 11,16z M15,14L17,14 17,19 15,19z M7,18L9,18 9,20 7,20z M11,18L13,18 13,20 11,20z")
        };
        // The three navigation buttons and the calculator fill the four cells of the two-by-two
        // grid.
        AddQuickAction(ModernQuickActionsGrid, ProductsNavButton, 0, 0);
        AddQuickAction(ModernQuickActionsGrid, SalesNavButton, 0, 1);
        AddQuickAction(ModernQuickActionsGrid, CustomersNavButton, 1, 0);
        AddQuickAction(ModernQuickActionsGrid, CalculatorButton, 1, 1);
        leftColumn.Children.Insert(Math.Max(0, insertIndex), ModernQuickActionsGrid);

        ModernCheckoutCard = new Border
        {
            Margin = new Thickness(0, 4, 0, 14),
            Padding = new Thickness(16),
            CornerRadius = new CornerRadius(14),
            BorderThickness = new Thickness(1)
        };
        ModernCheckoutCard.SetResourceReference(Border.BackgroundProperty, "SelectionBrush");
        ModernCheckoutCard.SetResourceReference(Border.BorderBrushProperty, "LineBrush");

        var content = new StackPanel();
        var header = new Grid();
        header.ColumnDefinitions.Add(new ColumnDefinition());
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var checkoutTitle = new TextBlock { Text = UiLocalizationService.T("ModernCheckoutTitle"), FontSize = 12, FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center };
        checkoutTitle.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
        header.Children.Add(checkoutTitle);
        // The status pill wraps ModernCheckoutStatusText, and the card only builds empty text
        // blocks and a button here. RefreshModernCheckoutPanel at the end of the method fills
        // them.
        var status = new Border { CornerRadius = new CornerRadius(8), Padding = new Thickness(8, 4, 8, 4) };
        status.SetResourceReference(Border.BackgroundProperty, "InputBrush");
        ModernCheckoutStatusText = new TextBlock { FontSize = 10, FontWeight = FontWeights.Bold };
        ModernCheckoutStatusText.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
        status.Child = ModernCheckoutStatusText;
        Grid.SetColumn(status, 1);
        header.Children.Add(status);
        content.Children.Add(header);

        ModernCheckoutItemsText = new TextBlock { FontSize = 12, Margin = new Thickness(0, 12, 0, 3) };
        ModernCheckoutItemsText.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
        content.Children.Add(ModernCheckoutItemsText);
        ModernCheckoutTotalText = new TextBlock { FontSize = 27, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 13) };
        ModernCheckoutTotalText.SetResourceReference(TextBlock.ForegroundProperty, "InkBrush");
        content.Children.Add(ModernCheckoutTotalText);

        ModernCheckoutButton = new Button
        {
            Height = 40,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Style = CashPaymentButton.Style,
            Foreground = Brushes.White,
            FontSize = 14,
            FontWeight = FontWeights.Bold
        };
        ModernCheckoutButton.SetResourceReference(BackgroundProperty, "BrandButtonBrush");
        content.Children.Add(ModernCheckoutButton);
        ModernCheckoutCard.Child = content;

        // The card is inserted directly below the quick actions, whatever index they ended up at.
        var quickActionsIndex = leftColumn.Children.IndexOf(ModernQuickActionsGrid);
        leftColumn.Children.Insert(quickActionsIndex + 1, ModernCheckoutCard);

        // Hides the card that holds the weekly amount when one is found among its ancestors.
        if (FindLogicalAncestor<Border>(WeeklyAmountText) is { } weeklyCard)
        {
            weeklyCard.Visibility = Visibility.Collapsed;
        }

        // Grid column, row, row span and child index are read before removal, so the wrapping
        // border can take the column's exact place.
        var railChildIndex = shopLayout.Children.IndexOf(leftColumn);
        var column = Grid.GetColumn(leftColumn);
        var row = Grid.GetRow(leftColumn);
        var rowSpan = Grid.GetRowSpan(leftColumn);
        // The column must leave the grid before it becomes the border's child, because an element
        // can have only one logical parent. Its margin is cleared because the border's padding now
        // does the spacing.
        shopLayout.Children.Remove(leftColumn);
        leftColumn.Margin = new Thickness(0);
        ModernRightRail = new Border { Child = leftColumn, Padding = new Thickness(12), CornerRadius = new CornerRadius(16), BorderThickness = new Thickness(1) };
        ModernRightRail.SetResourceReference(Border.BackgroundProperty, "PanelBrush");
        ModernRightRail.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        Grid.SetColumn(ModernRightRail, column); Grid.SetRow(ModernRightRail, row); Grid.SetRowSpan(ModernRightRail, rowSpan);
        // The stored index is clamped to the current child count, so the insert stays in range.
        shopLayout.Children.Insert(Math.Max(0, Math.Min(railChildIndex, shopLayout.Children.Count)), ModernRightRail);
        RefreshModernCheckoutPanel();
    }
}
