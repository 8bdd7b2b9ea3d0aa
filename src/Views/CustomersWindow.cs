/*
 * Builds, entirely in code, a window for managing customers and their debts, plus static helpers
 * for buttons, tables, cards and muted text that other windows reuse. Data flows in one direction.
 * LoadCustomers reads the summary tiles and the filtered customers, then calls LoadDebts.
 * LoadDebts reads the selected customer's debts, then calls LoadPayments. Each action first asks
 * for a dialog or a confirmation, then runs the repository change and the reloads inside Run, so a
 * thrown refusal shows a message instead of refreshing. Every reload builds new row objects, so
 * selections are restored by id rather than by object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AlnoNor.Database;
using AlnoNor.Models;
using AlnoNor.Services;

namespace AlnoNor.Views;

/// <summary>
/// Customers and their debts. The left side lists customers found by name or phone; the right
/// side shows the selected customer's debts and the payments of the selected debt. Every change
/// goes through CustomerRepository, and the lists are read again afterwards.
/// </summary>
public sealed class CustomersWindow : Window
{
    /// <summary>
    /// Created with the window and used for every read and change it makes, so every list on screen
    /// comes from this one repository instance.
    /// </summary>
    private readonly CustomerRepository repository = new();
    private readonly TextBox searchBox;
    private readonly DataGrid customersGrid;
    private readonly DataGrid debtsGrid;
    private readonly DataGrid paymentsGrid;
    private readonly CheckBox showClosedBox;
    /// <summary>
    /// The three tile value texts are returned by AddTile during construction and rewritten from
    /// the repository summary on each LoadCustomers.
    /// </summary>
    private readonly TextBlock customersValue;
    private readonly TextBlock openDebtsValue;
    private readonly TextBlock totalDebtValue;
    private readonly TextBlock selectedCustomerText;
    private readonly TextBlock paymentsCountText;
    /// <summary>
    /// Each empty-state text shares its table's grid cell and is made visible only when that
    /// table's list has no rows.
    /// </summary>
    private readonly TextBlock customersEmpty;
    private readonly TextBlock debtsEmpty;
    private readonly TextBlock paymentsEmpty;

    public CustomersWindow()
    {
        Title = AppSettingsService.ProgramName + " — " + UiLocalizationService.T("CustomersAndDebts");
        Width = 1180;
        Height = 760;
        MinWidth = 1040;
        MinHeight = 700;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        WorkspaceWindowService.Apply(this);
        FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI");
        // A resource reference re-reads the named brush whenever that resource is replaced, so
        // theme brushes swapped in the application resources reach this window.
        SetResourceReference(BackgroundProperty, "AppBackgroundBrush");
        SetResourceReference(ForegroundProperty, "InkBrush");

        var root = new Grid();
        // Row 0 sizes to the header; row 1 takes all remaining height for the two cards.
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        root.RowDefinitions.Add(new RowDefinition());

        var header = new Border { Padding = new Thickness(28, 18, 28, 18) };
        header.SetResourceReference(Border.BackgroundProperty, "HeaderGradientBrush");
        var headerGrid = new Grid();
        // The title column stretches; the tile strip and the close button to its right take only
        // the width they need.
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition());
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var titleStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        var title = new TextBlock { Text = UiLocalizationService.T("CustomersAndDebtsCaps"), FontSize = 24, FontWeight = FontWeights.Bold };
        title.SetResourceReference(TextBlock.ForegroundProperty, "HeaderTextBrush");
        var help = new TextBlock { Text = UiLocalizationService.T("CustomerWorkspaceHelp"), FontSize = 13, Margin = new Thickness(0, 5, 0, 0), TextWrapping = TextWrapping.Wrap };
        help.SetResourceReference(TextBlock.ForegroundProperty, "HeaderMutedBrush");
        titleStack.Children.Add(title);
        titleStack.Children.Add(help);
        headerGrid.Children.Add(titleStack);

        var tiles = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        customersValue = AddTile(tiles, "CustomersCountCaps", "BrandBrush");
        openDebtsValue = AddTile(tiles, "OpenDebtsCaps", "WarningBrush");
        totalDebtValue = AddTile(tiles, "TotalDebtCaps", "DangerBrush");
        Grid.SetColumn(tiles, 1);
        headerGrid.Children.Add(tiles);

        var closeButton = ActionButton(UiLocalizationService.T("CloseCaps"), 120, "Secondary");
        closeButton.Margin = new Thickness(16, 0, 0, 0);
        closeButton.VerticalAlignment = VerticalAlignment.Center;
        closeButton.Click += (_, _) => Close();
        Grid.SetColumn(closeButton, 2);
        headerGrid.Children.Add(closeButton);
        header.Child = headerGrid;
        root.Children.Add(header);

        var body = new Grid { Margin = new Thickness(24, 18, 24, 20) };
        // The customer card has a fixed width of 430, followed by an 18-pixel gap, and the right
        // card takes the rest. For example, at the default width of 1180, minus the 48 of body
        // margins, the right card gets roughly 1180 − 48 − 448 = 684 pixels before the window
        // frame is counted.
        body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(430) });
        body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(18) });
        body.ColumnDefinitions.Add(new ColumnDefinition());
        Grid.SetRow(body, 1);
        root.Children.Add(body);

        // Left card: search, customer list, customer actions.
        var left = new Grid();
        left.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        left.RowDefinitions.Add(new RowDefinition());
        left.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        var searchPanel = new StackPanel { Margin = new Thickness(0, 0, 0, 12) };
        searchPanel.Children.Add(Muted(UiLocalizationService.T("CustomerSearchCaps"), 11));
        var searchShell = new Grid { Margin = new Thickness(0, 6, 0, 0) };
        searchBox = new TextBox { Height = 40, FontSize = 14, VerticalContentAlignment = VerticalAlignment.Center, Padding = new Thickness(10, 0, 10, 0) };
        // The search box takes the same input styling as the customer edit dialog.
        CustomerEditWindow.StyleInput(searchBox);
        // The placeholder lies under the box's text and is hidden as soon as anything is typed;
        // hit testing is off so clicks reach the box.
        var placeholder = Muted(UiLocalizationService.T("CustomerSearchPlaceholder"), 13);
        placeholder.Margin = new Thickness(14, 0, 14, 0);
        placeholder.VerticalAlignment = VerticalAlignment.Center;
        placeholder.IsHitTestVisible = false;
        searchShell.Children.Add(searchBox);
        searchShell.Children.Add(placeholder);
        searchPanel.Children.Add(searchShell);
        left.Children.Add(searchPanel);
        searchBox.TextChanged += (_, _) =>
        {
            placeholder.Visibility = searchBox.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
            // Each keystroke re-reads the list with the new filter. The current customer stays
            // selected if it still matches; otherwise nothing is selected.
            LoadCustomers(SelectedCustomer?.Id ?? 0);
        };

        // Columns bind to CustomerRow. The name and phone paths reach into the wrapped Customer,
        // and DebtText is money text formatted when the row was built.
        customersGrid = Table();
        customersGrid.Columns.Add(Column(UiLocalizationService.T("NameCaps"), "Customer.Name", new DataGridLength(1, DataGridLengthUnitType.Star)));
        customersGrid.Columns.Add(Column(UiLocalizationService.T("PhoneCaps"), "Customer.Phone", 140));
        customersGrid.Columns.Add(Column(UiLocalizationService.T("DebtCaps"), "DebtText", 120));
        // Selecting a new customer shows its debts with none selected. The event also fires while
        // LoadCustomers replaces the list and restores the selection, so debts may be read more
        // than once per reload; each read starts from the repository again.
        customersGrid.SelectionChanged += (_, _) => LoadDebts(0);
        customersEmpty = EmptyText(UiLocalizationService.T("CustomersEmpty"));
        Grid.SetRow(customersGrid, 1);
        Grid.SetRow(customersEmpty, 1);
        left.Children.Add(customersGrid);
        left.Children.Add(customersEmpty);

        // Each pair is a catalogue key and the method its button runs; the group's first action
        // becomes the filled primary button.
        var customerActions = ActionGroup("CustomerActionsCaps",
            ("NewCustomerCaps", NewCustomer),
            ("EditCaps", EditCustomer),
            ("DeleteCaps", DeleteCustomer),
            ("Archive", ArchiveCustomer));
        Grid.SetRow(customerActions, 2);
        left.Children.Add(customerActions);
        body.Children.Add(Card(left));

        // Right card: debts of the selected customer, debt actions, payments of the selected debt.
        var right = new Grid();
        right.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        // Debts and payments share the leftover height 3 to 2. For example, 500 spare pixels give
        // the debts table 300 and the payments table 200. Rows 0, 2 and 3 hold the header, the
        // debt actions and the payments header.
        right.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
        right.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        right.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        right.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
        var debtsHeader = new Grid { Margin = new Thickness(0, 0, 0, 10) };
        debtsHeader.ColumnDefinitions.Add(new ColumnDefinition());
        debtsHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var debtsTitle = new StackPanel();
        debtsTitle.Children.Add(Muted(UiLocalizationService.T("CustomerDebtsCaps"), 11));
        selectedCustomerText = new TextBlock { FontSize = 17, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 4, 0, 0), TextTrimming = TextTrimming.CharacterEllipsis };
        selectedCustomerText.SetResourceReference(TextBlock.ForegroundProperty, "InkBrush");
        debtsTitle.Children.Add(selectedCustomerText);
        debtsHeader.Children.Add(debtsTitle);
        showClosedBox = new CheckBox { Content = UiLocalizationService.T("ShowClosed"), VerticalAlignment = VerticalAlignment.Bottom };
        showClosedBox.SetResourceReference(ForegroundProperty, "InkBrush");
        // Toggling the filter keeps the selected debt if it remains listed. A closed debt that
        // becomes hidden again loses the selection, and its payments are cleared.
        showClosedBox.Click += (_, _) => LoadDebts(SelectedDebt?.Id ?? 0);
        Grid.SetColumn(showClosedBox, 1);
        debtsHeader.Children.Add(showClosedBox);
        right.Children.Add(debtsHeader);

        debtsGrid = Table();
        debtsGrid.Columns.Add(Column(UiLocalizationService.T("DateCaps"), "DateText", 140));
        debtsGrid.Columns.Add(Column(UiLocalizationService.T("DescriptionCaps"), "Debt.Description", new DataGridLength(1, DataGridLengthUnitType.Star)));
        debtsGrid.Columns.Add(Column(UiLocalizationService.T("DebtCaps"), "AmountText", 110));
        debtsGrid.Columns.Add(Column(UiLocalizationService.T("PaidCaps"), "PaidText", 110));
        debtsGrid.Columns.Add(Column(UiLocalizationService.T("BalanceCaps"), "BalanceText", 110));
        debtsGrid.Columns.Add(Column(UiLocalizationService.T("StatusCaps"), "StatusText", 100));
        // Every change of debt selection, including those made by LoadDebts itself, re-reads the
        // payments table.
        debtsGrid.SelectionChanged += (_, _) => LoadPayments();
        debtsEmpty = EmptyText(UiLocalizationService.T("SelectCustomerLeft"));
        Grid.SetRow(debtsGrid, 1);
        Grid.SetRow(debtsEmpty, 1);
        right.Children.Add(debtsGrid);
        right.Children.Add(debtsEmpty);

        var debtActions = ActionGroup("DebtActionsCaps",
            ("AddDebtCaps", AddDebt),
            ("RecordPaymentCaps", RecordPayment),
            ("CancelCaps", CancelDebt),
            ("HistoryCaps", ShowHistory),
            ("DeleteCaps", DeleteDebt));
        Grid.SetRow(debtActions, 2);
        right.Children.Add(debtActions);

        var paymentsHeader = new Grid { Margin = new Thickness(0, 16, 0, 8) };
        paymentsHeader.ColumnDefinitions.Add(new ColumnDefinition());
        paymentsHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        paymentsHeader.Children.Add(Muted(UiLocalizationService.T("SelectedDebtPaymentsCaps"), 11));
        // Stays empty until a debt is selected; LoadPayments fills it.
        paymentsCountText = Muted(string.Empty, 12);
        Grid.SetColumn(paymentsCountText, 1);
        paymentsHeader.Children.Add(paymentsCountText);
        Grid.SetRow(paymentsHeader, 3);
        right.Children.Add(paymentsHeader);

        paymentsGrid = Table();
        paymentsGrid.Columns.Add(Column(UiLocalizationService.T("DateTimeCaps"), "DateText", 170));
        paymentsGrid.Columns.Add(Column(UiLocalizationService.T("AmountCaps"), "AmountText", new DataGridLength(1, DataGridLengthUnitType.Star)));
        paymentsGrid.Columns.Add(Column(UiLocalizationService.T("MethodCaps"), "MethodText", 150));
        paymentsEmpty = EmptyText(UiLocalizationService.T("SelectOrAddDebt"));
        Grid.SetRow(paymentsGrid, 4);
        Grid.SetRow(paymentsEmpty, 4);
        right.Children.Add(paymentsGrid);
        right.Children.Add(paymentsEmpty);
        var rightCard = Card(right);
        Grid.SetColumn(rightCard, 2);
        body.Children.Add(rightCard);

        Content = root;
        // The database is first read once the window has loaded, so constructing the window
        // alone touches no data.
        Loaded += (_, _) => LoadCustomers(0);
    }

    /// <summary>
    /// The frame of inputs and unselected buttons. It is a fixed brush for the theme active when
    /// called, the same colours UiConsistencyService gives its frames.
    /// </summary>
    internal static Brush FrameBrush()
    {
        var brush = new SolidColorBrush(IsDark() ? Color.FromRgb(64, 79, 97) : Color.FromRgb(190, 205, 198));
        // Freezing makes the brush unmodifiable, so WPF can share it without change tracking; each
        // call still returns a new brush.
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// "Primary" is a filled brand button with white text; any other kind is a framed panel
    /// button. A width of 0 leaves the width unset, so the button fills its grid column. Callers
    /// set Margin and Click.
    /// </summary>
    internal static Button ActionButton(string text, double width, string kind)
    {
        // Only the exact, case-sensitive text "Primary" selects the filled style; "primary" or any
        // other value gives the framed one.
        bool primary = string.Equals(kind, "Primary", StringComparison.Ordinal);
        var button = new Button
        {
            Content = text,
            Height = UiConsistencyService.ActionHeight,
            FontSize = 13,
            FontWeight = FontWeights.Bold,
            Padding = new Thickness(13, 0, 13, 0),
            BorderThickness = new Thickness(1.5)
        };
        if (width > 0) button.Width = width;
        button.SetResourceReference(BackgroundProperty, primary ? "BrandButtonBrush" : "PanelBrush");
        if (primary)
        {
            // The primary style uses fixed white text and a transparent border, so only its
            // background follows the theme resources.
            button.Foreground = Brushes.White;
            button.BorderBrush = Brushes.Transparent;
        }
        else
        {
            button.SetResourceReference(ForegroundProperty, "InkBrush");
            button.BorderBrush = FrameBrush();
        }
        return button;
    }

    /// <summary>A read-only single-selection table styled with the theme brushes.</summary>
    internal static DataGrid Table()
    {
        var grid = new DataGrid
        {
            AutoGenerateColumns = false,
            IsReadOnly = true,
            SelectionMode = DataGridSelectionMode.Single,
            SelectionUnit = DataGridSelectionUnit.FullRow,
            HeadersVisibility = DataGridHeadersVisibility.Column,
            GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
            RowHeight = UiConsistencyService.TableRowHeight,
            BorderThickness = new Thickness(1),
            CanUserAddRows = false,
            CanUserDeleteRows = false,
            CanUserReorderColumns = false
        };
        // Background, rows, text and lines use resource references, so a theme change repaints
        // tables that already exist.
        grid.SetResourceReference(BackgroundProperty, "PanelBrush");
        grid.SetResourceReference(DataGrid.RowBackgroundProperty, "PanelBrush");
        grid.SetResourceReference(ForegroundProperty, "InkBrush");
        grid.SetResourceReference(BorderBrushProperty, "LineBrush");
        grid.SetResourceReference(DataGrid.HorizontalGridLinesBrushProperty, "LineBrush");
        return grid;
    }

    /// <summary>
    /// The binding path is read from each row object; for example, "Customer.Name" reads the Name
    /// of a CustomerRow's Customer. Callers that pass a number such as 140 rely on DataGridLength's
    /// implicit conversion from double to a fixed pixel width.
    /// </summary>
    internal static DataGridTextColumn Column(string header, string binding, DataGridLength width)
    {
        return new DataGridTextColumn { Header = header, Binding = new System.Windows.Data.Binding(binding), Width = width };
    }

    /// <summary>A centred muted line shown in place of an empty table.</summary>
    internal static TextBlock EmptyText(string text)
    {
        var block = Muted(text, 14);
        block.HorizontalAlignment = HorizontalAlignment.Center;
        block.VerticalAlignment = VerticalAlignment.Center;
        block.TextWrapping = TextWrapping.Wrap;
        // The text overlays the table in the same grid cell; with hit testing off, clicks still
        // reach the table underneath.
        block.IsHitTestVisible = false;
        return block;
    }

    /// <summary>
    /// Semi-bold text in the theme's muted brush, used for captions and hints in both windows.
    /// </summary>
    internal static TextBlock Muted(string text, double size)
    {
        var block = new TextBlock { Text = text, FontSize = size, FontWeight = FontWeights.SemiBold };
        block.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
        return block;
    }

    /// <summary>
    /// A rounded panel with the theme's panel background and line border. Callers such as the
    /// totals in PaymentHistoryWindow override its padding and margin.
    /// </summary>
    internal static Border Card(UIElement child)
    {
        var card = new Border { Padding = new Thickness(18, 16, 18, 16), CornerRadius = new CornerRadius(14), BorderThickness = new Thickness(1), Child = child };
        card.SetResourceReference(Border.BackgroundProperty, "PanelBrush");
        card.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        return card;
    }

    private static bool IsDark()
    {
        // The theme setting is compared ignoring case, so "dark" also counts; any other value is
        // treated as light.
        return string.Equals(AppSettingsService.Current.Theme, "Dark", StringComparison.OrdinalIgnoreCase);
    }

    private static TextBlock AddTile(Panel panel, string captionKey, string accentResource)
    {
        // Each tile is appended to the given panel, 10 pixels right of the one before. The caption
        // is set once from the key, while the returned value text stays blank until LoadCustomers
        // fills it.
        var tile = new Border { MinWidth = 150, Padding = new Thickness(14, 8, 14, 8), Margin = new Thickness(10, 0, 0, 0), CornerRadius = new CornerRadius(10), BorderThickness = new Thickness(1) };
        tile.SetResourceReference(Border.BackgroundProperty, "PanelBrush");
        tile.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        var stack = new StackPanel();
        stack.Children.Add(Muted(UiLocalizationService.T(captionKey), 10));
        var value = new TextBlock { FontSize = 18, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 3, 0, 0) };
        value.SetResourceReference(TextBlock.ForegroundProperty, accentResource);
        stack.Children.Add(value);
        tile.Child = stack;
        panel.Children.Add(tile);
        return value;
    }

    /// <summary>
    /// A caption over the group's buttons, each sized to its caption. Buttons that do not fit the
    /// card's width wrap onto a second line.
    /// </summary>
    private static StackPanel ActionGroup(string captionKey, params (string Key, Action Run)[] actions)
    {
        var group = new StackPanel { Margin = new Thickness(0, 12, 0, 0) };
        group.Children.Add(Muted(UiLocalizationService.T(captionKey), 11));
        var row = new WrapPanel { Margin = new Thickness(0, 6, 0, 0) };
        for (int i = 0; i < actions.Length; i++)
        {
            // Copying the tuple into a loop-body variable gives each click handler its own action.
            // Capturing i instead would leave every handler reading the final i, which is past the
            // end of the array.
            var action = actions[i];
            // Width 0 sizes each button to its text, and only index 0 gets the primary style.
            var button = ActionButton(UiLocalizationService.T(action.Key), 0, i == 0 ? "Primary" : "Secondary");
            button.Margin = new Thickness(0, 0, 8, 8);
            button.Click += (_, _) => action.Run();
            row.Children.Add(button);
        }
        group.Children.Add(row);
        return group;
    }

    /// <summary>
    /// Null when no row is selected; otherwise the Customer held by the selected row, as read at
    /// the last load.
    /// </summary>
    private Customer? SelectedCustomer => (customersGrid.SelectedItem as CustomerRow)?.Customer;

    /// <summary>
    /// Works the same way for debts; the balance checks in the debt actions use these loaded
    /// values.
    /// </summary>
    private CustomerDebt? SelectedDebt => (debtsGrid.SelectedItem as DebtRow)?.Debt;

    /// <summary>
    /// Reads the summary tiles and the customers matching the search, then reselects the customer
    /// with the given id when it is still listed.
    /// </summary>
    private void LoadCustomers(long selectId)
    {
        // The tile totals come from GetSummary, which takes no search text, so they do not change
        // with the filter.
        var summary = repository.GetSummary();
        customersValue.Text = summary.CustomersCount.ToString(UiLocalizationService.CurrentCulture);
        openDebtsValue.Text = summary.OpenDebtsCount.ToString(UiLocalizationService.CurrentCulture);
        totalDebtValue.Text = AppSettingsService.FormatMoney(summary.TotalOpenDebt);
        var rows = repository.GetCustomers(searchBox.Text)
            .Select(customer => new CustomerRow(customer, AppSettingsService.FormatMoney(customer.OpenDebt)))
            .ToList();
        // A new list replaces the previous rows, whose objects can no longer match, so the
        // selection is restored by comparing ids. Callers pass 0 when nothing should be
        // reselected, and with no match SelectedItem becomes null.
        customersGrid.ItemsSource = rows;
        customersGrid.SelectedItem = rows.FirstOrDefault(row => row.Customer.Id == selectId);
        customersEmpty.Visibility = rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        // Called explicitly so the debts are re-read even when no selection event fires. It
        // selects no debt, so a caller that wants one calls LoadDebts again with its id
        // afterwards.
        LoadDebts(0);
    }

    /// <summary>
    /// Lists the selected customer's debts, open ones only unless the closed ones are asked for,
    /// and reselects the debt with the given id when it is still listed.
    /// </summary>
    private void LoadDebts(long selectId)
    {
        var customer = SelectedCustomer;
        selectedCustomerText.Text = customer == null ? UiLocalizationService.T("CustomerNotSelected") : customer.Name;
        var rows = customer == null
            ? new List<DebtRow>()
            : repository.GetDebts(customer.Id, showClosedBox.IsChecked == true).Select(debt => new DebtRow(debt)).ToList();
        debtsGrid.ItemsSource = rows;
        // As with customers, the debt is found again by id among the new rows.
        debtsGrid.SelectedItem = rows.FirstOrDefault(row => row.Debt.Id == selectId);
        // The empty text distinguishes having no customer selected from a selected customer with
        // no listed debts.
        debtsEmpty.Text = UiLocalizationService.T(customer == null ? "SelectCustomerLeft" : "NoCustomerDebts");
        debtsEmpty.Visibility = rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        // Payments are re-read for whichever debt ended up selected, or cleared when none is.
        LoadPayments();
    }

    private void LoadPayments()
    {
        var debt = SelectedDebt;
        var rows = debt == null ? new List<PaymentRow>() : repository.GetPayments(debt.Id).Select(payment => new PaymentRow(payment)).ToList();
        paymentsGrid.ItemsSource = rows;
        // With a debt selected the count reads like "caption: 3"; with none, the count text is
        // blanked.
        paymentsCountText.Text = debt == null ? string.Empty : UiLocalizationService.T("PaymentsCountShort") + ": " + rows.Count;
        paymentsEmpty.Text = UiLocalizationService.T(debt == null ? "SelectOrAddDebt" : "NoDebtPayments");
        paymentsEmpty.Visibility = rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private void NewCustomer()
    {
        // The dialog gets no customer here, unlike in EditCustomer; any dialog result other than
        // true leaves everything unchanged.
        var dialog = new CustomerEditWindow(null) { Owner = this };
        if (dialog.ShowDialog() != true) return;
        // SaveCustomer returns the stored customer, and its Id reselects that customer after the
        // reload. If the save throws, Run shows the message and nothing reloads.
        Run(() => LoadCustomers(repository.SaveCustomer(dialog.Customer).Id));
    }

    private void EditCustomer()
    {
        var customer = SelectedCustomer;
        // Inform shows the catalogue text for the key, and the method stops.
        if (customer == null) { Inform("SelectCustomerFirst"); return; }
        var dialog = new CustomerEditWindow(customer) { Owner = this };
        if (dialog.ShowDialog() != true) return;
        // The same save-and-reselect step as NewCustomer, applied to the dialog's edited customer.
        Run(() => LoadCustomers(repository.SaveCustomer(dialog.Customer).Id));
    }

    /// <summary>
    /// The repository refuses a customer with an open debt; deleting also removes the customer's
    /// closed debts and their payments.
    /// </summary>
    private void DeleteCustomer()
    {
        var customer = SelectedCustomer;
        if (customer == null) { Inform("SelectCustomerFirst"); return; }
        if (!Confirm(UiLocalizationService.T("DeleteCustomer") + " — " + customer.Name + "?")) return;
        // The customer was captured before the confirmation. After the deletion nothing is
        // reselected, because the deleted row is gone.
        Run(() => { repository.DeleteCustomer(customer.Id); LoadCustomers(0); });
    }

    /// <summary>
    /// Hides the customer from the list while keeping its history; refused while a debt is open.
    /// </summary>
    private void ArchiveCustomer()
    {
        var customer = SelectedCustomer;
        if (customer == null) { Inform("SelectCustomerFirst"); return; }
        if (!Confirm(UiLocalizationService.T("Archive") + " — " + customer.Name + "?")) return;
        // After archiving, the reload selects no customer.
        Run(() => { repository.ArchiveCustomer(customer.Id); LoadCustomers(0); });
    }

    /// <summary>
    /// The dialog returns a name and phone even for the selected customer, and the user may type
    /// another. The selected customer takes the debt while its name is kept; otherwise a listed
    /// customer with that name and (when given) that phone, or else a newly saved one.
    /// </summary>
    private void AddDebt()
    {
        var selected = SelectedCustomer;
        // The dialog receives the selected customer, or null when none is selected.
        var dialog = new DebtEditWindow(selected) { Owner = this };
        if (dialog.ShowDialog() != true) return;
        Run(() =>
        {
            // The ternary binds more loosely than ??, so both the lookup and the save sit on the
            // non-selected branch. Names compare ignoring case, and phones compare exactly. For
            // example, selected "Ali" with typed "ali" reuses the selection. A typed "Bo" with an
            // empty phone takes the first listed customer named "bo" in any case, and a new
            // customer is saved only when there is no such customer.
            var customer = selected != null && string.Equals(selected.Name, dialog.CustomerName, StringComparison.OrdinalIgnoreCase) ? selected
                : repository.GetCustomers(dialog.CustomerName).FirstOrDefault(candidate =>
                string.Equals(candidate.Name, dialog.CustomerName, StringComparison.OrdinalIgnoreCase) &&
                (dialog.Phone.Length == 0 || string.Equals(candidate.Phone, dialog.Phone, StringComparison.Ordinal)))
                ?? repository.SaveCustomer(new Customer { Name = dialog.CustomerName, Phone = dialog.Phone });
            var debt = repository.AddDebt(customer.Id, dialog.Description, dialog.Amount, string.Empty, dialog.DebtDate);
            // A search that would hide the customer is cleared, so the new debt is on screen.
            if (searchBox.Text.Length > 0 && !repository.GetCustomers(searchBox.Text).Any(found => found.Id == customer.Id)) searchBox.Text = string.Empty;
            // Clearing the search has already reloaded through TextChanged; this reload reselects
            // the debt's customer. Because it ends with no debt selected, LoadDebts then selects
            // the new debt and shows its payments.
            LoadCustomers(customer.Id);
            LoadDebts(debt.Id);
        });
    }

    private void RecordPayment()
    {
        var debt = SelectedDebt;
        if (debt == null) { Inform("SelectOrAddDebt"); return; }
        // A balance of zero or less counts as closed, so no payment dialog opens.
        if (debt.Balance <= 0) { Inform("DebtAlreadyClosed"); return; }
        var dialog = new PaymentWindow(debt) { Owner = this };
        if (dialog.ShowDialog() != true) return;
        Run(() =>
        {
            repository.AddPayment(debt.Id, dialog.Amount, dialog.PaymentMethod, string.Empty, dialog.PaymentDate);
            // The customer is reselected first, then the paid debt, so its payments list includes
            // the new payment. If the payment closed the debt and closed debts are hidden, the
            // debt is no longer listed and nothing is selected.
            LoadCustomers(debt.CustomerId);
            LoadDebts(debt.Id);
            // The confirmation appears only after the save and both reloads succeed; a thrown
            // refusal skips it.
            Inform("PaymentRecorded");
        });
    }

    private void CancelDebt()
    {
        var debt = SelectedDebt;
        if (debt == null) { Inform("SelectOrAddDebt"); return; }
        if (debt.Balance <= 0) { Inform("DebtAlreadyClosed"); return; }
        if (!Confirm(UiLocalizationService.T("CancelDebt") + " — " + debt.Description + "?")) return;
        // After cancelling, the debt is reselected by id only if the reloaded list still contains
        // it.
        Run(() => { repository.CancelDebt(debt.Id); LoadCustomers(debt.CustomerId); LoadDebts(debt.Id); });
    }

    private void ShowHistory()
    {
        var debt = SelectedDebt;
        if (debt == null) { Inform("SelectOrAddDebt"); return; }
        // Payments are read fresh for the history window. Because that window changes nothing, no
        // reload follows it.
        new PaymentHistoryWindow(debt, repository.GetPayments(debt.Id)) { Owner = this }.ShowDialog();
    }

    /// <summary>Only a paid or cancelled debt can be deleted, together with its payments.</summary>
    private void DeleteDebt()
    {
        var debt = SelectedDebt;
        if (debt == null) { Inform("SelectOrAddDebt"); return; }
        // A positive balance refuses the delete before any confirmation is asked.
        if (debt.Balance > 0) { Inform("DeleteClosedOnly"); return; }
        if (!Confirm(UiLocalizationService.T("Delete") + " — " + debt.Description + "?")) return;
        // The customer stays selected through the reload; no debt is selected, because the deleted
        // one is gone.
        Run(() => { repository.DeleteClosedDebt(debt.Id); LoadCustomers(debt.CustomerId); });
    }

    /// <summary>
    /// A refused change shows the repository's message, translated when the catalogue holds it.
    /// The refresh inside the action is then skipped, so the lists keep their previous state.
    /// </summary>
    private void Run(Action action)
    {
        try { action(); }
        catch (Exception exception)
        {
            // Translate receives the exception text itself rather than a catalogue key, and the
            // window's caption titles the warning.
            MessageBox.Show(this, UiLocalizationService.Translate(exception.Message), UiLocalizationService.T("CustomersAndDebts"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private void Inform(string key)
    {
        // Unlike in Run, the text here is a catalogue key, looked up with T.
        MessageBox.Show(this, UiLocalizationService.T(key), UiLocalizationService.T("CustomersAndDebts"), MessageBoxButton.OK, MessageBoxImage.Information);
    }

    /// <summary>Only an explicit Yes confirms.</summary>
    private bool Confirm(string question)
    {
        return MessageBox.Show(this, question, UiLocalizationService.T("ConfirmationTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
    }

    /// <summary>
    /// DebtText is formatted once, when LoadCustomers builds the row; the grid reaches the
    /// customer's own fields through Customer.
    /// </summary>
    private sealed record CustomerRow(Customer Customer, string DebtText);

    /// <summary>
    /// Wraps a debt for the debts table. Its text properties are computed each time the grid reads
    /// them, from the wrapped debt's values.
    /// </summary>
    private sealed class DebtRow
    {
        public DebtRow(CustomerDebt debt) { Debt = debt; }
        public CustomerDebt Debt { get; }
        /// <summary>
        /// Uses a fixed day.month.year pattern with a 24-hour clock, whatever date order the UI
        /// culture would normally use.
        /// </summary>
        public string DateText => Debt.CreatedAt.ToString("dd.MM.yyyy HH:mm");
        public string AmountText => AppSettingsService.FormatMoney(Debt.Amount);
        public string PaidText => AppSettingsService.FormatMoney(Debt.PaidAmount);
        public string BalanceText => AppSettingsService.FormatMoney(Debt.Balance);
        /// <summary>
        /// Cancelled takes precedence over the balance; after that, a balance of zero or less means
        /// paid off. For example, a debt of 100 with 100 paid shows as paid off, while a cancelled
        /// debt shows as cancelled whatever its balance.
        /// </summary>
        public string StatusText => UiLocalizationService.T(Debt.IsCancelled ? "Cancelled" : Debt.Balance <= 0 ? "PaidOff" : "Open");
    }

    /// <summary>
    /// Internal so that PaymentHistoryWindow can bind its payments table to the same row type and
    /// column texts.
    /// </summary>
    internal sealed class PaymentRow
    {
        public PaymentRow(DebtPayment payment) { Payment = payment; }
        public DebtPayment Payment { get; }
        public string DateText => Payment.PaidAt.ToString("dd.MM.yyyy HH:mm");
        public string AmountText => AppSettingsService.FormatMoney(Payment.Amount);
        /// <summary>The stored key "Card" or "Cash" in the current language.</summary>
        public string MethodText => UiLocalizationService.T(string.Equals(Payment.PaymentMethod, "Card", StringComparison.OrdinalIgnoreCase) ? "Card" : "Cash");
    }
}
