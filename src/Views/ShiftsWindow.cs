/*
 * Runs a cash-shift window, built entirely in code, where a seller opens a shift, records cash
 * deposits and withdrawals, and closes the shift against a counted cash amount. Every read and
 * write goes through ShiftRepository. The constructor builds both panels and the history card
 * once. RefreshAll runs on Loaded and after each successful action: it re-reads the open shift,
 * shows either the open-shift form or the active-shift dashboard, and reloads the stat values, the
 * movement list and the history. The fields keep references to the controls that RefreshAll and
 * the click handlers read and write, and currentShift caches the open shift from the last refresh.
 */
using AlnoNor.Database;
using AlnoNor.Models;
using AlnoNor.Services;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace AlnoNor.Views
{
    public sealed class ShiftsWindow : Window
    {
        /// <summary>
        /// One repository instance serves the whole window; every query and change in the handlers
        /// below goes through it.
        /// </summary>
        private readonly ShiftRepository repository = new();
        /// <summary>
        /// The null! control fields are assigned while the constructor builds the layout, so they
        /// are all set before Loaded fires RefreshAll.
        /// </summary>
        private Border openPanel = null!;
        private Border activePanel = null!;
        private TextBlock statusText = null!;
        private TextBlock openTitleText = null!;
        private TextBlock openHelpText = null!;
        private TextBlock sellerText = null!;
        private TextBlock shiftMetaText = null!;
        private TextBlock openingValue = null!;
        private TextBlock cashValue = null!;
        private TextBlock cardValue = null!;
        private TextBlock expectedValue = null!;
        private TextBlock movementSummary = null!;
        private TextBox openingCashBox = null!;
        private TextBox openingNoteBox = null!;
        private TextBox sellerFirstNameBox = null!;
        private TextBox sellerLastNameBox = null!;
        private StackPanel openingDetailsPanel = null!;
        private Button enterShiftButton = null!;
        private TextBox movementAmountBox = null!;
        private TextBox movementNoteBox = null!;
        private TextBox actualCashBox = null!;
        private DataGrid movementGrid = null!;
        private DataGrid historyGrid = null!;
        /// <summary>
        /// Holds the shift returned by the last RefreshAll, or null when none is open. AddMovement
        /// and CloseShift take the shift id from here, so it is only as current as the last
        /// refresh.
        /// </summary>
        private CashShift? currentShift;

        public ShiftsWindow()
        {
            // The window title joins the configured program name with a localized caption; the
            // minimum size keeps the fixed-width sidebar and the history columns from being
            // squeezed.
            Title = AppSettingsService.ProgramName + " — " + UiLocalizationService.T("CashShiftsTitle"); Width = 1180; Height = 820; MinWidth = 1040; MinHeight = 700;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            WorkspaceWindowService.Apply(this);
            FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI");
            SetResourceReference(BackgroundProperty, "AppBackgroundBrush");
            SetResourceReference(ForegroundProperty, "InkBrush");
            // The whole visual tree is built here and assigned as Content before the window loads,
            // so every control field exists by the time data is loaded.
            Content = BuildLayout();
            // Data loading waits for Loaded rather than running in the constructor. Refresh also
            // runs this, and each successful open, movement or close runs it again.
            Loaded += (_, _) => RefreshAll();
        }

        private UIElement BuildLayout()
        {
            Grid root = new();
            // Row 0 is a fixed 92-pixel header band; row 1 takes the rest of the height for the
            // shift panels and the history.
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(92) });
            root.RowDefinitions.Add(new RowDefinition());
            root.Children.Add(BuildHeader());

            Grid content = new() { Margin = new Thickness(28, 22, 28, 24) };
            // Content rows: the shift panel fills the free space, an 18-pixel gap follows, and the
            // history card gets a fixed 150 pixels at the bottom.
            content.RowDefinitions.Add(new RowDefinition());
            content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(18) });
            content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(150) });
            // Both panels are added to the same cell (row 0) and overlap; RefreshAll collapses one
            // and shows the other, so they are never visible together.
            openPanel = BuildOpenPanel();
            activePanel = BuildActivePanel();
            content.Children.Add(openPanel);
            content.Children.Add(activePanel);

            Border history = Card(new Thickness(18, 14, 18, 14));
            Grid historyLayout = new();
            historyLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            historyLayout.RowDefinitions.Add(new RowDefinition());
            Grid historyHeader = new() { Margin = new Thickness(0, 0, 0, 10) };
            historyHeader.ColumnDefinitions.Add(new ColumnDefinition());
            historyHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            historyHeader.Children.Add(InkText("ИСТОРИЯ СМЕН", 15, FontWeights.Bold));
            TextBlock hint = MutedText("Последние 30 смен • контроль кассы", 12);
            Grid.SetColumn(hint, 1);
            historyHeader.Children.Add(hint);
            historyLayout.Children.Add(historyHeader);

            historyGrid = new DataGrid { AutoGenerateColumns = false, IsReadOnly = true, HeadersVisibility = DataGridHeadersVisibility.Column, RowHeight = 38, BorderThickness = new Thickness(0) };
            historyGrid.Columns.Add(Column("ПРОДАВЕЦ", "SellerName", 170));
            historyGrid.Columns.Add(Column("ВРЕМЯ ОТКРЫТИЯ", "OpenedText", 155));
            historyGrid.Columns.Add(Column("ВРЕМЯ ЗАКРЫТИЯ", "ClosedText", 155));
            historyGrid.Columns.Add(Column("НАЧАЛО", "OpeningText", 125));
            historyGrid.Columns.Add(Column("ПРОДАЖИ", "SalesText", 135));
            historyGrid.Columns.Add(Column("ПО РАСЧЁТУ", "ExpectedText", 135));
            historyGrid.Columns.Add(Column("ФАКТИЧЕСКИ", "ClosingText", 135));
            historyGrid.Columns.Add(Column("РАЗНИЦА", "DifferenceText", 120));
            // Nine fixed-width columns add up to 1235 pixels, which is wider than the card at the
            // window's default width.
            historyGrid.Columns.Add(Column("СТАТУС", "StatusText", 105));
            StyleDataGrid(historyGrid);
            Grid.SetRow(historyGrid, 1);
            historyLayout.Children.Add(historyGrid);
            history.Child = historyLayout;
            // The history card goes in content row 2, under the 18-pixel spacer row.
            Grid.SetRow(history, 2);
            content.Children.Add(history);
            Grid.SetRow(content, 1);
            root.Children.Add(content);
            return root;
        }

        private UIElement BuildHeader()
        {
            // The header background comes from a resource reference, so it follows the
            // HeaderGradientBrush resource rather than a fixed colour.
            Border header = new() { };
            header.SetResourceReference(Border.BackgroundProperty, "HeaderGradientBrush");
            Grid layout = new() { Margin = new Thickness(30, 0, 30, 0) };
            layout.ColumnDefinitions.Add(new ColumnDefinition());
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            StackPanel left = new() { VerticalAlignment = VerticalAlignment.Center };
            StackPanel titleRow = new() { Orientation = Orientation.Horizontal };
            // The title colour is computed once from the theme by HeaderInk, so it does not change
            // if the theme changes while the window is open.
            titleRow.Children.Add(new TextBlock { Text = "КАССОВАЯ СМЕНА", Foreground = HeaderInk(), FontSize = 25, FontWeight = FontWeights.Bold });
            Border badge = new() { CornerRadius = new CornerRadius(9), Padding = new Thickness(10, 5, 10, 5), Margin = new Thickness(14, 1, 0, 0) };
            badge.SetResourceReference(Border.BackgroundProperty, "BrandButtonBrush");
            badge.Child = new TextBlock { Text = "КОНТРОЛЬ СМЕНЫ", Foreground = Brushes.White, FontSize = 10, FontWeight = FontWeights.Bold };
            titleRow.Children.Add(badge);
            left.Children.Add(titleRow);
            // The tagline is localized, and any literal "ALNONOR" in it is replaced by the
            // configured program name.
            left.Children.Add(new TextBlock { Text = UiLocalizationService.T("CashControlTagline").Replace("ALNONOR", AppSettingsService.ProgramName), Foreground = ThemeMuted(), FontSize = 13, Margin = new Thickness(0, 6, 0, 0) });
            layout.Children.Add(left);
            StackPanel right = new() { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            Border statusShell = new() { MinWidth = 162, Height = 40, CornerRadius = new CornerRadius(11), Padding = new Thickness(15, 0, 15, 0), VerticalAlignment = VerticalAlignment.Center };
            statusShell.SetResourceReference(Border.BackgroundProperty, "StatusSurfaceBrush");
            statusShell.SetResourceReference(Border.BorderBrushProperty, "StatusBorderBrush");
            statusShell.BorderThickness = new Thickness(1);
            // Placeholder text that stays only until the first RefreshAll sets the open or closed
            // status and its colour.
            statusText = new TextBlock { Text = "ПРОВЕРКА...", Foreground = Brushes.White, FontWeight = FontWeights.Bold, FontSize = 12, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            statusShell.Child = statusText;
            right.Children.Add(statusShell);
            Button refreshButton = Button("ОБНОВИТЬ", 124, "BrandButtonBrush");
            refreshButton.Margin = new Thickness(10, 0, 0, 0);
            // Manual refresh re-reads the open shift and the history, which picks up changes made
            // outside this window since the last refresh.
            refreshButton.Click += (_, _) => RefreshAll();
            right.Children.Add(refreshButton);
            Button closeButton = Button("ЗАКРЫТЬ", 112, "SlateButtonBrush");
            closeButton.Margin = new Thickness(10, 0, 0, 0);
            closeButton.Click += (_, _) => Close();
            right.Children.Add(closeButton);
            Grid.SetColumn(right, 1);
            layout.Children.Add(right);
            header.Child = layout;

            return header;
        }

        /// <summary>
        /// Builds the centred form shown whenever no shift is open, or when the open shift has no
        /// seller yet. It holds the seller name boxes plus a details block for opening cash and a
        /// note.
        /// </summary>
        private Border BuildOpenPanel()
        {
            Border shell = Card(new Thickness(26));
            Grid grid = new();
            // A fixed 720-pixel form centred inside the card, so it does not stretch with the
            // window.
            Border form = new() { Width = 720, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Padding = new Thickness(28), CornerRadius = new CornerRadius(16), BorderThickness = new Thickness(1.5) };
            form.SetResourceReference(Border.BackgroundProperty, "PanelGradientBrush"); form.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            StackPanel stack = new();
            openTitleText = InkText("ВСТУПИТЕ В НОВУЮ СМЕНУ", 23, FontWeights.Bold);
            stack.Children.Add(openTitleText);
            openHelpText = MutedText("Укажите имя и фамилию продавца. Время начала смены запишется автоматически.", 13);
            openHelpText.Margin = new Thickness(0, 7, 0, 18); openHelpText.TextWrapping = TextWrapping.Wrap;
            stack.Children.Add(openHelpText);
            Grid nameRow = new(); nameRow.ColumnDefinitions.Add(new ColumnDefinition()); nameRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) }); nameRow.ColumnDefinitions.Add(new ColumnDefinition());
            StackPanel firstColumn = new();
            firstColumn.Children.Add(FieldLabel("ИМЯ ПРОДАВЦА"));
            // Both name boxes start empty; OpenShift requires both to be non-blank before doing
            // anything else.
            sellerFirstNameBox = FieldBox("");
            sellerFirstNameBox.ToolTip = "Имя продавца";
            firstColumn.Children.Add(sellerFirstNameBox);
            nameRow.Children.Add(firstColumn);
            StackPanel lastColumn = new();
            lastColumn.Children.Add(FieldLabel("ФАМИЛИЯ ПРОДАВЦА"));
            sellerLastNameBox = FieldBox("");
            sellerLastNameBox.ToolTip = "Фамилия продавца";
            lastColumn.Children.Add(sellerLastNameBox);
            Grid.SetColumn(lastColumn, 2);
            nameRow.Children.Add(lastColumn);
            stack.Children.Add(nameRow);
            // Opening cash and note sit in their own panel so RefreshAll can collapse them when it
            // is only assigning a seller to an already open shift, whose opening cash is already
            // recorded.
            openingDetailsPanel = new StackPanel { Margin = new Thickness(0, 14, 0, 0) };
            Grid openGrid = new(); openGrid.ColumnDefinitions.Add(new ColumnDefinition()); openGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) }); openGrid.ColumnDefinitions.Add(new ColumnDefinition());
            // Opening cash defaults to "0", and CloseShift resets it to "0" for the next shift;
            // OpenShift accepts zero but rejects negative or unparsable text.
            StackPanel cashColumn = new(); cashColumn.Children.Add(FieldLabel("НАЛИЧНЫЕ НА НАЧАЛО")); openingCashBox = FieldBox("0"); openingCashBox.FontSize = 18; openingCashBox.FontWeight = FontWeights.Bold; cashColumn.Children.Add(openingCashBox); openGrid.Children.Add(cashColumn);
            StackPanel noteColumn = new(); noteColumn.Children.Add(FieldLabel("КОММЕНТАРИЙ (НЕОБЯЗАТЕЛЬНО)")); openingNoteBox = FieldBox(""); noteColumn.Children.Add(openingNoteBox); Grid.SetColumn(noteColumn, 2); openGrid.Children.Add(noteColumn);
            openingDetailsPanel.Children.Add(openGrid);
            stack.Children.Add(openingDetailsPanel);
            enterShiftButton = Button("ВСТУПИТЬ В СМЕНУ", 250, "BrandButtonBrush");
            enterShiftButton.Height = 46;
            enterShiftButton.HorizontalAlignment = HorizontalAlignment.Left;
            enterShiftButton.Margin = new Thickness(0, 18, 0, 0);
            // A single button covers both cases: opening a new shift or assigning a seller to an
            // open one. OpenShift decides which from the repository state at click time.
            enterShiftButton.Click += (_, _) => OpenShift();
            stack.Children.Add(enterShiftButton);
            form.Child = stack;
            grid.Children.Add(form); shell.Child = grid;
            return shell;
        }

        /// <summary>
        /// Builds the dashboard shown for an open shift that has a seller: four stat cards on top,
        /// then the movement list on the left and a fixed-width control sidebar on the right.
        /// </summary>
        private Border BuildActivePanel()
        {
            Border shell = new();
            Grid layout = new();
            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(106) });
            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(16) });
            layout.RowDefinitions.Add(new RowDefinition());
            Grid stats = new();
            // Four equal columns, one per stat card; AddStat uses column indexes 0 and 3 to drop
            // the outer margins.
            for (int i = 0; i < 4; i++) stats.ColumnDefinitions.Add(new ColumnDefinition());
            // Each AddStat call returns the value TextBlock, which RefreshAll overwrites with
            // formatted money; the zero amounts shown here are only initial text.
            openingValue = AddStat(stats, 0, "НАЧАЛО СМЕНЫ", AppSettingsService.FormatMoney(0), "Наличные при открытии", "BrandBrush");
            cashValue = AddStat(stats, 1, "НАЛИЧНЫЕ", AppSettingsService.FormatMoney(0), "Продажи за смену", "SuccessBrush");
            cardValue = AddStat(stats, 2, "КАРТА", AppSettingsService.FormatMoney(0), "Безналичные продажи", "BrandBrush");
            expectedValue = AddStat(stats, 3, "В КАССЕ ПО РАСЧЁТУ", AppSettingsService.FormatMoney(0), "С учётом движений", "WarningBrush");
            layout.Children.Add(stats);

            Grid lower = new();
            lower.ColumnDefinitions.Add(new ColumnDefinition());
            lower.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) });
            // The sidebar column is fixed at 356 pixels, and the movement list takes the remaining
            // width.
            lower.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(356) });
            Border movementsShell = Card(new Thickness(18, 14, 18, 14));
            Grid movements = new() { };
            movements.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            movements.RowDefinitions.Add(new RowDefinition());
            Grid movementHeader = new() { Margin = new Thickness(0, 0, 0, 10) };
            movementHeader.ColumnDefinitions.Add(new ColumnDefinition());
            movementHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            movementHeader.Children.Add(InkText("ДВИЖЕНИЕ НАЛИЧНЫХ", 15, FontWeights.Bold));
            // Starts as "no operations" text; RefreshAll replaces it with the deposit and
            // withdrawal totals from the snapshot.
            movementSummary = MutedText("Нет операций", 12);
            Grid.SetColumn(movementSummary, 1);
            movementHeader.Children.Add(movementSummary);
            movements.Children.Add(movementHeader);
            movementGrid = new DataGrid { AutoGenerateColumns = false, IsReadOnly = true, HeadersVisibility = DataGridHeadersVisibility.Column, RowHeight = 38, BorderThickness = new Thickness(0) };
            movementGrid.Columns.Add(Column("ВРЕМЯ", "TimeText", 150));
            movementGrid.Columns.Add(Column("ОПЕРАЦИЯ", "TypeText", 120));
            // Only the comment column is star-sized, so it absorbs the leftover width while the
            // time, type and amount columns stay fixed.
            movementGrid.Columns.Add(Column("КОММЕНТАРИЙ", "Note", new DataGridLength(1, DataGridLengthUnitType.Star)));
            movementGrid.Columns.Add(Column("СУММА", "AmountText", 145));
            StyleDataGrid(movementGrid);
            Grid.SetRow(movementGrid, 1);
            movements.Children.Add(movementGrid);
            movementsShell.Child = movements;
            lower.Children.Add(movementsShell);

            Border sidebar = Card(new Thickness(16, 9, 16, 9));
            StackPanel side = new();
            sellerText = InkText("", 12, FontWeights.Bold);
            sellerText.Margin = new Thickness(0, 2, 0, 0);
            shiftMetaText = MutedText("", 11);
            shiftMetaText.Margin = new Thickness(0, 0, 0, 4);
            side.Children.Add(InkText("УПРАВЛЕНИЕ СМЕНОЙ", 15, FontWeights.Bold));
            side.Children.Add(sellerText);
            side.Children.Add(shiftMetaText);
            side.Children.Add(FieldLabel("СУММА ОПЕРАЦИИ"));
            // The amount box is shared by both movement buttons; AddMovement clears it and the
            // note box only after a successful save.
            movementAmountBox = FieldBox("");
            side.Children.Add(movementAmountBox);
            TextBlock noteLabel = FieldLabel("КОММЕНТАРИЙ");
            noteLabel.Margin = new Thickness(0, 4, 0, 4);
            side.Children.Add(noteLabel);
            movementNoteBox = FieldBox("");
            side.Children.Add(movementNoteBox);
            Grid actions = new() { Margin = new Thickness(0, 4, 0, 0) };
            actions.ColumnDefinitions.Add(new ColumnDefinition());
            actions.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
            actions.ColumnDefinitions.Add(new ColumnDefinition());
            // Width 0 makes the Button helper skip setting Width, so the button stretches to fill
            // its grid column.
            Button deposit = Button("ВНЕСТИ", 0, "SuccessButtonBrush");
            deposit.Height = 34;
            // The literal type strings "Deposit" and "Withdrawal" are passed unchanged to the
            // repository, so they must match whatever values it stores and sums.
            deposit.Click += (_, _) => AddMovement("Deposit");
            actions.Children.Add(deposit);
            Button withdrawal = Button("ИЗЪЯТЬ", 0, "DangerButtonBrush");
            withdrawal.Height = 34;
            withdrawal.Click += (_, _) => AddMovement("Withdrawal");
            Grid.SetColumn(withdrawal, 2);
            actions.Children.Add(withdrawal);
            side.Children.Add(actions);
            Border rule = new() { Height = 1, Margin = new Thickness(0, 4, 0, 4) };
            rule.SetResourceReference(Border.BackgroundProperty, "LineBrush");
            side.Children.Add(rule);
            side.Children.Add(FieldLabel("ФАКТИЧЕСКИ В КАССЕ"));
            Grid closing = new();
            closing.ColumnDefinitions.Add(new ColumnDefinition());
            closing.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
            closing.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(154) });
            // RefreshAll pre-fills this box with the expected cash, so closing without editing it
            // records a zero difference.
            actualCashBox = FieldBox("");
            closing.Children.Add(actualCashBox);
            Button closeShift = Button("ЗАКРЫТЬ СМЕНУ", 0, "SlateButtonBrush");
            // A smaller font keeps the closing label inside the fixed 154-pixel column.
            closeShift.FontSize = 10;
            closeShift.Height = 36;
            closeShift.Click += (_, _) => CloseShift();
            Grid.SetColumn(closeShift, 2);
            closing.Children.Add(closeShift);
            side.Children.Add(closing);
            sidebar.Child = side;
            Grid.SetColumn(sidebar, 2);
            lower.Children.Add(sidebar);
            Grid.SetRow(lower, 2);
            layout.Children.Add(lower);
            shell.Child = layout;
            return shell;
        }

        /// <summary>
        /// Derives one of three states from the repository. With no open shift it shows the form
        /// with the cash details. With an open shift that has no seller it shows the form with the
        /// details collapsed and the seller prompt. With an open shift that has a seller it shows
        /// the dashboard filled from a snapshot. The history reloads in every case.
        /// </summary>
        private void RefreshAll()
        {
            currentShift = repository.GetOpenShift();
            bool open = currentShift is not null;
            // sellerMissing can only be true when a shift is open, which makes the ! on
            // currentShift valid here.
            bool sellerMissing = open && !currentShift!.HasSeller;
            openPanel.Visibility = !open || sellerMissing ? Visibility.Visible : Visibility.Collapsed;
            activePanel.Visibility = open && !sellerMissing ? Visibility.Visible : Visibility.Collapsed;
            // The status shows "open" whenever a shift exists, including the seller-missing state
            // in which the form is shown instead of the dashboard.
            statusText.Text = open ? UiLocalizationService.T("ShiftOpen") : UiLocalizationService.T("ShiftClosedStatus");
            bool dark = string.Equals(AppSettingsService.Current.Theme, "Dark", StringComparison.OrdinalIgnoreCase);
            // Status colours are chosen by theme on each refresh: green tones for open and amber
            // tones for closed, with lighter shades on the dark theme.
            statusText.Foreground = open
                ? new SolidColorBrush(dark ? Color.FromRgb(134, 239, 172) : Color.FromRgb(21, 128, 61))
                : new SolidColorBrush(dark ? Color.FromRgb(253, 186, 116) : Color.FromRgb(180, 83, 9));
            if (!open || sellerMissing)
            {
                openingDetailsPanel.Visibility = sellerMissing ? Visibility.Collapsed : Visibility.Visible;
                openTitleText.Text = sellerMissing ? UiLocalizationService.T("EnterOpenShift") : UiLocalizationService.T("EnterNewShift");
                openHelpText.Text = sellerMissing ? UiLocalizationService.T("ExistingShiftNeedsSeller") : UiLocalizationService.T("EnterShiftHelp");
                // The button content is rebuilt on every refresh with white bold text, replacing
                // the TextBlock set by the Button helper.
                enterShiftButton.Content = new TextBlock { Text = UiLocalizationService.T("EnterShiftCaps"), Foreground = Brushes.White, FontWeight = FontWeights.Bold };
            }
            if (open && !sellerMissing)
            {
                // A single snapshot supplies every derived figure below (sales split, expected
                // cash, deposits, withdrawals, operation count), so they all come from the same
                // read.
                CashShiftSnapshot snapshot = repository.GetSnapshot(currentShift!);
                openingValue.Text = AppSettingsService.FormatMoney(currentShift!.OpeningCash);
                cashValue.Text = AppSettingsService.FormatMoney(snapshot.CashSales);
                cardValue.Text = AppSettingsService.FormatMoney(snapshot.CardSales);
                expectedValue.Text = AppSettingsService.FormatMoney(snapshot.ExpectedCash);
                sellerText.Text = UiLocalizationService.T("SellerLabel") + ": " + currentShift!.SellerName;
                // The localized pattern gets the opening time as its first argument and the
                // operation count as its second.
                shiftMetaText.Text = string.Format(UiLocalizationService.T("ShiftMetaPattern"), currentShift.OpenedAt.ToString("dd.MM.yyyy HH:mm"), snapshot.Operations);
                movementGrid.ItemsSource = repository.GetMovements(currentShift.Id);
                movementSummary.Text = string.Format(UiLocalizationService.T("MovementSummaryPattern"), AppSettingsService.FormatMoney(snapshot.Deposits), AppSettingsService.FormatMoney(snapshot.Withdrawals));
                // Expected cash is written with at most two decimals and no group separators. For
                // example, 1250.50 becomes "1250.5" with the current decimal separator, which
                // TryMoney can parse back because it rejects thousands separators.
                actualCashBox.Text = snapshot.ExpectedCash.ToString("0.##", System.Globalization.CultureInfo.CurrentCulture);
            }
            // History is reloaded in every state, limited to 30 rows to match the hint text in the
            // history card.
            historyGrid.ItemsSource = repository.GetHistory(30);
        }

        /// <summary>
        /// Both paths need a first and last name, checked in that order; the first blank one gets a
        /// message and keyboard focus, and the method stops there.
        /// </summary>
        private void OpenShift()
        {
            if (string.IsNullOrWhiteSpace(sellerFirstNameBox.Text))
            {
                MessageBox.Show(this, UiLocalizationService.T("EnterSellerFirstName"), UiLocalizationService.T("CashShiftCaps"), MessageBoxButton.OK, MessageBoxImage.Information);
                sellerFirstNameBox.Focus();
                return;
            }
            if (string.IsNullOrWhiteSpace(sellerLastNameBox.Text))
            {
                MessageBox.Show(this, UiLocalizationService.T("EnterSellerLastName"), UiLocalizationService.T("CashShiftCaps"), MessageBoxButton.OK, MessageBoxImage.Information);
                sellerLastNameBox.Focus();
                return;
            }
            // The open shift is read again rather than taken from currentShift, so the choice
            // between assigning a seller and opening a shift follows the repository state at click
            // time.
            CashShift? existingShift = repository.GetOpenShift();
            // An open shift without a seller only gets the names attached; the opening cash and
            // note boxes are ignored on this path.
            if (existingShift is not null && !existingShift.HasSeller)
            {
                try
                {
                    // The names are passed as typed, without trimming; the IsNullOrWhiteSpace
                    // checks only reject blank input.
                    repository.AssignSeller(existingShift.Id, sellerFirstNameBox.Text, sellerLastNameBox.Text);
                    sellerFirstNameBox.Text = string.Empty;
                    sellerLastNameBox.Text = string.Empty;
                    RefreshAll();
                }
                catch (Exception exception) { ShowError(exception); }
                // Returns after the seller path whether it succeeded or failed, so a failed
                // assignment never falls through to opening a second shift.
                return;
            }
            // Opening cash may be zero but not negative or unparsable; for example "-5" or "abc"
            // both show the same message.
            if (!TryMoney(openingCashBox.Text, out decimal amount) || amount < 0)
            { MessageBox.Show(this, "Проверьте начальную сумму.", "Кассовая смена", MessageBoxButton.OK, MessageBoxImage.Information); return; }
            // On success the names and any leftover movement amount are cleared; the opening cash
            // and note stay until CloseShift resets them. Any repository exception is shown as a
            // warning instead of propagating.
            try { repository.OpenShift(amount, openingNoteBox.Text, DateTime.Now, sellerFirstNameBox.Text, sellerLastNameBox.Text); sellerFirstNameBox.Text = string.Empty; sellerLastNameBox.Text = string.Empty; movementAmountBox.Text = string.Empty; RefreshAll(); }
            catch (Exception exception) { ShowError(exception); }
        }
        /// <summary>
        /// Records a cash movement of the given type against the shift cached by the last refresh;
        /// the amount must parse and be strictly positive, so "0" is rejected.
        /// </summary>
        private void AddMovement(string type)
        {
            // A null currentShift gives the same amount message as a bad amount.
            if (currentShift is null || !TryMoney(movementAmountBox.Text, out decimal amount) || amount <= 0)
            { MessageBox.Show(this, "Введите сумму операции больше нуля.", "Кассовая смена", MessageBoxButton.OK, MessageBoxImage.Information); return; }
            // Amount and note are cleared only after the repository call succeeds, so on an error
            // the user's input stays for a retry.
            try { repository.AddMovement(currentShift.Id, type, amount, movementNoteBox.Text, DateTime.Now); movementAmountBox.Text = string.Empty; movementNoteBox.Text = string.Empty; RefreshAll(); }
            catch (Exception exception) { ShowError(exception); }
        }
        /// <summary>
        /// Closing requires a parsable, non-negative counted amount; zero is allowed, as for an
        /// empty till.
        /// </summary>
        private void CloseShift()
        {
            if (currentShift is null || !TryMoney(actualCashBox.Text, out decimal actual) || actual < 0)
            { MessageBox.Show(this, "Проверьте фактическую сумму в кассе.", "Закрытие смены", MessageBoxButton.OK, MessageBoxImage.Information); return; }
            // A fresh snapshot is taken rather than reusing the values shown on screen, so the
            // difference uses the expected cash at confirmation time.
            CashShiftSnapshot snapshot = repository.GetSnapshot(currentShift);
            // Difference is counted minus expected: expected 5000 with 4800 counted gives -200, a
            // shortage, and 5100 counted gives +100.
            decimal difference = actual - snapshot.ExpectedCash;
            string message = "Закрыть смену?\n\nПо расчёту: " + AppSettingsService.FormatMoney(snapshot.ExpectedCash) + "\nФактически: " + AppSettingsService.FormatMoney(actual) + "\nРазница: " + AppSettingsService.FormatMoney(difference);
            // Any answer other than Yes, including closing the dialog, cancels without changes.
            if (MessageBox.Show(this, message, "Закрытие смены", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            // closedAt is captured once, so the stored time and the time in the message match. An
            // empty closing note is passed. The opening fields are reset for the next shift.
            // RefreshAll runs before the message, so the window already shows the closed state.
            // The icon is Information only when the difference is exactly zero and Warning
            // otherwise.
            try { DateTime closedAt = DateTime.Now; repository.CloseShift(currentShift.Id, actual, "", closedAt); openingCashBox.Text = "0"; openingNoteBox.Text = string.Empty; RefreshAll(); MessageBox.Show(this, "Смена закрыта " + closedAt.ToString("dd.MM.yyyy HH:mm") + ".\nРазница: " + AppSettingsService.FormatMoney(difference), "Кассовая смена", MessageBoxButton.OK, difference == 0 ? MessageBoxImage.Information : MessageBoxImage.Warning); }
            catch (Exception exception) { ShowError(exception); }
        }
        /// <summary>
        /// The single error path for repository calls: it shows only the exception message in a
        /// warning box owned by this window.
        /// </summary>
        private void ShowError(Exception exception) { MessageBox.Show(this, exception.Message, "Кассовая смена", MessageBoxButton.OK, MessageBoxImage.Warning); }
        /// <summary>
        /// Margins give a 12-pixel gap between neighbouring cards and none at the outer edges
        /// (column 0 has no left margin, column 3 no right). The value text takes its colour from
        /// the accent resource and is returned to the caller for later updates.
        /// </summary>
        private static TextBlock AddStat(Grid grid, int column, string title, string value, string hint, string accentResource)
        { Border shell = Card(new Thickness(17, 13, 17, 12)); shell.Margin = new Thickness(column == 0 ? 0 : 6, 0, column == 3 ? 0 : 6, 0); StackPanel stack = new(); stack.Children.Add(MutedText(title, 10, FontWeights.Bold)); TextBlock valueText = InkText(value, 22, FontWeights.Bold); valueText.SetResourceReference(TextBlock.ForegroundProperty, accentResource); valueText.Margin = new Thickness(0, 5, 0, 0); stack.Children.Add(valueText); TextBlock hintText = MutedText(hint, 10); hintText.Margin = new Thickness(0, 3, 0, 0); stack.Children.Add(hintText); shell.Child = stack; Grid.SetColumn(shell, column); grid.Children.Add(shell); return valueText; }
        /// <summary>
        /// Shared card shell; background and border follow theme resources through resource
        /// references.
        /// </summary>
        private static Border Card(Thickness padding) { Border shell = new() { Padding = padding, CornerRadius = new CornerRadius(16), BorderThickness = new Thickness(1) }; shell.SetResourceReference(Border.BackgroundProperty, "PanelBrush"); shell.SetResourceReference(Border.BorderBrushProperty, "LineBrush"); return shell; }
        /// <summary>
        /// Builds a bold button with its caption inside a TextBlock. Width 0 or less leaves the
        /// width unset, so the button stretches to its container.
        /// </summary>
        private Button Button(string text, double width, string backgroundResource)
        {
            bool dark = string.Equals(AppSettingsService.Current.Theme, "Dark", StringComparison.OrdinalIgnoreCase);
            // Slate buttons get near-black text in the light theme; every other brush, and every
            // brush in the dark theme, gets white text.
            Brush foreground = backgroundResource == "SlateButtonBrush" && !dark ? Solid(Color.FromRgb(17, 24, 39)) : Brushes.White;
            Button button = new()
            {
                Height = 38,
                FontWeight = FontWeights.Bold,
                Content = new TextBlock { Text = text, Foreground = foreground, FontWeight = FontWeights.Bold },
                Foreground = foreground
            };
            if (width > 0) button.Width = width;
            // If the Ultra3DButton style is not found, Style becomes null and the button uses its
            // default look.
            button.Style = TryFindResource("Ultra3DButton") as Style;
            // The background is set after the style and as a local resource reference, so it
            // overrides any background set by the style and follows later resource changes.
            button.SetResourceReference(BackgroundProperty, backgroundResource);
            return button;
        }
        /// <summary>
        /// Standard 36-pixel input box with theme-resource colours; a null value becomes an empty
        /// string.
        /// </summary>
        private static TextBox FieldBox(string value) { TextBox box = new() { Text = value ?? string.Empty }; box.Height = 36; box.FontSize = 15; box.Padding = new Thickness(11, 0, 11, 0); box.VerticalContentAlignment = VerticalAlignment.Center; box.SetResourceReference(BackgroundProperty, "InputBrush"); box.SetResourceReference(ForegroundProperty, "InkBrush"); box.SetResourceReference(BorderBrushProperty, "LineBrush"); return box; }
        private static TextBlock FieldLabel(string text) { TextBlock label = MutedText(text, 10, FontWeights.Bold); label.Margin = new Thickness(0, 0, 0, 6); return label; }
        private static TextBlock InkText(string text, double size, FontWeight weight) { TextBlock block = new() { Text = text, FontSize = size, FontWeight = weight }; block.SetResourceReference(TextBlock.ForegroundProperty, "InkBrush"); return block; }
        private static TextBlock MutedText(string text, double size) { return MutedText(text, size, FontWeights.Normal); }
        private static TextBlock MutedText(string text, double size, FontWeight weight) { TextBlock block = new() { Text = text, FontSize = size, FontWeight = weight }; block.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush"); return block; }
        /// <summary>
        /// Colours are picked once from the theme at call time and stored as frozen brushes, so a
        /// grid keeps the palette it was built with. Alternate rows reuse the header colour.
        /// </summary>
        private static void StyleDataGrid(DataGrid grid)
        {
            bool dark = string.Equals(AppSettingsService.Current.Theme, "Dark", StringComparison.OrdinalIgnoreCase);
            Brush background = Solid(dark ? Color.FromRgb(31, 41, 55) : Colors.White);
            Brush header = Solid(dark ? Color.FromRgb(39, 52, 73) : Color.FromRgb(248, 250, 252));
            Brush cell = Solid(dark ? Color.FromRgb(248, 250, 252) : Color.FromRgb(15, 23, 42));
            Brush muted = Solid(dark ? Color.FromRgb(148, 163, 184) : Color.FromRgb(100, 116, 139));
            Brush gridLine = Solid(dark ? Color.FromRgb(55, 65, 81) : Color.FromRgb(226, 232, 240));
            grid.Background = background;
            grid.Foreground = cell;
            grid.RowBackground = background;
            grid.AlternatingRowBackground = header;
            grid.HorizontalGridLinesBrush = gridLine;
            grid.VerticalGridLinesBrush = gridLine;
            // Header and cell styles are assigned in code, replacing any implicit DataGrid column
            // header or cell styles for these two grids.
            Style columnHeader = new(typeof(DataGridColumnHeader));
            columnHeader.Setters.Add(new Setter(Control.BackgroundProperty, header));
            columnHeader.Setters.Add(new Setter(Control.ForegroundProperty, muted));
            columnHeader.Setters.Add(new Setter(Control.BorderBrushProperty, gridLine));
            columnHeader.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 0, 1)));
            columnHeader.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.Bold));
            columnHeader.Setters.Add(new Setter(FrameworkElement.HeightProperty, 36d));
            grid.ColumnHeaderStyle = columnHeader;
            Style cellStyle = new(typeof(DataGridCell));
            cellStyle.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.Transparent));
            cellStyle.Setters.Add(new Setter(Control.ForegroundProperty, cell));
            cellStyle.Setters.Add(new Setter(Control.BorderBrushProperty, gridLine));
            cellStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 0, 1)));
            cellStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(8, 0, 8, 0)));
            grid.CellStyle = cellStyle;
        }
        private static DataGridTextColumn Column(string header, string path, double width) { return Column(header, path, new DataGridLength(width)); }
        /// <summary>
        /// Columns bind one-way to a property path and show plain text; formatting comes from the
        /// bound item's *Text properties.
        /// </summary>
        private static DataGridTextColumn Column(string header, string path, DataGridLength width) { return new DataGridTextColumn { Header = header, Binding = new Binding(path), Width = width }; }
        /// <summary>
        /// Removes ordinary spaces, accepts any number style except thousands separators, and tries
        /// the current culture first and invariant second. Under a comma-decimal culture, "1
        /// 250,50" becomes "1250,50" and parses, and "1250.50" fails there but parses as invariant.
        /// "1,250.50" fails both and returns false. Only the regular space character is removed.
        /// </summary>
        private static bool TryMoney(string text, out decimal value) { string prepared = (text ?? "").Replace(" ", ""); System.Globalization.NumberStyles styles = System.Globalization.NumberStyles.Any & ~System.Globalization.NumberStyles.AllowThousands; return decimal.TryParse(prepared, styles, System.Globalization.CultureInfo.CurrentCulture, out value) || decimal.TryParse(prepared, styles, System.Globalization.CultureInfo.InvariantCulture, out value); }
        /// <summary>
        /// Frozen brushes cannot be changed afterwards, so the same instance can be reused across
        /// controls.
        /// </summary>
        private static SolidColorBrush Solid(Color color) { SolidColorBrush brush = new(color); brush.Freeze(); return brush; }
        /// <summary>
        /// Header ink is white on the dark theme and near-black otherwise, fixed when the header is
        /// built.
        /// </summary>
        private static Brush HeaderInk() { return string.Equals(AppSettingsService.Current.Theme, "Dark", StringComparison.OrdinalIgnoreCase) ? Brushes.White : Solid(Color.FromRgb(17, 24, 39)); }
        /// <summary>
        /// Muted header text uses a slate tone: lighter on the dark theme, darker on the light one.
        /// </summary>
        private static Brush ThemeMuted() { return Solid(string.Equals(AppSettingsService.Current.Theme, "Dark", StringComparison.OrdinalIgnoreCase) ? Color.FromRgb(148, 163, 184) : Color.FromRgb(100, 116, 139)); }
    }
}
