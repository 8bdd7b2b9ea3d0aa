/*
 * Shows a modal dialog that creates or edits a customer and holds the layout helpers that the debt
 * and payment dialogs reuse. Save validates the form, copies the trimmed texts onto the same
 * Customer object and sets DialogResult. Cancel only sets DialogResult to false, so the customer
 * changes only after a successful save.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AlnoNor.Models;
namespace AlnoNor.Views;

internal sealed class CustomerEditWindow:Window{
    public Customer Customer{get;private set;}
    readonly TextBox nameBox;readonly TextBox phoneBox;readonly TextBox noteBox;
    /// <summary>
    /// The title depends on whether Customer.Id is zero. The five grid rows hold the title, the
    /// three fields in rows 1 to 3, and the buttons in row 4, which is the stretching row.
    /// </summary>
    public CustomerEditWindow(Customer? customer){Customer=customer??new Customer{CreatedAt=DateTime.Now};Title=Customer.Id==0?"Новый клиент":"Карточка клиента";Width=520;Height=430;ResizeMode=ResizeMode.NoResize;WindowStartupLocation=WindowStartupLocation.CenterOwner;FontFamily=new FontFamily("Segoe UI Variable Text, Segoe UI");SetResourceReference(BackgroundProperty,"AppBackgroundBrush");SetResourceReference(ForegroundProperty,"InkBrush");var root=DialogGrid(5);root.Children.Add(DialogTitle(Title));nameBox=AddTextField(root,1,"Имя клиента",Customer.Name);phoneBox=AddTextField(root,2,"Телефон",Customer.Phone);noteBox=AddTextField(root,3,"Заметка",Customer.Note);AddDialogButtons(root,4,Save);Content=root;}
    /// <summary>
    /// A blank name shows a message and returns without setting DialogResult, so the window stays
    /// open. Phone and note may be empty.
    /// </summary>
    void Save(){if(string.IsNullOrWhiteSpace(nameBox.Text)){MessageBox.Show(this,"Введите имя клиента.");return;}Customer.Name=nameBox.Text.Trim();Customer.Phone=phoneBox.Text.Trim();Customer.Note=noteBox.Text.Trim();DialogResult=true;}
    /// <summary>
    /// Every row but the last sizes to its content, and the last takes the remaining space. With 5
    /// rows, rows 0 to 3 are Auto and row 4 is Star, so the bottom-aligned buttons end up at the
    /// window's bottom edge.
    /// </summary>
    internal static Grid DialogGrid(int rows){var grid=new Grid{Margin=new Thickness(24)};for(int i=0;i<rows;i++)grid.RowDefinitions.Add(new RowDefinition{Height=i==rows-1?new GridLength(1,GridUnitType.Star):GridLength.Auto});return grid;}
    internal static TextBlock DialogTitle(string text)=>new(){Text=text,FontSize=23,FontWeight=FontWeights.Bold,Margin=new Thickness(0,0,0,16)};
    internal static TextBox AddTextField(Grid root,int row,string label,string? value){var panel=new StackPanel{Margin=new Thickness(0,0,0,12)};panel.Children.Add(new TextBlock{Text=label,FontSize=12,FontWeight=FontWeights.SemiBold,Margin=new Thickness(0,0,0,5)});var box=new TextBox{Text=value??string.Empty,Height=38,FontSize=14,VerticalContentAlignment=VerticalAlignment.Center,Padding=new Thickness(10,0,10,0)};StyleInput(box);panel.Children.Add(box);Grid.SetRow(panel,row);root.Children.Add(panel);return box;}
    internal static void StyleInput(TextBox box){box.BorderThickness=new Thickness(1.5);box.BorderBrush=AlnoNor.Views.CustomersWindow.FrameBrush();box.SetResourceReference(BackgroundProperty,"InputBrush");box.SetResourceReference(ForegroundProperty,"InkBrush");}
    /// <summary>
    /// This is an instance method because its handlers set this window's DialogResult. The save
    /// callback decides for itself whether to close the window.
    /// </summary>
    internal void AddDialogButtons(Grid root,int row,Action save){var panel=new StackPanel{Orientation=Orientation.Horizontal,HorizontalAlignment=HorizontalAlignment.Right,VerticalAlignment=VerticalAlignment.Bottom};var secondary=CustomersWindow.ActionButton("ОТМЕНА",110,"Secondary");var primary=CustomersWindow.ActionButton("СОХРАНИТЬ",130,"Primary");secondary.Margin=new Thickness(0,14,8,0);primary.Margin=new Thickness(0,14,0,0);secondary.Click+=(_,_)=>DialogResult=false;primary.Click+=(_,_)=>save();panel.Children.Add(secondary);panel.Children.Add(primary);Grid.SetRow(panel,row);root.Children.Add(panel);}
}
