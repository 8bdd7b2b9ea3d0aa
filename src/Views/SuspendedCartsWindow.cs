/*
 * Lists the suspended carts read from the shop repository in a read-only grid and lets the user
 * restore or delete one. The constructor builds the whole layout in code, but data is loaded only
 * when Loaded fires, through RefreshList, which also runs again after every delete. Restoring
 * stores the chosen cart's id in SelectedCartId and sets DialogResult to true, so the caller must
 * open the window with ShowDialog and read the id afterwards. Both actions use the selected row,
 * or the first row when nothing is selected, and the buttons stay enabled whenever the list has
 * rows.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AlnoNor.Database;
using AlnoNor.Models;
using AlnoNor.Services;

namespace AlnoNor.Views;

public sealed class SuspendedCartsWindow : Window
{
    private readonly ShopRepository repository;
    private readonly DataGrid cartsGrid;
    private readonly TextBlock summaryText;
    private readonly Button restoreButton;
    private readonly Button deleteButton;

    /// <summary>
    /// Stays zero until a restore succeeds; only RestoreSelected writes it, just before the dialog
    /// closes.
    /// </summary>
    public long SelectedCartId { get; private set; }

    public SuspendedCartsWindow(ShopRepository repository)
    {
        this.repository = repository ?? throw new ArgumentNullException(nameof(repository));

        // Texts are looked up once here, so changing the language while the window is open does
        // not relabel it.
        Title = UiLocalizationService.T("SuspendedCartsTitle");
        Width = 900;
        Height = 650;
        MinWidth = 760;
        MinHeight = 520;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ResizeMode = ResizeMode.CanResize;
        // SetResourceReference keeps each brush tied to the named resource, so it follows later
        // changes to that resource instead of being copied once.
        SetResourceReference(BackgroundProperty, "AppBackgroundBrush");

        // Header and notice size to their content, the grid in row 2 takes all leftover height,
        // and the action bar sizes to its content at the bottom.
        var root = new Grid();
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        root.RowDefinitions.Add(new RowDefinition());
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        var header = new Border { Padding = new Thickness(28, 22, 28, 22) };
        header.SetResourceReference(Border.BackgroundProperty, "BrandButtonBrush");

        var headerGrid = new Grid();
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition());
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var titleStack = new StackPanel();
        var title = new TextBlock
        {
            Text = UiLocalizationService.T("SuspendedCartsTitle"),
            FontSize = 24,
            FontWeight = FontWeights.Bold,
            Foreground = Brushes.White
        };
        var help = new TextBlock
        {
            Text = UiLocalizationService.T("SuspendedCartsHelp"),
            FontSize = 13,
            Foreground = Brushes.White,
            Opacity = 0.86,
            Margin = new Thickness(0, 5, 0, 0)
        };
        titleStack.Children.Add(title);
        titleStack.Children.Add(help);

        var summaryBadge = new Border
        {
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(14, 8, 14, 8),
            VerticalAlignment = VerticalAlignment.Center,
            Background = new SolidColorBrush(Color.FromArgb(46, 255, 255, 255))
        };
        summaryText = new TextBlock
        {
            FontSize = 14,
            FontWeight = FontWeights.Bold,
            Foreground = Brushes.White
        };
        summaryBadge.Child = summaryText;
        // The badge sits in the auto-width column on the right, while the title stack fills the
        // stretching column 0.
        Grid.SetColumn(summaryBadge, 1);

        headerGrid.Children.Add(titleStack);
        headerGrid.Children.Add(summaryBadge);

        header.Child = headerGrid;
        root.Children.Add(header);

        var notice = new Border
        {
            Margin = new Thickness(24, 18, 24, 12),
            Padding = new Thickness(14, 10, 14, 10),
            CornerRadius = new CornerRadius(10)
        };
        notice.SetResourceReference(Border.BackgroundProperty, "SelectionBrush");
        notice.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        notice.BorderThickness = new Thickness(1);
        var noticeText = new TextBlock
        {
            Text = UiLocalizationService.T("SuspendedCartsNotice"),
            FontSize = 13,
            TextWrapping = TextWrapping.Wrap
        };
        noticeText.SetResourceReference(TextBlock.ForegroundProperty, "InkBrush");
        notice.Child = noticeText;
        Grid.SetRow(notice, 1);
        root.Children.Add(notice);

        // Read-only mode and the disabled add, delete and reorder options keep the grid a pure
        // picker, and single full-row selection means SelectedItem is one cart or null.
        cartsGrid = new DataGrid
        {
            Margin = new Thickness(24, 0, 24, 14),
            AutoGenerateColumns = false,
            IsReadOnly = true,
            SelectionMode = DataGridSelectionMode.Single,
            SelectionUnit = DataGridSelectionUnit.FullRow,
            HeadersVisibility = DataGridHeadersVisibility.Column,
            RowHeight = 52,
            GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
            CanUserAddRows = false,
            CanUserDeleteRows = false,
            CanUserReorderColumns = false
        };
        cartsGrid.SetResourceReference(BackgroundProperty, "PanelBrush");
        cartsGrid.SetResourceReference(ForegroundProperty, "InkBrush");
        cartsGrid.SetResourceReference(BorderBrushProperty, "LineBrush");
        cartsGrid.SetResourceReference(DataGrid.HorizontalGridLinesBrushProperty, "LineBrush");
        // Bindings name row-item properties as strings, and a missing property leaves the cell
        // empty rather than throwing. The fixed columns total 532 units, so at the default 900
        // width, after 48 units of side margin and the window frame, the star-sized reference
        // column gets roughly 300.
        cartsGrid.Columns.Add(Column(UiLocalizationService.T("SuspendedCartNumber"), "NumberText", 82));
        cartsGrid.Columns.Add(Column(UiLocalizationService.T("SuspendedCartTime"), "DateText", 170));
        cartsGrid.Columns.Add(Column(UiLocalizationService.T("SuspendedCartReference"), "NoteText", new DataGridLength(1, DataGridLengthUnitType.Star)));
        cartsGrid.Columns.Add(Column(UiLocalizationService.T("SuspendedCartItems"), "ItemsText", 120));
        cartsGrid.Columns.Add(Column(UiLocalizationService.T("SuspendedCartTotal"), "TotalText", 160));
        cartsGrid.SelectionChanged += (_, _) => UpdateButtons();
        // Fires for any double click on the grid, including the header or the empty space below
        // the rows, and then restores the selected cart or the first one.
        cartsGrid.MouseDoubleClick += (_, _) => RestoreSelected();
        // Handling Enter in the preview phase stops the DataGrid's own Enter handling, which would
        // move the selection to the next row before the restore.
        cartsGrid.PreviewKeyDown += (_, e) =>
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                RestoreSelected();
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Delete)
            {
                // Delete goes through the confirmation in DeleteSelected, and marking the key
                // handled keeps the grid from processing it as well.
                DeleteSelected();
                e.Handled = true;
            }
        };
        Grid.SetRow(cartsGrid, 2);
        root.Children.Add(cartsGrid);

        var actionsBar = new Border { Padding = new Thickness(24, 14, 24, 20) };
        actionsBar.SetResourceReference(Border.BackgroundProperty, "PanelBrush");
        actionsBar.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        actionsBar.BorderThickness = new Thickness(0, 1, 0, 0);
        var actions = new Grid();
        actions.ColumnDefinitions.Add(new ColumnDefinition());
        actions.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        actions.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        actions.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // The delete button sits alone in the stretching column 0, which pushes close and restore
        // to the right edge.
        deleteButton = CreateButton(UiLocalizationService.T("DeleteSuspendedCart"), "DangerButtonBrush", 158);
        deleteButton.Click += (_, _) => DeleteSelected();
        actions.Children.Add(deleteButton);

        var closeButton = CreateButton(UiLocalizationService.T("Close"), "SlateButtonBrush", 130);
        closeButton.Margin = new Thickness(0, 0, 12, 0);
        closeButton.Click += (_, _) => Close();
        Grid.SetColumn(closeButton, 2);
        actions.Children.Add(closeButton);

        restoreButton = CreateButton(UiLocalizationService.T("RestoreSuspendedCart"), "BrandButtonBrush", 188);
        restoreButton.Click += (_, _) => RestoreSelected();
        Grid.SetColumn(restoreButton, 3);
        actions.Children.Add(restoreButton);

        actionsBar.Child = actions;
        Grid.SetRow(actionsBar, 3);
        root.Children.Add(actionsBar);

        Content = root;
        // The repository is queried only once the window is shown, not when it is merely
        // constructed.
        Loaded += (_, _) => RefreshList();
        // The window-level preview handler sees keys before the grid does, so Escape closes the
        // window even while the grid has focus.
        PreviewKeyDown += (_, e) =>
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                Close();
            }
        };
        WorkspaceWindowService.Apply(this);
    }

    private static DataGridTextColumn Column(string header, string binding, double width)
    {
        // Wraps a plain number as a fixed-size DataGridLength and delegates to the overload that
        // also accepts star sizing.
        return Column(header, binding, new DataGridLength(width));
    }

    private static DataGridTextColumn Column(string header, string binding, DataGridLength width)
    {
        return new DataGridTextColumn
        {
            Header = header,
            Binding = new System.Windows.Data.Binding(binding),
            Width = width,
            ElementStyle = CellTextStyle()
        };
    }

    private static Style CellTextStyle()
    {
        // Each call builds a new Style, so every column gets its own instance. It centres cell
        // text vertically in the 52-unit rows and pads it 8 units on each side.
        var style = new Style(typeof(TextBlock));
        style.Setters.Add(new Setter(VerticalAlignmentProperty, VerticalAlignment.Center));
        style.Setters.Add(new Setter(MarginProperty, new Thickness(8, 0, 8, 0)));
        style.Setters.Add(new Setter(TextBlock.FontSizeProperty, 14.0));
        return style;
    }

    private static Button CreateButton(string text, string backgroundResource, double width)
    {
        var button = new Button
        {
            Content = text,
            Width = width,
            Height = 44,
            FontSize = 14,
            FontWeight = FontWeights.Bold,
            Foreground = Brushes.White
        };
        // Application.Current can be null outside a running WPF app, and TryFindResource returns
        // null when the style is absent. In either case the button keeps the default look.
        if (Application.Current?.TryFindResource("Ultra3DButton") is Style primaryStyle)
        {
            button.Style = primaryStyle;
        }

        // Set after the style so that the local resource reference outranks any background setter
        // in the shared style.
        button.SetResourceReference(BackgroundProperty, backgroundResource);
        return button;
    }

    private void RefreshList()
    {
        // Replacing ItemsSource with the fresh result rebuilds the rows, which also clears the
        // previous selection.
        var carts = repository.GetSuspendedCarts();
        cartsGrid.ItemsSource = carts;
        summaryText.Text = UiLocalizationService.FormatSuspendedCartsCount(carts.Count);
        if (carts.Count > 0)
        {
            // Selecting the first row raises SelectionChanged, which calls UpdateButtons. With an
            // empty list nothing is selected and both buttons end up disabled.
            cartsGrid.SelectedIndex = 0;
        }

        restoreButton.IsEnabled = carts.Count > 0;
        deleteButton.IsEnabled = carts.Count > 0;
        UpdateButtons();
    }

    private void UpdateButtons()
    {
        // True whenever the grid holds any rows, selected or not, because both actions fall back
        // to the first row.
        bool hasCarts = cartsGrid.SelectedItem is SuspendedCart || cartsGrid.Items.Count > 0;
        restoreButton.IsEnabled = hasCarts;
        deleteButton.IsEnabled = hasCarts;
    }

    private void RestoreSelected()
    {
        var selectedCart = cartsGrid.SelectedItem as SuspendedCart;
        // With no selection, the first row stands in, which matches what the enabled buttons
        // promise.
        if (selectedCart == null && cartsGrid.Items.Count > 0)
        {
            selectedCart = cartsGrid.Items[0] as SuspendedCart;
        }

        if (selectedCart == null)
        {
            return;
        }

        SelectedCartId = selectedCart.Id;
        // Setting DialogResult closes a window opened with ShowDialog and makes that call return
        // true. It throws if the window was opened with Show.
        DialogResult = true;
    }

    private void DeleteSelected()
    {
        var selectedCart = cartsGrid.SelectedItem as SuspendedCart;
        if (selectedCart == null && cartsGrid.Items.Count > 0)
        {
            selectedCart = cartsGrid.Items[0] as SuspendedCart;
        }

        if (selectedCart == null)
        {
            return;
        }

        // Replace substitutes only the literal {0}, so braces elsewhere in the translated text
        // cannot trigger the format errors string.Format could raise.
        string question = UiLocalizationService.T("DeleteSuspendedCartQuestion").Replace("{0}", selectedCart.NumberText);
        // Passing this as owner makes the confirmation modal to this window.
        var result = MessageBox.Show(
            this,
            question,
            UiLocalizationService.T("ConfirmationTitle"),
            MessageBoxButton.YesNo,
            MessageBoxImage.Question);
        if (result != MessageBoxResult.Yes)
        {
            return;
        }

        // The delete runs only after an explicit Yes. RefreshList then reloads from the
        // repository, so the removed cart disappears and the first remaining row is selected.
        repository.DeleteSuspendedCart(selectedCart.Id);
        RefreshList();
    }
}
