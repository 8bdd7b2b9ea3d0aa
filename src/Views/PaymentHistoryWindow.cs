/*
 * Builds a read-only summary of one debt: a title, the customer and description, three total
 * cards, and a table of the payments passed in. The totals come from the debt's own amount, paid
 * and balance values, not from summing the given list. It reuses CustomersWindow's static helpers
 * for muted text, tables, columns, cards and buttons, and binds its table to
 * CustomersWindow.PaymentRow, so the look and cell texts match the customers window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using AlnoNor.Models;
using AlnoNor.Services;

namespace AlnoNor.Views;

/// <summary>
/// Read-only list of a debt's payments under the debt's amount, paid total and balance. It only
/// shows what it is given: the caller reads the payments, and nothing is changed here.
/// </summary>
public sealed class PaymentHistoryWindow : Window
{
    public PaymentHistoryWindow(CustomerDebt debt, List<DebtPayment> payments)
    {
        Title = UiLocalizationService.T("PaymentHistory") + " — " + debt.CustomerName;
        Width = 760;
        Height = 520;
        MinWidth = 640;
        MinHeight = 440;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI");
        SetResourceReference(BackgroundProperty, "AppBackgroundBrush");
        SetResourceReference(ForegroundProperty, "InkBrush");

        var root = new Grid { Margin = new Thickness(24) };
        // All six rows size to their content except row 4, the table, which takes all remaining
        // height.
        for (int i = 0; i < 6; i++) root.RowDefinitions.Add(new RowDefinition { Height = i == 4 ? new GridLength(1, GridUnitType.Star) : GridLength.Auto });
        var title = CustomerEditWindow.DialogTitle(UiLocalizationService.T("PaymentHistory"));
        title.Margin = new Thickness(0, 0, 0, 4);
        root.Children.Add(title);
        var subtitle = CustomersWindow.Muted(debt.CustomerName + "  •  " + debt.Description, 13);
        subtitle.TextTrimming = TextTrimming.CharacterEllipsis;
        subtitle.Margin = new Thickness(0, 0, 0, 14);
        Grid.SetRow(subtitle, 1);
        root.Children.Add(subtitle);

        var totals = new UniformGrid { Rows = 1, Margin = new Thickness(0, 0, 0, 14) };
        AddTotal(totals, "DebtTotalCaps", debt.Amount, "InkBrush");
        AddTotal(totals, "PaidTotalCaps", debt.PaidAmount, "SuccessBrush");
        AddTotal(totals, "BalanceTotalCaps", debt.Balance, "DangerBrush");
        Grid.SetRow(totals, 2);
        root.Children.Add(totals);

        var listHeader = new Grid { Margin = new Thickness(0, 0, 0, 8) };
        listHeader.ColumnDefinitions.Add(new ColumnDefinition());
        listHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        listHeader.Children.Add(CustomersWindow.Muted(UiLocalizationService.T("AllDebtPaymentsCaps"), 11));
        // The count is put into the catalogue pattern by replacing "{0}", so any other braces in
        // the translated text are left as they are. For example, a pattern "{0} payments" with
        // three payments reads "3 payments".
        var count = CustomersWindow.Muted(UiLocalizationService.T("PaymentsCountPattern").Replace("{0}", payments.Count.ToString(UiLocalizationService.CurrentCulture)), 12);
        Grid.SetColumn(count, 1);
        listHeader.Children.Add(count);
        Grid.SetRow(listHeader, 3);
        root.Children.Add(listHeader);

        var grid = CustomersWindow.Table();
        grid.Columns.Add(CustomersWindow.Column(UiLocalizationService.T("DateTimeCaps"), "DateText", new DataGridLength(1, DataGridLengthUnitType.Star)));
        grid.Columns.Add(CustomersWindow.Column(UiLocalizationService.T("AmountCaps"), "AmountText", new DataGridLength(1, DataGridLengthUnitType.Star)));
        grid.Columns.Add(CustomersWindow.Column(UiLocalizationService.T("PaymentMethodCaps"), "MethodText", new DataGridLength(1, DataGridLengthUnitType.Star)));
        // The list is bound as given, in the order the caller read it.
        grid.ItemsSource = payments.Select(payment => new CustomersWindow.PaymentRow(payment)).ToList();
        var empty = CustomersWindow.EmptyText(UiLocalizationService.T("NoPaymentsYet"));
        // The empty text covers the table's cell only when there are no payments.
        empty.Visibility = payments.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        Grid.SetRow(grid, 4);
        Grid.SetRow(empty, 4);
        root.Children.Add(grid);
        root.Children.Add(empty);

        var closeButton = CustomersWindow.ActionButton(UiLocalizationService.T("CloseCaps"), 120, "Secondary");
        closeButton.Margin = new Thickness(0, 14, 0, 0);
        closeButton.HorizontalAlignment = HorizontalAlignment.Right;
        closeButton.Click += (_, _) => Close();
        Grid.SetRow(closeButton, 5);
        root.Children.Add(closeButton);
        Content = root;
    }

    /// <summary>
    /// One card per total; the UniformGrid gives the three cards equal widths, 10 apart.
    /// </summary>
    private static void AddTotal(UniformGrid totals, string captionKey, decimal value, string accentResource)
    {
        var stack = new StackPanel();
        stack.Children.Add(CustomersWindow.Muted(UiLocalizationService.T(captionKey), 10));
        var amount = new TextBlock { Text = AppSettingsService.FormatMoney(value), FontSize = 18, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 4, 0, 0) };
        amount.SetResourceReference(TextBlock.ForegroundProperty, accentResource);
        stack.Children.Add(amount);
        var card = CustomersWindow.Card(stack);
        // Uses a tighter padding than the default card's 18 by 16.
        card.Padding = new Thickness(14, 10, 14, 10);
        // The number of cards before this one decides the margins. The first card gets 0 left and
        // 5 right, the second 5 and 5, and the third 5 and 0, so neighbours sit 10 apart and the
        // outer edges stay flush.
        card.Margin = new Thickness(totals.Children.Count == 0 ? 0 : 5, 0, totals.Children.Count == 2 ? 0 : 5, 0);
        totals.Children.Add(card);
    }
}
