/*
 * Builds a settings dialog whose XAML layout is extended and rearranged in code. The constructor
 * first fills the XAML controls from AppSettingsService.Current. It then inserts extra panels
 * (cloud quick-connect, receipt brand and logo, change calculator, receipt printer, backup), moves
 * theme, language and currency to the top, and wraps the language and currency combo boxes in
 * search boxes. Toggles, theme, language, printer test and cloud controls persist as soon as they
 * are used. Name, address, logo, sliders and the rest are written by SaveValues, which runs from
 * the close button or before an update is installed. Most inserted panels find their host by
 * walking root Border → Grid → second child ScrollViewer → StackPanel, and they do nothing when
 * that shape is not found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using AlnoNor.Services;

namespace AlnoNor.Views
{
    public sealed partial class SettingsWindow : Window
    {
        /// <summary>
        /// Created by InsertCloudConnectionAction and left null when the cloud section's host panel
        /// cannot be found. ImportCloudConnection is only attached to the button when the button
        /// exists.
        /// </summary>
        private Button cloudImportButton;
        /// <summary>
        /// Receipt brand name box created by InsertBrandSection. SaveValues reads it directly, so
        /// saving depends on that section having found its host.
        /// </summary>
        private TextBox programNameBox;
        /// <summary>
        /// Address box from InsertBrandSection. SaveValues treats a null box as an empty address.
        /// </summary>
        private TextBox storeAddressBox;
        /// <summary>
        /// Re-entrancy flag for the two-way copy between programNameBox and StoreNameTextBox. While
        /// it is true, a TextChanged raised by the copy itself is ignored, so the two handlers do
        /// not keep triggering each other.
        /// </summary>
        private bool synchronizingBrandName;
        /// <summary>
        /// Logo choice not yet saved. It starts as AppSettingsService.LogoPath, becomes the picked
        /// file path, or becomes an empty string after Remove. Only SaveValues turns it into a
        /// stored setting.
        /// </summary>
        private string pendingLogoPath;
        private Image logoPreview;
        private TextBlock logoStatusText;
        /// <summary>
        /// Status line in the backup panel, overwritten with the result of the last create or
        /// restore.
        /// </summary>
        private TextBlock backupStatusText;
        private Button backupCreateButton;
        private Button backupRestoreButton;
        /// <summary>
        /// Created in InsertChangeCalculatorSection. That method must run before
        /// ApplyCompactToggleStyle and AttachEvents, because both use this toggle without a null
        /// check.
        /// </summary>
        private CheckBox changeCalculatorToggle;
        private ComboBox printerComboBox;
        private ComboBox paperWidthComboBox;
        private TextBlock printerStatusText;
        /// <summary>
        /// Language search parts, stored by InsertPreferenceSearch when its language flag is true.
        /// The test members use them to drive and inspect the search.
        /// </summary>
        private TextBox languageSearchTextBox;
        private TextBlock languageSearchPlaceholder;
        private Border languageSearchBorder;
        private UIElement languageSearchClear;
        private StackPanel languageSearchControls;
        /// <summary>
        /// Currency counterparts of the language search parts, stored when InsertPreferenceSearch
        /// is called with false.
        /// </summary>
        private TextBox currencySearchTextBox;
        private TextBlock currencySearchPlaceholder;
        private Border currencySearchBorder;
        private UIElement currencySearchClear;
        private StackPanel currencySearchControls;
        /// <summary>
        /// Full, unfiltered choice lists. The combo boxes receive new filtered lists from FindAll,
        /// so these stay the source for every later query.
        /// </summary>
        private List<LanguageChoice> allLanguageChoices;
        private List<CurrencyChoice> allCurrencyChoices;

        /// <summary>
        /// Item in the language combo box. Language is the value saved to settings, and SearchTerms
        /// holds extra names so a query typed in another language can still find the entry.
        /// </summary>
        private sealed class LanguageChoice
        {
            public string Label { get; set; }
            public string Language { get; set; }
            public string SearchTerms { get; set; }
            /// <summary>
            /// A blank query matches every entry. Otherwise the trimmed query is looked for as a
            /// case-insensitive substring of the label and search terms (current culture) or of the
            /// code (ordinal). For example, "английский" appears only in the English entry's search
            /// terms, so it alone remains.
            /// </summary>
            public bool Matches(string query)
            {
                if (string.IsNullOrWhiteSpace(query)) return true;
                var value = query.Trim();
                return (Label ?? string.Empty).IndexOf(value, StringComparison.CurrentCultureIgnoreCase) >= 0 ||
                       (Language ?? string.Empty).IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0 ||
                       (SearchTerms ?? string.Empty).IndexOf(value, StringComparison.CurrentCultureIgnoreCase) >= 0;
            }
            /// <summary>
            /// Text the combo box shows for this item when no display path or template is used.
            /// </summary>
            public override string ToString()
            {
                return Label ?? string.Empty;
            }
        }

        /// <summary>
        /// Item in the currency combo box. Its visible text comes from ToString, which computes the
        /// localized display name from the code on each call.
        /// </summary>
        private sealed class CurrencyChoice
        {
            public string Label { get; set; }
            public string Currency { get; set; }
            public override string ToString()
            {
                return UiLocalizationService.CurrencyDisplayName(Currency);
            }
        }

        /// <summary>
        /// Printer item. An empty PrinterName marks the automatic entry, and RefreshPrinterList
        /// sets SelectedValuePath to PrinterName.
        /// </summary>
        private sealed class PrinterChoice
        {
            public string Label { get; set; }
            public string PrinterName { get; set; }
            public override string ToString()
            {
                return Label ?? string.Empty;
            }
        }

        /// <summary>
        /// Paper width item. WidthMm 0 is the automatic choice. The label is resolved from LabelKey
        /// each time ToString is called.
        /// </summary>
        private sealed class PaperWidthChoice
        {
            public string LabelKey { get; set; }
            public int WidthMm { get; set; }
            public override string ToString()
            {
                return UiLocalizationService.T(LabelKey);
            }
        }

        /// <summary>
        /// The order of these calls matters. LocalizeAndLoad fills the XAML controls before
        /// AttachEvents, so those first assignments trigger no saves. InsertChangeCalculatorSection
        /// creates changeCalculatorToggle before ApplyCompactToggleStyle and AttachEvents use it.
        /// The insert and move calls together set the final section order, traced at
        /// MovePrimaryPreferencesUp and InsertBackupSection.
        /// </summary>
        public SettingsWindow()
        {
            InitializeComponent();
            WorkspaceWindowService.Apply(this);
            Title = AppSettingsService.ProgramName + " — Настройки";
            LocalizeAndLoad();
            InsertCloudConnectionAction();
            InsertBrandSection();
            MovePrimaryPreferencesUp();
            InsertPreferenceSearches();
            InsertChangeCalculatorSection();
            InsertPrinterSection();
            InsertBackupSection();
            ApplyCompactToggleStyle();
            AttachEvents();
            // The service event is static, so the Closed handler removes the subscription;
            // otherwise the service would keep calling into a closed window.
            CloudSyncService.StatusChanged += CloudSyncStatusChanged;
            Closed += (_, __) => CloudSyncService.StatusChanged -= CloudSyncStatusChanged;
            Loaded += delegate
            {
                // NaN width with Stretch lets the close button fill its container instead of
                // keeping a fixed XAML width.
                CloseButton.Width = double.NaN;
                CloseButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                // Focus is queued at ContextIdle so it lands after loading work is done. Because
                // the search boxes start non-focusable, the initial focus goes to the close button
                // and both search placeholders stay visible.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate
                {
                    CloseButton.Focus();
                    Keyboard.Focus(CloseButton);
                }));
            };
        }

        /// <summary>
        /// Test helper. It does nothing when the quick-connect panel was never inserted.
        /// </summary>
        public void ScrollCloudConnectionIntoViewForTest()
        {
            if (cloudImportButton != null)
                cloudImportButton.BringIntoView();
        }

        /// <summary>
        /// Sets the fixed and localized texts, copies current settings into the XAML controls,
        /// builds the language and currency lists, hides the discount section and customizes the
        /// header logo. It runs before AttachEvents, so none of these assignments save anything.
        /// </summary>
        private void LocalizeAndLoad()
        {
            TitleText.Text = "Настройки";
            SubtitleText.Text = "Настройте рабочее место и параметры магазина";
            StoreNameTitleText.Text = UiLocalizationService.T("ReceiptCompanyName");
            StoreNameHelpText.Text = UiLocalizationService.T("ReceiptCompanyNameHelp");
            StoreNameTextBox.Text = AppSettingsService.Current.StoreName;
            ProStatusTitleText.Text = "Состояние системы";
            ProStatusHelpText.Text = "Версия, резервные копии и состояние системы";
            ProVersionLabelText.Text = "Версия";
            // The version label is the service's version string with a "v" prefix.
            ProVersionValueText.Text = "v" + OnlineUpdateService.CurrentVersion;
            ProBackupLabelText.Text = "Резерв";
            // Summary cell for automatic backup. SaveQuickPreferences rewrites it later with
            // localized text.
            ProBackupValueText.Text = AppSettingsService.Current.AutoBackupEnabled ? "Готов" : "Выключен";
            ProCloudLabelText.Text = "Облако";
            ProCloudValueText.Text = UiLocalizationService.T("CloudNotConnected");
            ProLogsLabelText.Text = "Журнал";
            ProLogsValueText.Text = "Активен";
            UpdatesTitleText.Text = "Обновления";
            UpdatesHelpText.Text = "Безопасная установка новой версии";
            UpdatesStatusText.Text = UiLocalizationService.T("OnlineUpdateStatus");
            CheckUpdatesButton.Content = "Проверить";
            AdminPinTitleText.Text = "PIN администратора";
            AdminPinHelpText.Text = "Защита склада, отчётов и настроек";
            AdminPinStatusText.Text = "Не установлен";
            AdminPinNewLabelText.Text = "Новый PIN";
            AdminPinConfirmLabelText.Text = "Повторите PIN";
            SaveAdminPinButton.Content = "Сохранить PIN";
            ClearAdminPinButton.Content = "Отключить PIN";
            SaveAdminPinButton.IsEnabled = false;
            ClearAdminPinButton.IsEnabled = false;
            LicenseTitleText.Text = UiLocalizationService.T("License");
            LicenseHelpText.Text = UiLocalizationService.T("LocalLicenseHelp");
            MachineCodeLabelText.Text = UiLocalizationService.T("MachineCode");
            CopyMachineCodeButton.Content = UiLocalizationService.T("CopyCode");
            ActivationKeyLabelText.Text = UiLocalizationService.T("ActivationKey");
            ActivateLicenseButton.Content = UiLocalizationService.T("Activate");
            ActivationKeyTextBox.IsEnabled = true;
            ActivateLicenseButton.IsEnabled = true;
            // Besides the status line, this call also fills MachineCodeTextBox, which the copy
            // button reads.
            UpdateLicenseStatus();
            CloudSyncTitleText.Text = UiLocalizationService.T("OwnerCloudPanel");
            CloudSyncHelpText.Text = UiLocalizationService.T("CloudSalesHelp");
            CloudEndpointLabelText.Text = UiLocalizationService.T("SyncAddress");
            CloudStoreCodeLabelText.Text = UiLocalizationService.T("StoreCode");
            CloudSecretLabelText.Text = UiLocalizationService.T("CashierSecret");
            SyncNowButton.Content = UiLocalizationService.T("Synchronize");
            CloudSyncToggle.IsChecked = AppSettingsService.Current.CloudSyncEnabled;
            CloudSyncToggle.IsEnabled = true;
            CloudEndpointTextBox.Text = AppSettingsService.Current.CloudSyncEndpoint ?? string.Empty;
            CloudStoreCodeTextBox.Text = AppSettingsService.Current.CloudStoreCode ?? string.Empty;
            // Null settings become empty strings so the boxes never hold null before
            // SaveCloudConfiguration reads them.
            CloudSecretPasswordBox.Password = AppSettingsService.Current.CloudSyncSecret ?? string.Empty;
            CloudEndpointTextBox.IsEnabled = true;
            CloudStoreCodeTextBox.IsEnabled = true;
            CloudSecretPasswordBox.IsEnabled = true;
            // The service is asked to refresh before UpdateCloudStatus reads
            // CloudSyncService.Status.
            CloudSyncService.RefreshStatus();
            UpdateCloudStatus();
            ThemeTitleText.Text = "Режим интерфейса";
            ThemeHelpText.Text = "Выберите светлое или полноценное тёмное оформление";
            DarkThemeButton.IsEnabled = true;
            UpdateThemeButtons();

            LanguageTitleText.Text = "Язык";
            LanguageHelpText.Text = "Язык интерфейса";
            // Ten fixed entries in display order. The selection is matched by code, and the label
            // and search terms serve only for display and searching.
            allLanguageChoices = new List<LanguageChoice>
            {
                new LanguageChoice { Label = "RU  Русский", Language = "Ru", SearchTerms = "русский russian russisch russe ruso russo rus dili орыс" },
                new LanguageChoice { Label = "UZ  O'zbekcha", Language = "Uz", SearchTerms = "o'zbekcha uzbek uzbekistan узбекский özbek" },
                new LanguageChoice { Label = "EN  English", Language = "En", SearchTerms = "english английский ingliz anglais englisch inglés inglese" },
                new LanguageChoice { Label = "TR  Türkçe", Language = "Tr", SearchTerms = "türkçe turkish турецкий turk" },
                new LanguageChoice { Label = "DE  Deutsch", Language = "De", SearchTerms = "deutsch german немецкий allemand alemán tedesco" },
                new LanguageChoice { Label = "FR  Français", Language = "Fr", SearchTerms = "français french французский fransız" },
                new LanguageChoice { Label = "ES  Español", Language = "Es", SearchTerms = "español spanish испанский ispanyol" },
                new LanguageChoice { Label = "IT  Italiano", Language = "It", SearchTerms = "italiano italian итальянский italy" },
                new LanguageChoice { Label = "AZ  Azərbaycanca", Language = "Az", SearchTerms = "azərbaycanca azerbaijani азербайджанский" },
                new LanguageChoice { Label = "KK  Қазақша", Language = "Kk", SearchTerms = "қазақша kazakh казахский qazaq" }
            };
            LanguageComboBox.ItemsSource = allLanguageChoices;
            // When the saved language matches no entry, SelectedIndex stays -1 and the first entry
            // is chosen instead.
            LanguageComboBox.SelectedValue = AppSettingsService.Current.Language;
            if (LanguageComboBox.SelectedIndex < 0) LanguageComboBox.SelectedIndex = 0;

            CurrencyTitleText.Text = "Валюта";
            CurrencyHelpText.Text = "Формат отображения денежных сумм";
            // One choice per catalog entry, in catalog order. CurrencySearchValidForTest compares
            // the list count with CurrencyCatalogService.All.Count.
            allCurrencyChoices = new List<CurrencyChoice>();
            foreach (var definition in CurrencyCatalogService.All)
                allCurrencyChoices.Add(new CurrencyChoice { Currency = definition.Code });
            // An empty DisplayMemberPath with no item template makes the combo box show each
            // CurrencyChoice's ToString, which is the localized currency name.
            CurrencyComboBox.DisplayMemberPath = string.Empty;
            CurrencyComboBox.ItemsSource = allCurrencyChoices;
            CurrencyComboBox.MaxDropDownHeight = 360;
            // Type-to-select is set here, but InsertPreferenceSearch turns it off again so typing
            // goes to the search box.
            CurrencyComboBox.IsTextSearchEnabled = true;
            // An unknown saved currency falls back to the first catalog entry.
            CurrencyComboBox.SelectedValue = AppSettingsService.Current.Currency;
            if (CurrencyComboBox.SelectedIndex < 0) CurrencyComboBox.SelectedIndex = 0;

            LowStockThresholdTitleText.Text = "Порог низкого остатка";
            LowStockThresholdHelpText.Text = "Уровень предупреждения для товаров";
            // Slider and label start from the same setting. The ValueChanged handlers in
            // AttachEvents keep the label in step afterwards.
            LowStockThresholdSlider.Value = AppSettingsService.Current.LowStockThreshold;
            LowStockThresholdValueText.Text = AppSettingsService.Current.LowStockThreshold.ToString();

            MaxDiscountTitleText.Text = "Максимальная скидка";
            MaxDiscountHelpText.Text = "Ограничение скидки для кассира";
            MaxDiscountSlider.Value = AppSettingsService.Current.MaxDiscountPercent;
            MaxDiscountValueText.Text = AppSettingsService.Current.MaxDiscountPercent + "%";
            // The discount section is collapsed, but its slider was loaded above and SaveValues
            // still writes its value.
            HidePercentageDiscountSetting();

            AutoBackupTitleText.Text = "Автоматические резервные копии";
            AutoBackupHelpText.Text = "Ежедневная защитная копия базы магазина";
            AutoBackupToggle.IsChecked = AppSettingsService.Current.AutoBackupEnabled;

            ReceiptTitleText.Text = "Чек после продажи";
            ReceiptHelpText.Text = "Показать готовый чек после оплаты";
            ReceiptToggle.IsChecked = AppSettingsService.Current.ShowReceiptAfterSale;

            ScannerAutoFocusTitleText.Text = "Автофокус сканера";
            ScannerAutoFocusHelpText.Text = "Возвращаться к полю штрихкода после действий";
            ScannerAutoFocusToggle.IsChecked = AppSettingsService.Current.ScannerAutoFocus;

            // The close button gets a bold white text block, so its caption keeps white regardless
            // of theme brushes.
            CloseButton.Content = WhiteButtonText("ГОТОВО");

            // Clears any Tag set in XAML on these buttons.
            CheckUpdatesButton.Tag = null;
            SaveAdminPinButton.Tag = null;
            ClearAdminPinButton.Tag = null;
            CopyMachineCodeButton.Tag = null;
            ActivateLicenseButton.Tag = null;
            SyncNowButton.Tag = null;
            CloseButton.Tag = null;

            // True when the program name equals the built-in name, ignoring case. This decides
            // whether the default header logo stays visible.
            bool defaultBrand = string.Equals(AppSettingsService.ProgramName, "ALNONOR", StringComparison.OrdinalIgnoreCase);
            // The first child of TitleText's parent panel is treated as the header logo host. If a
            // brand logo loads, the host's template is dropped and its content becomes the image
            // on a white rounded border. Otherwise the original logo is shown only for the
            // built-in name and collapsed for any other name.
            var logoParent = TitleText.Parent as Panel;
            if (logoParent != null && logoParent.Children.Count > 0)
            {
                var logo = logoParent.Children[0] as ContentControl;
                var brandLogo = BrandVisualService.LoadLogo();
                if (logo != null && brandLogo != null)
                {
                    logo.ContentTemplate = null;
                    logo.Content = new Border
                    {
                        Background = Brushes.White,
                        CornerRadius = new CornerRadius(9),
                        Padding = new Thickness(8, 4, 8, 4),
                        Child = new Image { Source = brandLogo, Stretch = Stretch.Uniform }
                    };
                    logo.Visibility = Visibility.Visible;
                }
                else if (logo != null)
                {
                    logo.Visibility = defaultBrand ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Walks up three levels from CloudSyncTitleText (StackPanel, Grid, StackPanel) and returns
        /// quietly if any level has another type. The quick-connect card goes in as the second
        /// child of that outer StackPanel.
        /// </summary>
        private void InsertCloudConnectionAction()
        {
            var header = CloudSyncTitleText == null ? null : CloudSyncTitleText.Parent as StackPanel;
            var grid = header == null ? null : header.Parent as Grid;
            var parent = grid == null ? null : grid.Parent as StackPanel;
            if (parent == null) return;

            var panel = new Border
            {
                Margin = new Thickness(0, 13, 0, 1),
                Padding = new Thickness(12),
                BorderThickness = new Thickness(1.5),
                CornerRadius = new CornerRadius(11)
            };
            // Resource references rather than fixed brushes let the card recolor when
            // PremiumThemeService.Apply swaps theme resources.
            panel.SetResourceReference(Border.BackgroundProperty, "PanelBrush");
            panel.SetResourceReference(Border.BorderBrushProperty, "BrandBrush");
            // Three columns: star-sized text, a 14-pixel gap and a 220-pixel action button.
            var content = new Grid();
            content.ColumnDefinitions.Add(new ColumnDefinition());
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(14) });
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(220) });
            var text = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            var title = new TextBlock { Text = UiLocalizationService.T("CloudQuickConnectTitle"), FontSize = 14, FontWeight = FontWeights.SemiBold };
            title.SetResourceReference(TextBlock.ForegroundProperty, "InkBrush");
            var help = new TextBlock { Text = UiLocalizationService.T("CloudQuickConnectHelp"), FontSize = 12, Margin = new Thickness(0, 3, 0, 0), TextWrapping = TextWrapping.Wrap };
            help.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
            text.Children.Add(title); text.Children.Add(help);
            content.Children.Add(text);
            cloudImportButton = new Button { Content = WhiteButtonText(UiLocalizationService.T("CloudQuickConnectAction")), Height = 40 };
            cloudImportButton.Style = TryFindResource("Ultra3DButton") as Style;
            cloudImportButton.SetResourceReference(Control.BackgroundProperty, "BrandButtonBrush");
            cloudImportButton.Foreground = Brushes.White;
            cloudImportButton.Click += ImportCloudConnection;
            Grid.SetColumn(cloudImportButton, 2);
            content.Children.Add(cloudImportButton);
            panel.Child = content;
            // Index 1 puts the card after the first child of the cloud section's StackPanel.
            parent.Children.Insert(1, panel);
        }

        /// <summary>
        /// Imports a connection file, shows the resulting settings, turns sync on and runs one
        /// sync. It reports either success or the reason for failure in a message box.
        /// </summary>
        private async void ImportCloudConnection(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Title = "Выберите файл подключения RENTERO SHOP", Filter = "Подключение RENTERO SHOP (*.svcloud)|*.svcloud|Файл JSON (*.json)|*.json" };
            // Cancelling the file dialog changes nothing.
            if (dialog.ShowDialog(this) != true) return;
            // The button stays disabled during import and sync, and the finally block re-enables
            // it on success, failure or exception.
            cloudImportButton.IsEnabled = false;
            try
            {
                // After Import the boxes are refilled from AppSettingsService.Current, not from
                // the package, so they show whatever the settings hold after the import.
                var package = CloudConnectionService.Import(dialog.FileName);
                CloudEndpointTextBox.Text = AppSettingsService.Current.CloudSyncEndpoint;
                CloudStoreCodeTextBox.Text = AppSettingsService.Current.CloudStoreCode;
                CloudSecretPasswordBox.Password = AppSettingsService.Current.CloudSyncSecret;
                StoreNameTextBox.Text = AppSettingsService.Current.StoreName;
                // Setting IsChecked to true raises Checked only when the box was unchecked. That
                // handler calls SaveCloudConfiguration with the values just written into the
                // boxes.
                CloudSyncToggle.IsChecked = true;
                CloudStatusText.Text = "Подключаем магазин к облаку…";
                // The awaited sync frees the UI thread. CloudStatusText shows the in-progress text
                // until UpdateCloudStatus replaces it.
                bool synced = await CloudSyncService.SyncNowAsync(true);
                UpdateCloudStatus();
                // A failed sync becomes an exception, so the catch block shows this text as a
                // warning. The connection values above stay applied.
                if (!synced) throw new InvalidOperationException("Подключение сохранено, но сейчас нет связи с облаком. Проверьте интернет и нажмите «Синхронизировать».");
                // A null store name in the package falls back to the store name in settings.
                MessageBox.Show(this, "Облако магазина «" + (package.StoreName ?? AppSettingsService.Current.StoreName) + "» подключено. Продажи и склад будут синхронизироваться автоматически.", AppSettingsService.ProgramName, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, AppSettingsService.ProgramName, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally { cloudImportButton.IsEnabled = true; }
        }

        /// <summary>
        /// Builds the brand card with the program name field, store address and logo row, and
        /// inserts it at index 0 of the sections panel. MovePrimaryPreferencesUp later pushes it
        /// below the theme, language and currency sections.
        /// </summary>
        private void InsertBrandSection()
        {
            var root = Content as Border;
            var grid = root == null ? null : root.Child as Grid;
            var scroll = grid != null && grid.Children.Count > 1 ? grid.Children[1] as ScrollViewer : null;
            var parent = scroll == null ? null : scroll.Content as StackPanel;
            if (parent == null) return;

            var panel = new Border
            {
                Padding = new Thickness(16),
                Margin = new Thickness(0, 0, 0, 12),
                BorderThickness = new Thickness(1.5),
                CornerRadius = new CornerRadius(12)
            };
            panel.SetResourceReference(Border.BackgroundProperty, "InputBrush");
            panel.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            var content = new StackPanel();
            var headerGrid = new Grid { Margin = new Thickness(0,0,0,14) };
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition());
            var headerText = new StackPanel();
            var headline = new TextBlock { Text = UiLocalizationService.T("ReceiptCompanyName"), FontSize = 16, FontWeight = FontWeights.SemiBold };
            headline.SetResourceReference(TextBlock.ForegroundProperty, "InkBrush");
            headerText.Children.Add(headline);
            var helper = new TextBlock { Text = UiLocalizationService.T("ReceiptCompanyNameHelp"), FontSize = 13, Margin = new Thickness(0,3,0,0), TextWrapping = TextWrapping.Wrap };
            helper.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
            headerText.Children.Add(helper);
            headerGrid.Children.Add(headerText);
            content.Children.Add(headerGrid);

            var nameRow = new Grid();
            nameRow.ColumnDefinitions.Add(new ColumnDefinition());
            // Program name box, limited to 42 characters and filled with ReceiptBrandName. The out
            // parameter stores it in programNameBox.
            var nameField = Field(UiLocalizationService.T("ReceiptCompanyName"), out programNameBox, AppSettingsService.ReceiptBrandName, 42);
            nameRow.Children.Add(nameField);
            content.Children.Add(nameRow);
            // The two-way copy is wired only when the XAML store name box exists. That box is
            // first set to ReceiptBrandName so both boxes start equal, which
            // ReceiptBrandSettingsValidForTest checks.
            if (StoreNameTextBox != null)
            {
                StoreNameTextBox.Text = AppSettingsService.ReceiptBrandName;
                // Example: typing in programNameBox sets the flag and copies the text.
                // StoreNameTextBox's handler then sees the flag and returns, and the flag is
                // cleared.
                programNameBox.TextChanged += delegate
                {
                    if (synchronizingBrandName) return;
                    synchronizingBrandName = true;
                    StoreNameTextBox.Text = programNameBox.Text;
                    synchronizingBrandName = false;
                };
                StoreNameTextBox.TextChanged += delegate
                {
                    if (synchronizingBrandName) return;
                    synchronizingBrandName = true;
                    programNameBox.Text = StoreNameTextBox.Text;
                    synchronizingBrandName = false;
                };
            }

            var addressPanel = new StackPanel { Margin = new Thickness(0, 16, 0, 0) };
            var addressTitle = new TextBlock { Text = UiLocalizationService.T("StoreAddress"), FontSize = 14, FontWeight = FontWeights.SemiBold };
            addressTitle.SetResourceReference(TextBlock.ForegroundProperty, "InkBrush");
            var addressHelp = new TextBlock { Text = UiLocalizationService.T("StoreAddressHelp"), FontSize = 12, Margin = new Thickness(0, 3, 0, 7), TextWrapping = TextWrapping.Wrap };
            addressHelp.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
            // Address box with a 180-character limit, starting empty when no address is stored.
            storeAddressBox = new TextBox { Text = AppSettingsService.Current.StoreAddress ?? string.Empty, Height = 42, MaxLength = 180, FontSize = 14, Padding = new Thickness(11,0,11,0), VerticalContentAlignment = VerticalAlignment.Center };
            addressPanel.Children.Add(addressTitle); addressPanel.Children.Add(addressHelp); addressPanel.Children.Add(storeAddressBox);
            content.Children.Add(addressPanel);

            // Five columns: description and preview, a 14-pixel gap, a 160-pixel choose button, a
            // 10-pixel gap and a 112-pixel remove button.
            var logoGrid = new Grid { Margin = new Thickness(0,16,0,0) };
            logoGrid.ColumnDefinitions.Add(new ColumnDefinition());
            logoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(14) });
            logoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(160) });
            logoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
            logoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(112) });
            var logoText = new StackPanel();
            var logoLabel = new TextBlock { Text = UiLocalizationService.T("ProgramLogo"), FontSize = 14, FontWeight = FontWeights.SemiBold };
            logoLabel.SetResourceReference(TextBlock.ForegroundProperty, "InkBrush");
            logoText.Children.Add(logoLabel);
            logoStatusText = new TextBlock { FontSize = 12, Margin = new Thickness(0,4,0,0), TextTrimming = TextTrimming.CharacterEllipsis };
            logoStatusText.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
            logoText.Children.Add(logoStatusText);
            // Preview capped at 150×42 with uniform stretch. UpdateLogoPreview collapses it when
            // no image loads.
            logoPreview = new Image { Width = 150, Height = 42, Stretch = Stretch.Uniform, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, Margin = new Thickness(0,8,0,0) };
            logoText.Children.Add(logoPreview);
            logoGrid.Children.Add(logoText);

            var chooseLogo = new Button { Content = WhiteButtonText(UiLocalizationService.T("ChooseLogo")), Height = 38 };
            chooseLogo.Style = TryFindResource("Ultra3DButton") as Style;
            chooseLogo.SetResourceReference(Control.BackgroundProperty, "BrandButtonBrush");
            chooseLogo.Foreground = Brushes.White;
            chooseLogo.Click += (_,__) => SelectLogo();
            Grid.SetColumn(chooseLogo, 2);
            logoGrid.Children.Add(chooseLogo);

            var clearText = new TextBlock { Text = "Удалить", FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center };
            clearText.SetResourceReference(TextBlock.ForegroundProperty, "SlateButtonTextBrush");
            var clear = new Button { Content = clearText, Height = 38 };
            clear.Style = TryFindResource("Ultra3DButton") as Style;
            clear.SetResourceReference(Control.BackgroundProperty, "SlateButtonBrush");
            clear.SetResourceReference(Control.ForegroundProperty, "SlateButtonTextBrush");
            // Remove only empties pendingLogoPath and refreshes the preview. The stored logo
            // changes when SaveValues writes an empty LogoPath.
            clear.Click += delegate { pendingLogoPath = string.Empty; UpdateLogoPreview(); };
            Grid.SetColumn(clear, 4);
            logoGrid.Children.Add(clear);
            content.Children.Add(logoGrid);

            panel.Child = content;
            parent.Children.Insert(0, panel);
            // The pending path is set after the preview controls exist, because UpdateLogoPreview
            // returns early while they are null.
            pendingLogoPath = AppSettingsService.LogoPath;
            UpdateLogoPreview();
        }

        /// <summary>
        /// Adds the backup card with create and restore buttons. The constructor runs it after the
        /// other inserts.
        /// </summary>
        private void InsertBackupSection()
        {
            var root = Content as Border;
            var grid = root == null ? null : root.Child as Grid;
            var scroll = grid != null && grid.Children.Count > 1 ? grid.Children[1] as ScrollViewer : null;
            var sections = scroll == null ? null : scroll.Content as StackPanel;
            if (sections == null) return;

            var panel = new Border
            {
                Padding = new Thickness(16),
                Margin = new Thickness(0, 0, 0, 12),
                BorderThickness = new Thickness(1.5),
                CornerRadius = new CornerRadius(12)
            };
            panel.SetResourceReference(Border.BackgroundProperty, "InputBrush");
            panel.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            var content = new StackPanel();
            var header = new TextBlock { Text = UiLocalizationService.T("DataProtectionTitle"), FontSize = 16, FontWeight = FontWeights.SemiBold };
            header.SetResourceReference(TextBlock.ForegroundProperty, "InkBrush");
            var help = new TextBlock { Text = UiLocalizationService.T("DataProtectionHelp"), FontSize = 13, Margin = new Thickness(0,3,0,0), TextWrapping = TextWrapping.Wrap };
            help.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
            backupStatusText = new TextBlock { Text = UiLocalizationService.T("BackupStatusReady"), FontSize = 12, Margin = new Thickness(0,8,0,0), TextWrapping = TextWrapping.Wrap };
            backupStatusText.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
            content.Children.Add(header);
            content.Children.Add(help);
            content.Children.Add(backupStatusText);

            var actions = new Grid { Margin = new Thickness(0,13,0,0) };
            actions.ColumnDefinitions.Add(new ColumnDefinition());
            actions.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12) });
            actions.ColumnDefinitions.Add(new ColumnDefinition());
            backupCreateButton = new Button { Content = WhiteButtonText(UiLocalizationService.T("SaveBackup")), Height = 42 };
            backupCreateButton.Foreground = Brushes.White;
            backupCreateButton.SetResourceReference(Control.BackgroundProperty, "BrandButtonBrush");
            backupCreateButton.Click += (_,__) => CreateBackupFromSettings();
            actions.Children.Add(backupCreateButton);
            backupRestoreButton = new Button { Content = UiLocalizationService.T("Restore"), Height = 42 };
            backupRestoreButton.SetResourceReference(Control.BackgroundProperty, "InputBrush");
            backupRestoreButton.SetResourceReference(Control.ForegroundProperty, "InkBrush");
            backupRestoreButton.SetResourceReference(Control.BorderBrushProperty, "LineBrush");
            // These later references replace the background and foreground references set two
            // lines above, so the slate brushes are the ones that apply.
            backupRestoreButton.SetResourceReference(Control.BackgroundProperty, "SlateButtonBrush");
            backupRestoreButton.SetResourceReference(Control.ForegroundProperty, "SlateButtonTextBrush");
            backupRestoreButton.Click += (_,__) => RestoreBackupFromSettings();
            Grid.SetColumn(backupRestoreButton, 2);
            actions.Children.Add(backupRestoreButton);
            content.Children.Add(actions);

            panel.Child = content;
            // Trace: the brand card went in at 0, then theme, language and currency were moved to
            // 0–2. Index 3 therefore places backup right after currency and before the brand card.
            // Math.Min keeps the index valid when there are fewer children; with two children the
            // card is appended.
            sections.Children.Insert(Math.Min(3, sections.Children.Count), panel);
        }

        /// <summary>
        /// Builds the receipt printer card with a printer list, a paper width list, a status line,
        /// and refresh and test-print buttons, then fills the printer list.
        /// </summary>
        private void InsertPrinterSection()
        {
            var root = Content as Border;
            var grid = root == null ? null : root.Child as Grid;
            var scroll = grid != null && grid.Children.Count > 1 ? grid.Children[1] as ScrollViewer : null;
            var sections = scroll == null ? null : scroll.Content as StackPanel;
            if (sections == null) return;

            var panel = new Border
            {
                Padding = new Thickness(16),
                Margin = new Thickness(0, 0, 0, 12),
                BorderThickness = new Thickness(1.5),
                CornerRadius = new CornerRadius(12)
            };
            panel.SetResourceReference(Border.BackgroundProperty, "InputBrush");
            panel.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            var content = new StackPanel();
            var header = new TextBlock { Text = UiLocalizationService.T("ReceiptPrinterTitle"), FontSize = 16, FontWeight = FontWeights.SemiBold };
            header.SetResourceReference(TextBlock.ForegroundProperty, "InkBrush");
            var help = new TextBlock { Text = UiLocalizationService.T("ReceiptPrinterHelp"), FontSize = 13, Margin = new Thickness(0,3,0,12), TextWrapping = TextWrapping.Wrap };
            help.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
            content.Children.Add(header);
            content.Children.Add(help);

            var row = new Grid();
            // The printer column takes two thirds and the paper column one third of the width,
            // with a 12-pixel gap between them.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var printerField = new StackPanel();
            printerField.Children.Add(FieldLabel(UiLocalizationService.T("PrinterSelection")));
            printerComboBox = new ComboBox { Height = 42, VerticalContentAlignment = VerticalAlignment.Center };
            printerField.Children.Add(printerComboBox);
            row.Children.Add(printerField);
            var paperField = new StackPanel();
            paperField.Children.Add(FieldLabel(UiLocalizationService.T("ReceiptPaperWidth")));
            paperWidthComboBox = new ComboBox { Height = 42, VerticalContentAlignment = VerticalAlignment.Center };
            // Four paper choices. A width of 0 is the automatic entry, and 210 is the A4 width.
            paperWidthComboBox.ItemsSource = new List<PaperWidthChoice>
            {
                new PaperWidthChoice { LabelKey = "PaperAutomatic", WidthMm = 0 },
                new PaperWidthChoice { LabelKey = "Paper58", WidthMm = 58 },
                new PaperWidthChoice { LabelKey = "Paper80", WidthMm = 80 },
                new PaperWidthChoice { LabelKey = "PaperA4", WidthMm = 210 }
            };
            // With SelectedValuePath set to WidthMm, the saved integer selects the matching entry.
            // An unknown width falls back to the first, automatic, entry.
            paperWidthComboBox.SelectedValuePath = "WidthMm";
            paperWidthComboBox.SelectedValue = AppSettingsService.Current.ReceiptPaperWidthMm;
            if (paperWidthComboBox.SelectedIndex < 0) paperWidthComboBox.SelectedIndex = 0;
            paperField.Children.Add(paperWidthComboBox);
            Grid.SetColumn(paperField, 2);
            row.Children.Add(paperField);
            content.Children.Add(row);

            var actions = new Grid { Margin = new Thickness(0,12,0,0) };
            actions.ColumnDefinitions.Add(new ColumnDefinition());
            actions.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12) });
            actions.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(160) });
            actions.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
            actions.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(160) });
            printerStatusText = new TextBlock { VerticalAlignment = VerticalAlignment.Center, FontSize = 12, TextWrapping = TextWrapping.Wrap };
            printerStatusText.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
            actions.Children.Add(printerStatusText);
            var refresh = new Button { Content = UiLocalizationService.T("RefreshPrinters"), Height = 40 };
            refresh.SetResourceReference(Control.BackgroundProperty, "InputBrush");
            refresh.SetResourceReference(Control.ForegroundProperty, "InkBrush");
            refresh.SetResourceReference(Control.BorderBrushProperty, "LineBrush");
            refresh.Click += (_,__) => RefreshPrinterList();
            Grid.SetColumn(refresh, 2);
            actions.Children.Add(refresh);
            var test = new Button { Content = UiLocalizationService.T("TestPrint"), Height = 40 };
            test.SetResourceReference(Control.BackgroundProperty, "SlateButtonBrush");
            test.SetResourceReference(Control.ForegroundProperty, "SlateButtonTextBrush");
            test.Click += PrintTestReceipt;
            Grid.SetColumn(test, 4);
            actions.Children.Add(test);
            content.Children.Add(actions);

            panel.Child = content;
            // The card goes directly after the receipt section. InsertChangeCalculatorSection
            // already inserted there, so this card ends up between the receipt section and the
            // change calculator card. Without a receipt section it is appended at the end.
            var receiptSection = FindSection(sections, ReceiptToggle);
            int insertIndex = receiptSection == null ? sections.Children.Count : sections.Children.IndexOf(receiptSection) + 1;
            sections.Children.Insert(insertIndex, panel);
            // Filled immediately so the saved printer is selected when the window opens.
            RefreshPrinterList();
        }

        /// <summary>
        /// Rebuilds the printer list from the installed printers and reselects the saved printer.
        /// The refresh button calls it again to pick up newly installed printers.
        /// </summary>
        private void RefreshPrinterList()
        {
            // The printer card may not have been built, in which case there is nothing to fill.
            if (printerComboBox == null) return;
            string saved = AppSettingsService.Current.ReceiptPrinterName ?? string.Empty;
            var choices = new List<PrinterChoice>();
            // The first entry, with an empty name, is the automatic system printer.
            choices.Add(new PrinterChoice { Label = UiLocalizationService.T("SystemPrinterAutomatic"), PrinterName = string.Empty });
            foreach (var name in PrinterConfigurationService.GetInstalledPrinterNames())
                choices.Add(new PrinterChoice { Label = name, PrinterName = name });
            // A saved printer that is not installed is kept by appending it with a not-connected
            // suffix, so the selection survives. The name comparison ignores case.
            if (!string.IsNullOrWhiteSpace(saved) && !choices.Exists(item => string.Equals(item.PrinterName, saved, StringComparison.CurrentCultureIgnoreCase)))
                choices.Add(new PrinterChoice { Label = saved + " — " + UiLocalizationService.T("NotConnected"), PrinterName = saved });
            printerComboBox.ItemsSource = choices;
            printerComboBox.SelectedValuePath = "PrinterName";
            printerComboBox.SelectedValue = saved;
            // If the saved value matches nothing, the automatic entry is selected.
            if (printerComboBox.SelectedIndex < 0) printerComboBox.SelectedIndex = 0;
            // The count leaves out only the automatic entry. With two installed printers the list
            // has 3 items and "{0}" becomes 2. With only the automatic entry, the no-printers text
            // is shown.
            printerStatusText.Text = choices.Count > 1
                ? UiLocalizationService.T("PrintersFound").Replace("{0}", (choices.Count - 1).ToString())
                : UiLocalizationService.T("NoPrintersFound");
        }

        /// <summary>
        /// Saves the current printer and paper choice first, then opens a modal receipt window
        /// owned by this dialog. The sample receipt has one item, quantity 1 at 1000, with subtotal
        /// and total 1000.
        /// </summary>
        private void PrintTestReceipt(object sender, RoutedEventArgs e)
        {
            SavePrinterPreferences();
            var data = new ReceiptData
            {
                Number = "TEST-PRINT", Date = DateTime.Now, PaymentType = "Cash",
                Items = new List<ReceiptItem> { new ReceiptItem { Name = UiLocalizationService.T("TestProduct"), Quantity = 1, Price = 1000, Amount = 1000 } },
                Subtotal = 1000, Total = 1000
            };
            var window = new ReceiptWindow(data);
            window.Owner = this;
            window.ShowDialog();
        }

        /// <summary>
        /// Writes the selected printer and paper width and saves settings. It does nothing when the
        /// printer card was never built.
        /// </summary>
        private void SavePrinterPreferences()
        {
            if (printerComboBox == null || paperWidthComboBox == null) return;
            // Convert.ToString of a null selection gives an empty string, which stores the
            // automatic printer.
            AppSettingsService.Current.ReceiptPrinterName = Convert.ToString(printerComboBox.SelectedValue) ?? string.Empty;
            int width;
            // A selection that does not parse as an integer stores 0, the automatic width.
            if (!int.TryParse(Convert.ToString(paperWidthComboBox.SelectedValue), out width)) width = 0;
            AppSettingsService.Current.ReceiptPaperWidthMm = width;
            AppSettingsService.Save();
        }

        /// <summary>
        /// Asks for a ZIP path in the backup directory, suggesting a name stamped with the current
        /// date and time. It creates the backup and reports the outcome both in the status line and
        /// in a message box.
        /// </summary>
        private void CreateBackupFromSettings()
        {
            var dialog = new SaveFileDialog
            {
                Title = UiLocalizationService.T("SaveBackup"),
                Filter = "ZIP (*.zip)|*.zip",
                InitialDirectory = DataStorageService.BackupDirectory,
                FileName = "welnovan_backup_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".zip"
            };
            if (dialog.ShowDialog(this) != true) return;
            try
            {
                BackupService.CreateBackup(dialog.FileName);
                // The localized pattern goes through string.Format, so its "{0}" receives the
                // chosen file path.
                backupStatusText.Text = string.Format(UiLocalizationService.T("BackupCreated"), dialog.FileName);
                MessageBox.Show(this, backupStatusText.Text, AppSettingsService.ProgramName, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Any failure is shown as an error, and the status line keeps its previous text.
                MessageBox.Show(this, ex.Message, AppSettingsService.ProgramName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Restores from a chosen ZIP only after an explicit Yes. Success updates the status line
        /// with the restart text. A failure shows the exception message and leaves the status line
        /// unchanged.
        /// </summary>
        private void RestoreBackupFromSettings()
        {
            var dialog = new OpenFileDialog
            {
                Title = UiLocalizationService.T("Restore"),
                Filter = "ZIP (*.zip)|*.zip",
                InitialDirectory = DataStorageService.BackupDirectory
            };
            if (dialog.ShowDialog(this) != true) return;
            if (MessageBox.Show(this, UiLocalizationService.T("RestoreConfirm"), AppSettingsService.ProgramName, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return;
            try
            {
                BackupService.Restore(dialog.FileName);
                backupStatusText.Text = UiLocalizationService.T("RestoreCompletedRestart");
                MessageBox.Show(this, backupStatusText.Text, AppSettingsService.ProgramName, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, AppSettingsService.ProgramName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Wires every handler. It is called only after all sections exist and have their initial
        /// values, so the setup itself triggers none of these saves.
        /// </summary>
        private void AttachEvents()
        {
            // The "0" format rounds the label to a whole number, matching the integer SaveValues
            // stores.
            LowStockThresholdSlider.ValueChanged += (_,__) => LowStockThresholdValueText.Text = LowStockThresholdSlider.Value.ToString("0");
            MaxDiscountSlider.ValueChanged += (_,__) => MaxDiscountValueText.Text = MaxDiscountSlider.Value.ToString("0") + "%";
            CheckUpdatesButton.Click += CheckOnlineUpdates;
            CopyMachineCodeButton.Click += (_,__) => Clipboard.SetText(MachineCodeTextBox.Text);
            ActivateLicenseButton.Click += ActivateLicense;
            // Checking or unchecking sync saves the cloud configuration from the current boxes at
            // once.
            CloudSyncToggle.Checked += (_,__) => SaveCloudConfiguration();
            CloudSyncToggle.Unchecked += (_,__) => SaveCloudConfiguration();
            SyncNowButton.Click += SynchronizeNow;
            LightThemeButton.Click += (_,__) => ApplyTheme("Light");
            DarkThemeButton.Click += (_,__) => ApplyTheme("Dark");
            // Each toggle's Checked and Unchecked events call SaveQuickPreferences, which writes
            // all four toggles, not only the one that changed.
            AutoBackupToggle.Checked += (_,__) => SaveQuickPreferences();
            AutoBackupToggle.Unchecked += (_,__) => SaveQuickPreferences();
            ReceiptToggle.Checked += (_,__) => SaveQuickPreferences();
            ReceiptToggle.Unchecked += (_,__) => SaveQuickPreferences();
            changeCalculatorToggle.Checked += (_,__) => SaveQuickPreferences();
            changeCalculatorToggle.Unchecked += (_,__) => SaveQuickPreferences();
            ScannerAutoFocusToggle.Checked += (_,__) => SaveQuickPreferences();
            ScannerAutoFocusToggle.Unchecked += (_,__) => SaveQuickPreferences();
            // Saves the language as soon as the selection changes, then refreshes theme captions
            // and search placeholders in the new language. It reruns both filters and applies the
            // language to open windows. An empty selection, such as when a search filters out the
            // current choice, returns early, so searching alone never clears the saved language.
            LanguageComboBox.SelectionChanged += delegate
            {
                string language = Convert.ToString(LanguageComboBox.SelectedValue);
                if (string.IsNullOrWhiteSpace(language)) return;
                AppSettingsService.Current.Language = language;
                AppSettingsService.Save();
                UpdateThemeButtons();
                UpdatePreferenceSearchLocalization();
                // The new language is passed as the preferred value so the rebuilt list keeps it
                // selected.
                ApplyLanguageFilter(language);
                ApplyCurrencyFilter();
                UiLocalizationService.ApplyOpenWindows();
            };
            // SaveAndClose closes the dialog only when SaveValues accepts the input.
            CloseButton.Click += (_,__) => SaveAndClose();
        }

        /// <summary>
        /// Checks for an update and, after the user agrees, saves the settings, downloads the
        /// installer, makes a safety backup, starts the updater and ends the process. Each step
        /// first writes its own status line.
        /// </summary>
        private async void CheckOnlineUpdates(object sender, RoutedEventArgs e)
        {
            CheckUpdatesButton.IsEnabled = false;
            CheckUpdatesButton.Content = UiLocalizationService.T("CheckingUpdates");
            UpdatesStatusText.Text = UiLocalizationService.T("CheckingUpdatesStatus");
            bool installerStarted = false;
            try
            {
                var manifest = await OnlineUpdateService.CheckAsync();
                // When the manifest is not newer, the current version is reported and the method
                // returns. The finally block restores the button.
                if (!OnlineUpdateService.IsNewer(manifest))
                {
                    UpdatesStatusText.Text = UiLocalizationService.T("CurrentLocalVersion").Replace("{0}", OnlineUpdateService.CurrentVersion);
                    MessageBox.Show(this, UpdatesStatusText.Text, AppSettingsService.ProgramName, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                UpdatesStatusText.Text = UiLocalizationService.T("UpdateAvailablePattern").Replace("{0}", manifest.Version);
                // Empty release notes are replaced by a default localized text.
                string notes = string.IsNullOrWhiteSpace(manifest.ReleaseNotes) ? UiLocalizationService.T("UpdateDefaultNotes") : manifest.ReleaseNotes.Trim();
                string question = UiLocalizationService.T("InstallUpdateQuestionPattern").Replace("{0}", manifest.Version).Replace("{1}", notes) +
                                  Environment.NewLine + Environment.NewLine + UiLocalizationService.T("UpdateDataSafetyNote");
                // Any answer other than Yes stops here without saving or downloading.
                if (MessageBox.Show(this, question, UiLocalizationService.T("UpdateAvailableTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return;
                // The settings are saved before the download so entries made in this dialog are
                // not lost when the process exits. If SaveValues rejects the input, such as a
                // blank name, the update stops.
                if (!SaveValues())
                    return;
                UpdatesStatusText.Text = UiLocalizationService.T("DownloadingUpdate");
                string installer = await OnlineUpdateService.DownloadAsync(manifest);
                UpdatesStatusText.Text = UiLocalizationService.T("CreatingUpdateBackup");
                OnlineUpdateService.CreateSafetyBackup();
                UpdatesStatusText.Text = UiLocalizationService.T("PreparingUpdateRestart");
                OnlineUpdateService.LaunchUpdater(installer);
                // The flag is set before shutdown so the finally block leaves the button disabled
                // while the process ends.
                installerStarted = true;
                // Shutdown is followed by Environment.Exit(0), which ends the process immediately.
                Application.Current.Shutdown();
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                // The message of an InvalidDataException is shown as is. Every other exception is
                // replaced by a generic connection message.
                string message = ex is InvalidDataException ? ex.Message : UiLocalizationService.T("UpdateCheckFailedInternet");
                UpdatesStatusText.Text = UiLocalizationService.T("UpdateCheckFailed");
                MessageBox.Show(this, UpdatesStatusText.Text + Environment.NewLine + Environment.NewLine + message, AppSettingsService.ProgramName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                if (!installerStarted)
                {
                    CheckUpdatesButton.IsEnabled = true;
                    CheckUpdatesButton.Content = UiLocalizationService.T("Check");
                }
            }
        }

        /// <summary>
        /// Builds one Style with a fixed 42×24 size, no focus rectangle and the compact template,
        /// and shares that same instance across all five toggles.
        /// </summary>
        private void ApplyCompactToggleStyle()
        {
            var style = new Style(typeof(CheckBox));
            style.Setters.Add(new Setter(WidthProperty, 42.0));
            style.Setters.Add(new Setter(HeightProperty, 24.0));
            style.Setters.Add(new Setter(MinWidthProperty, 42.0));
            style.Setters.Add(new Setter(MinHeightProperty, 24.0));
            // A null FocusVisualStyle removes the dashed focus rectangle around the toggle.
            style.Setters.Add(new Setter(FocusVisualStyleProperty, null));
            style.Setters.Add(new Setter(TemplateProperty, CompactToggleTemplate()));
            CloudSyncToggle.Style = style;
            AutoBackupToggle.Style = style;
            ReceiptToggle.Style = style;
            changeCalculatorToggle.Style = style;
            ScannerAutoFocusToggle.Style = style;
        }

        /// <summary>
        /// Draws the CheckBox as a track with a sliding thumb. The template has no content
        /// presenter, so any CheckBox content is not shown.
        /// </summary>
        private static ControlTemplate CompactToggleTemplate()
        {
            var template = new ControlTemplate(typeof(CheckBox));
            var root = new FrameworkElementFactory(typeof(Grid));
            root.SetValue(WidthProperty, 42.0);
            root.SetValue(HeightProperty, 24.0);
            var track = new FrameworkElementFactory(typeof(Border));
            track.Name = "ToggleTrack";
            track.SetValue(Border.CornerRadiusProperty, new CornerRadius(12));
            track.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            // DynamicResourceExtension values keep the track bound to theme resources, so
            // switching themes recolors existing toggles.
            track.SetValue(Border.BackgroundProperty, new DynamicResourceExtension("InputBrush"));
            track.SetValue(Border.BorderBrushProperty, new DynamicResourceExtension("LineBrush"));
            root.AppendChild(track);
            var thumb = new FrameworkElementFactory(typeof(Border));
            thumb.Name = "ToggleThumb";
            thumb.SetValue(WidthProperty, 18.0);
            thumb.SetValue(HeightProperty, 18.0);
            thumb.SetValue(MarginProperty, new Thickness(3));
            // The thumb starts on the left. The checked trigger moves it to the right and turns it
            // white.
            thumb.SetValue(HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Left);
            thumb.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            thumb.SetValue(Border.CornerRadiusProperty, new CornerRadius(9));
            thumb.SetValue(Border.BackgroundProperty, new DynamicResourceExtension("MutedBrush"));
            root.AppendChild(thumb);
            template.VisualTree = root;
            // The setters name their targets, ToggleTrack and ToggleThumb, so one trigger restyles
            // both parts of the template.
            var checkedTrigger = new Trigger { Property = CheckBox.IsCheckedProperty, Value = true };
            checkedTrigger.Setters.Add(new Setter(Border.BackgroundProperty, new DynamicResourceExtension("BrandButtonBrush"), "ToggleTrack"));
            checkedTrigger.Setters.Add(new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("BrandBrush"), "ToggleTrack"));
            checkedTrigger.Setters.Add(new Setter(HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Right, "ToggleThumb"));
            checkedTrigger.Setters.Add(new Setter(Border.BackgroundProperty, Brushes.White, "ToggleThumb"));
            template.Triggers.Add(checkedTrigger);
            // A disabled toggle is drawn at 42% opacity.
            var disabled = new Trigger { Property = IsEnabledProperty, Value = false };
            disabled.Setters.Add(new Setter(OpacityProperty, 0.42));
            template.Triggers.Add(disabled);
            return template;
        }

        /// <summary>
        /// Copies all four toggle states into settings, saves them and refreshes the backup summary
        /// cell. An unchecked or indeterminate toggle counts as false.
        /// </summary>
        private void SaveQuickPreferences()
        {
            var settings = AppSettingsService.Current;
            settings.AutoBackupEnabled = AutoBackupToggle.IsChecked == true;
            settings.ShowReceiptAfterSale = ReceiptToggle.IsChecked == true;
            settings.UseChangeCalculator = changeCalculatorToggle.IsChecked == true;
            settings.ScannerAutoFocus = ScannerAutoFocusToggle.IsChecked == true;
            AppSettingsService.Save();
            if (ProBackupValueText != null)
                ProBackupValueText.Text = settings.AutoBackupEnabled ? UiLocalizationService.T("Ready") : UiLocalizationService.T("Disabled");
        }

        /// <summary>
        /// Checks that the four preference toggles kept the compact size. The shared style sets
        /// 42×24, which these limits accept.
        /// </summary>
        internal bool CompactTogglesValidForTest
        {
            get
            {
                return AutoBackupToggle.Width <= 42 && AutoBackupToggle.Height <= 24 &&
                       ReceiptToggle.Width <= 42 && ReceiptToggle.Height <= 24 &&
                       changeCalculatorToggle.Width <= 42 && changeCalculatorToggle.Height <= 24 &&
                       ScannerAutoFocusToggle.Width <= 42 && ScannerAutoFocusToggle.Height <= 24;
            }
        }

        /// <summary>
        /// True only when both backup buttons were created and are visible.
        /// </summary>
        internal bool BackupControlsAvailableForTest
        {
            get
            {
                return backupCreateButton != null && backupRestoreButton != null &&
                       backupCreateButton.Visibility == Visibility.Visible && backupRestoreButton.Visibility == Visibility.Visible;
            }
        }

        /// <summary>
        /// Setting false and then true makes sure the Checked event fires, and so a save happens,
        /// even if the toggle was already checked.
        /// </summary>
        internal void EnableReceiptImmediatelyForTest()
        {
            ReceiptToggle.IsChecked = false;
            ReceiptToggle.IsChecked = true;
        }

        /// <summary>
        /// Returns whether the stored setting now equals the requested value. If the toggle already
        /// had that value no event fires, but the comparison still passes when the setting matches.
        /// </summary>
        internal bool SetChangeCalculatorForTest(bool enabled)
        {
            changeCalculatorToggle.IsChecked = enabled;
            return AppSettingsService.Current.UseChangeCalculator == enabled;
        }

        /// <summary>
        /// Scrolls the main settings ScrollViewer to its end, when the expected layout is present.
        /// </summary>
        internal void ScrollPreferencesToEndForTest()
        {
            var root = Content as Border;
            var grid = root == null ? null : root.Child as Grid;
            var scroll = grid != null && grid.Children.Count > 1 ? grid.Children[1] as ScrollViewer : null;
            if (scroll != null) scroll.ScrollToEnd();
        }

        /// <summary>
        /// Moves the theme, language and currency sections to the top in that order. Example: with
        /// [brand, A, theme, B, language, currency], the three are removed and reinserted at 0, 1
        /// and 2, giving [theme, language, currency, brand, A, B].
        /// </summary>
        private void MovePrimaryPreferencesUp()
        {
            var root = Content as Border;
            var grid = root == null ? null : root.Child as Grid;
            var scroll = grid != null && grid.Children.Count > 1 ? grid.Children[1] as ScrollViewer : null;
            var sections = scroll == null ? null : scroll.Content as StackPanel;
            if (sections == null) return;
            var themeSection = FindSection(sections, LightThemeButton);
            var languageSection = FindSection(sections, LanguageComboBox);
            var currencySection = FindSection(sections, CurrencyComboBox);
            // Sections that were not found are null and skipped, so the ones that were found still
            // move up without gaps.
            UIElement[] primary = new UIElement[] { themeSection, languageSection, currencySection };
            foreach (var section in primary)
                if (section != null && sections.Children.Contains(section)) sections.Children.Remove(section);
            int insertIndex = 0;
            foreach (var section in primary)
                if (section != null) sections.Children.Insert(insertIndex++, section);
        }

        /// <summary>
        /// Language first, then currency. The placeholder texts are set only after both search
        /// boxes exist.
        /// </summary>
        private void InsertPreferenceSearches()
        {
            InsertPreferenceSearch(LanguageComboBox, true);
            InsertPreferenceSearch(CurrencyComboBox, false);
            UpdatePreferenceSearchLocalization();
        }

        /// <summary>
        /// Takes the combo box out of its grid and puts a stack in the same row and column spans.
        /// The stack holds a search bar (icon, text box, placeholder, clear button) above the combo
        /// box. The flag decides which set of fields receives the new parts and which filter the
        /// text box drives.
        /// </summary>
        private void InsertPreferenceSearch(ComboBox comboBox, bool language)
        {
            var grid = comboBox == null ? null : comboBox.Parent as Grid;
            if (grid == null) return;
            // Attached grid values stay on the element after Remove, which is why row and row span
            // can still be read after the combo box leaves the grid.
            int column = Grid.GetColumn(comboBox);
            int columnSpan = Grid.GetColumnSpan(comboBox);
            grid.Children.Remove(comboBox);
            int row = Grid.GetRow(comboBox);
            int rowSpan = Grid.GetRowSpan(comboBox);
            // A fixed 300-pixel stack aligned right. PreferenceSearchInteractionValidForTest
            // expects at least 250 pixels of width.
            var stack = new StackPanel { Width = 300, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(stack, column); Grid.SetColumnSpan(stack, columnSpan); Grid.SetRow(stack, row); Grid.SetRowSpan(stack, rowSpan);
            var searchBorder = new Border { Height = 38, Padding = new Thickness(10, 0, 6, 0), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(10), Cursor = Cursors.IBeam };
            searchBorder.SetResourceReference(Border.BackgroundProperty, "InputBrush");
            searchBorder.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            var innerGrid = new Grid();
            // Inner columns: 25 pixels for the icon, star width for the text, and 28 pixels for
            // the clear button.
            innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25) });
            innerGrid.ColumnDefinitions.Add(new ColumnDefinition());
            innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28) });
            // The icon glyph comes from the Segoe MDL2 Assets font. It is not hit-testable, so
            // clicks on it reach the border handler.
            var icon = new TextBlock { Text = "\uE721", FontFamily = new FontFamily("Segoe MDL2 Assets"), FontSize = 14, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, IsHitTestVisible = false };
            icon.SetResourceReference(TextBlock.ForegroundProperty, "BrandBrush");
            innerGrid.Children.Add(icon);
            // The text box starts non-focusable so initial window focus cannot land in it. The
            // border's mouse handler makes it focusable on the first click. Its flat template
            // removes the standard TextBox chrome.
            var searchBox = new TextBox { Height = 36, Padding = new Thickness(0), FontSize = 14, FontWeight = FontWeights.SemiBold, VerticalContentAlignment = VerticalAlignment.Center, BorderThickness = new Thickness(0), Background = Brushes.Transparent, Focusable = false, IsTabStop = false, Cursor = Cursors.IBeam, Template = FlatSearchTextBoxTemplate() };
            searchBox.SetResourceReference(Control.ForegroundProperty, "InkBrush");
            Grid.SetColumn(searchBox, 1);
            innerGrid.Children.Add(searchBox);
            // The placeholder sits over the text column and ignores the mouse, so clicks pass
            // through to the search bar.
            var placeholder = new TextBlock { Margin = new Thickness(1,0,2,0), FontSize = 12.5, VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis, IsHitTestVisible = false };
            placeholder.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
            Grid.SetColumn(placeholder, 1);
            innerGrid.Children.Add(placeholder);
            var clearMark = new TextBlock { Text = "×", FontSize = 20, FontWeight = FontWeights.SemiBold, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            clearMark.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
            // The clear button stays collapsed until the search box has non-blank text.
            var clearHost = new Border { Width = 26, Height = 26, CornerRadius = new CornerRadius(8), Cursor = System.Windows.Input.Cursors.Hand, Visibility = Visibility.Collapsed, Child = clearMark };
            clearHost.SetResourceReference(Border.BackgroundProperty, "PanelBrush");
            Grid.SetColumn(clearHost, 2);
            innerGrid.Children.Add(clearHost);
            searchBorder.Child = innerGrid;
            // NaN width lets the combo box stretch to the 300-pixel stack. Its 40-pixel height,
            // the 6-pixel gap and the 38-pixel search bar total 84 pixels of height.
            comboBox.Width = double.NaN;
            comboBox.Height = 40;
            comboBox.FontSize = 14;
            comboBox.FontWeight = FontWeights.SemiBold;
            comboBox.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            comboBox.MaxDropDownHeight = 320;

            comboBox.Margin = new Thickness(0, 6, 0, 0);
            // Type-to-select is turned off so keystrokes are handled by the search box and not by
            // the combo box.
            comboBox.IsTextSearchEnabled = false;
            stack.Children.Add(searchBorder);
            stack.Children.Add(comboBox);
            grid.Children.Add(stack);
            if (language)
            {
                languageSearchTextBox = searchBox;
                languageSearchPlaceholder = placeholder;
                languageSearchBorder = searchBorder;
                languageSearchClear = clearHost;
                languageSearchControls = stack;
            }
            else
            {
                currencySearchTextBox = searchBox;
                currencySearchPlaceholder = placeholder;
                currencySearchBorder = searchBorder;
                currencySearchClear = clearHost;
                currencySearchControls = stack;
            }
            // A click anywhere on the bar except the clear button makes the text box focusable and
            // focuses it, unless it already has focus.
            searchBorder.PreviewMouseLeftButtonDown += (sender, args) =>
            {
                if (!clearHost.IsMouseOver && !searchBox.IsKeyboardFocusWithin)
                {
                    searchBox.Focusable = true;
                    searchBox.Focus();
                    System.Windows.Input.Keyboard.Focus(searchBox);
                }
            };
            // When focused, the placeholder hides and the border switches to the brand brush at
            // 1.5 pixels.
            searchBox.GotKeyboardFocus += (_, __) =>
            {
                placeholder.Visibility = Visibility.Collapsed;
                searchBorder.SetResourceReference(Border.BorderBrushProperty, "BrandBrush");
                searchBorder.BorderThickness = new Thickness(1.5);
            };
            // When focus leaves, the placeholder returns only if the box is blank, and the border
            // goes back to the line brush at 1 pixel.
            searchBox.LostKeyboardFocus += (_, __) =>
            {
                placeholder.Visibility = string.IsNullOrWhiteSpace(searchBox.Text) ? Visibility.Visible : Visibility.Collapsed;
                searchBorder.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
                searchBorder.BorderThickness = new Thickness(1);
            };
            // Each edit updates the placeholder and clear button, reruns the matching filter and
            // closes any open drop-down. The placeholder stays hidden while the box has focus,
            // even when the box is empty.
            searchBox.TextChanged += (_, __) =>
            {
                bool empty = string.IsNullOrWhiteSpace(searchBox.Text);
                placeholder.Visibility = empty && !searchBox.IsKeyboardFocusWithin ? Visibility.Visible : Visibility.Collapsed;
                clearHost.Visibility = empty ? Visibility.Collapsed : Visibility.Visible;
                if (language) ApplyLanguageFilter(); else ApplyCurrencyFilter();
                comboBox.IsDropDownOpen = false;
            };
            // Escape clears the query. Marking it handled stops the key from travelling further.
            searchBox.PreviewKeyDown += (sender, args) =>
            {
                if (args.Key == Key.Escape) { searchBox.Clear(); args.Handled = true; }
            };
            // The clear button empties the query, which refilters to the full list, and then gives
            // focus back to the text box.
            clearHost.MouseLeftButtonDown += (_, __) => { searchBox.Clear(); searchBox.Focus(); };
        }

        /// <summary>
        /// A minimal TextBox template with just a transparent ScrollViewer named PART_ContentHost.
        /// TextBox needs that name to host its editable text, and the scroll bars are hidden.
        /// </summary>
        private static ControlTemplate FlatSearchTextBoxTemplate()
        {
            var template = new ControlTemplate(typeof(TextBox));
            var scroll = new FrameworkElementFactory(typeof(ScrollViewer));
            scroll.Name = "PART_ContentHost";
            scroll.SetValue(Control.BackgroundProperty, Brushes.Transparent);
            scroll.SetValue(Control.BorderThicknessProperty, new Thickness(0));
            scroll.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Hidden);
            scroll.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Hidden);
            template.VisualTree = scroll;
            return template;
        }

        /// <summary>
        /// Called when the search bars are created and again after each language change, so the
        /// placeholder texts follow the interface language. Missing bars are skipped.
        /// </summary>
        private void UpdatePreferenceSearchLocalization()
        {
            if (languageSearchPlaceholder != null) languageSearchPlaceholder.Text = UiLocalizationService.T("LanguageSearchPlaceholder");
            if (currencySearchPlaceholder != null) currencySearchPlaceholder.Text = UiLocalizationService.T("CurrencySearchPlaceholder");
        }

        /// <summary>
        /// Rebuilds the language list from the current query and keeps a sensible selection. One
        /// match is selected automatically. Otherwise the preferred or current code stays selected
        /// if it is still listed, and the selection is cleared if it is not. Example: "English"
        /// leaves only the English entry, which becomes selected; an empty query restores all ten
        /// and reselects the current code.
        /// </summary>
        private void ApplyLanguageFilter(string preferredLanguage = null)
        {
            if (LanguageComboBox == null || allLanguageChoices == null) return;
            // A preferred code passed in wins over the combo box's current value. This lets the
            // change handler keep the language it has just saved.
            string selected = string.IsNullOrWhiteSpace(preferredLanguage)
                ? Convert.ToString(LanguageComboBox.SelectedValue)
                : preferredLanguage;
            // When neither is available, for example after a filter cleared the selection, the
            // saved setting is used.
            if (string.IsNullOrWhiteSpace(selected)) selected = AppSettingsService.Current.Language;
            string query = languageSearchTextBox == null ? string.Empty : languageSearchTextBox.Text;
            var filtered = allLanguageChoices.FindAll(choice => choice.Matches(query));
            // A new filtered list replaces ItemsSource, which resets the selection. The
            // SelectionChanged handler ignores the empty value produced at that moment.
            LanguageComboBox.ItemsSource = filtered;
            if (filtered.Count == 1)
            {
                // Selecting the single match raises SelectionChanged, and that handler saves the
                // language immediately.
                LanguageComboBox.SelectedIndex = 0;
            }
            else if (filtered.Any(item => string.Equals(item.Language, selected, StringComparison.OrdinalIgnoreCase)))
            {
                LanguageComboBox.SelectedValue = selected;
            }
            else
            {
                // With the selection filtered out, the combo box shows nothing. SaveValues then
                // keeps the stored language, because it ignores an empty selection.
                LanguageComboBox.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Same selection rules as ApplyLanguageFilter. The matching itself is done by
        /// CurrencyCatalogService.Matches, given the code, the query and the localized display name
        /// of each choice.
        /// </summary>
        private void ApplyCurrencyFilter(string preferredCurrency = null)
        {
            if (CurrencyComboBox == null || allCurrencyChoices == null) return;
            string selected = string.IsNullOrWhiteSpace(preferredCurrency)
                ? Convert.ToString(CurrencyComboBox.SelectedValue)
                : preferredCurrency;
            if (string.IsNullOrWhiteSpace(selected)) selected = AppSettingsService.Current.Currency;
            string query = currencySearchTextBox == null ? string.Empty : currencySearchTextBox.Text;
            var filtered = allCurrencyChoices.FindAll(choice => CurrencyCatalogService.Matches(
                choice.Currency,
                query,
                UiLocalizationService.CurrencyDisplayName(choice.Currency)));
            CurrencyComboBox.ItemsSource = filtered;
            if (filtered.Count == 1)
                CurrencyComboBox.SelectedIndex = 0;
            else if (filtered.Any(item => string.Equals(item.Currency, selected, StringComparison.OrdinalIgnoreCase)))
                CurrencyComboBox.SelectedValue = selected;
            else
                CurrencyComboBox.SelectedIndex = -1;
        }

        /// <summary>
        /// Types "English" and then a Russian word into the language search, each time expecting
        /// exactly one English entry. It then clears the query, restores the previous selection,
        /// and checks that the full list and a placeholder text are back.
        /// </summary>
        internal bool LanguageSearchValidForTest()
        {
            if (languageSearchTextBox == null || languageSearchPlaceholder == null || allLanguageChoices == null) return false;
            string previous = Convert.ToString(LanguageComboBox.SelectedValue);
            languageSearchTextBox.Text = "English";
            bool uniqueEnglish = LanguageComboBox.Items.Count == 1 && LanguageComboBox.Items.Cast<LanguageChoice>().Any(item => item.Language == "En");
            languageSearchTextBox.Text = "английский";
            bool russianSearchStillEnglish = LanguageComboBox.Items.Count == 1 && LanguageComboBox.Items.Cast<LanguageChoice>().Any(item => item.Language == "En");
            languageSearchTextBox.Clear();
            ApplyLanguageFilter(previous);
            return uniqueEnglish && russianSearchStillEnglish && LanguageComboBox.Items.Count == allLanguageChoices.Count && !string.IsNullOrWhiteSpace(languageSearchPlaceholder.Text);
        }

        /// <summary>
        /// Expects "GBP" to leave exactly one entry and a Russian word to keep GBP among the
        /// results. It then clears the query, restores the previous selection, and checks that the
        /// full catalog is listed and a placeholder text is set.
        /// </summary>
        internal bool CurrencySearchValidForTest()
        {
            if (currencySearchTextBox == null || currencySearchPlaceholder == null || allCurrencyChoices == null) return false;
            string previous = Convert.ToString(CurrencyComboBox.SelectedValue);
            currencySearchTextBox.Text = "GBP";
            bool uniqueGbp = CurrencyComboBox.Items.Count == 1 && CurrencyComboBox.Items.Cast<CurrencyChoice>().Any(item => string.Equals(item.Currency, "GBP", StringComparison.OrdinalIgnoreCase));
            currencySearchTextBox.Text = "фунт";
            bool russian = CurrencyComboBox.Items.Count >= 1 && CurrencyComboBox.Items.Cast<CurrencyChoice>().Any(item => string.Equals(item.Currency, "GBP", StringComparison.OrdinalIgnoreCase));
            currencySearchTextBox.Clear();
            ApplyCurrencyFilter(previous);
            return uniqueGbp && russian && CurrencyComboBox.Items.Count == CurrencyCatalogService.All.Count && !string.IsNullOrWhiteSpace(currencySearchPlaceholder.Text);
        }

        /// <summary>
        /// Checks the search bar size (stack at least 250 wide and 78 high; the layout gives 300
        /// and 84). It then focuses each search box and checks that it holds focus, its drop-down
        /// stays closed and its placeholder hides. Finally it clears focus and expects both
        /// placeholders back.
        /// </summary>
        internal bool PreferenceSearchInteractionValidForTest()
        {
            if (languageSearchTextBox == null || currencySearchTextBox == null || languageSearchControls == null || currencySearchControls == null) return false;
            bool geometry = languageSearchControls.ActualWidth >= 250 && languageSearchControls.ActualHeight >= 78 && languageSearchTextBox.IsHitTestVisible;
            languageSearchTextBox.Focusable = true;
            languageSearchTextBox.Focus();
            Keyboard.Focus(languageSearchTextBox);
            // An empty action invoked at ApplicationIdle waits until pending dispatcher work,
            // including the focus handlers, has run before the checks read state.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() => { }));
            bool languageFocused = languageSearchTextBox.IsKeyboardFocusWithin && !LanguageComboBox.IsDropDownOpen;
            bool languagePlaceholderHidden = languageSearchPlaceholder.Visibility == Visibility.Collapsed;
            bool currencyGeometry = currencySearchControls.ActualWidth >= 250 && currencySearchControls.ActualHeight >= 78 && currencySearchTextBox.IsHitTestVisible;
            currencySearchTextBox.Focusable = true;
            currencySearchTextBox.Focus();
            Keyboard.Focus(currencySearchTextBox);
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() => { }));
            bool currencyFocused = currencySearchTextBox.IsKeyboardFocusWithin && !CurrencyComboBox.IsDropDownOpen;
            bool currencyPlaceholderHidden = currencySearchPlaceholder.Visibility == Visibility.Collapsed;
            // With focus cleared and both queries empty, the LostKeyboardFocus handlers should
            // make both placeholders visible again.
            Keyboard.ClearFocus();
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() => { }));
            bool placeholdersVisibleWhenUnfocused = languageSearchPlaceholder.Visibility == Visibility.Visible && currencySearchPlaceholder.Visibility == Visibility.Visible;
            return geometry && currencyGeometry && languageFocused && currencyFocused && languagePlaceholderHidden && currencyPlaceholderHidden && placeholdersVisibleWhenUnfocused;
        }
        /// <summary>
        /// True while neither search box has focus and both placeholders are visible, which is the
        /// state the Loaded focus handling leaves behind.
        /// </summary>
        internal bool PreferenceSearchStartsIdleForTest
        {
            get { return languageSearchTextBox != null && currencySearchTextBox != null && !languageSearchTextBox.IsKeyboardFocusWithin && !currencySearchTextBox.IsKeyboardFocusWithin && languageSearchPlaceholder != null && currencySearchPlaceholder != null && languageSearchPlaceholder.Visibility == Visibility.Visible && currencySearchPlaceholder.Visibility == Visibility.Visible; }
        }

        /// <summary>
        /// Checks that all search parts exist, both bars have corner radius of at least 10 and both
        /// combo boxes are at least 40 high. The layout sets 10 and 40.
        /// </summary>
        internal bool PreferenceSearchDesignValidForTest
        {
            get { return languageSearchBorder != null && currencySearchBorder != null && languageSearchBorder.CornerRadius.TopLeft >= 10 && currencySearchBorder.CornerRadius.TopLeft >= 10 && languageSearchTextBox != null && currencySearchTextBox != null && languageSearchClear != null && currencySearchClear != null && LanguageComboBox.Height >= 40 && CurrencyComboBox.Height >= 40 && languageSearchControls != null && currencySearchControls != null; }
        }
        /// <summary>
        /// Reports each value checked by PreferenceSearchDesignValidForTest as name=value pairs,
        /// with -1 standing for a missing element.
        /// </summary>
        internal string PreferenceSearchDesignDetailsForTest
        {
            get { return "language_border=" + (languageSearchBorder != null) + ",currency_border=" + (currencySearchBorder != null) + ",language_radius=" + (languageSearchBorder == null ? -1 : languageSearchBorder.CornerRadius.TopLeft) + ",currency_radius=" + (currencySearchBorder == null ? -1 : currencySearchBorder.CornerRadius.TopLeft) + ",language_box=" + (languageSearchTextBox != null) + ",currency_box=" + (currencySearchTextBox != null) + ",language_clear=" + (languageSearchClear != null) + ",currency_clear=" + (currencySearchClear != null) + ",language_height=" + (LanguageComboBox == null ? -1 : LanguageComboBox.Height) + ",currency_height=" + (CurrencyComboBox == null ? -1 : CurrencyComboBox.Height); }
        }

        /// <summary>
        /// Adds a card with a title, help text and the change calculator toggle right after the
        /// receipt section, or at the end when that section is not found. InsertPrinterSection
        /// later inserts at the same position, ahead of this card.
        /// </summary>
        private void InsertChangeCalculatorSection()
        {
            var root = Content as Border;
            var grid = root == null ? null : root.Child as Grid;
            var scroll = grid == null || grid.Children.Count < 2 ? null : grid.Children[1] as ScrollViewer;
            var sections = scroll == null ? null : scroll.Content as StackPanel;
            if (sections == null) return;
            var section = new Border
            {
                Padding = new Thickness(16),
                Margin = new Thickness(0, 0, 0, 12),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12)
            };
            section.SetResourceReference(Border.BackgroundProperty, "InputBrush");
            section.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            var row = new Grid();
            row.ColumnDefinitions.Add(new ColumnDefinition());
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var copy = new StackPanel();
            copy.Children.Add(new TextBlock { Text = UiLocalizationService.T("ChangeCalculatorSetting"), FontSize = 16, FontWeight = FontWeights.SemiBold });
            var help = new TextBlock { Text = UiLocalizationService.T("ChangeCalculatorSettingHelp"), FontSize = 13, Margin = new Thickness(0,3,0,0), TextWrapping = TextWrapping.Wrap };
            help.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
            copy.Children.Add(help);
            row.Children.Add(copy);
            // The initial state comes from settings. No handler is attached yet, so this
            // assignment does not save.
            changeCalculatorToggle = new CheckBox { IsChecked = AppSettingsService.Current.UseChangeCalculator, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(changeCalculatorToggle, 1);
            row.Children.Add(changeCalculatorToggle);
            section.Child = row;
            var receiptSection = FindSection(sections, ReceiptToggle);
            int insertIndex = receiptSection == null ? sections.Children.Count : sections.Children.IndexOf(receiptSection) + 1;
            sections.Children.Insert(insertIndex, section);
        }

        /// <summary>
        /// Returns the direct child of the sections panel that is the target or contains it in its
        /// visual tree. Returns null when the arguments are null or no child holds the target.
        /// </summary>
        private static UIElement FindSection(StackPanel sections, System.Windows.DependencyObject target)
        {
            if (sections == null || target == null) return null;
            foreach (UIElement child in sections.Children)
            {
                if (child == target || child.IsAncestorOf(target)) return child;
            }
            return null;
        }

        /// <summary>
        /// Stores the theme, resets the color scheme and accent to fixed values, saves, and
        /// reapplies the theme resources to the application. It then refreshes the button captions
        /// and open windows.
        /// </summary>
        private void ApplyTheme(string theme)
        {
            AppSettingsService.Current.Theme = theme;
            AppSettingsService.Current.ColorScheme = "ClassicBlue";
            AppSettingsService.Current.CustomAccentColor = "#2563EB";
            AppSettingsService.Save();
            PremiumThemeService.Apply(Application.Current);
            UpdateThemeButtons();
            UiLocalizationService.ApplyOpenWindows();
        }

        /// <summary>
        /// Marks Dark as selected only for a theme named "Dark", ignoring case. Any other value
        /// shows Light as selected.
        /// </summary>
        private void UpdateThemeButtons()
        {
            bool dark = string.Equals(AppSettingsService.Current.Theme, "Dark", StringComparison.OrdinalIgnoreCase);
            StyleThemeButton(LightThemeButton, UiLocalizationService.T("Light"), !dark);
            StyleThemeButton(DarkThemeButton, UiLocalizationService.T("Dark"), dark);
        }

        /// <summary>
        /// Rebuilds the button caption on every call. The selected button gets a check-mark prefix,
        /// brand brushes and white text; the other gets panel brushes and ink text. Foreground is
        /// set on both the button and the text block.
        /// </summary>
        private static void StyleThemeButton(Button button, string text, bool selected)
        {
            if (button == null) return;
            button.SetResourceReference(Button.BackgroundProperty, selected ? "BrandButtonBrush" : "PanelBrush");
            button.SetResourceReference(Button.BorderBrushProperty, selected ? "BrandBrush" : "LineBrush");
            var textBlock = new TextBlock { Text = (selected ? "✓  " : string.Empty) + text, FontWeight = FontWeights.Bold };
            if (selected)
            {
                button.Foreground = Brushes.White;
                textBlock.Foreground = Brushes.White;
            }
            else
            {
                button.SetResourceReference(Button.ForegroundProperty, "InkBrush");
                textBlock.SetResourceReference(TextBlock.ForegroundProperty, "InkBrush");
            }
            button.Content = textBlock;
        }

        /// <summary>
        /// Switches to the opposite theme, checks that both captions still end with the localized
        /// names, then switches back to the original theme.
        /// </summary>
        internal bool ToggleThemeForTest()
        {
            string initial = AppSettingsService.Current.Theme;
            string target = string.Equals(initial, "Dark", StringComparison.OrdinalIgnoreCase) ? "Light" : "Dark";
            ApplyTheme(target);
            bool changed = ThemeButtonMatches(LightThemeButton, UiLocalizationService.T("Light")) && ThemeButtonMatches(DarkThemeButton, UiLocalizationService.T("Dark"));
            ApplyTheme(initial);
            return changed;
        }

        /// <summary>
        /// EndsWith allows for the check-mark prefix: "✓  Dark" still matches "Dark". A null button
        /// or non-TextBlock content fails.
        /// </summary>
        private static bool ThemeButtonMatches(Button button, string expected)
        {
            var text = button == null ? null : button.Content as TextBlock;
            return text != null && text.Text.EndsWith(expected, StringComparison.CurrentCulture);
        }

        /// <summary>
        /// Picks an image file as the pending logo and refreshes the preview. Cancelling keeps the
        /// earlier choice, and nothing is imported until SaveValues.
        /// </summary>
        private void SelectLogo()
        {
            var dialog = new OpenFileDialog
            {
                Title = "Выберите логотип программы",
                Filter = "Изображения|*.png;*.jpg;*.jpeg;*.bmp|Все файлы|*.*"
            };
            if (dialog.ShowDialog(this) != true)
                return;
            pendingLogoPath = dialog.FileName;
            UpdateLogoPreview();
        }

        /// <summary>
        /// Previews the pending logo. When no image loads, the preview collapses and the
        /// default-logo text is shown; otherwise the status shows the file name only.
        /// </summary>
        private void UpdateLogoPreview()
        {
            if (logoStatusText == null || logoPreview == null)
                return;
            var image = BrandVisualService.LoadLogo(pendingLogoPath);
            logoPreview.Source = image;
            logoPreview.Visibility = image == null ? Visibility.Collapsed : Visibility.Visible;
            logoStatusText.Text = image == null
                ? UiLocalizationService.T("DefaultLogo")
                : Path.GetFileName(pendingLogoPath);
        }

        /// <summary>
        /// Closes only after a successful save. Setting DialogResult ends a window shown with
        /// ShowDialog and returns true to its caller.
        /// </summary>
        private void SaveAndClose()
        {
            if (!SaveValues()) return;
            DialogResult = true;
        }

        /// <summary>
        /// Validates the name, copies every value into AppSettingsService.Current, imports a newly
        /// chosen logo, saves printer, cloud and theme state, and returns true. It returns false
        /// only for a blank program name, and callers then stop.
        /// </summary>
        private bool SaveValues()
        {
            // A blank or whitespace name blocks saving with a message, and no setting is changed.
            if (string.IsNullOrWhiteSpace(programNameBox.Text))
            {
                MessageBox.Show(this, "Введите название программы.", "Настройки", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            var settings = AppSettingsService.Current;
            // The trimmed name becomes both ProgramName and StoreName. For example, "  Shop  " is
            // stored as "Shop" and written back into the store name box.
            string name = programNameBox.Text.Trim();
            settings.ProgramName = name;
            settings.StoreName = name;
            if (StoreNameTextBox != null) StoreNameTextBox.Text = name;
            settings.StoreAddress = storeAddressBox == null ? string.Empty : storeAddressBox.Text.Trim();
            // The color scheme and accent are reset to the same fixed values ApplyTheme uses.
            settings.ColorScheme = "ClassicBlue";
            settings.CustomAccentColor = "#2563EB";

            // Three logo cases: an empty pending path clears the stored logo; a path that differs
            // from the current logo, ignoring case, is imported; an unchanged path is left alone.
            if (string.IsNullOrWhiteSpace(pendingLogoPath))
            {
                settings.LogoPath = string.Empty;
            }
            else if (!string.Equals(pendingLogoPath, AppSettingsService.LogoPath, StringComparison.OrdinalIgnoreCase))
            {
                settings.LogoPath = AppSettingsService.ImportLogo(pendingLogoPath);
                // After import the pending path points to the imported copy, so a second save
                // within the same session does not import it again.
                pendingLogoPath = settings.LogoPath;
            }

            // An empty selection, left behind when a search filters out the current item, keeps
            // the stored language or currency.
            string selectedLanguage = Convert.ToString(LanguageComboBox.SelectedValue);
            if (!string.IsNullOrWhiteSpace(selectedLanguage)) settings.Language = selectedLanguage;
            string selectedCurrency = Convert.ToString(CurrencyComboBox.SelectedValue);
            if (!string.IsNullOrWhiteSpace(selectedCurrency)) settings.Currency = selectedCurrency;
            // Convert.ToInt32 rounds to the nearest integer with ties to even, so 12.5 gives 12
            // and 13.5 gives 14.
            settings.LowStockThreshold = Convert.ToInt32(LowStockThresholdSlider.Value);
            settings.MaxDiscountPercent = Convert.ToInt32(MaxDiscountSlider.Value);
            settings.AutoBackupEnabled = AutoBackupToggle.IsChecked == true;
            settings.ShowReceiptAfterSale = ReceiptToggle.IsChecked == true;
            settings.UseChangeCalculator = changeCalculatorToggle.IsChecked == true;
            settings.ScannerAutoFocus = ScannerAutoFocusToggle.IsChecked == true;
            // The only AppSettingsService.Save call in this method is inside
            // SavePrinterPreferences, and it runs after all the assignments above.
            SavePrinterPreferences();
            // Cloud values are saved through the sync service from the current toggle and boxes.
            CloudSyncService.SaveConfiguration(CloudSyncToggle.IsChecked == true, CloudEndpointTextBox.Text, CloudStoreCodeTextBox.Text, CloudSecretPasswordBox.Password);
            // Reapplies theme resources so the reset color scheme and accent take effect.
            PremiumThemeService.Apply(Application.Current);
            return true;
        }

        /// <summary>
        /// Checks that the address box exists, allows at least 160 characters, is at least 40 high
        /// and shows the stored address (null counts as empty).
        /// </summary>
        internal bool StoreAddressSettingValidForTest
        {
            get { return storeAddressBox != null && storeAddressBox.MaxLength >= 160 && storeAddressBox.Height >= 40 && string.Equals(storeAddressBox.Text, AppSettingsService.Current.StoreAddress ?? string.Empty, StringComparison.Ordinal); }
        }

        /// <summary>
        /// Checks that both name boxes exist and show exactly the current receipt brand name, and
        /// that the logo preview was created.
        /// </summary>
        internal bool ReceiptBrandSettingsValidForTest
        {
            get
            {
                string brand = AppSettingsService.ReceiptBrandName;
                return programNameBox != null && StoreNameTextBox != null && logoPreview != null &&
                       string.Equals(programNameBox.Text, brand, StringComparison.Ordinal) &&
                       string.Equals(StoreNameTextBox.Text, brand, StringComparison.Ordinal);
            }
        }

        /// <summary>
        /// Tries to activate the typed key. On failure, the reason is mapped to a message:
        /// "OtherComputer" and "Expired" get specific texts and any other reason the generic one.
        /// On success, the key box is cleared and the status refreshed.
        /// </summary>
        private void ActivateLicense(object sender, RoutedEventArgs e)
        {
            string invalidReason;
            if (!LicenseService.TryActivate(ActivationKeyTextBox.Text, out invalidReason))
            {
                string message = UiLocalizationService.T("LicenseErrorInvalid");
                if (string.Equals(invalidReason, "OtherComputer", StringComparison.Ordinal))
                    message = UiLocalizationService.T("LicenseErrorOtherComputer");
                else if (string.Equals(invalidReason, "Expired", StringComparison.Ordinal))
                    message = UiLocalizationService.T("LicenseErrorExpired");
                MessageBox.Show(this, message, UiLocalizationService.T("License"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            ActivationKeyTextBox.Clear();
            UpdateLicenseStatus();
            MessageBox.Show(this, UiLocalizationService.T("LicenseActivated"), UiLocalizationService.T("License"), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Shows the machine code and a license status line whose color depends on the state. It
        /// returns early if either XAML element is missing.
        /// </summary>
        private void UpdateLicenseStatus()
        {
            if (LicenseStatusText == null || MachineCodeTextBox == null)
                return;
            var info = LicenseService.GetInfo();
            MachineCodeTextBox.Text = info.MachineCode;
            string text;
            string colorKey;
            if (info.State == LicenseState.Active)
            {
                text = UiLocalizationService.T("LicenseActive");
                // An expiry date, when present, is converted from UTC to local time and appended
                // as dd.MM.yyyy.
                if (info.ExpiresAtUtc.HasValue)
                    text += "  " + info.ExpiresAtUtc.Value.ToLocalTime().ToString("dd.MM.yyyy");
                colorKey = "SuccessBrush";
            }
            else if (info.State == LicenseState.Trial)
            {
                // In trial, the remaining number of days is appended to the trial text.
                text = UiLocalizationService.T("LicenseTrial") + " " + info.TrialDaysRemaining.ToString();
                colorKey = "WarningBrush";
            }
            else
            {
                text = UiLocalizationService.T("LicenseExpired");
                colorKey = "DangerBrush";
            }
            LicenseStatusText.Text = text;
            // A resource reference keeps the color tied to the current theme.
            LicenseStatusText.SetResourceReference(TextBlock.ForegroundProperty, colorKey);
        }

        /// <summary>
        /// Saves the toggle and box values through the sync service and refreshes the status line.
        /// The toggle handlers call it, and SynchronizeNow calls it before syncing.
        /// </summary>
        private void SaveCloudConfiguration()
        {
            CloudSyncService.SaveConfiguration(CloudSyncToggle.IsChecked == true, CloudEndpointTextBox.Text, CloudStoreCodeTextBox.Text, CloudSecretPasswordBox.Password);
            UpdateCloudStatus();
        }

        /// <summary>
        /// Saves the current configuration so the sync uses what is on screen, disables the button
        /// for the duration, and awaits one sync. UpdateCloudStatus then decides whether the button
        /// is enabled again.
        /// </summary>
        private async void SynchronizeNow(object sender, RoutedEventArgs e)
        {
            SaveCloudConfiguration();
            SyncNowButton.IsEnabled = false;
            await CloudSyncService.SyncNowAsync(true);
            UpdateCloudStatus();
        }

        /// <summary>
        /// The status event may be raised off the UI thread. In that case the update is queued on
        /// this window's dispatcher instead of touching controls directly.
        /// </summary>
        private void CloudSyncStatusChanged(object sender, EventArgs e)
        {
            if (Dispatcher.CheckAccess()) UpdateCloudStatus();
            else Dispatcher.BeginInvoke(new Action(UpdateCloudStatus));
        }

        /// <summary>
        /// Maps the sync status to a text and brush. Disabled is muted, NotConfigured is a warning,
        /// Syncing uses the brand color, and Synced and Ready are success. Any other status is
        /// shown as offline in the danger color.
        /// </summary>
        private void UpdateCloudStatus()
        {
            if (CloudStatusText == null) return;
            string text;
            string colorKey;
            if (CloudSyncService.Status == CloudSyncStatus.Disabled)
            {
                text = UiLocalizationService.T("CloudDisabled");
                colorKey = "MutedBrush";
            }
            else if (CloudSyncService.Status == CloudSyncStatus.NotConfigured)
            {
                text = UiLocalizationService.T("CloudNotConfigured");
                colorKey = "WarningBrush";
            }
            else if (CloudSyncService.Status == CloudSyncStatus.Syncing)
            {
                text = UiLocalizationService.T("CloudSyncing");
                colorKey = "BrandBrush";
            }
            else if (CloudSyncService.Status == CloudSyncStatus.Synced)
            {
                text = UiLocalizationService.T("CloudSynced");
                if (CloudSyncService.LastSuccessfulSync.HasValue)
                    text += " " + CloudSyncService.LastSuccessfulSync.Value.ToString("dd.MM.yyyy HH:mm");
                colorKey = "SuccessBrush";
            }
            else if (CloudSyncService.Status == CloudSyncStatus.Ready)
            {
                text = UiLocalizationService.T("CloudReady");
                colorKey = "SuccessBrush";
            }
            else
            {
                text = UiLocalizationService.T("CloudOffline");
                colorKey = "DangerBrush";
            }
            CloudStatusText.Text = text;
            CloudStatusText.SetResourceReference(TextBlock.ForegroundProperty, colorKey);
            // Sync now is available only when sync is switched on and no sync is running.
            SyncNowButton.IsEnabled = CloudSyncService.Status != CloudSyncStatus.Syncing && CloudSyncToggle.IsChecked == true;
            // Summary cell: Synced shows the ready text, Disabled shows not connected, and any
            // other status repeats the text above. It is green only for Synced and Ready.
            ProCloudValueText.Text = CloudSyncService.Status == CloudSyncStatus.Synced ? UiLocalizationService.T("Ready") : CloudSyncService.Status == CloudSyncStatus.Disabled ? UiLocalizationService.T("CloudNotConnected") : text;
            ProCloudValueText.SetResourceReference(TextBlock.ForegroundProperty, CloudSyncService.Status == CloudSyncStatus.Synced || CloudSyncService.Status == CloudSyncStatus.Ready ? "SuccessBrush" : "MutedBrush");
        }

        /// <summary>
        /// Builds a labelled text box. The out parameter hands the box back so the caller can keep
        /// a field reference, and a null value becomes empty text.
        /// </summary>
        private static StackPanel Field(string label, out TextBox box, string value, int maxLength)
        {
            var panel = new StackPanel { Children = { FieldLabel(label) } };
            box = new TextBox
            {
                Text = value ?? string.Empty,
                Height = 38,
                MaxLength = maxLength,
                FontSize = 14,
                Padding = new Thickness(10,0,10,0),
                VerticalContentAlignment = VerticalAlignment.Center
            };
            panel.Children.Add(box);
            return panel;
        }

        /// <summary>
        /// Small muted label placed above an input. Its brush follows theme changes.
        /// </summary>
        private static TextBlock FieldLabel(string text)
        {
            var label = new TextBlock { Text = text, FontSize = 12, Margin = new Thickness(0,0,0,5) };
            label.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
            return label;
        }

        /// <summary>
        /// Walks up from the discount title, using the logical parent or else the visual parent,
        /// and collapses the first Border it reaches. If there is no Border ancestor, nothing is
        /// hidden.
        /// </summary>
        private void HidePercentageDiscountSetting()
        {
            DependencyObject parent = MaxDiscountTitleText;
            while (parent != null)
            {
                var border = parent as Border;
                if (border != null)
                {
                    border.Visibility = Visibility.Collapsed;
                    break;
                }
                parent = LogicalTreeHelper.GetParent(parent) ?? VisualTreeHelper.GetParent(parent);
            }
        }

        /// <summary>
        /// Button caption in bold with a fixed white brush, so it stays white in both themes.
        /// </summary>
        private static TextBlock WhiteButtonText(string text)
        {
            return new TextBlock
            {
                Text = text,
                Foreground = Brushes.White,
                FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center
            };
        }
    }
}
