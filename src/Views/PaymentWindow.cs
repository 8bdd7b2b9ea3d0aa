/*
 * Shows a modal dialog that records a payment against a debt. It displays the customer, the
 * description and the remaining balance, and collects an amount and a cash or card choice. The
 * selected method is held as a string that the two toggle buttons overwrite and then redraw
 * through UpdateMethodButtons. Confirming validates the amount against the balance, then fills
 * Amount and PaymentDate and sets DialogResult. Cancel sets it to false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AlnoNor.Models;
using AlnoNor.Services;
namespace AlnoNor.Views;

internal sealed class PaymentWindow:Window{
    public decimal Amount{get;private set;}
    public string PaymentMethod=>paymentMethod;
    public DateTime PaymentDate{get;private set;}
    /// <summary>
    /// This field holds either "Cash" or "Card", starts as "Cash", and is what PaymentMethod
    /// returns.
    /// </summary>
    string paymentMethod="Cash";
    readonly TextBox amountBox;
    readonly Button cashButton;readonly Button cardButton;
    public PaymentWindow(CustomerDebt debt){Title="Внести оплату — "+debt.CustomerName;Width=540;Height=505;ResizeMode=ResizeMode.NoResize;WindowStartupLocation=WindowStartupLocation.CenterOwner;FontFamily=new FontFamily("Segoe UI Variable Text, Segoe UI");SetResourceReference(BackgroundProperty,"AppBackgroundBrush");SetResourceReference(ForegroundProperty,"InkBrush");
        // The six rows are the title, summary, amount, method, date and buttons, with row 5 taking
        // the remaining height.
        var root=CustomerEditWindow.DialogGrid(6);root.Children.Add(CustomerEditWindow.DialogTitle("Внести оплату"));
        var summary=new Border{BorderThickness=new Thickness(1),CornerRadius=new CornerRadius(8),Padding=new Thickness(14,10,14,10),Margin=new Thickness(0,0,0,12)};summary.SetResourceReference(Border.BackgroundProperty,"InputBrush");summary.SetResourceReference(Border.BorderBrushProperty,"LineBrush");
        var info=new StackPanel();info.Children.Add(new TextBlock{Text=debt.CustomerName+"  •  "+debt.Description,FontSize=14,FontWeight=FontWeights.SemiBold});info.Children.Add(new TextBlock{Text="Остаток долга: "+AppSettingsService.FormatMoney(debt.Balance),FontSize=16,FontWeight=FontWeights.Bold,Margin=new Thickness(0,5,0,0)});summary.Child=info;Grid.SetRow(summary,1);root.Children.Add(summary);
        // This reuses the shared text field and then enlarges its font so the amount stands out.
        amountBox=CustomerEditWindow.AddTextField(root,2,"Сумма оплаты",string.Empty);amountBox.FontSize=18;amountBox.FontWeight=FontWeights.SemiBold;
        var methodPanel=new StackPanel{Margin=new Thickness(0,0,0,12)};methodPanel.Children.Add(new TextBlock{Text="Способ оплаты",FontWeight=FontWeights.SemiBold,Margin=new Thickness(0,0,0,6)});var methodGrid=new Grid();methodGrid.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)});methodGrid.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(10)});methodGrid.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)});
        cashButton=CustomersWindow.ActionButton("НАЛИЧНЫЕ",0,"Secondary");cardButton=CustomersWindow.ActionButton("КАРТА",0,"Secondary");Grid.SetColumn(cardButton,2);methodGrid.Children.Add(cashButton);methodGrid.Children.Add(cardButton);methodPanel.Children.Add(methodGrid);Grid.SetRow(methodPanel,3);root.Children.Add(methodPanel);
        // The shown date is the time the window opened. Confirming overwrites PaymentDate with the
        // time of the click.
        PaymentDate=DateTime.Now;var datePanel=new StackPanel{Margin=new Thickness(0,0,0,8)};datePanel.Children.Add(new TextBlock{Text="Дата поступления",FontWeight=FontWeights.SemiBold,Margin=new Thickness(0,0,0,5)});datePanel.Children.Add(new TextBlock{Text=PaymentDate.ToString("dd.MM.yyyy  HH:mm")+"  •  "+UiLocalizationService.T("RecordedAutomatically"),FontSize=14});Grid.SetRow(datePanel,4);root.Children.Add(datePanel);
        var panel=new StackPanel{Orientation=Orientation.Horizontal,HorizontalAlignment=HorizontalAlignment.Right,VerticalAlignment=VerticalAlignment.Bottom};var secondary=CustomersWindow.ActionButton("ОТМЕНА",110,"Secondary");secondary.Margin=new Thickness(0,14,8,0);
        var primary=CustomersWindow.ActionButton("ВНЕСТИ ОПЛАТУ",165,"Primary");primary.Margin=new Thickness(0,14,0,0);
        secondary.Click+=(_,_)=>DialogResult=false;
        // The amount must parse, be positive and not exceed debt.Balance. With a balance of 500,
        // 600 is rejected and 500 is accepted. On rejection the message shows the balance and
        // focuses the box, and the window stays open.
        primary.Click+=(_,_)=>{if(!DebtEditWindow.TryMoney(amountBox.Text,out var amount)||amount<=0||amount>debt.Balance){MessageBox.Show(this,"Сумма должна быть от 1 до "+AppSettingsService.FormatMoney(debt.Balance));amountBox.Focus();return;}Amount=amount;PaymentDate=DateTime.Now;DialogResult=true;};
        panel.Children.Add(secondary);panel.Children.Add(primary);Grid.SetRow(panel,5);root.Children.Add(panel);
        // UpdateMethodButtons is called once here so the initial "Cash" choice is drawn before the
        // window is shown.
        cashButton.Click+=(_,_)=>{paymentMethod="Cash";UpdateMethodButtons();};cardButton.Click+=(_,_)=>{paymentMethod="Card";UpdateMethodButtons();};UpdateMethodButtons();Content=root;Loaded+=delegate{amountBox.Focus();};}
    void UpdateMethodButtons(){StyleMethodButton(cashButton,paymentMethod=="Cash",UiLocalizationService.T("Cash"));StyleMethodButton(cardButton,paymentMethod=="Card",UiLocalizationService.T("Card"));}
    /// <summary>
    /// Each call replaces the button content with a new label, prefixed with a check mark when
    /// selected. A selected button gets white text, the brand background and a fixed border colour.
    /// An unselected one uses theme resources, so only one of the pair looks active at a time.
    /// </summary>
    static void StyleMethodButton(Button button,bool selected,string text){var label=new TextBlock{Text=(selected?"✓  ":string.Empty)+text,FontWeight=FontWeights.SemiBold};if(selected)label.Foreground=Brushes.White;else label.SetResourceReference(TextBlock.ForegroundProperty,"InkBrush");button.Content=label;button.SetResourceReference(BackgroundProperty,selected?"BrandButtonBrush":"PanelBrush");
        button.BorderBrush=selected?new SolidColorBrush(Color.FromRgb(29,78,216)):AlnoNor.Views.CustomersWindow.FrameBrush();if(selected)button.Foreground=Brushes.White;else button.SetResourceReference(ForegroundProperty,"InkBrush");}
}
