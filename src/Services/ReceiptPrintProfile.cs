/*
 * Holds page, padding and font measurements for a receipt layout as plain settable values, all
 * zero by default.
 */
namespace AlnoNor.Services;

internal sealed class ReceiptPrintProfile
{
    public double PageWidth { get; set; }
    public double PageHeight { get; set; }
    public double ContentWidth { get; set; }
    public double SidePadding { get; set; }
    public double BodyFontSize { get; set; }
    public double HeaderFontSize { get; set; }
}
