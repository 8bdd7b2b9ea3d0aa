/*
 * Static styling helpers for the cashier window's modern layout. Navigation buttons reuse
 * SetButtonText and then take their background and border from resources; quick-action buttons get
 * a centred fixed-height label and a Tag marker; header status badges restyle the Border that
 * encloses a given TextBlock.
 */
using System.Windows;
using System.Windows.Controls;

namespace AlnoNor.Views;

public sealed partial class CashierWindow : Window
{
    /// <summary>
    /// SetButtonText runs first, so the label is rebuilt and Tag is cleared. Setting Effect to null
    /// removes the shadow FrameButton adds.
    /// </summary>
    private static void StyleModernNavigationButton(Button button, string text, System.Windows.Media.Brush foreground)
    {
        if (button == null) return;
        SetButtonText(button, text, foreground);
        button.Height = 40;
        button.Margin = new Thickness(0, 0, 0, 8);
        button.Padding = new Thickness(14, 0, 14, 0);
        button.SetResourceReference(Control.BackgroundProperty, "SlateButtonBrush");
        button.SetResourceReference(Control.BorderBrushProperty, "LineBrush");
        button.BorderThickness = new Thickness(1);
        button.Effect = null;
    }

    private static void StyleModernQuickActionButton(
        Button button,
        string text,
        System.Windows.Media.Brush foreground,
        System.Windows.Media.Brush background,
        System.Windows.Media.Brush border)
    {
        if (button == null) return;
        // The Tag marks the button as a quick action; SetButtonText or SetShiftButtonContent clear
        // it if they run later.
        button.Tag = "PosQuickAction";
        button.Content = new TextBlock
        {
            Text = text,
            Foreground = foreground,
            FontWeight = FontWeights.Bold,
            FontSize = 11.5,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            TextTrimming = TextTrimming.None,
            LineHeight = 13
        };
        // Height, MinHeight and MaxHeight are all 44 so the button keeps one size; a label wrapped
        // onto two 13 px lines still fits.
        button.Height = 44;
        button.MinHeight = 44;
        button.MaxHeight = 44;
        button.Padding = new Thickness(8, 0, 8, 0);
        button.HorizontalContentAlignment = HorizontalAlignment.Center;
        button.Foreground = foreground;
        button.Background = background;
        button.BorderBrush = border;
        button.BorderThickness = new Thickness(1);
        button.Effect = null;
        // Clearing FocusVisualStyle removes the default dashed focus rectangle.
        button.FocusVisualStyle = null;
    }

    /// <summary>
    /// Restyles the nearest Border ancestor found by FindLogicalAncestor rather than the TextBlock
    /// itself; if the text is null or no Border is found, nothing changes.
    /// </summary>
    private static void StyleHeaderStatusBadge(TextBlock text, System.Windows.Media.Brush background, System.Windows.Media.Brush border)
    {
        if (text == null) return;
        var badge = FindLogicalAncestor<Border>(text);
        if (badge == null) return;
        badge.Background = background;
        badge.BorderBrush = border;
        badge.BorderThickness = new Thickness(1);
        badge.CornerRadius = new CornerRadius(10);
        badge.Effect = Shadow(0.05, 10, 1);
    }
}
