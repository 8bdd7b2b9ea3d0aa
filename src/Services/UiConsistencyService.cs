/*
 * Imposes a uniform look on WPF windows by walking each window's visual tree and rewriting the
 * sizes, fonts, colours, templates and caption casing of buttons, single-line text boxes, combo
 * boxes, date pickers, data grids and rounded borders. RegisterWindowHandler hooks the Loaded
 * event of all Window instances once per process. It runs Apply at once, then again at
 * application-idle priority, followed by layout passes and FitVisibleText, which shrinks
 * single-line text that overflows its laid-out width. Button styling picks a branch by Tag, size
 * and caption, takes colours from the current theme through the brush helpers, and corrects weak
 * contrast with relative-luminance maths. Audit and RefinedButtonsAreValidForTest walk the same
 * tree without changing it and report how far a window matches these rules.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace AlnoNor.Services;

public static class UiConsistencyService
{
    /// <summary>
    /// Shared target sizes: StyleButton, the input stylers and StyleDataGrid set these, and
    /// AuditRecursive checks buttons and grids against the same constants, so changing one moves
    /// both the styling and the audit expectation.
    /// </summary>
    public const double ActionHeight = 40;
    public const double InputHeight = 40;
    public const double TableRowHeight = 40;
    /// <summary>
    /// Corner radius of the button chrome. The focus ring uses this plus 2, so the 2-pixel ring
    /// follows the chrome's curve around its 1-pixel margin.
    /// </summary>
    public const double CornerRadiusValue = 9;
    /// <summary>
    /// Set on the first RegisterWindowHandler call so that the class handler is added only once;
    /// later calls return at once.
    /// </summary>
    private static bool registered;

    public static void RegisterWindowHandler()
    {
        if (registered)
        {
            return;
        }

        registered = true;
        // A class handler for Loaded on the Window type fires for each window instance, subclasses
        // included, without any window subscribing itself.
        EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.LoadedEvent, new RoutedEventHandler((sender, _) =>
        {
            if (sender is not Window window)
            {
                return;
            }

            // This pass runs while Loaded is being raised, when some templated or item content may
            // not yet be in the visual tree; the queued pass below reaches it.
            Apply(window);
            // ApplicationIdle runs after the dispatcher's higher-priority work such as binding and
            // layout. Styling is applied again, then UpdateLayout refreshes ActualWidth, which
            // FitVisibleText depends on because it skips blocks narrower than 12. The last
            // UpdateLayout reflows the window after any font shrinking.
            window.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                Apply(window);
                window.UpdateLayout();
                FitVisibleText(window);
                window.UpdateLayout();
            }));
        }));
    }

    /// <summary>
    /// Safe to repeat on one window. Captions already in sentence case come back unchanged from
    /// SentenceCase, and a caption already wrapped in a TextBlock is restyled in place.
    /// </summary>
    public static void Apply(Window? window)
    {
        if (window is null)
        {
            return;
        }

        // The comma-separated name is a WPF fallback list; glyphs come from the first listed face
        // that is installed.
        window.FontFamily = new FontFamily("Segoe UI Variable Text, Segoe UI");
        ApplyRecursive(window, window);
    }

    /// <summary>
    /// Does nothing when there is no current Application, for example when no WPF application
    /// object has been created.
    /// </summary>
    public static void ApplyOpenWindows()
    {
        if (Application.Current is null)
        {
            return;
        }

        foreach (Window window in Application.Current.Windows)
        {
            Apply(window);
        }
    }

    /// <summary>
    /// A null window yields an empty audit, not an exception.
    /// </summary>
    public static UiConsistencyAudit Audit(Window? window)
    {
        var audit = new UiConsistencyAudit();
        if (window is not null)
        {
            AuditRecursive(window, audit);
        }

        return audit;
    }

    /// <summary>
    /// Depth-first walk. The checks are separate ifs, and children are visited after the node is
    /// styled, so parts inside a styled control's template are reached too. The TextBlock filter
    /// and IsInternalControl keep those parts as they were.
    /// </summary>
    private static void ApplyRecursive(DependencyObject item, Window owner)
    {
        if (item is Button button && !IsInternalControl(button))
        {
            StyleButton(button, owner);
        }

        // Only literal, unbound text is recased. Bound text and text inside grids, calendars, date
        // pickers and combo boxes is skipped, so data values and control parts keep their case.
        if (item is TextBlock text &&
            !BindingOperations.IsDataBound(text, TextBlock.TextProperty) &&
            !HasAncestor<DataGrid>(text) &&
            !HasAncestor<System.Windows.Controls.Calendar>(text) &&
            !HasAncestor<DatePicker>(text) &&
            !HasAncestor<ComboBox>(text))
        {
            text.Text = SentenceCase(text.Text);
        }

        // Boxes that accept Return keep their own height, because a fixed 40 would cut a
        // multi-line box to a single line.
        if (item is TextBox box && !box.AcceptsReturn)
        {
            StyleTextBox(box);
        }

        if (item is ComboBox selector)
        {
            StyleSelector(selector);
        }

        if (item is DatePicker picker)
        {
            StyleDatePicker(picker);
        }

        if (item is DataGrid grid)
        {
            StyleDataGrid(grid);
        }

        // Every Border is passed in, including those inside control templates; StylePanel itself
        // rejects thin, square or small ones.
        if (item is Border border)
        {
            StylePanel(border);
        }

        var count = VisualTreeHelper.GetChildrenCount(item);
        for (var index = 0; index < count; index++)
        {
            ApplyRecursive(VisualTreeHelper.GetChild(item, index), owner);
        }
    }

    /// <summary>
    /// Order matters: the caption is recased and possibly wrapped in a TextBlock before any branch
    /// runs, so tagged and untagged buttons share that handling. The three Tag values then return
    /// early with their own geometry and skip the danger and contrast steps that untagged buttons
    /// go through.
    /// </summary>
    private static void StyleButton(Button button, Window owner)
    {
        NormalizeButtonCaption(button);
        var text = ButtonText(button);
        // This runs before FontSize and FontWeight are set below, so the caption block starts from
        // the old values. ApplyContentForeground later copies the new weight, and the idle second
        // pass recomputes the line height from the new size.
        EnsureReadableButtonCaption(button, text);
        // Quick actions size to their content (Width NaN) at a fixed height of 44. They are
        // recoloured only when the fill is neutral, so a coloured quick action keeps its fill.
        if (string.Equals(button.Tag as string, "PosQuickAction", StringComparison.Ordinal))
        {
            button.Width = double.NaN; button.Height = 44; button.MinWidth = 0; button.MinHeight = 44; button.MaxHeight = 44;
            button.Padding = new Thickness(8, 0, 8, 0); button.FontSize = 12.5; button.FontWeight = FontWeights.Bold;
            button.Cursor = Cursors.Hand;
            if (IsNeutralBrush(button.Background)) { button.Background = NeutralButtonBackground(); button.BorderBrush = FrameBrush(); button.Foreground = InkBrush(); }
            button.BorderThickness = new Thickness(1);
            button.FocusVisualStyle = null; button.Effect = null;
            ApplyContentForeground(button, button.Foreground);
            button.Template = RoundedButtonTemplate(preserveDisabledColor: false);
            return;
        }

        // Checkout actions keep their existing background and foreground; only geometry, font and
        // template change. The cash and card payment buttons get the template variant that stays
        // closer to full colour when disabled.
        if (string.Equals(button.Tag as string, "PosCheckoutAction", StringComparison.Ordinal))
        {
            button.Width = double.NaN; button.Height = ActionHeight; button.MinWidth = 0; button.MinHeight = ActionHeight; button.MaxHeight = ActionHeight;
            button.Padding = new Thickness(9, 0, 9, 0); button.FontSize = 12.5; button.FontWeight = FontWeights.Bold;
            button.Cursor = Cursors.Hand;
            button.BorderThickness = new Thickness(1);
            button.FocusVisualStyle = null; button.Effect = null;
            ApplyContentForeground(button, button.Foreground);
            button.Template = RoundedButtonTemplate(IsPaymentButton(button));
            return;
        }

        // Secondary actions are forced to the neutral gradient and ink text whatever their current
        // colours.
        if (string.Equals(button.Tag as string, "PosSecondaryAction", StringComparison.Ordinal))
        {
            button.Height = ActionHeight; button.MinHeight = ActionHeight; button.MaxHeight = ActionHeight; button.MinWidth = 96;
            button.Padding = new Thickness(12, 0, 12, 0); button.FontSize = 11; button.FontWeight = FontWeights.Bold;
            button.Cursor = Cursors.Hand;
            button.Background = NeutralButtonBackground(); button.BorderBrush = FrameBrush();
            button.BorderThickness = new Thickness(1); button.Foreground = InkBrush();
            button.FocusVisualStyle = null; button.Effect = null; ApplyContentForeground(button, button.Foreground);
            button.Template = RoundedButtonTemplate(preserveDisabledColor: false);
            return;
        }

        // Micro buttons become 36 by 36 squares with no padding. Others get ActionHeight and a
        // per-window width. A 25-character caption gets FontSize 11 and a 10-character caption
        // gets FontSize 12.
        if (IsMicroButton(button, text))
        {
            button.Width = 36; button.Height = 36; button.MinWidth = 36; button.MinHeight = 36; button.MaxHeight = 36;
            button.Padding = new Thickness(0); button.FontSize = 13;
        }
        else
        {
            button.Height = ActionHeight; button.MinHeight = ActionHeight; button.MaxHeight = ActionHeight; button.MinWidth = 96;
            button.Padding = new Thickness(13, 0, 13, 0); button.FontSize = text.Length > 22 ? 11 : 12; button.FontWeight = FontWeights.Bold;
            NormalizeWindowButtonWidth(button, owner, text);
        }

        button.Cursor = Cursors.Hand;
        button.BorderThickness = new Thickness(1);
        button.FocusVisualStyle = null;
        button.Effect = null;
        // Captions that match IsDangerText get the red theme set whatever the original fill.
        // Otherwise a neutral or missing fill becomes the neutral gradient, and a coloured fill is
        // kept with a translucent border.
        if (IsDangerText(text))
        {
            button.Background = DangerBackground(); button.BorderBrush = DangerBorder(); button.Foreground = DangerText(); ApplyContentForeground(button, DangerText());
        }
        else if (IsNeutralBrush(button.Background))
        {
            button.Background = NeutralButtonBackground(); button.BorderBrush = FrameBrush();
            ApplyContentForeground(button, button.Foreground);
        }
        else
        {
            button.BorderBrush = FilledButtonBorder();
            ApplyContentForeground(button, button.Foreground);
        }

        // Runs after the colour choice so that it judges the final colours. It can replace the
        // foreground, which is why the next line pushes the foreground into a TextBlock caption
        // again. The neutral and danger fills are gradients, not solid brushes, so those buttons
        // are not checked.
        EnsureButtonContrast(button);
        ApplyContentForeground(button, button.Foreground);
        // A new template instance is built on each call. Payment buttons get the variant that
        // keeps more colour when disabled.
        button.Template = RoundedButtonTemplate(preserveDisabledColor: IsPaymentButton(button));
    }

    /// <summary>
    /// Works only when both brushes are solid. In the dark theme, a very light fill (luminance
    /// above 0.62) with light text (above 0.55) becomes the dark input background with the theme
    /// ink. Otherwise a ratio of 4.0 or more is kept, and below that the foreground becomes
    /// whichever of white or dark ink contrasts more.
    /// </summary>
    private static void EnsureButtonContrast(Button button)
    {
        if (button.Background is not SolidColorBrush background ||
            button.Foreground is not SolidColorBrush foreground)
        {
            return;
        }

        var backgroundLuminance = RelativeLuminance(background.Color);
        var foregroundLuminance = RelativeLuminance(foreground.Color);
        if (IsDark() && backgroundLuminance > 0.62 && foregroundLuminance > 0.55)
        {
            button.Background = InputBackground();
            button.Foreground = InkBrush();
            return;
        }

        if (ContrastRatio(background.Color, foreground.Color) >= 4.0)
        {
            return;
        }

        // Example: on a fill of (128,128,128), luminance about 0.216, white gives 1.05/0.266 ≈
        // 3.9. This ink, with luminance about 0.0092, gives 0.266/0.0592 ≈ 4.5, so ink is chosen.
        var white = Color.FromRgb(255, 255, 255);
        var ink = Color.FromRgb(17, 24, 39);
        button.Foreground = ContrastRatio(background.Color, white) >= ContrastRatio(background.Color, ink)
            ? Solid(white)
            : Solid(ink);
    }

    /// <summary>
    /// Lighter luminance plus 0.05 over darker luminance plus 0.05. The result runs from 1 for
    /// equal colours to 21 for white on black (1.05/0.05), and the argument order does not matter.
    /// </summary>
    private static double ContrastRatio(Color first, Color second)
    {
        var firstLuminance = RelativeLuminance(first);
        var secondLuminance = RelativeLuminance(second);
        return (Math.Max(firstLuminance, secondLuminance) + 0.05) /
               (Math.Min(firstLuminance, secondLuminance) + 0.05);
    }

    /// <summary>
    /// Weights the linearised channels with the sRGB luminance coefficients, which sum to 1, giving
    /// 0 for black and 1 for white. Alpha is ignored, so a translucent brush is judged as if it
    /// were opaque.
    /// </summary>
    private static double RelativeLuminance(Color color)
    {
        return 0.2126 * LinearChannel(color.R) +
               0.7152 * LinearChannel(color.G) +
               0.0722 * LinearChannel(color.B);
    }

    /// <summary>
    /// Converts an 8-bit sRGB channel to linear light: small values use the linear segment and the
    /// rest use the 2.4 power curve. Example: 128 gives 0.502, then ((0.502+0.055)/1.055)^2.4 ≈
    /// 0.216.
    /// </summary>
    private static double LinearChannel(byte value)
    {
        var channel = value / 255.0;
        return channel <= 0.03928
            ? channel / 12.92
            : Math.Pow((channel + 0.055) / 1.055, 2.4);
    }

    /// <summary>
    /// Keyed on the owner's exact type name, so a subclass with another name gets no fixed minimum.
    /// With a minimum, the width is the larger of minimum and need, rounded up to a multiple of 4
    /// and capped at 190. Without one, an explicit width can only grow, up to 220, and a NaN width
    /// stays automatic.
    /// </summary>
    private static void NormalizeWindowButtonWidth(Button button, Window? owner, string text)
    {
        var ownerName = owner?.GetType().Name ?? string.Empty;
        var fixedMinimum = 0d;

        if (string.Equals(ownerName, "ReceiptsWindow", StringComparison.Ordinal) ||
            string.Equals(ownerName, "AddProductWindow", StringComparison.Ordinal))
        {
            fixedMinimum = 128;
        }
        else if (string.Equals(ownerName, "DashboardWindow", StringComparison.Ordinal))
        {
            fixedMinimum = 120;
        }
        else if (string.Equals(ownerName, "ReceiptWindow", StringComparison.Ordinal))
        {
            fixedMinimum = 118;
        }
        else if (string.Equals(ownerName, "ProductsWindow", StringComparison.Ordinal))
        {
            fixedMinimum = 118;
        }
        else if (string.Equals(ownerName, "SalesWindow", StringComparison.Ordinal))
        {
            fixedMinimum = 144;
        }
        else if (string.Equals(ownerName, "CustomersWindow", StringComparison.Ordinal))
        {
            fixedMinimum = 112;
        }
        else if (string.Equals(ownerName, "CustomerEditWindow", StringComparison.Ordinal) ||
                 string.Equals(ownerName, "DebtEditWindow", StringComparison.Ordinal) ||
                 string.Equals(ownerName, "PaymentWindow", StringComparison.Ordinal) ||
                 string.Equals(ownerName, "PaymentHistoryWindow", StringComparison.Ordinal))
        {
            // For these dialogs the minimum of 120 applies only to buttons that already had an
            // explicit width. Auto-sized buttons get only the MinWidth rule below.
            if (!double.IsNaN(button.Width) && button.Width > 0)
            {
                fixedMinimum = 120;
            }
        }

        // StyleButton set the padding to 13 on each side before this call, so a caption measuring
        // 70 needs ceil(70+13+13+8) = 104.
        var textWidth = Math.Ceiling(MeasureTextWidth(text, button) + button.Padding.Left + button.Padding.Right + 8);
        if (fixedMinimum > 0)
        {
            // Example in SalesWindow: a need of 104 against the minimum of 144 gives 144. A need
            // of 214 rounds up to 216 and is capped to 190.
            button.Width = Math.Min(190, RoundUp(Math.Max(fixedMinimum, textWidth), 4));
        }
        else if (!double.IsNaN(button.Width) && button.Width > 0)
        {
            button.Width = Math.Min(220, Math.Max(button.Width, textWidth));
        }

        // MinWidth only grows, and this rule never lifts it past 190. With a need of 104 and the
        // earlier MinWidth of 96, it becomes 104.
        button.MinWidth = Math.Max(button.MinWidth, Math.Min(textWidth, 190));
    }

    private static void StyleTextBox(TextBox box)
    {
        // The box named DiscountTextBox gets a compact, centred layout 30 high with zero padding.
        // AuditRecursive expects 30 for it and 40 for the other single-line boxes.
        if (string.Equals(box.Name, "DiscountTextBox", StringComparison.Ordinal))
        {
            box.Height = 30; box.MinHeight = 30; box.MaxHeight = 30; box.Padding = new Thickness(0);
            box.FontSize = 14; box.BorderThickness = new Thickness(1); box.BorderBrush = FrameBrush();
            box.VerticalContentAlignment = VerticalAlignment.Center; box.HorizontalContentAlignment = HorizontalAlignment.Center;
            return;
        }

        box.Height = InputHeight;
        box.MinHeight = InputHeight;
        box.BorderThickness = new Thickness(1);
        box.BorderBrush = FrameBrush();
        box.FontSize = 14;
        box.VerticalContentAlignment = VerticalAlignment.Center;
        // Padding is widened only when its left side is under 9, so a box that already has more
        // padding keeps it.
        if (box.Padding.Left < 9)
        {
            box.Padding = new Thickness(10, 0, 10, 0);
        }
    }

    private static void StyleSelector(ComboBox box)
    {
        box.Height = InputHeight;
        box.MinHeight = InputHeight;
        box.BorderThickness = new Thickness(1);
        box.BorderBrush = FrameBrush();
        box.FontSize = 13;
        box.VerticalContentAlignment = VerticalAlignment.Center;
    }

    private static void StyleDatePicker(DatePicker picker)
    {
        picker.Height = InputHeight;
        picker.MinHeight = InputHeight;
        picker.BorderThickness = new Thickness(1);
        picker.BorderBrush = FrameBrush();
        picker.FontSize = 13;
        picker.VerticalContentAlignment = VerticalAlignment.Center;
    }

    /// <summary>
    /// Each call assigns new header, row and cell Style objects, replacing any styles already set
    /// on these grid properties instead of merging with them. Rows cannot be added from the grid,
    /// and selection covers whole rows.
    /// </summary>
    private static void StyleDataGrid(DataGrid grid)
    {
        grid.RowHeight = TableRowHeight;
        grid.HeadersVisibility = DataGridHeadersVisibility.Column;
        grid.BorderThickness = new Thickness(1);
        grid.BorderBrush = PanelFrameBrush();
        grid.GridLinesVisibility = DataGridGridLinesVisibility.Horizontal;
        grid.HorizontalGridLinesBrush = GridLineBrush();
        grid.VerticalGridLinesBrush = Brushes.Transparent;
        grid.CanUserAddRows = false;
        grid.SelectionUnit = DataGridSelectionUnit.FullRow;

        // Brushes are taken from the theme at call time, so headers keep the theme in effect when
        // styling ran.
        var header = new Style(typeof(DataGridColumnHeader));
        header.Setters.Add(new Setter(Control.BackgroundProperty, InputBackground()));
        header.Setters.Add(new Setter(Control.ForegroundProperty, MutedBrush()));
        header.Setters.Add(new Setter(Control.BorderBrushProperty, PanelFrameBrush()));
        header.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 0, 1)));
        header.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(9, 0, 9, 0)));
        header.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.Bold));
        header.Setters.Add(new Setter(Control.FontSizeProperty, 10.0));
        header.Setters.Add(new Setter(FrameworkElement.HeightProperty, 38.0));
        grid.ColumnHeaderStyle = header;

        var row = new Style(typeof(DataGridRow));
        row.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.Transparent));
        row.Setters.Add(new Setter(Control.ForegroundProperty, InkBrush()));
        // Selected rows use the theme's selection tint with ink text. Cells stay transparent and
        // borderless, so the row colour shows through them.
        var selected = new Trigger { Property = DataGridRow.IsSelectedProperty, Value = true };
        selected.Setters.Add(new Setter(Control.BackgroundProperty, SelectionBrush()));
        selected.Setters.Add(new Setter(Control.ForegroundProperty, InkBrush()));
        row.Triggers.Add(selected);
        grid.RowStyle = row;

        var cell = new Style(typeof(DataGridCell));
        cell.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.Transparent));
        cell.Setters.Add(new Setter(Control.ForegroundProperty, InkBrush()));
        cell.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0)));
        cell.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(8, 0, 8, 0)));
        grid.CellStyle = cell;
    }

    /// <summary>
    /// Only framed, rounded borders are changed: zero left thickness, a top-left radius under 6, or
    /// a laid-out width under 52 means no change. A border not yet measured (ActualWidth 0) passes
    /// the width test. Example: thickness 2, radius 8 and width 300 become radius 12 and thickness
    /// 1, with the panel frame brush if the old brush was weak.
    /// </summary>
    private static void StylePanel(Border border)
    {
        if (border.BorderThickness.Left <= 0 || border.CornerRadius.TopLeft < 6)
        {
            return;
        }

        if (border.ActualWidth > 0 && border.ActualWidth < 52)
        {
            return;
        }

        border.CornerRadius = new CornerRadius(12);
        border.BorderThickness = new Thickness(1);
        if (IsWeakBrush(border.BorderBrush))
        {
            border.BorderBrush = PanelFrameBrush();
        }
    }

    /// <summary>
    /// The template is built in code: a Grid holds a focus ring, a chrome Border and a thin top
    /// highlight. The chrome binds to the button's own Background, BorderBrush, BorderThickness and
    /// Padding, so later colour changes on the button show without rebuilding the template.
    /// </summary>
    private static ControlTemplate RoundedButtonTemplate(bool preserveDisabledColor)
    {
        var template = new ControlTemplate(typeof(Button));
        var root = new FrameworkElementFactory(typeof(Grid));
        root.Name = "ButtonRoot";

        // The ring stays transparent until the keyboard-focus trigger paints it. It takes the
        // place of the FocusVisualStyle that StyleButton clears.
        var focusRing = new FrameworkElementFactory(typeof(Border));
        focusRing.Name = "FocusRing";
        focusRing.SetValue(Border.BackgroundProperty, Brushes.Transparent);
        focusRing.SetValue(Border.BorderBrushProperty, Brushes.Transparent);
        focusRing.SetValue(Border.BorderThicknessProperty, new Thickness(2));
        focusRing.SetValue(Border.CornerRadiusProperty, new CornerRadius(CornerRadiusValue + 2));
        root.AppendChild(focusRing);

        var chrome = new FrameworkElementFactory(typeof(Border));
        chrome.Name = "ButtonChrome";
        chrome.SetValue(FrameworkElement.MarginProperty, new Thickness(1));
        chrome.SetBinding(Border.BackgroundProperty, new Binding("Background")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
        });
        chrome.SetBinding(Border.BorderBrushProperty, new Binding("BorderBrush")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
        });
        chrome.SetBinding(Border.BorderThicknessProperty, new Binding("BorderThickness")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
        });
        chrome.SetBinding(Border.PaddingProperty, new Binding("Padding")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
        });
        chrome.SetValue(Border.CornerRadiusProperty, new CornerRadius(CornerRadiusValue));
        // The shadow lives on a template part, so the button's own Effect stays null, which
        // ValidateButtonsRecursive requires.
        chrome.SetValue(UIElement.EffectProperty, ButtonShadow(0.08, 9, 1));

        var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
        presenter.SetBinding(ContentPresenter.ContentProperty, new Binding("Content")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
        });
        presenter.SetBinding(ContentPresenter.ContentTemplateProperty, new Binding("ContentTemplate")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
        });
        presenter.SetBinding(ContentPresenter.ContentStringFormatProperty, new Binding("ContentStringFormat")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
        });
        presenter.SetBinding(FrameworkElement.HorizontalAlignmentProperty, new Binding("HorizontalContentAlignment")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
        });
        presenter.SetBinding(FrameworkElement.VerticalAlignmentProperty, new Binding("VerticalContentAlignment")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
        });
        presenter.SetValue(FrameworkElement.MarginProperty, new Thickness(1, 0, 1, 0));
        chrome.AppendChild(presenter);
        root.AppendChild(chrome);

        var sheen = new FrameworkElementFactory(typeof(Border));
        sheen.Name = "ButtonSheen";
        sheen.SetValue(FrameworkElement.HeightProperty, 1.5);
        sheen.SetValue(FrameworkElement.MarginProperty, new Thickness(6, 2, 6, 0));
        sheen.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Top);
        sheen.SetValue(Border.CornerRadiusProperty, new CornerRadius(1));
        sheen.SetValue(Border.BackgroundProperty, Solid(Color.FromArgb(34, 255, 255, 255)));
        sheen.SetValue(UIElement.IsHitTestVisibleProperty, false);
        root.AppendChild(sheen);

        template.VisualTree = root;

        // Named setters target template parts. For ordinary buttons the disabled state sets the
        // root opacity to 0.46 and removes the chrome shadow. Payment buttons keep opacity 0.78
        // and a faint shadow, so they stay nearer their enabled look.
        var disabled = new Trigger { Property = UIElement.IsEnabledProperty, Value = false };
        disabled.Setters.Add(new Setter(UIElement.OpacityProperty, preserveDisabledColor ? 0.78 : 0.46, "ButtonRoot"));
        disabled.Setters.Add(new Setter(UIElement.EffectProperty, preserveDisabledColor ? ButtonShadow(0.07, 9, 1) : null, "ButtonChrome"));
        disabled.Setters.Add(new Setter(UIElement.OpacityProperty, preserveDisabledColor ? 0.48 : 0.20, "ButtonSheen"));
        template.Triggers.Add(disabled);

        // Triggers apply in order, and a later trigger wins on the same property. So when a button
        // is both hovered and pressed, the pressed opacity and shadow below take effect.
        var hover = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true };
        hover.Setters.Add(new Setter(UIElement.OpacityProperty, 1.0, "ButtonChrome"));
        hover.Setters.Add(new Setter(UIElement.EffectProperty, ButtonShadow(0.13, 11, 2), "ButtonChrome"));
        template.Triggers.Add(hover);

        var pressed = new Trigger { Property = ButtonBase.IsPressedProperty, Value = true };
        // Moving one pixel from the bottom margin to the top shifts the chrome down by one pixel
        // without changing its height.
        pressed.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(1, 2, 1, 0), "ButtonChrome"));
        pressed.Setters.Add(new Setter(UIElement.OpacityProperty, 0.88, "ButtonChrome"));
        pressed.Setters.Add(new Setter(UIElement.EffectProperty, ButtonShadow(0.07, 5, 0), "ButtonChrome"));
        pressed.Setters.Add(new Setter(UIElement.OpacityProperty, 0.35, "ButtonSheen"));
        template.Triggers.Add(pressed);

        var focused = new Trigger { Property = UIElement.IsKeyboardFocusedProperty, Value = true };
        focused.Setters.Add(new Setter(Border.BorderBrushProperty, Solid(Color.FromRgb(82, 201, 139)), "FocusRing"));
        template.Triggers.Add(focused);
        return template;
    }

    /// <summary>
    /// Black shadow. Direction 270 points straight down, so the depth places the shadow below the
    /// button.
    /// </summary>
    private static DropShadowEffect ButtonShadow(double opacity, double blur, double depth)
    {
        return new DropShadowEffect
        {
            Color = Colors.Black,
            Opacity = opacity,
            BlurRadius = blur,
            ShadowDepth = depth,
            Direction = 270
        };
    }

    /// <summary>
    /// True only if at least three visible, non-internal buttons exist and each of them has a
    /// template, no FocusVisualStyle, no Effect and a left border of 1 within 0.1. A null window
    /// gives false.
    /// </summary>
    public static bool RefinedButtonsAreValidForTest(Window? window)
    {
        if (window is null)
        {
            return false;
        }

        var count = 0;
        return ValidateButtonsRecursive(window, ref count) && count >= 3;
    }

    /// <summary>
    /// Stops at the first failing button, so count then covers only the buttons seen so far; the
    /// overall result is false either way.
    /// </summary>
    private static bool ValidateButtonsRecursive(DependencyObject item, ref int count)
    {
        if (item is Button button && !IsInternalControl(button) && button.Visibility == Visibility.Visible)
        {
            count++;
            if (button.Template is null || button.FocusVisualStyle is not null || button.Effect is not null ||
                Math.Abs(button.BorderThickness.Left - 1) > 0.1)
            {
                return false;
            }
        }

        var childCount = VisualTreeHelper.GetChildrenCount(item);
        for (var index = 0; index < childCount; index++)
        {
            if (!ValidateButtonsRecursive(VisualTreeHelper.GetChild(item, index), ref count))
            {
                return false;
            }
        }

        return true;
    }

    public static void FitVisibleText(Window? window)
    {
        if (window is null)
        {
            return;
        }

        FitTextRecursive(window);
    }

    private static void FitTextRecursive(DependencyObject item)
    {
        // TextBlocks inside grids and buttons are left out; button captions wrap rather than
        // shrink.
        if (item is TextBlock text && !HasAncestor<DataGrid>(text) && !HasAncestor<Button>(text))
        {
            FitTextBlock(text);
        }

        var count = VisualTreeHelper.GetChildrenCount(item);
        for (var index = 0; index < count; index++)
        {
            FitTextRecursive(VisualTreeHelper.GetChild(item, index));
        }
    }

    /// <summary>
    /// Only visible, non-empty, single-line, untrimmed text is fitted, because wrapped or trimmed
    /// text deals with overflow itself. A width under 12, or an infinite width, means there is no
    /// usable layout width yet.
    /// </summary>
    private static void FitTextBlock(TextBlock text)
    {
        if (!text.IsVisible ||
            string.IsNullOrWhiteSpace(text.Text) ||
            text.TextWrapping != TextWrapping.NoWrap ||
            text.TextTrimming != TextTrimming.None)
        {
            return;
        }

        if (text.ActualWidth < 12 || double.IsInfinity(text.ActualWidth))
        {
            return;
        }

        // The floor depends on the starting size: 22 or more stops at 18, 16 up to 22 stops at 13,
        // and anything smaller stops at 10. Example: a 16-point block needing 12% more room steps
        // down by 0.5 to 14.
        var minimum = text.FontSize >= 22 ? 18 : text.FontSize >= 16 ? 13 : 10;
        // ActualWidth is not refreshed inside the loop, so each step compares with the width from
        // the last layout pass.
        while (text.FontSize > minimum && MeasureTextWidth(text.Text, text) > text.ActualWidth + 0.5)
        {
            text.FontSize = Math.Max(minimum, text.FontSize - 0.5);
        }
    }

    private static double MeasureTextWidth(string text, Control? control)
    {
        if (control is null)
        {
            return 0;
        }

        return MeasureTextWidth(
            text,
            control.FontFamily,
            control.FontStyle,
            control.FontWeight,
            control.FontStretch,
            control.FontSize,
            control);
    }

    /// <summary>
    /// TextBlock is not a Control, so this overload reads the same font properties from the block
    /// itself.
    /// </summary>
    private static double MeasureTextWidth(string text, TextBlock? block)
    {
        if (block is null)
        {
            return 0;
        }

        return MeasureTextWidth(
            text,
            block.FontFamily,
            block.FontStyle,
            block.FontWeight,
            block.FontStretch,
            block.FontSize,
            block);
    }

    private static double MeasureTextWidth(
        string text,
        FontFamily family,
        FontStyle style,
        FontWeight weight,
        FontStretch stretch,
        double size,
        Visual? visual)
    {
        if (string.IsNullOrEmpty(text) || size <= 0)
        {
            return 0;
        }

        // The DPI scale of the visual's display makes the measured metrics match what is rendered;
        // 1.0 is used when no visual is given.
        var pixelsPerDip = visual is null ? 1.0 : VisualTreeHelper.GetDpi(visual).PixelsPerDip;
        var formatted = new FormattedText(
            text,
            CultureInfo.CurrentUICulture,
            FlowDirection.LeftToRight,
            new Typeface(family, style, weight, stretch),
            size,
            Brushes.Black,
            pixelsPerDip);
        // Trailing spaces are included, so a caption ending in a space measures wider than its
        // visible glyphs. Measurement uses left-to-right flow and the current UI culture, whatever
        // the element's own settings are.
        return formatted.WidthIncludingTrailingWhitespace;
    }

    /// <summary>
    /// Rounds up to the next multiple of step: RoundUp(121, 4) = ceil(30.25) × 4 = 124. An exact
    /// multiple comes back unchanged.
    /// </summary>
    private static double RoundUp(double value, double step)
    {
        return Math.Ceiling(value / step) * step;
    }

    /// <summary>
    /// Walks up the visual parents, not including the item itself. Returns true at the first parent
    /// of type T, and false at the first Window or at the top of the tree.
    /// </summary>
    private static bool HasAncestor<T>(DependencyObject item) where T : DependencyObject
    {
        var parent = VisualTreeHelper.GetParent(item);
        while (parent is not null)
        {
            if (parent is T)
            {
                return true;
            }

            if (parent is Window)
            {
                break;
            }

            parent = VisualTreeHelper.GetParent(parent);
        }

        return false;
    }

    /// <summary>
    /// Only a TextBlock caption is updated, because EnsureReadableButtonCaption gave it local
    /// values that no longer follow the button. Other content is left alone, and a null brush does
    /// nothing.
    /// </summary>
    private static void ApplyContentForeground(Button button, Brush? foreground)
    {
        if (foreground is null)
        {
            return;
        }

        if (button.Content is TextBlock text)
        {
            text.Foreground = foreground;
            text.FontWeight = button.FontWeight;
        }
    }

    /// <summary>
    /// Gives the trimmed caption for string or TextBlock content; any other content yields an empty
    /// string.
    /// </summary>
    private static string ButtonText(Button button)
    {
        if (button.Content is string text)
        {
            return text.Trim();
        }

        if (button.Content is TextBlock block)
        {
            return (block.Text ?? string.Empty).Trim();
        }

        return string.Empty;
    }

    /// <summary>
    /// A caption that is one of the listed glyphs (both the minus sign and the hyphen are listed),
    /// or an explicit width of 54 or less with a caption of up to three characters. Example: width
    /// 48 with "OK" is micro, while an automatic (NaN) width with "OK" is not.
    /// </summary>
    private static bool IsMicroButton(Button button, string text)
    {
        return text is "+" or "−" or "-" or "×" or "..." ||
               (!double.IsNaN(button.Width) && button.Width > 0 && button.Width <= 54 && text.Length <= 3);
    }

    /// <summary>
    /// True for buttons inside DatePicker, ComboBox or ScrollBar templates. It is also true for all
    /// buttons hosted in a CalculatorWindow or CheckoutPaymentWindow, so those windows keep their
    /// own button look. The search ends at the first Window; a button with no Window above it is
    /// not internal.
    /// </summary>
    private static bool IsInternalControl(DependencyObject item)
    {
        for (var parent = VisualTreeHelper.GetParent(item); parent is not null; parent = VisualTreeHelper.GetParent(parent))
        {
            if (parent is DatePicker or ComboBox or ScrollBar)
            {
                return true;
            }

            if (parent is Window window)
            {
                return string.Equals(window.GetType().Name, "CalculatorWindow", StringComparison.Ordinal) ||
                       string.Equals(window.GetType().Name, "CheckoutPaymentWindow", StringComparison.Ordinal);
            }
        }

        return false;
    }

    /// <summary>
    /// A substring test on the lower-cased caption, so a listed stem also matches inside longer
    /// words. The list holds English delete, remove and return plus several non-English stems. Null
    /// counts as empty.
    /// </summary>
    private static bool IsDangerText(string text)
    {
        var value = (text ?? string.Empty).ToLowerInvariant();
        return value.Contains("удал") ||
               value.Contains("убрат") ||
               value.Contains("вернуть") ||
               value.Contains("delete") ||
               value.Contains("remove") ||
               value.Contains("return") ||
               value.Contains("o'chir") ||
               value.Contains("qaytar");
    }

    private static bool IsPaymentButton(Button? button)
    {
        return button is not null &&
               (string.Equals(button.Name, "CashPaymentButton", StringComparison.Ordinal) ||
                string.Equals(button.Name, "CardPaymentButton", StringComparison.Ordinal));
    }

    /// <summary>
    /// Null, the shared Transparent brush, or a solid colour with alpha under 90 counts as weak.
    /// Gradients and other brush types never do.
    /// </summary>
    private static bool IsWeakBrush(Brush? brush)
    {
        if (brush is null || brush == Brushes.Transparent)
        {
            return true;
        }

        if (brush is SolidColorBrush solid)
        {
            return solid.Color.A < 90;
        }

        return false;
    }

    private static void NormalizeButtonCaption(Button button)
    {
        if (button is null)
        {
            return;
        }

        // Bound string content is skipped so the binding is not replaced by a literal. A TextBlock
        // caption is recased through its Text.
        if (button.Content is string text && !BindingOperations.IsDataBound(button, ContentControl.ContentProperty))
        {
            button.Content = SentenceCase(text);
            return;
        }

        if (button.Content is TextBlock block)
        {
            block.Text = SentenceCase(block.Text);
        }
    }

    /// <summary>
    /// Wraps a text caption in a centred, wrapping TextBlock, so a long caption breaks onto two
    /// lines instead of being clipped. Micro buttons, empty captions and bound or non-text content
    /// are left unchanged. Colour and weight are copied because the block's local values stop it
    /// from following later changes to the button.
    /// </summary>
    private static void EnsureReadableButtonCaption(Button button, string text)
    {
        if (button is null || string.IsNullOrWhiteSpace(text) || IsMicroButton(button, text))
        {
            return;
        }

        TextBlock? block = button.Content as TextBlock;
        if (block is null)
        {
            if (button.Content is not string || BindingOperations.IsDataBound(button, ContentControl.ContentProperty))
            {
                return;
            }

            block = new TextBlock { Text = text };
            button.Content = block;
        }

        block.TextWrapping = TextWrapping.Wrap;
        block.TextTrimming = TextTrimming.None;
        block.TextAlignment = TextAlignment.Center;
        block.HorizontalAlignment = HorizontalAlignment.Center;
        block.VerticalAlignment = VerticalAlignment.Center;
        // Line height is one more than the font size, with a minimum of 12, using the button's
        // size at this moment.
        block.LineHeight = Math.Max(12, button.FontSize + 1);
        block.Foreground = button.Foreground;
        block.FontWeight = button.FontWeight;
    }

    /// <summary>
    /// Recases only captions written entirely in capitals: "SAVE REPORT TO PDF" becomes "Save
    /// report to PDF". Text with any lower-case letter, text with no letters, and a Latin-only word
    /// of at most four characters with no spaces (such as "OK") come back unchanged. Empty or
    /// whitespace input is returned as given.
    /// </summary>
    public static string SentenceCase(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return value!;
        }

        // Commercial product identity must remain exact in every language and screen.
        var trimmed = value.Trim();
        // The prefix check ignores case and leading spaces, and the original untrimmed value is
        // returned.
        if (trimmed.StartsWith("WELNOVAN", StringComparison.OrdinalIgnoreCase))
        {
            return value;
        }

        // latinOnly means that every character is below 128; digits and punctuation count as well.
        var hasLetters = false;
        var allUpper = true;
        var latinOnly = true;
        foreach (var ch in value)
        {
            if (ch > 127)
            {
                latinOnly = false;
            }

            if (char.IsLetter(ch))
            {
                hasLetters = true;
                if (!char.IsUpper(ch))
                {
                    allUpper = false;
                }
            }
        }

        if (!hasLetters || !allUpper || (latinOnly && trimmed.IndexOf(' ') < 0 && trimmed.Length <= 4))
        {
            return value;
        }

        // Lower-cases with the application's current culture, then capitalises only the first
        // letter, passing over any leading digits or symbols. The culture matters for letters
        // whose case mapping differs by language.
        var chars = value.ToLower(UiLocalizationService.CurrentCulture).ToCharArray();
        for (var index = 0; index < chars.Length; index++)
        {
            if (char.IsLetter(chars[index]))
            {
                chars[index] = char.ToUpper(chars[index], UiLocalizationService.CurrentCulture);
                break;
            }
        }

        var result = new string(chars);
        // Each token goes back to capitals wherever it stands as a whole word: "pos terminal"
        // becomes "POS terminal", while "position" is untouched.
        foreach (var token in new[] { "pdf", "csv", "zip", "pos", "uzs", "usd", "rub", "eur", "try", "azn", "kzt" })
        {
            result = RestoreCaptionToken(result, token, token.ToUpperInvariant());
        }

        // "EXPORT TO EXCEL" is lowered to "Export to excel", and this step turns it into "Export
        // to Excel".
        return RestoreCaptionToken(result, "excel", "Excel");
    }

    /// <summary>
    /// A case-insensitive search for whole-word matches. A letter or digit on either side makes the
    /// match part of a longer word, and it is skipped. After a replacement the search resumes past
    /// the inserted text, so a replacement that contains the token cannot loop.
    /// </summary>
    private static string RestoreCaptionToken(string value, string token, string replacement)
    {
        var searchStart = 0;
        while (searchStart < value.Length)
        {
            var index = value.IndexOf(token, searchStart, StringComparison.OrdinalIgnoreCase);
            if (index < 0)
            {
                break;
            }

            var after = index + token.Length;
            var boundaryBefore = index == 0 || !char.IsLetterOrDigit(value[index - 1]);
            var boundaryAfter = after == value.Length || !char.IsLetterOrDigit(value[after]);
            if (boundaryBefore && boundaryAfter)
            {
                value = value.Substring(0, index) + replacement + value.Substring(after);
                searchStart = index + replacement.Length;
            }
            else
            {
                searchStart = after;
            }
        }

        return value;
    }

    /// <summary>
    /// Reads the theme setting on each call. Each brush helper below therefore uses the theme in
    /// effect at that moment, and already styled controls keep their brushes until they are styled
    /// again.
    /// </summary>
    private static bool IsDark()
    {
        return string.Equals(AppSettingsService.Current.Theme, "Dark", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Each helper returns a new frozen brush, with one colour for the dark theme and one for the
    /// light theme.
    /// </summary>
    private static Brush FrameBrush()
    {
        return Solid(IsDark() ? Color.FromRgb(64, 79, 97) : Color.FromRgb(190, 205, 198));
    }

    private static Brush PanelFrameBrush()
    {
        return Solid(IsDark() ? Color.FromRgb(64, 79, 97) : Color.FromRgb(205, 216, 211));
    }

    private static Brush GridLineBrush()
    {
        return Solid(IsDark() ? Color.FromRgb(51, 65, 85) : Color.FromRgb(226, 232, 240));
    }

    private static Brush InkBrush()
    {
        return Solid(IsDark() ? Color.FromRgb(248, 250, 252) : Color.FromRgb(17, 24, 39));
    }

    private static Brush MutedBrush()
    {
        return Solid(IsDark() ? Color.FromRgb(193, 204, 218) : Color.FromRgb(96, 108, 121));
    }

    private static Brush InputBackground()
    {
        return Solid(IsDark() ? Color.FromRgb(31, 43, 56) : Color.FromRgb(248, 250, 249));
    }

    private static Brush NeutralBackground()
    {
        return Solid(IsDark() ? Color.FromRgb(38, 51, 65) : Color.FromRgb(241, 246, 243));
    }

    /// <summary>
    /// A top-to-bottom gradient. Because it is not a solid brush, EnsureButtonContrast and the
    /// audit's contrast check both skip it.
    /// </summary>
    private static Brush NeutralButtonBackground()
    {
        return Vertical(
            IsDark() ? Color.FromRgb(52, 67, 84) : Color.FromRgb(255, 255, 255),
            IsDark() ? Color.FromRgb(38, 51, 65) : Color.FromRgb(239, 245, 242));
    }

    private static Brush DangerBackground()
    {
        return Vertical(
            IsDark() ? Color.FromRgb(92, 31, 43) : Color.FromRgb(255, 244, 244),
            IsDark() ? Color.FromRgb(69, 24, 35) : Color.FromRgb(255, 226, 230));
    }

    /// <summary>
    /// A translucent border for buttons that keep their own coloured fill: light in the dark theme
    /// and dark in the light theme.
    /// </summary>
    private static Brush FilledButtonBorder()
    {
        return Solid(IsDark() ? Color.FromArgb(105, 255, 255, 255) : Color.FromArgb(66, 15, 23, 42));
    }

    private static Brush SelectionBrush()
    {
        return Solid(IsDark() ? Color.FromRgb(31, 66, 52) : Color.FromRgb(232, 244, 238));
    }

    private static Brush DangerBorder()
    {
        return Solid(IsDark() ? Color.FromRgb(255, 69, 58) : Color.FromRgb(255, 59, 48));
    }

    private static Brush DangerText()
    {
        return Solid(IsDark() ? Color.FromRgb(255, 105, 97) : Color.FromRgb(215, 0, 21));
    }

    /// <summary>
    /// Null, Transparent, solid colours with alpha under 90, and greyish solid colours count as
    /// neutral; greyish means a channel spread of at most 28. Example: (200,200,210) has a spread
    /// of 10 and is neutral, while (34,139,34) has 105 and is not. Gradients are not neutral.
    /// </summary>
    private static bool IsNeutralBrush(Brush? brush)
    {
        if (brush is null || brush == Brushes.Transparent)
        {
            return true;
        }

        if (brush is not SolidColorBrush solid)
        {
            return false;
        }

        var color = solid.Color;
        var maximum = Math.Max(color.R, Math.Max(color.G, color.B));
        var minimum = Math.Min(color.R, Math.Min(color.G, color.B));
        return color.A < 90 || maximum - minimum <= 28;
    }

    /// <summary>
    /// A frozen brush is read-only and can be shared among controls without change tracking.
    /// </summary>
    private static SolidColorBrush Solid(Color color)
    {
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        return brush;
    }

    private static LinearGradientBrush Vertical(Color first, Color second)
    {
        var brush = new LinearGradientBrush(first, second, new Point(0.5, 0), new Point(0.5, 1));
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// Counts buttons, inputs, grids, framed panels and text elements, and adds a violation for
    /// each height or contrast mismatch. Internal controls are left out of the button counts, just
    /// as they are left out of styling.
    /// </summary>
    private static void AuditRecursive(DependencyObject item, UiConsistencyAudit audit)
    {
        if (item is Button button && !IsInternalControl(button))
        {
            audit.Buttons++;
            var text = ButtonText(button);
            // Expected height is 44 for quick actions, 36 for micro buttons and ActionHeight for
            // the rest.
            var expectedHeight = string.Equals(button.Tag as string, "PosQuickAction", StringComparison.Ordinal)
                ? 44
                : IsMicroButton(button, text)
                    ? 36
                    : ActionHeight;
            if (Math.Abs(button.Height - expectedHeight) > 0.1)
            {
                audit.Violations++;
            }

            if (!string.IsNullOrWhiteSpace(text))
            {
                audit.TextElements++;
                // Caption space is the laid-out width (or the set width before layout) minus
                // padding, borders and 4. Example: 120 − 13 − 13 − 1 − 1 − 4 = 88. An automatic
                // width with no layout gives NaN, which fails the > 0 test and skips the check.
                var available = (button.ActualWidth > 0 ? button.ActualWidth : button.Width) -
                                button.Padding.Left - button.Padding.Right -
                                button.BorderThickness.Left - button.BorderThickness.Right - 4;
                var wraps = button.Content is TextBlock caption && caption.TextWrapping == TextWrapping.Wrap;
                if (available > 0 && !wraps && MeasureTextWidth(text, button) > available + 0.5)
                {
                    audit.TextOverflows++;
                    audit.OverflowLabels.Add("Button: " + text);
                }
            }

            // Only a solid fill and solid text are compared, and a ratio under 3.0 counts as a
            // violation, a looser bar than the 4.0 that EnsureButtonContrast corrects towards.
            if (button.Background is SolidColorBrush background &&
                button.Foreground is SolidColorBrush foreground &&
                ContrastRatio(background.Color, foreground.Color) < 3.0)
            {
                audit.Violations++;
            }
        }

        if (item is TextBox box && !box.AcceptsReturn)
        {
            audit.Inputs++;
            var expectedHeight = string.Equals(box.Name, "DiscountTextBox", StringComparison.Ordinal) ? 30 : 40;
            if (Math.Abs(box.Height - expectedHeight) > 0.1)
            {
                audit.Violations++;
            }
        }

        if (item is DataGrid grid)
        {
            audit.Tables++;
            if (Math.Abs(grid.RowHeight - TableRowHeight) > 0.1)
            {
                audit.Violations++;
            }
        }

        // Counts the same framed, rounded borders that StylePanel accepts, without its
        // narrow-width exclusion.
        if (item is Border border && border.BorderThickness.Left > 0 && border.CornerRadius.TopLeft >= 6)
        {
            audit.Panels++;
        }

        // Uses the same eligibility as FitTextBlock, so text that stays too wide after shrinking,
        // including text held at its size floor, is recorded here with its content.
        if (item is TextBlock textBlock &&
            textBlock.IsVisible &&
            !string.IsNullOrWhiteSpace(textBlock.Text) &&
            textBlock.TextWrapping == TextWrapping.NoWrap &&
            textBlock.TextTrimming == TextTrimming.None &&
            !HasAncestor<Button>(textBlock) &&
            !HasAncestor<DataGrid>(textBlock) &&
            textBlock.ActualWidth >= 12)
        {
            audit.TextElements++;
            if (MeasureTextWidth(textBlock.Text, textBlock) > textBlock.ActualWidth + 0.5)
            {
                audit.TextOverflows++;
                audit.OverflowLabels.Add("Text: " + textBlock.Text);
            }
        }

        var childCount = VisualTreeHelper.GetChildrenCount(item);
        for (var index = 0; index < childCount; index++)
        {
            AuditRecursive(VisualTreeHelper.GetChild(item, index), audit);
        }
    }
}
