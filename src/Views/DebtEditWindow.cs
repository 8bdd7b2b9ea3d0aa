/*
 * Shows a modal form for recording a new debt, prefilled with an optional customer's name and
 * phone. The constructor lays out the client, amount, description and read-only date rows and
 * focuses the amount box. Save checks the fields in order, and only on success writes the results
 * to the public properties and sets DialogResult. The passed customer is never modified, so
 * callers read the properties instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AlnoNor.Models;
using AlnoNor.Services;
namespace AlnoNor.Views;

internal sealed class DebtEditWindow:Window{
    public string CustomerName{get;private set;}=string.Empty;
    public string Phone{get;private set;}=string.Empty;
    public string Description{get;private set;}=string.Empty;
    public decimal Amount{get;private set;}
    public DateTime DebtDate{get;private set;}
    readonly TextBox nameBox;readonly TextBox phoneBox;readonly TextBox descriptionBox;readonly TextBox amountBox;
    /// <summary>
    /// A null customer gives an empty title suffix and empty name and phone fields. The dialog uses
    /// six rows, with row 5 being the stretching button row.
    /// </summary>
    public DebtEditWindow(Customer? customer){var displayName=customer==null?string.Empty:customer.Name;Title="Добавить долг — "+displayName;Width=560;Height=575;ResizeMode=ResizeMode.NoResize;WindowStartupLocation=WindowStartupLocation.CenterOwner;FontFamily=new FontFamily("Segoe UI Variable Text, Segoe UI");SetResourceReference(BackgroundProperty,"AppBackgroundBrush");SetResourceReference(ForegroundProperty,"InkBrush");var root=CustomerEditWindow.DialogGrid(6);root.Children.Add(CustomerEditWindow.DialogTitle("Добавить долг"));
        // The name and phone fields share row 1 as two equal columns separated by a 12-unit gap.
        var clientGrid=new Grid{Margin=new Thickness(0,0,0,12)};clientGrid.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)});clientGrid.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(12)});clientGrid.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)});
        // FieldPanel returns a label followed by a hint, so inserting at index 1 places the input
        // between them.
        var namePanel=FieldPanel("Имя клиента",string.Empty);nameBox=TextField(displayName,15);namePanel.Children.Insert(1,nameBox);clientGrid.Children.Add(namePanel);
        var phonePanel=FieldPanel("Номер телефона",string.Empty);phoneBox=TextField(customer==null?string.Empty:customer.Phone,15);phonePanel.Children.Insert(1,phoneBox);Grid.SetColumn(phonePanel,2);clientGrid.Children.Add(phonePanel);Grid.SetRow(clientGrid,1);root.Children.Add(clientGrid);
        var amountPanel=AddFieldPanel(root,2,"Сумма долга","Например: 150 000");amountBox=new TextBox{Height=42,FontSize=18,FontWeight=FontWeights.SemiBold,VerticalContentAlignment=VerticalAlignment.Center,Padding=new Thickness(10,0,10,0)};CustomerEditWindow.StyleInput(amountBox);amountPanel.Children.Insert(1,amountBox);
        var descriptionPanel=AddFieldPanel(root,3,"Наименование товара","Например: телефон Samsung A55");descriptionBox=new TextBox{Height=40,FontSize=15,VerticalContentAlignment=VerticalAlignment.Center,Padding=new Thickness(10,0,10,0)};CustomerEditWindow.StyleInput(descriptionBox);descriptionPanel.Children.Insert(1,descriptionBox);
        // The shown date is the time the window opened. Save stamps DebtDate again with the time
        // of confirmation.
        DebtDate=DateTime.Now;var datePanel=AddFieldPanel(root,4,"Дата долга","Дата и время записываются автоматически");var dateBox=new Border{Height=40,BorderThickness=new Thickness(1),CornerRadius=new CornerRadius(7),Padding=new Thickness(11,0,11,0)};dateBox.SetResourceReference(Border.BackgroundProperty,"InputBrush");dateBox.SetResourceReference(Border.BorderBrushProperty,"LineBrush");dateBox.Child=new TextBlock{Text=DebtDate.ToString("dd.MM.yyyy  HH:mm"),FontSize=15,FontWeight=FontWeights.SemiBold,VerticalAlignment=VerticalAlignment.Center};datePanel.Children.Insert(1,dateBox);
        // Focus goes to the amount box because the name and phone are usually prefilled from the
        // customer.
        AddButtons(root,5);Content=root;Loaded+=delegate{amountBox.Focus();};}
    static TextBox TextField(string value,double fontSize){var box=new TextBox{Text=value??string.Empty,Height=40,FontSize=fontSize,VerticalContentAlignment=VerticalAlignment.Center,Padding=new Thickness(10,0,10,0)};CustomerEditWindow.StyleInput(box);return box;}
    static StackPanel AddFieldPanel(Grid root,int row,string label,string hint){var panel=FieldPanel(label,hint);panel.Margin=new Thickness(0,0,0,12);Grid.SetRow(panel,row);root.Children.Add(panel);return panel;}
    static StackPanel FieldPanel(string label,string hint){var panel=new StackPanel{Children={new TextBlock{Text=label,FontSize=13,FontWeight=FontWeights.SemiBold,Margin=new Thickness(0,0,0,5)}}};var hintText=new TextBlock{Text=hint,FontSize=11,Margin=new Thickness(2,4,0,0)};hintText.SetResourceReference(TextBlock.ForegroundProperty,"MutedBrush");panel.Children.Add(hintText);return panel;}
    void AddButtons(Grid root,int row){var panel=new StackPanel{Orientation=Orientation.Horizontal,HorizontalAlignment=HorizontalAlignment.Right,VerticalAlignment=VerticalAlignment.Bottom};var secondary=CustomersWindow.ActionButton("ОТМЕНА",110,"Secondary");secondary.Margin=new Thickness(0,14,8,0);
        var primary=CustomersWindow.ActionButton("ДОБАВИТЬ ДОЛГ",160,"Primary");primary.Margin=new Thickness(0,14,0,0);
        secondary.Click+=(_,_)=>DialogResult=false;primary.Click+=(_,_)=>Save();panel.Children.Add(secondary);panel.Children.Add(primary);Grid.SetRow(panel,row);root.Children.Add(panel);}
    /// <summary>
    /// The checks run in the order name, amount, then description. The first failure shows a
    /// message, focuses that box and returns, leaving the window open. The amount must parse and be
    /// strictly positive, so "0" and "-5" are rejected.
    /// </summary>
    void Save(){if(string.IsNullOrWhiteSpace(nameBox.Text)){MessageBox.Show(this,"Введите имя клиента.");nameBox.Focus();return;}if(!TryMoney(amountBox.Text,out var amount)||amount<=0){MessageBox.Show(this,UiLocalizationService.T("CheckAmount"));amountBox.Focus();return;}if(string.IsNullOrWhiteSpace(descriptionBox.Text)){MessageBox.Show(this,UiLocalizationService.T("EnterProductName"));descriptionBox.Focus();return;}CustomerName=nameBox.Text.Trim();Phone=phoneBox.Text.Trim();Description=descriptionBox.Text.Trim();Amount=amount;DebtDate=DateTime.Now;DialogResult=true;}
    /// <summary>
    /// The text is parsed with the current culture first and then with the invariant culture. If
    /// the current culture rejects "12.5", the second attempt reads it as 12.5. NumberStyles.Any
    /// also accepts group separators, surrounding whitespace and currency symbols.
    /// </summary>
    internal static bool TryMoney(string text,out decimal value)=>decimal.TryParse(text,System.Globalization.NumberStyles.Any,System.Globalization.CultureInfo.CurrentCulture,out value)||decimal.TryParse(text,System.Globalization.NumberStyles.Any,System.Globalization.CultureInfo.InvariantCulture,out value);
}
