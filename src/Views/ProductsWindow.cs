/*
 * Shows the product stock list with search, stock-level filters, totals, a favourites toggle and
 * add, edit and delete actions, for an ordinary, owner mirror or shared cashier workstation. The
 * constructor builds extra controls in code and wires their events, then calls RefreshProducts.
 * RefreshProducts reads all products from the repository, filters them, and fills the grid and the
 * totals. The placeholder logic and RefreshProducts share two pieces of state: searchEntryActive
 * and stockFilter. In the mirror and cashier roles the window is read-only and refreshes on each
 * snapshot event. With shared POS enabled, saved and deleted products are also queued for cloud
 * sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using AlnoNor.Controls;
using AlnoNor.Database;
using AlnoNor.Models;
using AlnoNor.Services;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlnoNor.Views
{
    public sealed partial class ProductsWindow : Window
    {
        /// <summary>
        /// One repository instance serves every read and delete in this window.
        /// </summary>
        private readonly ShopRepository repository = new ShopRepository();
        /// <summary>
        /// Holds the current stock filter key: "All", "Low" or "Out". RefreshProducts treats any
        /// other value like "All", but then no filter button is highlighted.
        /// </summary>
        private string stockFilter = "All";
        /// <summary>
        /// These controls are built in ConfigureInterface. They stay null when the search box's
        /// parent is not a Grid, so the methods that use them check for null.
        /// </summary>
        private TextBlock? searchPlaceholder;
        private Border? scannerPlate;
        private Button? clearSearchButton;
        private Button? allFilterButton;
        private Button? lowFilterButton;
        private Button? outFilterButton;
        /// <summary>
        /// Created by CreateFavoriteButton and placed directly before the Delete button.
        /// </summary>
        private Button? favoriteButton;

        public ProductsWindow()
        {
            InitializeComponent();
            WorkspaceWindowService.Apply(this);
            Title = AppSettingsService.ProgramName + " — Склад";
            // ConfigureInterface and CreateFavoriteButton run before the role setup below.
            // ConfigureOwnerMirrorMode collapses favoriteButton, so the button must exist by then.
            ConfigureInterface();
            CreateFavoriteButton();
            // The Refresh button first asks the cloud service that matches the role to sync, then
            // rereads the local repository at once. In the mirror and cashier roles, the snapshot
            // events wired below refresh the grid again.
            RefreshButton.Click += (_, _) =>
            {
                if (WorkstationService.IsOwnerMirror)
                    CloudMirrorService.RequestSync();
                else if (SharedPosService.IsEnabled)
                    CloudSyncService.RequestSync(force: true);
                RefreshProducts();
            };
            AddButton.Click += (_, _) => EditProduct(null);
            EditButton.Click += (_, _) => EditProduct(ProductsDataGrid.SelectedItem as Product);
            DeleteButton.Click += (_, _) => DeleteSelected();
            BackupButton.Click += (_, _) => Backup();
            RestoreButton.Click += (_, _) => Restore();
            // Every change to the text reruns RefreshProducts, so the grid is filtered live from a
            // fresh repository read.
            SearchTextBox.TextChanged += (_, _) => { UpdateSearchPlaceholder(); RefreshProducts(); };
            // Clicking or focusing the box marks entry as active, which hides the placeholder even
            // while the box is still empty. Losing focus clears the flag, so the placeholder can
            // show again.
            SearchTextBox.PreviewMouseLeftButtonDown += (_, _) => ActivateSearchEntry();
            SearchTextBox.GotKeyboardFocus += (_, _) => ActivateSearchEntry();
            SearchTextBox.LostKeyboardFocus += (_, _) => { searchEntryActive = false; UpdateSearchPlaceholder(); };
            ProductsDataGrid.MouseDoubleClick += (_, _) => EditProduct(ProductsDataGrid.SelectedItem as Product);
            // Delete in the grid goes through DeleteSelected, which asks for confirmation first.
            ProductsDataGrid.KeyDown += (sender, e) =>
            {
                if (e.Key == Key.Delete)
                    DeleteSelected();
            };
            ProductsDataGrid.SelectionChanged += (_, _) => UpdateProductActions();
            favoriteButton.Click += (_, _) => ToggleSelectedFavorite();
            PreviewKeyDown += ProductsWindowPreviewKeyDown;
            // Focus returns to the search box on load, on first render and on every activation, so
            // typed or scanned input lands there.
            Loaded += (_, _) => QueueScannerFocus();
            ContentRendered += (_, _) => QueueScannerFocus();
            Activated += (_, _) => QueueScannerFocus();
            ConfigureModernTooltips();
            // ApplyFavoriteLocalization is registered here so the favourite button text follows a
            // language change.
            UiLocalizationService.RegisterLanguageRefresh(this, ApplyFavoriteLocalization);
            if (WorkstationService.IsOwnerMirror)
            {
                ConfigureOwnerMirrorMode();
                // These events are reached through the service types, so the handlers are removed
                // on Closed. Otherwise a closed window would keep receiving snapshot refreshes.
                CloudMirrorService.SnapshotUpdated += CloudMirrorSnapshotUpdated;
                Closed += (_, _) => CloudMirrorService.SnapshotUpdated -= CloudMirrorSnapshotUpdated;
            }
            else if (WorkstationService.IsSharedCashier)
            {
                ConfigureSharedCashierMode();
                SharedPosService.SnapshotUpdated += SharedPosSnapshotUpdated;
                Closed += (_, _) => SharedPosService.SnapshotUpdated -= SharedPosSnapshotUpdated;
            }
            // First fill of the grid and totals, done after the role has set the read-only state.
            // UpdateProductActions then sets the button states for the empty selection.
            RefreshProducts();
            UpdateProductActions();
        }

        private void CreateFavoriteButton()
        {
            // The button goes into the same panel as Delete. If that parent is not a Panel, no
            // button is made and favoriteButton stays null.
            if (DeleteButton?.Parent is not Panel parent)
                return;
            // The button borrows the Edit button's style so it matches its neighbours, and its Tag
            // holds a parsed path Geometry.
            favoriteButton = new Button
            {
                Width = 166,
                Height = 42,
                Margin = new Thickness(0, 0, 8, 0),
                Style = EditButton.Style,
                Foreground = System.Windows.Media.Brushes.White,
                FontSize = 13,
                FontWeight = System.Windows.FontWeights.SemiBold,
                Tag = System.Windows.Media.Geometry.Parse("M12,2.7L14.8,8.4 21,9.3 16.5,13.7 17.6,20 12,17 6.4,20 7.5,13.7 3,9.3 9.2,8.4z")
            };
            // SetResourceReference keeps the background tied to the named resource, so it updates
            // if that resource is replaced.
            favoriteButton.SetResourceReference(Control.BackgroundProperty, "VioletButtonBrush");
            // Inserting at Delete's index puts the button immediately before it. If Delete is not
            // found (index -1), the button is appended at the end instead.
            int index = parent.Children.IndexOf(DeleteButton);
            parent.Children.Insert(index < 0 ? parent.Children.Count : index, favoriteButton);
            ApplyFavoriteLocalization();
        }

        /// <summary>
        /// Picks the add or remove caption from the current selection, so it must run again after
        /// each selection or favourite change; UpdateProductActions does this.
        /// </summary>
        private void ApplyFavoriteLocalization()
        {
            if (favoriteButton == null)
                return;
            // With no selection, isFavorite is false and the button reads as the add action.
            Product selected = ProductsDataGrid?.SelectedItem as Product;
            bool isFavorite = selected != null && AppSettingsService.IsFavoriteProduct(selected.Id);
            favoriteButton.Content = UiLocalizationService.T(isFavorite ? "RemoveFromFavorites" : "AddToFavorites");
            favoriteButton.ToolTip = UiLocalizationService.T("FavoriteProductsHelp");
        }

        /// <summary>
        /// Flips the favourite state of the selected product. On an owner mirror nothing happens,
        /// which matches the disabled button.
        /// </summary>
        private void ToggleSelectedFavorite()
        {
            Product selected = ProductsDataGrid?.SelectedItem as Product;
            if (selected == null || WorkstationService.IsOwnerMirror)
                return;
            bool add = !AppSettingsService.IsFavoriteProduct(selected.Id);
            // A false return means the change was refused. The favourites-limit message is shown
            // and the caption is left as it was.
            if (!AppSettingsService.TrySetFavoriteProduct(selected.Id, add))
            {
                MessageBox.Show(this, UiLocalizationService.T("FavoritesLimit"), AppSettingsService.ProgramName, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Refreshes the enabled state and the add/remove caption.
            UpdateProductActions();
        }

        /// <summary>
        /// Hides the backup and restore buttons and sets fixed captions and column headers. When
        /// the search box sits in a Grid, it also layers a placeholder, scanner plate, clear button
        /// and filter buttons over that Grid.
        /// </summary>
        private void ConfigureInterface()
        {
            // The backup buttons are collapsed and taken out of tab order, so no shortcut or tab
            // stop reaches Backup or Restore. WarehouseBackupControlsRemovedForTest checks these
            // four settings.
            BackupButton.Visibility = Visibility.Collapsed;
            RestoreButton.Visibility = Visibility.Collapsed;
            BackupButton.IsTabStop = false;
            RestoreButton.IsTabStop = false;
            TitleText.Text = "Склад";
            SubtitleText.Text = "Товары, остатки и штрихкоды";
            RefreshButton.Content = "Обновить";
            AddButton.Content = "Добавить";
            EditButton.Content = "Изменить";
            BackupButton.Content = "Резерв";
            RestoreButton.Content = "Восстановить";
            DeleteButton.Content = "Удалить";

            InventoryProductsTitleText.Text = UiConsistencyService.SentenceCase(UiLocalizationService.T("ProductPositionsCaps"));
            InventoryUnitsTitleText.Text = UiConsistencyService.SentenceCase(UiLocalizationService.T("StockUnitsCaps"));
            InventoryLowStockTitleText.Text = UiConsistencyService.SentenceCase(UiLocalizationService.T("LowStockCaps"));
            InventoryValueTitleText.Text = UiConsistencyService.SentenceCase(UiLocalizationService.T("InventoryValueCaps"));

            EmptyTitleText.Text = "Товары не найдены";
            EmptyHelpText.Text = "Измените поиск или добавьте новый товар";
            SearchTextBox.ToolTip = "Поиск по названию или штрихкоду";

            // Headers are set by position, so this guard avoids an index error when the grid has
            // fewer than four columns.
            if (ProductsDataGrid.Columns.Count >= 4)
            {
                ProductsDataGrid.Columns[0].Header = "ТОВАР";
                ProductsDataGrid.Columns[1].Header = "ШТРИХКОД";
                ProductsDataGrid.Columns[2].Header = "ЦЕНА";
                ProductsDataGrid.Columns[3].Header = "ОСТАТОК";
                // The price column is rebound to PriceText, replacing whatever binding it had.
                if (ProductsDataGrid.Columns[2] is DataGridBoundColumn priceColumn)
                    priceColumn.Binding = new System.Windows.Data.Binding("PriceText");
            }

            if (SearchTextBox.Parent is Grid searchGrid)
            {
                // The right margin of 380 leaves room for the filter buttons: three of width 118
                // plus two gaps of 6 make 366. Padding of 51 on the left and 42 on the right keeps
                // typed text clear of the scanner plate and the clear button.
                SearchTextBox.Margin = new Thickness(0, 0, 380, 14);
                SearchTextBox.Padding = new Thickness(51, 0, 42, 0);

                // The placeholder is an overlay TextBlock, not part of the box. Hit testing is off
                // so clicks pass through it to the text box.
                searchPlaceholder = new TextBlock
                {
                    Text = "Введите название или штрихкод",
                    FontSize = 13,
                    Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(100, 116, 139)),
                    Margin = new Thickness(52, 0, 390, 14),
                    VerticalAlignment = VerticalAlignment.Center,
                    IsHitTestVisible = false
                };
                searchGrid.Children.Add(searchPlaceholder);

                scannerPlate = ScannerInputVisual.CreatePlate(32);
                scannerPlate.Margin = new Thickness(8, 0, 0, 14);
                // Z-index 3 for the plate and 4 for the clear button keep both drawn above the
                // text box.
                Panel.SetZIndex(scannerPlate, 3);
                searchGrid.Children.Add(scannerPlate);

                // The right margin of 388 is the box's 380 plus 8. That places this 32-wide button
                // inside the box's right edge, over its 42 of right padding.
                clearSearchButton = new Button
                {
                    Content = "×",
                    Width = 32,
                    Height = 32,
                    FontSize = 18,
                    FontWeight = System.Windows.FontWeights.SemiBold,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 388, 14),
                    Background = System.Windows.Media.Brushes.Transparent,
                    BorderBrush = System.Windows.Media.Brushes.Transparent,
                    BorderThickness = new Thickness(0),
                    Visibility = Visibility.Collapsed,
                    ToolTip = "Очистить поиск"
                };
                clearSearchButton.SetResourceReference(Control.ForegroundProperty, "MutedBrush");
                clearSearchButton.Click += (_, _) => ClearSearch();
                Panel.SetZIndex(clearSearchButton, 4);
                searchGrid.Children.Add(clearSearchButton);

                var filtersPanel = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 0, 14)
                };

                // Each filter button passes its own key to SetStockFilter. RefreshProducts and
                // UpdateFilterButtons compare these keys as exact strings.
                allFilterButton = FilterButton("Все");
                lowFilterButton = FilterButton("Мало");
                outFilterButton = FilterButton("Нет в наличии");
                lowFilterButton.Margin = new Thickness(6, 0, 0, 0);
                outFilterButton.Margin = new Thickness(6, 0, 0, 0);

                filtersPanel.Children.Add(allFilterButton);
                filtersPanel.Children.Add(lowFilterButton);
                filtersPanel.Children.Add(outFilterButton);
                searchGrid.Children.Add(filtersPanel);

                allFilterButton.Click += (_, _) => SetStockFilter("All");
                lowFilterButton.Click += (_, _) => SetStockFilter("Low");
                outFilterButton.Click += (_, _) => SetStockFilter("Out");
                // Applies the initial highlight for the default "All" filter.
                UpdateFilterButtons();
            }
        }

        /// <summary>
        /// True while the user is entering a search. It is set on click, focus, clear or scanner
        /// focus and reset on lost focus. It affects only the placeholder.
        /// </summary>
        private bool searchEntryActive;

        private void UpdateSearchPlaceholder()
        {
            if (searchPlaceholder == null || SearchTextBox == null)
                return;
            // An empty focused box shows no placeholder, an empty unfocused box shows it, and any
            // non-blank text hides it. The clear button depends on the text alone, not on focus.
            bool showPlaceholder = string.IsNullOrWhiteSpace(SearchTextBox.Text) && !searchEntryActive;
            searchPlaceholder.Visibility = showPlaceholder ? Visibility.Visible : Visibility.Collapsed;
            if (clearSearchButton != null)
                clearSearchButton.Visibility = string.IsNullOrWhiteSpace(SearchTextBox.Text) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Clear raises TextChanged, which refreshes the grid. searchEntryActive is set afterwards
        /// so the focused empty box shows no placeholder.
        /// </summary>
        private void ClearSearch()
        {
            SearchTextBox.Clear();
            searchEntryActive = true;
            UpdateSearchPlaceholder();
            // Focus and Keyboard.Focus are both called so the box gets logical as well as keyboard
            // focus.
            SearchTextBox.Focus();
            Keyboard.Focus(SearchTextBox);
        }
        /// <summary>
        /// These texts replace the search tooltip set in ConfigureInterface. They name the
        /// shortcuts that ProductsWindowPreviewKeyDown handles.
        /// </summary>
        private void ConfigureModernTooltips()
        {
            SearchTextBox.ToolTip = "Поиск по названию или штрихкоду (Ctrl+F)";
            RefreshButton.ToolTip = "Обновить склад (F5)";
            AddButton.ToolTip = "Добавить товар (Insert)";
            EditButton.ToolTip = "Изменить выбранный товар (Enter)";
            DeleteButton.ToolTip = "Удалить выбранный товар (Delete)";
        }

        /// <summary>
        /// Owner mirror mode is view only. Add, Edit, Delete and the favourite button are hidden
        /// and the grid is read-only; EditProduct and DeleteSelected also return early in this
        /// role.
        /// </summary>
        private void ConfigureOwnerMirrorMode()
        {
            Title = AppSettingsService.ProgramName + " — Склад владельца";
            TitleText.Text = "Склад • облачное зеркало";
            SubtitleText.Text = "Остатки основной кассы • только просмотр";
            RefreshButton.Content = "Синхронизировать";
            RefreshButton.ToolTip = "Получить свежие остатки с основной кассы";
            AddButton.Visibility = Visibility.Collapsed;
            EditButton.Visibility = Visibility.Collapsed;
            DeleteButton.Visibility = Visibility.Collapsed;
            if (favoriteButton != null)
                favoriteButton.Visibility = Visibility.Collapsed;
            ProductsDataGrid.IsReadOnly = true;
        }

        /// <summary>
        /// Snapshot events may be raised off the UI thread, and RefreshProducts touches controls.
        /// It therefore runs directly only on the dispatcher thread and is posted to it otherwise.
        /// </summary>
        private void CloudMirrorSnapshotUpdated(object? sender, EventArgs e)
        {
            if (Dispatcher.CheckAccess())
                RefreshProducts();
            else
                _ = Dispatcher.BeginInvoke(new Action(RefreshProducts));
        }

        /// <summary>
        /// Shared cashier mode matches mirror mode, except the favourite button stays visible and
        /// usable.
        /// </summary>
        private void ConfigureSharedCashierMode()
        {
            Title = AppSettingsService.ProgramName + " — Склад второй кассы";
            TitleText.Text = "Общий склад • вторая касса";
            SubtitleText.Text = "Продажи включены • изменение товаров выполняется на основной кассе";
            RefreshButton.Content = "Синхронизировать";
            RefreshButton.ToolTip = "Получить свежие остатки и продажи из облака";
            AddButton.Visibility = Visibility.Collapsed;
            EditButton.Visibility = Visibility.Collapsed;
            DeleteButton.Visibility = Visibility.Collapsed;
            ProductsDataGrid.IsReadOnly = true;
        }

        private void SharedPosSnapshotUpdated(object?sender, EventArgs e)
        {
            if (Dispatcher.CheckAccess())
                RefreshProducts();
            else
                _=Dispatcher.BeginInvoke(new Action(RefreshProducts));
        }

        /// <summary>
        /// This handler runs in the tunnelling phase, so these shortcuts fire before the focused
        /// control sees the key, including while typing in the search box. Each handled key stops
        /// further processing.
        /// </summary>
        private void ProductsWindowPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0 && e.Key == Key.F)
            {
                SearchTextBox.Focus();
                SearchTextBox.SelectAll();
                e.Handled = true;
                return;
            }

            // F5 rereads local data only; unlike the Refresh button, it requests no cloud sync.
            if (e.Key == Key.F5)
            {
                RefreshProducts();
                e.Handled = true;
                return;
            }

            // Insert opens the dialog for a new product. EditProduct ignores it in the mirror and
            // cashier roles.
            if (e.Key == Key.Insert)
            {
                EditProduct(null);
                e.Handled = true;
                return;
            }

            // Escape is taken only when there is search text; otherwise it passes through.
            if (e.Key == Key.Escape && !string.IsNullOrWhiteSpace(SearchTextBox.Text))
            {
                ClearSearch();
                e.Handled = true;
                return;
            }

            // Enter opens the editor only while focus is inside the grid, so Enter in the search
            // box is not taken.
            if (e.Key == Key.Enter &&
                ProductsDataGrid.IsKeyboardFocusWithin &&
                ProductsDataGrid.SelectedItem != null)
            {
                EditProduct(ProductsDataGrid.SelectedItem as Product);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Sets whether favourite, Edit and Delete are available, from the selection and the role.
        /// The mirror and cashier roles always disable Edit and Delete, even with a row selected.
        /// </summary>
        private void UpdateProductActions()
        {
            // hasSelected needs a Product item, so a null selection or an item of another type
            // counts as none.
            bool hasSelected = ProductsDataGrid != null && ProductsDataGrid.SelectedItem is Product;
            if (favoriteButton != null)
            {
                favoriteButton.IsEnabled = hasSelected && !WorkstationService.IsOwnerMirror;
                ApplyFavoriteLocalization();
            }
            if (WorkstationService.IsOwnerMirror || WorkstationService.IsSharedCashier)
            {
                // Общий склад менят кассир на основном ПК облачной сети.
                // Удаление и локальная правка здесь отключены, чтобы дочерний ПК
                // не перезаписал актуальный снимок устаревшей копией.
                EditButton.IsEnabled = false;
                DeleteButton.IsEnabled = false;
                return;
            }

            EditButton.IsEnabled = hasSelected;
            DeleteButton.IsEnabled = hasSelected;
        }

        /// <summary>
        /// Быстрая проверка современного склада: выбор, активация и очистка поиска.
        /// </summary>
        internal bool ValidateModernActionsForTest()
        {
            // The check runs in four steps. It clears the selection and expects Edit and Delete
            // disabled, then selects the first row if there is one and expects them enabled; an
            // empty grid passes. It then enters text and expects the clear button, and finally
            // clears and expects empty text with the button hidden.
            ProductsDataGrid.SelectedItem = null;
            UpdateProductActions();
            bool emptyRejected = !EditButton.IsEnabled && !DeleteButton.IsEnabled;

            Product? first = ProductsDataGrid.Items.Count > 0 ? ProductsDataGrid.Items[0] as Product : null;
            if (first != null)
                ProductsDataGrid.SelectedItem = first;
            UpdateProductActions();
            bool rowSelected = first == null || (EditButton.IsEnabled && DeleteButton.IsEnabled);

            // Setting Text raises TextChanged, so the grid is refiltered by this text. This
            // happens after the row check, so it cannot affect the selection result.
            SearchTextBox.Text = "modern-test";
            UpdateSearchPlaceholder();
            bool clearVisible = clearSearchButton != null && clearSearchButton.Visibility == Visibility.Visible;
            ClearSearch();
            bool cleared = SearchTextBox.Text.Length == 0 && clearSearchButton.Visibility == Visibility.Collapsed;
            return emptyRejected && rowSelected && clearVisible && cleared;
        }

        /// <summary>
        /// True only when both backup controls are collapsed and out of tab order, as
        /// ConfigureInterface leaves them.
        /// </summary>
        internal bool WarehouseBackupControlsRemovedForTest =>
            BackupButton.Visibility == Visibility.Collapsed &&
            RestoreButton.Visibility == Visibility.Collapsed &&
            !BackupButton.IsTabStop &&
            !RestoreButton.IsTabStop;

        /// <summary>
        /// ActualWidth and ActualHeight stay zero until a layout pass. Against the button's set
        /// size of 166 by 42, the limits of 100 and 36 fail a button that is unmeasured or
        /// squeezed. The button must also be hidden on an owner mirror, visible otherwise, and have
        /// non-blank text.
        /// </summary>
        internal bool FavoriteSelectorValidForTest
        {
            get
            {
                if (favoriteButton == null ||
                    favoriteButton.ActualWidth < 100 ||
                    favoriteButton.ActualHeight < 36)
                {
                    return false;
                }
                bool visibilityValid = WorkstationService.IsOwnerMirror
                    ? favoriteButton.Visibility == Visibility.Collapsed
                    : favoriteButton.Visibility == Visibility.Visible;
                return visibilityValid &&
                       favoriteButton.Content != null &&
                       !string.IsNullOrWhiteSpace(favoriteButton.Content.ToString());
            }
        }

        /// <summary>
        /// Requires the mirror role itself, so this is false on any other workstation.
        /// </summary>
        internal bool OwnerMirrorControlsLockedForTest =>
            WorkstationService.IsOwnerMirror &&
            ProductsDataGrid.IsReadOnly &&
            AddButton.Visibility == Visibility.Collapsed &&
            EditButton.Visibility == Visibility.Collapsed &&
            DeleteButton.Visibility == Visibility.Collapsed &&
            !EditButton.IsEnabled &&
            !DeleteButton.IsEnabled;

        /// <summary>
        /// True only in the shared cashier role with the grid read-only and Add, Edit and Delete
        /// collapsed.
        /// </summary>
        internal bool SharedCashierInventorySafeForTest =>
            WorkstationService.IsSharedCashier &&
            ProductsDataGrid.IsReadOnly &&
            AddButton.Visibility == Visibility.Collapsed &&
            EditButton.Visibility == Visibility.Collapsed &&
            DeleteButton.Visibility == Visibility.Collapsed;

        private void ActivateSearchEntry()
        {
            searchEntryActive = true;
            UpdateSearchPlaceholder();
        }

        /// <summary>
        /// Posting at ApplicationIdle runs the focus change only after higher-priority pending
        /// dispatcher work, such as layout and rendering, has been processed.
        /// </summary>
        private void QueueScannerFocus()
        {
            Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                new Action(FocusScannerInput));
        }

        /// <summary>
        /// Marks entry active, sets the window's logical focus and keyboard focus, and selects all
        /// text. The next typed or scanned input then replaces the previous search instead of
        /// appending to it.
        /// </summary>
        private void FocusScannerInput()
        {
            if (SearchTextBox == null)
                return;
            searchEntryActive = true;
            UpdateSearchPlaceholder();
            FocusManager.SetFocusedElement(this, SearchTextBox);
            SearchTextBox.Focus();
            Keyboard.Focus(SearchTextBox);
            SearchTextBox.SelectAll();
        }

        /// <summary>
        /// Starts from an empty box, so ScannerSearchIsReady can be true right after this call.
        /// </summary>
        internal void ActivateScannerSearchForTest()
        {
            SearchTextBox.Clear();
            FocusScannerInput();
        }

        /// <summary>
        /// Ready means empty text with the placeholder collapsed. FocusScannerInput arranges this
        /// by setting searchEntryActive.
        /// </summary>
        internal bool ScannerSearchIsReady =>
            SearchTextBox.Text.Length == 0 &&
            searchPlaceholder.Visibility == Visibility.Collapsed;

        /// <summary>
        /// Counts as focused when keyboard focus is inside the box or the box is the window's
        /// logical focus.
        /// </summary>
        internal bool ScannerSearchHasKeyboardFocus =>
            SearchTextBox != null &&
            (SearchTextBox.IsKeyboardFocusWithin || ReferenceEquals(FocusManager.GetFocusedElement(this), SearchTextBox));

        internal bool ScannerVisualIsVisible => scannerPlate != null && scannerPlate.Visibility == Visibility.Visible;

        /// <summary>
        /// Builds a plain filter button; StyleFilterButton supplies its colours.
        /// </summary>
        private static Button FilterButton(string text)
        {
            return new Button
            {
                Content = text,
                Width = 118,
                Height = 40,
                FontSize = 10,
                FontWeight = System.Windows.FontWeights.Bold
            };
        }

        /// <summary>
        /// Changing the filter restyles the buttons and refilters the grid; the search text is
        /// kept.
        /// </summary>
        private void SetStockFilter(string value)
        {
            stockFilter = value;
            UpdateFilterButtons();
            RefreshProducts();
        }

        private void UpdateFilterButtons()
        {
            StyleFilterButton(allFilterButton, stockFilter == "All");
            StyleFilterButton(lowFilterButton, stockFilter == "Low");
            StyleFilterButton(outFilterButton, stockFilter == "Out");
        }

        /// <summary>
        /// The selected button uses brand brushes and white text; the others use panel, line and
        /// ink brushes. Resource references follow resource changes. Null buttons are skipped,
        /// since ConfigureInterface may have built none.
        /// </summary>
        private static void StyleFilterButton(Button? button, bool selected)
        {
            if (button == null)
                return;
            button.SetResourceReference(Control.BackgroundProperty, selected ? "BrandButtonBrush" : "PanelBrush");
            button.SetResourceReference(Control.BorderBrushProperty, selected ? "BrandBrush" : "LineBrush");
            if (selected)
                button.Foreground = System.Windows.Media.Brushes.White;
            else
                button.SetResourceReference(Control.ForegroundProperty, "InkBrush");
        }

        private void RefreshProducts()
        {
            // Every product is read. The totals below use this full list, so they ignore both the
            // search and the stock filter.
            var allProducts = repository.GetProducts(null, false);
            IEnumerable<Product> filtered = allProducts;
            // The search text is trimmed, and blank text applies no search filter. Names match
            // case-insensitively under the current culture and barcodes by ordinal
            // case-insensitive comparison. A null name or barcode is treated as empty.
            string search = (SearchTextBox.Text ?? string.Empty).Trim();
            if (search.Length > 0)
            {
                filtered = filtered.Where(product =>
                    (product.Name ?? string.Empty).IndexOf(search, StringComparison.CurrentCultureIgnoreCase) >= 0 ||
                    (product.Barcode ?? string.Empty).IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0);
            }

            // The Low filter excludes zero and negative stock, while the low stock total below
            // counts them. Example: threshold 5 and quantities 0, 3 and 8. Low shows one product,
            // Out shows one, and the low stock total is 2.
            if (stockFilter == "Low")
                filtered = filtered.Where(product => product.Quantity > 0 && product.Quantity <= AppSettingsService.Current.LowStockThreshold);
            else if (stockFilter == "Out")
                filtered = filtered.Where(product => product.Quantity <= 0);

            // The deferred query runs once here, and the grid receives a new list.
            var products = filtered.ToList();
            ProductsDataGrid.ItemsSource = products;
            ProductsEmptyPanel.Visibility = products.Count == 0
                ? Visibility.Visible
                : Visibility.Collapsed;
            // The empty-result title depends on the filter. The help line asks the user to change
            // the search only when there is search text.
            if (products.Count == 0)
            {
                EmptyTitleText.Text = stockFilter == "Out"
                    ? UiLocalizationService.T("NoOutOfStockProducts")
                    : stockFilter == "Low"
                        ? UiLocalizationService.T("NoLowStockProducts")
                        : UiLocalizationService.T("ProductsNotFound");
                EmptyHelpText.Text = search.Length > 0
                    ? UiLocalizationService.T("ChangeSearchText")
                    : UiLocalizationService.T("ChooseFilterOrAddProduct");
            }
            InventoryProductsText.Text = allProducts.Count.ToString();
            // Example: prices 10 and 2.5 with quantities 3 and 4 give 7 units and a value of 40,
            // formatted by FormatMoney. Negative quantities lower both totals.
            InventoryUnitsText.Text = allProducts.Sum(product => product.Quantity).ToString();
            InventoryLowStockText.Text = allProducts.Count(product =>
                product.Quantity <= AppSettingsService.Current.LowStockThreshold).ToString();
            InventoryValueText.Text = AppSettingsService.FormatMoney(allProducts.Sum(product => product.Price * product.Quantity));
            // Called last because the grid's items were just replaced, which can change the
            // selection.
            UpdateProductActions();
        }

        /// <summary>
        /// Opens AddProductWindow owned by this window. Add and Insert pass null; for an existing
        /// row a copy is passed, so edits in the dialog never touch the grid's own object.
        /// </summary>
        private void EditProduct(Product? selected)
        {
            if (WorkstationService.IsOwnerMirror || WorkstationService.IsSharedCashier)
                return;
            // null! silences the nullable warning, so the dialog receives null when adding.
            Product toEdit = selected == null
                ? null!
                : new Product
                {
                    Id = selected.Id,
                    Name = selected.Name,
                    Barcode = selected.Barcode,
                    Price = selected.Price,
                    Quantity = selected.Quantity
                };

            var window = new AddProductWindow(toEdit)
            {
                Owner = this
            };

            // A cancelled dialog or a null SavedProduct changes nothing here.
            if (window.ShowDialog() != true || window.SavedProduct == null)
                return;

            // The grid is reread before queueing, so it shows the repository state even if
            // queueing throws. In that case a notice with the exception text appears instead of an
            // error.
            RefreshProducts();
            try
            {
                if (SharedPosService.IsEnabled)
                {
                    // With shared POS on, the saved product is queued for upload and a non-forced
                    // sync is requested.
                    OfflineInventoryQueueService.EnqueueUpsert(window.SavedProduct);
                    CloudSyncService.RequestSync(force: false);
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(this, UiLocalizationService.T("ProductSavedLocallyCloudPending") + "\r\n\r\n" + exception.Message,
                    AppSettingsService.ProgramName, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void DeleteSelected()
        {
            if (WorkstationService.IsOwnerMirror || WorkstationService.IsSharedCashier)
                return;
            Product selected = ProductsDataGrid.SelectedItem as Product;
            if (selected == null)
                return;

            // The confirmation names the product, and any answer but Yes cancels.
            if (MessageBox.Show(this, "Удалить товар \"" + selected.Name + "\"?", AppSettingsService.ProgramName, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            try
            {
                // The cloud delete is queued first. If queueing throws, nothing is deleted, so the
                // product stays in the cloud and here alike; if the local delete throws, the
                // favourite entry is kept.
                if (SharedPosService.IsEnabled)
                {
                    OfflineInventoryQueueService.EnqueueDelete(selected.Id);
                    CloudSyncService.RequestSync(force: false);
                }
                repository.DeleteProduct(selected.Id);
                // The favourite entry is removed only after the local delete has returned without
                // throwing.
                AppSettingsService.RemoveFavoriteProduct(selected.Id);
                RefreshProducts();
            }
            catch (Exception exception)
            {
                // An exception from queueing, deleting, removing the favourite or refreshing ends
                // here, with a message saying the product was not deleted.
                MessageBox.Show(this, exception.Message + "\r\nТовар не удалён.", AppSettingsService.ProgramName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Saves a ZIP backup to a file the user picks. The suggested name carries a local
        /// timestamp in yyyyMMdd_HHmmss form, so such names sort by time.
        /// </summary>
        private void Backup()
        {
            var dialog = new SaveFileDialog
            {
                Filter = "ZIP (*.zip)|*.zip",
                FileName = "welnovan_backup_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".zip"
            };

            // ShowDialog returns false or null on cancel, and only true continues.
            if (dialog.ShowDialog(this) != true)
                return;

            try
            {
                BackupService.CreateBackup(dialog.FileName);
                MessageBox.Show(this, "Резервная копия создана.", AppSettingsService.ProgramName, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception exception)
            {
                MessageBox.Show(this, exception.Message, AppSettingsService.ProgramName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Restores from a chosen ZIP after a second confirmation, then rereads the grid. If the
        /// restore throws, the exception text is shown and the grid is not reread.
        /// </summary>
        private void Restore()
        {
            var dialog = new OpenFileDialog
            {
                Filter = "ZIP (*.zip)|*.zip"
            };

            if (dialog.ShowDialog(this) != true)
                return;

            if (MessageBox.Show(this, "Восстановить базу из этой копии?", AppSettingsService.ProgramName, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return;

            try
            {
                BackupService.Restore(dialog.FileName);
                RefreshProducts();
            }
            catch (Exception exception)
            {
                MessageBox.Show(this, exception.Message, AppSettingsService.ProgramName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
