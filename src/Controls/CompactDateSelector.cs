/*
 * A button that shows a date as dd.MM.yyyy beside a chevron, and each click opens or closes a
 * calendar popup below it. All date changes go through the SelectedDate setter. The setter drops
 * the time part, updates the text and copies the value into the calendar while the updating flag
 * is set, then raises SelectedDateChanged. A day picked in the calendar comes back through that
 * same setter and closes the popup. Colours are resource references, so they follow the current
 * resources.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Controls.Primitives;

namespace AlnoNor.Controls;

public sealed class CompactDateSelector : Button
{
    private readonly TextBlock dateText;
    private readonly Calendar calendar;
    private readonly Popup popup;
    private DateTime? selectedDate;
    /// <summary>
    /// True only while the setter writes into the calendar, so the calendar handler does not treat
    /// that write as a user pick.
    /// </summary>
    private bool updating;

    public event EventHandler? SelectedDateChanged;

    public CompactDateSelector()
    {
        Width = 144; Height = 40;
        Padding = new Thickness(12, 0, 10, 0);
        HorizontalContentAlignment = HorizontalAlignment.Stretch;
        SetResourceReference(BackgroundProperty, "InputBrush");
        SetResourceReference(ForegroundProperty, "InkBrush");
        SetResourceReference(BorderBrushProperty, "LineBrush");

        var content = new Grid();
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        dateText = new TextBlock { FontSize = 13, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center };
        dateText.SetResourceReference(TextBlock.ForegroundProperty, "InkBrush");
        var chevron = new TextBlock { Text = "⌄", FontSize = 15, FontWeight = FontWeights.Bold, Margin = new Thickness(8, -2, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        chevron.SetResourceReference(TextBlock.ForegroundProperty, "MutedBrush");
        Grid.SetColumn(chevron, 1);
        content.Children.Add(dateText); content.Children.Add(chevron);
        Content = content;

        calendar = new Calendar { SelectionMode = CalendarSelectionMode.SingleDate };
        calendar.SetResourceReference(BackgroundProperty, "PanelBrush");
        calendar.SetResourceReference(ForegroundProperty, "InkBrush");
        calendar.SelectedDatesChanged += (_,_) => {
            // A cleared calendar selection is ignored, so the control keeps its last date instead
            // of turning null.
            if (updating || !calendar.SelectedDate.HasValue) return;
            SelectedDate = calendar.SelectedDate.Value;
            popup.IsOpen = false;
        };
        var popupShell = new Border { Padding = new Thickness(8), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(10) };
        popupShell.SetResourceReference(Border.BackgroundProperty, "PanelBrush");
        popupShell.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        if (Application.Current is not null)
            popupShell.Effect = Application.Current.TryFindResource("ShadowEffect") as Effect;
        popupShell.Child = calendar;
        popup = new Popup {
            Placement = PlacementMode.Bottom, PlacementTarget = this,
            VerticalOffset = 6, AllowsTransparency = true, StaysOpen = false,
            PopupAnimation = PopupAnimation.Fade, Child = popupShell
        };

        // Because StaysOpen is false, a click outside the popup also closes it.
        Click += (_,_) => popup.IsOpen = !popup.IsOpen;
        Unloaded += (_,_) => popup.IsOpen = false;
        // Runs after the popup exists, because the setter writes to the calendar; the text shows
        // today from the start.
        SelectedDate = DateTime.Today;
    }

    public DateTime? SelectedDate
    {
        get => selectedDate;
        set {
            var normalized = value?.Date;
            // Comparison is on the date part only, so setting 14:30 on the current day changes
            // nothing and raises no event.
            if (selectedDate == normalized) return;
            selectedDate = normalized;
            // A null date shows a dash.
            dateText.Text = selectedDate?.ToString("dd.MM.yyyy") ?? "—";
            updating = true;
            calendar.SelectedDate = selectedDate;
            // DisplayDate moves the calendar to the month of the selected date.
            if (selectedDate.HasValue) calendar.DisplayDate = selectedDate.Value;
            updating = false;
            SelectedDateChanged?.Invoke(this, EventArgs.Empty);
        }
    }
    /// <summary>
    /// These members expose the popup state and the shown text to tests.
    /// </summary>
    public bool IsCalendarOpenForTest => popup.IsOpen;
    public string DisplayTextForTest => dateText.Text;
    public void OpenCalendarForTest() => popup.IsOpen = true;
}
