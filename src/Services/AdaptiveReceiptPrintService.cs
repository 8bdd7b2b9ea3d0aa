/*
 * Builds a printable WPF FlowDocument for a sales receipt, sized to the printer's printable area.
 * ResolveProfile first turns the printable width and height into a layout profile holding page
 * size, side padding, content width and font sizes. CreateDocument then appends blocks from top to
 * bottom: an optional logo, the brand name, an optional store address, titles, dashed separators,
 * header lines, a name paragraph plus a two-column line for each item, the totals and a closing
 * message. AddLine, Paragraph and Separator all read that one profile, so every block scales with
 * the paper width. Two test helpers check how profiles scale and whether a built document carries
 * the brand text, separators and logo.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using AlnoNor.Views;

namespace AlnoNor.Services;

internal static class AdaptiveReceiptPrintService
{
    /// <summary>
    /// Throws ArgumentNullException on a null receipt. The profile is resolved before any block is
    /// built because page size, padding and fonts all come from it. The order of the Blocks.Add
    /// calls is the printed order.
    /// </summary>
    public static FlowDocument CreateDocument(ReceiptData receipt, double printableWidth, double printableHeight)
    {
        if (receipt == null)
        {
            throw new ArgumentNullException(nameof(receipt));
        }

        var profile = ResolveProfile(printableWidth, printableHeight);
        // An infinite ColumnWidth keeps the content in one column across the whole page instead of
        // letting WPF split a wide page into several columns.
        var document = new FlowDocument
        {
            PageWidth = profile.PageWidth,
            PageHeight = profile.PageHeight,
            PagePadding = new Thickness(profile.SidePadding, 10, profile.SidePadding, 10),
            ColumnWidth = double.PositiveInfinity,
            FontFamily = new FontFamily("Segoe UI, Arial"),
            FontSize = profile.BodyFontSize,
            Foreground = Brushes.Black,
            Background = Brushes.White
        };

        var logo = BrandVisualService.LoadLogo();
        if (logo != null)
        {
            // The logo is capped at 58% of the content width or 120, whichever is smaller; content
            // 260 gives min(150.8, 120) = 120. Pages narrower than 235 also get a lower height
            // cap, 38 instead of 52.
            var logoContainer = new BlockUIContainer(new Image
            {
                Source = logo,
                MaxWidth = Math.Min(profile.ContentWidth * 0.58, 120),
                MaxHeight = profile.PageWidth < 235 ? 38 : 52,
                Stretch = Stretch.Uniform
            });
            logoContainer.TextAlignment = TextAlignment.Center;
            logoContainer.Margin = new Thickness(0, 0, 0, 4);
            document.Blocks.Add(logoContainer);
        }

        // The configured brand name is upper-cased with the invariant culture, so the result does
        // not depend on the machine's locale.
        var header = Paragraph(AppSettingsService.ReceiptBrandName.ToUpperInvariant(), profile.HeaderFontSize, FontWeights.Bold, TextAlignment.Center);
        header.Margin = new Thickness(0, 0, 0, 2);
        document.Blocks.Add(header);

        if (!string.IsNullOrWhiteSpace(AppSettingsService.ReceiptStoreAddress))
        {
            // The address is one point smaller than body text but never below 7.5, so body 8.5
            // gives 8 and body 10 gives 9.5.
            var store = Paragraph(AppSettingsService.ReceiptStoreAddress, Math.Max(7.5, profile.BodyFontSize - 0.5), FontWeights.Normal, TextAlignment.Center);
            store.Margin = new Thickness(0, 0, 0, 4);
            store.LineHeight = Math.Max(9, profile.BodyFontSize * 1.25);
            document.Blocks.Add(store);
        }

        var receiptTitle = Paragraph(UiLocalizationService.T("ReceiptSubtitle"), profile.BodyFontSize, FontWeights.SemiBold, TextAlignment.Center);
        receiptTitle.Margin = new Thickness(0, 0, 0, 2);
        document.Blocks.Add(receiptTitle);

        var paid = Paragraph(UiLocalizationService.T("ReceiptPaid"), profile.BodyFontSize, FontWeights.Bold, TextAlignment.Center);
        paid.Margin = new Thickness(0, 0, 0, 4);
        document.Blocks.Add(paid);

        document.Blocks.Add(Separator(profile));

        // Only the receipt number's value is bold; date, payment type and item count use normal
        // weight.
        AddLine(document, profile, UiLocalizationService.T("ReceiptNumberLabel"), receipt.Number, false, true);
        AddLine(document, profile, UiLocalizationService.T("ReceiptDateLabel"), receipt.Date.ToString("dd.MM.yyyy HH:mm:ss"), false, false);
        AddLine(document, profile, UiLocalizationService.T("ReceiptPaymentLabel"), LocalizedPayment(receipt.PaymentType), false, false);
        // This counts entries in Items, not the sum of their quantities.
        AddLine(document, profile, UiLocalizationService.T("ReceiptItemsLabel"), receipt.Items.Count.ToString(), false, false);

        document.Blocks.Add(Separator(profile));

        var productsTitle = Paragraph(UiLocalizationService.T("ReceiptProductsHeader"), profile.BodyFontSize, FontWeights.Bold, TextAlignment.Left);
        productsTitle.Margin = new Thickness(0, 1, 0, 3);
        document.Blocks.Add(productsTitle);

        foreach (var item in receipt.Items)
        {
            var name = Paragraph(item.Name, profile.BodyFontSize, FontWeights.SemiBold, TextAlignment.Left);
            name.Margin = new Thickness(0, 2, 0, 0);
            document.Blocks.Add(name);

            // Under each item's name, a smaller quantity and price text sits on the left and the
            // bold amount on the right.
            AddLine(document, profile, item.QuantityPriceText, item.AmountText, true, true);
        }

        document.Blocks.Add(Separator(profile));
        AddLine(document, profile, UiLocalizationService.T("ReceiptSubtotal"), AppSettingsService.FormatMoney(receipt.Subtotal), false, true);
        // The discount line appears only for a positive discount and is printed with a leading
        // minus sign.
        if (receipt.Discount > 0)
        {
            AddLine(document, profile, UiLocalizationService.T("ReceiptDiscount"), "-" + AppSettingsService.FormatMoney(receipt.Discount), false, true);
        }
        document.Blocks.Add(Separator(profile));
        // The total is two points larger than body text so it stands out.
        AddLine(document, profile, UiLocalizationService.T("ReceiptTotal"), AppSettingsService.FormatMoney(receipt.Total), false, true, profile.BodyFontSize + 2);

        // Cash received and change are printed only when they are above zero, so zero or negative
        // values leave no line.
        if (receipt.CashReceived > 0)
        {
            AddLine(document, profile, UiLocalizationService.T("CashReceived"), AppSettingsService.FormatMoney(receipt.CashReceived), false, true);
        }
        if (receipt.Change > 0)
        {
            AddLine(document, profile, UiLocalizationService.T("ChangeAmount"), AppSettingsService.FormatMoney(receipt.Change), false, true);
        }

        document.Blocks.Add(Separator(profile));
        var thanks = Paragraph(UiLocalizationService.T("ReceiptThanks"), profile.BodyFontSize, FontWeights.Bold, TextAlignment.Center);
        thanks.Margin = new Thickness(0, 8, 0, 1);
        document.Blocks.Add(thanks);
        var comeAgain = Paragraph(UiLocalizationService.T("ReceiptComeAgain"), Math.Max(7.5, profile.BodyFontSize - 1), FontWeights.Normal, TextAlignment.Center);
        comeAgain.Margin = new Thickness(0);
        document.Blocks.Add(comeAgain);

        return document;
    }

    /// <summary>
    /// Falls back to 280 by 1100 when a dimension is NaN, infinite, zero or negative, then clamps
    /// width to 160..1200 and height to 240..50000. Three width bands pick padding and fonts: below
    /// 235 uses 6 on each side, from 235 to below 360 uses 10, and wider pages cap content at 430
    /// and centre it. Width 760 gives content min(736, 430) = 430 and side (760 - 430) / 2 = 165.
    /// In every band, content plus both paddings equals the page width.
    /// </summary>
    public static ReceiptPrintProfile ResolveProfile(double printableWidth, double printableHeight)
    {
        var width = IsUsable(printableWidth) ? printableWidth : 280;
        width = Math.Max(160, Math.Min(width, 1200));

        var height = IsUsable(printableHeight) ? printableHeight : 1100;
        height = Math.Max(240, Math.Min(height, 50000));

        double side;
        double content;
        double body;
        double header;

        if (width < 235)
        {
            side = 6;
            content = width - 12;
            body = 8.5;
            header = 13;
        }
        else if (width < 360)
        {
            side = 10;
            content = width - 20;
            body = 10;
            header = 15;
        }
        else
        {
            content = Math.Min(width - 24, 430);
            side = (width - content) / 2;
            body = 10.5;
            header = 16;
        }

        return new ReceiptPrintProfile
        {
            PageWidth = width,
            PageHeight = height,
            ContentWidth = content,
            SidePadding = side,
            BodyFontSize = body,
            HeaderFontSize = header
        };
    }

    /// <summary>
    /// Resolves widths 190, 280 and 760, then checks four things. Widths inside the clamp range are
    /// kept. Content plus padding fills each page. Body font grows or stays the same as width
    /// grows. The 760 page keeps its content at or under 430, with padding above 100 (165 here).
    /// </summary>
    internal static bool ValidateProfilesForTest()
    {
        var thermal58 = ResolveProfile(190, 900);
        var thermal80 = ResolveProfile(280, 1100);
        var a4Page = ResolveProfile(760, 1050);

        var widthsPreserved = thermal58.PageWidth == 190 &&
                              thermal80.PageWidth == 280 &&
                              a4Page.PageWidth == 760;
        var paddingsAdapt = thermal58.ContentWidth + thermal58.SidePadding * 2 == thermal58.PageWidth &&
                            thermal80.ContentWidth + thermal80.SidePadding * 2 == thermal80.PageWidth &&
                            a4Page.ContentWidth + a4Page.SidePadding * 2 == a4Page.PageWidth;
        var fontsAdapt = thermal58.BodyFontSize < thermal80.BodyFontSize &&
                         thermal80.BodyFontSize <= a4Page.BodyFontSize;
        var centeredA4Body = a4Page.ContentWidth <= 430 && a4Page.SidePadding > 100;

        return widthsPreserved && paddingsAdapt && fontsAdapt && centeredA4Body;
    }

    /// <summary>
    /// Builds a document at 280 by 1100 and searches its plain text, ignoring case, for the brand
    /// name and for the store address when one is set. It also looks for separator dashes and, when
    /// a logo loads, for a block holding an image. The five-dash pattern is always found because a
    /// separator has at least 12 dashes.
    /// </summary>
    internal static bool ValidateReceiptBrandingForTest(ReceiptData receipt)
    {
        var document = CreateDocument(receipt, 280, 1100);
        var flatText = new TextRange(document.ContentStart, document.ContentEnd).Text;
        var containsBrand = flatText.IndexOf(AppSettingsService.ReceiptBrandName, StringComparison.OrdinalIgnoreCase) >= 0;
        var containsAddress = string.IsNullOrWhiteSpace(AppSettingsService.ReceiptStoreAddress) ||
                              flatText.IndexOf(AppSettingsService.ReceiptStoreAddress, StringComparison.OrdinalIgnoreCase) >= 0;
        var dashedSeparators = flatText.Contains("- - - - -");
        var logoLoaded = BrandVisualService.LoadLogo() != null;
        var hasLogoContainer = false;
        foreach (Block block in document.Blocks)
        {
            if (block is BlockUIContainer container && container.Child is Image image && image.Source != null)
            {
                hasLogoContainer = true;
                break;
            }
        }
        return containsBrand && containsAddress && dashedSeparators && (!logoLoaded || hasLogoContainer);
    }

    private static void AddLine(FlowDocument document, ReceiptPrintProfile profile, string left, string right, bool mutedLeft, bool boldRight)
    {
        AddLine(document, profile, left, right, mutedLeft, boldRight, profile.BodyFontSize);
    }

    /// <summary>
    /// Lays out a label and value as a one-row table split 60/40 of the content width, so content
    /// 260 gives columns of 156 and 104. A muted left side is one point smaller but at least 7.5.
    /// Null strings become empty. Zero cell spacing and padding let the two columns use the full
    /// content width.
    /// </summary>
    private static void AddLine(FlowDocument document, ReceiptPrintProfile profile, string left, string right, bool mutedLeft, bool boldRight, double fontSize)
    {
        var table = new Table { CellSpacing = 0, Margin = new Thickness(0, 1, 0, 1) };
        table.Columns.Add(new TableColumn { Width = new GridLength(profile.ContentWidth * 0.60) });
        table.Columns.Add(new TableColumn { Width = new GridLength(profile.ContentWidth * 0.40) });

        var row = new TableRow();
        var leftParagraph = Paragraph(left ?? string.Empty, mutedLeft ? Math.Max(7.5, fontSize - 1) : fontSize, FontWeights.Normal, TextAlignment.Left);
        var rightParagraph = Paragraph(right ?? string.Empty, fontSize, boldRight ? FontWeights.SemiBold : FontWeights.Normal, TextAlignment.Right);
        row.Cells.Add(new TableCell(leftParagraph) { Padding = new Thickness(0) });
        row.Cells.Add(new TableCell(rightParagraph) { Padding = new Thickness(0) });
        var group = new TableRowGroup();
        group.Rows.Add(row);
        table.RowGroups.Add(group);
        document.Blocks.Add(table);
    }

    private static Paragraph Paragraph(string text, double fontSize, FontWeight weight, TextAlignment alignment)
    {
        // Line height is 1.28 times the font size, so 10 gives 12.8. Outer margins are zeroed so
        // each caller sets its own spacing.
        return new Paragraph(new Run(text ?? string.Empty))
        {
            FontSize = fontSize,
            FontWeight = weight,
            TextAlignment = alignment,
            LineHeight = fontSize * 1.28,
            Margin = new Thickness(0)
        };
    }

    private static Paragraph Separator(ReceiptPrintProfile profile)
    {
        // Each dash-and-space pair is estimated at 1.12 times the body font size, but at least 7,
        // and the dash count is clamped to 12..48. Body 10 with content 260 gives 11.2 per pair
        // and floor(23.2) = 23 dashes. Body 8.5 with content 178 gives 9.52 per pair and 18
        // dashes.
        var charWidth = Math.Max(7.0, profile.BodyFontSize * 1.12);
        var count = Math.Max(12, Math.Min(48, (int)Math.Floor(profile.ContentWidth / charWidth)));
        var paragraph = Paragraph(BuildDashedLine(count), Math.Max(7.0, profile.BodyFontSize - 1), FontWeights.SemiBold, TextAlignment.Center);
        // A monospaced font gives every dash and space the same advance, which the width estimate
        // assumes.
        paragraph.FontFamily = new FontFamily("Consolas, Courier New");
        paragraph.Foreground = Brushes.Black;
        paragraph.Margin = new Thickness(0, 4, 0, 4);
        paragraph.LineHeight = Math.Max(8, profile.BodyFontSize);
        return paragraph;
    }

    private static string BuildDashedLine(int count)
    {
        // Puts a single space between dashes with no trailing space, so count 3 gives "- - -". The
        // length is 2 * count - 1, which fits the reserved capacity.
        var text = new StringBuilder(count * 2);
        for (var index = 0; index < count; index++)
        {
            if (index > 0)
            {
                text.Append(' ');
            }
            text.Append('-');
        }
        return text.ToString();
    }

    private static string LocalizedPayment(string paymentType)
    {
        return PaymentTypeService.DisplayName(paymentType);
    }

    private static bool IsUsable(double value)
    {
        // Treats NaN, either infinity, zero and negative values as unusable, so the caller uses
        // its fallback size.
        return !double.IsNaN(value) && !double.IsInfinity(value) && value > 0;
    }
}
