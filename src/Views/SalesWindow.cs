/*
 * Shows the sales for a chosen date range, narrows them by search text, totals them by payment
 * type and can save the visible rows to a CSV file. The constructor calls BuildInterface first,
 * because every control is created in code and stays null until then; only after that does it set
 * the dates, attach handlers and load data. Each reload goes through RefreshSales, which fetches
 * the range from the repository into sales. ApplyFilter then builds visibleSales, which feeds the
 * grid, the metric tiles, the period line, the empty-state panel and Export. In mirror or
 * shared-register mode, snapshot events trigger the same reload.
 */
using System.Globalization; using System.IO; using System.Text; using System.Text.RegularExpressions; using System.Windows; using System.Windows.Controls; using System.Windows.Controls.Primitives; using System.Windows.Data; using System.Windows.Input; using System.Windows.Media; using Microsoft.Win32; using AlnoNor.Controls; using AlnoNor.Database; using AlnoNor.Models; using AlnoNor.Services;
namespace AlnoNor.Views;
public sealed partial class SalesWindow:Window
{
 readonly ShopRepository repository;
 /// <summary>
 /// Every sale in the current date range, replaced on each RefreshSales; visibleSales below is the
 /// search-filtered copy that everything on screen and Export reads.
 /// </summary>
 List<Sale>sales=new();
 List<Sale>visibleSales=new();
 /// <summary>
 /// While true, PeriodChanged returns at once, so dates set from code do not start nested
 /// corrections or extra repository reads.
 /// </summary>
 bool changingPeriod;
 /// <summary>
 /// These are assigned only in BuildInterface; touching any of them before that call throws.
 /// </summary>
 CompactDateSelector FromDatePicker=null!,ToDatePicker=null!;TextBlock searchPlaceholder=null!;Button clearSearchButton=null!;Border modernHeader=null!;Button WeekButton=null!,MonthButton=null!,ReceiptsButton=null!;TextBlock AverageTitleText=null!,AverageText=null!,PeriodText=null!,salesEmptyText=null!,salesEmptyHelpText=null!;StackPanel salesEmptyPanel=null!;TextBlock fromLabel=null!,toLabel=null!;
 public SalesWindow()
 {
  // The first day is today if today has sales, otherwise the latest sale date, and today if there
  // are none. Both pickers are set before their change handlers are attached, so this start-up
  // does not call PeriodChanged. Menu item 0 is receipts and item 1 is export, an order that
  // ApplyLocalization and the mirror branch rely on by index. A row whose TotalPrice is below zero
  // takes DangerBrush.
  repository=new();InitializeComponent();BuildInterface();WorkspaceWindowService.Apply(this);DateTime day=repository.GetSales(DateTime.Today).Count>0?DateTime.Today:(repository.GetLatestSaleDate()??DateTime.Today);FromDatePicker.SelectedDate=day;ToDatePicker.SelectedDate=day;FromDatePicker.SelectedDateChanged+=(_,_)=>PeriodChanged(true);ToDatePicker.SelectedDateChanged+=(_,_)=>PeriodChanged(false);SearchTextBox.TextChanged+=(_,_)=>{UpdateSearchVisuals();ApplyFilter();};TodayButton.Click+=(_,_)=>SetQuickPeriod(1);WeekButton.Click+=(_,_)=>SetQuickPeriod(7);MonthButton.Click+=(_,_)=>SetQuickPeriod(30);ReceiptsButton.Click+=(_,_)=>OpenReceipts();ExportButton.Click+=(_,_)=>Export();PreviewKeyDown+=SalesWindowPreviewKeyDown;var menu=new ContextMenu();var receipts=new MenuItem();var export=new MenuItem();receipts.Click+=(_,_)=>OpenReceipts();export.Click+=(_,_)=>Export();menu.Items.Add(receipts);menu.Items.Add(export);SalesDataGrid.ContextMenu=menu;SalesDataGrid.LoadingRow+=(_,args)=>{var sale=args.Row.Item as Sale;args.Row.SetResourceReference(Control.ForegroundProperty,sale!=null&&sale.TotalPrice<0?"DangerBrush":"InkBrush");};UiLocalizationService.RegisterLanguageRefresh(this,()=>{ApplyLocalization();ApplyFilter();});
  ApplyLocalization();
  // Mirror mode hides the receipts button and its menu item, and reloads on each cloud snapshot;
  // the handler is removed when the window closes.
  if(WorkstationService.IsOwnerMirror)
  {
   // Set after ApplyLocalization, so it replaces the localized subtitle for this mode.
   SubtitleText.Text="Продажи основной кассы • облачное зеркало";
   ReceiptsButton.Visibility=Visibility.Collapsed;
   if(SalesDataGrid.ContextMenu!=null&&SalesDataGrid.ContextMenu.Items.Count>0)((MenuItem)SalesDataGrid.ContextMenu.Items[0]).Visibility=Visibility.Collapsed;
   CloudMirrorService.SnapshotUpdated+=CloudMirrorSnapshotUpdated;
   Closed+=(_,_)=>CloudMirrorService.SnapshotUpdated-=CloudMirrorSnapshotUpdated;
  }else if(SharedPosService.IsEnabled)
  {
   // With a shared register, each snapshot reloads the list; the subscription is dropped when the
   // window closes.
   SharedPosService.SnapshotUpdated+=SharedPosSnapshotUpdated;Closed+=(_,_)=>SharedPosService.SnapshotUpdated-=SharedPosSnapshotUpdated;
  }
  RefreshSales();
}
/// <summary>
/// The event may be raised off the UI thread; on the UI thread the reload runs directly, otherwise
/// it is queued to the dispatcher without waiting.
/// </summary>
void CloudMirrorSnapshotUpdated(object? sender,EventArgs e){if(Dispatcher.CheckAccess())RefreshSales();else Dispatcher.BeginInvoke(RefreshSales);}


  void SharedPosSnapshotUpdated(object? sender,EventArgs e){if(Dispatcher.CheckAccess())RefreshSales();else Dispatcher.BeginInvoke(RefreshSales);}
/// <summary>
/// Builds a four-row layout: header, date and search panel, metric tiles, and a table that fills
/// the remaining height.
/// </summary>
void BuildInterface()
{
 Grid root=new(){Margin=new(18)};
 root.RowDefinitions.Add(new RowDefinition{Height=GridLength.Auto});root.RowDefinitions.Add(new RowDefinition{Height=GridLength.Auto});root.RowDefinitions.Add(new RowDefinition{Height=GridLength.Auto});root.RowDefinitions.Add(new RowDefinition{Height=new GridLength(1,GridUnitType.Star)});
 Border header=new(){BorderThickness=new(1),CornerRadius=new(10),Padding=new(16,18,16,14),Margin=new(0,0,0,14),Effect=TryFindResource("ShadowEffect") as System.Windows.Media.Effects.Effect};header.SetResourceReference(Border.BackgroundProperty,"HeaderGradientBrush");header.SetResourceReference(Border.BorderBrushProperty,"LineBrush");modernHeader=header;
 Grid grid=new(){MinHeight=48};grid.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)});grid.ColumnDefinitions.Add(new ColumnDefinition{Width=GridLength.Auto});grid.RowDefinitions.Add(new RowDefinition{Height=GridLength.Auto});
 StackPanel titlePanel=new(){Orientation=Orientation.Horizontal,VerticalAlignment=VerticalAlignment.Center,MinHeight=48};titlePanel.Children.Add(new ContentControl{Width=210,Height=46,Content="Logo",ContentTemplate=TryFindResource("BrandLogoTemplate") as DataTemplate,Margin=new(0,0,12,0)});StackPanel titleStack=new(){VerticalAlignment=VerticalAlignment.Center};TitleText=new(){FontSize=25,FontWeight=FontWeights.Bold};TitleText.SetResourceReference(TextBlock.ForegroundProperty,"HeaderTextBrush");SubtitleText=new(){FontSize=13,Margin=new(0,3,0,0)};SubtitleText.SetResourceReference(TextBlock.ForegroundProperty,"HeaderMutedBrush");titleStack.Children.Add(TitleText);titleStack.Children.Add(SubtitleText);titlePanel.Children.Add(titleStack);grid.Children.Add(titlePanel);
 // The date pickers, search box and quick-period buttons go into controls, which ends up in the
 // panel below the header; only the receipts and export buttons stay in the header's right column.
 // The placeholder and clear button overlay the text box in one grid cell, and the placeholder
 // ignores hit tests so clicks reach the box.
 WrapPanel controls=new(){VerticalAlignment=VerticalAlignment.Center};fromLabel=MakeHeaderLabel();controls.Children.Add(fromLabel);FromDatePicker=MakeDatePicker();controls.Children.Add(FromDatePicker);toLabel=MakeHeaderLabel();controls.Children.Add(toLabel);ToDatePicker=MakeDatePicker();ToDatePicker.Margin=new(0,0,12,0);controls.Children.Add(ToDatePicker); Grid searchArea=new(){Width=188,Height=40,Margin=new(0,0,9,0)};SearchTextBox=new(){Height=40,VerticalContentAlignment=VerticalAlignment.Center,Padding=new(10,0,10,0)};searchArea.Children.Add(SearchTextBox);searchPlaceholder=new(){FontSize=12,Margin=new(11,0,34,0),VerticalAlignment=VerticalAlignment.Center,TextTrimming=TextTrimming.CharacterEllipsis,IsHitTestVisible=false};searchPlaceholder.SetResourceReference(TextBlock.ForegroundProperty,"MutedBrush");searchArea.Children.Add(searchPlaceholder);clearSearchButton=new(){Content="×",Width=30,Height=30,FontSize=17,FontWeight=FontWeights.SemiBold,HorizontalAlignment=HorizontalAlignment.Right,VerticalAlignment=VerticalAlignment.Center,Background=Brushes.Transparent,BorderBrush=Brushes.Transparent,BorderThickness=new(0),Visibility=Visibility.Collapsed,ToolTip="Очистить поиск"};clearSearchButton.SetResourceReference(Control.ForegroundProperty,"MutedBrush");clearSearchButton.Click+=(_,_)=>ClearSearch();searchArea.Children.Add(clearSearchButton);controls.Children.Add(searchArea);TodayButton=MakeButton(85,"SlateButtonBrush","SlateButtonTextBrush");WeekButton=MakeButton(80,"SlateButtonBrush","SlateButtonTextBrush");MonthButton=MakeButton(88,"SlateButtonBrush","SlateButtonTextBrush");ReceiptsButton=MakeButton(145,"BrandButtonBrush",null);ExportButton=MakeButton(110,"SlateButtonBrush","SlateButtonTextBrush");controls.Children.Add(TodayButton);controls.Children.Add(WeekButton);controls.Children.Add(MonthButton);StackPanel actions=new(){Orientation=Orientation.Horizontal,VerticalAlignment=VerticalAlignment.Center};Grid.SetColumn(actions,1);actions.Children.Add(ReceiptsButton);actions.Children.Add(ExportButton);grid.Children.Add(actions);header.Child=grid;
 root.Children.Add(header); Border controlPanel=new(){Padding=new(14,11,14,11),Margin=new(0,0,0,14),BorderThickness=new(1),CornerRadius=new(10)};controlPanel.SetResourceReference(Border.BackgroundProperty,"PanelBrush");controlPanel.SetResourceReference(Border.BorderBrushProperty,"LineBrush");controlPanel.Child=controls;Grid.SetRow(controlPanel,1);root.Children.Add(controlPanel);
 // Each MakeMetric call hands back its title and value blocks through the out parameters; the
 // tiles are total, cash, card, count and average, and the last has no right margin.
 UniformGrid metrics=new(){Columns=5,Margin=new(0,0,0,14)};Grid.SetRow(metrics,2);metrics.Children.Add(MakeMetric(out TotalTitleText,out SalesTotalText,"InkBrush",new(0,0,10,0)));metrics.Children.Add(MakeMetric(out CashTitleText,out CashTotalText,"SuccessBrush",new(0,0,10,0)));metrics.Children.Add(MakeMetric(out CardTitleText,out CardTotalText,"BrandBrush",new(0,0,10,0)));metrics.Children.Add(MakeMetric(out SalesCountTitleText,out SalesCountText,"InkBrush",new(0,0,10,0)));metrics.Children.Add(MakeMetric(out AverageTitleText,out AverageText,"InkBrush",new(0)));root.Children.Add(metrics);
 Border table=new(){Padding=new(12),Style=TryFindResource("CardBorder") as Style};Grid.SetRow(table,3);Grid tableGrid=new(); tableGrid.RowDefinitions.Add(new RowDefinition{Height=GridLength.Auto});tableGrid.RowDefinitions.Add(new RowDefinition{Height=new GridLength(1,GridUnitType.Star)});
 PeriodText=new(){FontSize=12,FontWeight=FontWeights.SemiBold,Margin=new(4,0,4,10)};PeriodText.SetResourceReference(TextBlock.ForegroundProperty,"MutedBrush");tableGrid.Children.Add(PeriodText);
 // ApplyLocalization sets column headers by index 0 to 3, so adding or reordering columns changes
 // which header each one gets.
 Grid dataArea=new();Grid.SetRow(dataArea,1);SalesDataGrid=new(){AutoGenerateColumns=false,IsReadOnly=true,RowHeight=44,AlternationCount=2,HeadersVisibility=DataGridHeadersVisibility.Column,GridLinesVisibility=DataGridGridLinesVisibility.Horizontal};SalesDataGrid.Columns.Add(new DataGridTextColumn{Width=new DataGridLength(1,DataGridLengthUnitType.Star),Binding=new Binding("ProductName")});SalesDataGrid.Columns.Add(new DataGridTextColumn{Width=170,Binding=new Binding("TotalText")});SalesDataGrid.Columns.Add(new DataGridTextColumn{Width=155,Binding=new Binding("PaymentText")});SalesDataGrid.Columns.Add(new DataGridTextColumn{Width=205,Binding=new Binding("SaleDate"){StringFormat="{0:dd.MM.yyyy HH:mm}"}});dataArea.Children.Add(SalesDataGrid);
 // The empty-state panel sits in the same cell over the grid and ignores hit tests; ApplyFilter
 // decides whether it shows.
 salesEmptyPanel=new(){Width=360,HorizontalAlignment=HorizontalAlignment.Center,VerticalAlignment=VerticalAlignment.Center,IsHitTestVisible=false};salesEmptyText=new(){FontSize=16,FontWeight=FontWeights.SemiBold,HorizontalAlignment=HorizontalAlignment.Center,TextAlignment=TextAlignment.Center};salesEmptyText.SetResourceReference(TextBlock.ForegroundProperty,"InkBrush");salesEmptyHelpText=new(){FontSize=12,HorizontalAlignment=HorizontalAlignment.Center,TextAlignment=TextAlignment.Center,TextWrapping=TextWrapping.Wrap,Margin=new(0,6,0,0)};salesEmptyHelpText.SetResourceReference(TextBlock.ForegroundProperty,"MutedBrush");salesEmptyPanel.Children.Add(salesEmptyText);salesEmptyPanel.Children.Add(salesEmptyHelpText);dataArea.Children.Add(salesEmptyPanel);tableGrid.Children.Add(dataArea);table.Child=tableGrid;root.Children.Add(table);Content=root;
}
/// <summary>
/// searchEmpty is true when the box is empty or whitespace. The placeholder then shows and the clear
/// button hides.
/// </summary>
void UpdateSearchVisuals() { bool searchEmpty = string.IsNullOrWhiteSpace(SearchTextBox.Text); searchPlaceholder.Visibility = searchEmpty ? Visibility.Visible : Visibility.Collapsed; clearSearchButton.Visibility = searchEmpty ? Visibility.Collapsed : Visibility.Visible; }
/// <summary>
/// Clearing the text raises TextChanged, which resets the placeholder and button and reapplies the
/// filter.
/// </summary>
void ClearSearch() { SearchTextBox.Clear(); SearchTextBox.Focus(); Keyboard.Focus(SearchTextBox); }
/// <summary>
/// Handled at window level in the preview phase, so the keys work whichever control has focus.
/// Ctrl+F selects the search text, F5 reloads from the repository, and Escape is consumed only when
/// there is search text to clear.
/// </summary>
void SalesWindowPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
{
 if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && e.Key == System.Windows.Input.Key.F) { SearchTextBox.Focus(); SearchTextBox.SelectAll(); e.Handled = true; return; }
 if (e.Key == System.Windows.Input.Key.F5) { RefreshSales(); e.Handled = true; return; }
 if (e.Key == System.Windows.Input.Key.Escape && !string.IsNullOrWhiteSpace(SearchTextBox.Text)) { ClearSearch(); e.Handled = true; }
}
/// <summary>
/// Test hook: types text, checks that the clear button appears, clears again, then checks the
/// header padding and the reset state. Each text change also reruns ApplyFilter.
/// </summary>
internal bool ValidateModernLayoutForTest()
{
 SearchTextBox.Text = "modern-test"; UpdateSearchVisuals(); bool clearVisible = clearSearchButton.Visibility == Visibility.Visible; ClearSearch();
 return modernHeader is not null && modernHeader.Padding.Top >= 16 && modernHeader.Padding.Bottom >= 12 && clearVisible && SearchTextBox.Text.Length == 0 && clearSearchButton.Visibility == Visibility.Collapsed;
}
TextBlock MakeHeaderLabel(){TextBlock text=new(){FontSize=12,FontWeight=FontWeights.SemiBold,VerticalAlignment=VerticalAlignment.Center,Margin=new(0,0,5,0)};text.SetResourceReference(TextBlock.ForegroundProperty,"HeaderTextBrush");return text;}
static CompactDateSelector MakeDatePicker(){return new(){Width=144,Height=40,Margin=new(0,0,8,0)};}
/// <summary>
/// The foreground is bound only when a resource name is given; the receipts button passes null and
/// keeps its style's foreground.
/// </summary>
Button MakeButton(double width,string backgroundResource,string? foregroundResource)
{
 Button button=new(){Width=width,Height=42,Margin=new(0,0,5,0),FontSize=11.5,Style=TryFindResource("Ultra3DButton") as Style};
 button.SetResourceReference(Control.BackgroundProperty,backgroundResource);
 if(!string.IsNullOrWhiteSpace(foregroundResource))
  button.SetResourceReference(Control.ForegroundProperty,foregroundResource);
 return button;
}
/// <summary>
/// Returns the tile and passes its title and value blocks out, so the caller can keep them in
/// fields and update them later.
/// </summary>
Border MakeMetric(out TextBlock title,out TextBlock value,string accentResource,Thickness margin)
{
 Border border=new(){CornerRadius=new(8),Padding=new(15,13,15,13),Margin=margin,BorderThickness=new(1),Effect=TryFindResource("ShadowEffect") as System.Windows.Media.Effects.Effect};border.SetResourceReference(Border.BackgroundProperty,"PanelBrush");border.SetResourceReference(Border.BorderBrushProperty,"LineBrush");StackPanel stack=new();
 title=new(){FontSize=10.5,FontWeight=FontWeights.SemiBold,TextWrapping=TextWrapping.Wrap,MinHeight=26};title.SetResourceReference(TextBlock.ForegroundProperty,"MutedBrush");value=new(){FontSize=22,FontWeight=FontWeights.Bold,Margin=new(0,4,0,0)};value.SetResourceReference(TextBlock.ForegroundProperty,accentResource);stack.Children.Add(title);stack.Children.Add(value);border.Child=stack;return border;
}
/// <summary>
/// Runs at start-up and on each language change, where ApplyFilter follows it because the period
/// line and empty message are built there from translated strings. The menu headers are set only
/// when both items exist.
/// </summary>
void ApplyLocalization()
{
 Title=AppSettingsService.ProgramName+" — "+UiLocalizationService.T("SalesReportTitleCaps");TitleText.Text=UiLocalizationService.T("SalesReportTitleCaps");SubtitleText.Text=UiLocalizationService.T("SalesReportHelp");fromLabel.Text=UiLocalizationService.T("FromShort");toLabel.Text=UiLocalizationService.T("ToShort");FromDatePicker.ToolTip=UiLocalizationService.T("FromShort");ToDatePicker.ToolTip=UiLocalizationService.T("ToShort");SearchTextBox.ToolTip=UiLocalizationService.T("SalesSearchTooltip");searchPlaceholder.Text=UiLocalizationService.T("SalesSearchPlaceholder");TodayButton.Content=UiLocalizationService.T("TodayCaps");WeekButton.Content=UiLocalizationService.T("Last7Days");MonthButton.Content=UiLocalizationService.T("Last30Days");ReceiptsButton.Content=UiLocalizationService.T("ReceiptsReturns");ExportButton.Content=UiLocalizationService.T("ExportCsvCaps");
 TotalTitleText.Text=UiLocalizationService.T("RevenueTotalCaps");CashTitleText.Text=UiLocalizationService.T("CashCaps");CardTitleText.Text=UiLocalizationService.T("CardCaps");SalesCountTitleText.Text=UiLocalizationService.T("SalesOperationsCaps");AverageTitleText.Text=UiLocalizationService.T("AverageAmountCaps");
 SalesDataGrid.Columns[0].Header=UiLocalizationService.T("ProductCaps");SalesDataGrid.Columns[1].Header=UiLocalizationService.T("AmountCaps");SalesDataGrid.Columns[2].Header=UiLocalizationService.T("PaymentCaps");SalesDataGrid.Columns[3].Header=UiLocalizationService.T("DateTimeHeaderCaps");salesEmptyHelpText.Text=UiLocalizationService.T("SalesEmptyHelp");
 if(SalesDataGrid.ContextMenu!=null&&SalesDataGrid.ContextMenu.Items.Count>=2){((MenuItem)SalesDataGrid.ContextMenu.Items[0]).Header=UiLocalizationService.T("ReceiptsReturns");((MenuItem)SalesDataGrid.ContextMenu.Items[1]).Header=UiLocalizationService.T("ExportCsvCaps");}
}
/// <summary>
/// Keeps From at or before To by moving the other picker. For example, setting From past To moves
/// To to the new From; setting To before From moves From to the new To. That second change
/// re-enters here but returns early on the guard, so only this outer call reloads. An empty picker
/// counts as today.
/// </summary>
void PeriodChanged(bool fromChanged)
{
 if(changingPeriod)return;changingPeriod=true;DateTime from=FromDatePicker.SelectedDate??DateTime.Today,to=ToDatePicker.SelectedDate??DateTime.Today;
 if(from>to){if(fromChanged)ToDatePicker.SelectedDate=from;else FromDatePicker.SelectedDate=to;}
 changingPeriod=false;RefreshSales();
}
/// <summary>
/// A span of days ending today, inclusive: 7 gives today minus 6 to today, and 1 or less gives
/// today only. The guard suppresses both picker events, so the data loads once at the end.
/// </summary>
void SetQuickPeriod(int days){changingPeriod=true;DateTime today=DateTime.Today;FromDatePicker.SelectedDate=today.AddDays(-(Math.Max(1,days)-1));ToDatePicker.SelectedDate=today;changingPeriod=false;RefreshSales();}
/// <summary>
/// An empty To falls back to From. Reapplying the filter keeps the current search applied to the
/// new data.
/// </summary>
void RefreshSales(){DateTime from=FromDatePicker.SelectedDate??DateTime.Today,to=ToDatePicker.SelectedDate??from;sales=repository.GetSales(from,to);ApplyFilter();}
void ApplyFilter()
{
 // Returns early while the grid has not been built yet.
 if(SalesDataGrid==null)return;string filter=SearchTextBox.Text.Trim();
 // A sale matches when the trimmed search text occurs anywhere in its product name or payment
 // text, ignoring case under the current culture; a null product name counts as empty, and empty
 // search keeps every sale.
 visibleSales=filter.Length==0?sales.ToList():sales.Where(sale=>(sale.ProductName??string.Empty).IndexOf(filter,StringComparison.CurrentCultureIgnoreCase)>=0||sale.PaymentText.IndexOf(filter,StringComparison.CurrentCultureIgnoreCase)>=0).ToList();
 SalesDataGrid.ItemsSource=null;SalesDataGrid.ItemsSource=visibleSales;UpdateSummary(visibleSales);
  // One date when From equals To, otherwise a range, each as dd.MM.yyyy, followed by the count of
  // visible rows.
  DateTime displayFrom=FromDatePicker.SelectedDate??DateTime.Today,displayTo=ToDatePicker.SelectedDate??displayFrom;string periodText=displayFrom==displayTo?displayFrom.ToString("dd.MM.yyyy"):displayFrom.ToString("dd.MM.yyyy")+" — "+displayTo.ToString("dd.MM.yyyy");PeriodText.Text=periodText+"  •  "+UiLocalizationService.T("SalesOperationsCaps")+": "+visibleSales.Count;
 // Uses a different message when a search found nothing than when the period simply has no sales.
 salesEmptyText.Text=filter.Length>0?UiLocalizationService.T("SalesSearchEmpty"):UiLocalizationService.T("NoSalesSelectedPeriod");salesEmptyPanel.Visibility=visibleSales.Count==0?Visibility.Visible:Visibility.Collapsed;
}
/// <summary>
/// Each sale's amount is split into cash and card parts by PaymentTypeService.Split, and the total
/// is the sum of those parts rather than of TotalPrice.
/// </summary>
void UpdateSummary(IList<Sale>source)
{
 decimal cash=0,card=0;
 foreach(Sale sale in source){PaymentTypeService.Split(sale.PaymentType,sale.TotalPrice,out decimal saleCash,out decimal saleCard);cash+=saleCash;card+=saleCard;}
 decimal total=cash+card;
// The average is total divided by count, with zero rows shown as 0 since decimal division by zero
// throws. For example, parts adding to 150 over 2 sales give 75.
CashTotalText.Text=AppSettingsService.FormatMoney(cash);CardTotalText.Text=AppSettingsService.FormatMoney(card);SalesTotalText.Text=AppSettingsService.FormatMoney(total);SalesCountText.Text=source.Count.ToString();AverageText.Text=AppSettingsService.FormatMoney(source.Count==0?0:total/source.Count);
}
/// <summary>
/// The dialog is modal; the list reloads after it closes so it shows the stored data as it is then.
/// </summary>
void OpenReceipts(){new ReceiptsWindow{Owner=this}.ShowDialog();RefreshSales();}
void Export()
{
 // Export writes visibleSales, so a search narrows the file too; with nothing to write, it shows a
 // notice and stops.
 if(visibleSales.Count==0)
 {
  MessageBox.Show(this,UiLocalizationService.T("NoExportData"),UiLocalizationService.T("ReportsTitleCaps"),MessageBoxButton.OK,MessageBoxImage.Information);
  return;
 }
 // The suggested name joins the two dates as yyyyMMdd, with an empty To falling back to From;
 // cancelling the dialog writes nothing.
 DateTime from=FromDatePicker.SelectedDate??DateTime.Today,to=ToDatePicker.SelectedDate??from;SaveFileDialog save=new(){Title=UiLocalizationService.T("SaveReport"),Filter="CSV (*.csv)|*.csv",FileName="sales_"+from.ToString("yyyyMMdd")+"_"+to.ToString("yyyyMMdd")+".csv"};if(save.ShowDialog(this)!=true)return;
 // Columns are semicolon-separated; the first header is the literal Id and the rest are
 // translated.
 StringBuilder csv=new();csv.Append("Id;").Append(UiLocalizationService.T("ProductCaps")).Append(';').Append(UiLocalizationService.T("AmountCaps")).Append(';').Append(UiLocalizationService.T("PaymentCaps")).Append(';').AppendLine(UiLocalizationService.T("DateTimeHeaderCaps"));
 // The amount uses the invariant culture, so its decimal separator is a dot whatever the UI
 // language, and the date is yyyy-MM-dd HH:mm:ss. Text fields go through Escape; the Id is written
 // as is.
 foreach(Sale sale in visibleSales){csv.Append(sale.Id).Append(';').Append(Escape(sale.ProductName)).Append(';').Append(sale.TotalPrice.ToString(CultureInfo.InvariantCulture)).Append(';').Append(Escape(sale.PaymentText)).Append(';').AppendLine(sale.SaleDate.ToString("yyyy-MM-dd HH:mm:ss"));}
 // UTF8Encoding(true) writes a byte-order mark. IO and permission failures are shown and end the
 // export; any other exception propagates.
 try{File.WriteAllText(save.FileName,csv.ToString(),new UTF8Encoding(true));}
 catch(Exception ex) when(ex is IOException||ex is UnauthorizedAccessException){MessageBox.Show(this,ex.Message,UiLocalizationService.T("ReportsTitleCaps"),MessageBoxButton.OK,MessageBoxImage.Error);return;}
 // The saved path is passed as the first format argument of the translated message.
 MessageBox.Show(this,string.Format(UiLocalizationService.T("ReportSaved"),save.FileName),UiLocalizationService.T("ReportsTitleCaps"),MessageBoxButton.OK,MessageBoxImage.Information);
}
/// <summary>
/// Wraps the value in double quotes and doubles any quote inside, so a"b becomes "a""b"; null
/// becomes an empty quoted field.
/// </summary>
static string Escape(string value){return "\""+(value??string.Empty).Replace("\"","\"\"")+"\"";}
}
