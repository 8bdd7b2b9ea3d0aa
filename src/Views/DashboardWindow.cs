/*
 * Builds the dashboard window entirely in code and fills it from one data snapshot per refresh.
 * The constructor lays out a header, four stat cards, a seven-column revenue chart above a
 * top-products list, and a scrollable control panel, keeping references to every text block and
 * panel that later changes. Nothing is filled in at construction. The Loaded event and the
 * header's refresh button both call RefreshDashboard, which asks DashboardRepository for a
 * snapshot taken at the current time and pushes its values into those stored controls. Each Render
 * method clears its panel first, so repeated refreshes replace rows instead of appending them.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AlnoNor.Database;
using AlnoNor.Models;
using AlnoNor.Services;

namespace AlnoNor.Views;

public sealed class DashboardWindow : Window
{
    /// <summary>
    /// One repository instance, created in the constructor, serves every refresh.
    /// </summary>
    private readonly DashboardRepository repository;
    /// <summary>
    /// Read once in the constructor, before BuildLayout, because the header, stat accents and chart
    /// bars take their colors from it. Brushes made from it keep the colors of that moment.
    /// </summary>
    private readonly BrandPalette palette;
    /// <summary>
    /// The null! fields are assigned by the Build methods during the constructor's BuildLayout
    /// call. RefreshDashboard writes into all of them, so it can only run once the layout exists.
    /// </summary>
    private TextBlock todayText = null!;
    /// <summary>
    /// The only stat hint that changes on refresh; AddStat hands it back through its out parameter.
    /// </summary>
    private TextBlock todayHint = null!;
    private TextBlock weekText = null!;
    private TextBlock monthText = null!;
    private TextBlock averageText = null!;
    /// <summary>
    /// Holds one column per day. RenderChart rebuilds its children on each refresh.
    /// </summary>
    private Grid chartGrid = null!;
    private TextBlock topProductsTitle = null!;
    private StackPanel topProductsPanel = null!;
    private StackPanel controlPanel = null!;
    private StackPanel lowStockPanel = null!;
    /// <summary>
    /// Stays empty until the first successful refresh, then shows that refresh's clock time.
    /// </summary>
    private TextBlock updatedText = null!;

    public DashboardWindow()
    {
        repository = new DashboardRepository();
        // Must come before BuildLayout, which reads the palette while building the header and stat
        // cards.
        palette = PremiumThemeService.GetPalette();
        Title = $"{AppSettingsService.ProgramName} — Панель директора";
        Width = 1220;
        Height = 780;
        MinWidth = 1080;
        MinHeight = 700;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        WorkspaceWindowService.Apply(this);
        Background = CanvasBrush();
        FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI");
        // Builds every control and assigns the stored fields, which is why it precedes any
        // refresh.
        Content = BuildLayout();
        // Data loads only after the window is shown, so a load failure appears as a message box
        // owned by this window rather than as a constructor exception.
        Loaded += (_, _) => RefreshDashboard();
    }

    /// <summary>
    /// The root has a 96-pixel header row and a star row for content. Content has a 116-pixel stat
    /// row, an 18-pixel gap row and a star row, split into 2* and 1.05* columns around an 18-pixel
    /// gutter. For example, with 1146 pixels left after the gutter, the columns get about 751 and
    /// 395.
    /// </summary>
    private UIElement BuildLayout()
    {
        var root = new Grid();
        root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(96) });
        root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        root.Children.Add(BuildHeader());

        var content = new Grid { Margin = new Thickness(28, 22, 28, 24) };
        content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(116) });
        content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(18) });
        content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(18) });
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.05, GridUnitType.Star) });

        var stats = new Grid();
        // Four equal star columns, one per stat card; AddStat places each card by its column
        // index.
        for (var i = 0; i < 4; i++)
            stats.ColumnDefinitions.Add(new ColumnDefinition());
        // AddStat returns the big value text block. Only the today card keeps its hint; the other
        // hints stay fixed and are discarded.
        todayText = AddStat(stats, 0, "СЕГОДНЯ", "0 сум", "Выручка", palette.Accent, out todayHint);
        weekText = AddStat(stats, 1, "ЭТА НЕДЕЛЯ", "0 сум", "Понедельник — воскресенье", palette.AccentDark, out _);
        monthText = AddStat(stats, 2, "ЭТОТ МЕСЯЦ", "0 сум", "Общий оборот", palette.Secondary, out _);
        averageText = AddStat(stats, 3, "СРЕДНИЙ ЧЕК", "0 сум", "Сегодня", Color.FromRgb(22, 163, 74), out _);
        // Spans both card columns and the gutter, so the stat row uses the full content width.
        Grid.SetColumnSpan(stats, 3);
        content.Children.Add(stats);

        var analyticsCard = Card();
        analyticsCard.Child = BuildAnalyticsPanel();
        // Row 2, default column 0: the wide left column.
        Grid.SetRow(analyticsCard, 2);
        content.Children.Add(analyticsCard);

        var controlCard = Card();
        controlCard.Child = BuildControlPanel();
        Grid.SetRow(controlCard, 2);
        Grid.SetColumn(controlCard, 2);
        content.Children.Add(controlCard);

        // Places all content below the header row.
        Grid.SetRow(content, 1);
        root.Children.Add(content);
        return root;
    }

    private UIElement BuildHeader()
    {
        // The header keeps the palette's start color in both themes; only its text brushes follow
        // the theme.
        var header = new Border
        {
            Background = Brush(palette.HeaderStart),
            Effect = Shadow(0.09, 20, 3)
        };
        var grid = new Grid { Margin = new Thickness(30, 0, 30, 0) };
        // The star column lets the title take the free space, and the auto column sizes to the two
        // buttons on the right.
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var titleStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        var titleRow = new StackPanel { Orientation = Orientation.Horizontal };
        titleRow.Children.Add(new TextBlock
        {
            Text = "ПАНЕЛЬ ДИРЕКТОРА",
            Foreground = HeaderInkBrush(),
            FontSize = 25,
            FontWeight = FontWeights.Bold,
            VerticalAlignment = VerticalAlignment.Center
        });
        var badge = new Border
        {
            Background = Brush(palette.Accent),
            CornerRadius = new CornerRadius(9),
            Padding = new Thickness(10, 5, 10, 5),
            Margin = new Thickness(14, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        badge.Child = new TextBlock
        {
            Text = "АКТУАЛЬНО",
            Foreground = Brushes.White,
            FontSize = 10,
            FontWeight = FontWeights.Bold
        };
        titleRow.Children.Add(badge);
        titleStack.Children.Add(titleRow);
        titleStack.Children.Add(new TextBlock
        {
            Text = $"{AppSettingsService.ProgramName} • ключевые показатели магазина",
            Foreground = MutedBrush(),
            FontSize = 13,
            Margin = new Thickness(0, 6, 0, 0)
        });
        grid.Children.Add(titleStack);

        var actions = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        var refreshButton = ActionButton("ОБНОВИТЬ", 128, Brush(palette.Accent), Brushes.White);
        // Runs the same refresh as the Loaded handler, so a manual refresh also reports errors in
        // a message box.
        refreshButton.Click += (_, _) => RefreshDashboard();
        var closeButton = ActionButton("ЗАКРЫТЬ", 112, InputSurfaceBrush(), InkBrush());
        closeButton.Margin = new Thickness(10, 0, 0, 0);
        closeButton.Click += (_, _) => Close();
        actions.Children.Add(refreshButton);
        actions.Children.Add(closeButton);
        Grid.SetColumn(actions, 1);
        grid.Children.Add(actions);

        header.Child = grid;
        return header;
    }

    /// <summary>
    /// Rows are an auto title, a fixed 190-pixel chart, the auto top-products title and a star
    /// list. RenderChart caps bars at 118 pixels, so a bar plus its two labels fits within the 190
    /// less the chart's 28 pixels of vertical margin.
    /// </summary>
    private UIElement BuildAnalyticsPanel()
    {
        var grid = new Grid { Margin = new Thickness(22, 18, 22, 18) };
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(190) });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

        var titleRow = new Grid();
        titleRow.ColumnDefinitions.Add(new ColumnDefinition());
        titleRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        titleRow.Children.Add(new TextBlock
        {
            Text = "ВЫРУЧКА ЗА 7 ДНЕЙ",
            FontSize = 16,
            FontWeight = FontWeights.Bold,
            Foreground = InkBrush()
        });
        // Right-aligned beside the chart title in the auto column.
        updatedText = new TextBlock
        {
            Text = "",
            FontSize = 12,
            Foreground = MutedBrush(),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(updatedText, 1);
        titleRow.Children.Add(updatedText);
        grid.Children.Add(titleRow);

        chartGrid = new Grid
        {
            Margin = new Thickness(0, 16, 0, 12),
            Background = InputSurfaceBrush()
        };
        // Seven equal columns. RenderChart puts metric i in column i, so it expects at most seven
        // daily metrics.
        for (var i = 0; i < 7; i++)
            chartGrid.ColumnDefinitions.Add(new ColumnDefinition());
        Grid.SetRow(chartGrid, 1);
        grid.Children.Add(chartGrid);

        // The default title; each refresh rewrites it from the snapshot's TopProductsAllTime flag.
        topProductsTitle = new TextBlock
        {
            Text = "ЛИДЕРЫ ПРОДАЖ • 30 ДНЕЙ",
            FontSize = 14,
            FontWeight = FontWeights.Bold,
            Foreground = InkBrush(),
            Margin = new Thickness(0, 4, 0, 8)
        };
        Grid.SetRow(topProductsTitle, 2);
        grid.Children.Add(topProductsTitle);

        topProductsPanel = new StackPanel();
        Grid.SetRow(topProductsPanel, 3);
        grid.Children.Add(topProductsPanel);
        return grid;
    }

    /// <summary>
    /// The scroller lets a long low-stock list grow past the card height without clipping. Both
    /// controlPanel and lowStockPanel stay empty until a refresh fills them.
    /// </summary>
    private UIElement BuildControlPanel()
    {
        var scroller = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };
        var panel = new StackPanel { Margin = new Thickness(22, 18, 22, 18) };

        panel.Children.Add(new TextBlock
        {
            Text = "КОНТРОЛЬ МАГАЗИНА",
            FontSize = 16,
            FontWeight = FontWeights.Bold,
            Foreground = InkBrush()
        });
        panel.Children.Add(new TextBlock
        {
            Text = "Состояние товаров, клиентов и долгов",
            FontSize = 12,
            Foreground = MutedBrush(),
            Margin = new Thickness(0, 5, 0, 14)
        });

        // Receives the eight fixed rows from RenderControl.
        controlPanel = new StackPanel();
        panel.Children.Add(controlPanel);

        panel.Children.Add(new Border
        {
            Height = 1,
            Background = LineBrush(),
            Margin = new Thickness(0, 16, 0, 14)
        });
        panel.Children.Add(new TextBlock
        {
            Text = "ТРЕБУЮТ ВНИМАНИЯ",
            FontSize = 13,
            FontWeight = FontWeights.Bold,
            Foreground = InkBrush(),
            Margin = new Thickness(0, 0, 0, 8)
        });

        // Receives either per-product rows or a single confirmation box from RenderLowStock.
        lowStockPanel = new StackPanel();
        panel.Children.Add(lowStockPanel);
        scroller.Content = panel;
        return scroller;
    }

    /// <summary>
    /// Takes one snapshot and writes its values into the stat texts, then renders the chart, top
    /// products, control rows and low-stock list in that order. Any exception from loading or
    /// rendering is caught and shown. Controls updated before the failure keep their new values,
    /// while the rest keep the previous refresh's values.
    /// </summary>
    private void RefreshDashboard()
    {
        try
        {
            // DateTime.Now is read separately here and for the timestamp below, so the time shown
            // can trail the load time slightly.
            var snapshot = repository.Load(DateTime.Now);
            todayText.Text = Money(snapshot.TodayRevenue);
            todayHint.Text = UiLocalizationService.FormatSalesToday(snapshot.TodayOperations);
            weekText.Text = Money(snapshot.WeekRevenue);
            monthText.Text = Money(snapshot.MonthRevenue);
            averageText.Text = Money(snapshot.AverageCheck);
            // A 24-hour clock time, for example 14:05:09.
            updatedText.Text = "Обновлено " + DateTime.Now.ToString("HH:mm:ss");
            // Switches the list title when the snapshot says its leaders cover all time rather
            // than the last 30 days.
            topProductsTitle.Text = snapshot.TopProductsAllTime
                ? "ЛИДЕРЫ ПРОДАЖ • ЗА ВСЁ ВРЕМЯ"
                : "ЛИДЕРЫ ПРОДАЖ • 30 ДНЕЙ";
            RenderChart(snapshot.DailySales);
            RenderTopProducts(snapshot.TopProducts);
            RenderControl(snapshot);
            RenderLowStock(snapshot.LowStockProducts);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Не удалось обновить панель: " + ex.Message,
                AppSettingsService.ProgramName, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Scales every bar against the largest revenue in the list. For example, revenues of 0, 50 000
    /// and 200 000 give a maximum of 200 000, so the middle bar is 0.25 × 118 = 29.5 pixels and the
    /// zero bar gets the 5-pixel minimum.
    /// </summary>
    private void RenderChart(IList<SalesDayMetric> metrics)
    {
        // Clearing first keeps repeated refreshes from stacking bars into the same columns.
        chartGrid.Children.Clear();
        var maxRevenue = 0m;
        foreach (var metric in metrics)
            if (metric.Revenue > maxRevenue) maxRevenue = metric.Revenue;
        // When every revenue is zero or negative, the maximum becomes 1 so the division below
        // cannot divide by zero, and all bars fall to the minimum height.
        if (maxRevenue <= 0) maxRevenue = 1;
        // Day names always come from ru-RU, whatever the machine's culture.
        var culture = CultureInfo.GetCultureInfo("ru-RU");

        for (var index = 0; index < metrics.Count; index++)
        {
            var metric = metrics[index];
            var box = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Bottom,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(5, 8, 5, 8)
            };
            box.Children.Add(new TextBlock
            {
                Text = CompactMoney(metric.Revenue),
                FontSize = 10,
                FontWeight = FontWeights.SemiBold,
                Foreground = MutedStrongBrush(),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 5)
            });
            // Clamped between 5 and 118 pixels. A negative revenue gives a negative ratio and
            // still draws the 5-pixel stub.
            var height = Math.Max(5, Math.Min(118.0, (double)(metric.Revenue / maxRevenue) * 118.0));
            var bar = new Border
            {
                Width = 38,
                Height = height,
                CornerRadius = new CornerRadius(7, 7, 3, 3),
                Background = Brush(palette.Accent),
                HorizontalAlignment = HorizontalAlignment.Center
            };
            box.Children.Add(bar);
            // Builds a label from the upper-cased abbreviated weekday and the day of the month,
            // the day formatted with the invariant culture.
            var day = culture.DateTimeFormat.GetAbbreviatedDayName(metric.Date.DayOfWeek).ToUpper(culture);
            box.Children.Add(new TextBlock
            {
                Text = day + "  " + metric.Date.Day.ToString(CultureInfo.InvariantCulture),
                FontSize = 10,
                Foreground = MutedBrush(),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 6, 0, 0)
            });
            Grid.SetColumn(box, index);
            chartGrid.Children.Add(box);
        }
    }

    /// <summary>
    /// Rows keep the list's own order, and rank numbers start at 1. The first row gets the tint
    /// background and accent-colored rank as the leader. An empty list shows a single placeholder
    /// line instead.
    /// </summary>
    private void RenderTopProducts(IList<TopProductMetric> products)
    {
        topProductsPanel.Children.Clear();
        if (products.Count == 0)
        {
            topProductsPanel.Children.Add(new TextBlock
            {
                Text = "Данных о продажах пока нет",
                Foreground = MutedBrush(),
                Margin = new Thickness(0, 8, 0, 0)
            });
            return;
        }

        for (var index = 0; index < products.Count; index++)
        {
            var product = products[index];
            // Three columns: a fixed 34-pixel rank badge, a star name column trimmed with an
            // ellipsis, and an auto-width revenue column.
            var row = new Grid { Height = 35 };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(34) });
            row.ColumnDefinitions.Add(new ColumnDefinition());
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var rank = new Border
            {
                Width = 24,
                Height = 24,
                CornerRadius = new CornerRadius(7),
                Background = index == 0 ? BrandTintBrush() : InputSurfaceBrush(),
                VerticalAlignment = VerticalAlignment.Center
            };
            rank.Child = new TextBlock
            {
                Text = (index + 1).ToString(CultureInfo.InvariantCulture),
                FontWeight = FontWeights.Bold,
                Foreground = index == 0 ? Brush(palette.Accent) : MutedStrongBrush(),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            row.Children.Add(rank);
            var name = new TextBlock
            {
                Text = product.ProductName,
                FontSize = 12,
                FontWeight = FontWeights.SemiBold,
                Foreground = InkBrush(),
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(name, 1);
            row.Children.Add(name);
            var revenue = new TextBlock
            {
                Text = Money(product.Revenue),
                FontSize = 12,
                FontWeight = FontWeights.Bold,
                Foreground = Brush(palette.Accent),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(revenue, 2);
            row.Children.Add(revenue);
            topProductsPanel.Children.Add(row);
        }
    }

    /// <summary>
    /// Rebuilds eight rows in a fixed order. The counts use N0, which groups thousands by the
    /// current culture; today's sales count uses the invariant culture.
    /// </summary>
    private void RenderControl(DashboardSnapshot snapshot)
    {
        controlPanel.Children.Clear();
        controlPanel.Children.Add(ControlRow("Продаж сегодня", snapshot.TodayOperations.ToString(CultureInfo.InvariantCulture), Brush(palette.Accent)));
        controlPanel.Children.Add(ControlRow("Товаров в базе", snapshot.ProductsCount.ToString("N0"), Brush(palette.AccentDark)));
        // The same RGB as the average-check stat accent.
        controlPanel.Children.Add(ControlRow("Единиц на складе", snapshot.StockUnits.ToString("N0"), Brush(22, 163, 74)));
        // The low-stock and out-of-stock brushes here match the two quantity brushes that
        // RenderLowStock uses.
        controlPanel.Children.Add(ControlRow("Низкий остаток", snapshot.LowStockCount.ToString("N0"), Brush(217, 119, 6)));
        controlPanel.Children.Add(ControlRow("Нет в наличии", snapshot.OutOfStockCount.ToString("N0"), Brush(220, 38, 38)));
        controlPanel.Children.Add(ControlRow("Возвратов за месяц", snapshot.MonthReturns.ToString("N0"), Brush(190, 24, 93)));
        controlPanel.Children.Add(ControlRow("Клиентов", snapshot.CustomersCount.ToString("N0"), Brush(14, 116, 144)));
        // One row shows both the debt count and the total open debt. Its brush switches to the
        // low-stock color when any debt is open.
        controlPanel.Children.Add(ControlRow("Открытые долги", snapshot.OpenDebtsCount.ToString("N0") + " • " + Money(snapshot.TotalOpenDebt),
            snapshot.OpenDebtsCount > 0 ? Brush(217, 119, 6) : Brush(22, 163, 74)));
    }

    /// <summary>
    /// Shows one row per product with its quantity. Zero or negative quantities use the
    /// out-of-stock brush, and others use the low-stock brush. An empty list shows a confirmation
    /// box instead.
    /// </summary>
    private void RenderLowStock(IList<Product> products)
    {
        lowStockPanel.Children.Clear();
        if (products.Count == 0)
        {
            var empty = new Border
            {
                Background = Brush(240, 253, 244),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(12)
            };
            empty.Child = new TextBlock
            {
                Text = "✓ Все остатки в норме",
                Foreground = Brush(22, 101, 52),
                FontWeight = FontWeights.SemiBold
            };
            lowStockPanel.Children.Add(empty);
            return;
        }
        foreach (var product in products)
        {
            var row = new Grid { Height = 34 };
            row.ColumnDefinitions.Add(new ColumnDefinition());
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.Children.Add(new TextBlock
            {
                Text = product.Name,
                FontSize = 11,
                Foreground = MutedStrongBrush(),
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center
            });
            var quantity = new TextBlock
            {
                Text = product.Quantity.ToString(CultureInfo.InvariantCulture) + " шт.",
                FontSize = 11,
                FontWeight = FontWeights.Bold,
                Foreground = product.Quantity <= 0 ? Brush(220, 38, 38) : Brush(217, 119, 6),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(quantity, 1);
            row.Children.Add(quantity);
            lowStockPanel.Children.Add(row);
        }
    }

    /// <summary>
    /// Builds one stat card in the given column and returns its value text block for later updates.
    /// The hint block comes back through out, and the value starts as the placeholder text until
    /// the first refresh.
    /// </summary>
    private static TextBlock AddStat(Grid grid, int column, string title, string value, string hint, Color accentColor, out TextBlock hintText)
    {
        var card = Card();
        // Outer cards get no margin on their outer edge and 7 pixels inside, so neighbouring cards
        // sit 14 pixels apart. The edge tests assume exactly four columns, 0 to 3.
        card.Margin = new Thickness(column == 0 ? 0 : 7, 0, column == 3 ? 0 : 7, 0);
        var row = new Grid { Margin = new Thickness(18, 14, 18, 13) };
        // A 5-pixel accent strip, a 12-pixel spacer, then the text stack in the star column.
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12) });
        row.ColumnDefinitions.Add(new ColumnDefinition());
        var accent = new Border { Width = 5, CornerRadius = new CornerRadius(3), Background = Brush(accentColor) };
        row.Children.Add(accent);
        var textStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        textStack.Children.Add(new TextBlock
        {
            Text = title,
            FontSize = 10,
            FontWeight = FontWeights.Bold,
            Foreground = MutedBrush()
        });
        var valueText = new TextBlock
        {
            Text = value,
            FontSize = 23,
            FontWeight = FontWeights.Bold,
            Foreground = InkBrush(),
            Margin = new Thickness(0, 4, 0, 0)
        };
        textStack.Children.Add(valueText);
        hintText = new TextBlock
        {
            Text = hint,
            FontSize = 10,
            Foreground = MutedBrush(),
            Margin = new Thickness(0, 3, 0, 0)
        };
        textStack.Children.Add(hintText);
        Grid.SetColumn(textStack, 2);
        row.Children.Add(textStack);
        card.Child = row;
        Grid.SetColumn(card, column);
        grid.Children.Add(card);
        return valueText;
    }

    /// <summary>
    /// A label on the left and a bold value in the row's accent brush on the right, sized to the
    /// value's width.
    /// </summary>
    private static UIElement ControlRow(string label, string value, Brush accent)
    {
        var row = new Grid { Height = 34 };
        row.ColumnDefinitions.Add(new ColumnDefinition());
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.Children.Add(new TextBlock
        {
            Text = label,
            FontSize = 12,
            Foreground = MutedStrongBrush(),
            VerticalAlignment = VerticalAlignment.Center
        });
        var valueText = new TextBlock
        {
            Text = value,
            FontSize = 12,
            FontWeight = FontWeights.Bold,
            Foreground = accent,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(valueText, 1);
        row.Children.Add(valueText);
        return row;
    }

    /// <summary>
    /// Returns a new border on each call, with theme brushes and shadow evaluated at that moment.
    /// </summary>
    private static Border Card() => new()
    {
        Background = SurfaceBrush(),
        BorderBrush = LineBrush(),
        BorderThickness = new Thickness(1),
        CornerRadius = new CornerRadius(16),
        Effect = Shadow(0.07, 20, 3)
    };

    private static bool IsDarkTheme()
    {
        // A case-insensitive match on the setting; any other value, including null, selects the
        // light brushes.
        return string.Equals(AppSettingsService.Current.Theme, "Dark", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Each helper checks the theme on every call. Rows rebuilt on refresh pick up the current
    /// theme, while controls built in the constructor keep the brushes of that moment.
    /// </summary>
    private static Brush CanvasBrush() => IsDarkTheme() ? Brushes.Black : Brush(242, 242, 247);
    private static Brush SurfaceBrush() => IsDarkTheme() ? Brush(28, 28, 30) : Brushes.White;
    private static Brush InputSurfaceBrush() => IsDarkTheme() ? Brush(44, 44, 46) : Brush(242, 242, 247);
    private static Brush LineBrush() => IsDarkTheme() ? Brush(72, 72, 74) : Brush(209, 209, 214);
    private static Brush InkBrush() => IsDarkTheme() ? Brushes.White : Brush(28, 28, 30);
    private static Brush MutedBrush() => IsDarkTheme() ? Brush(174, 174, 178) : Brush(99, 99, 102);
    private static Brush MutedStrongBrush() => IsDarkTheme() ? Brush(199, 199, 204) : Brush(72, 72, 74);
    /// <summary>
    /// The light branch fetches the palette again, because a static helper cannot reach the palette
    /// field.
    /// </summary>
    private static Brush BrandTintBrush() => IsDarkTheme() ? Brush(24, 47, 75) : Brush(PremiumThemeService.GetPalette().Tint);
    private static Brush HeaderInkBrush() => IsDarkTheme() ? Brushes.White : Brush(28, 28, 30);

    /// <summary>
    /// Replaces the standard Button template with a rounded Border around a centered
    /// ContentPresenter. The button keeps only its own background and content, without the default
    /// template's hover or pressed visuals.
    /// </summary>
    private static Button ActionButton(string text, double width, Brush background, Brush foreground)
    {
        var button = new Button
        {
            Content = text,
            Width = width,
            Height = 44,
            Background = background,
            Foreground = foreground,
            BorderThickness = new Thickness(0),
            FontWeight = FontWeights.Bold,
            Cursor = System.Windows.Input.Cursors.Hand
        };
        var template = new ControlTemplate(typeof(Button));
        var borderFactory = new FrameworkElementFactory(typeof(Border));
        // The TemplatedParent binding makes each button's border show the Background passed to
        // this method.
        borderFactory.SetBinding(Border.BackgroundProperty, new System.Windows.Data.Binding("Background") { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent) });
        borderFactory.SetValue(Border.CornerRadiusProperty, new CornerRadius(11));
        var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
        presenter.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
        presenter.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        // Binding Content passes the button's text through the custom template.
        presenter.SetBinding(ContentPresenter.ContentProperty, new System.Windows.Data.Binding("Content") { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent) });
        borderFactory.AppendChild(presenter);
        template.VisualTree = borderFactory;
        button.Template = template;
        return button;
    }

    private static string Money(decimal value)
    {
        // Formatting is delegated to AppSettingsService, so every full money figure in the window
        // follows one application-wide format.
        return AppSettingsService.FormatMoney(value);
    }

    /// <summary>
    /// Picks the unit from the absolute value, so negatives shorten too. For example, 15 400 gives
    /// 15.4к, −2 500 gives −2.5к, 1 200 000 gives 1.2м and 999 gives 999. The decimal separator
    /// comes from the current culture.
    /// </summary>
    private static string CompactMoney(decimal value)
    {
        var abs = Math.Abs(value);
        if (abs >= 1000000m) return (value / 1000000m).ToString("0.#") + "м";
        if (abs >= 1000m) return (value / 1000m).ToString("0.#") + "к";
        return value.ToString("0");
    }

    private static SolidColorBrush Brush(byte red, byte green, byte blue) => Brush(Color.FromRgb(red, green, blue));

    /// <summary>
    /// A frozen brush cannot be modified, and WPF can share it without change tracking.
    /// </summary>
    private static SolidColorBrush Brush(Color color)
    {
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        return brush;
    }

    private static LinearGradientBrush Gradient(byte red1, byte green1, byte blue1, byte red2, byte green2, byte blue2)
        => Gradient(Color.FromRgb(red1, green1, blue1), Color.FromRgb(red2, green2, blue2));

    /// <summary>
    /// Runs the gradient horizontally, left to right, along the vertical midpoint.
    /// </summary>
    private static LinearGradientBrush Gradient(Color first, Color second)
    {
        var brush = new LinearGradientBrush(first, second, new Point(0, 0.5), new Point(1, 0.5));
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// Returns a new effect per call. Direction 270 casts the shadow downward by the given depth,
    /// and the Performance bias trades some rendering quality for speed.
    /// </summary>
    private static System.Windows.Media.Effects.DropShadowEffect Shadow(double opacity, double blur, double depth) => new()
    {
        Color = Color.FromRgb(15, 23, 42),
        Opacity = opacity,
        BlurRadius = blur,
        ShadowDepth = depth,
        Direction = 270,
        RenderingBias = System.Windows.Media.Effects.RenderingBias.Performance
    };
}
